/*
 * Main window that passes menu commands to the embedded AppPanel and opens modal dialogs for
 * preferences, licensing, updates and the about box. The constructor restores the saved client
 * size, links the panel back to this form, syncs the menu's check and enable states, and
 * subscribes to update results; OnClosing writes the size back to settings. Each dialog method
 * uses a field that is non-null only while its dialog is open, so a repeat call during that time
 * does nothing. When the form is first shown, a driver check and a license check run before the
 * update recheck.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace LayerView
{
	public class AppForm : Form
	{
		//==============================================================================================================
		// AppForm

		private AppPreferences m_preferencesBox=null;
		/// <summary>
		/// These dialog fields, like m_preferencesBox above, are set just before ShowDialog and
		/// cleared after Dispose, so non-null means that dialog is open right now.
		/// </summary>
		private AboutBox m_aboutBox=null;
		private AutoUpdateDialog m_updateDialog=null;
		private EnterLicense m_enterLicense=null;
		private ActivationDialog m_activateLicense=null;

		/// <summary>
		/// Null means no file is named, and the title bar then shows only the app name.
		/// </summary>
		private string m_filename=null;

		private IContainer components;
		private MenuStrip m_menu;
		private ToolStripMenuItem m_mFile;
		private ToolStripMenuItem m_mFileExit;
		private AppPanel m_appPanel;
		private ToolStripMenuItem m_mView;
		private ToolStripMenuItem m_mViewDataLink;
		private ToolStripMenuItem m_mViewNetwork;
		private ToolStripMenuItem m_mViewTransport;
		private ToolStripMenuItem m_mViewApplication;
		private ToolStripMenuItem m_mFileOpen;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem m_mFileNew;
		private ToolStripMenuItem m_mFileSave;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem m_mViewLowLevel;
		private ToolStripMenuItem m_mViewAppLayer;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem m_mTools;
		private ToolStripMenuItem m_mToolsColours;
		private ToolStripMenuItem m_mToolsFilters;
		private ToolStripMenuItem m_mHelp;
		private ToolStripMenuItem m_mHelpAbout;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem m_mToolsCreateFilter;
		private ToolStripMenuItem m_mHelpLicenseKey;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem m_mHelpActivateLicense;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItem m_mHelpCheckForUpdates;
		private ToolStripMenuItem traceToolStripMenuItem;
		private ToolStripMenuItem m_mTraceBeginTrace;
		private ToolStripMenuItem m_mTraceStopTrace;
		private ToolStripMenuItem m_mHelpManual;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripMenuItem m_mToolsPreferences;

		public AppForm()
		{
			// Keeps the current size but changes the face; child controls that set no font of
			// their own inherit it.
			this.Font=new Font("Segoe UI",this.Font.Size);

			InitializeComponent();

			int nWidth=Properties.Settings.Default.ClientWidth;
			int nHeight=Properties.Settings.Default.ClientHeight;
			// Saved sizes of 40 or less on either side, e.g. 0, are ignored and the designer's
			// 640x477 stays.
			if(nWidth>40 && nHeight>40)
			{
                ClientSize = new Size(nWidth, nHeight);
			}

			// Must come after InitializeComponent, which sets this property to null.
			m_appPanel.AppFormParent=this;

			m_mHelpAbout.Text="About "+Boot.AppName+"...";

			SetView(m_appPanel.View);
			// False enables Begin Packet Trace and disables Stop Packet Trace.
			SetSniffing(false);

			UpdateTitleBar();
            // A result that arrived before the form existed is handled here; later results arrive
            // through the subscription below.
            if (Boot.AutoUpdate.HaveUpdateResult)
            {
                AutoUpdateResultObtained(this, new EventArgs());
            }
            Boot.AutoUpdate.UpdateResultObtained += new EventHandler(AutoUpdateResultObtained);
		}
        /// <summary>
        /// base.OnShown raises the Shown event, so the OnShown handler below, with its driver and
        /// license dialogs, finishes before the update recheck starts.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // check for updates after the main window has appeared (smoother)
            Boot.AutoUpdate.RecheckForUpdates();
        }
		public string Filename
		{
			get { return m_filename; }
			set { m_filename=value; UpdateTitleBar(); }
		}
		/// <summary>
		/// For example, m_filename "C:\t\a.cap" gives AppName + " - a.cap".
		/// </summary>
		private void UpdateTitleBar()
		{
			Text=Boot.AppName+(m_filename!=null ? " - "+Path.GetFileName(m_filename) : "");
		}
		/// <summary>
		/// If the update dialog is already open, it only refreshes. Otherwise it opens by itself
		/// only when the result has a "ver" entry that is not in the saved ignore list.
		/// </summary>
		private void AutoUpdateResultObtained(Object sender,EventArgs e)
		{
			Dictionary<string,string> keys=Boot.AutoUpdate.UpdateKeys;
		
			string ver=keys==null ? null : keys["ver"];
			System.Collections.Specialized.StringCollection ignoreVers=Properties.Settings.Default.IgnoreUpdateVersions;
		
			if(m_updateDialog!=null)
			{
				m_updateDialog.UpdateResults();
				return;
			}
			if(keys!=null && ver!=null)
            {
				if(ignoreVers==null || !ignoreVers.Contains(ver)) 
				{
					DoAutoUpdateDialog(false);
				}
            }
		}
		/// <summary>
		/// Every menu item's Click is wired here; the handler picks the action by comparing sender
		/// with each item.
		/// </summary>
		private void OnClickMenuItem(Object sender,EventArgs e)
		{
			if(sender==m_mFileNew)
			{
				m_appPanel.DoFileNew();
			}
			else if(sender==m_mFileOpen)
			{
				m_appPanel.DoFileOpen();
			}
			else if(sender==m_mFileSave)
			{
				m_appPanel.DoFileSave();
			}
			else if(sender==m_mFileExit)
			{
				Close();
			}
			else if(sender==m_mViewLowLevel)
			{
				m_appPanel.View=AppPanel.VIEW_LOWLEVEL;
			}
			else if(sender==m_mViewAppLayer)
			{
				m_appPanel.View=AppPanel.VIEW_SESSIONS;
			}
			else if(sender==m_mViewDataLink)
			{
				// Layers 2 to 5 stand for data link, network, transport and application. These
				// items have CheckOnClick, so the menu flips its own check and ToggleListVisible
				// only changes the list.
				ToggleListVisible(2,m_mViewDataLink);
			}
			else if(sender==m_mViewNetwork)
			{
				ToggleListVisible(3,m_mViewNetwork);
			}
			else if(sender==m_mViewTransport)
			{
				ToggleListVisible(4,m_mViewTransport);
			}
			else if(sender==m_mViewApplication)
			{
				ToggleListVisible(5,m_mViewApplication);
			}
			else if(sender==m_mTraceBeginTrace)
			{
                m_appPanel.StartSniffing(Properties.Settings.Default.PromiscuousMode ? PF_SOCKET.PROMISCUOUS : PF_SOCKET.NON_PROMISCUOUS);
			}
			else if(sender==m_mTraceStopTrace)
			{
				m_appPanel.StopSniffing();
			}
			else if(sender==m_mToolsColours)
			{
				m_appPanel.DoPacketColoursDialog();
			}
			else if(sender==m_mToolsFilters)
			{
				m_appPanel.DoPacketFiltersDialog();
			}
			else if(sender==m_mToolsCreateFilter)
			{
				m_appPanel.DoCreatePacketFilterDialog();
			}
            else if (sender == m_mToolsPreferences)
            {
                DoPreferences();
            }
			else if(sender==m_mHelpManual)
			{
				LayerUtilities.GoWebPage(Boot.WEBPAGE_MANUAL);
			}
			else if(sender==m_mHelpLicenseKey)
			{
				DoEnterLicenseKey();
			}
			else if(sender==m_mHelpActivateLicense)
			{
				DoActivateLicense();
			}
			else if(sender==m_mHelpCheckForUpdates)
			{
				DoAutoUpdateDialog(true);
			}
			else if(sender==m_mHelpAbout)
			{
				DoAboutBox();
			}
		}
		/// <summary>
		/// Reads the check marks back from PacketBreakdown, for when list visibility changes
		/// without a menu click.
		/// </summary>
		public void UpdateListVisibleChecks()
		{
			PacketBreakdown pb=m_appPanel.LowLevelPanel.PacketBreakdown;
			m_mViewDataLink.Checked=pb.IsListVisible(2);
			m_mViewNetwork.Checked=pb.IsListVisible(3);
			m_mViewTransport.Checked=pb.IsListVisible(4);
			m_mViewApplication.Checked=pb.IsListVisible(5);
		}
		private void ToggleListVisible(int nLayer,ToolStripMenuItem menuItem)
		{
			PacketBreakdown pb=m_appPanel.LowLevelPanel.PacketBreakdown;
			// Inverts the list's current state instead of trusting the menu check.
			bool bShow=!pb.IsListVisible(nLayer);

			pb.SetListVisible(nLayer,bShow);
		}
		public void SetSniffing(bool bSniffing)
		{
			// Calls from another thread are marshalled to the UI thread and the method runs again
			// there.
			if(InvokeRequired)
			{
				Invoke(new SetSniffingDelegate(SetSniffing),new object[] { bSniffing });
				return;
			}
			m_mTraceBeginTrace.Enabled=!bSniffing;
			m_mTraceStopTrace.Enabled=bSniffing;
		}
		public void SetView(uint nView)
		{
			// A view value that matches neither constant clears both checks.
			m_mViewLowLevel.Checked=nView==AppPanel.VIEW_LOWLEVEL;
			m_mViewAppLayer.Checked=nView==AppPanel.VIEW_SESSIONS;
		}
		public void UpdatePacketFilters()
		{
			m_appPanel.UpdatePacketFilters();
		}
		public void LoadFile(string filename)
		{
			m_appPanel.DoFileOpen(filename);
		}
		public void DoEnterLicenseKey()
		{
			if(m_enterLicense==null)
			{
				m_enterLicense=new EnterLicense();
				// After a key is accepted, an unactivated license goes straight to activation.
				// DoActivateLicense can call back here for trials, and the null guards stop either
				// dialog from opening twice.
				if(m_enterLicense.ShowDialog()==DialogResult.OK)
				{
					if(Boot.LicenseStatus==LicenseStatus.LicensedUnactivated) DoActivateLicense();
					Refresh();
				}
				m_enterLicense.Dispose();
				m_enterLicense=null;
			}
		}
		public void DoActivateLicense()
		{
			switch(Boot.LicenseStatus)
			{
				// Only an unactivated license gets the activation dialog; trial states go to key
				// entry and any other status just gets a message.
				case LicenseStatus.LicensedUnactivated:
						if(m_activateLicense==null)
						{
							m_activateLicense=new ActivationDialog();
							m_activateLicense.ShowDialog();
							m_activateLicense.Dispose();
							m_activateLicense=null;
						}
						break;

				case LicenseStatus.Trial:
				case LicenseStatus.TrialExpired: DoEnterLicenseKey(); break;

				default: MessageBox.Show("Your license has already been activated. Thank you for purchasing "+
												Boot.AppName+".",Boot.AppName+" License",
												MessageBoxButtons.OK,MessageBoxIcon.Information);
							break;
			}
		}
		public void DoPreferences()
		{
			if(m_preferencesBox==null)
			{
				m_preferencesBox=new AppPreferences();
				m_preferencesBox.ShowDialog();
				m_preferencesBox.Dispose();
				m_preferencesBox=null;
				
				// Repaints the low-level panel after the dialog closes so it reflects any changed
				// settings.
				m_appPanel.LowLevelPanel.Refresh();
			}
		}
		public void DoAboutBox()
		{
			if(m_aboutBox==null)
			{
				m_aboutBox=new AboutBox();
				m_aboutBox.ShowDialog();
				m_aboutBox.Dispose();
				m_aboutBox=null;
			}
		}
		public void DoAutoUpdateDialog(bool bRefreshResult)
		{
			if(m_updateDialog==null)
			{
				// The Help menu passes true to fetch a fresh result before showing the dialog; the
				// automatic path passes false because it already has one.
				if(bRefreshResult) Boot.AutoUpdate.RecheckForUpdates();

				m_updateDialog=new AutoUpdateDialog();
				m_updateDialog.ShowDialog();
				m_updateDialog.Dispose();
				m_updateDialog=null;
			}
		}
		private void OnPaintMenu(object sender,PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			StringFormat sf=new StringFormat();
			sf.Alignment=StringAlignment.Far;
			sf.LineAlignment=StringAlignment.Center;
			Font fontBold=new Font(m_menu.Font,FontStyle.Bold);

			if(!Boot.LicenseKey.Valid)
			{
                // 30 days remaining gives "day 1 of 30", 1 gives "day 30", and 0 gives day 31,
                // which shows "has EXPIRED".
                int day=31-Boot.TrialDaysRemaining;
				string text=Boot.AppName+" trial"+(day>30 ? " has EXPIRED" : " - day "+day+" of 30");
				
				// The notice is drawn right-aligned and vertically centred, 3 pixels from the menu
				// bar's right edge.
				using(Brush brush=new SolidBrush(LayerUtilities.ToColour(0xffbb0000)))
					g.DrawString(text,fontBold,brush,
						new Rectangle(new Point(0,0),new Size(m_menu.Size.Width-3,m_menu.Size.Height)),sf);
			}
			fontBold.Dispose();
			sf.Dispose();
		}
		private void OnClosing(Object sender,FormClosingEventArgs e)
		{
			// Saved here and read back by the constructor on the next start.
			Properties.Settings.Default.ClientWidth=ClientSize.Width;
			Properties.Settings.Default.ClientHeight=ClientSize.Height;
			Properties.Settings.Default.Save();
		}
		private void OnShown(Object sender, EventArgs e)
        {
            // if the driver is not installed, offer to install it
            if (!LayerViewDriverInstaller.IsDriverInstalled())
            {
                using (DriverInstallDialog dialog = new DriverInstallDialog())
                    dialog.ShowDialog();
            }
            
            // do license stuff
            switch (Boot.LicenseStatus)
            {
                case LicenseStatus.Trial:
                case LicenseStatus.TrialExpired:
                    new TrialDialog(this).ShowDialog();
                    // Status is read again after the trial dialog. If it is now TrialExpired, the
                    // panel is hidden and the form closes; any other status keeps the window open.
                    if (Boot.LicenseStatus == LicenseStatus.TrialExpired)
                    {
                        m_appPanel.Visible = false;
                        Close();
                    }
                    break;
                // Other statuses need no action when the form is shown.
                case LicenseStatus.LicensedUnactivated: DoActivateLicense(); break;
            }
        }
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components!=null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout. It wires every menu item's Click to OnClickMenuItem, the menu's Paint
		/// to OnPaintMenu, Shown to OnShown, and FormClosing to OnClosing.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(AppForm));
			this.m_menu=new System.Windows.Forms.MenuStrip();
			this.m_mFile=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mFileNew=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mFileOpen=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1=new System.Windows.Forms.ToolStripSeparator();
			this.m_mFileSave=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2=new System.Windows.Forms.ToolStripSeparator();
			this.m_mFileExit=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mView=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mViewLowLevel=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mViewAppLayer=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3=new System.Windows.Forms.ToolStripSeparator();
			this.m_mViewDataLink=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mViewNetwork=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mViewTransport=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mViewApplication=new System.Windows.Forms.ToolStripMenuItem();
			this.traceToolStripMenuItem=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mTraceBeginTrace=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mTraceStopTrace=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mTools=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mToolsColours=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4=new System.Windows.Forms.ToolStripSeparator();
			this.m_mToolsCreateFilter=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mToolsFilters=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mHelp=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mHelpManual=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5=new System.Windows.Forms.ToolStripSeparator();
			this.m_mHelpLicenseKey=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mHelpActivateLicense=new System.Windows.Forms.ToolStripMenuItem();
			this.m_mHelpCheckForUpdates=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1=new System.Windows.Forms.ToolStripSeparator();
			this.m_mHelpAbout=new System.Windows.Forms.ToolStripMenuItem();
			this.m_appPanel=new LayerView.AppPanel();
			this.m_mToolsPreferences=new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6=new System.Windows.Forms.ToolStripSeparator();
			this.m_menu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_menu
			// 
			this.m_menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mFile,
            this.m_mView,
            this.traceToolStripMenuItem,
            this.m_mTools,
            this.m_mHelp});
			this.m_menu.Location=new System.Drawing.Point(0,0);
			this.m_menu.Name="m_menu";
			this.m_menu.Size=new System.Drawing.Size(640,24);
			this.m_menu.TabIndex=0;
			this.m_menu.Text="Menu";
			this.m_menu.Paint+=new System.Windows.Forms.PaintEventHandler(this.OnPaintMenu);
			// 
			// m_mFile
			// 
			this.m_mFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mFileNew,
            this.m_mFileOpen,
            this.toolStripSeparator1,
            this.m_mFileSave,
            this.toolStripSeparator2,
            this.m_mFileExit});
			this.m_mFile.Name="m_mFile";
			this.m_mFile.Size=new System.Drawing.Size(38,20);
			this.m_mFile.Text="&File";
			// 
			// m_mFileNew
			// 
			this.m_mFileNew.Image=global::LayerView.Properties.Resources.BtnNew;
			this.m_mFileNew.Name="m_mFileNew";
			this.m_mFileNew.ShortcutKeyDisplayString="";
			this.m_mFileNew.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.N)));
			this.m_mFileNew.Size=new System.Drawing.Size(218,22);
			this.m_mFileNew.Text="&New";
			this.m_mFileNew.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mFileOpen
			// 
			this.m_mFileOpen.Image=global::LayerView.Properties.Resources.BtnOpen;
			this.m_mFileOpen.Name="m_mFileOpen";
			this.m_mFileOpen.ShortcutKeyDisplayString="";
			this.m_mFileOpen.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.O)));
			this.m_mFileOpen.Size=new System.Drawing.Size(218,22);
			this.m_mFileOpen.Text="&Open...";
			this.m_mFileOpen.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name="toolStripSeparator1";
			this.toolStripSeparator1.Size=new System.Drawing.Size(215,6);
			// 
			// m_mFileSave
			// 
			this.m_mFileSave.Image=global::LayerView.Properties.Resources.BtnSave;
			this.m_mFileSave.Name="m_mFileSave";
			this.m_mFileSave.ShortcutKeyDisplayString="";
			this.m_mFileSave.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.S)));
			this.m_mFileSave.Size=new System.Drawing.Size(218,22);
			this.m_mFileSave.Text="&Save Packet Trace...";
			this.m_mFileSave.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name="toolStripSeparator2";
			this.toolStripSeparator2.Size=new System.Drawing.Size(215,6);
			// 
			// m_mFileExit
			// 
			this.m_mFileExit.Name="m_mFileExit";
			this.m_mFileExit.Size=new System.Drawing.Size(218,22);
			this.m_mFileExit.Text="E&xit";
			this.m_mFileExit.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mView
			// 
			this.m_mView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mViewLowLevel,
            this.m_mViewAppLayer,
            this.toolStripSeparator3,
            this.m_mViewDataLink,
            this.m_mViewNetwork,
            this.m_mViewTransport,
            this.m_mViewApplication});
			this.m_mView.Name="m_mView";
			this.m_mView.Size=new System.Drawing.Size(45,20);
			this.m_mView.Text="&View";
			// 
			// m_mViewLowLevel
			// 
			this.m_mViewLowLevel.Name="m_mViewLowLevel";
			this.m_mViewLowLevel.ShortcutKeyDisplayString="";
			this.m_mViewLowLevel.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.L)));
			this.m_mViewLowLevel.Size=new System.Drawing.Size(191,22);
			this.m_mViewLowLevel.Text="Low Level";
			this.m_mViewLowLevel.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mViewAppLayer
			// 
			this.m_mViewAppLayer.Name="m_mViewAppLayer";
			this.m_mViewAppLayer.ShortcutKeyDisplayString="";
			this.m_mViewAppLayer.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.R)));
			this.m_mViewAppLayer.Size=new System.Drawing.Size(191,22);
			this.m_mViewAppLayer.Text="Conversations";
			this.m_mViewAppLayer.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name="toolStripSeparator3";
			this.toolStripSeparator3.Size=new System.Drawing.Size(188,6);
			// 
			// m_mViewDataLink
			// 
			this.m_mViewDataLink.Checked=true;
			this.m_mViewDataLink.CheckOnClick=true;
			this.m_mViewDataLink.CheckState=System.Windows.Forms.CheckState.Checked;
			this.m_mViewDataLink.Name="m_mViewDataLink";
			this.m_mViewDataLink.Size=new System.Drawing.Size(191,22);
			this.m_mViewDataLink.Text="Data Link Layer";
			this.m_mViewDataLink.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mViewNetwork
			// 
			this.m_mViewNetwork.Checked=true;
			this.m_mViewNetwork.CheckOnClick=true;
			this.m_mViewNetwork.CheckState=System.Windows.Forms.CheckState.Checked;
			this.m_mViewNetwork.Name="m_mViewNetwork";
			this.m_mViewNetwork.Size=new System.Drawing.Size(191,22);
			this.m_mViewNetwork.Text="Network Layer";
			this.m_mViewNetwork.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mViewTransport
			// 
			this.m_mViewTransport.Checked=true;
			this.m_mViewTransport.CheckOnClick=true;
			this.m_mViewTransport.CheckState=System.Windows.Forms.CheckState.Checked;
			this.m_mViewTransport.Name="m_mViewTransport";
			this.m_mViewTransport.Size=new System.Drawing.Size(191,22);
			this.m_mViewTransport.Text="Transport Layer";
			this.m_mViewTransport.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mViewApplication
			// 
			this.m_mViewApplication.Checked=true;
			this.m_mViewApplication.CheckOnClick=true;
			this.m_mViewApplication.CheckState=System.Windows.Forms.CheckState.Checked;
			this.m_mViewApplication.Name="m_mViewApplication";
			this.m_mViewApplication.Size=new System.Drawing.Size(191,22);
			this.m_mViewApplication.Text="Application Layer";
			this.m_mViewApplication.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// traceToolStripMenuItem
			// 
			this.traceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mTraceBeginTrace,
            this.m_mTraceStopTrace});
			this.traceToolStripMenuItem.Name="traceToolStripMenuItem";
			this.traceToolStripMenuItem.Size=new System.Drawing.Size(48,20);
			this.traceToolStripMenuItem.Text="T&race";
			// 
			// m_mTraceBeginTrace
			// 
			this.m_mTraceBeginTrace.Name="m_mTraceBeginTrace";
			this.m_mTraceBeginTrace.ShortcutKeys=((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.T)));
			this.m_mTraceBeginTrace.Size=new System.Drawing.Size(241,22);
			this.m_mTraceBeginTrace.Text="&Begin Packet Trace";
			this.m_mTraceBeginTrace.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mTraceStopTrace
			// 
			this.m_mTraceStopTrace.Name="m_mTraceStopTrace";
			this.m_mTraceStopTrace.ShortcutKeys=((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Shift)
						|System.Windows.Forms.Keys.T)));
			this.m_mTraceStopTrace.Size=new System.Drawing.Size(241,22);
			this.m_mTraceStopTrace.Text="&Stop Packet Trace";
			this.m_mTraceStopTrace.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mTools
			// 
			this.m_mTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mToolsColours,
            this.toolStripSeparator4,
            this.m_mToolsCreateFilter,
            this.m_mToolsFilters,
            this.toolStripSeparator6,
            this.m_mToolsPreferences});
			this.m_mTools.Name="m_mTools";
			this.m_mTools.Size=new System.Drawing.Size(48,20);
			this.m_mTools.Text="&Tools";
			// 
			// m_mToolsColours
			// 
			this.m_mToolsColours.Image=global::LayerView.Properties.Resources.BtnColour;
			this.m_mToolsColours.Name="m_mToolsColours";
			this.m_mToolsColours.ShortcutKeyDisplayString="";
			this.m_mToolsColours.ShortcutKeys=((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Shift)
						|System.Windows.Forms.Keys.C)));
			this.m_mToolsColours.Size=new System.Drawing.Size(260,22);
			this.m_mToolsColours.Text="Packet &Colours...";
			this.m_mToolsColours.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name="toolStripSeparator4";
			this.toolStripSeparator4.Size=new System.Drawing.Size(257,6);
			// 
			// m_mToolsCreateFilter
			// 
			this.m_mToolsCreateFilter.Name="m_mToolsCreateFilter";
			this.m_mToolsCreateFilter.ShortcutKeys=((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Shift)
						|System.Windows.Forms.Keys.R)));
			this.m_mToolsCreateFilter.Size=new System.Drawing.Size(260,22);
			this.m_mToolsCreateFilter.Text="Create &Packet Filter...";
			this.m_mToolsCreateFilter.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mToolsFilters
			// 
			this.m_mToolsFilters.Name="m_mToolsFilters";
			this.m_mToolsFilters.ShortcutKeys=((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control|System.Windows.Forms.Keys.Shift)
						|System.Windows.Forms.Keys.F)));
			this.m_mToolsFilters.Size=new System.Drawing.Size(260,22);
			this.m_mToolsFilters.Text="Saved Packet &Filters...";
			this.m_mToolsFilters.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mHelp
			// 
			this.m_mHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mHelpManual,
            this.toolStripSeparator5,
            this.m_mHelpLicenseKey,
            this.m_mHelpActivateLicense,
            this.m_mHelpCheckForUpdates,
            this.toolStripMenuItem1,
            this.m_mHelpAbout});
			this.m_mHelp.Name="m_mHelp";
			this.m_mHelp.Size=new System.Drawing.Size(45,20);
			this.m_mHelp.Text="&Help";
			// 
			// m_mHelpManual
			// 
			this.m_mHelpManual.Name="m_mHelpManual";
			this.m_mHelpManual.ShortcutKeys=System.Windows.Forms.Keys.F1;
			this.m_mHelpManual.Size=new System.Drawing.Size(181,22);
			this.m_mHelpManual.Text="Manual...";
			this.m_mHelpManual.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name="toolStripSeparator5";
			this.toolStripSeparator5.Size=new System.Drawing.Size(178,6);
			// 
			// m_mHelpLicenseKey
			// 
			this.m_mHelpLicenseKey.Name="m_mHelpLicenseKey";
			this.m_mHelpLicenseKey.Size=new System.Drawing.Size(181,22);
			this.m_mHelpLicenseKey.Text="Enter &License Key...";
			this.m_mHelpLicenseKey.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mHelpActivateLicense
			// 
			this.m_mHelpActivateLicense.Name="m_mHelpActivateLicense";
			this.m_mHelpActivateLicense.Size=new System.Drawing.Size(181,22);
			this.m_mHelpActivateLicense.Text="A&ctivate License...";
			this.m_mHelpActivateLicense.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_mHelpCheckForUpdates
			// 
			this.m_mHelpCheckForUpdates.Name="m_mHelpCheckForUpdates";
			this.m_mHelpCheckForUpdates.Size=new System.Drawing.Size(181,22);
			this.m_mHelpCheckForUpdates.Text="Check for Updates...";
			this.m_mHelpCheckForUpdates.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name="toolStripMenuItem1";
			this.toolStripMenuItem1.Size=new System.Drawing.Size(178,6);
			// 
			// m_mHelpAbout
			// 
			this.m_mHelpAbout.Name="m_mHelpAbout";
			this.m_mHelpAbout.Size=new System.Drawing.Size(181,22);
			this.m_mHelpAbout.Text="&About";
			this.m_mHelpAbout.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// m_appPanel
			// 
			this.m_appPanel.AllowRDNSLookups=true;
			this.m_appPanel.AppFormParent=null;
			this.m_appPanel.Dock=System.Windows.Forms.DockStyle.Fill;
			this.m_appPanel.Location=new System.Drawing.Point(0,24);
			this.m_appPanel.Name="m_appPanel";
			this.m_appPanel.Size=new System.Drawing.Size(640,453);
			this.m_appPanel.TabIndex=2;
			this.m_appPanel.View=AppPanel.VIEW_LOWLEVEL;
			// 
			// m_mToolsPreferences
			// 
			this.m_mToolsPreferences.Name="m_mToolsPreferences";
			this.m_mToolsPreferences.Size=new System.Drawing.Size(260,22);
			this.m_mToolsPreferences.Text="Preferences...";
			this.m_mToolsPreferences.Click+=new System.EventHandler(this.OnClickMenuItem);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name="toolStripSeparator6";
			this.toolStripSeparator6.Size=new System.Drawing.Size(257,6);
			// 
			// AppForm
			// 
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.None;
			this.BackColor=System.Drawing.Color.White;
			this.ClientSize=new System.Drawing.Size(640,477);
			this.Controls.Add(this.m_appPanel);
			this.Controls.Add(this.m_menu);
			this.Icon=((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip=this.m_menu;
			this.Name="AppForm";
			this.Text="LayerView";
			this.Shown+=new System.EventHandler(this.OnShown);
			this.FormClosing+=new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.m_menu.ResumeLayout(false);
			this.m_menu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// Used by SetSniffing to re-invoke itself on the UI thread.
		/// </summary>
		private delegate void SetSniffingDelegate(bool bSniffing);
	}
}

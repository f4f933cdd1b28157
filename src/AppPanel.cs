/*
 * Hosts the main capture view: a toolbar plus a low-level packet panel and a sessions panel that
 * share one area, with one of the two visible at a time. It owns the current PacketDump and the
 * PacketSniffer. It re-raises the dump's change events to its own PacketDumpChanged subscribers.
 * It sends open, save, new, filter and capture commands to modal dialogs, PCAPFile and the
 * sniffer. View and sniffing changes go to the toolbar and, once AppFormParent is set, to the
 * owning form, and several commands write the form's Filename, so AppFormParent must be assigned
 * before they run.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace LayerView
{
	public class AppPanel
        :   Panel
	{
        /// <summary>
        /// View codes taken by SetView: VIEW_LOWLEVEL shows the low-level panel and VIEW_SESSIONS
        /// the sessions panel.
        /// </summary>
        public static readonly ushort   VIEW_LOWLEVEL       = 1;
        public static readonly ushort   VIEW_SESSIONS       = 2;
		/// <summary>
		/// Raised with this panel as sender, both when SetPacketDump installs a dump
		/// (NEW_DUMP_LOADED) and whenever the installed dump raises its own change event.
		/// </summary>
		public event EventHandler<PacketDumpChangedEventArgs> PacketDumpChanged;

        private AppForm                 m_appForm;
        private LowLevelPanel           m_lowLevelPanel;
        private SessionsPanel           m_sessionsPanel;
        private AppPanelToolbar         m_toolbar;
        /// <summary>
        /// Each dialog field is non-null only while its modal dialog is open, and the matching
        /// Do... method does nothing while it is set.
        /// </summary>
        private PacketColoursDialog     m_packetColours;
        private FilterRuleDialog        m_createPacketFilter;
        private FilterRulesDialog       m_packetFilters;
        private BeginCaptureDialog      m_beginCapture;
        private ushort                  m_view              = VIEW_LOWLEVEL;
        private bool                    m_bAllowLookups;
        private PacketDump              m_dump;
        private PacketSniffer           m_sniffer;

        private System.ComponentModel.IContainer components = null;
        public AppPanel()
        {
            // SetPacketDump runs before Init, so the child panels are still null at that point
            // (RebuildData checks for this) and no one has subscribed to PacketDumpChanged yet.
            InitializeComponent();
            // Stops any running capture when the control is disposed.
            Disposed               += new EventHandler(OnDisposed);
            SetPacketDump( new PacketDump(this) );
            m_bAllowLookups         = true;
            m_sniffer               = new PacketSniffer(this);
            Init();
        }
        protected void OnDisposed(object sender,EventArgs e)
        {
            StopSniffing();
        }

        private void Init()
        {         
            // Both panels fill the same area; SetView decides which one is visible.
            m_sessionsPanel         = new SessionsPanel(this);
            m_sessionsPanel.Dock    = DockStyle.Fill;
            Controls.Add(m_sessionsPanel);

            m_lowLevelPanel         = new LowLevelPanel(this);
            m_lowLevelPanel.Dock    = DockStyle.Fill;
            Controls.Add(m_lowLevelPanel);

            // Added last, so WinForms docks it first at the top, and the two Fill panels share the
            // space below it.
            m_toolbar               = new AppPanelToolbar(this);
            m_toolbar.Dock          = DockStyle.Top;
            m_toolbar.Height        = 54; //fudge alert
            Controls.Add(m_toolbar);

            SetView(VIEW_LOWLEVEL);
            SetSniffing(false);
        }
		public LowLevelPanel LowLevelPanel
		{
			get { return m_lowLevelPanel; }
		}
		public SessionsPanel SessionsPanel
		{
			get { return m_sessionsPanel; }
		}
		public AppForm AppFormParent
		{
			get { return m_appForm; }
			set { m_appForm = value; }
		}
		public bool AllowRDNSLookups
		{
			get { return m_bAllowLookups; }
			set { m_bAllowLookups = value; }
		}
		public ushort View
		{
			get { return m_view; }
			set { SetView(value); }
		}
		/// <summary>
		/// The toolbar and the form receive the raw value; any value other than the two constants
		/// hides both panels.
		/// </summary>
		private void SetView(ushort view)
		{
            m_view          =  view;
            m_lowLevelPanel.Visible = (view == VIEW_LOWLEVEL);
            m_sessionsPanel.Visible = (view == VIEW_SESSIONS);
            m_toolbar.SetView(view);
            if(m_appForm != null)
                m_appForm.SetView(view);
		}
        /// <summary>
        /// Only updates the toolbar and form state; it does not start or stop the sniffer.
        /// </summary>
        public void SetSniffing(bool bSniffing)
        {
            m_toolbar.SetSniffing(bSniffing);
            if(m_appForm != null)
                m_appForm.SetSniffing(bSniffing);
        }
		/// <summary>
		/// Keeps the dump's filter and the toolbar display in step; FilterSession and the filter
		/// dialog both go through here.
		/// </summary>
		public void SetFilter(PacketFilter filter)
		{
            m_dump.Filter   = filter;
            m_toolbar.SetFilter(filter);
		}
        /// <summary>
        /// Builds a filter for one session's packets, matching both directions. For Layer4Protocol
        /// "TCP" the forward clause reads "(ipv4 &amp;&amp; tcp &amp;&amp; ipv4.srcip=L &amp;&amp;
        /// ipv4.dstip=R &amp;&amp; tcp.srcport=LP &amp;&amp; tcp.dstport=RP)", and the reverse
        /// clause swaps src and dst.
        /// </summary>
        public void FilterSession(Session s,bool bInclude)
        {
            string   layer4Lower     = s.Layer4Protocol.ToLower();
            string   forwardDirection="("+"ipv4"+
                                        " && "+layer4Lower+
                                        " && "+"ipv4.srcip"+"="+s.LocalAddress+
                                        " && "+"ipv4.dstip"+"="+s.RemoteAddress+
                                        " && "+layer4Lower+".srcport"+"="+s.LocalPort+
                                        " && "+layer4Lower+".dstport"+"="+s.RemotePort+")";

            string   reverseDirection="("+"ipv4"+
                                        " && "+layer4Lower+
                                        " && "+"ipv4.dstip"+"="+s.LocalAddress+
                                        " && "+"ipv4.srcip"+"="+s.RemoteAddress+
                                        " && "+layer4Lower+".dstport"+"="+s.LocalPort+
                                        " && "+layer4Lower+".srcport"+"="+s.RemotePort+")";

            string   sessionFilterText=forwardDirection+" || "+reverseDirection;

            // Including replaces the current filter with just this session; excluding keeps the
            // current filter and adds a negation.
            if(bInclude)
            {
                PacketFilter    f=new PacketFilter(sessionFilterText);
                SetFilter(f);
            }
            else
            {
                PacketFilter    f=m_dump.Filter;
                string          filterText=(f==null)?null:f.FilterExpression;
                // With current filter "udp" the result is "(udp) && !(session)"; a null, empty or
                // whitespace-only filter gives just "!(session)".
                PacketFilter    f2=new PacketFilter((((filterText!=null) && !filterText.Trim().Equals(""))?
                                                        ("("+filterText+") && "):"") + "!("+sessionFilterText+")");
                SetFilter(f2);
            }
        }
        /// <summary>
        /// nPacketFilter is passed to the sniffer unchanged.
        /// </summary>
        public void StartSniffing(uint nPacketFilter)
        {
            if(m_beginCapture == null)
            {
                m_beginCapture      = new BeginCaptureDialog(this);
                // The dialog is only shown if it has not already been disposed by the time its
                // constructor returns.
                if(!m_beginCapture.IsDisposed)
                {
                    if(m_beginCapture.ShowDialog() == DialogResult.OK)
                    {
                        ulong   nMAC    = m_beginCapture.MACAddress;
                        // A MAC value of zero leaves capture not started, even after OK.
                        if(nMAC > 0)
                        {
                            m_sniffer.Start(nMAC, nPacketFilter);
                        }
                    }
                    // The dialog is disposed whatever the result, and the field is cleared so a
                    // later call can open it again.
                    m_beginCapture.Dispose();
                }
                m_beginCapture      = null;
            }
        }
        public void StopSniffing()
        {
            m_sniffer.Stop();
        }
        public PacketDump PacketDump
        {
            get { return m_dump; }
        }
        /// <summary>
        /// dump must be non-null. The old dump is unlinked from this panel and the views are
        /// rebuilt, and only then are subscribers told that a new dump was loaded.
        /// </summary>
        public void SetPacketDump(PacketDump dump)
        {
            if(m_dump != null)
                m_dump.AppPanel = null;
            dump.AppPanel   = this;
            m_dump          = dump;
            RebuildData();
            dump.PacketDumpChanged  += new EventHandler<PacketDumpChangedEventArgs>(OnPacketDumpChanged);
            if(PacketDumpChanged!=null)
                PacketDumpChanged(this, new PacketDumpChangedEventArgs(PacketDumpEventType.NEW_DUMP_LOADED, dump));
        }
        /// <summary>
        /// Forwards the dump's event with this panel as sender, so subscribers only need to watch
        /// AppPanel.
        /// </summary>
        private void OnPacketDumpChanged(object sender, PacketDumpChangedEventArgs e)
        {
            if (PacketDumpChanged != null)
                PacketDumpChanged(this, e);
        }
		/// <summary>
		/// SessionsPanel.UpdateData has an empty body, so only the low-level panel reacts here.
		/// </summary>
		public void UpdateData(Session updated)
		{
            m_lowLevelPanel.UpdateData(updated);
            m_sessionsPanel.UpdateData(updated);
		}
        public void UpdatePacketFilters()
        {
            m_toolbar.UpdatePacketFilters();
        }
        /// <summary>
        /// The null checks matter because the constructor calls this before Init has created the
        /// panels.
        /// </summary>
        public void RebuildData()
        {
            if(m_lowLevelPanel != null)
                m_lowLevelPanel.RebuildList();
            if(m_sessionsPanel != null)
                m_sessionsPanel.Invalidate();
        }
		public void DoCopy()
		{
            m_lowLevelPanel.DoCopy();
		}
		/// <summary>
		/// Disposes the dialog after use whether or not a file was chosen.
		/// </summary>
		public void DoFileOpen()
		{
			OpenFileDialog	dlog		= new OpenFileDialog();
			dlog.Filter					= "PCAP Files (*.pcap)|*.pcap|All Files (*.*)|*.*";
			if(dlog.ShowDialog() == DialogResult.OK)
                DoFileOpen(dlog.FileName);
			dlog.Dispose();
		}
        public void DoFileOpen(string filename)
        {
            try
            {
                PCAPFile        pcap=new PCAPFile(filename);
                if(pcap.CanRead())
                {
                    // With the NameLookups setting off, no prompt is shown and the answer counts
                    // as No.
                    DontShowMessageBox  dsmb    = Properties.Settings.Default.NameLookups?
                        new DontShowMessageBox(
                            "hostnamelookup",
                            "Loading PCAP File",
                            "The PCAP file format does not save host names (for example www.vendor.example for 203.0.113.48). If you wish to see the host names in the low level and conversations views, LayerView will need to look these up separately now.\r\nWould you like to look up host names?"
                            ):null;
                    DialogResult    dr=(dsmb==null)?DialogResult.No:dsmb.GetResult();
                    // Cancel abandons the load and keeps the current dump; Yes makes ReadFile look
                    // up host names while reading, and No reads without lookups.
                    if(dr!=DialogResult.Cancel)
                    {
                        PacketDump  dump=pcap.ReadFile(dr==DialogResult.Yes);
                        SetPacketDump(dump);
                        // Needs AppFormParent to be set; if it is null the resulting exception is
                        // caught below and reported as a failed open.
                        m_appForm.Filename = filename;
                    }
                }
            }
            catch(Exception x)
            {
                // Any failure while reading goes to the console and is told to the user, and the
                // shown dump is not replaced.
                Console.Write(x.StackTrace);
                MessageBox.Show("Open file failed - the file could not be read as a PCAP trace", Boot.AppName,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public void DoFileSave()
        {
            SaveFileDialog  dlog            = new SaveFileDialog();
            dlog.AddExtension               = true;
            dlog.DefaultExt                 = "pcap";
            dlog.Filter                     = "PCAP Files (*.pcap)|*.pcap|All Files (*.*)|*.*";
            if(dlog.ShowDialog() == DialogResult.OK)
                DoFileSave(dlog.FileName);
            dlog.Dispose();
        }
        /// <summary>
        /// Saves the current dump to filename, retrying until the save succeeds or the user picks
        /// Cancel. Each attempt uses a fresh PCAPFile, and the form's Filename changes only on
        /// success.
        /// </summary>
        private void DoFileSave(string filename)
        {
			bool		bSucceeded	= false;
			while(!bSucceeded)
			{
				bSucceeded	= new PCAPFile(filename).SaveFile(m_dump);
				if(bSucceeded)
				{
					m_appForm.Filename = filename;
				}
				else
				{
					DialogResult	dr=MessageBox.Show(
						"Save file failed - check that you have sufficient disk space and privileges to write to the chosen location",
						Boot.AppName,
						MessageBoxButtons.RetryCancel,
						MessageBoxIcon.Error);
					if(dr==DialogResult.Cancel)
						return;
				}
			}
        }
        /// <summary>
        /// Replaces the dump with an empty one and clears the form's file name.
        /// </summary>
        public void DoFileNew()
        {
            SetPacketDump(new PacketDump(this));
            m_appForm.Filename = null;
        }
        /// <summary>
        /// Modal; the field stays set while the dialog is open, so a second request in that time is
        /// ignored.
        /// </summary>
        public void DoPacketColoursDialog()
        {
            if(m_packetColours == null)
            {
                m_packetColours         = new PacketColoursDialog();
                m_packetColours.ShowDialog();
                m_packetColours.Dispose();
                m_packetColours         = null;
            }
        }
        public void DoCreatePacketFilterDialog()
        {
            if(m_createPacketFilter == null)
            {
                m_createPacketFilter    = new FilterRuleDialog();
                // Only an OK result replaces the current filter with one built from the text
                // entered in the dialog.
                if(m_createPacketFilter.ShowDialog() == DialogResult.OK)
                {
                    SetFilter(new PacketFilter(m_createPacketFilter.FilterText));
                }
                m_createPacketFilter.Dispose();
                m_createPacketFilter    = null;
            }
        }
        public void DoPacketFiltersDialog()
        {
            if(m_packetFilters == null)
            {
                // The dialog receives this panel, and the field is cleared once it closes.
                m_packetFilters         = new FilterRulesDialog(this);
                m_packetFilters.ShowDialog();
                m_packetFilters.Dispose();
                m_packetFilters         = null;
            }
        }
        
		/// <summary>
		/// Disposes the designer container on explicit disposal; the Disposed handler stops the
		/// sniffer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}

/*
 * Draws the strip between the menus and the main window, and hosts the view toggles, the file,
 * capture, copy and colour buttons, and a filter combo box, passing user actions on to the owning
 * AppPanel. Controls are created once in Init but get their positions while painting: OnPaint
 * works out the tab geometry, hands the top band to DoLayoutToolbar and places the filter box and
 * its two buttons itself. The filter box keeps up to ten recent expressions mirrored into
 * Properties.Settings. SetView and SetSniffing let the panel push its state back so the toggles
 * and the start/stop button match it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Management;

namespace LayerView {
	/// <summary>
	/// Class that forms the top of the application screen, between
	/// the menubars and the main window. It contains a toolbar that
	/// documents all the operations the main program can perform.
	/// 
	/// </summary>
	internal class AppPanelToolbar : ContainerControl {
		/// <summary>
		/// Target of every action; the handlers use it without a null check, so the constructor
		/// argument must not be null.
		/// </summary>
		private AppPanel m_appPanel;
		private ToolbarButton m_new;
		private ToolbarButton m_open;
		private ToolbarButton m_save;
		private ToolbarButton m_copy;
		private ToolbarButton m_go;
		private ToolbarButton m_colour;
		private ToolbarButton m_filter;
		private ToolbarButton m_clearFilter;
		private ToolbarButton m_viewLowlevel;
		private ToolbarButton m_viewSessions;
		private ComboBox m_filterBox;
		/// <summary>
		/// Last band passed to DoLayoutToolbar. X is 195 on every paint, so the first paint never
		/// matches the default empty rectangle and always lays the buttons out.
		/// </summary>
		private Rectangle m_rToolbar;

		public AppPanelToolbar(AppPanel appPanel) {
			m_appPanel = appPanel;

			// Init must come first because it creates m_filterBox, which LoadFilterItems fills.
			Init();
			LoadFilterItems();

			Font = new Font("Segoe UI", Font.Size);
			// The combo box gets the same font explicitly once the control's font has been
			// replaced.
			m_filterBox.Font = Font;
		}

		private void Init() {
			// Add paint event handler
			Paint += new PaintEventHandler(OnPaint);

			// Create the filter box
			m_filterBox = new ComboBox();
			// Typed text is applied only on Return, while picking a history entry applies it at
			// once.
			m_filterBox.KeyDown += new KeyEventHandler(OnFilterBoxKeyDown);
			m_filterBox.SelectedIndexChanged += new EventHandler(OnFilterBoxSelectedIndexChanged);
			this.Controls.Add(m_filterBox);

			// Create viewswitch buttons and add them to the control
			m_viewLowlevel = new ToolbarButton(ToolbarButton.TYPE_TOGGLE, Properties.Resources.BtnLowLevel, "Low Level", "Low Level");
			m_viewLowlevel.Location = new Point(5, 5);
			m_viewLowlevel.Size = new Size(85, 45);
			// Pressed state of the two view buttons is set through SetView from the panel's
			// current view.
			m_viewLowlevel.AutoToggle = false;
			m_viewLowlevel.UnpressedTextColour = Color.White;
			m_viewLowlevel.Click += new EventHandler(OnClickViewSwitch);
			this.Controls.Add(m_viewLowlevel);
			m_viewSessions = new ToolbarButton(ToolbarButton.TYPE_TOGGLE, Properties.Resources.BtnSession, "Conversations", "Conversations");
			m_viewSessions.Location = new Point(95, 5);
			m_viewSessions.Size = new Size(85, 45);
			m_viewSessions.AutoToggle = false;
			m_viewSessions.UnpressedTextColour = Color.White;
			m_viewSessions.Click += new EventHandler(OnClickViewSwitch);
			this.Controls.Add(m_viewSessions);

			// Create normal toolbar buttons and add them to the control
			m_save = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnSave, "Save This Packet Trace");
			DoAddToolbarButton(m_save);
			m_open = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnOpen, "Load A Packet Trace");
			DoAddToolbarButton(m_open);
			m_new = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnNew, "Clear Packet Trace (New File)");
			DoAddToolbarButton(m_new);
			m_copy = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnCopy, "Copy");
			DoAddToolbarButton(m_copy);
			// The two images and tooltips share one index: 0 means start and 1 means stop.
			// OnClickToolbarButton reads it to choose the action, and SetSniffing writes it.
			m_go = new ToolbarButton(ToolbarButton.TYPE_NORMAL,
									 new Bitmap[] { Properties.Resources.BtnGo, Properties.Resources.BtnStop },
									 new string[] { "Start Packet Trace", "Stop Packet Trace" },
									 null);
			DoAddToolbarButton(m_go);
			m_colour = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnColour, "Edit Packet Colouring");
			DoAddToolbarButton(m_colour);
			m_filter = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnFilter, "Packet Filters");
			DoAddToolbarButton(m_filter);
			m_clearFilter = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Properties.Resources.BtnClearFilter, "Clear Filter");
			DoAddToolbarButton(m_clearFilter);
		}

		/// <summary>
		/// Buttons get no bounds here; DoLayoutToolbar or OnPaint places them. All of them share
		/// the one click handler.
		/// </summary>
		private void DoAddToolbarButton(ToolbarButton b) {
			this.Controls.Add(b);
			b.Click += new EventHandler(OnClickToolbarButton);
		}

		private void OnFilterBoxKeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return) {
				m_appPanel.SetFilter(new PacketFilter(m_filterBox.Text));
			}
		}

		private void OnFilterBoxSelectedIndexChanged(object sender, EventArgs e) {
			m_appPanel.SetFilter(new PacketFilter(m_filterBox.Text));
		}

		/// <summary>
		/// A null filter or a null expression clears the text without touching the history.
		/// Non-empty trimmed text is appended only if absent, and the oldest entry at index 0 is
		/// dropped beyond ten. For example, ten entries plus "tcp" gives eleven, then the first is
		/// removed, leaving ten with "tcp" last.
		/// </summary>
		public void SetFilter(PacketFilter filter) {
			string s = filter == null || filter.FilterExpression == null ? "" : filter.FilterExpression.Trim();
			m_filterBox.Text = s;

			// Make sure this is not a duplicate
			if (s.Length > 0 && !m_filterBox.Items.Contains(s)) {
				m_filterBox.Items.Add(s);

				// Keep a maximum of 10 filter expressions in the box
				while (m_filterBox.Items.Count > 10) {
					m_filterBox.Items.RemoveAt(0);
				}

				// Save them to settings
				SaveFilterItems();
			}
		}

		/// <summary>
		/// Copies the whole list, in display order, into a new collection. Only the in-memory
		/// setting is replaced; this method does not write it to disk.
		/// </summary>
		private void SaveFilterItems() {
			System.Collections.Specialized.StringCollection c = new System.Collections.Specialized.StringCollection();
			for (int i=0 ; i<m_filterBox.Items.Count ; i++) {
				c.Add((string)m_filterBox.Items[i]);
			}
			Properties.Settings.Default.RecentFilters = c;
		}

		public void LoadFilterItems() {
			m_filterBox.Items.Clear();
			System.Collections.Specialized.StringCollection c = Properties.Settings.Default.RecentFilters;
			// A missing setting leaves the box empty instead of failing.
			for (int i=0 ; c!=null && i<c.Count ; i++) {
				m_filterBox.Items.Add(c[i]);
			}
		}

		public void UpdatePacketFilters() {
		}

		/// <summary>
		/// The outline runs from the bottom-left (0,53) up to the origin, across to x=175, then
		/// bends down over lip=20 pixels to y=27 and runs to the right edge, then down to y=53.
		/// That gives x = 165+10+20 = 195, the left edge of the button band and of the filter
		/// strip.
		/// </summary>
		private void OnPaint(object sender, PaintEventArgs e) {
			// Get some easy graphics objects
			Graphics g = e.Graphics;

			// A little bit of a toolbar-typical path for the pretty blue layer with tabbed border
			g.SmoothingMode = SmoothingMode.HighQuality;
			GraphicsPath path = new GraphicsPath();
			int bplace = 10;
			int blayer = 165;
			int heightToolbar = 26;
			int heightBlueTab = 26;
			int wbutton = 23;
			int hbutton = 23;
			int lip = 20;
			int w = Size.Width;
			int h = Size.Height;
			path.AddLine(0, 1+heightToolbar+heightBlueTab, 0, 0);
			path.AddLine(0, 0, blayer+bplace, 0);
			path.AddBezier(1+blayer+bplace, 1, 1+blayer+bplace+lip, 1, 1+blayer+bplace, 1+heightToolbar, 1+blayer+bplace+lip, 1+heightToolbar);
			path.AddLine(1+blayer+bplace+20, 1+heightToolbar, w, 1+heightToolbar);
			path.AddLine(w, 1+heightToolbar, w, 1+heightToolbar+heightBlueTab);
			Pen bpen = new Pen(LayerUtilities.ToColour(0xff819ec4), 1f);
			// Fill them with a blue-white gradient
			Point p1 = new Point(blayer/2,0);
			Point p2 = new Point(blayer/2,heightToolbar+heightBlueTab);
			float[] t1 = new float[]{ 0f, 0.333f, 0.334f, 1f };
			Color[] c1 = new Color[] { LayerUtilities.ToColour(0xfffefeff), LayerUtilities.ToColour(0xffe5eaf5), LayerUtilities.ToColour(0xffd4dbed), LayerUtilities.ToColour(0xffe1e6f6)};
			Brush lgb = LayerUtilities.getGradientBrush(p1, p2, t1, c1);
			// Background covers the full 52-pixel height, with a sharp colour step at about one
			// third.
			g.FillRectangle(lgb, 0, 0, w, heightToolbar+heightBlueTab);
			// Shade
			g.TranslateTransform(1,0);
			bpen.Color = LayerUtilities.ToColour(0x60818e94);
			g.DrawPath(bpen, path);
			g.TranslateTransform(1,0);
			bpen.Color = LayerUtilities.ToColour(0x40818e94);
			g.DrawPath(bpen, path);
			g.TranslateTransform(1,0);
			bpen.Color = LayerUtilities.ToColour(0x20818e94);
			g.DrawPath(bpen, path);
			// And the border
			g.TranslateTransform(-3,0);
			bpen.Color = LayerUtilities.ToColour(0xff819ec4);
			g.DrawPath(bpen, path);
			// Fill it with a page-tab
			Point p3 = new Point(blayer/2,1);
			Point p4 = new Point(blayer/2,heightToolbar+heightBlueTab);
			float[] t2 = new float[]{ 0f, 0.5f, 0.51f, 1f };
			Color[] c2 = new Color[] { LayerUtilities.ToColour(0xff4b90df), LayerUtilities.ToColour(0xff295591), LayerUtilities.ToColour(0xff183d76), LayerUtilities.ToColour(0xff325e9e)};
			lgb.Dispose();
			lgb = LayerUtilities.getGradientBrush(p3, p4, t2, c2);
			// The open path is closed implicitly for filling, giving the dark blue tab under the
			// view toggles.
			g.FillPath(lgb, path);
			lgb.Dispose();
			// Another page-tab for the filter toolbar bit
			Point p5 = new Point(w-5,heightToolbar);
			Point p6 = new Point(w-5,heightToolbar+heightBlueTab);
			float[] t3 = new float[]{ 0f, 0.5f, 0.51f, 1f };
			Color[] c3 = new Color[] { LayerUtilities.ToColour(0xff4b90df), LayerUtilities.ToColour(0xff295591), LayerUtilities.ToColour(0xff183d76), LayerUtilities.ToColour(0xff325e9e)};
			lgb = LayerUtilities.getGradientBrush(p5, p6, t3, c3);
			int x = blayer + bplace + lip;
			// Strip from x=195 to the right edge, from y=27 with height 25, behind the filter
			// label and box.
			g.FillRectangle(lgb, new Rectangle(x, heightToolbar+1, w-x, heightBlueTab-1));
			lgb.Dispose();
			using (Pen pen = new Pen(LayerUtilities.ToColour(0xffb4b4b4))) g.DrawLine(pen, x, heightToolbar+2, x, heightToolbar+heightBlueTab);
			using (Pen pen = new Pen(LayerUtilities.ToColour(0xfff4f7fc))) g.DrawLine(pen, x+1, heightToolbar+2, x+1, heightToolbar+heightBlueTab);
			bpen.Dispose();
			path.Dispose();
			// Band passed on is x=195, y=0, width w-195, height 26.
			DoLayoutToolbar(new Rectangle(x, 0, w-x, heightToolbar));

			// Some labels
			g.DrawString("Filter", Font, Brushes.White, new Point(x+5,heightToolbar+1+heightBlueTab/2-Font.Height/2));
			m_filterBox.Size = new Size(250, heightBlueTab-6);
			// Box starts after the measured width of "Filter#", so the extra character leaves a
			// gap after the label.
			m_filterBox.Location = new Point(x+5+(int)g.MeasureString("Filter#", Font).Width, heightToolbar+1+3);
			// Filter buttons are placed on every paint, beside the box and centred on its height,
			// since the box's position depends on measured text.
			SetControlBounds(m_filter, m_filterBox.Right+5, m_filterBox.Top + m_filterBox.Height/2 - hbutton/2, wbutton, hbutton);
			SetControlBounds(m_clearFilter, m_filter.Right+1, m_filterBox.Top + m_filterBox.Height/2 - hbutton/2, wbutton, hbutton);

			// Also draw that stupid line
			g.SmoothingMode = SmoothingMode.None;
			// Three bands under the tabs at y=52, 53 and 54 to 56: blue, dark and light grey.
			using (Brush b = new SolidBrush(LayerUtilities.ToColour(0xff819ec4))) g.FillRectangle(b, 0, heightToolbar + heightBlueTab, w, 1);
			using (Brush b = new SolidBrush(LayerUtilities.ToColour(0xff484848))) g.FillRectangle(b, 0, heightToolbar + heightBlueTab + 1, w, 1);
			using (Brush b = new SolidBrush(LayerUtilities.ToColour(0xfff0f0f0))) g.FillRectangle(b, 0, heightToolbar + heightBlueTab + 2, w, 3);
		}

		/// <summary>
		/// Order is go, new, open, save, copy, colour; each button is 23 pixels wide with a 1-pixel
		/// gap, plus 3 pixels between groups. With r.X=195 the left edges are 195, 222, 246, 270,
		/// 297 and 324, all at y = 0+13-11 = 2.
		/// </summary>
		private void DoLayoutToolbar(Rectangle r) {
			int wbutton = 23;
			int hbutton = 23;
			// Buttons are moved only when the band changes, which avoids resetting bounds on every
			// repaint.
			if (!m_rToolbar.Equals(r)) {
				m_rToolbar = r;
				int x = 0;
				SetControlBounds(m_go, r.X+x, r.Y+r.Height/2-hbutton/2, wbutton, hbutton);
				x += wbutton + 1;
				x += 3;
				SetControlBounds(m_new, r.X+x, r.Y+r.Height/2-hbutton/2, wbutton, hbutton);
				x += wbutton + 1;
				SetControlBounds(m_open, r.X+x, r.Y+r.Height/2-hbutton/2, wbutton, hbutton);
				x += wbutton + 1;
				SetControlBounds(m_save, r.X+x, r.Y+r.Height/2-hbutton/2, wbutton, hbutton);
				x += wbutton + 1;
				x += 3;
				SetControlBounds(m_copy, r.X+x, r.Y+r.Height/2-hbutton/2, wbutton, hbutton);
				x += wbutton + 1;
				x += 3;
				SetControlBounds(m_colour, r.X+x, r.Y+r.Height/2-hbutton/2, wbutton, hbutton);
				x += wbutton + 1;
				x += 3;
			}
		}

		private void SetControlBounds(Control c, int x, int y, int w, int h) {
			c.Location = new Point(x, y);
			c.Size = new Size(w, h);
		}

		protected void OnClickViewSwitch(object sender, EventArgs e) {
			// Any sender other than the low-level toggle selects the sessions view.
			m_appPanel.View = sender == m_viewLowlevel ? AppPanel.VIEW_LOWLEVEL : AppPanel.VIEW_SESSIONS;
		}

		protected void OnClickToolbarButton(object sender, EventArgs e) {
			// Capture mode follows the PromiscuousMode setting at the moment of the click. The
			// click does not change the image index; the button flips only when SetSniffing is
			// called.
			if (sender == m_go && m_go.ImageIndex == 0) {
				m_appPanel.StartSniffing(Properties.Settings.Default.PromiscuousMode ? PF_SOCKET.PROMISCUOUS : PF_SOCKET.NON_PROMISCUOUS);
			} else if (sender == m_go && m_go.ImageIndex == 1) {
				m_appPanel.StopSniffing();
			} else if (sender == m_new) {
				m_appPanel.DoFileNew();
			} else if (sender == m_open) {
				m_appPanel.DoFileOpen();
			} else if (sender == m_save) {
				m_appPanel.DoFileSave();
			} else if (sender == m_copy) {
				m_appPanel.DoCopy();
			} else if (sender == m_colour) {
				m_appPanel.DoPacketColoursDialog();
			} else if (sender == m_filter) {
				m_appPanel.DoPacketFiltersDialog();
			} else if (sender == m_clearFilter) {
				// Passing null clears the filter through the panel.
				m_appPanel.SetFilter(null);
			}
		}

		public void SetView(ushort view) {
			// A value matching neither constant releases both toggles.
			m_viewLowlevel.SetState(view == AppPanel.VIEW_LOWLEVEL);
			m_viewSessions.SetState(view == AppPanel.VIEW_SESSIONS);
		}

		public void SetSniffing(bool bSniffing) {
			// True shows the stop image, so the next click stops capture; false restores start.
			m_go.ImageIndex = bSniffing ? 1 : 0;
		}

		private void InitializeComponent() {
		}
	}
}

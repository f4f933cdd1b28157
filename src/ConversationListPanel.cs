using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Threading;

namespace LayerView
{
	/// <summary>
	/// Session list.
	/// </summary>
	public class ConversationListPanel : MyUserControl
	{
		/// <summary>
		/// TRUE if should scroll to the bottom of the panel.
		/// </summary>
		private bool m_bScrollToBottom = true;

		private AppPanel m_appPanel;
		private SessionsPanel m_sessionsPanel;
		private PacketDump m_dump;
		private VScrollBar m_vScroll = new VScrollBar();
		private int m_nScrollPos;
		/// <summary>
		/// Column names in List.
		/// </summary>
		private string[] m_cols = new string[] { };
		/// <summary>
		/// Column widths.
		/// </summary>
		private float[] m_nColWidths = new float[] { };
		/// <summary>
		/// Lock object for painting.
		/// </summary>
		private Object m_paintlock = new Object();
		/// <summary>
		/// Session draw information.
		/// </summary>
		private Dictionary<int, SessionDrawInfo> m_drawInfos;
		/// <summary>
		/// Ordering of session appearance.
		/// </summary>
		private int[] m_nOrder = new int[] { };
		/// <summary>
		/// Length of ordering.
		/// </summary>
		private int m_nOrderLen = 0;
		/// <summary>
		/// List of session IDs for whom SessionDrawInfos need regenerating.
		/// </summary>
		private List<int> m_invalidDrawInfos;
		/// <summary>
		/// Height (in pixels) of a session header row.
		/// </summary>
		private int m_nBoldRowHt = -1;
		/// <summary>
		/// Height (in pixels) of a message in a protocol decoder list.
		/// </summary>
		private int m_nRowHt = -1;
		/// <summary>
		/// Session ID of last sessions selected (ctrl/nothing)
		/// </summary>
		private int[] m_nLastSIDSelect;
		/// <summary>
		/// Event for notifying listeners that another list of transfers was selected in the conversations pane.
		/// </summary>
		public event EventHandler<SelectedSessionsChangedEventArgs> SelectedSessionsChanged;
		/// <summary>
		/// Resizing column.
		/// </summary>
		private int m_nColSizing = -1;
		/// <summary>
		/// Original column width while resizing.
		/// </summary>
		private float m_nColSizingOldWidth = -1;
		/// <summary>
		/// Old width for scaling.
		/// </summary>
		private int m_nOldWidth = -1;
		/// <summary>
		/// Location of the last mouse press.
		/// </summary>
		private Point m_pMouseDown;

		#region menu
		private System.Windows.Forms.ContextMenuStrip m_cmenu;
		private System.Windows.Forms.ToolStripMenuItem m_mFilterOut;
		private System.Windows.Forms.ToolStripMenuItem m_mShowOnly;

		/// <summary>
		/// Jump to the currently selected packet in the conversation pane.
		/// </summary>
		private System.Windows.Forms.ToolStripMenuItem m_mJumpToPacket;
		#endregion

		/// <summary>
		/// Session ID of the session you right-clicked on for the context menu.
		/// </summary>
		private int m_nContextSession = -1;
		/// <summary>
		/// Packet ID of the packet you right-clicked on for the context menu.
		/// </summary>
		private int m_nContextPacket = -1;

		/// <summary>
		/// Massive constructor.
		/// </summary>
		/// <param name="appPanel"></param>
		/// <param name="sessionsPanel"></param>
		public ConversationListPanel(AppPanel appPanel, SessionsPanel sessionsPanel)
		{
			this.m_appPanel = appPanel;
			this.m_sessionsPanel = sessionsPanel;
			this.m_drawInfos = new Dictionary<int, SessionDrawInfo>();
            m_invalidDrawInfos = new List<int>();
			this.SetPacketDump(appPanel.PacketDump);
			m_vScroll.LargeChange = this.Height;
			m_vScroll.SmallChange = 5;
			m_vScroll.Dock = DockStyle.Right;
			m_vScroll.Minimum = 0;
			this.Controls.Add(m_vScroll);
			m_vScroll.Scroll += new ScrollEventHandler(OnScrollEvent);
			this.MouseMove += new MouseEventHandler(OnMouseMove);
			this.MouseDown += new MouseEventHandler(OnMouseDown);
			this.MouseUp += new MouseEventHandler(OnMouseUp);
			m_cmenu = new ContextMenuStrip();
			m_mFilterOut = new ToolStripMenuItem("Filter out this session");
            m_mShowOnly = new ToolStripMenuItem("Show only this session");
			m_mJumpToPacket = new ToolStripMenuItem("Jump to this packet");
			m_cmenu.Items.Add(this.m_mFilterOut);
			m_cmenu.Items.Add(this.m_mShowOnly);
			m_cmenu.Items.Add(this.m_mJumpToPacket);
			m_cmenu.ItemClicked += new ToolStripItemClickedEventHandler(ContextMenuItemClicked);
			m_cmenu.Opening += new CancelEventHandler(this.ContextMenuOpening);
			this.ContextMenuStrip = m_cmenu;
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.m_nOldWidth = this.Width;
			this.m_cols = new string[] { "protocol", "localip", "remoteip", "localport", "remoteport" };
			// Starting split is 1:2:2:1:1 in sevenths of the width; OnSizeChanged rescales it
			// later.
			this.m_nColWidths = new float[] { this.Width / 7.0f, 2 * this.Width / 7.0f, 2 * this.Width / 7.0f, this.Width / 7.0f, this.Width / 7.0f };
			if (Boot.RDNSResolver != null)
				Boot.RDNSResolver.AddressResolved += new EventHandler<RDNSEventArgs>(OnRDNSAddressResolved);
            Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(OnSettingsChanged);
        }

        /// <summary>
        /// WHen settings are changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("ConversationsHostNameFormat".Equals(e.PropertyName))
                this.Refresh();
        }

        #region context menu stuff
        /// <summary>
        /// Right-click context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuOpening(object sender, CancelEventArgs e)
		{
			Point p = this.PointToClient(MousePosition);
			MyUserControl.HitRegion hr = this.GetHitRegionAt(p);
			if (hr != null && (hr.Name.Equals("sessiontransfer") || hr.Name.Equals("session")))
			{
				// Hit data is {session id, transfer index or -1, first packet id}; right-clicks
				// outside sessions cancel the menu.
				this.m_nContextSession = ((int[])hr.Data)[0];
				this.m_nContextPacket = ((int[])hr.Data)[2];
			}
			else
				e.Cancel = true;
		}

		private void ContextMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (this.m_nContextSession >= 0 && (e.ClickedItem == this.m_mFilterOut || e.ClickedItem == this.m_mShowOnly))
			{
				// The bool selects "show only" over "filter out"; both switch to the low-level
				// view afterwards.
				this.m_appPanel.FilterSession(this.m_dump.Sessions[this.m_nContextSession], e.ClickedItem == this.m_mShowOnly);
                this.m_appPanel.View = AppPanel.VIEW_LOWLEVEL;
			}
			else if (this.m_nContextPacket >= 0 && e.ClickedItem == this.m_mJumpToPacket)
			{
				this.m_appPanel.LowLevelPanel.SetSelectedPacket((uint)this.m_nContextPacket);
                this.m_appPanel.View = AppPanel.VIEW_LOWLEVEL;
            }
		}
		#endregion

		/// <summary>
		/// User clicked on the panel.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			m_pMouseDown = e.Location;
			LayerView.MyUserControl.HitRegion hr = this.GetHitRegionAt(e.Location);
			if (hr != null && "expand".Equals(hr.Name) && e.Button == MouseButtons.Left)
			{
				Expand((int)hr.Data, !IsExpanded((int)hr.Data));
			}
			else if (hr != null && "session".Equals(hr.Name))
				Select((int[])hr.Data, (Control.ModifierKeys & Keys.Control) != 0, (Control.ModifierKeys & Keys.Shift) != 0);
			else if (hr != null && "sessiontransfer".Equals(hr.Name))
				Select((int[])hr.Data, (Control.ModifierKeys & Keys.Control) != 0, (Control.ModifierKeys & Keys.Shift) != 0);
			else if (hr != null && "colsize".Equals(hr.Name))
			{
				this.m_nColSizing = (int)hr.Data;
				m_nColSizingOldWidth = this.m_nColWidths[this.m_nColSizing];
			}
			else
			{
				this.SelectAll(false);
				this.Refresh();
			}
		}

		/// <summary>
		/// User released.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			m_nColSizing = -1;
		}

		/// <summary>
		/// For resizing columns.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (this.m_nColSizing >= 0)
			{
				// Width follows the drag from the width saved at mouse down, never below 1 px.
				this.m_nColWidths[m_nColSizing] = Math.Max(1, m_nColSizingOldWidth + e.X - m_pMouseDown.X);
				this.Invalidate();
			}
		}

		/// <summary>
		/// See if a session is expanded.
		/// </summary>
		/// <param name="nSID"></param>
		/// <returns></returns>
		public bool IsExpanded(int nSID)
		{
			SessionDrawInfo di = null;
			this.m_drawInfos.TryGetValue(nSID, out di);
			return di != null && di.Expanded;
		}

		/// <summary>
		/// Expand/contract a session.
		/// </summary>
		/// <param name="nSID"></param>
		/// <param name="bExpand"></param>
		public void Expand(int nSID, bool bExpand)
		{
			SessionDrawInfo di = null;
			this.m_drawInfos.TryGetValue(nSID, out di);
			if (di != null)
			{
				di.Expanded = bExpand;
				Refresh();
			}
		}

		/// <summary>
		/// Scroll to view a session.
		/// </summary>
		public void ScrollToView(int nSID)
		{
			// Clamped so the view never scrolls past the last full page; an unknown session gives
			// -1 and leaves the position unchanged.
			int nPos = Math.Min(FindSessionPosY(nSID), Math.Max(0, m_vScroll.Maximum - m_vScroll.LargeChange));
			if (nPos >= 0)
			{
				m_vScroll.Value = nPos;
				m_nScrollPos = nPos;
				if (this.m_vScroll.Visible)
					Refresh();
			}
		}

		/// <summary>
		/// Resizing, dude.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (m_nOldWidth != this.Width)
			{
				// Column widths scale with the panel so their proportions stay the same; Math.Max
				// guards an initial zero width.
				double fScale = ((double)this.Width / (double)Math.Max(1, m_nOldWidth));
				m_nOldWidth = this.Width;
				for (int i = 0; i < this.m_nColWidths.Length; i++)
					m_nColWidths[i] = (float)(fScale * m_nColWidths[i]);
			}
		}

		/// <summary>
		/// RDNS address resolved.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRDNSAddressResolved(object sender, RDNSEventArgs e)
		{
			Refresh();
		}

		#region Selection
		/// <summary>
		/// Select a specific session.
		/// </summary>
		/// <param name="nSID">Session ID to select.</param>
		public void Select(int nSID)
		{
			this.SelectAll(false);
			this.SelectSessions(new int[] { nSID, -1 }, new int[] { nSID, -1 });
		}

		/// <summary>
		/// Select a specific session.
		/// </summary>
		/// <param name="nSID">Session to select.</param>
		/// <param name="bCtrl">Control was held.</param>
		/// <param name="bShift">Shift was held.</param>
		private void Select(int[] nSID, bool bCtrl, bool bShift)
		{
			if (!bShift && !bCtrl)
			{
				SelectAll(false);
				SelectSessions(nSID, nSID);
				m_nLastSIDSelect = nSID;
			}
			else if (bCtrl && bShift)
			{
				// Re-applying the anchor first toggles it back, so the range toggle that follows
				// leaves the anchor selected instead of deselecting it.
				if (this.m_nLastSIDSelect != null) SelectSessions(m_nLastSIDSelect, m_nLastSIDSelect);
				// With no earlier anchor the range collapses to the clicked item alone.
				SelectSessions(m_nLastSIDSelect == null ? nSID : m_nLastSIDSelect, nSID);
				m_nLastSIDSelect = nSID;
			}
			else if (bCtrl)
			{
				SelectSessions(nSID, nSID);
				m_nLastSIDSelect = nSID;
			}
			else if (bShift)
			{
				SelectAll(false);
				// Shift without Ctrl keeps the anchor unchanged so repeated Shift-clicks extend
				// from the same starting point.
				SelectSessions(m_nLastSIDSelect == null ? nSID : m_nLastSIDSelect, nSID);
			}
			Refresh();
		}

		/// <summary>
		/// Select all Sessions and SessionTransfers in the list between and including two specific items.
		/// </summary>
		/// <param name="nSID1"></param>
		/// <param name="nSID2"></param>
		private void SelectSessions(int[] nSID1, int[] nSID2)
		{
			// select in the pane
			int nPos1 = this.FindSessionPos(nSID1[0]);
			int nPos2 = nSID2[0] == nSID1[0] && nSID2[1] == nSID1[1] ? nPos1 : this.FindSessionPos(nSID2[0]);
			// bOrder is true when the first item lies below the second in the list; for the same
			// session it compares transfer indices, so -1 (the header row) sorts before its
			// transfers.
			bool bOrder = nPos1 == nPos2 ? nSID1[1] >= nSID2[1] : nPos1 > nPos2;
			int[] nFrom = bOrder ? nSID2 : nSID1, nTo = bOrder ? nSID1 : nSID2;
			bool bDidSelect = false;
			for (int i = Math.Min(nPos1, nPos2); i <= Math.Max(nPos1, nPos2); i++)
			{
				// session draw info
				SessionDrawInfo di = null;
				bool bStart = i == Math.Min(nPos1, nPos2);
				bool bEnd = i == Math.Max(nPos1, nPos2);
				// A -1 transfer index means the whole session was clicked; in that case the
				// boundary session, or every session when both ends are headers, toggles as a unit
				// instead of by transfer range.
				bool bSelectEverything = (bStart && nFrom[1] == -1) || (bEnd && nTo[1] == -1) || (nFrom[1] == -1 && nTo[1] == -1);
				// find session draw info
				this.m_drawInfos.TryGetValue(this.m_nOrder[i], out di);
				if (di != null && di.Height > 0)
				{
					// select whole shebang
					if (bSelectEverything)
					{
						// Selection toggles rather than sets, so the same item on both ends of a
						// Ctrl-click flips it; a whole-session select drops any partial transfer
						// selections.
						di.Selected = !di.Selected;
						if (di.Selected && di.SubSelections != null)
							di.SubSelections.Clear();
					}
					int nTFrom = -1;
					int nTTo = -1;
					if (!bSelectEverything && bStart) nTFrom = nFrom[1];
					if (!bSelectEverything && bEnd) nTTo = nTo[1];
					// session transfers
					SelectSessionTransfers(di, nTFrom, nTTo);
					bDidSelect = true;
				}
			}
			if (bDidSelect)
				FireSelectedSessionsChangedEvent();
		}
		
		/// <summary>
		/// Select a session's SessionTransfers.
		/// </summary>
		/// <param name="di">Session draw info.</param>
		/// <param name="nSelFrom"></param>
		/// <param name="nSelTo"></param>
		private void SelectSessionTransfers(SessionDrawInfo di, int nSelFrom, int nSelTo)
		{
			nSelFrom = nSelFrom == -1 ? 0 : nSelFrom;
			// -1 bounds mean "from the first" and "to the last" transfer; a session with no
			// transfers gives nSelTo -1, so the loop does not run.
			nSelTo = nSelTo == -1 ? this.m_dump.Sessions[di.nSessionId].SessionTransfers.Count - 1 : nSelTo;
			for (int i = nSelFrom; i <= nSelTo; i++)
			{
				if (di.SubSelections == null) di.SubSelections = new List<int>();
				// Each index in range toggles, so selecting the same range twice leaves it
				// cleared.
				if (di.SubSelections.Contains(i))
					di.SubSelections.Remove(i);
				else
					di.SubSelections.Add(i);
			}
		}

		/// <summary>
		/// Select all Session rows.
		/// </summary>
		/// <param name="bSelect">TRUE if should select, FALSE if should deselect.</param>
		private void SelectAll(bool bSelect)
		{
			bool bDidSomething = false;
			foreach (SessionDrawInfo di in this.m_drawInfos.Values)
			{
				di.Selected = bSelect;
				if (bSelect)
					SelectSessionTransfers(di, -1, -1);
				else
					if (di.SubSelections != null) di.SubSelections.Clear();
				bDidSomething = true;
			}
			if (bDidSomething)
				this.FireSelectedSessionsChangedEvent();
		}

		/// <summary>
		/// Helper method to fire SelectedSessionsChanged event.
		/// </summary>
		private void FireSelectedSessionsChangedEvent()
		{
			List<SessionTransfer> transfers = new List<SessionTransfer>();
			List<string> strTransfers = new List<string>();
			Sessions s = this.m_dump.Sessions;
			for (int i = 0; i < this.m_nOrderLen; i++)
			{
				Session ss = s[this.m_nOrder[i]];
				List<SessionTransfer> sstransfers = ss == null ? null : ss.SessionTransfers;
				// Indexes the dictionary directly, so every id in m_nOrder must have a draw info;
				// AddSession keeps both in step.
				SessionDrawInfo di = this.m_drawInfos[this.m_nOrder[i]];
				if (di.Selected)
				{
					// Transfers and descriptions are appended in pairs, so the two output arrays
					// stay index-aligned for listeners.
					string[] strs = ss.GetProtocolDecoder().GetTransfersDescriptions();
					transfers.AddRange(sstransfers);
                    strTransfers.AddRange(strs);
                }
				else if (di.SubSelections != null)
				{
					string[] strs = ss.GetProtocolDecoder().GetTransfersDescriptions();
					for (int j = 0; j < di.SubSelections.Count; j++)
					{
						transfers.Add(sstransfers[di.SubSelections[j]]);
						strTransfers.Add(strs[di.SubSelections[j]]);
					}
				}
			}
			SelectedSessionsChangedEventArgs e = new SelectedSessionsChangedEventArgs();
			e.Transfers = transfers.ToArray();
			e.Descriptions = strTransfers.ToArray();
            // Raised without a null check, so at least one handler must be attached before any
            // selection change.
            this.SelectedSessionsChanged(this, e);
		}
		#endregion
		#region Update
		/// <summary>
		/// Refresh the session information.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void UpdateSession(object sender, SessionsEventArgs e)
		{
			this.InvalidateDrawInfo(e.Session.Id);
		}
		/// <summary>
		/// Set the Packetdump.
		/// </summary>
		/// <param name="dump"></param>
		public void SetPacketDump(PacketDump dump)
		{
			if (dump != this.m_dump)
			{
				this.m_drawInfos.Clear();
				this.m_nOrder = new int[] {};
				this.m_nOrderLen = 0;
				if (this.m_dump != null) this.m_dump.Sessions.SessionChanged -= UpdateSession;
				this.m_invalidDrawInfos.Clear();
                this.m_dump = dump;
				this.m_nScrollPos = 0;
				// A new dump starts from the top with all draw state rebuilt, and the change
				// subscription moves from the old dump's sessions to the new one's.
				m_vScroll.Value = 0;
				if (this.m_dump != null) this.m_dump.Sessions.SessionChanged += UpdateSession;
				this.RegenerateDrawInfos(true);
				this.Invalidate();
			}
		}

		/// <summary>
		/// Mark a session's draw info as needing regeneration.
		/// </summary>
		/// <param name="nSessionId"></param>
		public void InvalidateDrawInfo(int nSessionId)
		{
            lock (this.m_invalidDrawInfos)
                if (!this.m_invalidDrawInfos.Contains(nSessionId))
                    this.m_invalidDrawInfos.Add(nSessionId);
        }

		/// <summary>
		/// Regenerate session draw infos.
		/// </summary>
		private void RegenerateDrawInfos(bool bRefreshAll)
		{
			// regenerate draw infos
            lock (this.m_invalidDrawInfos)
            {
                Dictionary<int, Session> dictSessions = this.m_dump == null ? null : this.m_dump.Sessions.AllSessions;
                System.Collections.IEnumerator enumerator = dictSessions == null ? null : (System.Collections.IEnumerator)dictSessions.Keys.GetEnumerator();
                int i = 0;
                // In full-refresh mode every session in the dump is walked; otherwise only ids
                // queued by InvalidateDrawInfo. Both run under the same lock the queue is filled
                // under, since sessions report changes from other threads.
                while (bRefreshAll ? (enumerator != null && enumerator.MoveNext()) : i < this.m_invalidDrawInfos.Count)
                {
                    int nSessionId = bRefreshAll ? (int)enumerator.Current : this.m_invalidDrawInfos[i];
                    SessionDrawInfo di = null;
                    this.m_drawInfos.TryGetValue(nSessionId, out di);
                    if (di == null)
                    {
                        // Unknown sessions are appended to the end of the ordering, then looked up
                        // again to get the newly made draw info.
                        this.AddSession(nSessionId, this.GetNewSessionPos(nSessionId));
                        this.m_drawInfos.TryGetValue(nSessionId, out di);
                    }
                    if (di != null)
                    {
                        di.ExpandedHeight = this.MeasureSessionHeight(nSessionId, true);
                        di.ContractedHeight = this.MeasureSessionHeight(nSessionId, false);
                    }
                    i++;
                }
                // The queue is emptied even in full-refresh mode, since every session has just
                // been measured.
                this.m_invalidDrawInfos.Clear();
            }
        }

		/// <summary>
		/// Measure a session's height.
		/// </summary>
		/// <param name="nSessionId">Session ID.</param>
		/// <param name="bExpanded">TRUE if height should be expanded.</param>
		/// <returns>Height, or -1 if we couldn't.</returns>
		private int MeasureSessionHeight(int nSessionId, bool bExpanded)
		{
			// get sizes
			if (this.m_nBoldRowHt < 0 || this.m_nRowHt < 0)
			{
				int nHdrPad = 6;
				int nRowPad = 2;
				Font fontHdr = new Font(this.Font.FontFamily, this.Font.Size * 1.1f, FontStyle.Bold);
				this.m_nBoldRowHt = fontHdr.Height + nHdrPad;
				this.m_nRowHt = this.Font.Height + nRowPad;
			}
			// if we don't know how to decode the protocol, it won't have a height
			Session ss = this.m_dump.Sessions[nSessionId];
			// A session with an empty transfer list measures 0 and is skipped by painting and
			// selection; a missing session returns -1.
			if (ss != null && ss.SessionTransfers != null && ss.SessionTransfers.Count == 0)
				return 0;
			// we did get a height
			else if (ss != null && this.m_nBoldRowHt >= 0 && this.m_nRowHt >= 0)
				return this.m_nBoldRowHt + (bExpanded ? ss.SessionTransfers.Count * this.m_nRowHt : 0);
			return -1;
		}

		/// <summary>
		/// Determine the appropriate new Session position.
		/// </summary>
		/// <param name="nSessionId"></param>
		private int GetNewSessionPos(int nSessionId)
		{
			return this.m_nOrderLen;
		}

		/// <summary>
		/// Find a Session's position in the ordering.
		/// </summary>
		/// <param name="nSessionId"></param>
		/// <returns></returns>
		private int FindSessionPos(int nSessionId)
		{
			for (int i = 0; i < this.m_nOrder.Length; i++)
				if (this.m_nOrder[i] == nSessionId)
					return i;
			return -1;
		}

		/// <summary>
		/// Add a Session to the ordering.
		/// </summary>
		/// <param name="nSessionId"></param>
		/// <param name="nPos"></param>
		private void AddSession(int nSessionId, int nPos)
		{
			// add a new entry
			if (m_nOrderLen + 1 >= this.m_nOrder.Length)
			{
				int[] nOrder = new int[this.m_nOrder.Length + 50];
				Array.Copy(this.m_nOrder, nOrder, this.m_nOrderLen);
				this.m_nOrder = nOrder;
			}
			// make spot
			nPos = Math.Max(0, Math.Min(this.m_nOrderLen, nPos));
			for (int i = this.m_nOrderLen + 1; i > nPos; i--)
				this.m_nOrder[i] = this.m_nOrder[i - 1];
			this.m_nOrder[nPos] = nSessionId;
			this.m_nOrderLen++;
			// Throws on a duplicate id, so callers must check m_drawInfos first as
			// RegenerateDrawInfos does.
			this.m_drawInfos.Add(nSessionId, new SessionDrawInfo(nSessionId));
		}

		/// <summary>
		/// Get the draw info for a Session.
		/// </summary>
		/// <param name="nSessionId"></param>
		/// <returns></returns>
		private SessionDrawInfo GetDrawInfo(int nSessionId)
		{
			SessionDrawInfo di = null;
			this.m_drawInfos.TryGetValue(nSessionId, out di);
			return di;
		}

		/// <summary>
		/// Delegate for the rebuilding of conversation list function.
		/// </summary>
		private delegate void RebuildListDelegate();
		
		/// <summary>
		/// Rebuild the conversation list.
		/// </summary>
		public void RebuildList()
		{
			// Session updates may arrive off the UI thread; painting is marshalled to it.
			if (this.InvokeRequired)
				this.Invoke(new RebuildListDelegate(this.RebuildList));
			else
				Refresh();
		}

		/// <summary>
		/// Delegate for the refresh function.
		/// </summary>
		private delegate void RefreshDelegate();
		
		/// <summary>
		/// Refresh the control.
		/// </summary>
		public override void Refresh()
		{
			if (this.InvokeRequired)
				this.Invoke(new RefreshDelegate(this.Refresh));
			else
				base.Refresh();
		}
		#endregion
		#region Scrolling / Resizing
		/// <summary>
		/// UI scroll events.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		protected void OnScrollEvent(Object o, ScrollEventArgs e)
		{
			if (e.NewValue != this.m_nScrollPos)
			{
				this.m_nScrollPos = e.NewValue;
				// Remembers whether the user left the view at the bottom, so new sessions keep
				// auto-scrolling only while it stays there.
				this.m_bScrollToBottom = (e.NewValue + this.m_vScroll.LargeChange) >= this.m_vScroll.Maximum;
				Refresh();
			}
		}

		/// <summary>
		/// Resizing yay.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			m_vScroll.LargeChange = this.Height;
		}
		#endregion
		#region Painting
		/// <summary>
		/// Painting yay.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			PacketDump dump = m_appPanel.PacketDump;
			int nAvailWidth = this.Width - (this.m_vScroll.Visible ? this.m_vScroll.Width : 0);
			if (dump != null)
			{
				// fonts, pens, etc
				Font fontHdr = new Font(this.Font.FontFamily, this.Font.Size * 1.1f, FontStyle.Bold);
				Font fontSm = new Font(this.Font.FontFamily, 8.25f, FontStyle.Regular);
				StringFormat f = new StringFormat();
				f.Alignment = StringAlignment.Near;
				f.LineAlignment = StringAlignment.Center;
				f.FormatFlags |= StringFormatFlags.NoWrap;

				// metrics
				int nExpandSize = 12;
				int nHdrPad = 6;
				int nRowPad = 2;
				int nTableHdrHt = fontHdr.Height + nHdrPad;
				this.m_nBoldRowHt = nTableHdrHt;
				int nRowHt = this.Font.Height + nRowPad;
				this.m_nRowHt = nRowHt;

				// position
				int nTableRowHeight = nRowHt + 8;
				int nScroll = this.m_vScroll.Visible ? this.m_nScrollPos : 0;
				int nBottom = nScroll + this.Height;
				// Rows are drawn in data coordinates: the transform shifts by the scroll offset
				// and down by the table header height, so a row at data y 0 lands just under the
				// header strip.
				g.TranslateTransform(0, -nScroll + nTableRowHeight);

				// generate draw info
				this.RegenerateDrawInfos(false);

				// start looking at only what we need
				Sessions ss = dump.Sessions;
				// Returns -1 when the height lies past all rows; the loop then starts at 0 from
				// the clamp, and an unknown last position draws through to the end.
				int nFirstSSPos = this.FindSessionPosAtHeight(nScroll);
				int nIdealLastSSPos = this.FindSessionPosAtHeight(nBottom);
				// Top of the first visible row in data coordinates, the sum of heights above it.
				int nDrawTop = GetDataHeightTo(nFirstSSPos);
				// loop through sessions
				for (int nOrderPos = Math.Max(nFirstSSPos, 0); nOrderPos < (nIdealLastSSPos >= 0 ? nIdealLastSSPos + 1 : this.m_nOrderLen) ; nOrderPos++)
				{
					Session s = ss[this.m_nOrder[nOrderPos]];
					List<SessionTransfer> sstransfers = s == null ? null : s.SessionTransfers;
					SessionDrawInfo di = this.m_drawInfos[this.m_nOrder[nOrderPos]];
					// if we should draw it, we should draw it
					if (s != null && sstransfers != null && di != null && di.Height > 0)
					{
						Rectangle r = new Rectangle(0, nDrawTop, nAvailWidth, di.Height);
						Rectangle rHdr = new Rectangle(0, nDrawTop, nAvailWidth, nTableHdrHt);
						if (di.Selected)
							g.FillRectangle(SystemBrushes.Highlight, r);
						g.DrawRectangle(Pens.Black, r);

						// register hitregion for expanding/contracting and selecting
						Packet p = null;
						try
						{
							// A session whose first transfer has no packets leaves p null; the
							// packet id in the hit region then becomes -1 through the
							// uint.MaxValue cast, which the menu treats as no packet.
							p = sstransfers[0].Packets[0];
						}
						catch (Exception)
						{
						}
						// Hit regions are registered in client coordinates, so the scroll offset
						// and header height that the transform applied must be re-applied by hand;
						// dropping either makes clicks miss their rows after scrolling.
						Rectangle rHR = new Rectangle(new Point(r.X, r.Y - nScroll + nTableRowHeight), r.Size);
						this.AddHitRegion(rHR, new LayerView.MyUserControl.HitRegion("session", new int[] { this.m_nOrder[nOrderPos],
							-1, (int)(p == null ? uint.MaxValue : p.Id) }, 20));

						// column headers
						for (int nCol = 0; nCol < this.m_cols.Length; nCol++)
						{
							Rectangle rCol = this.GetColRect(nCol, nDrawTop);
							rCol.X += 2;
							rCol.Width -= 4;
							rCol.Intersect(rHdr);
							if (rCol.Width > 0)
							{
								// expand/contract
								if (nCol == 0)
								{
									Image img = di.Expanded ? global::LayerView.Properties.Resources.CmpExpBoxMinus : global::LayerView.Properties.Resources.CmpExpBoxPlus;
									// Centres the expander glyph vertically in the header row,
									// never above the row's top.
									int nImgTop = Math.Max(0, rCol.Y + rCol.Height / 2 - img.Height / 2);
									g.DrawImage(img, 3, nImgTop);
									this.AddHitRegion(new Rectangle(3, nImgTop - nScroll + nTableRowHeight, img.Width, img.Height), new LayerView.MyUserControl.HitRegion("expand", this.m_nOrder[nOrderPos], 50));
									rCol.X += nExpandSize;
									rCol.Width -= nExpandSize;
								}

								// draw col text
								g.DrawString(SessionsPanelCols.GetText(this.m_cols[nCol], s), fontHdr, di.Selected ? SystemBrushes.HighlightText : Brushes.Black, rCol, f);
							}
						}
						nDrawTop += nTableHdrHt;
						
						// session transfers
						if (sstransfers != null && di.Expanded)
						{
							string[] sCols = s.GetProtocolDecoder().GetTransfersDescriptions();
							for (int nRow = 0; sCols != null && nRow < sstransfers.Count; nRow++)
							{
								bool bSubSelected = di.SubSelections != null && di.SubSelections.Contains(nRow);
								rHdr = new Rectangle(50, nDrawTop, nAvailWidth, nRowHt);
								if (bSubSelected && !di.Selected)
									g.FillRectangle(SystemBrushes.Highlight, rHdr);
								// hit region
								Packet p1 = sstransfers[nRow].Packets != null && sstransfers[nRow].Packets.Count > 0 ? sstransfers[nRow].Packets[0] : null;
								// Same client-coordinate conversion as the session hit region, so
								// mouse hits line up with the translated drawing.
								Rectangle rHRg = new Rectangle(new Point(rHdr.X, rHdr.Y - nScroll + nTableRowHeight), rHdr.Size);
								this.AddHitRegion(rHRg, new LayerView.MyUserControl.HitRegion("sessiontransfer", new int[] { this.m_nOrder[nOrderPos], nRow,
                                    (int)(p1 == null ? uint.MaxValue : p1.Id) }, 40));
								// draw the coltext
								g.DrawString(sCols[nRow], this.Font, (di.Selected || bSubSelected) ? SystemBrushes.HighlightText : Brushes.Black, rHdr, f);
								nDrawTop += nRowHt;
							}
						}
						// Advances by the stored height, not the rows drawn, so the layout matches
						// the height used by hit-testing and scrolling.
						nDrawTop = r.Bottom;
					}
				}

				// update scroll properties
				int nLastDrawPos = GetDataHeightTo(-1) + nTableRowHeight;
				if (m_vScroll.Maximum != nLastDrawPos)
				{
					m_vScroll.Maximum = nLastDrawPos;
					m_vScroll.Visible = m_vScroll.Maximum > this.Height;
					if (this.m_bScrollToBottom && m_vScroll.Visible)
					{
						m_nScrollPos = Math.Max(0, m_vScroll.Maximum - m_vScroll.LargeChange);
						m_vScroll.Value = m_nScrollPos;
						// Painting again is queued so the next pass uses the new scroll position;
						// this paint used the old one.
						this.Invoke(new RepaintAllDelegate(this.RepaintAll));
					}
				}
				else
					m_vScroll.Visible = m_vScroll.Maximum > this.Height;

				// draw the table headers
				g.TranslateTransform(0, nScroll - nTableRowHeight);
				Rectangle rTableHdr = new Rectangle(0, 0, nAvailWidth - 1, nTableRowHeight - 1);
				using (Brush b = LayerUtilities.getGradientBrush(new Point(0, 0), new Point(0, nTableRowHeight), new float[] { 0f, 0.3999f, 0.4f, 1.0f }, new Color[] { LayerUtilities.ToColour(0xFFFFFFFF), LayerUtilities.ToColour(0xFFFFFFFF), LayerUtilities.ToColour(0xFFF7F8FA), LayerUtilities.ToColour(0xFFF1F2F4) })) g.FillRectangle(b, rTableHdr);
				using (Pen pen = new Pen(LayerUtilities.ToColour(0xFFD5D5D5))) g.DrawLine(pen, rTableHdr.X, rTableHdr.Y + rTableHdr.Height, rTableHdr.X + rTableHdr.Width, rTableHdr.Y + rTableHdr.Height);
				using (Pen pen = new Pen(LayerUtilities.ToColour(0xFFFBFBFB))) g.DrawLine(pen, rTableHdr.X, rTableHdr.Y + rTableHdr.Height + 1, rTableHdr.X + rTableHdr.Width, rTableHdr.Y + rTableHdr.Height + 1);
				for (int nCol = 0; nCol < this.m_cols.Length; nCol++)
				{
					Rectangle rCol = rTableHdr;
					rCol.Intersect(this.GetColRect(nCol, 0));
					rCol.X += 5;
					rCol.Width -= 10;
					if (rCol.Width > 0)
						g.DrawString(SessionsPanelCols.GetDescription(this.m_cols[nCol]), fontSm, Brushes.Black, rCol, f);
					rCol.X -= 5;
					rCol.Width += 10;
					using (Brush b = LayerUtilities.getGradientBrush(new Point(0, 0), new Point(0, nTableRowHeight), new float[] { 0f, 0.3999f, 0.4f, 1.0f }, new Color[] { LayerUtilities.ToColour(0xFFFFFFFF), LayerUtilities.ToColour(0xFFFFFFFF), LayerUtilities.ToColour(0xFFFCFCFD), LayerUtilities.ToColour(0xFFFBFCFC) })) g.FillRectangle(b, new Rectangle(rCol.X + rCol.Width - 2, rCol.Y, 1, rCol.Height));
					using (Brush b = LayerUtilities.getGradientBrush(new Point(0, 0), new Point(0, nTableRowHeight), new float[] { 0f, 0.3999f, 0.4f, 1.0f }, new Color[] { LayerUtilities.ToColour(0xFFF2F2F2), LayerUtilities.ToColour(0xFFEFEFEF), LayerUtilities.ToColour(0xFFE7E8EA), LayerUtilities.ToColour(0xFFDEDFE1) })) g.FillRectangle(b, new Rectangle(rCol.X + rCol.Width - 1, rCol.Y, 1, rCol.Height));
					using (Brush b = LayerUtilities.getGradientBrush(new Point(0, 0), new Point(0, nTableRowHeight), new float[] { 0f, 0.3999f, 0.4f, 1.0f }, new Color[] { LayerUtilities.ToColour(0xFFFFFFFF), LayerUtilities.ToColour(0xFFFFFFFF), LayerUtilities.ToColour(0xFFFBFBFC), LayerUtilities.ToColour(0xFFF7F8F9) })) g.FillRectangle(b, new Rectangle(rCol.X + rCol.Width, rCol.Y, 1, rCol.Height));
					// Grip is 8 px wide centred on the column's right edge, with high priority so
					// it beats row regions beneath.
					this.AddHitRegion(new Rectangle(rCol.X + rCol.Width - 4, 0, 8, nTableRowHeight), new MyUserControl.HitRegion("colsize", nCol, 10000, Cursors.VSplit));
				}
				fontHdr.Dispose();
				fontSm.Dispose();
				f.Dispose();
			}
		}

		/// <summary>
		/// Delegate for the repaint function.
		/// </summary>
		private delegate void RepaintAllDelegate();

		/// <summary>
		/// Repaint all.
		/// </summary>
		private void RepaintAll()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Find the session at a specific height.
		/// </summary>
		/// <param name="y"></param>
		/// <returns></returns>
		private int FindSessionPosAtHeight(int y)
		{
			if (this.m_nOrderLen > 0)
			{
				int nTopY = 0;
				for (int i = 0; i < this.m_nOrderLen; i++)
				{
					SessionDrawInfo di = this.m_drawInfos[this.m_nOrder[i]];
					if (y >= nTopY && y <= nTopY + di.Height)
					{
						return i;
					}
					nTopY += di.Height;
				}
			}
			return -1;
		}

		/// <summary>
		/// Given a Session ID, find the draw pos.
		/// </summary>
		/// <param name="nSID"></param>
		/// <returns></returns>
		private int FindSessionPosY(int nSID)
		{
			if (this.m_nOrderLen > 0)
			{
				int nTopY = 0;
				for (int i = 0; i < this.m_nOrderLen; i++)
				{
					SessionDrawInfo di = this.m_drawInfos[this.m_nOrder[i]];
					if (nSID == this.m_nOrder[i])
					{
						return nTopY;
					}
					nTopY += di.Height;
				}
			}
			return -1;
		}

		/// <summary>
		/// Get the topmost height thus far.
		/// </summary>
		/// <param name="nPos"></param>
		/// <returns></returns>
		private int GetDataHeightTo(int nPos)
		{
			int nTop = 0;
			// -1 sums every row, giving the total content height; otherwise the heights above
			// position nPos.
			for (int i = 0; i < (nPos == -1 ? this.m_nOrderLen : nPos); i++)
			{
				SessionDrawInfo di = this.m_drawInfos[this.m_nOrder[i]];
				nTop += di == null ? 0 : di.Height;
			}
			return nTop;
		}

		/// <summary>
		/// Get the session's index in draw order.
		/// </summary>
		/// <param name="nSessionId"></param>
		/// <returns></returns>
		private int GetOrderPos(int nSessionId)
		{
			for (int i = 0; i < this.m_nOrder.Length; i++)
				if (this.m_nOrder[i] == nSessionId)
					return i;
			return -1;
		}

		/// <summary>
		/// Get the rect of a column.
		/// </summary>
		/// <param name="nCol">Column.</param>
		/// <param name="nTop">Topmost point.</param>
		/// <returns></returns>
		private Rectangle GetColRect(int nCol, int nTop)
		{
			if (nCol < 0 || nCol >= this.m_cols.Length)
				return new Rectangle();
			int nSoFar = 0;
			for (int i = 0; i < nCol; i++)
				nSoFar += (int)this.m_nColWidths[i];
			// Widths are truncated to whole pixels for each column, so the running x offset can
			// drift slightly from the float sum.
			return new Rectangle(nSoFar, nTop, (int)this.m_nColWidths[nCol], this.Height);
		}
		#endregion
	}
}

using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Media;
using LayerView.Properties;

namespace LayerView
{
  /// <summary>
  /// Panel for the low-level packet list, with the field breakdown above the hex dump of the
  /// selected packet underneath it. It keeps the list in step with the packet dump by tracking the
  /// lowest and highest packet index already shown.
  /// </summary>
  public class LowLevelPanel : UserControl
  {
    private AppPanel m_appPanel = null;
    private SplitContainer m_splitListControls = null;
    private SplitContainer m_splitDumps = null;
    ///<summary>Control holding the low level packet list.</summary>
    private MyUserControl m_lowLevelBorder = null;
    private ColumnHeader m_chLowProtocol = new ColumnHeader();
    private ColumnHeader m_chLowSrcMac = new ColumnHeader();
    private ColumnHeader m_chLowDstMac = new ColumnHeader();
    private ColumnHeader m_chLowSrcIp = new ColumnHeader();
    private ColumnHeader m_chLowDstIp = new ColumnHeader();
    private ColumnHeader m_chLowSrcPort = new ColumnHeader();
    private ColumnHeader m_chLowDstPort = new ColumnHeader();
    private ColumnHeader m_chLowPacketNum = new ColumnHeader();
    private ColumnHeader m_chLowTime = new ColumnHeader();
    private MyListView m_lowLevel = null;
    ///<summary>Context menu for the Low Level panel.</summary>
    private ContextMenuStrip m_cmenu = null;
    ///<summary>Context menu items acting on the currently selected packet.</summary>
    private ToolStripMenuItem m_mCopyText = null, m_mCopyHex = null, m_mJumpSession = null;
    ///<summary>The index of the packet currently selected (if any).</summary>
    private uint m_nSelectedPacketId = 0;
    ///<summary>The current smallest index for a packet shown in the UI.</summary>
    private int m_nLowLevelMinPacketIdx = -1;
    ///<summary>The current largest index for a packet shown in the UI.</summary>
    private int m_nLowLevelMaxPacketIdx = -1;
    ///<summary>Contains the hex dump.</summary>
    private PacketHexDump m_hexDump = null;
    private PacketBreakdown m_breakdown = null;

    /// <summary>Shows a hex dump and breakdown of a packet, from the low-level packet list.</summary>
    public LowLevelPanel(AppPanel appPanel)
    {
      this.m_appPanel = appPanel;
      // Subscribing here means the list refreshes whenever the dump changes. Each of these
      // handlers can fire on a background thread, so each one marshals to the UI thread itself.
      m_appPanel.PacketDumpChanged += new EventHandler<PacketDumpChangedEventArgs>(OnPacketDumpChanged);
      // Colour and reverse-DNS services may not exist at startup, and then their events are simply
      // not watched.
      if (Boot.PacketColours != null)
      {
        Boot.PacketColours.PacketColoursChanged += new EventHandler(OnPacketColoursChanged);
      }
      if (Boot.RDNSResolver != null)
      {
        Boot.RDNSResolver.AddressResolved += new EventHandler<RDNSEventArgs>(OnRDNSAddressResolved);
      }

      this.Init();
    }

    private void Init()
    {
      m_splitListControls = new SplitContainer();
      m_splitListControls.Orientation = Orientation.Horizontal;
      m_splitListControls.Dock = DockStyle.Fill;
      m_splitListControls.SplitterWidth = 3;
      this.Controls.Add(m_splitListControls);

      m_splitDumps = new SplitContainer();
      m_splitDumps.Orientation = Orientation.Horizontal;
      m_splitDumps.Dock = DockStyle.Fill;
      m_splitDumps.SplitterWidth = 3;
      m_splitListControls.Panel2.Controls.Add(m_splitDumps);
      
      m_chLowProtocol.Text = "Protocol";
      m_chLowSrcMac.Text = "Src MAC";
      m_chLowDstMac.Text = "Dst MAC";
      m_chLowSrcIp.Text = "Src IP";
      m_chLowDstIp.Text = "Dst IP";
      m_chLowSrcPort.Text = "Src Port";
      m_chLowDstPort.Text = "Dst Port";
      m_chLowPacketNum.Text = "Packet #";
      m_chLowTime.Text = "Time";

      this.m_mCopyText = new ToolStripMenuItem("&Copy Packet (as text)");
      this.m_mCopyHex = new ToolStripMenuItem("Copy Packet (as &hex dump)");
      this.m_mJumpSession = new ToolStripMenuItem("&Show Conversation");
      this.m_cmenu = new ContextMenuStrip();
      m_cmenu.Items.Add(m_mCopyText);
      m_cmenu.Items.Add(m_mCopyHex);
      m_cmenu.Items.Add(m_mJumpSession);
      m_cmenu.ItemClicked += new ToolStripItemClickedEventHandler(OnContextMenuItemClicked);
      m_cmenu.Opened += new EventHandler(OnContextMenuOpened);
      m_cmenu.Opening += new System.ComponentModel.CancelEventHandler(OnContextMenuOpening);

      m_lowLevel = new MyListView();
      m_lowLevel.AllowColumnReorder = true;
      m_lowLevel.Columns.AddRange(new ColumnHeader[] { this.m_chLowPacketNum, this.m_chLowTime, this.m_chLowProtocol, this.m_chLowSrcMac, this.m_chLowDstMac, this.m_chLowSrcIp, this.m_chLowDstIp, this.m_chLowSrcPort, this.m_chLowDstPort });
      m_lowLevel.FullRowSelect = true;
      m_lowLevel.GridLines = true;
      m_lowLevel.HideSelection = false;
      m_lowLevel.View = View.Details;
      m_lowLevel.BorderStyle = BorderStyle.None;
      m_lowLevel.Dock = DockStyle.Fill;
      m_lowLevel.ContextMenuStrip = m_cmenu;

      m_lowLevelBorder = new MyUserControl();
      m_lowLevelBorder.BorderEdges = MyUserControl.Borders.BorderAll;
      m_lowLevelBorder.BorderColour = LayerUtilities.ToColour(0xffa0a0a0);
      m_lowLevelBorder.Padding = new Padding(1);
      m_lowLevelBorder.Dock = DockStyle.Fill;
      m_lowLevelBorder.Controls.Add(this.m_lowLevel);
      m_splitListControls.Panel1.Controls.Add(m_lowLevelBorder);

      m_lowLevel.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);

      m_breakdown = new PacketBreakdown(this);
      m_breakdown.Dock = DockStyle.Fill;
      m_splitDumps.Panel1.Controls.Add(m_breakdown);

      m_hexDump = new PacketHexDump();
      m_hexDump.Dock = DockStyle.Fill;
      m_splitDumps.Panel2.Controls.Add(m_hexDump);

      Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSettingsPropertyChanged);
    }

    private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only the host-name format changes how rows look, so only that setting forces a full
      // rebuild.
      if ("LowLevelHostNameFormat".Equals(e.PropertyName))
      {
        RebuildList();
      }
    }

    public PacketBreakdown PacketBreakdown
    {
      get { return this.m_breakdown; }
    }

    public AppPanel AppPanelParent
    {
      get { return this.m_appPanel; }
    }

    public void SetHighlightedBits(int nBitFrom, int nBitLen)
    {
      m_hexDump.SetHighlightedBits(nBitFrom, nBitLen);
    }

    public void SetSelectedPacket(uint nPacketId)
    {
      // Every row is visited so that exactly one row stays selected. If the packet is not in the
      // list, nothing ends up selected.
      int nItemIndex = m_lowLevel.Find(nPacketId);
      for (int i=0; i<m_lowLevel.Items.Count; i++)
      {
        m_lowLevel.Items[i].Selected = (i == nItemIndex);
        if (i == nItemIndex)
        {
          m_lowLevel.Items[i].EnsureVisible();
        }
      }
    }

    ///<summary>Called when hte selected index changes.</summary>
    protected void OnSelectedIndexChanged(Object sender, EventArgs e)
    {
      Packet curPacket = null;
      if (m_lowLevel.SelectedItems.Count > 0)
      {
        // The Tag holds the packet Id as a boxed uint, set in GetListViewItem, so this unboxing
        // cast must match that type.
        uint nPacketId = (uint)m_lowLevel.SelectedItems[0].Tag;
        curPacket = m_appPanel.PacketDump.GetPacket(nPacketId);
      }
      m_hexDump.SetPacket(curPacket);
      m_breakdown.SetPacket(curPacket);
    }

    private void OnPacketDumpChanged(object sender, PacketDumpChangedEventArgs e)
    {
      // The changed session may not be in the session list if it's not
      // being displayed, so call UpdateData with a null parameter.
      UpdateData(null);
    }

    private void OnPacketColoursChanged(object sender, EventArgs e)
    {
      RecolourPackets();
    }

    #region Context Menu Code

    private void OnContextMenuOpening(Object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    private void OnContextMenuOpened(Object sender, EventArgs e)
    {
      // get the packet Id for the packet the user right clicked on
      uint packetID = 0;
      // With no selection, indexing SelectedItems throws. The catch leaves the Id at 0, which the
      // items below treat as "nothing selected", so packet Id 0 can never be acted on from this
      // menu.
      try { packetID = (uint)m_lowLevel.SelectedItems[0].Tag; }
      catch (Exception) { }
      m_nSelectedPacketId = packetID;

      // enable/disable the items that require a selection
      m_mCopyHex.Enabled = (packetID != 0);
      m_mCopyText.Enabled = (packetID != 0);
      m_mJumpSession.Enabled = (packetID != 0);
    }

    private void OnContextMenuItemClicked(Object sender, ToolStripItemClickedEventArgs e)
    {
      if (e.ClickedItem == m_mCopyText)
      {
        CopyPacket(m_nSelectedPacketId, true);
      }
      else if (e.ClickedItem == m_mCopyHex)
      {
        CopyPacket(m_nSelectedPacketId, false);
      }
      else if (e.ClickedItem == m_mJumpSession)
      {
        ShowPacketConversation(m_nSelectedPacketId);
      }
    }
    #endregion

    private void OnRDNSAddressResolved(Object sender, RDNSEventArgs args)
    {
      // reverse entry pointer resolved, look for affected packets and update those entries in List View
      if (this.InvokeRequired)
      {
        // Invoke blocks until the UI thread has run this same handler. The ListView must only be
        // touched on that thread.
        this.Invoke(new EventHandler<RDNSEventArgs>(this.OnRDNSAddressResolved), new Object[] { sender, args });
      }
      else
      {
        var lowViews = m_lowLevel.Items;
        // enumerate entries in the low level view..
        for (int i = lowViews.Count-1; i >= 0; i--)
        {
          // A packet that the dump no longer returns gives null here, and that row is left
          // unchanged.
          Packet lowPacket = m_appPanel.PacketDump.GetPacket((uint)lowViews[i].Tag);

          Layer3Packet ip = lowPacket == null ? null : lowPacket.Layer3Packet;
          String srcIPAddr = (ip == null ? null : ip.GetSrcAddress());
          String dstIPAddr = (ip == null ? null : ip.GetDstAddress());

          // if the entry has a source or dest IP address matching the entry we updated, then update the lv item
          if ((srcIPAddr != null && srcIPAddr.Equals(args.ip)) || (dstIPAddr != null && dstIPAddr.Equals(args.ip)))
          {
            lowViews[i] = GetListViewItem(lowPacket);
          }
        }
      }
    }

    private void CopyPacket(uint nPacketId, bool bText)
    {
      PacketDump packetDump = m_appPanel.PacketDump;
      Packet packet = packetDump.GetPacket(nPacketId);
      byte[] contents = (packet == null ? null : packet.Contents); 

      StringBuilder strContents = new StringBuilder();
      for (int i=0; contents != null && i<contents.Length; i++)
      {
        if (bText)
        {
          // Bytes that are not printable ASCII become '.', so the copied text is always one
          // character per byte.
          strContents.Append(LayerUtilities.IsAsciiChar(contents[i], false) ? LayerUtilities.ToAsciiChar(contents[i]) : '.');
        }
        else
        {
          // Hex bytes are separated by single spaces with no trailing space. For example, bytes
          // 0x45 0x00 become "45 00".
          strContents.AppendFormat((i == 0 ? "" : " ") + "{0:X2}", contents[i]);
        }
      }
      // An empty string still goes to the clipboard when the packet is missing.
      Clipboard.SetText(strContents.ToString());
    }

    private void ShowPacketConversation(uint nPacketId)
    {
      PacketDump packetDump = m_appPanel.PacketDump;
      Packet packet = (packetDump == null ? null : packetDump.GetPacket(nPacketId));
      Session session = (packet == null ? null : packet.Session);
      if (session != null)
      {
        SessionsPanel sessionsPanel = m_appPanel.SessionsPanel;
        // The session is selected, scrolled to and expanded before the view switches, so the
        // sessions panel already shows it when it appears.
        sessionsPanel.Select(session.Id);
        sessionsPanel.ScrollToView(session.Id);
        sessionsPanel.Expand(session.Id, true);
        m_appPanel.View = AppPanel.VIEW_SESSIONS;
      }
    }

    #region Content Updating

    public void UpdateData(Session updated)
    {
      if (m_lowLevel.InvokeRequired)
      {
        // The argument is ignored. Every update refreshes the whole visible range from the dump.
        this.Invoke(new RefreshListDelegate(RefreshList));
        return;
      }
      RefreshList();
    }

    public void RecolourPackets()
    {
      RebuildList();
    }

    public void DoCopy()
    {
      m_hexDump.DoCopy();
    }

    public void RebuildList()
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new RebuildListDelegate(RebuildList));
        return;
      }

      // clear the list
      lock (m_lowLevel)
      { 
        // clear the packet index markers
        m_nLowLevelMaxPacketIdx = -1;
        m_nLowLevelMinPacketIdx = -1;
        m_lowLevel.Items.Clear();
      }
      // clear the selected packet
      m_hexDump.SetPacket(null);
      // The old selection goes away with the cleared rows, so the detail panes are emptied to
      // match.
      m_breakdown.SetPacket(null);
      
      // refill the list (now recolourised and emptied)
      UpdateData(null);
    }

    /// <summary>Update the low level packet list view.</summary>
    /// <remarks>Can only be called by the main thread.</remarks>
    private void RefreshList()
    {
      lock (m_lowLevel)
      {
        PacketDump packetDump = m_appPanel.PacketDump;
        // The dump's Id range can move at both ends. Old packets may be dropped from the bottom
        // while live capture adds to the top.
        uint nMinPacketId = packetDump.GetMinimumPacketId();
        uint nMaxPacketId = packetDump.GetMaximumPacketId();

        m_lowLevel.BeginUpdate();

        // If we have removed packets from the bottom, remove them from the UI.
        if (nMinPacketId > m_nLowLevelMinPacketIdx)
        {
          // Remove all entries up to here.
          for (uint i = (uint)m_nLowLevelMinPacketIdx; i < nMinPacketId; i++)
          {
            m_lowLevel.Items.RemoveByKey("" + i);
          }
          // update the min
          m_nLowLevelMinPacketIdx = (int)nMinPacketId;
        }

        // Add any packets which exist, which we haven't retrieved yet.
        if (nMaxPacketId > m_nLowLevelMaxPacketIdx)
        {
          // Our maximum packet index retrieved is less than the maximum packet ID.
          // This is due to live capture.
          for (uint i = Math.Max(nMinPacketId, (uint)(m_nLowLevelMaxPacketIdx+1)); i <= nMaxPacketId; i++)
          {
            Packet packet = packetDump.GetPacket(i);
            if (packet.MatchesFilter)
            {
              m_lowLevel.Items.Add(GetListViewItem(packet));
            }
          }
          // update the max
          m_nLowLevelMaxPacketIdx = (int)nMaxPacketId;
        }

        if (m_lowLevel.Items.Count > 0)
        {
          // After each refresh the newest row is scrolled into view, so live capture follows the
          // tail.
          m_lowLevel.EnsureVisible(m_lowLevel.Items.Count - 1);
        }
        m_lowLevel.EndUpdate();
      }
    }

    private ListViewItem GetListViewItem(Packet p)
    {
      // A reverse-DNS lookup is made only when the packet's dump allows it and the resolver
      // exists. When it does not, a null host name is passed to the formatter.
      bool bRDNSEnabled = (p.PacketDump != null && p.PacketDump.PermitRDNS && Boot.RDNSResolver != null);

      // reference the layer 2 packet
      Layer2Packet layer2 = p.Layer2Packet;

      // reference the layer 3 packet
      Layer3Packet layer3 = p.Layer3Packet;

      // reference the layer 4 packet
      Layer4Packet layer4 = p.Layer4Packet;

      int nDstPort = (layer4 == null ? -1 : layer4.GetDstPort() );
      int nSrcPort = (layer4 == null ? -1 : layer4.GetSrcPort() );

      // convert to readable statistical information:-
      uint frameId = p.Id;
      string srcMac = (layer2 == null ? "-" : layer2.GetSrcAddress() );
      string dstMac = (layer2 == null ? "-" : layer2.GetDstAddress() );
      string srcIp = (layer3 == null ? "-" : layer3.GetSrcAddress() );
      string dstIp = (layer3 == null ? "-" : layer3.GetDstAddress() );
      // A port is negative when the layer has no ports, as with ICMP, and it then shows as "-".
      string srcPort = (nSrcPort < 0 ? "-" : "" + nSrcPort);
      string dstPort = (nDstPort < 0 ? "-" : "" + nDstPort);
      // The protocol column joins the layer 3 and layer 4 names. For example, "IPv4/ICMP", or just
      // the layer 3 name when there is no layer 4.
      string ipNames = ((layer3 == null ? "" : layer3.Name) + (layer4 == null ? "" : "/" + layer4.Name));
      string srcDisplayIp = LayerUtilities.FormatIPHostName(srcIp, 
        (srcIp == null || !bRDNSEnabled) ? null : Boot.RDNSResolver.GetHostName(srcIp), 
        (DrawHostType)Settings.Default.LowLevelHostNameFormat);
      string dstDisplayIp = LayerUtilities.FormatIPHostName(dstIp, 
        (dstIp == null || !bRDNSEnabled) ? null : Boot.RDNSResolver.GetHostName(dstIp), 
        (DrawHostType)Settings.Default.LowLevelHostNameFormat);

      ListViewItem item = new ListViewItem(
        new string[] { "" + frameId, new DateTime(p.MsTime).ToString("HH:mm:ss.fff"), 
          ipNames, srcMac, dstMac, 
          srcDisplayIp, dstDisplayIp, srcPort, dstPort});
      // This Tag is what every handler here casts back to a uint packet Id. The Name is the key
      // RefreshList removes the row of a dropped packet by.
      item.Tag = p.Id;
      item.Name = "" + p.Id;

      // Without the colour service the row keeps the list's own colours.
      Color colCell, colText;
      if (Boot.PacketColours != null)
      {
        Boot.PacketColours.GetColoursFor(p, out colCell, out colText);
        item.BackColor = colCell;
        item.ForeColor = colText;
      }

      return item;
    }
    #endregion

    #region Thread Delegates

    /// <summary>
    /// These delegates let RebuildList and RefreshList be re-entered through Invoke from other
    /// threads.
    /// </summary>
    private delegate void RebuildListDelegate();
    private delegate void RefreshListDelegate();

    #endregion
  }
}

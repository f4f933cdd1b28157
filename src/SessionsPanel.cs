/*
 * Conversations view: a session list on the left of a splitter and a detail panel on the right.
 * When the list's selection changes, the selected sessions' transfers and descriptions go to the
 * detail panel. It listens to AppPanel.PacketDumpChanged, reloading the list for a new dump and
 * repainting it for any other change. Select, Expand and ScrollToView pass a session id straight
 * to the list.
 */
using System;
using System.Windows.Forms;

namespace LayerView
{
    public class SessionsPanel
        :   MyUserControl
    {
        private AppPanel            m_appPanel;
        private ConversationListPanel m_convList;
        private ConversationDetailPanel m_convDetail;
        private MySplitContainer    m_split;

        public SessionsPanel(AppPanel appPanel)
        {
            m_appPanel                  = appPanel;

            m_convList                  = new ConversationListPanel(appPanel,this);
            m_convList.Dock             = DockStyle.Fill;
            m_convList.Padding          = new Padding(1);
            m_convList.BorderEdges      = MyUserControl.Borders.BorderAll;
            m_convList.BorderColour     = LayerUtilities.ToColour(0xFFA0A0A0);
            m_convList.SelectedSessionsChanged += 
                new EventHandler<SelectedSessionsChangedEventArgs>(OnSelectedSessionsChanged);

            m_convDetail                = new ConversationDetailPanel(this);
            m_convDetail.Dock           = DockStyle.Fill;

            // The detail panel sits in a container with a 1-pixel padding and a full border, so it
            // gets the same framed look as the list.
            MyUserControl   con         = new MyUserControl();
            con.Padding                 = new Padding(1);
            con.BorderEdges             = MyUserControl.Borders.BorderAll;
            con.BorderColour            = LayerUtilities.ToColour(0xFFA0A0A0);
            con.Controls.Add(m_convDetail);
            con.Dock                    = DockStyle.Fill;

            m_split                     = new MySplitContainer();
            m_split.Dock                = DockStyle.Fill;
            Controls.Add(m_split);
            // Uses the splitter's width at construction time, giving the list three quarters; a
            // width of 400 puts the splitter at 300.
            m_split.SplitterDistance    = m_split.Width * 3 / 4;
            m_split.Panel1.Controls.Add(m_convList);
            m_split.Panel2.Controls.Add(con);

            appPanel.PacketDumpChanged  += new EventHandler<PacketDumpChangedEventArgs>(ChangedPacketDump);
        }

        /// <summary>
        /// Only NEW_DUMP_LOADED hands the list a new dump; every other event type just repaints it.
        /// </summary>
        public void ChangedPacketDump(object sender, PacketDumpChangedEventArgs e)
        {
            if(e.EventType==PacketDumpEventType.NEW_DUMP_LOADED)
                m_convList.SetPacketDump(e.PacketDump);
            else
                m_convList.Refresh();
        }

        public void OnSelectedSessionsChanged(object sender,SelectedSessionsChangedEventArgs e)
        {
            m_convDetail.SetSessionTransfers(e.Transfers,e.Descriptions);
        }

        public void Select(int nSID)
        {
            m_convList.Select(nSID);
        }

        public void Expand(int nSID,bool bExpand)
        {
            m_convList.Expand(nSID, bExpand);
        }

        public void ScrollToView(int nSID)
        {
            m_convList.ScrollToView(nSID);
        }

        /// <summary>
        /// Empty body, so session updates from AppPanel.UpdateData have no effect on this view.
        /// </summary>
        public void UpdateData(Session updated)
        {
        }
    }
}

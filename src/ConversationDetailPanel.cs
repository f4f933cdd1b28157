using System;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Right-hand pane of the conversations view. For each selected transfer it shows the
    /// decoder's description, the direction as "from -> to", and the transfer's data: as text
    /// when the session's decoder reads the protocol as text, else as hex bytes.
    /// </summary>
    public class ConversationDetailPanel : UserControl
    {
        private RichTextBox m_text;
        private Font m_headFont;

        public ConversationDetailPanel(SessionsPanel sessionsPanel)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            m_text = new RichTextBox();
            SuspendLayout();

            m_text.Dock = DockStyle.Fill;
            m_text.Name = "m_text";
            m_text.ReadOnly = true;
            m_text.BorderStyle = BorderStyle.None;
            m_text.BackColor = SystemColors.Window;
            m_text.Font = new Font("Courier New", 9F);
            m_text.TabIndex = 0;
            m_headFont = new Font("Segoe UI", 9F, FontStyle.Bold);

            Controls.Add(m_text);
            Name = "ConversationDetailPanel";
            ResumeLayout(false);
        }

        /// <summary>
        /// descriptions runs index for index with transfers. Null or empty transfers leave the
        /// pane empty.
        /// </summary>
        public void SetSessionTransfers(SessionTransfer[] transfers, string[] descriptions)
        {
            m_text.Clear();
            for (int i = 0; transfers != null && i < transfers.Length; i++)
            {
                SessionTransfer t = transfers[i];
                Session s = t.Session;
                // Upstream runs from the client (the session's local end) to the server.
                string local = s.LocalAddress + ":" + s.LocalPort, remote = s.RemoteAddress + ":" + s.RemotePort;
                string dir = t.Direction == Direction.UPSTREAM ? local + " -> " + remote : remote + " -> " + local;
                byte[] data = t.GetData();

                m_text.SelectionFont = m_headFont;
                m_text.AppendText(descriptions[i] + "\n" + dir + "\n");
                m_text.SelectionFont = m_text.Font;
                m_text.AppendText((s.GetProtocolDecoder().DecodeAsText ? LayerUtilities.ToString(data) : LayerUtilities.ByteArrayToString(data)) + "\n\n");
            }
        }
    }
}

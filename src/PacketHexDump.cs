/*
 * Draws a packet's bytes as a hex column beside a character column with vertical scrolling, lets
 * the user drag-select in either column and copy the selection, and shows bytes overlapping a
 * highlighted bit range in bold red. DoPaint handles layout as well as drawing: it caches
 * character sizes and the hex and text rectangles that the mouse handlers later use to turn points
 * into byte indexes, and it sets the scroll bar's visibility, value and range. Mouse points are
 * shifted down by m_nScrollPos so they line up with the translated drawing. Selections are pairs
 * of byte indexes in either order, with -1 meaning none. SetPacket clears the selections, the
 * highlight and the scroll position.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    class PacketHexDump : MyUserControl
    {
        /// <summary>
        /// Docked at the right; DoPaint decides whether it is shown and sets its range from the
        /// content height.
        /// </summary>
        private VScrollBar m_vScroll = new VScrollBar();
        private Packet m_packet;
        /// <summary>
        /// Byte count seen by the last paint; Select All uses it as the selection end.
        /// </summary>
        private int m_nDataLength;
        /// <summary>
        /// Scroll offset in pixels, in the same units as the painted content height.
        /// </summary>
        private int m_nScrollPos;
        /// <summary>
        /// Column areas in unscrolled content coordinates, rebuilt on every paint that has data;
        /// they stay empty until then, so clicks before the first paint hit neither column.
        /// </summary>
        private Rectangle m_rHex, m_rText;
        /// <summary>
        /// Selection endpoints as byte indexes; the end may be smaller than the start, and -1 means
        /// unset.
        /// </summary>
        private int m_nHexSelectStart = -1, m_nHexSelectEnd = -1;
        private int m_nTextSelectStart = -1, m_nTextSelectEnd = -1;
        /// <summary>
        /// Highlighted bit range from the packet start; -1 and -1 means no highlight.
        /// </summary>
        private int m_nBitHighlightStart = -1, m_nBitHighlightLen = -1;
        /// <summary>
        /// Bytes per row, used both for drawing and for mapping mouse points to indexes.
        /// </summary>
        private int m_nHexAlign = 16;
        // Cached layout data
        private int m_nCharHeight, m_nHexCharWidth, m_nTextCharWidth;
        /// <summary>
        /// Content point of the last mouse press; the context menu uses it to decide which column
        /// to act on.
        /// </summary>
        private Point? m_pMouseDown;
        /// <summary>
        /// Tells DoCopy which column to copy when both have a selection.
        /// </summary>
        private bool m_bLastHitHex;
        private ContextMenuStrip m_contextMenu;
        private ToolStripMenuItem m_selectAll, m_copy;

        public PacketHexDump()
        {
            Init();
        }

        private void Init()
        {
            this.BorderEdges = Borders.BorderAll;
            this.BorderColour = LayerUtilities.ToColour(0xFFA0A0A0);

            m_vScroll.LargeChange = Height;
            m_vScroll.SmallChange = 5;
            m_vScroll.Dock = DockStyle.Right;
            m_vScroll.Cursor = Cursors.Arrow;
            m_vScroll.Minimum = 0;
            m_vScroll.Visible = false; // There's no data yet; no point showing the scrollbar
            this.Controls.Add(m_vScroll);
            m_vScroll.Scroll += new ScrollEventHandler(OnScrollEvent);

            m_selectAll = new ToolStripMenuItem("Select &All");
            m_copy = new ToolStripMenuItem("&Copy");
            m_selectAll.Click += new EventHandler(OnClickContextMenuItem);
            m_copy.Click += new EventHandler(OnClickContextMenuItem);
            m_contextMenu = new ContextMenuStrip();
            m_contextMenu.Items.Add(m_selectAll);
            m_contextMenu.Items.Add(m_copy);

            this.MouseDown +=new MouseEventHandler(OnMouseDown);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.MouseClick +=new MouseEventHandler(OnMouseClick);
            this.Paint +=new PaintEventHandler(DoPaint);
            this.Cursor = Cursors.IBeam;
            this.Padding = new Padding(1);
            this.ContextMenuStrip = m_contextMenu;
            // Double buffering with all painting done in WM_PAINT keeps the frequent Refresh calls
            // during dragging from flickering.
            SetStyle(ControlStyles.UserPaint
                   | ControlStyles.AllPaintingInWmPaint
                   | ControlStyles.DoubleBuffer
                   , true);
        }

        /// <summary>
        /// Acts only on the column where the last press landed; a press outside both columns makes
        /// both items do nothing.
        /// </summary>
        private void OnClickContextMenuItem(object sender, EventArgs e)
        {
            bool bMouseInHex = m_pMouseDown.HasValue && m_rHex.Contains(m_pMouseDown.Value),
                 bMouseInText = m_pMouseDown.HasValue && m_rText.Contains(m_pMouseDown.Value);
            if (sender == m_selectAll)
            {
                // The end is one past the last byte; the copy loops clamp it to the data length,
                // and the paint loop never reaches it.
                if (bMouseInHex) SetHexSelection(0, m_nDataLength);
                else if (bMouseInText) SetTextSelection(0, m_nDataLength);
            }
            else if (sender == m_copy)
            {
                if (bMouseInHex) DoCopyHex();
                else if (bMouseInText) DoCopyText();
            }
        }

        /// <summary>
        /// Copies the hex selection when it is the only one or was set most recently, otherwise the
        /// text selection.
        /// </summary>
        public void DoCopy()
        {
            bool bHexSelected = m_nHexSelectStart >= 0 && m_nHexSelectEnd >= 0,
                 bTextSelected = m_nTextSelectStart >= 0 && m_nTextSelectEnd >= 0;
            if (bHexSelected && (!bTextSelected || m_bLastHitHex))
                DoCopyHex();
            else if (bTextSelected) // We've already checked the alternative
                DoCopyText();
        }

        /// <summary>
        /// Normalises the endpoints and clamps the end to the data. For example, a selection from 5
        /// back to 2 copies bytes 2 to 5 as "0A 0B 0C 0D " (for those byte values), with a trailing
        /// space.
        /// </summary>
        private void DoCopyHex()
        {
            int nStart = Math.Min(m_nHexSelectStart, m_nHexSelectEnd),
                nEnd = Math.Max(m_nHexSelectStart, m_nHexSelectEnd);
            if (nStart >= 0 && nEnd >= nStart)
            {
                StringBuilder sb = new StringBuilder();
                for (int k = nStart; m_packet != null && m_packet.Contents != null && k <= Math.Min(m_packet.Contents.Length - 1, nEnd); k++)
                    sb.AppendFormat("{0:X2} ", m_packet.Contents[k]);
                if (sb.Length > 0) Clipboard.SetText(sb.ToString());
            }
        }

        /// <summary>
        /// Same range rules as DoCopyHex; bytes that IsAsciiChar rejects are copied as '.'.
        /// </summary>
        private void DoCopyText()
        {
            int nStart = Math.Min(m_nTextSelectStart, m_nTextSelectEnd),
                nEnd = Math.Max(m_nTextSelectStart, m_nTextSelectEnd);
            if (nStart >= 0 && nEnd >= nStart)
            {
                StringBuilder sb = new StringBuilder();
                for (int k = nStart; m_packet != null && m_packet.Contents != null && k <= Math.Min(m_packet.Contents.Length - 1, nEnd); k++)
                    sb.Append((LayerUtilities.IsAsciiChar(m_packet.Contents[k], false)) ? LayerUtilities.ToAsciiChar(m_packet.Contents[k]) : '.');
                if (sb.Length > 0) Clipboard.SetText(sb.ToString());
            }
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y + m_nScrollPos);
            if (e.Button == MouseButtons.Right && m_rHex.Contains(p)) {}
            else if (e.Button == MouseButtons.Right && m_rText.Contains(p)) {}
        }

        /// <summary>
        /// A left press starts a selection with the end set to -1, so nothing is highlighted until
        /// the mouse moves. Any other button only records the point for the context menu.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y + m_nScrollPos);
            m_pMouseDown = p;
            if (e.Button == MouseButtons.Left && m_rHex.Contains(p))
            {
                int nChar = GetHexCharAt(p);
                SetHexSelection(nChar, -1);
            }
            else if (e.Button == MouseButtons.Left && m_rText.Contains(p))
            {
                int nChar = GetTextCharAt(p);
                SetTextSelection(nChar, -1);
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            m_pMouseDown = null;
        }

        /// <summary>
        /// The drag stays in the column where the press began, so moving the pointer into the other
        /// column keeps extending the original selection.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y + m_nScrollPos);
            if (e.Button == MouseButtons.Left)
            {
                if (m_pMouseDown.HasValue && m_rHex.Contains(m_pMouseDown.Value))
                {
                    int nChar = GetHexCharAt(p);
                    SetHexSelection(m_nHexSelectStart, nChar);
                }
                else if (m_pMouseDown.HasValue && m_rText.Contains(m_pMouseDown.Value))
                {
                    int nChar = GetTextCharAt(p);
                    SetTextSelection(m_nTextSelectStart, nChar);
                }
            }
        }

        /// <summary>
        /// Repaints only when an endpoint actually changes, so mouse moves within one byte cost
        /// nothing.
        /// </summary>
        private void SetHexSelection(int chStart, int chEnd)
        {
            if (m_nHexSelectStart != chStart || m_nHexSelectEnd != chEnd)
            {
                m_nHexSelectStart = chStart;
                m_nHexSelectEnd = chEnd;
                if (m_nHexSelectStart >= 0 && m_nHexSelectEnd >= 0)
                {
                    m_bLastHitHex = true;
                }
                Refresh();
            }
        }

        private void SetTextSelection(int chStart, int chEnd)
        {
            // Repaints only when an endpoint actually changes.
            if (m_nTextSelectStart != chStart || m_nTextSelectEnd != chEnd)
            {
                m_nTextSelectStart = chStart;
                m_nTextSelectEnd = chEnd;
                if (m_nHexSelectStart >= 0 && m_nHexSelectEnd >= 0)
                {
                    m_bLastHitHex = false;
                }
                Refresh();
            }
        }

        /// <summary>
        /// Repaints only on change; SetPacket uses -1, -1 to clear the highlight.
        /// </summary>
        public void SetHighlightedBits(int nBitFrom, int nBitLen)
        {
            if (nBitFrom != m_nBitHighlightStart || nBitLen != m_nBitHighlightLen)
            {
                m_nBitHighlightStart = nBitFrom;
                m_nBitHighlightLen = nBitLen;
                Refresh();
            }
        }

        /// <summary>
        /// Divides by the cached cell sizes and clamps the column to 0..15, but not the row, so a
        /// point below the data gives an index past its end. For example, with 14-pixel cells and
        /// 12-pixel rows, a point at 50, 40 is column 3, row 3, index 51.
        /// </summary>
        private int GetHexCharAt(Point p)
        {
            int nX = (p.X - m_rHex.Left) / m_nHexCharWidth;
            int nY = (p.Y - m_rHex.Top) / m_nCharHeight;
            return nY < 0 ? -1 : Math.Max(0, Math.Min(nX, m_nHexAlign - 1)) + nY * m_nHexAlign;
        }

        /// <summary>
        /// Same mapping as GetHexCharAt, using the narrower text cell width.
        /// </summary>
        private int GetTextCharAt(Point p)
        {
            int nX = (p.X - m_rText.Left) / m_nTextCharWidth;
            int nY = (p.Y - m_rText.Top) / m_nCharHeight;
            return nY < 0 ? -1 : Math.Max(0, Math.Min(nX, m_nHexAlign - 1)) + nY * m_nHexAlign;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // One page of scrolling equals the control height.
            m_vScroll.LargeChange = Math.Max(0, this.Height);
        }

        protected void OnScrollEvent(object o, ScrollEventArgs e)
        {
            if (m_nScrollPos != e.NewValue)
            {
                m_nScrollPos = e.NewValue;
                Refresh();
            }
        }

        /// <summary>
        /// Builds the fonts, measures a cell, then draws each byte at content coordinates under a
        /// transform that shifts everything up by the scroll offset.
        /// </summary>
        private void DoPaint(object o, PaintEventArgs e)
        {
            int nWidth = this.Width, nHeight = this.Height;
            Graphics g = e.Graphics;

            // Clear background
            g.FillRectangle(Brushes.White, new Rectangle(0, 0, nWidth + m_vScroll.Width, nHeight));

            // Setup fonts and such
            Font f = new Font(FontFamily.GenericMonospace, 9.0f);
            Font fBold = new Font(FontFamily.GenericMonospace, 9.0f, FontStyle.Bold);

            // Width and height of each character
            SizeF sz = g.MeasureString("X", f);
            // Width is truncated to whole pixels, and all column positions are multiples of it.
            int nCharWidth = (int)sz.Width;
            int nCharHeight = f.Height;

            // Gap between hex and text
            int nHexTextGap = 0;

            // If no data yet, tell the user nicely so they don't think it's broken!
            g.TranslateTransform(0, -m_nScrollPos);
            // Either hex or text is drawn and the data length updated on every paint, so Select
            // All follows the current packet.
            byte[] aData = m_packet == null ? null : m_packet.Contents;
            m_nDataLength = aData == null ? 0 : aData.Length;
            if (aData != null)
            {
                // The hex column spans two character widths per byte; with a 7-pixel character
                // this is 7 * 16 * 2 = 224 pixels.
                int nHexAreaLeft = nCharWidth * m_nHexAlign * 2 + nHexTextGap * m_nHexAlign;
                m_nTextCharWidth = nCharWidth + 3;
                m_nHexCharWidth = nCharWidth * 2 + nHexTextGap;
                m_nCharHeight = nCharHeight;

                // Iterate through each byte, drawing it
                for (int i = 0; i < aData.Length; i++)
                {
                    // Rows are laid out from the top; once a row starts below the visible bottom
                    // the loop stops, while rows above the view are still drawn and clipped.
                    int nY = (i / m_nHexAlign) * nCharHeight;
                    if (nY > m_nScrollPos + nHeight)
                        break; // Optimize
                    // Hex and text cells share the row and the column index i % 16; only their x
                    // offsets differ.
                    Point pHex = new Point((i % m_nHexAlign) * m_nHexCharWidth, nY),
                          pText= new Point(nHexAreaLeft + nHexTextGap + (i % m_nHexAlign) * m_nTextCharWidth, nY);
                    
                    // Selection rects
                    if (m_nHexSelectStart >= 0 && m_nHexSelectEnd >= 0
                        && i >= Math.Min(m_nHexSelectStart, m_nHexSelectEnd)
                        && i <= Math.Max(m_nHexSelectStart, m_nHexSelectEnd))
                    {
                        g.FillRectangle(Brushes.LightBlue,
                            new Rectangle(pHex,
                            new Size(nCharWidth * 2 + nHexTextGap, nCharHeight + 2)));
                    }
                    if (m_nTextSelectStart >= 0 && m_nTextSelectEnd >= 0
                        && i >= Math.Min(m_nTextSelectStart, m_nTextSelectEnd)
                        && i <= Math.Max(m_nTextSelectStart, m_nTextSelectEnd))
                    {
                        g.FillRectangle(Brushes.LightBlue,
                            new Rectangle(pText,
                            new Size(nCharWidth + 3, nCharHeight + 2)));
                    }

                    // Hex NNs
                    bool bBold = i * 8 + 7 >= m_nBitHighlightStart
                        && i * 8 < m_nBitHighlightStart + m_nBitHighlightLen;
                    g.DrawString(String.Format("{0:X2}", (int)aData[i]),
                        bBold ? fBold : f,
                        bBold ? Brushes.Red : Brushes.Black,
                        pHex);

                    // Bit of the text that makes the physical hexdump area
                    g.DrawString(String.Format("{0:X2}", 
                        (LayerUtilities.IsAsciiChar(aData[i], false)) ? LayerUtilities.ToAsciiChar(aData[i]) : '.'),
                        bBold ? fBold : f,
                        bBold ? Brushes.Red : Brushes.Black,
                        pText);
                }

                // Draw a delineating line
                g.DrawLine(Pens.LightGray, nHexAreaLeft,
                    m_nScrollPos, nHexAreaLeft, nHeight + m_nScrollPos);

                // Calculate the rectangle which the entire data occupies
                int nTotalHeight = nCharHeight * (int)Math.Ceiling((float)aData.Length / m_nHexAlign);
                m_rHex = new Rectangle(0, 0, nHexAreaLeft, nTotalHeight);
                m_rText = new Rectangle(nHexAreaLeft, 0, nWidth - nHexAreaLeft, nTotalHeight);

                // Resize the scroll bar to suit
                bool bNewVisible = nTotalHeight > nHeight;
                if (m_vScroll.Visible != bNewVisible)
                    m_vScroll.Visible = bNewVisible;
                // Keeps the scroll value within the content height, or resets it to zero when the
                // bar is hidden; a change repaints at the new offset.
                int nNewValue = bNewVisible ? Math.Min(m_vScroll.Value, nTotalHeight) : 0;
                if (nNewValue != m_vScroll.Value)
                {
                    m_vScroll.Value = nNewValue;
                    m_nScrollPos = nNewValue;
                    this.Refresh();
                }
                m_vScroll.Maximum = nTotalHeight;
            }
            else
            {
                // With no packet, a centred message is drawn, and the column areas and scroll bar
                // keep their previous state.
                string sMsg = "Select a packet to view its contents";
                int nMsgWidth = (int)g.MeasureString(sMsg, f).Width;
                g.DrawString(sMsg, f, Brushes.Black,
                    new Point(nWidth / 2 - nMsgWidth / 2, 30));
            }
            f.Dispose();
            fBold.Dispose();
        }

        /// <summary>
        /// Clears the highlight and both selections, then scrolls back to the top before repainting
        /// with the new data.
        /// </summary>
        public void SetPacket(Packet p)
        {
            m_packet = p;
            SetHighlightedBits(-1, -1);
            SetHexSelection(-1, -1);
            SetTextSelection(-1, -1);
            m_vScroll.Value = 0;
            m_nScrollPos = 0;
            this.Refresh();
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Flat toolbar button: an image, optionally a caption under it, and a rounded highlight when
    /// hovered or pressed. A toggle button stays pressed between clicks. A button with several
    /// images shows the one at ImageIndex, with the tooltip at the same index.
    /// </summary>
    public class ToolbarButton : Control
    {
        public const int TYPE_NORMAL = 0;
        public const int TYPE_TOGGLE = 1;

        private int m_type;
        private Bitmap[] m_images;
        private string[] m_tooltips;
        private int m_imageIndex;
        private bool m_bAutoToggle = true;
        private bool m_bPressed;
        private bool m_bHover;
        private bool m_bMouseDown;
        private Color m_unpressedTextColour = Color.Black;
        private ToolTip m_toolTip = new ToolTip();

        public ToolbarButton(int type, Bitmap image, string tooltip)
            : this(type, new Bitmap[] { image }, new string[] { tooltip }, null)
        {
        }

        public ToolbarButton(int type, Bitmap image, string text, string tooltip)
            : this(type, new Bitmap[] { image }, new string[] { tooltip }, text)
        {
        }

        public ToolbarButton(int type, Bitmap[] images, string[] tooltips, string text)
        {
            m_type = type;
            m_images = images;
            m_tooltips = tooltips;
            Text = text;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.Transparent;
            ImageIndex = 0;
        }

        /// <summary>
        /// Picks the image and tooltip shown; the toolbar also reads it back as the Go/Stop state.
        /// </summary>
        public int ImageIndex
        {
            get { return m_imageIndex; }
            set
            {
                m_imageIndex = value;
                m_toolTip.SetToolTip(this, m_tooltips[value]);
                Invalidate();
            }
        }

        /// <summary>
        /// When false, a click leaves a toggle button's pressed state to SetState.
        /// </summary>
        public bool AutoToggle
        {
            get { return m_bAutoToggle; }
            set { m_bAutoToggle = value; }
        }

        /// <summary>
        /// Caption colour while the button is not pressed; pressed captions are black on the
        /// light highlight.
        /// </summary>
        public Color UnpressedTextColour
        {
            get { return m_unpressedTextColour; }
            set { m_unpressedTextColour = value; Invalidate(); }
        }

        public void SetState(bool bPressed)
        {
            m_bPressed = bPressed;
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_toolTip.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnClick(EventArgs e)
        {
            if (m_type == TYPE_TOGGLE && m_bAutoToggle)
                SetState(!m_bPressed);
            base.OnClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            m_bHover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            m_bHover = false;
            m_bMouseDown = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_bMouseDown = true;
                Invalidate();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_bMouseDown = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            bool bPressed = m_bMouseDown || (m_type == TYPE_TOGGLE && m_bPressed);

            // Hover draws a faint white highlight, pressed a solid light-blue one, both with the
            // toolbar's border blue.
            if (bPressed || m_bHover)
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                GraphicsPath path = LayerUtilities.getRoundedRectangle(0, 0, Width - 1, Height - 1, 4);
                Color[] cols = bPressed
                    ? new Color[] { LayerUtilities.ToColour(0xffd4dbed), LayerUtilities.ToColour(0xffe1e6f6) }
                    : new Color[] { LayerUtilities.ToColour(0x90ffffff), LayerUtilities.ToColour(0x40ffffff) };
                g.FillPath(LayerUtilities.getGradientBrush(new Point(0, 0), new Point(0, Height), new float[] { 0f, 1f }, cols), path);
                g.DrawPath(new Pen(LayerUtilities.ToColour(bPressed ? 0xff295591 : 0xff819ec4)), path);
                g.SmoothingMode = SmoothingMode.None;
            }

            // With a caption the image sits at the top and the caption under it; without one the
            // image is centred.
            Bitmap image = m_images[m_imageIndex];
            bool bText = !string.IsNullOrEmpty(Text);
            int nImageHeight = image == null ? 0 : image.Height;
            int nTop = bText ? Math.Max(2, (Height - nImageHeight - Font.Height) / 2) : (Height - nImageHeight) / 2;
            if (image != null)
                g.DrawImage(image, new Rectangle((Width - image.Width) / 2, nTop, image.Width, image.Height));
            if (bText)
            {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                g.DrawString(Text, Font, new SolidBrush(bPressed ? Color.Black : m_unpressedTextColour),
                    new RectangleF(0, nTop + nImageHeight, Width, Font.Height), sf);
            }
        }
    }
}

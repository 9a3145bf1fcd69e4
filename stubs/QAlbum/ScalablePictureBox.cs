// Stand-in for QAlbum.ScalablePictureBox (third-party zoomable picture control, no package available).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QAlbum
{
    public delegate void ToolStripMenuItemClickedHandler(ToolStripMenuItem item, int scalePercent);

    /// <summary>
    /// Shows Picture in an inner PictureBox. With ImageSizeMode Zoom the picture fits the control
    /// and CurrentScalePercent reports the fitted scale; with any other mode the inner PictureBox
    /// is the picture at CurrentScalePercent, centred when smaller than the control and scrolled
    /// when larger. Setting Picture returns to Zoom. The zoom menu (PictureBoxContextMenuStrip,
    /// also the inner PictureBox's context menu) sets the mode and scale and then calls
    /// ToolStripMenuItemClickedEvent with the item and the scale in percent.
    /// </summary>
    public class ScalablePictureBox : UserControl
    {
        private static readonly int[] MenuPercents = { 25, 50, 75, 100, 150, 200, 300, 400 };

        private readonly PictureBox m_PictureBox = new PictureBox();
        private readonly ContextMenuStrip m_Menu = new ContextMenuStrip();
        private PictureBoxSizeMode m_SizeMode = PictureBoxSizeMode.Zoom;
        private int m_ScalePercent = 100;

        public ToolStripMenuItemClickedHandler ToolStripMenuItemClickedEvent { get; set; }

        public ScalablePictureBox()
        {
            AutoScroll = true;
            m_PictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            m_PictureBox.ContextMenuStrip = m_Menu;
            Controls.Add(m_PictureBox);

            ToolStripMenuItem fit = new ToolStripMenuItem("适应窗口");
            fit.Click += (s, e) => MenuClicked(fit, 0);
            m_Menu.Items.Add(fit);
            foreach (int percent in MenuPercents)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(percent + "%");
                item.Click += (s, e) => MenuClicked(item, percent);
                m_Menu.Items.Add(item);
            }
            LayoutPicture();
        }

        public PictureBox PictureBox
        {
            get { return m_PictureBox; }
        }

        public ContextMenuStrip PictureBoxContextMenuStrip
        {
            get { return m_Menu; }
        }

        public Image Picture
        {
            get { return m_PictureBox.Image; }
            set
            {
                // A 32-bpp copy: Mono paints no 24-bit image drawn at exactly 1:1 (100 %).
                m_PictureBox.Image = value == null ? null : new Bitmap(value);
                m_SizeMode = PictureBoxSizeMode.Zoom;
                LayoutPicture();
            }
        }

        public PictureBoxSizeMode ImageSizeMode
        {
            get { return m_SizeMode; }
            set
            {
                m_SizeMode = value;
                LayoutPicture();
            }
        }

        public int CurrentScalePercent
        {
            get
            {
                Image img = m_PictureBox.Image;
                if (m_SizeMode != PictureBoxSizeMode.Zoom || img == null || img.Width == 0 || img.Height == 0)
                    return m_ScalePercent;
                return (int)(Math.Min((double)m_PictureBox.Width / img.Width, (double)m_PictureBox.Height / img.Height) * 100);
            }
            set
            {
                m_ScalePercent = value;
                LayoutPicture();
            }
        }

        // A percent of 0 is the fit item.
        private void MenuClicked(ToolStripMenuItem item, int percent)
        {
            if (percent == 0)
            {
                ImageSizeMode = PictureBoxSizeMode.Zoom;
            }
            else
            {
                m_ScalePercent = percent;
                ImageSizeMode = PictureBoxSizeMode.Normal;
            }
            if (ToolStripMenuItemClickedEvent != null)
                ToolStripMenuItemClickedEvent(item, CurrentScalePercent);
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            LayoutPicture();
        }

        // Mono keeps the scroll offset while the control is hidden and, when it shows again,
        // moves the picture by that offset as it scrolls back to the top; lay it out again.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            LayoutPicture();
        }

        private void LayoutPicture()
        {
            Image img = m_PictureBox.Image;
            Size client = ClientSize;
            if (m_SizeMode == PictureBoxSizeMode.Zoom || img == null)
            {
                AutoScrollMinSize = Size.Empty;
                m_PictureBox.SizeMode = PictureBoxSizeMode.Zoom;
                m_PictureBox.Bounds = new Rectangle(0, 0, client.Width, client.Height);
                return;
            }
            Size size = new Size(img.Width * m_ScalePercent / 100, img.Height * m_ScalePercent / 100);
            m_PictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            AutoScrollMinSize = size;
            Point scroll = AutoScrollPosition;
            m_PictureBox.Bounds = new Rectangle(Math.Max(0, (client.Width - size.Width) / 2) + scroll.X,
                Math.Max(0, (client.Height - size.Height) / 2) + scroll.Y, size.Width, size.Height);
        }
    }
}

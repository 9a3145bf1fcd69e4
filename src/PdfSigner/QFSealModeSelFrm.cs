/*
 * Dialog that turns the checked page-set and seal-position radio buttons into the integer codes
 * read through QFMode and QFPagePosition once it closes with OK.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 骑缝章模式选择。
    /// QFMode：0 全部页面，1 奇数页，2 偶数页；
    /// QFPagePosition：印章在页面右侧边缘的位置，1 上部，2 中部，3 下部。
    /// </summary>
    public partial class QFSealModeSelFrm : Form
    {
        /// <summary>
        /// Defaults equal the buttons checked at start (all pages, middle), and only OK assigns
        /// them, so after Cancel the properties still read 0 and 2.
        /// </summary>
        private int m_iQFMode = 0;
        private int m_iQFPagePosition = 2;

        public QFSealModeSelFrm()
        {
            InitializeComponent();
        }

        public int QFMode
        {
            get { return m_iQFMode; }
        }

        public int QFPagePosition
        {
            get { return m_iQFPagePosition; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Each chain ends in an else, so exactly one code is stored for both groups whatever
            // the button state.
            if (this.rbOddPages.Checked)
                m_iQFMode = 1;
            else if (this.rbEvenPages.Checked)
                m_iQFMode = 2;
            else
                m_iQFMode = 0;

            if (this.rbPosTop.Checked)
                m_iQFPagePosition = 1;
            else if (this.rbPosBottom.Checked)
                m_iQFPagePosition = 3;
            else
                m_iQFPagePosition = 2;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

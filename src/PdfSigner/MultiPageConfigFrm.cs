/*
 * Lets the user pick a page range for multi-page sealing. The caller sets TotalPageNum before
 * showing the dialog, Load builds both spinners from it, and StartPageNo and EndPageNo take the
 * chosen range only when OK is clicked.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 多页签章的页码范围：在 1..TotalPageNum 中选起始页和结束页
    /// </summary>
    public partial class MultiPageConfigFrm : Form
    {
        private int m_iTotalPageNum = 1;
        private int m_iStartPageNo = 1;
        private int m_iEndPageNo = 1;

        public MultiPageConfigFrm()
        {
            InitializeComponent();
        }

        public int TotalPageNum
        {
            get { return m_iTotalPageNum; }
            set { m_iTotalPageNum = value; }
        }

        public int StartPageNo
        {
            get { return m_iStartPageNo; }
        }

        public int EndPageNo
        {
            get { return m_iEndPageNo; }
        }

        private void MultiPageConfigFrm_Load(object sender, EventArgs e)
        {
            // A total of zero or less is shown as 1 page, so both spinners stay at 1..1.
            int iTotal = Math.Max(m_iTotalPageNum, 1);
            this.lblTotalPage.Text = string.Format("文档共 {0} 页", iTotal);
            // Maximum is raised before Value is set because NumericUpDown throws when Value
            // exceeds Maximum. With 250 pages, setting Value first would fail against the default
            // maximum of 100.
            this.nudStartPage.Maximum = iTotal;
            this.nudEndPage.Maximum = iTotal;
            this.nudStartPage.Value = 1;
            this.nudEndPage.Value = iTotal;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int iStart = (int)this.nudStartPage.Value;
            int iEnd = (int)this.nudEndPage.Value;
            // For example, start 5 and end 3 shows the message and keeps the dialog open with the
            // stored range unchanged.
            if (iStart > iEnd)
            {
                MessageBox.Show("起始页不能大于结束页", "提示");
                return;
            }
            m_iStartPageNo = iStart;
            m_iEndPageNo = iEnd;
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

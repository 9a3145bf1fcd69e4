/*
 * Collects a PDF open password in a masked text box and exposes it through PdfPassword after the
 * dialog closes.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 输入加密PDF文件的打开密码；取消时 PdfPassword 为空
    /// </summary>
    public partial class PdfPasswordInputFrm : Form
    {
        private string m_strPdfPassword = "";

        public PdfPasswordInputFrm()
        {
            InitializeComponent();
        }

        public string PdfPassword
        {
            get { return m_strPdfPassword; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The text is stored as typed, even when empty, so an empty PdfPassword alone does not
            // mean Cancel; check DialogResult.
            m_strPdfPassword = this.txtPassword.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_strPdfPassword = "";
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

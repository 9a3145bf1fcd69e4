/*
 * A two-button modal prompt that only closes with DialogResult.OK or DialogResult.Cancel for its
 * caller to read. Enter and Esc trigger the same buttons through AcceptButton and CancelButton.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 开通签章授权的操作指引，确定后显示开通授权的二维码
    /// </summary>
    public partial class GuideUser : Form
    {
        public GuideUser()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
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

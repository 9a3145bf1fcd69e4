/*
 * Small dialog that collects a signer's name, optionally pre-filled through SetDefaultUserName,
 * and exposes the trimmed text in strSealUserName after OK.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 输入签章人姓名，用于向授权服务器申请签章授权
    /// </summary>
    public partial class SealUserInfo : Form
    {
        /// <summary>
        /// Stays empty after Cancel because only the OK handler assigns it. An OK with blank input
        /// also leaves an empty string.
        /// </summary>
        public string strSealUserName = "";

        public SealUserInfo()
        {
            InitializeComponent();
        }

        public void SetDefaultUserName(string name)
        {
            this.txtSealUserName.Text = name;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            strSealUserName = this.txtSealUserName.Text.Trim();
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

/*
 * Takes the certificate, file, user and seal data set by the caller, shows the names read-only and
 * submits an authorization request. Apply finds the open MainForm, calls its fileApplyAuth and
 * copies the reply into the public result fields. The dialog always closes with OK after Apply, so
 * the caller must check strRslt to tell success from failure.
 */
using System;
using System.Windows.Forms;
using SealServer;

namespace PdfSigner
{
    /// <summary>
    /// 申请本文件的签章授权：经主窗口的 fileApplyAuth 调用授权服务器 /api/fileApplyAuth，
    /// 应答放在 strRslt/strstatusResult/strApplicationNumber/strQrCode 中，通讯失败时 strRslt 为 "-1"。
    /// </summary>
    public partial class getFileAuthorizeResult : Form
    {
        public string strCertBase64 = "";
        public string strFileName = "";
        public string strUserName = "";
        public string strSealId = "";
        public string strSealName = "";

        /// <summary>
        /// These results are filled only by Apply; after Cancel they stay empty.
        /// </summary>
        public string strRslt = "";
        public string strstatusResult = "";
        public string strApplicationNumber = "";
        public string strQrCode = "";

        public getFileAuthorizeResult()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 上次申请失败，提示重新申请
        /// </summary>
        public void showError()
        {
            this.lbTipMsg.Text = "签章授权申请失败，请重新提交申请";
        }

        private void getFileAuthorizeResult_Load(object sender, EventArgs e)
        {
            this.txtFileName.Text = strFileName;
            this.txtSealName.Text = strSealName;
            this.txtUserName.Text = strUserName;
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            fileApplyAuthIn applyIn = new fileApplyAuthIn();
            fileApplyAuthOut applyOut = new fileApplyAuthOut();
            applyIn.certBase64 = strCertBase64;
            applyIn.fileName = strFileName;
            applyIn.userName = strUserName;
            applyIn.sealId = strSealId;
            applyIn.sealName = strSealName;

            // This stays -1 when no MainForm is open, so the failure branch below is taken.
            int ret = -1;
            MainForm mainForm = null;
            foreach (Form f in Application.OpenForms)
            {
                if (f is MainForm)
                {
                    mainForm = (MainForm)f;
                    break;
                }
            }
            try
            {
                if (mainForm != null)
                    ret = mainForm.fileApplyAuth(applyOut, applyIn);
            }
            catch (Exception ex)
            {
                Program.WriteLogFile("提交签章授权申请出错:ex=" + ex.Message, Program.LogLevel.SimpleLog);
                ret = -1;
            }

            // A nonzero code, an exception or a missing MainForm all set strRslt to "-1" and leave
            // the other result fields as they were.
            if (ret != 0)
            {
                strRslt = "-1";
                MessageBox.Show("提交签章授权申请失败，请检查网络连接", "提示");
            }
            else
            {
                strRslt = applyOut.rslt;
                strstatusResult = applyOut.statusResult;
                strApplicationNumber = applyOut.applicationNumber;
                strQrCode = applyOut.eQrCode;
                // A "fail" reply still counts as answered: its error text is shown and strRslt
                // stays "fail".
                if (strRslt == "fail")
                    MessageBox.Show(applyOut.errorMsg, "提示");
            }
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

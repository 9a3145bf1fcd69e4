/*
 * Collects a user name, password and optional authorization code for remote signing, and returns
 * them as UTF-8 Base64 strings. The OK handler checks and stores the typed values. The Load
 * handler refills the boxes from the stored values, and BFlag decides whether the stored name and
 * code carry over to the next showing of the same instance.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 远程签章授权信息输入：用户名、密码和授权码，以及它们的 Base64(UTF-8) 形式。
    /// 取消或关闭时 UserPwd 为空，调用方以此判断没有授权。
    /// BFlag 为 true 时保留上次输入的用户名和授权码，关闭文件时调用方将其置为 false。
    /// </summary>
    public partial class AuthInfoInputDlg : Form
    {
        private string m_strUserName = "";
        private string m_strUserPwd = "";
        private string m_strAuthCode = "";
        /// <summary>
        /// Set to true by a successful OK. While it is true, Load keeps the previous user name and
        /// authorization code instead of blanking them.
        /// </summary>
        private bool m_bFlag = false;

        public AuthInfoInputDlg()
        {
            InitializeComponent();
        }

        public bool BFlag
        {
            get { return m_bFlag; }
            set { m_bFlag = value; }
        }

        public string UserName
        {
            get { return m_strUserName; }
        }

        public string UserPwd
        {
            get { return m_strUserPwd; }
            set { m_strUserPwd = value; }
        }

        public string UserNameB64
        {
            get { return ToBase64(m_strUserName); }
        }

        public string UserPwdB64
        {
            get { return ToBase64(m_strUserPwd); }
        }

        public string AuthCodeB64
        {
            get { return ToBase64(m_strAuthCode); }
        }

        /// <summary>
        /// A null input becomes an empty string and encodes to "". For example, "ab" is bytes 0x61
        /// 0x62 and yields "YWI=".
        /// </summary>
        private static string ToBase64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
        }

        private void AuthInfoInputDlg_Load(object sender, EventArgs e)
        {
            if (!m_bFlag)
            {
                m_strUserName = "";
                m_strAuthCode = "";
            }
            this.txtUserName.Text = m_strUserName;
            this.txtAuthCode.Text = m_strAuthCode;
            // The password box is emptied on every load, so the password must be typed again each
            // time the dialog is shown.
            this.txtUserPwd.Text = "";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only the name and password are required. The name is checked after trimming, but the
            // password is kept exactly as typed, spaces included.
            if (this.txtUserName.Text.Trim().Length == 0 || this.txtUserPwd.Text.Length == 0)
            {
                MessageBox.Show("用户名和密码不能为空", "提示");
                return;
            }
            m_strUserName = this.txtUserName.Text.Trim();
            m_strUserPwd = this.txtUserPwd.Text;
            m_strAuthCode = this.txtAuthCode.Text.Trim();
            m_bFlag = true;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Pressing Esc also runs this handler, because the designer sets this button as the
            // form's CancelButton.
            m_strUserPwd = "";
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

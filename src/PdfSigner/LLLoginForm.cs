/*
 * Takes a user name and password, posts them to the SSO server and, on success, keeps the reply
 * for the caller and closes with DialogResult.OK. Saved credentials are read from the exe's config
 * file when the form is built and again each time it becomes visible. They are written back only
 * after a successful login. Auto-login runs from the Shown handler by calling the login click
 * handler, so a stored account can close the dialog with no user input. Cancel closes with
 * DialogResult.Cancel and leaves the saved settings untouched.
 */
using System;
using System.Configuration;
using System.Text;
using System.Windows.Forms;
using SealServer;

namespace PdfSigner
{
    /// <summary>
    /// 账号登录(SSO)。登录请求 username/password 发到 ssosvr + "/sso/oauth2.0/doAuthentication"，
    /// 应答 head/result 为 "0" 时登录成功，LoginParamOut 给出用户 ID、用户名、电话、推送授权码和 token。
    /// 记住密码时账户以 "Base64(用户名)#Base64(密码)" 存在配置项 uli 中；自动登录存在配置项 autologin 中，
    /// 自动登录只在 LoginFlag 为 DEFAULT 时生效，DIALOG_DISPLAY(退出后重新登录)总是显示登录框。
    /// </summary>
    public partial class LLLoginForm : Form
    {
        public enum LoginFlagType
        {
            DEFAULT,
            DIALOG_DISPLAY,
        }

        private const string SSO_LOGIN_PATH = "/sso/oauth2.0/doAuthentication";

        private LoginFlagType m_LoginFlag = LoginFlagType.DEFAULT;
        /// <summary>
        /// Set only by a successful Login; a later failed attempt leaves the previous reply in
        /// place.
        /// </summary>
        private SSOLoginParamOut m_LoginParamOut = null;

        public LLLoginForm()
        {
            InitializeComponent();
            // The fields and check boxes are filled before the first Shown, so the auto-login test
            // there sees the saved state.
            LoadUserInfo();
        }

        public LoginFlagType LoginFlag
        {
            get { return m_LoginFlag; }
            set { m_LoginFlag = value; }
        }

        /// <summary>
        /// 最近一次成功登录的应答
        /// </summary>
        public SSOLoginParamOut LoginParamOut
        {
            get { return m_LoginParamOut; }
        }

        /// <summary>
        /// 用登录框中的账户登录 SSO 服务器，成功返回 0。
        /// -1 账户为空，-2 通讯失败，-3 服务器拒绝登录(lbTipMsg 显示原因)。
        /// </summary>
        public int Login()
        {
            // Only the user name is trimmed; the password is sent exactly as typed, spaces
            // included.
            string strUserName = this.txtUserName.Text.Trim();
            string strUserPwd = this.txtUserPwd.Text;
            if (strUserName.Length == 0 || strUserPwd.Length == 0)
            {
                this.lbTipMsg.Text = "用户名和密码不能为空";
                return -1;
            }

            SSOLoginParamIn paramIn = new SSOLoginParamIn();
            paramIn.UserName = strUserName;
            paramIn.UserPwd = strUserPwd;
            SSOLoginParamOut paramOut = new SSOLoginParamOut();
            CSealService ssoService = new CSealService(ConfigurationManager.AppSettings["ssosvr"]);
            // Any nonzero ServiceCall return counts as a communication failure, whatever paramOut
            // holds.
            int ret = ssoService.ServiceCall(SSO_LOGIN_PATH, paramIn, paramOut);
            if (ret != 0)
            {
                this.lbTipMsg.Text = "连接登录服务器失败";
                return -2;
            }
            // Anything but the exact string "0", null included, is a rejection, and the server's
            // description is shown.
            if (paramOut.m_strResult != "0")
            {
                this.lbTipMsg.Text = paramOut.m_strDescription;
                Program.WriteLogFile("登录失败:" + paramOut.m_strResult + "," + paramOut.m_strDescription, Program.LogLevel.SimpleLog);
                return -3;
            }
            m_LoginParamOut = paramOut;
            return 0;
        }

        private void LoadUserInfo()
        {
            // 从配置文件读取：账号菜单(取消自动登陆、删除用户密码记录)改过之后，
            // Mono 下 ConfigurationManager.AppSettings 仍是旧值
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The Settings indexer gives null for an absent key, so it is tested before Value is
            // read.
            string strUli = cfa.AppSettings.Settings["uli"] == null ? null : cfa.AppSettings.Settings["uli"].Value;
            if (string.IsNullOrEmpty(strUli))
            {
                this.txtUserName.Text = "";
                this.txtUserPwd.Text = "";
                this.chkAutoLogin.Checked = false;
                this.chkSavePwd.Checked = false;
                return;
            }
            string[] parts = strUli.Split('#');
            // A value without exactly one '#' is ignored: fields and check boxes keep their
            // contents, and autologin is not read.
            if (parts.Length != 2)
                return;
            try
            {
                this.txtUserName.Text = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
                this.txtUserPwd.Text = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1]));
                this.chkSavePwd.Checked = true;
            }
            catch (FormatException)
            {
                // Bad Base64 clears both fields but leaves chkSavePwd as it was; autologin is
                // still read below.
                this.txtUserName.Text = "";
                this.txtUserPwd.Text = "";
            }
            // Setting this raises chkAutoLogin_CheckedChanged, which forces chkSavePwd on, so a
            // stored autologin of "1" also ticks save-password.
            this.chkAutoLogin.Checked = (cfa.AppSettings.Settings["autologin"] != null && cfa.AppSettings.Settings["autologin"].Value == "1");
        }

        private void SaveUserInfo()
        {
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The old entry is removed first, so unticking save-password deletes the stored
            // account.
            if (cfa.AppSettings.Settings["uli"] != null)
                cfa.AppSettings.Settings.Remove("uli");
            if (this.chkSavePwd.Checked)
            {
                // Example: user "ab" with password "12" is stored as "YWI=#MTI="; Base64 never
                // contains '#', so LoadUserInfo's split gives two parts.
                string strUli = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.txtUserName.Text.Trim()))
                    + "#" + Convert.ToBase64String(Encoding.UTF8.GetBytes(this.txtUserPwd.Text));
                cfa.AppSettings.Settings.Add("uli", strUli);
            }
            if (cfa.AppSettings.Settings["autologin"] != null)
                cfa.AppSettings.Settings.Remove("autologin");
            // The value is "1" only when both boxes are ticked, so auto-login is never stored
            // without a stored account.
            cfa.AppSettings.Settings.Add("autologin", (this.chkSavePwd.Checked && this.chkAutoLogin.Checked) ? "1" : "0");
            cfa.Save();
            // Asks ConfigurationManager to reload appSettings after the file has been written.
            ConfigurationManager.RefreshSection("appSettings");
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // 每次显示(退出登录后再显示)都重新读取保存的账户；Shown 只在第一次显示时发生
            if (this.Visible)
            {
                LoadUserInfo();
                this.lbTipMsg.Text = "";
            }
            base.OnVisibleChanged(e);
        }

        private void LLLoginForm_Shown(object sender, EventArgs e)
        {
            this.lbTipMsg.Text = "";
            // 自动登录：只在默认方式下，并且保存了账户时
            if (m_LoginFlag == LoginFlagType.DEFAULT && this.chkAutoLogin.Checked && this.chkSavePwd.Checked)
            {
                // This uses the click path, so a failed auto-login leaves the dialog open with the
                // error shown.
                btnLogin_Click(this.btnLogin, EventArgs.Empty);
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            this.btnLogin.Enabled = false;
            this.lbTipMsg.Text = "正在登录……";
            // Repaints before the blocking server call so that the wait message appears.
            this.Refresh();
            int iRet = Login();
            this.btnLogin.Enabled = true;
            if (iRet != 0)
                return;
            // Saving happens only after success, so credentials the server rejected are never
            // stored.
            SaveUserInfo();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void chkAutoLogin_CheckedChanged(object sender, EventArgs e)
        {
            // 自动登录需要保存密码
            if (this.chkAutoLogin.Checked)
                this.chkSavePwd.Checked = true;
        }
    }
}

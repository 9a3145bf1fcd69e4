/*
 * Drives MainForm's Tools and account menus and the seal-size dialog, then checks what they show
 * and what they write to the appSettings. The manual test calls the menu handler by reflection
 * through StartTests.Call, then polls the process list for a viewer whose command line names the
 * manual. The other two tests give DialogsTests.WithConfig some key/value settings and a delegate
 * that calls Runner.Run with a job name, and compare the string array it returns. Runner derives
 * from MarshalByRefObject so its array can come back across the AppDomain boundary. The expected
 * arrays are compared position by position, so the order in which Run adds entries matters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 12: the Tools menu's manual and seal size, and the account menu (llqy=1). What the dialogs save goes
    /// to a copy of the program's config, used by an AppDomain of its own.
    /// </summary>
    [Collection("MainForm")]
    public class LoginToolsTests
    {
        /// <summary>操作手册: the manual shipped in docs\ above the program opens in the desktop's PDF viewer.</summary>
        [Fact]
        public void OpenManualShowsTheShippedManual()
        {
            // The path is built from the test host's base directory, one folder up into docs, and
            // made absolute because the check below looks for it as text in the viewer's command
            // line.
            string manual = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "docs", "聚安PDF电子签章软件操作手册.pdf"));
            MainForm form = StartTests.StartMainForm();
            string cwd = Environment.CurrentDirectory;
            System.Diagnostics.Process viewer = null;
            try
            {
                // The handler runs with the program folder as its current directory; finally puts
                // the old one back so later tests in the collection are not affected.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
                StartTests.Call(form, "tsmiOpenManual_Click", null, EventArgs.Empty);
                // Polls up to 100 times, 100 ms apart (about 10 s). For each mupdf-x11 process it
                // reads the Linux /proc/<id>/cmdline, which must contain the full manual path. The
                // Sleep sits in the loop's iterator, so it runs only after a failed check.
                for (int i = 0; i < 100 && viewer == null; i++, Thread.Sleep(100))
                    viewer = System.Diagnostics.Process.GetProcessesByName("mupdf-x11").FirstOrDefault(p => File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(manual));
                Assert.True(viewer != null, "no viewer shows " + manual);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                // Only a viewer this test found is killed; the form is disposed either way.
                if (viewer != null)
                    viewer.Kill();
                form.Dispose();
            }
        }

        /// <summary>自定义印章大小: a size saved in SysConfigFrm is what the dialog shows next time; a non-number is refused.</summary>
        [Fact]
        public void SealSizeIsSavedAndShownAgain()
        {
            // The dialog starts from StamperWidth 119. After the "10x" save the width is still
            // "119". After the valid save the settings hold "100" and "120", and a fresh dialog
            // shows "100" and "120" again.
            string[] r = DialogsTests.WithConfig(new string[,] { { "StamperWidth", "119" } }, (Runner d) => d.Run("SealSize"));
            Assert.Equal(new[] { "119", "100", "120", "100", "120" }, r);
        }

        /// <summary>
        /// With llqy=1 and a saved account, the program logs in by itself at start; 取消自动登陆 and
        /// 删除用户密码记录 clear the saved state, and the login box of 退出登录 then offers neither.
        /// </summary>
        [Fact]
        public void AccountMenuClearsTheSavedLogin()
        {
            // The saved account is the UTF-8 user name in Base64, then '#', then the UTF-8
            // password in Base64.
            string uli = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("zhangsan")) + "#" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("zs123456"));
            string[] r = DialogsTests.WithConfig(new string[,] { { "llqy", "1" }, { "uli", uli }, { "autologin", "1" } }, (Runner d) => d.Run("AccountMenu"));
            // Expected, in order: the user name the automatic login filled in at start; the later
            // login box's empty user name and its two unchecked boxes; uli removed from the
            // config; autologin "0"; and the main form disposed by 退出登录.
            Assert.Equal(new[] { "zhangsan", "", "False", "False", "(none)", "0", "True" }, r);
        }

        public class Runner : MarshalByRefObject
        {
            /// <summary>
            /// "SealSize" runs the dialog path and returns early; any other job value runs the
            /// account-menu path. Results are appended in the order the caller's expected array
            /// lists them.
            /// </summary>
            public string[] Run(string job)
            {
                List<string> r = new List<string>();
                // onForm stays null until the exit-login step needs a dialog answered. It is reset
                // to null once it has handled a form, so forms that come later are left alone.
                Func<Form, bool> onForm = null;
                // Message boxes are closed; other dialogs go to onForm until it returns true.
                using (StartTests.AnswerForms(f =>
                {
                    // A non-null MessageText marks a message box, so the refusal after "10x" and
                    // any other notices are simply closed.
                    if (StartTests.MessageText(f) != null)
                        f.Close();
                    else if (f.Visible && onForm != null && onForm(f))
                        onForm = null;
                }))
                {
                    if (job == "SealSize")
                    {
                        SysConfigFrm size = new SysConfigFrm();
                        size.Show();
                        StartTests.Field<TextBox>(size, "txtStamperWidth").Text = "10x";
                        StartTests.Field<Button>(size, "btnSave").PerformClick();
                        r.Add(Setting("StamperWidth"));
                        StartTests.Field<TextBox>(size, "txtStamperWidth").Text = "100";
                        StartTests.Field<TextBox>(size, "txtStamperHeight").Text = "120";
                        StartTests.Field<Button>(size, "btnSave").PerformClick();
                        r.Add(Setting("StamperWidth"));
                        r.Add(Setting("StamperHeight"));
                        // A new SysConfigFrm reads the saved values afresh, which is what shows
                        // the sizes survive a save.
                        size = new SysConfigFrm();
                        size.Show();
                        r.Add(StartTests.Field<TextBox>(size, "txtStamperWidth").Text);
                        r.Add(StartTests.Field<TextBox>(size, "txtStamperHeight").Text);
                        size.Dispose();
                        return r.ToArray();
                    }

                    MainForm form = StartTests.StartMainForm();
                    // Reads through reflection the login parameters the automatic login filled in
                    // while MainForm started.
                    r.Add(StartTests.Field<LLLoginForm>(form, "m_LLLoginForm").LoginParamOut.m_strUserName);
                    // Auto-login is cancelled first, then the saved user record is deleted.
                    foreach (string item in new[] { "tsmiCancelAutoLogin_Click", "tsmiDelUserInfo_Click" })
                        StartTests.Call(form, item, null, EventArgs.Empty);
                    onForm = f =>
                    {
                        // Returning false for other forms keeps onForm waiting for the login box.
                        if (!(f is LLLoginForm))
                            return false;
                        r.Add(StartTests.Field<TextBox>(f, "txtUserName").Text);
                        r.Add(StartTests.Field<CheckBox>(f, "chkSavePwd").Checked.ToString());
                        r.Add(StartTests.Field<CheckBox>(f, "chkAutoLogin").Checked.ToString());
                        // Cancel closes the login box without logging in, so nothing new gets
                        // saved.
                        StartTests.Field<Button>(f, "btnCancel").PerformClick();
                        return true;
                    };
                    StartTests.Call(form, "tsmiExitLogin_Click", null, EventArgs.Empty);
                    // Setting returns null for an absent key, which becomes "(none)" so the array
                    // comparison works.
                    r.Add(Setting("uli") ?? "(none)");
                    r.Add(Setting("autologin"));
                    r.Add(form.IsDisposed.ToString());
                    form.Dispose();
                    return r.ToArray();
                }
            }

            private static string Setting(string key)
            {
                // The exe configuration is reopened on every call, so it reflects what the program
                // has saved to its config file.
                KeyValueConfigurationElement e = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key];
                return e == null ? null : e.Value;
            }
        }
    }
}

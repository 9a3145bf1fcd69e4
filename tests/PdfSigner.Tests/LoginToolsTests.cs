using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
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
            string manual = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "docs", "聚安PDF电子签章软件操作手册.pdf"));
            MainForm form = StartTests.StartMainForm();
            string cwd = Environment.CurrentDirectory;
            System.Diagnostics.Process viewer = null;
            try
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
                typeof(MainForm).GetMethod("tsmiOpenManual_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                for (int i = 0; i < 100 && viewer == null; i++, Thread.Sleep(100))
                    viewer = System.Diagnostics.Process.GetProcessesByName("mupdf-x11").FirstOrDefault(p => File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(manual));
                Assert.True(viewer != null, "no viewer shows " + manual);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                if (viewer != null)
                    viewer.Kill();
                form.Dispose();
            }
        }

        /// <summary>自定义印章大小: a size saved in SysConfigFrm is what the dialog shows next time; a non-number is refused.</summary>
        [Fact]
        public void SealSizeIsSavedAndShownAgain()
        {
            string[] r = InDomain(new string[,] { { "StamperWidth", "119" } }, "SealSize");
            Assert.Equal(new[] { "119", "100", "120", "100", "120" }, r);
        }

        /// <summary>
        /// With llqy=1 and a saved account, the program logs in by itself at start; 取消自动登陆 and
        /// 删除用户密码记录 clear the saved state, and the login box of 退出登录 then offers neither.
        /// </summary>
        [Fact]
        public void AccountMenuClearsTheSavedLogin()
        {
            string uli = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("zhangsan")) + "#" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("zs123456"));
            string[] r = InDomain(new string[,] { { "llqy", "1" }, { "uli", uli }, { "autologin", "1" } }, "AccountMenu");
            Assert.Equal(new[] { "zhangsan", "", "False", "False", "(none)", "0", "True" }, r);
        }

        private static string[] InDomain(string[,] settings, string job)
        {
            string config = Path.Combine(Path.GetTempPath(), "login-tools-" + Guid.NewGuid().ToString("N") + ".config");
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, config);
            Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = config }, ConfigurationUserLevel.None);
            for (int i = 0; i < settings.GetLength(0); i++)
            {
                cfg.AppSettings.Settings.Remove(settings[i, 0]);
                cfg.AppSettings.Settings.Add(settings[i, 0], settings[i, 1]);
            }
            cfg.Save();
            AppDomain domain = AppDomain.CreateDomain("login-tools", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                return ((Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName)).Run(job);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        public class Runner : MarshalByRefObject
        {
            public string[] Run(string job)
            {
                List<string> r = new List<string>();
                Func<Form, bool> onForm = null;
                // Message boxes are closed; other dialogs go to onForm until it returns true.
                using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer() { Interval = 200 })
                {
                    answer.Tick += (s, e) =>
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                            if (f.GetType().Name == "MessageBoxForm")
                                f.Close();
                            else if (f.Visible && onForm != null && onForm(f))
                                onForm = null;
                    };
                    answer.Start();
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
                        size = new SysConfigFrm();
                        size.Show();
                        r.Add(StartTests.Field<TextBox>(size, "txtStamperWidth").Text);
                        r.Add(StartTests.Field<TextBox>(size, "txtStamperHeight").Text);
                        size.Dispose();
                        return r.ToArray();
                    }

                    MainForm form = StartTests.StartMainForm();
                    r.Add(StartTests.Field<LLLoginForm>(form, "m_LLLoginForm").LoginParamOut.m_strUserName);
                    foreach (string item in new[] { "tsmiCancelAutoLogin_Click", "tsmiDelUserInfo_Click" })
                        Invoke(form, item);
                    onForm = f =>
                    {
                        if (!(f is LLLoginForm))
                            return false;
                        r.Add(StartTests.Field<TextBox>(f, "txtUserName").Text);
                        r.Add(StartTests.Field<CheckBox>(f, "chkSavePwd").Checked.ToString());
                        r.Add(StartTests.Field<CheckBox>(f, "chkAutoLogin").Checked.ToString());
                        StartTests.Field<Button>(f, "btnCancel").PerformClick();
                        return true;
                    };
                    Invoke(form, "tsmiExitLogin_Click");
                    r.Add(Setting("uli") ?? "(none)");
                    r.Add(Setting("autologin"));
                    r.Add(form.IsDisposed.ToString());
                    form.Dispose();
                    return r.ToArray();
                }
            }

            private static string Setting(string key)
            {
                KeyValueConfigurationElement e = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key];
                return e == null ? null : e.Value;
            }

            private static void Invoke(MainForm form, string handler)
            {
                typeof(MainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            }
        }
    }
}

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
            int viewer = 0;
            try
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
                typeof(MainForm).GetMethod("tsmiOpenManual_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                for (int i = 0; i < 100 && viewer == 0; i++, Thread.Sleep(100))
                    foreach (string p in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)))
                    {
                        string[] argv = File.Exists("/proc/" + p + "/cmdline") ? File.ReadAllText("/proc/" + p + "/cmdline").Split('\0') : new string[0];
                        if (argv.Length > 1 && argv[0].Contains("mupdf") && argv.Contains(manual))
                            viewer = int.Parse(p);
                    }
                Assert.True(viewer != 0, "no viewer shows " + manual);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                if (viewer != 0)
                    System.Diagnostics.Process.GetProcessById(viewer).Kill();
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
                        Set(size, "txtStamperWidth", "10x");
                        Field<Button>(size, "btnSave").PerformClick();
                        r.Add(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["StamperWidth"].Value);
                        Set(size, "txtStamperWidth", "100");
                        Set(size, "txtStamperHeight", "120");
                        Field<Button>(size, "btnSave").PerformClick();
                        Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        r.Add(cfg.AppSettings.Settings["StamperWidth"].Value);
                        r.Add(cfg.AppSettings.Settings["StamperHeight"].Value);
                        using (SysConfigFrm again = new SysConfigFrm())
                        {
                            again.Show();
                            r.Add(Field<TextBox>(again, "txtStamperWidth").Text);
                            r.Add(Field<TextBox>(again, "txtStamperHeight").Text);
                        }
                        return r.ToArray();
                    }

                    MainForm form = StartTests.StartMainForm();
                    r.Add(Field<LLLoginForm>(form, "m_LLLoginForm").LoginParamOut.m_strUserName);
                    foreach (string item in new[] { "tsmiCancelAutoLogin_Click", "tsmiDelUserInfo_Click" })
                        Invoke(form, item);
                    int ticks = 0;
                    // The login box is read on its second tick, once its Shown handler has run.
                    onForm = f =>
                    {
                        if (!(f is LLLoginForm) || ticks++ == 0)
                            return false;
                        r.Add(Field<TextBox>(f, "txtUserName").Text);
                        r.Add(Field<CheckBox>(f, "chkSavePwd").Checked.ToString());
                        r.Add(Field<CheckBox>(f, "chkAutoLogin").Checked.ToString());
                        Field<Button>(f, "btnCancel").PerformClick();
                        return true;
                    };
                    Invoke(form, "tsmiExitLogin_Click");
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    r.Add(config.AppSettings.Settings["uli"] == null ? "(none)" : config.AppSettings.Settings["uli"].Value);
                    r.Add(config.AppSettings.Settings["autologin"].Value);
                    r.Add(form.IsDisposed.ToString());
                    form.Dispose();
                    return r.ToArray();
                }
            }

            private static T Field<T>(object o, string name)
            {
                return StartTests.Field<T>(o, name);
            }

            private static void Set(Form f, string box, string text)
            {
                Field<TextBox>(f, box).Text = text;
            }

            private static void Invoke(MainForm form, string handler)
            {
                typeof(MainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PdfSigner.Tests
{
    [Collection("MainForm")]
    public class StartTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        internal static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        internal static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
        }

        /// <summary>Calls o's method of that name whose parameters take the arguments (null fits any).</summary>
        internal static object Call(object o, string name, params object[] args)
        {
            foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name == name && ps.Length == args.Length && ps.Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    return m.Invoke(o, args);
            }
            throw new MissingMethodException(name);
        }

        /// <summary>A running timer that hands each open form to answer every 200 ms, while the program waits in its dialogs.</summary>
        internal static System.Windows.Forms.Timer AnswerForms(Action<Form> answer)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 200 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    answer(f);
            };
            t.Start();
            return t;
        }

        /// <summary>The text of a message box (Mono's MessageBoxForm); null for any other form.</summary>
        internal static string MessageText(Form f)
        {
            return f.GetType().Name == "MessageBoxForm" ? Field<string>(f, "msgbox_text") : null;
        }

        /// <summary>
        /// In the test host the program's folder (Application.StartupPath) is the host's own, so the
        /// updatechecker stand-in that MainForm_Load starts goes one folder above it, as in an install.
        /// </summary>
        internal static MainForm StartMainForm(params string[] args)
        {
            string checker = Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "updatechecker.exe"));
            if (!File.Exists(checker))
                File.Copy(Path.Combine(Bin, "..", "updatechecker.exe"), checker);
            MainForm form = new MainForm(args);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void StartShowsTheStartPageWithTheRecentFiles()
        {
            string pdf = Path.Combine(Bin, "recent-start.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            string thumb = Path.Combine(Bin, "recent-start.png");
            using (Bitmap b = new Bitmap(60, 80))
                b.Save(thumb, ImageFormat.Png);
            Assert.Equal(0, new RecentFiles().PushFile(pdf, thumb));

            MainForm form = StartMainForm();
            try
            {
                Assert.True(Field<Panel>(form, "plStartPage").Visible);
                Assert.False(Field<Panel>(form, "plPdfPageDisplay").Visible);
                Assert.Contains(Field<ListView>(form, "lvRecentlyFiles").Items.Cast<ListViewItem>(), i => i.Text == pdf);
                Assert.True(Field<ToolStripMenuItem>(form, "tsmiOpenFile").Enabled);
            }
            finally
            {
                form.Dispose();
                new RecentFiles().RemoveRecentFile(pdf);
            }
        }

        /// <summary>
        /// The program itself, started with one key setting changed in its config, refuses to start:
        /// it logs the changed key and never finishes loading.
        /// </summary>
        [Fact]
        public void ChangedKeySettingStopsTheStart()
        {
            string dir = CopyProgram(Path.Combine(Path.GetTempPath(), "pdfsigner-changed-config"), "<add key=\"alwaysseal\" value=\"0\" />", "<add key=\"alwaysseal\" value=\"1\" />");
            using (Process p = StartProgram(dir, ""))
            {
                string log = "";
                for (int i = 0; i < 150 && !log.Contains("关键配置项被修改"); i++)
                {
                    Thread.Sleep(200);
                    log = ReadLog(dir);
                }
                Thread.Sleep(1000);
                log = ReadLog(dir);
                if (!p.HasExited)
                    p.Kill();
                Assert.Contains("关键配置项被修改:alwaysseal", log);
                Assert.DoesNotContain("[MainForm_Load] end:", log);
            }
        }

        /// <summary>
        /// The program, started from a folder with no updatechecker beside it, opens the file it is given.
        /// </summary>
        [Fact]
        public void MissingUpdateCheckerDoesNotStopTheStart()
        {
            string root = Path.Combine(Path.GetTempPath(), "pdfsigner-no-updatechecker");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            string dir = CopyProgram(Path.Combine(root, "bin"), "", "");
            string pdf = SignTests.MakePdf("start-no-updatechecker.pdf");

            using (Process p = StartProgram(dir, "\"" + pdf + "\""))
            {
                string log = "";
                for (int i = 0; i < 150 && !log.Contains("[RenderOnePdfPage]"); i++)
                {
                    Thread.Sleep(200);
                    log = ReadLog(dir);
                }
                if (!p.HasExited)
                    p.Kill();
                Assert.Contains("[RenderOnePdfPage]", log);
            }
        }

        /// <summary>The program's folder copied anew to dir, with one text of its config replaced by another.</summary>
        internal static string CopyProgram(string dir, string configText, string changedText)
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Bin))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            string config = Path.Combine(dir, "PdfSigner.exe.config");
            if (configText != "")
                File.WriteAllText(config, File.ReadAllText(config).Replace(configText, changedText));
            return dir;
        }

        /// <summary>The program in dir started under Mono, as scripts/start.sh starts it.</summary>
        internal static Process StartProgram(string dir, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "PdfSigner.exe " + args) { WorkingDirectory = dir, UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        /// <summary>What the program in dir has logged so far.</summary>
        private static string ReadLog(string dir)
        {
            string logDir = Path.Combine(dir, "log");
            return Directory.Exists(logDir) ? string.Concat(Directory.GetFiles(logDir).Select(f => ReadShared(f))) : "";
        }

        private static string ReadShared(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(fs))
                return r.ReadToEnd();
        }
    }
}

using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSigner;
using Xunit;

namespace PdfSigner.Tests
{
    public class RecentFilesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recentfiles");

        public RecentFilesTests()
        {
            Directory.CreateDirectory(_dir);
            // RecentFiles opens StartupPath + "/" + localdb, so the setting climbs from the test
            // host's folder to the root and down into this test's folder.
            string up = string.Concat(Enumerable.Repeat("../", Application.StartupPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Length));
            SetAppSetting("localdb", up + _dir.TrimStart('/') + "/recent.db");
            SetAppSetting("recentfiles", "2");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // Writes the setting into the test host's own config file, as the program writes its own.
        // Mono reads that file once per process, so the values stay the same from run to run.
        private static void SetAppSetting(string key, string value)
        {
            Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (cfg.AppSettings.Settings[key] != null && cfg.AppSettings.Settings[key].Value == value)
                return;
            cfg.AppSettings.Settings.Remove(key);
            cfg.AppSettings.Settings.Add(key, value);
            cfg.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private string MakeFile(string name)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, "%PDF-1.4");
            return path;
        }

        private string MakeThumb()
        {
            string path = Path.Combine(_dir, "thumb.png");
            using (Bitmap b = new Bitmap(60, 80))
                b.Save(path, ImageFormat.Png);
            return path;
        }

        [Fact]
        public void PushedFileIsListedFromTheTableAndRemoved()
        {
            string pdf = MakeFile("a.pdf");
            Assert.Equal(0, new RecentFiles().PushFile(pdf, MakeThumb()));

            RecentFiles reread = new RecentFiles();
            Assert.Equal(0, reread.LoadList());
            RecentFiles._st_RecentFileInfo fi = reread.FindRecentFile(pdf);
            Assert.NotNull(fi);
            Assert.Equal(256, fi.FileThumb.Width);

            RecentFiles other = new RecentFiles();
            other.UserName = "someone";
            other.LoadList();
            Assert.Null(other.FindRecentFile(pdf));

            Assert.Equal(0, reread.RemoveRecentFile(pdf));
            RecentFiles after = new RecentFiles();
            after.LoadList();
            Assert.Null(after.FindRecentFile(pdf));
        }

        [Fact]
        public void PushBeyondTheCapDropsTheOldestFromTheTable()
        {
            string thumb = MakeThumb();
            RecentFiles rf = new RecentFiles();
            rf.PushFile(MakeFile("1.pdf"), thumb);
            rf.PushFile(MakeFile("2.pdf"), thumb);
            rf.PushFile(MakeFile("3.pdf"), thumb);

            RecentFiles reread = new RecentFiles();
            reread.LoadList();
            Assert.Null(reread.FindRecentFile(Path.Combine(_dir, "1.pdf")));
            Assert.NotNull(reread.FindRecentFile(Path.Combine(_dir, "2.pdf")));
            Assert.NotNull(reread.FindRecentFile(Path.Combine(_dir, "3.pdf")));
        }
    }
}

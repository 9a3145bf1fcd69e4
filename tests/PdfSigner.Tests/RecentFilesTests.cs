/*
 * Checks RecentFiles against what it stores, not what one instance holds in memory. Each test
 * pushes PDFs with a thumbnail through one instance, then reads them back through new instances.
 * Entries are told apart by file path and by UserName. The cap on entries comes from the
 * recentfiles app setting. The constructor creates the sample folder, and Dispose deletes it with
 * everything in it.
 */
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
        /// <summary>
        /// Sits beside the test binaries; it holds every sample PDF and the thumbnail.
        /// </summary>
        private readonly string _dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recentfiles");

        public RecentFilesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive, because the folder still holds the PDFs and thumb.png.
            Directory.Delete(_dir, true);
        }

        private string MakeFile(string name)
        {
            string path = Path.Combine(_dir, name);
            // The content is only a header string; no test here opens the file as a PDF.
            File.WriteAllText(path, "%PDF-1.4");
            return path;
        }

        private string MakeThumb()
        {
            string path = Path.Combine(_dir, "thumb.png");
            // The image is 60 x 80. The first test reads the stored thumbnail back 256 wide, so
            // what PushFile stores is not this bitmap as it is.
            using (Bitmap b = new Bitmap(60, 80))
                b.Save(path, ImageFormat.Png);
            return path;
        }

        [Fact]
        public void PushedFileIsListedFromTheTableAndRemoved()
        {
            string pdf = MakeFile("a.pdf");
            // PushFile, LoadList and RemoveRecentFile each return 0 on success.
            Assert.Equal(0, new RecentFiles().PushFile(pdf, MakeThumb()));

            // A new instance, so the entry can only come from storage, not from the pushing
            // instance.
            RecentFiles reread = new RecentFiles();
            Assert.Equal(0, reread.LoadList());
            RecentFiles._st_RecentFileInfo fi = reread.FindRecentFile(pdf);
            Assert.NotNull(fi);
            Assert.Equal(256, fi.FileThumb.Width);

            RecentFiles other = new RecentFiles();
            // Entries are kept per user: the same path is not found under another UserName.
            other.UserName = "someone";
            other.LoadList();
            Assert.Null(other.FindRecentFile(pdf));

            // Removed through the instance that loaded it; a further new instance then confirms
            // the row is gone from storage.
            Assert.Equal(0, reread.RemoveRecentFile(pdf));
            RecentFiles after = new RecentFiles();
            after.LoadList();
            Assert.Null(after.FindRecentFile(pdf));
        }

        [Fact]
        public void PushBeyondTheCapDropsTheOldestFromTheTable()
        {
            string thumb = MakeThumb();
            // The loop runs from 0 to cap, so it pushes cap + 1 files and must evict only the
            // first. For example, with cap 10 it pushes 0.pdf to 10.pdf and keeps 1.pdf to 10.pdf.
            int cap = int.Parse(ConfigurationManager.AppSettings["recentfiles"]);
            RecentFiles rf = new RecentFiles();
            for (int i = 0; i <= cap; i++)
                rf.PushFile(MakeFile(i + ".pdf"), thumb);

            RecentFiles reread = new RecentFiles();
            reread.LoadList();
            Assert.Null(reread.FindRecentFile(Path.Combine(_dir, "0.pdf")));
            Assert.NotNull(reread.FindRecentFile(Path.Combine(_dir, "1.pdf")));
            Assert.NotNull(reread.FindRecentFile(Path.Combine(_dir, cap + ".pdf")));
        }

        [Fact]
        public void PushBeyondTheCapKeepsAnotherUsersRowOfTheDroppedFile()
        {
            string thumb = MakeThumb();
            string first = MakeFile("first.pdf");
            RecentFiles other = new RecentFiles();
            other.UserName = "someone";
            // The other user's row for first.pdf is written first, so the default user's later
            // eviction of the same path must leave it alone.
            other.PushFile(first, thumb);
            int cap = int.Parse(ConfigurationManager.AppSettings["recentfiles"]);
            RecentFiles rf = new RecentFiles();
            rf.PushFile(first, thumb);
            // first.pdf plus cap more pushes is one past the cap, which evicts the default user's
            // row for first.pdf.
            for (int i = 1; i <= cap; i++)
                rf.PushFile(MakeFile("next" + i + ".pdf"), thumb);

            RecentFiles reread = new RecentFiles();
            reread.UserName = "someone";
            reread.LoadList();
            Assert.NotNull(reread.FindRecentFile(first));
            // Runs after the assertion, on the other user's instance, so the check still sees that
            // user's row.
            other.ClearAll();
        }
    }
}

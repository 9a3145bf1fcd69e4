using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfSigner.Tests
{
    [Collection("MainForm")]
    public class RenderTests
    {
        // Two pages: an A4 page of text, then a page of the given size (points) with a black box
        // 100 x 50 pt whose top left corner is 50 pt from the left and 50 pt from the top.
        static void MakePdf(string path, float width2, float height2)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                Document doc = new Document(new iTextSharp.text.Rectangle(595, 842));
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("page 1"));
                doc.SetPageSize(new iTextSharp.text.Rectangle(width2, height2));
                doc.NewPage();
                PdfContentByte cb = writer.DirectContent;
                cb.Rectangle(50, height2 - 100, 100, 50);
                cb.Fill();
                doc.Close();
            }
        }

        // As MainForm.RenderOnePdfPage does: render to a backslash path, read the file back.
        static Bitmap RenderPage2(string dir, string pdfName, float width2, float height2)
        {
            string pdf = Path.Combine(dir, pdfName);
            MakePdf(pdf, width2, height2);
            string png = dir + "\\pdfpage.png";
            Assert.True(MupdfSharp2.PdfRender.ConvertOnePageToImage(new FileInfo(pdf).FullName, png, 2));
            FileStream fm1 = new FileStream(png, FileMode.Open);
            byte[] imgData = new byte[fm1.Length];
            fm1.Read(imgData, 0, (int)fm1.Length);
            fm1.Close();
            return new Bitmap(new MemoryStream(imgData));
        }

        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "render" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void AssertBoxAt300Dpi(Bitmap bmp)
        {
            float px = 300f / 72f;
            Color inBox = bmp.GetPixel((int)(100 * px), (int)(75 * px));
            Color outside = bmp.GetPixel((int)(20 * px), (int)(20 * px));
            Color below = bmp.GetPixel((int)(100 * px), (int)(130 * px));
            Assert.True(inBox.R < 30 && inBox.G < 30 && inBox.B < 30, "box: " + inBox);
            Assert.True(outside.R > 225 && outside.G > 225 && outside.B > 225, "outside: " + outside);
            Assert.True(below.R > 225 && below.G > 225 && below.B > 225, "below: " + below);
        }

        [Fact]
        public void ConvertOnePageToImageRendersPage2At300Dpi()
        {
            string dir = NewDir();
            using (Bitmap bmp = RenderPage2(dir, "two.pdf", 300, 200))
            {
                Assert.Equal(1250, bmp.Width);   // 300 pt * 300 / 72
                Assert.Equal(833, bmp.Height);   // 200 pt * 300 / 72
                AssertBoxAt300Dpi(bmp);
            }
            Directory.Delete(dir, true);
        }

        // As MainForm.ConvertPdfAllPageToPng does for printing: tmp1.png, tmp2.png in the folder.
        // This path has no Pdf2Image fallback, so it shows the libmupdf calls themselves work.
        [Fact]
        public void ConvertAllPageToMultPngWritesEveryPageAt300Dpi()
        {
            string dir = NewDir();
            string pdf = Path.Combine(dir, "two.pdf");
            MakePdf(pdf, 300, 200);
            string printDir = dir + "\\print";
            Directory.CreateDirectory(printDir);
            Assert.True(MupdfSharp2.PdfRender.ConvertAllPageToMultPng(pdf, printDir, "tmp"));
            using (Bitmap bmp1 = new Bitmap(Path.Combine(dir, "print", "tmp1.png")))
            {
                Assert.Equal(2479, bmp1.Width);   // 595 pt * 300 / 72
                Assert.Equal(3508, bmp1.Height);  // 842 pt * 300 / 72
            }
            using (Bitmap bmp2 = new Bitmap(Path.Combine(dir, "print", "tmp2.png")))
            {
                Assert.Equal(1250, bmp2.Width);
                Assert.Equal(833, bmp2.Height);
                AssertBoxAt300Dpi(bmp2);
            }
            Directory.Delete(dir, true);
        }

        // Pages over 1000 pt go to Pdf2Image, still at 300 dpi. The path bytes it gets carry no
        // NUL; a length that is a multiple of 8 leaves none after them in memory either.
        [Fact]
        public void LargePageGoesThroughPdf2ImageAt300Dpi()
        {
            string dir = NewDir();
            string name = "large.pdf";
            while (Encoding.UTF8.GetByteCount(Path.Combine(dir, name)) % 8 != 0)
                name = "x" + name;
            using (Bitmap bmp = RenderPage2(dir, name, 1100, 200))
            {
                Assert.Equal(4583, bmp.Width);   // 1100 pt * 300 / 72
                Assert.Equal(833, bmp.Height);
                AssertBoxAt300Dpi(bmp);
            }
            Directory.Delete(dir, true);
        }

        // A name with no folder part is relative to the working folder; the pages go beside it.
        [Fact]
        public void BeginRenderTakesAFileNameWithoutFolder()
        {
            string name = "begin" + Guid.NewGuid().ToString("N");
            MakePdf(name + ".pdf", 300, 200);
            try
            {
                Assert.Equal(2, MupdfSharp2.PdfRender.BeginRender(name + ".pdf", new SizeF(600, 400)).Count);
                Assert.True(File.Exists(Path.Combine(name, "2.png")));
            }
            finally
            {
                File.Delete(name + ".pdf");
                if (Directory.Exists(name)) Directory.Delete(name, true);
            }
        }

        // On a first run there is no rcache folder yet; UpdateCache starts it for the new file.
        [Fact]
        public void UpdateCacheStartsAnEmptyCacheForTheNewFile()
        {
            string cache = Path.Combine(Application.StartupPath, "rcache");
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            Type t = typeof(MainForm).Assembly.GetType("PdfSigner.RenderPdfPageCache");
            object c = Activator.CreateInstance(t, "a.pdf", 2);
            StartTests.Call(c, "UpdateCache", "b.pdf", 1);
            Assert.True(Directory.Exists(cache));
            Assert.Equal("b.pdf", t.GetProperty("PdfFilePath").GetValue(c));
        }

        // The background render cache writes rcache\N.png for the page whose path is asked for.
        [Fact]
        public void RenderCacheGivesThePathOfARenderedPage()
        {
            string dir = NewDir();
            string pdf = Path.Combine(dir, "two.pdf");
            MakePdf(pdf, 300, 200);
            MupdfSharp.Mupdf m = new MupdfSharp.Mupdf();
            System.Drawing.Image page = null;
            m.StartRenderCache();
            try
            {
                m.PutFileToRenderCache(pdf);
                m.EnableCacheRender = true;
                string png = m.GetPageImagePathFromRenderCache(2);
                Assert.EndsWith("2.png", png);
                Assert.True(File.Exists(png));
                page = m.GetPageImageFromRenderCache(2);
            }
            finally
            {
                m.CloseRenderCache();
            }
            // the page handed out outlives the cache, which disposes its own images when it closes
            Assert.True(page.Width > 0);
            Directory.Delete(dir, true);
        }

        // A page that cannot be rendered is marked failed, so the cache renders it again.
        [Fact]
        public void RenderCacheMarksAPageThatFailsToRender()
        {
            string dir = NewDir();
            MupdfSharp.MupdfFileInfo mfi = new MupdfSharp.MupdfFileInfo { filename = Path.Combine(dir, "two.pdf") };
            MakePdf(mfi.filename, 300, 200);
            MupdfSharp.Mupdf m = new MupdfSharp.Mupdf();
            Assert.True((bool)StartTests.Call(m, "OpenByFileInfo", mfi));
            mfi.pageno = 3;
            StartTests.Call(m, "RenderThread", mfi);
            Assert.Equal(MupdfSharp.RenderPageState.RenderFailed, mfi.renderflag);
            StartTests.Call(m, "CloseFile", mfi);
            Directory.Delete(dir, true);
        }

        // A file that opens but is no PDF is tried again on every pass of the render cache; each
        // try keeps only one stream on it.
        [Fact]
        public void RenderCacheRetryClosesTheStreamOfTheFailedTry()
        {
            string dir = NewDir();
            MupdfSharp.MupdfFileInfo mfi = new MupdfSharp.MupdfFileInfo { filename = Path.Combine(dir, "text.pdf") };
            File.WriteAllText(mfi.filename, "no pdf");
            MupdfSharp.Mupdf m = new MupdfSharp.Mupdf();
            Assert.False((bool)StartTests.Call(m, "OpenByFileInfo", mfi));
            Assert.False((bool)StartTests.Call(m, "OpenByFileInfo", mfi));
            ProcessStartInfo psi = new ProcessStartInfo("ls", "-l /proc/" + Process.GetCurrentProcess().Id + "/fd") { UseShellExecute = false, RedirectStandardOutput = true };
            string fds = Process.Start(psi).StandardOutput.ReadToEnd();
            Assert.Equal(1, fds.Split('\n').Count(l => l.EndsWith(mfi.filename)));
            StartTests.Call(m, "CloseFile", mfi);
            Directory.Delete(dir, true);
        }
    }
}

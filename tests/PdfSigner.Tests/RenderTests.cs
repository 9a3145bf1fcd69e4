using System;
using System.Drawing;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfSigner.Tests
{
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
    }
}

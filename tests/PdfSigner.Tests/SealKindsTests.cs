using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 10: QR code, cross-page seal and multi-page seals on a signed three-page PDF, through the
    /// MainForm methods the seal context menu and the 签章 menu call. Dialogs are answered by a timer.
    /// </summary>
    public class SealKindsTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        static SealKindsTests()
        {
            // The USB-key stand-in holds user zhangsan's certificate and key, as scripts/start.sh sets it up.
            string root = Bin;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string skf = Path.Combine(Bin, "skf");
            Directory.CreateDirectory(skf);
            File.Copy(Path.Combine(root, "stubs/SealWebServer/data/certs/user-zhangsan.cer"), Path.Combine(skf, "cert.der"), true);
            File.Copy(Path.Combine(root, "stubs/SealWebServer/data/certs/user-zhangsan.key.pem"), Path.Combine(skf, "key.pem"), true);
        }
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static object Call(object o, string name, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        private static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, All).SetValue(o, value);
        }

        /// <summary>While the action runs, each dialog that opens gets the answer the callback gives it.</summary>
        private static List<string> Answering(Func<Form, bool> answer, Action action)
        {
            List<string> seen = new List<string>();
            Timer t = new Timer { Interval = 200 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f is MainForm || !f.Visible || f.GetType().Name == "ProgressForm")
                        continue;
                    FieldInfo text = f.GetType().GetField("msgbox_text", All);
                    string what = f.GetType().Name + ":" + (text != null ? text.GetValue(f) : f.Text);
                    if (!seen.Contains(what))
                    {
                        seen.Add(what);
                        File.AppendAllText("/tmp/qrqf-dialogs.txt", what + "\n");
                    }
                    if (!answer(f))
                        f.Close();
                }
            };
            t.Start();
            try { action(); }
            finally { t.Stop(); t.Dispose(); }
            return seen;
        }

        /// <summary>Clicks the button of a message box that gives this result.</summary>
        private static bool Press(Form f, DialogResult r)
        {
            foreach (Button b in f.Controls.OfType<Button>())
                if (b.DialogResult == r) { b.PerformClick(); return true; }
            return false;
        }

        private static string ThreePagePdf(string name)
        {
            string pdf = Path.Combine(Bin, name);
            iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            using (FileStream fs = new FileStream(pdf, FileMode.Create))
            {
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                for (int i = 1; i <= 3; i++)
                {
                    doc.NewPage();
                    doc.Add(new iTextSharp.text.Paragraph("page " + i));
                }
                doc.Close();
            }
            return pdf;
        }

        /// <summary>The seal, its image and its place as the seal choice (GetImageFromISealGUI) leaves them.</summary>
        private static void ChooseSeal(MainForm form, string sealId)
        {
            Call(form, "GetCertByMySelf", new object[] { null });
            string image = Field<string>(form, "ImagePath");
            using (Bitmap b = new Bitmap(150, 150))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.DrawEllipse(new Pen(Color.Red, 6), 5, 5, 140, 140);
                b.Save(image, ImageFormat.Png);
            }
            Set(form, "m_strSealId", sealId);
            Set(form, "m_strSealName", "测试章" + sealId);
            Set(form, "m_strSignUser", "zhangsan");
            Set(form, "m_enumSealType", MainForm.SealType.LOCAL);
            Set(form, "m_enSealSignType", MainForm.SealSignType.SEAL);
        }

        private static T Field<T>(object o, string name)
        {
            return StartTests.Field<T>(o, name);
        }

        /// <summary>Places the chosen seal with a click on the shown page, as the user does after ClickToSign.</summary>
        private static void ClickOnPage(MainForm form, int x, int y)
        {
            Set(form, "_bSigning", true);
            Call(form, "pbPdfPageImgBox_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>Signs the open document with a seal through the single-seal path (pre-sign, then PDFSign).</summary>
        private static SignInfo SignWith(MainForm form, string sealId, int x, int y)
        {
            ChooseSeal(form, sealId);
            ArrayList list = Field<ArrayList>(form, "_alSignList");
            int before = list.Count;
            Set(form, "_rectSignArea", new iTextSharp.text.Rectangle(x, y, x + 119, y + 119));
            Set(form, "_rectImgSignArea", new Rectangle(x * 300 / 72, 100, 496, 496));
            string cur = (string)Call(form, "GetCurUseFileName");
            string next = (string)Call(form, "GetNextUseFileName");
            Assert.Equal(0, form.BatchSignOneFile(null, cur, next));
            Assert.Equal(before + 1, list.Count);
            return (SignInfo)list[before];
        }

        private static PdfReader Current(MainForm form)
        {
            return new PdfReader((string)Call(form, "GetCurUseFileName"));
        }

        /// <summary>The /T of the stamps and signature fields on each page.</summary>
        private static List<string>[] Annots(PdfReader r)
        {
            List<string>[] pages = new List<string>[r.NumberOfPages + 1];
            for (int i = 1; i <= r.NumberOfPages; i++)
            {
                pages[i] = new List<string>();
                PdfArray a = r.GetPageN(i).GetAsArray(PdfName.Annots);
                if (a == null)
                    continue;
                foreach (PdfObject o in a.ArrayList)
                {
                    PdfDictionary d = (PdfDictionary)PdfReader.GetPdfObject(o);
                    PdfString t = d.GetAsString(PdfName.T);
                    pages[i].Add(d.GetAsName(PdfName.Subtype) + ":" + (t == null ? "" : t.ToString()));
                }
            }
            return pages;
        }

        [Fact]
        public void QRCodeIsAddedForTheSealAndFoundBySignId()
        {
            MainForm form = null;
            Answering(f => false, () => form = StartTests.StartMainForm(ThreePagePdf("seal-kinds-qr.pdf")));
            try
            {
                SignInfo seal = SignWith(form, "S001", 100, 500);
                Set(form, "_CurSignInfo", seal);
                List<string> dialogs = Answering(f => Press(f, DialogResult.OK), () => Call(form, "tsmicmAddQRCode_Click", form, EventArgs.Empty));
                Assert.True(Field<bool>(form, "_bSigning"), string.Join("|", dialogs));
                ClickOnPage(form, Field<QAlbum.ScalablePictureBox>(form, "pbPdfPageImg").PictureBox.Width / 2, 300);

                SignInfo qr = (SignInfo)Call(form, "SearchQRSignInfoBySignId", seal.SignId);
                Assert.NotNull(qr);
                Assert.Equal(MainForm.SealSignType.QRCODE, qr.SealSignType);
                Assert.NotEqual(seal.SignId, qr.SignId);
                PdfReader r = Current(form);
                Assert.Equal(2, r.AcroFields.GetSignatureNames().Count);
                r.Close();
            }
            finally
            {
                form.Dispose();
            }
        }

        /// <summary>All pages, odd pages: one piece a chosen page, the first one signed, each a third or a half of the seal wide.</summary>
        [Fact]
        public void CrossPageSealPutsOnePieceOnEachChosenPage()
        {
            MainForm form = StartTests.StartMainForm(ThreePagePdf("seal-kinds-qf.pdf"));
            try
            {
                SignInfo seal = SignWith(form, "S001", 100, 500);
                Set(form, "_CurSignInfo", seal);
                List<string> dialogs = Answering(ClickOk,
                    () => Call(form, "cttmsAddQFSeal_Click", form, EventArgs.Empty));
                Assert.DoesNotContain(dialogs, d => d.StartsWith("MessageBoxForm"));

                PdfReader r = Current(form);
                List<string>[] pages = Annots(r);
                string piece = "/Stamp:QFSEAL" + seal.SignId;
                Assert.Equal(1, pages[2].Count(a => a == piece));
                Assert.Equal(1, pages[3].Count(a => a == piece));
                Assert.Equal(0, pages[1].Count(a => a == piece));
                Assert.Equal(2, pages[1].Count(a => a.StartsWith("/Widget")));
                Assert.Equal(2, r.AcroFields.GetSignatureNames().Count);
                r.Close();
                Assert.Equal(MainForm.SealSignType.QFSEAL, ((SignInfo)Field<ArrayList>(form, "_alSignList")[1]).SealSignType);
            }
            finally
            {
                form.Dispose();
            }
        }

        private static bool ClickOk(Form f)
        {
            if (f is QFSealModeSelFrm)
            {
                ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Three cross-page seals are the most a document takes: a fourth is refused and nothing is written.
        /// (The stand-in's key holder has two local seals, so the three are entries as PDFSign records them.)
        /// </summary>
        [Fact]
        public void AFourthCrossPageSealIsRefused()
        {
            MainForm form = StartTests.StartMainForm(ThreePagePdf("seal-kinds-qf3.pdf"));
            try
            {
                SignInfo seal = SignWith(form, "S001", 100, 500);
                ArrayList list = Field<ArrayList>(form, "_alSignList");
                for (int i = 0; i < 3; i++)
                {
                    SignInfo qf = seal.CopyNew();
                    qf.SealId = "QF" + i;
                    qf.SealSignType = MainForm.SealSignType.QFSEAL;
                    list.Add(qf);
                }
                int step = Field<int>(form, "_iCurUseFileNo");
                Set(form, "_CurSignInfo", seal);
                List<string> dialogs = Answering(f => Press(f, DialogResult.OK), () => Call(form, "cttmsAddQFSeal_Click", form, EventArgs.Empty));
                Assert.Contains(dialogs, d => d.Contains("目前仅支持最多添加3个骑缝章"));
                Assert.Equal(step, Field<int>(form, "_iCurUseFileNo"));
            }
            finally
            {
                form.Dispose();
            }
        }

        /// <summary>Pages 2-3 chosen on a three-page document: seals on pages 2 and 3 only, one signature on page 2.</summary>
        [Fact]
        public void MultiPageRangeSignsExactlyThosePages()
        {
            MainForm form = StartTests.StartMainForm(ThreePagePdf("seal-kinds-mp.pdf"));
            try
            {
                SignWith(form, "S001", 100, 500);
                // The range from MultiPageConfigFrm; the seal choice that follows is another job's (it is cancelled here).
                Answering(f =>
                {
                    if (!(f is MultiPageConfigFrm))
                        return false;
                    ((NumericUpDown)f.Controls.Find("nudStartPage", true)[0]).Value = 2;
                    ((NumericUpDown)f.Controls.Find("nudEndPage", true)[0]).Value = 3;
                    ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick();
                    return true;
                }, () => Call(form, "tsmiMultiPageSign_Click", form, EventArgs.Empty));
                Assert.Equal(MainForm.SealSignType.MPSEAL, Field<MainForm.SealSignType>(form, "m_enSealSignType"));
                ChooseSeal(form, "S003");
                Set(form, "m_enSealSignType", MainForm.SealSignType.MPSEAL);
                ClickOnPage(form, Field<QAlbum.ScalablePictureBox>(form, "pbPdfPageImg").PictureBox.Width / 2, 200);
                Assert.Equal(new[] { 2, 3 }, Field<List<SignInfo>>(form, "_ltMPPreList").Select(s => s.SignPageNo));

                List<string> dialogs = Answering(f => Press(f, DialogResult.Yes), () => Call(form, "tsmiMPSave_Click", form, EventArgs.Empty));
                Assert.Empty(Field<List<SignInfo>>(form, "_ltMPPreList"));

                PdfReader r = Current(form);
                List<string>[] pages = Annots(r);
                Assert.Empty(pages[1].Where(a => a.StartsWith("/Stamp")));
                Assert.Single(pages[2].Where(a => a.StartsWith("/Stamp:MPS003@")));
                Assert.Single(pages[3].Where(a => a.StartsWith("/Stamp:MPS003@")));
                Assert.Equal(2, r.AcroFields.GetSignatureNames().Count);
                Assert.Single(pages[2].Where(a => a.StartsWith("/Widget")));
                r.Close();
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}

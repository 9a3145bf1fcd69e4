using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 10: QR code, cross-page seal and multi-page seals on a three-page PDF signed with seal S001
    /// of zhangsan, through the MainForm methods the seal context menu and the 签章 menu call.
    /// Every dialog is answered by one timer that goes with its form.
    /// </summary>
    [Collection("MainForm")]
    public class SealKindsTests
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Data = Path.Combine(Bin, "..", "..", "..", "..", "..", "stubs", "SealWebServer", "data");
        private static readonly List<string> Shown = new List<string>();

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
        }

        private static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, All).SetValue(o, value);
        }

        private static void Press(Form f, string button)
        {
            ((Button)f.GetType().GetField(button, All).GetValue(f)).PerformClick();
        }

        /// <summary>A three-page PDF open in a MainForm, the seal chosen as the seal list leaves it; message boxes get yes.</summary>
        private static MainForm Open(string name, bool signed)
        {
            string pdf = Path.Combine(Bin, name);
            using (FileStream fs = new FileStream(pdf, FileMode.Create))
            {
                Document doc = new Document(PageSize.A4);
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                for (int i = 1; i <= 3; i++) { doc.NewPage(); doc.Add(new Paragraph("page " + i)); }
                doc.Close();
            }
            MainForm form = StartTests.StartMainForm(pdf);
            Directory.CreateDirectory(Path.Combine(Bin, "skf"));
            File.Copy(Path.Combine(Data, "certs", "user-zhangsan.cer"), Path.Combine(Bin, "skf", "cert.der"), true);
            File.Copy(Path.Combine(Data, "certs", "user-zhangsan.key.pem"), Path.Combine(Bin, "skf", "key.pem"), true);
            string seal = Path.Combine(Bin, "seal-kinds-seal.png");
            File.Copy(Path.Combine(Data, "seals", "S001.png"), seal, true);
            Set(form, "CertBySelect", new X509Certificate2(File.ReadAllBytes(Path.Combine(Data, "certs", "user-zhangsan.cer"))));
            Set(form, "m_iIsUkey", 1);
            Set(form, "m_strSealId", "S001");
            Set(form, "m_strSealName", "测试公司公章");
            Set(form, "m_strSignUser", "zhangsan");
            Set(form, "m_enumSealType", MainForm.SealType.LOCAL);
            Set(form, "ImagePath", seal);
            Set(form, "_rectSignArea", new iTextSharp.text.Rectangle(100, 600, 219, 719));
            Set(form, "_rectImgSignArea", new System.Drawing.Rectangle(416, 512, 496, 496));
            form.iEnComVerSig = 1;
            Shown.Clear();
            Timer answer = new Timer() { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form f in new ArrayList(Application.OpenForms))
                {
                    if (f.Text == "证书选择")
                        f.AcceptButton.PerformClick();
                    else if (f.GetType().Name == "MessageBoxForm")
                    {
                        Shown.Add((string)f.GetType().GetField("msgbox_text", All).GetValue(f));
                        f.DialogResult = DialogResult.Yes;
                    }
                    else if (f is QFSealModeSelFrm)
                        Press(f, "btnOK");
                    else if (f is MultiPageConfigFrm)
                    {
                        ((NumericUpDown)f.GetType().GetField("nudStartPage", All).GetValue(f)).Value = 2;
                        ((NumericUpDown)f.GetType().GetField("nudEndPage", All).GetValue(f)).Value = 3;
                        Press(f, "btnOK");
                    }
                    else if (f is SealListForm || f is AuthInfoInputDlg)
                        f.DialogResult = DialogResult.Cancel;
                }
            };
            answer.Start();
            form.Disposed += (s, e) => answer.Dispose();
            if (signed)
            {
                object info = Call(form, "NewSignInfo");
                Assert.Equal(0, (int)Call(form, "PDFPreSign", info));
                Assert.Equal(0, (int)Call(form, "PDFSign", Call(form, "GetCurUseFileName"), Call(form, "GetNextUseFileName"), info));
                Set(form, "_CurSignInfo", StartTests.Field<IList>(form, "_alSignList")[0]);
            }
            return form;
        }

        /// <summary>The place the user clicks once ClickToSign has asked for it.</summary>
        private static void ClickOnPage(MainForm form)
        {
            Assert.True(StartTests.Field<bool>(form, "_bSigning"), string.Join("|", Shown));
            Call(form, "pbPdfPageImgBox_MouseClick", form, new MouseEventArgs(MouseButtons.Left, 1, StartTests.Field<QAlbum.ScalablePictureBox>(form, "pbPdfPageImg").PictureBox.Width / 2, 100, 0));
        }

        /// <summary>Per page, the /T of its stamps, and "sig" for each signature widget.</summary>
        private static List<string>[] Annots(MainForm form, out int signatures)
        {
            using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
            {
                signatures = r.AcroFields.GetSignatureNames().Count;
                List<string>[] pages = new List<string>[r.NumberOfPages + 1];
                for (int i = 1; i <= r.NumberOfPages; i++)
                {
                    pages[i] = new List<string>();
                    PdfArray a = r.GetPageN(i).GetAsArray(PdfName.Annots);
                    foreach (PdfObject o in a == null ? new List<PdfObject>() : a.ArrayList)
                    {
                        PdfDictionary d = (PdfDictionary)PdfReader.GetPdfObject(o);
                        pages[i].Add(PdfName.Stamp.Equals(d.GetAsName(PdfName.Subtype)) ? d.GetAsString(PdfName.T).ToString() : "sig");
                    }
                }
                return pages;
            }
        }

        [Fact]
        public void QRCodeIsAddedForTheSealFoundBySignIdAndRemoved()
        {
            MainForm form = Open("seal-kinds-qr.pdf", true);
            try
            {
                SignInfo seal = (SignInfo)StartTests.Field<IList>(form, "_alSignList")[0];
                Call(form, "tsmicmAddQRCode_Click", form, EventArgs.Empty);
                ClickOnPage(form);
                SignInfo qr = (SignInfo)Call(form, "SearchQRSignInfoBySignId", seal.SignId);
                Assert.NotNull(qr);
                Assert.NotEqual(seal.SignId, qr.SignId);
                int signatures;
                Annots(form, out signatures);
                Assert.Equal(2, signatures);

                Call(form, "tsmicmAddQRCode_Click", form, EventArgs.Empty);
                Annots(form, out signatures);
                Assert.Equal(1, signatures);
                // The list is read again from the file: the seal keeps its sign id and has no QR code.
                SignInfo reread = (SignInfo)StartTests.Field<IList>(form, "_alSignList").Cast<SignInfo>().Single();
                Assert.Equal(seal.SignId, reread.SignId);
                Assert.Null(Call(form, "SearchQRSignInfoBySignId", seal.SignId));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void CrossPageSealPutsOnePieceOnEachPage()
        {
            MainForm form = Open("seal-kinds-qf.pdf", true);
            try
            {
                SignInfo seal = (SignInfo)StartTests.Field<IList>(form, "_alSignList")[0];
                Call(form, "cttmsAddQFSeal_Click", form, EventArgs.Empty);
                int signatures;
                List<string>[] pages = Annots(form, out signatures);
                Assert.True(2 == signatures, string.Join("|", Shown));
                Assert.Equal(new[] { "sig", "sig" }, pages[1]);
                Assert.Equal(new[] { "QFSEAL" + seal.SignId }, pages[2]);
                Assert.Equal(new[] { "QFSEAL" + seal.SignId }, pages[3]);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void AFourthCrossPageSealIsRefused()
        {
            MainForm form = Open("seal-kinds-qf3.pdf", true);
            try
            {
                IList list = StartTests.Field<IList>(form, "_alSignList");
                SignInfo seal = (SignInfo)list[0];
                for (int i = 0; i < 3; i++)
                {
                    SignInfo qf = seal.CopyNew();
                    qf.SealId = "QF" + i;
                    qf.SealSignType = MainForm.SealSignType.QFSEAL;
                    list.Add(qf);
                }
                int step = StartTests.Field<int>(form, "_iCurUseFileNo");
                Call(form, "cttmsAddQFSeal_Click", form, EventArgs.Empty);
                Assert.Contains("目前仅支持最多添加3个骑缝章", Shown);
                Assert.Equal(step, StartTests.Field<int>(form, "_iCurUseFileNo"));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void MultiPageRangeTwoToThreeSignsExactlyThosePages()
        {
            MainForm form = Open("seal-kinds-mp.pdf", false);
            try
            {
                // The range from MultiPageConfigFrm; the seal list is another job's, so it is cancelled and its choice set.
                Call(form, "tsmiMultiPageSign_Click", form, EventArgs.Empty);
                Assert.Equal(MainForm.SealSignType.MPSEAL, StartTests.Field<MainForm.SealSignType>(form, "m_enSealSignType"));
                File.Copy(Path.Combine(Data, "seals", "S001.png"), StartTests.Field<string>(form, "ImagePath"), true);
                Set(form, "_bSigning", true);
                ClickOnPage(form);
                Assert.Equal(new[] { 2, 3 }, StartTests.Field<List<SignInfo>>(form, "_ltMPPreList").Select(s => s.SignPageNo));

                Call(form, "tsmiMPSave_Click", form, EventArgs.Empty);
                Assert.Empty(StartTests.Field<List<SignInfo>>(form, "_ltMPPreList"));
                int signatures;
                List<string>[] pages = Annots(form, out signatures);
                Assert.True(1 == signatures, string.Join("|", Shown));
                Assert.Empty(pages[1]);
                Assert.Single(pages[2], a => a.StartsWith("MPS001@"));
                Assert.Single(pages[3], a => a.StartsWith("MPS001@"));
                Assert.Single(pages[2], "sig");
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}

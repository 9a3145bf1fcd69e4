/*
 * Exercises MainForm's printing paths by calling its private methods through StartTests.Call and
 * reading its fields through Field. The paths are quota-checked authorisation, protected-seal
 * image swapping, print preview, refusal of a document with an invalid signature, and a real
 * print. Each test makes its own PDF so the server sees a new document. Modal dialogs are answered
 * by AnswerDialogs or AnswerForms timers while the called method waits. The tests then check
 * return codes, collected message texts, that the temporary print copy is gone and that the signed
 * file is unchanged. SetAppSetting switches SealProtected in memory, and tests that turn it on set
 * it back to "0" in finally.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Printing (issue 11) through MainForm's own methods, against the stand-in seal server (user
    /// zhangsan, print quota 5 per document) and the CUPS PDF printer of scripts/start-printer.sh.
    /// </summary>
    [Collection("MainForm")]
    public class PrintTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // A PDF of the given pages whose text (and so its hash, which the print quota is kept by) is new.
        private static string MakePdf(int pages)
        {
            // The "N" format gives 32 hex digits without hyphens. The same path is also written
            // into each page's text.
            string path = Path.Combine(Bin, "print-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                Document doc = new Document();
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                for (int i = 1; i <= pages; i++)
                {
                    // A new page is started before every page but the first, so the file has
                    // exactly pages pages.
                    if (i > 1) doc.NewPage();
                    doc.Add(new Paragraph("print page " + i + " " + path));
                }
                doc.Close();
            }
            return path;
        }

        // Answers the program's dialogs while it waits in them: the authorisation dialog (cancelled
        // when no password is given), HxPrintDialog (onPrintDialog says OK or not) and message boxes
        // (their text is kept).
        private static Timer AnswerDialogs(string pwd, Func<bool> onPrintDialog, List<string> messages)
        {
            return AnswerForms(f =>
            {
                // Forms that are created but not yet shown are skipped until a later tick finds
                // them visible.
                if (!f.Visible) return;
                if (f is AuthInfoInputDlg)
                {
                    Field<TextBox>(f, "txtUserName").Text = "zhangsan";
                    Field<TextBox>(f, "txtUserPwd").Text = pwd ?? "";
                    Field<TextBox>(f, "txtAuthCode").Text = "246810";
                    // A null password cancels the dialog; any other value, including "", is
                    // submitted.
                    Field<Button>(f, pwd == null ? "btnCancel" : "btnOK").PerformClick();
                }
                else if (f is HxPrintDialog)
                    Field<Button>(f, onPrintDialog() ? "btnOK" : "btnCancel").PerformClick();
                else if (MessageText(f) != null)
                {
                    messages.Add(MessageText(f));
                    f.Close();
                }
            });
        }

        // Mono builds ConfigurationManager.AppSettings afresh from the process's loaded config on each
        // read, so a value changed there is what the program reads next (no file is written).
        internal static void SetAppSetting(string key, string value)
        {
            // Reaches Mono's private configSystem field and its Configuration property by
            // reflection; the key must already exist in appSettings, or the indexer gives null.
            object sys = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Configuration cfg = (Configuration)sys.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sys);
            cfg.AppSettings.Settings[key].Value = value;
        }

        [Fact]
        public void AuthSealPrintKeepsToTheServerQuota()
        {
            MainForm form = StartMainForm(MakePdf(1));
            try
            {
                AuthInfoInputDlg dlg = Field<AuthInfoInputDlg>(form, "authInfoInputDlg");
                Set(dlg, "m_strUserName", "zhangsan");
                Set(dlg, "m_strAuthCode", "246810");
                dlg.UserPwd = "zs123456";
                // Asking for 6 copies goes over the per-document quota of 5 and gives -4; asking
                // for exactly 5 is granted and returns 5.
                Assert.Equal(-4, Call(form, "AuthSealPrint", 6, false, true));
                Assert.Equal(5, Call(form, "AuthSealPrint", 5, false, true));
                dlg.UserPwd = "wrong";
                List<string> messages = new List<string>();
                using (AnswerDialogs(null, () => false, messages))
                    Assert.Equal(-3, Call(form, "AuthSealPrint", 1, true, true));
                Assert.Contains("wrong password", messages.Single());
            }
            finally
            {
                form.Dispose();
            }
        }

        private static int PageImages(PdfReader reader)
        {
            PdfDictionary xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            // Counts page 1's XObjects whose Subtype is Image, giving 0 when the page has no
            // XObject dictionary.
            return xobjects == null ? 0 : xobjects.Keys.Count(k => PdfName.Image.Equals(((PdfDictionary)PdfReader.GetPdfObject(xobjects.Get(k))).Get(PdfName.Subtype)));
        }

        [Fact]
        public void ProtectedSealImagesAreSwappedOnlyAfterAuthorisation()
        {
            SetAppSetting("SealProtected", "1");
            // the placeholder beside the program, as in an install (the test host's folder stands for the program's)
            File.Copy(Path.Combine(Bin, "sealprotected.png"), Path.Combine(Application.StartupPath, "sealprotected.png"), true);
            MainForm form = StartMainForm(MakePdf(1));
            try
            {
                // seal S001 signed through the program's own SM2 path, as a protected seal
                SignTests.ChooseSeal(form);
                // The certificate dialog is accepted through its AcceptButton.
                using (AnswerForms(f => { if (f.Text == "证书选择") f.AcceptButton.PerformClick(); }))
                    Assert.Equal(0, SignTests.Sign(form));
                string signed = (string)Call(form, "GetCurUseFileName");
                byte[] signedBytes = File.ReadAllBytes(signed);
                // The temporary print path is read beforehand so the checks can show the copy was
                // deleted afterwards.
                string tmpPrint = Field<string>(form, "m_strTmpPrintFile");
                List<string> messages = new List<string>();
                // With no password the authorisation is cancelled, and no print copy may be left
                // behind.
                using (AnswerDialogs(null, () => false, messages))
                    Call(form, "PrintCallSystem");
                Assert.False(File.Exists(tmpPrint));

                int annots = -1, images = -1;
                // With the password, the print-dialog callback inspects the temporary copy while
                // it still exists, then declines, so nothing is sent to the printer.
                using (AnswerDialogs("zs123456", () =>
                {
                    PdfReader copy = new PdfReader(tmpPrint);
                    // A page with no Annots array counts as 0 annotations.
                    annots = copy.GetPageN(1).GetAsArray(PdfName.Annots) == null ? 0 : copy.GetPageN(1).GetAsArray(PdfName.Annots).Size;
                    images = PageImages(copy);
                    copy.Close();
                    return false;
                }, messages))
                {
                    Call(form, "PrintCallSystem");
                }
                // the seal widget (its on-screen placeholder image) is gone from the page, the server image drawn in its place
                Assert.True(annots == 0, string.Join("|", messages));
                Assert.NotEqual(0, images);
                Assert.False(File.Exists(tmpPrint));
                Assert.Empty(messages);
                // Only the print copy changes; the signed file on disk stays byte-for-byte the
                // same.
                Assert.Equal(signedBytes, File.ReadAllBytes(signed));
            }
            finally
            {
                form.Dispose();
                SetAppSetting("SealProtected", "0");
            }
        }

        private static IEnumerable<Control> All(Control c)
        {
            // Flattens the control tree depth-first so controls of Mono's page-setup dialog can be
            // found by name.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        [Fact]
        public void PreviewShowsThePagesOnlyAfterAuthorisation()
        {
            MainForm form = StartMainForm(MakePdf(2));
            try
            {
                PrintPreviewDialog preview = Field<PrintPreviewDialog>(form, "printPreviewDialog");
                List<string> messages = new List<string>();
                foreach (string pwd in new[] { null, "zs123456" })
                {
                    int pages = -1;
                    using (AnswerDialogs(pwd, () => false, messages))
                    using (Timer close = new Timer { Interval = 300 })
                    {
                        // Each 300 ms tick reads Mono's private preview page list. It records the
                        // count once, using the pages != -1 guard, and records 0 when the preview
                        // control is hidden, then closes the preview.
                        close.Tick += (s, e) =>
                        {
                            System.Drawing.Printing.PreviewPageInfo[] infos = Field<System.Drawing.Printing.PreviewPageInfo[]>(preview.PrintPreviewControl, "page_infos"); // Mono's preview pages
                            if (!preview.Visible || infos == null || pages != -1) return;
                            pages = preview.PrintPreviewControl.Visible ? infos.Length : 0;
                            preview.Close();
                        };
                        close.Start();
                        Call(form, "tsmiSubPrintPreview_Click", null, EventArgs.Empty);
                        Stopwatch sw = Stopwatch.StartNew();
                        // Keeps pumping messages until the count is recorded and the preview
                        // closed, giving up after 60 s.
                        while ((pages == -1 || preview.Visible) && sw.Elapsed.TotalSeconds < 60)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    // Without authorisation no pages are shown; with the password both pages of
                    // the 2-page file are.
                    Assert.Equal(pwd == null ? 0 : 2, pages);
                    Assert.False(File.Exists(Field<string>(form, "m_strTmpPrintFile")));
                }
                Assert.Empty(messages); // no error, and the preview used no print copy
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void AnInvalidSealStopsThePreviewWhenAlwaysprintIsZero()
        {
            MainForm form = SignTests.OpenForSigning(SignTests.MakePdf("print-tampered.pdf"));
            PrintPreviewDialog preview = Field<PrintPreviewDialog>(form, "printPreviewDialog");
            bool previewed = false;
            try
            {
                Assert.Equal(0, SignTests.Sign(form));
                string signed = (string)Call(form, "GetCurUseFileName");
                byte[] pdf = File.ReadAllBytes(signed);
                // Flipping one bit of a signed byte makes the earlier valid signature fail
                // verification.
                pdf[10] ^= 1;   // a byte of the header comment, inside the signed range
                File.WriteAllBytes(signed, pdf);
                // Shown is cleared so that only messages from the preview attempt are counted.
                SignTests.Shown.Clear();
                using (AnswerForms(f => { if (f == preview && f.Visible) { previewed = true; f.Close(); } }))
                {
                    Call(form, "tsmiSubPrintPreview_Click", null, EventArgs.Empty);
                    // The wait ends when the preview opens, when the refusal message appears, or
                    // after 30 s.
                    for (Stopwatch sw = Stopwatch.StartNew(); !previewed && !SignTests.Shown.Contains("文档中存在无效签名，无法打印") && sw.Elapsed.TotalSeconds < 30; System.Threading.Thread.Sleep(50))
                        Application.DoEvents();
                }
                Assert.Equal(new[] { "文档中存在无效签名，无法打印" }, SignTests.Shown.ToArray());
                Assert.False(previewed);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AProtectedSealTheServerGivesNoImageForFailsThePrintCopy()
        {
            string pdf = MakePdf(1), signed = pdf + ".signed.pdf", copy = pdf + ".print.pdf";
            // The seal ID is one the server has no image for.
            SaveTests.SignFile(pdf, signed, new PdfFileSealStorage { SealId = "NO-SUCH-SEAL", SealName = "test seal" }, new Rectangle(100, 100, 200, 200));
            SetAppSetting("SealProtected", "1");
            MainForm form = StartMainForm();
            try
            {
                // A nonzero return marks failure, and no copy file may be left.
                Assert.NotEqual(0, Call(form, "ProcSealProtectedForPrint", signed, copy));
                Assert.False(File.Exists(copy));
            }
            finally
            {
                form.Dispose();
                SetAppSetting("SealProtected", "0");
            }
        }

        [Fact]
        public void OnePrintToThePdfPrinterYieldsThePages()
        {
            // The PDF printer writes into $HOME/PDF; files already there are excluded when looking
            // for the new one.
            string outDir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            string[] before = Directory.Exists(outDir) ? Directory.GetFiles(outDir) : new string[0];
            MainForm form = StartMainForm(MakePdf(2));
            try
            {
                // page setup: A5 chosen in the program's page setup dialog
                using (AnswerForms(f =>
                {
                    // Mono's page-setup dialog is found by its title, and its size list by the
                    // control name combobox_size.
                    if (!f.Visible || f.Text != "Page Setup") return;
                    ComboBox size = All(f).OfType<ComboBox>().First(c => c.Name == "combobox_size");
                    size.SelectedIndex = size.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "A5");
                    All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }))
                {
                    Call(form, "tsmisubPrintPageSet_Click", null, EventArgs.Empty);
                }
                List<string> messages = new List<string>();
                string printed = null;
                using (AnswerDialogs("zs123456", () => true, messages))
                {
                    Call(form, "ProcPrint");
                    Stopwatch sw = Stopwatch.StartNew();
                    while (printed == null && sw.Elapsed.TotalSeconds < 120)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                        // Waits for a new file and at least one message before reading. While the
                        // file may still be half-written, reading or assertion failures are
                        // swallowed and retried; after 110 s they propagate.
                        string file = Directory.Exists(outDir) ? Directory.GetFiles(outDir).Except(before).FirstOrDefault() : null;
                        if (file != null && messages.Count > 0)
                        {
                            try
                            {
                                printed = file;
                                PdfReader reader = new PdfReader(file);
                                Assert.Equal(2, reader.NumberOfPages);
                                // A5 is 420 points wide in iTextSharp's units, and a precision of
                                // 0 compares both values rounded to whole points.
                                Assert.Equal(420, reader.GetPageSize(1).Width, 0);
                                Assert.NotEqual(0, PageImages(reader)); // the page image is drawn, not a blank page
                            }
                            catch (Exception) when (sw.Elapsed.TotalSeconds < 110) { printed = null; }
                        }
                    }
                }
                Assert.NotNull(printed);
                // The quota of 5 less the one copy printed leaves 4.
                Assert.Equal("您刚才成功打印1份，还剩余：4", messages.Single());
                Assert.False(File.Exists(Field<string>(form, "m_strTmpPrintFile")));
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}

/*
 * Drives save, save-as, undo/redo, delete-all-seals, exit and close on a running MainForm,
 * reaching its private members through the StartTests reflection helpers. OpenNew builds a
 * one-page PDF that already has one seal, points the form's working copies into a folder for that
 * test, and opens the file. Sign plays out a signing step: it signs the current working copy into
 * the next one with a throwaway RSA key, then rebuilds the seal list from the result. Answering
 * wraps an action so that its message boxes are answered and their texts returned for assertions.
 * Comparing _iSavedFileNo with _iCurUseFileNo tells whether unsaved changes remain.
 */
extern alias pdfsigner;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using MakeSignature = pdfsigner::iTextSharp.text.pdf.security.MakeSignature;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 9: Save, Undo/Redo and Close of a file signed in the running MainForm (the seal server
    /// stand-in answers). A seal is added as the next working copy, signed here with a PKCS#7 of a
    /// test key, and the seal list rebuilt, as the signing step leaves them.
    /// </summary>
    [Collection("MainForm")]
    public class SaveTests
    {
        /// <summary>
        /// Every test file and working folder lives under the test binaries' folder.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Runs act, answering each message box it shows with answer; returns their texts.</summary>
        private static List<string> Answering(DialogResult answer, Action act)
        {
            // Texts are collected in the order the boxes appeared.
            List<string> seen = new List<string>();
            // The callback can meet the same box again before it closes; this list keeps each box
            // from being recorded or answered twice.
            List<Form> answered = new List<Form>();
            // The answering hook lives only while act runs; once disposed, boxes shown later are
            // no longer answered.
            using (AnswerForms(f =>
            {
                // Forms without message text are not message boxes and are left alone.
                if (MessageText(f) == null || answered.Contains(f))
                    return;
                answered.Add(f);
                seen.Add(MessageText(f));
                // Setting DialogResult on a modal form closes it with that result.
                f.DialogResult = answer;
            }))
                act();
            return seen;
        }

        private static MainForm OpenNew(string pdf)
        {
            // The source document is built in memory and written to pdf.src; SignFile then signs
            // it into pdf itself, so the file being opened already has one seal.
            MemoryStream ms = new MemoryStream();
            Document doc = new Document();
            PdfWriter.GetInstance(doc, ms);
            doc.Open();
            doc.Add(new Paragraph("save test"));
            doc.Close();
            // the file has a seal already: the open of a file without any ends in a sharing
            // violation here (the open step's own re-save, not this issue's)
            File.WriteAllBytes(pdf + ".src", ms.ToArray());
            SignFile(pdf + ".src", pdf, new PdfFileSealStorage { SealId = "S001", SealName = "test seal" }, new Rectangle(100, 100, 200, 200));
            MainForm form = StartMainForm();
            // the working copies beside the test's file, not in the test host's folder other runs share
            string tmp = Path.Combine(Bin, Path.GetFileNameWithoutExtension(pdf));
            Directory.CreateDirectory(tmp);
            // Both paths are set before OpenAndDisplayFile, so the working copies and the page
            // image are made in the test's own folder.
            Set(form, "_strTmpPdfFile", Path.Combine(tmp, "pdftmp"));
            Set(form, "_strTmpImgFile", Path.Combine(tmp, "pdfpage.png"));
            // The private open method is called directly, with no file dialog.
            Call(form, "OpenAndDisplayFile", pdf);
            return form;
        }

        private static void Sign(MainForm form, string sealId)
        {
            // cur is the working copy in use; next is the copy the next edit goes to.
            string cur = (string)Call(form, "GetCurUseFileName");
            string next = (string)Call(form, "GetNextUseFileName");
            SignFile(cur, next, new PdfFileSealStorage { SealId = sealId, SealName = "test seal" }, new Rectangle(100, 100, 200, 200));
            // The seal list is rebuilt from next, so SealNames then shows the seals of the file
            // just signed.
            Call(form, "InitPdfSignList", next);
        }

        /// <summary>Signs cur into next, incrementally, with a PKCS#7 of a new test key and the given stored seal data.</summary>
        internal static void SignFile(string cur, string next, PdfFileSealStorage seal, Rectangle rect)
        {
            // A new 1024-bit RSA key is made for each call.
            RsaKeyPairGenerator kpg = new RsaKeyPairGenerator();
            kpg.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.One);
            gen.SetIssuerDN(new X509Name("CN=zhangsan"));
            gen.SetSubjectDN(new X509Name("CN=zhangsan"));
            // Valid from a day before now to a day after, so small clock differences cannot make
            // the certificate not yet valid or expired.
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(1));
            gen.SetPublicKey(kp.Public);
            // Self-signed: issuer and subject are the same name, and the new key signs its own
            // certificate with SHA-256.
            Org.BouncyCastle.X509.X509Certificate cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", kp.Private));

            using (FileStream fs = new FileStream(next, FileMode.Create))
            {
                // Append mode (the final true) keeps earlier revisions and signatures, so each
                // call adds one signature instead of replacing them. The '\0' keeps the reader's
                // PDF version.
                PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(cur), fs, '\0', null, true);
                PdfSignatureAppearance sap = stamper.SignatureAppearance;
                // The signature is visible on page 1 in rect; a null field name lets iText pick a
                // new field name.
                sap.SetVisibleSignature(rect, 1, null);
                // The seal data, such as NO-SUCH-SEAL versus S001, reaches the file only through
                // this Base64 Reason entry.
                sap.Reason = seal.ToBase64String();
                sap.SignatureCreator = "www.sealprovider.example";
                // Detached CMS signature with only this certificate in the chain and no CRL, OCSP
                // or timestamp; an estimated size of 0 lets iText use its default reservation.
                MakeSignature.DefaultSignDetached(sap, new PdfLayerTests.RsaSignature(kp.Private), new[] { cert }, null, null, null, 0, CryptoStandard.Cms);
            }
        }

        private static string[] SealNames(MainForm form)
        {
            // The seal names in the order the form's own list holds them.
            return Field<System.Collections.ArrayList>(form, "_alSignList").Cast<SignInfo>().Select(s => s.SignName).ToArray();
        }

        [Fact]
        public void SaveWritesTheSignedCopyOnlyWhenTheServerJudgesTheSealKnown()
        {
            string pdf = Path.Combine(Bin, "save-judged.pdf");
            MainForm form = OpenNew(pdf);
            try
            {
                // The bytes before any save, to prove that a refused save leaves the file
                // untouched.
                byte[] unsigned = File.ReadAllBytes(pdf);
                Sign(form, "NO-SUCH-SEAL");
                // The server refuses the unknown seal; the expected message names it, and nothing
                // may be written.
                List<string> said = Answering(DialogResult.OK, () => Call(form, "SaveCurFile"));
                Assert.Contains(said, m => m.Contains("unknown seal NO-SUCH-SEAL"));
                Assert.Equal(unsigned, File.ReadAllBytes(pdf));
                // The saved and current numbers still differ, so the change still counts as
                // unsaved.
                Assert.NotEqual(Field<int>(form, "_iSavedFileNo"), Field<int>(form, "_iCurUseFileNo"));

                // Undo drops the refused copy; the file is then signed again with the known seal
                // S001.
                Call(form, "Undo");
                Sign(form, "S001");
                // A save the server accepts shows no message at all.
                Assert.Empty(Answering(DialogResult.OK, () => Call(form, "SaveCurFile")));
                // A successful save copies the current working copy byte for byte over the opened
                // file.
                Assert.Equal(File.ReadAllBytes((string)Call(form, "GetCurUseFileName")), File.ReadAllBytes(pdf));
                Assert.Equal(Field<int>(form, "_iSavedFileNo"), Field<int>(form, "_iCurUseFileNo"));
                // Nothing is left to save, so the save button is turned off.
                Assert.False(Field<ToolStripButton>(form, "tsbSaveFile").Enabled);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void SaveMarksTheApprovedApplicationUsed()
        {
            string pdf = Path.Combine(Bin, "save-used.pdf");
            MainForm form = OpenNew(pdf);
            try
            {
                // the user's application for this file, approved on the authorisation server
                byte[] cert = File.ReadAllBytes(Path.Combine(SignTests.Data, "certs", "user-zhangsan.cer"));
                // The call fills applied with the new application number.
                SealServer.fileApplyAuthOut applied = new SealServer.fileApplyAuthOut();
                form.fileApplyAuth(applied, new SealServer.fileApplyAuthIn { certBase64 = Convert.ToBase64String(cert), fileName = pdf, userName = "zhangsan", sealId = "S001", sealName = "test seal" });
                // Approves the application on the local server by its number, before the form
                // signs and saves.
                using (System.Net.WebClient wc = new System.Net.WebClient())
                    wc.UploadString("http://127.0.0.1:18080/admin/approve?id=" + applied.applicationNumber, "");
                // The application number and certificate are set as the application step would
                // leave them before a save.
                Set(form, "m_applicationNum", applied.applicationNumber);
                Set(form, "CertBySelect", new System.Security.Cryptography.X509Certificates.X509Certificate2(cert));

                Sign(form, "S001");
                Assert.Empty(Answering(DialogResult.OK, () => Call(form, "SaveCurFile")));
                SealServer.getfileApplyAuthOut state = new SealServer.getfileApplyAuthOut();
                form.getFileApplyAuth(state, new SealServer.getfileApplyAuthIn { applicationNumber = applied.applicationNumber });
                // After the save, the application's authorizeResult is expected to read "3".
                Assert.Equal("3", state.authorizeResult);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void UndoThenRedoReturnsToTheSameCopyAndSealsUntilANewEdit()
        {
            MainForm form = OpenNew(Path.Combine(Bin, "save-undo.pdf"));
            try
            {
                // The seal names of the file as opened: the one seal from OpenNew.
                string[] opened = SealNames(form);
                Sign(form, "S001");
                string signedCopy = (string)Call(form, "GetCurUseFileName");
                string[] seals = SealNames(form);
                Assert.Equal(opened.Length + 1, seals.Length);
                // Two signing steps, so two undos lead back to the copy as opened.
                Sign(form, "S002");

                Call(form, "tsbUndo_Click", null, EventArgs.Empty);
                Call(form, "tsbUndo_Click", null, EventArgs.Empty);
                Assert.NotEqual(signedCopy, (string)Call(form, "GetCurUseFileName"));
                Assert.Equal(opened, SealNames(form));
                // After undoing, redo is offered.
                Assert.True(Field<ToolStripButton>(form, "tsbRedo").Enabled);

                Call(form, "tsbRedo_Click", null, EventArgs.Empty);
                // Redo restores the first signed copy and exactly its seal list.
                Assert.Equal(signedCopy, (string)Call(form, "GetCurUseFileName"));
                Assert.Equal(seals, SealNames(form));
                // Redo stays on, because the S002 step can still be redone.
                Assert.True(Field<ToolStripButton>(form, "tsbRedo").Enabled);

                // a new edit after an undo ends the redo range
                Call(form, "tsbUndo_Click", null, EventArgs.Empty);
                Sign(form, "S003");
                // Signing after an undo ends the redo range. The seal count matches the
                // once-signed state, since S003 takes the place of the S002 step.
                Assert.False(Field<ToolStripButton>(form, "tsbRedo").Enabled);
                Assert.Equal(seals.Length, SealNames(form).Length);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void DeleteAllSealsLeavesNone()
        {
            MainForm form = OpenNew(Path.Combine(Bin, "save-remove-all.pdf"));
            try
            {
                Sign(form, "S002");
                // The seal from OpenNew plus S002.
                Assert.Equal(2, SealNames(form).Length);
                // Yes confirms the delete prompt.
                Answering(DialogResult.Yes, () => Call(form, "tsmiDelAllSeal_Click", null, EventArgs.Empty));
                Assert.Empty(SealNames(form));
                // The file itself is checked as well as the list: no signature fields may remain.
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Empty(r.AcroFields.GetSignatureNames());
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void FailedSaveAsKeepsTheOpenFileAndAGoodOneNamesTheNewFile()
        {
            string pdf = Path.Combine(Bin, "save-as.pdf");
            MainForm form = OpenNew(pdf);
            // The form's own dialog instance, whose private controls are reached by reflection
            // below.
            SaveFileDialog dialog = Field<SaveFileDialog>(form, "saveFileDialog");
            string target = null;
            // the file dialog is answered with target as the user would type it
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            // A second hook, for the file dialog only, beside Answering's hook for message boxes.
            // A null target means there is nothing to type, and target is reset after each use so
            // one dialog gets one answer.
            Timer answer = AnswerForms(f =>
            {
                if (f.GetType().Name != "DialogForm" || target == null)
                    return;
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(dialog)).Text = target;
                ((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(dialog)).PerformClick();
                target = null;
            });
            try
            {
                // A folder that does not exist, so save-as fails and shows a message.
                target = Path.Combine(Bin, "no-such-folder", "x.pdf");
                Assert.NotEmpty(Answering(DialogResult.OK, () => Call(form, "tsmiFileSaveAs_Click", null, EventArgs.Empty)));
                // After the failure, the open file name and the save button stay as they were.
                Assert.Equal(pdf, Field<string>(form, "_strFileName"));
                Assert.False(Field<ToolStripButton>(form, "tsbSaveFile").Enabled);

                string saved = Path.Combine(Bin, "save-as-copy.pdf");
                File.Delete(saved);     // a rerun's dialog would ask to replace it
                target = saved;
                Assert.Empty(Answering(DialogResult.OK, () => Call(form, "tsmiFileSaveAs_Click", null, EventArgs.Empty)));
                // The new file equals the open file's bytes, and the window title ends with the
                // new path.
                Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(saved));
                Assert.EndsWith(saved, form.Text);
            }
            finally
            {
                // The file-dialog hook is a timer of its own, so it is disposed here together with
                // the form.
                answer.Dispose();
                form.Dispose();
            }
        }

        [Fact]
        public void ExitWhoseSaveFailsKeepsTheProgramAndItsWork()
        {
            MainForm form = OpenNew(Path.Combine(Bin, "save-exit.pdf"));
            try
            {
                Sign(form, "S001");
                string signedCopy = (string)Call(form, "GetCurUseFileName");
                Set(form, "_strFileName", Path.Combine(Bin, "no-such-folder", "save-exit.pdf"));   // the copy to it fails
                // Yes to the first prompt; the save it starts then fails.
                List<string> said = Answering(DialogResult.Yes, () => Call(form, "tsmiExitProgram_Click", null, EventArgs.Empty));

                // The first box shown is the unsaved-changes prompt also checked by the close
                // test.
                Assert.Equal("刚才的修改没有保存，是否保存？", said[0]);
                // The failed save stops the exit: the form stays alive, the signed copy is kept,
                // and the work is still unsaved.
                Assert.False(form.IsDisposed);
                Assert.True(File.Exists(signedCopy));
                Assert.NotEqual(Field<int>(form, "_iSavedFileNo"), Field<int>(form, "_iCurUseFileNo"));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Theory]
        [InlineData(DialogResult.Yes)]
        [InlineData(DialogResult.No)]
        [InlineData(DialogResult.Cancel)]
        public void CloseWithUnsavedChangesDoesWhatTheAnswerSays(DialogResult answer)
        {
            // One file per answer, so the three cases never share a file.
            string pdf = Path.Combine(Bin, "save-close-" + answer + ".pdf");
            MainForm form = OpenNew(pdf);
            try
            {
                byte[] unsigned = File.ReadAllBytes(pdf);
                Sign(form, "S002");
                string signedCopy = (string)Call(form, "GetCurUseFileName");
                byte[] signedBytes = File.ReadAllBytes(signedCopy);
                DialogResult res = DialogResult.None;
                // res receives CloseCurrentFile's own return value, which must equal the answer
                // given.
                List<string> said = Answering(answer, () => res = (DialogResult)Call(form, "CloseCurrentFile"));

                Assert.Equal(new[] { "刚才的修改没有保存，是否保存？" }, said);
                Assert.Equal(answer, res);
                // Only Cancel keeps the working copy and the open document; Yes and No close it
                // and show the start page.
                Assert.Equal(answer == DialogResult.Cancel, File.Exists(signedCopy));
                Assert.Equal(answer != DialogResult.Cancel, Field<Panel>(form, "plStartPage").Visible);
                // Only Yes writes the signed bytes into the file; No and Cancel leave the original
                // bytes.
                Assert.Equal(answer == DialogResult.Yes ? signedBytes : unsigned, File.ReadAllBytes(pdf));
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}

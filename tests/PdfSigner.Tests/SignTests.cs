/*
 * Drives MainForm's signing, verifying and removal methods by reflection (Call, Set and Field from
 * StartTests) on PDFs generated for each test, using the certificates, keys and seal images under
 * Data and local HTTP services. MakePdf writes a one-page PDF. ChooseSeal sets the form fields a
 * seal choice would leave and places a certificate and key in the skf folder. OpenForSigning adds
 * a timer that accepts the certificate dialog, records each message box in Shown and cancels the
 * auth-code dialog. Sign runs NewSignInfo, PDFPreSign and PDFSign in that order, from the current
 * copy to the next. The tests share Shown, the exe config file and environment variables, and they
 * restore settings in finally blocks; the xUnit collection keeps them from running in parallel
 * with other MainForm tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 8: sign with a seal and verify it, through MainForm's own methods on the stand-in servers
    /// (seal S001 of zhangsan, the USB-key stand-in's certificate, liboes and the time stamp).
    /// </summary>
    [Collection("MainForm")]
    public class SignTests
    {
        /// <summary>
        /// The test binaries' folder; every generated PDF, seal copy and skf folder is written
        /// here.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Five levels up from the binaries, then into the seal server's data folder of
        /// certificates and seal images.
        /// </summary>
        internal static readonly string Data = Path.Combine(Bin, "..", "..", "..", "..", "..", "stubs", "SealWebServer", "data");

        /// <summary>The message boxes and dialogs answered while a test ran.</summary>
        internal static readonly ArrayList Shown = new ArrayList();

        /// <summary>
        /// Writes an A4 page (595 by 842 points) with one line of text; FileMode.Create overwrites,
        /// so each test uses its own file name to avoid sharing output with another.
        /// </summary>
        internal static string MakePdf(string name)
        {
            string path = Path.Combine(Bin, name);
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                Document doc = new Document(new iTextSharp.text.Rectangle(595, 842));
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("contract to be sealed"));
                doc.Close();
            }
            return path;
        }

        /// <summary>The seal and place chosen as GetImageFromISealGUI and the page click leave them, and the USB key's certificate.</summary>
        internal static void ChooseSeal(MainForm form)
        {
            // Copies the user certificate and PEM key into Bin/skf as cert.der and key.pem; the
            // no-key test points HXSKF_DIR at an empty folder to have none found.
            Directory.CreateDirectory(Path.Combine(Bin, "skf"));
            File.Copy(Path.Combine(Data, "certs", "user-zhangsan.cer"), Path.Combine(Bin, "skf", "cert.der"), true);
            File.Copy(Path.Combine(Data, "certs", "user-zhangsan.key.pem"), Path.Combine(Bin, "skf", "key.pem"), true);
            // Sets the chosen certificate directly, so signing does not depend on a selection made
            // in the dialog.
            Set(form, "CertBySelect", new X509Certificate2(File.ReadAllBytes(Path.Combine(Data, "certs", "user-zhangsan.cer"))));
            Set(form, "m_iIsUkey", 1);
            Set(form, "m_strSealId", "S001");
            Set(form, "m_strSealName", "测试公司公章");
            Set(form, "m_strSignUser", "zhangsan");
            Set(form, "m_enumSealType", MainForm.SealType.LOCAL);
            // a copy: the signing step deletes the seal image it is given before it fetches the next one
            File.Copy(Path.Combine(Data, "seals", "S001.png"), Path.Combine(Bin, "S001.png"), true);
            // Full path to the copy, so the signing step deletes the copy and not the file under
            // Data.
            Set(form, "ImagePath", Path.GetFullPath(Path.Combine(Bin, "S001.png")));
            // iText rectangle corners in PDF points, 100..219 by 600..719, a 119-point square; the
            // drawing rectangle below is x 416, y 512, width 496, height 496 in image pixels.
            Set(form, "_rectSignArea", new iTextSharp.text.Rectangle(100, 600, 219, 719));
            Set(form, "_rectImgSignArea", new System.Drawing.Rectangle(416, 512, 496, 496));
        }

        /// <summary>The file open in a MainForm, with the seal chosen (ChooseSeal) and the certificate dialog answered.</summary>
        internal static MainForm OpenForSigning(string pdf)
        {
            // StartMainForm opens the PDF in a new form before the seal fields are set.
            MainForm form = StartMainForm(pdf);
            ChooseSeal(form);
            // The timer checks every open form on each tick; the certificate dialog is matched by
            // its title first, then any form with message text, then the auth-code dialog.
            Timer answer = AnswerForms(f =>
            {
                if (f.Text == "证书选择")
                    f.AcceptButton.PerformClick();
                else if (MessageText(f) != null)
                {
                    Shown.Add(MessageText(f));
                    // OK closes the box so the code that opened it can go on; its text stays in
                    // Shown for the assertions and failure messages.
                    f.DialogResult = DialogResult.OK;
                }
                else if (f is AuthInfoInputDlg)
                {
                    Shown.Add("AuthInfoInputDlg");
                    // Cancel ends the auth-code prompt, so a test that reaches it does not wait
                    // for input.
                    f.DialogResult = DialogResult.Cancel;
                }
            });
            // Disposing the timer with the form stops callbacks from touching forms after the test
            // closes it.
            form.Disposed += (s, e) => answer.Dispose();
            return form;
        }

        internal static int Sign(MainForm form)
        {
            // One SignInfo object is carried through both steps; PDFPreSign must return 0 before
            // PDFSign reads the current copy and writes the next.
            object info = Call(form, "NewSignInfo");
            Assert.Equal(0, (int)Call(form, "PDFPreSign", info));
            return (int)Call(form, "PDFSign", Call(form, "GetCurUseFileName"), Call(form, "GetNextUseFileName"), info);
        }

        [Fact]
        public void SignedSealVerifiesAndItsRemovalLeavesNone()
        {
            MainForm form = OpenForSigning(MakePdf("sign-verify.pdf"));
            try
            {
                Assert.Equal(0, Sign(form));
                // Shown is joined into the failure message, so a verification failure reports the
                // dialogs it raised.
                Assert.True((bool)Call(form, "VerifyPdfSignature", "", true), string.Join("|", Shown.ToArray()));
                // The current file name is read again after signing, because it now names the
                // signed copy.
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Single(r.AcroFields.GetSignatureNames());

                // With an empty name removal is asked on the current file; afterwards the current
                // copy must have no signatures.
                Call(form, "RemoveSignature", "");
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Empty(r.AcroFields.GetSignatureNames());
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>Ccert as SelectLogin saves it: the program reads it from the config file.</summary>
        internal static void SetCcert(string value)
        {
            // Writes to the exe config file, so the program reads the value on its next
            // configuration read; the Ccert key must already exist or Settings["Ccert"] is null.
            System.Configuration.Configuration c = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            c.AppSettings.Settings["Ccert"].Value = value;
            c.Save();
        }

        [Fact]
        public void RemoteSealIsSignedByTheServerAndVerifiesWithTheCloudCertificateRouteToo()
        {
            // the OES stand-in has no key for the remote seal's certificate and asks the seal server to sign
            Environment.SetEnvironmentVariable("HXOES_REMOTE_URL", "http://127.0.0.1:18080/oes/remoteSign");
            // The environment variable is set before the form starts and is left in place when the
            // test ends.
            MainForm form = OpenForSigning(MakePdf("sign-remote.pdf"));
            // a remote seal is never sent to the phone: a QR code shown fails the test instead of hanging it
            Timer noPhone = AnswerForms(f => { if (f is MakeSignatureForm) f.Close(); });
            try
            {
                // Ccert is set before signing and reset to "0" in finally, because the config file
                // is shared by later tests.
                SetCcert("1");
                // Switches to the remote seal's certificate, id, name, type and image, replacing
                // what ChooseSeal set.
                Set(form, "CertBySelect", new X509Certificate2(File.ReadAllBytes(Path.Combine(Data, "certs", "seal-S002.cer"))));
                Set(form, "m_strSealId", "S002");
                Set(form, "m_strSealName", "测试公司合同专用章");
                Set(form, "m_enumSealType", MainForm.SealType.REMOTE);
                Set(form, "ImagePath", Path.GetFullPath(Path.Combine(Data, "seals", "S002.png")));
                // Sets m_strAuthCode on the form's own AuthInfoInputDlg instance, reached through
                // Field and then Set.
                Set(Field<AuthInfoInputDlg>(form, "authInfoInputDlg"), "m_strAuthCode", "246810");
                Assert.Equal(0, Sign(form));
                Assert.True((bool)Call(form, "VerifyPdfSignature", "", true), string.Join("|", Shown.ToArray()));
            }
            finally
            {
                SetCcert("0");
                noPhone.Dispose();
                form.Close();
            }
        }

        [Fact]
        public void CloudCertificateLoginAndQrSignatureVerify()
        {
            MainForm form = OpenForSigning(MakePdf("sign-cloud.pdf"));
            // the phone: scans each QR code ShowPicture and MakeSignatureForm show and signs with zhangsan's cloud certificate
            ArrayList scanned = new ArrayList();
            // After 60 seconds any form with a QR id is closed, so a missing scan ends the test
            // instead of hanging it.
            DateTime giveUp = DateTime.Now.AddSeconds(60);
            Timer phone = AnswerForms(f =>
            {
                // Forms without m_strQrUuid yield "" and are ignored; only forms with a non-empty
                // id count as QR dialogs.
                FieldInfo uuid = f.GetType().GetField("m_strQrUuid", BindingFlags.Instance | BindingFlags.NonPublic);
                string id = uuid == null ? "" : (string)uuid.GetValue(f);
                if (uuid != null && DateTime.Now > giveUp)
                    f.Close();   // a QR dialog left waiting fails the test instead of hanging it
                else if (id != "" && !scanned.Contains(id))
                {
                    scanned.Add(id);
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                        wc.UploadString("http://127.0.0.1:18080/admin/scan?uuid=" + id + "&login=zhangsan", "");
                }
            });
            try
            {
                SetCcert("1");
                // With no USB key and no certificate held, GetCertByMySelf must fetch the
                // certificate through the cloud route; its thumbprint must equal the user
                // certificate file's.
                Set(form, "m_iIsUkey", 0);
                Set(form, "CertBySelect", null);
                Call(form, "GetCertByMySelf");
                Assert.Equal(new X509Certificate2(Path.Combine(Data, "certs", "user-zhangsan.cer")).Thumbprint, Field<X509Certificate2>(form, "CertBySelect").Thumbprint);

                Assert.Equal(0, Sign(form));
                // Exactly two distinct QR ids must have been scanned across the login and the
                // signing.
                Assert.Equal(2, scanned.Count);
                Assert.True((bool)Call(form, "VerifyPdfSignature", "", true), string.Join("|", Shown.ToArray()));
            }
            finally
            {
                SetCcert("0");
                phone.Dispose();
                form.Close();
            }
        }

        [Fact]
        public void BatchSignedFilesCarryTheirOwnHash()
        {
            MainForm form = OpenForSigning(MakePdf("sign-batch-open.pdf"));
            try
            {
                foreach (string text in new[] { "first", "second" })
                {
                    string input = MakePdf("sign-batch-" + text + ".pdf"), output = input + ".signed.pdf";
                    // Appending a different comment line after the PDF makes the two inputs differ
                    // in bytes while staying readable, so their hashes differ.
                    File.AppendAllText(input, "%" + text + "\n");
                    Assert.Equal(0, form.BatchSignOneFile("", input, output));
                    using (PdfReader r = new PdfReader(output))
                    {
                        // The first signature's Reason holds a Base64 PdfFileSealStorage record.
                        string reason = r.AcroFields.GetSignatureDictionary(r.AcroFields.GetSignatureNames()[0]).GetAsString(PdfName.Reason).ToString();
                        // Its FileSHA1 must equal the hash of that batch input, not of the PDF
                        // open in the form.
                        Assert.Equal(Call(form, "GetFileHashCode", input, 0), PdfFileSealStorage.FromBase64String(reason).FileSHA1);
                    }
                }
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AnInvalidSealStopsTheNextSigningWhenAlwayssealIsZero()
        {
            MainForm form = OpenForSigning(MakePdf("sign-tampered.pdf"));
            try
            {
                Assert.Equal(0, Sign(form));
                string signed = (string)Call(form, "GetCurUseFileName");
                byte[] pdf = File.ReadAllBytes(signed);
                // Flipping one bit inside the signed range breaks the digest without making the
                // file unreadable.
                pdf[10] ^= 1;   // a byte of the header comment, inside the signed range
                File.WriteAllBytes(signed, pdf);
                Shown.Clear();

                // Signing again must stop on the invalid signature before any auth-code dialog
                // opens, as the two assertions below check.
                Call(form, "HxOcxSignPdfText");

                Assert.Contains("文档中存在无效签名，无法继续签章", Shown.ToArray());
                Assert.DoesNotContain("AuthInfoInputDlg", Shown.ToArray());
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void OnlyTheSignersCertificateDeletesASeal()
        {
            MainForm form = OpenForSigning(MakePdf("sign-delete.pdf"));
            try
            {
                Assert.Equal(0, Sign(form));
                // The form's signature list after signing; its first entry is the seal just
                // placed.
                IList signs = Field<IList>(form, "_alSignList");
                SignInfo other = (SignInfo)signs[0];
                // Swaps the entry's certificate for a different user's, so the certificate held no
                // longer matches the seal's signer.
                other.CertContent = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Data, "certs", "user-lisi.cer")));
                Set(form, "_CurSignInfo", other);
                Shown.Clear();

                // The delete menu handler must refuse with its message, and the file must still
                // hold one signature.
                Call(form, "cttmstmsiDel_Click", null, EventArgs.Empty);

                Assert.Contains("亲，没有找到对应企业的数字证书，不能删除该印章。请插入对应企业数字证书后，进行印章删除。", Shown.ToArray());
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Single(r.AcroFields.GetSignatureNames());
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ApprovedOpeningResumesSigningThroughTheAuthorisationWindow()
        {
            sendAuthorizeMsg msg = new sendAuthorizeMsg();
            // The window is given a Base64 PNG seal image before it is shown.
            msg.MPicdata = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Data, "seals", "S001.png")));
            bool resumed = false;
            msg.MessageEvent += () => resumed = true;
            // Show and DoEvents create the window and its handle before another thread reports the
            // result.
            msg.Show();
            Application.DoEvents();

            // The result is reported from a separate thread, joined before the wait below.
            System.Threading.Thread poller = new System.Threading.Thread(() => MainForm.openResultSuccess("1"));
            poller.Start();
            poller.Join();
            // Pumps messages for up to 50 × 100 ms = 5 seconds, so an event delivered through the
            // UI thread can run and the window can close.
            for (int i = 0; i < 50 && !resumed; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(resumed);
            Assert.True(msg.IsDisposed);
        }

        /// <summary>The certificate with its (exportable) private key, as a PKCS#12 file opens.</summary>
        private static X509Certificate2 WithKey(Org.BouncyCastle.X509.X509Certificate cert, AsymmetricKeyParameter key)
        {
            // Builds an in-memory PKCS#12 store holding the key and its certificate under the
            // alias "key".
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(cert) });
            MemoryStream pfx = new MemoryStream();
            store.Save(pfx, "pwd".ToCharArray(), new SecureRandom());
            // Exportable lets the private key be read back out of the loaded certificate, which
            // GetAkp needs.
            return new X509Certificate2(pfx.ToArray(), "pwd", X509KeyStorageFlags.Exportable);
        }

        /// <summary>GetAkp turns the exportable RSA key of a certificate (the time-stamp stand-in's) into the same key.</summary>
        [Fact]
        public void RsaKeyOfACertificateConvertsToTheSameKey()
        {
            // Reads the private key from the PEM file; the cast holds only if the PEM yields RSA
            // CRT parameters.
            RsaPrivateCrtKeyParameters key = (RsaPrivateCrtKeyParameters)new PemReader(new StreamReader(Path.Combine(Data, "certs", "tsa.key.pem"))).ReadObject();
            X509Certificate2 cert = WithKey(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Data, "certs", "tsa.cer"))), key);
            MainForm form = StartMainForm();
            try
            {
                // BouncyCastle key parameters compare by value, so equality means every key
                // component came back unchanged.
                Assert.Equal(key, Call(form, "GetAkp", cert));
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>FDSealProcessText draws the whole seal name over its lines: names that differ in the last digit differ.</summary>
        [Fact]
        public void SealNameTextDrawsItsLastCharacter()
        {
            // A 100 × 300 white PNG serves as the input for both drawings.
            string blank = Path.Combine(Bin, "seal-text.png");
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(100, 300))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                    g.Clear(System.Drawing.Color.White);
                b.Save(blank, System.Drawing.Imaging.ImageFormat.Png);
            }
            MainForm form = StartMainForm();
            try
            {
                // Each name is drawn into its own output file, the blank path plus the name plus
                // ".png".
                byte[][] drawn = new[] { "1234567", "1234568" }.Select(name =>
                {
                    Call(form, "FDSealProcessText", blank, blank + name + ".png", name);
                    return File.ReadAllBytes(blank + name + ".png");
                }).ToArray();
                // xUnit compares the arrays element by element, so any byte difference from the
                // last character passes.
                Assert.NotEqual(drawn[0], drawn[1]);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ASealIsRemovedBesideAStampWithAShortName()
        {
            string pdf = MakePdf("sign-short-stamp.pdf");
            // Reading the bytes first leaves the file free, so the stamper can recreate the same
            // path.
            using (PdfReader r = new PdfReader(File.ReadAllBytes(pdf)))
            using (PdfStamper s = new PdfStamper(r, new FileStream(pdf, FileMode.Create)))
            {
                PdfAnnotation stamp = new PdfAnnotation(s.Writer, new iTextSharp.text.Rectangle(300, 100, 400, 200));
                stamp.Put(PdfName.Subtype, PdfName.Stamp);
                // A stamp annotation with a short T name sits on page 1 while the seal is signed
                // and then removed.
                stamp.Put(PdfName.T, new PdfString("MPa1bb@633114"));
                s.AddAnnotation(stamp, 1);
            }
            MainForm form = OpenForSigning(pdf);
            try
            {
                Assert.Equal(0, Sign(form));
                Call(form, "RemoveSignature", "");
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Empty(r.AcroFields.GetSignatureNames());
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>A time-stamp server naming no TSA (RFC 3161 leaves the name out at will), with the stand-in TSA's key; returns its url.</summary>
        private static string StartNamelessTsa(out System.Net.HttpListener listener)
        {
            // Builds a TSA that signs with SHA-256 under the key and certificate from Data,
            // without setting a TSA name, so its tokens carry no TSA field.
            object key;
            using (StreamReader pem = File.OpenText(Path.Combine(Data, "certs", "tsa.key.pem")))
                key = new Org.BouncyCastle.OpenSsl.PemReader(pem).ReadObject();
            Org.BouncyCastle.Tsp.TimeStampTokenGenerator tg = new Org.BouncyCastle.Tsp.TimeStampTokenGenerator((Org.BouncyCastle.Crypto.AsymmetricKeyParameter)key,
                new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(Data, "certs", "tsa.cer"))), "2.16.840.1.101.3.4.2.1", "1.3.6.1.4.1.0.3161.1");
            // SM3 (the OES module's imprint), SHA-256, SHA-1
            Org.BouncyCastle.Tsp.TimeStampResponseGenerator rg = new Org.BouncyCastle.Tsp.TimeStampResponseGenerator(tg, new[] { "1.2.156.10197.1.401", "2.16.840.1.101.3.4.2.1", "1.3.14.3.2.26" });
            // FreePort from DialogsTests gives a port for the prefix; the URL ends in '/' as
            // HttpListener requires.
            string url = "http://127.0.0.1:" + DialogsTests.FreePort() + "/";
            System.Net.HttpListener l = listener = new System.Net.HttpListener();
            l.Prefixes.Add(url);
            l.Start();
            // Answers requests one at a time until the listener is stopped; GetContext then throws
            // and the catch ends the loop.
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        System.Net.HttpListenerContext c = l.GetContext();
                        MemoryStream req = new MemoryStream();
                        c.Request.InputStream.CopyTo(req);
                        // The serial number comes from DateTime.Now.Ticks, so each token gets a
                        // distinct, increasing serial.
                        byte[] reply = rg.Generate(new Org.BouncyCastle.Tsp.TimeStampRequest(req.ToArray()), Org.BouncyCastle.Math.BigInteger.ValueOf(DateTime.Now.Ticks), DateTime.UtcNow).GetEncoded();
                        c.Response.OutputStream.Write(reply, 0, reply.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }   // stopped
            }) { IsBackground = true }.Start();
            return url;
        }

        [Fact]
        public void ASealTimeStampedByATsaNamingNoOneVerifies()
        {
            // Saves the configured TSA URL so that finally can restore it after the test points it
            // at the nameless TSA.
            string tsa = System.Configuration.ConfigurationManager.AppSettings["tsa"];
            System.Net.HttpListener nameless;
            PrintTests.SetAppSetting("tsa", StartNamelessTsa(out nameless));
            MainForm form = OpenForSigning(MakePdf("sign-nameless-tsa.pdf"));
            try
            {
                Shown.Clear();
                Assert.Equal(0, Sign(form));
                Assert.True((bool)Call(form, "VerifyPdfSignature", "", true), string.Join("|", Shown.ToArray()));
            }
            finally
            {
                PrintTests.SetAppSetting("tsa", tsa);
                nameless.Stop();
                form.Close();
            }
        }

        [Fact]
        public void NoUsbKeyListsNoCertificateInsteadOfFailing()
        {
            MainForm form = OpenForSigning(MakePdf("sign-no-key.pdf"));
            // An empty folder named by HXSKF_DIR means no USB-key certificate is found; the
            // variable is cleared in finally.
            Directory.CreateDirectory(Path.Combine(Bin, "skf-none"));
            Environment.SetEnvironmentVariable("HXSKF_DIR", Path.Combine(Bin, "skf-none"));
            try
            {
                Shown.Clear();
                // With no key found, CertBySelect set by ChooseSeal must end up null, and the
                // prompt offering the default test certificate must have been shown.
                Call(form, "GetCertByMySelf", (X509Certificate2)null);
                Assert.Null(Field<X509Certificate2>(form, "CertBySelect"));
                Assert.Contains("没有选中证书，是否使用默认测试证书？", Shown.ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HXSKF_DIR", null);
                form.Close();
            }
        }

        [Fact]
        public void ImagesDifferingOnlyAtTheRightOfTheirRowsDiffer()
        {
            // b is cloned from a before either is painted, and both are cleared to white on their
            // own, so they differ only where SetPixel writes.
            System.Drawing.Bitmap a = new System.Drawing.Bitmap(8, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb), b = (System.Drawing.Bitmap)a.Clone();
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(a))
                g.Clear(System.Drawing.Color.White);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                g.Clear(System.Drawing.Color.White);
            // Pixel (7, 0) is the last column of the first row, so CompareImage must examine each
            // row to its end to return false.
            b.SetPixel(7, 0, System.Drawing.Color.Red);
            MainForm form = StartMainForm();
            try
            {
                Assert.False((bool)Call(form, "CompareImage", a, b));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void SelfCheckPassesWithTheShippedKnownAnswers()
        {
            MainForm form = StartMainForm();
            try
            {
                // Runs the form's self-check and requires it to pass.
                Assert.True((bool)Call(form, "SystemSelfCheck"));
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>Answers the certificate choice with cancel and the offer of the test certificate with no.</summary>
        internal static Timer DeclineCertificates()
        {
            // The caller must dispose the returned timer; the tests use it in a using block around
            // the whole run.
            return AnswerForms(f =>
            {
                if (f.Text == "证书选择")
                    f.CancelButton.PerformClick();
                else if (MessageText(f) != null)
                    f.DialogResult = DialogResult.No;
            });
        }

        [Fact]
        public void UnreadableSealImageStopsTheSigningAndKeepsTheOpenCopy()
        {
            MainForm form = OpenForSigning(MakePdf("sign-noimage.pdf"));
            try
            {
                // A seal image path that does not exist must stop the signing and leave the
                // current copy with no signature.
                Set(form, "ImagePath", Path.Combine(Bin, "no-such-seal.png"));
                Call(form, "SignToPdfWithLogBit");
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Empty(r.AcroFields.GetSignatureNames());
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void CancelledCertificateChoiceLeavesTheNextCopyFree()
        {
            using (DeclineCertificates())
            {
                // StartMainForm is used instead of OpenForSigning, so only the declining timer
                // answers dialogs.
                MainForm form = StartMainForm(MakePdf("sign-cancel.pdf"));
                ChooseSeal(form);
                try
                {
                    string cur = (string)Call(form, "GetCurUseFileName"), next = (string)Call(form, "GetNextUseFileName");
                    // With the certificate choice cancelled PDFSign returns -1.
                    Assert.Equal(-1, (int)Call(form, "PDFSign", cur, next, Call(form, "NewSignInfo")));
                    // An exclusive open of the next copy succeeds only if no handle is still held
                    // on it; it is disposed at once.
                    new FileStream(next, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                }
                finally
                {
                    form.Close();
                }
            }
        }

        [Fact]
        public void RsaCertificateSignsWithSha256AndTheSealVerifiesAfterAReopen()
        {
            // A fresh 2048-bit RSA key pair and a self-made SHA256WITHRSA certificate, packed with
            // its key by WithKey.
            RsaKeyPairGenerator kpg = new RsaKeyPairGenerator();
            kpg.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();
            X509Certificate2 cert = WithKey(PdfLayerTests.MakeCert(kp, "zhangsan", "SHA256WITHRSA"), kp.Private);

            MainForm form = OpenForSigning(MakePdf("sign-rsa.pdf"));
            try
            {
                // the cloud-certificate route signs with the certificate held: here an RSA one with its key
                SetCcert("1");
                Set(form, "CertBySelect", cert);
                // CertContent carries the certificate's DER bytes in Base64, so the signature
                // record matches the RSA certificate held.
                SignInfo info = (SignInfo)Call(form, "NewSignInfo");
                info.CertContent = Convert.ToBase64String(cert.RawData);
                // PDFSign is called without PDFPreSign here.
                Assert.Equal(0, (int)Call(form, "PDFSign", Call(form, "GetCurUseFileName"), Call(form, "GetNextUseFileName"), info));

                // Rebuilding the signature list from the signed file checks that the seal still
                // verifies after the file is read again.
                Call(form, "InitPdfSignList", Call(form, "GetCurUseFileName"));
                Assert.True(((SignInfo)Field<IList>(form, "_alSignList")[0]).VerifiedResult);
                Assert.True((bool)Call(form, "VerifyPdfSignature", info.SignName, true));
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Equal("SHA256", r.AcroFields.VerifySignature(info.SignName).GetHashAlgorithm());
            }
            finally
            {
                SetCcert("0");
                form.Close();
            }
        }
    }
}

/*
 * Tests the login form against a local SSO server, MainForm's message-server login and message
 * display, and batch signing through BatchSignSealForm. The message test starts the server through
 * a script with two accounts, logs in through MainForm, sends a message as the other account over
 * a raw XMPP stream, and follows it into MessageQueueManager and a MsgDisplayer. The batch test
 * gives MainForm the state of a finished single seal, signs two generated PDFs, and checks each
 * output's signature hash and server verification. PumpUntil keeps form messages flowing while a
 * test waits for asynchronous results.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using agsXMPP;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 12: the SSO login against the stand-in seal web server (127.0.0.1:18080, users in
    /// stubs/SealWebServer/data/users.json) and the message server login that follows it, against
    /// Debian's prosody on 127.0.0.1 (msgsvr/msgsvrport of the program's config).
    /// MainForm tests and the other message queue tests (one queue per process) run one at a time.
    /// </summary>
    [Collection("MainForm")]
    public class LoginTests
    {
        /// <summary>
        /// Five levels up from the test binaries' folder; the stubs folder with certificates, seal
        /// images and the server script is found under it.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        private static LLLoginForm LoginForm(string user, string password)
        {
            LLLoginForm login = new LLLoginForm();
            // The user name and password are written into the form's private text boxes, so Login
            // runs without any typing.
            StartTests.Field<TextBox>(login, "txtUserName").Text = user;
            StartTests.Field<TextBox>(login, "txtUserPwd").Text = password;
            return login;
        }

        [Fact]
        public void SsoServerAcceptsTheRightPasswordOnly()
        {
            using (LLLoginForm refused = LoginForm("zhangsan", "zs654321"))
            {
                // A wrong password returns -3, leaves LoginParamOut null and puts the server's
                // description in the tip label.
                Assert.Equal(-3, refused.Login());
                Assert.Null(refused.LoginParamOut);
                Assert.Equal("wrong password", StartTests.Field<Label>(refused, "lbTipMsg").Text);
            }

            using (LLLoginForm accepted = LoginForm("zhangsan", "zs123456"))
            {
                Assert.Equal(0, accepted.Login());
                Assert.Equal("U1001", accepted.LoginParamOut.m_strUserId);
                Assert.Equal("zhangsan", accepted.LoginParamOut.m_strUserName);
                Assert.Equal("zs-push-1", accepted.LoginParamOut.m_strPushCheckCode);
                Assert.NotEmpty(accepted.LoginParamOut.m_strToken);
            }
        }

        /// <summary>
        /// After the SSO login, MainForm logs in to the message server with the user name and push
        /// check code of the SSO reply (LLUserLogin → LoginMsgServer); a message sent to that user
        /// goes through the form's xmppCon_OnMessage into MessageQueueManager, and the message
        /// timer shows it in a MsgDisplayer and marks it read.
        /// </summary>
        [Fact]
        public void MessageSentToTheLoggedInUserIsQueuedAndShown()
        {
            // A new data folder for each run keeps the server state of one run apart from
            // another's.
            string data = Path.Combine(Path.GetTempPath(), "pdfsigner-prosody-" + Guid.NewGuid().ToString("N"));
            int port = int.Parse(ConfigurationManager.AppSettings["msgsvrport"]);
            // Each extra argument is user:password; the passwords equal the push check codes,
            // which MainForm uses to log in.
            Prosody("start \"" + data + "\" " + port + " zhangsan:zs-push-1 lisi:ls-push-1");
            MainForm form = null;
            try
            {
                LLLoginForm login = LoginForm("zhangsan", "zs123456");
                Assert.Equal(0, login.Login());

                form = StartTests.StartMainForm();
                System.Windows.Forms.Timer timer = StartTests.Field<System.Windows.Forms.Timer>(form, "timerMsgProcess");
                // With the timer off, the message stays unread in the queue until the test calls
                // the tick itself, so the queue check below cannot be beaten by the form.
                timer.Enabled = false;
                ManualResetEvent loggedIn = new ManualResetEvent(false);
                // The handler is attached before LoginMsgServer is called, so a quick login event
                // is not missed.
                StartTests.Field<XmppClientConnection>(form, "m_XmppCon").OnLogin += s => loggedIn.Set();
                Call(form, "LoginMsgServer", login.LoginParamOut.m_strUserName, login.LoginParamOut.m_strPushCheckCode);
                // Waits up to about 15 s while pumping form messages.
                Assert.True(PumpUntil(() => loggedIn.WaitOne(0)), "no login to the message server");

                string body = "待签章文件 " + Guid.NewGuid().ToString("N");
                // The address uses the message server domain from the config and the resource the
                // form logs in with.
                SendMessage(port, "lisi", "ls-push-1", "zhangsan@" + ConfigurationManager.AppSettings["msgsvr"] + "/pdfsigner", body);
                MessageQueueManager queue = new MessageQueueManager();
                Assert.True(PumpUntil(() => queue.PopupMsg() == 1), "the message did not reach the queue");
                Assert.Equal(body, queue.MsgBody);

                Call(form, "timerMsgProcess_Tick", timer, EventArgs.Empty);
                MsgDisplayer shown = Application.OpenForms.OfType<MsgDisplayer>().Single();
                Assert.Equal(body, StartTests.Field<TextBox>(shown, "txtMsgBody").Text);
                shown.Close();
                // Closing the displayer has marked the message read, so a fresh reader finds
                // nothing unread.
                Assert.Equal(0, new MessageQueueManager().PopupMsg());
            }
            finally
            {
                if (form != null)
                    form.Dispose();
                // The server is stopped even when an assertion failed.
                Prosody("stop \"" + data + "\"");
            }
        }

        /// <summary>
        /// Batch signing from BatchSignSealForm: the seal and place of the last single seal (the
        /// state the seal choice and the click on the page leave in MainForm: zhangsan's
        /// certificate, local seal S001, a place on page 1) go onto two PDFs, each through
        /// BatchSignOneFile → PDFPreSign → PDFSign; both outputs carry one seal signature whose
        /// SM3 hash matches the file and which the seal server verifies.
        /// Needs the single-seal signing path (PDFSign) working.
        /// </summary>
        [Fact]
        public void BatchSignGivesTwoSignedPdfsThatVerify()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string certs = Path.Combine(Root, "stubs", "SealWebServer", "data", "certs");
            Directory.CreateDirectory(Path.Combine(bin, "skf"));
            // Copies overwrite earlier runs' files under the fixed names cert.der and key.pem in
            // the skf folder next to the binaries.
            File.Copy(Path.Combine(certs, "user-zhangsan.cer"), Path.Combine(bin, "skf", "cert.der"), true);
            File.Copy(Path.Combine(certs, "user-zhangsan.key.pem"), Path.Combine(bin, "skf", "key.pem"), true);
            string dir = Path.Combine(Path.GetTempPath(), "pdfsigner-batch-" + Guid.NewGuid().ToString("N"));
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            string[] inputs = { Path.Combine(dir, "a.pdf"), Path.Combine(dir, "b.pdf") };
            foreach (string f in inputs)
            {
                // Each input is a one-page PDF with a paragraph naming it, written by iTextSharp.
                Document doc = new Document();
                PdfWriter.GetInstance(doc, new FileStream(f, FileMode.Create));
                doc.Open();
                doc.Add(new Paragraph("batch " + Path.GetFileName(f)));
                doc.Close();
            }

            MainForm form = StartTests.StartMainForm(inputs[0]);
            BatchSignSealForm batch = null;
            try
            {
                string seal = Path.Combine(dir, "seal.png");
                File.Copy(Path.Combine(Root, "stubs", "SealWebServer", "data", "seals", "S001.png"), seal);
                Set(form, "CertBySelect", new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(certs, "user-zhangsan.cer")));
                Set(form, "ImagePath", seal);
                Set(form, "m_strSealId", "S001");
                Set(form, "m_strSealName", "测试公司公章");
                Set(form, "m_strSignUser", "张三");
                Set(form, "m_enumSealType", MainForm.SealType.LOCAL);
                Set(form, "m_enSealSignType", MainForm.SealSignType.SEAL);
                Set(form, "_iCurPdfPageNo", 1);
                // iTextSharp's Rectangle takes two corners (100,500)-(200,600), i.e. 100 by 100
                // points, while the drawing Rectangle takes a corner and a size, 417 by 417
                // pixels.
                Set(form, "_rectSignArea", new iTextSharp.text.Rectangle(100, 500, 200, 600));
                Set(form, "_rectImgSignArea", new System.Drawing.Rectangle(417, 1000, 417, 417));

                // Each PDFSign asks for the USB key's certificate (证书选择): the answer is OK. A message
                // box on the way is noted and closed, so that the test fails instead of waiting.
                List<string> boxes = new List<string>();
                System.Windows.Forms.Timer answer = AnswerForms(f =>
                {
                    if (f.Text == "证书选择")
                        f.Controls.OfType<Button>().First(b => b.Text == "确定").PerformClick();
                    else if (MessageText(f) != null)
                    {
                        boxes.Add(f.Text);
                        f.Close();
                    }
                });

                batch = new BatchSignSealForm();
                batch.StrServiceAddr = ConfigurationManager.AppSettings["SealSvr"];
                batch.Show();
                ListBox files = StartTests.Field<ListBox>(batch, "lbFiles");
                files.Items.AddRange(inputs);
                StartTests.Field<TextBox>(batch, "txtOutputDir").Text = outDir;
                // The click runs the whole batch before returning, so the timer can be stopped and
                // results read right after.
                StartTests.Field<Button>(batch, "btnSign").PerformClick();
                answer.Stop();
                Assert.Empty(boxes);
                // The tip must report two files signed and none failed.
                Assert.Equal("批量签章完成：成功 2 个，失败 0 个", StartTests.Field<Label>(batch, "lbTipMsg").Text);

                foreach (string f in inputs)
                {
                    // Each output is named after its input with "_signed", e.g. a.pdf becomes
                    // out/a_signed.pdf.
                    PdfReader reader = new PdfReader(Path.Combine(outDir, Path.GetFileNameWithoutExtension(f) + "_signed.pdf"));
                    AcroFields af = reader.AcroFields;
                    // Single fails the test unless the file has exactly one signature.
                    string name = af.GetSignatureNames(0).Single();
                    Assert.True(af.IsOesSignature(name, 0));
                    // Recomputes the SM3 hash through MainForm's own method and compares it with
                    // the hash stored in the signature.
                    string hash = (string)Call(form, "ComputerVerifyHashSm3", reader, af.GetSignatureDictionary(name, 0));
                    Assert.Equal(af.GetOesHash(name), hash);
                    Assert.True(MainForm.VerifySeSealFile(ConfigurationManager.AppSettings["SealSvr"] + "/apiV2/verifySesSignature", "<SES_APP_ID>",
                        DateTime.Now.ToString("yyyyMMddHHmmss"), "<SES_APP_SECRET>", name, af.GetSesSignature(name)));
                    reader.Close();
                }
            }
            finally
            {
                if (batch != null)
                    batch.Dispose();
                form.Dispose();
            }
        }

        private static bool PumpUntil(Func<bool> done)
        {
            // 300 rounds of 50 ms allow about 15 s; Application.DoEvents lets the form handle its
            // queued events while waiting.
            for (int i = 0; i < 300; i++)
            {
                if (done())
                    return true;
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return false;
        }

        private static void Prosody(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "stubs", "agsXMPP", "prosody.sh") + "\" " + args) { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                // A non-zero exit code from the script fails the test at once.
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>Logs in as another user over plain XMPP (SASL PLAIN, bind) and sends one chat message.</summary>
        private static void SendMessage(int port, string user, string password, string to, string body)
        {
            string header = "<?xml version='1.0'?><stream:stream to='" + ConfigurationManager.AppSettings["msgsvr"]
                + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>";
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream s = client.GetStream();
                // Each step sends and then waits for the marker of the server's answer before
                // going on.
                Exchange(s, header, "</stream:features>");
                Exchange(s, "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>"
                    + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + password)) + "</auth>", "<success");
                // After SASL success the stream is opened again and the features read again before
                // binding a resource.
                Exchange(s, header, "</stream:features>");
                Exchange(s, "<iq type='set' id='b1'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></iq>", "</iq>");
                // The ping goes after the message in the same stream, so its reply (id 'p1')
                // arriving shows that the server has already taken the message.
                Exchange(s, "<message to='" + to + "' type='chat'><body>" + System.Security.SecurityElement.Escape(body) + "</body></message>"
                    + "<iq type='get' id='p1'><ping xmlns='urn:xmpp:ping'/></iq>", "id='p1'");
                // The closing tag is sent without waiting for any answer.
                Exchange(s, "</stream:stream>", null);
            }
        }

        private static void Exchange(NetworkStream s, string send, string until)
        {
            byte[] b = Encoding.UTF8.GetBytes(send);
            s.Write(b, 0, b.Length);
            if (until == null)
                return;
            StringBuilder got = new StringBuilder();
            byte[] buf = new byte[4096];
            // Reads keep being added to the text until the marker appears anywhere in it, which
            // covers a marker split across two reads.
            while (got.ToString().IndexOf(until, StringComparison.Ordinal) < 0)
            {
                int n = s.Read(buf, 0, buf.Length);
                // A read of 0 bytes means the server closed the stream; the failure message
                // carries everything received until then.
                Assert.True(n > 0, "message server closed the stream: " + got);
                got.Append(Encoding.UTF8.GetString(buf, 0, n));
            }
        }
    }
}

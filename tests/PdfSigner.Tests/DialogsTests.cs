/*
 * Tests dialogs and helper classes of the signing program one at a time: key-setting checks and
 * the SSO login under changed configuration, the shared message queue, the SNTP client against a
 * loopback UDP responder, resource loading, and several forms driven by filling their controls and
 * clicking their buttons. Checks that depend on configuration go through WithConfig, which saves a
 * changed copy of the config file and runs a MarshalByRefObject in a new application domain that
 * reads it. Network checks start a local responder before the code under test calls out, so the
 * request finds a listener, and then assert on what the responder received. Form tests answer
 * message boxes from a timer, so a box records its text instead of blocking the test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfSigner;
using SealServer;
using Xunit;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Being in the MainForm collection means xUnit runs these tests one after another with the
    /// other tests of that collection, never in parallel with them.
    /// </summary>
    [Collection("MainForm")]
    public class DialogsTests
    {
        // Runs in an application domain of its own, whose config file is a copy of this
        // assembly's App.config (the shipped key settings) with the given keys changed.
        public class ConfiguredDomain : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the new domain, so the check reads the changed config file rather than
            /// the test domain's own one.
            /// </summary>
            public bool SettingsValidate()
            {
                return HxAppKeySettings.SettingsValidate();
            }

            /// <summary>
            /// Returns the return code of LLLoginForm.Login and the request the responder received
            /// as "path?body" (null if none came within 10 s), followed by the user id, push check
            /// code and token when the form produced LoginParamOut; so a refused login gives two
            /// elements and an accepted one gives five.
            /// </summary>
            public string[] Login(string result, string listenPrefix)
            {
                using (HttpListener listener = new HttpListener())
                {
                    listener.Prefixes.Add(listenPrefix);
                    // The listener must be started before Login runs, or the form's request would
                    // find no server on the port.
                    listener.Start();
                    LLLoginForm login = new LLLoginForm();
                    // The responder task starts before Login because Login does not return until
                    // the reply arrives, and it serves exactly one request.
                    Task<string> request = SsoResponder(listener, result);
                    int ret = login.Login();
                    // A bounded wait keeps the test from hanging if the form never sent a request;
                    // seen stays null in that case.
                    string seen = request.Wait(10000) ? request.Result : null;
                    if (login.LoginParamOut == null)
                        return new string[] { ret.ToString(), seen };
                    return new string[] { ret.ToString(), seen, login.LoginParamOut.m_strUserId, login.LoginParamOut.m_strPushCheckCode, login.LoginParamOut.m_strToken };
                }
            }
        }

        /// <summary>run on a TDomain made in an application domain of its own, whose config is a copy of this
        /// one with the given keys changed (a null value removes the key).</summary>
        internal static T WithConfig<TDomain, T>(string[,] changes, Func<TDomain, T> run) where TDomain : MarshalByRefObject
        {
            // A unique file name under the temp folder lets concurrent or repeated runs each get
            // their own config copy.
            string strConfig = Path.Combine(Path.GetTempPath(), "dialogs-" + Guid.NewGuid().ToString("N") + ".config");
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, strConfig);
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = strConfig;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // Each row of changes is {key, value}; removing first lets a row replace a key and,
            // with a null value, drop it altogether.
            for (int i = 0; i < changes.GetLength(0); i++)
            {
                config.AppSettings.Settings.Remove(changes[i, 0]);
                if (changes[i, 1] != null)
                    config.AppSettings.Settings.Add(changes[i, 0], changes[i, 1]);
            }
            config.Save();

            // The same application base lets the new domain load this assembly and the program's
            // assemblies; only the config file differs.
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = strConfig;
            AppDomain domain = AppDomain.CreateDomain("dialogs-config", null, setup);
            try
            {
                // The result is a proxy, so calls on it run inside the new domain, and its results
                // (a bool or string array) are passed back by value.
                TDomain cd = (TDomain)domain.CreateInstanceAndUnwrap(typeof(TDomain).Assembly.FullName, typeof(TDomain).FullName);
                return run(cd);
            }
            finally
            {
                // The domain is unloaded and the config copy deleted even when run throws, so no
                // domain or temp file is left behind.
                AppDomain.Unload(domain);
                File.Delete(strConfig);
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes, so for example B64("A1B2") is "QTFCMg==" and non-ASCII text
        /// becomes multi-byte before encoding.
        /// </summary>
        private static string B64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        [Fact]
        public void AppKeySettingsAcceptShippedValuesAndRefuseAChangedOne()
        {
            // The test domain's own config has to pass; the next two checks change one key each, a
            // new server address and a removed AuthPrint, and each must fail.
            Assert.True(HxAppKeySettings.SettingsValidate());
            Assert.False(WithConfig(new string[,] { { "sealAuthorize_server", "http://127.0.0.1:9999" } }, (ConfiguredDomain d) => d.SettingsValidate()));
            Assert.False(WithConfig(new string[,] { { "AuthPrint", null } }, (ConfiguredDomain d) => d.SettingsValidate()));
        }

        [Fact]
        public void MessageQueueGivesTheOldestUnreadMessageUntilItIsMarkedRead()
        {
            // Separate instances are used for pushing and reading because every
            // MessageQueueManager sees the same queue.
            new MessageQueueManager().PushMsg("first");
            new MessageQueueManager().PushMsg("second");

            MessageQueueManager mng = new MessageQueueManager();
            // PopupMsg returns 1 and loads MsgBody and ID for the oldest unread message, and 0
            // when none is unread.
            Assert.Equal(1, mng.PopupMsg());
            Assert.Equal("first", mng.MsgBody);
            string firstId = mng.ID;

            // Not yet marked read: the same message comes again.
            MessageQueueManager again = new MessageQueueManager();
            Assert.Equal(1, again.PopupMsg());
            Assert.Equal(firstId, again.ID);

            // Marking read through one instance is seen by the other, which then moves on to the
            // second message.
            again.SetMsgStatus(MessageQueueManager.MsgStatus.Read, firstId);
            Assert.Equal(1, mng.PopupMsg());
            Assert.Equal("second", mng.MsgBody);
            mng.SetMsgStatus(MessageQueueManager.MsgStatus.Read, mng.ID);
            Assert.Equal(0, mng.PopupMsg());
        }

        /// <summary>
        /// Answers one UDP request with a 48-byte SNTP reply whose receive and transmit timestamps
        /// are both receiveUtc, and returns the request bytes for the test to inspect.
        /// </summary>
        private static Task<byte[]> SntpResponder(UdpClient server, byte mode, DateTime receiveUtc)
        {
            return Task.Run(() =>
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = server.Receive(ref client);
                byte[] reply = new byte[48];
                // Mode sits in the low three bits; 4 is the SNTP server mode, and the other test
                // passes 3 to send a reply that is not from a server.
                reply[0] = (byte)(0x20 | mode);   // VN 4
                // NTP time counts from 1900-01-01 UTC: the whole seconds are one 32-bit field and
                // the part of a second is a 32-bit binary fraction.
                TimeSpan t = receiveUtc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                uint seconds = (uint)t.TotalSeconds;
                // The millisecond part scaled to 2^32 units; for 250 ms that is 0.25 × 4294967296
                // = 1073741824.
                uint fraction = (uint)((t.TotalMilliseconds % 1000) * 4294967296.0 / 1000);
                byte[] s = BitConverter.GetBytes(seconds), f = BitConverter.GetBytes(fraction);
                // BitConverter gives the host byte order, so each field is reversed to put its
                // most significant byte first as NTP sends it.
                Array.Reverse(s); Array.Reverse(f);
                // Offset 32 holds the receive timestamp and offset 40 the transmit timestamp, each
                // as 4 bytes of seconds followed by 4 bytes of fraction.
                Array.Copy(s, 0, reply, 32, 4); Array.Copy(f, 0, reply, 36, 4);
                Array.Copy(s, 0, reply, 40, 4); Array.Copy(f, 0, reply, 44, 4);
                server.Send(reply, reply.Length, client);
                return request;
            });
        }

        [Fact]
        public void SntpClientReadsTheServersReceiveTimestamp()
        {
            // The 250 ms part makes the test cover the fraction field and not only the whole
            // seconds.
            DateTime when = new DateTime(2021, 3, 4, 5, 6, 7, 250, DateTimeKind.Utc);
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Binding to port 0 lets the system choose a free port, which is read back and
                // given to the client.
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                Task<byte[]> responder = SntpResponder(server, 4, when);

                SNTPTimeClient stc = new SNTPTimeClient("127.0.0.1", port.ToString());
                stc.Connect();

                byte[] request = responder.Result;
                Assert.Equal(48, request.Length);
                Assert.Equal(0x1B, request[0]);
                // The client's time is compared in UTC with a tolerance under 1 ms, which allows
                // for rounding of the fraction.
                Assert.True(Math.Abs((stc.ReceiveTimestamp.ToUniversalTime() - when).TotalMilliseconds) < 1);
            }
        }

        [Fact]
        public void SntpClientRefusesAReplyThatIsNotFromAServer()
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                // Mode 3 marks the reply as coming from a client, which Connect must reject by
                // throwing.
                Task<byte[]> responder = SntpResponder(server, 3, DateTime.UtcNow);
                SNTPTimeClient stc = new SNTPTimeClient("127.0.0.1", port.ToString());
                Assert.ThrowsAny<Exception>(() => stc.Connect());
            }
        }

        [Fact]
        public void FormResourcesAndPropertiesResourcesLoadAsImages()
        {
            // Loads the form's own resources as the designer does; both background images must
            // come back as images.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RepeatPrompt));
            Assert.IsAssignableFrom<Image>(resources.GetObject("$this.BackgroundImage"));
            Assert.IsAssignableFrom<Image>(resources.GetObject("button1.BackgroundImage"));

            // The project's resource bundle and MainForm's resources are found by base name in the
            // assembly that holds Win32.
            ResourceManager rm = new ResourceManager("PdfSigner.Properties.Resources", typeof(Win32).Assembly);
            Assert.IsType<Bitmap>(rm.GetObject("folder_open_16x16"));
            ResourceManager mainForm = new ResourceManager("PdfSigner.MainForm", typeof(Win32).Assembly);
            Assert.IsType<Icon>(mainForm.GetObject("$this.Icon"));
        }

        // The tests below create forms: they need an X display (xvfb-run).

        private static T Find<T>(Form f, string name) where T : Control
        {
            // Searches nested controls too and takes the first match; a missing name throws
            // instead of returning null.
            return (T)f.Controls.Find(name, true)[0];
        }

        [Fact]
        public void AuthInfoDialogGivesUtf8Base64OfWhatWasEntered()
        {
            AuthInfoInputDlg dlg = new AuthInfoInputDlg();
            // UserPwd is set before showing; the cancel case below checks that it stays empty.
            dlg.UserPwd = "";
            dlg.Show();
            Find<TextBox>(dlg, "txtUserName").Text = "张三";
            Find<TextBox>(dlg, "txtUserPwd").Text = "p@ss#1";
            Find<TextBox>(dlg, "txtAuthCode").Text = "A1B2";
            // The click runs the dialog's OK handler directly, so the results can be read without
            // showing it modally.
            Find<Button>(dlg, "btnOK").PerformClick();

            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            Assert.Equal("张三", dlg.UserName);
            Assert.Equal(B64("张三"), dlg.UserNameB64);
            Assert.Equal(B64("p@ss#1"), dlg.UserPwdB64);
            Assert.Equal(B64("A1B2"), dlg.AuthCodeB64);
            Assert.True(dlg.BFlag);

            // Cancelling leaves no password, which the callers take as "no authorisation".
            AuthInfoInputDlg cancelled = new AuthInfoInputDlg();
            cancelled.Show();
            // A password typed before Cancel must not reach UserPwd.
            Find<TextBox>(cancelled, "txtUserPwd").Text = "secret";
            Find<Button>(cancelled, "btnCancel").PerformClick();
            Assert.Equal("", cancelled.UserPwd);
        }

        internal static int FreePort()
        {
            // Port 0 has the system pick a free loopback port; it is released at once so an
            // HttpListener can use it next.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Serves one request with an XML SSO reply whose result is the given code (description
        /// "ok" only for "0") and fixed user fields; it returns the request path and body joined by
        /// "?".
        /// </summary>
        private static Task<string> SsoResponder(HttpListener listener, string result)
        {
            return Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath;
                string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><head><result>" + result + "</result><description>"
                    + (result == "0" ? "ok" : "密码错误") + "</description></head><body><userBasicInfo><userId>u-17</userId>"
                    + "<username>zhang@example</username><phonenum>13800000000</phonenum><pushcheckcode>pc-9</pushcheckcode>"
                    + "<recommendNo>r1</recommendNo></userBasicInfo><tgt>TGT-1</tgt><token>tok-1</token></body></root>";
                byte[] b = Encoding.UTF8.GetBytes(xml);
                ctx.Response.ContentType = "text/xml";
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
                return path + "?" + body;
            });
        }

        [Fact]
        public void LoginSendsTheSavedAccountAndTakesOnlyAnAcceptedReply()
        {
            int port = FreePort();
            // The saved account ("uli") is Base64(user)#Base64(password).
            string[,] changes = { { "ssosvr", "http://127.0.0.1:" + port }, { "uli", B64("zhang@example") + "#" + B64("p&w1") } };
            string prefix = "http://127.0.0.1:" + port + "/";

            string[] refused = WithConfig(changes, (ConfiguredDomain d) => d.Login("1", prefix));
            Assert.NotEqual("0", refused[0]);
            // The saved account is decoded and form-encoded, so "@" is sent as %40 and "p&w1" as
            // p%26w1.
            Assert.Equal("/sso/oauth2.0/doAuthentication?username=zhang%40example&password=p%26w1", refused[1]);
            // Two elements mean LoginParamOut stayed null after the server returned a non-zero
            // result.
            Assert.Equal(2, refused.Length);

            string[] accepted = WithConfig(changes, (ConfiguredDomain d) => d.Login("0", prefix));
            // The accepted login returns 0, sends the same request, and takes u-17, pc-9 and tok-1
            // from the reply.
            Assert.Equal(new[] { "0", refused[1], "u-17", "pc-9", "tok-1" }, accepted);
        }

        /// <summary>The texts of the message boxes answered (OK) while the timer runs.</summary>
        private static System.Windows.Forms.Timer AnswerMessages(ArrayList shown)
        {
            // Forms with no message text are skipped; each message box has its text recorded and
            // is closed with OK.
            return StartTests.AnswerForms(f =>
            {
                if (StartTests.MessageText(f) == null)
                    return;
                shown.Add(StartTests.MessageText(f));
                f.DialogResult = DialogResult.OK;
            });
        }

        [Fact]
        public void PrintDialogAsksForAPrinterWhenNoneIsChosen()
        {
            ArrayList shown = new ArrayList();
            HxPrintDialog dlg = new HxPrintDialog();
            dlg.MaxCopies = 5;
            dlg.PrinterName = "no such printer";
            // Disposing the timer at the end of the using block stops it from answering boxes in
            // later tests.
            using (AnswerMessages(shown))
            {
                dlg.Show();
                Find<Button>(dlg, "btnOK").PerformClick();
            }
            // Exactly one message, the request to choose a printer, is shown, and the dialog does
            // not end with OK.
            Assert.Equal(new[] { "请选择打印机" }, shown.ToArray());
            Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
            dlg.Dispose();
        }

        /// <summary>A seal server that answers the seal list (these seal elements) and each seal's
        /// thumbnail (refused for an id without one) until it is closed.</summary>
        private static HttpListener SealListServer(string seals, Dictionary<string, string> thumbs)
        {
            HttpListener listener = new HttpListener();
            // Each server gets its own free port, so tests do not depend on a fixed address.
            listener.Prefixes.Add("http://127.0.0.1:" + FreePort() + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once the listener is closed, which ends the serving loop.
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    // A query with no '/' asks for the seal list; otherwise the part after the
                    // first '/' is taken as a seal id, so a query ending in "/S1" gets S1's
                    // thumbnail and an unknown id gets retcode 1.
                    string[] query = ctx.Request.Url.Query.Split('/');
                    string body = query.Length < 2
                        ? "<retcode>0</retcode><retmsg></retmsg><show>1</show><user><userId>7</userId><userName>张三</userName><updateTime>20240101</updateTime></user><seallist>" + seals + "</seallist>"
                        : thumbs.ContainsKey(query[1]) ? "<retcode>0</retcode><retmsg></retmsg><imgB64>" + thumbs[query[1]] + "</imgB64>"
                        : "<retcode>1</retcode><retmsg></retmsg>";
                    byte[] b = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root>" + body + "</root>");
                    ctx.Response.ContentType = "text/xml";
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });
            return listener;
        }

        private static string Seal(string id, string isDefault)
        {
            // Builds one seal element with the given id and default flag, a name made from the id,
            // not remote, 120 by 120.
            return "<seal><id>" + id + "</id><name>章" + id + "</name><isDefault>" + isDefault + "</isDefault><isRemote>0</isRemote><width>120</width><height>120</height></seal>";
        }

        private static string Png(Color c)
        {
            // One pixel is set so that images in different colours encode to different Base64
            // strings, which lets a test tell which seal's image was taken.
            using (Bitmap b = new Bitmap(4, 4))
            using (MemoryStream ms = new MemoryStream())
            {
                b.SetPixel(0, 0, c);
                b.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private static SealListForm ShowSealList(HttpListener server)
        {
            SealListForm slf = new SealListForm();
            StartTests.Set(slf, "_SealService", new CSealService(server.Prefixes.Cast<string>().First().TrimEnd('/')));
            slf.CertB64 = "Y2VydA==";
            // The tests read results as soon as Show returns, so the seal list and default image
            // are already loaded by then.
            slf.Show();
            return slf;
        }

        [Fact]
        public void SealListWithNoSealsIsRefusedWithAMessage()
        {
            ArrayList shown = new ArrayList();
            using (HttpListener server = SealListServer("", new Dictionary<string, string>()))
            using (AnswerMessages(shown))
            {
                SealListForm slf = ShowSealList(server);
                // An empty list ends the form with Cancel and one message, with no way to choose a
                // seal.
                Assert.Equal(DialogResult.Cancel, slf.DialogResult);
                slf.Dispose();
            }
            Assert.Equal(new[] { "从服务器获取印章列表为空" }, shown.ToArray());
        }

        [Fact]
        public void SealListTellsASealImageItCannotGetAndTakesNoOther()
        {
            ArrayList shown = new ArrayList();
            using (HttpListener server = SealListServer(Seal("S1", "1") + Seal("S2", "0"), new Dictionary<string, string> { { "S1", Png(Color.Red) } }))
            using (AnswerMessages(shown))
            {
                SealListForm slf = ShowSealList(server);
                DataGridView grid = Find<DataGridView>(slf, "dgvSealInfo");
                // The click on row 1 (S2, which has no thumbnail) runs through the grid handler,
                // since it is called directly instead of clicked.
                StartTests.Call(slf, "dgvSealInfo_CellClick", grid, new DataGridViewCellEventArgs(0, 1));
                Assert.Equal(new[] { "从服务器获取印章图像失败" }, shown.ToArray());
                // The failed fetch leaves SealData null; it does not keep S1's image.
                Assert.Null(slf.SealData);
                slf.Dispose();
            }
        }

        [Fact]
        public void SealListTakesTheImageOfTheSealChosenWithTheKeyboard()
        {
            string red = Png(Color.Red), blue = Png(Color.Blue);
            using (HttpListener server = SealListServer(Seal("S1", "1") + Seal("S2", "0"), new Dictionary<string, string> { { "S1", red }, { "S2", blue } }))
            {
                SealListForm slf = ShowSealList(server);
                // S1 is marked as the default, so its image is taken before any choice is made.
                Assert.Equal(red, slf.SealData);
                DataGridView grid = Find<DataGridView>(slf, "dgvSealInfo");
                // Only the current cell is moved, with no cell-click event, so OK must read the
                // selection from the grid itself.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                StartTests.Call(slf, "btnOK_Click", null, EventArgs.Empty);
                Assert.Equal("S2", slf.SealId);
                Assert.Equal(blue, slf.SealData);
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfSigner;
using Xunit;

namespace PdfSigner.Tests
{
    [Collection("MainForm")]
    public class DialogsTests
    {
        // Runs in an application domain of its own, whose config file is a copy of this
        // assembly's App.config (the shipped key settings) with the given keys changed.
        public class ConfiguredDomain : MarshalByRefObject
        {
            public bool SettingsValidate()
            {
                return HxAppKeySettings.SettingsValidate();
            }

            public string[] Login(string result, string listenPrefix)
            {
                using (HttpListener listener = new HttpListener())
                {
                    listener.Prefixes.Add(listenPrefix);
                    listener.Start();
                    LLLoginForm login = new LLLoginForm();
                    Task<string> request = SsoResponder(listener, result);
                    int ret = login.Login();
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
            string strConfig = Path.Combine(Path.GetTempPath(), "dialogs-" + Guid.NewGuid().ToString("N") + ".config");
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, strConfig);
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = strConfig;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            for (int i = 0; i < changes.GetLength(0); i++)
            {
                config.AppSettings.Settings.Remove(changes[i, 0]);
                if (changes[i, 1] != null)
                    config.AppSettings.Settings.Add(changes[i, 0], changes[i, 1]);
            }
            config.Save();

            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = strConfig;
            AppDomain domain = AppDomain.CreateDomain("dialogs-config", null, setup);
            try
            {
                TDomain cd = (TDomain)domain.CreateInstanceAndUnwrap(typeof(TDomain).Assembly.FullName, typeof(TDomain).FullName);
                return run(cd);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(strConfig);
            }
        }

        private static string B64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        [Fact]
        public void AppKeySettingsAcceptShippedValuesAndRefuseAChangedOne()
        {
            Assert.True(HxAppKeySettings.SettingsValidate());
            Assert.False(WithConfig(new string[,] { { "sealAuthorize_server", "http://127.0.0.1:9999" } }, (ConfiguredDomain d) => d.SettingsValidate()));
            Assert.False(WithConfig(new string[,] { { "AuthPrint", null } }, (ConfiguredDomain d) => d.SettingsValidate()));
        }

        [Fact]
        public void MessageQueueGivesTheOldestUnreadMessageUntilItIsMarkedRead()
        {
            new MessageQueueManager().PushMsg("first");
            new MessageQueueManager().PushMsg("second");

            MessageQueueManager mng = new MessageQueueManager();
            Assert.Equal(1, mng.PopupMsg());
            Assert.Equal("first", mng.MsgBody);
            string firstId = mng.ID;

            // Not yet marked read: the same message comes again.
            MessageQueueManager again = new MessageQueueManager();
            Assert.Equal(1, again.PopupMsg());
            Assert.Equal(firstId, again.ID);

            again.SetMsgStatus(MessageQueueManager.MsgStatus.Read, firstId);
            Assert.Equal(1, mng.PopupMsg());
            Assert.Equal("second", mng.MsgBody);
            mng.SetMsgStatus(MessageQueueManager.MsgStatus.Read, mng.ID);
            Assert.Equal(0, mng.PopupMsg());
        }

        private static Task<byte[]> SntpResponder(UdpClient server, byte mode, DateTime receiveUtc)
        {
            return Task.Run(() =>
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = server.Receive(ref client);
                byte[] reply = new byte[48];
                reply[0] = (byte)(0x20 | mode);   // VN 4
                TimeSpan t = receiveUtc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                uint seconds = (uint)t.TotalSeconds;
                uint fraction = (uint)((t.TotalMilliseconds % 1000) * 4294967296.0 / 1000);
                byte[] s = BitConverter.GetBytes(seconds), f = BitConverter.GetBytes(fraction);
                Array.Reverse(s); Array.Reverse(f);
                Array.Copy(s, 0, reply, 32, 4); Array.Copy(f, 0, reply, 36, 4);
                Array.Copy(s, 0, reply, 40, 4); Array.Copy(f, 0, reply, 44, 4);
                server.Send(reply, reply.Length, client);
                return request;
            });
        }

        [Fact]
        public void SntpClientReadsTheServersReceiveTimestamp()
        {
            DateTime when = new DateTime(2021, 3, 4, 5, 6, 7, 250, DateTimeKind.Utc);
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                Task<byte[]> responder = SntpResponder(server, 4, when);

                SNTPTimeClient stc = new SNTPTimeClient("127.0.0.1", port.ToString());
                stc.Connect();

                byte[] request = responder.Result;
                Assert.Equal(48, request.Length);
                Assert.Equal(0x1B, request[0]);
                Assert.True(Math.Abs((stc.ReceiveTimestamp.ToUniversalTime() - when).TotalMilliseconds) < 1);
            }
        }

        [Fact]
        public void SntpClientRefusesAReplyThatIsNotFromAServer()
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                Task<byte[]> responder = SntpResponder(server, 3, DateTime.UtcNow);
                SNTPTimeClient stc = new SNTPTimeClient("127.0.0.1", port.ToString());
                Assert.ThrowsAny<Exception>(() => stc.Connect());
            }
        }

        [Fact]
        public void FormResourcesAndPropertiesResourcesLoadAsImages()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RepeatPrompt));
            Assert.IsAssignableFrom<Image>(resources.GetObject("$this.BackgroundImage"));
            Assert.IsAssignableFrom<Image>(resources.GetObject("button1.BackgroundImage"));

            ResourceManager rm = new ResourceManager("PdfSigner.Properties.Resources", typeof(Win32).Assembly);
            Assert.IsType<Bitmap>(rm.GetObject("folder_open_16x16"));
            ResourceManager mainForm = new ResourceManager("PdfSigner.MainForm", typeof(Win32).Assembly);
            Assert.IsType<Icon>(mainForm.GetObject("$this.Icon"));
        }

        // The tests below create forms: they need an X display (xvfb-run).

        private static T Find<T>(Form f, string name) where T : Control
        {
            return (T)f.Controls.Find(name, true)[0];
        }

        [Fact]
        public void AuthInfoDialogGivesUtf8Base64OfWhatWasEntered()
        {
            AuthInfoInputDlg dlg = new AuthInfoInputDlg();
            dlg.UserPwd = "";
            dlg.Show();
            Find<TextBox>(dlg, "txtUserName").Text = "张三";
            Find<TextBox>(dlg, "txtUserPwd").Text = "p@ss#1";
            Find<TextBox>(dlg, "txtAuthCode").Text = "A1B2";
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
            Find<TextBox>(cancelled, "txtUserPwd").Text = "secret";
            Find<Button>(cancelled, "btnCancel").PerformClick();
            Assert.Equal("", cancelled.UserPwd);
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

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
            Assert.Equal("/sso/oauth2.0/doAuthentication?username=zhang%40example&password=p%26w1", refused[1]);
            Assert.Equal(2, refused.Length);

            string[] accepted = WithConfig(changes, (ConfiguredDomain d) => d.Login("0", prefix));
            Assert.Equal(new[] { "0", refused[1], "u-17", "pc-9", "tok-1" }, accepted);
        }
    }
}

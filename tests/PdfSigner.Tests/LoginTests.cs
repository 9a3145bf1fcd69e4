using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using agsXMPP;
using Xunit;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Issue 12: the SSO login against the stand-in seal web server (127.0.0.1:18080, users in
    /// stubs/SealWebServer/data/users.json) and the message server login that follows it, against
    /// Debian's prosody on 127.0.0.1 (msgsvr/msgsvrport of the program's config).
    /// The message queue is one per process, so these run apart from the other queue tests.
    /// </summary>
    [Collection("MessageQueue")]
    public class LoginTests
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        private static LLLoginForm LoginForm(string user, string password)
        {
            LLLoginForm login = new LLLoginForm();
            StartTests.Field<TextBox>(login, "txtUserName").Text = user;
            StartTests.Field<TextBox>(login, "txtUserPwd").Text = password;
            return login;
        }

        [Fact]
        public void SsoServerAcceptsTheRightPasswordOnly()
        {
            using (LLLoginForm refused = LoginForm("zhangsan", "zs654321"))
            {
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
        /// check code of the SSO reply (LLUserLogin → LoginMsgSever); a message sent to that user
        /// goes through the form's xmppCon_OnMessage into MessageQueueManager, and the message
        /// timer shows it in a MsgDisplayer and marks it read.
        /// </summary>
        [Fact]
        public void MessageSentToTheLoggedInUserIsQueuedAndShown()
        {
            string data = Path.Combine(Path.GetTempPath(), "pdfsigner-prosody-" + Guid.NewGuid().ToString("N"));
            int port = int.Parse(ConfigurationManager.AppSettings["msgsvrport"]);
            Prosody("start \"" + data + "\" " + port + " zhangsan:zs-push-1 lisi:ls-push-1");
            MainForm form = null;
            try
            {
                LLLoginForm login = LoginForm("zhangsan", "zs123456");
                Assert.Equal(0, login.Login());

                form = StartTests.StartMainForm();
                System.Windows.Forms.Timer timer = StartTests.Field<System.Windows.Forms.Timer>(form, "timerMsgProcess");
                timer.Enabled = false;
                ManualResetEvent loggedIn = new ManualResetEvent(false);
                StartTests.Field<XmppClientConnection>(form, "m_XmppCon").OnLogin += s => loggedIn.Set();
                typeof(MainForm).GetMethod("LoginMsgSever", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { login.LoginParamOut.m_strUserName, login.LoginParamOut.m_strPushCheckCode });
                Assert.True(PumpUntil(() => loggedIn.WaitOne(0)), "no login to the message server");

                string body = "待签章文件 " + Guid.NewGuid().ToString("N");
                SendMessage(port, "lisi", "ls-push-1", "zhangsan@" + ConfigurationManager.AppSettings["msgsvr"] + "/pdfsigner", body);
                MessageQueueManager queue = new MessageQueueManager();
                Assert.True(PumpUntil(() => queue.PopupMsg() == 1), "the message did not reach the queue");
                Assert.Equal(body, queue.MsgBody);

                typeof(MainForm).GetMethod("timerMsgProcess_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { timer, EventArgs.Empty });
                MsgDisplayer shown = Application.OpenForms.OfType<MsgDisplayer>().Single();
                Assert.Equal(body, StartTests.Field<TextBox>(shown, "txtMsgBody").Text);
                shown.Close();
                Assert.Equal(0, new MessageQueueManager().PopupMsg());
            }
            finally
            {
                if (form != null)
                    form.Dispose();
                Prosody("stop \"" + data + "\"");
            }
        }

        private static bool PumpUntil(Func<bool> done)
        {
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
                Exchange(s, header, "</stream:features>");
                Exchange(s, "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>"
                    + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + password)) + "</auth>", "<success");
                Exchange(s, header, "</stream:features>");
                Exchange(s, "<iq type='set' id='b1'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></iq>", "</iq>");
                Exchange(s, "<message to='" + to + "' type='chat'><body>" + System.Security.SecurityElement.Escape(body) + "</body></message>"
                    + "<iq type='get' id='p1'><ping xmlns='urn:xmpp:ping'/></iq>", "id='p1'");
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
            while (got.ToString().IndexOf(until, StringComparison.Ordinal) < 0)
            {
                int n = s.Read(buf, 0, buf.Length);
                Assert.True(n > 0, "message server closed the stream: " + got);
                got.Append(Encoding.UTF8.GetString(buf, 0, n));
            }
        }
    }
}

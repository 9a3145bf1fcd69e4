using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfSigner.Tests
{
    /// <summary>Issue 8: the per-file application for a seal (zhangsan's cloud certificate, S001), its wait and answer.</summary>
    [Collection("MainForm")]
    public class AuthorisationTests
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "SealWebServer", "data");
        private const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static object Call(object o, string name, params object[] args)
        {
            foreach (MethodInfo m in (o as Type ?? o.GetType()).GetMethods(Any))
                if (m.Name == name && m.GetParameters().Length == args.Length)
                    return m.Invoke(o is Type ? null : o, args);
            throw new MissingMethodException(name);
        }

        [Theory]
        [InlineData("approve")]
        [InlineData("reject")]
        public void TheAnswerToTheApplicationResumesTheSigningOrRefusesIt(string answer)
        {
            ArrayList shown = (ArrayList)typeof(SignTests).GetField("Shown", Any).GetValue(null);
            shown.Clear();
            string pdf = (string)Call(typeof(SignTests), "MakePdf", "auth-" + DateTime.Now.Ticks + ".pdf");
            MainForm form = (MainForm)Call(typeof(SignTests), "OpenForSigning", pdf);
            // the dialogs of the application, answered as the user would: seal S001, signer zhangsan, apply, start signing
            ArrayList answered = new ArrayList();
            Timer user = new Timer() { Interval = 300, Enabled = true };
            user.Tick += (s, e) =>
            {
                foreach (Form f in new ArrayList(Application.OpenForms))
                {
                    string button = f is SealListForm || f is SealUserInfo ? "btnOK_Click" : f is getFileAuthorizeResult ? "btnApply_Click" : f is authorizeSuccess ? "btnSign_Click" : null;
                    if (button == null || answered.Contains(f))
                        continue;
                    answered.Add(f);
                    f.BeginInvoke((MethodInvoker)delegate { Call(f, button, null, EventArgs.Empty); });
                }
            };
            form.Disposed += (s, e) => user.Dispose();
            MethodInfo setting = typeof(PrintTests).GetMethod("SetAppSetting", Any);
            try
            {
                setting.Invoke(null, new object[] { "SealAuthType", "0" });
                typeof(MainForm).GetField("m_iIsUkey", Any).SetValue(form, 0);
                typeof(MainForm).GetField("m_SealUserName", Any).SetValue(form, "zhangsan");
                typeof(MainForm).GetField("m_Cert", Any).SetValue(form, Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Data, "certs", "user-zhangsan.cer"))));

                Call(form, "HxOcxSignPdfText");
                string number = StartTests.Field<string>(form, "m_applicationNum");
                Assert.StartsWith("AP", number);
                Assert.False(StartTests.Field<bool>(form, "_bSigning"));
                Assert.Contains(new ArrayList(Application.OpenForms).ToArray(), f => f is waitAuthorize);
                using (System.Net.WebClient wc = new System.Net.WebClient())
                    wc.UploadString("http://127.0.0.1:18080/admin/" + answer + "?id=" + number, "");
                for (int i = 0; i < 150 && !StartTests.Field<bool>(form, "_bSigning") && !shown.Contains("申请被拒绝，请重新申请"); i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal(answer == "approve", StartTests.Field<bool>(form, "_bSigning"));
                Assert.Equal(answer == "reject", shown.Contains("申请被拒绝，请重新申请"));
                if (answer == "reject")
                    return;
                PictureBox page = StartTests.Field<QAlbum.ScalablePictureBox>(form, "pbPdfPageImg").PictureBox;
                Call(form, "pbPdfPageImgBox_MouseClick", page, new MouseEventArgs(MouseButtons.Left, 1, page.Width / 2, 20, 0));
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Single(r.AcroFields.GetSignatureNames());
                Assert.True((bool)Call(form, "VerifyPdfSignature", "", true));
            }
            finally
            {
                setting.Invoke(null, new object[] { "SealAuthType", "1" });
                foreach (Form f in new ArrayList(Application.OpenForms))
                    if (f is waitAuthorize) f.Close();   // a refused application leaves its wait window open
                form.Close();
            }
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Xunit;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>Issue 8: the per-file application for a seal (zhangsan's cloud certificate, S001), its wait and answer.</summary>
    [Collection("MainForm")]
    public class AuthorisationTests
    {
        /// <summary>
        /// A new file open for zhangsan's cloud certificate, with per-file authorisation on (SealAuthType 0; the caller
        /// sets it back) and the application's dialogs answered as the user would: seal S001, signer zhangsan, apply,
        /// start signing once approved.
        /// </summary>
        private static MainForm ForApplication(string name)
        {
            MainForm form = SignTests.OpenForSigning(SignTests.MakePdf(name + DateTime.Now.Ticks + ".pdf"));
            ArrayList answered = new ArrayList();
            Timer user = AnswerForms(f =>
            {
                string button = f is SealListForm || f is SealUserInfo ? "btnOK_Click" : f is getFileAuthorizeResult ? "btnApply_Click" : f is authorizeSuccess ? "btnSign_Click" : null;
                if (button == null || answered.Contains(f))
                    return;
                answered.Add(f);
                f.BeginInvoke((MethodInvoker)delegate { Call(f, button, null, EventArgs.Empty); });
            });
            form.Disposed += (s, e) => user.Dispose();
            Set(form, "m_iIsUkey", 0);
            Set(form, "m_SealUserName", "zhangsan");
            Set(form, "m_Cert", Convert.ToBase64String(File.ReadAllBytes(Path.Combine(SignTests.Data, "certs", "user-zhangsan.cer"))));
            PrintTests.SetAppSetting("SealAuthType", "0");
            return form;
        }

        [Theory]
        [InlineData("approve")]
        [InlineData("reject")]
        public void TheAnswerToTheApplicationResumesTheSigningOrRefusesIt(string answer)
        {
            ArrayList shown = SignTests.Shown;
            shown.Clear();
            MainForm form = ForApplication("auth-");
            try
            {
                Call(form, "HxOcxSignPdfText");
                string number = Field<string>(form, "m_applicationNum");
                Assert.StartsWith("AP", number);
                Assert.False(Field<bool>(form, "_bSigning"));
                Assert.Contains(new ArrayList(Application.OpenForms).ToArray(), f => f is waitAuthorize);
                using (System.Net.WebClient wc = new System.Net.WebClient())
                    wc.UploadString("http://127.0.0.1:18080/admin/" + answer + "?id=" + number, "");
                for (int i = 0; i < 150 && !Field<bool>(form, "_bSigning") && !shown.Contains("申请被拒绝，请重新申请"); i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal(answer == "approve", Field<bool>(form, "_bSigning"));
                Assert.Equal(answer == "reject", shown.Contains("申请被拒绝，请重新申请"));
                if (answer == "reject")
                    return;
                PictureBox page = Field<QAlbum.ScalablePictureBox>(form, "pbPdfPageImg").PictureBox;
                Call(form, "pbPdfPageImgBox_MouseClick", page, new MouseEventArgs(MouseButtons.Left, 1, page.Width / 2, 20, 0));
                using (PdfReader r = new PdfReader((string)Call(form, "GetCurUseFileName")))
                    Assert.Single(r.AcroFields.GetSignatureNames());
                Assert.True((bool)Call(form, "VerifyPdfSignature", "", true));
            }
            finally
            {
                PrintTests.SetAppSetting("SealAuthType", "1");
                foreach (Form f in new ArrayList(Application.OpenForms))
                    if (f is waitAuthorize) f.Close();   // a refused application leaves its wait window open
                form.Close();
            }
        }

        /// <summary>The wait window's cancel stops the polling: a later answer (here a refusal, told in a message) is not taken.</summary>
        [Fact]
        public void AnAnswerAfterTheWaitIsCancelledIsNotTaken()
        {
            ArrayList shown = SignTests.Shown;
            shown.Clear();
            MainForm form = ForApplication("auth-cancel-");
            try
            {
                Call(form, "HxOcxSignPdfText");
                foreach (Form f in new ArrayList(Application.OpenForms))
                    if (f is waitAuthorize) Call(f, "button1_Click", null, EventArgs.Empty);
                using (System.Net.WebClient wc = new System.Net.WebClient())
                    wc.UploadString("http://127.0.0.1:18080/admin/reject?id=" + Field<string>(form, "m_applicationNum"), "");
                // the wait window polled every 5 seconds
                for (int i = 0; i < 80; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                Assert.DoesNotContain("申请被拒绝，请重新申请", shown.ToArray());
            }
            finally
            {
                PrintTests.SetAppSetting("SealAuthType", "1");
                form.Close();
            }
        }
    }
}

/*
 * Gathers the main form's test routines and menu handlers for SM2 signing, time-stamp checking and
 * certificate choice. The test methods build their inputs inline, call the native or managed
 * signing helpers and show the outcome in a message box. The certificate handler fills form fields
 * from a picture dialog, then calls GetCertByMySelf when GetCcert returns 0. The other handlers
 * run an external self-check, upload an error log through the seal service, and toggle a
 * compatibility setting kept in the exe configuration.
 */
using System;  
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;  
using System.Configuration;


namespace PdfSigner
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Signs a fixed user buffer with the embedded Base64 certificate through Hx_SM2Sign and
        /// shows the output as Base64; the call's return value is not checked.
        /// </summary>
        void testSKFHelperCall()
        {
            string strSignCert = "MIID/zCCA6KgAwIBAgIIdMEA8QAASNMwDAYIKoEcz1UBg3UFADBSMQswCQYDVQQGEwJDTjEvMC0GA1UECgwmWmhlamlhbmcgRGlnaXRhbCBDZXJ0aWZpY2F0ZSBBdXRob3JpdHkxEjAQBgNVBAMMCVpKQ0EgT0NBMTAeFw0xNjA1MTgwNzU3MDdaFw0xNzA1MTgwNzU3MDdaMHgxCzAJBgNVBAYTAkNOMQ8wDQYDVQQIDAbmtZnmsZ8xDzANBgNVBAcMBuadreW3njEZMBcGA1UEKgwQU00yU2VhbE1ha2VyMTExMTERMA8GA1UEFAwIODc3Nzc3NzcxGTAXBgNVBAMMEFNNMlNlYWxNYWtlcjExMTEwWTATBgcqhkjOPQIBBggqgRzPVQGCLQNCAARyh4RPYrqxOtZpxrJHXRVpPjw+y3rw/z3lqOoLUSUG/djaCxt+H5mqL3/kbxadg2aQ0IX8hMPvK7i1NW6d8N/zo4ICODCCAjQwDAYDVR0TBAUwAwEBADAdBgNVHSUEFjAUBggrBgEFBQcDAgYIKwYBBQUHAwQwCwYDVR0PBAQDAgDAMBEGCWCGSAGG+EIBAQQEAwIAgDASBggqgRzQFAQBAwQGMTExMTExMBkGCCqBHNAUBAECBA0xMjAxNTEyMTgwMTAwMBMGCCqBHNAUBAEFBAcxNDQ0NDQ0MBEGByqBHIbvPQUEBjIyMjIyMjAfBgNVHSMEGDAWgBSn07EkkCAdPbRU7ks3KFKRrixqIjCBqAYDVR0fBIGgMIGdMIGaoIGXoIGUhoGRbGRhcDovL2xkYXAuempjYS5jb20uY24vQ049WkpDQSBPQ0ExLENOPVpKQ0EgT0NBMSwgT1U9Q1JMRGlzdHJpYnV0ZVBvaW50cywgbz16amNhP2NlcnRpZmljYXRlUmV2b2NhdGlvbkxpc3Q/YmFzZT9vYmplY3RjbGFzcz1jUkxEaXN0cmlidXRpb25Qb2ludDCBogYIKwYBBQUHAQEEgZUwgZIwgY8GCCsGAQUFBzAChoGCbGRhcDovL2xkYXAuempjYS5jb20uY24vQ049WkpDQSBPQ0ExLENOPVpKQ0EgT0NBMSwgT1U9Y0FDZXJ0aWZpY2F0ZXMsIG89empjYT9jQUNlcnRpZmljYXRlP2Jhc2U/b2JqZWN0Q2xhc3M9Y2VydGlmaWNhdGlvbkF1dGhvcml0eTAdBgNVHQ4EFgQUI6HYuxKxStWCnOC+fbTmSN5OWhowDAYIKoEcz1UBg3UFAANJADBGAiEAzzWvRh3r4JVpZOTz2Klem8YrIV9FLcTk1Mw/XPme95ICIQCeCiwjyIx3CuduGc0YSkK7jX9iHpEQW2oAo4yShqK0rg==";
            byte[] certbuff = Convert.FromBase64String(strSignCert);
            byte[] buffUser = System.Text.Encoding.UTF8.GetBytes("1111111");
            // The native signer writes into this caller-allocated 64-byte buffer, so it must exist
            // before the call.
            byte[] sig = new byte[64];
            HxSKF.HxSKFHelper.Hx_SM2Sign(certbuff, certbuff.Length,
                buffUser, buffUser.Length, sig);
            // If the helper writes nothing, this shows the Base64 of 64 zero bytes.
            MessageBox.Show(Convert.ToBase64String(sig));
            return;
        }
        /// <summary>
        /// Verifies a Base64 time-stamp token; returns 0 when STF_VerifyTSValidity reports 0 and -1
        /// otherwise, and throws if the environment cannot be set up or cleared.
        /// </summary>
        private int testHxTSAClient(String strTimetemp)
        {
            int ret = 0;
            HxSMTSAClient oTSAClient = new HxSMTSAClient();
            oTSAClient.TsaUrl = "http://203.0.113.10//createTimeStamp";
            byte[] signedContent = Encoding.UTF8.GetBytes("123");
            Org.BouncyCastle.Crypto.IDigest oDigest = Org.BouncyCastle.Security.DigestUtilities.GetDigest("SHA-1");
            oDigest.BlockUpdate(signedContent, 0, signedContent.Length);
            byte[] hash = new byte[oDigest.GetDigestSize()];
            oDigest.DoFinal(hash, 0);
            oTSAClient.TsaUserName = "";
            oTSAClient.TsaUserPwd = "";
            IntPtr phEnv = IntPtr.Zero;
            // The handle filled in here must be passed to the verify call and then released by
            // STF_ClearEnvironment.
            uint iRet = oTSAClient.STF_InitEnvironment(ref phEnv);
            if (iRet != 0) { throw new Org.BouncyCastle.Security.SecurityUtilityException("调用时间戳初始化环境变量出错：" + iRet.ToString()); }
            uint iBuffLen = 8192;
            byte[] TempBuff = new byte[iBuffLen];
            // Replaces the 8192-byte buffer with the decoded token, so the length passed on is the
            // decoded size; text that is not valid Base64 makes Convert throw FormatException.
            TempBuff = Convert.FromBase64String(strTimetemp);
            // A nonzero result only sets the return value to -1, so the environment is still
            // cleared below.
            iRet = oTSAClient.STF_VerifyTSValidity(phEnv, TempBuff, (uint)TempBuff.Length, 1, 131328, null, 0);
            if (iRet != 0)
            {
                ret = -1;
            }

            // Runs even after a failed verification; a failure here throws, so the caller gets an
            // exception instead of -1.
            iRet = oTSAClient.STF_ClearEnvironment(ref phEnv);
            if (iRet != 0) { ret = -1; throw new Org.BouncyCastle.Security.SecurityUtilityException("调用时间戳清除环境接口出错：" + iRet.ToString()); }
            return ret;
        }

        /// <summary>
        /// Reads a CA certificate and a PEM key pair from fixed paths, signs a fixed string with
        /// the EC private scalar and verifies it against the certificate, showing pass or fail.
        /// </summary>
        void testGMSSL()
        {
            // Each file is closed once it has been read.
            FileStream fsin = new FileStream(@"D:\devdoc\nginx\hxssln\certs\gmssl\cacert.pem", FileMode.Open);
            Org.BouncyCastle.X509.X509CertificateParser rootParser = new Org.BouncyCastle.X509.X509CertificateParser ();
            Org.BouncyCastle.X509.X509Certificate rootCertSign = rootParser.ReadCertificate(fsin);
            fsin.Close();
            FileStream fsout = new FileStream(@"D:\devdoc\nginx\hxssln\certs\gmssl\cakey.pem", FileMode.Open, FileAccess.Read);
            TextReader textReader = new StreamReader(fsout, Encoding.Default);
            Org.BouncyCastle.OpenSsl.PemReader pemReader = new Org.BouncyCastle.OpenSsl.PemReader(textReader);
            // The first PEM object is read and dropped and only the second is used; null means the
            // reader reached the end before a second object.
            object obj = pemReader.ReadObject();
            obj = pemReader.ReadObject();
            textReader.Close();
            if (obj == null)
            {
                MessageBox.Show("解析私钥失败");
                return;
            }

            // These casts throw InvalidCastException if the second object is not an EC key pair.
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair keypair = (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)obj;
            Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters privatekey =(Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters) keypair.Private;
            Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters pupublickey = (Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters)keypair.Public;

            // The private scalar D is passed as a hexadecimal string from BigInteger.ToString(16),
            // which drops leading zeros.
            byte[] sigvalue = HxSM2Sharp.SM2SignHelper.Sign_sm(privatekey.D.ToString(16), "12345678");
            // The public key comes from the certificate's DER encoding, not from the key pair, so
            // this passes only when the PEM key matches the certificate.
            bool retpass = HxSM2Sharp.SM2Certificate.Verify(rootCertSign.GetEncoded(), Encoding.UTF8.GetBytes("12345678"), sigvalue);
            if (retpass)
            {
                MessageBox.Show("验证通过");
            }
            else
            {
                MessageBox.Show("验证失败");
            }
        }
        /// <summary>
        /// The crypto-test menu item runs only the PEM-based SM2 test.
        /// </summary>
        private void testCryptoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            testGMSSL();
            return;
        }

        /// <summary>
        /// Blocks the UI thread until the bundled checker exits, then closes the form if
        /// SystemSelfCheck fails or Hx_SMCheck(1) returns nonzero, and reports success otherwise.
        /// </summary>
        private void tsmiSelfCheck_Click(object sender, EventArgs e)
        {
            // Process.Start throws if the executable is not in the startup folder.
            System.Diagnostics.ProcessStartInfo pStartInfo = new System.Diagnostics.ProcessStartInfo(System.Windows.Forms.Application.StartupPath + "\\CheckHaiKeyv1.5.13_Publish.exe");
            System.Diagnostics.Process getCode = System.Diagnostics.Process.Start(pStartInfo);
            getCode.WaitForExit();
            if (SystemSelfCheck() == false)
                this.Close();
            else
            {
                if (HxSKF.HxSKFHelper.Hx_SMCheck(1) != 0)
                    this.Close();
                else
                    MessageBox.Show("自检成功，签章客户端密码模块可以正常使用！", "聚安PDF签章");
            }

        }

        /// <summary>
        /// Uploads an error record to the seal service; returns true only when ServiceCall returns
        /// 0, and logs and returns false on a nonzero code or any exception.
        /// </summary>
        public bool SendClientErrorLog(byte[] btCert, string strOptType, string strErrorContent, string strMac)
        {
            Program.WriteLogFile("进入函数 SendClientErrorLog", Program.LogLevel.MoreDetailLog);
            SealServer.SESealErrorLogParamIn In = new SealServer.SESealErrorLogParamIn();
            In.btCert = btCert;
            In.strOptType = strOptType;
            In.strErrorContent = strErrorContent;
            In.strMac = strMac;
            Program.WriteLogFile("begin new SESealErrorLogParamOut()", Program.LogLevel.MoreDetailLog);
            SealServer.SESealErrorLogParamOut Out = new SealServer.SESealErrorLogParamOut();
            try
            {
                int iRet = SealService.ServiceCall("/services/rs/safeseal/doSaveErrorLog", In, Out);
                Program.WriteLogFile("完成函数 ServiceCall", Program.LogLevel.MoreDetailLog);
                if (iRet != 0)
                {
                    // The service's return message is decoded before it is written to the log.
                    string strLog = "上传错误日志失败：" + SealServer.CSealService.DecodeRetMsg(Out.strRetMsg);
                    Program.WriteLogFile(strLog, Program.LogLevel.SimpleLog);
                    return false;
                }
                else
                {
                    string strLog = "上传错误日志成功：版本=" + Out.Version.ToString();
                    Program.WriteLogFile(strLog, Program.LogLevel.SimpleLog);
                    return true;
                }
            }
            catch (Exception ex)
            {
                string strLog = "上传错误日志失败：" + ex.Message;
                Program.WriteLogFile(strLog, Program.LogLevel.SimpleLog);
                return false;
            }
        }

        private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// appSettings is reloaded only when the login dialog returns OK, so later
        /// ConfigurationManager reads see anything the dialog wrote to the file.
        /// </summary>
        private void tsmChangeGetCert_Click(object sender, EventArgs e)
        {
            SelectLogin f_frmLogin = new SelectLogin();
            f_frmLogin.StartPosition = FormStartPosition.CenterScreen;
            DialogResult dlg = f_frmLogin.ShowDialog();
            if (dlg == DialogResult.OK)
            {
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
        /// <summary>
        /// When iFlagOpenFile is 1, the user is asked to save the open file instead of choosing a
        /// certificate.
        /// </summary>
        void selectCert_Click(object sender, System.EventArgs e)
        {
            if (1 == iFlagOpenFile)
            {
                HintUserSaveFile frmHintUserSave = new HintUserSaveFile();
                frmHintUserSave.StartPosition = FormStartPosition.CenterScreen;
                frmHintUserSave.ShowDialog();


            }
            else
            {
                //集成电子签章SERVER 
                ShowPicture frmshow = new ShowPicture(m_Appid, m_Secret);
                frmshow.StartPosition = FormStartPosition.CenterScreen;
                frmshow.ShowDialog();

                // The dialog's results are copied whatever it returned; a null m_Cert leaves
                // CertBySelect and the key-source flag unchanged.
                m_Uuid = frmshow.m_Uuid;
                m_Cert = frmshow.m_Cert;
                m_Signdata = frmshow.m_Signdata;
                m_CertSn = frmshow.m_CertSn;
                if (m_Cert != null)
                {
                    m_iIsUkey = 0;
                    // A non-null m_Cert is decoded as Base64 and opened with a fixed password, and
                    // the key-source flag is set to 0; bad data or a wrong password throws here.
                    CertBySelect = new X509Certificate2(Convert.FromBase64String(m_Cert), "123456");
                }
                // When GetCcert returns 0, the key-source flag becomes 1 and GetCertByMySelf(null)
                // runs, even if the branch above already set a certificate.
                int isSetting = GetCcert();
                if (isSetting == 0)
                {
                    m_iIsUkey = 1;
                    GetCertByMySelf(null);
                }
            }

        }
        /// <summary>
        /// Flips iEnComVerSig between 1 and 0 and sets the menu text to the opposite action; if
        /// EnComVerSig is missing from appSettings, the indexer returns null and setting Value
        /// throws.
        /// </summary>
        void EnComVerSig_Click(object sender, System.EventArgs e)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (this.iEnComVerSig == 1)
            {
                EnComVerSig.Text = @"开启兼容验章";
                config.AppSettings.Settings["EnComVerSig"].Value = @"0";
                this.iEnComVerSig = 0;
            }
            else
            {
                config.AppSettings.Settings["EnComVerSig"].Value = @"1";
                EnComVerSig.Text = @"关闭兼容验章";
                this.iEnComVerSig = 1;
            }
            // Without Save, the toggle would last only for the current session.
            config.Save();
        }

        /// <summary>
        /// 清除所有正在被使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on explicit disposal, not from a finalizer,
            // before the base form releases its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

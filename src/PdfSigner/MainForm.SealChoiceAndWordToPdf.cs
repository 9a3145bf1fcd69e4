/*
 * Drives one seal-signing round in a PDF signing form and converts Word files to PDF before
 * signing. HxOcxSignPdfText runs the pre-sign checks and then calls GetImageFromISealGUI, which
 * does several things in turn: it gets a local certificate or remote credentials, lets the user
 * pick a seal, saves the seal image to ImagePath, may run an authorization exchange with the seal
 * service, and registers the signing with the server. Results are passed through shared form
 * fields such as CertBySelect, m_strSealId, m_strSignId, SealService and the seal size.
 * ConvertWord2Pdf picks a converter in order: an external command-line tool, then Word interop,
 * then Aspose.Words as the last resort.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Configuration;
using SealServer;
using System.Management;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using Microsoft.Win32;




namespace PdfSigner
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// Returns 0 when the seal is chosen and the server pre-sign call succeeded. It returns -20
        /// when the user cancels or the server refuses a step, -11 when the seal list fails or the
        /// open-authorization flow has started, and -1 to -4 for credential or service errors. It
        /// also returns -1 when a file authorization is still pending. On success it leaves the
        /// seal image file, the seal id, name, type, size and m_strSignId set for the signing step.
        /// </summary>
        private int GetImageFromISealGUI()
        {
            int _iRet = 0;
            int _iRet2 = 0;
            string strLogMsg = "";
            Program.WriteLogFile("20150327#1", Program.LogLevel.SimpleLog);
            GetServersURL();
            Program.WriteLogFile("20150327#2", Program.LogLevel.MoreDetailLog);
            // The image is written to ImagePath only after a seal is picked. Deleting it first
            // means an early return never leaves an old seal image in place.
            if (File.Exists(ImagePath))
                File.Delete(ImagePath);
            SealListForm slf = new SealListForm();
            Program.WriteLogFile("20150327#3", Program.LogLevel.SimpleLog);
            // SealAuthType "0" sends the Base64 of the chosen local certificate to the seal list.
            // Any other value sends a '#'-joined credential string instead.
            if (ConfigurationManager.AppSettings["SealAuthType"] == "0")
            {
                _ProgressForm.SetProgressPos("获取本地签章证书。。。。。。", 20);
                Program.WriteLogFile("20150327#3", Program.LogLevel.SimpleLog);
                GetCertByMySelf();
                if (CertBySelect == null)
                    return -1;
                slf.CertB64 = System.Convert.ToBase64String(CertBySelect.RawData);
                _ProgressForm.SetProgressPos("获取本地签章证书完成。。。。。。", 30);
            }
            else
            {
                _ProgressForm.SetProgressPos("获取远程签章授权。。。。。。", 20);
                GetAuthInfo();
                // An empty password means the credential dialog was abandoned, so the method stops
                // with -2.
                if (authInfoInputDlg.UserPwd == "")
                    return -2;


                System.Text.Encoding utf8 = System.Text.Encoding.UTF8;
                m_strSignUser = authInfoInputDlg.UserName;
                // For example, SealAuthType "1" gives
                // "#1#<userB64>#<pwdB64>#<authB64>#<fileHashB64>#<fileNameB64>". The fields keep
                // exactly this order.
                slf.CertB64 = string.Format("#{0}#{1}#{2}#{3}#{4}#{5}",
                    ConfigurationManager.AppSettings["SealAuthType"],
                    authInfoInputDlg.UserNameB64, authInfoInputDlg.UserPwdB64, authInfoInputDlg.AuthCodeB64,
                    FileHashCodeB64,
                    UTF8FileNameOnlyB64
                    );
            }
            _ProgressForm.SetProgressPos("获取电子印章。。。。。。", 30);
            try
            {
                slf.SealService = SealService;

                // Any result other than OK returns -20. An exception thrown while building or
                // showing the list returns -11 after it is logged.
                DialogResult nResult = slf.ShowDialog();

                if (nResult != DialogResult.OK)
                    return -20;
            }
            catch (Exception ex)
            {
                Program.WriteLogFile("调用SealListForm出错:ex=" + ex.Message, Program.LogLevel.SimpleLog);
                return -11;
            }

            string img_b = slf.SealData;
            m_strSealId = slf.SealId;
            m_strSealName = slf.SealName;
            m_enumSealType = (SealType)slf.SealType;
            // The special-seal ids are appended to the form-level list. They are never cleared
            // here, so ids from earlier calls stay in it. A seal found in this call's list is
            // marked free.
            foreach (string g in slf.m_specSealList)
            {
                m_specSealList.Add(g);
            }
            if (slf.m_specSealList.Contains(m_strSealId))
            {
                m_isFree = true;
            }

            // The seal picture arrives as Base64 image data. A malformed string or unreadable
            // image throws here, outside any try in this method.
            byte[] img = Convert.FromBase64String(img_b);
            MemoryStream ms = new MemoryStream(img);
            Image iSealImg = Image.FromStream(ms);
            iSealImg.Save(ImagePath);


            // This block runs only when m_iIsUkey is 0. It asks for the signer's display name,
            // which is kept in m_SealUserName and offered as the default next time.
            if (m_iIsUkey == 0)
            {
                //获取是否为印章授权，授权则无需获取ukey签名人信息写入印章
                SealUserInfo m_getUserInfo = new SealUserInfo();
                m_getUserInfo.SetDefaultUserName(m_SealUserName);
                m_getUserInfo.StartPosition = FormStartPosition.CenterScreen;
                DialogResult n_Result = m_getUserInfo.ShowDialog();
                if (n_Result != DialogResult.OK)
                {
                    return -20;
                }
                m_SealUserName = m_getUserInfo.strSealUserName; 
                // Free (special) seals skip the authorization query. Every other seal resets
                // m_isFree to false and asks the service whether this user may use the seal on
                // this file.
                if (slf.m_specSealList.Contains(m_strSealId))
                {
                    m_isFree = true;
                }
                else
                {
                    m_isFree = false;
                    CheckUseSealAuthorizeIn authIn = new CheckUseSealAuthorizeIn();
                    CheckUseSealAuthorizeOut authOut = new CheckUseSealAuthorizeOut();
                    authIn.certBase64 = slf.CertB64;
                    authIn.sealId = slf.SealId;
                    authIn.fileName = FileNameOnly;
                    authIn.userName = m_getUserInfo.strSealUserName;
                    authIn.mobile = strPhoneNumber;
                    authIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
                    authIn.appid = "your-app-id";
                    // The request hash is the lowercase hex MD5 of appid, the yyyyMMddHHmmss time
                    // and a fixed string joined together, computed by FormsAuthentication. The
                    // same pattern signs each authorization request in this method.
                    authIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile((authIn.appid + authIn.time + "your-app-secret"), "MD5").ToLower();
                    queryClientAuthorize(authOut, authIn);
                    // A "fail" result always ends with -1. An empty signer name gets a specific
                    // message; otherwise the server's error text is shown.
                    if (authOut.rslt == "fail")
                    {
                        if (m_getUserInfo.strSealUserName == "")
                        {
                            MessageBox.Show("请求签章人的授权信息不能为空", "聚安PDF签章");
                            return -1;
                        }
                        else
                        {
                            MessageBox.Show(authOut.errorMsg, "聚安PDF签章");
                            return -1;
                        }

                    }
                    else
                    {
                        // openAuthorize "0" starts the open-authorization flow. A QR code is shown
                        // and the method returns -11, so signing does not continue in this call.
                        if (String.Equals("0", authOut.openAuthorize))
                        {
                            // m_iHintOperation is reset to 0 when a file is opened. The guide
                            // therefore appears at most once per opened file, and cancelling it
                            // returns -20.
                            if (m_iHintOperation == 0)
                            {
                                m_iHintOperation = 1;
                                GuideUser mm_getUserInfo = new GuideUser();
                                mm_getUserInfo.StartPosition = FormStartPosition.CenterScreen;
                                DialogResult m_Result = mm_getUserInfo.ShowDialog();
                                if (m_Result != DialogResult.OK)
                                {
                                    return -20;
                                }
                            }

                            // The QR form is modeless, so this method does not wait for it. Its
                            // MessageEvent is handled by Tosign.
                            sendAuthorizeMsg sendQrcode = new sendAuthorizeMsg();
                            sendQrcode.StartPosition = FormStartPosition.CenterScreen;
                            sendQrcode.MessageEvent += Tosign;
                            sendQrcode.MPicdata = authOut.authorizeQrCode;
                            sendQrcode.Show();
                            getOpenResultIn openResultIn = new getOpenResultIn();
                            getOpenResultOut openResultOut = new getOpenResultOut();

                            // SealService is replaced with a client for the sealAuthorize_server
                            // address. Every later call through SealService on this form uses that
                            // server.
                            SealService = new CSealService(ConfigurationManager.AppSettings["sealAuthorize_server"]);
                            openResultIn.appid = "your-app-id";
                            openResultIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
                            openResultIn.openSerialNumber = authOut.openSerialNumber;
                            openResultIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile((openResultIn.appid + openResultIn.time + "your-app-secret"), "MD5").ToLower();

                            SealService.CreateT(openResultIn, openResultOut, "/api/getOpenResult");
                            return -11;
                        }
                        else if ("1" == authOut.openAuthorize && authOut.statusResult == "0")
                        {
                            // openAuthorize "1" with statusResult "0" asks the user to apply for
                            // file authorization. strRslt and strstatusResult then select the
                            // branch below. Any pair not handled below falls through to the
                            // pre-sign step with the seal treated as not free.
                            getFileAuthorizeResult getFileAuthInfo = new getFileAuthorizeResult();
                            getFileAuthInfo.StartPosition = FormStartPosition.CenterScreen;
                            getFileAuthInfo.strCertBase64 = slf.CertB64;
                            getFileAuthInfo.strFileName = FileNameOnly;
                            getFileAuthInfo.strUserName = m_getUserInfo.strSealUserName;
                            getFileAuthInfo.strSealId = slf.SealId;
                            getFileAuthInfo.strSealName = slf.SealName;
                            DialogResult n_ResultApply = getFileAuthInfo.ShowDialog();
                            if (n_ResultApply != DialogResult.OK)
                            {
                                return -20;
                            }

                            // Both "fail" and "-1" results end here with -1, before the
                            // application number is kept.
                            if (getFileAuthInfo.strRslt == "fail" || "-1" == getFileAuthInfo.strRslt)
                            {
                                return -1;
                            }
                            m_applicationNum = getFileAuthInfo.strApplicationNumber;
                            // Status "2" means the application was sent but not yet granted.
                            // "openfile" is set to 1 in the exe config and a modeless form polls
                            // the result through DisplayMessage.
                            if (getFileAuthInfo.strRslt == "success" && getFileAuthInfo.strstatusResult == "2")
                            {
                                //获取授权成功后可以签章，此处先悬挂签章
                                Configuration config11 = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                                //修改
                                config11.AppSettings.Settings["openfile"].Value = "1";
                                //保存
                                config11.Save();
                                // ConfigurationManager caches appSettings. Without the refresh,
                                // later AppSettings reads in this process would still see the old
                                // "openfile" value.
                                ConfigurationManager.RefreshSection("appSettings");

                                getFileAuthResult getFileAuthResultIn = new getFileAuthResult();
                                getFileAuthResultOut getFileAuthResultOut = new getFileAuthResultOut();
                                getFileAuthResultIn.appid = "your-app-id";
                                getFileAuthResultIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
                                getFileAuthResultIn.applicationNumber = getFileAuthInfo.strApplicationNumber;
                                getFileAuthResultIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile((getFileAuthResultIn.appid + getFileAuthResultIn.time + "your-app-secret"), "MD5").ToLower();
                                waitAuthorize wait = new waitAuthorize(getFileAuthResultIn, getFileAuthResultOut, "/api/getFileAuthorizeResult");
                                wait.StartPosition = FormStartPosition.CenterScreen;
                                wait.MessageEvent += DisplayMessage;
                                wait.Show();
                                // The -1 is only returned at the end. The seal size and the server
                                // pre-sign steps below still run first.
                                _iRet = -1;
                            }
                            else if (getFileAuthInfo.strRslt == "success" && getFileAuthInfo.strstatusResult == "1")
                            {
                                // Status "1" shows a repeat-request prompt and stops with -20.
                                RepeatPrompt repeact = new RepeatPrompt();
                                repeact.StartPosition = FormStartPosition.CenterScreen;
                                repeact.ShowDialog();
                                return -20;
                            }
                            else if (getFileAuthInfo.strRslt == "success" && getFileAuthInfo.strstatusResult == "3")
                            {
                                // Status "3" shows the QR code URL returned by the dialog, after
                                // logging it, and stops with -20.
                                attentionQrCode attenction = new attentionQrCode();
                                attenction.StartPosition = FormStartPosition.CenterScreen;
                                Program.WriteLogFile(getFileAuthInfo.strQrCode, Program.LogLevel.SimpleLog);
                                attenction.MPicdataurl = getFileAuthInfo.strQrCode;
                                attenction.ShowDialog();
                                return -20;
                            }
                            else if (getFileAuthInfo.strRslt == "fail")
                            {
                                getFileAuthorizeResult getFileAuthInfonew = new getFileAuthorizeResult();
                                getFileAuthInfonew.StartPosition = FormStartPosition.CenterScreen;
                                getFileAuthInfonew.showError();
                                getFileAuthInfonew.strCertBase64 = slf.CertB64;
                                getFileAuthInfonew.strFileName = FileNameOnly;
                                getFileAuthInfonew.strUserName = m_getUserInfo.strSealUserName;
                                getFileAuthInfonew.strSealId = slf.SealId;
                                getFileAuthInfonew.strSealName = slf.SealName;
                                DialogResult n_Resultnew = getFileAuthInfonew.ShowDialog();
                                if (n_Resultnew != DialogResult.OK)
                                {
                                    return -20;
                                }
                            }
                        }
                    }
                    
                }
            }
            
            // These seal dimensions come from the seal list. They are kept for placing the seal on
            // the page.
            _iPdfWidth = slf.SealWidth;
            _iPdfHeight = slf.SealHeight;
            //获取印章成功
            //签章预处理函数
            _ProgressForm.SetProgressPos("获取电子印章完成。。。。。。", 40);
            // Remote seals get their signing certificate from the server and register the file
            // digest. m_strSignId then identifies this signing.
            if (m_enumSealType == SealType.REMOTE)
            {
                _ProgressForm.SetProgressPos("远程签章预处理1。。。。。。", 40);
                DownloadSignedCertParamIn iDownCertIn = new DownloadSignedCertParamIn();
                iDownCertIn.m_strSignId = m_strSealId;
                DownloadSignedCertParamOut iDownCertOut = new DownloadSignedCertParamOut();
                // A nonzero value is a transport or call failure and returns -2. A nonzero
                // m_strRetCode is a server refusal and returns -20.
                _iRet2 = SealService.ServiceCall("/tseal/external/getSignedCertForPdfAction.do", iDownCertIn, iDownCertOut);
                if (_iRet2 != 0)
                {
                    return -2;
                }
                if (iDownCertOut.m_strRetCode != "0")
                {
                    strLogMsg = string.Format("调用获取签章证书出错：ret={0}", iDownCertOut.m_strRetCode);
                    MessageBox.Show(strLogMsg, "聚安PDF签章-获取签章证书");
                    Program.WriteLogFile(strLogMsg, Program.LogLevel.SimpleLog);
                    return -20;
                }
                _ProgressForm.SetProgressPos("远程签章预处理2。。。。。。", 50);
                // The downloaded certificate replaces any CertBySelect chosen earlier. The local
                // branch later reuses whatever is held here.
                CertBySelect = new X509Certificate2(System.Convert.FromBase64String(iDownCertOut.m_strSignCert));
                RemoteSealSignParamIn iRemotePreDataIn = new RemoteSealSignParamIn();
                iRemotePreDataIn.m_strDigest = FileHashCodeB64;
                iRemotePreDataIn.m_strFileName = UTF8FileNameOnlyB64;
                iRemotePreDataIn.m_strSealId = m_strSealId;
                iRemotePreDataIn.m_strSignedContentId = "pdfremotesign";
                // Example: signer "abc" gives "#1#YWJj#<authB64>". The name's bytes come from the
                // system default code page, not UTF-8.
                iRemotePreDataIn.m_strUserCert = "#1#" + System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(m_strSignUser)) + "#"+ authInfoInputDlg.AuthCodeB64;
                iRemotePreDataIn.m_strSignId = "#";
                RemoteSealSignParamOut iRemotePreDataOut = new RemoteSealSignParamOut();
                _iRet2 = SealService.ServiceCall("/tseal/external/remoteSignedForPdfAction.do", iRemotePreDataIn, iRemotePreDataOut);
                _ProgressForm.SetProgressPos("远程签章预处理3。。。。。。", 50);
                if (_iRet2 != 0)
                {
                    MessageBox.Show("远程签章预处理出错:" + _iRet2.ToString(), "聚安PDF签章--获取印章图片");
                    Program.WriteLogFile("远程签章预处理出错:" + _iRet2.ToString(), Program.LogLevel.SimpleLog);
                    return -3;
                }
                if (iRemotePreDataOut.m_strRetCode != "0")
                {
                    MessageBox.Show("远程签章预处理出错：" + iRemotePreDataOut.m_strRetCode, "聚安PDF签章--获取印章图片");
                    return -4;
                }
                _ProgressForm.SetProgressPos("远程签章预处理完成。。。。。。", 55);
                // The server-issued sign id is kept for the later signing call.
                m_strSignId = iRemotePreDataOut.m_strSignId;

            }
            else if (m_enumSealType == SealType.LOCAL)
            {
                LocalSignedForPdfParamIn iLocalPreDataIn = new LocalSignedForPdfParamIn();
                iLocalPreDataIn.m_strFileName = UTF8FileNameOnlyB64;
                iLocalPreDataIn.m_strSealId = m_strSealId;
                // The signature and sign-id fields are sent as '#' placeholders. Only the
                // certificate and file identifiers carry real values in this pre-sign call.
                iLocalPreDataIn.m_strSignature = "##";
                iLocalPreDataIn.m_strSignedContentId = "pdflocalsign";
                iLocalPreDataIn.m_strSignId = "#";
                // CertBySelect may have been set earlier, by local selection or by an earlier remote
                // download; with none held yet the user's certificate is taken here.
                if (CertBySelect == null)
                    GetCertByMySelf();
                if (CertBySelect == null)
                    return -1;
                iLocalPreDataIn.m_strUserCert = System.Convert.ToBase64String(CertBySelect.RawData);
                LocalSignedForPdfParamOut iLocalPreDataOut = new LocalSignedForPdfParamOut();
                _iRet2 = SealService.ServiceCall("/tseal/external/localSignedForPdfAction.do", iLocalPreDataIn, iLocalPreDataOut);
                _ProgressForm.SetProgressPos("本地签章预处理3。。。。。。", 50);
                if (_iRet2 != 0)
                {
                    MessageBox.Show("本地签章预处理出错1，错误代码:" + _iRet2.ToString(), "聚安PDF签章--获取印章图片");
                    Program.WriteLogFile("本地签章预处理:" + _iRet2.ToString(), Program.LogLevel.SimpleLog);
                    return -3;
                }
                if (iLocalPreDataOut.m_strRetCode != "0")
                {
                    MessageBox.Show("本地签章预处理出错2，错误代码：" + iLocalPreDataOut.m_strRetCode, "聚安PDF签章--获取印章图片");
                    return -4;
                }
                _ProgressForm.SetProgressPos("本地签章预处理完成。。。。。。", 55);
                m_strSignId = iLocalPreDataOut.m_strSignId; 
            }

            _ProgressForm.SetProgressPos("获取印章图片完成。。。。。。", 60);
            // _iRet2 is always 0 here, because every nonzero service status has already returned.
            // The result is therefore -1 when a file authorization is pending and 0 otherwise.
            if (_iRet != 0)
                return _iRet;
            else
                return _iRet2;
        }

        /// <summary>
        /// Runs the pre-sign checks, then the seal choice, then sets the sign type, and can go
        /// straight to signing. Any failure or user refusal returns without changing the document.
        /// Unexpected exceptions restore the toolbar and menu, clear _strHxSignBase64String and
        /// hide the progress form.
        /// </summary>
        private void HxOcxSignPdfText()
        {
            try
            {
                // Existing signatures not made by this program need the user's explicit Yes to
                // continue.
                if (ExistNonHxSeal())
                {
                    if (MessageBox.Show("检测到本文件中已有非聚安PDF的签章，本程序不保证文件已有非聚安PDF签章的真实性以及合法性，请问是否继续签章？", "签章提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                }
                Program.WriteLogFile("进入函数HxOcxSignPdfText", Program.LogLevel.MoreDetailLog);
                string strDocText = "";

                Program.WriteLogFile("开始注册码检查", Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile("完成注册码检查", Program.LogLevel.MoreDetailLog);
                // With alwaysseal "0", one invalid existing signature blocks signing. Any other
                // value skips the check.
                if (ConfigurationManager.AppSettings["alwaysseal"] == "0")
                {
                    if (!VerifyPdfSignature("", true))
                    {
                        MessageBox.Show("文档中存在无效签名，无法继续签章", "聚安PDF签章");
                        return;
                    }
                }
                Program.WriteLogFile("使用库" + _iUsingPdfLib.ToString(), Program.LogLevel.DetailLog);
                _ProgressForm.Show();
                _ProgressForm.SetProgressPos("获取签章内容。。。。。。", 10);
                int iret;
                try
                {
                    // strDocText only becomes a fixed marker or an error text, and it is used only
                    // for the log line below.
                    if (_iUsingPdfLib == _UsingPdfLib.USE_PDFBOX_GS)
                    {
                        strDocText = "_UsingPdfLib.USE_PDFBOX_GS";
                        _ProgressForm.SetProgressPos("获取签章内容完成", 100);
                        _ProgressForm.Hide();
                    }
                    else if (_iUsingPdfLib == _UsingPdfLib.USE_ABCPDF)
                    {
                       strDocText = "";                      
                    }
                }
                catch (Exception ex)
                {
                    strDocText = "PDFCANNOTGETTEXT" + GetCurUseFileName() + ex.Message;
                }
                Program.WriteLogFile("得到文本：" + strDocText, Program.LogLevel.MoreDetailLog);
                iret = 0;

                // A nonzero result re-enables the toolbar and main menu and stops. Cancels, errors
                // and pending authorizations all take this path.
                iret = GetImageFromISealGUI();

                if (iret != 0)
                {
                    toolStripPdfFileTool.Enabled = true;
                    menuMainStrip.Enabled = true;
                    return;
                }
                _ProgressForm.Hide();
                Application.DoEvents();

                // MPSEAL stays as it is; any other sign type becomes SEAL.
                if (m_enSealSignType != SealSignType.MPSEAL)
                    m_enSealSignType = SealSignType.SEAL;

                // With Single "1", signing starts at once instead of waiting for the user to place
                // the seal.
                if (ConfigurationManager.AppSettings["Single"] == "1")
                {
                    ClickToSign();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("签章异常：" + exp.Message, "聚安PDF签章");
                toolStripPdfFileTool.Enabled = true;
                menuMainStrip.Enabled = true;
                _strHxSignBase64String = "";
                _ProgressForm.Hide();
                Program.WriteLogFile("函数HxOcxSignPdfText出现异常：" + exp.Message, Program.LogLevel.SimpleLog);
            }
        }

        /// <summary>
        /// Decodes Base64 and reads the bytes as text in the named encoding. For example ("utf-8",
        /// "5L2g") gives bytes E4 BD A0, which decode to "你".
        /// </summary>
        public string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            // This runs before the try, so malformed Base64 throws FormatException to the caller.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                // An unknown encoding name makes GetEncoding throw, and the original Base64 string
                // is returned unchanged.
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }

        public static byte[] SignMsgWithBC(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            return null;
        }
        //制作签名
        public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            // Builds a PKCS#7/CMS SignedData over msg with the certificate's private key and
            // returns its encoded bytes. With detached true the content is left out of the output.
            // Any error shows a message box and returns null.
            try
            {
                Program.WriteLogFile("进入函数SignMsg,参数：detached=" + detached.ToString(), Program.LogLevel.MoreDetailLog);
                ContentInfo contentInfo = new ContentInfo(msg);
                SignedCms signedCms = new SignedCms(contentInfo, detached);
                CmsSigner signer = new CmsSigner(signerCert);
                // WholeChain puts the signer's certificate chain into the CMS, so a verifier does
                // not need to fetch it.
                signer.IncludeOption = X509IncludeOption.WholeChain;
                // silent is false, so the key provider may prompt the user, for example for a PIN.
                signedCms.ComputeSignature(signer,false);
                Program.WriteLogFile("退出函数SignMsg", Program.LogLevel.MoreDetailLog);
                return signedCms.Encode();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile("函数SignMsg出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
                return null;
            }

        }

        /// <summary>
        /// Lets the user pick one certificate from the current user's personal store. It returns
        /// null if nothing is picked or if an error occurs.
        /// </summary>
        public static X509Certificate2 GetCertificate2()
        {
            try
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection _x509SubCollection = store.Certificates; //获取所有证书
                X509Certificate2 cert2 = null;

                // The selection dialog blocks until it is closed. Cancelling gives an empty
                // collection.
                X509Certificate2Collection _x509SingleCollection = X509Certificate2UI.SelectFromCollection(_x509SubCollection,
                    "Certificates",
                    "Select one to sign",
                    X509SelectionFlag.SingleSelection);
                // With SingleSelection at most one certificate comes back, so the first entry is
                // the choice.
                if (_x509SingleCollection.Count > 0)
                {
                    X509Certificate2Enumerator _CerEnumerator = _x509SingleCollection.GetEnumerator();
                    _CerEnumerator.MoveNext();
                    cert2 = _CerEnumerator.Current;
                }
                store.Close();
                return cert2;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章");
                return null;
            }
        }

        /// <summary>
        /// Updates the view for page p_iPageNo: releases the old page image, refreshes the page
        /// counters and zoom label, and enables the navigation buttons to match the position.
        /// </summary>
        private void RenderPdfPageByAbcPdf(int p_iPageNo)
        {
            try
            {
                Program.WriteLogFile("进入函数RenderPdfPageByAbcPdf,参数：p_iPageNo=" + p_iPageNo.ToString(), Program.LogLevel.MoreDetailLog);

                // The size mode and zoom are read before the image is released. This lets a
                // non-Zoom view keep its scale across page changes.
                PictureBoxSizeMode curSizeMode = pbPdfPageImg.ImageSizeMode;
                int iCurDisplayZoom = pbPdfPageImg.CurrentScalePercent;
                if (pbPdfPageImg.PictureBox.Image != null)
                {
                    pbPdfPageImg.PictureBox.Image.Dispose();
                    pbPdfPageImg.Picture = null;
                }
                _iCurPdfPageNo = p_iPageNo;
                tslbTotalPage.Text = "/" + _iCurPdfTotalPage.ToString();
                tstbMovePageNo.Text = _iCurPdfPageNo.ToString();
                tsddbScaleButton.DropDown = pbPdfPageImg.PictureBoxContextMenuStrip;
                this.ActiveControl = pbPdfPageImg;

                // A Zoom view fits the page to the box. In that case only the control's current
                // percent is read back for the label.
                if (curSizeMode != PictureBoxSizeMode.Zoom)
                {
                    pbPdfPageImg.ImageSizeMode = curSizeMode;
                    pbPdfPageImg.CurrentScalePercent = iCurDisplayZoom;
                }
                else
                    iCurDisplayZoom = pbPdfPageImg.CurrentScalePercent;

                tsddbScaleButton.Text = iCurDisplayZoom.ToString() + "%";

                tstbMovePageNo.Text = _iCurPdfPageNo.ToString();

                // Example with 5 pages: page 1 disables First and Prev, and page 5 disables Next
                // and Last. A one-page file disables all four.
                if (_iCurPdfPageNo == 1)
                {
                    tsbMoveToFirstPage.Enabled = false;
                }
                else
                {
                    tsbMoveToFirstPage.Enabled = true;
                }
                if (_iCurPdfPageNo < _iCurPdfTotalPage)
                {
                    tsbMoveToNextPage.Enabled = true;
                }
                else
                    tsbMoveToNextPage.Enabled = false;
                if (_iCurPdfPageNo > 1)
                {
                    tsbMoveToPrevPage.Enabled = true;
                }
                else
                    tsbMoveToPrevPage.Enabled = false;
                if (_iCurPdfPageNo == _iCurPdfTotalPage)
                {
                    tsbMoveToLastPage.Enabled = false;
                }
                else
                    tsbMoveToLastPage.Enabled = true;
                Program.WriteLogFile("退出函数RenderPdfPageByAbcPdf", Program.LogLevel.MoreDetailLog);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile("函数RenderPdfPageByAbcPdf出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
            }
        }


        /// <summary>
        /// Lets the user pick a PDF, closes the current one, copies the PDF to a working file,
        /// shows page 1 and switches the toolbar into the open-file state.
        /// </summary>
        private void OpenOnePdfFileByAbcPdf()
        {
            // Resetting this lets the authorization guide in GetImageFromISealGUI appear again for
            // the new file.
            m_iHintOperation = 0;
            try
            {
                Program.WriteLogFile("进入函数OpenOnePdfFileByAbcPdf", Program.LogLevel.MoreDetailLog);
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {


                    CloseCurrentFile();

                    _strFileName = openFileDialog.FileName;
                    Program.WriteLogFile("得到要打开的文件" + _strFileName, Program.LogLevel.SimpleLog);
                    string strUseFileName = GetCurUseFileName();
                    // All later rendering and signature listing use the copy, and any existing
                    // copy is overwritten. _strFileName keeps the user's path for the title.
                    File.Copy(_strFileName, strUseFileName, true);
                    Program.WriteLogFile("AbcPdf打开文件" + strUseFileName, Program.LogLevel.MoreDetailLog);
                    RenderOnePdfPage(1);
                    GC.Collect();
                    tsmiMainSign.Enabled = true;
                    tsmiCloseFile.Enabled = true;
                    tstbMovePageNo.Enabled = true;
                    tsbMoveToSpecPage.Enabled = true;
                    tsbRefreshPage.Enabled = true;
                    tsbSign.Enabled = true;
                    tsbBatchSign.Enabled = true;

                    tsbVerify.Enabled = true;
                    // Opening is disabled while a file is open, so a second file can only be
                    // opened after this one is closed.
                    tsbOpenFile.Enabled = false;
                    tsmiOpenFile.Enabled = false;
                    tsbtnPrint.Enabled = true;
                    tsmiFileSaveAs.Enabled = true;
                    tsbCloseFile.Enabled = true;
                    this.Text = "聚安电子签章系统 V2.3.23 --PDF签章客户端---" + _strFileName;
                    InitPdfSignList(strUseFileName);
                }
                Program.WriteLogFile("退出函数OpenOnePdfFileByAbcPdf", Program.LogLevel.MoreDetailLog);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile("函数OpenOnePdfFileByAbcPdf出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
            }
        }

        /// <summary>
        /// Returns the Base64 SHA-1 digest of the file's bytes, a 28-character string for the
        /// 20-byte hash. On any error it shows a message and returns "". As a side effect it
        /// refreshes m_strUserMac.
        /// </summary>
        private string GetFileHashCode(string p_strFileName, int p_iAlg)
        {
            string strFileHashCode = "";
            FileStream file = null;
            try
            {
                Program.WriteLogFile("开始计算文件的HashCode" + _strFileName, Program.LogLevel.SimpleLog);
                HashAlgorithm hash = new SHA1CryptoServiceProvider();
                m_strUserMac = GetUserMac();
                file = new FileStream(p_strFileName, FileMode.Open, FileAccess.Read);
                int numRead = 0;
                // The file is hashed in 204800-byte (200 KB) blocks, so large PDFs are never fully
                // loaded into memory.
                int iBlockSize = 204800;
                byte[] block = new byte[iBlockSize];
                while ((numRead = file.Read(block, 0, iBlockSize)) > 0)
                {
                    hash.TransformBlock(block, 0, numRead, block, 0);
                }
                // A zero-length final block finishes the hash over the blocks already fed in. Only
                // after this call is hash.Hash available.
                hash.TransformFinalBlock(block, 0, 0);
                strFileHashCode = System.Convert.ToBase64String(hash.Hash);
                Program.WriteLogFile("完成计算文件的HashCode" + _strFileName, Program.LogLevel.SimpleLog);
                return strFileHashCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章");
                return "";
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }

        /// <summary>
        /// Converts a Word file with OfficeToPDF.exe, which is looked up in the working directory
        /// or on PATH. Success needs a zero exit code and the target file.
        /// </summary>
        private int P_CMDWord2Pdf(string sourcePath, string targetPath)
        {

            // An empty or null source path returns -1 without starting a process.
            if (string.IsNullOrEmpty(sourcePath))
            {
                Program.WriteLogFile("CMD命令    未检测到指定路径下的文件" + sourcePath, Program.LogLevel.SimpleLog);
                return -1;
            }
            else
            {
                Program.WriteLogFile("CMD命令    利用工具使用CMD命令进行转换.......", Program.LogLevel.SimpleLog);
                //CMD命令
                string args = "\"" + sourcePath + "\" \"" + targetPath + "\"";
                string cmd = "OfficeToPDF.exe " + args;
                Program.WriteLogFile("CMD命令    进行word转换为PDF:" + cmd, Program.LogLevel.SimpleLog);
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "OfficeToPDF.exe";
                p.StartInfo.Arguments = args;

                // Output redirection needs UseShellExecute false. The standard output text is read
                // only to echo it to the console.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;

                p.StartInfo.CreateNoWindow = true;
                p.Start();
                _ProgressForm.SetProgressPos("进行Word转PDF进行转换.......", 16);
                // Both redirected pipes are drained before the wait, so a child that fills one
                // does not block; stderr is read and dropped.
                p.BeginErrorReadLine();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Program.WriteLogFile("转换进程结束", Program.LogLevel.SimpleLog);
                int exitCode = p.ExitCode;
                p.Close();
                System.Console.WriteLine(output);

                // After the wait, every running process named OfficeToPDF is ended, whichever
                // program started it.
                System.Diagnostics.Process[] myProcesses = System.Diagnostics.Process.GetProcesses(); //获取当前计算机正在进行的进程

                foreach (System.Diagnostics.Process myProcess in myProcesses)
                {
                    // ProcessName has no ".exe" suffix.
                    if (myProcess.ProcessName == "OfficeToPDF")//找到进程名
                    {

                        myProcess.Kill();//关闭进程
                    }
                }



                // A target PDF left from an earlier run passes the file check, so the exit code
                // is checked too.
                if (exitCode != 0 || !File.Exists(targetPath))
                {
                    Program.WriteLogFile("CMD命令    进行word转换为PDF转换失败", Program.LogLevel.SimpleLog);

                    return -1;
                }
                else
                {
                    _ProgressForm.SetProgressPos("生成并保存新PDF文件.......", 18);
                    return 0;
                }
            }
        }


        /// <summary>
        /// 查看注册表判断是否安装了wps
        /// </summary>
        private bool IsRegeditExist(string sClSID)
        {
            // Returns true when the HKEY_CLASSES_ROOT subkey named by sClSID can be opened, and
            // false otherwise.
            RegistryKey existRegKey = Registry.ClassesRoot;
            string RegPath = sClSID;
            RegistryKey RegKey = existRegKey.OpenSubKey(RegPath);
            if (RegKey != null)
            {
                return true;
            }
            else  //未安装查找注册表
            {
                return false;
            }
        }







        /// <summary>
        /// word转换pdf
        /// </summary>
        /// <param name="inputFile">
        /// word文件为doc,docx文件
        /// </param>
        /// <returns>
        /// 若中间没有错误则正确创建成功pdf文件，否则保留原始文件
        /// </returns>
        private int ConvertWord2Pdf(string inputFile, ref string outputFile)
        {

            // Returns 0 with outputFile set to the PDF path, or to the unchanged input for
            // non-Word files, and -1 on a failed conversion. The PDF is written beside the source
            // under the same base name.
            Program.WriteLogFile("strLogMsgchushihua ", Program.LogLevel.MoreDetailLog);
            string strLogMsg = "";

            try
            {
                Program.WriteLogFile("查询", Program.LogLevel.MoreDetailLog);
                string ext = Path.GetExtension(inputFile);
                Program.WriteLogFile("office ", Program.LogLevel.MoreDetailLog);

                // The match is a substring test on the lowercased extension. ".doc", ".DOCX" and
                // ".docm" are all converted, while ".pdf" returns 0 at once with outputFile equal
                // to inputFile.
                if (ext.ToLower().IndexOf("doc") == -1)
                {
                    Program.WriteLogFile("非word不转换", Program.LogLevel.SimpleLog);
                    outputFile = inputFile;
                    return 0;

                }

                _ProgressForm.SetProgressPos("进行Office转换为PDF.......", 12);
                string filename = Path.GetFileNameWithoutExtension(inputFile);
                string path = Path.GetDirectoryName(inputFile);
                // Example: C:\in\report.docx gives C:\in\report.pdf, which overwrites a PDF of
                // that name if the converter allows it.
                outputFile = path + "\\" + filename + ".pdf";

                //注册表位置检查是否存在16 版本
                string stroffice2016query = @"SOFTWARE\\Microsoft\\Office\\16.0\\";
                RegistryKey folder = Registry.LocalMachine;
                strLogMsg = "检测查询office 2016";
                RegistryKey run = folder.OpenSubKey(stroffice2016query);

                int stats = 0;
                // When this HKEY_LOCAL_MACHINE subkey opens, the command-line tool does the
                // conversion and its status is returned directly, with no fallback.
                if (run != null)
                {
                    Program.WriteLogFile("查询到有安装office 2016", Program.LogLevel.SimpleLog);
                    stats = P_CMDWord2Pdf(inputFile, outputFile);
                    return stats;
                }

                //查询office版本   15.0  2013 16.0  2016


                if (iCheckOfficeVersion() == 0)
                {
                    // Word interop is used when iCheckOfficeVersion reports 0. A false result from
                    // WordtoPdf becomes -1.
                    Program.WriteLogFile("利用office转换", Program.LogLevel.SimpleLog);
                    Microsoft.Office.Interop.Word.WdExportFormat exportFormatPDF = Microsoft.Office.Interop.Word.WdExportFormat.wdExportFormatPDF;
                    if (WordtoPdf(inputFile, outputFile, exportFormatPDF))
                        return 0;
                    else return -1;
                }
                else if (isWpsInstall()) //未安装office查询WPS是否安装
                {
                    // When the registry check finds the other office suite, the same interop call
                    // is tried.
                    Program.WriteLogFile("利用控件转换", Program.LogLevel.SimpleLog);
                    // wps转换
                    Microsoft.Office.Interop.Word.WdExportFormat exportFormatPDF = Microsoft.Office.Interop.Word.WdExportFormat.wdExportFormatPDF;
                    if (WordtoPdf(inputFile, outputFile, exportFormatPDF))
                        return 0;
                    else return -1;
                }
                else
                {
                    Program.WriteLogFile("IEext进行转换", Program.LogLevel.SimpleLog);
                    // Aspose.Words is the converter used when neither office suite is found.
                    Aspose.Words.Document doc = new Aspose.Words.Document(inputFile);
                    Aspose.Words.Saving.PdfSaveOptions opts = new Aspose.Words.Saving.PdfSaveOptions();
                    opts.Compliance = Aspose.Words.Saving.PdfCompliance.Pdf17;//设为pdf1.7，兼容office2016转换的格式
                    doc.Save(outputFile, opts);
                    return 0;
                }
            }
            catch (Aspose.Words.UnsupportedFileFormatException ex)
            {
                // A format Aspose.Words cannot read resets outputFile to the input and returns -1
                // after showing the message.
                strLogMsg = "不支持的Word文件格式:" + ex.Message + "\n文件名：" + inputFile;
                MessageBox.Show(strLogMsg, "聚安PDF签章");
                Program.WriteLogFile(strLogMsg, Program.LogLevel.NoLog);
                outputFile = inputFile;
                return -1;


            }

            catch (Exception)
            {
                // Any other exception, including one from the interop paths, retries the
                // conversion with Aspose.Words. An exception thrown inside this handler passes to
                // the caller.
                Program.WriteLogFile("IEext进行转换", Program.LogLevel.SimpleLog);
                Aspose.Words.Document doc = new Aspose.Words.Document(inputFile);
                Aspose.Words.Saving.PdfSaveOptions opts = new Aspose.Words.Saving.PdfSaveOptions();
                opts.Compliance = Aspose.Words.Saving.PdfCompliance.Pdf17;//设为pdf1.7，兼容office2016转换的格式
                doc.Save(outputFile, opts);
                return 0;
            }
        }




    }
}

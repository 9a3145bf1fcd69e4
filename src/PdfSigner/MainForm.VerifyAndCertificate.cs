/*
 * Verifies the signatures of the open PDF, picks the certificate used for signing, and calls a
 * seal-authorization web service. VerifyPdfSignature reads the file with iTextSharp and walks each
 * signature name. Signatures that the reader reports as OES are checked by comparing an SM3 hash
 * of their signed byte ranges with the stored hash and then asking the seal server. All other
 * signatures are checked through PdfPkcs7. Each outcome is written into matching _alSignList
 * entries and shown in a message box. Certificate selection fills CertBySelect, and the four
 * service methods sign each request with an MD5 of appid, time and secret.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using HxSKF;
using HxSM2Sharp;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1.X509;

namespace PdfSigner
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region 验证文件签章
        /// <summary>
        /// Returns true when the file has no signatures or no checked signature is found modified,
        /// and false otherwise or on any exception. An empty p_strSignName checks every signature,
        /// while a name restricts the check to that one. p_bSilent suppresses the message boxes
        /// except in two cases: a full check where no signature covers the whole document, and an
        /// exception.
        /// </summary>
        private bool VerifyPdfSignature(string p_strSignName, bool p_bSilent)
        {
            // Declared outside the try because it is set by any checked signature that covers the
            // whole document, and read after the loop to decide whether a silent full check must
            // still show its result.
            bool bHasWholeSignature = false;

            try
            {
                bool bRetValue = true;
                Program.WriteLogFile("进入函数VerifyPdfSignature,参数：p_strSignName" + p_strSignName, Program.LogLevel.DetailLog);
                Program.WriteLogFile("当前文件：" + GetCurUseFileName(), Program.LogLevel.MoreDetailLog);
                // The reader is closed before each normal return, including the early return when
                // there are no signatures.
                iTextSharp.text.pdf.PdfReader pdfReader = new iTextSharp.text.pdf.PdfReader(GetCurUseFileName(), _PdfPassword);
                iTextSharp.text.pdf.AcroFields af = pdfReader.AcroFields;
                List<string> names = af.GetSignatureNames(iEnComVerSig); ;
                // A document with no signatures counts as a successful verification.
                if (names.Count == 0)
                {
                    if (!p_bSilent) { System.Windows.Forms.MessageBox.Show("文档中没有任何签章", "验证提示", MessageBoxButtons.OK, MessageBoxIcon.Information); }
                    Program.WriteLogFile("退出函数VerifyPdfSignature,文档中没有任何签章", Program.LogLevel.DetailLog);
                    pdfReader.Close();
                    return true;
                }

                string strResult = "";
                for (int k = 0; k < names.Count; ++k)
                {
                    string name = names[k];
                    // k is zero-based here, so the first of three signatures logs as 0/3, and
                    // names filtered out below are still logged.
                    Program.WriteLogFile("开始验证签名," + k.ToString() + "/" + names.Count.ToString() + "," + name, Program.LogLevel.DetailLog);
                    // With a specific name requested, every other signature is skipped before any
                    // text is added, so the result holds only that signature.
                    if (p_strSignName != "" && p_strSignName != name) continue;
                    // The separator goes only between entries, never before the first one.
                    if (strResult != "")
                    {
                        strResult += "\n" + "===========================================" + "\n";
                    }
                    // A false value means revisions were appended after this signature. The result
                    // text notes that later changes exist, but this alone does not mark the
                    // signature as modified.
                    bool bRevisionOK = af.SignatureCoversWholeDocument(name);
                    if (bRevisionOK) bHasWholeSignature = true;
                    Program.WriteLogFile("Signature name: " + name, Program.LogLevel.DetailLog);
                    Program.WriteLogFile("Signature covers whole document: " + bRevisionOK.ToString(), Program.LogLevel.DetailLog);
                    Program.WriteLogFile("Document revision: " + (af.GetRevision(name)).ToString() + " of " + af.TotalRevisions.ToString(), Program.LogLevel.DetailLog);
                    iTextSharp.text.pdf.PdfDictionary dic = af.GetSignatureDictionary(name, 0);
                    var sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    // Runs the SHA-1 walk over this signature's byte ranges. The digest is left in
                    // sha.
                    ComputerVerifyHash(pdfReader, dic, sha);
                    /**验证文件**/
                    bool bDocModified = true;
                    string strSignTime = "";
                    string strSubjectCN = "";
                    if (af.IsOesSignature(name, 0))
                    {
                        iTextSharp.text.pdf.PdfDictionary v = af.GetSignatureDictionary(name, 0);
                        // A missing dictionary skips this name entirely: no result text is added
                        // for it, no _alSignList update is made, and bRetValue is left unchanged.
                        if (v == null) continue;
                        string strSignHash = af.GetOesHash(name);
                        string strHash = ComputerVerifyHashSm3(pdfReader, v);
                        Program.WriteLogFile("验签时strSignHash == " + strSignHash + "strHash == " + strHash, Program.LogLevel.DetailLog);
                        // Both sides are base64 strings. The seal server is consulted only when
                        // the locally computed SM3 hash equals the stored one.
                        if (strHash.Equals(strSignHash))
                        {
                            // The endpoint is the SealSvr setting followed by the verification
                            // path. The request carries a fourteen-digit yyyyMMddHHmmss local
                            // time.
                            string uriAddr = ConfigurationManager.AppSettings.Get("SealSvr") + "/apiV2/verifySesSignature";
                            string time = DateTime.Now.ToLocalTime().ToString("yyyyMMddHHmmss");
                            string p_Pesigndata = af.GetSesSignature(name);
                            string appId = "<SES_APP_ID>";
                            string secret = "<SES_APP_SECRET>";
                            if (VerifySeSealFile(uriAddr, appId, time, secret, name, p_Pesigndata))
                            {
                                Program.WriteLogFile("调用接口验签成功", Program.LogLevel.DetailLog);
                                bDocModified = false;
                            }
                            else
                            {
                                Program.WriteLogFile("调用接口验签失败", Program.LogLevel.DetailLog);
                                bDocModified = true;
                            }
                        }
                        byte[] buf = new byte[3000];
                        Int32 tssize = 0;
                        // GetTimestamp fills buf with the timestamp token and reports its size in
                        // tssize. A false return leaves the time text empty.
                        bool isHaveTime = af.GetTimestamp(name, ref buf, out tssize);
                        if (isHaveTime)
                        {
                            // The token is parsed as CMS signed data. Its GenTime is then shifted
                            // by a fixed eight hours and labeled with the local standard zone
                            // name, rather than converted through the local zone.
                            CmsSignedData sgd = null;
                            TimeStampToken tt = null;
                            try
                            {
                                sgd = new CmsSignedData(buf);
                                tt = new TimeStampToken(sgd);
                            }
                            catch (System.Exception ex)
                            {
                                // A token that cannot be parsed aborts the whole verification. The
                                // outer catch shows the message and returns false.
                                throw (new Exception("解析TimeStampToken失败: " + ex.Message, ex));
                            }

                            // The TSA name (optional) is read as an X509Name and its first O value is
                            // shown; without a name or an O field the provider is left blank.
                            strSignTime = string.Format("\n时间戳时间：{0}[{1}]\n\n时间戳提供者：{2}",
                                tt.TimeStampInfo.GenTime.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss"), TimeZone.CurrentTimeZone.StandardName,
                                TsaOrganization(tt));
                        }
                        else
                        {
                            strSignTime = "";
                        }
                        // OES signatures take the signer name from the field's own certificate CN
                        // rather than from a PKCS#7 structure.
                        strSubjectCN = af.GetCertCN(name);
                        Program.WriteLogFile("Subject: " + strSubjectCN, Program.LogLevel.DetailLog);
                    }

                    else
                    {
                        Program.WriteLogFile("0", Program.LogLevel.DetailLog);
                        // VerifySignature builds the PdfPkcs7 for this field. Its Verify call
                        // below checks the signed digest against the document bytes.
                        iTextSharp.text.pdf.PdfPkcs7 pkcs = af.VerifySignature(name);
                        Program.WriteLogFile("1", Program.LogLevel.DetailLog);
                        DateTime paireddate = pkcs.SignDate;

                        // A timestamp token supplies a TSA time converted to local time. Without
                        // one, the signer's claimed SignDate is shown instead.
                        if (pkcs.TimeStampToken != null)
                        {
                            DateTime timeStampDate = System.TimeZone.CurrentTimeZone.ToLocalTime(pkcs.TimeStampDate);
                            strSignTime = string.Format("\n时间戳时间：{0}[{1}]" + "\n时间戳提供者：{2}",
                                timeStampDate.ToString("yyyy-MM-dd HH:mm:ss"), TimeZone.CurrentTimeZone.StandardName,
                                TsaOrganization(pkcs.TimeStampToken));

                        }
                        else
                        {
                            strSignTime = string.Format("\n签章时间：{0}", paireddate.ToString("yyyy-MM-dd HH:mm:ss"));
                        }


                        byte[] bSign = pkcs.GetSignedDigest();

                        // Verify returns true when the digest matches, so the result is inverted
                        // into the modified flag.
                        bDocModified = !pkcs.Verify();
                        // Trailing NUL characters that some certificates carry in the CN are
                        // trimmed before display.
                        strSubjectCN = iTextSharp.text.pdf.PdfPkcs7.GetSubjectFields(pkcs.SigningCertificate).GetField("CN").TrimEnd('\0');
                        Program.WriteLogFile("Subject: " + iTextSharp.text.pdf.PdfPkcs7.GetSubjectFields(pkcs.SigningCertificate).GetField("CN"), Program.LogLevel.DetailLog);
                    }


                    // Any single modified signature makes the whole call return false. Nothing
                    // sets bRetValue back to true.
                    if (bDocModified == true) bRetValue = false;

                    // Every SignInfo whose SignName matches is updated, so duplicate entries all
                    // receive the same result.
                    foreach (SignInfo it in _alSignList)
                    {
                        if (it.SignName == name)
                        {
                            it.VerifiedResult = (!bDocModified);
                        }
                    }

                    Program.WriteLogFile("2", Program.LogLevel.DetailLog);
                    Program.WriteLogFile("Document modified: " + (bDocModified ? "True" : "False"), Program.LogLevel.DetailLog);
                    // Each entry lists the signer, an indented time line, and the modified or
                    // unmodified text. It adds a note about later changes when the signature does
                    // not cover the whole document.
                    strResult += "签章人：" + strSubjectCN + "\r\n" +
                                 "                                                            " + strSignTime + "\r\n" + "\r\n" +
                                 ((bDocModified == true) ? "该签章保护的文档内容已被修改" : "该签章保护的文档内容未被修改") +
                                 ((bRevisionOK == true) ? "" : ",但是之后有修改") +
                                 "\r\n" + "\r\n" +
                                 "                                                            " + "";
                }

                // In a full check where no signature covers the whole document, the result is
                // shown even when p_bSilent is set.
                if (p_strSignName == "")
                {
                    if (bHasWholeSignature)
                    {
                        if (!p_bSilent) { MessageBox.Show(strResult, "聚安PDF签章--验证结果", MessageBoxButtons.OK, MessageBoxIcon.Information); }
                    }
                    else
                    {
                        MessageBox.Show(strResult, "聚安PDF签章--验证结果", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }                
                else
                {
                    if (!p_bSilent) { MessageBox.Show(strResult, "聚安PDF签章--验证结果", MessageBoxButtons.OK, MessageBoxIcon.Information); }
                }

                Program.WriteLogFile("验证结果:" + strResult, Program.LogLevel.MoreDetailLog);
                pdfReader.Close();
                return bRetValue;
            }
            catch (System.Exception ex)
            {
                // Errors are always shown, whatever p_bSilent says, and the call reports failure.
                MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile("函数VerifyPdfSignature出现异常：" + ex.Message, Program.LogLevel.NoLog);
                return false;
            }
        }

        /// <summary>The first O of the time stamp's TSA name; "" when the token names no TSA (it is optional) or the name has no O.</summary>
        private static string TsaOrganization(TimeStampToken token)
        {
            if (token.TimeStampInfo.Tsa == null)
                return "";
            // The cast expects the TSA GeneralName to hold a directory name. Another name form
            // would throw, and VerifyPdfSignature's outer catch would report it.
            var o = ((X509Name)token.TimeStampInfo.Tsa.Name).GetValueList(X509Name.O);
            return o.Count == 0 ? "" : o[0];
        }

        /// <summary>
        /// Hashes with SM3 the file bytes listed in the signature dictionary's /ByteRange and
        /// returns the digest as base64. SM3 gives 32 bytes, which become 44 base64 characters.
        /// /ByteRange holds offset and length pairs, so [0 1000 5000 200] hashes bytes 0 to 999 and
        /// 5000 to 5199, skipping the embedded signature between them.
        /// </summary>
        string ComputerVerifyHashSm3(iTextSharp.text.pdf.PdfReader reader, iTextSharp.text.pdf.PdfDictionary v)
        {
            iTextSharp.text.pdf.PdfArray indexArray = null;
            iTextSharp.text.pdf.RandomAccessFileOrArray raf = reader.SafeFile;

            indexArray = (iTextSharp.text.pdf.PdfArray)iTextSharp.text.pdf.PdfReader.GetPdfObject(v.Get(iTextSharp.text.pdf.PdfName.Byterange));
            raf = reader.SafeFile;

            try
            {

                SM3Digest sm3 = new SM3Digest();
                // The reader's file is reopened for this pass and closed again in the finally
                // block.
                raf.ReOpen();
                byte[] buf = new byte[8192];
                System.Collections.Generic.IList<iTextSharp.text.pdf.PdfObject> tt = indexArray.ArrayList;
                for (int i = 0; i < tt.Count; ++i)
                {
                    int idx = ((iTextSharp.text.pdf.PdfNumber)tt[i]).IntValue;
                    // The pre-increment consumes the length of the pair, so entries must come in
                    // offset and length pairs.
                    int length = ((iTextSharp.text.pdf.PdfNumber)tt[++i]).IntValue;
                    raf.Seek(idx);
                    while (length > 0)
                    {
                        // Each range is read in chunks of at most 8192 bytes. A length of 20000 is
                        // read as 8192, 8192 and 3616.
                        int n = raf.Read(buf, 0, Math.Min(length, buf.Length));
                        // A short file ends the range early, and only the bytes actually read are
                        // hashed.
                        if (n <= 0)
                            break;
                        length -= n;
                        sm3.BlockUpdate(buf, 0, n);
                    }
                }
                byte[] result = new byte[sm3.GetDigestSize()];
                sm3.DoFinal(result, 0);
                string strHash = Convert.ToBase64String(result);
                return strHash;
            }
            finally
            {
                try
                {
                    // Close errors are swallowed so they cannot replace the returned hash or an
                    // exception already in flight.
                    raf.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Performs the same /ByteRange walk as ComputerVerifyHashSm3 but feeds the caller's
        /// HashAlgorithm. It returns nothing, and the digest is left in sha.Hash for the caller.
        /// </summary>
        void ComputerVerifyHash(iTextSharp.text.pdf.PdfReader reader, iTextSharp.text.pdf.PdfDictionary v, System.Security.Cryptography.HashAlgorithm sha)
        {
            iTextSharp.text.pdf.PdfArray indexArray = null;
            iTextSharp.text.pdf.RandomAccessFileOrArray raf = reader.SafeFile;

            indexArray = (iTextSharp.text.pdf.PdfArray)iTextSharp.text.pdf.PdfReader.GetPdfObject(v.Get(iTextSharp.text.pdf.PdfName.Byterange));
            raf = reader.SafeFile;

            try
            {
                raf.ReOpen();
                byte[] buf = new byte[8192];
                System.Collections.Generic.IList<iTextSharp.text.pdf.PdfObject> tt = indexArray.ArrayList;

                for (int i = 0; i < tt.Count; ++i)
                {
                    int idx = ((iTextSharp.text.pdf.PdfNumber)tt[i]).IntValue;
                    int length = ((iTextSharp.text.pdf.PdfNumber)tt[++i]).IntValue;
                    raf.Seek(idx);
                    while (length > 0)
                    {
                        int n = raf.Read(buf, 0, Math.Min(length, buf.Length));
                        if (n <= 0)
                            break;
                        length -= n;
                        // Each chunk is added incrementally. The output buffer is the input
                        // buffer, and nothing is read back from it.
                        sha.TransformBlock(buf, 0, n, buf, 0);
                    }
                }
                // A zero-length final block finishes the hash so that sha.Hash becomes available.
                sha.TransformFinalBlock(buf, 0, 0);
            }
            finally
            {
                try
                {
                    raf.Close();
                }
                catch
                {
                }
            }
        }



        #endregion

        //单击选择签名位置
        private void ClickToSign()
        {
            Program.WriteLogFile("进入函数ClickToSign", Program.LogLevel.MoreDetailLog);
            // Puts the page view into placement mode: a cross cursor, _bSigning set, and the
            // toolbar and main menu disabled. The user is then told that a left click places the
            // seal and a right click cancels.
            pbPdfPageImg.PictureBox.Cursor = System.Windows.Forms.Cursors.Cross;
            _bSigning = true;
            toolStripPdfFileTool.Enabled = false;
            menuMainStrip.Enabled = false;

            //弹出询问点击位置
            DialogResult r = System.Windows.Forms.MessageBox.Show(this, "请点击鼠标左键选择签名图章位置，点击右键取消签名", "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Program.WriteLogFile("退出函数ClickToSign", Program.LogLevel.MoreDetailLog);
        }

        private X509Certificate2 GetCurSignCertByStrDerCert(string p_strCert)
        {
            Program.WriteLogFile("进入函数GetCurSignCertByStrDerCert,参数p_strCert=" + p_strCert, Program.LogLevel.MoreDetailLog);
            // The string is turned into bytes by StrHelper.Str2AscArr and parsed as a certificate
            // only to learn its serial number.
            X509Certificate2 x509 = new X509Certificate2(StrHelper.Str2AscArr(p_strCert));

            X509Store xStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            xStore.Open(OpenFlags.ReadOnly);
            X509Certificate2 cert = null;
            // The current user's personal store is searched by serial number alone. The first
            // match is returned, or null when none matches.
            foreach (X509Certificate2 c in xStore.Certificates)
            {
                if (c.SerialNumber == x509.SerialNumber)
                {
                    cert = c;
                    break;
                }
            }
            Program.WriteLogFile("退出函数GetCurSignCertByStrDerCert,返回值=" + (cert == null ? "空" : cert.ToString()), Program.LogLevel.DetailLog);
            return cert;
        }

        /// <summary>
        /// 使用证书进行签章
        /// </summary>
        private void GetCertByMySelf()
        {
            // Sources are tried in order. A non-empty m_Cert is loaded as a base64 PFX. Otherwise,
            // when m_iIsUkey is 1, the key-device dialog is used. Failing both, a QR-code dialog
            // runs.
            if (m_Cert != "" && m_Cert != null)
            {
                byte[] certAscii = Convert.FromBase64String(m_Cert);
                CertBySelect = new X509Certificate2(certAscii, "<PFX_PASSWORD>");
            }
            else
            {
                if (m_iIsUkey == 1)                //如果是ukey签名 调用ukey设备弹框选择证书
                {
                    GetCertByMySelf(null);
                }
                else
                {
                    ShowPicture Qrcode = new ShowPicture(m_Appid, m_Secret);
                    Qrcode.StartPosition = FormStartPosition.CenterScreen;
                    Qrcode.ShowDialog();
                    // The QR dialog's results replace m_Uuid, m_Cert, m_Signdata and m_CertSn,
                    // even when it returns no certificate.
                    m_Uuid = Qrcode.m_Uuid;
                    m_Cert = Qrcode.m_Cert;
                    m_Signdata = Qrcode.m_Signdata;
                    m_CertSn = Qrcode.m_CertSn;
                    if (m_Cert != null)
                    {
                        m_iIsUkey = 0;
                        byte[] certAscii = Convert.FromBase64String(m_Cert);
                        CertBySelect = new X509Certificate2(certAscii, "<PFX_PASSWORD>");
                    }
                    // When GetCcert returns 0, the device path runs after any QR certificate was
                    // loaded, and it can replace CertBySelect with the device certificate, the
                    // test certificate or null.
                    int T = GetCcert();
                    if (T == 0)
                    {
                        m_iIsUkey = 1;
                        GetCertByMySelf(null);
                    }
                }
            }
        }
        /// <summary>
        /// 使用UKEY证书进行签章
        /// </summary>
        private void GetCertByMySelf(X509Certificate2 p_cert)
        {
            //UKEY情况下弹出UKEY证书选择框
            byte[] cert = new byte[4096];
            // The key exports into a fixed 4096-byte buffer, and the whole buffer is handed to the
            // X509Certificate2 constructor; with no key or a failed export (nonzero) none is listed.
            int nRet = HxSKFHelper.Hx_SM2ExprotCertificateV2(cert);
            X509Certificate2 SignCertY = nRet == 0 ? new X509Certificate2(cert) : null;

            // The collection holds at most the single exported certificate. The selection dialog
            // is shown even when the collection is empty.
            X509Certificate2Collection collection = new X509Certificate2Collection(); //创建证书集合，为展示证书仓库做准备
            if (SignCertY != null)
                collection.Add(SignCertY);
            //弹出证书选择框
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(collection, "证书选择", "请选择需要使用的证书！", X509SelectionFlag.SingleSelection);
            if (scollection.Count > 0)
            {
                CertBySelect = scollection[0];
            }
            else
            {
                // With nothing picked, the user may fall back to dzqztest.pfx in the startup
                // folder. Answering No leaves CertBySelect null.
                if (System.Windows.Forms.MessageBox.Show("没有选中证书，是否使用默认测试证书？", "聚安PDF签章", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    string certname = System.Windows.Forms.Application.StartupPath + "\\dzqztest.pfx";
                    CertBySelect = new X509Certificate2(certname, "<PFX_PASSWORD>");
                }
                else
                    CertBySelect = null;
            }
        }
        /// <summary>
        /// 验证账号密码
        /// </summary>
        private void GetAuthInfo()
        {
            // The password is cleared before the modal dialog so that a previous entry is not
            // shown again.
            authInfoInputDlg.UserPwd = "";
            authInfoInputDlg.ShowDialog();
        }
        private void GetServersURL()
        {
            // Both URLs use plain http with the trimmed SealSvr value as host, followed by a fixed
            // path.
            string serverIP = ConfigurationManager.AppSettings["SealSvr"].Trim();
            UserInfoUrl = "http://" + serverIP + "/tseal/external/getCertuserSealAction.do";
            ThumbnailUrl = "http://" + serverIP + "/tseal/external/seal-rest.do?";
        }

        /// <summary>
        /// 封藏自定义接口方法
        /// </summary>
        public int queryClientAuthorize(SealServer.CheckUseSealAuthorizeOut parmOut, SealServer.CheckUseSealAuthorizeIn parmIn)
        {
            // myIn is the caller's own object. The copies of certBase64 and the other fields are
            // self-assignments, and the caller sees the appid, time and hashdata set here.
            SealServer.CheckUseSealAuthorizeIn myIn = parmIn;
            SealServer.CheckUseSealAuthorizeOut myOut = parmOut;

            String myt8one = "<AUTH_APP_SECRET>";

            myIn.appid = "<AUTH_APP_ID>";
            myIn.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            myIn.certBase64 = parmIn.certBase64;
            myIn.fileName = parmIn.fileName;
            myIn.userName = parmIn.userName;
            myIn.sealId = parmIn.sealId;
            myIn.mobile = parmIn.mobile;
            // The MD5 hex of appid, time and secret joined with no separator is lowercased, giving
            // 32 lowercase hex characters that the server can recompute.
            myIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(myIn.appid + myIn.time + myt8one, "MD5").ToLower();

            // A new CSealService is built from the sealAuthorize_server setting on each call and
            // stored in SealService. The service fills myOut, which is the caller's parmOut, and
            // its status code is returned.
            SealService = new SealServer.CSealService(ConfigurationManager.AppSettings["sealAuthorize_server"]);
            Program.WriteLogFile("获取应用服务地址:ex=" + SealService?.ToString(), Program.LogLevel.SimpleLog);
            int ret = SealService.ServiceCallByJson("/api/queryClientAuthorize", myIn, myOut);
            return ret;
        }
        /// <summary>
        /// 提交授权方法
        /// </summary>
        public int fileApplyAuth(SealServer.fileApplyAuthOut parmOut, SealServer.fileApplyAuthIn parmIn)
        {
            // Works like queryClientAuthorize, but the request is signed with the form's own
            // m_Appid and m_Secret and carries sealName instead of mobile.
            SealServer.fileApplyAuthIn myIn = parmIn;
            SealServer.fileApplyAuthOut myOut = parmOut;
            String myt8one = m_Secret;
            myIn.appid = m_Appid;
            myIn.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            myIn.certBase64 = parmIn.certBase64;
            myIn.fileName = parmIn.fileName;
            myIn.userName = parmIn.userName;
            myIn.sealId = parmIn.sealId;
            myIn.sealName = parmIn.sealName;
            myIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(myIn.appid + myIn.time + myt8one, "MD5").ToLower();

            SealService = new SealServer.CSealService(ConfigurationManager.AppSettings["sealAuthorize_server"]);
            Program.WriteLogFile("获取应用服务地址:ex=" + SealService?.ToString(), Program.LogLevel.SimpleLog);
            int ret = SealService.ServiceCallByJson("/api/fileApplyAuth", myIn, myOut);

            return ret;
        }
        public int getFileApplyAuth(SealServer.getfileApplyAuthOut parmOut, SealServer.getfileApplyAuthIn parmIn)
        {
            // Looks up an authorization result by applicationNumber. The request is signed the
            // same way, and the caller's in and out objects are used in place.
            SealServer.getfileApplyAuthIn myIn = parmIn;
            SealServer.getfileApplyAuthOut myOut = parmOut;
            String myt8one = "<AUTH_APP_SECRET>";
            myIn.appid = "<AUTH_APP_ID>";
            myIn.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            myIn.applicationNumber = parmIn.applicationNumber;
            myIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(myIn.appid + myIn.time + myt8one, "MD5").ToLower();

            SealService = new SealServer.CSealService(ConfigurationManager.AppSettings["sealAuthorize_server"]);
            Program.WriteLogFile("获取应用服务地址:ex=" + SealService?.ToString(), Program.LogLevel.SimpleLog);
            int ret = SealService.ServiceCallByJson("/api/getFileAuthorizeResult", myIn, myOut);
            return ret;
        }

        /// <summary>
        /// 标记签章已经使用
        /// </summary>
        /// <param name="Num">申请编号</param>
        /// <returns>服务调用返回值</returns>
        public int setUsed(string Num)
        {
            // Unlike the other three calls, this one builds fresh request and response objects, so
            // the caller sees only the status code, and the service address is not logged.
            SealServer.fileSignatureUsedIn myIn = new SealServer.fileSignatureUsedIn();
            SealServer.fileSignatureUsedOut myOut = new SealServer.fileSignatureUsedOut();
            String myt8one = "<AUTH_APP_SECRET>";
            myIn.appid = "<AUTH_APP_ID>";
            myIn.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            myIn.applicationNumber = Num;
            myIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(myIn.appid + myIn.time + myt8one, "MD5").ToLower();

            SealService = new SealServer.CSealService(ConfigurationManager.AppSettings["sealAuthorize_server"]);
            int ret = SealService.ServiceCallByJson("/api/fileSignatureUsed", myIn, myOut);
            return ret;
        }
    }
}

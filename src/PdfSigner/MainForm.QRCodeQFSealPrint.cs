/*
 * Implements three main-form actions: attaching a QR code to an existing signature, adding or
 * removing a QF seal across pages, and printing with server-side print authorization. The QR and
 * QF actions first refuse to run while multi-page seals are pending in _ltMPPreList, and read the
 * selected entry by looking up _CurSignInfo in _alSignList. When the alwaysseal or alwaysprint
 * setting is "0", an action stops if VerifyPdfSignature reports an invalid signature. Server work
 * goes through SealService.ServiceCall with a ParamIn/ParamOut pair; on a nonzero return or a
 * RetCode other than "0", the code shows a message, logs it, hides _ProgressForm and stops.
 * Printing shares m_iMaxPrintCopies and authInfoInputDlg: AuthSealPrint loads the remaining copy
 * quota before a job and FinishSealPrint reports the printed copies afterwards and subtracts them.
 */
using System;
using System.IO;
using System.Configuration;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Net.Sockets;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Collections;
using System.Text;

using System.Security;

using Newtonsoft.Json.Linq;
using SealServer;

using HxPdfSignLib;




namespace PdfSigner
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Toggles a QR code on the selected signature. If one already exists for its SignId, it is
        /// removed after the user proves ownership with the same certificate. Otherwise the QR
        /// image is fetched and saved to ImagePath, the signature's identity is copied into form
        /// fields, a pre-sign call is made for its seal type, and ClickToSign takes over. Any
        /// exception hides the progress form and is shown and logged.
        /// </summary>
        private void tsmicmAddQRCode_Click(object sender, EventArgs e)
        {
            try
            {
                // Pending multi-page seals block new work, so the user must save them first.
                if (_ltMPPreList.Count > 0)
                {
                    MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                    return;
                }

                // If _CurSignInfo were not in the list, IndexOf would give -1 and the indexer
                // would throw into the catch below.
                int idx = _alSignList.IndexOf(_CurSignInfo);
                SignInfo pSignInfo = (SignInfo)_alSignList[idx];

                Program.WriteLogFile("start add QRCode,signid=" + pSignInfo.SignId, Program.LogLevel.SimpleLog);

                // A match means this signature already has a QR code, so the click acts as a
                // delete instead.
                SignInfo signInfo = SearchQRSignInfoBySignId(pSignInfo.SignId);
                if (signInfo != null)
                {
                    // GetCertByMySelf sets CertBySelect; a null result ends the click without a
                    // message.
                    GetCertByMySelf();
                    if (CertBySelect == null)
                    {
                        return;
                    }
                    else if (signInfo.CertContent == Convert.ToBase64String(CertBySelect.RawData))
                    {
                        RemoveSignature(signInfo.SignName);

                        return;
                    }
                    else
                    {
                        MessageBox.Show("亲，没有找到对应企业的数字证书，不能删除该印章。请插入对应企业数字证书后，进行印章删除。");

                        return;
                    }
                }
                // The QR service is keyed on SignId, so a signature without one cannot be
                // extended.
                if (pSignInfo.SignId == null)
                {
                    MessageBox.Show("老版本PDF签章格式，不支持添加二维码", "聚安PDF签章");

                    return;
                }
                // A QR entry itself cannot receive another QR code.
                if (pSignInfo.SealSignType == SealSignType.QRCODE)
                {
                    MessageBox.Show("二维码上不能重复添加二维码", "聚安PDF签章");

                    return;
                }

                // Only the exact value "0" turns on the check; any other value, or a missing key,
                // skips verification.
                if (ConfigurationManager.AppSettings["alwaysseal"] == "0")
                {
                    if (!VerifyPdfSignature("", true))
                    {
                        MessageBox.Show("文档中存在无效签名，无法添加二维码", "聚安PDF签章");

                        return;
                    }
                }

                Program.WriteLogFile("条件判断完成", Program.LogLevel.SimpleLog);

                // DoEvents lets the progress form paint before the blocking server call.
                _ProgressForm.Show();
                this._ProgressForm.SetProgressPos("获取二维码内容。。。。。。", 10f);
                Program.WriteLogFile("即将发送服务器00:signid=" + pSignInfo.SignId, Program.LogLevel.SimpleLog);
                Application.DoEvents();

                string strMsg = ""; 

                //1、获取二维码图片，并保存到临时目录中
                Program.WriteLogFile("即将发送服务器0:signid=" + pSignInfo.SignId, Program.LogLevel.SimpleLog);

                SealServer.DownloadQRCodeParamIn getQRCodeParamIn = new SealServer.DownloadQRCodeParamIn();
                SealServer.DownloadQRCodeParamOut getQRCodeParamOut = new SealServer.DownloadQRCodeParamOut();

                Program.WriteLogFile("即将发送服务器1:signid=" + pSignInfo.SignId, Program.LogLevel.SimpleLog);

                // The QR image is requested at 496 by 496 for this SignId; the sizes are sent as
                // strings.
                getQRCodeParamIn.m_strSignId = pSignInfo.SignId;
                getQRCodeParamIn.m_strHeight = "496";
                getQRCodeParamIn.m_strWidth = "496";

                Program.WriteLogFile("即将发送服务器:" + getQRCodeParamIn.ToParamInStream(), Program.LogLevel.SimpleLog);

                // A return of 0 means only that the call went through; the service's own result is
                // in m_strRetCode, where "0" means success, so both are checked.
                int ret = SealService.ServiceCall(
                    "/tseal/external/getQRCodeImg.do",

                    getQRCodeParamIn,
                    getQRCodeParamOut);
                if (ret != 0)
                {
                    strMsg = "二维码生成失败1:" + ret.ToString();

                    MessageBox.Show(strMsg, "聚安PDF签章");

                    Program.WriteLogFile(strMsg + ":input xml:" + getQRCodeParamIn.ToParamInStream(), Program.LogLevel.SimpleLog);

                    _ProgressForm.Hide();

                    return;
                }
                else
                {
                    if (getQRCodeParamOut.m_strRetCode != "0")
                    {
                        strMsg = "二维码生成失败2:" + getQRCodeParamOut.m_strRetCode + "\n出错信息:" + SealServer.CSealService.DecodeRetMsg(getQRCodeParamOut.m_strRetMsg);

                        MessageBox.Show(strMsg, "聚安PDF签章");

                        Program.WriteLogFile(strMsg + ":input xml:" + getQRCodeParamIn.ToParamInStream(), Program.LogLevel.SimpleLog);

                        _ProgressForm.Hide();

                        return;
                    }
                    else
                    {
                        // An empty Base64 string gets its own message instead of failing inside
                        // the image decode.
                        if (getQRCodeParamOut.m_strQRCode == "")
                        {
                            strMsg = "二维码生成失败3:图像为空";

                            MessageBox.Show(strMsg, "聚安PDF签章");

                            Program.WriteLogFile(strMsg + ":input xml:" + getQRCodeParamIn.ToParamInStream(), Program.LogLevel.SimpleLog);

                            _ProgressForm.Hide();

                            return;
                        }

                        Program.WriteLogFile(new StackFrame(true).GetFileLineNumber() + "：获取二维码完成", Program.LogLevel.SimpleLog);

                        // Decodes the Base64 payload to bytes, loads them as an image and writes
                        // it to ImagePath.
                        byte[] btImage = Convert.FromBase64String(getQRCodeParamOut.m_strQRCode);
                        MemoryStream mStream = new MemoryStream(btImage);
                        Image image = Image.FromStream(mStream);
                        image.Save(ImagePath);
                    }
                }

                // From here the form-wide state describes the pending signature as a QR code, and
                // the lines below copy the certificate, seal id, signer and original SignId from
                // the signature being extended.
                m_enSealSignType = SealSignType.QRCODE;

                this._ProgressForm.SetProgressPos("获取二维码内容成功。。。。。。", 20f);
                Application.DoEvents();

                //2、远程盖章时进行扫码验证权限检查
                CertBySelect = new X509Certificate2(Convert.FromBase64String(pSignInfo.CertContent));
                m_strSealId = pSignInfo.SealId;
                m_strSignUser = pSignInfo.SignUser;
                m_strSignIdForQRCode = pSignInfo.SignId;
                m_enumSealType = pSignInfo.SealType;
                // REMOTE seals get a server pre-sign built from the document hash, the file name
                // and the auth code held by authInfoInputDlg; the SignId it returns goes into
                // m_strSignId.
                if (pSignInfo.SealType == SealType.REMOTE)
                {
                    SealServer.RemoteSealSignParamIn remoteSealSignParamIn = new SealServer.RemoteSealSignParamIn();
                    remoteSealSignParamIn.m_strDigest = this.FileHashCodeB64;
                    remoteSealSignParamIn.m_strFileName = this.UTF8FileNameOnlyB64;
                    remoteSealSignParamIn.m_strSealId = m_strSealId;
                    remoteSealSignParamIn.m_strSignedContentId = "pdfremotesignqrcode";
                    // The user cert field is "#1#", then the signer name encoded in the system
                    // default code page and Base64, then "#", then the auth code; the prefix and
                    // separators are passed as they stand.
                    remoteSealSignParamIn.m_strUserCert = "#1#" + Convert.ToBase64String(Encoding.Default.GetBytes(m_strSignUser)) + "#" + authInfoInputDlg.AuthCodeB64;
                    remoteSealSignParamIn.m_strSignId = "#";

                    SealServer.RemoteSealSignParamOut remoteSealSignParamOut = new SealServer.RemoteSealSignParamOut();
                    ret = SealService.ServiceCall(
                        "/tseal/external/remoteSignedForPdfAction.do",

                        remoteSealSignParamIn,
                        remoteSealSignParamOut);
                    this._ProgressForm.SetProgressPos("二维码预处理3。。。。。。", 50f);
                    if (ret != 0)
                    {
                        strMsg = "二维码预处理出错:ret=" + ret.ToString();

                        MessageBox.Show(strMsg, "聚安PDF签章");

                        Program.WriteLogFile(strMsg + ":input xml:" + getQRCodeParamIn.ToParamInStream(), Program.LogLevel.SimpleLog);

                        _ProgressForm.Hide();

                        return;
                    }
                    if (remoteSealSignParamOut.m_strRetCode != "0")
                    {
                        strMsg = "二维码预处理出错:ret=" + remoteSealSignParamOut.m_strRetCode + ":出错信息:" + SealServer.CSealService.DecodeRetMsg(remoteSealSignParamOut.m_strRetMsg);

                        MessageBox.Show(strMsg, "聚安PDF签章");

                        Program.WriteLogFile(strMsg + ":input xml:" + getQRCodeParamIn.ToParamInStream(), Program.LogLevel.SimpleLog);

                        _ProgressForm.Hide();

                        return;
                    }
                    this._ProgressForm.SetProgressPos("二维码预处理4。。。。。。", 60f);
                    m_strSignId = remoteSealSignParamOut.m_strSignId;
                }
                else if (m_enumSealType == SealType.LOCAL)
                {
                    GetCertByMySelf(CertBySelect);
                    if (CertBySelect == null)
                    {
                        MessageBox.Show("本地签章添加二维码请插上当时签章使用的证书（USBKey）");
                        Program.WriteLogFile("本地签章添加二维码请插上当时签章使用的证书（USBKey）", Program.LogLevel.SimpleLog);

                        _ProgressForm.Hide();

                        return;
                    }
                    // The signature and sign id fields are sent as the fixed strings shown, with
                    // the certificate just found; the SignId the server returns goes into
                    // m_strSignId.
                    SealServer.LocalSignedForPdfParamIn localSignedForPdfParamIn = new SealServer.LocalSignedForPdfParamIn();
                    localSignedForPdfParamIn.m_strFileName = UTF8FileNameOnlyB64;
                    localSignedForPdfParamIn.m_strSealId = m_strSealId;
                    localSignedForPdfParamIn.m_strSignature = "##";
                    localSignedForPdfParamIn.m_strSignedContentId = "pdflocalsignqrcode";
                    localSignedForPdfParamIn.m_strSignId = "#";
                    localSignedForPdfParamIn.m_strUserCert = System.Convert.ToBase64String(CertBySelect.RawData);

                    SealServer.LocalSignedForPdfParamOut localSignedForPdfParamOut = new SealServer.LocalSignedForPdfParamOut();
                    ret = SealService.ServiceCall(
                        "/tseal/external/localSignedForPdfAction.do",

                        localSignedForPdfParamIn,
                        localSignedForPdfParamOut);
                    this._ProgressForm.SetProgressPos("二维码预处理3。。。。。。", 50f);
                    if (ret != 0)
                    {
                        MessageBox.Show("二维码预处理:" + ret.ToString(), "聚安PDF签章");

                        Program.WriteLogFile("二维码预处理:" + ret.ToString(), Program.LogLevel.SimpleLog);

                        _ProgressForm.Hide();

                        return;
                    }
                    else if (localSignedForPdfParamOut.m_strRetCode != "0")
                    {
                        MessageBox.Show("二维码预处理：" + localSignedForPdfParamOut.m_strRetCode, "聚安PDF签章");

                        _ProgressForm.Hide();

                        return;
                    }
                    this._ProgressForm.SetProgressPos("二维码预处理完成。。。。。。", 55f);
                    m_strSignId = localSignedForPdfParamOut.m_strSignId;
                }

                // For a seal type other than REMOTE or LOCAL, no pre-sign call is made and
                // m_strSignId keeps its earlier value.
                Program.WriteLogFile(new StackFrame(true).GetFileLineNumber() + "：二维码预处理完成", Program.LogLevel.SimpleLog);

                this._ProgressForm.SetProgressPos("二维码预处理完成。。。。。。", 100f);
                _ProgressForm.Hide();

                // ClickToSign runs only after every check above has passed and the progress form
                // is hidden.
                ClickToSign();

            }
            catch (System.Exception ex)
            {
                _ProgressForm.Hide();
                MessageBox.Show("二维码添加异常：" + ex.Message, "聚安PDF签章");

                Program.WriteLogFile(new StackFrame(true).GetFileLineNumber() + "二维码添加异常：" + ex.Message, Program.LogLevel.SimpleLog);
            }
        }

        #region 切图算法
        /// &lt;summary&gt; 
        /// 图片切割
        /// &lt;/summary&gt; 
        /// &lt;param name="inputImgPath"&gt;原始图片路径&lt;/param&gt; 
        /// &lt;param name="outputDir"&gt;切割后的文件输出目录&lt;/param&gt; 
        /// &lt;param name="pieceFileName"&gt;输出文件名的前缀&lt;/param&gt; 
        /// &lt;param name="col"&gt;切割为多少列&lt;/param&gt; 
        /// &lt;param name="row"&gt;切割为多少行&lt;/param&gt; 
        /// &lt;returns&gt;失败返回-1&lt;/returns&gt; 
        public static int ImageCropping(string inputImgPath, string outputDir, string pieceFileName, int col, int row)
        {
            // Returns -1 for a missing input file and -2 when col or row is zero; the output
            // directory is created before the zero check, so it can exist even when -2 is
            // returned.
            if (!File.Exists(inputImgPath))
            {
                return -1;
            }
            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }
            if (col * row == 0)
            {
                return -2;
            }

            Image image = Image.FromFile(Path.GetFullPath(inputImgPath));
            int width = image.Width;
            int height = image.Height;
            int x = col;
            int y = row;
            // Piece sizes use integer division, so leftover pixels at the right and bottom are not
            // copied: a 500-wide image in 3 columns gives pieces 166 wide at x = 0, 166 and 332,
            // covering 498 pixels.
            int pieceWidth = width / x;
            int pieceHeight = height / y;

            System.Collections.ArrayList defList = new System.Collections.ArrayList();
            // Rectangles are queued row by row, left to right, so a piece's index is row * col +
            // column; with 3 columns, row 1, column 2 is piece 5.
            for (int j = 0; j < y; j++)
            {
                for (int i = 0; i < x; i++)
                {
                    int xdis = i * pieceWidth;
                    int ydis = j * pieceHeight;
                    int pieceWidthActual = (xdis + pieceWidth) > width ? width - xdis : pieceWidth;
                    int pieceHeightActual = (ydis + pieceHeight) > height ? height - ydis : pieceHeight;

                    //Rectangle 表示刷选矩阵 
                    Rectangle rect = new Rectangle(xdis, ydis, pieceWidthActual, pieceHeightActual);
                    //添加到矩阵队列 
                    defList.Add(rect);
                }
            }
            for (int i = 0; i < defList.Count; i++)
            {
                System.Drawing.Rectangle rect = (System.Drawing.Rectangle)defList[i];
                // Output name is outputDir, a backslash, the prefix, the piece index and the
                // input's extension; piece 5 of a.png with prefix "p" becomes p5.png.
                string fileName = Path.GetFullPath(outputDir + "\\" + pieceFileName + i.ToString() + Path.GetExtension(inputImgPath));

                //修改图片 
                // GDI+ draws on no indexed bitmap (a GIF or palette PNG seal): its pieces are cut in 32-bit colour
                Bitmap bmpOut = new Bitmap(rect.Width, rect.Height, (image.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : image.PixelFormat);
                Graphics g = Graphics.FromImage(bmpOut);
                g.DrawImage(image, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);

                g.Save();
                //储存为文件  
                switch (Path.GetExtension(inputImgPath).ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                        bmpOut.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;
                    case ".gif":
                        bmpOut.Save(fileName, System.Drawing.Imaging.ImageFormat.Gif);
                        break;
                    case ".png":
                        bmpOut.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    default:
                        bmpOut.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                }
            }

            // The source image is disposed only after the loop, because every DrawImage call reads
            // from it.
            image.Dispose();
            return 0;
        }
        #endregion 

        /// <summary>
        /// Toggles a QF seal for the selected seal. If one with the same SealId exists, it is
        /// removed after the same certificate check used for QR codes. Otherwise the seal thumbnail
        /// is fetched and written to a temp file, and PDFAddQFSealByAnnot stamps it into a new,
        /// next-numbered output file. The page is then redrawn.
        /// </summary>
        private void cttmsAddQFSeal_Click(object sender, EventArgs e)
        {
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "聚安PDF签章");

                return;
            }

            // A QF seal spans pages, so a one-page document is refused.
            if (m_iPageCount == 1)
            {
                MessageBox.Show("文档仅有1页，不支持添加骑缝章！", "聚安PDF签章");

                return;
            }

            int ret = 0;
            int idx = _alSignList.IndexOf(_CurSignInfo);
            SignInfo signInfo = (SignInfo)_alSignList[idx];

            // The current file name is read before GetNextUseFileName below advances the
            // numbering, so this names the input and the new number names the output.
            string strFileName = GetCurUseFileName();

            // Unlike the QR path, the existing-seal test is by SealId, so any QF seal made from
            // the same seal leads to deletion; all three branches return.
            if (FindQFSealBySealId(signInfo.SealId))
            {
                SignInfo findSignInfo = SearchQFSignInfoBySealId(signInfo.SealId);

                GetCertByMySelf();
                if (CertBySelect == null)
                {
                    return;
                }
                else if (findSignInfo.CertContent == Convert.ToBase64String(CertBySelect.RawData))
                {
                    RemoveSignature(findSignInfo.SignName);
                }
                else
                {
                    MessageBox.Show("亲，没有找到对应企业的数字证书，不能删除该印章。请插入对应企业数字证书后，进行印章删除。");
                }

                return;
            }

            // A count of 3 or more from GetQFSealCount stops the click.
            int iQFSealCount = GetQFSealCount();
            if (iQFSealCount >= 3)
            {
                MessageBox.Show("目前仅支持最多添加3个骑缝章", "聚安PDF签章");

                return;
            }

            if (ConfigurationManager.AppSettings["alwaysseal"] == "0")
            {
                if (!VerifyPdfSignature("", true))
                {
                    MessageBox.Show("文档中存在无效签名，无法添加骑缝章", "聚安PDF签章");

                    return;
                }
            }

            string strMsg = "";

            int iMode = -1;
            int iQFPagePosition = 2; 

            // qfsealmode, when present, is parsed with int.Parse, which throws on a non-number and
            // is not caught here; without it GetQFSealMode decides. A mode of -1 asks the user,
            // and only that dialog changes the page position from its default of 2.
            string strQFMode = ConfigurationManager.AppSettings["qfsealmode"];
            if (strQFMode == null)
            {
                iMode = -1;
                iMode = GetQFSealMode();
            }
            else
            {
                iMode = int.Parse(strQFMode);
            }

            if (iMode == -1)       //用户需要选择骑缝章模式
            {
                QFSealModeSelFrm frmModeSel = new QFSealModeSelFrm();
                if (frmModeSel.ShowDialog() == DialogResult.Cancel)
                {
                    strMsg = "用户取消骑缝章模式选择";

                    Program.WriteLogFile(strMsg, Program.LogLevel.SimpleLog);

                    _ProgressForm.Hide();

                    return;
                }
                iMode = frmModeSel.QFMode;
                iQFPagePosition = frmModeSel.QFPagePosition;
            }

            _ProgressForm.Show();

            this._ProgressForm.SetProgressPos("添加骑缝章：开始获取印章图片", 10f);
            Application.DoEvents();

            SealServer.GetSealInfoParamIn sealInfoParamIn = new SealServer.GetSealInfoParamIn();
            SealServer.GetSealInfoParamOut sealInfoParamOut = new SealServer.GetSealInfoParamOut();

            // The seal id travels in the URL path; the input object is sent with nothing set on
            // it.
            string strBase64Url = "/tseal/external/seal-rest.do?/" + signInfo.SealId + "/getThumbnailById";
            ret = SealService.ServiceCall(
                strBase64Url,

                sealInfoParamIn,
                sealInfoParamOut);
            if (ret != 0)
            {
                strMsg = "获取印章图片失败1";

                MessageBox.Show(strMsg, "聚安PDF签章");

                Program.WriteLogFile(strMsg + ":url=" + strBase64Url, Program.LogLevel.SimpleLog);

                _ProgressForm.Hide();

                return;
            }
            else
            {
                // A null or empty image is rejected here; no bytes would make Image.FromStream
                // throw, which nothing in this method catches.
                if (string.IsNullOrEmpty(sealInfoParamOut.m_strImgB64))
                {
                    strMsg = "获取印章图片失败2,图片为空";

                    MessageBox.Show(strMsg, "聚安PDF签章");

                    Program.WriteLogFile(strMsg + ":url=" + strBase64Url, Program.LogLevel.SimpleLog);

                    _ProgressForm.Hide();

                    return;
                } 

                this._ProgressForm.SetProgressPos("添加骑缝章：获取印章图片成功", 20f);

                MemoryStream mStream = new MemoryStream(Convert.FromBase64String(sealInfoParamOut.m_strImgB64));
                Image image = Image.FromStream(mStream);

                // The thumbnail goes to tmpsealfile.png under TEMP in its decoded format,
                // overwriting any earlier file; PDFAddQFSealByAnnot reads it from that path.
                string strSealFile = Environment.GetEnvironmentVariable("TEMP") + "\\tmpsealfile.png";
                image.Save(Path.GetFullPath(strSealFile), image.RawFormat);

                //获取文件编号
                int iMaxUseFileNo = _iMaxUseFileNo;
                string strOutputFileName = GetNextUseFileName(); 

                // The QF seal takes the size of the selected signature's appearance rectangle,
                // truncated to whole units.
                int width = (int)signInfo.SAPRect.Width;
                int height = (int)signInfo.SAPRect.Height;

                ret = PDFAddQFSealByAnnot(strFileName, strOutputFileName, strSealFile,
                    width, height, signInfo, iMode, iQFPagePosition);
                if (ret != 0)
                {
                    strMsg = "添加骑缝章失败";

                    MessageBox.Show(strMsg, "聚安PDF签章");

                    _iMaxUseFileNo = iMaxUseFileNo;

                    Program.WriteLogFile(strMsg + ":seal=" + strSealFile, Program.LogLevel.SimpleLog);

                    GetPrevUseFileName();

                    _ProgressForm.Hide();

                    return;
                }

                this._ProgressForm.SetProgressPos("添加骑缝章：添加骑缝章完成，刷新显示", 95f);

                // The verify result is ignored here; the current page is then redrawn.
                VerifyPdfSignature("", true);
                RenderOnePdfPage(_iCurPdfPageNo);

                _ProgressForm.Hide();
            }
        }

		/// <summary>
		/// Returns the first QF entry with this SealId, or null; entries of other types with the
		/// same id are skipped.
		/// </summary>
		private SignInfo SearchQFSignInfoBySealId(string p_strSealId)
		{
			Program.WriteLogFile("enter:" + p_strSealId, Program.LogLevel.SimpleLog);

			SignInfo retSignInfo = null;
			foreach (SignInfo si in _alSignList)
			{
				if (si.SealId == p_strSealId && si.SealSignType == SealSignType.QFSEAL)
				{
					retSignInfo = si;
					break;
				}
			}

			Program.WriteLogFile("exit:" + p_strSealId, Program.LogLevel.SimpleLog);
			return retSignInfo;
		}

		/// <summary>
		/// Same search as by SealId, but keyed on SignIdForQFSeal; returns null when nothing
		/// matches.
		/// </summary>
		private SignInfo SearchQFSignInfoBySignId(string p_strSignId)
		{
			Program.WriteLogFile("enter:" + p_strSignId, Program.LogLevel.SimpleLog);

			SignInfo retSignInfo = null;
			foreach (SignInfo si in _alSignList)
			{
				if (si.SignIdForQFSeal == p_strSignId && si.SealSignType == SealSignType.QFSEAL)
				{
					retSignInfo = si;
					break;
				}
			}

			Program.WriteLogFile("exit:" + p_strSignId, Program.LogLevel.SimpleLog);
			return retSignInfo;
		}

        /// <summary>
        /// True exactly when SearchQFSignInfoBySealId would return an entry; it tests the same two
        /// conditions without logging.
        /// </summary>
        private bool FindQFSealBySealId(string p_strSealId)
        {
            bool bRet = false;
            foreach (SignInfo si in _alSignList)
            {
                if (si.SealId == p_strSealId && si.SealSignType == SealSignType.QFSEAL)
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        void printDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            // Mono's PrintEventArgs always says PrintToFile; its preview controller says IsPreview.
            printAction = printDocument.PrintController.IsPreview ? PrintAction.PrintToPreview : e.PrintAction;

            // Page origin and portrait orientation are reset at the start of every job.
            printDocument.OriginAtMargins = false;
            printDocument.DefaultPageSettings.Landscape = false;

            if (printAction == PrintAction.PrintToPreview)
            {
                // Mono's preview would paint, and so print again, while this pass waits in a dialog.
                printPreviewDialog.PrintPreviewControl.Visible = false;
                // A preview asks for full authorization with the login dialog; failure cancels the
                // preview.
                if (!AuthSealPrint(printDocument.PrinterSettings.Copies)) //no print auth,cancel printing
                {
                    e.Cancel = true;

                    return; 
                }
            }
            // Real printing from a preview window reuses the last login (bUseLast true) and shows
            // no quota message; any negative code cancels the job.
            if (printPreviewDialog.IsHandleCreated && printAction != PrintAction.PrintToPreview)
            {
                if (AuthSealPrint(printDocument.PrinterSettings.Copies, false,true) < 0)
                {
                    e.Cancel = true;
                }
                else
                {
                    HxPrintDialog dlgPrint = new HxPrintDialog();
                    // With AuthPrint set to "0" there is no server quota, so copies are capped at
                    // 100; otherwise the cap is the m_iMaxPrintCopies just loaded by
                    // authorization.
                    if (ConfigurationManager.AppSettings["AuthPrint"] == "0")
                    {
                        dlgPrint.MaxCopies = 100;
                    }
                    else
                    {
                        dlgPrint.MaxCopies = m_iMaxPrintCopies;
                    }

                    dlgPrint.PrinterName = printDocument.PrinterSettings.PrinterName;

                    if (dlgPrint.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen copies and printer are written back before pages are
                        // produced.
                        printDocument.PrinterSettings.Copies = (short)dlgPrint.Copies;
                        printDocument.PrinterSettings.PrinterName = dlgPrint.PrinterName;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes temp print output when no preview window is visible, makes the preview control
        /// visible again after a preview pass, and reports completed copies to the server for a
        /// real, uncanceled job.
        /// </summary>
        void printDocument_EndPrint(object sender, PrintEventArgs e)
        {
            try
            {
                // While the preview dialog is visible, its files stay; the preview's closing
                // handler removes them.
                if (printAction != PrintAction.PrintToPreview && !printPreviewDialog.Visible) //no create print view,so delete tmp file
                {
                    if (Directory.Exists(m_strPrintDir))
                    {
                        ClearFolder(m_strPrintDir);
                    }
                    if (File.Exists(m_strTmpPrintFile))
                    {
                        File.Delete(m_strTmpPrintFile);
                    }
                }

                if (printAction == PrintAction.PrintToPreview)
                { 
                    printPreviewDialog.PrintPreviewControl.Visible = true;
                }
                else if (e.Cancel)
                { 
                }
                else
                { 
                    FinishSealPrint(printDocument.PrinterSettings.Copies); 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("打印结束处理异常：" + ex.Message, "聚安PDF签章");

                Program.WriteLogFile(ex.Message, Program.LogLevel.SimpleLog);
            }
        }

        /// <summary>
        /// Sends the copy count with the same auth code, document hash and user name used for
        /// authorization. On success it subtracts the copies from m_iMaxPrintCopies and shows the
        /// remainder: a quota of 5 after printing 2 shows 3. With AuthPrint set to "0" it returns
        /// true without a call.
        /// </summary>
        private bool FinishSealPrint(int copies)
        {
            int ret = 0;
            string strMsg = "";

            if (ConfigurationManager.AppSettings["AuthPrint"] == "0")
            {
                return true;
            }                

            SealServer.FinishSealPrintParamIn finishSealPrintParamIn = new SealServer.FinishSealPrintParamIn();
            finishSealPrintParamIn.m_strAuthcode = authInfoInputDlg.AuthCodeB64;
            finishSealPrintParamIn.m_strDochash = FileHashCodeB64;
            finishSealPrintParamIn.m_strPrintCount = copies.ToString();
            finishSealPrintParamIn.m_strOaun = authInfoInputDlg.UserNameB64;

            SealServer.FinishSealPrintParamOut finishSealPrintParamOut = new SealServer.FinishSealPrintParamOut();
            ret = SealService.ServiceCall(
                "/tseal/external/finishSealPrint.do",

                finishSealPrintParamIn,
                finishSealPrintParamOut);
            if (ret != 0)
            {
                strMsg =
                    "打印完成服务调用失败1:" + ret.ToString();

                MessageBox.Show(strMsg, "聚安PDF签章");

                Program.WriteLogFile(strMsg, Program.LogLevel.SimpleLog);

                return false;
            }
            else
            {
                if (finishSealPrintParamOut.m_strRetCode != "0")
                {
                    strMsg =
                        "打印完成服务调用失败2:" + finishSealPrintParamOut.m_strRetCode + "\n" +
                        "出错信息:" + SealServer.CSealService.DecodeRetMsg(finishSealPrintParamOut.m_strRetMsg);

                    MessageBox.Show(strMsg, "聚安PDF签章");

                    Program.WriteLogFile(strMsg, Program.LogLevel.SimpleLog);

                    return false;
                }

                m_iMaxPrintCopies -= copies;
                MessageBox.Show("您刚才成功打印" + copies + "份，还剩余：" + m_iMaxPrintCopies, "聚安PDF签章");

            }

            return true;
        }

        /// <summary>
        /// Shows the login dialog and messages, and maps every negative code from the full overload
        /// to false.
        /// </summary>
        private bool AuthSealPrint(int copies)
        {
            int iRet = AuthSealPrint(copies,true,false);

            if (iRet < 0)
                return false;

            return true;
        }

        //bTips,true:need show messagebox,else not show
        //return -1，没有鉴权，没有打印权限,-2,鉴权服务器错误，-3鉴权服务器返回错误
        private int AuthSealPrint(int copies, bool tips,bool bUseLast)
        {
            // Besides the codes listed above, -4 means too few copies remain and -5 means an
            // exception was caught. Success returns the remaining quota, which is never 0 there,
            // and AuthPrint "0" returns 0 without a call.
            try
            {
                int ret = 0;
                string strMsg = "";

                // A count of 0 is treated as 1; PrintCallAspose passes 0 before the user has
                // chosen copies.
                if (copies == 0) copies = 1;
                if (ConfigurationManager.AppSettings["AuthPrint"] == "0")
                {
                    return 0;
                }
                // When bUseLast is false, the login dialog is shown and an empty password aborts;
                // when true, the credentials from the last dialog are sent again.
                if (!bUseLast)
                {
                    authInfoInputDlg.ShowDialog();

                    if (authInfoInputDlg.UserPwd == "")
                    {
                        return -1;
                    }
                }

                SealServer.AuthSealPrintParamIn authSealPrintParamIn = new SealServer.AuthSealPrintParamIn();
                authSealPrintParamIn.m_strAuthcode = authInfoInputDlg.AuthCodeB64;
                authSealPrintParamIn.m_strDochash = FileHashCodeB64;
                authSealPrintParamIn.m_strFileName = UTF8FileNameOnlyB64;
                authSealPrintParamIn.m_strOapwd = authInfoInputDlg.UserPwdB64;
                authSealPrintParamIn.m_strOaun = authInfoInputDlg.UserNameB64;

                SealServer.AuthSealPrintParamOut authSealPrintParamOut = new SealServer.AuthSealPrintParamOut();
                ret = SealService.ServiceCall(
                    "/tseal/external/authSealPrint.do",

                    authSealPrintParamIn,
                    authSealPrintParamOut);
                if (ret != 0)
                {
                    strMsg =
                        "打印鉴权服务调用失败1";

                    MessageBox.Show(strMsg, "聚安PDF签章");

                    Program.WriteLogFile(strMsg, Program.LogLevel.SimpleLog);

                    return -2;
                }
                else
                {
                    if (authSealPrintParamOut.m_strRetCode != "0")
                    {
                        strMsg =
                            "打印鉴权服务调用失败2:" + authSealPrintParamOut.m_strRetCode + "\n" +
                            "出错信息:" + SealServer.CSealService.DecodeRetMsg(authSealPrintParamOut.m_strRetMsg);

                        MessageBox.Show(strMsg, "聚安PDF签章");

                        Program.WriteLogFile(strMsg, Program.LogLevel.SimpleLog);

                        return -3;
                    }

                    // A non-numeric count throws and ends in the catch with -5.
                    m_iMaxPrintCopies = int.Parse(authSealPrintParamOut.m_strPrintCount);

                    // A quota of 3 with 5 copies returns -4, as does any request against a quota
                    // of 0; a quota of 3 with 2 copies returns 3.
                    if (copies > m_iMaxPrintCopies || m_iMaxPrintCopies == 0)
                    {
                        strMsg =
                            "您目前设置的打印份数是：" + printDocument.PrinterSettings.Copies + "。目前您最多只能打印" + m_iMaxPrintCopies + "份\n" +
                            "请重新申请打印份数。";

                        // tips only controls the message box; the log line is written either way.
                        if (tips)
                        {
                            MessageBox.Show(strMsg, "聚安PDF签章");
                        }

                        Program.WriteLogFile(strMsg, Program.LogLevel.SimpleLog);

                        return -4;
                    }
                    return m_iMaxPrintCopies;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Error);

                Program.WriteLogFile("打印鉴权出错:" + ex.Message, Program.LogLevel.SimpleLog);

                return -5;
            } 
        }
        /// <summary>
        /// Prints a protected copy of the current file on a background thread. With PrintDialog set
        /// to "1", it authorizes first, prepares the temp file, and then lets HxPrintDialog pick
        /// copies within the quota. Otherwise the standard print dialog comes first, and
        /// authorization uses the copy count chosen there.
        /// </summary>
        void PrintCallAspose()
        {
            int ret = 0;
            if (ConfigurationManager.AppSettings["alwaysprint"] == "0")
            {
                if (!VerifyPdfSignature("", true))
                {
                    MessageBox.Show("文档中存在无效签名，无法打印", "聚安PDF签章");

                    return;
                }
            }

            if (ConfigurationManager.AppSettings["PrintDialog"] == "1")
            {
                ret = AuthSealPrint(0,false,false);
                if (ret < 0) return;

                // ProcSealProtectedForPrint writes m_strTmpPrintFile from the current file; a
                // nonzero result means nothing is printed.
                ret = ProcSealProtectedForPrint(GetCurUseFileName(), m_strTmpPrintFile);

                if (ret != 0)
                {
                    MessageBox.Show("处理防盗印章出错", "聚安PDF签章");

                    Program.WriteLogFile("处理防盗印章出错", Program.LogLevel.SimpleLog);
                }
                else
                {
                    HxPrintDialog dlgPrint = new HxPrintDialog();

                    if (ConfigurationManager.AppSettings["AuthPrint"] == "0")
                    {
                        dlgPrint.MaxCopies = 100;
                    }
                    else
                    {
                        dlgPrint.MaxCopies = m_iMaxPrintCopies;
                    }

                    dlgPrint.PrinterName = printDocument.PrinterSettings.PrinterName;

                    if (dlgPrint.ShowDialog() == DialogResult.OK)
                    {
                        printDocument.PrinterSettings.Copies = (short)dlgPrint.Copies;
                        printDocument.PrinterSettings.PrinterName = dlgPrint.PrinterName;

                        // Collate makes multiple copies come out as whole sets.
                        printDocument.PrinterSettings.Collate = true; 
                        // SystemPrint gets the temp file path on a new thread, so the form stays
                        // responsive; cancelling the dialog deletes that file instead.
                        new System.Threading.Thread(SystemPrint).Start(m_strTmpPrintFile);
                    }
                    else File.Delete(m_strTmpPrintFile);
                }
            }
            else
            {
                this.printDialog.Document = printDocument;
                if (printDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (!AuthSealPrint(printDocument.PrinterSettings.Copies)) //print auth,return false
                            return;

                        ret = ProcSealProtectedForPrint(GetCurUseFileName(), m_strTmpPrintFile);
                        if (ret == 0)
                        {
                            new System.Threading.Thread(SystemPrint).Start(m_strTmpPrintFile);
                        }
                        else
                        {
                            MessageBox.Show("打印绘制PDF出错", "聚安PDF签章");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        Program.WriteLogFile("打印出错:" + ex.Message, Program.LogLevel.SimpleLog);
                    }
                }
            }
        }

        void ProcPrint()
        {
            // 2 selects PrintCallAspose, and 1 or any other number selects PrintCallSystem; a
            // missing or non-numeric PrintLib makes int.Parse throw.
            int iPrintLib = int.Parse(ConfigurationManager.AppSettings["PrintLib"]);

            switch (iPrintLib)
            {
                case 1:
                    PrintCallSystem();
                    break;
                case 2:
                    PrintCallAspose();
                    break;
                default:
                    PrintCallSystem();
                    break;
            }
        }

        private void tsbtnPrint_Click(object sender, EventArgs e)
        {
            ProcPrint();
        }

        /// <summary>
        /// Each tick advances the page counter and moves progress linearly from m_fStartPos to 100:
        /// with a start of 20 and 8 pages, page 2 sits at 20 + 80 / 8 * 2 = 40.
        /// </summary>
        private void timerConvertAll_Tick(object sender, EventArgs e)
        {
            _ConvertTimerInfo_st convertTimerInfo = (_ConvertTimerInfo_st)timerConvertAll.Tag;

            convertTimerInfo.m_iCount += 1;

            this._ProgressForm.SetProgressPos(string.Format("处理打印内容。。。。页码：[{0}/{1}]"
                , convertTimerInfo.m_iCount, convertTimerInfo.m_iPageCount),
                convertTimerInfo.m_fStartPos + (100.0f - convertTimerInfo.m_fStartPos) / convertTimerInfo.m_iPageCount * convertTimerInfo.m_iCount);
            Application.DoEvents();

            // Writing the value back to Tag is what keeps the new count if _ConvertTimerInfo_st is
            // a struct, since unboxing yields a copy.
            timerConvertAll.Tag = convertTimerInfo;
        }

        /// <summary>
        /// After the preview closes, the document gets a standard controller, the preview control
        /// is made visible for the next preview, and the temp print folder and file are removed.
        /// </summary>
        private void printPreviewDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Mono's preview leaves its own controller on the document.
            printDocument.PrintController = new StandardPrintController();
            printPreviewDialog.PrintPreviewControl.Visible = true;
            if (Directory.Exists(m_strPrintDir))
            {
                ClearFolder(m_strPrintDir);
            }

            if (File.Exists(m_strTmpPrintFile))
            {
                File.Delete(m_strTmpPrintFile);
            }
        }
    }
}

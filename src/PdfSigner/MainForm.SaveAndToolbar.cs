/*
 * Handles saving a signed PDF, the file, view and sign toolbars, placing a seal with a mouse
 * click, and helpers that build seal images, open encrypted PDFs and make CMS signatures. On save,
 * SaveCurFile finds signatures not yet saved, asks the seal server to approve their seal IDs, and
 * copies the working file over the target through SaveFileAndUploadEvidence, which then reports
 * evidence through Signed2Evidence. The fields _iCurUseFileNo and _iSavedFileNo are shared by
 * these methods: they differ while there are unsaved edits, and the exit handler checks them
 * before closing. Page navigation changes _iCurPdfPageNo and redraws that page. A click in signing
 * mode turns screen pixels into PDF points before handing off to single or multi-page signing.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.IsolatedStorage;
using iTextSharp.text.pdf;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using QAlbum;
using HxPdfSignLib;
using iTextSharp.text.pdf.parser;
using System.Web;
using System.Drawing.Imaging;
using System.Management;
using Newtonsoft.Json;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using iTextSharp.text;
using iTextSharp.text.xml;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Ocsp;
using System.Configuration;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using System.DirectoryServices;
using Image = System.Drawing.Image;
using Font = System.Drawing.Font;
using Path = System.IO.Path;

namespace PdfSigner
{
    public partial class MainForm : Form
    {
        #region 组件事件响应函数

        //申请签章及保存证据
        private int Signed2Evidence()
        {
            // Returns 0 on success, the service's own non-zero code when the call fails, or -1
            // when any exception is thrown. Exceptions are not logged here.
            SealServer.GetSigned2Evidence grpIn = new SealServer.GetSigned2Evidence();
            SealServer.OutSigned2Evidence grpOut = new SealServer.OutSigned2Evidence();
            // The evidence server address comes from the SaveEvidence_server app setting.
            SealServer.CSealService oCli = new SealServer.CSealService(ConfigurationManager.AppSettings["SaveEvidence_server"]);
            int nRet = 0;

            try
            {
                //总管理平台测试
                string psw = "YOUR_EVIDENCE_SECRET_KEY";  //保密的key值

                grpIn.appid = "YOUR_EVIDENCE_APP_ID";                 //应用ID
                // The format gives a 14-digit local-time string with no separators. The same value
                // is also part of the digest on the next step.
                grpIn.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");   //时间戳
                // The digest is the lower-case hex MD5 of appid, then time, then the key, joined
                // with nothing between them. Changing that order or the case gives a different
                // value.
                grpIn.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(grpIn.appid + grpIn.time + psw, "MD5").ToLower();  //MD5

                // CertBySelect must already be set. Its DER bytes are sent base64-encoded, and a
                // null certificate ends up in the catch below as -1.
                grpIn.userCert = System.Convert.ToBase64String(CertBySelect.RawData);          //当前用户公钥证书

                grpIn.fileHash = FileHashCodeB64;               //文件hash
                grpIn.fileName = FileNameOnly;               //文件名字
                grpIn.signerName = m_SealUserName;               //签章名称
                grpIn.cardno = "";                                          //项目编号
                grpIn.sealId = m_strSealId;                  //印章编号，现在一次只允许一个印章
                grpIn.signature = m_signature;              //印章的签名
                grpIn.signedContent = m_Signdata;                   //印章的签名明文
                grpIn.userId = m_Recentfiles.UserName;          //签章人（提供服务的单位）
                grpIn.signTime = m_lastsigntime;	   			 //签章时间
                
                // The path is relative to the configured server. grpOut is passed by value here,
                // not by ref, so any error text is read from the object that was passed in.
                nRet = oCli.ServiceCallByJson("/api/localSignedAndSaveEvidence", grpIn, grpOut);

                if (nRet != 0)
                {
                    // Only the service's errorMsg is logged, and only at the most detailed level.
                    Program.WriteLogFile("grpin,grpOut = " + grpOut.errorMsg, Program.LogLevel.MoreDetailLog);
                    return nRet;
                }

                return 0;
            }
            catch (Exception )
            {

                return -1;
            }

        }


        //上传保存证据
        private void SaveFileAndUploadEvidence(bool bIsHint = false)
        {
            // Copies the working file over the user's target and then reports evidence. Exceptions
            // are logged and rethrown so that SaveCurFile's catch can undo an approved signing.
            try
            {
                // bIsHint is true only when the save follows a seal deletion with no new seals, so
                // the user is told before the file is overwritten.
                if (bIsHint)
                {
                    MessageBox.Show("你进行了印章删除操作！", "提示");
                }
                Program.WriteLogFile("保存" + GetCurUseFileName() + "到" + _strFileName, Program.LogLevel.DetailLog);
                // The last argument lets File.Copy overwrite an existing target.
                File.Copy(GetCurUseFileName(), _strFileName, true);
                // The result of Signed2Evidence is not checked here, so setUsed runs whether or
                // not the evidence call succeeded.
                Signed2Evidence();
                setUsed(m_applicationNum);
            }
            catch (Exception err)
            {
                Program.WriteLogFile("函数SaveFileAndUploadEvidence出现异常：" + err.Message, Program.LogLevel.SimpleLog);
                // A bare throw keeps the original stack for the caller's handler.
                throw;
            }

        }

        /// <summary>
        /// ////////保存文档并上传电子数据取证服务器
        /// //////////////
        /// </summary>
        private void SaveCurFile()
        {
            // Saves the working copy to _strFileName. Newly added ordinary seals must first pass
            // the signjudgment call, and any later exception triggers signrevoked with the
            // returned logId.
            Program.WriteLogFile("保存时判断是否免费" + m_isFree.ToString(), Program.LogLevel.MoreDetailLog);
            // grpIn is filled only after judgment passes. It is used by the revoke call in the
            // catch.
            SealServer.GetSignrevokedIn grpIn = new SealServer.GetSignrevokedIn();
            SealServer.GetSignjudgmentOut grpOut = new SealServer.GetSignjudgmentOut();
            SealServer.CSealService oCli = new SealServer.CSealService(ConfigurationManager.AppSettings["QRSealSvr"]);
            int nRet = 0;
            // nRet1 stays -1 until judgment succeeds. The catch uses it to decide whether a revoke
            // is needed.
            int nRet1 = -1;
            // m_boSpecSeal is set when an unsaved signature uses a seal listed in m_specSealList.
            // Such seals skip judgment and take the free-sign upload path instead.
            bool m_boSpecSeal = false;
            try
            {
                int bIsSign = -1;
                ArrayList slistUnSigned = new ArrayList();
                ArrayList slistUnSigned1 = new ArrayList();
                String sealnamestr = "";
                String sealidstr = "";
                ArrayList tempSealIdlist = new ArrayList();
                ArrayList templist = new ArrayList();
                SealServer.GetSignjudgmentIn grpJudgeIn;

                // A signature counts as unsaved when no entry in _alSignedList has the same
                // SignName. For example, with A, B and C in _alSignList and only A in
                // _alSignedList, B and C are unsaved. sealnamestr ends up holding the name of the
                // last unsaved one, and sealidstr the ID of the last special seal.
                foreach (SignInfo sTmp1 in _alSignList)
                {
                    bIsSign = -1;
                    foreach (SignInfo stmp2 in _alSignedList)
                    {
                        if (stmp2.SignName == sTmp1.SignName)
                        {
                            bIsSign = 0;
                        }
                    }

                    if (bIsSign != 0)
                    {
                        if (m_specSealList.Contains(sTmp1.SealId))
                        {
                            m_boSpecSeal = true;
                            sealnamestr = sTmp1.SealName;
                            sealidstr = sTmp1.SealId;
                        }
                        else
                        {
                            slistUnSigned.Add(sTmp1);
                            sealnamestr = sTmp1.SealName;
                        }
                    }
                }
                // Removes duplicate seal IDs but keeps the order in which they first appear. Three
                // signatures with the same seal therefore send one ID.
                foreach (SignInfo t1 in slistUnSigned)
                {
                    if (!tempSealIdlist.Contains(t1.SealId))
                        tempSealIdlist.Add(t1.SealId);
                }


                grpJudgeIn = new SealServer.GetSignjudgmentIn();
                // Joins the IDs with semicolons and no trailing separator, so s1 and s2 become
                // "s1;s2". Appending to a null string treats it as empty.
                for (int i = 0; i < tempSealIdlist.Count; i++)
                {
                    if (i == tempSealIdlist.Count - 1)
                    {
                        grpJudgeIn.sealId += tempSealIdlist[i].ToString();
                    }
                    else
                    {
                        grpJudgeIn.sealId = grpJudgeIn.sealId + tempSealIdlist[i].ToString() + ";";
                    }
                }
                Program.WriteLogFile("文档名字" + FileNameOnly, Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile("mac地址" + m_strUserMac, Program.LogLevel.MoreDetailLog);
                grpJudgeIn.docName = FileNameOnly;
                grpJudgeIn.macAddress = m_strUserMac;

                // Branches are tried in order: new ordinary seals go to judgment, a deletion with
                // no new seals saves with a hint, special seals alone go to the free-sign upload,
                // and anything else is a plain copy.
                if (tempSealIdlist.Count > 0)
                {
                    // While multi-page preview seals are pending, saving is refused until they are
                    // confirmed.
                    if (_ltMPPreList.Count > 0)
                    {
                        MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                        return;
                    }
                    Program.WriteLogFile(grpJudgeIn.ToJsonString(), Program.LogLevel.MoreDetailLog);
                    // grpOut is passed by ref here. Its msg and logId are read after the call.
                    nRet = oCli.ServiceCallByJson(@"/api/signjudgment", grpJudgeIn, ref grpOut);


                    if (nRet != 0)
                    {
                        // On rejection nothing is written and _iSavedFileNo is not updated, so the
                        // document still counts as unsaved.
                        MessageBox.Show("签章判定未通过，文件未保存：" + grpOut.msg, "聚安PDF签章");
                        return;
                    }
                    // From here on, a failure in the copy or upload leads the catch to revoke this
                    // approval.
                    nRet1 = nRet;
                    grpIn.logId = grpOut.logId;
                    SaveFileAndUploadEvidence();

                    // Newly saved signatures are moved into _alSignedList so that the next save
                    // does not send them for judgment again.
                    foreach (SignInfo sTmp5 in slistUnSigned)
                    {
                        _alSignedList.Add(sTmp5);
                    }
                }
                else if (tempSealIdlist.Count == 0 && bUserDelSeal)
                {
                    SaveFileAndUploadEvidence(true);
                }
                else if (tempSealIdlist.Count == 0 & m_boSpecSeal)
                {
                    // This branch uses a different server, taken from the SealSvr setting. Its
                    // digest comes from GetHashData rather than being built inline.
                    SealServer.CSealService oCliSeal = new SealServer.CSealService(ConfigurationManager.AppSettings["SealSvr"]);
                    SealServer.UploadFreeSignIn uFSIn = new SealServer.UploadFreeSignIn();
                    SealServer.UploadFreeSign uFSOut = new SealServer.UploadFreeSign();

                    uFSIn.appid = "YOUR_SEAL_APP_ID";
                    uFSIn.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                    string psw = "YOUR_SEAL_SECRET_KEY";  //保密的key值
                    uFSIn.hashdata = GetHashData(uFSIn.appid, uFSIn.time, psw);
                    uFSIn.sealId = sealidstr;
                    uFSIn.docName = grpJudgeIn.docName;
                    uFSIn.macAddress = grpJudgeIn.macAddress;
                    uFSIn.cnName = sealnamestr;

                    nRet = oCliSeal.ServiceCallByJson(@"/apiV2/saveFreeUserSignDetail", uFSIn, uFSOut);
                    // A failed free-sign upload is only logged. The file is still copied below.
                    if (nRet != 0 || uFSOut.status != "success")
                    {
                        Program.WriteLogFile("上传免费调用失败，errCode == " + uFSOut.errorcode + "errMsg == " + uFSOut.errormsg, Program.LogLevel.MoreDetailLog);
                    }

                    System.IO.File.Copy(GetCurUseFileName(), _strFileName, true);
                }
                else
                {
                    System.IO.File.Copy(GetCurUseFileName(), _strFileName, true);
                }

                // Equal file numbers mark the document as saved. The exit handler and
                // SetFileSaveBtnState read this.
                _iSavedFileNo = _iCurUseFileNo;
                // The deletion flag is cleared so that the next save without new seals does not
                // show the deletion hint again.
                bUserDelSeal = false;
                SetFileSaveBtnState();
                Program.WriteLogFile("退出函数SaveCurFile", Program.LogLevel.MoreDetailLog);
                slistUnSigned.Clear();

            }
            catch (Exception err)
            {
                // Revokes only when judgment had passed, using the logId captured above. The
                // result of the revoke call is not checked.
                if (nRet1 == 0)
                {
                    nRet = oCli.ServiceCallByJson(@"/api/signrevoked", grpIn, ref grpOut);
                }
                System.Windows.Forms.MessageBox.Show(err.Message, "聚安PDF签章");
                Program.WriteLogFile("函数SaveCurFile出现异常：" + err.Message, Program.LogLevel.SimpleLog);
            }

        }

        #endregion
        #region 文件菜单组件响应


        /// <summary>
        /// Picks the opener from _iUsingPdfLib. The two checks are separate, so a value matching
        /// neither opens nothing.
        /// </summary>
        private void tsmiOpenFile_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsmiOpenFile_Click", Program.LogLevel.MoreDetailLog);
            if (_iUsingPdfLib == _UsingPdfLib.USE_PDFBOX_GS)
            {
                OpenOnePdfFile();
            }
            if (_iUsingPdfLib == _UsingPdfLib.USE_ABCPDF)
            {
                OpenOnePdfFileByAbcPdf();
            }
            // A full collection is forced after loading, as the other page and file handlers also
            // do.
            GC.Collect();
            Program.WriteLogFile("退出函数tsmiOpenFile_Click", Program.LogLevel.MoreDetailLog);

        }
        #endregion

        #region 视图菜单组件
        /// <summary>
        /// Only the button text changes, for example 150 becomes "150%". The menu item argument is
        /// not read.
        /// </summary>
        private void ScaleDropDownMenuClicked(ToolStripMenuItem tsmi, int scale)
        {
            Program.WriteLogFile("进入函数ScaleDropDownMenuClicked", Program.LogLevel.MoreDetailLog);
            tsddbScaleButton.Text = scale.ToString() + "%";
            Program.WriteLogFile("当前缩放比例：" + tsddbScaleButton.Text, Program.LogLevel.DetailLog);
            Program.WriteLogFile("退出函数ScaleDropDownMenuClicked", Program.LogLevel.MoreDetailLog);
        }
        #endregion

        #region 文件工具条组件响应

        /// <summary>
        /// Closes the program, first asking about unsaved edits when _iCurUseFileNo differs from
        /// _iSavedFileNo.
        /// </summary>
        private void tsmiExitProgram_Click(object sender, EventArgs e)
        {
            try
            {
                Program.WriteLogFile("进入函数tsmiExitProgram_Click", Program.LogLevel.MoreDetailLog);
                if (_iCurUseFileNo != _iSavedFileNo)
                {
                    DialogResult res = MessageBox.Show("刚才的修改没有保存，是否保存？", "聚安PDF签章", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);
                    Program.WriteLogFile("刚才的修改没有保存，DialogResult=" + res.ToString(), Program.LogLevel.MoreDetailLog);
                    switch (res)
                    {
                        case DialogResult.Cancel:
                            return;
                        // Choosing No marks the current state as saved so the edits are dropped
                        // without another prompt.
                        case DialogResult.No:
                            _iSavedFileNo = _iCurUseFileNo;
                            break;
                        case DialogResult.Yes:
                            // SaveCurFile reports its own errors instead of throwing. If the
                            // numbers still differ afterwards, the save was refused or failed, so
                            // the form stays open.
                            SaveCurFile();
                            if (_iCurUseFileNo != _iSavedFileNo)
                                return;
                            break;
                        default:
                            break;
                    }
                }
                // Temporary working files are deleted before the progress form and the main form
                // close.
                DeleteTmpFile();
                _ProgressForm.Close();
                Close();
                Program.WriteLogFile("退出函数tsmiExitProgram_Click", Program.LogLevel.SimpleLog);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "聚安PDF签章");
                Program.WriteLogFile("函数tsmiExitProgram_Click出现异常：" + err.Message, Program.LogLevel.SimpleLog);
            }
        }



        private void tsmiCloseFile_Click(object sender, EventArgs e)
        {
  
            // setUsed runs before the document is closed. It uses the same m_applicationNum as the
            // save path.
            setUsed(m_applicationNum);
            Program.WriteLogFile("进入函数tsmiCloseFile_Click", Program.LogLevel.MoreDetailLog);
            CloseCurrentFile();
            Program.WriteLogFile("退出函数tsmiCloseFile_Click", Program.LogLevel.MoreDetailLog);
        }

        private void tsbOpenFile_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbOpenFile_Click", Program.LogLevel.MoreDetailLog);
            // Unlike the menu handler, the toolbar button always uses OpenOnePdfFile, whatever
            // _iUsingPdfLib holds.
            OpenOnePdfFile();
            GC.Collect();
            Program.WriteLogFile("退出函数tsbOpenFile_Click", Program.LogLevel.MoreDetailLog);
        }

        private void tsbCloseFile_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbCloseFile_Click", Program.LogLevel.MoreDetailLog);
            CloseCurrentFile();
            GC.Collect();
            Program.WriteLogFile("退出函数tsbCloseFile_Click", Program.LogLevel.MoreDetailLog);
        }

        #endregion

        #region 视图工具条组件响应

        private void tsbMoveToFirstPage_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbCloseFile_Click", Program.LogLevel.MoreDetailLog);
            // Page numbers are 1-based, from 1 to _iCurPdfTotalPage.
            _iCurPdfPageNo = 1;
            RenderOnePdfPage(1);
            GC.Collect();
            Program.WriteLogFile("退出函数tsbCloseFile_Click", Program.LogLevel.MoreDetailLog);
        }

        private void tsbMoveToPrevPage_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbMoveToPrevPage_Click", Program.LogLevel.MoreDetailLog);
            // At the first page nothing is redrawn.
            if (_iCurPdfPageNo > 1)
            {
                _iCurPdfPageNo--;
                RenderOnePdfPage(_iCurPdfPageNo);
            }
            GC.Collect();
            Program.WriteLogFile("退出函数tsbMoveToPrevPage_Click", Program.LogLevel.MoreDetailLog);
        }

        private void tsbMoveToNextPage_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbMoveToNextPage_Click", Program.LogLevel.MoreDetailLog);
            // At the last page nothing is redrawn.
            if (_iCurPdfPageNo < _iCurPdfTotalPage)
            {
                _iCurPdfPageNo++;
                RenderOnePdfPage(_iCurPdfPageNo);
            }
            GC.Collect();
            Program.WriteLogFile("退出函数tsbMoveToNextPage_Click", Program.LogLevel.MoreDetailLog);
        }

        private void tsbMoveToLastPage_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbMoveToLastPage_Click", Program.LogLevel.MoreDetailLog);
            _iCurPdfPageNo = _iCurPdfTotalPage;
            RenderOnePdfPage(_iCurPdfPageNo);
            GC.Collect();
            Program.WriteLogFile("退出函数tsbMoveToLastPage_Click", Program.LogLevel.MoreDetailLog);
        }

        private void tsbMoveToSpecPage_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbMoveToSpecPage_Click", Program.LogLevel.MoreDetailLog);
            int iNo;
            // Text that does not parse becomes -1, which then fails the range check and shows the
            // error message.
            if (!int.TryParse(tstbMovePageNo.Text, out iNo))
                iNo = -1;
            // Asking for the page already shown returns without redrawing or showing a message.
            if (iNo == _iCurPdfPageNo) return;

            // For example, with 10 pages, 0 and 12 are rejected and 7 is shown.
            if (iNo < 1 || iNo > _iCurPdfTotalPage)
            {
                MessageBox.Show("输入页码不正确！", "聚安PDF签章");
                Program.WriteLogFile("退出函数tsbMoveToSpecPage_Click:输入页码不正确", Program.LogLevel.MoreDetailLog);
            }
            else
            {
                _iCurPdfPageNo = iNo;
                RenderOnePdfPage(_iCurPdfPageNo);
                GC.Collect();
                Program.WriteLogFile("退出函数tsbMoveToSpecPage_Click", Program.LogLevel.MoreDetailLog);
            }
        }

        private void tstbMovePageNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            Program.WriteLogFile("进入函数tstbMovePageNo_KeyPress", Program.LogLevel.MoreDetailLog);
            // Only digits and backspace (character code 8) get through. IsNumber also accepts
            // other Unicode numerals, which TryParse later turns into -1 if it cannot read them.
            if (System.Char.IsNumber(e.KeyChar) == false && e.KeyChar != 8)
            {
                e.Handled = true;
                Program.WriteLogFile("退出函数tstbMovePageNo_KeyPress,非法字符" + e.KeyChar.ToString(), Program.LogLevel.MoreDetailLog);
            }
            else
                Program.WriteLogFile("退出函数tstbMovePageNo_KeyPress", Program.LogLevel.MoreDetailLog);
        }

        private void tsbRefreshPage_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsbRefreshPage_Click", Program.LogLevel.MoreDetailLog);
            RenderOnePdfPage(_iCurPdfPageNo);
            GC.Collect();
            Program.WriteLogFile("退出函数tsbRefreshPage_Click", Program.LogLevel.MoreDetailLog);
        }

        #endregion
        #region 签章工具条组件响应
        /// <summary>
        /// Deletes the file only if it exists, so a missing file is not an error.
        /// </summary>
        private void DeleteTempFile(string strfilename)
        {

            FileInfo fi = new FileInfo(strfilename);
            if (fi.Exists)
                fi.Delete();
        }
        private void tsmiSign_Click(object sender, EventArgs e)
        {
            // When called from a worker thread, the call is re-sent to the UI thread through
            // Invoke with the same arguments.
            if (this.InvokeRequired)
                this.Invoke(new SignClickCallBack(tsmiSign_Click), new Object[] { sender, e });
            else
            {
                Program.WriteLogFile("进入函数tsmiSign_Click", Program.LogLevel.MoreDetailLog);
                // Any leftover helper file in the program folder is removed before a new signing
                // starts.
                string strfilename2 = System.Windows.Forms.Application.StartupPath + "\\hxskfhelper.dat";
                DeleteTempFile(strfilename2);


                if (_ltMPPreList.Count > 0)
                {
                    MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                    return;
                }

                // The seal type must be set before HxOcxSignPdfText, because the later click
                // handler reads m_enSealSignType.
                m_enSealSignType = SealSignType.SEAL;
                HxOcxSignPdfText();

                Program.WriteLogFile("退出函数tsmiSign_Click", Program.LogLevel.MoreDetailLog);
            }
        }

        //单独写一个给会议的
        private void tsmiSign_Click_ok(object sender, EventArgs e)
        {
            // Uses the same UI-thread marshalling as tsmiSign_Click but starts ClickToSign
            // instead.
            if (this.InvokeRequired)
                this.Invoke(new SignClickCallBack(tsmiSign_Click_ok), new Object[] { sender, e });
            else
            {
                ClickToSign();
            }
        }

        #endregion


        #region 印章图片组件响应

        private void pbPdfPageImg_MouseClick(object sender, MouseEventArgs e)
        {

        }

        private void pbPdfPageImgBox_MouseDown(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Outside signing mode this handler does nothing but log. In signing mode, a right click
        /// cancels, and a left click turns the pointer position into a seal rectangle in both PDF
        /// points and page-image pixels.
        /// </summary>
        private void pbPdfPageImgBox_MouseClick(object sender, MouseEventArgs e)
        {
            Program.WriteLogFile("进入函数pbPdfPageImgBox_MouseClick", Program.LogLevel.MoreDetailLog);
            if (_bSigning)
            {
                // The refresh clears any preview drawn on the picture box before the click is
                // handled.
                pbPdfPageImg.PictureBox.Refresh();
                Program.WriteLogFile("正在签章状态..............", Program.LogLevel.MoreDetailLog);

                // A right click leaves signing mode and re-enables the sign button, toolbar and
                // menu without placing a seal.
                if (e.Button == MouseButtons.Right)
                {
                    pbPdfPageImg.PictureBox.Cursor = Cursors.Default;
                    _bSigning = false;

                    tsmiSign.Enabled = true;
                    toolStripPdfFileTool.Enabled = true;
                    menuMainStrip.Enabled = true;
                    Program.WriteLogFile("退出函数pbPdfPageImgBox_MouseClick，右键取消签章", Program.LogLevel.DetailLog);
                    return;
                }


                // The hand cursor is taken to mean the pointer is over an existing signature, so
                // placement is refused.
                if (pbPdfPageImg.PictureBox.Cursor == Cursors.Hand)
                {
                    MessageBox.Show("该位置已经有签名了，请选择其他位置", "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Program.WriteLogFile("退出函数pbPdfPageImgBox_MouseClick，该位置已经有签名了", Program.LogLevel.DetailLog);
                    return;
                }

                float scale = GetCurScaleRatio();
                // The offset centres the page image horizontally. For example, a 595pt page at
                // _iPdfResolution 72 and _iPdfImgResolution 144 is 1190 px; with scale 1 and a
                // 1400 px box, (int)(1400 - 1190.5) / 2 gives 104.
                int offset = (int)(pbPdfPageImg.PictureBox.Width - (_fPageWidth / _iPdfResolution * _iPdfImgResolution + 0.5) * scale) / 2;
                // Converts the click to PDF points: with offset 104 and scale 1, a click at X 404
                // becomes 300 / 144 * 72 = 150pt.
                int x = (int)((e.X - offset) / scale / _iPdfImgResolution * _iPdfResolution);
                // PDF y runs upwards from the bottom, so the value is flipped. On an 842pt page, a
                // click at Y 200 gives 842 - 100 = 742. No vertical offset is subtracted, so e.Y
                // is measured from the top of the image.
                int y = (int)(_fPageHeight - (e.Y / scale / _iPdfImgResolution) * _iPdfResolution);

                //以下两种签章类型都需求出新的页面大小及印章位置，然后返回调用PreMultiPageSign或SignToPdfWithLogBit
                if (m_enSealSignType == SealSignType.QRCODE)
                {
                    // The PDF rectangle hangs down and to the right from the click point, which is
                    // its top-left corner. The image rectangle uses unscaled page pixels, with its
                    // size converted from points, so 100pt becomes 200 px at 144/72.
                    _rectSignArea = new iTextSharp.text.Rectangle(x, y - _iQRHeight, x + _iQRWidth, y);
                    _rectImgSignArea = new System.Drawing.Rectangle((int)((e.X - offset) / scale + 0.5f), (int)(e.Y / scale + 0.5f), (int)((_iQRWidth * 1.0f / _iPdfResolution) * _iPdfImgResolution), (int)((_iQRHeight * 1.0f / _iPdfResolution) * _iPdfImgResolution));
                }
                else
                {
                    _rectSignArea = new iTextSharp.text.Rectangle(x, y - _iPdfHeight, x + _iPdfWidth, y);
                    _rectImgSignArea = new System.Drawing.Rectangle((int)((e.X - offset) / scale + 0.5f), (int)(e.Y / scale + 0.5f), (int)((_iPdfWidth * 1.0f / _iPdfResolution) * _iPdfImgResolution), (int)((_iPdfHeight * 1.0f / _iPdfResolution) * _iPdfImgResolution));
                }

                // The test fails only when the seal lies wholly off the page. A seal that partly
                // overlaps the page edge is still accepted.
                System.Drawing.Rectangle imgPageRect = new System.Drawing.Rectangle(0, 0, (int)((_fPageWidth / _iPdfResolution) * _iPdfImgResolution), (int)(_fPageHeight / _iPdfResolution * _iPdfImgResolution));
                if (!imgPageRect.IntersectsWith(_rectImgSignArea))
                {
                    MessageBox.Show("章完全不在页面内", "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Program.WriteLogFile("章完全不在页面内", Program.LogLevel.DetailLog);
                    return;
                }

                // Signing mode ends before the seal is applied, so a second click during
                // processing is ignored.
                _bSigning = false;
                pbPdfPageImg.PictureBox.Cursor = Cursors.Default;

                Program.WriteLogFile("得到签章位置：pdfrect:" + _rectSignArea.ToString() + ",Imgrect:" + _rectImgSignArea.ToString(), Program.LogLevel.SimpleLog);

                if (m_enSealSignType == SealSignType.MPSEAL)
                {
                    int ret = 0;
                    // When multi-page previews already exist, another annotation is added on the
                    // current page. Otherwise a new multi-page preview starts. Either way, a
                    // non-zero result rolls back with Undo.
                    if (_ltMPPreList.Count > 0)
                    {
                        ret = PdfAddStamperAnnotByPageNo(GetCurUseFileName(), GetNextUseFileName(), _rectSignArea, _rectImgSignArea, _iCurPdfPageNo, ImagePath, m_strSealId);
                        if (ret != 0)
                        {
                            Undo();
                        }
                    }
                    else
                    {
                        ret = PreMultiPageSign(GetCurUseFileName(), GetNextUseFileName(), _rectSignArea, _rectImgSignArea, ImagePath, m_strSealId);
                        if (ret != 0)
                        {
                            Undo();
                        }
                    }
                }
                else
                    SignToPdfWithLogBit();
                GC.Collect();
            }
            else
                Program.WriteLogFile("退出函数pbPdfPageImgBox_MouseClick", Program.LogLevel.MoreDetailLog);
        }

        #endregion
        #region 右键菜单组件响应

        private void removeSignToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数removeSignToolStripMenuItem_Click", Program.LogLevel.MoreDetailLog);
            // Removes a signature through RemoveSignature and then forces a collection.
            RemoveSignature("");
            GC.Collect();
            Program.WriteLogFile("退出函数removeSignToolStripMenuItem_Click", Program.LogLevel.MoreDetailLog);
        }

        #endregion

        #region 签名验证
        private void tsmiVerify_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数tsmiVerify_Click", Program.LogLevel.MoreDetailLog);
            // Verification is refused while multi-page previews are unconfirmed.
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                return;
            }
            VerifyPdfSignature();
            // The current page is redrawn after verification so the view is updated.
            RenderOnePdfPage(_iCurPdfPageNo);
            GC.Collect();
            Program.WriteLogFile("退出函数tsmiVerify_Click", Program.LogLevel.MoreDetailLog);
        }
        #endregion

        #region 用于数字签名的基本函数

        /// <summary>
        /// Returns a DER-encoded CMS SignedData over msg. The true flag makes it detached, so the
        /// output holds the signature but not msg itself. signerCert must carry a usable private
        /// key, or ComputeSignature throws.
        /// </summary>
        public static byte[] GetEncodedCMS(byte[] msg, X509Certificate2 signerCert)
        {
            var contentInfo = new System.Security.Cryptography.Pkcs.ContentInfo(msg);
            var signedCms = new System.Security.Cryptography.Pkcs.SignedCms(contentInfo, true);

            // Create signer object for Alice
            var alice = new System.Security.Cryptography.Pkcs.CmsSigner(signerCert);
            // A signing-time attribute is added to the signed attributes, so each call gives
            // different bytes even for the same msg.
            alice.SignedAttributes.Add(new System.Security.Cryptography.Pkcs.Pkcs9SigningTime());

            signedCms.ComputeSignature(alice);

            // Encode the CMS/PKCS #7 message
            return signedCms.Encode();
        }
        #endregion

        #region 用于电子印章签名的功能函数
        private void SignToPdfMeta()
        {

        }
        /// <summary>
        /// Copies the certificate's RSA private key into a BouncyCastle CRT key. It returns null
        /// when the private key is not an RSACryptoServiceProvider.
        /// </summary>
        private AsymmetricKeyParameter GetAkp(X509Certificate2 cert)
        {
            RSACryptoServiceProvider oldCsp = cert.PrivateKey as RSACryptoServiceProvider;
            RSACryptoServiceProvider oldCsp1 = cert.PublicKey.Key as RSACryptoServiceProvider;

            // Create an AsymmetricKeyParameter
            if (oldCsp != null)
            {
                string xmlstr = oldCsp.ToXmlString(true);
                // ExportParameters(true) throws when the key was not marked exportable.
                RSAParameters privateKeyParams = oldCsp.ExportParameters(true);
                RSAParameters privateKeyParams1 = oldCsp1.ExportParameters(false);//公钥

                // RSAParameters hold unsigned big-endian bytes.
                BigInteger modulus = new BigInteger(1, privateKeyParams.Modulus);
                BigInteger publicExponent = new BigInteger(1, privateKeyParams.Exponent);
                BigInteger privateExponent = new BigInteger(1, privateKeyParams.D);

                BigInteger p = new BigInteger(1, privateKeyParams.P);
                BigInteger q = new BigInteger(1, privateKeyParams.Q);
                BigInteger dp = new BigInteger(1, privateKeyParams.DP);
                BigInteger dq = new BigInteger(1, privateKeyParams.DQ);
                BigInteger qInv = new BigInteger(1, privateKeyParams.InverseQ);

                // All eight CRT values go in the order BouncyCastle expects: modulus, public and
                // private exponent, p, q, dp, dq and qInv.
                AsymmetricKeyParameter akp = new RsaPrivateCrtKeyParameters(modulus, publicExponent, privateExponent, p, q, dp, dq, qInv);
                return akp;
            }
            return null;
        }
        /// <summary>
        /// Blurs the seal image, makes pure black transparent, and saves to outputfile. It always
        /// returns 0, and any error is thrown to the caller.
        /// </summary>
        private int FDSealProcessBlur(string inputfile, string outputfile)
        {
            // Image.FromFile holds the input file open, so outputfile should not be the same path
            // as inputfile.
            Image srcimage = Image.FromFile(inputfile);
            GaussianBlur imgblur = new GaussianBlur(10, BlurType.Both);
            Image dstimage = imgblur.ProcessImage(srcimage);
            Bitmap dstimog = (Bitmap)dstimage;
            dstimog.MakeTransparent(Color.Black);
            dstimog.Save(outputfile);
            return 0;
        }

        private int FDSealProcessMosaic(string inputfile, string outputfile)
        {
            Bitmap imgref = (Bitmap)Image.FromFile(inputfile);
            Bitmap dstimag = AdjustToMosaic(imgref, 7);
            // Here pure white, not black, is made transparent after the mosaic is applied.
            dstimag.MakeTransparent(Color.White);
            dstimag.Save(outputfile);

            return 0;
        }

        /// <summary>
        /// Writes sealname in blue, 10 mm Arial bold, across as many lines as needed, starting 5 px
        /// from the top-left, then saves to outputfile.
        /// </summary>
        private int FDSealProcessText(string inputfile, string outputfile, string sealname)
        {
            Image img = Image.FromFile(inputfile);

            Graphics g = Graphics.FromImage(img);
            SolidBrush b = new SolidBrush(Color.Blue);
            Font font = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Millimeter);

            float width = g.MeasureString(sealname, font).Width;
            float height = g.MeasureString(sealname, font).Height;
            int lineCount = 1;
            // Lines are usable image width minus 10, rounded up. For example, text 250 wide on a
            // 110-wide image gives 250 / 100 = 2, plus 1 for the remainder of 50, so 3 lines.
            if (width < img.Width - 10)
                lineCount = 1;
            else
            {
                lineCount = (int)width / (img.Width - 10);
                lineCount += (((int)width % (img.Width - 10)) > 0) ? 1 : 0;
            }
            // Characters per line use integer division, so with 10 characters over 3 lines, each
            // line takes 3 and the last line the rest (4).
            int one_linecount = sealname.Length / lineCount;
            for (int i = 0; i < lineCount; i++)
            {
                // If sealname has fewer characters than lineCount, one_linecount is 0, so the
                // earlier lines are empty and the last line holds the whole name.
                string linestr = i == lineCount - 1 ? sealname.Substring(i * one_linecount) : sealname.Substring(i * one_linecount, one_linecount);
                // Each line is placed one measured text height below the one before.
                g.DrawString(linestr, font, b, 5, 5 + i * height);
            }

            img.Save(outputfile);
            g.Dispose();
            return 0;
        }

        /// <summary>
        /// Draws a fixed label in 20 mm Arial bold, centred on the image, and saves the result to
        /// outputfile.
        /// </summary>
        private int FDSealProcessText(string inputfile, string outputfile)
        {
            Image img = Image.FromFile(inputfile);

            Graphics g = Graphics.FromImage(img);
            SolidBrush b = new SolidBrush(Color.Blue);
            Font font = new Font("Arial", 20, FontStyle.Bold, GraphicsUnit.Millimeter);

            float width = g.MeasureString("电子专用印章", font).Width;
            float height = g.MeasureString("电子专用印章", font).Height;

            g.DrawString("电子专用印章", font, b, (img.Width - width) / 2, (img.Height - height) / 2);

            img.Save(outputfile);
            g.Dispose();
            return 0;
        }
        ////该函数多处使用注意输完密码要设置具有修改和打印权限，以后所有的地方都不用设置了
        private PdfReader OpenPdfForWrite(string inputfile)
        {
            PdfReader pdfReader = null;
            try
            {
                pdfReader = new PdfReader(inputfile, this._PdfPassword);
                // 当pdf是加密的时候，
                //并且pdf没有设置权限（pdfReader.IsOpenedWithFullPermissions返回False）
                //弹出输入密码页面
                if (pdfReader.IsEncrypted() && !pdfReader.IsOpenedWithFullPermissions)
                {
                    // The first reader is closed before the dialog, and the progress form is
                    // hidden so the dialog is not covered.
                    pdfReader.Close();
                    _ProgressForm.Hide();
                    PdfPasswordInputFrm pdfPasswordInputFrm = new PdfPasswordInputFrm();
                    pdfPasswordInputFrm.ShowDialog();
                    if (pdfPasswordInputFrm.PdfPassword == "")
                    {
                        // On an empty password the progress form stays hidden.
                        MessageBox.Show("密码不能为空", "聚安PDF签章");
                        return null;
                    }
                    else
                    {
                        _ProgressForm.Show();
                        // The password is stored as bytes in the system's default ANSI code page
                        // and reused by later opens, so the user is asked only once per session.
                        this._PdfPassword = Encoding.Default.GetBytes(pdfPasswordInputFrm.PdfPassword);
                        // The reopened reader is returned without checking its permissions again.
                        pdfReader = new PdfReader(inputfile, this._PdfPassword);
                    }
                }
                return pdfReader;
            }
            catch (Exception err)
            {
                if (pdfReader != null)
                {
                    pdfReader.Close();
                    pdfReader = null;
                }
                _ProgressForm.Hide();

                string errInfo = "PDF签章出错：" + err.Message + ";" + err.StackTrace + ";";
                // Every exception here is reported to the user as a wrong password. Details go
                // only to the log call.
                MessageBox.Show("密码错误", "聚安PDF签章");
                Program.WriteLogFile(errInfo, Program.LogLevel.NoLog);

                // pdfReader is null at this point, so the caller gets null.
                return pdfReader;
            }
        }

        //获取印章hash
        private string GetPdfSealHash()
        {
            // The seal image is scaled to fit the current _rectSignArea, so _rectSignArea must be
            // set first.
            iTextSharp.text.Image jpg = iTextSharp.text.Image.GetInstance(ImagePath);//印章文件
            jpg.ScaleToFit(_rectSignArea.Width, _rectSignArea.Height);

            //根据印章的宽高创建pdf大小
            iTextSharp.text.Rectangle pageSize = new iTextSharp.text.Rectangle(jpg.Width, jpg.Height);
            iTextSharp.text.Document doc = new iTextSharp.text.Document(pageSize);  //创建一个按pdfSize定义大小的pdf

            string strImageFileName = Path.GetFileNameWithoutExtension(ImagePath);  //获取文件名不包括扩展名
            string strImagePath = Path.GetDirectoryName(ImagePath); //获取路径

            // The PDF goes next to the image with the same base name, so dir\seal.png is written
            // as dir\seal.pdf, and FileMode.Create overwrites any earlier one.
            string sealPdfpath = strImagePath + "\\" + strImageFileName + ".pdf";   //把印章大小的pdf保存起来
            PdfWriter.GetInstance(doc, new System.IO.FileStream(sealPdfpath, FileMode.Create));  //把pdf写到指定目录
            doc.Open();
            doc.Add(jpg);   //把印章绘画进pdf里面
            doc.Close();

            return "";
        }
        #endregion
        /// <summary>
        /// Undoes the signing-mode UI by re-enabling the toolbar and menu, resetting the cursor and
        /// hiding the progress form. It does not change _bSigning.
        /// </summary>
        private void ResetSignStatus()
        {
            toolStripPdfFileTool.Enabled = true;
            menuMainStrip.Enabled = true;
            pbPdfPageImg.PictureBox.Cursor = Cursors.Default;
            _ProgressForm.Hide();
        }
    }
}

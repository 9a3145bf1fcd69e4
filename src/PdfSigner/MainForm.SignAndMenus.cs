using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Configuration;
using iTextSharp.text.pdf;
using SealServer;

namespace PdfSigner
{
    public partial class MainForm : Form
    {
        #region 单个印章签章

        /// <summary>
        /// Signs the next working copy with the chosen seal at the clicked place, then redraws the page.
        /// </summary>
        private void SignToPdfWithLogBit()
        {
            Program.WriteLogFile("进入函数SignToPdfWithLogBit", Program.LogLevel.MoreDetailLog);
            SignInfo info = NewSignInfo();

            _ProgressForm.Show();
            _ProgressForm.SetProgressPos("开始签章。。。。。", 10f);
            int iRet = info == null ? -1 : PDFSign(GetCurUseFileName(), GetNextUseFileName(), info);
            if (iRet != 0)
            {
                Program.WriteLogFile("签章失败:ret=" + iRet.ToString(), Program.LogLevel.SimpleLog);
                if (info != null)
                    Undo();
            }
            else
            {
                RenderOnePdfPage(_iCurPdfPageNo);
            }
            _ProgressForm.Hide();
            tsmiSign.Enabled = true;
            toolStripPdfFileTool.Enabled = true;
            menuMainStrip.Enabled = true;
            Program.WriteLogFile("退出函数SignToPdfWithLogBit:ret=" + iRet.ToString(), Program.LogLevel.MoreDetailLog);
        }

        /// <summary>
        /// The chosen seal at the clicked place, signed with the chosen certificate (taken now when
        /// none is held yet); null when there is still none.
        /// </summary>
        private SignInfo NewSignInfo()
        {
            if (CertBySelect == null)
                GetCertByMySelf();
            if (CertBySelect == null)
                return null;
            SignInfo info = new SignInfo();
            info.SealArea = _rectImgSignArea;
            info.SAPRect = _rectSignArea;
            info.SignPageNo = _iCurPdfPageNo;
            info.SealFile = ImagePath;
            info.SealId = m_strSealId;
            info.SealName = m_strSealName;
            info.SignId = m_strSignId;
            info.SignUser = m_strSignUser;
            info.SealSignType = m_enSealSignType;
            info.SealType = m_enumSealType;
            info.FileSHA1 = FileHashCodeB64;
            info.SignIdForQRCode = m_strSignIdForQRCode;
            info.SignDate = DateTime.Now;
            info.CertContent = Convert.ToBase64String(CertBySelect.RawData);
            return info;
        }

        /// <summary>
        /// Batch signing: signs inputFile into outputFile with the seal and at the place last used in
        /// this window, after its own pre-signing with the server.
        /// </summary>
        public int BatchSignOneFile(string strServiceAddr, string inputFile, string outputFile)
        {
            if (CertBySelect == null || string.IsNullOrEmpty(m_strSealId) || _rectSignArea == null)
            {
                MessageBox.Show("请先在文档上签一个章，批量签章使用同一印章和位置", "聚安PDF签章");
                return -1;
            }
            SignInfo info = NewSignInfo();
            info.FileSHA1 = GetFileHashCode(inputFile, 0);
            string strFileName = _strFileName;
            _strFileName = inputFile;   // the server requests name the batch file
            try
            {
                int iRet = PDFPreSign(info);
                if (iRet != 0)
                    return iRet;
                return PDFSign(inputFile, outputFile, info);
            }
            finally
            {
                _strFileName = strFileName;
            }
        }

        /// <summary>
        /// Asks the server for the sign id of one more signature with the seal of si, as the
        /// pre-signing of a single seal does.
        /// </summary>
        private int PDFPreSign(SignInfo si)
        {
            int iRet = 0;
            if (si.SealType == SealType.REMOTE)
            {
                RemoteSealSignParamIn paramIn = new RemoteSealSignParamIn();
                paramIn.m_strDigest = si.FileSHA1;
                paramIn.m_strFileName = UTF8FileNameOnlyB64;
                paramIn.m_strSealId = si.SealId;
                paramIn.m_strSignedContentId = "pdfremotesign";
                paramIn.m_strUserCert = "#1#" + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(m_strSignUser)) + "#" + authInfoInputDlg.AuthCodeB64;
                paramIn.m_strSignId = "#";
                RemoteSealSignParamOut paramOut = new RemoteSealSignParamOut();
                iRet = SealService.ServiceCall("/tseal/external/remoteSignedForPdfAction.do", paramIn, paramOut);
                if (iRet != 0)
                    return -3;
                if (paramOut.m_strRetCode != "0")
                {
                    MessageBox.Show("远程签章预处理出错：" + paramOut.m_strRetCode, "聚安PDF签章");
                    return -4;
                }
                si.SignId = paramOut.m_strSignId;
            }
            else
            {
                LocalSignedForPdfParamIn paramIn = new LocalSignedForPdfParamIn();
                paramIn.m_strFileName = UTF8FileNameOnlyB64;
                paramIn.m_strSealId = si.SealId;
                paramIn.m_strSignature = "##";
                paramIn.m_strSignedContentId = "pdflocalsign";
                paramIn.m_strSignId = "#";
                paramIn.m_strUserCert = si.CertContent;
                LocalSignedForPdfParamOut paramOut = new LocalSignedForPdfParamOut();
                iRet = SealService.ServiceCall("/tseal/external/localSignedForPdfAction.do", paramIn, paramOut);
                if (iRet != 0)
                    return -3;
                if (paramOut.m_strRetCode != "0")
                {
                    MessageBox.Show("本地签章预处理出错：" + paramOut.m_strRetCode, "聚安PDF签章");
                    return -4;
                }
                si.SignId = paramOut.m_strSignId;
            }
            return 0;
        }

        /// <summary>
        /// Steps back to the previous working copy, rebuilds the seal list and redraws.
        /// </summary>
        private void Undo()
        {
            if (_iCurUseFileNo <= 0)
                return;
            GetPrevUseFileName();
            if (_iUsingPdfLib == _UsingPdfLib.USE_PDFBOX_GS)
                _strgsFileName = GetCurUseFileName();
            InitPdfSignList(GetCurUseFileName());
            RenderOnePdfPage(_iCurPdfPageNo);
        }

        private bool IsOdd(int n)
        {
            return n % 2 != 0;
        }

        /// <summary>
        /// Ccert as the config file holds it now: under Mono ConfigurationManager.RefreshSection does
        /// not reload AppSettings, so the choice SelectLogin saves would not be seen until a restart.
        /// </summary>
        private static int GetCcert()
        {
            return int.Parse(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["Ccert"].Value);
        }

        #endregion

        #region 二维码、骑缝章

        /// <summary>
        /// Returns the QR-code seal added for the signature with this sign id, or null.
        /// </summary>
        private SignInfo SearchQRSignInfoBySignId(string p_strSignId)
        {
            foreach (SignInfo si in _alSignList)
            {
                if (si.SignIdForQRCode == p_strSignId && si.SealSignType == SealSignType.QRCODE)
                    return si;
            }
            return null;
        }

        /// <summary>
        /// With no qfsealmode setting the user chooses the mode (-1).
        /// </summary>
        private int GetQFSealMode()
        {
            return -1;
        }

        /// <summary>
        /// Cuts the seal image into one piece per page and puts the pieces over the right page edges
        /// as stamps named after the seal; the piece on the first page is signed as the cross-page
        /// seal. mode 0, 1 or 2 takes all, the odd or the even pages; pagePosition 1, 2 or 3 puts
        /// the seal at the top, middle or bottom of the edge.
        /// </summary>
        private int PDFAddQFSealByAnnot(string inputFile, string outputFile, string sealFile, int width, int height, SignInfo signInfo, int mode, int pagePosition)
        {
            PdfReader reader = null;
            PdfStamper stamper = null;
            try
            {
                reader = new PdfReader(inputFile);
                List<int> pages = new List<int>();
                for (int i = 1; i <= reader.NumberOfPages; i++)
                    if (mode == 0 || IsOdd(i) == (mode == 1))
                        pages.Add(i);
                int iPageNum = pages.Count;
                if (iPageNum < 2)
                {
                    MessageBox.Show("对不起！当前文档只有1页，不能添加骑缝章！", "聚安PDF签章");
                    reader.Close();
                    return -1;
                }
                string strPieceDir = Path.GetDirectoryName(sealFile);
                if (ImageCropping(sealFile, strPieceDir, "qfpiece", iPageNum, 1) != 0)
                {
                    reader.Close();
                    return -2;
                }
                SignInfo qfInfo = signInfo.CopyNew();
                qfInfo.SealSignType = SealSignType.QFSEAL;
                qfInfo.SignIdForQFSeal = signInfo.SignId;
                string strAnnotName = m_strQFSEALPREFIXNAME + signInfo.SignId;
                string strTmpFile = Application.StartupPath + "\\tmpqfspdf.pdf";
                stamper = new PdfStamper(reader, new FileStream(strTmpFile, FileMode.Create), '\0', true);
                for (int k = 0; k < iPageNum; k++)
                {
                    int i = pages[k];
                    iTextSharp.text.Rectangle pageSize = reader.GetPageSize(i);
                    PdfNumber rotate = reader.GetPageN(i).GetAsNumber(PdfName.Rotate);
                    int iRotate = rotate == null ? 0 : rotate.IntValue;
                    float fBottom = pagePosition == 1 ? pageSize.Height - height : (pagePosition == 3 ? 0 : (pageSize.Height - height) / 2);
                    iTextSharp.text.Rectangle rect = QFSealRightRect2(pageSize.Width, pageSize.Height, width, height, iPageNum, fBottom, iRotate);
                    string strPiece = strPieceDir + "\\qfpiece" + k.ToString() + Path.GetExtension(sealFile);
                    if (k == 0)
                    {
                        qfInfo.SAPRect = rect;
                        qfInfo.SealFile = strPiece;
                        qfInfo.SignPageNo = i;
                        continue;
                    }
                    iTextSharp.text.Image piece = iTextSharp.text.Image.GetInstance(strPiece);
                    piece.SetAbsolutePosition(0, 0);
                    PdfTemplate tpl = PdfTemplate.CreateTemplate(stamper.Writer, piece.Width, piece.Height);
                    tpl.AddImage(piece);
                    stamper.AddAnnotation(CreateQFSealAnnotation(stamper.Writer, strAnnotName, rect, tpl), i);
                }
                stamper.Close();
                stamper = null;
                reader.Close();
                reader = null;

                int iRet = PDFPreSign(qfInfo);
                if (iRet != 0)
                    return iRet;
                return PDFSign(strTmpFile, outputFile, qfInfo);
            }
            catch (Exception ex)
            {
                if (stamper != null)
                    stamper.Close();
                if (reader != null)
                    reader.Close();
                Program.WriteLogFile("添加骑缝章异常：" + ex.Message, Program.LogLevel.SimpleLog);
                return -100;
            }
        }

        #endregion

        /// <summary>
        /// Replaces each blockSize x blockSize block of the image by its top-left colour.
        /// </summary>
        private Bitmap AdjustToMosaic(Bitmap bmp, int blockSize)
        {
            for (int y = 0; y < bmp.Height; y += blockSize)
            {
                for (int x = 0; x < bmp.Width; x += blockSize)
                {
                    Color c = bmp.GetPixel(x, y);
                    for (int j = y; j < Math.Min(y + blockSize, bmp.Height); j++)
                        for (int i = x; i < Math.Min(x + blockSize, bmp.Width); i++)
                            bmp.SetPixel(i, j, c);
                }
            }
            return bmp;
        }

        #region 页面鼠标

        /// <summary>
        /// Over a seal of the current page the cursor becomes a hand and the seal's context menu is
        /// attached; elsewhere the cursor shows whether a seal is being placed.
        /// </summary>
        private void pbPdfPageImgBox_MouseMove(object sender, MouseEventArgs e)
        {
            float scale = GetCurScaleRatio();
            if (scale == 0)
                return;
            int offset = (int)(pbPdfPageImg.PictureBox.Width - (_fPageWidth / _iPdfResolution * _iPdfImgResolution + 0.5) * scale) / 2;
            Point pt = new Point((int)((e.X - offset) / scale), (int)(e.Y / scale));
            foreach (SignInfo si in _ltMPPreList)
            {
                if (si.SignPageNo == _iCurPdfPageNo && si.SealArea.Contains(pt))
                {
                    _CurSignInfo = si;
                    pbPdfPageImg.PictureBox.Cursor = Cursors.Hand;
                    pbPdfPageImg.PictureBox.ContextMenuStrip = cttmsMPMenu;
                    return;
                }
            }
            foreach (SignInfo si in _alSignList)
            {
                if (si.SignPageNo == _iCurPdfPageNo && si.SealArea.Contains(pt))
                {
                    _CurSignInfo = si;
                    pbPdfPageImg.PictureBox.Cursor = Cursors.Hand;
                    pbPdfPageImg.PictureBox.ContextMenuStrip = cttmsBrowser;
                    return;
                }
            }
            pbPdfPageImg.PictureBox.Cursor = _bSigning ? Cursors.Cross : Cursors.Default;
            pbPdfPageImg.PictureBox.ContextMenuStrip = null;
        }

        /// <summary>
        /// The wheel turns the pages: down for the next page, up for the previous one.
        /// </summary>
        private void PdfPageImg_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!plPdfPageDisplay.Visible)
                return;
            if (e.Delta < 0 && tsbMoveToNextPage.Enabled)
                tsbMoveToNextPage_Click(sender, e);
            else if (e.Delta > 0 && tsbMoveToPrevPage.Enabled)
                tsbMoveToPrevPage_Click(sender, e);
        }

        private void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
        }

        #endregion

        #region 菜单、工具栏

        private void tsmiFileSave_Click(object sender, EventArgs e)
        {
            SaveCurFile();
        }

        private void tsbSaveFile_Click(object sender, EventArgs e)
        {
            SaveCurFile();
        }

        private void tsmiFileSaveAs_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;
            string strFileName = _strFileName;
            int iSavedFileNo = _iSavedFileNo;
            _strFileName = saveFileDialog.FileName;
            _iSavedFileNo = -1;     // SaveCurFile sets it only when the save works
            SaveCurFile();
            if (_iSavedFileNo != _iCurUseFileNo)
            {
                _strFileName = strFileName;
                _iSavedFileNo = iSavedFileNo;
                SetFileSaveBtnState();
            }
            else
                this.Text = _strSoftName + "---" + _strFileName;
        }

        private void tsbSign_Click(object sender, EventArgs e)
        {
            tsmiSign_Click(sender, e);
        }

        private void tsbVerify_Click(object sender, EventArgs e)
        {
            tsmiVerify_Click(sender, e);
        }

        private void tsbUndo_Click(object sender, EventArgs e)
        {
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                return;
            }
            Undo();
        }

        private void tsbRedo_Click(object sender, EventArgs e)
        {
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                return;
            }
            _iCurUseFileNo++;
            SetUndoRedoStatus();
            if (_iUsingPdfLib == _UsingPdfLib.USE_PDFBOX_GS)
                _strgsFileName = GetCurUseFileName();
            InitPdfSignList(GetCurUseFileName());
            RenderOnePdfPage(_iCurPdfPageNo);
        }

        private void cttmstsmiVerify_Click(object sender, EventArgs e)
        {
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                return;
            }
            VerifyPdfSignature(_CurSignInfo.SignName);
            RenderOnePdfPage(_iCurPdfPageNo);
        }

        /// <summary>
        /// A seal is deleted only with the certificate it was signed with, as for QR and cross-page seals.
        /// </summary>
        private void cttmstmsiDel_Click(object sender, EventArgs e)
        {
            GetCertByMySelf();
            if (CertBySelect == null)
                return;
            if (_CurSignInfo.CertContent == Convert.ToBase64String(CertBySelect.RawData))
                RemoveSignature(_CurSignInfo.SignName);
            else
                MessageBox.Show("亲，没有找到对应企业的数字证书，不能删除该印章。请插入对应企业数字证书后，进行印章删除。");
        }

        private void cttmstsmiProps_Click(object sender, EventArgs e)
        {
            SignPropForm frm = new SignPropForm();
            frm.CurSignInfo = _CurSignInfo;
            frm.ShowDialog();
        }

        private void exportTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The close box asks about unsaved changes as the exit menu does.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_iCurUseFileNo != _iSavedFileNo)
            {
                DialogResult res = MessageBox.Show("刚才的修改没有保存，是否保存？", "聚安PDF签章", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);
                if (res == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (res == DialogResult.Yes)
                    SaveCurFile();
                else
                    _iSavedFileNo = _iCurUseFileNo;
                if (_iCurUseFileNo != _iSavedFileNo)
                {
                    e.Cancel = true;
                    return;
                }
            }
            DeleteTmpFile();
        }

        #endregion
    }
}

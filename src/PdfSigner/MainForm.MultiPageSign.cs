/*
 * Runs the main form's multi-page seal workflow, along with a set of menu, list and timer
 * handlers. PreMultiPageSign starts a batch: it backs up the open file to _strMPSTmpFile, puts one
 * preview stamp named _strCurMPSName on each page of the chosen range, and records one SignInfo
 * per page in _ltMPPreList. The delete, move and per-page add paths then edit those annotations
 * and that list together. Saving runs MultiPageSign, which redraws every recorded stamp onto a
 * fresh copy of the backup and signs it once on the lowest recorded page with a transparent seal
 * image. While _ltMPPreList is non-empty, a batch is pending, and starting another batch or
 * logging out is refused.
 */
namespace PdfSigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows.Forms;
    using System.Configuration;
    using HxPdfSignLib;
    using Newtonsoft.Json;
    using HxSM2Sharp;
    using System.Data;
    using System.Data.SqlClient;
    using iTextSharp.text.pdf;
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Known-answer self-test whose inputs and expected results all come from appSettings as
        /// hex. The checks run in the order SM3 hash, SM2 verify, SM4 encrypt, SM4 decrypt. The
        /// first mismatch shows a message and returns false; true means all four matched.
        /// </summary>
        private bool SystemSelfCheck()
        {
            //密码模块自检
            string strSm2PrivKey = ConfigurationManager.AppSettings["selfcheck-sm2-prikey"];
            string strSm2PublicKey = ConfigurationManager.AppSettings["selfcheck-sm2-pubkey"];
            string strPlainText = ConfigurationManager.AppSettings["selfcheck-yw"];
            string strSm2QMVSign = ConfigurationManager.AppSettings["selfcheck-sm2-qm"];
            string strSm4Key = ConfigurationManager.AppSettings["selfcheck-sm4-key"];
            string strSm4MW = ConfigurationManager.AppSettings["selfcheck-sm4-mw"];
            string strSm3Hash = ConfigurationManager.AppSettings["selfcheck-sm3-hash"];
            SM2 sm2Handler = SM2.Instance;
            Org.BouncyCastle.Math.BigInteger prik = new Org.BouncyCastle.Math.BigInteger(strSm2PrivKey, 16);
            // The configured public key is X followed by Y with no prefix byte, so it is cut into
            // two equal halves. For example, 128 hex digits decode to 64 bytes, giving a 32-byte X
            // and a 32-byte Y, each read as an unsigned big integer.
            byte[] k = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strSm2PublicKey);
            byte[] k1 = new byte[k.Length / 2];
            byte[] k2 = new byte[k.Length / 2];
            Array.Copy(k, 0, k1, 0, (k.Length / 2));
            Array.Copy(k, (k.Length / 2), k2, 0, (k.Length / 2));
            Org.BouncyCastle.Math.BigInteger k1b = new Org.BouncyCastle.Math.BigInteger(1, k1);
            Org.BouncyCastle.Math.BigInteger k2b = new Org.BouncyCastle.Math.BigInteger(1, k2);
            Org.BouncyCastle.Math.EC.ECFieldElement X1 = sm2Handler.ecc_curve.FromBigInteger(k1b);
            Org.BouncyCastle.Math.EC.ECFieldElement X2 = sm2Handler.ecc_curve.FromBigInteger(k2b);
            Org.BouncyCastle.Math.EC.ECPoint pub = sm2Handler.ecc_curve.CreatePoint(X1.ToBigInteger(), X2.ToBigInteger());
            // The rebuilt curve point is re-encoded with GetEncoded and turned into hex text,
            // which is the form passed to SM2SignHelper.Verify below.
            string strSm2PublicKeyHex = System.Text.Encoding.Default.GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(pub.GetEncoded()));
            byte[] byPlainText = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strPlainText);
            DateTime tmNow = DateTime.Now;
            try
            {
                // A missing ntpsvrip key yields null, which is not equal to the empty string, so
                // the network branch runs for it too. Any exception from the time client falls
                // back to local time, and that fallback reports at 35 on the progress form.
                if (ConfigurationManager.AppSettings["ntpsvrip"] != "")
                {
                    SNTPTimeClient stc = new SNTPTimeClient(ConfigurationManager.AppSettings["ntpsvrip"], ConfigurationManager.AppSettings["ntpsvrport"]);
                    stc.Connect();
                    tmNow = stc.ReceiveTimestamp;
                    _ProgressForm.SetProgressPos("获取可信时间源时间完成，开始准备签章参数。。。。。", 35);
                }
                else
                {
                    tmNow = DateTime.Now;
                }
            }
            catch (Exception)
            {
                tmNow = DateTime.Now;
                _ProgressForm.SetProgressPos("获取可信时间源时间失败，使用本地计算机时间，开始准备签章参数。。。。。", 35);
            }

            //3 SM3 Hash自检
            HxSM2Sharp.SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(byPlainText, 0, byPlainText.Length);
            byte[] b = new byte[digest.GetDigestSize()];
            digest.DoFinal(b, 0);
            string strSm3HashValue = System.Text.Encoding.Default.GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(b));
            // Hex digests are compared without regard to case, so an expected value stored in
            // lower or upper case matches either way.
            if (strSm3HashValue.ToUpper() != strSm3Hash.ToUpper())
            {
                MessageBox.Show("SM3哈希自检失败,密码模块不可用,请重启程序重新自检或联系系统管理员寻求帮助！", "聚安PDF签章");
                return false;
            }
            //4 SM2验签自检
            byte[] signdata = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strSm2QMVSign);
            // Verify gets the public key hex built above, the same plaintext bytes as the SM3
            // check, and the configured signature decoded from hex; nothing is signed here, only
            // the stored signature is checked.
            if (!HxSM2Sharp.SM2SignHelper.Verify(strSm2PublicKeyHex , Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strPlainText), signdata))
            {
                MessageBox.Show("SM2验签自检失败,密码模块不可用,请重启程序重新自检或联系系统管理员寻求帮助！", "聚安PDF签章");
                return false;
            }
            //5 SM4加解密自检
            string strSm4MwTmp = HxSM4CHelper.EncryptPaddingECB(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strSm4Key), byPlainText);
            // EncryptPaddingECB returns Base64, so the expected ciphertext from config (hex) is
            // converted to Base64 before comparing.
            if (strSm4MwTmp != System.Convert.ToBase64String(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strSm4MW)))
            {
                MessageBox.Show("SM4加密自检失败,密码模块不可用,请重启程序重新自检或联系系统管理员寻求帮助！", "聚安PDF签章");
                return false;
            }
            // Decryption is tested on its own: the configured ciphertext, again handed over as
            // Base64, must decrypt back to the configured plaintext, compared as hex without
            // regard to case.
            byte[] byPlainTextTmp = HxSM4CHelper.DecryptPaddingECB(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strSm4Key), System.Convert.ToBase64String(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(strSm4MW)));
            string strPlainTextTmp = System.Text.Encoding.Default.GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(byPlainTextTmp));
            if (strPlainText.ToUpper() != strPlainTextTmp.ToUpper())
            {
                MessageBox.Show("SM4解密自检失败,密码模块不可用,请重启程序重新自检或联系系统管理员寻求帮助！", "聚安PDF签章");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes every dialog key to the base form unchanged.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Starts a multi-page batch by writing outputFile with one preview stamp on each page from
        /// _iMPSStartPageNo to _iMPSEndPageNo inclusive, and by rebuilding _ltMPPreList with one
        /// SignInfo per page. Returns 0 on success, -1 for a one-page document, and -100 after any
        /// exception. The exception path closes the reader and stamper and hides the progress form.
        /// </summary>
        private int PreMultiPageSign(string inputFile, string outputFile, iTextSharp.text.Rectangle pdfrect, Rectangle imgrect, string sealFile, string sealid)
        {
            PdfStamper stamper = null;
            PdfReader reader = null;
            try
            {
                Program.WriteLogFile(string.Format("enter PreMultiPageSign:inputFile={0},outputFile={1}", inputFile, outputFile), Program.LogLevel.MoreDetailLog);
                // This untouched copy is the restore point: MultiPageSign redraws the stamps onto
                // it, and delete-all or removing the last stamp copies it back. It is overwritten
                // before the page count is checked, so even a rejected one-page file replaces it.
                File.Copy(inputFile, _strMPSTmpFile, true);
                reader = new PdfReader(inputFile);
                int iTotalPdfPageNum = reader.NumberOfPages;
                // A single-page file is refused with -1 before the progress form is shown, and
                // nothing is stamped.
                if (iTotalPdfPageNum == 1)
                {
                    MessageBox.Show("对不起！当前文档只有1页,不需要多页签章功能！", "聚安PDF签章");
                    reader.Close();
                    return -1;
                }
                _ProgressForm.Show();
                _ProgressForm.SetProgressPos("预处理多页签章：开始预添加", 30f);
                string destinationFile = outputFile;

                // Append mode with '\0' keeps the file's existing version and writes the changes
                // as an incremental update, so signatures already in the document are left in
                // place.
                stamper = new iTextSharp.text.pdf.PdfStamper(reader, new FileStream(destinationFile, FileMode.Create), '\0', true);

                // Every stamp of this batch gets the same name: "MP", the seal id, "@" and a
                // 17-digit local timestamp down to milliseconds. Removal by name and page depends
                // on this shared name.
                _strCurMPSName = "MP" + sealid + "@" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                // The list is rebuilt from scratch, so entries from an earlier unsaved batch are
                // dropped.
                _ltMPPreList.Clear();
                for (int i = _iMPSStartPageNo; i <= _iMPSEndPageNo; ++i)
                {
                    PdfDictionary page;
                    PdfNumber rotate;
                    int iRotate = 0;
                    page = reader.GetPageN(i);
                    // The seal image is loaded anew for each page because its Rotation is set
                    // relative to its own current rotation; reusing one instance would add each
                    // page's turn to the previous one.
                    iTextSharp.text.Image seal = iTextSharp.text.Image.GetInstance(sealFile);
                    rotate = page.GetAsNumber(PdfName.Rotate);
                    // The template takes the image's unscaled width and height, fixed before any
                    // scaling below.
                    PdfTemplate tpl = PdfTemplate.CreateTemplate(stamper.Writer, seal.Width, seal.Height);

                    seal.SetAbsolutePosition(0, 0);
                    if (rotate == null)
                    {
                        tpl.AddImage(seal);
                    }
                    else
                    {

                        // When IsOdd is false, only multiples of 180 are applied. For example, 180
                        // becomes a turn of pi radians, while 90 leaves iRotate at 0 and the image
                        // unturned.
                        if (IsOdd(rotate.IntValue)) { iRotate = rotate.IntValue; } else { if (rotate.IntValue % 180 == 0) iRotate = rotate.IntValue; }
                        if (iRotate != 0)
                        {
                            seal.Rotation = seal.GetImageRotation() + ((float)(iRotate * Math.PI / 180));
                        }
                        // When the page has a /Rotate entry, the image is squared to its shorter
                        // side; for example, 200 wide by 150 high is scaled to 150 by 150.
                        seal.ScaleAbsoluteHeight(seal.Height < seal.Width ? seal.Height : seal.Width);
                        seal.ScaleAbsoluteWidth(seal.Height < seal.Width ? seal.Height : seal.Width);
                        tpl.AddImage(seal);
                    }

                    PdfAnnotation qt = null;
                    // The annotation's position is pdfrect on every page of the range; the
                    // template only supplies the drawn appearance.
                    qt = CreateQFSealAnnotation(stamper.Writer, _strCurMPSName, pdfrect, tpl);
                    stamper.AddAnnotation(qt, i);
                    // Progress moves from 30 towards 80 in proportion to page number over total
                    // pages; for example, page 3 of 10 gives 30 + 50 * 3 / 10 = 45.
                    _ProgressForm.SetProgressPos("多页签章预处理中[" + i + "]", 30f + 50f * i / iTotalPdfPageNum);
                    SignInfo tmp = new SignInfo();
                    tmp.SealId = sealid;
                    tmp.SAPRect = pdfrect;
                    tmp.SignPageNo = i;
                    tmp.SealArea = imgrect;
                    tmp.SealType = m_enumSealType;
                    tmp.SealFile = sealFile;

                    // Each entry stores the current file hash and the selected certificate's raw
                    // bytes in Base64. A null CertBySelect throws here, which lands in the -100
                    // path.
                    tmp.FileSHA1 = FileHashCodeB64;
                    tmp.CertContent = System.Convert.ToBase64String(CertBySelect.RawData);
                    _ltMPPreList.Add(tmp);
                    // Pumps pending window messages between pages so the form and progress bar
                    // repaint during long ranges; user input can also be handled at these points.
                    Application.DoEvents();
                }
                stamper.Close();
                stamper = null;
                reader.Close();
                reader = null;
                //重置显示窗口
                RenderOnePdfPage(_iCurPdfPageNo);
                toolStripPdfFileTool.Enabled = true;
                menuMainStrip.Enabled = true;
                _ProgressForm.SetProgressPos("多页签名预处理完成。。。。。", 100);
                _ProgressForm.Hide();
                Program.WriteLogFile(string.Format("exit:inputFile={0},outputFile={1}", inputFile, outputFile), Program.LogLevel.MoreDetailLog);
                return 0;
            }
            catch (Exception eP7)
            {
                if (stamper != null)
                {
                    stamper.Close();
                    stamper = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                _ProgressForm.Hide();
                MessageBox.Show("添加多页签章预处理异常:" + eP7.Message, "聚安PDF签章");
                Program.WriteLogFile(string.Format("exit:inputFile={0},outputFile={1},异常：{2}", inputFile, outputFile, eP7.Message), Program.LogLevel.MoreDetailLog);
                return -100;
            }
        }

        /// <summary>
        /// Adds one stamp of the current batch on pageno, using the same drawing steps and
        /// annotation name as PreMultiPageSign. Unlike PreMultiPageSign, it makes no backup and
        /// appends to _ltMPPreList instead of rebuilding it, so the stamp joins the pending batch.
        /// If pageno already has an entry, GetMPSIByPageNo keeps returning the earlier one. Returns
        /// 0 or -100.
        /// </summary>
        private int PdfAddStamperAnnotByPageNo(string inputFile, string outputFile, iTextSharp.text.Rectangle pdfrect, Rectangle imgrect, int pageno, string sealFile, string sealid)
        {
            PdfStamper stamper = null;
            PdfReader reader = null;
            try
            {
                Program.WriteLogFile(string.Format("enter:inputFile={0},outputFile={1}", inputFile, outputFile), Program.LogLevel.MoreDetailLog);
                reader = new PdfReader(inputFile);
                string destinationFile = outputFile;
                stamper = new iTextSharp.text.pdf.PdfStamper(reader, new FileStream(destinationFile, FileMode.Create), '\0', true);
                PdfDictionary page;
                PdfNumber rotate;
                int iRotate = 0;
                page = reader.GetPageN(pageno);
                iTextSharp.text.Image seal = iTextSharp.text.Image.GetInstance(sealFile);

                rotate = page.GetAsNumber(PdfName.Rotate);
                PdfTemplate tpl = PdfTemplate.CreateTemplate(stamper.Writer, seal.Width, seal.Height);
                seal.SetAbsolutePosition(0, 0);
                if (rotate == null)
                {
                    tpl.AddImage(seal);
                }
                else
                {

                    if (IsOdd(rotate.IntValue)) { iRotate = rotate.IntValue; } else { if (rotate.IntValue % 180 == 0) iRotate = rotate.IntValue; }
                    if (iRotate != 0)
                    {
                        seal.Rotation = seal.GetImageRotation() + ((float)(iRotate * Math.PI / 180));
                    }
                    seal.ScaleAbsoluteHeight(seal.Height < seal.Width ? seal.Height : seal.Width);
                    seal.ScaleAbsoluteWidth(seal.Height < seal.Width ? seal.Height : seal.Width);
                    tpl.AddImage(seal);
                }

                PdfAnnotation qt = null;
                // Reusing _strCurMPSName ties this stamp to the batch that PreMultiPageSign named,
                // so delete and save treat it like the others.
                qt = CreateQFSealAnnotation(stamper.Writer, _strCurMPSName, pdfrect, tpl);
                stamper.AddAnnotation(qt, pageno);
                SignInfo tmp = new SignInfo();
                tmp.SealId = sealid;
                tmp.SAPRect = pdfrect;
                tmp.SignPageNo = pageno;
                tmp.SealArea = imgrect;
                tmp.SealType = m_enumSealType;
                tmp.SealFile = sealFile;
                tmp.FileSHA1 = FileHashCodeB64;
                tmp.CertContent = System.Convert.ToBase64String(CertBySelect.RawData);
                _ltMPPreList.Add(tmp);

                stamper.Close();
                stamper = null;
                reader.Close();
                reader = null;
                //重置显示窗口
                RenderOnePdfPage(_iCurPdfPageNo);
                toolStripPdfFileTool.Enabled = true;
                menuMainStrip.Enabled = true;
                _ProgressForm.SetProgressPos("多页签名预处理完成。。。。。", 100);
                _ProgressForm.Hide();
                Program.WriteLogFile(string.Format("exit:inputFile={0},outputFile={1}", inputFile, outputFile), Program.LogLevel.MoreDetailLog);
                return 0;
            }
            catch (Exception eP7)
            {
                if (stamper != null)
                {
                    stamper.Close();
                    stamper = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                _ProgressForm.Hide();
                MessageBox.Show("添加多页签章预处理异常:" + eP7.Message, "聚安PDF签章");
                Program.WriteLogFile(string.Format("exit:inputFile={0},outputFile={1},异常：{2}", inputFile, outputFile, eP7.Message), Program.LogLevel.MoreDetailLog);
                return -100;
            }
        }

        /// <summary>
        /// Linear search that returns the first entry whose SignPageNo matches, or null when the
        /// page carries no stamp of the batch.
        /// </summary>
        private SignInfo GetMPSIByPageNo(int pageno)
        {
            foreach (SignInfo ti in _ltMPPreList)
            {
                if (ti.SignPageNo == pageno)
                    return ti;
            }
            return null;
        }
        /// <summary>
        /// 找5出多页签章中页码最小的章
        /// </summary>
        /// <returns></returns>
        private SignInfo GetMinMPSPageNo()
        {
            // Strict less-than keeps the first of equal page numbers; for example, pages 5, 3, 3
            // give index 1. The list must not be empty: retIndex stays 0 and indexing an empty
            // list throws, which MultiPageSign's Count check at entry prevents.
            int minPageNo = int.MaxValue;
            int i = 0;
            int retIndex = 0;
            foreach (SignInfo ti in _ltMPPreList)
            {
                if (ti.SignPageNo < minPageNo)
                {
                    minPageNo = ti.SignPageNo;
                    retIndex = i;
                }
                i++;
            }
            return _ltMPPreList[retIndex];
        }
        /// <summary>
        /// Returns the first page, counted from 1, that holds a Stamp annotation whose /T string
        /// equals sname, or -1 if there is none. The outer loop stops once retpageno is set, and
        /// the inner break leaves that page's annotations.
        /// </summary>
        private int PDFFindFirstStampName(string sname, string inputfile)
        {
            int retpageno = -1;
            PdfReader reader = new PdfReader(inputfile);
            int iTotalPdfPageNum = reader.NumberOfPages;
            for (int i = 1; i <= iTotalPdfPageNum && retpageno == -1; ++i)
            {
                PdfDictionary page;
                page = reader.GetPageN(i);
                PdfArray annots_tp = page.GetAsArray(PdfName.Annots);
                if (annots_tp == null) continue;
                foreach (PdfObject obj in annots_tp.ArrayList)
                {
                    // Entries of /Annots can be indirect references, so each one is resolved
                    // before it is read as a dictionary.
                    PdfDictionary annot = (PdfDictionary)PdfReader.GetPdfObject(obj);
                    if (PdfName.Stamp.Equals(annot.GetAsName(PdfName.Subtype)))
                    {
                        PdfString name2 = annot.GetAsString(PdfName.T);
                        // Stamps without a /T title cannot match and are skipped.
                        if (name2 == null) continue;
                        string strName = name2.ToString();
                        if (strName == sname)
                        {
                            retpageno = i;
                            break;
                        }
                    }
                }
            }
            reader.Close();
            return retpageno;
        }

        /// <summary>
        /// Finishes the batch: outputFile first receives the pre-batch backup, then every recorded
        /// stamp is redrawn onto a fresh copy of inputFile, and that copy is signed once into
        /// outputFile. Returns 0 when nothing is pending or on success, -1 for a one-page document,
        /// -4 if PDFPreSign fails, PDFSign's own code if it fails, and -100 on an exception. Only
        /// success clears the list.
        /// </summary>
        private int MultiPageSign(string inputFile, string outputFile)
        {
            // An empty list means no batch is open; returning 0 lets the save handler skip its
            // Undo.
            if (_ltMPPreList.Count == 0) return 0; //没有多页签章
            PdfStamper stamper = null;
            PdfReader reader = null;
            try
            {
                Program.WriteLogFile(string.Format("enter PreMultiPageSign:inputFile={0},outputFile={1}", inputFile, outputFile), Program.LogLevel.MoreDetailLog);
                int iRet = 0;
                File.Copy(_strMPSTmpFile, outputFile, true);
                reader = new PdfReader(inputFile);
                int iTotalPdfPageNum = reader.NumberOfPages;
                // The save handler passes the backup as inputFile, so this is the same one-page
                // guard applied to the batch's original document.
                if (iTotalPdfPageNum == 1)
                {
                    MessageBox.Show("对不起！当前文档只有1页,不需要多页签章功能！", "聚安PDF签章");
                    reader.Close();
                    return -1;
                }
                _ProgressForm.Show();
                _ProgressForm.SetProgressPos("多页签章保存开始。。。。。", 30f);
                // The stamped but unsigned copy is written to tmpmpspdf.pdf in the startup folder,
                // replaced on each save, and is the input of PDFSign below.
                string destinationFile = Application.StartupPath + "\\tmpmpspdf.pdf";
                stamper = new iTextSharp.text.pdf.PdfStamper(reader, new FileStream(destinationFile, FileMode.Create), '\0', true);

                SignInfo si1 = _ltMPPreList[0];
                // Pages are walked in order and looked up in the list, so pages whose stamp was
                // deleted are skipped and only the first entry for a page is drawn. Each stamp
                // uses its own recorded seal file and rectangle, so moved stamps land at their new
                // position.
                for (int i = 1; i <= iTotalPdfPageNum; ++i)
                {
                    si1 = GetMPSIByPageNo(i);
                    if (si1 == null) continue;
                    PdfDictionary page;
                    PdfNumber rotate;
                    int iRotate = 0;
                    page = reader.GetPageN(i);
                    iTextSharp.text.Image seal = iTextSharp.text.Image.GetInstance(si1.SealFile);

                    rotate = page.GetAsNumber(PdfName.Rotate);
                    PdfTemplate tpl = PdfTemplate.CreateTemplate(stamper.Writer, seal.Width, seal.Height);

                    seal.SetAbsolutePosition(0, 0);
                    if (rotate == null)
                    {
                        tpl.AddImage(seal);
                    }
                    else
                    {

                        if (IsOdd(rotate.IntValue)) { iRotate = rotate.IntValue; } else { if (rotate.IntValue % 180 == 0) iRotate = rotate.IntValue; }
                        if (iRotate != 0)
                        {
                            seal.Rotation = seal.GetImageRotation() + ((float)(iRotate * Math.PI / 180));
                        }
                        seal.ScaleAbsoluteHeight(seal.Height < seal.Width ? seal.Height : seal.Width);
                        seal.ScaleAbsoluteWidth(seal.Height < seal.Width ? seal.Height : seal.Width);
                        tpl.AddImage(seal);
                    }

                    PdfAnnotation qt = null;
                    // The batch name is kept, so the saved stamps carry the same name as the
                    // previews had.
                    qt = CreateQFSealAnnotation(stamper.Writer, _strCurMPSName, si1.SAPRect, tpl);
                    stamper.AddAnnotation(qt, i);
                    _ProgressForm.SetProgressPos("多页签章保存处理中[" + i + "]", 30f + 50f * i / iTotalPdfPageNum);
                    Application.DoEvents();
                }
                stamper.Close();
                stamper = null;
                reader.Close();
                reader = null;

                _ProgressForm.SetProgressPos("多页签章保存开始签名。。。。。", 80f);
                //恰中章采用无印章签名
                //  找到其中最小单号的页码进行单页签章
                si1 = GetMinMPSPageNo();
                // These settings change the list's own entry, since SignInfo is a reference type,
                // and they carry into the copy taken below.
                si1.SealSignType = SealSignType.SEAL;
                si1.IsSealProtected = false;

                //添加空白的防文档作假的处理
                //  为了解决前面会自动添加的处理
                System.Drawing.Image tp2 = new Bitmap(System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(si1.SealFile))));
                // Reading the seal through a MemoryStream leaves the file unlocked. Clearing the
                // whole copy to white and then making white transparent gives a fully transparent
                // image with the seal's pixel size, so the signature's own appearance is invisible
                // over the stamps already drawn.
                Graphics g = Graphics.FromImage(tp2);
                g.Clear(Color.White);
                g.Dispose();
                g = null;
                Bitmap b = (Bitmap)tp2;
                b.MakeTransparent(Color.White);
                // The blank goes to its own file: the batch's stamps are drawn from the seal image
                // again when a failed save is repeated or a seal moved.
                si1 = si1.CopyNew();
                // The blank image goes to tmpmpsblank.png in the startup folder and is replaced on
                // every save.
                si1.SealFile = Path.GetFullPath(Application.StartupPath + "\\tmpmpsblank.png");
                b.Save(si1.SealFile);
                b.Dispose();

                // PDFPreSign gets the copied entry for the lowest recorded page. PDFSign then
                // reads tmpmpspdf.pdf and is given outputFile as its output.
                iRet = PDFPreSign(si1);
                if (iRet != 0)
                {
                    _ProgressForm.Hide();
                    Program.WriteLogFile(string.Format("PDFPreSign err:ret={0}", iRet), Program.LogLevel.MoreDetailLog);
                    return -4;
                }
                iRet = PDFSign(destinationFile, outputFile, si1);
                if (iRet != 0)
                {
                    _ProgressForm.Hide();
                    Program.WriteLogFile(string.Format("PDFSign err:ret={0}", iRet), Program.LogLevel.MoreDetailLog);
                    return iRet;
                }
                // Only a successful signature ends the batch: clearing the list and returning the
                // mode to SEAL frees the menus that refuse work while a batch is pending.
                _ltMPPreList.Clear();
                m_enSealSignType = SealSignType.SEAL;
                //重置显示窗口
                RenderOnePdfPage(_iCurPdfPageNo);
                toolStripPdfFileTool.Enabled = true;
                menuMainStrip.Enabled = true;
                _ProgressForm.SetProgressPos("多页签名保存完成。。。。。", 100);
                _ProgressForm.Hide();
                tsbUndo.Enabled = false;
                tsbRedo.Enabled = false;
                Program.WriteLogFile(string.Format("exit:inputFile={0},outputFile={1}", inputFile, outputFile), Program.LogLevel.SimpleLog);
                return 0;
            }
            catch (Exception eP7)
            {
                if (stamper != null)
                {
                    stamper.Close();
                    stamper = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                _ProgressForm.Hide();
                MessageBox.Show("添加多页签章预处理异常:" + eP7.Message, "聚安PDF签章");
                Program.WriteLogFile(string.Format("exit:inputFile={0},outputFile={1},异常：{2}", inputFile, outputFile, eP7.Message), Program.LogLevel.MoreDetailLog);
                return -100;
            }
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+T shows the Base64 file hash in a message box.
            if (e.Control && e.KeyCode == Keys.T)
            {
                System.Windows.Forms.MessageBox.Show("FileHash:" + this.FileHashCodeB64);
            }
        }
        private void pbPdfPageImg_KeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Starts a batch only when none is pending. The config dialog is given _iCurPdfTotalPage
        /// and returns the page range. Once the mode is set to MPSEAL, control continues in
        /// HxOcxSignPdfText.
        /// </summary>
        private void tsmiMultiPageSign_Click(object sender, EventArgs e)
        {
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                return;
            }
            MultiPageConfigFrm tMPF = new MultiPageConfigFrm();
            tMPF.TotalPageNum = _iCurPdfTotalPage;
            if (tMPF.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            _iMPSStartPageNo = tMPF.StartPageNo;
            _iMPSEndPageNo = tMPF.EndPageNo;
            m_enSealSignType = SealSignType.MPSEAL;
            HxOcxSignPdfText();
        }

        /// <summary>
        /// Removes the current batch's stamp on the displayed page after a Yes answer. The list
        /// entry is looked up before removal. If removal fails, Undo is called and the list is left
        /// as it is. When no entry remains, the backup is copied over the next working file, ending
        /// the batch unsigned.
        /// </summary>
        private void tsmiMPDel_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("多页签章调整：\n\n是否删除当前选中签章？", "聚安PDF签章", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                SignInfo siTmp = GetMPSIByPageNo(_iCurPdfPageNo);
                // The annotation is found by batch name and page in the current working file, and
                // the result is written to the next one.
                int iRet = RemoveAnnotByNameAndPageNo(GetCurUseFileName(), GetNextUseFileName(), _strCurMPSName, _iCurPdfPageNo);
                if (iRet != 0)
                {
                    Undo();
                    return;
                }
                // A page with no list entry still loses its annotation; only the list stays
                // unchanged.
                if (siTmp != null)
                {
                    _ltMPPreList.Remove(siTmp);
                }
                if (_ltMPPreList.Count == 0)
                {
                    File.Copy(_strMPSTmpFile, GetNextUseFileName(), true);
                    _ltMPPreList.Clear();
                    m_enSealSignType = SealSignType.SEAL;
                }
                RenderOnePdfPage(_iCurPdfPageNo);
            }
        }

        /// <summary>
        /// Works like delete, but keeps the batch open even when the list becomes empty, and then
        /// lets the user pick a new area through ClickToSign.
        /// </summary>
        private void tsmiMPMove_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("是否移动当前选中签章？", "聚安PDF签章", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                //多页签章,先删除当前选中的，然后直接出现选择框选择区域
                SignInfo siTmp = GetMPSIByPageNo(_iCurPdfPageNo);
                int iRet = RemoveAnnotByNameAndPageNo(GetCurUseFileName(), GetNextUseFileName(), _strCurMPSName, _iCurPdfPageNo);
                if (iRet != 0)
                {
                    Undo();
                    return;
                }
                if (siTmp != null)
                {
                    _ltMPPreList.Remove(siTmp);
                }
                RenderOnePdfPage(_iCurPdfPageNo);
                ClickToSign();
            }
        }

        /// <summary>
        /// A non-zero result from MultiPageSign triggers Undo. Since the list is cleared only on
        /// success, the pending batch stays open and the save can be tried again.
        /// </summary>
        private void tsmiMPSave_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("选择保存，表示你对多页签章已经调整完毕，系统将保存这些调整。\n保存后不能再调整。如果需要调整只能选择第一个多页签章进行删除后重新进行多页签章。\n\n是否继续保存？", "聚安PDF签章", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                if (MultiPageSign(_strMPSTmpFile, GetNextUseFileName()) != 0)
                    Undo();
            }
        }
        /// <summary>
        /// Drops every stamp of the batch by copying the backup over the next working file and
        /// clearing the list; nothing is signed.
        /// </summary>
        private void tsmiMPDelAll_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("全部删除将删除本次多页签章加入的所有印章。\n\n是否继续？", "聚安PDF签章", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                File.Copy(_strMPSTmpFile, GetNextUseFileName(), true);
                _ltMPPreList.Clear();
                m_enSealSignType = SealSignType.SEAL;
                RenderOnePdfPage(_iCurPdfPageNo);
            }
        }

        /// <summary>
        /// Logs in first, and a non-zero result stops the handler. On success, the login token is
        /// appended to the single sign-on query string and the page is opened in a browser process.
        /// </summary>
        private void tsmiAccountWebManager_Click(object sender, EventArgs e)
        {
            int iRet = m_LLLoginForm.Login();
            if (iRet != 0) return;

            string strURL = "https://sso.account-portal.example/login?token=" + m_LLLoginForm.LoginParamOut.m_strToken
                + "&service=http://user.account-portal.example/external/doSSOLogin.do";
            System.Diagnostics.Process.Start("iexplore.exe", strURL);
        }

        private void tsmiCancelAutoLogin_Click(object sender, EventArgs e)
        {
            // The value is written to the executable's config file, and the appSettings section is
            // refreshed so later reads through ConfigurationManager see 0. A missing key is added
            // rather than updated.
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (cfa.AppSettings.Settings["autologin"] == null)
            {
                cfa.AppSettings.Settings.Add("autologin", "0");
            }
            else
                cfa.AppSettings.Settings["autologin"].Value = "0";
            cfa.Save();
            ConfigurationManager.RefreshSection("appSettings");
            MessageBox.Show("自动登陆取消成功");
        }

        private void tsmiDelUserInfo_Click(object sender, EventArgs e)
        {
            // Removes the stored uli entry if present; the file is saved and the section refreshed
            // either way.
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (cfa.AppSettings.Settings["uli"] != null)
            {
                cfa.AppSettings.Settings.Remove("uli");
            }
            cfa.Save();
            ConfigurationManager.RefreshSection("appSettings");
            MessageBox.Show("删除本地账户信息成功");
        }
        /// <summary>
        /// Logging out is refused while a batch is pending, and it stops if the user cancels
        /// closing the file. A non-zero result from the new login closes the main form.
        /// </summary>
        private void tsmiExitLogin_Click(object sender, EventArgs e)
        {
            if (_ltMPPreList.Count > 0)
            {
                MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                return;
            }
            if (CloseCurrentFile() == DialogResult.Cancel) return;
            plPdfPageDisplay.Visible = true;
            plStartPage.Visible = false;
            m_Recentfiles.ResetUserName();
            if (LLUserLogin(LLLoginForm.LoginFlagType.DIALOG_DISPLAY) != 0)
            {
                Close();
            }
        }

        private void tsmiProxySetting_Click(object sender, EventArgs e)
        {
            ProxySettingForm tpsF = new ProxySettingForm();
            tpsF.ShowDialog();
        }

        /// <summary>
        /// The timer is stopped while one queued message is fetched and shown, then restarted. A
        /// PopupMsg result of 1 means a message was fetched. That message is marked read by its ID
        /// whether or not the display form could be initialised.
        /// </summary>
        private void timerMsgProcess_Tick(object sender, EventArgs e)
        {
            timerMsgProcess.Enabled = false;
            MessageQueueManager msgMng = new MessageQueueManager();
            if (msgMng.PopupMsg() == 1)
            {
                MsgDisplayer msgDis = new MsgDisplayer();
                if (msgDis.InitMsgForm(msgMng.MsgBody))
                {
                    msgDis.Show();
                }
                msgMng.SetMsgStatus(MessageQueueManager.MsgStatus.Read, msgMng.ID);
            }
            timerMsgProcess.Enabled = true;
        }

        private void tsmiUpdateOnline_Click(object sender, EventArgs e)
        {
            // The updater is started from the parent of the startup folder.
            System.Diagnostics.Process.Start(Application.StartupPath + "\\..\\e7update.exe");
        }

        private void lklOpenFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenOnePdfFile();
        }

        /// <summary>
        /// Opens the recent file under the pointer. A file that no longer exists is reported,
        /// removed from the recent list, and the list view is refilled.
        /// </summary>
        private void lvRecentlyFiles_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo temInfo = lvRecentlyFiles.HitTest(e.X, e.Y);
            if (temInfo.Item != null)
            {
                string strTmpFileName = temInfo.Item.Text;
                if (!File.Exists(strTmpFileName))
                {
                    MessageBox.Show("文件不存在：" + strTmpFileName, "聚安PDF签章");
                    m_Recentfiles.RemoveRecentFile(strTmpFileName);
                    m_Recentfiles.FillListView(lvRecentlyFiles, ilRecentFiles);
                }
                else
                    OpenAndDisplayFile(strTmpFileName);
            }
        }

        private void lklClearRecentFiles_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_Recentfiles.ClearAll();
            m_Recentfiles.FillListView(lvRecentlyFiles, ilRecentFiles);
        }

        /// <summary>
        /// On right-click, the context menu is attached only when the pointer is over an item, so
        /// clicking blank space shows no menu.
        /// </summary>
        private void lvRecentlyFiles_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ListViewHitTestInfo temInfo = lvRecentlyFiles.HitTest(e.X, e.Y);
                if (temInfo.Item == null)
                {
                    lvRecentlyFiles.ContextMenuStrip = null;
                }
                else
                {
                    lvRecentlyFiles.ContextMenuStrip = cttmsRecentFiles;
                }
            }
        }

        private void tsmiRemoveThisRecentFile_Click(object sender, EventArgs e)
        {
            // Only the first selected item is removed; with nothing selected, nothing happens.
            if (lvRecentlyFiles.SelectedItems.Count == 0) return;
            string strTmpFileName = lvRecentlyFiles.SelectedItems[0].Text;
            m_Recentfiles.RemoveRecentFile(strTmpFileName);
            m_Recentfiles.FillListView(lvRecentlyFiles, ilRecentFiles);
        }
        private void tsmiTSASetting_Click(object sender, EventArgs e)
        {
            TSASetttingForm tsaForm = new TSASetttingForm();
            tsaForm.ShowDialog();
        }

        private void tsmiDelAllSeal_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入", Program.LogLevel.MoreDetailLog);
            RemoveSignature("");    //去除主章和骑缝章
            GC.Collect();
            Program.WriteLogFile("退出", Program.LogLevel.MoreDetailLog);
        }
        private void menuMainStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }
        private void tsmiMainSign_Click(object sender, EventArgs e)
        {

        }
    }
}

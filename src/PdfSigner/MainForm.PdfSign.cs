/*
 * Produces signed and stamped copies of PDF files for the form. PDFSign builds a visible signature
 * field on a chosen page and packs seal metadata into the signature's Reason entry. It then picks
 * a certificate and writes a detached CMS signature, either with a local X509Certificate2 key or
 * through a container that works with the seal service, and reports local signatures back to that
 * service. The other methods change files without signing: they reserve an empty signature, draw a
 * seal image on pages, spread one image across page edges, or add and remove named Stamp
 * annotations. Each method reads an input path through PdfReader and writes a new output file
 * through PdfStamper, and several read form state such as CertBySelect, the seal and sign ids, and
 * the progress form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.X509;

namespace PdfSigner
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Return codes: 0 on success, -1 when no certificate is chosen, -2 when the protected seal
        /// image is in neither searched folder, and -100 for any exception. On success, signinfo is
        /// appended to _alSignList, and m_signature and m_lastsigntime are updated.
        /// </summary>
        int PDFSign(string input, string output, SignInfo signinfo)
        {
            PdfReader reader = null;
            PdfStamper stamper = null;
            FileStream fsSigned = null;
            try
            {
                reader = new PdfReader(input);
                // The final true opens the stamper in append mode, so the new signature is added
                // as an incremental update and earlier signatures keep their byte ranges. The '\0'
                // keeps the input's PDF version, and the null temp path keeps the work in memory.
                // The stream is assigned inside the call so the catch block can still close it if
                // creating the stamper throws.
                stamper = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, fsSigned = new FileStream(output, FileMode.Create), '\0', null, true); 
                PdfSignatureAppearance sap = stamper.SignatureAppearance;
                sap.SetVisibleSignature(signinfo.SAPRect, signinfo.SignPageNo, null); // 签章区域
                sap.SignDate = DateTime.Now; //签章日期
                // An empty Layer2Text stops the appearance from drawing its default signer and
                // date text, so only the seal image shows.
                sap.Layer2Text = "";
                sap.Acro6Layers = true; // iText 5 default: no "not verified" layers over the seal
                sap.Image = iTextSharp.text.Image.GetInstance(signinfo.SealFile);
                // IsSealProtected is true only when the SealProtected setting is exactly "1" and
                // the sign type's numeric value is 0. Any other setting, or a missing key, gives
                // false.
                PdfFileSealStorage fileSealStorage = new PdfFileSealStorage()
                {
                    SealId = signinfo.SealId,
                    SealName = signinfo.SealName,
                    SealImgB64 = "",
                    SealSignType = signinfo.SealSignType,
                    SealType = signinfo.SealType,
                    SignId = signinfo.SignId,
                    FileSHA1 = signinfo.FileSHA1,
                    SignUserName = signinfo.SignUser,
                    SignIdForQRCode = signinfo.SignIdForQRCode,
                    IsSealProtected = ConfigurationManager.AppSettings["SealProtected"] == "1" && (int)signinfo.SealSignType == 0 ? true : false               ,
                    SignIdForQFSeal = signinfo.SignIdForQFSeal
                };
                // The metadata is serialised to base64 and stored as the signature's Reason, so it
                // travels inside the signed file and can be read back from the signature
                // dictionary.
                sap.Reason = fileSealStorage.ToBase64String();
                
                // The certificate starts as the base64 DER in CertContent. For LOCAL seals the
                // GetCcert route below may replace it.
                X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(signinfo.CertContent));
                if (signinfo.SealType == SealType.LOCAL)
                {

                    // GetCcert picks the certificate route. With 0, GetCertByMySelf is given the
                    // seal's certificate and the user's choice lands in CertBySelect, and a null
                    // choice aborts with -1. With 1, CertBySelect is used as already set. Any
                    // other value keeps the CertContent certificate.
                    int nccert = GetCcert();
                    if (nccert == 0)
                    {
                        GetCertByMySelf(new X509Certificate2(Convert.FromBase64String(signinfo.CertContent)));
                        if (CertBySelect == null)
                        {
                            fsSigned.Close();
                            reader.Close();
                            return -1;
                        }
                        certificate = CertBySelect;
                    }
                    else if (nccert == 1)
                    {
                        certificate = CertBySelect;
                    }
                }
                X509CertificateParser parser = new X509CertificateParser();
                // The chain holds only the signing certificate, converted to BouncyCastle form. No
                // intermediate or root certificates are embedded.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { parser.ReadCertificate(certificate.RawData) };
                signinfo.VerifiedResult = true;
                signinfo.SignName = sap.FieldName;
                Program.WriteLogFile("签名信息：" + signinfo.ToString(), Program.LogLevel.SimpleLog);

                _ProgressForm.SetProgressPos("写入签章图像。。。。。", 20f);
                // When protection is on and the sign type is SEAL, the seal image is swapped for
                // the configured protected image. It is looked for first beside the executable,
                // then in ..\common. If it is missing from both, the method stops with -2 before
                // any signature is written.
                if (ConfigurationManager.AppSettings["SealProtected"] == "1" && signinfo.SealSignType == SealSignType.SEAL)
                {
                    string fullpath = Application.StartupPath +"\\"+ ConfigurationManager.AppSettings["SealProtectedImg"];
                    if (!File.Exists(fullpath))
                    {
                        fullpath = Application.StartupPath + "\\..\\common\\" + ConfigurationManager.AppSettings["SealProtectedImg"];
                        if (!File.Exists(fullpath))
                        {
                            MessageBox.Show("防盗显示印章被损坏，无法继续进行签章", "聚安PDF签章");
                            fsSigned.Close();
                            reader.Close();
                            return -2;
                        }
                    }
                    sap.Image = iTextSharp.text.Image.GetInstance(fullpath);
                }

                // The creator string embeds the running assembly's version, so each signature
                // records which build produced it.
                string m_strCreator = "JAPDFSEAL V" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()+" © 2015 Example Technology Co.,Ltd[www.vendor.example]";
                sap.SignatureCreator = m_strCreator;
                //对接时间戳服务器
                TSAClientBouncyCastle tsc = null;
                string tsa = ConfigurationManager.AppSettings["tsa"];
                string tsaappid = ConfigurationManager.AppSettings["tsaappid"];
                string tsasrect = ConfigurationManager.AppSettings["tsasrect"];
                // A timestamp client is created only when the tsa key exists. A null tsc means the
                // signature carries no timestamp. The app id and secret settings are passed as
                // they are, even when missing.
                if (tsa != null)
                {
                    Program.WriteLogFile("时间戳。。。。。", Program.LogLevel.SimpleLog);
                    tsc = new TSAClientBouncyCastle(tsa,tsaappid,tsasrect);
                }
                HxPdfSignature container = new HxPdfSignature();

                // The container route is taken when the certificate's signature algorithm OID
                // equals SM2SM3ALG, or when the seal is REMOTE. All other certificates sign
                // locally with SHA-256 in the else branch.
                if (chain[0].SigAlgOid == SM2SM3ALG  ||  signinfo.SealType == SealType.REMOTE)
                {
                    SealServer.RemoteSealSignParamIn remoteRequest = new SealServer.RemoteSealSignParamIn();
                    remoteRequest.m_strFileName = UTF8FileNameOnlyB64;
                    remoteRequest.m_strSealId = signinfo.SealId;
                    remoteRequest.m_strSignedContentId = "pdfremotesign"; 
                    // The user field is "#1#", then the signer name's bytes in the machine's
                    // default code page as base64, then "#", then the base64 auth code. The name
                    // bytes therefore depend on the system code page.
                    remoteRequest.m_strUserCert = "#1#" + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(m_strSignUser)) + "#" + authInfoInputDlg.AuthCodeB64  ;
                    remoteRequest.m_strSignId = signinfo.SignId;
                    
                    container.RssParamIn = remoteRequest;
                    container.SealService = SealService;
                    container.SealStorage = fileSealStorage;
                    container.SignerCert = certificate;

                    _ProgressForm.SetProgressPos("写入签名信息。。。。。", 60f);
                    // A remote seal's key is the seal server's: it is signed there whatever the user's certificate route.
                    int nccert = GetCcert();
                    // Route 0 and remote seals use the standard SignDetached overload. Route 1
                    // passes m_Appid, m_CertSn and m_Secret through an extra overload.
                    if (nccert == 0 || signinfo.SealType == SealType.REMOTE)
                    {
                        MakeSignature.SignDetached(sap, container, chain, null, null, tsc, 0, CryptoStandard.Cms);
                    }
                    else if (nccert == 1)
                    {
                       
                        MakeSignature.SignDetached(sap, container, chain, null, null, tsc, 0, CryptoStandard.Cms, m_Appid, m_CertSn,m_Secret);
                    }
                    // After signing, the container exposes the produced signed data as base64, and
                    // that becomes the recorded signature text.
                    signinfo.SignTxt = container.SignedDataB64;
                }
                else
                {
                    // X509Certificate2Signature signs a SHA-256 digest with the certificate's
                    // private key. It keeps the result so SignDataBase64 can be read once
                    // DefaultSignDetached returns.
                    X509Certificate2Signature pks = new X509Certificate2Signature(certificate, "SHA-256");
                    _ProgressForm.SetProgressPos("写入签名信息。。。。。", 60f);
                    MakeSignature.DefaultSignDetached(sap, pks, chain, null, null, tsc, 0, CryptoStandard.Cms);
                    signinfo.SignTxt = pks.SignDataBase64;
                }
                m_signature = signinfo.SignTxt;
                // The format gives a 14-character stamp: a four-digit year, then two digits each
                // for month, day, 24-hour hour, minute and second, with no separators.
                m_lastsigntime = sap.SignDate.ToString("yyyyMMddHHmmss");

               // Local signatures are reported to the seal service so the server holds a copy for
               // verification. The request carries the signature text and the DER certificate as
               // base64. The response object is filled by ServiceCall but not inspected here.
               if(signinfo.SealType == SealType.LOCAL)
                {
                    //写入服务端验签
                    SealServer.LocalSignedForPdfParamIn localSignedForPdfRequest = new SealServer.LocalSignedForPdfParamIn();
                    localSignedForPdfRequest.m_strFileName = UTF8FileNameOnlyB64;
                    localSignedForPdfRequest.m_strSealId = signinfo.SealId;
                    localSignedForPdfRequest.m_strSignature = signinfo.SignTxt;
                    localSignedForPdfRequest.m_strSignedContentId = "pdflocalsign";
                    localSignedForPdfRequest.m_strSignId = signinfo.SignId;
                    localSignedForPdfRequest.m_strUserCert = Convert.ToBase64String(certificate.RawData);

                    SealServer.LocalSignedForPdfParamOut localSignedForPdfResponse = new SealServer.LocalSignedForPdfParamOut();
                    _ProgressForm.SetProgressPos("本地签名信息保存。。。。。", 60f);
                    SealService.ServiceCall("/tseal/external/localSignedForPdfAction.do", localSignedForPdfRequest, localSignedForPdfResponse);
                   
                }


                _ProgressForm.SetProgressPos("签名值写入文件。。。。。", 90f);
                
                 Program.WriteLogFile("保存签名文件", Program.LogLevel.SimpleLog);
                
                // The stamper, reader and output stream are released only after the signature has
                // been written. Nulling the stamper and reader keeps these references from being
                // reused later in the method.
                stamper.Close();
                reader.Close();
                fsSigned.Close();
                stamper = null;
                reader = null;
                GC.Collect();


                // Only signatures that reach this point are recorded in the list; every failure
                // path returns earlier.
                _alSignList.Add(signinfo);
                return 0;
            }
            catch (Exception e)
            {
                
                // Cleanup closes whatever was opened before the failure, in the order stream,
                // stamper, then reader. Each close is guarded against null, because the exception
                // may come before any of them exists.
                if (fsSigned != null)
                    fsSigned.Close();
                if (stamper != null)
                {
                    // A signature that was never written cannot be finished, and closing then throws.
                    try { stamper.Close(); } catch (Exception) { }
                    stamper = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                // The progress form is hidden first so the error box is not left behind it. The
                // error is also written to the log, and -100 marks the failure to the caller.
                _ProgressForm.Hide();
                System.Windows.Forms.MessageBox.Show("签名异常异常:" + e.Message, "聚安PDF签章");
                Program.WriteLogFile(string.Format("签名异常异常:{0}", e.Message), Program.LogLevel.SimpleLog);
                return -100;
            }
        }
        /// <summary>
        /// Adds a visible signature field with a seal image and metadata, but fills it with an
        /// empty container of reserved space instead of a real signature. The output stream is
        /// created before the reader. CreateSignature stages work in tempstampfile.pdf in the
        /// startup folder and keeps append mode. Returns -1 when no certificate is chosen,
        /// otherwise 0.
        /// </summary>
        private int  PDFAddQFSealByBlankSignature(string inputfile, string outputfile, string sealimgfile, string sealid)
        {
            FileStream os = null;
            
            os = new FileStream(outputfile, FileMode.Create, FileAccess.Write);

            string tempt =Application.StartupPath +"\\tempstampfile.pdf";
            PdfReader reader = new PdfReader(inputfile);
            PdfStamper stp = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, os, '\0', tempt, true); 
            PdfSignatureAppearance sap = stp.SignatureAppearance;
            // The no-argument GetCertByMySelf leaves the user's choice in CertBySelect. A null
            // choice closes the stream and reader and returns -1.
            GetCertByMySelf();
            if (CertBySelect == null)
            {
                os.Close();
                reader.Close();
                return -1;
            }
            X509CertificateParser parser = new X509CertificateParser();
            Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { parser.ReadCertificate(CertBySelect.RawData) };
            // Setting the certificate on the appearance gives the field a signer certificate even
            // though no real signature is computed.
            sap.SetCertificate(chain[0]);
            // The field is always placed on page 1 at a fixed box, whatever the current selection.
            // Lower-left (36, 748) to upper-right (144, 780) makes it 108 points wide and 32
            // points high.
            sap.SetVisibleSignature(new iTextSharp.text.Rectangle(36, 748, 144, 780), 1, null);
            sap.SignDate = DateTime.Now;
            sap.Acro6Layers = true;
           
            sap.Layer2Text = "";
            sap.Image = iTextSharp.text.Image.GetInstance(sealimgfile);
            // The metadata comes from the form's own fields rather than a SignInfo. The same
            // SealProtected rule applies, here to m_enSealSignType.
            PdfFileSealStorage fileSealStorage = new PdfFileSealStorage()
            {
                SealId = m_strSealId,
                SealImgB64="",
                SealSignType = m_enSealSignType,
                SealType = m_enumSealType,
                SignId = m_strSignId,
                FileSHA1 = FileHashCodeB64,
                SignUserName = m_strSignUser,
                SignIdForQRCode = m_strSignIdForQRCode,
                IsSealProtected = ConfigurationManager.AppSettings["SealProtected"] == "1" && (int)m_enSealSignType == 0 ? true : false 
            };
            sap.Reason = fileSealStorage.ToBase64String();

            SignInfo info = new SignInfo();
            info.SealArea = _rectImgSignArea;
            info.SealFile = ImagePath;
            info.SignDate = sap.SignDate;
            info.SignName = sap.FieldName;
            info.SealId = m_strSealId;
            info.SignId = m_strSignId;
            info.SignUser = m_strSignUser;
            info.SealSignType = m_enSealSignType;
            info.SealType = m_enumSealType;
            info.FileSHA1 = FileHashCodeB64;
            info.SAPRect = _rectSignArea;
            info.VerifiedResult = true; 
            info.SignPageNo = _iCurPdfPageNo;
            info.SignIdForQRCode = m_strSignIdForQRCode;
            info.IsSealProtected = fileSealStorage.IsSealProtected;

            // The blank container writes the Adobe.PPKLite filter and the adbe.pkcs7.detached
            // subfilter, with no signature bytes. The 8192 passed below is the space reserved in
            // Contents for a signature to be filled in later.
            IExternalSignatureContainer external = new com.itextpdf.text.pdf.security.ExternalBlankSignatureContainer(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
 
            // Applies your signature
            MakeSignature.SignExternalContainer(sap, external, 8192);
            stp.Close();
            os.Close();
            reader.Close();

            return 0;
        }

        /// <summary>
        /// Empties dict. Each key is first recursed into when it is a dictionary and cleared when
        /// it is an array, then every key is removed. The keys are collected in a list first,
        /// because removing entries while enumerating Keys would break the loop. GetAsDict also
        /// resolves indirect references, so referenced dictionaries are emptied in place, and every
        /// other object that points to them sees the change.
        /// </summary>
        private void RemoveIndirectReference(PdfDictionary dict)
        {
            System.Collections.ArrayList arr = new System.Collections.ArrayList();
            foreach (PdfName name in dict.Keys)
            {
                arr.Add(name);
                PdfDictionary subdict = dict.GetAsDict(name);
                PdfArray subarray = dict.GetAsArray(name);
                if (subdict != null)
                {
                    RemoveIndirectReference(subdict);
                }
                else if (subarray != null)
                {
                    subarray.ArrayList.Clear();
                }
            }
            foreach (PdfName tname in arr)
                dict.Remove(tname);

        }

        /// <summary>
        /// Removes Stamp annotations on one page whose T entry equals strAnnotName exactly and
        /// case-sensitively. Annotations without a T entry are skipped. Returns -1 without writing
        /// any output when the page has no Annots array, otherwise 0.
        /// </summary>
        private int RemoveAnnotByNameAndPageNo(string inputFile, string outputFile, string strAnnotName, int PageNo)
        {
            PdfReader reader = new PdfReader(inputFile);
            PdfDictionary pagedic = reader.GetPageN(PageNo);
            PdfArray annots = pagedic.GetAsArray(PdfName.Annots);

            PdfArray removeannots = new PdfArray();
            if (annots == null)
            {
                reader.Close();
                return -1;
            }
            // Matches are gathered in removeannots and removed afterwards, because removing from
            // the list while enumerating it would throw.
            foreach (PdfObject obj in annots.ArrayList)
            {
                PdfDictionary annot = (PdfDictionary)PdfReader.GetPdfObject(obj);
                PdfName subName = annot.GetAsName(PdfName.Subtype);
                if (PdfName.Stamp.Equals(subName))
                {
                    PdfString  title = annot.GetAsString(PdfName.T);
                    if(title ==null)
                    {
                        continue;
                    }
                    string  subject = title.ToString();
                    if (subject == strAnnotName)
                    {
                        removeannots.Add(obj);
                    }
                }
            }
            foreach (PdfObject q in removeannots.ArrayList)
            {
                annots.ArrayList.Remove(q);
            }
            // RemoveUnusedObjects drops objects no longer reachable, so the detached annotations
            // and their appearances are not copied. The stamper is not in append mode, so the
            // whole file is rewritten.
            reader.RemoveUnusedObjects();
            PdfStamper stamper = new PdfStamper(reader, new FileStream(outputFile, FileMode.Create));
            stamper.Close();
            reader.Close();
            return 0;
        }
        /// <summary>
        /// Removes named Stamp annotations from every page. Unless bSilent is set, it first warns
        /// that other seals' verification will break, with No as the default button. Returns 1 when
        /// the user declines, otherwise 0. The warning holds because the file is rewritten without
        /// append mode, so bytes covered by existing signatures change.
        /// </summary>
        private int RemoveQFSealByName(String p_strAnnotName, string inputFile, string outputFile, Boolean bSilent)
        {

            if (!bSilent)
            {
                DialogResult dr = MessageBox.Show("警告！删除骑缝章会破坏文档中其他电子印章的验证！\n\n是否继续？", "聚安PDF签章", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No)
                {
                    return 1;
                }
            }

            PdfReader reader = new PdfReader(inputFile);


            int num = reader.NumberOfPages;
            // Pages are numbered from 1. Pages without an Annots array are skipped, and matches
            // are collected first so the list is not changed while it is being enumerated.
            for (int i = 1; i <= num; ++i)
            {
                PdfDictionary dict = reader.GetPageN(i);
                PdfArray annotarr = dict.GetAsArray(PdfName.Annots);
                PdfArray removeannotarr = new PdfArray();
                if (annotarr == null)
                    continue;
                foreach (PdfObject obj in annotarr.ArrayList)
                {
                    PdfDictionary annot = (PdfDictionary)PdfReader.GetPdfObject(obj);
                    PdfName subName = annot.GetAsName(PdfName.Subtype);
                    if (PdfName.Stamp.Equals(subName))
                    {
                         PdfString  title = annot.GetAsString(PdfName.T);
                        if(title ==null)
                        {
                            continue;
                        }
                        string  subject = title.ToString();
                        if (subject ==  p_strAnnotName)
                        {
                            removeannotarr.Add(obj);
                        }
                    }
                }

                foreach (PdfObject q in removeannotarr.ArrayList)
                {
                     annotarr.ArrayList.Remove(q);
                }
            }

            reader.RemoveUnusedObjects();
            PdfStamper stp = new PdfStamper(reader, new FileStream(outputFile, FileMode.Create));
            stp.Close();
            reader.Close();
            return 0;

        }
        /// <summary>
        /// Adds a Stamp annotation whose normal appearance is a template holding the image at its
        /// natural size. The annotation rectangle starts at (fx, fy) and is fscalewidth by
        /// fscaleheight points, so the viewer scales the image into it. The title is set to annName
        /// so the removal methods can match it by T. Append mode keeps earlier signatures valid.
        /// </summary>
        private void PDFAddImageAnnotation(string inputFile, string outputFile,string imagesFile,string annName, int pageno, float fx, float fy, float fscalewidth, float fscaleheight)
        {
                PdfReader reader = new PdfReader(inputFile);
                PdfStamper stp = new PdfStamper(reader, new FileStream(outputFile, FileMode.Create), '\0', true);
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imagesFile);
                img.SetAbsolutePosition(0, 0);
                PdfTemplate tp = PdfTemplate.CreateTemplate(stp.Writer, img.Width, img.Height);
                tp.AddImage(img);
                iTextSharp.text.Rectangle re = new iTextSharp.text.Rectangle(fx, fy, fx + fscalewidth, fy + fscaleheight);
                PdfAnnotation ann =  PdfAnnotation.CreateStamp(stp.Writer, re, null, annName);
                ann.Title = annName;
                PdfDate d=new PdfDate();
                ann.Put(PdfName.Creationdate, d);
                ann.SetAppearance(PdfName.N, tp);
                stp.AddAnnotation(ann, pageno);
                stp.Close();
                reader.Close();
                
        }
        /// <summary>
        /// Draws the image directly into the page content, over the existing content when upper is
        /// true and under it otherwise. The scale arguments are percentages: 50 and 50 halve the
        /// image in each direction. The page must be between 1 and the page count. Errors are shown
        /// in a message box, and the finally block closes the stamper and then the reader.
        /// </summary>
        private void PDFAddImage(string inputFile, string outputFile, string imagesFile, bool upper, int pageno, float fx, float fy,float fscalewidth,float fscaleheight)
        {

            PdfReader reader=null;
            PdfStamper stp = null;
            try
            {
                reader = new PdfReader(inputFile);
                if (pageno > reader.NumberOfPages || pageno < 1)
                {
                    MessageBox.Show("对不起！您指定的页数超过范围！PageNo=" + pageno.ToString(), "聚安PDF签章");
                    reader.Close();
                    reader = null;
                    return;
                }

                stp = new PdfStamper(reader, new FileStream(outputFile, FileMode.Create));
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imagesFile);
                img.ScalePercent(fscalewidth, fscaleheight);

                PdfContentByte under;
                if (upper)
                {
                    under = stp.GetOverContent(pageno);
                }
                else


                {
                    under = stp.GetUnderContent(pageno);
                }


                img.SetAbsolutePosition(fx, fy);

                under.AddImage(img);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "聚安PDF签章");
            }
            finally
            {
                if (stp != null)
                {
                    try
                    {
                        stp.Close();
                    }
                    catch (Exception e1)
                    {
                        MessageBox.Show(e1.Message, "聚安PDF签章");
                    }
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
    
        }
        private void tsmiTestSubAddImage_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Spreads one image across page edges. It is scaled to 30% and drawn under each page's
        /// content, with its lower edge at half the page height. The first page gets the image's
        /// left half at its right edge, the last page gets its right half at its left edge, and
        /// middle pages get both. For example, with a 595-point page and a 60-point scaled width, x
        /// is 565 on the right edge and -30 on the left, and the half beyond the page is clipped.
        /// </summary>
        private void PDFAddQFImage(string inputFile, string outputFile, string imagesFile)
        {
            PdfReader reader=null;
            PdfStamper stp =null;
            try
            {
                reader = new PdfReader(inputFile);


                // pageimgn is the page count plus one, so a value of 2 means a single-page
                // document, which is refused with a message. A document with no pages gives 1: the
                // loop then never runs and only a copy is written.
                int pageimgn = reader.NumberOfPages + 1;
                if (pageimgn == 2)
                {
                    MessageBox.Show("对不起！当前文档只有1页，无法加盖骑缝章！", "聚安PDF签章");
                    reader.Close();
                    reader = null;
                    return;
                }
                stp = new PdfStamper(reader, new FileStream(outputFile, FileMode.Create));
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imagesFile);
                img.ScalePercent(30f, 30f);
                PdfContentByte under;
                for (int i = 1; i < pageimgn; ++i)
                {

                    under = stp.GetUnderContent(i);

                    iTextSharp.text.Rectangle r1 = reader.GetPageSizeWithRotation(i);
                    float m_fWidth = r1.Width;
                    float m_fHeight = r1.Height;

                    if (i == 1)
                    {
                        img.SetAbsolutePosition(m_fWidth - img.ScaledWidth / 2, m_fHeight / 2);
                        under.AddImage(img);
                    }
                    else if (i == pageimgn - 1)
                    {
                        img.SetAbsolutePosition(-1 * img.ScaledWidth / 2, m_fHeight / 2);
                        under.AddImage(img);
                    }
                    else
                    {
                        img.SetAbsolutePosition(-1 * img.ScaledWidth / 2, m_fHeight / 2);
                        under.AddImage(img);
                        img.SetAbsolutePosition(m_fWidth - img.ScaledWidth / 2, m_fHeight / 2);
                        under.AddImage(img);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "聚安PDF签章");
                Program.WriteLogFile(e.Message, Program.LogLevel.SimpleLog);
            }
            finally
            {
                if (stp != null)
                {
                    try
                    {
                        stp.Close();
                    }
                    catch (Exception e1)
                    {
                        MessageBox.Show(e1.Message, "聚安PDF签章");
                    }
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }

        }

    }

}

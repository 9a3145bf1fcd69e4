/*
 * Finds, checks and removes the signatures of the open PDF, and compares bitmaps. RemoveSignature
 * takes the document back in one of two ways: it extracts an earlier signed revision, or it strips
 * the signature field and its matching stamp annotations and writes the result to the next
 * temporary file. InitPdfSignList walks every page's annotations and fills _alSignList with one
 * SignInfo per signature field. SM2/OES seals are checked against a local SM3 hash and then
 * against the seal server through VerifySeSealFile; other signatures are checked with the PKCS#7
 * verifier. Both the removal path and the list rebuild share the form's lists, current page number
 * and progress window, and each ends by refreshing verification and the page image.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Text;
using HxSM2Sharp;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Security.Cryptography;

namespace PdfSigner
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region 删除签章
        /// <summary>
        /// Removes the named signature, or the earliest signature when the name is empty, and then
        /// redraws the current page. Any exception is shown in a message box and logged, and the
        /// progress window is hidden.
        /// </summary>
        private void RemoveSignature(string p_strSignName)
        {
            try
            {
                // The parameter is copied so the earliest-signature search below can fill in a
                // name without touching the argument.
                string strSignName = p_strSignName;
                Program.WriteLogFile("进入函数RemoveSignature,参数：p_strSignName=" + strSignName, Program.LogLevel.MoreDetailLog);
                // Work starts from the current temporary copy, not from the file the user opened,
                // so earlier edits are kept.
                string strOldFile = GetCurUseFileName();
                _ProgressForm.Show();
                _ProgressForm.SetProgressPos("开始删除签章。。。。。。", 5);
                Program.WriteLogFile("当前临时文件：" + strOldFile, Program.LogLevel.MoreDetailLog);
                _ProgressForm.SetProgressPos("开始读取签章信息。。。。。", 10);
                // OpenPdfForWrite gives null on failure, and the method then leaves without hiding
                // the progress window.
                PdfReader reader = OpenPdfForWrite(strOldFile);
                if (reader == null)
                    return;
                _ProgressForm.SetProgressPos("开始搜索签章信息。。。。。", 20);
                AcroFields af = reader.AcroFields;
                // GetSignatureNames(0) is the library's signature-name lookup; the 0 is passed as
                // the code has it.
                List<string> names = af.GetSignatureNames(0);

                // An empty name picks the signature with the lowest revision. For example,
                // revisions A=2, B=1 and C=3 give B, so every later signature goes with it.
                if (strSignName == "")
                {//搜索最早的签名（删除它即删除其后全部签章），得到名称:p_strSignName
                    foreach (string name in names)
                    {
                        if (strSignName == "")
                            strSignName = name;
                        // A strict comparison keeps the first name found among signatures that
                        // share the same revision.
                        if (af.GetRevision(strSignName) > af.GetRevision(name))
                            strSignName = name;
                    }
                }
                // sigVersion is the revision that the chosen signature closes. TotalRevisions is
                // kept to decide later whether the reader must be reopened.
                int sigVersion = af.GetRevision(strSignName);
                int iSigRevision = af.TotalRevisions;
                // More names than the chosen revision number means later signatures or edits
                // exist. With 3 signatures and sigVersion 1, the user is warned, and the default
                // button is No.
                if (names.Count > sigVersion)
                {
                    DialogResult dr = MessageBox.Show("检测到当前选择的签章之后又有签章或改动，删除将导致本签章之后的签章和修改都被删除！\n\n是否继续删除？", "聚安PDF签章",
                                                      MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    if (dr == DialogResult.No)
                    {
                        Program.WriteLogFile("取消删除，退出本函数" , Program.LogLevel.MoreDetailLog);
                        _ProgressForm.Hide();
                        return;
                    }
                }

                // These hold the signature whose revision will become the new document. They stay
                // empty or 0 when there is only one signature.
                string strSignNameLatest = "";
                int iSigVersionLatest = 0;
                FileStream fs = null;
                // With a single signature, the whole branch is skipped and the field-removal path
                // below handles it.
                if (names.Count > 1)
                {
                    // For revision 1 the signature itself is chosen as the revision to extract.
                    if (sigVersion == 1)//第一次签章
                    {
                        iSigVersionLatest = sigVersion;
                        strSignNameLatest = strSignName;
                    }
                    else
                    {
                        // Otherwise this looks for the highest revision among the other signatures
                        // that is not later than the removed one. For removed revision 3 with
                        // others at 1, 2 and 4, it picks the signature at 2, and 4 is skipped.
                        foreach (string name in names)
                        {
                            if (name == strSignName)//移除本签章
                                continue;
                            int curVer = af.GetRevision(name);
                            if (curVer > af.GetRevision(strSignName))//这个签章在移除签章之后，丢弃
                                continue;
                            if (curVer > iSigVersionLatest)
                            {
                                iSigVersionLatest = curVer;
                                strSignNameLatest = name;
                            }
                        }
                    }
                    if (strSignNameLatest != "")//找到了最新的签章
                    {
                        // ExtractRevision returns the bytes of the document as it stood when that
                        // signature was applied. Writing them out drops every later increment in
                        // one step.
                        Stream fis = af.ExtractRevision(strSignNameLatest);
                        // The extracted revision goes to the next temporary file, which then
                        // becomes the file in use.
                        strOldFile = GetNextUseFileName();

                        //循环写文件
                        fs = new FileStream(strOldFile, FileMode.Create, FileAccess.Write);
                        // The copy uses a 10 KB buffer, and progress is moved between 20 and 90
                        // percent as bytes are written.
                        byte[] buffer = new byte[1024 * 10];
                        int len = 0;
                        int total = 0;
                        int size = (int)fis.Length;
                        while ((len = fis.Read(buffer, 0, 1024 * 10)) > 0)
                        {
                            fs.Write(buffer, 0, len);
                            total += len;
                            // Progress is 20 plus 70 times the fraction copied. Halfway through a
                            // 200000-byte revision, 70 × 100000 / 200000 + 20 = 55.
                            float fp = (70f * total / size) + 20;
                            _ProgressForm.SetProgressPos("正在删除处理。。。。。", fp);
                        }
                        // Both streams and the reader are closed before InitPdfSignList reopens
                        // the new file, so the file is no longer held open by this method.
                        fis.Close();
                        fs.Close();
                        reader.Close();

                        _ProgressForm.SetProgressPos("刷新显示。。。。。", 90);
                        InitPdfSignList(strOldFile);
                    }
                    // For revision 2 or later, the extracted file is already the result, so the
                    // method refreshes, prunes the signed list and returns. Revision 1 falls
                    // through to field removal.
                    if(sigVersion > 1)
                    {
                        _ProgressForm.SetProgressPos("刷新显示。。。。。", 90);
                        VerifyPdfSignature("", true);
                        RenderOnePdfPage(_iCurPdfPageNo);

                        System.GC.Collect();
                        _ProgressForm.SetProgressPos("删除签章成功！", 100);
                        _ProgressForm.Hide();
                        #region 删除已经签过章的操作员列表
                        // _alSignedList is copied first because removing items while enumerating
                        // the same ArrayList would make its enumerator throw.
                        ArrayList templist = new ArrayList();
                        foreach (SignInfo tempLog in _alSignedList)
                        { templist.Add(tempLog); }
                        // A signed entry is kept only when a signature with the same SignName is
                        // still in the rebuilt _alSignList. tempBof goes from -1 to 0 on any
                        // match.
                        foreach (SignInfo tempLog in templist)
                        {
                            int tempBof = -1;
                            foreach (SignInfo tempSign in _alSignList)
                            {
                                if (tempSign.SignName == tempLog.SignName)
                                    tempBof = 0;
                            }
                            if (tempBof != 0)
                                _alSignedList.Remove(tempLog);
                        }
                        #endregion
                        Program.WriteLogFile("关闭stamper，写入临时文件" + strOldFile + "，并刷新当前页，退出本函数", Program.LogLevel.MoreDetailLog);
                        return;
                    }
                }
                // With more than one revision, the reader is replaced with a fresh one on the file
                // GetCurUseFileName now returns, and the field is removed from that reader.
                if (iSigRevision > 1)//如果不是电子印章，没有多版本的概念，重新获取reader
                {
                    reader = new PdfReader(GetCurUseFileName());
                    af = reader.AcroFields;
                }
                // Removing the field from AcroFields changes the reader in memory, and the later
                // PdfStamper writes that change out.
                af.RemoveField(strSignName);
                RemoveSignFromSLByName(strSignName);
                // After a field removal the whole signed-operator list is emptied, unlike the
                // revision path, which prunes it by name.
                _alSignedList.Clear();

                int n = reader.NumberOfPages;
                for (int i = 1; i <= n; i++)
                {
                    PdfDictionary pdfdict = reader.GetPageN(i);
                    PdfArray array = pdfdict.GetAsArray(PdfName.Annots);
                    if (array == null)
                        continue;
                    // Matching annotations are collected first and removed after the loop, so the
                    // Annots list is not changed while it is being enumerated.
                    PdfArray arrayMPStamps = new PdfArray();
                    //找到骑缝章
                    foreach (PdfObject po in array.ArrayList)
                    {
                        PdfDictionary pdf = (PdfDictionary)PdfReader.GetPdfObject(po);
                        // Only Stamp annotations are looked at; signature widgets and other
                        // annotation types on the page are left alone.
                        if (PdfName.Stamp.Equals(pdf.GetAsName(PdfName.Subtype)))
                        {
                            PdfString fieldname = pdf.GetAsString(PdfName.T);
                            // A stamp without a /T title cannot match the name rule and is
                            // skipped.
                            if (fieldname == null)
                            {
                                continue;
                            }
                            // A stamp counts as a seam seal when its title has at least 17
                            // characters, begins with "MP", has an '@' after the first character,
                            // and its last 17 characters pass Utilities.IsNumeric. All four tests
                            // must hold.
                            string strFieldName = fieldname.ToString();
                            //字段名示例：MPa1bb@633114(自然人，格式：MPa+骑缝章ID（1~5个0~9数字）+@+CRC）
                            //字段名示例：MPb2bb@815435(单位，格式：MPb+骑缝章ID（1~5个0~9数字）+@+CRC）
                            if (strFieldName.Length >= 17 && strFieldName.Substring(0, 2) == "MP" && strFieldName.IndexOf("@") > 0 &&
                                Utilities.IsNumeric(strFieldName.Substring(strFieldName.Length - 17)))
                            {
                                arrayMPStamps.Add(po);//暂时记录
                            }
                        }
                    }
                    //移除骑缝章
                    foreach (PdfObject po in arrayMPStamps.ArrayList)
                        array.ArrayList.Remove(po);

                    // The pending seam-seal list is cleared on every page that has annotations,
                    // once those stamps have been marked for removal.
                    if (_ltMPPreList.Count > 0)
                    {
                        _ltMPPreList.Clear();
                    }
                }
                // RemoveUnusedObjects drops objects that nothing references any more, such as the
                // appearance streams of the removed stamps, before the file is written.
                reader.RemoveUnusedObjects();
                strOldFile = GetNextUseFileName();

                fs = new FileStream(strOldFile, FileMode.Create, FileAccess.Write);
                Program.WriteLogFile("new FileStream:" + strOldFile, Program.LogLevel.SimpleLog);
                // The stamper writes the changed reader into fs. Opening a stamper with no further
                // calls is used here only to save the changes.
                PdfStamper stamper = new iTextSharp.text.pdf.PdfStamper(reader, fs);
                Program.WriteLogFile("new stamper:" + strOldFile, Program.LogLevel.SimpleLog);
                // CloseStream = false keeps stamper.Close from closing fs, and fs is closed on its
                // own after the reader.
                stamper.Writer.CloseStream = false;
                stamper.Close();
                reader.Close();
                _ProgressForm.SetProgressPos("删除完毕，关闭资源。。。。。", 80);
                fs.Close();

                // With the PDFBox/Ghostscript renderer, its file name is pointed at the new
                // temporary file so the redraw shows the document without the signature.
                if (_iUsingPdfLib == _UsingPdfLib.USE_PDFBOX_GS)
                {
                    Program.WriteLogFile("使用库" + _iUsingPdfLib.ToString(), Program.LogLevel.MoreDetailLog);
                    _strgsFileName = strOldFile;
                }
                if (_iUsingPdfLib == _UsingPdfLib.USE_ABCPDF)
                {
                    Program.WriteLogFile("使用库" + _iUsingPdfLib.ToString(), Program.LogLevel.MoreDetailLog);
                }
                _ProgressForm.SetProgressPos("刷新资源。。。。。", 90);
                // The list and status are rebuilt by the two-argument VerifyPdfSignature, and the
                // current page is redrawn with the seal gone.
                VerifyPdfSignature("", true);
                RenderOnePdfPage(_iCurPdfPageNo);

                System.GC.Collect();
                _ProgressForm.SetProgressPos("删除签章成功！", 100);
                _ProgressForm.Hide();
                Program.WriteLogFile("关闭stamper，写入临时文件" + strOldFile + "，并刷新当前页，退出本函数", Program.LogLevel.MoreDetailLog);
            }
            catch (Exception e)
            {
                // Errors go to the user and the log. Files already written stay in place, and the
                // method returns without a result.
                MessageBox.Show(e.Message, "聚安PDF签章");
                _ProgressForm.Hide();
                Program.WriteLogFile("函数RemoveSignature出现异常：" + e.Message, Program.LogLevel.SimpleLog);
            }
        }
        #endregion

        #region 验证签章

        #region    XXX

        /// <summary>
        /// Redraws srcbmp into a new bitmap of the requested format and the same size. The canvas
        /// is cleared to white first, so transparent source pixels come out white. The caller owns
        /// the returned bitmap.
        /// </summary>
        Bitmap ConvertPixelFormat(Bitmap srcbmp, System.Drawing.Imaging.PixelFormat toPixelFormat)
        {
            Bitmap bmp = new Bitmap(srcbmp.Width, srcbmp.Height, toPixelFormat);
            using (var gr = Graphics.FromImage(bmp))
            {
                gr.Clear(Color.White);
                gr.DrawImage(srcbmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
            }
            return bmp;
        }

        /// <summary>
        /// 传入一个位图(Format24bppRgb或8位位图)，得到图像的直方图统计信息(只计算灰度8位，0~255范围)
        /// </summary>
        /// <param name="img">位图Bitmap(Format24bppRgb或8位位图)</param>
        /// <returns></returns>
        public unsafe int[] GetHistogram(Bitmap img)
        {
            //先锁定位图
            System.Drawing.Imaging.BitmapData data = img.LockBits(new System.Drawing.Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            //data.Scan0 为图像在内存中的地址,用指针来访问图像数据，速度更快
            int[] histogram = new int[256];//存储灰度图统计信息
            // The pointer walks the locked buffer byte by byte. Because the lock asks for
            // Format24bppRgb, each pixel is three bytes whatever the bitmap's own format.
            Byte* ptr = (Byte*)(void*)data.Scan0;
            // remain is the padding at the end of each row. For a width of 5 pixels, the row data
            // is 15 bytes and the stride is 16, so one byte is skipped per row.
            int remain = data.Stride - data.Width * 3; //每行未用空间字节数，在windows中，为了保证图像数据按4字节对齐，扫描宽度 Stride 可能大于图像宽度 Width×（像素格式所占位数）/8   
            for (int i = 0; i < histogram.Length; i++)
                histogram[i] = 0;
            for (int i = 0; i < data.Height; i++)
            {
                for (int j = 0; j < data.Width; j++)
                {
                    // In a 24-bit buffer the bytes are blue, green and red, and their plain
                    // average is used. 30, 60 and 90 give a sum of 180 and gray 60.
                    int tmp = ptr[0] + ptr[1] + ptr[2];
                    tmp /= 3;//取三个色的平均值为灰度值(按RGB求灰度值公式：Y = 0.299 * R + 0.587 * G + 0.114 * B; ，这里取的平均值，有一定误差，但对效果影响不大)
                    // The highest possible sum is 765, and 765 / 3 = 255, so the index always
                    // falls within the 256 slots.
                    histogram[tmp]++;
                    ptr += 3;
                }
                // Skipping the padding keeps the pointer on the first pixel of the next row.
                ptr += remain;//每行未用空间字节数，跳过
            }
            //解锁位图
            img.UnlockBits(data);
            return histogram;
        }

        //获取两数的相对差值,变成一个百分数
        private float GetAbs(int firstNum, int secondNum)
        {
            // Relative difference of two counts: 30 and 20 give 10 / 30 ≈ 0.333.
            float abs = Math.Abs((float)firstNum - (float)secondNum);//求出绝对差值
            float result = Math.Max(firstNum, secondNum);//求出两数的最大数
            // When both counts are 0 the divisor is set to 1, so the result is 0 / 1 = 0 rather
            // than a division by zero.
            if (result == 0)
                result = 1;
            return abs / result;
        }

        //利用灰度图直方图得到的数据samegray[]进行中差，得到一个结果resultNum，表示相似的程度 
        public float GetSameRateResult(int[] firstNum, int[] secondNum)
        {
            // Histograms of different lengths score 0 similarity instead of being compared.
            if (firstNum.Length != secondNum.Length)
            {
                return 0;
            }
            else
            {
                float result = 0;
                int j = firstNum.Length;
                for (int i = 0; i < j; i++)
                {
                    // Each bucket adds 1 minus its relative difference. For [10, 0] and [5, 0],
                    // the first bucket adds 0.5 and the second adds 1.
                    result += 1 - GetAbs(firstNum[i], secondNum[i]);
                }
                // The score is the mean over buckets, from 0 to 1. The example above gives 1.5 / 2
                // = 0.75.
                return result / j;
            }
        }

        /// <summary>
        /// 计算位图相似度(基本原理是：分别读取两位图中相同坐标处的象素点，然后比较这个像素点，相似度的量因子是相同象素点款的象素点总数的比，即相同象素点的个数与象素点总数的比)
        /// </summary>
        /// <param name="bmp1">第一幅直方图</param>
        /// <param name="bmp2">第二幅直方图</param>
        /// <returns>返回两幅直方图有多少个象素点不同</returns>
        private double CompareThresholdingImg(Bitmap bmp1, Bitmap bmp2)
        {
            // total counts every pixel visited and mCount counts the pixels whose ARGB values
            // differ.
            double total = 0;//总象素点个数
            double mCount = 0;//不相同象素点个数
            double difference;

            if (bmp1.Size == bmp2.Size)
            {
                #region cg
                // Both images go through BMP2Gray's gray and threshold steps before comparison, so
                // pixel equality is judged on the thresholded images.
                BMP2Gray.ToGrey(bmp1);
                BMP2Gray.Thresholding(bmp1);


                BMP2Gray.ToGrey(bmp2);
                BMP2Gray.Thresholding(bmp2);
                for (int i = 0; i < bmp1.Width; i++)
                {
                    for (int j = 0; j < bmp1.Height; j++)
                    {
                        total++;
                        if (bmp1.GetPixel(i, j).ToArgb() != bmp2.GetPixel(i, j).ToArgb())
                        {
                            mCount++;
                        }
                    }
                }
                #endregion
            }
            // The result is the fraction of differing pixels: 250 differing pixels in a 100×100
            // image give 0.025.
            difference = mCount / total;
            return difference;

        }
        /// <summary>
        /// 计算两位图的相识度
        /// </summary>
        /// <param name="bmp1"></param>
        /// <param name="bmp2"></param>
        /// <returns></returns>
        private bool CompareImage2(Bitmap bmp1, Bitmap bmp2)
        {
            bool equal = true;
            if (bmp1.Size == bmp2.Size)
            {
                #region cg
                // Both bitmaps are brought to one pixel format before ARGB values are compared.
                // The one with the larger enum value is redrawn in the other's format, and when
                // the formats are equal bmp2 is redrawn.
                if (bmp1.PixelFormat > bmp2.PixelFormat)
                {
                    bmp1 = ConvertPixelFormat(bmp1, bmp2.PixelFormat);
                }
                else
                {
                    bmp2 = ConvertPixelFormat(bmp2, bmp1.PixelFormat);
                }
                // Pixels are read column by column with GetPixel, and the loops stop at the first
                // difference.
                for (int i = 0; i < bmp1.Width; i++)
                {
                    for (int j = 0; j < bmp1.Height; j++)
                    {
                        if (bmp1.GetPixel(i, j).ToArgb() != bmp2.GetPixel(i, j).ToArgb())
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (!equal)
                    {
                        break;
                    }
                }
                #endregion
            }
            else
            {
                equal = false;
            }

            return equal;
        }
        /// <summary>
        /// 修改PNG为透明PNG
        /// </summary>
        /// <param name="srcBmp">原位图</param>
        /// <param name="mask">底图</param>
        /// <returns></returns>
        private Bitmap CreateTransparentPng(Bitmap srcBmp, Bitmap mask)
        {
            // The output is always 32-bit ARGB so that it can carry the alpha taken from the mask.
            Bitmap bmp = new Bitmap(srcBmp.Width, srcBmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    // Alpha comes from the mask's red channel and the colour from srcBmp. A mask
                    // red of 0 makes the pixel fully transparent, and 255 makes it opaque. The
                    // mask must be at least as large as srcBmp.
                    Color color = Color.FromArgb(mask.GetPixel(i, j).R, srcBmp.GetPixel(i, j));
                    bmp.SetPixel(i, j, color);
                }
            }
            return bmp;
        }
        /// <summary>
        /// 效率优化后的图片比较
        /// </summary>
        /// <param name="bmp1"></param>
        /// <param name="bmp2"></param>
        /// <returns></returns>
        private unsafe bool CompareImage(Bitmap bmp1, Bitmap bmp2)
        {
            // Bitmaps of different sizes are unequal without any pixel being read.
            if (bmp1.Size != bmp2.Size)
            {
                return false;
            }
            else
            {
                // As in CompareImage2, one bitmap is redrawn so that both buffers have the same
                // format and byte layout.
                if (bmp1.PixelFormat > bmp2.PixelFormat)
                {
                    bmp1 = ConvertPixelFormat(bmp1, bmp2.PixelFormat);
                }
                else
                {
                    bmp2 = ConvertPixelFormat(bmp2, bmp1.PixelFormat);
                }
                bool equal = true;
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp1.Width, bmp1.Height);//被GDI+要求为DWORD边界对齐，无论图像如何分辨，只能一行一行处理
                System.Drawing.Imaging.BitmapData bmpData1 = bmp1.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp1.PixelFormat);
                System.Drawing.Imaging.BitmapData bmpData2 = bmp2.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp2.PixelFormat);
                byte* ptr1 = (byte*)bmpData1.Scan0.ToPointer();
                byte* ptr2 = (byte*)bmpData2.Scan0.ToPointer();
                // Row length in bytes, rounded up. At 24 bpp, 10 pixels give (240 + 7) / 8 = 30
                // bytes; at 1 bpp, 10 pixels give (10 + 7) / 8 = 2 bytes.
                int width = (rect.Width * System.Drawing.Image.GetPixelFormatSize(bmp1.PixelFormat) + 7) / 8;//图片宽度（字节）
                for (int i = 0; equal && i < rect.Height; ++i)//就一行一行进行可提高效率，有机会可在做深度优化比较
                {
                    for (int j = 0; j < width; ++j)
                    {
                        // The bytes of both buffers are compared in step, and the first mismatch
                        // ends both loops.
                        if (*ptr1 != *ptr2)
                        {
                            equal = false;
                            break;
                        }
                        ++ptr1;
                        ++ptr2;
                    }
                    if (!equal)
                    {
                        break;
                    }
                    // Each pointer skips its own stride padding, so padding bytes are never
                    // compared.
                    ptr1 += bmpData1.Stride - width;
                    ptr2 += bmpData2.Stride - width;
                }
                // Both bitmaps are unlocked on the mismatch path as well, because the loops exit
                // with break and never return early.
                bmp1.UnlockBits(bmpData1);
                bmp2.UnlockBits(bmpData2);

                return equal;
            }
        }

        #endregion

        /// <summary>
        /// 判断该印章是不是玺快章
        /// </summary>
        /// <param name="annotDic"></param>
        /// <returns></returns>
        private bool IsHxSeal(PdfDictionary annotDic)
        {
            // The flag is reset on every call and set only when a signature carries app build data
            // whose name does not contain the expected provider text. Callers read it after each
            // call.
            m_bExistNonHxSeal = false;
            // The path checked is /V → /Prop_Build → /App → /Name. A missing dictionary on any
            // step returns false and leaves the flag false.
            var dictSign = annotDic.GetAsDict(PdfName.V);
            if(dictSign == null )
            {
                return false;
            }
            var dictRef = dictSign.GetAsDict(new PdfName("Prop_Build"));
            if (dictRef == null)
            {
                return false;
            }
            var dictDigest = dictRef.GetAsDict(new PdfName("App"));
            if(dictDigest == null )
            {
                return false;
            }
            // /Name may be stored as a string or as a PDF name, so the name form is tried when the
            // string form is missing.
            var nameDigest = dictDigest.GetAsString(PdfName.Name);
            if(nameDigest == null)
            {
                // A missing name, or a name without the provider text, marks a seal from another
                // maker.
                var nameUInt = dictDigest.GetAsName(PdfName.Name);
                if(nameUInt == null || !nameUInt.ToString().Contains("www.sealprovider.example"))
                {
                    m_bExistNonHxSeal = true;
                    return false;
                }
            }
            else if(!nameDigest.ToString().Contains("www.sealprovider.example") )
            {
                m_bExistNonHxSeal = true;
                return false;
            }
            // Only a /Name that contains the provider text reaches this true.
            return true;
        }

        /// <summary>
        /// 由应用ID、时间戳和应用密钥拼接后做SM3运算，再做BASE64得到hashdata
        /// </summary>
        /// <param name="strAppId">应用ID</param>
        /// <param name="strTime">时间戳</param>
        /// <param name="strSecret">应用密钥</param>
        /// <returns></returns>
        public static string GetHashData(string strAppId,string strTime,string strSecret)
        {
            // Any empty input gives an empty hashdata instead of a digest.
            if ("" == strAppId || "" == strTime || "" == strSecret)
            {
                return "";
            }

            string strSrc = strAppId + strTime + strSecret;
            // The three values are joined in the order appid, time, secret, and ASCII-encoded
            // before hashing.
            byte[] srcData = Encoding.ASCII.GetBytes(strSrc);
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(srcData, 0, srcData.Length );

            // SM3 gives a 32-byte digest, so the Base64 result is always 44 characters.
            byte[] targetData = new byte[digest.GetDigestSize()];
            digest.DoFinal(targetData, 0);
            string strHashData = Convert.ToBase64String(targetData);
            return strHashData;
        }

        /// <summary>
        /// 服务器端验证电子印章文件
        /// </summary>
        /// <param name="strServeUrl">验证服务地址</param>
        /// <param name="strAppId">应用ID</param>
        /// <param name="strTime">时间戳</param>
        /// <param name="strSecret">应用密钥</param>
        /// <param name="strSignatureName">hx印章数字签名字段名</param>
        /// <param name="strSesSignatureHex">电子印章签名结果</param>
        /// <returns>true(验证通过)/false(验证失败)</returns>
        public static bool VerifySeSealFile(string strServeUrl, string strAppId, string strTime, string strSecret, string strSignatureName,string strSesSignatureHex)
        {
            // The request holds exactly one signature entry, built from the field name and the
            // seal signature hex.
            SealServer.sesSignatureInfoDtosIn info = new SealServer.sesSignatureInfoDtosIn();
            info.signatureName = strSignatureName;
            info.sesSignatureHex = strSesSignatureHex;
            SealServer.verifySesSignatureIn verifySesSig = new SealServer.verifySesSignatureIn();

            //参数对象赋值
            verifySesSig.appid = strAppId;
            verifySesSig.time = strTime;
            // hashdata is computed from the same appid and time that are sent with it.
            verifySesSig.hashdata = GetHashData(strAppId, strTime, strSecret);
            verifySesSig.sesSignatureInfoDtos = new List<SealServer.sesSignatureInfoDtosIn>();
            verifySesSig.sesSignatureInfoDtos.Add(info);
            // The JSON body is logged at the detailed log level before the request is sent.
            string  param = verifySesSig.ToJsonString();
            Program.WriteLogFile("验签时请求参数 == " + param, Program.LogLevel.MoreDetailLog);
            string Url = strServeUrl;
            string Data = param;
            

            try
            {
                Encoding encoding = Encoding.UTF8;
                byte[] bytes = encoding.GetBytes(Data);
                //-----以POST方也传递JSON
                HttpWebRequest request = null;
                // The body is sent as a UTF-8 JSON POST with a fixed content length taken from the
                // encoded bytes.
                request = WebRequest.Create(Url) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("charset:utf-8");
                request.UserAgent = DefaultUserAgent;
                request.ContentLength = bytes.Length;
                Stream writeStream = request.GetRequestStream();
                writeStream.Write(bytes, 0, bytes.Length);
                writeStream.Close();
                // GetResponse throws for HTTP error statuses. That exception reaches the catch
                // below, which shows a message and returns false.
                HttpWebResponse result = (HttpWebResponse)request.GetResponse();
                Stream readStream = result.GetResponseStream();
                // The response is read in 8 KB chunks into memory and decoded as UTF-8 once it is
                // complete.
                MemoryStream stream = new MemoryStream();
                int count = 0;
                bytes = new byte[8192];
                while ((count = readStream.Read(bytes, 0, 8192)) != 0)
                {
                    stream.Write(bytes, 0, count);
                }
                readStream.Close();
                string returnData = Encoding.UTF8.GetString(stream.ToArray());
                JObject retobj = (JObject)JsonConvert.DeserializeObject(returnData);
                // Any status other than "success" means the check failed, and the data part is not
                // read.
                string status = retobj["status"].ToString();
                if ("success" != status)
                {
                    Program.WriteLogFile("验签时服务器返回非success, 直接返回false", Program.LogLevel.MoreDetailLog);
                    return false;
                }
                // The request carries one entry, so stripping the brackets turns the returned
                // one-element array into a single object that can be parsed by itself.
                string str = retobj["data"]["sesSignatureVerifyDtos"].ToString().Replace("[", string.Empty);
                str = str.Replace("]", string.Empty);
                JObject dataobj = (JObject)JsonConvert.DeserializeObject(str);
                string code = dataobj["code"].ToString();
                // Only code "00000" counts as verified. Any other code is logged with the whole
                // response, and false is returned.
                if (code.Equals("00000"))
                {
                    Program.WriteLogFile("验签时服务器返回00000, 服务器验签成功", Program.LogLevel.MoreDetailLog);
                    return true;
                }
                else
                {
                    Program.WriteLogFile("服务器验签失败，返回json为:" + returnData, Program.LogLevel.MoreDetailLog);
                }
            }
            catch (Exception ex)
            {
                // Network, parse and missing-key errors all end here as a message box and a false
                // result.
                MessageBox.Show(ex.Message, "聚安PDF签章");
            }
            return false;
        }

        //打开了文件之后，根据该PDF文件的D相关信息（页数，大小）初始化控件
        private void InitPdfSignList(PdfReader p_reader)
        {
            // Rebuilds _alSignList from the reader's annotations without closing the reader, which
            // stays owned by the caller. Exceptions are shown, logged, and hide the progress
            // window.
            try
            {
                Program.WriteLogFile("进入函数InitPdfSignList", Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile("清空签章信息列表", Program.LogLevel.MoreDetailLog);
                // Both lists are cleared first, so a document without signatures ends up with an
                // empty list.
                _alSignList.Clear();

                m_ltPdfPages.Clear();

                PdfReader reader = p_reader;
                // The page size is taken from the current page, with rotation applied, before the
                // per-page loop replaces recPage.
                iTextSharp.text.Rectangle recPage = reader.GetPageSizeWithRotation(_iCurPdfPageNo);
                _fPageWidth = recPage.Width;
                _fPageHeight = recPage.Height;
                int iPageCount = reader.NumberOfPages;
                Program.WriteLogFile("开始查找签章：iPageCount=" + iPageCount, Program.LogLevel.MoreDetailLog);
                if (reader == null)
                {
                    Program.WriteLogFile("reader == null", Program.LogLevel.MoreDetailLog);
                    return;
                }
                AcroFields af = reader.AcroFields;
                List<string> names = af.GetSignatureNames(0);
                // Without signature fields the method returns here, and m_iPageCount keeps its
                // previous value.
                if (names.Count == 0)
                {
                    return;
                }
                m_iPageCount = iPageCount;

                for (int page = 1; page <= iPageCount; page++)
                {
                    // A collection is forced for each page, and the progress text shows how many
                    // pages have been searched so far.
                    System.GC.Collect();
                    _ProgressForm.SetProgressPos("开始查找签章,已查找[" + page + "]页。。。。。", -1);

                    recPage = reader.GetPageSizeWithRotation(page);
                    PdfDictionary pdfPage = reader.GetPageN(page);

                    PdfArray array = pdfPage.GetAsArray(PdfName.Annots);
                    if (array == null)
                        continue;
                    IList<PdfObject> pdfObjArr = array.ArrayList;
                    foreach (var pdfobj in pdfObjArr)
                    {
                        // Only indirect annotation references are resolved. Inline annotation
                        // dictionaries are skipped.
                        if (!(pdfobj is PdfIndirectReference))
                            continue;
                        PdfIndirectReference indRef = (PdfIndirectReference)pdfobj;
                        PdfDictionary pdfAnnot = (PdfDictionary)reader.GetPdfObject(indRef.Number);
                        bool bVerified = false;
                        SignInfo info = new SignInfo();
                        PdfFileSealStorage sealStorage = null;

                        bool bIsSig = false;
                        // /FT is normally a name, but a string form containing "Sig" is also
                        // accepted as a signature field.
                        PdfName ftName = pdfAnnot.GetAsName(PdfName.Ft);
                        if (ftName == null)
                        {//形如 sig 1758 0 R, 但这是个错误的格式
                            var fieldType = pdfAnnot.GetAsString(PdfName.Ft);
                            if(fieldType == null)
                            {
                                continue;
                            }
                            bIsSig = fieldType.ToString().Contains("Sig");
                        }
                        else
                        {
                            bIsSig = ftName.Equals(PdfName.Sig);
                        }

                        if(bIsSig)
                        {
                            // Unless iEnComVerSig is 1, only seals that pass IsHxSeal are listed,
                            // and others are skipped.
                            if (iEnComVerSig != 1 && !IsHxSeal(pdfAnnot) )
                                continue;
                            PdfString strFieldName = pdfAnnot.GetAsString(PdfName.T);
                            // OES seals are checked by hash and by the seal server; every other
                            // signature goes through the PKCS#7 branch.
                            if(af.IsOesSignature(strFieldName.ToString(), iEnComVerSig))
                            {
                                PdfDictionary pdfSigDict = af.GetSignatureDictionary(strFieldName.ToString(), 0);
                                if (pdfSigDict == null)
                                {
                                    continue;
                                }
                                // The hash stored in the seal is compared with an SM3 hash of the
                                // signed byte ranges, and the server is asked only when they
                                // match.
                                var strHash1 = af.GetOesHash(strFieldName.ToString());
                                var strHash2 = ComputerVerifyHashSm3(reader, pdfSigDict);
                                // 比对算出的hash值与原始的hash值是不是相同
                                if(strHash2.Equals(strHash1))
                                {
                                    // The server endpoint is the SealSvr setting followed by the
                                    // verify path. The timestamp is local time written as
                                    // yyyyMMddHHmmss, for example 20240105093000.
                                    var strSesUrl = ConfigurationManager.AppSettings.Get("SealSvr") + "/apiV2/verifySesSignature";
                                    var strTime = string.Empty;
                                    DateTime dt = DateTime.Now;
                                    dt = dt.ToLocalTime();
                                    strTime = dt.ToString("yyyyMMddHHmmss");

                                    // hx印章中的数字印章签名
                                    var strSesSigHex = af.GetSesSignature(strFieldName.ToString());
                                    // 为了生成这个签名，需要appid, time, hashdata三个参数，其中appid需要双方约定一个统一的值，time可以用当前系统时间戳，hashdate由约定的appid+time+secret(彼此事先约定好的秘钥)的拼接而成
                                    // 拼接后的字符串要求先做SM3运算，然后在做BASE64，其中SM3是国际商用密码算法，可以用类似BOUNCYCASTLE之类的开源库，BASE64算法可以用c#内置的System.Convert.ToBase64String()
                                    // 最终结果得到一个字符串，该字符串作为hashdata
                                    var strApp = "YOUR_APP_ID";
                                    var strSecret = "YOUR_APP_SECRET";
                                    // A request error or a rejection from the server leaves
                                    // bVerified false.
                                    if (VerifySeSealFile(strSesUrl, strApp, strTime, strSecret, strFieldName.ToString(), strSesSigHex))
                                    {
                                        bVerified = true;
                                    }
                                }
                                else
                                {
                                    Program.WriteLogFile("验签时hash不匹配, 文件hash === " + strHash2 + " 印章hash === " + strHash1, Program.LogLevel.MoreDetailLog);
                                }
                                // For OES seals, SignTxt holds the stored hash, and the seal ID
                                // comes from the seal rather than from /Reason.
                                info.VerifiedResult = bVerified;//验证状态xxxx
                                var cert = af.GetSignatureCert(strFieldName.ToString());
                                info.SetCertContent(cert);
                                info.SignTxt = strHash1;

                                // 新增
                                info.SealId = af.GetSealID(strFieldName.ToString());
                                // /M is decoded as a PDF date only when it is present; otherwise
                                // SignDate keeps its default.
                                PdfString strSignDate = pdfSigDict.GetAsString(PdfName.M);
                                if (strSignDate != null)
                                    info.SignDate = PdfDate.Decode(strSignDate.ToString());
                                PdfString strReason = pdfSigDict.GetAsString(PdfName.Reason);
                                // A /Reason that is not Base64 seal data is ignored, and the seal
                                // fields stay at their defaults.
                                try
                                {// PDFSign stores the seal's kind and sign id in /Reason for SM2 seals too
                                    if (strReason != null)
                                        sealStorage = PdfFileSealStorage.FromBase64String(strReason.ToString());
                                }
                                catch
                                {// another maker's seal: its /Reason is no seal data of this program
                                }
                                // Seal fields are copied only when /Reason held seal data.
                                if (sealStorage != null)
                                {
                                    info.FileSHA1 = sealStorage.FileSHA1;
                                    info.SealName = sealStorage.SealName;
                                    info.SealImgB64 = sealStorage.SealImgB64;
                                    info.SealSignType = sealStorage.SealSignType;
                                    info.SealType = sealStorage.SealType;
                                    info.SignId = sealStorage.SignId;
                                    info.SignUser = sealStorage.SignUserName;
                                    info.SignIdForQRCode = sealStorage.SignIdForQRCode;
                                    info.IsSealProtected = sealStorage.IsSealProtected;
                                }
                            }
                            else
                            {
                                // A null result from the verifier means the signature can't be
                                // read, and the annotation is skipped.
                                PdfPkcs7 pk = af.VerifySignature(strFieldName.ToString());
                                if (pk == null)
                                    continue;
                                byte[] sm2digest = pk.GetSignedDigest();
                                
                                // Verify checks the signed digest against the signature and the
                                // certificate.
                                bVerified = pk.Verify();//验证状态xxxx
                                
                                try
                                {
                                    // When /Reason can't be parsed, the record is filled from the
                                    // document hash kept on the form, so the following lines
                                    // always have a sealStorage.
                                    sealStorage = PdfFileSealStorage.FromBase64String(pk.Reason);
                                }
                                catch
                                {//低版本签名的印模没有带印章hash和指纹
                                    sealStorage = new PdfFileSealStorage();
                                    sealStorage.FileSHA1 = FileHashCodeB64;
                                }
                                if (sealStorage == null)
                                {//由于sdk业务还需修改，暂时图省事，签章没有保存原文hash
                                    sealStorage = new PdfFileSealStorage();
                                    sealStorage.FileSHA1 = FileHashCodeB64;
                                }
                                info.FileSHA1 = sealStorage.FileSHA1;
                                // The shared document hash is overwritten with each signature's
                                // stored value, so the last PKCS#7 signature read sets it.
                                FileHashCodeB64 = sealStorage.FileSHA1;//用于判定后面用户还原操作
                                info.SealId = sealStorage.SealId;
                                info.SealName = sealStorage.SealName;
                                info.SealImgB64 = sealStorage.SealImgB64;
                                info.SealSignType = sealStorage.SealSignType;
                                info.SealType = sealStorage.SealType;
                                info.SignId = sealStorage.SignId;
                                info.SignUser = sealStorage.SignUserName;
                                info.SignIdForQRCode = sealStorage.SignIdForQRCode;//单机签章时该标记为空
                                info.IsSealProtected = sealStorage.IsSealProtected;//印章超过2小时需要重新获取，2小时内则根据该标志获取原始印章unicode，省却了新版本sdk需要连接印章服务器的操作

                                info.SignDate = pk.SignDate;
                                info.SignTxt = Convert.ToBase64String(pk.GetSignedDigest());
                                info.SetCertContent(pk.SigningCertificate);
                                info.VerifiedResult = bVerified;
                            }

                            // An annotation without /Rect is not listed even when its signature
                            // was verified.
                            PdfArray array2 = pdfAnnot.GetAsArray(PdfName.Rect);
                            if (array2 == null)
                                continue;
                            IList<PdfObject> plist = array2.ArrayList;
                            // /Rect holds lower-left x, lower-left y, upper-right x and
                            // upper-right y in PDF points.
                            iTextSharp.text.Rectangle rect = new iTextSharp.text.Rectangle(((PdfNumber)plist[0]).FloatValue, ((PdfNumber)plist[1]).FloatValue, ((PdfNumber)plist[2]).FloatValue, ((PdfNumber)plist[3]).FloatValue);
                            PdfDictionary pdfAnnotDic = af.GetSignatureDictionary(strFieldName.ToString(), 0);
                            if (pdfAnnotDic == null)
                            {
                                continue;
                            }
                            // A SHA-1 hash of the signed ranges is computed for this field.
                            HashAlgorithm hashSigAlg = new SHA1CryptoServiceProvider();
                            ComputerVerifyHash(reader, pdfAnnotDic, hashSigAlg);
                            bool bCoveredAllFile = af.SignatureCoversWholeDocument(strFieldName.ToString());

                            info.SAPRect = rect;//保留原rect
                            // PDF y runs upward from the bottom of the page, while image y runs
                            // downward, so the top is flipped with page height minus rect.Top.
                            // Every value is then scaled from PDF resolution to image resolution.
                            info.SealArea = new System.Drawing.Rectangle((int)(rect.Left / _iPdfResolution * _iPdfImgResolution), (int)((recPage.Height - rect.Top) / _iPdfResolution * _iPdfImgResolution), (int)(rect.Width / _iPdfResolution * _iPdfImgResolution), (int)(rect.Height / _iPdfResolution * _iPdfImgResolution));
                            info.SignName = strFieldName.ToString();
                            info.SignPageNo = page;
                            // Each entry records the field name and its 1-based page, which the
                            // removal code later matches against.
                            _alSignList.Add(info);
                            Program.WriteLogFile("找到并加入签章：" + info.ToString(), Program.LogLevel.MoreDetailLog);
                        }
                    }
                }
            }
            catch (Exception e )
            {
                // An error stops the scan, so _alSignList holds only the signatures found before
                // it.
                MessageBox.Show(e.Message, "聚安PDF签章");
                Program.WriteLogFile("函数InitPdfSignList出现异常：" + e.Message, Program.LogLevel.MoreDetailLog);
                _ProgressForm.Hide();
            }
        }

        //打开了文件之后，根据该PDF文件的D相关信息（页数，大小）初始化控件
        private void InitPdfSignList(string p_strFileName)
        {
            string strFile = p_strFileName;
            // An empty argument falls back to the file the user opened.
            if (strFile == "")
                strFile = _strFileName;
            // The password stored on the form is used, so encrypted files open the same way as
            // when they were first loaded.
            PdfReader reader = new PdfReader(strFile, _PdfPassword);

            InitPdfSignList(reader);
            // The reader is closed here because the overload that takes a reader leaves it open.
            reader.Close();
            System.GC.Collect();
        }

        //立本章验证 ,直接调用相关验证方法
        private bool VerifyPdfSignature()
        {
            Program.WriteLogFile("进入函数VerifyPdfSignature()", Program.LogLevel.MoreDetailLog);
            // Verifies with an empty name, as VerifyPdfSignature("") does, and forces a collection
            // afterwards.
            bool bResult = VerifyPdfSignature("");
            System.GC.Collect();
            Program.WriteLogFile("退出函数VerifyPdfSignature()", Program.LogLevel.MoreDetailLog);
            return bResult;
        }

        //验证单个签章,验证单个签章 bool隐藏具体页面，避免效果显示混乱
        private bool VerifyPdfSignature(string p_strSignName)
        {
            // Passes false to the two-argument overload, which the removal path calls with true.
            bool bResult = VerifyPdfSignature(p_strSignName, false);
            System.GC.Collect();
            return bResult;
        }
        #endregion //验证签章
    }
}

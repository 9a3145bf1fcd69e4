/*
 * Turns Word, Excel and image files into PDF, draws PDF pages for the viewer, prepares page images
 * for printing, and closes the open document. Word and Excel go through Office automation or a
 * spreadsheet library, and images go through iTextSharp. Each Office converter shuts down its COM
 * objects and forces garbage collection before returning. Rendering reads the page size with
 * iTextSharp, gets a bitmap from the MuPDF wrappers and hatches over seals from _alSignList that
 * failed verification. Closing checks the file-number counters for unsaved edits, resets the
 * toolbar state, writes the app config and deletes temp files, so it must run before another file
 * is opened.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using iTextSharp.text.pdf;
using SealServer;

namespace PdfSigner
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// Returns true only when the per-user registry key exists, has an InstallRoot value, and
        /// the executable is found under the office6 folder of that root. Any missing step leaves
        /// the result false.
        /// </summary>
        private bool isWpsInstall()
        {
            bool b_res = false;
           
            // Only HKEY_CURRENT_USER is checked, so an install registered for the machine alone is
            // not detected here.
            RegistryKey rootkey = Registry.CurrentUser;
            RegistryKey officekey = rootkey.OpenSubKey("Software\\Kingsoft\\Office\\6.0\\common");

            if (officekey != null)
            {
                if (officekey.GetValue("InstallRoot") != null)
                {
                    String strtmp = officekey.GetValue("InstallRoot").ToString();

                    // The InstallRoot value is joined to the relative path with a backslash, so it
                    // is expected to have no trailing separator.
                    if (File.Exists(strtmp + "\\office6\\wps.exe"))
                    {
                        b_res = true;
                    }
                }
            }

            return b_res;


        }
       
        /// <summary>
        /// 检查当前计算机上安装的office版本，2010及以上返回0
        /// </summary>
        /// <returns></returns>
        private int iCheckOfficeVersion()
        {
            // Checks the Office major versions from newest to oldest and stops at the first
            // InstallRoot key that has a Path value. 15.0 or 14.0 returns 0. 12.0, 11.0 or no
            // match returns -1, so callers can only tell "2010 or later" apart from everything
            // else.
            Program.WriteLogFile("iCheckOfficeVersion", Program.LogLevel.SimpleLog);
            RegistryKey Officekey = null;
            RegistryKey Officekey2007 = null;
            RegistryKey Officekey2010 = null;
            RegistryKey Officekey2013 = null;
            RegistryKey rootkey = null;
            rootkey = Registry.LocalMachine;

            Officekey = rootkey.OpenSubKey("SOFTWARE\\Microsoft\\Office\\11.0\\Common\\InstallRoot", false);
            Officekey2007 = rootkey.OpenSubKey("SOFTWARE\\Microsoft\\Office\\12.0\\Common\\InstallRoot", false);
            Officekey2010 = rootkey.OpenSubKey("SOFTWARE\\Microsoft\\Office\\14.0\\Common\\InstallRoot", false);
            Officekey2013 = rootkey.OpenSubKey("SOFTWARE\\Microsoft\\Office\\15.0\\Common\\InstallRoot", false);

            // The newest version is tested first, so a machine with both 2013 and 2007 keys is
            // reported as 2013 and returns 0.
            if (Officekey2013 != null && Officekey2013.GetValue("Path") != null)
            {
                Program.WriteLogFile("查询到有安装office 2013", Program.LogLevel.SimpleLog);
                return 0;
            }
            else if (Officekey2010 != null && Officekey2010.GetValue("Path") != null)
            {
                Program.WriteLogFile("查询到有安装office 2010", Program.LogLevel.SimpleLog);
                return 0;

            }
            else if (Officekey2007 != null && Officekey2007.GetValue("Path") != null)
            {
                Program.WriteLogFile("查询到有安装office 2007", Program.LogLevel.SimpleLog);
                return -1;

            }
            else if (Officekey != null && Officekey.GetValue("Path")!=null)
            {
                Program.WriteLogFile("查询到有安装office 2003", Program.LogLevel.SimpleLog);
                return -1;
            }
            else
            {
                return -1;
            }



        }

        
        /// <summary>
        /// Opens the source in a hidden Word instance and exports the whole document with the fixed
        /// settings below. It returns true once Open returns without throwing. There is no catch,
        /// so a COM exception goes to the caller, but only after the finally block has closed the
        /// document and quit Word.
        /// </summary>
        private bool WordtoPdf(string sourcePath, string targetPath, Microsoft.Office.Interop.Word.WdExportFormat exportFormat)
        {
            bool flag = false;
            object missing = Type.Missing;
            // The progress values 14, 16, 17 and 19 mark the Word stage inside the overall
            // progress bar shown by _ProgressForm.
            _ProgressForm.SetProgressPos("进行word转换为PDF.......", 14);
            Program.WriteLogFile("利用office  进行word转换为PDF.......", Program.LogLevel.SimpleLog);
            
            Microsoft.Office.Interop.Word.ApplicationClass applicationClass = new Microsoft.Office.Interop.Word.ApplicationClass();
            Microsoft.Office.Interop.Word.Document document = null;
            try
            {
                object sourceFile = sourcePath;
                string fileName = targetPath;
                bool openAfterExport = false;
                Microsoft.Office.Interop.Word.WdExportOptimizeFor exportOptimizeFor = Microsoft.Office.Interop.Word.WdExportOptimizeFor.wdExportOptimizeForPrint;
                Microsoft.Office.Interop.Word.WdExportRange exportRange = Microsoft.Office.Interop.Word.WdExportRange.wdExportAllDocument;
                int startPage = 0;
                int endPage = 0;
                Microsoft.Office.Interop.Word.WdExportItem exportItem = Microsoft.Office.Interop.Word.WdExportItem.wdExportDocumentContent;
                bool includeDocProps = true;
                bool keepIRM = true;
                Microsoft.Office.Interop.Word.WdExportCreateBookmarks createBookmarks = Microsoft.Office.Interop.Word.WdExportCreateBookmarks.wdExportCreateWordBookmarks;
                bool docStructureTags = true;
                bool bitmapMissingFonts = true;
                bool useISO19005_ = false;
                //开始
                _ProgressForm.SetProgressPos("读取word内容信息.......", 16);
                Program.WriteLogFile("利用office  读取word内容信息", Program.LogLevel.SimpleLog);
                // Only the file name is passed; every other Open argument is Type.Missing, so Word
                // uses its defaults for read-only mode, passwords and format.
                document = applicationClass.Documents.Open(ref sourceFile, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                _ProgressForm.SetProgressPos("生成并保存新PDF文件.......", 17);
                Program.WriteLogFile("利用office  生成并保存新PDF文件", Program.LogLevel.SimpleLog);
                // exportFormat comes from the caller, so this method can also write formats other
                // than PDF that the enum allows.
                if (document != null) document.ExportAsFixedFormat(fileName, exportFormat, openAfterExport, exportOptimizeFor, exportRange, startPage, endPage, exportItem, includeDocProps, keepIRM, createBookmarks, docStructureTags, bitmapMissingFonts, useISO19005_, ref missing);
                //结束
                flag = true;
                
            }
            finally
            {
                if (document != null)
                {
                    _ProgressForm.SetProgressPos("关闭读取的文档.......", 19);
                    Program.WriteLogFile("利用office  关闭读取的文档", Program.LogLevel.SimpleLog);
                    // The document is closed before Quit, so Word is not asked to quit while it
                    // still holds the document open.
                    document.Close(ref missing, ref missing, ref missing);

                    document = null;
                }
                if (applicationClass != null)
                {
                    applicationClass.Quit(ref missing, ref missing, ref missing);

                    applicationClass = null;
                }
                // Two passes of collect-then-wait let the finalizers of the COM wrappers run, so
                // the references to Word are released and the process can exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return flag;
        }

        /// <summary>
        /// Returns 0 and sets outputFile to the input path when the extension has no "xls", so
        /// callers can pass any file and use outputFile as it comes back. Excel files are saved as
        /// PDF next to the source with the same base name, for example C:\in\a.xlsx becomes
        /// C:\in\a.pdf, overwriting an existing file. A format error returns -1 and any other
        /// exception returns -2, and both reset outputFile to the input path.
        /// </summary>
        private int ConvertExcel2Pdf(string inputFile, ref string outputFile)
        {
            try
            {


                string extension = System.IO.Path.GetExtension(inputFile);

                // IndexOf matches any extension that contains "xls", so .xls, .xlsx and .xlsm all
                // take the conversion path.
                if (extension.ToLower().IndexOf("xls") == -1)
                {
                    outputFile = inputFile;
                    return 0;
                }


                string StrFileName1 = System.IO.Path.GetFileNameWithoutExtension(inputFile);//获取文件名         
                string StrFilePath = System.IO.Path.GetDirectoryName(inputFile);//获取文件绝对路径   
                outputFile = StrFilePath + @"\" + StrFileName1 + ".pdf";
                // The workbook is read and written by Aspose.Cells, so no Excel install is needed
                // on this path.
                var wb1 = new Aspose.Cells.Workbook(inputFile);
                wb1.Save(outputFile, Aspose.Cells.SaveFormat.Pdf);
                return 0;
              
            }
            catch (Aspose.Words.UnsupportedFileFormatException ex1)
            {
                string ss = "不支持的excel文件格式:" + ex1.Message + "\n" + "文件名：" + inputFile;
                MessageBox.Show(ss, "聚安PDF签章");
                Program.WriteLogFile(ss, Program.LogLevel.NoLog);
                // The output is reset to the input so a caller that ignores the return code still
                // points at a file that exists.
                outputFile = inputFile;
                return -1;
            }
            catch (Exception ex)
            {
                string ss = "转换excel异常:" + ex.Message + "\n" + "文件名：" + inputFile;
                MessageBox.Show(ss, "聚安PDF签章");
                Program.WriteLogFile(ss, Program.LogLevel.NoLog);
                outputFile = inputFile;
                return -2;
            }

        }
        /// <summary>
        /// Uses Excel automation with alerts off and the window hidden, so no dialog can block the
        /// export. Any exception is swallowed and shows up only as a false result. Cleanup runs in
        /// finally, but the garbage collection passes come after it and so run on both the success
        /// and the failure path.
        /// </summary>
        private bool ExceltoPDF(string sourcePath, string targetPath, Microsoft.Office.Interop.Excel.XlFixedFormatType targetType)
        {
            bool result;
            object missing = Type.Missing;
            Microsoft.Office.Interop.Excel.ApplicationClass application = null;
            Microsoft.Office.Interop.Excel.Workbook workBook = null;

            try
            {
                application = new Microsoft.Office.Interop.Excel.ApplicationClass();
                object target = targetPath;
                object type = targetType;
                application.DisplayAlerts = false;
                application.Visible = false;
                object cellsrange = System.Reflection.Missing.Value;

                workBook = application.Workbooks.Open(sourcePath, cellsrange, cellsrange, cellsrange, cellsrange,
            cellsrange, cellsrange, cellsrange, cellsrange, cellsrange, cellsrange, cellsrange, cellsrange,
            cellsrange, cellsrange);

                // The two booleans are IncludeDocProperties true and IgnorePrintAreas false, so a
                // print area set in the workbook limits what is exported.
                workBook.ExportAsFixedFormat(targetType, target,
                    Microsoft.Office.Interop.Excel.XlFixedFormatQuality.xlQualityStandard, true, false,
                    missing, missing, missing, missing);
                result = true;
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (workBook != null)
                {
                    // Closing with SaveChanges set to false leaves the source workbook as it was.
                    workBook.Close(false, missing, missing);
                    workBook = null;
                }
                if (application != null)
                {
                    application.Quit();

                    application = null;
                }
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return result;
        }
        /// <summary>
        /// Builds a one-page PDF whose page size equals the image's width and height with zero
        /// margins, so the image fills the page exactly. A 600x800 image gives a 600x800 point
        /// page. Files whose extension has none of the four substrings come back as 0 with
        /// outputFile equal to the input. Any failure shows a message, logs it, restores outputFile
        /// and returns -2.
        /// </summary>
        private int ConvertImage2Pdf(string inputFile, ref string outputFile)
        {
            try
            {
                string extension = System.IO.Path.GetExtension(inputFile);
                // Substring matching accepts .tiff as well as .tif, but .jpeg does not contain
                // "jpg" and is passed through unconverted.
                if (extension.ToLower().IndexOf("tif") == -1 && extension.ToLower().IndexOf("png") == -1 && extension.ToLower().IndexOf("bmp") == -1 && extension.ToLower().IndexOf("jpg") == -1)
                {
                    outputFile = inputFile;
                    return 0;
                }

                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(inputFile);
                iTextSharp.text.Rectangle pagesize = new iTextSharp.text.Rectangle(image.Width, image.Height);

                iTextSharp.text.Document doc = new iTextSharp.text.Document(pagesize, 0, 0, 0, 0);

                String StrFileName1 = System.IO.Path.GetFileNameWithoutExtension(inputFile);//获取文件名         
                String StrFilePath = System.IO.Path.GetDirectoryName(inputFile);//获取文件绝对路径   
                // The PDF goes in the source folder under the source base name, so a.png and an
                // existing a.pdf in the same folder collide and the old PDF is overwritten.
                outputFile = StrFilePath + @"\" + StrFileName1 + ".pdf";

                // The writer must be bound to the document before doc.Open, otherwise Add has no
                // output to write into.
                PdfWriter.GetInstance(doc, new FileStream(outputFile, FileMode.Create));

                doc.Open();
                doc.Add(image);
                doc.Close();
                return 0;

            }
            catch (Exception ex)
            {
                string ss = "转换图片异常:" + ex.Message + "\n" + "文件名：" + inputFile;
                MessageBox.Show(ss, "聚安PDF签章");
                Program.WriteLogFile(ss, Program.LogLevel.NoLog);
                outputFile = inputFile;
                return -2;
            }

        }

        /// <summary>
        /// 打开一个PDF文件
        /// </summary>
        private void OpenOnePdfFile()
        {

            // The hint-operation state is reset before anything else, so it is cleared even when
            // the pending-seal check below stops the open.
            m_iHintOperation = 0;
            try
            {
                Program.WriteLogFile("进入函数OpenOnePdfFile:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.MoreDetailLog);
                // Opening is refused while temporary multi-page seals are pending, because a new
                // file would replace the pages those seals were placed on.
                if (_ltMPPreList.Count > 0)//如果尚存多页临时印章
                {
                    System.Windows.Forms.MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                    return;
                }


                Program.WriteLogFile("进入函数OpenOnePdfFile2", Program.LogLevel.MoreDetailLog);

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Program.WriteLogFile("进入函数ShowDialog", Program.LogLevel.MoreDetailLog);
                    // OpenAndDisplayFile receives the chosen path and does the loading and display
                    // work; this method only guards and shows the dialog.
                    OpenAndDisplayFile(openFileDialog.FileName);
                }
                Program.WriteLogFile("退出函数OpenOnePdfFile:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.MoreDetailLog);

            }
            catch (System.Exception ex)
            {
                // The progress form is hidden on failure because OpenAndDisplayFile may have shown
                // it before throwing.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                _ProgressForm.Hide();
                Program.WriteLogFile(@"函数OpenOnePdfFile出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
            }

        }
        /// <summary>
        /// 显示一个PDF文件p_iPageNum页的内容
        /// </summary>
        /// <param name="p_iPageNum"></param>
        private void RenderOnePdfPage(int p_iPageNum)
        {
            // Draws page p_iPageNum, counted from 1, into pbPdfPageImg, keeping the user's zoom
            // unless the box is in Zoom mode. The page size is read with iTextSharp into
            // _fPageWidth and _fPageHeight. The bitmap then comes from a direct MuPDF render to
            // _strTmpImgFile or from the render cache, depending on USE_RENDER_CACHE. An inner
            // failure returns before the navigation buttons are updated. The outer catch covers
            // the page-size read and the library dispatch.
            try
            {
                #region 进场检查
                Program.WriteLogFile(@"进入函数RenderOnePdfPage", Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile(@"使用库" + _iUsingPdfLib.ToString(), Program.LogLevel.DetailLog);

                // The ABCpdf library has its own renderer. Any library other than USE_PDFBOX_GS
                // returns without drawing.
                if (_iUsingPdfLib == _UsingPdfLib.USE_ABCPDF)
                {
                    RenderPdfPageByAbcPdf(p_iPageNum);
                    Program.WriteLogFile(@"退出函数RenderOnePdfPage", Program.LogLevel.MoreDetailLog);
                    return;
                }

                if (_iUsingPdfLib != _UsingPdfLib.USE_PDFBOX_GS)
                {
                    Program.WriteLogFile(@"不使用本库，则退出函数RenderOnePdfPage", Program.LogLevel.MoreDetailLog);
                    return;
                }
                #endregion
                // The size mode and scale are captured before the old image is removed, because
                // setting a new picture may reset them.
                PictureBoxSizeMode sizeMode = pbPdfPageImg.ImageSizeMode;
                int iPicScalePercent = pbPdfPageImg.CurrentScalePercent;
                if (pbPdfPageImg.PictureBox.Image != null)
                {
                    // The old bitmap is disposed before being replaced so its GDI+ memory is
                    // released right away instead of waiting for the collector.
                    pbPdfPageImg.PictureBox.Image.Dispose();
                    pbPdfPageImg.Picture = null;
                }
                #region 取得PdfPage 尺寸
                string curFile = GetCurUseFileName();
                Program.WriteLogFile(@"RandomAccessFileOrArray打开文件：" + curFile, Program.LogLevel.DetailLog);
                Program.WriteLogFile(@"PdfReader打开文件：" + curFile, Program.LogLevel.DetailLog);
                Program.WriteLogFile("start get pdfpage info:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                Program.WriteLogFile(@"PdfReader打开文件OK,开始得到属性信息：" + curFile, Program.LogLevel.DetailLog);
                iTextSharp.text.pdf.PdfReader aReader = new iTextSharp.text.pdf.PdfReader(curFile, _PdfPassword);
                // GetPageSizeWithRotation swaps width and height for pages rotated by 90 or 270
                // degrees, so the stored size matches the page as displayed.
                iTextSharp.text.Rectangle bounds = aReader.GetPageSizeWithRotation(p_iPageNum);
                _fPageWidth = bounds.Width;
                _fPageHeight = bounds.Height;
                aReader.Close();
                Program.WriteLogFile("end get pdfpage info:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                #endregion
                // 将指定页面放置到picturebox中

                Program.WriteLogFile("start convert pdfpage to image:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                GC.Collect();
                try
                {


                    bool bOk = false;

                    FileInfo info = new FileInfo(GetCurUseFileName());
                    string strTmpImg = _strTmpImgFile;
                    // The stale temp image is deleted first so a failed render cannot show the
                    // previous page's file. The loop repeats while the file still exists after a
                    // delete.
                    while (File.Exists(strTmpImg))
                        File.Delete(strTmpImg);//删除图片文件

                    System.Drawing.Image newImg = null;

                    if (!USE_RENDER_CACHE)
                    {
                        bOk = MupdfSharp2.PdfRender.ConvertOnePageToImage(info.FullName, _strTmpImgFile, p_iPageNum);


                        // The file is read fully into memory and then closed. The image is built
                        // from a MemoryStream over those bytes, so the temp file is not locked and
                        // can be deleted on the next render. That stream has to stay open for as
                        // long as the image is in use.
                        FileStream fm1 = new FileStream(strTmpImg, FileMode.Open);
                        byte[] imgData = new byte[fm1.Length];
                        fm1.Read(imgData, 0, (int)fm1.Length);
                        fm1.Close();

                        MemoryStream ms1 = new MemoryStream(imgData);
                        newImg = System.Drawing.Image.FromStream(ms1);
                    }
                    else
                    {
                        mupdf.PutFileToRenderCache(info.FullName);
                        mupdf.EnableCacheRender = true;

                        System.Drawing.Image img = mupdf.GetPageImageFromRenderCache(p_iPageNum);
                        // The cache hands out a copy, so drawing seal marks on it never changes
                        // the image held in the render cache.
                        if (img != null)
                            newImg = img;
                    }
                    // The result is decided only by whether a bitmap was obtained, so the return
                    // value of ConvertOnePageToImage is overwritten. A missing output file already
                    // throws at the FileStream above and goes to the inner catch.
                    if (newImg != null)
                        bOk = true;
                    else
                        bOk = false;
                    Program.WriteLogFile("end convert pdfpage to image:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    if (!bOk)
                    {
                        System.Windows.Forms.MessageBox.Show("无法显示此页，PDF文件不是标准格式", "聚安PDF签章");
                        tsbMoveToFirstPage.Enabled = false;
                        tsbMoveToLastPage.Enabled = false;
                        tsbMoveToNextPage.Enabled = false;
                        tsbMoveToPrevPage.Enabled = false;
                        tsbMoveToSpecPage.Enabled = false;  //		转到指定页		0.5	
                        return;
                    }
                    // All navigation buttons are turned on here. The checks after the inner try
                    // then turn off first, previous, next and last to match the current page,
                    // while the go-to-page button stays enabled.
                    tsbMoveToFirstPage.Enabled = true;
                    tsbMoveToLastPage.Enabled = true;
                    tsbMoveToNextPage.Enabled = true;
                    tsbMoveToPrevPage.Enabled = true;
                    tsbMoveToSpecPage.Enabled = true;  //		转到指定页	

                    if (p_iPageNum == 1)
                    {
                        // Only rendering page 1 updates the recent-files entry, passing the temp
                        // image path along with the file name.
                        this.m_Recentfiles.UpdateRecentFile(_strFileName, _strTmpImgFile);
                    }
                    Program.WriteLogFile("process display eseal start:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    Graphics g = Graphics.FromImage(newImg);
                    foreach (SignInfo item in _alSignList)
                    {
                        // Only seals on this page whose verification failed are marked, and QFSEAL
                        // seals are skipped even when they failed.
                        if (item.SignPageNo == p_iPageNum && !item.VerifiedResult && item.SealSignType != SealSignType.QFSEAL)
                        {
                            // Diagonal strokes are drawn in the top-left corner every 50 pixels,
                            // starting at 10, while the offset is below both the width and the
                            // height. A 120x80 area gets strokes at 10 and 60; an area 10 pixels
                            // or smaller on either side gets none.
                            for (int ii = 10; ii < item.SealArea.Width && ii < item.SealArea.Height; ii += 50)
                            {
                                g.DrawLine(new System.Drawing.Pen(Color.Black), item.SealArea.Left, item.SealArea.Top + ii, item.SealArea.Left + ii, item.SealArea.Top);
                            }
                            // The same stroke pattern is mirrored into the bottom-right corner,
                            // measured back from the Right and Bottom edges.
                            for (int ii = 10; ii < item.SealArea.Width && ii < item.SealArea.Height; ii += 50)
                            {
                                g.DrawLine(new System.Drawing.Pen(Color.Black), item.SealArea.Right, item.SealArea.Bottom - ii, item.SealArea.Right - ii, item.SealArea.Bottom);
                            }
                            SolidBrush drawBrush = new System.Drawing.SolidBrush(Color.Black);
                            Font drawFont = new System.Drawing.Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Millimeter);
                            // The text is centred by subtracting half its measured size from the
                            // centre of the seal area. The font is 10 mm high, so a small seal
                            // area may not fully contain it.
                            g.DrawString("验证无效", drawFont, drawBrush, item.SealArea.Left + item.SealArea.Width / 2 - g.MeasureString("验证无效", drawFont).Width / 2, item.SealArea.Top + item.SealArea.Height / 2 - g.MeasureString("验证无效", drawFont).Height / 2);
                        }
                    }
                    g.Dispose();
                    Program.WriteLogFile("process display eseal end:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    Program.WriteLogFile("process display pdfpage start:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    pbPdfPageImg.Picture = newImg;


                    Program.WriteLogFile("process display pdfpage step1:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    tsddbScaleButton.DropDown = pbPdfPageImg.PictureBoxContextMenuStrip;
                    this.ActiveControl = pbPdfPageImg;
                    Program.WriteLogFile("process display pdfpage step2:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    // The saved zoom is restored unless the box was in Zoom mode. In Zoom mode the
                    // box works out its own percent for the new image, and that value is read back
                    // for the label.
                    if (sizeMode != PictureBoxSizeMode.Zoom)
                    {
                        pbPdfPageImg.ImageSizeMode = sizeMode;
                        pbPdfPageImg.CurrentScalePercent = iPicScalePercent;
                    }
                    else
                    {
                        iPicScalePercent = pbPdfPageImg.CurrentScalePercent;
                    }
                    Program.WriteLogFile("process display pdfpage step3:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                    tsddbScaleButton.Text = iPicScalePercent + "%";
                    GC.Collect();
                    Program.WriteLogFile("process display pdfpage end:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);

                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "聚安PDF签章");
                    Program.WriteLogFile(@"函数RenderOnePdfPage出现异常#1：" + ex.Message, Program.LogLevel.SimpleLog);
                    return;

                }


                // Example: on page 1 of 3, first and previous are disabled and next and last are
                // enabled. On page 1 of 1, all four are disabled.
                tstbMovePageNo.Text = _iCurPdfPageNo.ToString();
                if (_iCurPdfPageNo == 1) { tsbMoveToFirstPage.Enabled = false; }
                else { tsbMoveToFirstPage.Enabled = true; }
                if (_iCurPdfPageNo < _iCurPdfTotalPage) { tsbMoveToNextPage.Enabled = true; }
                else tsbMoveToNextPage.Enabled = false;
                if (_iCurPdfPageNo > 1) { tsbMoveToPrevPage.Enabled = true; }
                else tsbMoveToPrevPage.Enabled = false;
                if (_iCurPdfPageNo == _iCurPdfTotalPage) { tsbMoveToLastPage.Enabled = false; }
                else tsbMoveToLastPage.Enabled = true;
                Program.WriteLogFile(@"退出函数RenderOnePdfPage", Program.LogLevel.MoreDetailLog);
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile(@"函数RenderOnePdfPage出现异常#2：" + ex.Message, Program.LogLevel.SimpleLog);
            }

        }
        /// <summary>
        /// Deletes every file and subfolder inside dir but keeps dir itself. Read-only files have
        /// that attribute cleared first because File.Delete throws on them. A subfolder that
        /// directly holds files is emptied through DeleteFolder before the non-recursive
        /// Directory.Delete removes it.
        /// </summary>
        public static void ClearFolder(string dir)
        {
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fileInfo = new FileInfo(d);
                    // The attribute flags are tested as text, so "ReadOnly, Archive" also matches
                    // and the file is reset to Normal.
                    if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fileInfo.Attributes = FileAttributes.Normal;
                    File.Delete(d);//直接删除其中的文件
                }
                else
                {
                    DirectoryInfo d1 = new DirectoryInfo(d);
                    if (d1.GetFiles().Length != 0)
                    {
                        DeleteFolder(d1.FullName);////递归删除子文件夹
                    }
                    Directory.Delete(d);
                }
            }
        }
        /// <summary>
        /// Removes every file below dir at any depth, clearing read-only flags first. Folders, dir
        /// included, are left in place and empty.
        /// </summary>
        public static void DeleteFolder(string dir)
        {
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fileInfo = new FileInfo(d);
                    if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fileInfo.Attributes = FileAttributes.Normal;
                    File.Delete(d);//直接删除其中的文件
                }
                else
                    DeleteFolder(d);//递归删除子文件夹
            }
        }
        /// <summary>
        /// Called on the System.Timers thread while ConvertPdfAllPageToPng runs. Each tick counts
        /// one more page, capped at the total, so the progress bar estimates by time and does not
        /// track pages actually finished. The position runs from m_fStartPos to 100 in equal steps:
        /// with start 10 and 9 pages, the third tick gives 10 + 90/9*3 = 40.
        /// </summary>
        public void timer_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            Program.WriteLogFile("进入timer_Elapsed:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
            m_stPrintTimerInfoSt.m_iCount++;
            if (m_stPrintTimerInfoSt.m_iCount > m_stPrintTimerInfoSt.m_iPageCount)
            {
                m_stPrintTimerInfoSt.m_iCount = m_stPrintTimerInfoSt.m_iPageCount;
            }
            _ProgressForm.SetProgressPos(string.Format("处理打印内容。。。。页码：[{0}/{1}]", m_stPrintTimerInfoSt.m_iCount, m_stPrintTimerInfoSt.m_iPageCount), m_stPrintTimerInfoSt.m_fStartPos + (100 - m_stPrintTimerInfoSt.m_fStartPos) / m_stPrintTimerInfoSt.m_iPageCount * m_stPrintTimerInfoSt.m_iCount);
        }
       
        /// <summary>
        /// Renders every page of the file as PNG into m_strPrintDir for printing, with the "tmp"
        /// prefix. The folder is created if missing and emptied first, so only this run's images
        /// remain. The timer state is rebuilt before the timer starts so old counts do not carry
        /// over. It returns 0 on success, -1000 when the renderer reports failure and -8888 on an
        /// exception, and it hides the progress form on every path.
        /// </summary>
        private int ConvertPdfAllPageToPng(string p_strFileName)
        {
            try
            {

                Program.WriteLogFile("进入ConvertPdfAllPageToPng:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                _ProgressForm.ThreadShow();
                _ProgressForm.SetProgressPos("处理打印内容。。。。", 10);
                if (!Directory.Exists(this.m_strPrintDir)) Directory.CreateDirectory(this.m_strPrintDir);
                m_stPrintTimerInfoSt = new _ConvertTimerInfo_st();
                printDocument.DocumentName = m_iPageCount.ToString();
                m_stPrintTimerInfoSt.m_fStartPos = 10;
                // The timer estimate uses the total page count of the open document
                // (_iCurPdfTotalPage), while p_strFileName is the file actually rendered.
                m_stPrintTimerInfoSt.m_iPageCount = _iCurPdfTotalPage;
                m_stPrintTimerInfoSt.m_iCount = 0;
                bool bOk = false;
                FileInfo info = new FileInfo(p_strFileName);
                ClearFolder(m_strPrintDir);
                m_systimer.Enabled = true;   //之所以用定时器，是因为转换比较费时，定时器可以显示部分打印进度
                bOk = MupdfSharp2.PdfRender.ConvertAllPageToMultPng(p_strFileName, this.m_strPrintDir, "tmp");
                // The timer is stopped as soon as conversion returns; the catch stops it too, so a
                // throwing render does not keep advancing the progress bar.
                m_systimer.Enabled = false;
                if (!bOk)
                {
                    System.Windows.Forms.MessageBox.Show("无法显示此页，PDF文件不是标准格式", "聚安PDF签章");
                    _ProgressForm.ThreadHide();
                    return -1000;
                }
                _ProgressForm.SetProgressPos("打印内容处理完成", 100);
                _ProgressForm.ThreadHide();
                Program.WriteLogFile("正常结束ConvertPdfAllPageToPng:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                return 0;

            }
            catch (Exception ex)
            {
                m_systimer.Enabled = false;
                System.Windows.Forms.MessageBox.Show("处理打印文件异常：" + ex.Message, "聚安PDF签章");
                Program.WriteLogFile(ex.Message, Program.LogLevel.SimpleLog);
                _ProgressForm.ThreadHide();
                return -8888;
            }
        }

        /// <summary>
        /// 获取当前CPU核数
        /// </summary>
        /// <returns></returns>
        private int GetCurCpuCores()
        {
            // Adds up NumberOfCores over all Win32_Processor instances, so two processors with 4
            // cores each give 8. The loop stops at the first instance that lacks the property and
            // returns what has been summed so far, which is 0 when no instance reports it. A value
            // that does not parse as an integer is skipped.
            ManagementObjectSearcher Searcher = new ManagementObjectSearcher("select * from Win32_Processor");
            int CpuCoreCount = 0;


            foreach (ManagementObject Mo in Searcher.Get())
            {
                object Tmp = Mo["NumberOfCores"];

                if (Tmp == null)
                {
                    break;
                }

                string sCpuCoreCount = Mo["NumberOfCores"].ToString();

                int tmpval;

                bool bTrans = int.TryParse(sCpuCoreCount, out tmpval);

                if (bTrans)
                {
                    CpuCoreCount += tmpval;
                }
            }

            return CpuCoreCount;
        }

        /// <summary>
        /// 关闭当前打开的文件
        /// </summary>
        private DialogResult CloseCurrentFile()
        {
            // Returns Cancel when closing must not go ahead: pending multi-page seals, the user
            // choosing Cancel, a save that did not finish, or an exception. Otherwise it returns
            // OK when nothing was unsaved, or the user's Yes or No, and then resets the viewer to
            // the start page. Unsaved work is detected by _iCurUseFileNo differing from
            // _iSavedFileNo.
            try
            {
                DialogResult dlgResult = System.Windows.Forms.DialogResult.OK;

                Program.WriteLogFile("进入函数CloseCurrentFile", Program.LogLevel.SimpleLog);
                if (_ltMPPreList.Count > 0)//如果尚存多页临时印章
                {
                    System.Windows.Forms.MessageBox.Show("请先在多页签章的印章上右击保存！", "提示");
                    return DialogResult.Cancel;
                }

                if (_iCurUseFileNo != _iSavedFileNo)
                {
                    dlgResult = System.Windows.Forms.MessageBox.Show(@"刚才的修改没有保存，是否保存？", "聚安PDF签章", System.Windows.Forms.MessageBoxButtons.YesNoCancel,
                               System.Windows.Forms.MessageBoxIcon.Asterisk);
                    Program.WriteLogFile(@"刚才的修改没有保存，DialogResult=" + dlgResult.ToString(), Program.LogLevel.SimpleLog);
                    switch (dlgResult)
                    {
                        case System.Windows.Forms.DialogResult.Cancel:
                            return dlgResult;
                        case System.Windows.Forms.DialogResult.No:
                            break;
                        case System.Windows.Forms.DialogResult.Yes:
                            SaveCurFile();
                            // SaveCurFile is expected to bring the two file numbers back into
                            // line. If they still differ, the save was abandoned or failed, so
                            // closing is cancelled and the edits are kept.
                            if (_iCurUseFileNo != _iSavedFileNo)
                                return System.Windows.Forms.DialogResult.Cancel;
                            break;
                        default:
                            break;
                    }
                }
                Program.WriteLogFile(@"设置各种状态", Program.LogLevel.SimpleLog);
                // The exe config on disk is rewritten to clear the stored password and the
                // open-file flag. RefreshSection is needed so later AppSettings reads in this
                // process see the new values and not the cached ones.
                System.Configuration.Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                cfg.AppSettings.Settings["Password"].Value = "";
                cfg.AppSettings.Settings["openfile"].Value = "0";
                cfg.Save();
                ConfigurationManager.RefreshSection("appSettings");

                // Both the open document and the render cache are released before the temp files
                // are deleted below, so those files are no longer held open.
                mupdf.ClosePdfFile();
                mupdf.CloseCacheFile();
                _alSignList.Clear();
                bUserDelSeal = false;
                pbPdfPageImg.Picture = null;
                tsmiMainSign.Enabled = false;
                tsmiCloseFile.Enabled = false;
                tstbMovePageNo.Enabled = false;
                tsbMoveToSpecPage.Enabled = false;
                tsbRefreshPage.Enabled = false;
                tsmiSign.Enabled = true;
                tsmiVerify.Enabled = true;
                tsmiOpenFile.Enabled = true;
                tsmiFileSaveAs.Enabled = false;
                tsbSign.Enabled = false;
                tsbBatchSign.Enabled = false;
                tsbVerify.Enabled = false;
                tsbCloseFile.Enabled = false;
                tsbOpenFile.Enabled = true;
                tsmiPrint.Enabled = false;
                tsbtnPrint.Enabled = false;
                tsbMoveToFirstPage.Enabled = false;
                tsbMoveToLastPage.Enabled = false;
                tsbMoveToNextPage.Enabled = false;
                tsbMoveToPrevPage.Enabled = false;
                tsbMoveToSpecPage.Enabled = false;

                // All three file counters go back to 0 with saved equal to current, so the next
                // document starts with no unsaved state and no undo history.
                _iCurUseFileNo = 0;
                _iSavedFileNo = _iCurUseFileNo;
                _iMaxUseFileNo = 0;


                pbPdfPageImg.PictureBox.Cursor = Cursors.Default;

                SetFileSaveBtnState();
                SetUndoRedoStatus();
                // DeleteTmpFile runs after the counters are reset, but it loops over _iTmpFileNum,
                // which is not reset here.
                DeleteTmpFile();
                this.Text = _strSoftName;

                plPdfPageDisplay.Visible = false;
                plStartPage.Visible = true;

                this.authInfoInputDlg.BFlag = false;


                this.m_Recentfiles.FillListView(lvRecentlyFiles, ilRecentFiles);

                this.iFlagOpenFile = 2;
                Program.WriteLogFile("退出函数CloseCurrentFile", Program.LogLevel.SimpleLog);
                return dlgResult;
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile(@"函数CloseCurrentFile出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
                return System.Windows.Forms.DialogResult.Cancel;
            }

        }

        /// <summary>
        /// 删除临时文件   临时文件有：临时pdf文件，临时证书文件，临时图像文件
        /// </summary>
        private void DeleteTmpFile()
        {
            // Skips all deletion when the DelTmpFile setting is "0". Otherwise it deletes the
            // numbered temp PDFs, then cur.der in the startup folder, then the temp page image. An
            // exception stops the remaining deletes. A missing DelTmpFile key makes ToString
            // throw, which is caught and reported.
            try
            {
                Program.WriteLogFile("进入函数DeleteTmpFile", Program.LogLevel.MoreDetailLog);
                string strDelTmpFile = System.Configuration.ConfigurationManager.AppSettings["DelTmpFile"].ToString();
                if (strDelTmpFile == "0")
                {
                    Program.WriteLogFile("不删除临时文件，退出函数DeleteTmpFile", Program.LogLevel.MoreDetailLog);
                    return;
                }
                Program.WriteLogFile("清理ABCPdf", Program.LogLevel.DetailLog);
                string strTmpFile = "";
                for (int i = 0; i < _iTmpFileNum; i++)
                {
                    // Temp PDF names are the prefix followed by the index, so with _iTmpFileNum of
                    // 3 the names are prefix0.pdf, prefix1.pdf and prefix2.pdf.
                    strTmpFile = string.Format("{0}{1}.pdf", _strTmpPdfFile, i);

                    if (File.Exists(strTmpFile))
                    {
                        File.SetAttributes(strTmpFile, FileAttributes.Normal);//如果不删除此行代码，会出现：“文件正由另一进程使用...”                        
                        Program.WriteLogFile("删除临时文件" + strTmpFile, Program.LogLevel.DetailLog);
                        File.Delete(strTmpFile);
                    }
                }


                strTmpFile = System.Windows.Forms.Application.StartupPath + @"\cur.der";
                Program.WriteLogFile("删除临时证书文件" + strTmpFile, Program.LogLevel.DetailLog);
                // File.Delete does not throw when the file is missing, so these two deletes need
                // no existence check as long as the folder exists.
                File.Delete(strTmpFile);
                Program.WriteLogFile("删除临时图像文件" + _strTmpImgFile, Program.LogLevel.DetailLog);
                File.Delete(_strTmpImgFile);


                Program.WriteLogFile("退出函数DeleteTmpFile", Program.LogLevel.MoreDetailLog);
            }
            catch (System.Exception ex)
            {
                // A file-in-use error is detected by its localized message text. In that case it
                // is only logged, with no dialog; every other error is shown and logged.
                if (!ex.Message.Contains("正由另一进程使用"))
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "聚安PDF签章");
                }
                Program.WriteLogFile(@"函数DeleteTmpFile出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
            }
        }

        /// <summary>
        /// Reports signature usage to the service at the QRSealSvr address. The request carries the
        /// app id, a yyyyMMddHHmmss timestamp and hashdata, the lowercase hex MD5 of app id +
        /// timestamp + key. The timestamp is part of the hash, so each call signs a different
        /// string. grpin is the caller's object, so the caller sees the fields set here. A non-zero
        /// service result is logged with the response's errorMsg and returned. An exception returns
        /// whatever res held, which is 0 when the call itself threw.
        /// </summary>
        private int SaveSignUsed(OutSignatureUsed paramOut, GetSignatureUsed paramIn)
        {
            GetSignatureUsed grpin = paramIn;
            OutSignatureUsed grpOut = paramOut;
            int res = 0;
            try
            {
                CSealService hspService = new CSealService(ConfigurationManager.AppSettings["QRSealSvr"]);
                string key = "YOUR_APP_KEY";
                grpin.appid = "YOUR_APP_ID";
                grpin.time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                // HashPasswordForStoringInConfigFile returns uppercase hex, so it is lowercased to
                // give the form the service compares.
                grpin.hashdata = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(grpin.appid + grpin.time + key, "MD5").ToLower();
                grpin.applicationNumber = paramIn.applicationNumber;

                res = hspService.ServiceCallByJson("/api/fileSignatureUsed", grpin, grpOut);
                if (res != 0)
                {
                    Program.WriteLogFile("grpin,grpOut = " + grpOut.errorMsg, Program.LogLevel.MoreDetailLog);
                    return res;
                }
            }
            catch(Exception)
            {
                return res;
            }
            return res;
        }
    }
}

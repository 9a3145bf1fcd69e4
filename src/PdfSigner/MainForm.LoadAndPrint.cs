/*
 * Handles the main form's startup, file opening and printing, and holds geometry helpers for split
 * seals. On load it checks the key settings and starts helper programs if they exist. It runs an
 * optional login that also connects to an XMPP message server, then opens a file named on the
 * command line or shows the start page. Opening a file runs it through the Word, Excel and image
 * converters, copies it to a working file, and reads its page count, page size and signatures with
 * iTextSharp before rendering page one. Printing and preview share one flow: an optional signature
 * check, then writing a temp PDF in which protected seals become server thumbnails, then
 * rasterizing pages on a worker thread. The PrintPage handler then draws one PNG per call, using
 * the shared counters m_iCurPrintPageNo and _iCurPdfTotalPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Net.NetworkInformation;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text.xml.xmp;
using Microsoft.Win32;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.Sasl;
using HxPdfSignLib;
using System.Threading;
using System.Configuration;
using Newtonsoft.Json;
namespace PdfSigner
{
	public partial class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Writes "cidfmap" next to the executable from "cidfmap_template", with every literal
        /// "%windir%" replaced by the windir environment variable. Any read or write failure is
        /// shown, logged and swallowed, so callers never see an exception.
        /// </summary>
        private void GenCIDFMAP()
        {
            try
            {
                string strCidPath = Application.StartupPath + "\\cidfmap";
                string strCidTemplatePath = Application.StartupPath + "\\cidfmap_template";
                string strCidContent = File.ReadAllText(strCidTemplatePath);
                // For example, a template entry "%windir%\Fonts\a.ttf" becomes
                // "C:\Windows\Fonts\a.ttf" when windir is C:\Windows. If windir is unset, Replace
                // receives null and removes the token instead.
                File.WriteAllText(strCidPath, strCidContent.Replace("%windir%", Environment.GetEnvironmentVariable("windir")));
            }
            catch (Exception Ex)
            {
                MessageBox.Show("生成PDF字体映射文件出错：" + Ex.Message, "聚安PDF签章");
                Program.WriteLogFile("函数GenCIDFMAP出现异常：" + Ex.Message, Program.LogLevel.SimpleLog);
                return;
            }
        }
    
        /// <summary>
        /// Message-server errors are only logged; nothing here reconnects or tells the user.
        /// </summary>
        private void xmppCon_OnError(object sender, Exception e)
        {
            Program.WriteLogFile("消息服务异常信息：" + e.Message, Program.LogLevel.SimpleLog);
        }

        private void xmppCon_OnLogin(object sender)
        {
            // Invoke runs the logging on the form's UI thread and blocks the raising thread until
            // it finishes. It throws if the form's handle has not been created yet.
            this.Invoke(new MethodInvoker(() =>
            {
                Program.WriteLogFile("登陆消息服务器成功！", Program.LogLevel.SimpleLog);
            }));
        }

        private void xmppCon_OnSaslStart(object sender, SaslEventArgs args)
        {
        }

        /// <summary>
        /// Messages with no body are ignored. Each non-empty body goes to a newly created
        /// MessageQueueManager via PushMsg and is then logged.
        /// </summary>
        private static void xmppCon_OnMessage(object sender, agsXMPP.protocol.client.Message msg)
        {
            if (msg.Body != null)//消息不为空
            {
                MessageQueueManager msgManager = new MessageQueueManager();
                msgManager.PushMsg(msg.Body);
                Program.WriteLogFile("收到消息：" + msg.Body, Program.LogLevel.SimpleLog);
            }
        }

        private void LoginMsgServer(string username, string password)
        {
            // Server host and port come from the msgsvr and msgsvrport settings; int.Parse throws
            // if msgsvrport is missing or not numeric.
            m_XmppCon.Server = System.Configuration.ConfigurationManager.AppSettings["msgsvr"];
            m_XmppCon.Port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["msgsvrport"]);
            m_XmppCon.AutoAgents = true;
            m_XmppCon.AutoPresence = true;
            m_XmppCon.AutoRoster = true;
            // With automatic resolution off, the client connects to the configured Server and Port
            // rather than one looked up from DNS SRV records.
            m_XmppCon.AutoResolveConnectServer = false;
            m_XmppCon.Resource = "pdfsigner";
            m_XmppCon.Username = username;
            m_XmppCon.Password = password;
            m_XmppCon.Open();
        }

        /// <summary>
        /// Default login, used at startup; it passes the DEFAULT flag to the overload below.
        /// </summary>
        private int LLUserLogin()
        {
            return LLUserLogin(LLLoginForm.LoginFlagType.DEFAULT);
        }

        /// <summary>
        /// Returns 0 to let the caller continue and -1 only when the user cancels the login dialog.
        /// When llqy is not "1", no login happens and 0 is returned at once.
        /// </summary>
        private int LLUserLogin(LLLoginForm.LoginFlagType  p_LoginFlag)
        {
            // Ccert of -1 means no login type is chosen yet, so a selection dialog is shown first.
            // A missing or non-numeric Ccert makes int.Parse throw to the caller.
            int iCcert = int.Parse(System.Configuration.ConfigurationManager.AppSettings["Ccert"]);
            if (iCcert == -1)
            {
                SelectLogin selLogin = new SelectLogin();
                selLogin.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = selLogin.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Forces the next AppSettings reads to come from the config file, so values
                    // saved by the selection dialog take effect for the llqy check below.
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
            int iLoginFlag = 0;
            if (ConfigurationManager.AppSettings["llqy"] == "1")
                iLoginFlag = 1;
            if (0 == iLoginFlag)
            {
                return 0;
            }
            else
            {
                // The login form is created once and reused, so later calls (for example, with
                // another login flag) show the same instance.
                if (m_LLLoginForm == null)
                    m_LLLoginForm = new LLLoginForm();
                m_LLLoginForm.LoginFlag = p_LoginFlag;
                DialogResult result = m_LLLoginForm.ShowDialog();
                if (result != DialogResult.OK)
                {
                    return -1;
                }
                else
                {
                    // The push check code returned by the login dialog is used as the
                    // message-server password.
                    LoginMsgServer(m_LLLoginForm.LoginParamOut.m_strUserName, m_LLLoginForm.LoginParamOut.m_strPushCheckCode);
                    strPhoneNumber = m_LLLoginForm.LoginParamOut.m_strPhoneNumber;
                    plPdfPageDisplay.Visible = false;
                    plStartPage.Visible = true;
                    // Recent files are kept per user, so the user id must be set before the list
                    // is refilled.
                    m_Recentfiles.UserName = m_LLLoginForm.LoginParamOut.m_strUserId;
                    m_Recentfiles.FillListView(lvRecentlyFiles, ilRecentFiles);
                }
                return 0;
            }
        }

        /// <summary>
        /// 打开一个文件，并且显示出来
        /// </summary>
        private void OpenAndDisplayFile(string p_strFilePath)
        {
            // The progress form is shown below and hidden again on each early return. It is
            // created in MainForm_Load, so this method needs that step to have run.
            m_iHintOperation = 0;
            Program.WriteLogFile("得到要打开的文件" + p_strFilePath, Program.LogLevel.SimpleLog);
            this.Refresh();
            Program.WriteLogFile("Refresh" + p_strFilePath, Program.LogLevel.SimpleLog);
            _ProgressForm.Show();
            Program.WriteLogFile("Show" + p_strFilePath, Program.LogLevel.SimpleLog);
            _ProgressForm.SetProgressPos("正在初始化.....", 10);
            // The current file is closed before _strFileName is replaced, so that teardown still
            // sees the old file.
            CloseCurrentFile();
            _strFileName = p_strFilePath;
            Program.WriteLogFile("FileHashCodeB64", Program.LogLevel.MoreDetailLog);
            // The hash is taken from the file the user picked, before any converter below swaps
            // _strFileName for a converted PDF.
            FileHashCodeB64 = GetFileHashCode(_strFileName, 0);
            Program.WriteLogFile("ConvertWord2Pdf", Program.LogLevel.MoreDetailLog);
            // Each converter gets the current path and may replace it through ref. A non-zero
            // return from any of them aborts opening with the progress form hidden.
            if (ConvertWord2Pdf(_strFileName, ref _strFileName) != 0)
                { _ProgressForm.Hide(); return; }
            Program.WriteLogFile("ConvertExcel2Pdf", Program.LogLevel.MoreDetailLog);
            if (ConvertExcel2Pdf(_strFileName, ref _strFileName) != 0)
                { _ProgressForm.Hide(); return; }
            Program.WriteLogFile("ConvertImage2Pdf", Program.LogLevel.MoreDetailLog);
            if (ConvertImage2Pdf(_strFileName, ref _strFileName) != 0)
                { _ProgressForm.Hide(); return; }
            Program.WriteLogFile("得到要打开的文件"+_strFileName, Program.LogLevel.SimpleLog);
            string localUseFileName = GetCurUseFileName();
            _ProgressForm.SetProgressPos("创建临时文件。。。。", 20);
            // Clearing attributes on the source keeps a read-only flag from being carried onto the
            // working copy, which is overwritten (true) on each open.
            File.SetAttributes(_strFileName, FileAttributes.Normal);
            File.Copy(_strFileName, localUseFileName, true);
            _ProgressForm.SetProgressPos("打开文件。。。。", 30);

            // The reader works on the working copy, not the user's file, with _PdfPassword as the
            // password.
            RandomAccessFileOrArray raof = new RandomAccessFileOrArray(localUseFileName);
            PdfReader pr = new PdfReader(raof, _PdfPassword);
            ////判断是否具有open的权限
            if (pr.IsEncrypted() && !pr.IsOpenedWithFullPermissions)
            {
                Program.WriteLogFile("当前文件为加密文件或非完全权限打开", Program.LogLevel.SimpleLog);
                MessageBox.Show("目前本签章客户端不支持密码保护的PDF签章！\n\n如需要签章，请先去掉密码保护", "聚安PDF签章");
                _ProgressForm.Hide();
                return;
            }
            _ProgressForm.SetProgressPos("得到文件信息。。。。。", 40);
            _iCurPdfTotalPage = pr.NumberOfPages;
            _iCurPdfPageNo = 1;
            tslbTotalPage.Text = "/" + _iCurPdfTotalPage;
            tstbMovePageNo.Text = _iCurPdfPageNo.ToString();
            // The size includes page rotation; for example, a 595x842 page with /Rotate 90 gives
            // width 842 and height 595.
            var pageSize = pr.GetPageSizeWithRotation(_iCurPdfPageNo);
            _fPageWidth = pageSize.Width;
            _fPageHeight = pageSize.Height;
            _ProgressForm.SetProgressPos("得到文件签章信息。。。。", 50);
            // The flag and the displayed list are reset before InitPdfSignList reads signatures
            // from this reader into _alSignList.
            m_bExistNonHxSeal = false;
            _alSignedList.Clear();
            InitPdfSignList(pr);

            //将验证后的签章结构添加到已经显示的列表中去
            foreach (SignInfo si in _alSignList)
            {
                _alSignedList.Add(si);
            }
            // Closing the reader and its file source releases the working copy before it may be
            // rewritten below.
            pr.Close();
            raof.Close();
            GC.Collect();

            string returnFileName = localUseFileName;
            ////没有找到签章数字信息，将文件COPY成本地文件
            if (_alSignList.Count == 0)
            {
                localUseFileName = GetCurUseFileName();
                pr = OpenPdfForWrite(_strFileName);
                FileStream fsOut = new FileStream(localUseFileName, FileMode.Create, FileAccess.Write);
                PdfStamper stamper = new PdfStamper(pr, fsOut);
                stamper.Close();
                fsOut.Close();
                pr.Close();
                returnFileName = localUseFileName;
            }

            // _strgsFileName records whichever working file the code above settled on.
            _strgsFileName = returnFileName;

            // The previous page image is disposed before rendering so its GDI+ resources are freed
            // rather than left to the finalizer.
            if (pbPdfPageImg.PictureBox.Image != null)
            {
                pbPdfPageImg.PictureBox.Image.Dispose();
                pbPdfPageImg.Picture = null;
            }
            _ProgressForm.SetProgressPos("显示文件第一页。。。。", 70);
            ////显示第一页
            RenderOnePdfPage(_iCurPdfPageNo);
            GC.Collect();
            _ProgressForm.SetProgressPos("设置状态。。。。", 80);
            // Signing, navigation, save-as and print are enabled. Open is disabled, so only one
            // file is open at a time until it is closed.
            tsmiMainSign.Enabled = true;
            tsmiCloseFile.Enabled = true;

            tstbMovePageNo.Enabled = true;
            tsbMoveToSpecPage.Enabled = true;
            tsbRefreshPage.Enabled = true;
            tsbSign.Enabled = true;
            tsbBatchSign.Enabled = true;
            tsbVerify.Enabled = true;
            tsbOpenFile.Enabled = false;
            tsmiOpenFile.Enabled = false;
            tsmiFileSaveAs.Enabled = true;
            tsbCloseFile.Enabled = true;

            tsmiPrint.Enabled = true;
            tsbtnPrint.Enabled = true;
            this.Text = "聚安电子签章系统 V2.3.23 --PDF签章客户端---" + _strFileName;
            _ProgressForm.SetProgressPos("文件打开完成", 100);
            _ProgressForm.Hide();
            plStartPage.Visible = false;
            plPdfPageDisplay.Visible = true;
            // iFlagOpenFile marks that a file is now open.
            iFlagOpenFile = 1;
        }
		
		private void MainForm_Load(object sender, System.EventArgs e)
		{
            Program.WriteLogFile("start:" + DateTime.Now.ToString(), Program.LogLevel.MoreDetailLog);
            // Every exception in startup lands in the catch below, which disables opening files
            // rather than closing the form.
            try
            {
                // If the key settings fail validation, the form closes before anything else
                // starts.
                if (!HxAppKeySettings.SettingsValidate())
                {
                    MessageBox.Show("关键配置项被修改，请恢复到初始值！程序将被关闭", "聚安PDF签章");
                    this.Close();
                    return;
                }
                // Both helper programs are looked up in the parent of the startup folder and
                // started without waiting; if either is absent, it is skipped.
                if (File.Exists(Application.StartupPath+"\\..\\Galtenix_Certd\\Galtenix_Certd.exe"))
                    Process.Start(Application.StartupPath + "\\..\\Galtenix_Certd\\Galtenix_Certd.exe");
                if (File.Exists(Application.StartupPath + "\\..\\updatechecker.exe"))
                    Process.Start(Application.StartupPath + "\\..\\updatechecker.exe", "-silent -softname 聚安电子签章");

                // A cancelled login (-1) closes the form.
                if (0 != LLUserLogin())
                {
                    this.Close();
                    return;
                }
                m_strUserMac = GetUserMac();
                theInstallPath = GetInstallPath();
                ImagePath = Path.GetTempPath() + "ImageForGet.png";
                Program.WriteLogFile("进入1", Program.LogLevel.MoreDetailLog);
                // Only the exact value "0" hides batch signing; any other value, including a
                // missing setting, shows it.
                if (ConfigurationManager.AppSettings["BatchSign"] == "0")
                {
                    tsmiBatchSign.Visible = false;
                    tsbBatchSign.Visible = false;
                }
                else
                {
                    tsmiBatchSign.Visible =  true;
                    tsbBatchSign.Visible = true;
                }

                Program.WriteLogFile("GenCIDFMAP finish:" + DateTime.Now.ToString(), Program.LogLevel.SimpleLog);
                // The progress form must exist before OpenAndDisplayFile and the print paths,
                // which all show and hide it.
                _ProgressForm = new ProgressForm();
                Program.WriteLogFile("args:" + m_saArgs.Length.ToString(), Program.LogLevel.SimpleLog);
                // Only the first argument is used. If that file exists it is opened and startup
                // ends here; if not, a message is shown and the start page is set up instead.
                if (m_saArgs.Length != 0)
                {
                    string filePath = m_saArgs[0];
                    if (!File.Exists(filePath))
                    {
                        MessageBox.Show("找不到文件:" + filePath, "聚安PDF签章");
                    }
                    else
                    {
                        OpenAndDisplayFile(filePath);
                        return;
                    }
                }
                m_strUserMac = GetUserMac();
                int iLoginFlag = 0;
                if (ConfigurationManager.AppSettings["llqy"] == "1")
                    iLoginFlag = 1;
                // With llqy "1", LLUserLogin has already filled the start page and recent files,
                // so only the no-login case does it here.
                if (0 == iLoginFlag)
                {
                    plPdfPageDisplay.Visible = false;
                    plStartPage.Visible = true;
                    m_Recentfiles.FillListView(lvRecentlyFiles, ilRecentFiles);
                }
            }
            catch (System.Exception ex)
            {
                tsmiOpenFile.Enabled = false;
                tsbOpenFile.Enabled = false;
                MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile(ex.Message, Program.LogLevel.SimpleLog);
            }
            Program.WriteLogFile("end:" + DateTime.Now.ToString(), Program.LogLevel.SimpleLog);
		}



        private void tsmiSysConfig_Click(object sender, EventArgs e)
        {
            SysConfigFrm frmSysConfig = new SysConfigFrm();
            frmSysConfig.ShowDialog();
        }
		
        /// <summary>
        /// Opens the batch-signing dialog modally, pointing it at the SealSvr address from the
        /// settings; the menu handler below does the same.
        /// </summary>
        private void tsbBatchSign_Click(object sender, EventArgs e)
        {

            BatchSignSealForm tbBatchSign = new BatchSignSealForm();
            tbBatchSign.StrServiceAddr =  System.Configuration.ConfigurationManager.AppSettings["SealSvr"];
            tbBatchSign.ShowDialog();
        }

        private void tsmiBatchSign_Click(object sender, EventArgs e)
        {
            BatchSignSealForm tbBatchSign = new BatchSignSealForm();
            tbBatchSign.StrServiceAddr = System.Configuration.ConfigurationManager.AppSettings["SealSvr"];
            tbBatchSign.ShowDialog();
        }

        /// <summary>
        /// Reads the system version from the Version value under HKLM\SOFTWARE\&lt;verregkey&gt;.
        /// If the key is missing, the version shows as unknown ("未知"); if the key exists without
        /// the value, it shows "1.0". The program's own assembly version is shown beside it.
        /// </summary>
        private void tsmiVerionInfo_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + ConfigurationManager.AppSettings["verregkey"]);
            string strVersion = "1.0";
            if (myKey != null)
            {
                if (myKey.GetValue("Version") != null)
                    strVersion = myKey.GetValue("Version").ToString();
            }
            else
            {
                strVersion = "未知";
            }
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string strInfo = string.Format("当前签章系统版本为：聚安电子签章系统 V{0}\n当前PDF签章程序版本为:{1}",strVersion,ver);
            MessageBox.Show(strInfo, "聚安PDF签章");
        }

        /// <summary>
        /// This menu item opens the same settings dialog as the system-config item.
        /// </summary>
        private void tsmiAutoSize_Click(object sender, EventArgs e)
        {
            SysConfigFrm frmSysConfig = new SysConfigFrm();
            frmSysConfig.ShowDialog();
        }

        private void tsmiOpenManual_Click(object sender, EventArgs e)
        {
            // The manual path hangs off the parent of the current working directory, not the
            // startup path. For example, "C:\App\bin" gives "C:\App\docs\<manual>.pdf". With no
            // separator at all, nPos stays -1 and Substring throws.
            string exefullpath = Environment.CurrentDirectory;
            int nPos = exefullpath.LastIndexOf("\\");
            if (-1 == nPos)
            {
                nPos = exefullpath.LastIndexOf("/");
            }
            string myPath = exefullpath.Substring(0, nPos);
            myPath = myPath + "\\docs\\聚安PDF电子签章软件操作手册.pdf";

            Process manual = new Process();
            manual.StartInfo.UseShellExecute = true;
            manual.StartInfo.FileName = myPath;
            // Mono (6.6 and later) on Linux no longer hands a document to xdg-open itself: it is handed over here.
            if (Environment.OSVersion.Platform == PlatformID.Unix) { manual.StartInfo.FileName = "xdg-open"; manual.StartInfo.Arguments = "\"" + Path.GetFullPath(myPath) + "\""; }
            manual.Start();
        }

        /// <summary>
        /// Writes outputFile as the copy to print and returns 0 on success or the seal service's
        /// error code. With SealProtected "0", it is a plain overwrite copy of inputFile.
        /// </summary>
        private int ProcSealProtectedForPrint(string inputFile, string outputFile)
        {
            if (ConfigurationManager.AppSettings["SealProtected"] == "0")
            {
                File.Copy(inputFile, outputFile,true);
                return 0;
            }
            int iRet = 0;
            PdfReader reader = new PdfReader(inputFile);
            AcroFields acr1 = reader.AcroFields;

            List<string> names = acr1.GetSignatureNames(0);
            // The final true opens the stamper in append mode, so the existing revisions stay as
            // they are and the changes are added after them.
            PdfStamper stamper = new PdfStamper(reader, new FileStream(outputFile, FileMode.Create), reader.PdfVersion, true);
            AcroFields acr = stamper.AcroFields;
            _ProgressForm.Show();

            for (int k = 0; k < names.Count; ++k)
            {
                // Progress uses integer division; for example, 3 seals give steps of 40/3=13 (20,
                // 33, 46), and more than 40 seals leave it at 20.
                _ProgressForm.SetProgressPos("搜索签章信息[" + k.ToString()+ "]。。。。。", 20+k*(40/ names.Count));
                Application.DoEvents();
                PdfDictionary d2 = acr.GetSignatureDictionary(names[k].ToString(),0);
                // The signature Reason holds a Base64 seal description, and it decides whether
                // this seal gets replaced. It is read from the signature dictionary, which SM2
                // seals and PKCS#7 ones both have.
                PdfFileSealStorage fileWithSeal = PdfFileSealStorage.FromBase64String(d2.GetAsString(PdfName.Reason).ToString());
                // QR-code seals, seals not marked protected, and QFSEAL seals are left untouched.
                if (fileWithSeal.SealSignType == SealSignType.QRCODE || !fileWithSeal.IsSealProtected || fileWithSeal.SealSignType == SealSignType.QFSEAL)
                {
                    continue;
                }
                SealServer.GetSealInfoParamIn paramin = new SealServer.GetSealInfoParamIn();
                SealServer.GetSealInfoParamOut paramout = new SealServer.GetSealInfoParamOut();
                string strReturn = "/tseal/external/seal-rest.do?/" + fileWithSeal.SealId + "/getThumbnailById";
                iRet = SealService.ServiceCall(strReturn, paramin, paramout);
                // A reply without an image (an error reply parses as one) is a failure too.
                if (iRet == 0 && string.IsNullOrEmpty(paramout.m_strImgB64)) iRet = -1;
                // On any service failure the partial output is closed and deleted and the progress
                // form is hidden, so callers never print a half-processed file.
                if (iRet != 0) { stamper.Close(); reader.Close(); File.Delete(outputFile); _ProgressForm.Hide(); return iRet; }
 
                // get form field list
                float[] list = acr.GetFieldPositions(names[k].ToString());

                // remove form field
                acr.RemoveField(names[k].ToString());
                iTextSharp.text.Image accessCountImg = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(paramout.m_strImgB64));
                // Position entries are page, left, bottom, right, top. For example, {1, 100, 200,
                // 250, 300} draws the thumbnail 150 wide and 100 high at (100, 200) on page 1,
                // where the removed field was.
                PdfContentByte pbACon = stamper.GetOverContent((int)list[0]);
                pbACon.AddImage(accessCountImg, list[3] - list[1], 0, 0, list[4] - list[2], list[1], list[2]);
                _ProgressForm.SetProgressPos("找到要处理的签章[" + k.ToString() + "]，正在处理。。。。", 20 + k * (40 / names.Count));
                Application.DoEvents();                
            }
            // Closing the stamper is what writes the output file; the reader is closed after it.
            stamper.Close();
            reader.Close();
            _ProgressForm.SetProgressPos("处理完毕，关闭资源。。。。。", 80);
            _ProgressForm.Hide();
            return 0;
        }

        /// <summary>
        /// SystemPrint calls this from a worker thread. Invoke moves Print onto the UI thread and
        /// waits, so the caller's end-of-print log follows the print call's return.
        /// </summary>
        private void PrintDocumentPrint()
        {
            if (this.InvokeRequired)
            {
                PrintDocumentPrintCallBack d = new PrintDocumentPrintCallBack(PrintDocumentPrint);
                this.Invoke(d);
            }
            else
            {
                printDocument.Print();
            }
        }

        /// <summary>
        /// Worker-thread entry for printing. It takes an object so it fits
        /// ParameterizedThreadStart. Printing starts at page 1 only when ConvertPdfAllPageToPng
        /// returns 0; otherwise an error message is shown.
        /// </summary>
        private void SystemPrint(object inputFile)
        {
            int iRet = 0;
            iRet = ConvertPdfAllPageToPng((string)inputFile);
            if (iRet == 0)
            {
                m_iCurPrintPageNo = 1;
                Program.WriteLogFile("start call printDocument.Print:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                PrintDocumentPrint();
                Program.WriteLogFile("end call printDocument.Print:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
            }
            else
            {
                MessageBox.Show("打印绘制PDF出错", "聚安PDF签章");
                Program.WriteLogFile("打印绘制PDF出错", Program.LogLevel.SimpleLog);
            }
        }

        /// <summary>
        /// Same UI-thread marshalling as PrintDocumentPrint. The page counter is reset before the
        /// dialog because PrintPage advances it on each rendered page.
        /// </summary>
        private void PrintDocumentPrintPreview()
        {
            if (this.InvokeRequired)
            {
                PrintDocumentPrintCallBack d = new PrintDocumentPrintCallBack(PrintDocumentPrintPreview);
                this.Invoke(d);
            }
            else
            {
                m_iCurPrintPageNo = 1;
                printPreviewDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Worker-thread entry for preview, matching SystemPrint but ending in the preview dialog.
        /// </summary>
        private void SystemPrintPreview(object inputFile)
        {
            int iRet = 0;
            iRet = ConvertPdfAllPageToPng((string)inputFile);
            if (iRet == 0)
            {
                m_iCurPrintPageNo = 1;
                Program.WriteLogFile("start call printDocument.Print:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
                PrintDocumentPrintPreview();
                Program.WriteLogFile("end call printDocument.Print:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
            }
            else
            {
                MessageBox.Show("打印绘制PDF出错", "聚安PDF签章");
                Program.WriteLogFile("打印绘制PDF出错", Program.LogLevel.SimpleLog);
            } 
        }

        /// <summary>
        /// With alwaysprint "0", every signature must verify before printing. PrintDialog "1"
        /// selects the custom dialog path (authorisation, then seal processing, then the dialog).
        /// Any other value uses the standard dialog first, then authorises the chosen copy count.
        /// Both paths print from the temp file on a worker thread.
        /// </summary>
        private void PrintCallSystem()
        {
            int iRet = 0;
            if (ConfigurationManager.AppSettings["alwaysprint"]=="0")
            {
                if (!VerifyPdfSignature("", true))
                {
                    MessageBox.Show("文档中存在无效签名，无法打印", "聚安PDF签章");
                    _ProgressForm.Hide();
                    return;
                }
            }
            // Print and preview share this temp path, and each run recreates it.
            string outputFile = System.Environment.GetEnvironmentVariable("TEMP") + "\\tmpprint.pdf";

            if (ConfigurationManager.AppSettings["PrintDialog"] == "1")
            {
                // A negative result from the authorisation call cancels printing before any temp
                // file is written.
                iRet = AuthSealPrint(0, true, false);
                if (iRet < 0)
                {
                    return;
                }

                iRet = ProcSealProtectedForPrint(GetCurUseFileName(), outputFile);
                 if (iRet != 0)
                {
                    MessageBox.Show("处理防盗印章出错", "聚安PDF签章");
                    Program.WriteLogFile("处理防盗印章出错", Program.LogLevel.SimpleLog);
                    return;
                }
                HxPrintDialog printDialog = new HxPrintDialog();
                // With AuthPrint "0", copies are capped at 100; otherwise the cap is
                // m_iMaxPrintCopies.
                if (ConfigurationManager.AppSettings["AuthPrint"] == "0")
                {
                    printDialog.MaxCopies = 100;
                }
                else
                {
                    printDialog.MaxCopies = m_iMaxPrintCopies;
                }
                printDialog.PrinterName = printDocument.PrinterSettings.PrinterName;
                if (printDialog.ShowDialog() == DialogResult.OK)
                {
                    // PrinterSettings.Copies is a short, hence the cast. Collate keeps each copy's
                    // pages together.
                    printDocument.PrinterSettings.Copies = (short)printDialog.Copies;
                    printDocument.PrinterSettings.PrinterName = printDialog.PrinterName;
                    printDocument.PrinterSettings.Collate = true;
                    Thread oThread = new Thread(new ParameterizedThreadStart(SystemPrint));
                    oThread.Start(outputFile);
                }
                else File.Delete(outputFile);
            }
            else
            {
                printDialog.Document = printDocument;
                if (printDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Authorisation is checked against the copy count chosen in the dialog, so
                        // it runs after the dialog rather than before.
                        if (!AuthSealPrint(printDocument.PrinterSettings.Copies)) return;
                        iRet = ProcSealProtectedForPrint(GetCurUseFileName(), outputFile);
                        if (iRet != 0)
                        {
                            MessageBox.Show("处理防盗印章出错", "聚安PDF签章");
                            Program.WriteLogFile("处理防盗印章出错", Program.LogLevel.SimpleLog);
                            return;
                        }
                        Thread oThread = new Thread(new ParameterizedThreadStart(SystemPrint));
                        oThread.Start(outputFile);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // On an exception, the print controller's OnEndPrint is called before the
                        // progress form is hidden.
                        printDocument.PrintController.OnEndPrint(printDocument, new PrintEventArgs());
                        _ProgressForm.Hide();
                        return;
                    }
                }
            }
        }

        private void tsmisubPrint_Click(object sender, EventArgs e)
        {
            ProcPrint();
         }

        /// <summary>
        /// Preview uses the margin bounds as they are. Printing shifts them by the hard margins
        /// scaled by 100/dpi; for example, HardMarginX 25 at 600 dpi moves the left edge by
        /// -(2500/600), truncated to -4.
        /// </summary>
        private System.Drawing.Rectangle GetRealPageBounds(PrintPageEventArgs e, bool preview)
        {
            if (preview)
                return e.MarginBounds;
            else
            {
                float marginXOffset = e.PageSettings.HardMarginX;
                float marginYOffset = e.PageSettings.HardMarginY;
                float dpiX = e.Graphics.DpiX;
                float dpiY = e.Graphics.DpiY;
                var bounds = e.MarginBounds;
                bounds.Offset((int)(-marginXOffset * 100 / dpiX), (int)(-marginYOffset * 100 / dpiY));
                return bounds;
            }
        }

        /// <summary>
        /// Intersects the margins with the printable area, which is swapped for landscape, then
        /// makes the result symmetric. The larger of the left and right gaps becomes both side
        /// margins, and the same for top and bottom. For example, on an 850-wide page with area
        /// 25..800, the right gap is 50, so the area becomes 50..800.
        /// </summary>
        public RectangleF GetBestPrintableArea(PrintPageEventArgs e)
        {
            var margins = (RectangleF)e.MarginBounds;
            var printable = e.PageSettings.PrintableArea;
            var page = (RectangleF)e.PageBounds;
            if (e.PageSettings.Landscape) printable = new RectangleF(printable.Y, printable.X, printable.Height, printable.Width);
            var area = RectangleF.FromLTRB(
                Math.Max(margins.Left, printable.Left),
                Math.Max(margins.Top, printable.Top),
                Math.Min(margins.Right, printable.Right),
                Math.Min(margins.Bottom, printable.Bottom));
            float marginL = (float)Math.Max((double)(area.Left), (double)(page.Right - area.Right));   // 左右边距
            float marginT = (float)Math.Max((double)(area.Top), (double)(page.Bottom - area.Bottom));  //上下边距
            area = RectangleF.FromLTRB(marginL, marginT, page.Right - marginL, page.Bottom - marginT);

            return area;
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Program.WriteLogFile("进入printDocument_PrintPage:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
            try
            {
                Graphics g = e.Graphics;
                RectangleF marginBounds = e.MarginBounds;
                RectangleF printableBounds = e.PageSettings.PrintableArea;
                // Mono leaves PrintableArea empty: the whole paper (portrait terms) is then printable.
                if (printableBounds.IsEmpty) printableBounds = new RectangleF(0, 0, e.PageSettings.PaperSize.Width, e.PageSettings.PaperSize.Height);
                // Only preview is shifted by the printable-area origin.
                if (printAction == PrintAction.PrintToPreview) g.TranslateTransform(printableBounds.X, printableBounds.Y);

                // Without OriginAtMargins, the printable area is read in portrait terms, so
                // landscape swaps it: a printable area 816 wide and 1056 high gives w=1056 and
                // h=816.
                int w = (int)Math.Floor(printDocument.OriginAtMargins
                    ? marginBounds.Width
                    : e.PageSettings.Landscape ? printableBounds.Height : printableBounds.Width) ;
                int h = (int)Math.Floor(printDocument.OriginAtMargins
                    ? marginBounds.Height
                    : e.PageSettings.Landscape ? printableBounds.Width : printableBounds.Height) ;

                // Wraps the counter back into the page range; with 3 pages, a counter of 4 becomes
                // 1 and 5 becomes 2.
                if (m_iCurPrintPageNo > _iCurPdfTotalPage)
                {
                    m_iCurPrintPageNo = (m_iCurPrintPageNo - 1) % _iCurPdfTotalPage + 1;
                }
                // Page images are read from m_strPrintDir as tmp1.png, tmp2.png and so on, by page
                // number.
                string pngFileName = m_strPrintDir + "\\tmp" + m_iCurPrintPageNo.ToString() + ".png";
                System.Drawing.Image img = System.Drawing.Image.FromFile(Path.GetFullPath(pngFileName));
                // Wider-than-tall images are turned 270 degrees, so a 1100x850 image becomes
                // 850x1100 before being drawn.
                if (img.Width > img.Height)
                {
                    img.RotateFlip(RotateFlipType.Rotate270FlipNone); 
                }
                // The image is stretched to the whole w by h area whatever its aspect ratio.
                g.DrawImage(img, 0, 0, w-1, h-1);
                Program.WriteLogFile(string.Format("PrintPage:copies={0},totalpages={1},printedpages={2}",
                    printDocument.PrinterSettings.Copies,_iCurPdfTotalPage,m_iCurPrintPageNo), Program.LogLevel.SimpleLog);
                // Disposing the image releases the lock Image.FromFile holds on the PNG.
                img.Dispose();
                m_iCurPrintPageNo++;
                // The job continues until the counter passes the last page.
                if (m_iCurPrintPageNo <= _iCurPdfTotalPage)
                {
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("页面打印出错：" + ex.Message, "聚安PDF签章");
                Program.WriteLogFile(ex.Message, Program.LogLevel.SimpleLog);
                _ProgressForm.Hide();
            }
            Program.WriteLogFile("退出printDocument_PrintPage:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), Program.LogLevel.SimpleLog);
        }

        private void tsmisubPrintSet_Click(object sender, EventArgs e)
        {
            // Only changes the printer settings on printDocument; nothing is printed here.
            printDialog.Document = printDocument;
            printDialog.ShowDialog();
         }

        private void tsmisubPrintPageSet_Click(object sender, EventArgs e)
        {
            // Edits printDocument's page settings, which later PrintPage calls read.
            pageSetupDialog.Document = printDocument;
            pageSetupDialog.ShowDialog();
        }

        private void tsmiSubPrintPreview_Click(object sender, EventArgs e)
        {
            printPreviewDialog.Document = printDocument;
            try
            {

                // Preview, and printing from it, needs every signature to verify as printing does.
                if (ConfigurationManager.AppSettings["alwaysprint"] == "0")
                {
                    if (!VerifyPdfSignature("", true))
                    {
                        MessageBox.Show("文档中存在无效签名，无法打印", "聚安PDF签章");
                        _ProgressForm.Hide();
                        return;
                    }
                }
                // Preview writes the same temp file as printing and then renders it on a worker
                // thread.
                string outputFile = System.Environment.GetEnvironmentVariable("TEMP") + "\\tmpprint.pdf";
                int iRet = ProcSealProtectedForPrint(GetCurUseFileName(), outputFile);
                if (iRet != 0)
                {
                    MessageBox.Show("处理防盗印章出错", "聚安PDF签章");
                    Program.WriteLogFile("处理防盗印章出错", Program.LogLevel.SimpleLog);
                    return;
                }

                Thread oThread = new Thread(new ParameterizedThreadStart(SystemPrintPreview));
                oThread.Start(outputFile);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        #region QFSeal

        //QFS右半签的矩形区域
        private iTextSharp.text.Rectangle QFSealRightRect(float fPageWidth, float fPageHeight, float fQFSealWidth, float fQFSealHeight, float fbottom, int irotation)
        {
            // For rotation 0 or 180, the right half is a strip at the right page edge. For
            // example, a 595-wide page with a 120x120 seal at bottom 300 gives (535, 300, 595,
            // 420). Other rotations give a strip along the bottom edge, as high as half the seal
            // width.
            if (irotation == 0 || irotation == 180)
                return new iTextSharp.text.Rectangle(fPageWidth - fQFSealWidth / 2, fbottom, fPageWidth, fbottom + fQFSealHeight);
            else
                 return new iTextSharp.text.Rectangle(fbottom, 0, fbottom + fQFSealWidth, fQFSealWidth / 2);
       }

        private iTextSharp.text.Rectangle QFSealRightRect2(float fPageWidth, float fPageHeight, float fQFSealWidth, float fQFSealHeight, int ipiececount, float fbottom, int irotation)
        {
            // The rightmost piece is 1/ipiececount of the seal width; a 120-wide seal in 4 pieces
            // on a 595-wide page starts at 565. A count of 1 gives the whole seal width.
            float left = fPageWidth - fQFSealWidth / ipiececount;
            float right = fPageWidth;
            float top = fbottom + fQFSealHeight;
            if (irotation == 0 || irotation == 180)
                return new iTextSharp.text.Rectangle(left, fbottom, right, top);
            else
                return new iTextSharp.text.Rectangle(fbottom, 0, fbottom + fQFSealWidth, fQFSealWidth / ipiececount);
        }

        //QFS左半签的矩形区域
        private iTextSharp.text.Rectangle QFSealLeftRect(float fPageWidth, float fPageHeight, float fQFSealWidth, float fQFSealHeight, float fbottom, int irotation)
        {
            // Mirrors the right half: the strip starts at x=0 for rotation 0 or 180, and otherwise
            // runs down from the top of the page by half the seal width.
            if (irotation == 0 || irotation == 180)
                return new iTextSharp.text.Rectangle(0, fbottom, fQFSealWidth / 2, fbottom + fQFSealHeight);
            else
                return new iTextSharp.text.Rectangle(fbottom, fPageHeight-fQFSealWidth / 2, fbottom + fQFSealWidth, fPageHeight);
        }

        private iTextSharp.text.pdf.PdfAnnotation CreateQFSealAnnotation(PdfWriter writer, string annotName, iTextSharp.text.Rectangle rect, PdfTemplate template)
        {
            // Both the creation and modification entries get this same timestamp.
            PdfDate dNow = new PdfDate(DateTime.Now);
            PdfAnnotation pdfA = PdfAnnotation.CreateStamp(writer, rect,annotName,annotName);
            pdfA.Title = annotName;

            // 固定属性
            pdfA.Put(PdfName.Creationdate, dNow); // 注释创建日期
            pdfA.Put(PdfName.M, dNow); // 修改时间
            pdfA.Put(PdfName.TYPE, PdfName.Annot); // 注释
            // Annotation flag value 4 is the PDF Print flag, so the stamp appears when printed.
            pdfA.Flags= 4;
            // 注释的“内容”选项
            pdfA.Put(PdfName.Subject, new PdfString(annotName)); //注释主题Subject
            // A fresh GUID gives each stamp a unique name, even when annotName repeats across
            // pages.
            pdfA.Put(PdfName.Nm, new PdfString(System.Guid.NewGuid().ToString()));
            pdfA.SetAppearance(PdfAnnotation.AppearanceNormal, template);
            return pdfA;
        }

        /// <summary>
        /// Counts only the entries in _alSignList whose type is QFSEAL; an empty list gives 0.
        /// </summary>
        private int GetQFSealCount()
        {
            int iCount=0;
            foreach (SignInfo si in _alSignList)
            {
                if (si.SealSignType == SealSignType.QFSEAL)
                    iCount++;
            }
            return iCount;
        }

        #endregion
      
	}
}

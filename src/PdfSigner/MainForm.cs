/*
 * Sets up the main PDF signing window and keeps its undo, redo and save state. The constructor
 * builds the controls first, then initFormVariables reads appSettings for render, stamp and QR
 * sizes, turns menu items on or off by config flags, and attaches mouse handlers. It also creates
 * the seal service client, the XMPP connection and its handlers, the recent-files list and the
 * Mupdf renderer. Each edit step is written to one of _iTmpFileNum temporary PDFs, chosen by
 * _iCurUseFileNo modulo that count. GetNext/GetPrev/GetCurUseFileName move or read that index,
 * then call SetUndoRedoStatus and SetFileSaveBtnState, which set the Undo, Redo and Save buttons
 * from _iCurUseFileNo, _iMaxUseFileNo and _iSavedFileNo. Other helpers look up signatures by name,
 * compute the display scale, read a MAC address, probe a local key service over HTTP, and pass
 * authorization callbacks to a window found by its title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using HxPdfSignLib;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing.Printing;
using QAlbum;
using SealServer;
using System.Collections;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using MupdfSharp;
using agsXMPP;
using agsXMPP.protocol.client;
using System.Security.Cryptography.Pkcs;
using System.Runtime.InteropServices;
using System.Timers;
using System.Security.AccessControl;

namespace PdfSigner
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// ANSI SendMessage import with int wParam and lParam; openResultSuccess uses it to deliver
        /// MY_MSG_TEST to a window found by its title.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam,int lParam);
        /// <summary>
        /// With a null class name, FindWindow matches a top-level window on its title alone, and
        /// returns IntPtr.Zero when no window has that title.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll", EntryPoint = "FindWindowEx")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName);
        public int iFlagOpenFile=2;
        private bool Server_Request = false;
        private string m_Cert = "";
        private string m_signername = "";
        private string m_Signdata = "";
        private string m_Uuid = "";
        private string m_Appid = "YOUR_APP_ID";
        private string m_Secret = "YOUR_APP_SECRET";
        private string m_signature = "";
        public string m_SealUserName = "";

        private string m_CertSn;
        private int m_iIsUkey = 0;
        private int m_iHintOperation = 0;
        private string m_applicationNum = "";
        private Mupdf mupdf;
        private bool PROHIBIT_SENIOR = true;
        private bool USE_RENDER_CACHE = false;
        private RecentFiles m_Recentfiles;
        LLLoginForm m_LLLoginForm;
        agsXMPP.XmppClientConnection m_XmppCon;

        /// <summary>
        /// Starts as null and is replaced by an empty list at the end of initFormVariables.
        /// </summary>
        private List<PdfPageInfo> m_ltPdfPages = null;
        private int m_iPageCount = 0;
        public string strPhoneNumber = "";
        #region 私有变量
        private _ConvertTimerInfo_st m_stPrintTimerInfoSt;
        /// <summary>
        /// Built from the TEMP environment variable when the field is initialized; if TEMP is
        /// unset, the null concatenates as empty and the path starts at the backslash.
        /// </summary>
        private string m_strTmpPrintFile = System.Environment.GetEnvironmentVariable("TEMP") + "\\tmpprint.pdf";
        private int m_iCurPrintPageNo = 0;
        private int m_iMaxPrintCopies = 0;
        private System.Timers.Timer m_systimer;
        private const string m_strQFSEALPREFIXNAME = "QFSEAL";
        private AuthInfoInputDlg authInfoInputDlg = null;
        public const string m_strSM4Key = "YOUR_SM4_KEY_BASE64";
        private string m_strPrintDir;
        private string m_strFileHashCodeB64;
        private string m_strSignUser = "";
        private string m_strSignIdForQRCode = "";
        private SealServer.CSealService SealService;
        private string[] m_saArgs;
        #endregion

        #region 常量
        public const string SM2SM3ALG = "1.2.156.10197.1.501";
        #endregion

        #region 成员变量
        private const string _strSoftName = "聚安电子签章系统 V2.3.23 --PDF签章客户端";
        /// <summary>
        /// PDF user-space units per inch; dividing a page size in points by this and multiplying by
        /// _iPdfImgResolution gives its rendered size in pixels.
        /// </summary>
        private const int _iPdfResolution = 72; 
        /// <summary>
        /// Render resolution in dots per inch; GetCurScaleRatio uses it to size a page image, so an
        /// A4 width of 595 points becomes 595 / 72 * 300 ≈ 2479 pixels.
        /// </summary>
        private const int _iPdfImgResolution = 300;
        private const int _iHxSignFlag = 4;
        /// <summary>
        /// Count of temporary PDFs in the undo ring, so the names run pdftmp0.pdf to pdftmp2.pdf
        /// and at most this many recent versions survive.
        /// </summary>
        private const int _iTmpFileNum = 3;

        private string _strFileName = "";
        private string _strgsFileName = "";
        private _UsingPdfLib _iUsingPdfLib;
        private int _iCurPdfPageNo;
        private int _iCurPdfTotalPage;
        private int _iPdfWidth;
        private int _iPdfHeight;
        private int _iQRWidth;
        private int _iQRHeight;
        private int ienComVerSig;
        private string m_strUserMac;
        /// <summary>
        /// Page size in points; GetCurScaleRatio converts it to pixels, and while it is zero the
        /// ratio is the box size divided by 0.5.
        /// </summary>
        private float _fPageWidth=0f;
        private float _fPageHeight = 0f;
        private bool _bSigning = false;
        /// <summary>
        /// SignInfo entries of the open file; FileHashCodeB64, GetSignInfobyName and
        /// RemoveSignFromSLByName all walk this list in order.
        /// </summary>
        private ArrayList _alSignList = new ArrayList();
        private ArrayList _alSignedList = new ArrayList();
        string _strTmpImgFile;
        string _strTmpPdfFile;
        string _strHxSignBase64String = "";
        iTextSharp.text.Rectangle _rectSignArea;
        System.Drawing.Rectangle _rectImgSignArea;
        #endregion

        X509Certificate2 CertBySelect;                 //调用接口选取的证书

        #region 变量增加

        #region QFUsing
        private string m_strSealId = "";
        private string m_strSealName = "";
        private string m_strSignId = "";

        private HxSignSeal.ESeal m_eseal;
        private byte[] m_btSignData;
        #endregion

        private string ImagePath = "";
        private string theInstallPath = "";
        private string UserInfoUrl = "";
	    private string ThumbnailUrl = "";
        #endregion

        #region 重写预定义窗口消息
        private const int WM_USER = 0X400;
        #endregion

        #region 类型定义
        /// <summary>
        /// Starts as SEAL, the same type FileHashCodeB64 looks for when it takes a file hash from
        /// the sign list.
        /// </summary>
        private MainForm.SealSignType m_enSealSignType = MainForm.SealSignType.SEAL;
        private MainForm.SealShowFlag m_enSealShowFlag = MainForm.SealShowFlag.SEAL_FAKE;
        private MainForm.SealType m_enumSealType;
        #endregion

        #region 签名数据结构

        List<SignInfo> _ltMPPreList = new List<SignInfo>();     //签名预览用数据
        string _strMPSTmpFile = Application.StartupPath + "\\mptmppdf.pdf";
        int _iMPSStartPageNo = 1;               //签名开始页码
        int _iMPSEndPageNo = 1;                 //签名终止页码
        SignInfo _CurSignInfo = null;       //当前正使用的标签信息
        string _strCurMPSName = "";


        #endregion
        #region 暂存文件相关变量
        /// <summary>
        /// Index of the undo step in use; its value modulo _iTmpFileNum picks the temporary file.
        /// </summary>
        int _iCurUseFileNo = 0;                     //当前使用文件下标
        /// <summary>
        /// Index that was last saved; SetFileSaveBtnState enables Save only while this differs from
        /// the index in use.
        /// </summary>
        int _iSavedFileNo = 0;                      //已经保存的文件下标
        /// <summary>
        /// Highest step written; GetNextUseFileName resets it to the new step, which ends any redo
        /// range.
        /// </summary>
        int _iMaxUseFileNo = 0;                     //已经使用的最大文件下标
        #endregion

        #region 打印相关变量
        PrintAction  printAction;
        #endregion

        #region 解决是否保存问题相关变量
        /// <summary>
        /// Set by RemoveSignFromSLByName only when it actually removes an entry.
        /// </summary>
        bool bUserDelSeal = false;
        #endregion

        #region 移动信封用的参数
        /// <summary>
        /// Null stands for a file opened without a password.
        /// </summary>
        private byte[] _PdfPassword = null;     //解决带密码PDF文件问题
        bool m_bExistNonHxSeal = false;          //PDF文件中是否存在非本系统印章
        #endregion

        private ProgressForm _ProgressForm = null;
        private bool m_isFree = false;
        private List<string> m_specSealList = new List<string>();
        private MainForm.seals dseals = new MainForm.seals();

        #region 界面控件
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuMainStrip;
        private ToolStripMenuItem tsmiFile;
        private ToolStripMenuItem tsmiOpenFile;
        private ToolStripMenuItem tsmiCloseFile;
        private ToolStripMenuItem tsmiExitProgram;
        private ToolStripSeparator toolStripSeparator1;
        private OpenFileDialog openFileDialog;
        private ToolStripMenuItem tsmiMainSign;
        private ToolStripMenuItem tsmiSign;
        private ToolStripMenuItem tsmiVerify;
        private ContextMenuStrip cttmsBrowser;
        private QAlbum.ScalablePictureBox pbPdfPageImg;
        private ToolStrip toolStripPdfFileTool;
        private ToolStripButton tsbOpenFile;
        private ToolStripButton tsbCloseFile;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton tsbMoveToFirstPage;
        private ToolStripButton tsbMoveToPrevPage;
        private ToolStripButton tsbMoveToNextPage;
        private ToolStripButton tsbMoveToLastPage;
        private ToolStripTextBox tstbMovePageNo;
        private ToolStripLabel tslbTotalPage;
        private ToolStripButton tsbMoveToSpecPage;
        private ToolStripButton tsbRefreshPage;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripDropDownButton tsddbScaleButton;
        private ToolStripLabel toolStripLabel1;
        private ToolStripMenuItem testToolStripMenuItem;
        private ToolStripMenuItem removeSignToolStripMenuItem;
        private ToolStripMenuItem exportTextToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton tsbSign;
        private ToolStripButton tsbVerify;
        private ToolStripMenuItem cttmstsmiVerify;
        private ToolStripMenuItem cttmstmsiDel;
        private ToolStripMenuItem cttmstsmiProps;
        private ToolStripButton tsbSaveFile;
        private ToolStripButton tsbUndo;
        private ToolStripButton tsbRedo;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem tsmiFileSave;
        private ToolStripMenuItem tsmiFileSaveAs;
        private SaveFileDialog saveFileDialog;
        private ToolStripMenuItem tsmiTools;
        private ToolStripMenuItem tsmiSysConfig;
        private ToolStripButton tsbBatchSign;
        private ToolStripMenuItem tsmiBatchSign;
        private ToolStripMenuItem tsmiVerionInfo;
        private ToolStripMenuItem tsmiOpenManual;
        private ToolStripMenuItem tsmiAutoSize;
        private ToolStripMenuItem tsmiPrint;
        private ToolStripMenuItem tsmisubPrint;
        private ToolStripMenuItem tsmisubPrintSet;
        private ToolStripMenuItem tsmisubPrintPageSet;
        private ToolStripMenuItem tsmiSubPrintPreview;
        private ToolStripMenuItem tsmiTestSubAddImage;
        private ToolStripMenuItem tsmicmAddQRCode;
        private ToolStripMenuItem cttmsAddQFSeal;
        private PageSetupDialog pageSetupDialog;
        private PrintDialog printDialog;
        private PrintDocument printDocument;
        private PrintPreviewDialog printPreviewDialog;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton tsbtnPrint;
        private System.Windows.Forms.Timer timerConvertAll;
        private ToolStripMenuItem tsmiMultiPageSign;
        private ContextMenuStrip cttmsMPMenu;
        private ToolStripMenuItem tsmiMPDel;
        private ToolStripMenuItem tsmiMPMove;
        private ToolStripMenuItem tsmiMPSave;
        private ToolStripMenuItem tsmiMPDelAll;
        private ToolStripMenuItem tsmiAccountManager;
        private ToolStripMenuItem tsmiAccountWebManager;
        private ToolStripMenuItem tsmiCancelAutoLogin;
        private ToolStripMenuItem tsmiExitLogin;
        private ToolStripMenuItem tsmiDelUserInfo;
        private ToolStripMenuItem tsmiProxySetting;
        private System.Windows.Forms.Timer timerMsgProcess;
        private ToolStripMenuItem tsmiUpdateOnline;
        private Panel plPdfPageDisplay;
        private Panel plStartPage;
        private ListView lvRecentlyFiles;
        private ImageList ilRecentFiles;
        private System.Windows.Forms.Label lbStartPageTip;
        private LinkLabel lklOpenFile;
        private LinkLabel lklClearRecentFiles;
        private ContextMenuStrip cttmsRecentFiles;
        private ToolStripMenuItem tsmiRemoveThisRecentFile;
        private ToolStripMenuItem tsmiTSASetting;
        private ToolStripMenuItem tsmiDelAllSeal;
        private ToolStripMenuItem tsmChangeGetCert;
        private Button selectCert;
        private ToolStripMenuItem EnComVerSig;
        #endregion

        /// <summary>
        /// InitializeComponent has to run before initFormVariables, because that method reads and
        /// changes controls it creates, such as pbPdfPageImg, tsmiPrint and the menu items. The
        /// arguments are only stored here, and start and end times go to the log.
        /// </summary>
        public MainForm(string[] args)
        {
            Program.WriteLogFile("start:" + DateTime.Now.ToString(), Program.LogLevel.SimpleLog);
            InitializeComponent();
            m_saArgs = args;
            initFormVariables();
            Program.WriteLogFile("end:" + DateTime.Now.ToString(), Program.LogLevel.SimpleLog);
        }

        #region 私有方法
        private void initFormVariables()
        {
            // A missing appSettings key gives null, and Convert.ToInt32 turns null into 0, so an
            // absent RenderPdfLib or size key yields 0 rather than an exception.
            _iUsingPdfLib = (_UsingPdfLib)Convert.ToInt32(ConfigurationManager.AppSettings["RenderPdfLib"]);
            _iCurPdfPageNo = 1;
            _iCurPdfTotalPage = 0;
            _iPdfWidth = Convert.ToInt32(ConfigurationManager.AppSettings["StamperWidth"]);
            _iPdfHeight = Convert.ToInt32(ConfigurationManager.AppSettings["StamperHeight"]);
            _iQRWidth = Convert.ToInt32(ConfigurationManager.AppSettings["QRWidth"]);
            _iQRHeight = Convert.ToInt32(ConfigurationManager.AppSettings["QRHeight"]);
            // Fixed names under the startup folder; _strTmpPdfFile is only a prefix, to which the
            // ring index and ".pdf" are added.
            _strTmpImgFile = Application.StartupPath + "\\pdfpage.png";
            _strTmpPdfFile = Application.StartupPath + "\\pdftmp";
            _bSigning = false;

            // Zero-size rectangles mean no signing area has been chosen yet.
            _rectSignArea = new iTextSharp.text.Rectangle(0f, 0f, 0f, 0f);
            _rectImgSignArea = new System.Drawing.Rectangle(0, 0, 0, 0);
            printAction = PrintAction.PrintToFile;

            m_strSealName = "";
            // Clicks and moves are taken from the inner PictureBox, while the wheel is taken from
            // the scalable outer control.
            pbPdfPageImg.ToolStripMenuItemClickedEvent = ScaleDropDownMenuClicked;
            // 增加缩放变换
            pbPdfPageImg.PictureBox.MouseClick += new MouseEventHandler(pbPdfPageImgBox_MouseClick);
            pbPdfPageImg.PictureBox.MouseMove  +=new MouseEventHandler(pbPdfPageImgBox_MouseMove);
            pbPdfPageImg.MouseWheel+=new MouseEventHandler(PdfPageImg_MouseWheel);

            SealService = new CSealService(ConfigurationManager.AppSettings["SealSvr"]);
            m_strPrintDir = Environment.GetEnvironmentVariable("TEMP") + "\\print";
            Text = _strSoftName;
            tsmiPrint.Enabled = false;
            authInfoInputDlg = new AuthInfoInputDlg();
            // Unlike the Convert.ToInt32 reads above, int.Parse throws on a missing or non-numeric
            // PrintLib, and this ends construction; the value 2 hides print preview.
            int iPrintLib = int.Parse(ConfigurationManager.AppSettings["PrintLib"]);
            if (iPrintLib == 2)
            {
                tsmiSubPrintPreview.Visible = false;//adobe打印无预览
            }
        

             // Zero margins, so printing starts at the paper edge.
             pageSetupDialog.PageSettings.Margins = new Margins(0, 0, 0, 0);
             // Fires every 3000 ms once started, because AutoReset is true; it is not started
             // here. With no SynchronizingObject set, timer_Elapsed runs on a thread-pool thread,
             // not on the UI thread.
             m_systimer = new System.Timers.Timer(3000);
             m_systimer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
             m_systimer.AutoReset = true;

             // The comparison maps anything except "1", a missing key included, to "0", so this
             // Parse and the two like it below cannot throw.
             int iMpsFlag = int.Parse(ConfigurationManager.AppSettings["mpsflag"] == "1" ? "1" : "0");//多页批量签章
             if (iMpsFlag == 1)
             {
                 tsmiMultiPageSign.Visible = true;
             }
             else
             {
                 tsmiMultiPageSign.Visible = false;
             }

             int iLoginFlag = int.Parse(ConfigurationManager.AppSettings["llqy"] == "1" ? "1" : "0");//浏览器登录权益
             if (iLoginFlag == 1)
             {
                 tsmiAccountManager.Visible = true;
             }
             else
             {
                 tsmiAccountManager.Visible = false;
             }
             // SealAuthType "1" hides the TSA item; otherwise, while PROHIBIT_SENIOR is true as
             // initialized, the TSA, QR-code and QF-seal items are hidden too, so with that value
             // the TSA item ends up hidden either way.
             int iSealAuthType = int.Parse(ConfigurationManager.AppSettings["SealAuthType"] == "1" ? "1" : "0");//PDF签章是否采用TSA授权方式
             if (iSealAuthType == 1)
             {
                 tsmiTSASetting.Visible = false;
             }
             else
             {
                 if (PROHIBIT_SENIOR)
                 {
                     tsmiTSASetting.Visible = false;
                     tsmicmAddQRCode.Visible = false;
                     cttmsAddQFSeal.Visible = false;
                 }
             }

            // The value is read into a local here; the iEnComVerSig property then writes it to the
            // field, and the menu text is set to match the current state.
            int ienComVerSig = Convert.ToInt32(ConfigurationManager.AppSettings["EnComVerSig"]);
            if (ienComVerSig == 1)
            {
                EnComVerSig.Text = "关闭兼容验章";
                iEnComVerSig = 1;
            }
            else
            {
                iEnComVerSig = 0;
                EnComVerSig.Text = "开启兼容验章";
            }

            m_LLLoginForm = new LLLoginForm();

            // Only the handlers are attached here; nothing in this method connects or logs in.
            m_XmppCon = new agsXMPP.XmppClientConnection();
            m_XmppCon.OnMessage += new MessageHandler(xmppCon_OnMessage);
            m_XmppCon.OnLogin += new ObjectHandler(xmppCon_OnLogin);
            m_XmppCon.OnError += new ErrorHandler(xmppCon_OnError);
            m_XmppCon.OnSaslStart += new agsXMPP.Sasl.SaslEventHandler(xmppCon_OnSaslStart);

            m_Recentfiles = new RecentFiles();

            // Cached rendering stays off unless USE_RENDER_CACHE is true, and it is initialized
            // false.
            mupdf = new Mupdf();
            mupdf.EnableCacheRender = false;
            if (USE_RENDER_CACHE) mupdf.StartRenderCache();

            m_ltPdfPages = new List<PdfPageInfo>();

        }

        /// <summary>
        /// The getter prefers the FileSHA1 of the first SEAL-type entry in _alSignList and writes
        /// it back to the stored value. If the list is empty, or has no SEAL entry, the last value
        /// set is returned unchanged. For example, entries [QR, SEAL(hash A), SEAL(hash B)] give A.
        /// </summary>
        private string FileHashCodeB64
        {
            set { m_strFileHashCodeB64 = value; }

            get
            {
                if (_alSignList.Count > 0)
                {
                    string strHash = m_strFileHashCodeB64;
                    foreach (SignInfo oInfo in _alSignList)
                    {
                        if (oInfo.SealSignType == SealSignType.SEAL)
                        {
                            strHash = oInfo.FileSHA1;
                            break;
                        }
                    }
                    m_strFileHashCodeB64 = strHash;
                    return strHash;
                }
                else
                {
                    return m_strFileHashCodeB64;
                }
            }
        }

        private string FileNameOnly
        {
            get
            {
                return Path.GetFileName(_strFileName);
            }

        }
        public int iEnComVerSig
        {
            get
            {
                return ienComVerSig;
            }
            set
            {
                ienComVerSig = value;
            }
        }
        /// <summary>
        /// The file name goes through the system default encoding, is converted to UTF-8 and then
        /// Base64-encoded. Where that default is an ANSI code page, characters it cannot hold are
        /// lost before the UTF-8 step.
        /// </summary>
        private string UTF8FileNameOnlyB64
        {
            get
            {
                byte[] ltSrc = System.Text.Encoding.Default.GetBytes(FileNameOnly);
                byte[] utf8Bytes = System.Text.Encoding.Convert(System.Text.Encoding.Default, System.Text.Encoding.UTF8, ltSrc);
                string strRet = Convert.ToBase64String(utf8Bytes);
                return strRet;
            }
        }
        private bool ExistNonHxSeal()
        {
            return m_bExistNonHxSeal;
        }

        /// <summary>
        /// Sends a GET request and returns the whole response body as a string. Exceptions from
        /// GetResponse, such as a WebException on a failed connection or an error status, go to the
        /// caller.
        /// </summary>
        private static string invokeQueueMethod(string p_url)
        {
            HttpWebRequest oWebReq = (HttpWebRequest)HttpWebRequest.Create(p_url);
            oWebReq.Method = "GET";
            HttpWebResponse oWebResponse = (HttpWebResponse)oWebReq.GetResponse();
            Stream oStream = oWebResponse.GetResponseStream();
            StreamReader sr = new StreamReader(oStream);
            String data = sr.ReadToEnd();
            sr.Close();
            return data;
        }
        /// <summary>
        /// Calls methods 1, 2 and 3 of the local service in that order, and parses only the third
        /// reply. Any exception from the calls, the trimming or the parse gives UNDEFINED_ERR.
        /// </summary>
        public static MainForm.HxPdfRetCode HxZcKeyTest()
        {
            Mutex mutex = new Mutex(false, "HXPDFSIGNLIB");
            try
            {
                string data = invokeQueueMethod("https://localhost:9819/?method=1"); 
                data = invokeQueueMethod("https://localhost:9819/?method=2&KeyType=1;3;8;9;10;12");
                data = invokeQueueMethod("https://localhost:9819/?method=3");
                // Removes one leading character and the last two characters around the JSON body;
                // a reply shorter than three characters throws and ends in the outer catch.
                data = data.Remove(0, 1);
                data = data.Remove(data.Length - 2, 2);
                String pattern = @"(.*\()(.*)(\).*)";
                String retvalue = System.Text.RegularExpressions.Regex.Replace(data, pattern, "$2");

                JObject parser = null;
                parser = JObject.Parse(data);
                try
                {
                    // An empty-string retvalue means no key. A numeric retvalue of 1 or more gives
                    // SUCCESS, so {"retvalue":2} succeeds and {"retvalue":0} gives
                    // USBKEY_NOT_EXISTS. A missing retvalue makes the int cast throw, which the
                    // inner catch turns into UNDEFINED_ERR.
                    String dd = (string)parser["retvalue"];
                    if (dd == "")
                    {
                        return HxPdfRetCode.USBKEY_NOT_EXISTS;
                    }
                    int STATUS = (int)parser["retvalue"];
                    if (STATUS >= 1)
                    {
                        return HxPdfRetCode.SUCCESS;
                    }
                    else
                    {
                        return HxPdfRetCode.USBKEY_NOT_EXISTS;
                    }
                }
                catch
                {
                    return HxPdfRetCode.UNDEFINED_ERR;
                }
            }
            catch
            {
                return HxPdfRetCode.UNDEFINED_ERR;
            }
        }

        /// <summary>
        /// Returns Application.StartupPath; the two log calls are its only other work.
        /// </summary>
        private string GetInstallPath()
        {
            Program.WriteLogFile("进入GetInstallPath", Program.LogLevel.MoreDetailLog);
            string strInstallPath = Application.StartupPath;
            Program.WriteLogFile("退出GetInstallPath", Program.LogLevel.MoreDetailLog);
            return strInstallPath;
        }

        /// <summary>
        /// Reads the file for the current step without moving the index, then refreshes the
        /// buttons; for example, index 4 gives pdftmp1.pdf because 4 % 3 = 1.
        /// </summary>
        private string GetCurUseFileName()
        {
            Program.WriteLogFile("进入函数GetCurUseFileName",Program.LogLevel.MoreDetailLog);
            string strPdfFileName = string.Format("{0}{1}.pdf",_strTmpPdfFile,_iCurUseFileNo%_iTmpFileNum);
            SetUndoRedoStatus();
            Program.WriteLogFile("退出函数GetCurUseFileName：返回值为：" + strPdfFileName, Program.LogLevel.MoreDetailLog);
            return strPdfFileName;
        }
        private void SetUndoRedoStatus()
        {
            Program.WriteLogFile("进入函数SetUndoRedoStatus:_iMaxUseFileNo=" + _iMaxUseFileNo.ToString() + ",_iCurUseFileNo" + _iCurUseFileNo.ToString(),Program.LogLevel.MoreDetailLog);
            // Redo is offered whenever a later step has been recorded than the one in use;
            // _iMaxUseFileNo is set by GetNextUseFileName, so a new edit after undo ends the range.
            if (_iMaxUseFileNo > _iCurUseFileNo)
                tsbRedo.Enabled = true;
            else
                tsbRedo.Enabled = false;

            // Undo is allowed only while the previous step's file has not been reused. The ring
            // keeps steps _iMaxUseFileNo-2 to _iMaxUseFileNo, so with max 5, current 5 or 4 can
            // undo. Current 3 cannot, because step 2 shared pdftmp2.pdf with step 5 and was
            // overwritten.
            if (_iCurUseFileNo > 0 && _iMaxUseFileNo - _iCurUseFileNo < _iTmpFileNum - 1)
            {
                tsbUndo.Enabled = true;
            }
            else
            {
                tsbUndo.Enabled = false;
            }
            SetFileSaveBtnState();
        }

        /// <summary>
        /// 获得本机物理地址
        /// </summary>
        /// <returns></returns>
        private string GetUserMac()
        {
            // strMac is replaced on every match, so the last IP-enabled adapter in enumeration
            // order wins, and the result is empty when none matches.
            Program.WriteLogFile("进入函数GetUserMac", Program.LogLevel.MoreDetailLog);
            string strMac = "";
           try
           {
           System.Management.ManagementClass manager = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
           System.Management.ManagementObjectCollection collection = manager.GetInstances();

            foreach (System.Management.ManagementObject obj in collection)
            {
                if ((bool)obj["IPEnabled"] == true)
                    strMac = obj["MacAddress"].ToString();
                // Each management object is disposed inside the loop once its properties have been
                // read.
                obj.Dispose();
            }
           }
           catch (NotImplementedException)
           {
            // Where WMI is missing (Mono), the adapters that are up give the address, written as WMI writes it.
            foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Here too the last matching adapter wins; only 6-byte addresses count, written as
                // uppercase hex pairs joined by colons.
                byte[] mac = ni.GetPhysicalAddress().GetAddressBytes();
                if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && mac.Length == 6)
                    strMac = BitConverter.ToString(mac).Replace('-', ':');
            }
           }
            Program.WriteLogFile("退出GetUserMac", Program.LogLevel.MoreDetailLog);
            return strMac;
        }
        /// <summary>
        /// Save is off while the step in use is the saved step, so undoing or redoing back to the
        /// saved step disables Save again.
        /// </summary>
        private void SetFileSaveBtnState()
        {
            Program.WriteLogFile("进入函数SetFileSaveBtnState:_iSavedFileNo=" + _iSavedFileNo.ToString() + ",_iCurUseFileNo" + _iCurUseFileNo.ToString(), Program.LogLevel.MoreDetailLog);
            if (_iSavedFileNo == _iCurUseFileNo)
            {
                tsbSaveFile.Enabled = false;
                tsmiFileSave.Enabled = false;
            }
            else
            {
                tsmiFileSave.Enabled = true;
                tsbSaveFile.Enabled = true;
            }
        }
        /// <summary>
        /// Moves the index back one before building the name, then refreshes the buttons; it relies
        /// on SetUndoRedoStatus having enabled Undo. For example, going from 5 to 4 gives
        /// pdftmp1.pdf.
        /// </summary>
        private string GetPrevUseFileName()
        {
            Program.WriteLogFile("进入函数GetPrevUseFileName", Program.LogLevel.MoreDetailLog);
            _iCurUseFileNo--;
            string strPdfFileName = string.Format("{0}{1}.pdf", _strTmpPdfFile, _iCurUseFileNo % _iTmpFileNum);
            SetUndoRedoStatus();
            Program.WriteLogFile("退出函数GetPrevUseFileName：返回值为：" + strPdfFileName, Program.LogLevel.MoreDetailLog);
            return strPdfFileName; 
        }
        /// <summary>
        /// Moves to a fresh step and makes it the highest, so Redo turns off. For example, after
        /// undoing from 4 to 2, the next edit gives current 3, max 3 and pdftmp0.pdf.
        /// </summary>
        private string GetNextUseFileName()
        {
            Program.WriteLogFile("进入函数GetNextUseFileName:_iMaxUseFileNo=" + _iMaxUseFileNo.ToString(), Program.LogLevel.MoreDetailLog);
            // A new edit is the last step: after an undo it ends the redo range, whose copies it
            // overwrites.
            _iCurUseFileNo++;
            _iMaxUseFileNo = _iCurUseFileNo;
            string strPdfFileName = string.Format("{0}{1}.pdf", _strTmpPdfFile, _iCurUseFileNo % _iTmpFileNum);
            SetUndoRedoStatus();
            Program.WriteLogFile("退出函数GetNextUseFileName：返回值为：" + strPdfFileName +",_iMaxUseFileNo="+_iMaxUseFileNo.ToString(), Program.LogLevel.MoreDetailLog);
            return strPdfFileName; 
        }
        /// <summary>
        /// Returns the first entry whose SignName matches; with duplicate names the later entries
        /// are never found, and null means no match.
        /// </summary>
        private SignInfo GetSignInfobyName(string p_strSignName)
        {
            Program.WriteLogFile("进入函数GetSignInfobyName", Program.LogLevel.MoreDetailLog);
            foreach (SignInfo oInfo in _alSignList)
            {
                if (oInfo.SignName == p_strSignName)
                {
                    Program.WriteLogFile("退出函数GetPrevUseFileName：返回值为：" + oInfo.ToString(), Program.LogLevel.MoreDetailLog);
                    return oInfo;
                }
            }
            Program.WriteLogFile("退出函数GetPrevUseFileName：返回值为：null", Program.LogLevel.MoreDetailLog);
            return null;
        }
        /// <summary>
        /// Returns 0 when no page image is shown. Otherwise it returns the smaller of the box's
        /// width and height ratios to the page size in pixels. For example, an A4 page of 595 x 842
        /// points is about 2479.7 x 3508.8 pixels with the added 0.5; a 1240 x 1754 box gives
        /// min(0.5001, 0.4999) ≈ 0.4999.
        /// </summary>
        private float GetCurScaleRatio()
        {
            if(pbPdfPageImg.PictureBox.Image==null)
            {
                return 0.0f;
            }
            float fScaleRatio = (float)Math.Min(pbPdfPageImg.PictureBox.Width / (_fPageWidth / _iPdfResolution * _iPdfImgResolution + 0.5), pbPdfPageImg.PictureBox.Height / (_fPageHeight / _iPdfResolution * _iPdfImgResolution + 0.5));
            return fScaleRatio;
        }
        /// <summary>
        /// Removes the first entry with that name and returns at once; going on with the foreach
        /// after changing the ArrayList would throw InvalidOperationException.
        /// </summary>
        private void RemoveSignFromSLByName(string p_strSignName)
        {
            Program.WriteLogFile("进入函数RemoveSignFromSLByName,参数：p_strSignName="+p_strSignName, Program.LogLevel.MoreDetailLog);
            foreach (SignInfo oInfo in _alSignList)
            {
                if (oInfo.SignName == p_strSignName)
                {
                    bUserDelSeal = true;
                    _alSignList.Remove(oInfo);
                    Program.WriteLogFile("退出函数RemoveSignFromSLByName,找到要删除的，已经删除", Program.LogLevel.MoreDetailLog);
                    return;
                }
            }
            Program.WriteLogFile("退出函数RemoveSignFromSLByName,没有找到要删除的", Program.LogLevel.MoreDetailLog);
        }
        #endregion

        #region 云证书

        /// <summary>
        /// Shows the authorization notice without blocking, centred on the screen, once the user's
        /// certificate information has been received.
        /// </summary>
        public static void CallBack(string str)
        {
            authorizeSuccess f = new authorizeSuccess();//获取用户证书信息后回调，弹出授权提示框
            f.StartPosition = FormStartPosition.CenterScreen;
            f.Show();
        }
        /// <summary>
        /// Static signing callback: it finds the window by its title and sends it MY_MSG_TEST.
        /// SendMessage does not return until that window has handled the message.
        /// </summary>
        public static void openResultSuccess(string str)//签章回调
        {
            
            IntPtr ID;
            try
            {
            ID = MainForm. FindWindow(null, "sendAuthorizeMsg");
             MainForm.SendMessage(ID, MainForm.MY_MSG_TEST, 0, 0);
            }
            catch (TypeLoadException)
            {
                // No user32 (Mono: DllNotFound or EntryPointNotFound): the open window of that title gets the message through its window target.
                foreach (Form f in Application.OpenForms)
                    if (f.Text == "sendAuthorizeMsg")
                        f.BeginInvoke((MethodInvoker)delegate { System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(f.Handle, MY_MSG_TEST, IntPtr.Zero, IntPtr.Zero); f.WindowTarget.OnMessage(ref m); });
            }
        }

        /// <summary>
        /// Shows the authorization notice as a modal dialog; if it raises MessageEvent, Tosign
        /// starts signing before ShowDialog returns.
        /// </summary>
        private void DisplayMessage()
        {
         
            authorizeSuccess f = new authorizeSuccess();
            f.StartPosition = FormStartPosition.CenterScreen;
            f.MessageEvent += new authorizeSuccess.MyDelegate(Tosign);
            
            f.ShowDialog();
        }

        /// <summary>
        /// Runs the same signing path as the sign menu item, passing tsmiSign as the sender.
        /// </summary>
        private void Tosign()
        {
            tsmiSign_Click_ok(tsmiSign, new EventArgs());
        }
        #endregion
    }
}

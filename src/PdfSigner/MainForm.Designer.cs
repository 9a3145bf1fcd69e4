using System;
using System.Windows.Forms;
using PdfSigner.Properties;
using System.Collections.Generic;
using Aspose.Cells;
using Aspose.Words;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using System.Data.SQLite;
using System.Drawing.Printing;
using Thread = System.Threading.Thread;
using System.Security.Cryptography;
using QAlbum;
using System.Drawing;
using agsXMPP;

namespace PdfSigner
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds the main window. Save, sign, print and page-navigation controls start disabled,
        /// and the start page is hidden over the page panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::PdfSigner.MainForm));
            this.menuMainStrip = new global::System.Windows.Forms.MenuStrip();
            this.tsmiFile = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenFile = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFileSave = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFileSaveAs = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCloseFile = new global::System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new global::System.Windows.Forms.ToolStripSeparator();
            this.tsmiExitProgram = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPrint = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmisubPrintSet = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmisubPrintPageSet = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSubPrintPreview = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmisubPrint = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMainSign = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSign = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiBatchSign = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiVerify = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMultiPageSign = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDelAllSeal = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTools = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTSASetting = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiProxySetting = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSysConfig = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUpdateOnline = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiVerionInfo = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAutoSize = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenManual = new global::System.Windows.Forms.ToolStripMenuItem();
            this.EnComVerSig = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAccountManager = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAccountWebManager = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCancelAutoLogin = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDelUserInfo = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExitLogin = new global::System.Windows.Forms.ToolStripMenuItem();
            this.testToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
            this.removeSignToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
            this.exportTextToolStripMenuItem = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiTestSubAddImage = new global::System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new global::System.Windows.Forms.OpenFileDialog();
            this.cttmsBrowser = new global::System.Windows.Forms.ContextMenuStrip(this.components);
            this.cttmstsmiVerify = new global::System.Windows.Forms.ToolStripMenuItem();
            this.cttmstmsiDel = new global::System.Windows.Forms.ToolStripMenuItem();
            this.cttmstsmiProps = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmicmAddQRCode = new global::System.Windows.Forms.ToolStripMenuItem();
            this.cttmsAddQFSeal = new global::System.Windows.Forms.ToolStripMenuItem();
            this.toolStripPdfFileTool = new global::System.Windows.Forms.ToolStrip();
            this.tsbOpenFile = new global::System.Windows.Forms.ToolStripButton();
            this.tsbSaveFile = new global::System.Windows.Forms.ToolStripButton();
            this.tsbCloseFile = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new global::System.Windows.Forms.ToolStripSeparator();
            this.tsbtnPrint = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new global::System.Windows.Forms.ToolStripSeparator();
            this.tsbUndo = new global::System.Windows.Forms.ToolStripButton();
            this.tsbRedo = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new global::System.Windows.Forms.ToolStripSeparator();
            this.tsbSign = new global::System.Windows.Forms.ToolStripButton();
            this.tsbVerify = new global::System.Windows.Forms.ToolStripButton();
            this.tsbBatchSign = new global::System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new global::System.Windows.Forms.ToolStripSeparator();
            this.tsbRefreshPage = new global::System.Windows.Forms.ToolStripButton();
            this.tsbMoveToFirstPage = new global::System.Windows.Forms.ToolStripButton();
            this.tsbMoveToPrevPage = new global::System.Windows.Forms.ToolStripButton();
            this.tsbMoveToNextPage = new global::System.Windows.Forms.ToolStripButton();
            this.tsbMoveToLastPage = new global::System.Windows.Forms.ToolStripButton();
            this.tsbMoveToSpecPage = new global::System.Windows.Forms.ToolStripButton();
            this.tstbMovePageNo = new global::System.Windows.Forms.ToolStripTextBox();
            this.tslbTotalPage = new global::System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new global::System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new global::System.Windows.Forms.ToolStripLabel();
            this.tsddbScaleButton = new global::System.Windows.Forms.ToolStripDropDownButton();
            this.pbPdfPageImg = new global::QAlbum.ScalablePictureBox();
            this.saveFileDialog = new global::System.Windows.Forms.SaveFileDialog();
            this.pageSetupDialog = new global::System.Windows.Forms.PageSetupDialog();
            this.printDocument = new global::System.Drawing.Printing.PrintDocument();
            this.printDialog = new global::System.Windows.Forms.PrintDialog();
            this.printPreviewDialog = new global::System.Windows.Forms.PrintPreviewDialog();
            this.timerConvertAll = new global::System.Windows.Forms.Timer(this.components);
            this.cttmsMPMenu = new global::System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiMPDel = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMPMove = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMPDelAll = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMPSave = new global::System.Windows.Forms.ToolStripMenuItem();
            this.timerMsgProcess = new global::System.Windows.Forms.Timer(this.components);
            this.plPdfPageDisplay = new global::System.Windows.Forms.Panel();
            this.plStartPage = new global::System.Windows.Forms.Panel();
            this.lklClearRecentFiles = new global::System.Windows.Forms.LinkLabel();
            this.lklOpenFile = new global::System.Windows.Forms.LinkLabel();
            this.lbStartPageTip = new global::System.Windows.Forms.Label();
            this.lvRecentlyFiles = new global::System.Windows.Forms.ListView();
            this.ilRecentFiles = new global::System.Windows.Forms.ImageList(this.components);
            this.cttmsRecentFiles = new global::System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiRemoveThisRecentFile = new global::System.Windows.Forms.ToolStripMenuItem();
            this.tsmChangeGetCert = new System.Windows.Forms.ToolStripMenuItem();
            this.selectCert = new System.Windows.Forms.Button();
            this.menuMainStrip.SuspendLayout();
            this.cttmsBrowser.SuspendLayout();
            this.toolStripPdfFileTool.SuspendLayout();

            this.cttmsMPMenu.SuspendLayout();
            this.plPdfPageDisplay.SuspendLayout();
            this.plStartPage.SuspendLayout();
            this.cttmsRecentFiles.SuspendLayout();
            base.SuspendLayout();


            this.menuMainStrip.BackColor = global::System.Drawing.SystemColors.Control;
            this.menuMainStrip.GripMargin = new global::System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuMainStrip.ImageScalingSize = new global::System.Drawing.Size(20, 20);
            this.menuMainStrip.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiFile,
                this.tsmiPrint,
                this.tsmiMainSign,
                this.tsmiTools,
                this.tsmiAccountManager,
                this.testToolStripMenuItem
            });
            this.menuMainStrip.Location = new global::System.Drawing.Point(0, 0);
            this.menuMainStrip.Name = "menuMainStrip";
            this.menuMainStrip.Size = new global::System.Drawing.Size(1008, 36);
            this.menuMainStrip.TabIndex = 0;
            this.menuMainStrip.Text = "menuStrip1";


            this.tsmiFile.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiOpenFile,
                this.tsmiFileSave,
                this.tsmiFileSaveAs,
                this.tsmiCloseFile,
                this.toolStripSeparator1,
                this.tsmiExitProgram
            });
            this.tsmiFile.Name = "tsmiFile";
            this.tsmiFile.Size = new global::System.Drawing.Size(62, 30);
            this.tsmiFile.Text = "文件";

            this.tsmiOpenFile.Name = "tsmiOpenFile";
            this.tsmiOpenFile.Size = new global::System.Drawing.Size(182, 34);
            this.tsmiOpenFile.Text = "打开文件";
            this.tsmiOpenFile.Click += new global::System.EventHandler(this.tsmiOpenFile_Click);

            this.tsmiFileSave.Enabled = false;
            this.tsmiFileSave.Name = "tsmiFileSave";
            this.tsmiFileSave.Size = new global::System.Drawing.Size(182, 34);
            this.tsmiFileSave.Text = "保存文件";
            this.tsmiFileSave.ToolTipText = "保存文件";
            this.tsmiFileSave.Click += new global::System.EventHandler(this.tsmiFileSave_Click);

            this.tsmiFileSaveAs.Enabled = false;
            this.tsmiFileSaveAs.Name = "tsmiFileSaveAs";
            this.tsmiFileSaveAs.Size = new global::System.Drawing.Size(182, 34);
            this.tsmiFileSaveAs.Text = "另存为...";
            this.tsmiFileSaveAs.ToolTipText = "另存为...";
            this.tsmiFileSaveAs.Click += new global::System.EventHandler(this.tsmiFileSaveAs_Click);

            this.tsmiCloseFile.Enabled = false;
            this.tsmiCloseFile.Name = "tsmiCloseFile";
            this.tsmiCloseFile.Size = new global::System.Drawing.Size(182, 34);
            this.tsmiCloseFile.Text = "关闭文件";
            this.tsmiCloseFile.Click += new global::System.EventHandler(this.tsmiCloseFile_Click);

            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new global::System.Drawing.Size(179, 6);

            this.tsmiExitProgram.Name = "tsmiExitProgram";
            this.tsmiExitProgram.Size = new global::System.Drawing.Size(182, 34);
            this.tsmiExitProgram.Text = "退出";
            this.tsmiExitProgram.Click += new global::System.EventHandler(this.tsmiExitProgram_Click);

  
            this.tsmiPrint.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmisubPrintSet,
                this.tsmisubPrintPageSet,
                this.tsmiSubPrintPreview,
                this.tsmisubPrint
            });
            this.tsmiPrint.Name = "tsmiPrint";
            this.tsmiPrint.Size = new global::System.Drawing.Size(62, 30);
            this.tsmiPrint.Text = "打印";


            this.tsmisubPrintSet.Name = "tsmisubPrintSet";
            this.tsmisubPrintSet.Size = new global::System.Drawing.Size(182, 34);
            this.tsmisubPrintSet.Text = "打印设置";
            this.tsmisubPrintSet.Visible = false;
            this.tsmisubPrintSet.Click += new global::System.EventHandler(this.tsmisubPrintSet_Click);

            this.tsmisubPrintPageSet.Name = "tsmisubPrintPageSet";
            this.tsmisubPrintPageSet.Size = new global::System.Drawing.Size(182, 34);
            this.tsmisubPrintPageSet.Text = "页面设置";
            this.tsmisubPrintPageSet.Click += new global::System.EventHandler(this.tsmisubPrintPageSet_Click);

            this.tsmiSubPrintPreview.Name = "tsmiSubPrintPreview";
            this.tsmiSubPrintPreview.Size = new global::System.Drawing.Size(182, 34);
            this.tsmiSubPrintPreview.Text = "打印预览";
            this.tsmiSubPrintPreview.Click += new global::System.EventHandler(this.tsmiSubPrintPreview_Click);

            this.tsmisubPrint.Name = "tsmisubPrint";
            this.tsmisubPrint.Size = new global::System.Drawing.Size(182, 34);
            this.tsmisubPrint.Text = "打印";
            this.tsmisubPrint.Click += new global::System.EventHandler(this.tsmisubPrint_Click);


            this.tsmiMainSign.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiSign,
                this.tsmiBatchSign,
                this.tsmiVerify,
                this.tsmiMultiPageSign,
                this.tsmiDelAllSeal
            });
            this.tsmiMainSign.Enabled = false;
            this.tsmiMainSign.Name = "tsmiMainSign";
            this.tsmiMainSign.Size = new global::System.Drawing.Size(62, 30);
            this.tsmiMainSign.Text = "签章";


            this.tsmiSign.Name = "tsmiSign";
            this.tsmiSign.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiSign.Text = "签章";
            this.tsmiSign.Click += new global::System.EventHandler(this.tsmiSign_Click);

            this.tsmiBatchSign.Name = "tsmiBatchSign";
            this.tsmiBatchSign.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiBatchSign.Text = "批量签章";
            this.tsmiBatchSign.Click += new global::System.EventHandler(this.tsmiBatchSign_Click);


            this.tsmiVerify.Name = "tsmiVerify";
            this.tsmiVerify.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiVerify.Text = "验证";
            this.tsmiVerify.Click += new global::System.EventHandler(this.tsmiVerify_Click);

            this.tsmiMultiPageSign.Name = "tsmiMultiPageSign";
            this.tsmiMultiPageSign.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiMultiPageSign.Text = "多页签章";
            this.tsmiMultiPageSign.Visible = false;
            this.tsmiMultiPageSign.Click += new global::System.EventHandler(this.tsmiMultiPageSign_Click);

            this.tsmiDelAllSeal.Name = "tsmiDelAllSeal";
            this.tsmiDelAllSeal.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiDelAllSeal.Text = "删除全部签章";
            this.tsmiDelAllSeal.Click += new global::System.EventHandler(this.tsmiDelAllSeal_Click);

            this.tsmiTools.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiTSASetting,
                this.tsmiProxySetting,
                this.tsmiSysConfig,
                this.tsmiUpdateOnline,
                this.tsmiVerionInfo,
                this.tsmiAutoSize,
                this.tsmiOpenManual,
                this.EnComVerSig
            });
            this.tsmiTools.Name = "tsmiTools";
            this.tsmiTools.Size = new global::System.Drawing.Size(62, 30);
            this.tsmiTools.Text = "工具";

            this.tsmiTSASetting.Name = "tsmiTSASetting";
            this.tsmiTSASetting.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiTSASetting.Text = "时间戳服务设置";
            this.tsmiTSASetting.Click += new global::System.EventHandler(this.tsmiTSASetting_Click);

            this.tsmiProxySetting.Name = "tsmiProxySetting";
            this.tsmiProxySetting.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiProxySetting.Text = "代理设置";
            this.tsmiProxySetting.Visible = false;
            this.tsmiProxySetting.Click += new global::System.EventHandler(this.tsmiProxySetting_Click);

            this.tsmiSysConfig.Name = "tsmiSysConfig";
            this.tsmiSysConfig.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiSysConfig.Text = "系统设置";
            this.tsmiSysConfig.Visible = false;
            this.tsmiSysConfig.Click += new global::System.EventHandler(this.tsmiSysConfig_Click);

            this.tsmiUpdateOnline.Name = "tsmiUpdateOnline";
            this.tsmiUpdateOnline.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiUpdateOnline.Text = "在线升级";
            this.tsmiUpdateOnline.Click += new global::System.EventHandler(this.tsmiUpdateOnline_Click);

            this.tsmiVerionInfo.Name = "tsmiVerionInfo";
            this.tsmiVerionInfo.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiVerionInfo.Text = "版本信息";
            this.tsmiVerionInfo.Click += new global::System.EventHandler(this.tsmiVerionInfo_Click);

            this.tsmiAutoSize.Name = "tsmiAutoSize";
            this.tsmiAutoSize.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiAutoSize.Text = "自定义印章大小";
            this.tsmiAutoSize.Click += new global::System.EventHandler(this.tsmiAutoSize_Click);

            this.tsmiOpenManual.Name = "tsmiOpenManual";
            this.tsmiOpenManual.Size = new global::System.Drawing.Size(270, 34);
            this.tsmiOpenManual.Text = "操作手册";
            this.tsmiOpenManual.Click += new global::System.EventHandler(this.tsmiOpenManual_Click);

            this.EnComVerSig.Name = "EnComVerSig";
            this.EnComVerSig.Size = new global::System.Drawing.Size(270, 34);
            this.EnComVerSig.Text = "开启兼容验章";
            this.EnComVerSig.Click += new global::System.EventHandler(this.EnComVerSig_Click);


            this.tsmiAccountManager.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiAccountWebManager,
                this.tsmiCancelAutoLogin,
                this.tsmiDelUserInfo,
                this.tsmiExitLogin
            });
            this.tsmiAccountManager.Name = "tsmiAccountManager";
            this.tsmiAccountManager.Size = new global::System.Drawing.Size(98, 30);
            this.tsmiAccountManager.Text = "账号管理";

            this.tsmiAccountWebManager.Name = "tsmiAccountWebManager";
            this.tsmiAccountWebManager.Size = new global::System.Drawing.Size(254, 34);
            this.tsmiAccountWebManager.Text = "账号管理";
            this.tsmiAccountWebManager.Click += new global::System.EventHandler(this.tsmiAccountWebManager_Click);

            this.tsmiCancelAutoLogin.Name = "tsmiCancelAutoLogin";
            this.tsmiCancelAutoLogin.Size = new global::System.Drawing.Size(254, 34);
            this.tsmiCancelAutoLogin.Text = "取消自动登陆";
            this.tsmiCancelAutoLogin.Click += new global::System.EventHandler(this.tsmiCancelAutoLogin_Click);

            this.tsmiDelUserInfo.Name = "tsmiDelUserInfo";
            this.tsmiDelUserInfo.Size = new global::System.Drawing.Size(254, 34);
            this.tsmiDelUserInfo.Text = "删除用户密码记录";
            this.tsmiDelUserInfo.Click += new global::System.EventHandler(this.tsmiDelUserInfo_Click);

            this.tsmiExitLogin.Name = "tsmiExitLogin";
            this.tsmiExitLogin.Size = new global::System.Drawing.Size(254, 34);
            this.tsmiExitLogin.Text = "退出登录";
            this.tsmiExitLogin.Click += new global::System.EventHandler(this.tsmiExitLogin_Click);

            this.tsmChangeGetCert.Name = "tsmChangeGetCert";
            this.tsmChangeGetCert.Size = new global::System.Drawing.Size(160, 22);
            this.tsmChangeGetCert.Text = "切换签章方式";
            this.tsmChangeGetCert.Click += new global::System.EventHandler(this.tsmChangeGetCert_Click);

            this.testToolStripMenuItem.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.removeSignToolStripMenuItem,
                this.exportTextToolStripMenuItem,
                this.tsmiTestSubAddImage
            });
            this.testToolStripMenuItem.Name = "testToolStripMenuItem";
            this.testToolStripMenuItem.Size = new global::System.Drawing.Size(61, 30);
            this.testToolStripMenuItem.Text = "Test";
            this.testToolStripMenuItem.Visible = false;

            this.removeSignToolStripMenuItem.Name = "removeSignToolStripMenuItem";
            this.removeSignToolStripMenuItem.Size = new global::System.Drawing.Size(222, 34);
            this.removeSignToolStripMenuItem.Text = "Remove Sign";
            this.removeSignToolStripMenuItem.Click += new global::System.EventHandler(this.removeSignToolStripMenuItem_Click);

            this.exportTextToolStripMenuItem.Name = "exportTextToolStripMenuItem";
            this.exportTextToolStripMenuItem.Size = new global::System.Drawing.Size(222, 34);
            this.exportTextToolStripMenuItem.Text = "Export Text";
            this.exportTextToolStripMenuItem.Click += new global::System.EventHandler(this.exportTextToolStripMenuItem_Click);

            this.tsmiTestSubAddImage.Name = "tsmiTestSubAddImage";
            this.tsmiTestSubAddImage.Size = new global::System.Drawing.Size(222, 34);
            this.tsmiTestSubAddImage.Text = "AddImage";
            this.tsmiTestSubAddImage.Click += new global::System.EventHandler(this.tsmiTestSubAddImage_Click);


            this.openFileDialog.DefaultExt = "pdf";
            this.openFileDialog.Filter = "可签章文件(*.pdf;*.doc;*.docx;*.xls;*.xlsx)|*.pdf;*.doc;*.docx;*.xls;*.xlsx|PDF文件|*.pdf|word文件|*.doc;*.docx|Excel文件|*.xls;*.xlsx|图片文件|*.tif;*.png;*.bmp;*.jpg";

            this.cttmsBrowser.ImageScalingSize = new global::System.Drawing.Size(20, 20);
            this.cttmsBrowser.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.cttmstsmiVerify,
                this.cttmstmsiDel,
                this.cttmstsmiProps,
                this.tsmicmAddQRCode,
                this.cttmsAddQFSeal
            });
            this.cttmsBrowser.Name = "cttmsBrowser";
            this.cttmsBrowser.Size = new global::System.Drawing.Size(171, 154);

            this.cttmstsmiVerify.Name = "cttmstsmiVerify";
            this.cttmstsmiVerify.Size = new global::System.Drawing.Size(170, 30);
            this.cttmstsmiVerify.Text = "验证";
            this.cttmstsmiVerify.Click += new global::System.EventHandler(this.cttmstsmiVerify_Click);

            this.cttmstmsiDel.Name = "cttmstmsiDel";
            this.cttmstmsiDel.Size = new global::System.Drawing.Size(170, 30);
            this.cttmstmsiDel.Text = "删除";
            this.cttmstmsiDel.Click += new global::System.EventHandler(this.cttmstmsiDel_Click);

            this.cttmstsmiProps.Name = "cttmstsmiProps";
            this.cttmstsmiProps.Size = new global::System.Drawing.Size(170, 30);
            this.cttmstsmiProps.Text = "属性";
            this.cttmstsmiProps.Click += new global::System.EventHandler(this.cttmstsmiProps_Click);

            this.tsmicmAddQRCode.Name = "tsmicmAddQRCode";
            this.tsmicmAddQRCode.Size = new global::System.Drawing.Size(170, 30);
            this.tsmicmAddQRCode.Text = "添加二维码";
            this.tsmicmAddQRCode.Click += new global::System.EventHandler(this.tsmicmAddQRCode_Click);

            this.cttmsAddQFSeal.Name = "cttmsAddQFSeal";
            this.cttmsAddQFSeal.Size = new global::System.Drawing.Size(170, 30);
            this.cttmsAddQFSeal.Text = "添加骑缝章";
            this.cttmsAddQFSeal.Click += new global::System.EventHandler(this.cttmsAddQFSeal_Click);


            this.toolStripPdfFileTool.ImageScalingSize = new global::System.Drawing.Size(20, 20);
            this.toolStripPdfFileTool.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsbOpenFile,
                this.tsbSaveFile,
                this.tsbCloseFile,
                this.toolStripSeparator6,
                this.tsbtnPrint,
                this.toolStripSeparator2,
                this.tsbUndo,
                this.tsbRedo,
                this.toolStripSeparator5,
                this.tsbSign,
                this.tsbVerify,
                this.tsbBatchSign,
                this.toolStripSeparator4,
                this.tsbRefreshPage,
                this.tsbMoveToFirstPage,
                this.tsbMoveToPrevPage,
                this.tsbMoveToNextPage,
                this.tsbMoveToLastPage,
                this.tsbMoveToSpecPage,
                this.tstbMovePageNo,
                this.tslbTotalPage,
                this.toolStripSeparator3,
                this.toolStripLabel1,
                this.tsddbScaleButton
            });
            this.toolStripPdfFileTool.Location = new global::System.Drawing.Point(0, 36);
            this.toolStripPdfFileTool.Name = "toolStripPdfFileTool";
            this.toolStripPdfFileTool.Padding = new global::System.Windows.Forms.Padding(0, 0, 3, 0);
            this.toolStripPdfFileTool.Size = new global::System.Drawing.Size(1008, 38);
            this.toolStripPdfFileTool.TabIndex = 2;
            this.toolStripPdfFileTool.Text = "toolStrip1";


            this.tsbOpenFile.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbOpenFile.Image = global::PdfSigner.Properties.Resources.folder_open_16x16;
            this.tsbOpenFile.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbOpenFile.Name = "tsbOpenFile";
            this.tsbOpenFile.Size = new global::System.Drawing.Size(34, 33);
            this.tsbOpenFile.Text = "打开文件";
            this.tsbOpenFile.ToolTipText = "打开文件";
            this.tsbOpenFile.Click += new global::System.EventHandler(this.tsbOpenFile_Click);


            this.tsbSaveFile.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSaveFile.Enabled = false;
            this.tsbSaveFile.Image = global::PdfSigner.Properties.Resources.save_16x16;
            this.tsbSaveFile.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbSaveFile.Name = "tsbSaveFile";
            this.tsbSaveFile.Size = new global::System.Drawing.Size(34, 33);
            this.tsbSaveFile.Text = "保存";
            this.tsbSaveFile.Click += new global::System.EventHandler(this.tsbSaveFile_Click);

            this.tsbCloseFile.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCloseFile.Enabled = false;
            this.tsbCloseFile.Image = global::PdfSigner.Properties.Resources.folder_closed_16x16;
            this.tsbCloseFile.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbCloseFile.Name = "tsbCloseFile";
            this.tsbCloseFile.Size = new global::System.Drawing.Size(34, 33);
            this.tsbCloseFile.Text = "关闭文件";
            this.tsbCloseFile.Click += new global::System.EventHandler(this.tsbCloseFile_Click);

            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new global::System.Drawing.Size(6, 38);

            this.tsbtnPrint.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnPrint.Enabled = false;
            this.tsbtnPrint.Image = global::PdfSigner.Properties.Resources.printer;
            this.tsbtnPrint.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbtnPrint.Name = "tsbtnPrint";
            this.tsbtnPrint.Size = new global::System.Drawing.Size(34, 33);
            this.tsbtnPrint.Text = "打印";
            this.tsbtnPrint.Click += new global::System.EventHandler(this.tsbtnPrint_Click);

            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new global::System.Drawing.Size(6, 38);

            this.tsbUndo.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbUndo.Enabled = false;
            this.tsbUndo.Image = global::PdfSigner.Properties.Resources.undo1_16x16;
            this.tsbUndo.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbUndo.Name = "tsbUndo";
            this.tsbUndo.Size = new global::System.Drawing.Size(34, 33);
            this.tsbUndo.Text = "撤销";
            this.tsbUndo.Click += new global::System.EventHandler(this.tsbUndo_Click);


            this.tsbRedo.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRedo.Enabled = false;
            this.tsbRedo.Image = global::PdfSigner.Properties.Resources.redo1_16x16;
            this.tsbRedo.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbRedo.Name = "tsbRedo";
            this.tsbRedo.Size = new global::System.Drawing.Size(34, 33);
            this.tsbRedo.Text = "重做";
            this.tsbRedo.Click += new global::System.EventHandler(this.tsbRedo_Click);

            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new global::System.Drawing.Size(6, 38);


            this.tsbSign.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSign.Enabled = false;
            this.tsbSign.Image = global::PdfSigner.Properties.Resources.innerstamper;
            this.tsbSign.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbSign.Name = "tsbSign";
            this.tsbSign.Size = new global::System.Drawing.Size(34, 33);
            this.tsbSign.Text = "签章";
            this.tsbSign.Click += new global::System.EventHandler(this.tsbSign_Click);

            this.tsbVerify.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbVerify.Enabled = false;
            this.tsbVerify.Image = global::PdfSigner.Properties.Resources.verify;
            this.tsbVerify.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbVerify.Name = "tsbVerify";
            this.tsbVerify.Size = new global::System.Drawing.Size(34, 33);
            this.tsbVerify.Text = "验证";
            this.tsbVerify.Click += new global::System.EventHandler(this.tsbVerify_Click);

            this.tsbBatchSign.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbBatchSign.Enabled = false;
            this.tsbBatchSign.Image = (global::System.Drawing.Image)resources.GetObject("tsbBatchSign.Image");
            this.tsbBatchSign.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbBatchSign.Name = "tsbBatchSign";
            this.tsbBatchSign.Size = new global::System.Drawing.Size(34, 33);
            this.tsbBatchSign.Text = "批量签章";
            this.tsbBatchSign.Click += new global::System.EventHandler(this.tsbBatchSign_Click);

            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new global::System.Drawing.Size(6, 38);

            this.tsbRefreshPage.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRefreshPage.Enabled = false;
            this.tsbRefreshPage.Image = global::PdfSigner.Properties.Resources.refresh_16x16;
            this.tsbRefreshPage.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbRefreshPage.Name = "tsbRefreshPage";
            this.tsbRefreshPage.Size = new global::System.Drawing.Size(34, 33);
            this.tsbRefreshPage.Text = "刷新当前页";
            this.tsbRefreshPage.Click += new global::System.EventHandler(this.tsbRefreshPage_Click);

            this.tsbMoveToFirstPage.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveToFirstPage.Enabled = false;
            this.tsbMoveToFirstPage.Image = global::PdfSigner.Properties.Resources.first_16x16;
            this.tsbMoveToFirstPage.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbMoveToFirstPage.Name = "tsbMoveToFirstPage";
            this.tsbMoveToFirstPage.Size = new global::System.Drawing.Size(34, 33);
            this.tsbMoveToFirstPage.Text = "回到首页";
            this.tsbMoveToFirstPage.Click += new global::System.EventHandler(this.tsbMoveToFirstPage_Click);

            this.tsbMoveToPrevPage.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveToPrevPage.Enabled = false;
            this.tsbMoveToPrevPage.Image = global::PdfSigner.Properties.Resources.up_16x16;
            this.tsbMoveToPrevPage.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbMoveToPrevPage.Name = "tsbMoveToPrevPage";
            this.tsbMoveToPrevPage.Size = new global::System.Drawing.Size(34, 33);
            this.tsbMoveToPrevPage.Text = "前一页";
            this.tsbMoveToPrevPage.Click += new global::System.EventHandler(this.tsbMoveToPrevPage_Click);

            this.tsbMoveToNextPage.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveToNextPage.Enabled = false;
            this.tsbMoveToNextPage.Image = global::PdfSigner.Properties.Resources.down_16x16;
            this.tsbMoveToNextPage.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbMoveToNextPage.Name = "tsbMoveToNextPage";
            this.tsbMoveToNextPage.Size = new global::System.Drawing.Size(34, 33);
            this.tsbMoveToNextPage.Text = "后一页";
            this.tsbMoveToNextPage.Click += new global::System.EventHandler(this.tsbMoveToNextPage_Click);

            this.tsbMoveToLastPage.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveToLastPage.Enabled = false;
            this.tsbMoveToLastPage.Image = global::PdfSigner.Properties.Resources.last_16x16;
            this.tsbMoveToLastPage.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbMoveToLastPage.Name = "tsbMoveToLastPage";
            this.tsbMoveToLastPage.Size = new global::System.Drawing.Size(34, 33);
            this.tsbMoveToLastPage.Text = "到最后一页";
            this.tsbMoveToLastPage.Click += new global::System.EventHandler(this.tsbMoveToLastPage_Click);

            this.tsbMoveToSpecPage.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbMoveToSpecPage.Enabled = false;
            this.tsbMoveToSpecPage.Image = global::PdfSigner.Properties.Resources.fast_forward_16x16;
            this.tsbMoveToSpecPage.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsbMoveToSpecPage.Name = "tsbMoveToSpecPage";
            this.tsbMoveToSpecPage.Size = new global::System.Drawing.Size(34, 33);
            this.tsbMoveToSpecPage.Text = "翻到指定页";
            this.tsbMoveToSpecPage.Click += new global::System.EventHandler(this.tsbMoveToSpecPage_Click);


            this.tstbMovePageNo.Enabled = false;
            this.tstbMovePageNo.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10.5f);
            this.tstbMovePageNo.Name = "tstbMovePageNo";
            this.tstbMovePageNo.Size = new global::System.Drawing.Size(43, 38);
            this.tstbMovePageNo.TextBox.MinimumSize = new global::System.Drawing.Size(43, 0);
            this.tstbMovePageNo.TextBoxTextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
            this.tstbMovePageNo.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(this.tstbMovePageNo_KeyPress);

            this.tslbTotalPage.Name = "tslbTotalPage";
            this.tslbTotalPage.Size = new global::System.Drawing.Size(87, 33);
            this.tslbTotalPage.Text = "/共###页";

            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new global::System.Drawing.Size(6, 38);


            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new global::System.Drawing.Size(46, 33);
            this.toolStripLabel1.Text = "缩放";

            this.tsddbScaleButton.DisplayStyle = global::System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsddbScaleButton.Image = (global::System.Drawing.Image)resources.GetObject("tsddbScaleButton.Image");
            this.tsddbScaleButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.tsddbScaleButton.Name = "tsddbScaleButton";
            this.tsddbScaleButton.Size = new global::System.Drawing.Size(77, 33);
            this.tsddbScaleButton.Text = "100%";

            this.pbPdfPageImg.AutoSize = true;
            this.pbPdfPageImg.CurrentScalePercent = 100;
            this.pbPdfPageImg.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.pbPdfPageImg.ImageSizeMode = global::System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbPdfPageImg.Location = new global::System.Drawing.Point(0, 0);
            this.pbPdfPageImg.Margin = new global::System.Windows.Forms.Padding(6, 4, 6, 4);
            this.pbPdfPageImg.Name = "pbPdfPageImg";
            this.pbPdfPageImg.Size = new global::System.Drawing.Size(1008, 324);
            this.pbPdfPageImg.TabIndex = 1;
            this.pbPdfPageImg.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.pbPdfPageImg_KeyDown);
            this.pbPdfPageImg.MouseClick += new global::System.Windows.Forms.MouseEventHandler(this.pbPdfPageImg_MouseClick);


            this.saveFileDialog.DefaultExt = "pdf";
            this.saveFileDialog.Filter = "pdf文件(*.pdf)|*.pdf";
            this.saveFileDialog.FileOk += new global::System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
            this.pageSetupDialog.Document = this.printDocument;
            this.printDocument.BeginPrint += new global::System.Drawing.Printing.PrintEventHandler(this.printDocument_BeginPrint);
            this.printDocument.EndPrint += new global::System.Drawing.Printing.PrintEventHandler(this.printDocument_EndPrint);
            this.printDocument.PrintPage += new global::System.Drawing.Printing.PrintPageEventHandler(this.printDocument_PrintPage);
            this.printDialog.UseEXDialog = true;
            this.printPreviewDialog.AutoScrollMargin = new global::System.Drawing.Size(0, 0);
            this.printPreviewDialog.AutoScrollMinSize = new global::System.Drawing.Size(0, 0);
            this.printPreviewDialog.ClientSize = new global::System.Drawing.Size(400, 300);
            this.printPreviewDialog.Enabled = true;
            this.printPreviewDialog.Icon = (global::System.Drawing.Icon)resources.GetObject("printPreviewDialog.Icon");
            this.printPreviewDialog.Name = "printPreviewDialog";
            this.printPreviewDialog.Visible = false;
            this.printPreviewDialog.FormClosed += new global::System.Windows.Forms.FormClosedEventHandler(this.printPreviewDialog_FormClosed);
            this.timerConvertAll.Tick += new global::System.EventHandler(this.timerConvertAll_Tick);


            this.cttmsMPMenu.ImageScalingSize = new global::System.Drawing.Size(20, 20);
            this.cttmsMPMenu.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiMPDel,
                this.tsmiMPMove,
                this.tsmiMPDelAll,
                this.tsmiMPSave
            });
            this.cttmsMPMenu.Name = "cttmsBrowser";
            this.cttmsMPMenu.Size = new global::System.Drawing.Size(153, 124);

            this.tsmiMPDel.Name = "tsmiMPDel";
            this.tsmiMPDel.Size = new global::System.Drawing.Size(152, 30);
            this.tsmiMPDel.Text = "删除";
            this.tsmiMPDel.Click += new global::System.EventHandler(this.tsmiMPDel_Click);

            this.tsmiMPMove.Name = "tsmiMPMove";
            this.tsmiMPMove.Size = new global::System.Drawing.Size(152, 30);
            this.tsmiMPMove.Text = "移动";
            this.tsmiMPMove.Click += new global::System.EventHandler(this.tsmiMPMove_Click);

            this.tsmiMPDelAll.Name = "tsmiMPDelAll";
            this.tsmiMPDelAll.Size = new global::System.Drawing.Size(152, 30);
            this.tsmiMPDelAll.Text = "全部删除";
            this.tsmiMPDelAll.Click += new global::System.EventHandler(this.tsmiMPDelAll_Click);

            this.tsmiMPSave.Name = "tsmiMPSave";
            this.tsmiMPSave.Size = new global::System.Drawing.Size(152, 30);
            this.tsmiMPSave.Text = "保存";
            this.tsmiMPSave.Click += new global::System.EventHandler(this.tsmiMPSave_Click);


            this.timerMsgProcess.Enabled = true;
            this.timerMsgProcess.Interval = 10000;
            this.timerMsgProcess.Tick += new global::System.EventHandler(this.timerMsgProcess_Tick);

            this.plPdfPageDisplay.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) | global::System.Windows.Forms.AnchorStyles.Left) | global::System.Windows.Forms.AnchorStyles.Right)));
            this.plPdfPageDisplay.Controls.Add(this.pbPdfPageImg);
            this.plPdfPageDisplay.Location = new global::System.Drawing.Point(0, 75);
            this.plPdfPageDisplay.Margin = new global::System.Windows.Forms.Padding(4, 4, 4, 4);
            this.plPdfPageDisplay.Name = "plPdfPageDisplay";
            this.plPdfPageDisplay.Size = new global::System.Drawing.Size(1008, 324);
            this.plPdfPageDisplay.TabIndex = 3;

            this.plStartPage.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) | global::System.Windows.Forms.AnchorStyles.Left) | global::System.Windows.Forms.AnchorStyles.Right)));
            this.plStartPage.BackColor = global::System.Drawing.SystemColors.ControlDark;
            this.plStartPage.Controls.Add(this.lklClearRecentFiles);
            this.plStartPage.Controls.Add(this.lklOpenFile);
            this.plStartPage.Controls.Add(this.lbStartPageTip);
            this.plStartPage.Controls.Add(this.lvRecentlyFiles);
            this.plStartPage.Location = new global::System.Drawing.Point(0, 75);
            this.plStartPage.Margin = new global::System.Windows.Forms.Padding(4, 4, 4, 4);
            this.plStartPage.Name = "plStartPage";
            this.plStartPage.Size = new global::System.Drawing.Size(1008, 324);
            this.plStartPage.TabIndex = 4;
            this.plStartPage.Visible = false;

            this.lklClearRecentFiles.Anchor = (global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right);
            this.lklClearRecentFiles.AutoSize = true;
            this.lklClearRecentFiles.Font = new global::System.Drawing.Font("宋体", 12f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 134);
            this.lklClearRecentFiles.ForeColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.lklClearRecentFiles.LinkColor = global::System.Drawing.Color.White;
            this.lklClearRecentFiles.Location = new global::System.Drawing.Point(723, 21);
            this.lklClearRecentFiles.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lklClearRecentFiles.Name = "lklClearRecentFiles";
            this.lklClearRecentFiles.Size = new global::System.Drawing.Size(260, 24);
            this.lklClearRecentFiles.TabIndex = 5;
            this.lklClearRecentFiles.TabStop = true;
            this.lklClearRecentFiles.Text = "清空最近打开文件列表";
            this.lklClearRecentFiles.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lklClearRecentFiles_LinkClicked);

            this.lklOpenFile.AutoSize = true;
            this.lklOpenFile.Font = new global::System.Drawing.Font("宋体", 12f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 134);
            this.lklOpenFile.ForeColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.lklOpenFile.LinkColor = global::System.Drawing.Color.White;
            this.lklOpenFile.Location = new global::System.Drawing.Point(314, 21);
            this.lklOpenFile.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lklOpenFile.Name = "lklOpenFile";
            this.lklOpenFile.Size = new global::System.Drawing.Size(160, 24);
            this.lklOpenFile.TabIndex = 4;
            this.lklOpenFile.TabStop = true;
            this.lklOpenFile.Text = "打开其他文件";
            this.lklOpenFile.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lklOpenFile_LinkClicked);


            this.lbStartPageTip.AutoSize = true;
            this.lbStartPageTip.Font = new global::System.Drawing.Font("宋体", 12f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 134);
            this.lbStartPageTip.ForeColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.lbStartPageTip.Location = new global::System.Drawing.Point(18, 18);
            this.lbStartPageTip.Margin = new global::System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbStartPageTip.Name = "lbStartPageTip";
            this.lbStartPageTip.Size = new global::System.Drawing.Size(210, 24);
            this.lbStartPageTip.TabIndex = 3;
            this.lbStartPageTip.Text = "最近打开文件列表";


            this.lvRecentlyFiles.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) | global::System.Windows.Forms.AnchorStyles.Left) | global::System.Windows.Forms.AnchorStyles.Right)));
            this.lvRecentlyFiles.BackColor = global::System.Drawing.SystemColors.ControlDark;
            this.lvRecentlyFiles.HideSelection = false;
            this.lvRecentlyFiles.LargeImageList = this.ilRecentFiles;
            this.lvRecentlyFiles.Location = new global::System.Drawing.Point(0, 57);
            this.lvRecentlyFiles.Margin = new global::System.Windows.Forms.Padding(4, 4, 4, 4);
            this.lvRecentlyFiles.MultiSelect = false;
            this.lvRecentlyFiles.Name = "lvRecentlyFiles";
            this.lvRecentlyFiles.Size = new global::System.Drawing.Size(1006, 265);
            this.lvRecentlyFiles.TabIndex = 2;
            this.lvRecentlyFiles.UseCompatibleStateImageBehavior = false;
            this.lvRecentlyFiles.MouseDoubleClick += new global::System.Windows.Forms.MouseEventHandler(this.lvRecentlyFiles_MouseDoubleClick);
            this.lvRecentlyFiles.MouseUp += new global::System.Windows.Forms.MouseEventHandler(this.lvRecentlyFiles_MouseUp);


            this.ilRecentFiles.ColorDepth = global::System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ilRecentFiles.ImageSize = new global::System.Drawing.Size(256, 256);
            this.ilRecentFiles.TransparentColor = global::System.Drawing.Color.Transparent;

            this.cttmsRecentFiles.ImageScalingSize = new global::System.Drawing.Size(20, 20);
            this.cttmsRecentFiles.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[]
            {
                this.tsmiRemoveThisRecentFile
            });
            this.cttmsRecentFiles.Name = "cttmsRecentFiles";
            this.cttmsRecentFiles.Size = new global::System.Drawing.Size(207, 34);

            this.tsmiRemoveThisRecentFile.Name = "tsmiRemoveThisRecentFile";
            this.tsmiRemoveThisRecentFile.Size = new global::System.Drawing.Size(206, 30);
            this.tsmiRemoveThisRecentFile.Text = "删除此打开记录";
            this.tsmiRemoveThisRecentFile.Click += new global::System.EventHandler(this.tsmiRemoveThisRecentFile_Click);


            this.selectCert.BackColor = System.Drawing.SystemColors.Control;
            this.selectCert.FlatAppearance.BorderSize = 0;
            this.selectCert.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.selectCert.Font = new System.Drawing.Font("Microsoft YaHei UI", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            this.selectCert.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.selectCert.Location = new System.Drawing.Point(418, 0);
            this.selectCert.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.selectCert.Name = "selectCert";
            this.selectCert.Size = new System.Drawing.Size(112, 38);
            this.selectCert.TabIndex = 5;
            this.selectCert.Text = "选择证书";
            this.selectCert.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.selectCert.UseVisualStyleBackColor = false;
            this.selectCert.Click += new System.EventHandler(this.selectCert_Click);

            base.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.BackColor = global::System.Drawing.SystemColors.ControlDark;
            base.ClientSize = new System.Drawing.Size(1008, 399);
            base.Controls.Add(this.selectCert);
            base.Controls.Add(this.plStartPage);
            base.Controls.Add(this.plPdfPageDisplay);
            base.Controls.Add(this.toolStripPdfFileTool);
            base.Controls.Add(this.menuMainStrip);
            base.Cursor = global::System.Windows.Forms.Cursors.Default;
            base.Icon = (global::System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.KeyPreview = true;
            base.MainMenuStrip = this.menuMainStrip;
            base.Margin = new global::System.Windows.Forms.Padding(4, 4, 4, 4);
            base.Name = "MainForm";
            base.Text = "示例电子签章系统 V2.3.23 -PDF签章";
            base.WindowState = global::System.Windows.Forms.FormWindowState.Maximized;
            base.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            base.Load += new global::System.EventHandler(this.MainForm_Load);
            base.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            base.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
            this.menuMainStrip.ResumeLayout(false);
            this.menuMainStrip.PerformLayout();
            this.cttmsBrowser.ResumeLayout(false);
            this.toolStripPdfFileTool.ResumeLayout(false);
            this.toolStripPdfFileTool.PerformLayout();

            this.cttmsMPMenu.ResumeLayout(false);
            this.plPdfPageDisplay.ResumeLayout(false);
            this.plPdfPageDisplay.PerformLayout();
            this.plStartPage.ResumeLayout(false);
            this.plStartPage.PerformLayout();
            this.cttmsRecentFiles.ResumeLayout(false);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }

}

/*
 * Lets the user build a list of PDF paths and choose an output folder, then signs the files one by
 * one on the UI thread. Each file is passed to the open MainForm through SignOneFile. A zero
 * result counts as success and any other result is logged. The form shows progress and a final
 * count of successes and failures.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 批量签章：选择多个PDF文件和输出目录，逐个签章，输出文件名为 原文件名_signed.pdf。
    /// 每个文件的签章由主窗口的签章代码完成(见 SignOneFile)。
    /// </summary>
    public partial class BatchSignSealForm : Form
    {
        private string strServiceAddr;

        /// <summary>
        /// 签章服务器地址(SealSvr)
        /// </summary>
        public string StrServiceAddr
        {
            get { return strServiceAddr; }
            set { strServiceAddr = value; }
        }

        public BatchSignSealForm()
        {
            InitializeComponent();
        }

        private void btnAddFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "PDF文件(*.pdf)|*.pdf";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() != DialogResult.OK)
                return;
            foreach (string f in dlg.FileNames)
            {
                // Duplicates are skipped by exact string comparison, so the same file written with
                // different spelling or case can still appear twice.
                if (!this.lbFiles.Items.Contains(f))
                    this.lbFiles.Items.Add(f);
            }
        }

        private void btnRemoveFile_Click(object sender, EventArgs e)
        {
            // Nothing happens when no item is selected, since SelectedIndex is then -1.
            if (this.lbFiles.SelectedIndex >= 0)
                this.lbFiles.Items.RemoveAt(this.lbFiles.SelectedIndex);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == DialogResult.OK)
                this.txtOutputDir.Text = dlg.SelectedPath;
        }

        private void btnSign_Click(object sender, EventArgs e)
        {
            if (this.lbFiles.Items.Count == 0)
            {
                MessageBox.Show("请添加需要签章的PDF文件", "提示");
                return;
            }
            string strOutputDir = this.txtOutputDir.Text.Trim();
            // The folder must already exist. This code does not create it.
            if (strOutputDir.Length == 0 || !Directory.Exists(strOutputDir))
            {
                MessageBox.Show("请选择签章后文件的输出目录", "提示");
                return;
            }

            // The button is disabled while the loop runs so it cannot start a second batch. The
            // bar's Maximum equals the item count, so each file moves the bar forward by one.
            this.btnSign.Enabled = false;
            this.pbProgress.Maximum = this.lbFiles.Items.Count;
            this.pbProgress.Value = 0;
            int iSuccess = 0;
            foreach (object item in this.lbFiles.Items)
            {
                string strInputFile = item.ToString();
                // The output name is the input's base name plus "_signed.pdf". For example,
                // report.pdf becomes report_signed.pdf in the chosen folder.
                string strOutputFile = Path.Combine(strOutputDir, Path.GetFileNameWithoutExtension(strInputFile) + "_signed.pdf");
                this.lbTipMsg.Text = "正在签章：" + Path.GetFileName(strInputFile);
                // The loop blocks the message pump, so Refresh forces the status label to repaint
                // before each file is signed.
                this.Refresh();
                if (SignOneFile(strInputFile, strOutputFile) == 0)
                    iSuccess++;
                else
                    Program.WriteLogFile("批量签章失败:" + strInputFile, Program.LogLevel.SimpleLog);
                this.pbProgress.Value++;
            }
            this.lbTipMsg.Text = string.Format("批量签章完成：成功 {0} 个，失败 {1} 个", iSuccess, this.lbFiles.Items.Count - iSuccess);
            this.btnSign.Enabled = true;
        }

        /// <summary>
        /// 对一个文件签章并输出，成功返回 0。
        /// 挂接点：签章由主窗口的 BatchSignOneFile(签章服务器地址, 输入文件, 输出文件) 完成，
        /// 它用主窗口的选章、取证书和 PDFSign 代码签章。
        /// </summary>
        private int SignOneFile(string strInputFile, string strOutputFile)
        {
            // Uses the first open MainForm found and returns its result unchanged. A result of -1
            // means no MainForm was open.
            foreach (Form f in Application.OpenForms)
            {
                if (f is MainForm)
                    return ((MainForm)f).BatchSignOneFile(strServiceAddr, strInputFile, strOutputFile);
            }
            return -1;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

using System;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using SealServer;
using System.Configuration;

namespace PdfSigner
{
    public partial class waitAuthorize : Form
    {
        public waitAuthorize(SealServer.getFileAuthResult paramin, getFileAuthResultOut paramOut, string url)
        {
            InitializeComponent();
            CreateT(paramin, paramOut, url);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void ThreadFunction()
        {
            // The poll runs on a worker thread, so closing has to be marshalled to the UI thread
            // that owns the form.
            if (this.InvokeRequired)
            {
                CloseWindow closeDelegate = new CloseWindow(ThreadFunction);
                this.Invoke(closeDelegate);
            }
            else
            {
                this.Close();
                
            }
        }

        

        public void CreateT(SealServer.getFileAuthResult paramin, getFileAuthResultOut paramOut, string url)
        {
            // The request loop starts from the constructor, before the form is shown.
            Thread thread = new Thread(() => { Request(paramin, paramOut, url); });
            thread.Start();
            // IsBackground is set after Start, so the thread may briefly run as a foreground
            // thread.
            thread.IsBackground = true;
        }

        private void Request(SealServer.getFileAuthResult paramin, getFileAuthResultOut paramOut, string url)
        {
            CSealService SealService = new CSealService(ConfigurationManager.AppSettings["sealAuthorize_server"]);
            // The server is polled every 5 seconds. Approval closes the form and raises
            // MessageEvent, rejection ("2") stops the loop, and any other answer keeps polling
            // only when "openfile" is non-zero. A failed call shows a message and then retries.
            // Closing the form (its cancel button) stops the polling; a later answer is not taken.
            while (!this.IsDisposed)
            {
                int retValue = SealService.ServiceCallByJson(url, paramin, paramOut);
                if (this.IsDisposed)
                    break;
                // "openfile" is read again from the config file on every pass (under Mono the cached
                // AppSettings keep the old value after a save); if it is not numeric, int.Parse throws.
                int openFlag = int.Parse(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["openfile"].Value);
                if (retValue == 0)
                {
                    if (paramOut.rslt == "success" && paramOut.authorizeResult == "1")
                    {
                        ThreadFunction();
                        // MessageEvent is raised without a null check, so a subscriber must be
                        // attached before approval arrives.
                        MessageEvent();
                        break;
                    }
                    else if (paramOut.authorizeResult == "2")
                    {
                        System.Windows.Forms.MessageBox.Show("申请被拒绝，请重新申请", "提示");
                        break;
                    }
                    else if (openFlag == 0)
                    {
                        break;
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("请求失败，请稍后再试", "提示");
                }
                Thread.Sleep(5000);
            }
        }
    }
}

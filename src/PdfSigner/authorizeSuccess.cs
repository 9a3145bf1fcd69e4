/*
 * Tells the user that authorization was approved. Sign closes the dialog with OK and, if a handler
 * is subscribed, runs MessageEvent on a background thread. Close only cancels.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 签章授权成功的提示。点击“开始签章”关闭窗口，并在新线程上触发 MessageEvent(同 sendAuthorizeMsg)，
    /// 处理函数须自行 Invoke 到界面线程。
    /// </summary>
    public partial class authorizeSuccess : Form
    {
        public authorizeSuccess()
        {
            InitializeComponent();
        }

        public delegate void MyDelegate();

        public event MyDelegate MessageEvent;

        private void btnSign_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
            // Copying the event to a local avoids a race if the subscriber is removed between the
            // null check and the call.
            MyDelegate handler = MessageEvent;
            if (handler == null)
                return;
            Thread th = new Thread(new ThreadStart(() =>
            {
                handler();
            }));
            th.IsBackground = true;
            th.Start();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

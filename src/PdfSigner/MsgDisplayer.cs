/*
 * Shows a message body in a read-only, top-most window at the bottom-right of the primary screen's
 * working area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 推送消息提示窗口，显示在屏幕右下角
    /// </summary>
    public partial class MsgDisplayer : Form
    {
        public MsgDisplayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置消息内容，消息为空时返回 false
        /// </summary>
        public bool InitMsgForm(string msgBody)
        {
            if (string.IsNullOrEmpty(msgBody))
                return false;
            this.txtMsgBody.Text = msgBody;
            Rectangle rcWork = Screen.PrimaryScreen.WorkingArea;
            // This position takes effect because StartPosition is Manual. For example, a 1920x1040
            // working area and a 300x200 form give (1620, 840).
            this.Location = new Point(rcWork.Right - this.Width, rcWork.Bottom - this.Height);
            return true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Borderless, topmost progress window with a label and a progress bar. Its show, hide and update
 * methods can be called from any thread because they marshal onto the UI thread with a blocking
 * Invoke.
 */
using System;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class ProgressForm : Form
    {
        public delegate void ThreadShowCallBack();
        public delegate void ThreadHideCallBack();
        public delegate void SetProgressPosCallBack(string p_strMsg, float p_fPos);

        public ProgressForm()
        {
            InitializeComponent();

            // Manual overrides the designer's WindowsDefaultBounds so the computed Location is
            // used, placing the form in the bottom-right corner of the working area.
            StartPosition = FormStartPosition.Manual;
            Location = new System.Drawing.Point(SystemInformation.WorkingArea.Width - Width, SystemInformation.WorkingArea.Height - Height);
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
        }

        public void ThreadShow()
        {
            if (InvokeRequired)
            {
                ThreadShowCallBack br = new ThreadShowCallBack(ThreadShow);
                Invoke(br);
            }
            else
            {
                Show();//执行主操作
            }
        }

        public void ThreadHide()
        {
            if (InvokeRequired)
            {
                ThreadShowCallBack br = new ThreadShowCallBack(ThreadHide);
                Invoke(br);
            }
            else
            {
                Hide();//执行主操作
            }
        }

        private void SetProgressEventHandler(float p_fPos)
        {
            lbProgressMsg.Text = p_fPos.ToString();
        }
        public void SetProgressPos(string p_strMsg, float p_fPos)
        {
            if (InvokeRequired)
            {
                SetProgressPosCallBack br = new SetProgressPosCallBack(SetProgressPos);
                Invoke(br, new object[] { p_strMsg, p_fPos });
            }
            else
            {

                lbProgressMsg.Text = p_strMsg;
                // Values above 100 become 100 and fractions are truncated, so 150 shows 100 and
                // 42.9 shows 42; zero or negative leaves the bar where it was.
                if (p_fPos > 100) p_fPos = 100;
                if (p_fPos > 0)
                {
                    progressBar.Value = (int)p_fPos;
                }

                // Pumps pending messages so the new text and bar position paint even while the
                // caller keeps the UI thread busy.
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}

/*
 * Borderless form that shows an image decoded from the base64 text in MPicdata when it loads. Its
 * close button only cancels. Receiving window message MY_MSG_TEST also cancels and closes the
 * form, then raises MessageEvent on a background thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace PdfSigner
{
    public partial class sendAuthorizeMsg : Form
    {
        private string m_url;

        public string M_url
        {
            get { return m_url; }
            set { m_url = value; }
        }

        private string mPicdata;

        public string MPicdata
        {
            get { return mPicdata; }
            set { mPicdata = value; }
        }


        public sendAuthorizeMsg()
        {
            InitializeComponent();
        }

        public delegate void MyDelegate();

  
        public event MyDelegate MessageEvent;

        private const int WM_USER = 0x0400;
        /// <summary>
        /// WM_USER starts the Win32 range for private window messages, so this id is 0x0500.
        /// </summary>
        public static int MY_MSG_TEST = (WM_USER + 0x100);

        private void tosign_Click()
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
            // The form closes first, and the handlers run on the new background thread, not on the
            // UI thread.
            Thread th = new Thread(new ThreadStart(() =>
            {
                MessageEvent();
            }));
            th.IsBackground = true;
            th.Start();
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == MY_MSG_TEST)
            {
                this.tosign_Click();
            }
            base.WndProc(ref m);
        }

        private void sendAuthorizeMsg_Load(object sender, EventArgs e)
        {
            // MPicdata must be set before the form loads; text that is not valid base64 throws
            // FormatException.
            this.pictureBox1.BackgroundImage = Image.FromStream(new MemoryStream(Convert.FromBase64String(mPicdata)));
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }

}

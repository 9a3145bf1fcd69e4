/*
 * Shows a QR code image that the caller supplies as Base64 in MPicdataurl before the form loads.
 * On Load the text is decoded into a stream and an image. An empty value leaves the picture box
 * blank, and a decoding error is only logged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PdfSigner
{
    /// <summary>
    /// 显示授权申请返回的关注二维码。MPicdataurl 为二维码图片的 Base64(同 sendAuthorizeMsg.MPicdata)。
    /// </summary>
    public partial class attentionQrCode : Form
    {
        private string mPicdataurl;

        public string MPicdataurl
        {
            get { return mPicdataurl; }
            set { mPicdataurl = value; }
        }

        public attentionQrCode()
        {
            InitializeComponent();
        }

        private void attentionQrCode_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(mPicdataurl))
                return;
            try
            {
                // Invalid Base64 throws FormatException and bytes that are not an image throw
                // ArgumentException; both fall to the catch.
                this.pbQrCode.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(mPicdataurl)));
            }
            catch (Exception ex)
            {
                Program.WriteLogFile("显示关注二维码出错:ex=" + ex.Message, Program.LogLevel.SimpleLog);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}

/*
 * Drives a modal phone-signing dialog. On load and on each Refresh it hashes the data to be signed
 * with SM3, asks ShowPicture.CreateQrCode for a QR image and an id, shows the image, and starts a
 * 2-second timer. Each tick polls ShowPicture.GetDataByUuid with that id until a signature arrives
 * or the deadline passes. A signature closes the form with DialogResult.OK and fills m_signdata,
 * while Cancel closes with DialogResult.Cancel and clears it. The id and the deadline are shared
 * fields that every new QR request overwrites.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Org.BouncyCastle.Crypto.Digests;
using SealServer;

namespace PdfSigner
{
    /// <summary>
    /// 移动证书签名：把待签数据提交签章服务器(SealSvr)生成签名二维码(/apiV2/createqrcode，type "2"，证书序列号 certSn)，
    /// 用户用手机扫码签名后，轮询 /apiV2/getdatabyuuid 取得签名值，m_signdata 为其 Base64；取消或失败时为 null。
    /// </summary>
    public partial class MakeSignatureForm : Form
    {
        /// <summary>
        /// Read by the caller after ShowDialog; it is set only on the path that also sets
        /// DialogResult.OK.
        /// </summary>
        public string m_signdata = null;

        private readonly string m_strAppid;
        private readonly string m_strSecret;
        private readonly string m_strCertSn;
        private readonly byte[] m_ToBeSign;
        private string m_strQrUuid = "";
        private DateTime m_tmExpire;

        public MakeSignatureForm(string appid, string secret, string certSn, byte[] signature, int len)
        {
            InitializeComponent();
            m_strAppid = appid;
            m_strSecret = secret;
            m_strCertSn = certSn;
            // Only the first len bytes of signature are copied. Array.Copy throws if len is larger
            // than the array, and later changes to the caller's array do not reach this copy.
            m_ToBeSign = new byte[len];
            Array.Copy(signature, m_ToBeSign, len);
        }

        private void MakeSignatureForm_Load(object sender, EventArgs e)
        {
            RequestQrCode();
        }

        private void RequestQrCode()
        {
            // The timer is stopped first so no tick polls with the old id while a new code is
            // requested. It restarts only on success, so a failed request leaves polling off until
            // Refresh is clicked.
            this.timerQuery.Enabled = false;
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(m_ToBeSign, 0, m_ToBeSign.Length);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);

            int ret;
            GetQrcodeParamOut qrOut = ShowPicture.CreateQrCode(m_strAppid, m_strSecret, "2", m_ToBeSign, hash, m_strCertSn, out ret);
            if (ret != 0 || qrOut.rslt != "success" || string.IsNullOrEmpty(qrOut.picdata))
            {
                // A nonzero ret shows the network message; otherwise the server's errormsg is
                // shown.
                this.lbTipMsg.Text = "获取签名二维码失败：" + (ret != 0 ? "网络连接失败" : qrOut.errormsg);
                return;
            }
            this.pbQrCode.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(qrOut.picdata)));
            m_strQrUuid = qrOut.uuid;
            int iTimeout;
            // A missing, non-numeric or non-positive timeout falls back to 120 seconds, which
            // allows about 60 polls at the 2000 ms interval.
            if (!int.TryParse(qrOut.timeout, out iTimeout) || iTimeout <= 0)
                iTimeout = 120;
            m_tmExpire = DateTime.Now.AddSeconds(iTimeout);
            this.lbTipMsg.Text = "请使用手机扫描二维码完成签名";
            this.timerQuery.Enabled = true;
        }

        private void timerQuery_Tick(object sender, EventArgs e)
        {
            if (DateTime.Now > m_tmExpire)
            {
                this.timerQuery.Enabled = false;
                this.lbTipMsg.Text = "二维码已过期，请点击刷新";
                return;
            }
            int ret;
            GetdatabyuuidOut dataOut = ShowPicture.GetDataByUuid(m_strAppid, m_strSecret, m_strQrUuid, m_strCertSn, out ret);
            // 用户还没有扫码签名时继续等待
            if (ret != 0 || dataOut.rslt != "success" || dataOut.data == null || string.IsNullOrEmpty(dataOut.data.signdata))
                return;
            // Stopping the timer before Close keeps a queued tick from polling again.
            this.timerQuery.Enabled = false;
            m_signdata = dataOut.data.signdata;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            RequestQrCode();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.timerQuery.Enabled = false;
            m_signdata = null;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

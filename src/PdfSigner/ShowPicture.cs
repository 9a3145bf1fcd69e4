/*
 * Load calls RequestQrCode, which shows a fresh code and records its uuid and expiry time. The
 * timer then polls the server for that uuid on each tick. Once signed data arrives, the tick
 * handler stops the timer, verifies the data and closes with OK. Refresh repeats the request, and
 * both m_strQrUuid and m_tmExpire are replaced so later polls follow the newest code. The two
 * static helpers take every input as a parameter and share no state with the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Configuration;
using System.Windows.Forms;
using Org.BouncyCastle.Crypto.Digests;
using SealServer;

namespace PdfSigner
{
    /// <summary>
    /// 云证书扫码登录。向签章服务器(SealSvr)申请登录二维码(/apiV2/createqrcode，type "1")，
    /// 用户用手机扫码并对随机数签名后，轮询 /apiV2/getdatabyuuid 取得证书和签名，
    /// 再经 /apiV2/infoverify 验证，通过后给出 m_Uuid、m_Cert(证书Base64)、m_Signdata、m_CertSn。
    /// 取消或失败时这些字段为 null。
    /// </summary>
    public partial class ShowPicture : Form
    {
        public string m_Uuid = null;
        public string m_Cert = null;
        public string m_Signdata = null;
        public string m_CertSn = null;

        private readonly string m_strAppid;
        private readonly string m_strSecret;
        /// <summary>
        /// Uuid of the code now on screen. Both polling and verification read it, so a refresh
        /// redirects them to the new code.
        /// </summary>
        private string m_strQrUuid = "";
        private DateTime m_tmExpire;

        public ShowPicture(string appid, string secret)
        {
            InitializeComponent();
            m_strAppid = appid;
            m_strSecret = secret;
        }

        private void ShowPicture_Load(object sender, EventArgs e)
        {
            RequestQrCode();
        }

        private void RequestQrCode()
        {
            // Stopped first so no poll runs against the old uuid during the request. If the
            // request fails, the timer stays off until Refresh.
            this.timerQuery.Enabled = false;
            // The 32 random bytes are the challenge the phone signs, and their 32-byte SM3 hash is
            // sent alongside it.
            byte[] random = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(random, 0, random.Length);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);

            int ret;
            GetQrcodeParamOut qrOut = CreateQrCode(m_strAppid, m_strSecret, "1", random, hash, "", out ret);
            // A non-zero ret is reported as a network failure; otherwise the server's errormsg is
            // shown.
            if (ret != 0 || qrOut.rslt != "success" || string.IsNullOrEmpty(qrOut.picdata))
            {
                this.lbTipMsg.Text = "获取登录二维码失败：" + (ret != 0 ? "网络连接失败" : qrOut.errormsg);
                return;
            }
            // picdata carries Base64 image bytes, which are decoded straight into the picture box.
            this.pbQrCode.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(qrOut.picdata)));
            m_strQrUuid = qrOut.uuid;
            int iTimeout;
            // A valid timeout such as "90" sets expiry 90 seconds from now. A missing, non-numeric
            // or non-positive value falls back to 120 seconds.
            if (!int.TryParse(qrOut.timeout, out iTimeout) || iTimeout <= 0)
                iTimeout = 120;
            m_tmExpire = DateTime.Now.AddSeconds(iTimeout);
            this.lbTipMsg.Text = "请使用手机扫描二维码登录";
            this.timerQuery.Enabled = true;
        }

        /// <summary>
        /// Asks SealSvr for the QR code of a request to the mobile certificate (type "1" login, "2" signing).
        /// </summary>
        internal static GetQrcodeParamOut CreateQrCode(string appid, string secret, string type, byte[] toBeSign, byte[] hash, string certSn, out int ret)
        {
            GetCreateqrcode qrIn = new GetCreateqrcode();
            qrIn.appid = appid;
            qrIn.secret = secret;
            qrIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            // hashdata is derived from appid, this same time string and secret, so time must be
            // set before it.
            qrIn.hashdata = MainForm.GetHashData(qrIn.appid, qrIn.time, secret);
            qrIn.type = type;
            qrIn.reqData = new Reqdata();
            qrIn.reqData.toBeSign = Convert.ToBase64String(toBeSign);
            qrIn.reqData.hashData = Convert.ToBase64String(hash);
            qrIn.certSn = certSn;
            GetQrcodeParamOut qrOut = new GetQrcodeParamOut();
            // The server address comes from the SealSvr app setting. ServiceCallByJson fills
            // qrOut, and the returned status decides success, with 0 treated as success.
            ret = new CSealService(ConfigurationManager.AppSettings["SealSvr"]).ServiceCallByJson("/apiV2/createqrcode", qrIn, qrOut);
            return qrOut;
        }

        /// <summary>
        /// Asks SealSvr what the phone has sent for the QR code uuid.
        /// </summary>
        internal static GetdatabyuuidOut GetDataByUuid(string appid, string secret, string uuid, string certSn, out int ret)
        {
            GetdatabyuuidIn dataIn = new GetdatabyuuidIn();
            dataIn.appid = appid;
            dataIn.secret = secret;
            dataIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            dataIn.hashdata = MainForm.GetHashData(dataIn.appid, dataIn.time, secret);
            dataIn.uuid = uuid;
            dataIn.certSN = certSn;
            GetdatabyuuidOut dataOut = new GetdatabyuuidOut();
            ret = new CSealService(ConfigurationManager.AppSettings["SealSvr"]).ServiceCallByJson("/apiV2/getdatabyuuid", dataIn, dataOut);
            return dataOut;
        }

        private void timerQuery_Tick(object sender, EventArgs e)
        {
            // Checked before polling so no request is sent once the code has lapses; the user must
            // press Refresh to continue.
            if (DateTime.Now > m_tmExpire)
            {
                this.timerQuery.Enabled = false;
                this.lbTipMsg.Text = "二维码已过期，请点击刷新";
                return;
            }
            int ret;
            GetdatabyuuidOut dataOut = GetDataByUuid(m_strAppid, m_strSecret, m_strQrUuid, "", out ret);
            // 用户还没有扫码签名时继续等待
            if (ret != 0 || dataOut.rslt != "success" || dataOut.data == null || string.IsNullOrEmpty(dataOut.data.signdata))
                return;
            // Stopped before verification so no further polls start for a code whose signature has
            // already arrived.
            this.timerQuery.Enabled = false;

            InfoVerifyIn verifyIn = new InfoVerifyIn();
            verifyIn.appid = m_strAppid;
            verifyIn.secret = m_strSecret;
            verifyIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            verifyIn.hashdata = MainForm.GetHashData(verifyIn.appid, verifyIn.time, m_strSecret);
            verifyIn.uuid = m_strQrUuid;
            verifyIn.cert = dataOut.data.cert;
            verifyIn.signdata = dataOut.data.signdata;
            // Falls back to an empty serial when the reply has no certdata. The same value becomes
            // m_CertSn.
            verifyIn.certSN = dataOut.data.certdata == null ? "" : dataOut.data.certdata.serialNumber;
            InfoVerifyOut verifyOut = new InfoVerifyOut();
            ret = new CSealService(ConfigurationManager.AppSettings["SealSvr"]).ServiceCallByJson("/apiV2/infoverify", verifyIn, verifyOut);
            if (ret != 0 || verifyOut.rslt != "success")
            {
                // The timer stays off, so after a failed verification only Refresh starts a new
                // attempt.
                this.lbTipMsg.Text = "证书验证失败：" + (ret != 0 ? "网络连接失败" : verifyOut.errormsg);
                return;
            }
            // All four results are assigned together, only on this success path, right before
            // closing with OK.
            m_Uuid = m_strQrUuid;
            m_Cert = dataOut.data.cert;
            m_Signdata = dataOut.data.signdata;
            m_CertSn = verifyIn.certSN;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            RequestQrCode();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Stopped so no tick fires while the form is closing.
            this.timerQuery.Enabled = false;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

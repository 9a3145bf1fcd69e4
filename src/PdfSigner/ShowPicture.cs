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
            this.timerQuery.Enabled = false;
            byte[] random = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            SM3Digest digest = new SM3Digest();
            digest.BlockUpdate(random, 0, random.Length);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);

            GetCreateqrcode qrIn = new GetCreateqrcode();
            qrIn.appid = m_strAppid;
            qrIn.secret = m_strSecret;
            qrIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            qrIn.hashdata = MainForm.GetHashData(qrIn.appid, qrIn.time, m_strSecret);
            qrIn.type = "1";
            qrIn.reqData = new Reqdata();
            qrIn.reqData.toBeSign = Convert.ToBase64String(random);
            qrIn.reqData.hashData = Convert.ToBase64String(hash);
            qrIn.certSn = "";
            GetQrcodeParamOut qrOut = new GetQrcodeParamOut();

            CSealService service = new CSealService(ConfigurationManager.AppSettings["SealSvr"]);
            int ret = service.ServiceCallByJson2("/apiV2/createqrcode", qrIn, qrOut);
            if (ret != 0 || qrOut.rslt != "success" || string.IsNullOrEmpty(qrOut.picdata))
            {
                this.lbTipMsg.Text = "获取登录二维码失败：" + (ret != 0 ? "网络连接失败" : qrOut.errormsg);
                return;
            }
            this.pbQrCode.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(qrOut.picdata)));
            m_strQrUuid = qrOut.uuid;
            int iTimeout;
            if (!int.TryParse(qrOut.timeout, out iTimeout) || iTimeout <= 0)
                iTimeout = 120;
            m_tmExpire = DateTime.Now.AddSeconds(iTimeout);
            this.lbTipMsg.Text = "请使用手机扫描二维码登录";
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
            GetdatabyuuidIn dataIn = new GetdatabyuuidIn();
            dataIn.appid = m_strAppid;
            dataIn.secret = m_strSecret;
            dataIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            dataIn.hashdata = MainForm.GetHashData(dataIn.appid, dataIn.time, m_strSecret);
            dataIn.uuid = m_strQrUuid;
            dataIn.certSN = "";
            GetdatabyuuidOut dataOut = new GetdatabyuuidOut();
            CSealService service = new CSealService(ConfigurationManager.AppSettings["SealSvr"]);
            int ret = service.ServiceCallByJson2("/apiV2/getdatabyuuid", dataIn, dataOut);
            // 用户还没有扫码签名时继续等待
            if (ret != 0 || dataOut.rslt != "success" || dataOut.data == null || string.IsNullOrEmpty(dataOut.data.signdata))
                return;
            this.timerQuery.Enabled = false;

            InfoVerifyIn verifyIn = new InfoVerifyIn();
            verifyIn.appid = m_strAppid;
            verifyIn.secret = m_strSecret;
            verifyIn.time = DateTime.Now.ToString("yyyyMMddHHmmss");
            verifyIn.hashdata = MainForm.GetHashData(verifyIn.appid, verifyIn.time, m_strSecret);
            verifyIn.uuid = m_strQrUuid;
            verifyIn.cert = dataOut.data.cert;
            verifyIn.signdata = dataOut.data.signdata;
            verifyIn.certSN = dataOut.data.certdata == null ? "" : dataOut.data.certdata.serialNumber;
            InfoVerifyOut verifyOut = new InfoVerifyOut();
            ret = service.ServiceCallByJson2("/apiV2/infoverify", verifyIn, verifyOut);
            if (ret != 0 || verifyOut.rslt != "success")
            {
                this.lbTipMsg.Text = "证书验证失败：" + (ret != 0 ? "网络连接失败" : verifyOut.errormsg);
                return;
            }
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
            this.timerQuery.Enabled = false;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}

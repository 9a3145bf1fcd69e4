/*
 * Shows the details of one signature in a small dialog. CurSignInfo must be assigned before the
 * form is shown. The Load handler reads it with no null check and outside any try block, so a
 * missing object or certificate makes loading throw. Load fills the read-only text boxes, and the
 * view-certificate button parses the certificate again and lists its main fields in a message box.
 */
using System;
using System.Windows.Forms;
using iTextSharp.text.pdf.security;

namespace PdfSigner
{
    /// <summary>
    /// 签章信息窗体类
    /// </summary>
    public partial class SignPropForm : Form
    {
        /// <summary>
        /// 当前选中的签章的信息
        /// </summary>
        private SignInfo _CurSignInfo;
        /// <summary>
        /// 签章属性窗体
        /// </summary>
        public SignPropForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 当前选中的签章的信息
        /// </summary>
        public SignInfo CurSignInfo
        {
            get
            {
                return _CurSignInfo;
            }

            set
            {
                _CurSignInfo = value;
            }
        }
        /// <summary>
        /// 签章:查看证书
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewCert_Click(object sender, EventArgs e)
        {
            Program.WriteLogFile("进入函数btnViewCert_Click", Program.LogLevel.MoreDetailLog);
            try
            {
                // Each GetCertContent call decodes and parses the stored certificate again and
                // returns a separate object.
                // Serial number is shown in hexadecimal, not decimal.
                string tmpSerialNo = this._CurSignInfo.GetCertContent().SerialNumber.ToString(16);
                string tmpSubject = this._CurSignInfo.GetCertContent().SubjectDN.ToString();
                string tmpIssuer = this._CurSignInfo.GetCertContent().IssuerDN.ToString();
                string tmpSigAlgName = this._CurSignInfo.GetCertContent().SigAlgName;
                // When the algorithm OID equals MainForm.SM2SM3ALG, the name taken from the
                // certificate is replaced by the fixed label below before display.
                if ((this._CurSignInfo.GetCertContent().SigAlgOid) == MainForm.SM2SM3ALG)
                {
                    tmpSigAlgName = "SM3WithSM2";
                }
                
                string strCertInfo = string.Format("序列号：{0}\r\n主题：{1}\r\n颁发者：{2}\r\n证书签名算法：{3}",
                    tmpSerialNo,
                    tmpSubject,
                    tmpIssuer, tmpSigAlgName);
                MessageBox.Show(strCertInfo, "聚安PDF签章:证书信息", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                // The exit entry is logged only when no exception occurred. On failure the catch
                // logs the message at SimpleLog level and shows it to the user instead.
                Program.WriteLogFile("退出函数btnViewCert_Click", Program.LogLevel.MoreDetailLog);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "聚安PDF签章");
                Program.WriteLogFile("函数btnViewCert_Click出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
            }
        }

        private void SignPropForm_Load(object sender, EventArgs e)
        {
            // Uses a 24-hour clock, so 2:05:09 in the afternoon shows as 14:05:09.
            tbSignDate.Text = _CurSignInfo.SignDate.ToString("yyyy-MM-dd HH:mm:ss");
            // The signer name shown is the CN entry of the certificate subject.
            tbSignerName.Text = iTextSharp.text.pdf.PdfPkcs7.GetSubjectFields(_CurSignInfo.GetCertContent()).GetField("CN");
            // Overwrites the designer's initial text with the whole certificate as Base64 of its
            // DER encoding.
            tbSignServer.Text = Convert.ToBase64String(_CurSignInfo.GetCertContent().GetEncoded());
            tbSignCovered.Text = _CurSignInfo.SignTxt;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}

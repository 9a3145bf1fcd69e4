/*
 * Holds the data of one seal or signature placed in a PDF and turns it into a portable string. The
 * certificate is kept as Base64 text so it survives the JSON round trip: SetCertContent stores it
 * and GetCertContent parses it back. ToString writes the public properties as JSON, ToBase64String
 * wraps that JSON in Base64, and FromBase64String reverses both steps. CopyNew produces a second
 * instance with the same property values.
 */
using System;
using System.Text;
using System.Drawing;
using Org.BouncyCastle.X509;
using Newtonsoft.Json;

namespace PdfSigner
{
    /// <summary>
    /// 签章信息类
    /// </summary>
    public class SignInfo
    {
        /// <summary>
        /// 签名值
        /// </summary>
        private string _SignData;
        /// <summary>
        /// 签名值
        /// </summary>
        public string SignData
        {
            get
            {
                return _SignData;
            }
            set
            {
                _SignData = value;
            }
        }


        /// <summary>
        /// 用户证书内容
        /// </summary>
        private string _CertContent;
        /// <summary>
        /// 复制
        /// </summary>
        /// <returns></returns>
        public SignInfo CopyNew()
        {
            // Every public property is copied, so the copy serializes to the same JSON. Value-type
            // members such as SealArea, SignDate and the flags are duplicated. SAPRect is a class
            // instance, so the copy refers to the same object, and changing its coordinates in
            // place affects both instances.
            SignInfo tmpSignInfo = new SignInfo();
            // Copying through the property takes the Base64 text as it is. The certificate is not
            // parsed here, and a null value stays null.
            tmpSignInfo.CertContent = this.CertContent;
            tmpSignInfo.FileSHA1 = this.FileSHA1;
            tmpSignInfo.IsSealProtected = this.IsSealProtected;
            tmpSignInfo.SAPRect = this.SAPRect;
            tmpSignInfo.SealArea = this.SealArea;
            tmpSignInfo.SealFile = this.SealFile;
            tmpSignInfo.SealId = this.SealId;
            tmpSignInfo.SealImgB64 = this.SealImgB64;
            tmpSignInfo.SealName = this.SealName;
            tmpSignInfo.SealSignType = this.SealSignType;
            tmpSignInfo.SealType = this.SealType;
            tmpSignInfo.SignDate = this.SignDate;
            tmpSignInfo.SignId = this.SignId;
            tmpSignInfo.SignIdForQFSeal = this.SignIdForQFSeal;
            tmpSignInfo.SignIdForQRCode = this.SignIdForQRCode;
            tmpSignInfo.SignName = this.SignName;
            tmpSignInfo.SignPageNo = this.SignPageNo;
            tmpSignInfo.SignTxt = this.SignTxt;
            tmpSignInfo.SignUser = this.SignUser;
            tmpSignInfo.VerifiedResult = this.VerifiedResult;
            // Each setter only stores its value, so the order of these assignments carries no
            // dependency.
            tmpSignInfo.SignData = this.SignData;
            return tmpSignInfo;
        }
        /// <summary>
        /// 保存证书内容
        /// </summary>
        /// <param name="cert"></param>
        public void SetCertContent(X509Certificate cert)
        {
            // Stores the DER encoding as Base64 text, so the certificate travels inside the JSON
            // from ToString as the CertContent property. Any earlier value, whether set here or
            // through CertContent, is replaced.
            _CertContent = Convert.ToBase64String(cert.GetEncoded());
        }
        /// <summary>
        /// 获取证书内容
        /// </summary>
        /// <returns></returns>
        public X509Certificate GetCertContent()
        {
            // Nothing is cached, so every call builds a new certificate object from the stored
            // text. A caller that reads several fields this way pays for one parse per call.
            var parser = new X509CertificateParser();
            // Convert.FromBase64String throws when CertContent is null or is not valid Base64.
            // This means a SignInfo with no stored certificate cannot answer this call.
            return parser.ReadCertificate(Convert.FromBase64String(_CertContent));
        }
        /// <summary>
        /// 用户证书内容
        /// </summary>
        public string CertContent
        {
            // Exposes the raw Base64 text rather than a certificate object, which lets the JSON
            // serializer write and restore it as a plain string.
            get
            {
                return _CertContent;
            }
            set
            {
                _CertContent = value;
            }
        }


        /// <summary>
        /// 文件的哈希值
        /// </summary>
        private string _FileSHA1;
        /// <summary>
        /// 文件的哈希值
        /// </summary>
        public string FileSHA1
        {
            get
            {
                return _FileSHA1;
            }
            set
            {
                _FileSHA1 = value;
            }
        }


        /// <summary>
        /// 签名人
        /// </summary>
        private string _strSignUser;
        /// <summary>
        /// 签名人
        /// </summary>
        public string SignUser
        {
            get
            {
                return _strSignUser;
            }
            set
            {
                _strSignUser = value;
            }
        }


        /// <summary>
        /// 签章ID
        /// </summary>
        private string _strSealId;
        /// <summary>
        /// 签章ID
        /// </summary>
        public string SealId
        {
            get
            {
                return _strSealId;
            }
            set
            {
                _strSealId = value;
            }
        }


        /// <summary>
        /// 签章名称
        /// </summary>
        private string _strSealName;
        /// <summary>
        /// 签章名称
        /// </summary>
        public string SealName
        {
            get
            {
                return _strSealName;
            }
            set
            {
                _strSealName = value;
            }
        }


        /// <summary>
        /// 签章类型
        /// </summary>
        private MainForm.SealType _enSealType;
        /// <summary>
        /// 签章类型
        /// </summary>
        public MainForm.SealType SealType
        {
            get
            {
                return _enSealType;
            }
            set
            {
                _enSealType = value;
            }
        }


        /// <summary>
        /// 签章方式
        /// </summary>
        private MainForm.SealSignType _enSealSignType;
        /// <summary>
        /// 签章方式
        /// </summary>
        public MainForm.SealSignType SealSignType
        {
            get
            {
                return _enSealSignType;
            }
            set
            {
                _enSealSignType = value;
            }
        }


        /// <summary>
        /// 签章图片BASE64字符串
        /// </summary>
        private string _SealImgB64;
        /// <summary>
        /// 签章图片BASE64字符串
        /// </summary>
        public string SealImgB64
        {
            get
            {
                return _SealImgB64;
            }
            set
            {
                _SealImgB64 = value;
            }
        }


        /// <summary>
        /// 签章HASHID
        /// </summary>
        private string _strSignId;
        /// <summary>
        /// 签章HASHID
        /// </summary>
        public string SignId
        {
            get
            {
                return _strSignId;
            }
            set
            {
                _strSignId = value;
            }
        }

        /// <summary>
        /// 用来生成二维码的HASHID
        /// </summary>
        private string _strSignIdForQRCode;
        /// <summary>
        /// 用来生成二维码的HASHID
        /// </summary>
        public string SignIdForQRCode
        {
            get
            {
                return _strSignIdForQRCode;
            }
            set
            {
                _strSignIdForQRCode = value;
            }
        }


        /// <summary>
        /// 骑缝章HashId
        /// </summary>
        private string _strSignIdForQFSeal;
        /// <summary>
        /// 骑缝章HashId
        /// </summary>
        public string SignIdForQFSeal
        {
            get
            {
                return _strSignIdForQFSeal;
            }
            set
            {
                _strSignIdForQFSeal = value;
            }
        }


        /// <summary>
        /// 签章文件
        /// </summary>
        private string _strSealFile;
        /// <summary>
        /// 签章文件
        /// </summary>
        public string SealFile
        {
            get
            {
                return _strSealFile;
            }
            set
            {
                _strSealFile = value;
            }
        }


        /// <summary>
        /// 签章区域
        /// </summary>
        private Rectangle _rectSealArea;
        /// <summary>
        /// 签章区域
        /// </summary>
        public Rectangle SealArea
        {
            // System.Drawing.Rectangle is a struct, so the getter returns a copy. Changing fields
            // on the returned value leaves the stored area unchanged; assign a whole rectangle
            // instead.
            get
            {
                return _rectSealArea;
            }
            set
            {
                _rectSealArea = value;
            }
        }


        /// <summary>
        /// 签章姓名
        /// </summary>
        private string _strSignName;
        /// <summary>
        /// 签章姓名
        /// </summary>
        public string SignName
        {
            get
            {
                return _strSignName;
            }
            set
            {
                _strSignName = value;
            }
        }


        /// <summary>
        /// 签章文本内容
        /// </summary>
        private string _strSignTxt;
        /// <summary>
        /// 签章文本内容
        /// </summary>
        public string SignTxt
        {
            get
            {
                return _strSignTxt;
            }
            set
            {
                _strSignTxt = value;
            }
        }


        /// <summary>
        /// 签章日期
        /// </summary>
        private DateTime _dtSignDate;
        /// <summary>
        /// 签章日期
        /// </summary>
        public DateTime SignDate
        {
            get
            {
                return _dtSignDate;
            }
            set
            {
                _dtSignDate = value;
            }
        }

        /// <summary>
        /// 数字签章验证结果
        /// </summary>
        private bool _VerifiedResult = false;
        /// <summary>
        /// 数字签章验证结果
        /// </summary>
        public bool VerifiedResult
        {
            // This is a plain stored flag, false until set. It is not computed from SignData or
            // the certificate.
            get
            {
                return _VerifiedResult;
            }
            set
            {
                _VerifiedResult = value;
            }
        }

        /// <summary>
        /// 签章所在页
        /// </summary>
        private int _SignPageNo = 1;
        /// <summary>
        /// 签名所在页
        /// </summary>
        public int SignPageNo
        {
            // The field starts at 1, so a SignInfo whose page is never set refers to the first
            // page. An object read from JSON that lacks this property also keeps 1.
            get
            {
                return _SignPageNo;
            }
            set
            {
                _SignPageNo = value;
            }
        }

        /// <summary>
        /// Stays null until a caller sets it, and is then written as a JSON null by ToString.
        /// </summary>
        private iTextSharp.text.Rectangle _SAPRect = null;
        /// <summary>
        /// 印章区域
        /// </summary>
        public iTextSharp.text.Rectangle SAPRect
        {
            // Unlike SealArea, this is an iTextSharp rectangle object. The getter hands out the
            // stored reference, so changes made through it are seen by this SignInfo and by any
            // copy made with CopyNew.
            get
            {
                return _SAPRect;
            }

            set
            {
                _SAPRect = value;
            }
        }
        /// <summary>
        /// 印章是否锁定
        /// </summary>
        private bool _bIsSealProtected = false;
        /// <summary>
        /// 印章是否锁定
        /// </summary>
        public bool IsSealProtected
        {
            get
            {
                return _bIsSealProtected;
            }

            set
            {
                _bIsSealProtected = value;
            }
        }
        /// <summary>
        /// 将签章信息转换成字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Newtonsoft writes each public readable property, including SignData, CertContent and
            // SAPRect. The private fields and the methods are not written.
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 签章信息Base64字符串表示
        /// </summary>
        /// <returns></returns>
        public string ToBase64String()
        {
            // The JSON is turned into bytes with Encoding.Default before Base64 encoding. That
            // encoding depends on the runtime and, on .NET Framework, on the system code page.
            // FromBase64String must decode with the same encoding for characters outside ASCII,
            // such as Chinese seal names, to come back unchanged.
            return Convert.ToBase64String(Encoding.Default.GetBytes(this.ToString()));
        }
        /// <summary>
        /// 从BASE64字符串生成SignInfo对象
        /// </summary>
        /// <param name="p_strB64String"></param>
        /// <returns></returns>
        public static SignInfo FromBase64String(string p_strB64String)
        {
            // Reverses ToBase64String by going from Base64 to bytes, then from bytes to JSON with
            // the same Encoding.Default. Convert.FromBase64String throws FormatException for
            // malformed input and ArgumentNullException for null.
            var tmpStr = Encoding.Default.GetString(Convert.FromBase64String(p_strB64String));
            // The serializer creates the object through the implicit parameterless constructor and
            // fills it through the property setters. Properties absent from the JSON keep their
            // field defaults, so SignPageNo stays 1 and VerifiedResult stays false. A JSON text of
            // null yields a null result.
            return (SignInfo)(JsonConvert.DeserializeObject(tmpStr, typeof(SignInfo)));
        }
    }
}

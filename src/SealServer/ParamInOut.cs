using System.IO;
using System.Text;
using System.Xml;

namespace SealServer
{
    // Requests of the /tseal/external/*.do services. The body is form-encoded: each field is sent
    // under its member name without the m_str prefix, first letter lower-case
    // (m_strUserCert -> userCert), its value encoded as SSOLoginParamIn.UrlEncode does.
    // Replies are XML as GetUserSealParamOut reads them: //retcode (required) and //retmsg, plus
    // the payload element named the same way (m_strSignId -> //signId).

    /// <summary>
    /// 获取用户印章列表 (/tseal/external/getCertuserSealAction.do)
    /// </summary>
    public class GetUserSealParamIn : IParamIn
    {
        // Base64 DER of the user certificate, or the #type#user#pwd#code#hash#name form
        public string m_strUserCert;

        public string ToParamInStream()
        {
            return ParamForm.Join("userCert", m_strUserCert);
        }
    }

    /// <summary>
    /// 获取印章图像 (/tseal/external/seal-rest.do?/{sealId}/getThumbnailById): the seal id is in
    /// the path, so the body is empty.
    /// </summary>
    public class GetSealInfoParamIn : IParamIn
    {
        public string ToParamInStream()
        {
            return "";
        }
    }

    public class GetSealInfoParamOut : IParamOut
    {
        // Base64 of the seal image; stays null when the reply has none
        public string m_strImgB64;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strImgB64 = ParamForm.Text(doc, "//imgB64");
            return 0;
        }
    }

    /// <summary>
    /// 下载签章证书 (/tseal/external/getSignedCertForPdfAction.do)
    /// </summary>
    public class DownloadSignedCertParamIn : IParamIn
    {
        public string m_strSignId;

        public string ToParamInStream()
        {
            return ParamForm.Join("signId", m_strSignId);
        }
    }

    public class DownloadSignedCertParamOut : IParamOut
    {
        public string m_strRetCode;
        // Base64 DER of the signing certificate
        public string m_strSignCert;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strRetCode = ParamForm.RetCode(doc);
            m_strSignCert = ParamForm.Text(doc, "//signCert");
            return 0;
        }
    }

    /// <summary>
    /// 远程签章预处理 (/tseal/external/remoteSignedForPdfAction.do)
    /// </summary>
    public class RemoteSealSignParamIn : IParamIn
    {
        // Base64 SHA-1 of the file
        public string m_strDigest;
        // Base64 of the UTF-8 file name
        public string m_strFileName;
        public string m_strSealId;
        public string m_strSignedContentId;
        public string m_strUserCert;
        public string m_strSignId;

        public string ToParamInStream()
        {
            return ParamForm.Join("digest", m_strDigest, "fileName", m_strFileName, "sealId", m_strSealId,
                "signedContentId", m_strSignedContentId, "userCert", m_strUserCert, "signId", m_strSignId);
        }
    }

    public class RemoteSealSignParamOut : IParamOut
    {
        public string m_strRetCode;
        public string m_strRetMsg;
        public string m_strSignId;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strRetCode = ParamForm.RetCode(doc);
            m_strRetMsg = ParamForm.Text(doc, "//retmsg");
            m_strSignId = ParamForm.Text(doc, "//signId");
            return 0;
        }
    }

    /// <summary>
    /// 本地签章预处理及签名保存 (/tseal/external/localSignedForPdfAction.do)
    /// </summary>
    public class LocalSignedForPdfParamIn : IParamIn
    {
        // Base64 of the UTF-8 file name
        public string m_strFileName;
        public string m_strSealId;
        // "##" before signing, the signature after it
        public string m_strSignature;
        public string m_strSignedContentId;
        // "#" before signing, the sign id given then after it
        public string m_strSignId;
        // Base64 DER of the signer certificate
        public string m_strUserCert;

        public string ToParamInStream()
        {
            return ParamForm.Join("fileName", m_strFileName, "sealId", m_strSealId, "signature", m_strSignature,
                "signedContentId", m_strSignedContentId, "signId", m_strSignId, "userCert", m_strUserCert);
        }
    }

    public class LocalSignedForPdfParamOut : IParamOut
    {
        public string m_strRetCode;
        public string m_strSignId;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strRetCode = ParamForm.RetCode(doc);
            m_strSignId = ParamForm.Text(doc, "//signId");
            return 0;
        }
    }

    /// <summary>
    /// 获取二维码图片 (/tseal/external/getQRCodeImg.do)
    /// </summary>
    public class DownloadQRCodeParamIn : IParamIn
    {
        public string m_strSignId;
        public string m_strWidth;
        public string m_strHeight;

        public string ToParamInStream()
        {
            return ParamForm.Join("signId", m_strSignId, "width", m_strWidth, "height", m_strHeight);
        }
    }

    public class DownloadQRCodeParamOut : IParamOut
    {
        public string m_strRetCode;
        public string m_strRetMsg;
        // Base64 of the QR code image
        public string m_strQRCode;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strRetCode = ParamForm.RetCode(doc);
            m_strRetMsg = ParamForm.Text(doc, "//retmsg");
            m_strQRCode = ParamForm.Text(doc, "//qrCode");
            return 0;
        }
    }

    /// <summary>
    /// 打印鉴权 (/tseal/external/authSealPrint.do)
    /// </summary>
    public class AuthSealPrintParamIn : IParamIn
    {
        public string m_strAuthcode;
        // Base64 SHA-1 of the file
        public string m_strDochash;
        public string m_strFileName;
        public string m_strOapwd;
        public string m_strOaun;

        public string ToParamInStream()
        {
            return ParamForm.Join("authcode", m_strAuthcode, "dochash", m_strDochash, "fileName", m_strFileName,
                "oapwd", m_strOapwd, "oaun", m_strOaun);
        }
    }

    public class AuthSealPrintParamOut : IParamOut
    {
        public string m_strRetCode;
        public string m_strRetMsg;
        // copies the user may still print
        public string m_strPrintCount;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strRetCode = ParamForm.RetCode(doc);
            m_strRetMsg = ParamForm.Text(doc, "//retmsg");
            m_strPrintCount = ParamForm.Text(doc, "//printCount");
            return 0;
        }
    }

    /// <summary>
    /// 打印完成 (/tseal/external/finishSealPrint.do)
    /// </summary>
    public class FinishSealPrintParamIn : IParamIn
    {
        public string m_strAuthcode;
        public string m_strDochash;
        // copies printed
        public string m_strPrintCount;
        public string m_strOaun;

        public string ToParamInStream()
        {
            return ParamForm.Join("authcode", m_strAuthcode, "dochash", m_strDochash, "printCount", m_strPrintCount,
                "oaun", m_strOaun);
        }
    }

    public class FinishSealPrintParamOut : IParamOut
    {
        public string m_strRetCode;
        public string m_strRetMsg;

        public int ParseParamOutStream(Stream res)
        {
            XmlDocument doc = ParamForm.Load(res);
            m_strRetCode = ParamForm.RetCode(doc);
            m_strRetMsg = ParamForm.Text(doc, "//retmsg");
            return 0;
        }
    }

    internal static class ParamForm
    {
        /// <summary>
        /// name1=value1&amp;name2=value2…, each value form-encoded; a null value is sent empty.
        /// </summary>
        public static string Join(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                if (sb.Length > 0)
                    sb.Append('&');
                sb.Append(nameValues[i]).Append('=').Append(SSOLoginParamIn.UrlEncode(nameValues[i + 1]));
            }
            return sb.ToString();
        }

        public static XmlDocument Load(Stream res)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(res);
            return doc;
        }

        /// <summary>
        /// //retcode must be present (a reply without it throws, as in GetUserSealParamOut).
        /// </summary>
        public static string RetCode(XmlDocument doc)
        {
            return doc.SelectSingleNode("//retcode").InnerText.Replace("\r\n", "");
        }

        /// <summary>
        /// Text of the element, or null when the reply has none.
        /// </summary>
        public static string Text(XmlDocument doc, string xpath)
        {
            XmlNode nodetemp = doc.SelectSingleNode(xpath);
            return nodetemp == null ? null : nodetemp.InnerText;
        }
    }
}

/*
 * Defines the request and reply carriers for calls to seal, login and timestamp services. Each one
 * turns its fields into a request body or fills its fields from a reply. The IParamIn types build
 * a body in ToParamInStream: the login one as a URL-encoded form string, GetStreamFromWebParamIn
 * as an empty string, and the seal ones by DER-encoding a request object and Base64-encoding it.
 * The IParamOut types read the reply stream in ParseParamOutStream, either as an XML document
 * loaded with no resolver or as Base64 text holding one ASN.1 sequence. Three of them check a
 * signature against a key from the svrpubkey-sign app setting and return -1 when it fails. The
 * remaining classes are JSON shapes read and written with Newtonsoft.Json, where public lowercase
 * properties over private fields set the JSON key names.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;

using Newtonsoft.Json;

using System.Net.Sockets;

using HxSignSeal;
using System.Configuration;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkcs;
using Newtonsoft.Json.Linq;

namespace SealServer
{
    /// <summary>
    /// 获取用户印章列表
    /// </summary>
    public class GetUserSealParamOut : IParamOut
    {
        /// <summary>
        /// Filled by ParseParamOutStream; every field stays null until that runs.
        /// </summary>
        public string m_strRetCode;
        public string m_strShow;
        public string m_strUserId;
        public string m_strUserName;
        public string m_strRetMsg;
        /// <summary>
        /// Holds SealInfo objects from seallist/seal in document order, or an empty ArrayList when
        /// the reply lists none.
        /// </summary>
        public System.Collections.ArrayList m_alSealInfo;
        public System.Collections.ArrayList m_specSealInfo; // 特殊印章列表
        public string m_strUpdateTime;
        /// <summary>
        /// Set to "1" when the reply has no SealShowFlag element, otherwise the element text as it
        /// stands.
        /// </summary>
        public string m_strSealShowFlag;

        /// <summary>
        /// One seal entry; every field is the raw element text, so width, height and the two flags
        /// are not parsed into numbers or booleans.
        /// </summary>
        public class SealInfo
        {
            public string m_strId;
            public string m_strName;
            public string m_strIsDefault;
            public string m_strIsRemote;
            public string m_strWidth;
            public string m_strHeight;
        }

        /// <summary>
        /// Reads the whole XML reply and fills the fields above, returning 0 once it ends. The
        /// retcode, retmsg, show, user/userId, user/userName and user/updateTime elements must
        /// exist, because SelectSingleNode returns null for a missing node and the InnerText read
        /// then throws instead of giving a return code.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            // Load Xml
            XmlDocument doc = new XmlDocument();
            // With no resolver set, external DTDs and entities named in the reply are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(res);

            // 筛选结点 retcode
            XmlNode nodetemp = doc.SelectSingleNode("//retcode");
            // Only CR LF pairs are removed; a lone LF or surrounding spaces stay in the code.
            m_strRetCode = nodetemp.InnerText.Replace("\r\n", "");

            nodetemp = doc.SelectSingleNode("//retmsg");
            m_strRetMsg = nodetemp.InnerText;

            // 筛选结点 show
            nodetemp = doc.SelectSingleNode("//show");
            m_strShow = nodetemp.InnerText;

            // userId
            nodetemp = doc.SelectSingleNode("//user/userId");
            m_strUserId = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//user/userName");
            m_strUserName = nodetemp.InnerText;

            // UserSealList
            XmlNodeList nodelist = doc.SelectNodes("//seallist/seal");
            // The '//' prefix matches seallist elements anywhere in the document. Each seal child
            // must hold id, name, isDefault, isRemote, width and height, or the InnerText read
            // throws.
            if (nodelist != null)
            {
                // A new list is made on each call, so parsing a second reply replaces the seals
                // instead of appending to them.
                m_alSealInfo = new ArrayList();
                foreach (XmlNode n in nodelist)
                {
                    SealInfo sinfo = new SealInfo();

                    nodetemp = n.SelectSingleNode("id");
                    sinfo.m_strId = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("name");
                    sinfo.m_strName = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("isDefault");
                    sinfo.m_strIsDefault = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("isRemote");
                    sinfo.m_strIsRemote = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("width");
                    sinfo.m_strWidth = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("height");
                    sinfo.m_strHeight = nodetemp.InnerText;

                    m_alSealInfo.Add(sinfo);
                }
            }

            // Special seals reuse SealInfo and the same six child elements, but are kept in their
            // own list.
            nodelist = doc.SelectNodes("//seallist/specialSeal");
            if (nodelist != null)
            {
                m_specSealInfo = new ArrayList();
                foreach (XmlNode n in nodelist)
                {
                    SealInfo sinfo = new SealInfo();

                    nodetemp = n.SelectSingleNode("id");
                    sinfo.m_strId = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("name");
                    sinfo.m_strName = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("isDefault");
                    sinfo.m_strIsDefault = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("isRemote");
                    sinfo.m_strIsRemote = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("width");
                    sinfo.m_strWidth = nodetemp.InnerText;

                    nodetemp = n.SelectSingleNode("height");
                    sinfo.m_strHeight = nodetemp.InnerText;

                    m_specSealInfo.Add(sinfo);
                }
            }

            // updateTime
            nodetemp = doc.SelectSingleNode("//user/updateTime");
            m_strUpdateTime = nodetemp.InnerText;

            // SealShowFlag
            nodetemp = doc.SelectSingleNode("//SealShowFlag");
            // Unlike the other single nodes read here, SealShowFlag may be absent.
            if (nodetemp == null)
            {
                m_strSealShowFlag = "1";
            }
            else
            {
                m_strSealShowFlag = nodetemp.InnerText;
            }

            return 0;
        }
    }

    /// <summary>
    /// Carries login credentials and turns them into a form body of two URL-encoded values.
    /// </summary>
    public class SSOLoginParamIn : IParamIn
    {
        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        private string _UserPwd;
        public string UserPwd
        {
            get { return _UserPwd; }
            set { _UserPwd = value; }
        }

        /// <summary>
        /// Percent-encodes a string in form style: letters, digits and - _ . ! * ( ) stay as they
        /// are, a space becomes '+', and every other UTF-8 byte becomes %XX with upper-case hex.
        /// Null and empty input come back unchanged.
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // safeCount counts characters that pass through unchanged and spaceCount counts spaces.
            // Together they are the characters that each take exactly one output byte.
            int safeCount = 0;
            int spaceCount = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                if (IsUrlSafeChar(ch))
                {
                    safeCount++;
                }
                else if (ch == ' ')
                {
                    spaceCount++;
                }
            }
            // When every character takes one byte, no buffer is needed: the string is returned as
            // is, or with only its spaces swapped for '+'.
            int oneByteCount = safeCount + spaceCount;
            if (oneByteCount == value.Length)
            {
                if (spaceCount != 0)
                {
                    return value.Replace(' ', '+');
                }
                return value;
            }
            // Each remaining UTF-8 byte grows from one byte to three ("%XX"), so the buffer needs
            // two extra bytes per such byte. For "a b/": byteCount 4, oneByteCount 3,
            // encodedByteCount 1, extraByteCount 2, buffer 6 bytes, and the result is "a+b%2F".
            // For "é" (two UTF-8 bytes): oneByteCount 0, extraByteCount 4, buffer 6 bytes, and the
            // result is "%C3%A9".
            int byteCount = Encoding.UTF8.GetByteCount(value);
            int encodedByteCount = byteCount - oneByteCount;
            int extraByteCount = encodedByteCount * 2;
            byte[] buffer = new byte[byteCount + extraByteCount];
            // The raw bytes are written extraByteCount bytes into the same buffer that receives
            // the output. Encoding then runs front to back in place. The write position only
            // reaches the read position once all the extra room is used up, which happens at the
            // last byte, so no unread byte is overwritten.
            Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, extraByteCount);
            GetEncodedBytes(buffer, extraByteCount, byteCount, buffer);
            // The buffer is exactly the encoded length and holds only ASCII bytes, so decoding all
            // of it gives the result with nothing trailing.
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Decides which characters pass through unchanged; space is not in this set, and callers
        /// turn it into '+' separately.
        /// </summary>
        private static bool IsUrlSafeChar(char ch)
        {
            if (IsAsciiLetter(ch) || (ch >= '0' && ch <= '9'))
            {
                return true;
            }
            switch (ch)
            {
                case '-':
                case '_':
                case '.':
                case '!':
                case '*':
                case '(':
                case ')':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks count bytes from offset and writes the encoded form from index 0 of expandedBytes,
        /// which UrlEncode passes as the same array. The caller must size that array so that every
        /// escaped byte fits.
        /// </summary>
        private static void GetEncodedBytes(byte[] originalBytes, int offset, int count, byte[] expandedBytes)
        {
            int pos = 0;
            int end = offset + count;
            for (int i = offset; i < end; i++)
            {
                byte b = originalBytes[i];
                // Casting a byte to char keeps its value, so UTF-8 lead and continuation bytes
                // (0x80 and up) never match a safe character or a space and are always escaped.
                char ch = (char)b;
                if (IsUrlSafeChar(ch))
                {
                    expandedBytes[pos++] = b;
                }
                else if (ch == ' ')
                {
                    expandedBytes[pos++] = (byte)'+';
                }
                else
                {
                    expandedBytes[pos++] = (byte)'%';
                    // High nibble first, then low nibble: for byte 0x2F this writes '2' and then
                    // 'F'.
                    expandedBytes[pos++] = (byte)ToCharUpper(b >> 4);
                    expandedBytes[pos++] = (byte)ToCharUpper(b);
                }
            }
        }

        /// <summary>
        /// Turns the low four bits of value into one upper-case hex digit. For 10, adding '0' gives
        /// 58, which is past '9' (57), so adding 'A' - 58 (that is, 7) gives 65, 'A'. For 7 the
        /// result is simply '7'.
        /// </summary>
        public static char ToCharUpper(int value)
        {
            value &= 0xF;
            value += '0';
            if (value > '9')
            {
                value += 'A' - ('9' + 1);
            }
            return (char)value;
        }

        public static bool IsAsciiLetter(char c)
        {
            // OR with 0x20 folds 'A'-'Z' onto 'a'-'z', and the unsigned subtraction turns anything
            // below 'a' into a huge number, so one comparison checks both ends. '@' (0x40) becomes
            // 0x60, which wraps below 'a' and gives false; '[' becomes '{', 26 past 'a', which
            // also gives false.
            return (uint)((c | 0x20) - 'a') <= 'z' - 'a';
        }

        /// <summary>
        /// UrlEncode passes a null or empty value through, and string.Format writes null as
        /// nothing, giving for example "username=&amp;password=x".
        /// </summary>
        public string ToParamInStream()
        {
            string username = UrlEncode(_UserName);
            string password = UrlEncode(_UserPwd);

            return string.Format("username={0}&password={1}", username, password);
        }
    }

    public class SSOLoginParamOut : IParamOut
    {
        // /sso/oauth2.0/doAuthentication（登录验证接口）
        public string m_strUserId;      // 用户ID
        public string m_strUserName;    // 用户名
        public string m_strPhoneNumber; // 电话
        public string m_strPushCheckCode;      // 推送授权码
        public string m_strReCommendNo; // 返回推荐码
        public string m_strTGT;
        public string m_strToken;

        public string m_strResult;
        public string m_strDescription;

        /// <summary>
        /// Reads the login reply XML. head/result, head/description and every body element selected
        /// here must exist, because each InnerText read on a missing node throws. Always returns 0,
        /// so the outcome is carried only in m_strResult and m_strDescription.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            // Load Xml
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(res);

            // 筛选结点 result
            XmlNode nodetemp = doc.SelectSingleNode("//head/result");
            // As with retcode above, only CR LF pairs are stripped.
            m_strResult = nodetemp.InnerText.Replace("\r\n", "");

            nodetemp = doc.SelectSingleNode("//head/description");
            m_strDescription = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/userBasicInfo/userId");
            m_strUserId = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/userBasicInfo/username");
            m_strUserName = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/userBasicInfo/phonenum");
            m_strPhoneNumber = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/userBasicInfo/pushcheckcode");
            m_strPushCheckCode = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/userBasicInfo/recommendNo");
            m_strReCommendNo = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/tgt");
            m_strTGT = nodetemp.InnerText;

            nodetemp = doc.SelectSingleNode("//body/token");
            m_strToken = nodetemp.InnerText;

            return 0;
        }
    }

    /// <summary>
    /// Supplies an empty request body.
    /// </summary>
    public class GetStreamFromWebParamIn : IParamIn
    {
        public string ToParamInStream()
        {
            return ("");
        }
    }

    public class GetStreamFromWebParamOut : IParamOut
    {
        /// <summary>
        /// Holds the reply stream object itself, not its data. Whoever created that stream still
        /// decides when it closes, so it has to be read before then.
        /// </summary>
        public System.IO.Stream m_stream;

        public int ParseParamOutStream(Stream res)
        {
            // Nothing is read from the stream here, and the method always returns 0.
            m_stream = res;

            return 0;
        }
    }
    
    /// <summary>
    /// Wraps the version and certificate bytes in a VerifyStrRequest.
    /// </summary>
    public class VerifyStrParamIn : IParamIn
    {
        /*指令版本*/
        public int version;
        /*用户证书*/
        public byte[] btCert;

        /// <summary>
        /// DER-encodes the request and Base64-encodes the bytes, so the body sent is plain ASCII
        /// text.
        /// </summary>
        public string ToParamInStream()
        {
            VerifyStrRequest request = new VerifyStrRequest(version, btCert);

            byte[] jmRequest = request.GetDerEncoded();
            return System.Convert.ToBase64String(jmRequest);    //Base64
        }
    }

    public class VerifyStrParamOut : IParamOut 
    {
        public CommonResponse crps;
        //随机数验签认证码
        public string strAuthCode;
        //随机数对应的签名值
        public byte[] btSignData;
        
        /// <summary>
        /// Reads the whole stream as text, Base64-decodes it and parses the first ASN.1 object,
        /// which must be a DER sequence or the cast throws. The fields are set before the signature
        /// check, so a -1 result still leaves the parsed values in place.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            StreamReader sr = new StreamReader(res);
            string resMsg = sr.ReadToEnd();
            byte[] Bytes = System.Convert.FromBase64String(resMsg);

            Asn1InputStream ais = new Asn1InputStream(Bytes);
            Asn1Sequence root = Asn1Sequence.GetInstance(ais.ReadObject());
            VerifyStrResponse response = new VerifyStrResponse((DerSequence)root);
            crps = response.Crps;
            strAuthCode = response.StrAuthCode;
            btSignData = response.BtSignData;

            // The key comes from the svrpubkey-sign app setting and goes through
            // GetSM2PubKeyPointHexString before it is used.
            string hexPubKey = ConfigurationManager.AppSettings["svrpubkey-sign"];
            string pubKeyStr = HxSM2Sharp.SM2.GetSM2PubKeyPointHexString(hexPubKey);
            // The data checked here is strAuthCode itself. A false result becomes -1, otherwise 0.
            bool bSignPass = HxSM2Sharp.SM2SignHelper.Verify_smhash(pubKeyStr, strAuthCode, btSignData);
            if (!bSignPass)
            {
                return -1;
            }
            return 0;
        }
    }

    public class GetSeSealParamIn : IParamIn
    {
        /*指令版本*/
        public int version;
        /*用户证书*/
        public byte[] btCert;
        // 随机数签名验证服务返回的认证码
        public string strAuthCode;
        // 随机数对应的签名值
        public byte[] btSignData;
        /// <summary>
        /// Its strAuthCode and btSignData have the same types as the VerifyStrParamOut fields of
        /// the same names, and all of them go into GetSeSealRequest together with the certificate.
        /// </summary>
        public string SignatureAlgorithm;
        public string ToParamInStream()
        {
            GetSeSealRequest request = new GetSeSealRequest(version, btCert, strAuthCode, btSignData, SignatureAlgorithm);
            byte[] jmRequest = request.GetDerEncoded();
            return System.Convert.ToBase64String(jmRequest);    //Base64
        }
    }

    public class GetSeSealParamOut : IParamOut
    {
        public CommonResponse crps;
        //电子印章
        public List<ESeal> listEseal;
        public string signatureAlgorithm;

        //印章获取指令的签名值
        public byte[] btSignData;
        public string strSignId;

        /// <summary>
        /// Decodes the reply the same way as VerifyStrParamOut, then copies out the seals, the
        /// algorithm, the signature and the sign ID.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            StreamReader sr = new StreamReader(res);
            string resMsg = sr.ReadToEnd();
            byte[] Bytes = System.Convert.FromBase64String(resMsg);

            Asn1InputStream ais = new Asn1InputStream(Bytes);
            Asn1Sequence root = Asn1Sequence.GetInstance(ais.ReadObject());
            GetSeSealResponse r = new GetSeSealResponse((DerSequence)root);
            crps = r.Crps;
            listEseal = r.ListEseal;
            signatureAlgorithm = r.SignatureAlgorithm;
            btSignData = r.BtSignData;
            strSignId = r.StrSignID;

            // When the list is empty, no signature is checked and 0 is returned.
            if (listEseal.Count > 0)
            {
                string hexPubKey = ConfigurationManager.AppSettings["svrpubkey-sign"];
                string pubKeyStr = HxSM2Sharp.SM2.GetSM2PubKeyPointHexString(hexPubKey);

                // The signed bytes are rebuilt as the encoding of a DER SEQUENCE holding the seals
                // in list order, so the list must keep the order the reply gave.
                Asn1EncodableVector v = new Asn1EncodableVector();
                for (int i = 0; i < listEseal.Count; ++i)
                {
                    v.Add(listEseal[i]);
                }
                DerSequence seq = new DerSequence(v);

                // A false result returns -1, with the fields already filled.
                bool bSignPass = HxSM2Sharp.SM2SignHelper.Verify_smhash(pubKeyStr, seq.GetEncoded(), btSignData);
                if (!bSignPass)
                {
                    return -1;
                }
            }
            return 0;
        }
    }

    public class SaveSignatureParamIn : IParamIn
    {
        /*指令版本*/
        public int version;
        /*随机数签名验证服务认证码*/
        public string strAuthCode;
        /*随机数对应的签名值*/
        public byte[] btSignData;

        /// <summary>
        /// Sent together with the auth code and its signature value in one SaveSignatureRequest.
        /// </summary>
        public SESignature sesign;

        public string ToParamInStream()
        {
            SaveSignatureRequest request = new SaveSignatureRequest(version, strAuthCode, btSignData, sesign);

            byte[] jmRequest = request.GetDerEncoded();
            return System.Convert.ToBase64String(jmRequest);    //Base64
        }
    }

    public class SaveSignatureParamOut : IParamOut
    {
        public CommonResponse crps;
        //本次印章获取指令签名的签名ID。
        public string strSignId;

        /// <summary>
        /// Decodes the reply the same way but checks no signature, so it returns 0 whenever
        /// decoding succeeds; the service outcome is read from crps.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            //res用字符串的方式读取出来，然后base64格式化，转成asn.1结构
            StreamReader sr = new StreamReader(res);
            string resMsg = sr.ReadToEnd();
            byte[] Bytes = System.Convert.FromBase64String(resMsg);

            Asn1InputStream ais = new Asn1InputStream(Bytes);
            Asn1Sequence root = Asn1Sequence.GetInstance(ais.ReadObject());
            SaveSignatureResponse r = new SaveSignatureResponse((DerSequence)root);
            crps = r.Crps;
            strSignId = r.StrSignId;

            return 0;
        }
    }

    public class SESealVerifyParamIn : IParamIn
    {
        /*指令版本*/
        public int version;

        //电子印章
        public ESeal eseal;
        public string SignatureAlgorithm;
        public string ToParamInStream()
        {
            // The arguments go in as version, algorithm, seal, an order that differs from the
            // field order above.
            SESealVerifyRequest request = new SESealVerifyRequest(version, SignatureAlgorithm, eseal);

            byte[] jmRequest = request.GetDerEncoded();
            return System.Convert.ToBase64String(jmRequest);    //Base64
        }
    }

    public class SESealVerifyParamOut : IParamOut
    {
        //印章验证请求的返回结果
        public ESealVerifyInfo esealvtfinfo;
        //响应指令的签名算法
        public string strsignatureAlgorithm;
        //响应指令的签名值
        public byte[] btsigndata;

        //错误信息RetMsg字段的值
        public string strRetMsg;

        /// <summary>
        /// Unlike SaveSignatureParamOut, this reply is checked against its own signature value
        /// before 0 is returned.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            //res用字符串的方式读取出来，然后base64格式化，转成asn.1结构
            StreamReader sr = new StreamReader(res);
            string resMsg = sr.ReadToEnd();
            byte[] Bytes = System.Convert.FromBase64String(resMsg);

            Asn1InputStream ais = new Asn1InputStream(Bytes);
            Asn1Sequence root = Asn1Sequence.GetInstance(ais.ReadObject());

            //要继续转成相应的结构
            SESealVerifyResponse r = new SESealVerifyResponse((DerSequence)root);
            esealvtfinfo = r.Esealvtfinfo;
            strsignatureAlgorithm = r.StrsignatureAlgorithm;
            btsigndata = r.Btsigndata;

            string hexPubKey = ConfigurationManager.AppSettings["svrpubkey-sign"];
            string pubKeyStr = HxSM2Sharp.SM2.GetSM2PubKeyPointHexString(hexPubKey);
            // The data checked is the GetEncoded output of esealvtfinfo. A false result returns
            // -1, with the fields already filled.
            bool bSignPass = HxSM2Sharp.SM2SignHelper.Verify_smhash(pubKeyStr, esealvtfinfo.GetEncoded(), btsigndata);
            if (!bSignPass)
            {
                return -1;
            }
            return 0;
        }
    }

    public class SESealErrorLogParamIn : IParamIn
    {
        /**
        userCert 用户证书
        strOptType 客户端操作类型
        strErrorContent 错误内容
        strMac 印章APP当前的MAC地址
         */

        //用户证书
        public byte[] btCert;

        //客户端操作类型
        public string strOptType;

        //错误内容
        public string strErrorContent;

        //印章APP当前的MAC地址
        public string strMac;

        public string ToParamInStream()
        {
            // All four fields go into the request as they stand.
            SESealErrorlogRequest request = new SESealErrorlogRequest(btCert, strOptType, strErrorContent, strMac);

            byte[] jmRequest = request.GetDerEncoded();
            return System.Convert.ToBase64String(jmRequest);    //Base64
        }
    }

    /// <summary>
    /// Keeps the version, code and message of the reply as separate fields instead of a
    /// CommonResponse object.
    /// </summary>
    public class SESealErrorLogParamOut : IParamOut
    {
        //印章服务接口规范版本
        public int Version;
        //本次指令执行的返回值
        public int RetCode;
        //返回的描述信息
        public string strRetMsg;

        /// <summary>
        /// Reads the reply as a bare CommonResponse and copies out its version, code and message.
        /// It returns 0 once decoding succeeds, whatever RetCode holds.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            //res用字符串的方式读取出来，然后base64格式化，转成asn.1结构
            StreamReader sr = new StreamReader(res);
            string resMsg = sr.ReadToEnd();
            byte[] Bytes = System.Convert.FromBase64String(resMsg);

            Asn1InputStream ais = new Asn1InputStream(Bytes);
            Asn1Sequence root = Asn1Sequence.GetInstance(ais.ReadObject());
            //要继续转成相应的结构
            CommonResponse r = new CommonResponse((DerSequence)root);
            Version = r.Version;
            RetCode = r.IRetCode;
            strRetMsg = r.StrRetMsg;

            return 0;
        }
    }

    public class SERevokeSignatureParamIn : IParamIn
    {
        //电子签章Id，电子签章唯一编号
        public string strSignId;

        //印章APP当前的MAC地址
        public string strMac;

        public string ToParamInStream()
        {
            SERevokeRevokeRequest request = new SERevokeRevokeRequest(strSignId, strMac);

            byte[] jmRequest = request.GetDerEncoded();
            return System.Convert.ToBase64String(jmRequest);    //Base64
        }
    }

    public class SERevokeSignatureParamOut : IParamOut
    {
        //印章服务接口规范版本
        public int Version;
        //本次指令执行的返回值
        public int RetCode;
        //返回的描述信息
        public string strRetMsg;

        /// <summary>
        /// Same decoding as SESealErrorLogParamOut, with the same 0 result whenever decoding
        /// succeeds.
        /// </summary>
        public int ParseParamOutStream(Stream res)
        {
            //res用字符串的方式读取出来，然后base64格式化，转成asn.1结构
            StreamReader sr = new StreamReader(res);
            string resMsg = sr.ReadToEnd();
            byte[] Bytes = System.Convert.FromBase64String(resMsg);

            Asn1InputStream ais = new Asn1InputStream(Bytes);
            Asn1Sequence root = Asn1Sequence.GetInstance(ais.ReadObject());
            //要继续转成相应的结构
            CommonResponse r = new CommonResponse((DerSequence)root);
            Version = r.Version;
            RetCode = r.IRetCode;
            strRetMsg = r.StrRetMsg;

            return 0;
        }
    }

    /// <summary>
    /// Result of a seal status query in JSON. Newtonsoft.Json serializes public properties, so the
    /// keys are success, msg and logId rather than the private field names.
    /// </summary>
    public class GetSignjudgmentOut
    {

        //成功为ture 失败为false
        private string Success;
        //取消为cancel
        private string Msg;
        private string LogId;

        /// <summary>
        /// 是否成功
        /// </summary>
        public string success { get => Success; set => Success = value; }
        /// <summary>
        /// 不成功的失败原因
        /// </summary>
        public string msg { get => Msg; set => Msg = value; }
        /// <summary>
        /// 记录日志的ID
        /// </summary>
        public string logId { get => LogId; set => LogId = value; }

    }
    /// <summary>
    /// Base for the JSON request types. ToJsonString serializes the runtime object, so a derived
    /// instance gives its own properties even when called through a base reference.
    /// </summary>
    public class SignJuanParam
    {
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses a GetSignjudgmentOut; malformed JSON gives an empty object with every property
        /// null instead of throwing.
        /// </summary>
        public GetSignjudgmentOut FromJsonString(string json)
        {
            try
            {
                return (GetSignjudgmentOut)JsonConvert.DeserializeObject(json, typeof(GetSignjudgmentOut));
            }
            catch
            {
                return new GetSignjudgmentOut();
            }
        }

    }

    /// <summary>
    /// 查询印章状态
    /// </summary>
    public class GetSignjudgmentIn : SignJuanParam
    {
        //印章ID标识
        private string SealId;
        private string DocName;
        //印章APP当前的MAC地址
        private string MacAddress;

        public string sealId { get => SealId; set => SealId = value; }
        public string docName { get => DocName; set => DocName = value; }
        public string macAddress { get => MacAddress; set => MacAddress = value; }

        /// <summary>
        /// Declares the same ToJsonString and FromJsonString as SignJuanParam and so hides them;
        /// both versions have the same bodies, so the result is the same whichever one a call
        /// reaches.
        /// </summary>
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public GetSignjudgmentOut FromJsonString(string json)
        {
            try
            {
                return (GetSignjudgmentOut)JsonConvert.DeserializeObject(json, typeof(GetSignjudgmentOut));
            }
            catch
            {
                return new GetSignjudgmentOut();
            }
        }

    }

    /// <summary>
    /// 获取时间戳
    /// </summary>
    public class GetTimeStampIParamIn : SignJuanParam
    {
        private string Appid;
        private string Time;
        private string Signature;
        private string Hash;
        private string Alg;
        private string Tsq;

        public string appid { get => Appid; set => Appid = value; }
        public string time { get => Time; set => Time = value; }
        public string signature { get => Signature; set => Signature = value; }
        public string hash { get => Hash; set => Hash = value; }
        public string alg { get => Alg; set => Alg = value; }
        public string tsq { get => Tsq; set => Tsq = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Reads the JSON into a new instance, then hands that instance and this to
        /// HxUtil.PropertiesCopy. Returns 0 when nothing throws and -1 for any exception, bad JSON
        /// included.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetTimeStampIParamIn p = (GetTimeStampIParamIn)JsonConvert.DeserializeObject(json, typeof(GetTimeStampIParamIn));
                HxPdfSignLib.HxUtil.PropertiesCopy(this, p);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Wraps one string under the JSON key value.
    /// </summary>
    public class GetDataBase64
    {
        private string Value;

        public string value { get => Value; set => Value = value; }
    }

    /// <summary>
    /// 获取时间戳返回结果
    /// </summary>
    public class GetTimeStampIparamOut : IParamOutJson
    {
        //返回业务数据
        private GetDataBase64 Data;

        //业务错误内容部分，应用详细错误信息
        private string Errorcode;

        //业务响应码
        private string Rslt;

        //业务错误内容部分，对错误内容的描述
        private string Errormsg;

        public GetDataBase64 data { get => Data; set => Data = value; }
        public string errorcode { get => Errorcode; set => Errorcode = value; }
        public string rslt { get => Rslt; set => Rslt = value; }
        public string errormsg { get => Errormsg; set => Errormsg = value; }

        /// <summary>
        /// Same pattern as GetTimeStampIParamIn.FromJsonString: 0 when nothing throws, -1 on any
        /// exception.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetTimeStampIparamOut p = (GetTimeStampIparamOut)JsonConvert.DeserializeObject(json, typeof(GetTimeStampIparamOut));
                HxPdfSignLib.HxUtil.PropertiesCopy(this, p);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// JSON body with the keys data, type and base64TimeStamp.
    /// </summary>
    public class VerifyTimeStamp : SignJuanParam
    {

        private string Data;

        private string Type;
        private string Base64TimeStamp;

        public string data { get => Data; set => Data = value; }
        public string type { get => Type; set => Type = value; }
        public string base64TimeStamp { get => Base64TimeStamp; set => Base64TimeStamp = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
        public int FromJsonString(string json)
        {
            try
            {
                VerifyTimeStamp p = (VerifyTimeStamp)JsonConvert.DeserializeObject(json, typeof(VerifyTimeStamp));
                HxPdfSignLib.HxUtil.PropertiesCopy(this, p);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// 获取随机数
    /// </summary>
    public class GetCreateqrcode : SignJuanParam
    {
        /// <summary>
        /// 产生随机数接口参考文档-4.1创建签名二维码接口规范.pdf
        /// 在请求方传来的appid和在hjcstyle.xml中的APIGetJuanAppID相等的情况下，获取的appid为APIGetJuanAppID
        /// 在请求方传来的appid和在hjcstyle.xml中的APIGetJuanAppID不相等的情况下，获取的appid为APIGetJuanAppID_1
        /// </summary>
        private string Appid;

        private string Secret;
        private string Time;
        private string Hashdata;
        private string Type;
        /// <summary>
        /// Nested object, written as a JSON object under reqData, or as null when it is not set.
        /// </summary>
        private Reqdata ReqData;
        private string CertSn;

        public string appid { get => Appid; set => Appid = value; }
        public string secret { get => Secret; set => Secret = value; }
        public string time { get => Time; set => Time = value; }
        public string hashdata { get => Hashdata; set => Hashdata = value; }
        public string type { get => Type; set => Type = value; }
        public Reqdata reqData { get => ReqData; set => ReqData = value; }
        public string certSn { get => CertSn; set => CertSn = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Static, unlike the timestamp classes: it returns a new instance, or an empty one when
        /// the JSON cannot be parsed.
        /// </summary>
        public static GetCreateqrcode FromJsonString(string json)
        {
            try
            {
                return (GetCreateqrcode)JsonConvert.DeserializeObject(json, typeof(GetCreateqrcode));
            }
            catch
            {
                return new GetCreateqrcode();
            }
        }
    }

    /// <summary>
    /// Nested request part with the keys hashData and toBeSign.
    /// </summary>
    public class Reqdata
    {
        private string HashData;
        private string ToBeSign;

        public string hashData { get => HashData; set => HashData = value; }
        public string toBeSign { get => ToBeSign; set => ToBeSign = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Reqdata FromJsonString(string json)
        {
            try
            {
                return (Reqdata)JsonConvert.DeserializeObject(json, typeof(Reqdata));
            }
            catch
            {
                return new Reqdata();
            }
        }
    }

    /// <summary>
    /// Reply to the QR code request; every value is kept as a string.
    /// </summary>
    public class GetQrcodeParamOut : IParamOutJson
    {
        private string Rslt;
        private string Errorcode;
        private string Errormsg;
        private string Picdata;
        private string Uuid;
        private string Timeout;

        public string rslt { get => Rslt; set => Rslt = value; }
        public string errorcode { get => Errorcode; set => Errorcode = value; }
        public string errormsg { get => Errormsg; set => Errormsg = value; }
        public string picdata { get => Picdata; set => Picdata = value; }
        public string uuid { get => Uuid; set => Uuid = value; }
        public string timeout { get => Timeout; set => Timeout = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns -1 on any exception, otherwise 0 after the copy.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                GetQrcodeParamOut p = (GetQrcodeParamOut)JsonConvert.DeserializeObject(json, typeof(GetQrcodeParamOut));
                HxPdfSignLib.HxUtil.PropertiesCopy(this, p);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    public class GetdatabyuuidIn : SignJuanParam
    {
        /// <summary>
        /// 产生随机数接口参考文档-根据随机数获取签名原文和证书接口规范.pdf
        /// 在请求方传来的appid和在hjcstyle.xml中的APIGetJuanAppID相等的情况下，获取的appid为APIGetJuanAppID
        /// 在请求方传来的appid和在hjcstyle.xml中的APIGetJuanAppID不相等的情况下，获取的appid为APIGetJuanAppID_1
        /// </summary>
        private string Appid;

        private string Secret;
        private string Time;
        private string Hashdata;
        private string Uuid;
        private string CertSN;

        public string appid { get => Appid; set => Appid = value; }
        public string secret { get => Secret; set => Secret = value; }
        public string time { get => Time; set => Time = value; }
        public string hashdata { get => Hashdata; set => Hashdata = value; }
        public string uuid { get => Uuid; set => Uuid = value; }
        public string certSN { get => CertSN; set => CertSN = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static GetdatabyuuidIn FromJsonString(string json)
        {
            try
            {
                return (GetdatabyuuidIn)JsonConvert.DeserializeObject(json, typeof(GetdatabyuuidIn));
            }
            catch
            {
                return new GetdatabyuuidIn();
            }
        }
    }

    public class GetdatabyuuidOut : IParamOutJson
    {
        private string Rslt;
        private string Errorcode;
        private string Errormsg;
        /// <summary>
        /// The field shares its name with the type Data, so the property below uses this.Data to
        /// name the field.
        /// </summary>
        private Data Data;

        public string rslt { get => Rslt; set => Rslt = value; }
        public string errorcode { get => Errorcode; set => Errorcode = value; }
        public string errormsg { get => Errormsg; set => Errormsg = value; }
        public Data data { get => this.Data; set => this.Data = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public int FromJsonString(string json)
        {
            try
            {
                GetdatabyuuidOut p = (GetdatabyuuidOut)JsonConvert.DeserializeObject(json, typeof(GetdatabyuuidOut));
                HxPdfSignLib.HxUtil.PropertiesCopy(this, p);
                return 0;
            }
            catch
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Payload of GetdatabyuuidOut, found under the data key of that reply; certdata holds a nested
    /// Certdata object.
    /// </summary>
    public class Data
    {
        private string Uuid;
        private string Signdata;
        private string ToBeSigndata;
        private string Cert;
        private string Keydata;
        private Certdata Certdata;

        public string uuid { get => Uuid; set => Uuid = value; }
        public string signdata { get => Signdata; set => Signdata = value; }
        public string toBeSigndata { get => ToBeSigndata; set => ToBeSigndata = value; }
        public string cert { get => Cert; set => Cert = value; }
        public string keydata { get => Keydata; set => Keydata = value; }
        public Certdata certdata { get => this.Certdata; set => this.Certdata = value; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns an empty Data when parsing throws.
        /// </summary>
        public static Data FromJsonString(string json)
        {
            try
            {
                return (Data)JsonConvert.DeserializeObject(json, typeof(Data));
            }
            catch
            {
                return new Data();
            }
        }
    }
}

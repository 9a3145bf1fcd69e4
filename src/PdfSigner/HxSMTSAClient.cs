/*
 * Wraps BouncyCastle's RFC 3161 time-stamp classes behind an API of integer return codes and ref
 * output parameters. A caller gets a handle from STF_InitEnvironment, builds a DER request from
 * its data with STF_CreateTSRequest, posts it to a TSA with STF_GetTSHTTPResponse, and then checks
 * or reads the reply with STF_VerifyTSValidity, STF_GetTSInfo and STF_GetTSDetail before releasing
 * the handle with STF_ClearEnvironment. Every STF method except STF_InitEnvironment compares the
 * handle it is given with the one stored on the instance and returns STF_TS_INVALID_INDATA on a
 * mismatch, so the calls must follow initialisation on the same object. The TSA address and
 * credentials can also be kept as properties and round-tripped through JSON or Base64-wrapped
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Collections;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Smime;
using Org.BouncyCastle.Asn1.Cmp;
using Newtonsoft.Json;

namespace PdfSigner
{
    /// <summary>
    /// Holds one handle and optional TSA settings per instance; a second STF_InitEnvironment on the
    /// same instance replaces the stored handle, so handles issued earlier then fail every check.
    /// </summary>
    public class HxSMTSAClient
    {
        /// <summary>
        /// Item numbers passed to STF_GetTSDetail as uiItemnumber; each one selects a single field
        /// of a parsed response, and a number outside 1 to 12 matches no case, leaves the outputs
        /// untouched and still returns STF_TS_OK.
        /// </summary>
        public const uint STF_TIME_OF_STAMP = 1;                                  /*	时间戳时间        string				可选				不可更改*/
        public const uint STF_CN_OF_TSSIGNER = 2;                                 /*	时间戳签发者的CommonName        string				可选				不可更改*/
        public const uint STF_ORINGINAL_DATA = 3;                                 /*	时间戳原始数据        byte[]				可选				不可更改*/
        public const uint STF_CERT_OF_TSSERVER = 4;                               /*	时间戳服务器签名证书        byte[]				必填(用于发送请求)				可更改*/
        public const uint STF_CERTCHAIN_OF_TSSERVER = 5;                          /*	时间戳服务器签名证书链        byte[]				可选				可更改*/
        public const uint STF_SOURCE_OF_TIME = 6;                                 /*	时间源        string				可选				不可更改*/
        public const uint STF_TIME_PRECISION = 7;                                 /*	时间精度        string				可选				不可更改*/
        public const uint STF_RESPONSE_TYPE = 8;                                  /*	响应类型        int32_t				可选				不可更改*/
        public const uint STF_SUBJECT_COUNTRY_OF_TSSIGNER = 9;                    /*	时间戳签发者国家信息(2位)        string				可选				不可更改*/
        public const uint STF_SUBJECT_ORGNIZATION_OF_TSSIGNER = 10;               /*	时间戳签发者组织信息        string				可选				不可更改*/
        public const uint STF_SUBJECT_CITY_OF_TSSIGNER = 11;                      /*	时间戳签发者城市信息        string				可选				不可更改*/
        public const uint STF_SUBJECT_EMAIL_OF_TSSIGNER = 12;                     /*	时间戳签发者邮箱        string				可选				不可更改*/

        /* Possible Algorithm of TimeStampRequest */
        public const string ALG_OID_SM3 = "1.2.156.10197.1.401"; 	/* SM3 摘要 */
        public const string ALG_OID_SM3_SM2 = "1.2.156.10197.1.501";/* SM3withSM2 签名 */

        /// <summary>
        /// Algorithm identifiers passed as uiHashAlgID or uiSignatureAlgID; STF_CreateTSRequest
        /// accepts SGD_SM3 only and returns STF_TS_INVALID_ALG for every other value.
        /// </summary>
        public const uint SGD_SM3 = 1;
        public const uint SGD_SHA1 = 2;
        public const uint SGD_SHA256 = 4;
        public const uint SGD_SM2_1 = 0x00020100;

        /* Return Code */
        public const uint STF_TS_OK = 0x00000000;
        /// <summary>
        /// Every failure code returned by this class comes from this range, and STF_TS_OK is the
        /// only success value.
        /// </summary>
        public const uint STF_TS_ERROR_BASE = 0x04000000;
        public const uint STF_TS_INDATA_TOOLONG = 0x04000001;    /* 输入参数过长 */
        public const uint STF_TS_NOT_ENOUGH_MEMORY = 0x04000002;    /* 输入缓冲区长度不够，返回时参数中存储需要的 buffer 长度 */
        public const uint STF_TS_SERVER_ERROR = 0x04000003;    /* 时运器返回错误 */
        public const uint STF_TS_MALFORMAT = 0x04000004;    /* 发送的信息格式错误 */
        public const uint STF_TS_INVALID_ITEM = 0x04000005;    /* 属性值错误 */
        public const uint STF_TS_INVALID_SIGNATURE = 0x04000006;    /* 错误的签名 */
        public const uint STF_TS_INVALID_ALG = 0x04000007;    /* 不支持的算法 */
        public const uint STF_TS_INVALID_REQUEST = 0x04000008;    /* 各种其他错误 */
        public const uint STF_TS_INVALID_DATAFORMAT = 0x04000009;    /* 未知的数据格式 */
        public const uint STF_TS_TIME_NOT_AVAILABLE = 0x0400000A;    /* 时运器的时钟不同步 */
        /// <summary>
        /// Returned by STF_VerifyTSValidity when the server's fail-info value is 15.
        /// </summary>
        public const uint STF_TS_UNACCEPTED_POLICY = 0x0400000B;    /* 函数参数错误 */
        public const uint STF_TS_UNACCEPTED_EXTENSION = 0x0400000C;    /* 不支持的扩展项 */
        public const uint STF_TS_ADDINFO_NOT_AVAILBLE = 0x0400000D;    /* 附加信息错误 */
        public const uint STF_TS_SYSTEM_FAILURE = 0x0400000E;    /* 系统操作失败，如：系统缺少某些必要资源 */
        /// <summary>
        /// Returned by every STF method when its handle argument differs from the stored one, and
        /// by STF_CreateTSRequest when its buffers or lengths are invalid.
        /// </summary>
        public const uint STF_TS_INVALID_INDATA = 0x04000801;    /* 请先调用 STF_InitEnvironment 函数初始化 handle */

        /// <summary>
        /// Set and read only through the properties, and reset to empty strings by
        /// STF_ClearEnvironment; STF_GetTSHTTPResponse takes its URL and credentials as arguments
        /// instead of reading these fields.
        /// </summary>
        private string tsaUrl;
        private string tsaUserName;
        private string tsaUserPwd;
        /// <summary>
        /// Pointer from the latest STF_InitEnvironment call; it is IntPtr.Zero before
        /// initialisation and after STF_ClearEnvironment, and every STF method compares its handle
        /// argument with it.
        /// </summary>
        private IntPtr hTsaHandle;

        public string TsaUrl
        {
            get { return tsaUrl; }
            set { tsaUrl = value; }
        }

        public string TsaUserName
        {
            get { return tsaUserName; }
            set { tsaUserName = value; }
        }

        /// <summary>
        /// The password is stored as plain text and is written out by ToJsonString and
        /// ToBase64String together with the URL and user name, because Json.NET writes public
        /// properties by default.
        /// </summary>
        public string TsaUserPwd
        {
            get { return tsaUserPwd; }
            set { tsaUserPwd = value; }
        }

        /// <summary>
        /// 序列化成json字符串
        /// </summary>
        /// <returns></returns>
        public string ToJsonString()
        {
            // Json.NET writes the public properties TsaUrl, TsaUserName and TsaUserPwd, but not
            // the private handle field or the constants, so a restored object carries no usable
            // handle.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// 解析反序列化
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static HxSMTSAClient FromJsonString( string json )
        {
            // A default instance is prepared first, so malformed JSON gives an object whose
            // properties are all null instead of an exception, because the empty catch swallows
            // every deserialisation error.
            HxSMTSAClient objCus = new HxSMTSAClient();
            try
            {
                // A literal JSON null deserialises to null, so the method can still return null
                // despite the default instance.
                objCus = (HxSMTSAClient)JsonConvert.DeserializeObject(json, typeof(HxSMTSAClient));
            }
            catch
            {
            }
            return objCus;
        }

        /// <summary>
        /// 先序列化成json，然后转成b64
        /// </summary>
        /// <returns></returns>
        public string ToBase64String()
        {
            // Encoding.Default turns the JSON into bytes before Base64, so FromBase64String must
            // run under the same default encoding to read non-ASCII values back unchanged.
            return Convert.ToBase64String(Encoding.Default.GetBytes(JsonConvert.SerializeObject(this)));
        }

        public static HxSMTSAClient FromBase64String( string p_strB64String)
        {
            // Convert.FromBase64String sits outside the try, so text that is not valid Base64
            // throws a FormatException to the caller, while bad JSON inside valid Base64 gives an
            // empty instance, as in FromJsonString.
            string json = Encoding.Default.GetString(Convert.FromBase64String(p_strB64String));
            HxSMTSAClient objCus = new HxSMTSAClient();
            try
            {
                objCus = (HxSMTSAClient)JsonConvert.DeserializeObject(json, typeof(HxSMTSAClient));
            }
            catch
            {
            }
            return objCus;
        }

        /* initial environment

	* parameter:

		* IN	void

		* OUT	void

	* return:

		* Success: 0x00000000L

		* otherwise: Other value
        */
        public uint STF_InitEnvironment(ref IntPtr phTSHandle)
        {
            // Allocates a 10-byte unmanaged block whose address serves only as an identity token;
            // the block's contents are not read or written in this class. The caller and
            // hTsaHandle receive the same pointer, and a later call overwrites the stored value,
            // so only the newest handle passes the checks.
            phTSHandle = Marshal.AllocHGlobal(10);
            hTsaHandle = phTSHandle;
            return STF_TS_OK;
        }

        /*Destroy environment

	* remark: If the handle is not the initialized one, the function will return STF_TS_INVALID_INDATA

	* parameter:

		* IN	void

		* OUT	void

	* return:

		* Success: 0x00000000L

		* otherwise: Other value*/
        public uint STF_ClearEnvironment(ref IntPtr phTSHandle)
        {
            // A zero handle, or any handle other than the stored one, is rejected before
            // FreeHGlobal, so only this instance's own pointer is freed, and a second clear with
            // the now-zeroed variable returns STF_TS_INVALID_INDATA.
            if (phTSHandle == IntPtr.Zero || phTSHandle != hTsaHandle)
            {
                return STF_TS_INVALID_INDATA;
            }
            Marshal.FreeHGlobal(phTSHandle);
            // Both the caller's variable and the stored field are zeroed, and the TSA settings are
            // reset to empty strings, which puts the instance back in its uninitialised state.
            phTSHandle = IntPtr.Zero;
            hTsaHandle = IntPtr.Zero;
            tsaUrl = "";
            tsaUserName = "";
            tsaUserPwd = "";
            return STF_TS_OK;
        }

        /*create request package

	* remark:

	* parameter:

		* IN	null

        * IN	pucInData 需要印戳的数据

        * IN	uiInDataLength 待印戳数据的长度

        * IN	uiReqType 请求类型为，0：包含证书，1：不包含证书

        * IN	pucTSExt：请求类型扩展，现暂置空

        * IN	uiTSExtLength:扩展信息长度

        * IN	uiHashAlgID: 摘要算法标识，SGD_SM3

		* OUT	pucTSRequest：返回的DER编码的TSRequest

        * OUT pucTSRequestLength:返回的DER编码的TSRequest长度

	* return:

		* Success: 0x00000000L

		* otherwise: Other value*/
        public uint STF_CreateTSRequest(IntPtr hTSHandle, byte[] pucInData, uint uiInDataLength, uint uiReqType, byte[] pucTSExt, uint uiTSExtLength, uint uiHashAlgID, ref byte[] pucTSRequest, ref uint uiTSRequestLength)
        {
            // Both arrays must exist and be at least as long as their stated lengths. For example,
            // a 100-byte pucInData with uiInDataLength 40 passes and only its first 40 bytes are
            // hashed, while uiInDataLength 120 is rejected. pucTSRequest only needs to be a
            // non-null array of at least uiTSRequestLength bytes, because it is replaced below.
            if (hTSHandle != hTsaHandle || pucInData == null || pucTSRequest == null || pucInData.Length<uiInDataLength || pucTSRequest.Length<uiTSRequestLength)
            {
                return STF_TS_INVALID_INDATA;
            }
            // Any extension array, even an empty one, gives STF_TS_UNACCEPTED_EXTENSION before any
            // hashing.
            if (pucTSExt != null)
            {
                return STF_TS_UNACCEPTED_EXTENSION;
            }
            string hashName;
            // Only SGD_SM3 maps to a BouncyCastle digest name; every other identifier returns
            // STF_TS_INVALID_ALG.
            switch(uiHashAlgID)
            {
                case SGD_SM3:
                    hashName = "SM3";
                    break;
                default:
                    return STF_TS_INVALID_ALG;
            }
            // The request carries the SM3 hash of the data, not the data itself; the same name
            // later supplies the digest OID placed in the request's message imprint.
            IDigest md = DigestUtilities.GetDigest(hashName);
            md.BlockUpdate(pucInData, 0, (int)uiInDataLength);
            byte[] messageDigest = new byte[md.GetDigestSize()];
            md.DoFinal(messageDigest, 0);
            
            TimeStampRequestGenerator tsqGnrt = new TimeStampRequestGenerator();
            // uiReqType 0 asks the TSA to include its certificate in the reply, which the
            // signer-certificate lookups in STF_GetTSDetail and in STF_VerifyTSValidity (when no
            // certificate is supplied) depend on; any other value asks the TSA to leave the
            // certificate out.
            if (uiReqType == 0)
                tsqGnrt.SetCertReq(true);
            else tsqGnrt.SetCertReq(false);
            // The nonce adds the clock ticks to the system tick count; TimeStampResponse.Validate
            // in STF_GetTSHTTPResponse compares the nonce echoed in the reply with this one, which
            // ties each reply to its request.
            BigInteger nonce = BigInteger.ValueOf(DateTime.Now.Ticks + System.Environment.TickCount);
            TimeStampRequest request = tsqGnrt.Generate(DigestUtilities.GetObjectIdentifier(hashName).Id, messageDigest, nonce);
            
            // The caller's buffer is replaced by the DER encoding and the length is updated to
            // match, so the size of the buffer passed in does not limit the output.
            pucTSRequest = request.GetEncoded();
            uiTSRequestLength = (uint)pucTSRequest.Length;
            return STF_TS_OK;
        }

        /*
    send request package and get response

	* remark:

	* parameter:

		* IN	pucTSRequest DER编码的TSRequest

        * IN	tsaURL 时间戳服务器URL地址

        * IN	tsaUsername 时间戳服务器用户名

        * IN	tsaPassword 时间戳服务器用户密码

        * OUT	pucTSResponse 服务器返回的DER编码的TSResponse

	* return:

		* Success: 0x00000000L

		* otherwise: Other value*/
        public uint STF_GetTSHTTPResponse(IntPtr hTSHandle, byte[] pucTSRequest, string tsaURL, string tsaUsername, string tsaPassword, ref byte[] pucTSResponse)
        {
            // Only the handle is checked here; the request bytes must still be a valid DER
            // time-stamp request, because they are parsed again below for validation.
            if (hTSHandle != hTsaHandle)
            {
                return STF_TS_INVALID_INDATA;
            }
            // The DER request is sent as the raw POST body, with the time-stamp query content type
            // and an exact Content-Length.
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(tsaURL);
            httpReq.ContentLength = pucTSRequest.Length;
            httpReq.ContentType = "application/timestamp-query";
            httpReq.Method = "POST";

            // Basic authentication is added only for a non-empty user name; a null password
            // concatenates as an empty string, so user "a" with no password becomes the Base64 of
            // "a:".
            if (tsaUsername != null && (!tsaUsername.Equals("")))
            {
                string usrPwd = tsaUsername + ":" + tsaPassword;
                //最终credentials字符串为"UserName:Password"经Base64编码后的字符串
                usrPwd = Convert.ToBase64String(Encoding.Default.GetBytes(usrPwd), Base64FormattingOptions.None);
                httpReq.Headers["Authorization"] = "Basic " + usrPwd;
            }
            Stream reqStream = httpReq.GetRequestStream();
            reqStream.Write(pucTSRequest, 0, pucTSRequest.Length);
            reqStream.Close();

            HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
            // A completed response with any status other than 200 OK is reported as
            // STF_TS_TIME_NOT_AVAILABLE, and its body is not read.
            if (httpResp.StatusCode != HttpStatusCode.OK)
            {
                return STF_TS_TIME_NOT_AVAILABLE;
            }
            Stream inStream = httpResp.GetResponseStream();
            MemoryStream bytestream = new MemoryStream();

            // The body is copied into memory in 1024-byte chunks until Read returns 0, so a reply
            // of any length is collected whole.
            Byte[] buffer = new Byte[1024];
            int bytesRead = 0;
            while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                bytestream.Write(buffer, 0, bytesRead);
            }
            inStream.Close();
            httpResp.Close();

            byte[] inBytes = bytestream.ToArray();

            // A Content-Encoding of base64, compared case-insensitively, means the body is Base64
            // text; it is decoded as ASCII back to DER before parsing.
            string encoding = httpResp.ContentEncoding;
            if (encoding != null && System.util.Util.EqualsIgnoreCase(encoding, "base64"))
            {
                inBytes = Convert.FromBase64String(Encoding.ASCII.GetString(inBytes));
            }
            // The raw reply is handed to the caller before validation, so pucTSResponse holds the
            // server's bytes even when STF_TS_MALFORMAT is returned.
            pucTSResponse = inBytes;
            // Both parsing steps sit outside the try, so bytes that are not a time-stamp request
            // or response throw to the caller; only a failed match between reply and request
            // becomes STF_TS_MALFORMAT.
            TimeStampRequest requestTst = new TimeStampRequest(pucTSRequest);
            TimeStampResponse responseTst = new TimeStampResponse(pucTSResponse);
            try
            {
                // Validate checks that the reply answers this request, for example that its nonce
                // and message imprint match, and a mismatch throws and is reported as
                // STF_TS_MALFORMAT.
                responseTst.Validate(requestTst);
            }
            catch
            {
                return STF_TS_MALFORMAT;
            }
            return STF_TS_OK;
        }

        /*verify timestamp validity

	* remark:

	* parameter:

		* IN hTSHandle	

		* IN pucTSResponse DER编码的TSResponse

        * IN uiTSResponseLength 时间戳的长度

        * IN uiHashAlgID 时间戳HASH算法: SGD_SM3，SGD_SHA1，SGD_SHA256

        * IN uiSignatureAlgID 时间戳签名算法: SGD_SM2_1，

        * IN pucTSCert 用于验证签名的证书，若为空则从印戳中获取证书进行验证

        * IN uiTSCertLength证书的长度

	* return:

		* Success: 0x00000000L

		* otherwise: Other value*/
        public uint STF_VerifyTSValidity(IntPtr hTSHandle, byte[] pucTSResponse, uint uiTSResponseLength, uint uiHashAlgID, uint uiSignatureAlgID, byte[] pucTSCert, uint uiTSCertLength)
        {
            if (hTSHandle != hTsaHandle)
            {
                return STF_TS_INVALID_INDATA;
            }

            // A refusal from the server arrives as fail-info in the response status, and it is
            // examined before the token is used.
            TimeStampResponse resp = new TimeStampResponse(pucTSResponse);
            PkiFailureInfo failInfo = resp.GetFailInfo();
            if (failInfo != null)
            {
                // The fail-info integer is compared with a fixed list of values, each returning
                // its own code; 25 and every value outside the list give STF_TS_SYSTEM_FAILURE.
                switch (failInfo.IntValue)
                {
                    case 0:
                        return STF_TS_INVALID_ALG;
                    case 2:
                        return STF_TS_INVALID_REQUEST;
                    case 5:
                        return STF_TS_INVALID_DATAFORMAT;
                    case 14:
                        return STF_TS_TIME_NOT_AVAILABLE;
                    case 15:
                        return STF_TS_UNACCEPTED_POLICY;
                    case 16:
                        return STF_TS_UNACCEPTED_EXTENSION;
                    case 17:
                        return STF_TS_ADDINFO_NOT_AVAILBLE;
                    case 25:
                        return STF_TS_SYSTEM_FAILURE;
                    default:
                        return STF_TS_SYSTEM_FAILURE;
                }
            }
            IEnumerator items = resp.TimeStampToken.ToCmsSignedData().GetSignerInfos().GetSigners().GetEnumerator();
            items.Reset();
            items.MoveNext();
            SignerInformation itsEncryptedDigest = (SignerInformation)items.Current;
            Org.BouncyCastle.Asn1.Cms.SignerInfo signerInfo = itsEncryptedDigest.ToSignerInfo();
            byte[] TSEncryptedDigest = signerInfo.EncryptedDigest.GetOctets();

            // A certificate supplied by the caller takes precedence; otherwise the certificate
            // must be present in the token itself, which is the case when the TSA included it as
            // requested by uiReqType 0.
            X509Certificate ITSCert = null;
            if (pucTSCert != null)
            {
                X509CertificateParser parser = new X509CertificateParser();
                ITSCert = parser.ReadCertificate(pucTSCert);
            }
            else
            {
                var certs = resp.TimeStampToken.GetCertificates();
                // The token's certificates are searched with its signer identifier; no match or
                // several matches leave the signer undetermined, so the method returns
                // STF_TS_MALFORMAT.
                ICollection matches = certs.EnumerateMatches(resp.TimeStampToken.SignerID).ToList();
                if (matches.Count != 1)
                {
                    return STF_TS_MALFORMAT;
                }
                // Reset and then MoveNext place the enumerator on the single match, and Current is
                // read only after that first MoveNext.
                items = matches.GetEnumerator();
                items.Reset();
                items.MoveNext();
                ITSCert = (X509Certificate)items.Current;
            }

            try
            {
                // TimeStampToken.Validate checks the token against this certificate, including its
                // signature, and any exception it throws is reported as STF_TS_INVALID_SIGNATURE.
                resp.TimeStampToken.Validate(ITSCert);
            }
            catch
            {
                return STF_TS_INVALID_SIGNATURE;
            }
            return STF_TS_OK;
        }

        /*get information from response

	* remark:

	* parameter:

		* IN pucTSResponse DER编码的TSResponse

        * IN uiTSResponseLength TSResponse长度

        * OUT pucIssuerName 印戳中的TSA
        
        * OUT puiIssuerNameLength pucIssuerName的长度

        * OUT time时间

        * OUT 时间的长度

	* return:

		* Success: 0x00000000L

		* otherwise: Other value*/
        public uint STF_GetTSInfo(IntPtr hTSHandle, byte[] pucTSResponse, uint uiTSResponseLength, ref byte[] pucIssuerName, ref uint puiIssuerNameLength, ref byte[] pucTime, ref uint puiTimeLength)
        {
            if (hTSHandle != hTsaHandle)
            {
                return STF_TS_INVALID_INDATA;
            }

            // Expects a response that carries a token; STF_VerifyTSValidity turns a server refusal
            // into a return code and can be called first for that reason.
            TimeStampResponse resp = new TimeStampResponse(pucTSResponse);

            // The TSA name is optional in a time stamp; without it the issuer name is empty.
            if (resp.TimeStampToken.TimeStampInfo.Tsa != null)
            {
                // The issuer is the DER encoding of the TSA GeneralName, not display text, so
                // callers must parse it to get a readable name.
                pucIssuerName = resp.TimeStampToken.TimeStampInfo.Tsa.GetEncoded();
                puiIssuerNameLength = (uint)(pucIssuerName.Length);
            }
            else
            {
                pucIssuerName = null;
                puiIssuerNameLength = 0;
            }

            // ToLongTimeString keeps only the time of day, in the current culture's format, so the
            // output holds no date and its text depends on machine settings; it is encoded with
            // Encoding.Default.
            pucTime = Encoding.Default.GetBytes(resp.TimeStampToken.TimeStampInfo.GenTime.ToLongTimeString());
            puiTimeLength = (uint)pucTime.Length;
            return STF_TS_OK;
        }
        /*   * enumType  
         		* STF_TIME_OF_STAMP				时间戳时间        string				
	* STF_CN_OF_TSSIGNER				时间戳签发者的CommonName        string				
	* STF_ORINGINAL_DATA				时间戳原始数据        byte[]				
	* STF_CERT_OF_TSSERVER				时间戳服务器签名证书        byte[]				
	* STF_CERTCHAIN_OF_TSSERVER			时间戳服务器签名证书链        byte[]				
	* STF_SOURCE_OF_TIME				时间源        string				
	* STF_TIME_PRECISION				时间精度        string				
	* STF_RESPONSE_TYPE				响应类型        int32_t				
	* STF_SUBJECT_COUNTRY_OF_TSSIGNER	时间戳签发者国家信息(2位)        string				
	* STF_SUBJECT_ORGNIZATION_OF_TSSIGNER	时间戳签发者组织信息        string				
	* STF_SUBJECT_CITY_OF_TSSIGNER		时间戳签发者城市信息        string				
	* STF_SUBJECT_EMAIL_OF_TSSIGNER		时间戳签发者邮箱        string				
	*/
        public uint STF_GetTSDetail
            (IntPtr hTSHandle, byte[] pucTSResponse, uint uiTSResponseLength, uint uiItemnumber, ref byte[] pucItemValue, ref uint puiItemValueLength)
        {
            if (hTSHandle != hTsaHandle)
            {
                return STF_TS_INVALID_INDATA;
            }

            // Each call parses the whole response again and returns a single item, so reading
            // several items takes several calls, each checked against the handle.
            TimeStampResponse resp = new TimeStampResponse(pucTSResponse);
            
            switch(uiItemnumber)
            {
                // Gives the same time-of-day text as STF_GetTSInfo.
                case STF_TIME_OF_STAMP:
                    pucItemValue = System.Text.Encoding.Default.GetBytes(resp.TimeStampToken.TimeStampInfo.GenTime.ToLongTimeString());
                    puiItemValueLength = (uint)pucItemValue.Length;
                    break;
                // The value is the DER-encoded TSA field of the token, read as in STF_GetTSInfo,
                // not anything taken from the signer certificate; when the field is absent the
                // result is null with length 0.
                case STF_CN_OF_TSSIGNER:
                    if (resp.TimeStampToken.TimeStampInfo.Tsa != null)
                    {
                        pucItemValue = resp.TimeStampToken.TimeStampInfo.Tsa.GetEncoded();
                        puiItemValueLength = (uint)pucItemValue.Length;
                    }
                    else
                    {
                        pucItemValue = null;
                        puiItemValueLength = 0;
                    }
                    break;
                case STF_ORINGINAL_DATA:
                    // Returns the message imprint hash that was stamped, for example the 32-byte
                    // SM3 digest for a request from STF_CreateTSRequest, not the stamped data
                    // itself.
                    pucItemValue = resp.TimeStampToken.TimeStampInfo.GetMessageImprintDigest();
                    puiItemValueLength = (uint)pucItemValue.Length;
                    break;
                case STF_CERT_OF_TSSERVER:
                    // Uses the same signer lookup as STF_VerifyTSValidity: exactly one certificate
                    // must match the signer identifier, otherwise STF_TS_MALFORMAT; the
                    // subject-field items below repeat this block.
                    var certs = resp.TimeStampToken.GetCertificates();
                    ICollection matches = certs.EnumerateMatches(resp.TimeStampToken.SignerID).ToList();
                    if (matches.Count != 1)
                    {
                        return STF_TS_MALFORMAT;
                    }
                    IEnumerator items = matches.GetEnumerator();
                    items.Reset();
                    items.MoveNext();
                    X509Certificate ITSCert = (X509Certificate)items.Current;
                    pucItemValue = ITSCert.GetEncoded();
                    puiItemValueLength = (uint)pucItemValue.Length;
                    break;
                case STF_CERTCHAIN_OF_TSSERVER:
                    var certs2 = resp.TimeStampToken.GetCertificates();
                    // A null selector enumerates every certificate in the token; those with the
                    // signer's serial number are skipped, and the rest are Base64-encoded and
                    // joined with semicolons. With the signer plus two other certificates A and B
                    // the result is "A;B", and with only the signer certificate it is an empty
                    // string of length 0.
                    ICollection matches2 = certs2.EnumerateMatches(null).ToList();
                    string certChain = "";
                    foreach (X509Certificate cert in matches2)
                    {
                        // Only the serial number is compared, so a certificate from another issuer
                        // with the same serial number is skipped as well.
                        if (resp.TimeStampToken.SignerID.SerialNumber.Equals(cert.SerialNumber))
                            continue;
                        certChain += Convert.ToBase64String(cert.GetEncoded()) + ";";
                    }
                    certChain = certChain.TrimEnd(new char[] { ';' });
                    pucItemValue = Encoding.Default.GetBytes(certChain);
                    puiItemValueLength = (uint)pucItemValue.Length;
                    break;
                case STF_SOURCE_OF_TIME:
                    // Returns a fixed text for every response; nothing is read from the token for
                    // this item.
                    string sTime = "中国科学院国家授时中心";
                    pucItemValue = Encoding.Default.GetBytes(sTime);
                    puiItemValueLength = (uint)pucItemValue.Length;
                    break;
                case STF_TIME_PRECISION:
                    // Accuracy is optional in the token; when present its DER encoding is
                    // returned, otherwise null with length 0.
                    if (resp.TimeStampToken.TimeStampInfo.Accuracy != null)
                    {
                        pucItemValue = resp.TimeStampToken.TimeStampInfo.Accuracy.GetEncoded();
                        puiItemValueLength = (uint)pucItemValue.Length;
                    }
                    else
                    {
                        pucItemValue = null;
                        puiItemValueLength = 0;
                    }
                    break;
                case STF_RESPONSE_TYPE:
                    // Returns the token's policy OID as dotted text, so a policy of 1.2.3 gives
                    // the bytes of "1.2.3".
                    pucItemValue = Encoding.Default.GetBytes(resp.TimeStampToken.TimeStampInfo.Policy);
                    puiItemValueLength = (uint)pucItemValue.Length;
                    break;
                case STF_SUBJECT_COUNTRY_OF_TSSIGNER:
                    var certs3 = resp.TimeStampToken.GetCertificates();
                    ICollection matches3 = certs3.EnumerateMatches(resp.TimeStampToken.SignerID).ToList();
                    if (matches3.Count != 1)
                    {
                        return STF_TS_MALFORMAT;
                    }
                    IEnumerator items3 = matches3.GetEnumerator();
                    items3.Reset();
                    items3.MoveNext();
                    X509Certificate cert3 = (X509Certificate)items3.Current;
                    // GetValueList returns every country value in the subject; exactly one value
                    // gives its text, while none or several give null and 0 rather than choosing
                    // one.
                    IList<string> country = cert3.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.C);
                    if (country.Count == 1)
                    {
                        string sCountry = country[0];
                        pucItemValue = Encoding.Default.GetBytes(sCountry);
                        puiItemValueLength = (uint)pucItemValue.Length;
                    }
                    else
                    {
                        pucItemValue = null;
                        puiItemValueLength = 0;
                    }
                    break;
                case STF_SUBJECT_ORGNIZATION_OF_TSSIGNER:
                    var certs4 = resp.TimeStampToken.GetCertificates();
                    ICollection matches4 = certs4.EnumerateMatches(resp.TimeStampToken.SignerID).ToList();
                    if (matches4.Count != 1)
                    {
                        return STF_TS_MALFORMAT;
                    }
                    IEnumerator items4 = matches4.GetEnumerator();
                    items4.Reset();
                    items4.MoveNext();
                    X509Certificate cert4 = (X509Certificate)items4.Current;
                    // Organisation (O) values follow the same exactly-one rule as the country
                    // item.
                    IList<string> org = cert4.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.O);
                    if (org.Count == 1)
                    {
                        string sOrg = org[0];
                        pucItemValue = Encoding.Default.GetBytes(sOrg);
                        puiItemValueLength = (uint)pucItemValue.Length;
                    }
                    else
                    {
                        pucItemValue = null;
                        puiItemValueLength = 0;
                    }
                    break;
                case STF_SUBJECT_CITY_OF_TSSIGNER:
                    var certs5 = resp.TimeStampToken.GetCertificates();
                    ICollection matches5 = certs5.EnumerateMatches(resp.TimeStampToken.SignerID).ToList();
                    if (matches5.Count != 1)
                    {
                        return STF_TS_MALFORMAT;
                    }
                    IEnumerator items5 = matches5.GetEnumerator();
                    items5.Reset();
                    items5.MoveNext();
                    X509Certificate cert5 = (X509Certificate)items5.Current;
                    // The city item reads the locality (L) attribute under the same exactly-one
                    // rule.
                    IList<string> city = cert5.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.L);
                    if (city.Count == 1)
                    {
                        string sCity = city[0];
                        pucItemValue = Encoding.Default.GetBytes(sCity);
                        puiItemValueLength = (uint)pucItemValue.Length;
                    }
                    else
                    {
                        pucItemValue = null;
                        puiItemValueLength = 0;
                    }
                    break;
                case STF_SUBJECT_EMAIL_OF_TSSIGNER:
                    var certs6 = resp.TimeStampToken.GetCertificates();
                    ICollection matches6 = certs6.EnumerateMatches(resp.TimeStampToken.SignerID).ToList();
                    if (matches6.Count != 1)
                    {
                        return STF_TS_MALFORMAT;
                    }
                    IEnumerator items6 = matches6.GetEnumerator();
                    items6.Reset();
                    items6.MoveNext();
                    X509Certificate cert6 = (X509Certificate)items6.Current;
                    // The E attribute holds the subject's e-mail address, and the same exactly-one
                    // rule applies.
                    IList<string> email = cert6.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.E);
                    if (email.Count == 1)
                    {
                        string sEmail = email[0];
                        pucItemValue = Encoding.Default.GetBytes(sEmail);
                        puiItemValueLength = (uint)pucItemValue.Length;
                    }
                    else
                    {
                        pucItemValue = null;
                        puiItemValueLength = 0;
                    }
                    break;
            }
            // Reached by every item that did not fail the signer lookup, and by unknown item
            // numbers, whose outputs stay as the caller passed them.
            return STF_TS_OK;
        }
    }
}

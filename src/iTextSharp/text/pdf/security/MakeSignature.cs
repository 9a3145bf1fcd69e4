/*
 * Signs a PDF signature field in three ways: the PDF is pre-closed with a reserved Contents gap,
 * the bytes outside that gap are hashed, and the gap is then filled with a signature value. Both
 * SignDetached overloads first fetch seal data from an HTTP seal service (GetSeSealData,
 * GetSeSealFile, GetHttpRequestData, GetHashData), then hand the seal, the signer certificate, the
 * hash and a JSON byte-range description to native OES functions. DefaultSignDetached builds a
 * standard PKCS#7/CAdES container with PdfPkcs7, and SignExternalContainer and SignDeferred let an
 * IExternalSignatureContainer produce the bytes. On every path the crypto dictionary and
 * certificate are set before PreClose, RangeStream is read after it, and Close comes last. The
 * static signdata field keeps the last signed input for Getsigninfo.
 */
using HxPdfSignLibCurl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PdfSigner;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;
using static iTextSharp.text.pdf.AcroFields;
using static iTextSharp.text.pdf.PdfDeveloperExtension;

namespace iTextSharp.text.pdf.security
{
    public static class MakeSignature
    {
        /// <summary>
        /// Used only by ProcessCrl to log which CRL client produced data.
        /// </summary>
        private static readonly iTextSharp.text.log.ILogger LOGGER = iTextSharp.text.log.LoggerFactory.GetLogger(typeof(MakeSignature));

        // 默认密钥，当索引密钥无效时会使用默认密钥
        public static readonly string ClientSM2PriKey = "<CLIENT_SM2_PRIVATE_KEY>";
        private static readonly string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        /// <summary>
        /// Shared by all calls, not per document: both SignDetached overloads store the document
        /// hash here, and DefaultSignDetached stores the authenticated attribute bytes. It stays
        /// null until one of them succeeds.
        /// </summary>
        private static byte[] signdata = null;
        public static byte[] Getsigninfo()
        {
            // Returns an empty array instead of null, so callers can use the result without a null
            // check.
            if (signdata == null)
            {
                return Encoding.ASCII.GetBytes("");
            }
            else
                return signdata;
        }

        //将byte数组转16进制字符串
        public static string ToHexString(byte[] bytes) // 0xae00cf => "AE00CF"
        {
            // Writes two uppercase hex digits per byte. Null and empty input both yield an empty
            // string.
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }
        //将byte数组转16进制字符串
        public static string ToHexString(byte[] bytes, int iLength) // 0xae00cf => "AE00CF"
        {
            // Converts only the first iLength bytes, so iLength must not exceed bytes.Length, or
            // indexing throws; e.g. iLength 2 on {0xAE,0x00,0xCF} gives "AE00".
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < iLength; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// Request body for the seal service. Newtonsoft serializes the properties under their
        /// declared names, so renaming a property changes the JSON field names the server receives.
        /// </summary>
        public class HttpRequestDataForSeseal
        {
            public string hashdata { get; set; }
            public string appid { get; set; }
            public string time { get; set; }
            public string sealId { get; set; }
            public string signCert { get; set; }

            public override string ToString()
            {
                // Semicolon-joined text for display or logging; JsonConvert does not use it when
                // building the request.
                return hashdata + ";" + appid + ";" + time + ";" + sealId + ";" + signCert;
            }
        }

        /// <summary>
        /// Serializes a DocProperty whose signRange holds the four values in the order given, e.g.
        /// (0, 1000, 9194, 500) gives signRange [0,1000,9194,500]. The SignDetached overloads pass
        /// the ASCII bytes of this JSON to the native signer as the source data.
        /// </summary>
        public static string CreateDocProperty(long start, long x, long y, long z)
        {
            long[] signRange = { start, x, y, z };
            DocProperty info = new DocProperty()
            {
                signRange = signRange
            };

            var contentJson = JsonConvert.SerializeObject(info);
            return contentJson;
        }

        public static string GetHashData(string strAppId, string strTime, string strSecret)
        {
            // If any argument is empty, returns an empty string without hashing, so the request
            // then carries an empty hashdata.
            if ("" == strAppId || "" == strTime || "" == strSecret)
            {
                return "";
            }
            else
            {
                // Concatenated with no separator in the order appId, time, secret; the server must
                // build the same string. The secret is sent only inside this digest, never on its
                // own.
                string strValue = strAppId + strTime + strSecret;
                // ASCII encoding turns every non-ASCII character into '?', which changes the
                // digest.
                byte[] pData = Encoding.ASCII.GetBytes(strValue);
                HxSM2Sharp.SM3Digest hash = new HxSM2Sharp.SM3Digest();

                hash.BlockUpdate(pData, 0, pData.Length);
                byte[] pHash = new byte[hash.GetDigestSize()]; ;
                // SM3 produces a 32-byte digest, so the Base64 result is always 44 characters.
                hash.DoFinal(pHash, 0);

                string strHashData = System.Convert.ToBase64String(pHash);
                return strHashData;
            }
        }

        //组装http请求
        public static string GetHttpRequestData(string strAppId, string strTime, string strSecret, string strSealId, string strSignCert)
        {
            string strHashData = GetHashData(strAppId, strTime, strSecret);
            HttpRequestDataForSeseal reqData = new HttpRequestDataForSeseal()
            {
                hashdata = strHashData,
                appid = strAppId,
                time = strTime,
                sealId = strSealId,
                signCert = strSignCert
            };
            string strData = JsonConvert.SerializeObject(reqData);
            return strData;
        }

        // 获取签章数据
        public static string GetSeSealFile(string strServeUrl, string strAppId, string strTime, string strSecret, string strSealId, string strSignCert)
        {
            string strUrl = strServeUrl;
            // The time and the hash both go into the request, so each request carries its own
            // timestamp-bound digest.
            string strRequestData = GetHttpRequestData(strAppId, strTime, strSecret, strSealId, strSignCert);

            Program.WriteLogFile("GetSeSealFile url" + strUrl, Program.LogLevel.DetailLog);
            Program.WriteLogFile("GetSeSealFile strRequestData" + strRequestData, Program.LogLevel.DetailLog);
            try
            {
                Encoding utf8 = Encoding.UTF8;
                byte[] pPostData = utf8.GetBytes(strRequestData);
                // Fixed 1 MiB receive buffer; the whole service reply has to fit in it.
                byte[] pRecvData = new byte[1024 * 1024];//1M
                int iLength = HxPdfSignLibCurl.HxCurl.Hx_CallSvrByCurlEx(Encoding.UTF8.GetBytes(strUrl),
                                                    pPostData,
                                                    Encoding.UTF8.GetBytes("Content-Type: application/json"),
                                                    1,
                                                    pRecvData,
                                                    0);
                string strResult = Encoding.UTF8.GetString(pRecvData);
                Program.WriteLogFile("GetSeSealFile 返回结果" + strResult, Program.LogLevel.DetailLog);

                // A reply with no "status" key makes the indexer return null, and ToString then
                // throws; the catch below turns that into an empty result.
                JObject obj = (JObject)JsonConvert.DeserializeObject(strResult);
                string code = obj["status"].ToString();
                // Any status other than "success" returns an empty string, which callers treat as
                // failure.
                if ("success" != code)
                {
                    return "";
                }

                // data.sealData is returned as text; the SignDetached overloads later decode it as
                // Base64.
                string strSealData = obj["data"]["sealData"].ToString();
                return strSealData;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user in a message box and the method falls through to
                // return an empty string.
                MessageBox.Show(ex.Message, "聚安PDF签章");
            }
            return "";
        }

        public static string GetSeSealData(PdfSignatureAppearance sap,
                  IExternalSignature externalSignature,
                  ICollection<X509Certificate> chain)
        {
            try
            {
                // Copying into a list allows indexing; the certificate at index 0 is treated as
                // the signer's, so the chain must be ordered signer first.
                List<X509Certificate> chainList = new List<X509Certificate>(chain);
                sap.SetCertificate(chainList[0]); // 签章者证书放到第一个

                // Throws InvalidCastException unless externalSignature is an HxPdfSignature; the
                // catch below turns that into an empty result. An empty chain fails the same way
                // at index 0.
                HxPdfSignature externalSignatureInternal = (HxPdfSignature)externalSignature;

                //调用签章服务
                byte[] pCertBinData = sap.GetCertificate().GetEncoded();

                // 签章服务Url
                var SignUrl = ConfigurationManager.AppSettings.Get("SealSvr") + "/apiV2/getSealData";

                // 签章平台申请的应用ID及密钥
                string strAppId = "<APP_ID>";
                string strSecret = "<APP_SECRET>";

                // DateTime.Now already has Local kind, so ToLocalTime leaves it unchanged. The
                // format gives 14 digits on a 24-hour clock, and this same string goes into both
                // the hash and the request.
                DateTime now = DateTime.Now;
                now = now.ToLocalTime();
                string strTime = now.ToString("yyyyMMddHHmmss"); // 聚安签章接口 时间格式
                string pCertBinBase64 = Convert.ToBase64String(pCertBinData);

                // SealStorage.SealId selects which seal the service returns; the signer
                // certificate goes along Base64-encoded DER.
                var sealData = GetSeSealFile(SignUrl, strAppId, strTime, strSecret, externalSignatureInternal.SealStorage.SealId, pCertBinBase64);
                return sealData;
            }
            catch (Exception ex)
            {
                MessageBox.Show("PDF签章出错：" + ex.Message  + ";"+ex.StackTrace+";", "聚安PDF签章");
                Program.WriteLogFile("函数SignDetached出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
                return "";
            }
        }

        /// <summary>
        /// Signs with a locally produced seal signature. It fetches the seal, reserves space,
        /// hashes the byte ranges, configures and calls OES_Sign, then writes its output into
        /// Contents. Returns null on any failure; on success it returns the Base64 of the whole
        /// zero-filled buffer, not just the iSignLen signature bytes.
        /// </summary>
        public static string SignDetached(PdfSignatureAppearance sap,
                  IExternalSignature externalSignature,
                  ICollection<X509Certificate> chain,
                   ICollection<ICrlClient> crlList,
                  IOcspClient ocspClient,
                  ITsaClient tsaClient,
                  int estimatedSize,
                  CryptoStandard sigtype)
        {
            Program.WriteLogFile("Ukey证书开始签章", Program.LogLevel.SimpleLog);
            string sealData = GetSeSealData(sap, externalSignature, chain);
            // Stops before the PDF is pre-closed, so a failed seal fetch leaves the appearance
            // untouched.
            if (sealData.Equals(""))
            {
                Program.WriteLogFile("Ukey证书签章获取sealData失败", Program.LogLevel.SimpleLog);
                return null;
            }
            // Invalid Base64 throws a FormatException here; this line is not inside any try block.
            byte[] seSealData = Convert.FromBase64String(sealData);

            List<X509Certificate> chainList = new List<X509Certificate>(chain);

            ICollection<byte[]> crlBytes = null;
            int i = 0;
            // Takes the CRLs of the first chain certificate for which any client returns data;
            // e.g. with chain [signer, CA], the CA is tried only if the signer yields nothing.
            while (crlBytes == null && i < chainList.Count)
                crlBytes = ProcessCrl(chainList[i++], crlList);
            // A caller-supplied size of 0 means "compute it": 8192, plus each CRL length + 10,
            // plus 4192 for OCSP, plus 4192 for a TSA, plus the seal length. For example, with no
            // CRL or OCSP, a TSA and a 20000-byte seal, the size is 32384.
            if (estimatedSize == 0)
            {
                Program.WriteLogFile("estimatedSize == 0, 开始计算", Program.LogLevel.SimpleLog);
                estimatedSize = 8192;
                if (crlBytes != null)
                {
                    foreach (byte[] element in crlBytes)
                    {
                        estimatedSize += element.Length + 10;
                    }
                }
                if (ocspClient != null)
                    estimatedSize += 4192;
                if (tsaClient != null)
                    estimatedSize += 4192;
                if ("" != sealData)
                    estimatedSize += seSealData.Length;
            }
            // The certificate and the crypto dictionary must both be set before PreClosePDF, which
            // writes them into the file.
            sap.SetCertificate(chainList[0]); // 签章者证书放到第一个
            if(sigtype == CryptoStandard.Cades)
                sap.AddDeveloperExtension(PdfDeveloperExtension.Esic17Extensionlevel2);
            // The filter and subfilter names come from HxPdfName, not from the standard Adobe or
            // ETSI names used in DefaultSignDetached.
            PdfSignature dic = new PdfSignature(HxPdfName.HXSIGN_PPKLITE, HxPdfName.GM_SM2SEAL, HxPdfName.FT_STRING);
            dic.Reason = sap.Reason;
            dic.Location = sap.Location;
            dic.SignatureCreator = sap.SignatureCreator;
            dic.Contact = sap.Contact;
            dic.Date = new PdfDate(sap.SignDate);
            sap.CryptoDictionary = dic;

            Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();

            // Each signature byte is written as two hex digits plus the '<' and '>' delimiters, so
            // e.g. 32384 bytes reserve 64770 characters.
            int contentSize = estimatedSize * 2 + 2;
            exc[PdfName.Contents] = contentSize;
            Program.WriteLogFile("Ukey证书签章pdf中开辟的contents大小 == " + contentSize.ToString(), Program.LogLevel.SimpleLog);
            long[] signRange = new long[4];
            // Writes everything except the Contents value and returns the byte range through
            // signRange, which later goes into the source data given to OES_Sign.
            sap.PreClosePDF(exc, ref signRange);

            string hashAlgorithm = externalSignature.GetHashAlgorithm();
           
            Stream data = sap.RangeStream;
            // RangeStream holds only the bytes outside the reserved gap and is valid only after
            // pre-close. OES_Sign is told the digest is 32 bytes long, so the algorithm must
            // produce a 32-byte digest.
            byte[] hash = DigestAlgorithms.Digest(data, hashAlgorithm);


            // Compares the exact type name, so a subclass of HxPdfSignature would not receive the
            // hash.
            if (externalSignature.GetType().FullName == "PdfSigner.HxPdfSignature")
            {
                HxPdfSignature HxExternalSignature = (HxPdfSignature)externalSignature;
                HxExternalSignature.SM2SignedHash = hash;
            }

            byte[] ocsp = null;
            if (chainList.Count >= 2 && ocspClient != null)
            {
                ocsp = ocspClient.GetEncoded();
            }


            // Zeroed output buffer, two bytes larger than the reserved Contents size. OES_Sign
            // writes into it and reports the length used in iSignLen.
            byte[] paddedSig = new byte[contentSize + 2];
            Array.Clear(paddedSig, 0, paddedSig.Length);
            int iSignLen = 0;

            try
            {
                HxPdfSignature HxExternalSignature = (HxPdfSignature)externalSignature;

                byte[] SignatureName = System.Text.Encoding.ASCII.GetBytes(HxExternalSignature.SealStorage.SealId);
                byte[] TbsSourceData = System.Text.Encoding.ASCII.GetBytes(CreateDocProperty(signRange[0], signRange[1], signRange[2], signRange[3]));
                byte[] TbsHashData = hash;//32字节摘要数据

                // Filled by OES_GetSignMethod, which reports the used length in iMethodLen;
                // SignTime and iTimeLen work the same way through OES_GetSignDateTime.
                byte[] SignMethod = new byte[32];
                Array.Clear(SignMethod, 0, 32);


                byte[] SignTime = new byte[32];


                int iMethodLen = 0;
                int iTimeLen = 0;
                uint iRetVal = HxOES.HxOESAPI.OES_GetSignMethod(SignMethod, ref iMethodLen);
                // A failure here is only logged and signing continues; only an OES_Sign failure
                // ends the method.
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("Ukey证书签章OES_GetSignMethod失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                }

 
                // tsaClient must be a non-null TSAClientBouncyCastle; anything else throws, and
                // the catch below turns that into a null result.
                TSAClientBouncyCastle tsaClientInternal = (TSAClientBouncyCastle)tsaClient;
                byte[] TsaAppId = Encoding.ASCII.GetBytes(tsaClientInternal.tsaappid);
                byte[] TsaSecret = Encoding.ASCII.GetBytes(tsaClientInternal.tsasrect);
                byte[] TsaUrl = Encoding.ASCII.GetBytes(tsaClientInternal.tsaURL);
                byte[] CertData = sap.GetCertificate().GetEncoded();
                int iCertLen = CertData.Length;
                int iSealLen = seSealData.Length;
                int iParamLen = 50000;
                // Runs before OES_GetSignDateTime and OES_Sign because those calls take no seal,
                // certificate or TSA arguments; the native side gets them only here.
                iRetVal = HxOES.HxOESAPI.OES_SetSignParam(seSealData, ref iSealLen, CertData, ref iCertLen, TsaAppId, ref iParamLen, TsaSecret, ref iParamLen, TsaUrl, ref iParamLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("Ukey证书签章OES_SetSignParam失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                }

                //获取签名时间
                iRetVal = HxOES.HxOESAPI.OES_GetSignDateTime(SignTime, ref iTimeLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("Ukey证书签章OES_GetSignDateTime失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                }

                // The seal id serves as the signature name. The source data is the byte-range
                // JSON, and the hash is the digest of those ranges.
                iRetVal = HxOES.HxOESAPI.OES_Sign(SignatureName,
                                                    SignatureName.Length,
                                                    TbsSourceData,
                                                    TbsSourceData.Length,
                                                    TbsHashData,
                                                    32,
                                                    SignMethod,
                                                    iMethodLen,
                                                    SignTime,
                                                    iTimeLen,
                                                    paddedSig,
                                                    ref iSignLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("Ukey证书签章OES_Sign失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                    MessageBox.Show(  "签章失败，请重试",    "聚安PDF签章" );
                    return null;
                }

                // Set only after OES_Sign succeeds, so Getsigninfo keeps returning the previous
                // value after a failure.
                signdata = TbsHashData;// 保存摘要值，用于验签
            }
            catch (Exception ex)
            {
                MessageBox.Show("PDF签章出错：" + ex.Message + ";" + ex.StackTrace + ";", "聚安PDF签章");
                Program.WriteLogFile("Ukey证书签章 函数SignDetached出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
                return null;
            }

            // Only the iSignLen bytes actually produced are hex-written into Contents; they must
            // fit in the space reserved by contentSize.
            byte[] outc = new byte[iSignLen];
            Program.WriteLogFile("Ukey证书签章签名值的长度 == " + iSignLen.ToString(), Program.LogLevel.SimpleLog);
            Array.Copy(paddedSig, 0, outc, 0, iSignLen);

            PdfDictionary dic2 = new PdfDictionary();
            dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
            // Writes the Contents value into the reserved gap and finishes the document; sap
            // cannot be used for another signature afterwards.
            sap.Close(dic2);

            return Convert.ToBase64String(paddedSig);
        }

        /// <summary>
        /// Same flow as the overload above up to the native calls. Here OES_Sign_Mobile_cert
        /// produces intermediate data in pSignature (length iMlen), a modal MakeSignatureForm uses
        /// appid, secret and CertSn to obtain a Base64 signature for it, and
        /// OES_Create_SES_SIGNATURE_byTbs combines the two into the bytes written to Contents.
        /// Returns null on failure, otherwise the Base64 of the whole 300000-byte buffer.
        /// </summary>
        public static string SignDetached(PdfSignatureAppearance sap,
                  IExternalSignature externalSignature,
                  ICollection<X509Certificate> chain,
                   ICollection<ICrlClient> crlList,
                  IOcspClient ocspClient,
                  ITsaClient tsaClient,
                  int estimatedSize,
                  CryptoStandard sigtype,
                  string appid,
                  string CertSn,
                  string secret)
        {
            string sealData = GetSeSealData(sap, externalSignature, chain);
            if(sealData.Equals(""))
            {
                Program.WriteLogFile("移动证书签章获取sealData失败", Program.LogLevel.SimpleLog);
                return null;
            }
            byte[] seSealData = Convert.FromBase64String(sealData);

            List<X509Certificate> chainList = new List<X509Certificate>(chain);

            ICollection<byte[]> crlBytes = null;
            int i = 0;
            while (crlBytes == null && i < chainList.Count)
                crlBytes = ProcessCrl(chainList[i++], crlList);
            if (estimatedSize == 0)
            {
                Program.WriteLogFile("estimatedSize == 0, 开始计算", Program.LogLevel.SimpleLog);
                estimatedSize = 8192;
                if (crlBytes != null)
                {
                    foreach (byte[] element in crlBytes)
                    {
                        estimatedSize += element.Length + 10;
                    }
                }
                if (ocspClient != null)
                    estimatedSize += 4192;
                if (tsaClient != null)
                    estimatedSize += 4192;
                if ("" != sealData)
                    estimatedSize += seSealData.Length;
            }
            sap.SetCertificate(chainList[0]); // 签章者证书放到第一个
            if(sigtype == CryptoStandard.Cades)
                sap.AddDeveloperExtension(PdfDeveloperExtension.Esic17Extensionlevel2);
            PdfSignature dic = new PdfSignature(HxPdfName.HXSIGN_PPKLITE, HxPdfName.GM_SM2SEAL, HxPdfName.FT_STRING);
            dic.Reason = sap.Reason;
            dic.Location = sap.Location;
            dic.SignatureCreator = sap.SignatureCreator;
            dic.Contact = sap.Contact;
            dic.Date = new PdfDate(sap.SignDate);
            sap.CryptoDictionary = dic;

            Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();

            int contentSize = estimatedSize * 2 + 2;
            exc[PdfName.Contents] = contentSize;
            Program.WriteLogFile("移动证书签章pdf中开辟的contents大小 == " + contentSize.ToString(), Program.LogLevel.SimpleLog);
            long[] signRange = new long[4];
            // Uses PreCloseTest instead of PreClosePDF; it also fills signRange, which feeds the
            // source data below.
            sap.PreCloseTest(exc, ref signRange);

            string hashAlgorithm = externalSignature.GetHashAlgorithm();
          
            Stream data = sap.RangeStream;
            byte[] hash = DigestAlgorithms.Digest(data, hashAlgorithm);
            

            if (externalSignature.GetType().FullName == "PdfSigner.HxPdfSignature")
            {
                HxPdfSignature HxExternalSignature = (HxPdfSignature)externalSignature;
                HxExternalSignature.SM2SignedHash = hash;
            }

            byte[] ocsp = null;
            if (chainList.Count >= 2 && ocspClient != null)
            {
                ocsp = ocspClient.GetEncoded();
            }

            // Fixed 300000-byte buffer for the final output. Its length is reported in iRealLen
            // and is independent of contentSize, yet the output still has to fit in the reserved
            // Contents space.
            byte[] paddedSigJson = new byte[300000];
            Array.Clear(paddedSigJson, 0, paddedSigJson.Length);
            int iRealLen = 0;
            int iMlen = 0;

            try
            {
                HxPdfSignature HxExternalSignature = (HxPdfSignature)externalSignature;

                byte[] SignatureName = System.Text.Encoding.ASCII.GetBytes(HxExternalSignature.SealStorage.SealId);
                byte[] TbsSourceData = System.Text.Encoding.ASCII.GetBytes(CreateDocProperty(signRange[0], signRange[1], signRange[2], signRange[3]));
                byte[] TbsHashData = hash;//32字节摘要数据

                byte[] SignMethod = new byte[32];
                Array.Clear(SignMethod, 0, 32);


                byte[] SignTime = new byte[32];

                // Capacity of SignatureHash passed to the native call by reference; the native
                // side can overwrite it.
                int iHashLen = 32;
                int iMethodLen = 0;
                int iTimeLen = 0;
                //获取签名算法
                uint iRetVal = HxOES.HxOESAPI.OES_GetSignMethod(SignMethod, ref iMethodLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("移动证书签章OES_GetSignMethod失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                }

                TSAClientBouncyCastle tsaClientInternal = (TSAClientBouncyCastle)tsaClient;
                byte[] TsaAppId = Encoding.ASCII.GetBytes(tsaClientInternal.tsaappid);
                byte[] TsaSecret = Encoding.ASCII.GetBytes(tsaClientInternal.tsasrect);
                byte[] TsaUrl = Encoding.ASCII.GetBytes(tsaClientInternal.tsaURL);
                byte[] CertData = sap.GetCertificate().GetEncoded();
                int iCertLen = CertData.Length;
                int iSealLen = seSealData.Length;
                int iParamLen = 50000;
                iRetVal = HxOES.HxOESAPI.OES_SetSignParam(seSealData, ref iSealLen, CertData, ref iCertLen, TsaAppId, ref iParamLen, TsaSecret, ref iParamLen, TsaUrl, ref iParamLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("移动证书签章OES_SetSignParam失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                }

                //获取签名时间
                iRetVal = HxOES.HxOESAPI.OES_GetSignDateTime(SignTime, ref iTimeLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("移动证书签章OES_GetSignDateTime失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                }

                // Sized like the reserved Contents space; the native call reports its used length
                // in iMlen, and both are passed on to the form and to the final combining call.
                byte[] pSignature = new byte[contentSize + 2];
                Array.Clear(pSignature, 0, pSignature.Length);

                byte[] SignatureHash = new byte[32];
                Array.Clear(SignatureHash, 0, SignatureHash.Length);
                
                iRetVal = HxOES.HxOESAPI.OES_Sign_Mobile_cert(
                                                    SignatureName,
                                                    SignatureName.Length,
                                                    TbsSourceData,
                                                    TbsSourceData.Length,
                                                    TbsHashData,
                                                    32,
                                                    SignMethod,
                                                    iMethodLen,
                                                    SignTime,
                                                    iTimeLen,
                                                    pSignature,
                                                    ref iMlen,
                                                    SignatureHash,
                                                    ref iHashLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("移动证书签章OES_Sign_Mobile_cert失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                    MessageBox.Show("签章失败，请重试", "聚安PDF签章");
                    return null;
                }

                // ShowDialog blocks until the user closes the form. A null m_signdata (cancelled
                // or failed) throws, and the inner catch logs this and returns null without a
                // message box.
                MakeSignatureForm hxFormObj = new MakeSignatureForm(appid, secret, CertSn, pSignature, iMlen);
                try
                {
                    hxFormObj.StartPosition = FormStartPosition.CenterScreen;
                    hxFormObj.ShowDialog();
                    if (hxFormObj.m_signdata == null)
                    {
                        throw new Exception("移动证书签章失败");
                    }
                }
                catch (Exception)
                {
                    Program.WriteLogFile("移动证书签章失败", Program.LogLevel.SimpleLog);
                    return null;
                }
                // Invalid Base64 from the form throws here, and the outer catch reports it in a
                // message box.
                byte[] pTempbase64 = Convert.FromBase64String(hxFormObj.m_signdata);

                // Combines the form's signature with the earlier intermediate data; the result
                // goes into paddedSigJson and its length into iRealLen.
                iRetVal = HxOES.HxOESAPI.OES_Create_SES_SIGNATURE_byTbs(
                                                pTempbase64, 
                                                pTempbase64.Length,
                                                pSignature,
                                                iMlen,
                                                paddedSigJson,
                                                ref iRealLen);
                if (iRetVal != 0)
                {
                    Program.WriteLogFile("移动证书签章OES_Create_SES_SIGNATURE_byTbs失败，返回值 == " + iRetVal.ToString(), Program.LogLevel.SimpleLog);
                    MessageBox.Show("签章失败，请重试", "聚安PDF签章");
                    return null;
                }

                // Set only after every native step and the dialog have succeeded.
                signdata = TbsHashData;//保存摘要值，用于验签
            }
            catch (Exception ex)
            {
                MessageBox.Show("PDF签章出错：" + ex.Message + ";" + ex.StackTrace + ";", "聚安PDF签章");
                Program.WriteLogFile("移动证书签章 函数SignDetached出现异常：" + ex.Message, Program.LogLevel.SimpleLog);
                return null;
            }

            byte[] outc = new byte[iRealLen];
            Program.WriteLogFile("移动证书签章签名值的长度 == " + iRealLen.ToString(), Program.LogLevel.SimpleLog);
            Array.Copy(paddedSigJson, 0, outc, 0, iRealLen);

            PdfDictionary dic2 = new PdfDictionary();
            dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
            sap.Close(dic2);

            return Convert.ToBase64String(paddedSigJson);
        }

        /// <summary>
        /// Builds a DER-encoded SES signature. It parses the seal from sre.ESealBase64, optionally
        /// gets a timestamp token over hash, assembles a version-1 TBSign from the seal, the UTC
        /// sign date, the token, the hash, the property info and the certificate, SM2-signs its
        /// encoding through the key device, and wraps the result in SESignature. Every nonzero
        /// native return code throws a SecurityUtilityException.
        /// </summary>
        public static byte[] CreateSESSignature(PdfSigner.SignReasonExt sre, DateTime signdate, byte[] hash, X509Certificate cert)
        {
            byte[] eSeal = Convert.FromBase64String(sre.ESealBase64);

            var input = new Asn1InputStream(eSeal);
            Asn1Sequence obj = Asn1Sequence.GetInstance(input.ReadObject());
            // The parsed object must be a DerSequence; a sequence of another concrete type makes
            // this cast throw.
            HxSignSeal.ESeal seal = new HxSignSeal.ESeal((DerSequence)obj);

            byte[] tsrToken = null;

            // Without Smtsa, no timestamp is requested and tsrToken stays null in the TBSign.
            if (sre.Smtsa != null)
            {
                var ts = PdfSigner.HxSMTSAClient.FromJsonString(sre.Smtsa);

                IntPtr envid = IntPtr.Zero;
                // The environment handle from this call is passed to each later timestamp call and
                // released by STF_ClearEnvironment.
                uint ret = ts.STF_InitEnvironment(ref envid);
                if (ret != 0)
                    throw new SecurityUtilityException("调用时间戳初始化环境变量出错：" + ret);

                // 8192-byte request buffer; the buffer and reqSize are both passed by reference,
                // so the native call can replace or resize them.
                uint reqSize = 8192;
                byte[] request = new byte[reqSize];
                ret = ts.STF_CreateTSRequest(envid, hash, (uint)hash.Length, 0, null, 0, 1, ref request, ref reqSize);
                if (ret != 0)
                    throw new SecurityUtilityException("调用时间戳生成请求接口出错：" + ret);

                uint tsrlen = 8192;
                tsrToken = new Byte[tsrlen];
                // tsrToken is passed by reference, and its resulting length is what
                // STF_VerifyTSValidity is given next.
                ret = ts.STF_GetTSHTTPResponse(envid, request, ts.TsaUrl, ts.TsaUserName, ts.TsaUserPwd, ref tsrToken);
                if (ret != 0)
                    throw new SecurityUtilityException("调用时间戳获取接口出错：" + ret);

                ret = ts.STF_VerifyTSValidity(envid, tsrToken, (uint)tsrToken.Length, 1, 131328, null, 0);
                if (ret != 0)
                    throw new SecurityUtilityException("调用时间戳验证接口出错：" + ret);

                ret = ts.STF_ClearEnvironment(ref envid);
                if (ret != 0)
                    throw new SecurityUtilityException("调用时间戳清除环境接口出错：" + ret);
            }
            byte[] certData = cert.GetEncoded();
            // Sizes are whole KiB by integer division, e.g. a 5000-byte picture is logged as 4KB.
            Program.WriteLogFile("电子印章:" + seal.EsealInfo.Property.Name + ":" + (seal.EsealInfo.Picture.Data.Length / 1024).ToString() + "KB", Program.LogLevel.SimpleLog);
            //组成TBSData
            HxSignSeal.TBSign tbsData = new HxSignSeal.TBSign(1, seal, signdate.ToUniversalTime(), tsrToken, hash, sre.PropertyInfo, cert.GetEncoded(), cert.SigAlgOid);
            byte[] pTBSData = tbsData.GetEncoded();

            // 64 bytes holds the two 32-byte SM2 signature components. The certificate data passed
            // along tells the key helper which signer is meant.
            byte[] sign = new byte[64];
            int iRet = HxSKF.HxSKFHelper.Hx_SM2Sign(certData, certData.Length, pTBSData, pTBSData.Length, sign);
            if (iRet != 0)
            {
                throw new SecurityUtilityException("调用USBKey签名出错：" + iRet);
            }

            //组成SESignature
            HxSignSeal.SM2Signature signature = new HxSignSeal.SM2Signature(sign, 1);
            // The SM2 signature's encoding, not the raw 64 bytes, is what goes into the
            // SESignature.
            HxSignSeal.SESignature sesSignature = new HxSignSeal.SESignature(tbsData, signature.GetEncoded());

            //转换成DER数据
            byte[] der = sesSignature.GetEncoded();

            Program.WriteLogFile("电子签章数据大小：" + (der.Length / 1024).ToString() + "KB", Program.LogLevel.SimpleLog);
            return der;
        }

        /// <summary>
        /// Standard detached signing: the same size estimate without seal data, Adobe/ETSI filter
        /// names, PreClose, then a PKCS#7 or CAdES container over authenticated attributes, with
        /// optional timestamp, OCSP and CRLs. Returns the Base64 of the raw signature from
        /// externalSignature, not of the container, or null if Sign throws.
        /// </summary>
        public static string DefaultSignDetached(PdfSignatureAppearance sap,
                  IExternalSignature externalSignature,
                  ICollection<X509Certificate> chain,
                  ICollection<ICrlClient> crlList,
                  IOcspClient ocspClient,
                  ITsaClient tsaClient,
                  int estimatedSize,
                  CryptoStandard sigtype)
        {
            List<X509Certificate> chainList = new List<X509Certificate>(chain);

            ICollection<byte[]> crlBytes = null;
            int i = 0;
            while (crlBytes == null && i < chainList.Count)
                crlBytes = ProcessCrl(chainList[i++], crlList);
            if (estimatedSize == 0)
            {
                estimatedSize = 8192;
                if (crlBytes != null)
                {
                    foreach (byte[] element in crlBytes)
                    {
                        estimatedSize += element.Length + 10;
                    }
                }
                if (ocspClient != null)
                    estimatedSize += 4192;
                if (tsaClient != null)
                    estimatedSize += 4192;
            }
            sap.SetCertificate(chainList[0]); // 签章者证书放到第一个
            if (sigtype == CryptoStandard.Cades)
                sap.AddDeveloperExtension(PdfDeveloperExtension.Esic17Extensionlevel2);
            // CAdES selects ETSI.CAdES.detached as the subfilter; any other standard selects
            // adbe.pkcs7.detached.
            PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, sigtype == CryptoStandard.Cades ? PdfName.EtsiCadesDetached : PdfName.AdbePkcs7Detached);
            dic.Reason = sap.Reason;
            dic.Location = sap.Location;
            dic.SignatureCreator = sap.SignatureCreator;
            dic.Contact = sap.Contact;
            dic.Date = new PdfDate(sap.SignDate);
            sap.CryptoDictionary = dic;

            System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
            // Same hex sizing as above: two characters per byte plus the two delimiters.
            exc[PdfName.Contents] = estimatedSize * 2 + 2;
            sap.PreClose(exc);
            string hashAlgorithm = externalSignature.GetHashAlgorithm();
            PdfPkcs7 sgn = new PdfPkcs7(chain, hashAlgorithm, false);

            Stream data = sap.RangeStream;
            byte[] hash = DigestAlgorithms.Digest(data, hashAlgorithm);
            if(externalSignature.GetType().FullName == "PdfSigner.HxPdfSignature")
            {
                HxPdfSignature external = (HxPdfSignature)externalSignature;
                external.SM2SignedHash = hash;
            }

            // OCSP is requested only when the chain contains an issuer (at least two certificates)
            // and a client is given.
            byte[] ocsp = null;
            if (chainList.Count >= 2 && ocspClient != null)
            {
                ocsp = ocspClient.GetEncoded();
            }

            // The external signer signs these attribute bytes, which embed the document hash, OCSP
            // and CRLs, rather than the hash itself.
            byte[] authenticatedAttributeBytes = sgn.GetAuthenticatedAttributeBytes(hash, ocsp, crlBytes, sigtype);
            byte[] extSignature = null; 
            try
            {
                extSignature = externalSignature.Sign(authenticatedAttributeBytes);
                // Stored only after Sign returns, so a failed call leaves the previous value in
                // place.
                signdata = authenticatedAttributeBytes; // 保存签名原文
            }
            catch (Exception)
            {
                return null;
            }

            sgn.SetExternalDigest(extSignature, null, externalSignature.GetEncryptionAlgorithm());

            //签名结束，使用有效认证信息（时间戳和OCSP）得到最后的P7签名值
            byte[] encodedSig = sgn.GetEncodedPkcs7(hash, tsaClient, ocsp, crlBytes, sigtype);

            // An estimate that is too small throws before Close, so the Contents gap is never
            // filled.
            if (estimatedSize < encodedSig.Length)
                throw new IOException("Not enough space");

            // Zero-padding to exactly estimatedSize makes the hex string fill the reserved gap,
            // i.e. estimatedSize * 2 + 2 characters.
            byte[] paddedSig = new byte[estimatedSize];
            Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);

            //以下为把PKCS7格式数据放到pdf文件中
            PdfDictionary dic2 = new PdfDictionary();
            dic2.Put(PdfName.Contents, new PdfString(paddedSig).SetHexWriting(true));
            sap.Close(dic2);

            return Convert.ToBase64String(extSignature);
        }

        /**
                 * Collects all the CRLs from a list of CrlClient objects.
                 * @param cert a certificate
                 * @param crlList list of CrlClients
                 * @return a collection of byte arrays, each representing an encoded CRL
                 */
        public static ICollection<byte[]> ProcessCrl(X509Certificate cert, ICollection<ICrlClient> crlList)
        {
            // No client list yields null. Null clients and clients that return null are skipped,
            // and an empty total also yields null, so callers only need to test for null.
            if (crlList == null)
                return null;
            List<byte[]> crlBytes = new List<byte[]>();
            foreach (ICrlClient cc in crlList)
            {
                if (cc == null)
                    continue;
                ICollection<byte[]> b = cc.GetEncoded(cert, null);
                if (b == null)
                {
                    continue;
                }
                LOGGER.Info("Processing " + cc.GetType().Name);
                crlBytes.AddRange(b);
            }
            if (crlBytes.Count == 0)
                return null;
            else
                return crlBytes;
        }

        public static void SignExternalContainer(PdfSignatureAppearance sap, IExternalSignatureContainer externalSignatureContainer, int estimatedSize)
        {
            // Filter and subfilter start as null, so the container's ModifySigningDictionary has
            // to set them before the dictionary is written by PreClose.
            PdfSignature dic = new PdfSignature(null, null);
            dic.Reason = sap.Reason;
            dic.Location = sap.Location;
            dic.SignatureCreator = sap.SignatureCreator;
            dic.Contact = sap.Contact;
            dic.Date = new PdfDate(sap.SignDate);
            externalSignatureContainer.ModifySigningDictionary(dic);
            sap.CryptoDictionary = dic;

            System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
            exc[PdfName.Contents] = estimatedSize * 2 + 2;
            sap.PreClose(exc);

            Stream data = sap.RangeStream;
            // The container receives the raw range stream and must return the finished container
            // bytes, e.g. computing its own digest.
            byte[] encodedSig = externalSignatureContainer.Sign(data);

            // The encoded container must fit in estimatedSize bytes; otherwise the method throws
            // before Close.
            if (estimatedSize < encodedSig.Length)
                throw new IOException("Not enough space");

            byte[] paddedSig = new byte[estimatedSize];
            Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);

            PdfDictionary dic2 = new PdfDictionary();
            dic2.Put(PdfName.Contents, new PdfString(paddedSig).SetHexWriting(true));
            sap.Close(dic2);
        }

        /// <summary>
        /// Fills the already reserved Contents gap of an existing signature field and writes the
        /// result to outs. The field must exist, cover the whole document and have a four-entry
        /// ByteRange starting at 0.
        /// </summary>
        public static void SignDeferred(PdfReader reader, string fieldName, Stream outs, IExternalSignatureContainer externalSignatureContainer)
        {
            AcroFields af = reader.AcroFields;
            PdfDictionary dic = af.GetSignatureDictionary(fieldName, 0);
            if (dic == null)
                throw new DocumentException("No field");
            if (!af.SignatureCoversWholeDocument(fieldName))
                throw new DocumentException("Not the last signature");
            PdfArray b = dic.GetAsArray(PdfName.Byterange);
            long[] gaps = b.AsLongArray();
            if (b.Size != 4 || gaps[0] != 0)
                throw new DocumentException("Single exclusion space supported");
            iTextSharp.text.io.IRandomAccessSource readerSource = reader.SafeFile.CreateSourceView();
            // The ranged source exposes only the two byte ranges, so the container signs exactly
            // what ByteRange covers.
            iTextSharp.text.io.IRandomAccessSource range = new iTextSharp.text.io.RandomAccessSourceFactory().CreateRanged(readerSource, gaps);
            Stream rg = new iTextSharp.text.io.RASInputStream(range);
            byte[] encodedSig = externalSignatureContainer.Sign(rg);

            // The gap from gaps[1] to gaps[2] includes '<' and '>', so subtracting 2 leaves the
            // hex digit count, which must be even; halving gives the capacity in bytes. E.g. gaps
            // [0,1000,17386,500] gives 16384 digits, i.e. 8192 bytes.
            int spaceAvailable = (int)(gaps[2] - gaps[1]) - 2;
            if ((spaceAvailable & 1) != 0)
                throw new DocumentException("Gap is not a multiple of 2");
            spaceAvailable /= 2;
            if (spaceAvailable < encodedSig.Length)
                throw new DocumentException("Not enough space");

            // Copies gaps[1] + 1 bytes, i.e. everything before the gap plus the opening '<'.
            iTextSharp.text.io.StreamUtil.CopyBytes(readerSource, 0, gaps[1] + 1, outs);
            ByteBuffer bb = new ByteBuffer(spaceAvailable * 2);
            foreach (byte bi in encodedSig)
            {
                bb.AppendHex(bi);
            }
            // The remaining capacity is filled with ASCII '0' digits; e.g. a 3000-byte container
            // in an 8192-byte gap gets 6000 hex digits plus 10384 zeros, keeping every later
            // offset unchanged.
            spaceAvailable = (spaceAvailable - encodedSig.Length) * 2;
            for (int j = 0; j < spaceAvailable; ++j)
                bb.Append((byte)48);
            bb.WriteTo(outs);
            // Starts at the closing '>' (gaps[2] - 1) and copies the second range, so the output
            // has the same length as the input.
            iTextSharp.text.io.StreamUtil.CopyBytes(readerSource, gaps[2] - 1, gaps[3] + 1, outs);
        }
    }
}

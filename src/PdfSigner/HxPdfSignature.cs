using System;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf.security;

namespace PdfSigner
{
    /// <summary>
    /// The external signature of a seal signing (an SM2 certificate or a remote seal). MakeSignature
    /// recognises it by its full name, hands it the SM3 hash of the signed byte ranges
    /// (SM2SignedHash) and takes the seal id from SealStorage; the OES module makes the signature
    /// itself. SignedDataB64 is what PDFSign keeps as the signature text: the signature made by Sign,
    /// or else the signed hash, as the verifier reads it back (GetOesHash).
    /// </summary>
    public class HxPdfSignature : IExternalSignature
    {
        private byte[] signedData = null;

        public byte[] SM2SignedHash { get; set; }

        public SealServer.CSealService SealService { get; set; }

        public PdfFileSealStorage SealStorage { get; set; }

        public SealServer.RemoteSealSignParamIn RssParamIn { get; set; }

        public X509Certificate2 SignerCert { get; set; }

        public string SignedDataB64
        {
            get
            {
                byte[] data = signedData ?? SM2SignedHash;
                return data == null ? null : Convert.ToBase64String(data);
            }
        }

        public string GetHashAlgorithm()
        {
            return "SM3";
        }

        public string GetEncryptionAlgorithm()
        {
            return "SM2";
        }

        /// <summary>SM2 signature (r and s, 32 bytes each) by the USB key that holds SignerCert.</summary>
        public byte[] Sign(byte[] message)
        {
            byte[] certData = SignerCert.RawData;
            byte[] sign = new byte[64];
            int iRet = HxSKF.HxSKFHelper.Hx_SM2Sign(certData, certData.Length, message, message.Length, sign);
            if (iRet != 0)
            {
                throw new Org.BouncyCastle.Security.SecurityUtilityException("调用USBKey签名出错：" + iRet);
            }
            signedData = sign;
            return sign;
        }
    }
}

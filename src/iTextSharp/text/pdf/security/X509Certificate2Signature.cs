using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// iText's X509Certificate2Signature (signs with the RSA key of a Windows certificate), with
    /// SignDataBase64: the signature it made last, in Base64. This copy takes the place of the
    /// library's class of the same name.
    /// </summary>
    public class X509Certificate2Signature : IExternalSignature
    {
        private readonly X509Certificate2 certificate;
        private readonly string hashAlgorithm;

        public string SignDataBase64 { get; private set; }

        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            this.certificate = certificate;
            this.hashAlgorithm = DigestAlgorithms.GetDigest(DigestAlgorithms.GetAllowedDigests(hashAlgorithm));
        }

        public string GetHashAlgorithm()
        {
            return hashAlgorithm;
        }

        public string GetEncryptionAlgorithm()
        {
            return "RSA";
        }

        public byte[] Sign(byte[] message)
        {
            byte[] signature = certificate.GetRSAPrivateKey().SignData(message, new HashAlgorithmName(hashAlgorithm), RSASignaturePadding.Pkcs1);
            SignDataBase64 = Convert.ToBase64String(signature);
            return signature;
        }
    }
}

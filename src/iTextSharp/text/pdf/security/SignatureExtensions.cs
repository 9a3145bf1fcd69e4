using System;
using System.Collections.Generic;
using System.Reflection;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;

namespace PdfSigner
{
    /// <summary>
    /// What the program asks of iText's signature appearance and PKCS#7 beyond iText 4's own members.
    /// </summary>
    public static class SignatureExtensions
    {
        /// <summary>
        /// The signer certificate. iText 4 keeps it as the first certificate of the chain, which its
        /// PreClose needs for the appearance.
        /// </summary>
        public static void SetCertificate(this PdfSignatureAppearance sap, X509Certificate certificate)
        {
            sap.SetCrypto(null, new X509Certificate[] { certificate }, null, null);
        }

        public static X509Certificate GetCertificate(this PdfSignatureAppearance sap)
        {
            return sap.CertChain == null ? null : sap.CertChain[0];
        }

        /// <summary>
        /// PreClose, handing back the ByteRange written into the document: the offset and length of
        /// the bytes before /Contents and of the bytes after it. iText 4 keeps these numbers in its
        /// private field _range only.
        /// </summary>
        public static void PreClosePDF(this PdfSignatureAppearance sap, Dictionary<PdfName, int> exclusionSizes, ref long[] signRange)
        {
            sap.PreClose(new System.util.NullValueDictionary<PdfName, int>(exclusionSizes));
            int[] range = (int[])typeof(PdfSignatureAppearance).GetField("_range", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sap);
            signRange = Array.ConvertAll(range, r => (long)r);
        }

        /// <summary>PreClose of the mobile-certificate path; the same as PreClosePDF.</summary>
        public static void PreCloseTest(this PdfSignatureAppearance sap, Dictionary<PdfName, int> exclusionSizes, ref long[] signRange)
        {
            PreClosePDF(sap, exclusionSizes, ref signRange);
        }

        /// <summary>
        /// The signature value of a PKCS#7 read from a document (iText 4 keeps it in its private field
        /// _digest).
        /// </summary>
        public static byte[] GetSignedDigest(this PdfPkcs7 pkcs7)
        {
            return (byte[])typeof(PdfPkcs7).GetField("_digest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pkcs7);
        }
    }
}

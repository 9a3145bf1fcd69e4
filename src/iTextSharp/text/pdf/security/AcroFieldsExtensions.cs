using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

namespace PdfSigner
{
    /// <summary>
    /// Reading the program's signatures. A seal signature (OES) holds a GM/T 0031 SES_Signature in
    /// its /Contents: its hash is the dataHash inside, and its certificate, seal id and time come from
    /// it too. Any other signature is a PKCS#7 and is read through iText's PdfPkcs7.
    /// flag 0 takes the signature fields iText reads (/FT /Sig); any other flag (compatible
    /// verification) also takes fields whose /FT was written as the string "Sig".
    /// </summary>
    public static class AcroFieldsExtensions
    {
        public static List<string> GetSignatureNames(this AcroFields af, int flag)
        {
            List<string> names = new List<string>(af.GetSignatureNames());
            if (flag != 0)
            {
                foreach (KeyValuePair<string, AcroFields.Item> field in af.Fields)
                {
                    if (!names.Contains(field.Key) && GetStringTypedSignature(field.Value) != null)
                        names.Add(field.Key);
                }
            }
            return names;
        }

        public static PdfDictionary GetSignatureDictionary(this AcroFields af, string name, int flag)
        {
            PdfDictionary v = af.GetSignatureDictionary(name);
            if (v == null && flag != 0)
            {
                AcroFields.Item item = af.GetFieldItem(name);
                if (item != null)
                    v = GetStringTypedSignature(item);
            }
            return v;
        }

        public static bool IsOesSignature(this AcroFields af, string name, int flag)
        {
            return ReadSesSignature(GetContents(af.GetSignatureDictionary(name, flag))) != null;
        }

        /// <summary>
        /// Base64 of the hash the signature covers: the SES dataHash, or the PKCS#7 messageDigest
        /// (null for a PKCS#7 signed without attributes).
        /// </summary>
        public static string GetOesHash(this AcroFields af, string name)
        {
            byte[] contents = GetContents(af.GetSignatureDictionary(name, 1));
            HxSignSeal.SESignature ses = ReadSesSignature(contents);
            if (ses != null)
                return Convert.ToBase64String(ses.ToSign.DataHash);
            foreach (SignerInformation signer in new CmsSignedData(contents).GetSignerInfos().GetSigners())
            {
                if (signer.SignedAttributes == null)
                    return null;
                Org.BouncyCastle.Asn1.Cms.Attribute digest = signer.SignedAttributes[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtMessageDigest];
                return Convert.ToBase64String(((Asn1OctetString)digest.AttrValues[0]).GetOctets());
            }
            return null;
        }

        /// <summary>The SES_Signature in hex, as the seal server verifies it; null for a PKCS#7.</summary>
        public static string GetSesSignature(this AcroFields af, string name)
        {
            byte[] contents = GetContents(af.GetSignatureDictionary(name, 1));
            if (ReadSesSignature(contents) == null)
                return null;
            return iTextSharp.text.pdf.security.MakeSignature.ToHexString(contents);
        }

        /// <summary>
        /// The time-stamp token (DER), when the signature has one: in a seal, its timeInfo (a token or
        /// a whole time-stamp response); in a PKCS#7, its unsigned time-stamp attribute.
        /// </summary>
        public static bool GetTimestamp(this AcroFields af, string name, ref byte[] buf, out int size)
        {
            HxSignSeal.SESignature ses = ReadSesSignature(GetContents(af.GetSignatureDictionary(name, 1)));
            TimeStampToken token = ses != null ? ReadTimeStampToken(ses.ToSign.TsrToken) : af.VerifySignature(name).TimeStampToken;
            if (token == null)
            {
                size = 0;
                return false;
            }
            buf = token.GetEncoded();
            size = buf.Length;
            return true;
        }

        public static string GetCertCN(this AcroFields af, string name)
        {
            return PdfPkcs7.GetSubjectFields(af.GetSignatureCert(name)).GetField("CN");
        }

        /// <summary>The seal's id (esID of the seal inside), or for a PKCS#7 the SealId its /Reason carries.</summary>
        public static string GetSealID(this AcroFields af, string name)
        {
            HxSignSeal.SESignature ses = ReadSesSignature(GetContents(af.GetSignatureDictionary(name, 1)));
            if (ses != null)
                return ses.ToSign.Eseal.EsealInfo.EsID;
            return PdfFileSealStorage.FromBase64String(af.VerifySignature(name).Reason).SealId;
        }

        public static X509Certificate GetSignatureCert(this AcroFields af, string name)
        {
            HxSignSeal.SESignature ses = ReadSesSignature(GetContents(af.GetSignatureDictionary(name, 1)));
            if (ses != null)
                return new X509CertificateParser().ReadCertificate(ses.ToSign.Cert);
            return af.VerifySignature(name).SigningCertificate;
        }

        private static PdfDictionary GetStringTypedSignature(AcroFields.Item item)
        {
            PdfDictionary merged = item.GetMerged(0);
            PdfString ft = merged.GetAsString(PdfName.Ft);
            if (ft == null || !ft.ToString().Contains("Sig"))
                return null;
            PdfDictionary v = merged.GetAsDict(PdfName.V);
            return v != null && v.Get(PdfName.Contents) != null ? v : null;
        }

        /// <summary>The bytes of the one ASN.1 object in /Contents, without the padding after it.</summary>
        private static byte[] GetContents(PdfDictionary v)
        {
            if (v == null)
                return null;
            byte[] padded = v.GetAsString(PdfName.Contents).GetOriginalBytes();
            MemoryStream ms = new MemoryStream(padded);
            new Asn1InputStream(ms).ReadObject();
            byte[] contents = new byte[ms.Position];
            Array.Copy(padded, contents, contents.Length);
            return contents;
        }

        private static HxSignSeal.SESignature ReadSesSignature(byte[] contents)
        {
            if (contents == null)
                return null;
            try
            {
                return new HxSignSeal.SESignature((DerSequence)Asn1Object.FromByteArray(contents));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static TimeStampToken ReadTimeStampToken(byte[] timeInfo)
        {
            try
            {
                return new TimeStampToken(new CmsSignedData(timeInfo));
            }
            catch (Exception)
            {
            }
            try
            {
                return new TimeStampResponse(timeInfo).TimeStampToken;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

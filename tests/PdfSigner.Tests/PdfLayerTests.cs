/*
 * Builds small PDFs in memory with iTextSharp, signs them and reads the signatures back through
 * AcroFields methods. It covers a GM/SM2 electronic seal, a CMS RSA signature, the SM time-stamp
 * client and a SignInfo copy. MakeSignature is aliased to the pdfsigner assembly's class, while
 * the other iTextSharp types resolve through the default reference. MakePdf, MakeCert and
 * RangeDigest are shared helpers: each signing test makes a one-page document and a self-signed
 * certificate for a fresh key pair, then recomputes the digest over the ByteRange to compare with
 * what the reader reports. The SM2 test keeps iTextSharp's two-phase order: PreClosePDF reserves
 * Contents and fixes the byte range, the range is hashed and signed, then Close writes the
 * signature into the reserved space.
 */
extern alias pdfsigner;
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Xunit;
using MakeSignature = pdfsigner::iTextSharp.text.pdf.security.MakeSignature;
using static PdfSigner.Tests.StartTests;

namespace PdfSigner.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other, which keeps these
    /// apart from the other MainForm tests.
    /// </summary>
    [Collection("MainForm")]
    public class PdfLayerTests
    {
        /// <summary>
        /// Signs with BouncyCastle's SHA256WITHRSA, so Sign receives the bytes to be signed, not a
        /// digest. The algorithm names it reports must match what Sign does, because iTextSharp
        /// records them in the CMS structure it builds.
        /// </summary>
        internal class RsaSignature : IExternalSignature
        {
            private readonly ICipherParameters key;
            public RsaSignature(ICipherParameters key) { this.key = key; }
            public string GetHashAlgorithm() { return "SHA-256"; }
            public string GetEncryptionAlgorithm() { return "RSA"; }
            public byte[] Sign(byte[] message)
            {
                ISigner signer = SignerUtilities.GetSigner("SHA256WITHRSA");
                signer.Init(true, key);
                signer.BlockUpdate(message, 0, message.Length);
                return signer.GenerateSignature();
            }
        }

        /// <summary>
        /// A single SecureRandom serves both key generation and SM2 signing.
        /// </summary>
        private static readonly SecureRandom Random = new SecureRandom();

        /// <summary>
        /// The document is closed before ToArray so the writer has flushed the whole file; ToArray
        /// still works on a closed MemoryStream.
        /// </summary>
        private static byte[] MakePdf()
        {
            MemoryStream ms = new MemoryStream();
            Document doc = new Document();
            PdfWriter.GetInstance(doc, ms);
            doc.Open();
            doc.Add(new Paragraph("seal test"));
            doc.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Self-signed: issuer and subject are the same CN and the certificate is signed with the
        /// pair's own private key. The serial comes from the current ticks. Validity runs from a
        /// day ago to a year ahead, so the certificate is already valid when the test runs.
        /// </summary>
        internal static Org.BouncyCastle.X509.X509Certificate MakeCert(AsymmetricCipherKeyPair kp, string cn, string algorithm)
        {
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            gen.SetIssuerDN(new X509Name("CN=" + cn));
            gen.SetSubjectDN(new X509Name("CN=" + cn));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(kp.Public);
            return gen.Generate(new Asn1SignatureFactory(algorithm, kp.Private));
        }

        /// <summary>
        /// range holds ByteRange pairs of offset and length. For example, [0, 1000, 17386, 500]
        /// hashes bytes 0–999 and 17386–17885, which skips the Contents hole between them. The int
        /// casts limit this to files under 2 GB.
        /// </summary>
        private static byte[] RangeDigest(byte[] pdf, long[] range, IDigest digest)
        {
            for (int i = 0; i < range.Length; i += 2)
                digest.BlockUpdate(pdf, (int)range[i], (int)range[i + 1]);
            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }

        [Fact]
        public void SealSignatureReadsBackWithItsByteRangeAndSesValues()
        {
            // SM2 keys live on the sm2p256v1 curve, which is what SM3WITHSM2 certificates and
            // SM2Signer expect.
            ECKeyPairGenerator kpg = new ECKeyPairGenerator();
            kpg.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, Random));
            AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();
            Org.BouncyCastle.X509.X509Certificate cert = MakeCert(kp, "Test SM2 Signer", "SM3WITHSM2");

            MemoryStream output = new MemoryStream();
            PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(MakePdf()), output, '\0');
            PdfSignatureAppearance sap = stamper.SignatureAppearance;
            sap.SetVisibleSignature(new Rectangle(100, 100, 200, 200), 1, "Seal1");
            sap.SetCertificate(cert);
            // A 2×2 image with 3 components of 8 bits is 12 raw bytes, the length the last
            // assertion expects from the extracted image stream.
            sap.SignatureGraphic = Image.GetInstance(2, 2, 3, 8, new byte[] { 255, 0, 0, 255, 0, 0, 255, 0, 0, 255, 0, 0 });
            sap.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
            // The signature dictionary is built from HxPdfName values instead of the standard
            // PKCS#7 filter names.
            sap.CryptoDictionary = new iTextSharp.text.pdf.security.PdfSignature(HxPdfName.HXSIGN_PPKLITE, HxPdfName.GM_SM2SEAL, HxPdfName.FT_STRING);
            Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
            // Reserves room for 8192 bytes: two hex digits per byte plus the two angle brackets,
            // 16386 characters.
            exc[PdfName.Contents] = 8192 * 2 + 2;
            long[] signRange = new long[4];
            // PreClosePDF writes everything except Contents and fills signRange with the four
            // offsets; RangeStream then yields exactly those bytes.
            sap.PreClosePDF(exc, ref signRange);
            // This SM3 hash goes into TBSign and is later compared both with the reader's value
            // and with a fresh RangeDigest of the signed file.
            byte[] hash = DigestAlgorithms.Digest(sap.RangeStream, "SM3");

            // "SEAL-0001" is the seal ID GetSealID has to return further down.
            HxSignSeal.ESeal seal = new HxSignSeal.ESeal(
                new HxSignSeal.ESealInfo(new HxSignSeal.ESHeader(1), "SEAL-0001",
                    new HxSignSeal.ESPropertyInfo(1, "Test Seal", new List<byte[]> { cert.GetEncoded() }, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow.AddYears(1)),
                    new HxSignSeal.ESPictureInfo("png", new byte[] { 1, 2, 3 }, 40, 40), new List<HxSignSeal.ExtData>()),
                new HxSignSeal.SignInfo(cert.GetEncoded(), "1.2.156.10197.1.501", new byte[] { 4, 5, 6 }));
            // TBSign ties together the document hash, the byte range as a document property and
            // the signer certificate; its DER encoding is what gets SM2-signed.
            HxSignSeal.TBSign tbs = new HxSignSeal.TBSign(1, seal, DateTime.UtcNow, null, hash,
                MakeSignature.CreateDocProperty(signRange[0], signRange[1], signRange[2], signRange[3]), cert.GetEncoded(), "1.2.156.10197.1.501");
            SM2Signer signer = new SM2Signer();
            // SM2 signing draws a random value for each signature, so the private key is paired
            // with the random source.
            signer.Init(true, new ParametersWithRandom(kp.Private, Random));
            byte[] tbsDer = tbs.GetEncoded();
            signer.BlockUpdate(tbsDer, 0, tbsDer.Length);
            byte[] ses = new HxSignSeal.SESignature(tbs, signer.GenerateSignature()).GetEncoded();
            PdfDictionary update = new PdfDictionary();
            // The SES structure is written as hex into Contents and must not exceed the 8192 bytes
            // reserved above.
            update.Put(PdfName.Contents, new PdfString(ses).SetHexWriting(true));
            // Close pads the unused reserved space, so further down only the first ses.Length
            // bytes of Contents are compared.
            sap.Close(update);

            byte[] signedPdf = output.ToArray();
            PdfReader reader = new PdfReader(signedPdf);
            AcroFields af = reader.AcroFields;
            Assert.Equal(new List<string> { "Seal1" }, af.GetSignatureNames(0));
            PdfDictionary v = af.GetSignatureDictionary("Seal1", 0);
            Assert.Equal(signRange, v.GetAsArray(PdfName.Byterange).AsLongArray());
            byte[] contents = v.GetAsString(PdfName.Contents).GetOriginalBytes();
            Assert.Equal(ses, new List<byte>(contents).GetRange(0, ses.Length).ToArray());
            // Rehashing the finished file over the same range proves the stored range covers the
            // bytes that were signed.
            Assert.Equal(hash, RangeDigest(signedPdf, signRange, new Org.BouncyCastle.Crypto.Digests.SM3Digest()));

            Assert.True(af.IsOesSignature("Seal1", 0));
            Assert.Equal(Convert.ToBase64String(hash), af.GetOesHash("Seal1"));
            Assert.Equal(MakeSignature.ToHexString(ses), af.GetSesSignature("Seal1"));
            Assert.Equal("SEAL-0001", af.GetSealID("Seal1"));
            Assert.Equal("Test SM2 Signer", af.GetCertCN("Seal1"));
            Assert.Equal(cert, af.GetSignatureCert("Seal1"));
            byte[] buf = new byte[3000];
            int size;
            // No time stamp was added, so GetTimestamp reports false.
            Assert.False(af.GetTimestamp("Seal1", ref buf, out size));
            Assert.Equal(12, PdfReader.GetStreamBytes((PrStream)new HxSignatureDataExtractor().ExtractImage(af, "Seal1").GetDictionary()).Length);
        }

        [Fact]
        public void MobileSigningStopsWhenTheSealModuleFails()
        {
            // no time stamp answers there, so the seal module fails and the phone's QR dialog must not open
            Org.BouncyCastle.X509.X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(SignTests.Data, "certs", "user-zhangsan.cer")));
            PdfSignatureAppearance sap = PdfStamper.CreateSignature(new PdfReader(MakePdf()), new MemoryStream(), '\0').SignatureAppearance;
            sap.SetVisibleSignature(new Rectangle(100, 100, 200, 200), 1, "Seal1");
            // The seal ID reaches the signing path through the container's PdfFileSealStorage.
            HxPdfSignature container = new HxPdfSignature { SealStorage = new PdfFileSealStorage { SealId = "S001" } };
            List<string> shown = new List<string>();
            // Each form is recorded by its message text or, for other forms, its type name, then
            // closed. So if "MakeSignatureForm" is missing from the list, that dialog never
            // appeared.
            System.Windows.Forms.Timer answer = AnswerForms(f => { shown.Add(MessageText(f) ?? f.GetType().Name); f.Close(); });
            try
            {
                // SignDetached returns null when the seal step fails; the TSA client points at a
                // local port.
                Assert.Null(MakeSignature.SignDetached(sap, container, new[] { cert }, null, null,
                    new pdfsigner::iTextSharp.text.pdf.security.TSAClientBouncyCastle("http://127.0.0.1:18080/no-tsa", "", ""), 0, CryptoStandard.Cms, "app", "sn", "secret"));
            }
            finally
            {
                // Disposing the timer in finally stops it from answering forms that belong to
                // later tests.
                answer.Dispose();
            }
            Assert.Contains("签章失败，请重试", shown);
            Assert.DoesNotContain("MakeSignatureForm", shown);
        }

        [Fact]
        public void Pkcs7SignatureTakesTheOtherBranch()
        {
            RsaKeyPairGenerator kpg = new RsaKeyPairGenerator();
            kpg.Init(new KeyGenerationParameters(Random, 1024));
            AsymmetricCipherKeyPair kp = kpg.GenerateKeyPair();
            Org.BouncyCastle.X509.X509Certificate cert = MakeCert(kp, "Test RSA Signer", "SHA256WITHRSA");

            MemoryStream output = new MemoryStream();
            PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(MakePdf()), output, '\0');
            PdfSignatureAppearance sap = stamper.SignatureAppearance;
            sap.SetVisibleSignature(new Rectangle(100, 100, 200, 200), 1, "Sig1");
            // The seal ID travels in Reason as PdfFileSealStorage's Base64 form, and GetSealID
            // reads "SEAL-0002" back from there.
            sap.Reason = new PdfFileSealStorage() { SealId = "SEAL-0002" }.ToBase64String();
            // No CRLs, OCSP client or TSA client, so the CMS holds only the RSA signature and
            // certificate.
            MakeSignature.DefaultSignDetached(sap, new RsaSignature(kp.Private), new Org.BouncyCastle.X509.X509Certificate[] { cert }, null, null, null, 0, CryptoStandard.Cms);

            PdfReader reader = new PdfReader(output.ToArray());
            AcroFields af = reader.AcroFields;
            long[] range = af.GetSignatureDictionary("Sig1", 0).GetAsArray(PdfName.Byterange).AsLongArray();
            // For a non-OES signature, GetOesHash is checked against a SHA-256 of the byte range
            // in Base64.
            Assert.False(af.IsOesSignature("Sig1", 0));
            Assert.Equal(Convert.ToBase64String(RangeDigest(output.ToArray(), range, DigestUtilities.GetDigest("SHA-256"))), af.GetOesHash("Sig1"));
            Assert.Null(af.GetSesSignature("Sig1"));
            Assert.Equal("SEAL-0002", af.GetSealID("Sig1"));
            Assert.Equal("Test RSA Signer", af.GetCertCN("Sig1"));
            Assert.Equal(cert, af.GetSignatureCert("Sig1"));
            byte[] buf = new byte[3000];
            int size;
            Assert.False(af.GetTimestamp("Sig1", ref buf, out size));

            byte[] contents = af.GetSignatureDictionary("Sig1", 0).GetAsString(PdfName.Contents).GetOriginalBytes();
            // Every signer's signature bytes in the CMS must equal what VerifySignature reports as
            // the signed digest.
            foreach (SignerInformation si in new CmsSignedData(contents).GetSignerInfos().GetSigners())
                Assert.Equal(si.GetSignature(), af.VerifySignature("Sig1").GetSignedDigest());
        }

        [Fact]
        public void TimeStampClientStampsTheGivenLengthAndHandsBackItsDetails()
        {
            // The STF_ calls return 0u on success and take output buffers and lengths by ref. An
            // environment from STF_InitEnvironment is passed to each call and released by
            // STF_ClearEnvironment at the end.
            HxSMTSAClient ts = new HxSMTSAClient();
            IntPtr env = IntPtr.Zero;
            ts.STF_InitEnvironment(ref env);
            byte[] request = new byte[8192];
            uint requestLength = 8192;
            // a buffer longer than the data it carries
            Assert.Equal(0u, ts.STF_CreateTSRequest(env, new byte[] { 1, 2, 3, 0, 0 }, 3, 0, null, 0, HxSMTSAClient.SGD_SM3, ref request, ref requestLength));
            // Only the first 3 bytes count, so the request's imprint must equal the SM3 of {1, 2,
            // 3}.
            byte[] digest = DigestUtilities.CalculateDigest("SM3", new byte[] { 1, 2, 3 });
            TimeStampRequest req = new TimeStampRequest(request);
            Assert.Equal(digest, req.GetMessageImprintDigest());

            // the stand-in TSA's key, its time stamps leaving out the optional TSA name and accuracy
            AsymmetricKeyParameter key;
            using (StreamReader pem = File.OpenText(Path.Combine(SignTests.Data, "certs", "tsa.key.pem")))
                key = (AsymmetricKeyParameter)new Org.BouncyCastle.OpenSsl.PemReader(pem).ReadObject();
            // The token is signed with the TSA key using SHA-256 (the OID given) under policy
            // "1.2.3".
            TimeStampTokenGenerator tg = new TimeStampTokenGenerator(key, new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(SignTests.Data, "certs", "tsa.cer"))), "2.16.840.1.101.3.4.2.1", "1.2.3");
            // The response generator accepts only the SM3 algorithm OID, the one the request uses;
            // the serial number is 1.
            byte[] resp = new TimeStampResponseGenerator(tg, new List<string> { HxSMTSAClient.ALG_OID_SM3 }).Generate(req, BigInteger.One, DateTime.UtcNow).GetEncoded();

            byte[] issuer = new byte[256], time = new byte[64];
            uint issuerLength = 256, timeLength = 64;
            Assert.Equal(0u, ts.STF_GetTSInfo(env, resp, (uint)resp.Length, ref issuer, ref issuerLength, ref time, ref timeLength));
            // With no TSA name in the token, the issuer length comes back as 0.
            Assert.Equal(0u, issuerLength);
            // The time buffer may be replaced through ref, so the reported length has to agree
            // with the array returned.
            Assert.Equal(timeLength, (uint)time.Length);
            byte[] item = new byte[64];
            uint itemLength = 64;
            // The original-data detail gives back the SM3 imprint from the request.
            Assert.Equal(0u, ts.STF_GetTSDetail(env, resp, (uint)resp.Length, HxSMTSAClient.STF_ORINGINAL_DATA, ref item, ref itemLength));
            Assert.Equal(digest, item);
            Assert.Equal(0u, ts.STF_GetTSDetail(env, resp, (uint)resp.Length, HxSMTSAClient.STF_TIME_PRECISION, ref item, ref itemLength));
            // No accuracy field, so the precision detail is empty.
            Assert.Equal(0u, itemLength);
            ts.STF_ClearEnvironment(ref env);
        }

        [Fact]
        public void SignInfoCopyKeepsTheSealImage()
        {
            // CopyNew must carry SealImgB64 into the copy.
            Assert.Equal("aW1n", new SignInfo { SealId = "S001", SealImgB64 = "aW1n" }.CopyNew().SealImgB64);
        }
    }
}

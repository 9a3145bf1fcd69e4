// Stand-in for the seal web servers: the SM2/SM3, RSA, PEM and certificate helpers it works with.
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SealWebServer
{
    public static class Gm
    {
        public const string SM2_SM3_OID = "1.2.156.10197.1.501";
        static readonly SecureRandom Rnd = new SecureRandom();

        public static byte[] Sm3(byte[] data)
        {
            SM3Digest d = new SM3Digest();
            d.BlockUpdate(data, 0, data.Length);
            byte[] o = new byte[32];
            d.DoFinal(o, 0);
            return o;
        }

        /// <summary>hashdata of the /apiV2 requests: Base64(SM3(ASCII(appid+time+secret))).</summary>
        public static string Sm3HashData(string appid, string time, string secret)
        {
            return Convert.ToBase64String(Sm3(Encoding.ASCII.GetBytes(appid + time + secret)));
        }

        /// <summary>hashdata of the /api requests: lowercase hex MD5 of UTF-8(appid+time+secret).</summary>
        public static string Md5HashData(string appid, string time, string secret)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(appid + time + secret));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in h) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static AsymmetricCipherKeyPair NewSm2Key()
        {
            ECKeyPairGenerator g = new ECKeyPairGenerator();
            g.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, Rnd));
            return g.GenerateKeyPair();
        }

        public static AsymmetricCipherKeyPair NewRsaKey()
        {
            RsaKeyPairGenerator g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(Rnd, 2048));
            return g.GenerateKeyPair();
        }

        /// <summary>SM2 signature (SM3 with Z, default user id) in DER SEQUENCE{r,s}.</summary>
        public static byte[] Sm2Sign(AsymmetricKeyParameter priv, byte[] data)
        {
            SM2Signer s = new SM2Signer();
            s.Init(true, new ParametersWithRandom(priv, Rnd));
            s.BlockUpdate(data, 0, data.Length);
            return s.GenerateSignature();
        }

        /// <summary>Checks an SM2 signature given as DER SEQUENCE{r,s} or as raw r||s (64 bytes).</summary>
        public static bool Sm2Verify(AsymmetricKeyParameter pub, byte[] data, byte[] sig)
        {
            if (sig == null) return false;
            byte[] der = sig;
            if (sig.Length == 64)
            {
                der = new DerSequence(new DerInteger(new BigInteger(1, sig, 0, 32)),
                                      new DerInteger(new BigInteger(1, sig, 32, 32))).GetEncoded();
            }
            try
            {
                SM2Signer s = new SM2Signer();
                s.Init(false, pub);
                s.BlockUpdate(data, 0, data.Length);
                return s.VerifySignature(der);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static X509Certificate MakeCert(AsymmetricKeyParameter pub, string subject, X509Certificate issuer,
            AsymmetricKeyParameter issuerKey, bool ca, bool tsa, int years)
        {
            X509V3CertificateGenerator g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ProbablePrime(63, Rnd));
            g.SetSubjectDN(new X509Name(subject));
            g.SetIssuerDN(issuer == null ? new X509Name(subject) : issuer.SubjectDN);
            g.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
            g.SetNotAfter(DateTime.UtcNow.Date.AddYears(years));
            g.SetPublicKey(pub);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            if (ca)
                g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            else
                g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            if (tsa)
                g.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            bool rsa = issuerKey is RsaKeyParameters;
            ISignatureFactory f = new Asn1SignatureFactory(rsa ? "SHA256WITHRSA" : "SM3WITHSM2", issuerKey);
            return g.Generate(f);
        }

        public static X509Certificate ReadCert(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            return ParseCert(b);
        }

        public static X509Certificate ParseCert(byte[] der)
        {
            return new X509CertificateParser().ReadCertificate(der);
        }

        public static AsymmetricKeyParameter ReadKey(string path)
        {
            using (var r = new StreamReader(path))
            {
                object o = new PemReader(r).ReadObject();
                if (o is AsymmetricCipherKeyPair) return ((AsymmetricCipherKeyPair)o).Private;
                return (AsymmetricKeyParameter)o;
            }
        }

        public static void WriteKey(string path, AsymmetricKeyParameter priv)
        {
            using (var w = new StreamWriter(path))
            {
                new PemWriter(w).WriteObject(new Pkcs8Generator(priv));
            }
        }

        public static byte[] FromHex(string hex)
        {
            hex = hex.Trim();
            if (hex.Length % 2 != 0) throw new FormatException("odd hex length");
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }

        /// <summary>Base64 that went through form decoding may have lost its '+' signs.</summary>
        public static byte[] FromB64(string s)
        {
            if (s == null) return null;
            return Convert.FromBase64String(s.Trim().Replace(' ', '+'));
        }
    }
}

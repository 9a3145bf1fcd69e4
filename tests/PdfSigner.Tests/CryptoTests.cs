using System;
using System.Collections.Generic;
using System.Text;
using HxSignSeal;
using HxSM2Sharp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;

namespace PdfSigner.Tests
{
    public class CryptoTests
    {
        static AsymmetricCipherKeyPair NewKey(out string privHex, out string pubPointHex)
        {
            ECKeyPairGenerator g = new ECKeyPairGenerator();
            g.Init(new ECKeyGenerationParameters(new ECDomainParameters(Org.BouncyCastle.Asn1.GM.GMNamedCurves.GetByName("sm2p256v1")), new SecureRandom()));
            AsymmetricCipherKeyPair kp = g.GenerateKeyPair();
            privHex = Hex.ToHexString(Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, ((ECPrivateKeyParameters)kp.Private).D));
            pubPointHex = Hex.ToHexString(((ECPublicKeyParameters)kp.Public).Q.GetEncoded(false));
            return kp;
        }

        [Fact]
        public void SM3MatchesStandardVector()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            SM3Digest d = new SM3Digest();
            d.BlockUpdate(abc, 0, abc.Length);
            byte[] h = new byte[d.GetDigestSize()];
            d.DoFinal(h, 0);
            Assert.Equal("66c7f0f462eeedd9d1f2d46bdc10e4e24167c4875cf2f7a2297da02b8f4ba8e0", Hex.ToHexString(h));
        }

        [Fact]
        public void SM2SignVerifyRoundTripAndTamper()
        {
            string priv, pub;
            AsymmetricCipherKeyPair kp = NewKey(out priv, out pub);
            // the server key is configured as X||Y without the 04 prefix
            string pubKey = SM2.GetSM2PubKeyPointHexString(pub.Substring(2));
            Assert.Equal(pub, pubKey);

            byte[] sig = SM2SignHelper.Sign_sm(priv, "authcode-123");
            Assert.True(SM2SignHelper.Verify_smhash(pubKey, "authcode-123", sig));
            Assert.False(SM2SignHelper.Verify_smhash(pubKey, "authcode-124", sig));

            // self-check form: raw r||s, as an SM2 signer with the default user id makes it
            byte[] msg = Hex.Decode("6d65737361676520646967657374");
            SM2Signer s = new SM2Signer(PlainDsaEncoding.Instance);
            s.Init(true, new ParametersWithID(kp.Private, Encoding.ASCII.GetBytes("1234567812345678")));
            s.BlockUpdate(msg, 0, msg.Length);
            byte[] rs = s.GenerateSignature();
            Assert.True(SM2SignHelper.Verify(pubKey, msg, rs));
            msg[0] ^= 1;
            Assert.False(SM2SignHelper.Verify(pubKey, msg, rs));
        }

        [Fact]
        public void SM2CipherHelperBothFormats()
        {
            string priv, pub;
            AsymmetricCipherKeyPair kp = NewKey(out priv, out pub);
            byte[] plain = Encoding.UTF8.GetBytes("SM2 加密测试：longer than one 32-byte KDF block.");

            Assert.Equal(plain, SM2CipherHelper.SMFormat_dec(priv, SM2CipherHelper.SMFormat_enc(pub, plain)));
            Assert.Equal(plain, SM2CipherHelper.Decrypt(priv, SM2CipherHelper.Encrypt(pub, plain)));

            // C1||C2||C3 from BouncyCastle's SM2Engine decrypts with the helper
            SM2Engine engine = new SM2Engine(SM2Engine.Mode.C1C2C3);
            engine.Init(true, new ParametersWithRandom(kp.Public, new SecureRandom()));
            byte[] c = engine.ProcessBlock(plain, 0, plain.Length);
            Assert.Equal(plain, SM2CipherHelper.Decrypt(priv, Hex.ToHexString(c)));

            // a changed C2 byte no longer matches C3, in either format
            c[70] ^= 1;
            Assert.Throws<InvalidCipherTextException>(() => SM2CipherHelper.Decrypt(priv, Hex.ToHexString(c)));
            SM2Cipher der = new SM2Cipher((DerSequence)Asn1Object.FromByteArray(Convert.FromBase64String(SM2CipherHelper.SMFormat_enc(pub, plain))));
            der.CipherText[0] ^= 1;
            Assert.Throws<InvalidCipherTextException>(() => SM2CipherHelper.SMFormat_dec(priv, Convert.ToBase64String(der.GetEncoded())));
        }

        [Fact]
        public void ESealToSESignatureDerRoundTrip()
        {
            DateTime t = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            ESPropertyInfo prop = new ESPropertyInfo(1, "测试章", new List<byte[]> { new byte[] { 1, 2, 3 } }, t, t, t.AddYears(2));
            ESealInfo info = new ESealInfo(new ESHeader(1), "SEAL-0001", prop, new ESPictureInfo("png", new byte[] { 9, 8, 7 }, 40, 40), new List<ExtData>());
            ESeal seal = new ESeal(info, new HxSignSeal.SignInfo(new byte[] { 4, 5 }, "1.2.156.10197.1.501", new byte[64]));
            byte[] hash = new byte[32];
            hash[0] = 0x5a;
            byte[] rs = new byte[64];
            rs[31] = 1;
            rs[63] = 2;

            TBSign tbs = new TBSign(1, seal, t, null, hash, "{\"Ver\":\"1\"}", new byte[] { 6, 7 }, "1.2.156.10197.1.501");
            byte[] der = new SESignature(tbs, new SM2Signature(rs, 1).GetEncoded()).GetEncoded();

            SESignature back = new SESignature((DerSequence)Asn1Sequence.GetInstance(new Asn1InputStream(der).ReadObject()));
            Assert.Equal("SEAL-0001", back.ToSign.Eseal.EsealInfo.EsID);
            Assert.Equal("测试章", back.ToSign.Eseal.EsealInfo.Property.Name);
            Assert.Equal(t.AddYears(2), back.ToSign.Eseal.EsealInfo.Property.ValidEnd);
            Assert.Equal(t, back.ToSign.SignDate);
            Assert.Null(back.ToSign.TsrToken);
            Assert.Equal(hash, back.ToSign.DataHash);
            Assert.Equal(new byte[] { 6, 7 }, back.ToSign.Cert);
            Assert.Equal("{\"Ver\":\"1\"}", back.ToSign.PropertyInfo);
            Assert.Equal(new DerSequence(new DerInteger(1), new DerInteger(2)).GetEncoded(), back.Signature);
            Assert.Equal(tbs.GetEncoded(), back.ToSign.GetEncoded());

            // with a time stamp token, timeInfo carries the token instead of the time
            byte[] token = new DerSequence(new DerObjectIdentifier("1.2.840.113549.1.7.2")).GetEncoded();
            TBSign tbs2 = new TBSign(1, seal, t, token, hash, "", new byte[] { 6 }, "1.2.156.10197.1.501");
            Assert.Equal(token, new TBSign((DerSequence)Asn1Object.FromByteArray(tbs2.GetEncoded())).TsrToken);
        }
    }
}

/*
 * Performs SM2 public-key encryption and decryption in two wire formats: Base64 of a DER structure
 * built through HxSignSeal.SM2Cipher, and a plain hex string laid out as C1 || C2 || C3. Each
 * method calls the SM2.Cipher steps in the same order: init, then encrypt or decrypt, then Dofinal
 * for the 32-byte C3. Decryption recomputes C3 and rejects the input when it differs.
 */
using System;
using System.Text;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Utilities.Encoders;

namespace HxSM2Sharp
{
    public class SM2CipherHelper
    {
        /// <summary>
        /// 按照SM2国密标准进行加密
        /// </summary>
        /// <param name="publicKey">16进制公钥</param>
        /// <param name="data">待加密数据</param>
        /// <returns></returns>
        public static String SMFormat_enc(String publicKey, byte[] data)
        {
            byte[] publicKeyByte = Hex.Decode(publicKey);

            // The copy is needed because cipher.Encrypt transforms its argument in place.
            // Afterwards sourceData holds the ciphertext C2, and the caller's array stays
            // unchanged.
            byte[] sourceData = new byte[data.Length];
            Array.Copy(data, 0, sourceData, 0, data.Length);

            //加密
            SM2.Cipher cipher = new SM2.Cipher();
            SM2 sm2 = SM2.Instance;
            ECPoint userKey = sm2.ecc_curve.DecodePoint(publicKeyByte);
            ECPoint c1 = cipher.Init_enc(sm2, userKey);
            cipher.Encrypt(sourceData);

            byte[] c3 = new byte[32];
            cipher.Dofinal(c3);

            // Packs C1, C3 and the ciphertext into the ASN.1 structure that SMFormat_dec unpacks.
            // Its DER bytes are then Base64-encoded.
            HxSignSeal.SM2Cipher sm2Cipher = new HxSignSeal.SM2Cipher(c1, c3, sourceData);

            return Convert.ToBase64String(sm2Cipher.GetEncoded());
        }

        /// <summary>
        /// Produces the raw hex layout C1 || C2 || C3 instead of ASN.1. Decrypt expects exactly
        /// this layout.
        /// </summary>
        public static String Encrypt(String publicKey, byte[] data)
        {
            byte[] publicKeyByte = Hex.Decode(publicKey);

            byte[] sourceData = new byte[data.Length];
            Array.Copy(data, 0, sourceData, 0, data.Length);

            //加密
            SM2.Cipher cipher = new SM2.Cipher();
            SM2 sm2 = SM2.Instance;
            ECPoint userKey = sm2.ecc_curve.DecodePoint(publicKeyByte);
            ECPoint c1 = cipher.Init_enc(sm2, userKey);
            cipher.Encrypt(sourceData);

            byte[] c3 = new byte[32];
            cipher.Dofinal(c3);

            // Decrypt reads C1 as the first 130 hex digits, which is a 65-byte point encoding. A
            // 10-byte message therefore yields 130 + 20 + 64 = 214 hex characters.
            return new UTF8Encoding().GetString(Hex.Encode(c1.GetEncoded())) + new UTF8Encoding().GetString(Hex.Encode(sourceData)) +
                          new UTF8Encoding().GetString(Hex.Encode(c3));
        }

        /// <summary>
        /// 按照SM2国密标准进行解密
        /// </summary>
        /// <param name="privateKey">16进制私钥</param>
        /// <param name="secretData">SM标准密文</param>
        /// <returns></returns>
        public static byte[] SMFormat_dec(String privateKey, String secretData)
        {
            byte[] secretDataByte = Convert.FromBase64String(secretData);

            Org.BouncyCastle.Asn1.Asn1InputStream asn1In = new Org.BouncyCastle.Asn1.Asn1InputStream(secretDataByte);
            // Reads a single ASN.1 object from the decoded bytes, which must be a SEQUENCE. The
            // cast below further requires a DerSequence.
            Org.BouncyCastle.Asn1.Asn1Sequence obj = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(asn1In.ReadObject());


            HxSignSeal.SM2Cipher sm2Cipher = new HxSignSeal.SM2Cipher((Org.BouncyCastle.Asn1.DerSequence)obj);

            SM2 sm2 = SM2.Instance;
            byte[] privateKeyByte = Hex.Decode(privateKey);
            BigInteger userD = new BigInteger(1, privateKeyByte);
            BigInteger x = new BigInteger(1, sm2Cipher.X);
            BigInteger y = new BigInteger(1, sm2Cipher.Y);
            
            ECPoint c1 = sm2.ecc_curve.CreatePoint(x, y);
               

            byte[] sourceData = sm2Cipher.CipherText;
            byte[] c3 = sm2Cipher.Hash;

            //解密
            SM2.Cipher cipher = new SM2.Cipher();
            cipher.Init_dec(userD, c1);
            cipher.Decrypt(sourceData);

            byte[] checkC3 = new byte[32];
            cipher.Dofinal(checkC3);
            // The recomputed C3 is compared in constant time. On a mismatch, for example a wrong
            // key or altered ciphertext, the decrypted bytes are dropped and
            // InvalidCipherTextException is thrown.
            if (!Org.BouncyCastle.Utilities.Arrays.ConstantTimeAreEqual(checkC3, c3))
                throw new Org.BouncyCastle.Crypto.InvalidCipherTextException("SM2 C3 mismatch");

            return sourceData;
        }

        public static byte[] Decrypt(String privateKey, String secretData)
        {
            byte[] secretDataByte = Hex.Decode(secretData);
            // Decoding and re-encoding yields a hex string with exactly two digits per byte, so
            // the offsets below count bytes in pairs of digits.
            String newSecretData = (new UTF8Encoding()).GetString(Hex.Encode(secretDataByte));

            byte[] c1 = Hex.Decode(newSecretData.Substring(0, 130));

            // 97 is the 65-byte C1 plus the 32-byte C3. A 107-byte input leaves 10 bytes of C2. An
            // input under 97 bytes makes the length negative, and Substring then throws
            // ArgumentOutOfRangeException.
            int sourceDataLen = secretDataByte.Length - 97;

            byte[] sourceData = Hex.Decode(newSecretData.Substring(130, 2 * sourceDataLen));

            byte[] c3 = Hex.Decode(newSecretData.Substring(130 + 2 * sourceDataLen, 64));

            SM2 sm2 = SM2.Instance;
            byte[] privateKeyByte = Hex.Decode(privateKey);
            BigInteger userD = new BigInteger(1, privateKeyByte);

            ECPoint c1P = (sm2.ecc_curve.DecodePoint(c1));

            //解密
            SM2.Cipher cipher = new SM2.Cipher();
            cipher.Init_dec(userD, c1P);
            cipher.Decrypt(sourceData);

            byte[] checkC3 = new byte[32];
            cipher.Dofinal(checkC3);
            if (!Org.BouncyCastle.Utilities.Arrays.ConstantTimeAreEqual(checkC3, c3))
                throw new Org.BouncyCastle.Crypto.InvalidCipherTextException("SM2 C3 mismatch");

            return sourceData;
        }
    }
}

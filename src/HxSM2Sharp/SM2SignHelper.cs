using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

namespace HxSM2Sharp
{
    /// <summary>
    /// SM2 签名/验签 (GM/T 0003.2)：e = SM3(Z‖M)，Z 取默认用户标识 1234567812345678
    /// </summary>
    public class SM2SignHelper
    {
        private static readonly byte[] userId = Encoding.ASCII.GetBytes("1234567812345678");

        /// <summary>
        /// 验证 DER 编码 (SEQUENCE{r, s}) 的签名，pubKey 为 04‖X‖Y 的 16 进制公钥
        /// </summary>
        // 调用方未定服务器签名格式：按 GM/T 0009 的 DER 处理，与 SESignature 中的签名同一格式。
        public static bool Verify_smhash(string pubKey, byte[] data, byte[] sig)
        {
            return VerifySig(new SM2Signer(), PublicKey(pubKey), data, sig);
        }

        public static bool Verify_smhash(string pubKey, string data, byte[] sig)
        {
            return Verify_smhash(pubKey, Encoding.UTF8.GetBytes(data), sig);
        }

        /// <summary>
        /// 验证 r‖s (各 32 字节) 形式的签名，pubKeyHex 为 04‖X‖Y 的 16 进制公钥
        /// </summary>
        // 调用方 (自检) 未定签名格式：selfcheck-sm2-qm 按 USB Key (SKF) 输出的 r‖s 原始格式处理。
        public static bool Verify(string pubKeyHex, byte[] data, byte[] sig)
        {
            return VerifySig(new SM2Signer(PlainDsaEncoding.Instance), PublicKey(pubKeyHex), data, sig);
        }

        /// <summary>
        /// 用 16 进制私钥对 data 的 UTF-8 字节签名，返回 DER 编码 (SEQUENCE{r, s}) 的签名
        /// </summary>
        public static byte[] Sign_sm(string privKeyHex, string data)
        {
            ECPrivateKeyParameters priv = new ECPrivateKeyParameters(new BigInteger(privKeyHex, 16), SM2.Instance.ecc_bc_spec);
            SM2Signer signer = new SM2Signer();
            signer.Init(true, new ParametersWithID(priv, userId));
            byte[] msg = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(msg, 0, msg.Length);
            return signer.GenerateSignature();
        }

        internal static bool VerifySig(SM2Signer signer, ICipherParameters pub, byte[] data, byte[] sig)
        {
            signer.Init(false, new ParametersWithID(pub, userId));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(sig);
        }

        private static ECPublicKeyParameters PublicKey(string pubKeyHex)
        {
            return new ECPublicKeyParameters(SM2.Instance.ecc_curve.DecodePoint(Hex.Decode(pubKeyHex)), SM2.Instance.ecc_bc_spec);
        }
    }

    /// <summary>
    /// 用证书中的 SM2 公钥验证 DER 编码的签名
    /// </summary>
    public class SM2Certificate
    {
        public static bool Verify(byte[] cert, byte[] data, byte[] sig)
        {
            X509Certificate x509 = new X509CertificateParser().ReadCertificate(cert);
            return SM2SignHelper.VerifySig(new SM2Signer(), x509.GetPublicKey(), data, sig);
        }
    }
}

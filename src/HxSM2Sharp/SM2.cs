/*
 * Sets up the sm2p256v1 domain once behind a singleton and runs SM2 public-key encryption on it.
 * Cipher takes its ephemeral k from the shared key-pair generator and keeps per-message state: the
 * shared point p2, two SM3 digests and a KDF counter. Init_enc or Init_dec must run first because
 * Reset reads p2. Encrypt or Decrypt then streams the data, and Dofinal emits C3 and resets for
 * another message under the same point.
 */
using System;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace HxSM2Sharp
{
    /// <summary>
    /// SM2 推荐曲线 sm2p256v1 (GM/T 0003.5) 及 SM2 公钥加密 (GM/T 0003.4)
    /// </summary>
    public class SM2
    {
        public static SM2 Instance
        {
            get { return instance; }
        }

        private static readonly SM2 instance = new SM2();

        public readonly ECCurve ecc_curve;
        internal readonly ECDomainParameters ecc_bc_spec;
        internal readonly ECKeyPairGenerator ecc_key_pair_generator;

        private SM2()
        {
            X9ECParameters x9 = GMNamedCurves.GetByName("sm2p256v1");
            ecc_curve = x9.Curve;
            ecc_bc_spec = new ECDomainParameters(x9);
            ecc_key_pair_generator = new ECKeyPairGenerator();
            ecc_key_pair_generator.Init(new ECKeyGenerationParameters(ecc_bc_spec, new SecureRandom()));
        }

        /// <summary>
        /// 把 X‖Y (64 字节) 或已编码的点 (04‖X‖Y、压缩点) 的 16 进制公钥转成未压缩点的 16 进制串 04‖X‖Y
        /// </summary>
        public static string GetSM2PubKeyPointHexString(string hexPubKey)
        {
            byte[] k = Hex.Decode(hexPubKey);
            ECPoint pub;
            // Exactly 64 bytes are taken as bare X‖Y, with bytes 0–31 as X and bytes 32–63 as Y,
            // both unsigned. A 65-byte 04‖X‖Y or a 33-byte compressed point goes to DecodePoint
            // instead.
            if (k.Length == 64)
                pub = Instance.ecc_curve.CreatePoint(new BigInteger(1, k, 0, 32), new BigInteger(1, k, 32, 32));
            else
                pub = Instance.ecc_curve.DecodePoint(k);
            return Hex.ToHexString(pub.GetEncoded(false));
        }

        /// <summary>
        /// SM2 加解密：C1 = kG，(x2,y2) = kP，t = KDF(x2‖y2)，C2 = M ⊕ t，C3 = SM3(x2‖M‖y2)
        /// </summary>
        public class Cipher
        {
            private int ct;
            private ECPoint p2;
            /// <summary>
            /// Keeps the SM3 state after x2‖y2, so each KDF block clones it and appends only the
            /// counter.
            /// </summary>
            private SM3Digest sm3keybase;
            private SM3Digest sm3c3;
            private byte[] key = new byte[32];
            private int keyOff;

            private void Reset()
            {
                sm3keybase = new SM3Digest();
                sm3c3 = new SM3Digest();

                byte[] x = p2.AffineXCoord.GetEncoded();
                byte[] y = p2.AffineYCoord.GetEncoded();
                sm3keybase.BlockUpdate(x, 0, x.Length);
                sm3keybase.BlockUpdate(y, 0, y.Length);
                sm3c3.BlockUpdate(x, 0, x.Length);

                // The KDF counter starts at 1 and is hashed big-endian, so the input of the first
                // block ends with 00 00 00 01.
                ct = 1;
                NextKey();
            }

            private void NextKey()
            {
                SM3Digest sm3keycur = new SM3Digest(sm3keybase);
                sm3keycur.Update((byte)(ct >> 24));
                sm3keycur.Update((byte)(ct >> 16));
                sm3keycur.Update((byte)(ct >> 8));
                sm3keycur.Update((byte)ct);
                sm3keycur.DoFinal(key, 0);
                keyOff = 0;
                ct++;
            }

            public ECPoint Init_enc(SM2 sm2, ECPoint userKey)
            {
                AsymmetricCipherKeyPair keyPair = sm2.ecc_key_pair_generator.GenerateKeyPair();
                BigInteger k = ((ECPrivateKeyParameters)keyPair.Private).D;
                ECPoint c1 = ((ECPublicKeyParameters)keyPair.Public).Q;
                // Normalize gives the affine coordinates that Reset reads. Init_dec reaches the
                // same point as d·C1, since d·kG = k·dG = k·P.
                p2 = userKey.Multiply(k).Normalize();
                Reset();
                return c1;
            }

            public void Encrypt(byte[] data)
            {
                // C3 covers the plaintext, so the data is hashed before the XOR. For 40 bytes,
                // bytes 0–31 use the ct=1 block, and bytes 32–39 use the ct=2 block fetched when
                // keyOff reaches 32. A later call carries on with the same keystream.
                sm3c3.BlockUpdate(data, 0, data.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    if (keyOff == key.Length)
                        NextKey();
                    data[i] ^= key[keyOff++];
                }
            }

            public void Init_dec(BigInteger userD, ECPoint c1)
            {
                p2 = c1.Multiply(userD).Normalize();
                Reset();
            }

            public void Decrypt(byte[] data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (keyOff == key.Length)
                        NextKey();
                    data[i] ^= key[keyOff++];
                }
                // Hashed after the XOR so that C3 covers the recovered plaintext.
                sm3c3.BlockUpdate(data, 0, data.Length);
            }

            /// <summary>
            /// 写出 C3 = SM3(x2‖M‖y2) 到 c3 (32 字节)，并为下一段数据重置
            /// </summary>
            public void Dofinal(byte[] c3)
            {
                byte[] y = p2.AffineYCoord.GetEncoded();
                sm3c3.BlockUpdate(y, 0, y.Length);
                sm3c3.DoFinal(c3, 0);
                // Reset sets the counter back to 1 and rebuilds both digests, so the next message
                // under the same p2 restarts the keystream.
                Reset();
            }
        }
    }
}

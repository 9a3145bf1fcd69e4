/*
 * Holds the GM/T 0009 SM2 ciphertext and signature values as DER structures. SM2Cipher keeps the
 * coordinates of C1 as unsigned big-endian bytes next to C3 and C2, and is either read by position
 * or built from a point. SM2Signature splits a raw r‖s buffer into two integers and encodes them
 * as a DER SEQUENCE.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace HxSignSeal
{
    /// <summary>
    /// SM2 密文 (GM/T 0009)：SEQUENCE { XCoordinate INTEGER, YCoordinate INTEGER, HASH OCTET STRING, CipherText OCTET STRING }
    /// </summary>
    public class SM2Cipher : Asn1Encodable
    {
        private byte[] x;
        private byte[] y;
        private byte[] hash;
        private byte[] cipherText;

        public byte[] X
        {
            get { return x; }
            set { x = value; }
        }

        public byte[] Y
        {
            get { return y; }
            set { y = value; }
        }

        public byte[] Hash
        {
            get { return hash; }
            set { hash = value; }
        }

        public byte[] CipherText
        {
            get { return cipherText; }
            set { cipherText = value; }
        }

        public SM2Cipher(ECPoint c1, byte[] c3, byte[] cipherText)
        {
            ECPoint p = c1.Normalize();
            // ToByteArrayUnsigned drops leading zero bytes, so a coordinate below 2^248 gives
            // fewer than 32 bytes. ToAsn1Object reads the bytes back as an unsigned integer, so
            // the value is kept.
            this.x = p.AffineXCoord.ToBigInteger().ToByteArrayUnsigned();
            this.y = p.AffineYCoord.ToBigInteger().ToByteArrayUnsigned();
            this.hash = c3;
            this.cipherText = cipherText;
        }

        /// <summary>
        /// Reads by position like the other structures: extra elements are ignored, and a missing
        /// one leaves its field null.
        /// </summary>
        public SM2Cipher(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: x = ((DerInteger)item).Value.ToByteArrayUnsigned(); break;
                    case 1: y = ((DerInteger)item).Value.ToByteArrayUnsigned(); break;
                    case 2: hash = ((DerOctetString)item).GetOctets(); break;
                    case 3: cipherText = ((DerOctetString)item).GetOctets(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            // Sign 1 makes the bytes a non-negative integer even when their top bit is set.
            v.Add(new DerInteger(new BigInteger(1, x)));
            v.Add(new DerInteger(new BigInteger(1, y)));
            v.Add(new DerOctetString(hash));
            v.Add(new DerOctetString(cipherText));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// SM2 签名值 (GM/T 0009)：SEQUENCE { R INTEGER, S INTEGER }
    /// </summary>
    public class SM2Signature : Asn1Encodable
    {
        private BigInteger r;
        private BigInteger s;

        /// <summary>
        /// sign 为 r‖s (各占一半)，即 USB Key 的签名输出；调用方只传 flag = 1
        /// </summary>
        public SM2Signature(byte[] sign, int flag)
        {
            // The buffer is split at half its length. For 64 bytes, r comes from bytes 0–31 and s
            // from bytes 32–63, each read unsigned.
            int len = sign.Length / 2;
            this.r = new BigInteger(1, sign, 0, len);
            this.s = new BigInteger(1, sign, len, len);
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(r));
            v.Add(new DerInteger(s));
            return new DerSequence(v);
        }
    }
}

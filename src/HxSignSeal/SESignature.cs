/*
 * Maps the GM/T 0031 signed-seal structures to and from DER. SESignature wraps a TBSign plus the
 * signature bytes. Each class can be built from values or read by position from a DerSequence, and
 * ToAsn1Object writes the fields back in the same order. TBSign packs the time into one BIT STRING
 * whose content is either a time-stamp token or an encoded UTCTime, and splits it back into
 * TsrToken or SignDate when read.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace HxSignSeal
{
    /// <summary>
    /// 待签名的电子签章数据 (GM/T 0031-2014 TBS_Sign)：
    /// SEQUENCE { version INTEGER, eseal SESeal, timeInfo BIT STRING, dataHash BIT STRING,
    ///            propertyInfo IA5String, cert OCTET STRING, signatureAlgorithm OBJECT IDENTIFIER }
    /// timeInfo 中是时间戳 (TimeStampToken 的 DER)，没有时间戳时是签章时间 (UTCTime 的 DER)
    /// </summary>
    public class TBSign : Asn1Encodable
    {
        private int version;
        private ESeal eseal;
        private DateTime signDate;
        /// <summary>
        /// Raw DER of the time-stamp token. When it is non-null, ToAsn1Object writes it in place of
        /// signDate.
        /// </summary>
        private byte[] tsrToken;
        private byte[] dataHash;
        private string propertyInfo;
        private byte[] cert;
        private string signatureAlgorithm;

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// 电子印章
        /// </summary>
        public ESeal Eseal
        {
            get { return eseal; }
            set { eseal = value; }
        }

        /// <summary>
        /// 签章时间 (UTC)；timeInfo 中是时间戳时为 DateTime.MinValue，时间见 TsrToken
        /// </summary>
        public DateTime SignDate
        {
            get { return signDate; }
            set { signDate = value; }
        }

        /// <summary>
        /// 时间戳，没有时为 null
        /// </summary>
        public byte[] TsrToken
        {
            get { return tsrToken; }
            set { tsrToken = value; }
        }

        /// <summary>
        /// 原文杂凑值
        /// </summary>
        public byte[] DataHash
        {
            get { return dataHash; }
            set { dataHash = value; }
        }

        public string PropertyInfo
        {
            get { return propertyInfo; }
            set { propertyInfo = value; }
        }

        /// <summary>
        /// 签章人证书
        /// </summary>
        public byte[] Cert
        {
            get { return cert; }
            set { cert = value; }
        }

        public string SignatureAlgorithm
        {
            get { return signatureAlgorithm; }
            set { signatureAlgorithm = value; }
        }

        public TBSign(int version, ESeal eseal, DateTime signDate, byte[] tsrToken, byte[] dataHash, string propertyInfo, byte[] cert, string signatureAlgorithm)
        {
            this.version = version;
            this.eseal = eseal;
            this.signDate = signDate;
            this.tsrToken = tsrToken;
            this.dataHash = dataHash;
            this.propertyInfo = propertyInfo;
            this.cert = cert;
            this.signatureAlgorithm = signatureAlgorithm;
        }

        /// <summary>
        /// Fields are taken by position: element 0 is the version, element 1 the seal, and so on up
        /// to index 6. Later elements are ignored. A missing element leaves its field at the
        /// default (0, null or DateTime.MinValue). An element of another type throws
        /// InvalidCastException at its cast.
        /// </summary>
        public TBSign(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: version = ((DerInteger)item).Value.IntValue; break;
                    case 1: eseal = new ESeal((DerSequence)item); break;
                    case 2:
                        byte[] timeInfo = ((DerBitString)item).GetBytes();
                        // The BIT STRING content is parsed as one ASN.1 object to tell the two
                        // time forms apart. A UTCTime sets signDate. Anything else, such as the
                        // SEQUENCE of a token, is kept whole in tsrToken and leaves signDate at
                        // DateTime.MinValue.
                        Asn1Object time = new Asn1InputStream(timeInfo).ReadObject();
                        if (time is Asn1UtcTime)
                            signDate = ((Asn1UtcTime)time).ToDateTime();
                        else
                            tsrToken = timeInfo;
                        break;
                    // GetBytes gives the content bytes. DerBitString is written with zero unused
                    // bits, so a value written by ToAsn1Object reads back unchanged.
                    case 3: dataHash = ((DerBitString)item).GetBytes(); break;
                    case 4: propertyInfo = ((DerIA5String)item).GetString(); break;
                    case 5: cert = ((DerOctetString)item).GetOctets(); break;
                    // Stored as dotted-decimal text, the same form ToAsn1Object hands back to
                    // DerObjectIdentifier.
                    case 6: signatureAlgorithm = ((DerObjectIdentifier)item).Id; break;
                    default: break;
                }
                index++;
            }
        }

        /// <summary>
        /// Writes the seven fields in the order the parser reads them. SESignature signs these DER
        /// bytes, so any change in order or string type changes what the signature covers.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(version));
            v.Add(eseal);
            // tsrToken takes precedence. Only when it is null is signDate encoded as a UTCTime, so
            // a TBSign read from a token re-encodes the same token bytes.
            byte[] timeInfo = tsrToken != null ? tsrToken : new DerUtcTime(signDate).GetEncoded();
            v.Add(new DerBitString(timeInfo));
            v.Add(new DerBitString(dataHash));
            v.Add(new DerIA5String(propertyInfo));
            v.Add(new DerOctetString(cert));
            v.Add(new DerObjectIdentifier(signatureAlgorithm));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 电子签章数据 (GM/T 0031-2014 SES_Signature)：SEQUENCE { toSign TBS_Sign, signature BIT STRING }
    /// signature 是签章人对 TBS_Sign 的 DER 编码的 SM2 签名 (SM2Signature 的 DER)
    /// </summary>
    public class SESignature : Asn1Encodable
    {
        private TBSign toSign;
        private byte[] signature;

        public TBSign ToSign
        {
            get { return toSign; }
            set { toSign = value; }
        }

        public byte[] Signature
        {
            get { return signature; }
            set { signature = value; }
        }

        /// <summary>
        /// The signature bytes are stored as given and are not checked against toSign here.
        /// </summary>
        public SESignature(TBSign toSign, byte[] signature)
        {
            this.toSign = toSign;
            this.signature = signature;
        }

        /// <summary>
        /// Reads by position as TBSign does: element 0 is parsed as a TBSign and element 1 gives
        /// the signature bytes. Extra elements are ignored, and a missing one leaves its field
        /// null.
        /// </summary>
        public SESignature(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: toSign = new TBSign((DerSequence)item); break;
                    case 1: signature = ((DerBitString)item).GetBytes(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            // toSign is added as an Asn1Encodable, so its own ToAsn1Object runs and nests the TBS
            // SEQUENCE inside this one.
            v.Add(toSign);
            v.Add(new DerBitString(signature));
            return new DerSequence(v);
        }
    }
}

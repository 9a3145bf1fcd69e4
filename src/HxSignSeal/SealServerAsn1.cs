/*
 * Defines the DER message bodies of the seal service. The request classes are built from values
 * and only encode. The response classes are read by position from a DerSequence, can re-encode,
 * and each starts with a nested CommonResponse that carries the version, return code and message.
 * In every message that has them, authCode travels as an IA5String and signData as a BIT STRING.
 * Seals appear as ESeal objects, both in the list of GetSeSealResponse and inside
 * SESealVerifyRequest.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;

namespace HxSignSeal
{
    /// <summary>
    /// 印章服务的通用应答：SEQUENCE { version INTEGER, retCode INTEGER, retMsg UTF8String }
    /// </summary>
    public class CommonResponse : Asn1Encodable
    {
        private int version;
        private int iRetCode;
        private string strRetMsg;

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public int IRetCode
        {
            get { return iRetCode; }
            set { iRetCode = value; }
        }

        public string StrRetMsg
        {
            get { return strRetMsg; }
            set { strRetMsg = value; }
        }

        /// <summary>
        /// Reads the version, return code and message by position. A sequence shorter than three
        /// elements leaves the rest at 0 or null, and elements past the third are ignored. An
        /// element of another type, such as an IA5String where a UTF8String is expected, throws
        /// InvalidCastException.
        /// </summary>
        public CommonResponse(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: version = ((DerInteger)item).Value.IntValue; break;
                    case 1: iRetCode = ((DerInteger)item).Value.IntValue; break;
                    // A UTF8String, unlike the IA5String fields elsewhere, can carry non-ASCII
                    // message text.
                    case 2: strRetMsg = ((DerUtf8String)item).GetString(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(version));
            v.Add(new DerInteger(iRetCode));
            v.Add(new DerUtf8String(strRetMsg));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 随机数签名验证请求：SEQUENCE { version INTEGER, cert OCTET STRING }
    /// </summary>
    public class VerifyStrRequest : Asn1Encodable
    {
        private int version;
        private byte[] cert;

        /// <summary>
        /// Only the version and the certificate bytes are sent. The certificate goes out as opaque
        /// OCTET STRING content and is not parsed here.
        /// </summary>
        public VerifyStrRequest(int version, byte[] cert)
        {
            this.version = version;
            this.cert = cert;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(version));
            v.Add(new DerOctetString(cert));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 随机数签名验证应答：SEQUENCE { CommonResponse, authCode IA5String, signData BIT STRING }
    /// signData 是服务器对 authCode 的签名
    /// </summary>
    public class VerifyStrResponse : Asn1Encodable
    {
        private CommonResponse crps;
        private string strAuthCode;
        private byte[] btSignData;

        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }

        public string StrAuthCode
        {
            get { return strAuthCode; }
            set { strAuthCode = value; }
        }

        public byte[] BtSignData
        {
            get { return btSignData; }
            set { btSignData = value; }
        }

        /// <summary>
        /// The first element is itself a SEQUENCE, which CommonResponse parses, so the status is
        /// available alongside authCode and the signature bytes.
        /// </summary>
        public VerifyStrResponse(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: crps = new CommonResponse((DerSequence)item); break;
                    case 1: strAuthCode = ((DerIA5String)item).GetString(); break;
                    // The content bytes of the BIT STRING, which hold the signature without the
                    // unused-bits byte.
                    case 2: btSignData = ((DerBitString)item).GetBytes(); break;
                    default: break;
                }
                index++;
            }
        }

        /// <summary>
        /// crps re-encodes through its own ToAsn1Object, so the nested status SEQUENCE is kept.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(crps);
            v.Add(new DerIA5String(strAuthCode));
            v.Add(new DerBitString(btSignData));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 印章获取请求：SEQUENCE { version INTEGER, cert OCTET STRING, authCode IA5String,
    ///                          signData BIT STRING, signatureAlgorithm OBJECT IDENTIFIER }
    /// </summary>
    public class GetSeSealRequest : Asn1Encodable
    {
        private int version;
        private byte[] cert;
        private string authCode;
        private byte[] signData;
        private string signatureAlgorithm;

        /// <summary>
        /// Values are stored as given. Encoding happens only in ToAsn1Object, so a bad OID string
        /// surfaces there and not here.
        /// </summary>
        public GetSeSealRequest(int version, byte[] cert, string authCode, byte[] signData, string signatureAlgorithm)
        {
            this.version = version;
            this.cert = cert;
            this.authCode = authCode;
            this.signData = signData;
            this.signatureAlgorithm = signatureAlgorithm;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(version));
            v.Add(new DerOctetString(cert));
            v.Add(new DerIA5String(authCode));
            v.Add(new DerBitString(signData));
            // signatureAlgorithm must be dotted-decimal OID text, because DerObjectIdentifier
            // parses it from the string.
            v.Add(new DerObjectIdentifier(signatureAlgorithm));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 印章获取应答：SEQUENCE { CommonResponse, SEQUENCE OF SESeal, signatureAlgorithm OBJECT IDENTIFIER,
    ///                          signData BIT STRING, signId IA5String }
    /// signData 是服务器对 SEQUENCE OF SESeal 的 DER 编码的签名
    /// </summary>
    public class GetSeSealResponse : Asn1Encodable
    {
        private CommonResponse crps;
        /// <summary>
        /// Starts empty so that parsing can append to it. Setting ListEseal replaces the list that
        /// ToAsn1Object writes.
        /// </summary>
        private List<ESeal> listEseal = new List<ESeal>();
        private string signatureAlgorithm;
        private byte[] btSignData;
        private string strSignID;

        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }

        public List<ESeal> ListEseal
        {
            get { return listEseal; }
            set { listEseal = value; }
        }

        public string SignatureAlgorithm
        {
            get { return signatureAlgorithm; }
            set { signatureAlgorithm = value; }
        }

        public byte[] BtSignData
        {
            get { return btSignData; }
            set { btSignData = value; }
        }

        public string StrSignID
        {
            get { return strSignID; }
            set { strSignID = value; }
        }

        public GetSeSealResponse(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: crps = new CommonResponse((DerSequence)item); break;
                    // Element 1 is a SEQUENCE OF seals. Each inner item is cast to DerSequence and
                    // handed to ESeal, so an empty sequence yields an empty list and a
                    // non-SEQUENCE item throws InvalidCastException.
                    case 1:
                        foreach (Asn1Encodable sItem in (DerSequence)item)
                        {
                            listEseal.Add(new ESeal((DerSequence)sItem));
                        }
                        break;
                    case 2: signatureAlgorithm = ((DerObjectIdentifier)item).Id; break;
                    case 3: btSignData = ((DerBitString)item).GetBytes(); break;
                    case 4: strSignID = ((DerIA5String)item).GetString(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(crps);
            // The seals are written in list order into a fresh SEQUENCE, so a list read from a
            // response re-encodes in the order received. Reordering or editing the list changes
            // these DER bytes, which btSignData is meant to cover.
            Asn1EncodableVector s = new Asn1EncodableVector();
            for (int i = 0; i < listEseal.Count; i++)
            {
                s.Add(listEseal[i]);
            }
            v.Add(new DerSequence(s));
            v.Add(new DerObjectIdentifier(signatureAlgorithm));
            v.Add(new DerBitString(btSignData));
            v.Add(new DerIA5String(strSignID));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 电子签章保存请求：SEQUENCE { version INTEGER, authCode IA5String, signData BIT STRING, SES_Signature }
    /// </summary>
    public class SaveSignatureRequest : Asn1Encodable
    {
        private int version;
        private string authCode;
        private byte[] signData;
        private SESignature sesign;

        /// <summary>
        /// authCode and signData are sent next to the complete SES_Signature and are not derived
        /// from it here.
        /// </summary>
        public SaveSignatureRequest(int version, string authCode, byte[] signData, SESignature sesign)
        {
            this.version = version;
            this.authCode = authCode;
            this.signData = signData;
            this.sesign = sesign;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(version));
            v.Add(new DerIA5String(authCode));
            v.Add(new DerBitString(signData));
            // sesign goes last as a complete SES_Signature, encoded by its own ToAsn1Object.
            v.Add(sesign);
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 电子签章保存应答：SEQUENCE { CommonResponse, signId IA5String }
    /// </summary>
    public class SaveSignatureResponse : Asn1Encodable
    {
        private CommonResponse crps;
        private string strSignId;

        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }

        public string StrSignId
        {
            get { return strSignId; }
            set { strSignId = value; }
        }

        /// <summary>
        /// Only the status and the signature id are read. Extra elements are ignored, and a missing
        /// id stays null.
        /// </summary>
        public SaveSignatureResponse(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: crps = new CommonResponse((DerSequence)item); break;
                    case 1: strSignId = ((DerIA5String)item).GetString(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(crps);
            v.Add(new DerIA5String(strSignId));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 印章验证请求：SEQUENCE { version INTEGER, signatureAlgorithm OBJECT IDENTIFIER, SESeal }
    /// </summary>
    public class SESealVerifyRequest : Asn1Encodable
    {
        private int version;
        private string signatureAlgorithm;
        private ESeal eseal;

        /// <summary>
        /// The seal object is kept by reference and encoded only when ToAsn1Object runs.
        /// </summary>
        public SESealVerifyRequest(int version, string signatureAlgorithm, ESeal eseal)
        {
            this.version = version;
            this.signatureAlgorithm = signatureAlgorithm;
            this.eseal = eseal;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(version));
            v.Add(new DerObjectIdentifier(signatureAlgorithm));
            // The seal follows the algorithm OID, and ESeal supplies its own encoding.
            v.Add(eseal);
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 客户端错误日志上传请求：SEQUENCE { cert OCTET STRING, optType UTF8String, errorContent UTF8String, mac IA5String }
    /// </summary>
    public class SESealErrorlogRequest : Asn1Encodable
    {
        private byte[] cert;
        private string optType;
        private string errorContent;
        private string mac;

        /// <summary>
        /// Neither the certificate nor the mac is checked here. Both are placed into the request as
        /// given.
        /// </summary>
        public SESealErrorlogRequest(byte[] cert, string optType, string errorContent, string mac)
        {
            this.cert = cert;
            this.optType = optType;
            this.errorContent = errorContent;
            this.mac = mac;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerOctetString(cert));
            // optType and errorContent are UTF8Strings and so may hold any text. The mac is an
            // IA5String, the ASCII string type.
            v.Add(new DerUtf8String(optType));
            v.Add(new DerUtf8String(errorContent));
            v.Add(new DerIA5String(mac));
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 电子签章撤销请求：SEQUENCE { signId IA5String, mac IA5String }
    /// </summary>
    public class SERevokeRevokeRequest : Asn1Encodable
    {
        private string signId;
        private string mac;

        public SERevokeRevokeRequest(string signId, string mac)
        {
            this.signId = signId;
            this.mac = mac;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            // Two IA5Strings in a fixed order: the signature id first, then the mac.
            v.Add(new DerIA5String(signId));
            v.Add(new DerIA5String(mac));
            return new DerSequence(v);
        }
    }
}

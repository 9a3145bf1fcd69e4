/*
 * Models an electronic seal as nested ASN.1 DER structures and converts them in both directions
 * with BouncyCastle. ESeal is a two-item SEQUENCE of ESealInfo and SignInfo. ESealInfo nests
 * ESHeader, an IA5 identifier, ESPropertyInfo, ESPictureInfo and an optional SEQUENCE of ExtData.
 * Each Asn1Encodable class has a DerSequence constructor that reads children by position, casting
 * each to a fixed DER type, and a ToAsn1Object that writes the same positions, so changing one
 * side without the other breaks round trips. A child of the wrong type surfaces as
 * InvalidCastException. SESPropertyInfo stands apart and travels as JSON.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace HxSignSeal
{

	/// <summary>
	/// *******************************************
	/// eSeal 的数据结构：
	/// 1、ESHeader 用于标记这是一个 eSeal 
	/// 2、ESPropertyInfo 用来保存印章的一些属性，主要包括：类型、名称、授权使用证件(人)、印章的创建时间，印章的有效起始时间，有效截至时间
	/// 3、ESPictureInfo 用来保存印章的图片数据以及其宽高等属性
	/// 4、一个 eseal 文件可以包括一个或多个由实施 eseal 填充接口的对象，采用在 eseal 中保存 ExtData 对象的形式存储。
	/// 5、eseal 文件的最后部分是 SignInfo ，该属性中存放的是印章制作者的证书以及对整个 eseal 文件的签名数据
	/// </summary>

	/// <summary>
	/// eSeal 头
	/// </summary>
	public class ESHeader : Asn1Encodable
    {
        /// <summary>
        /// Written as the INTEGER in the middle of the header sequence, between ID and Vid.
        /// </summary>
        private int version; //版本编号

        /// <summary>
        /// These defaults are kept when the header is built from a version number. The DerSequence
        /// constructor overwrites both with whatever the input holds, without comparing them to
        /// these values.
        /// </summary>
        private string ID = "ES";
        private string Vid = "GALTENIX";

        /// <summary>
        /// ID and Vid keep their field defaults; only the version comes from the caller.
        /// </summary>
        public ESHeader(int version)
        {
            this.version = version;
        }

        public ESHeader(DerSequence seq)
        {
            int index = 0;
            // Exactly three children are accepted. Any other count throws before any child is
            // read.
            if (seq.Count != 3)
                throw new InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Encodable item in seq)
            {
                // Position decides the type: index 0 must be an IA5String, 1 an INTEGER and 2 an
                // IA5String, which is the order ToAsn1Object writes.
                switch (index)
                {
                    case 0: ID = ((DerIA5String)item).GetString(); break;
                    case 1: version = ((DerInteger)item).Value.IntValue; break;
                    case 2: Vid = ((DerIA5String)item).GetString(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(new Asn1Encodable[]
			{
				new DerIA5String(ID),
				new DerInteger(version),
				new DerIA5String(Vid)
			});
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// eSeal 属性
    /// </summary>
    public class ESPropertyInfo : Asn1Encodable
    {
        private int type; //印章类型
        private string name; //印章名称
        /// <summary>
        /// Each entry is one certificate's raw bytes, encoded as an OCTET STRING inside a SEQUENCE,
        /// in list order.
        /// </summary>
        private List<byte[]> certList; //印章证书列表

        /// <summary>
        /// createDate has no property, so it can only be set through a constructor. It is still
        /// encoded and decoded as the fourth item.
        /// </summary>
        private DateTime createDate; //印章创建时间
        private DateTime validStart; //印章生效时间
        private DateTime validEnd; //失效时间

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<byte[]> CertList
        {
            get { return certList; }
            set { certList = value; }
        }

        public DateTime ValidStart
        {
            get { return validStart; }
            set { validStart = value; }
        }

        public DateTime ValidEnd
        {
            get { return validEnd; }
            set { validEnd = value; }
        }

        public ESPropertyInfo(int type, string name, List<byte[]> certList, DateTime createDate, DateTime validStart, DateTime validEnd)
        {
            this.type = type;
            this.name = name;
            // Stores the caller's list itself, so any later changes the caller makes to it are
            // seen by ToAsn1Object.
            this.certList = certList;

            this.createDate = createDate;
            this.validStart = validStart;
            this.validEnd = validEnd;
        }

        public ESPropertyInfo(DerSequence seq)
        {
            int index = 0;
            // Exactly six children are required: type, name, certificate list, then the creation,
            // start and end times.
            if (seq.Count != 6)
                throw new InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Encodable item in seq)
            {
                switch (index)
                {
                    case 0: type = ((DerInteger)item).Value.IntValue; break;
                    // The name must be a UTF8String here, unlike the IA5 strings used for
                    // identifiers elsewhere in this file.
                    case 1: name = ((DerUtf8String)item).GetString(); break;
                    case 2:
                        DerSequence der = (DerSequence)item;
                        if (certList != null) certList.Clear();
                        else certList = new List<byte[]>();

                        // Every element must be an OCTET STRING, and its raw bytes are added as
                        // one certificate, keeping order. An empty SEQUENCE yields an empty list.
                        foreach (Asn1Encodable cItem in der)
                        {
                            DerOctetString cert = (DerOctetString)cItem;
                            certList.Add(cert.GetOctets());
                        }
                        break;
                    // All three dates are UTCTime values, which carry a two-digit year and whole
                    // seconds, so the sub-second part of a DateTime does not survive a round trip.
                    case 3: createDate = ((Asn1UtcTime)item).ToDateTime(); break;
                    case 4: validStart = ((Asn1UtcTime)item).ToDateTime(); break;
                    case 5: validEnd = ((Asn1UtcTime)item).ToDateTime(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(type));
            v.Add(new DerUtf8String(this.name));

            Asn1EncodableVector cerV = new Asn1EncodableVector();
            // certList must not be null here, or the loop throws NullReferenceException. An empty
            // list still emits an empty SEQUENCE, so the decoder's six-item check passes.
            for (int i = 0; i < certList.Count; i++)
            {
                cerV.Add(new DerOctetString(certList[i]));
            }
            v.Add(new DerSequence(cerV));

            v.Add(new DerUtcTime(this.createDate));
            v.Add(new DerUtcTime(this.validStart));
            v.Add(new DerUtcTime(this.validEnd));

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 印章头像信息
    /// </summary>
    public class ESPictureInfo : Asn1Encodable
    {
        private string type;
        private byte[] data;
        private int width;
        private int height;
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public ESPictureInfo(string type, byte[] data, int width, int height)
        {
            this.type = type;
            this.data = data;
            this.width = width;
            this.height = height;
        }

        public ESPictureInfo(DerSequence seq)
        {
            int index = 0;
            // Exactly four children are required: format label, image bytes, width and height.
            if (seq.Count != 4)
                throw new InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: type = ((DerIA5String)item).GetString(); break;
                    // The image bytes are the raw OCTET STRING content. Width and height are plain
                    // integers and are not checked against the data.
                    case 1: data = ((DerOctetString)item).GetOctets(); break;
                    case 2: width = ((DerInteger)item).Value.IntValue; break;
                    case 3: height = ((DerInteger)item).Value.IntValue; break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerIA5String(this.type));
            // The order here must mirror the DerSequence constructor: IA5 label, OCTET STRING
            // data, then width and height as INTEGERs.
            v.Add(new DerOctetString(this.data));
            v.Add(new DerInteger(this.width));
            v.Add(new DerInteger(this.height));
            return new DerSequence(v);
        }
    }
    /// <summary>
    /// 扩展数据
    /// </summary>
    public class ExtData : Asn1Encodable
    {
        /// <summary>
        /// extnID holds an object identifier as dotted-decimal text. ToAsn1Object parses it back
        /// into a DerObjectIdentifier, which rejects text that is not a valid OID.
        /// </summary>
        private string extnID;
        private bool critical;
        private byte[] extnValue;

        public ExtData(string extnID, bool critical, byte[] extnValue)
        {
            this.extnID = extnID;
            this.critical = critical;
            this.extnValue = extnValue;
        }

        public ExtData(DerSequence seq)
        {
            // Unlike most decoders here, this one has no count check. Missing trailing items leave
            // extnID null, critical false and extnValue null, and items past the third are
            // ignored.
            int index = 0;

            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: extnID = ((DerObjectIdentifier)item).ToString(); break;
                    case 1: critical = ((DerBoolean)item).IsTrue; break;
                    case 2: extnValue = ((DerOctetString)item).GetOctets(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerObjectIdentifier(extnID));
            // critical is written as an explicit BOOLEAN whether it is true or false, so the
            // decoder finds it at position 1.
            v.Add(DerBoolean.GetInstance(critical));
            v.Add(new DerOctetString(extnValue));

            return new DerSequence(v);
        }
    }

	/// <summary>
	/// eSeal 信息
	/// </summary>
	public class ESealInfo : Asn1Encodable
    {
        /// <summary>
        /// Header, esID, property and picture are mandatory. extDatas is the only optional part,
        /// and when it is null no extension sequence is encoded.
        /// </summary>
        private ESHeader header;
        private string esID;
        private ESPropertyInfo property;
        private ESPictureInfo picture;
        private List<ExtData> extDatas;

        /// <summary>
        /// S;Header
        /// </summary>
        public ESHeader Header
        {
            get { return header; }
            set { header = value; }
        }
        /// <summary>
        /// 印章ID
        /// </summary>
        public string EsID
        {
            get { return esID; }
            set { esID = value; }
        }
        /// <summary>
        /// 印章属性信息
        /// </summary>
        public ESPropertyInfo Property
        {
            get { return property; }
            set { property = value; }
        }
        /// <summary>
        /// 图片信息
        /// </summary>
        public ESPictureInfo Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        public List<ExtData> ExtDatas
        {
            get { return extDatas; }
            set { extDatas = value; }
        }

        public ESealInfo(ESHeader header, string esID, ESPropertyInfo property, ESPictureInfo picture, List<ExtData> extDatas)
        {
            this.header = header;
            this.esID = esID;
            this.property = property;
            this.picture = picture;
            this.extDatas = extDatas;
        }

        public ESealInfo(DerSequence seq)
        {
            int index = 0;
            // At least four children are required and more are allowed. With exactly four,
            // extDatas stays null, so re-encoding the result also omits the extension sequence.
            if (seq.Count < 4)
                throw new InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    // Each nested part is decoded by its own DerSequence constructor, so that
                    // constructor's count and type checks apply here as well.
                    case 0: header = new ESHeader((DerSequence)item); break;
                    case 1: esID = ((DerIA5String)item).GetString(); break;
                    case 2: property = new ESPropertyInfo((DerSequence)item); break;
                    case 3: picture = new ESPictureInfo((DerSequence)item); break;
                    // Every child after the fourth is read as a SEQUENCE of ExtData. Each one
                    // clears the list first, so when several are present only the last one's
                    // extensions are kept.
                    default:
                        {
                            DerSequence der = (DerSequence)item;
                            if (extDatas != null) extDatas.Clear();
                            else extDatas = new List<ExtData>();

                            foreach (Asn1Encodable extItem in der)
                            {
                                ExtData ext = new ExtData((DerSequence)extItem);
                                extDatas.Add(ext);
                            }
                            break;
                        }
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            // The nested objects are added as they are, and each one's ToAsn1Object supplies its
            // structure, in the order the DerSequence constructor reads.
            v.Add(header);
            v.Add(new DerIA5String(esID));
            v.Add(property);
            v.Add(picture);

            Asn1EncodableVector e = new Asn1EncodableVector();
            for (int i = 0; extDatas != null && i < extDatas.Count; i++)
            {
                e.Add(extDatas[i]);
            }

            DerSequence esigs = new DerSequence(e);
            // A null list adds nothing. An empty list adds an empty SEQUENCE, which decodes back
            // as an empty list, so null and empty stay distinct across a round trip.
            if (extDatas != null)
                v.Add(esigs);

            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 签名信息
    /// </summary>
    public class SignInfo : Asn1Encodable
    {
        /// <summary>
        /// 印章证书
        /// </summary>
        private byte[] cert;

        /// <summary>
        /// 签名算法
        /// </summary>
        private string signatureAlgorithm;

        /// <summary>
        /// 签名结果
        /// </summary>
        private byte[] signData;

        public SignInfo(byte[] cert, string signatureAlgorithm, byte[] signData)
        {
            this.cert = cert;
            this.signatureAlgorithm = signatureAlgorithm;
            this.signData = signData;
        }

        public SignInfo(DerSequence seq)
        {
            int index = 0;

            // There is no count check: fewer than three children leave the remaining fields null,
            // and extra children are ignored.
            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: cert = ((DerOctetString)item).GetOctets(); break;
                    case 1: signatureAlgorithm = ((DerObjectIdentifier)item).ToString(); break;
                    // The signature is read as the BIT STRING's bytes. This matches ToAsn1Object,
                    // which builds the BIT STRING from whole bytes of signData.
                    case 2: signData = ((DerBitString)item).GetBytes(); break;
                    default: break;
                }
                index++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerOctetString(cert));
            // signatureAlgorithm must be valid dotted-decimal OID text, or constructing the
            // DerObjectIdentifier fails.
            v.Add(new DerObjectIdentifier(signatureAlgorithm));
            v.Add(new DerBitString(signData));
            return new DerSequence(v);
        }
    }

	/// <summary>
	/// eseal Asn.1 编解码组件
	/// </summary>
	public class ESeal : Asn1Encodable
    {
        /// <summary>
        /// 印章信息
        /// </summary>
        private ESealInfo esealInfo;

        /// <summary>
        /// 印章信息
        /// </summary>
        public ESealInfo EsealInfo
        {
            get { return esealInfo; }
            set { esealInfo = value; }
        }

        /// <summary>
        /// 签名信息
        /// </summary>
        private SignInfo signInfo;

        /// <summary>
        /// 签名信息
        /// </summary>
        public SignInfo SignInfo
        {
            get { return signInfo; }
            set { signInfo = value; }
        }

        public ESeal(ESealInfo esealInfo, SignInfo signInfo)
        {
            this.esealInfo = esealInfo;
            this.signInfo = signInfo;
        }

        public ESeal(DerSequence seq)
        {
            int index = 0;
            // Exactly two children are required: the seal information, then the signature
            // information.
            if (seq.Count != 2)
                throw new InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());

            foreach (Asn1Object item in seq)
            {
                switch (index)
                {
                    case 0: esealInfo = new ESealInfo((DerSequence)item); break;
                    case 1: signInfo = new SignInfo((DerSequence)item); break;
                    default: break;
                }
                index++;
            }
        }

        /// <summary>
        /// The output is SEQUENCE { ESealInfo, SignInfo }, the same two-item shape the DerSequence
        /// constructor requires.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(esealInfo);
            v.Add(signInfo);
            return new DerSequence(v);
        }
    }

    /// <summary>
    /// 扩展属性类
    /// </summary>
    public class SESPropertyInfo
    {
        /// <summary>
        /// 印章版本号
        /// </summary>
        private string ver;

        /// <summary>
        /// 印章ID
        /// </summary>
        private string signId;

        /// <summary>
        /// 签名范围
        /// </summary>
        private string signRange;

        /// <summary>
        /// 签名MAC
        /// </summary>
        private string signMac;

        /// <summary>
        /// 签名文件名
        /// </summary>
        private string signFileName;

        /// <summary>
        /// 印章版本号
        /// </summary>
        public string Ver
        {
            get { return this.ver; }
            set { this.ver = value; }
        }

        /// <summary>
        /// 印章ID
        /// </summary>
        public string SignId
        {
            get { return this.signId; }
            set { this.signId = value; }
        }

        /// <summary>
        /// 签名范围
        /// </summary>
        public string SignRange
        {
            get { return this.signRange; }
            set { this.signRange = value; }
        }

        /// <summary>
        /// 签名MAC
        /// </summary>
        public string SignMac
        {
            get { return this.signMac; }
            set { this.signMac = value; }
        }

        /// <summary>
        /// 签名文件名
        /// </summary>
        public string SignFileName
        {
            get { return this.signFileName; }
            set { this.signFileName = value; }
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public string ToJsonString()
        {
            // Json.NET writes the five public properties, so signRange travels as the Base64 text
            // that PutRange produced, not as numbers.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The range array is turned into bytes by PdfSigner.Utilities and then stored as Base64,
        /// so GetRange must undo both steps in reverse order.
        /// </summary>
        public void PutRange(long[] range)
        {
            byte[] rangeBytes = PdfSigner.Utilities.SerializeObject(range);
            this.signRange = Convert.ToBase64String(rangeBytes);
        }

        public long[] GetRange()
        {
            byte[] rangeBytes = Convert.FromBase64String(this.signRange);
            // The cast throws InvalidCastException if the bytes deserialize to anything other than
            // a long array. A null signRange makes Convert.FromBase64String throw.
            return (long[])PdfSigner.Utilities.DeserializeObject(rangeBytes);
        }

        /// <summary>
        /// Any exception while parsing is swallowed and an instance with every property null is
        /// returned, so a caller cannot tell malformed JSON from an empty object.
        /// </summary>
        public static SESPropertyInfo FromJsonString(string json)
        {
            try
            {
                return (SESPropertyInfo)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(SESPropertyInfo));
            }
            catch
            {
                return new SESPropertyInfo();
            }
        }
    }
}

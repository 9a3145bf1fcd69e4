/*
 * Defines BouncyCastle ASN.1 structures for seal-server responses. One holds a verify result and
 * its time. A verify response adds an algorithm OID and a signature bit string, and two more
 * responses each hold one CommonResponse. Each type can be built from a decoded DerSequence,
 * reading elements by position, and ToAsn1Object writes them back in the same order. Extra
 * elements are skipped, and missing ones leave fields at default values. An element of the wrong
 * ASN.1 type makes its cast throw InvalidCastException.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Tsp;
using System;
namespace HxSignSeal
{
    public class ESealVerifyInfo : Asn1Encodable
    {
        //验证结果
        private int iResult;
        //验证时间
        private DateTime verifyTime ;

        public int IResult
        {
            get { return iResult; }
            set { iResult = value; }
        }
        public DateTime VerifyTime
        {
            get { return verifyTime; }
            set { verifyTime = value; }
        }

        public ESealVerifyInfo( int iResult,DateTime verifyTime)
        {
            this.iResult = iResult;
            this.verifyTime = verifyTime;
        }
        public ESealVerifyInfo(DerSequence seq)
        {
            // Position i picks the field: 0 is the INTEGER result, 1 the UTCTime; later elements
            // are counted but ignored.
            int i = 0;
            foreach (Asn1Object o in seq)
            {
                if (i == 0)
                    this.iResult = ((DerInteger)o).Value.IntValue;
                if (i == 1)
                    this.verifyTime = ((Asn1UtcTime)o).ToDateTime();
                i++;
            }
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(new DerInteger(iResult));
            // UTCTime carries a two-digit year and no sub-second part, so fractions of a second in
            // verifyTime are lost on encoding.
            v.Add(new DerUtcTime(verifyTime));
            return new DerSequence(v);
        }
    }

    public class SESealVerifyResponse : Asn1Encodable
    {
        private ESealVerifyInfo esealvtfinfo;
        /// <summary>
        /// Held in dotted-decimal form, as DerObjectIdentifier.Id returns and its constructor
        /// accepts.
        /// </summary>
        private string strsignatureAlgorithm;
        private byte[] btsigndata;
        public ESealVerifyInfo Esealvtfinfo
        {
            get { return esealvtfinfo; }
            set { esealvtfinfo = value; }
        }
        public string StrsignatureAlgorithm
        {
            get { return strsignatureAlgorithm; }
            set { strsignatureAlgorithm = value; }
        }
        public byte[] Btsigndata
        {
            get { return btsigndata; }
            set { btsigndata = value; }
        }

        public SESealVerifyResponse(ESealVerifyInfo esealvtfinfo, string strsignatureAlgorithm, byte[] btsigndata)
        {
            this.esealvtfinfo = esealvtfinfo;
            this.strsignatureAlgorithm = strsignatureAlgorithm;
            this.btsigndata = btsigndata;
        }
        public SESealVerifyResponse(DerSequence seq)
        {
            int i = 0;
            foreach (Asn1Object o in seq)
            {
                // Element 0 is itself a SEQUENCE and is passed to ESealVerifyInfo's parser.
                if (i == 0)
                    this.esealvtfinfo = new ESealVerifyInfo((DerSequence)o);
                if (i == 1)
                    this.strsignatureAlgorithm = ((DerObjectIdentifier)o).Id;
                // The encoder builds the DerBitString with no padding bits, so GetBytes returns
                // the same byte array that was stored.
                if (i == 2)
                    this.btsigndata =((DerBitString)o).GetBytes();
                i++;
            }
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            // The nested info is added as an encodable, so its own ToAsn1Object supplies the inner
            // sequence.
            v.Add(esealvtfinfo);
            v.Add(new DerObjectIdentifier(strsignatureAlgorithm));
            v.Add(new DerBitString(btsigndata));
            return new DerSequence(v);
        }

    }

    public class SErrorLogStrResponse : Asn1Encodable
    {
        private CommonResponse crps;

        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }

        /// <summary>
        /// Only the first element is read, as a CommonResponse; with no other constructor,
        /// instances come only from a decoded sequence.
        /// </summary>
        public SErrorLogStrResponse(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object o in seq)
            {
                switch (index)
                {
                    case 0:
                        crps = new CommonResponse((DerSequence)o);
                        break;
                }
                index++;
            }
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(crps);
            return new DerSequence(v);
        }

    }
    public class SERevokeSignatureResponse : Asn1Encodable
    {
        private CommonResponse crps;
        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }
        /// <summary>
        /// Wraps an existing CommonResponse for encoding; the DerSequence constructor below reads
        /// it back from position 0.
        /// </summary>
        public SERevokeSignatureResponse(CommonResponse crps)
        {
            this.crps = crps;
        }	
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            v.Add(crps);
            return new DerSequence(v);
        }
        public SERevokeSignatureResponse(DerSequence seq)
        {
            int index = 0;
            foreach (Asn1Object o in seq)
            {
                switch (index)
                {
                    case 0:
                        this.crps = new CommonResponse((DerSequence)o);
                        break;
                }
                index++;
            }
        }
    }
}

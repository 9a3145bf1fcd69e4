namespace PdfSigner
{
    /// <summary>
    /// The document property a seal signs (MakeSignature.CreateDocProperty): the four ByteRange
    /// numbers of the signature, serialized as {"signRange":[…]}.
    /// </summary>
    public class DocProperty
    {
        public long[] signRange { get; set; }
    }
}

namespace iTextSharp.text.pdf.security
{
    /// <summary>
    /// The signature dictionary as MakeSignature builds it: iText's PdfSignature, plus a constructor
    /// that also names the dictionary's /Type, and the creating application, which is kept as
    /// /Prop_Build /App /Name (MainForm.IsHxSeal reads it back from there).
    /// </summary>
    public class PdfSignature : iTextSharp.text.pdf.PdfSignature
    {
        public PdfSignature(PdfName filter, PdfName subFilter) : base(filter, subFilter)
        {
        }

        public PdfSignature(PdfName filter, PdfName subFilter, PdfName type) : base(filter, subFilter)
        {
            Put(PdfName.TYPE, type);
        }

        public string SignatureCreator
        {
            set
            {
                if (value == null)
                    return;
                PdfDictionary app = new PdfDictionary();
                app.Put(PdfName.Name, new PdfName(value));
                PdfDictionary propBuild = new PdfDictionary();
                propBuild.Put(new PdfName("App"), app);
                Put(new PdfName("Prop_Build"), propBuild);
            }
        }
    }

    /// <summary>
    /// The names that mark a seal signature (an SES_Signature in /Contents) in its dictionary,
    /// where a PKCS#7 one has Adobe.PPKLite / adbe.pkcs7.detached.
    /// </summary>
    public static class HxPdfName
    {
        public static readonly PdfName HXSIGN_PPKLITE = new PdfName("HxSign.PPKLite");
        public static readonly PdfName GM_SM2SEAL = new PdfName("GM.SM2Seal");
        public static readonly PdfName FT_STRING = new PdfName("Sig");
    }
}

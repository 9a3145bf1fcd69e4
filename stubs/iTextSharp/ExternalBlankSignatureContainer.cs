// Stand-in for iText 5's ExternalBlankSignatureContainer (in the namespace its caller names), on
// iTextSharp.LGPLv2.Core's IExternalSignatureContainer: it gives the signature dictionary its
// /Filter and /SubFilter and signs nothing, so /Contents stays empty for a later signing.
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace com.itextpdf.text.pdf.security
{
    public class ExternalBlankSignatureContainer : IExternalSignatureContainer
    {
        private readonly PdfDictionary sigDic = new PdfDictionary();

        public ExternalBlankSignatureContainer(PdfName filter, PdfName subFilter)
        {
            sigDic.Put(PdfName.Filter, filter);
            sigDic.Put(PdfName.Subfilter, subFilter);
        }

        public byte[] Sign(Stream data)
        {
            return new byte[0];
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Merge(sigDic);
        }
    }
}

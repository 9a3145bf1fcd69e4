/*
 * Pulls the image drawn in a signature field's appearance. ExtractImage goes from the field's
 * first widget dictionary to its normal appearance stream, then runs iText's content parser over
 * that stream with the stream's own resources. HxImageRenderListener records each image the parser
 * reports, and the extractor returns whatever the listener stored last.
 */
using System;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;

namespace PdfSigner
{
    public class HxSignatureDataExtractor
    {
        public HxSignatureDataExtractor()
        {

        }

        public PdfImageObject ExtractImage(AcroFields acroFields, string signatureName)
        {
            HxImageRenderListener listenerImage = new HxImageRenderListener();
            // GetMerged(0) takes only the field's first widget, so a signature shown in several
            // places yields the image from the first one.
            PdfDictionary annotationDictionary = acroFields.GetFieldItem(signatureName).GetMerged(0);
            PdfDictionary xObject = annotationDictionary.GetAsDict(PdfName.Ap);
            PdfStream appearanceStream = xObject.GetAsStream(PdfName.N);
            PdfDictionary resources = appearanceStream.GetAsDict(PdfName.Resources);
            PdfContentStreamProcessor contentStreamProcessor = new PdfContentStreamProcessor(listenerImage);
            contentStreamProcessor.ProcessContent(ContentByteUtils.GetContentBytesFromContentObject(appearanceStream), resources);
            // Null when the appearance draws no image; when it draws several, the last one
            // reported wins because each RenderImage call overwrites the field.
            return listenerImage.image;
        }

    }

    class HxImageRenderListener : IRenderListener
    {
        //图片的PdfImageObject
        public PdfImageObject image = null;
        

        /// 会在遇见image时调用
        public void RenderImage(ImageRenderInfo renderInfo)
        {
            try
            {
                image = renderInfo.GetImage();
            }
            catch (IOException ioe)
            {
                throw new SystemException("Failure retrieving image", ioe);
            }
        }
        /// 会在遇见text时调用（不处理）
        public void RenderText(TextRenderInfo renderInfo)
        {
            //renderInfo is not being used here
        }

        public void BeginTextBlock() { }
        public void EndTextBlock() { }
    }
}

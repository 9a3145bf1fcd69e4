// Stand-in for iText 5's iTextSharp.text.pdf.parser, which iTextSharp.LGPLv2.Core (iText 4) lacks:
// only what HxSignatureDataExtractor uses. The processor walks a content stream with LGPLv2.Core's
// PdfContentParser, reports text blocks (BT/ET) and every image XObject drawn with Do, and enters
// form XObjects with their own resources. Text itself is not decoded.
using System.Collections.Generic;
using System.IO;

namespace iTextSharp.text.pdf.parser
{
    public interface IRenderListener
    {
        void BeginTextBlock();
        void RenderText(TextRenderInfo renderInfo);
        void EndTextBlock();
        void RenderImage(ImageRenderInfo renderInfo);
    }

    public class TextRenderInfo
    {
    }

    public class ImageRenderInfo
    {
        private readonly PrStream stream;

        public ImageRenderInfo(PrStream stream)
        {
            this.stream = stream;
        }

        public PdfImageObject GetImage()
        {
            return new PdfImageObject(stream);
        }
    }

    public class PdfImageObject
    {
        private readonly PrStream stream;

        public PdfImageObject(PrStream stream)
        {
            this.stream = stream;
        }

        public PdfDictionary GetDictionary()
        {
            return stream;
        }

        /// <summary>The image data as stored (a JPEG for DCTDecode).</summary>
        public byte[] GetImageAsBytes()
        {
            return PdfReader.GetStreamBytesRaw(stream);
        }
    }

    public class PdfContentStreamProcessor
    {
        private readonly IRenderListener listener;

        public PdfContentStreamProcessor(IRenderListener listener)
        {
            this.listener = listener;
        }

        public void ProcessContent(byte[] contentBytes, PdfDictionary resources)
        {
            PdfContentParser ps = new PdfContentParser(new PrTokeniser(contentBytes));
            List<PdfObject> operands = new List<PdfObject>();
            while (ps.Parse(operands).Count > 0)
            {
                string op = operands[operands.Count - 1].ToString();
                if (op == "BT")
                    listener.BeginTextBlock();
                else if (op == "ET")
                    listener.EndTextBlock();
                else if (op == "Do")
                    DrawXObject((PdfName)operands[0], resources);
            }
        }

        private void DrawXObject(PdfName name, PdfDictionary resources)
        {
            PrStream xobject = (PrStream)PdfReader.GetPdfObject(resources.GetAsDict(PdfName.Xobject).Get(name));
            PdfName subtype = xobject.GetAsName(PdfName.Subtype);
            if (PdfName.Image.Equals(subtype))
                listener.RenderImage(new ImageRenderInfo(xobject));
            else if (PdfName.Form.Equals(subtype))
                ProcessContent(ContentByteUtils.GetContentBytesFromContentObject(xobject), xobject.GetAsDict(PdfName.Resources) ?? resources);
        }
    }

    public static class ContentByteUtils
    {
        /// <summary>The decoded bytes of a content stream, or of an array of them joined by newlines.</summary>
        public static byte[] GetContentBytesFromContentObject(PdfObject contentObject)
        {
            PdfObject obj = PdfReader.GetPdfObject(contentObject);
            if (obj.IsStream())
                return PdfReader.GetStreamBytes((PrStream)obj);
            MemoryStream all = new MemoryStream();
            foreach (PdfObject element in ((PdfArray)obj).ArrayList)
            {
                byte[] bytes = GetContentBytesFromContentObject(element);
                all.Write(bytes, 0, bytes.Length);
                all.WriteByte((byte)'\n');
            }
            return all.ToArray();
        }
    }
}

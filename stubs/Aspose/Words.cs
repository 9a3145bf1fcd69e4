// Stand-in for Aspose.Words (Document, Saving.PdfSaveOptions, Saving.PdfCompliance, UnsupportedFileFormatException; Aspose is paid and not usable here): Word to PDF by LibreOffice headless.
using System;

namespace Aspose.Words
{
    public class UnsupportedFileFormatException : Exception
    {
        public UnsupportedFileFormatException(string message) : base(message)
        {
        }
    }

    public class Document
    {
        private readonly string m_FileName;

        public Document(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
                throw new System.IO.FileNotFoundException("File not found.", fileName);
            m_FileName = fileName;
        }

        /// <summary>Writes the document as PDF to fileName; LibreOffice picks the PDF version.</summary>
        public void Save(string fileName, Saving.PdfSaveOptions options)
        {
            if (!LibreOfficeConverter.ToPdf(m_FileName, fileName))
                throw new UnsupportedFileFormatException("LibreOffice could not load the document " + m_FileName);
        }
    }
}

namespace Aspose.Words.Saving
{
    public enum PdfCompliance { Pdf17 }

    public class PdfSaveOptions
    {
        public PdfCompliance Compliance { get; set; }
    }
}

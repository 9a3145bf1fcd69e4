// Stand-in for Aspose.Cells (Workbook, SaveFormat; Aspose is paid and not usable here): Excel to PDF by LibreOffice headless.
using System;

namespace Aspose.Cells
{
    public enum SaveFormat { Pdf }

    public class Workbook
    {
        private readonly string m_FileName;

        public Workbook(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
                throw new System.IO.FileNotFoundException("File not found.", fileName);
            m_FileName = fileName;
        }

        public void Save(string fileName, SaveFormat format)
        {
            if (!LibreOfficeConverter.ToPdf(m_FileName, fileName))
                throw new System.IO.IOException("LibreOffice could not load the workbook " + m_FileName);
        }
    }
}

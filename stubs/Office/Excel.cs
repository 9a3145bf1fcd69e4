// Stand-in for Microsoft.Office.Interop.Excel (Office is a host program and is not installed here): creating Excel fails as it does without Office.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType { }

    public enum XlFixedFormatQuality { xlQualityStandard = 0 }

    public interface Worksheet
    {
    }

    public interface Workbook
    {
        void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

    /// <summary>Excel's COM class; without Office it cannot be created (class not registered).</summary>
    public class ApplicationClass
    {
        public ApplicationClass()
        {
            throw new COMException("Microsoft Excel is not installed: its COM class is not registered.", unchecked((int)0x80040154));
        }

        public bool DisplayAlerts { get; set; }

        public bool Visible { get; set; }

        public Workbooks Workbooks
        {
            get { return null; }
        }

        public void Quit()
        {
        }
    }
}

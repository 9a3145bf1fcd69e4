// Stand-in for Microsoft.Office.Interop.Word (Office is a host program and is not installed here): creating Word fails as it does without Office.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17 }

    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }

    public enum WdExportRange { wdExportAllDocument = 0 }

    public enum WdExportItem { wdExportDocumentContent = 0 }

    public enum WdExportCreateBookmarks { wdExportCreateWordBookmarks = 2 }

    public interface Document
    {
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr);
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface Documents
    {
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform);
    }

    /// <summary>Word's COM class; without Office it cannot be created (class not registered).</summary>
    public class ApplicationClass
    {
        /// <summary>
        /// This constructor always throws, so no instance ever exists in this stub; the real class
        /// starts Word when Office is installed.
        /// </summary>
        public ApplicationClass()
        {
            throw new COMException("Microsoft Word is not installed: its COM class is not registered.", unchecked((int)0x80040154));
        }

        public Documents Documents
        {
            // This gives null in this stub, unlike Word, which returns its collection of open
            // documents.
            get { return null; }
        }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }
}

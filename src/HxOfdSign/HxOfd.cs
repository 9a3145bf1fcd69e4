using System.Runtime.InteropServices;
using System.Text;

namespace HxOfdSign
{
    /// <summary>
    /// зФ®дЇОOFDз≠ЊзЂ†зЪДеЗљжХ∞пЉМеЖЕйГ®DLLи∞ГзФ®
    /// </summary>
    public class HxOfd
    {
        /// <summary>
        /// Each call below acts on the path set here, so hx_setOfdPath comes first.
        /// </summary>
        [DllImport("OfdSign.dll")]
        public static extern int hx_setOfdPath(string strFilePath); //иЃЊзљЃйЬАи¶Бз≠ЊзЂ†зЪДOFDжЦЗдїґзЪДиЈѓеЊД

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_GetPageSizeLength(); //ињФеЫЮPageSizeжХ∞жНЃзЪДйХњеЇ¶

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_GetPageSizeData(StringBuilder strPageSizeData); //иОЈеПЦpagesizeеЖЕеЃє

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_Sign(string strSignedOfdFile, string strSignData);

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_Verify(string strSignedOfdFile);

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_release(); //йЗКжФЊеЖЕе≠Ш
    }
}

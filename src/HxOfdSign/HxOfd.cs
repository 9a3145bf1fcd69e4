/*
 * Binds the OfdSign.dll functions that take an OFD file path, read page-size data, sign or verify
 * a signed OFD file, and release native memory.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace HxOfdSign
{
    /// <summary>
    /// 用于OFD签章的函数，内部DLL调用
    /// </summary>
    public class HxOfd
    {
        [DllImport("OfdSign.dll")]
        public static extern int hx_setOfdPath(string strFilePath); //设置需要签章的OFD文件的路径

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_GetPageSizeLength(); //返回PageSize数据的长度

        /// <summary>
        /// The StringBuilder's capacity bounds what the native side may write, so size it from
        /// hx_ofd_GetPageSizeLength first.
        /// </summary>
        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_GetPageSizeData(StringBuilder strPageSizeData); //获取pagesize内容

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_Sign(string strSignedOfdFile, string strSignData);

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_Verify(string strSignedOfdFile);

        [DllImport("OfdSign.dll")]
        public static extern int hx_ofd_release(); //释放内存
    }
}

/*
 * Converts text to ASCII bytes; any non-ASCII character becomes '?', so only ASCII text survives
 * unchanged.
 */
using System.Text;

namespace PdfSigner
{
    /// <summary>
    /// 字符串辅助函数
    /// </summary>
    public class StrHelper
    {
        /// <summary>
        /// 字符串转换为ASCII字节数组，如Base64或PEM形式的证书文本
        /// </summary>
        public static byte[] Str2AscArr(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }
    }
}

namespace PdfSigner
{
    /// <summary>
    /// Windows 消息常量
    /// </summary>
    public class Win32
    {
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_USER = 0x0400;
    }
}

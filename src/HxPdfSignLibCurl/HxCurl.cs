/*
 * Binds one HTTP request call from hxcurl.dll, which writes its response into the caller's p_szRet
 * buffer; SetLastError allows Marshal.GetLastWin32Error afterwards.
 */
using System.Runtime.InteropServices;
namespace HxPdfSignLibCurl
{
    class HxCurl
    {
        //http请求方法
        [DllImport("hxcurl.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int Hx_CallSvrByCurlEx(byte[] p_szurl, byte[] p_szParam, byte[] p_szContent_type, int p_RequestType, byte[] p_szRet, int p_nTimeOut);
    }
}

/*
 * Binds two HxQrcodeScanner.dll entry points: RunMainFrame passes the secret as an int, while
 * RunMainFrameEx passes it as bytes with a certificate serial and a 64-bit length.
 */
using System;
using System.Runtime.InteropServices;

namespace HxPdfSignLib
{
    class HxQrcodeScanner
    {
        [DllImport("HxQrcodeScanner.dll")]
        public static extern int RunMainFrame(byte[] pstrAppid, int pstrSecret, byte[] pstrHashData, int iOperType);
        [DllImport("HxQrcodeScanner.dll")]
        public static extern int RunMainFrameEx(byte[] pstrCertSN, byte[] pstrAppid, byte[] pstrSecret, byte[] pstrHashData, int iOperType, Int64 nLen);
    }
}

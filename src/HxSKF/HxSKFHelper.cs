/*
 * Declares P/Invoke entry points into the native HxSKFAtlHelper.dll for USB key detection,
 * certificate export, SM2 signing and SM3 hashing. The three SM3 calls take no handle, so the
 * digest in progress is held inside the native library. They run as Hx_SM3Init, then Hx_SM3Update
 * once per chunk, then Hx_SM3Final. Byte arrays are passed to native code as pointers, so the
 * caller allocates every output buffer.
 */
using System.Runtime.InteropServices;

namespace HxSKF
{
    public class HxSKFHelper
    {
        #region SKF_API接口定义

        /// <summary>
        /// 对输入两个整数进行和运算
        /// </summary>
        /// <param name="a">整数1</param>
        /// <param name="b">整数2</param>
        /// <returns>返回两个整数的和</returns>
        [DllImport("HxSKFAtlHelper.dll")]
        public static extern int AddTest(int a, int b);

        [DllImport("HxSKFAtlHelper.dll")]
        public static extern int Hx_GetUSBKeyCount();


        [DllImport("HxSKFAtlHelper.dll")]
        public static extern int Hx_SM2ExprotCertificate(byte[] p_btExportCertList);

        [DllImport("HxSKFAtlHelper.dll")]
        public static extern int Hx_SM2ExprotCertificateV2(byte[] p_btExportCertList);

        /// <summary>
        /// The lengths of the certificate and of the data to sign are passed separately from the
        /// arrays, so they must not exceed those arrays' sizes. p_btSignedData is an output buffer
        /// the caller allocates.
        /// </summary>
        [DllImport("HxSKFAtlHelper.dll")]
        public static extern int Hx_SM2Sign(byte[] p_btCert,int p_nCertLen, byte[] p_btForSign, int p_nForsignLen, byte[] p_btSignedData);


        /// <summary>判断设备中确定是否插入了USBKey。</summary>
        /// <param name="p_iForce">强制检测SKF设备插入个数</param>
        /// <returns>返回 -1 为失败；正整数为USBKey个数。</returns>
        [DllImport("HxSKFAtlHelper.dll")]
        public static extern int Hx_SMCheck(int p_iForce);

        /// <summary>
        /// 摘要值计算的初始化。
        /// </summary>
        [DllImport("HxSKFAtlHelper.dll")]
        public static extern void Hx_SM3Init();

        /// <summary>
        /// 摘要值计算的数据输入。
        /// </summary>
        /// <param name="p_btData"></param>
        /// <param name="p_nDataLen"></param>
        [DllImport("HxSKFAtlHelper.dll")]
        public static extern void Hx_SM3Update(byte[] p_btData, int p_nDataLen);

        /// <summary>
        /// 摘要值计算的结束，输出摘要值。
        /// </summary>
        /// <param name="p_btHash"></param>
        [DllImport("HxSKFAtlHelper.dll")]
        public static extern void Hx_SM3Final(byte[] p_btHash);


        #endregion
    }
}

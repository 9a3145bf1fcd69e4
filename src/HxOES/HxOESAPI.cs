/*
 * Declares the entry points of the native oes.dll for seal signing. They cover listing and
 * fetching seals, reading the sign method and time, and setting signing parameters. They produce a
 * signature value in several variants and wrap signed data into an SES signature. They also pull
 * the document hash, certificate, timestamp or seal ID back out of a signature. Every call returns
 * a uint status and moves data through byte arrays. Lengths passed by value describe inputs, and
 * lengths passed by ref can be written back by the native side.
 */
using System;
using System.Runtime.InteropServices;
/// <summary>
/// OES签章接口
/// </summary>
namespace HxOES
{
    /// <summary>
    /// 引用签章模块的主要函数
    /// </summary>
    public class HxOESAPI
    {
        /// <summary>
        /// Instead of one signature value like OES_Sign, this yields two outputs, a to-be-signed
        /// value and its hash, each with its own ref length.
        /// </summary>
        [DllImport("oes.dll")]
        public static extern uint OES_Sign_Mobile_cert(byte[] puchSealId, Int32 iSealIdLen,
        byte[] puchDocProperty, Int32 iDocPropertyLen,
       byte[] puchDigestData, Int32 iDigestDataLen,
       byte[] puchSignMethod, Int32 iSignMethodLen,
       byte[] puchSignDateTime, Int32 iSignDateTimeLen,
       byte[] puchTbsValue, ref Int32 piTbsValueLen,
      byte[] puchTbsHash, ref Int32 piTbsHashLen);
        [DllImport("oes.dll")]
        public static extern uint OES_Create_SES_SIGNATURE(byte[] puchSignData, Int32 iSignDataLen,
       byte[] puchSesSignValue, ref Int32 piSesSignLen);
        /// <summary>
        /// Same as OES_Create_SES_SIGNATURE plus an extra input of to-be-signed data with its
        /// by-value length.
        /// </summary>
        [DllImport("oes.dll")]
        public static extern uint OES_Create_SES_SIGNATURE_byTbs(byte[] puchSignData, Int32 iSignDataLen,
      byte[] puchTbsData, Int32 iTbsDataLen,
       byte[] puchSesSignValue, ref Int32 piSesSignLen);

        /// <summary>
        /// Same parameter layout as OES_Create_SES_SIGNATURE_byTbs, bound to a separate JuAn
        /// export.
        /// </summary>
        [DllImport("oes.dll")]
        public static extern uint OES_Create_SES_SIGNATURE_byTbs_JuAn(byte[] puchSignData, Int32 iSignDataLen,
      byte[] puchTbsData, Int32 iTbsDataLen,
       byte[] puchSesSignValue, ref Int32 piSesSignLen);
        /// <summary>
        /// The native OES_Sign_Mobile_cert takes only the fourteen-argument layout above; this
        /// four-argument form has the layout of OES_Create_SES_SIGNATURE and binds to that export.
        /// </summary>
        [DllImport("oes.dll", EntryPoint = "OES_Create_SES_SIGNATURE")]
        public static extern uint OES_Sign_Mobile_cert(
       byte[] puchSignData, Int32 iSignDataLen,
      byte[] puchSesSignValue, ref Int32 piSesSignLen);
        /// <summary>
        /// This getter and the datetime one below fill a caller-supplied buffer and report a length
        /// through the ref argument.
        /// </summary>
        [DllImport("oes.dll")]
        //获取签名算法
        public static extern uint OES_GetSignMethod(
      byte[] puchSignMethod, ref Int32 piSignMethodLen);
        [DllImport("oes.dll")]
        //获取签名时间
        public static extern uint OES_GetSignDateTime(
     byte[] puchSignDateTime, ref Int32 piSignDateTimeLen);
        /// <summary>
        /// All five buffers, including the seal and certificate data, have their lengths passed by
        /// ref, unlike the by-value input lengths of the signing calls.
        /// </summary>
        [DllImport("oes.dll")]
        //设置签名参数
        public static extern uint OES_SetSignParam(
        byte[] puchSealData, ref Int32 piSealDataLen,
       byte[] puszCertData, ref Int32 piCertDataLen,
       byte[] puszTsaAppid, ref Int32 piTsaAppidLen,
       byte[] puszTsaSec, ref Int32 piTsaSecLen,
       byte[] puszTsaSvrUrl, ref Int32 piTsaSvrUrlLen
       );
        /// <summary>
        /// Five inputs with by-value lengths; only the signature value is output, with its length
        /// passed by ref.
        /// </summary>
        [DllImport("oes.dll")]
        public static extern uint OES_Sign(
    byte[] puchSealId, Int32 iSealIdLen,
    byte[] puchDocProperty, Int32 iDocPropertyLen,
   byte[] puchDigestData, Int32 iDigestDataLen,
   byte[] puchSignMethod, Int32 iSignMethodLen,
   byte[] puchSignDateTime, Int32 iSignDateTimeLen,
   byte[] puchSignValue, ref Int32 piSignValueLen
   );
        [DllImport("oes.dll")]
        public static extern uint OES_Sign_JuAn(
    byte[] puchSealId, Int32 iSealIdLen,
    byte[] puchDocProperty, Int32 iDocPropertyLen,
   byte[] puchDigestData, Int32 iDigestDataLen,
   byte[] puchSignMethod, Int32 iSignMethodLen,
   byte[] puchSignDateTime, Int32 iSignDateTimeLen,
   byte[] puchSignValue, ref Int32 piSignValueLen
   );
        /// <summary>
        /// Extends the OES_Sign layout with a key type, a name string and a message type. No
        /// CharSet is set, so the string is marshalled with the DllImport default.
        /// </summary>
        [DllImport("oes.dll")]
        //用于操作加密Key
        public static extern uint OES_SignForUKey(
     byte[] puchSealId, Int32 iSealIdLen,
     byte[] puchDocProperty, Int32 iDocPropertyLen,
    byte[] puchDigestData, Int32 iDigestDataLen,
    byte[] puchSignMethod, Int32 iSignMethodLen,
    byte[] puchSignDateTime, Int32 iSignDateTimeLen,
    byte[] puchSignValue, ref Int32 piSignValueLen,
    Int32 iKeyType, String lpSkfName, Int32 p_nMsgType
    );

        [DllImport("oes.dll")]
        //获取印章列表
        public static extern uint OES_GetSealList(
      byte[] puchSignMethod, ref Int32 piSignMethodLen);

        /// <summary>
        /// Looks up one seal by its ID and writes that seal's data into the caller's buffer.
        /// </summary>
        [DllImport("oes.dll")]
        //获取印章
        public static extern uint OES_GetSeal(
     byte[] puchSealId, Int32 iSealIdLen,
  byte[] puchSealData, ref Int32 piSealDataLen);

        #region Ses_Signature 解析
        /// <summary>
        /// In these four parsers the SES signature length goes by value, and only the extracted
        /// field's length goes by ref.
        /// </summary>
        [DllImport("oes.dll")]
        //获取原文摘要
        public static extern uint OES_Get_DocHash_By_Ses_Signature(
     byte[] puchSesSignValue, Int32 piSesSignLen,
 byte[] puchDataHash, ref Int32 piDataHashLen);

        [DllImport("oes.dll")]
        //获取签名证书
        public static extern uint OES_Get_Cert_By_Ses_Signature(
     byte[] puchSesSignValue, Int32 piSesSignLen,
 byte[] puchCertData, ref Int32 piCertDataLen);

        [DllImport("oes.dll")]
        //获取时间戳
        public static extern uint OES_Get_Timestamp_By_Ses_Signature(
     byte[] puchSesSignValue, Int32 piSesSignLen,
 byte[] puchTimestamp, ref Int32 piTimestampLen);

        [DllImport("oes.dll")]
        //获取印章编号
        public static extern uint OES_Get_SealID_By_Ses_Signature(
     byte[] puchSesSignValue, Int32 piSesSignLen,
  byte[] puchSealId, ref Int32 piSealIdLen);
        #endregion
    }
}

/*
 * Part of MainForm that holds its shared nested types and static values: return-code and seal
 * enums, small data holders, and classes whose ToJsonString hands the object to Json.NET. Json.NET
 * writes public properties and public fields, so the JSON keys are the lowercase property names
 * and the public lists, not the private backing fields. PdfPageInfo sits outside MainForm in the
 * same namespace.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PdfSigner
{   
    public partial class MainForm : Form
    {
        #region  _UsingPdfLib
        private enum _UsingPdfLib
        {
            /// <summary>
            /// Starts at 1, so USE_ABCPDF is 2 and 0 names no member.
            /// </summary>
            USE_PDFBOX_GS = 1,
            USE_ABCPDF,
        }
        #endregion

        #region HxPdfRetCode : int
        public enum HxPdfRetCode : int
        {
            /// <summary>
            /// Only SUCCESS is numbered, so each later member is one more than the one before:
            /// FILE_NOT_EXISTS is 2, USBKEY_NOT_EXISTS is 10 and SIGNATURE_VERIFY_FAILD is 31;
            /// inserting or reordering members shifts every later code.
            /// </summary>
            SUCCESS = 0, //成功
            UNDEFINED_ERR, //未知错误
            FILE_NOT_EXISTS,// 文件不存在
            NEED_SPEC_CERT, //找不到证书或证书数目不为1
            OCX_SIGN_ERR, //控件签名出错
            SIGNCERT_UNFOUND, //控件未找到可签名证书
            SIGN_CONTENT_IS_NULL, //签名内容为空
            OCX_SIGN_CONTENT_IS_NULL, //控件签名内容为空
            PDF_PAGENO_ERR, //印章断点位置错误
            LIB_EXPIRED, //组件过期
            USBKEY_NOT_EXISTS, //找不到Key
            USBKEY_GET_SLOT_ERR, //获取Key的插槽失败
            USBKEY_STATE_ERR, //插槽状态错误
            USBKEY_PWS_ERR, //密码错误
            USBKEY_LOCKED, //Key已锁定，需要解锁
            USBKEY_CONNECT_ERR, //无法与key建立连接
            USBKEY_READ_SEAL_ERR, //读取印章失败
            USBKEY_SEAL_NOT_EXISTS, //印章不存在
            USBKEY_READ_CERT_ERR, //读取证书失败
            USBKEY_CERT_NOT_FOUND, //证书不存在
            USBKEY_CLOSE_CONN_ERR, //关闭与Key的联系失败
            USBKEY_SPEC_CERT_NOT_DS, //证书用途不为数字签名
            USBKEY_SAVE_SEAL_ERR, //将印章保存到KEY中出错
            USBKEY_COLOR_SEARL_ERR,//非红章
            CERT_EXPIRED, //证书不在有效期
            SHARE_MEMORY_OPEN_FAILED, //打开共享内存失败   
            SHARE_MEMORY_STATUS_CLEARED, //状态已经被清除   
            SHARE_MEMORY_STATUS_NOTCOMPLETE, //操作尚未完成   
            GET_TRIP_CERT_SEAL, //获取1对3证书及印章信息失败
            PARAM_IS_NULL, //参数为空
            REQUEST_ERROR, //请求错误
            SIGNATURE_VERIFY_FAILD, //验证签名失败
        };
        #endregion

        /// <summary>
        /// Fixed User-Agent text, read-only and shared by every MainForm instance.
        /// </summary>
        private static readonly string DefaultUserAgent
            = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

        public delegate void Entrust(string str);

        public static int relt = 0;
        public class sesSignatureInfoDtos
        {
            public string signatureName {get; set;}
            public string code { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Serializes to the keys sealImgBase64, sealId, count and page; count starts at 0 and page
        /// starts as an empty list rather than null.
        /// </summary>
        public class Blockimginfo
        {
            private string SealImgBase64;
            private string SealId;
            private int Count = 0;
            public string sealImgBase64
            {
                get { return SealImgBase64; }
                set { SealImgBase64 = value; }
            }
            public string sealId
            {
                get { return SealId; }
                set { SealId = value; }
            }

            public int count
            {
                get { return Count; }
                set { Count = value; }
            }

            public List<int> page = new List<int>();
            
            public string ToJsonString()
            {
                return JsonConvert.SerializeObject(this);
            }

        }


        /// <summary>
        /// Serializes to blockimginfo, lastimginfo, blocksize and lastsize; both lists start empty
        /// and both sizes start at 0, and nothing here ties the sizes to the list lengths.
        /// </summary>
        public class GetQFresults
        {
            private int Blocksize = 0;
            private int Lastsize = 0;
            public List<Blockimginfo> blockimginfo = new List<Blockimginfo>();
            public List<Blockimginfo> lastimginfo = new List<Blockimginfo>();
            public int blocksize
            {
                get { return Blocksize; }
                set { Blocksize = value; }
            }

            public string ToJsonString()
            {
                return JsonConvert.SerializeObject(this);
            }

            public int lastsize
            {
                get { return Lastsize; }
                set { Lastsize = value; }
            }
            
        }    

        /// <summary>
        /// Serializes to imageBase64, sealType, sealid, sealname, height and width; the strings
        /// start null, which Json.NET writes as null, and height and width start at 0.
        /// </summary>
        public class SealImginfo
        {
            private string ImageBase64;
            private string SealType;
            private string SealId;
            private string SealName;
            private int Height = 0;
            private int Width = 0;

            public string imageBase64
            {
                get { return ImageBase64; }
                set { ImageBase64 = value; }
            }

            public string sealType
            {
                get { return SealType; }
                set { SealType = value; }
            }

            public string sealid
            {
                get { return SealId; }
                set { SealId = value; }
            }
            
            public string sealname
            {
                get { return SealName; }
                set { SealName = value; }
            }

            public int height
            {
                get { return Height; }
                set { Height = value; }
            }

            public int width
            {
                get { return Width; }
                set { Width = value; }
            }

            public string ToJsonString()
            {
                return JsonConvert.SerializeObject(this);
            }

        }
        /// <summary>
        /// Opened is 1 and Closeed is 2, so a default FileOpenState of 0 matches neither member.
        /// </summary>
        public enum FileOpenState
        {
            Opened = 1,
            Closeed,
        }
        /// <summary>
        /// Only seals declares this interface, although Blockimginfo, GetQFresults and SealImginfo
        /// also have a ToJsonString method of the same shape.
        /// </summary>
        public interface IParamInJson
        {
            string ToJsonString();
        }
        public class seals : IParamInJson
        {   
            /// <summary>
            /// The field name Seals becomes the JSON key, so the output is an object with one array
            /// member.
            /// </summary>
            public List<SealImginfo> Seals = new List<SealImginfo>();
            public string ToJsonString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
        /// <summary>
        /// Message number placed 256 above Win32.WM_USER, in the range Windows leaves for an
        /// application's private window messages.
        /// </summary>
        public static int MY_MSG_TEST = Win32.WM_USER + 256;
        public static string m_lastsigntime = "";

        #region Enum for Seal Info
        public enum SealShowFlag { SEAL_REAL = 0, SEAL_FAKE };
        public enum SealType { LOCAL = 1, REMOTE};
        /// <summary>
        /// SEAL is 0, QRCODE 1, QFSEAL 2 and MPSEAL 3; SEAL is also the value a zeroed field takes.
        /// </summary>
        public enum SealSignType {  SEAL = 0, QRCODE, QFSEAL, MPSEAL}; 
        #endregion

        private delegate void PrintDocumentPrintCallBack();

        delegate void SignClickCallBack(object sender, EventArgs e);
        #region _ConvertTimerInfo_st
        /// <summary>
        /// Three counters kept together as a value type, so assigning it copies all three fields.
        /// </summary>
        private struct _ConvertTimerInfo_st
        {
            public int m_iPageCount;
            public float m_fStartPos;
            public int m_iCount;
        };
        #endregion
    }

    #region PdfPageInfo
    /// <summary>
    /// Page number and size, all zero until set.
    /// </summary>
    class PdfPageInfo
    {
        public int PageNo = 0;
        public float PageWidth = 0.0f;
        public float PageHeight = 0.0f;
    }
    #endregion
}

/*
 * Defines the request and reply for checking whether a seal may be used. CheckUseSealAuthorizeIn
 * bundles the shared appid, time and hashdata with the signer's certificate, file name, user name,
 * seal ID and mobile number as public fields. CheckUseSealAuthorizeOut returns the outcome plus
 * authorization details such as a QR code, an opening serial number and an application number. The
 * request serializes directly and parses statically with a blank fallback. The reply fills itself
 * through FromJsonString, which returns 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    /// <summary>
    /// 检查用印授权入参
    /// </summary>
    public class CheckUseSealAuthorizeIn : SignJuanParam
    {
        //拥章方调取签章服务所用的appid，由服务方提供
        public String appid;

        //签署发起时间，精确到秒，格式为YYYYMMDDHHmmss。如：2019年1月1日20点10分10秒发起 则 encodingTime=UrlEncode(20190101201010)
        public String time;

        //appid+time参数按照升序顺序拼接然后用MD5加密的得到。
        public String hashdata;

        //证书数字证书base64 编码
        public String certBase64;

        //双方共同签署的PDF文件名
        public String fileName;

        //签署人的企业名称或姓名（客户端显示的名）针对撤销接口的验证接口认为印章持有人（被授权人或被签署人
        public String userName;

        //印章ID
        public String sealId;

        //手机号码手机号码由需拥章方进行用印时获取
        public String mobile;

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // Each public field is written with its exact name as the key, nulls included.
            // Renaming a field therefore changes the JSON this request produces.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public static CheckUseSealAuthorizeIn FromJsonString(String json)
        {
            try
            {
                // Bad input falls back to a blank request rather than throwing.
                return (CheckUseSealAuthorizeIn)JsonConvert.DeserializeObject(json, typeof(CheckUseSealAuthorizeIn));
            }
            catch
            {
                return new CheckUseSealAuthorizeIn();
            }
        }
        #endregion
    }

    /// <summary>
    /// 检查用印授权返回
    /// </summary>
    public class CheckUseSealAuthorizeOut : IParamOutJson
    {
        private String Rslt;

        public String rslt
        {
            get
            {
                return this.Rslt;
            }
            set
            {
                this.Rslt = value;
            }
        }

        private String ErrorCode;

        public String errorCode
        {
            get
            {
                return this.ErrorCode;
            }
            set
            {
                this.ErrorCode = value;
            }
        }

        private String ErrorMsg;

        public String errorMsg
        {
            get
            {
                return this.ErrorMsg;
            }
            set
            {
                this.ErrorMsg = value;
            }
        }

        /// <summary>
        /// openAuthorize, authorizeQrCode and openSerialNumber are plain strings. The QR code is
        /// kept as whatever text the reply held, with no decoding here.
        /// </summary>
        private String OpenAuthorize;
        public String openAuthorize {
            get
            {
                return this.OpenAuthorize;
            }
            set
            {
                this.OpenAuthorize = value;
            }
        }

        private String AuthorizeQrCode;
        public String authorizeQrCode
        {
            get
            {
                return this.AuthorizeQrCode;
            }
            set
            {
                this.AuthorizeQrCode = value;
            }
        }

        private String OpenSerialNumber;
        public String openSerialNumber
        {
            get
            {
                return this.OpenSerialNumber;
            }
            set
            {
                this.OpenSerialNumber = value;
            }
        }

        /// <summary>
        /// statusResult is a separate text field from rslt. Each stays null when the reply omits
        /// its key.
        /// </summary>
        private String StatusResult;
        public String statusResult
        {
            get
            {
                return this.StatusResult;
            }
            set
            {
                this.StatusResult = value;
            }
        }

        private String ShareContent;
        /// <summary>
        /// The backing field is ShareContent, but the property, and so the JSON key, is
        /// sharecontent in all lower case.
        /// </summary>
        public String sharecontent
        {
            get
            {
                return this.ShareContent;
            }
            set
            {
                this.ShareContent = value;
            }
        }

        private String ApplicationNum;
        /// <summary>
        /// Named applicationNum here, whereas other types in this namespace use applicationNumber.
        /// Json.NET treats these as different keys and will not map one onto the other.
        /// </summary>
        public String applicationNum
        {
            get
            {
                return this.ApplicationNum;
            }
            set
            {
                this.ApplicationNum = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public int FromJsonString(String json)
        {
            try
            {
                // Matching falls back to case-insensitive on reading, so a reply key of either
                // ShareContent or sharecontent ends up in sharecontent.
                CheckUseSealAuthorizeOut ver = (CheckUseSealAuthorizeOut)JsonConvert.DeserializeObject(json, typeof(CheckUseSealAuthorizeOut));
                HxUtil.PropertiesCopy(this, ver);
                return 0;
            }
            catch
            {
                return -1;
            }

        }
        #endregion
    }

}

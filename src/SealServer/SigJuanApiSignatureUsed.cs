/*
 * Defines the request and reply for checking whether a seal has been used. fileSignatureUsedIn
 * carries appid, time, hashdata and the application number as public fields, and parses statically
 * with a blank fallback. fileSignatureUsedOut holds rslt, errorCode and errorMsg as text and fills
 * itself via HxUtil.PropertiesCopy, returning 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    /// <summary>
    /// 判断印章是否已使用入参
    /// </summary>
    public class fileSignatureUsedIn : SignJuanParam
    {
        /// <summary>
        /// Public fields are written under these exact names. Any members SignJuanParam makes
        /// public are written too.
        /// </summary>
        public String appid;

        public String time;

        public String hashdata;

        //印章授权编号
        public String applicationNumber;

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
        public static fileSignatureUsedIn FromJsonString(String json)
        {
            try
            {
                // Returns a blank request when parsing throws, so the caller sees no error.
                return (fileSignatureUsedIn)JsonConvert.DeserializeObject(json, typeof(fileSignatureUsedIn));
            }
            catch
            {
                return new fileSignatureUsedIn();
            }
        }
        #endregion
    }

    /// <summary>
    /// 判断印章是否已使用返回
    /// </summary>
    public class fileSignatureUsedOut : IParamOutJson
    {
        /// <summary>
        /// Only rslt, errorCode and errorMsg are kept. Any other key in the reply JSON is ignored
        /// when parsing.
        /// </summary>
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
                // A result of 0 means only that the text parsed. The service's outcome must still
                // be read from rslt.
                fileSignatureUsedOut ver = (fileSignatureUsedOut)JsonConvert.DeserializeObject(json, typeof(fileSignatureUsedOut));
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

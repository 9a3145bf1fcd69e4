/*
 * Carries two status lookups and their replies. getOpenResultIn asks for the outcome of an opening
 * by its serial number, and getOpenResultOut holds that answer. getFileAuthResult asks for an
 * authorization outcome by application number, and getFileAuthResultOut holds that answer. Both
 * request types derive from SignJuanParam, expose public fields and offer a static FromJsonString
 * that falls back to a blank instance. Both reply types keep private fields behind lowercase
 * properties and fill themselves through an instance FromJsonString that calls
 * HxUtil.PropertiesCopy and returns 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    public class getOpenResultIn : SignJuanParam
    {
        /// <summary>
        /// These are public fields, so Json.NET writes them under exactly these names. Any public
        /// members SignJuanParam declares are written alongside them.
        /// </summary>
        public String appid;

        public String time;

        public String hashdata;

        //开印序列号
        public String openSerialNumber;

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // No timestamp or hash is produced here; time and hashdata go out exactly as set, null
            // included.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public static getOpenResultIn FromJsonString(String json)
        {
            try
            {
                // Being static, it returns a new object instead of filling an existing one. On any
                // exception the result is a blank request with every field null, which looks the
                // same as valid JSON lacking every key.
                return (getOpenResultIn)JsonConvert.DeserializeObject(json, typeof(getOpenResultIn));
            }
            catch
            {
                return new getOpenResultIn();
            }
        }
        #endregion
    }

    /// <summary>
    /// 检查授权用印结果
    /// </summary>
    public class getFileAuthResult : SignJuanParam
    {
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
        public static getFileAuthResult FromJsonString(String json)
        {
            try
            {
                // Same fallback as getOpenResultIn: a failure yields a blank instance, not null or
                // an error code.
                return (getFileAuthResult)JsonConvert.DeserializeObject(json, typeof(getFileAuthResult));
            }
            catch
            {
                return new getFileAuthResult();
            }
        }
        #endregion
    }
    /// <summary>
    /// 检查授权用印返回
    /// </summary>
    public class getFileAuthResultOut : IParamOutJson
    {
        /// <summary>
        /// Kept as text. A reply without the rslt key leaves it null, which matches neither
        /// documented value.
        /// </summary>
        private String Rslt;

        /// <summary>
        ///请求成功（1）请求失败（0）
        /// </summary>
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
        ///授权审核结果（审核通过,审核不通过）
        /// </summary>
        private String AuthorizeResult;

        /// <summary>
        /// Only the property name reaches JSON, so the key is authorizeResult. The approval outcome
        /// is free text and is not interpreted here.
        /// </summary>
        public String authorizeResult
        {
            get
            {
                return this.AuthorizeResult;
            }
            set
            {
                this.AuthorizeResult = value;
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
                // Parsing and copying share one try block, so an exception from
                // HxUtil.PropertiesCopy is reported as -1 just like malformed JSON.
                getFileAuthResultOut ver = (getFileAuthResultOut)JsonConvert.DeserializeObject(json, typeof(getFileAuthResultOut));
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
    /// <summary>
    /// 检查开印结果返回
    /// </summary>
    public class getOpenResultOut : IParamOutJson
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
        /// 授权审核结果（审核通过审核不通过）
        /// </summary>
        private String OpenResult;

        /// <summary>
        /// Filled from the openResult key. Like rslt it is text and stays null when the reply omits
        /// it.
        /// </summary>
        public String openResult
        {
            get
            {
                return this.OpenResult;
            }
            set
            {
                this.OpenResult = value;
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
                getOpenResultOut ver = (getOpenResultOut)JsonConvert.DeserializeObject(json, typeof(getOpenResultOut));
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

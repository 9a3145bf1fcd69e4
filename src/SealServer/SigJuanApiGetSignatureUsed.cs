/*
 * Defines the request and reply for asking about a seal authorization's used state.
 * GetSignatureUsed derives from SignJuanParam and wraps appid, time, hashdata and
 * applicationNumber in private fields behind lowercase properties. It serializes them with
 * ToJsonString and rebuilds through a static FromJsonString with a blank fallback.
 * OutSignatureUsed carries only rslt, errorMsg and errorCode, fills itself in place via
 * HxUtil.PropertiesCopy, and returns 0 on success or -1 on any exception.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    /// <summary>
    /// 获取印章已使用
    /// 所有已使用的印章均可撤销
    /// </summary>
    public class GetSignatureUsed : SignJuanParam
    {
        private String Appid;
        /// <summary>
        /// 第三方平台分配的应用ID号,该参数固定传sealSpring
        /// </summary>
        public String appid
        {
            get
            {
                return this.Appid;
            }
            set
            {
                this.Appid = value;
            }
        }

        private String Time;
        /// <summary>
        /// 数据上传的时间戳 
        /// </summary>
        public String time
        {
            get
            {
                return this.Time;
            }
            set
            {
                this.Time = value;
            }
        }

        private String Hashdata;
        public String hashdata
        {
            get
            {
                return this.Hashdata;
            }
            set
            {
                this.Hashdata = value;
            }
        }
        private String ApplicationNumber;
        /// <summary>
        /// 印章授权编号
        /// </summary>
        public String applicationNumber
        {
            get
            {
                return this.ApplicationNumber;
            }
            set
            {
                this.ApplicationNumber = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // The keys come from the property names appid, time, hashdata and applicationNumber.
            // Json.NET skips the capitalized fields because they are private.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public static GetSignatureUsed FromJsonString(String json)
        {
            try
            {
                // Returns a new object. A null argument or malformed text gives a blank one
                // instead of an exception.
                return (GetSignatureUsed)JsonConvert.DeserializeObject(json, typeof(GetSignatureUsed));
            }
            catch
            {
                return new GetSignatureUsed();
            }
        }
        #endregion
    }


    /// <summary>
    /// 获取印章已使用返回对象
    /// </summary>
    public class OutSignatureUsed : IParamOutJson
    {
        /// <summary>
        /// rslt
        /// 失败（0）成功（1）
        /// </summary>
        private String Rslt;

        /// <summary>
        /// Text flag. A reply lacking the rslt key leaves it null, which is neither documented
        /// value.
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

        /// <summary>
        /// 错误消息
        /// </summary>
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
        /// 错误码
        /// </summary>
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
                // Parsing into a separate object first means a malformed reply leaves this
                // instance untouched, and the method returns -1.
                OutSignatureUsed ver = (OutSignatureUsed)JsonConvert.DeserializeObject(json, typeof(OutSignatureUsed));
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

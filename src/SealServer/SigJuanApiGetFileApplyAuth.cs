/*
 * Defines the request and reply for fetching a seal authorization result. getfileApplyAuthIn
 * carries appid, time, hashdata and the application number as public fields, and round-trips
 * through JSON statically with a blank fallback on failure. getfileApplyAuthOut keeps rslt,
 * errorCode, errorMsg and authorizeResult as text. It fills itself through FromJsonString and
 * returns 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    /// <summary>
    /// 获取印章授权结果入参
    /// </summary>
    public class getfileApplyAuthIn : SignJuanParam
    {
        /// <summary>
        /// Public fields with no validation. A request built without applicationNumber serializes
        /// that key as JSON null.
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
        public static getfileApplyAuthIn FromJsonString(String json)
        {
            try
            {
                // A null argument or malformed text does not throw to the caller; it yields a
                // blank request with every field null.
                return (getfileApplyAuthIn)JsonConvert.DeserializeObject(json, typeof(getfileApplyAuthIn));
            }
            catch
            {
                return new getfileApplyAuthIn();
            }
        }
        #endregion
    }

    /// <summary>
    /// 获取印章授权结果返回
    /// </summary>
    public class getfileApplyAuthOut : IParamOutJson
    {
        private String Rslt;

        /// <summary>
        /// 失败(0)成功(1)
        /// 对用印授权处理成功则返回“成功”一次性用章授权将同时自动激活，在签印端显示为已授权。
        /// 此状态下可跳过调用激活接口。申请已自动激活。
        /// 对用印授权处理失败则返回“失败”识别具体的错误码及错误信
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
        /// 成功（0）,失败 （1,2）
        /// </summary>
        private String AuthorizeResult;

        /// <summary>
        /// Text rather than a number, and kept apart from rslt. A reply lacking the key leaves it
        /// null, which is none of the listed values.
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
                // Parsing fails before anything is copied, so on that path this instance keeps its
                // earlier values. Any exception from parsing or copying yields -1.
                getfileApplyAuthOut ver = (getfileApplyAuthOut)JsonConvert.DeserializeObject(json, typeof(getfileApplyAuthOut));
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

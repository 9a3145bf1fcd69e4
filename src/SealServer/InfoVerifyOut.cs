/*
 * Holds the reply to an information check as three strings: rslt, errorcode and errormsg.
 * FromJsonString fills an existing instance from reply JSON. It parses into a new object, passes
 * it with this to HxUtil.PropertiesCopy, and returns 0, or -1 if either step throws.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    public class InfoVerifyOut : IParamOutJson
    {
        /// <summary>
        /// An empty constructor, so every field starts null until FromJsonString or a setter
        /// assigns it.
        /// </summary>
        public InfoVerifyOut()
        {
        }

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

        /// <summary>
        /// The key here is errorcode in lower case. On reading, Json.NET falls back to a
        /// case-insensitive match, so a reply spelling it errorCode still lands here.
        /// </summary>
        private String Errorcode;
        public String errorcode
        {
            get
            {
                return this.Errorcode;
            }
            set
            {
                this.Errorcode = value;
            }
        }

        private String Errormsg;
        public String errormsg
        {
            get
            {
                return this.Errormsg;
            }
            set
            {
                this.Errormsg = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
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
                // Malformed text fails before any copy is made, so this instance keeps its earlier
                // values and the method returns -1.
                InfoVerifyOut ver = (InfoVerifyOut)JsonConvert.DeserializeObject(json, typeof(InfoVerifyOut));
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

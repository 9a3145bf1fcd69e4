/*
 * Defines the request and reply for verifying seal signatures. verifySesSignatureIn holds the
 * shared appid, time and hashdata plus a list of sesSignatureInfoDtosIn entries. Each entry pairs
 * a signature name with the signature object as a hex string. Serializing the request writes that
 * list as a JSON array of entries. verifySesSignatureOut holds signatureName, code and message for
 * one result and fills itself through FromJsonString, returning 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SealServer
{
    /// <summary>
    /// 请求字段
    /// </summary>
    public class sesSignatureInfoDtosIn
    {
        private String SignatureName;
        /// <summary>
        /// 对应SES_Header文件中signatureName属性,非必填，不填错误只能做pki验签
        /// </summary>
        public String signatureName
        {
            get
            {
                return this.SignatureName;
            }
            set
            {
                this.SignatureName = value;
            }
        }

        /// <summary>
        /// The hex text passes through unchanged. Nothing here checks its length or characters.
        /// </summary>
        private String SesSignatureHex;

        /// <summary>
        /// 证章对象的hex字符串
        /// </summary>
        public String sesSignatureHex
        {
            get
            {
                return this.SesSignatureHex;
            }
            set
            {
                this.SesSignatureHex = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // Lets one entry be serialized on its own. There is no matching FromJsonString, so
            // entries are read only as part of the request's list.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        #endregion
    }

    /// <summary>
    /// 印章验签传入
    /// </summary>
    public class verifySesSignatureIn
    {
        /// <summary>
        /// This type derives from no base class, so serialization writes only appid, time, hashdata
        /// and sesSignatureInfoDtos.
        /// </summary>
        private String Appid;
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

        /// <summary>
        /// Null unless assigned, in which case serializing writes sesSignatureInfoDtos as JSON null
        /// rather than an empty array.
        /// </summary>
        public List<sesSignatureInfoDtosIn> sesSignatureInfoDtos { get; set; }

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
        public static verifySesSignatureIn FromJsonString(String json)
        {
            try
            {
                // A blank request returned on failure has a null list, not an empty one.
                return (verifySesSignatureIn)JsonConvert.DeserializeObject(json, typeof(verifySesSignatureIn));
            }
            catch
            {
                return new verifySesSignatureIn();
            }
        }
        #endregion
    }

    /// <summary>
    /// 印章验签返回对象
    /// </summary>
    public class verifySesSignatureOut : IParamOutJson
    {
        /// <summary>
        /// One name, code and message per object. A reply whose top level is a JSON array cannot be
        /// read into this type, so FromJsonString returns -1.
        /// </summary>
        public String signatureName { get; set; }
        public String code { get; set; }
        public String message { get; set; }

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
                verifySesSignatureOut verifySesSignature = (verifySesSignatureOut)JsonConvert.DeserializeObject(json, typeof(verifySesSignatureOut));
                HxUtil.PropertiesCopy(this, verifySesSignature);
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

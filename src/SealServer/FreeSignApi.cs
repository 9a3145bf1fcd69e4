/*
 * Defines the request and reply shapes for two calls: querying a remaining free-signing count and
 * recording a free signing. The request types, GetUserStatusIn and UploadFreeSignIn, carry appid,
 * time and hashdata plus call-specific text, and ToJsonString turns them into JSON. The reply
 * types, GetUserStatus with its nested free_data and UploadFreeSign, are filled from JSON by
 * FromJsonString. That method parses into a fresh object, hands it with the current instance to
 * HxUtil.PropertiesCopy, and reports 0, or -1 if anything throws. None of these types sends
 * anything itself.
 */
using HxPdfSignLib;
using System;
using Newtonsoft.Json;

namespace SealServer
{
    /// <summary>
    /// 查询免费签次数返回数据
    /// </summary>
    public class free_data
    {
        /// <summary>
        /// The field and the property are both public, so serializing writes the same value twice,
        /// under free and under Free. On reading, either key ends up in this field.
        /// </summary>
        public string free;

        public string Free
        {
            get { return free; }
            set { free = value; }
        }
    }

    
    /// <summary>
    /// 查询免费签次数入参
    /// </summary>
    public class GetUserStatusIn : IParamInJson
    {
        #region 公共参数
        //拥章方调取签章服务所用的appid，由服务方提供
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

        //签署发起时间，精确到秒，格式为YYYYMMDDHHmmss。如：2019年1月1日20点10分10秒发起 则encodingTime=UrlEncode(20190101201010)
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

        //appid+time参数按照升序顺序拼接然后用MD5加密的得到。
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
        #endregion

        private String CnName;
        public String cnName
        {
            get
            {
                return this.CnName;
            }
            set
            {
                this.CnName = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // Emits appid, time, hashdata and cnName exactly as assigned. Nothing here computes
            // hashdata or time, so both have to be set before serializing.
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
                // Parses into a separate instance because an instance method cannot replace this.
                // HxUtil.PropertiesCopy is then called with this and the parsed copy.
                GetUserStatusIn ver = (GetUserStatusIn)JsonConvert.DeserializeObject(json, typeof(GetUserStatusIn));
                HxUtil.PropertiesCopy(this, ver);
                // A result of 0 only means that parsing and the copy call did not throw. It says
                // nothing about the values, which may still be null.
                return 0;
            }
            catch
            {
                // Every exception, a null json argument included, becomes -1. The exception object
                // is dropped, so the cause of a failure is not kept anywhere.
                return -1;
            }

        }
        #endregion


    }
    /// <summary>
    /// 查询免费签次数返回对象
    /// </summary>
    public class GetUserStatus : IParamOutJson
    {
        /// <summary>
        /// status, errorcode and errormsg are public fields mirrored by capitalized public
        /// properties. ToJsonString therefore emits each of the three twice, once per casing.
        /// </summary>
        public String status;
        public String errorcode;
        public String errormsg;
        /// <summary>
        /// Stays null unless the reply JSON has a data object, so check it before reading
        /// data.Free.
        /// </summary>
        public free_data data { get; set; }

        public String Status
        {
            get { return status; }
            set { status = value; }
        }

        public String Errorcode
        {
            get { return errorcode; }
            set { errorcode = value; }
        }

        public String Errormsg
        {
            get { return errormsg; }
            set { errormsg = value; }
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
                // The nested data value is parsed as free_data together with the outer fields. A
                // data value of the wrong shape fails the whole call with -1.
                GetUserStatus ver = (GetUserStatus)JsonConvert.DeserializeObject(json, typeof(GetUserStatus));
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
    /// 保存免费签记录入参
    /// </summary>
    public class UploadFreeSignIn : IParamInJson
    {
        #region 公共参数
        //拥章方调取签章服务所用的appid，由服务方提供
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

        //签署发起时间，精确到秒，格式为YYYYMMDDHHmmss。如：2019年1月1日20点10分10秒发起 则encodingTime=UrlEncode(20190101201010)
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

        //appid+time参数按照升序顺序拼接然后用MD5加密的得到。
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
        #endregion

        /// <summary>
        /// sealId, docName, macAddress and cnName are free text beyond the shared appid, time and
        /// hashdata. Nothing here checks them before serialization.
        /// </summary>
        private String SealId;
        public String sealId
        {
            get
            {
                return this.SealId;
            }
            set
            {
                this.SealId = value;
            }
        }

        private String DocName;
        public String docName
        {
            get
            {
                return this.DocName;
            }
            set
            {
                this.DocName = value;
            }
        }

        /// <summary>
        /// No MAC address format is imposed; whatever string is assigned, or null, is what gets
        /// serialized.
        /// </summary>
        private String MacAddress;
        public String macAddress
        {
            get
            {
                return this.MacAddress;
            }
            set
            {
                this.MacAddress = value;
            }
        }

        private String CnName;
        public String cnName
        {
            get
            {
                return this.CnName;
            }
            set
            {
                this.CnName = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // The keys are the lowercase property names appid, time, hashdata, sealId, docName,
            // macAddress and cnName. The capitalized backing fields are private and are omitted.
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
                UploadFreeSignIn ver = (UploadFreeSignIn)JsonConvert.DeserializeObject(json, typeof(UploadFreeSignIn));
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
    /// 保存免费签记录返回对象
    /// </summary>
    public class UploadFreeSign : IParamOutJson
    {
        public String status;
        public String errorcode;
        public String errormsg;
        /// <summary>
        /// Data is a public field with its own public property data, so serializing writes this
        /// value under both keys, as it does for status, errorcode and errormsg.
        /// </summary>
        public String Data;

        public String Status
        {
            get { return status; }
            set { status = value; }
        }

        public String Errorcode
        {
            get { return errorcode; }
            set { errorcode = value; }
        }

        public String Errormsg
        {
            get { return errormsg; }
            set { errormsg = value; }
        }

        public String data
        {
            get { return this.Data; }
            set { this.Data = value; }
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
                // data is read as a plain string. A reply whose data is a JSON object or array
                // cannot convert, so the call returns -1.
                UploadFreeSign ver = (UploadFreeSign)JsonConvert.DeserializeObject(json, typeof(UploadFreeSign));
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

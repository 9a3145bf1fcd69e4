/*
 * Defines the request and reply for resending an opening application. fileApplyAuthIn exposes
 * appid, time, hashdata, the certificate, file name, user name, seal ID and seal name as public
 * fields. It is serialized directly and parsed by a static FromJsonString that falls back to a
 * blank object. fileApplyAuthOut keeps the outcome, status, application number and a QR code as
 * text. It fills itself in place and returns 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    /// <summary>
    /// 重发开印申请入参
    /// </summary>
    public class fileApplyAuthIn : SignJuanParam
    {
        /// <summary>
        /// Public fields go out under exactly these names. No value is computed or checked before
        /// serialization.
        /// </summary>
        public String appid;

        public String time;

        public String hashdata;

        /// <summary>
        /// certBase64 is held as text. Nothing here verifies that it is Base64 or a certificate.
        /// </summary>
        public String certBase64;

        public String fileName;

        public String userName;

        //印章ID
        public String sealId;

        //印章名称即签章内容显示的名称
        public String sealName;

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // Field names are the JSON keys, and null fields are written as JSON null rather than
            // left out.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public static fileApplyAuthIn FromJsonString(String json)
        {
            try
            {
                // Static, so it returns a fresh request. Any exception gives a blank instance
                // rather than an error.
                return (fileApplyAuthIn)JsonConvert.DeserializeObject(json, typeof(fileApplyAuthIn));
            }
            catch
            {
                return new fileApplyAuthIn();
            }
        }
        #endregion
    }

    /// <summary>
    /// 重发开印申请返回
    /// </summary>
    public class fileApplyAuthOut : IParamOutJson
    {
        /// <summary>
        ///对用印授权处理成功则返回“成功”一次性用章授权将同时自动激活，在签印端显示为已授权。此状态下可跳过调用激活接口。对用印授权处理失败则返回“失败”识别具体的错误码及错误信息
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

        /// <summary>
        /// Named applicationNumber here, against applicationNum in CheckUseSealAuthorizeOut. The
        /// two spellings are distinct JSON keys.
        /// </summary>
        private String ApplicationNumber;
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

        private String EQrCode;
        /// <summary>
        /// The backing field is EQrCode and the key is eQrCode. On reading, Json.NET's
        /// case-insensitive fallback also maps a key spelled EQrCode here.
        /// </summary>
        public String eQrCode
        {
            get
            {
                return this.EQrCode;
            }
            set
            {
                this.EQrCode = value;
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
                // Malformed JSON fails before anything is copied, so this instance stays as it was
                // and the method returns -1.
                fileApplyAuthOut ver = (fileApplyAuthOut)JsonConvert.DeserializeObject(json, typeof(fileApplyAuthOut));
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

/*
 * Defines the request and reply for recording a signing as evidence. GetSigned2Evidence derives
 * from SignJuanParam. It carries the shared appid, time and hashdata plus the signer's
 * certificate, the file's original hash and name, the signer's name and ID number, the seal ID,
 * the seal data, the signed PDF, and two fields tied to image files. OutSigned2Evidence returns
 * the outcome and a sign ID. The request's FromJsonString is an instance method that returns a new
 * object rather than filling the one it is called on. The reply's FromJsonString fills this
 * instance and returns 0 or -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    public class GetSigned2Evidence : SignJuanParam
    {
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

        /// <summary>
        /// 数据上传的时间戳
        /// </summary>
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
        /// 证书数字证书base64 编码
        /// </summary>
        private String UserCert;
        /// <summary>
        /// The certificate is passed as text; this type does no Base64 decoding or certificate
        /// parsing.
        /// </summary>
        public String userCert
        {
            get
            {
                return this.UserCert;
            }
            set
            {
                this.UserCert = value;
            }
        }

        /// <summary>
        /// 文件原始哈希值
        /// </summary>
        private String FileHash;
        /// <summary>
        /// fileHash, fileName and signedContent are independent strings. Nothing here ties the hash
        /// to the content.
        /// </summary>
        public String fileHash
        {
            get
            {
                return this.FileHash;
            }
            set
            {
                this.FileHash = value;
            }
        }

        /// <summary>
        /// 文件名称前端确定
        /// </summary>
        private String FileName;
        public String fileName
        {
            get
            {
                return this.FileName;
            }
            set
            {
                this.FileName = value;
            }
        }


        /// <summary>
        /// 签署人姓名
        /// </summary>
        private String SignerName;
        public String signerName
        {
            get
            {
                return this.SignerName;
            }
            set
            {
                this.SignerName = value;
            }
        }

        /// <summary>
        /// 签署人证件号码
        /// </summary>
        private String Cardno;
        /// <summary>
        /// cardno holds an ID number as plain text and is serialized with the rest.
        /// </summary>
        public String cardno
        {
            get
            {
                return this.Cardno;
            }
            set
            {
                this.Cardno = value;
            }
        }

        /// <summary>
        /// 签署印章id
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


        /// <summary>
        /// 签署印章数据
        /// </summary>
        private String Signature;
        /// <summary>
        /// signature and sealId are separate strings. Nothing here checks which seal the data
        /// belongs to.
        /// </summary>
        public String signature
        {
            get
            {
                return this.Signature;
            }
            set
            {
                this.Signature = value;
            }
        }

        /// <summary>
        /// 签署的PDF
        /// </summary>
        private String SignedContent;
        /// <summary>
        /// The whole signed content travels as one string inside the JSON. ToJsonString therefore
        /// builds text at least as large as that content, and nothing here encodes or checks it.
        /// </summary>
        public String signedContent
        {
            get
            {
                return this.SignedContent;
            }
            set
            {
                this.SignedContent = value;
            }
        }
        /// <summary>
        /// 用户ID（当签署图片类文件时必填）
        /// </summary>
        private String UserId;
        public String userId
        {
            get
            {
                // userId and signTime are ordinary optional strings. The documented need for them
                // when signing image files is not enforced here.
                return this.UserId;
            }
            set
            {
                this.UserId = value;
            }
        }
        /// <summary>
        /// 签署时间（当签署图片类文件时必填）
        /// </summary>
        private String SignTime;
        public String signTime
        {
            get
            {
                return this.SignTime;
            }
            set
            {
                this.SignTime = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // Writes every public property, nulls included, so optional fields left unset still
            // appear as JSON null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public GetSigned2Evidence FromJsonString(String json)
        {
            // This instance method never touches this. It parses into and returns a separate
            // object, so calling it on an existing request leaves that request unchanged.
            try
            {
                return (GetSigned2Evidence)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetSigned2Evidence));
            }
            catch
            {
                // On any exception, a null argument included, a blank request is returned.
                return new GetSigned2Evidence();
            }
        }

        #endregion
    }

    /// <summary>
    /// 签署存证返回
    /// </summary>
    public class OutSigned2Evidence : IParamOutJson
    {
        /// <summary>
        /// 成功（0），失败（1）
        /// </summary>
        private String Rslt;

        /// <summary>
        /// Text from the reply's rslt key; it stays null when the reply omits it.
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
        /// 消息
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

        private String SignId;
        /// <summary>
        /// Filled from the reply's signId key as text, and null when that key is absent.
        /// </summary>
        public String signId
        {
            get
            {
                return this.SignId;
            }
            set
            {
                this.SignId = value;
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
                // Only a throw yields -1. A reply that parses but lacks every key still returns 0,
                // with all fields null.
                OutSigned2Evidence ver = (OutSigned2Evidence)JsonConvert.DeserializeObject(json, typeof(OutSigned2Evidence));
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

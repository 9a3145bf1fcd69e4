/*
 * Gathers the inputs for an information check: the shared appid, time and hashdata, plus secret,
 * uuid, a certificate, signed data and a certificate serial number, all as strings. The class
 * derives from SignJuanParam. It serializes its lowercase properties with ToJsonString and
 * rebuilds an instance with a static FromJsonString that yields a blank object when parsing
 * throws.
 */
using Newtonsoft.Json;
using System;

namespace SealServer
{
    public class InfoVerifyIn : SignJuanParam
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
        /// secret is a public property, so it is serialized like the rest. The JSON text from
        /// ToJsonString contains its value as assigned.
        /// </summary>
        private String Secret;
        public String secret
        {
            get
            {
                return this.Secret;
            }
            set
            {
                this.Secret = value;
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

        private String Uuid;
        public String uuid
        {
            get
            {
                return this.Uuid;
            }
            set
            {
                this.Uuid = value;
            }
        }


        private String Cert;
        public String cert
        {
            get
            {
                return this.Cert;
            }
            set
            {
                this.Cert = value;
            }
        }

        /// <summary>
        /// cert, signdata and certSN are carried as opaque text. Nothing here decodes them or
        /// checks that they agree with one another.
        /// </summary>
        private String Signdata;
        public String signdata
        {
            get
            {
                return this.Signdata;
            }
            set
            {
                this.Signdata = value;
            }
        }

        private String CertSN;
        public String certSN
        {
            get
            {
                return this.CertSN;
            }
            set
            {
                this.CertSN = value;
            }
        }
        
        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // The keys are the lowercase property names. The private capitalized fields do not
            // appear in the output.
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public static InfoVerifyIn FromJsonString(String json)
        {
            try
            {
                // Any exception, a null argument included, is caught and turned into a blank
                // InfoVerifyIn.
                return (InfoVerifyIn)JsonConvert.DeserializeObject(json, typeof(InfoVerifyIn));
            }
            catch
            {
                return new InfoVerifyIn();
            }
        }
        #endregion
    }
}

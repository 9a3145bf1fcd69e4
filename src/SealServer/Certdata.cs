/*
 * Holds certificate fields as plain strings and converts them to and from JSON with Json.NET. Each
 * value sits in a private capitalized field behind a lowercase public property. Json.NET writes
 * only public members by default, so the property names are the JSON keys. ToJsonString and the
 * static FromJsonString are the class's only behaviour, and no value is checked or parsed.
 */
namespace SealServer
{
    using Newtonsoft.Json;
    using System;

    public class Certdata
    {
        /// <summary>
        /// Json.NET skips these backing fields because they are private. Renaming a field changes
        /// nothing in the JSON, while renaming its property changes the key.
        /// </summary>
        private string GivenName;
        private string CommonName;
        private string SerialNumber;
        private string IssuerCn;
        private string StartDate;
        private string FinalDate;
        private string Uniscid;
        private string Zch;
        private string Corpid;
        private string Ou;

        public string givenName
        {
            get
            {
                return this.GivenName;
            }
            set
            {
                this.GivenName = value;
            }
        }

        public string commonName
        {
            get
            {
                return this.CommonName;
            }
            set
            {
                this.CommonName = value;
            }
        }

        public string serialNumber
        {
            get
            {
                return this.SerialNumber;
            }
            set
            {
                this.SerialNumber = value;
            }
        }

        public string issuerCn
        {
            get
            {
                return this.IssuerCn;
            }
            set
            {
                this.IssuerCn = value;
            }
        }

        /// <summary>
        /// Dates stay as text with no parsing, so whatever format the JSON carries passes through
        /// unchanged in both directions.
        /// </summary>
        public string startDate
        {
            get
            {
                return this.StartDate;
            }
            set
            {
                this.StartDate = value;
            }
        }

        public string finalDate
        {
            get
            {
                return this.FinalDate;
            }
            set
            {
                this.FinalDate = value;
            }
        }

        public string uniscid
        {
            get
            {
                return this.Uniscid;
            }
            set
            {
                this.Uniscid = value;
            }
        }
        public string zch
        {
            get
            {
                return this.Zch;
            }
            set
            {
                this.Zch = value;
            }
        }
        public string corpid
        {
            get
            {
                return this.Corpid;
            }
            set
            {
                this.Corpid = value;
            }
        }
        public string ou
        {
            get
            {
                return this.Ou;
            }
            set
            {
                this.Ou = value;
            }
        }
        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            // Writes every public property, and unset ones appear as JSON null under keys such as
            // givenName and serialNumber rather than being left out.
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public static Certdata FromJsonString(String json)
        {
            // Any exception, from malformed text or a null argument, is swallowed and replaced by
            // a blank instance with every field null. A caller therefore cannot tell a failed
            // parse from JSON that had none of the keys. Input that parses to JSON null makes the
            // cast yield null instead.
            try
            {
                return (Certdata)JsonConvert.DeserializeObject(json, typeof(Certdata));
            }
            catch
            {
                return new Certdata();
            }
        }
        #endregion
    }
}

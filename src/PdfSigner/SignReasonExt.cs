/*
 * Holds a signing reason together with property info, a Base64 seal image and a Smtsa value, and
 * converts to and from JSON through Json.NET.
 */
using Newtonsoft.Json;

namespace PdfSigner
{
    public class SignReasonExt
    {
        private string reason = null;
        private string propertyInfo = null;
        private string eSealBase64 = null;
        private string smtsa = null;
        
        public string Reason
        {
            get { return reason; }
            set { reason = value; }
        }

        public string PropertyInfo
        {
            get { return propertyInfo; }
            set { propertyInfo = value; }
        }

        public string ESealBase64
        {
            get { return eSealBase64; }
            set { eSealBase64 = value; }
        }

        public string Smtsa
        {
            get { return smtsa; }
            set { smtsa = value; }
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Any exception while parsing yields a new instance whose four values are all null, so
        /// callers get an object rather than an exception.
        /// </summary>
        public static SignReasonExt FromJsonString( string json )
        {
            try
            {
                return (SignReasonExt)JsonConvert.DeserializeObject(json, typeof(SignReasonExt));
            }
            catch
            {
                return new SignReasonExt();
            }
        }
    }
}

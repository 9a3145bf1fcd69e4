/*
 * Record of one seal applied to a PDF, covering the file hash, seal, user and sign identifiers and
 * the seal image, packed for storage as Base64 of its JSON form. ToString produces the JSON
 * through Json.NET, ToBase64String turns that text into bytes with Encoding.Default before Base64,
 * and FromBase64String reverses both steps with the same encoding. A round trip therefore depends
 * on both sides using the same Encoding.Default.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace PdfSigner
{
    public class PdfFileSealStorage
    {
        #region Private variables
        private string m_strFileSHA1 = null;
        private string m_strSealId = null;
        private string m_strSealName = null;
        private string m_strUserMac = null;
        private string m_strSignId = null;
        private string m_strSignIdForQRCode = null;
        private string m_strSignIdForQFSeal = null;
        private string m_strSealImgB64 = null;
        /// <summary>
        /// Starts as 0, which is neither LOCAL (1) nor REMOTE (2), until set.
        /// </summary>
        private MainForm.SealType m_enSealType;
        /// <summary>
        /// A new instance is a plain SEAL signing, and m_bIsSealProtected below starts true;
        /// deserialized JSON overrides both when it carries those keys.
        /// </summary>
        private MainForm.SealSignType m_enSealSignType = MainForm.SealSignType.SEAL;
        private string m_strSignUserName = null;
        private bool m_bIsSealProtected = true;
        #endregion
        #region Properties of Seal Info
        public string FileSHA1
        {
            get
            {
                return m_strFileSHA1;
            }
            set
            {
                m_strFileSHA1 = value;
            }
        }
        public string SealId
        {
            get
            {
                return m_strSealId;
            }
            set
            {
                m_strSealId = value;
            }
        }
        public string SealName
        {
            get
            {
                return m_strSealName;
            }
            set
            {
                m_strSealName = value;
            }
        }
        public string UserMac
        {
            get
            {
                return m_strUserMac;
            }
            set
            {
                m_strUserMac = value;
            }
        }
        public string SignId
        {
            get
            {
                return m_strSignId;
            }
            set
            {
                m_strSignId = value;
            }
        }

        public string SignIdForQRCode
        {
            get
            {
                return m_strSignIdForQRCode;
            }
            set
            {
                m_strSignIdForQRCode = value;
            }
        }

        public string SignIdForQFSeal
        {
            get
            {
                return m_strSignIdForQFSeal;
            }
            set
            {
                m_strSignIdForQFSeal = value;
            }
        }

        public string SealImgB64
        {
            get
            {
                return m_strSealImgB64;
            }
            set
            {
                m_strSealImgB64 = value;
            }
        }

        public MainForm.SealType SealType
        {
            get
            {
                return m_enSealType;
            }
            set
            {
                m_enSealType = value;
            }
        }

        public MainForm.SealSignType SealSignType
        {
            get
            {
                return m_enSealSignType;
            }
            set
            {
                m_enSealSignType = value;
            }
        }

        public string SignUserName
        {
            get
            {
                return m_strSignUserName;
            }
            set
            {
                m_strSignUserName = value;
            }
        }

        public bool IsSealProtected
        {
            get
            {
                return m_bIsSealProtected;
            }
            set
            {
                m_bIsSealProtected = value;
            }
        }

        #endregion
        #region Base64 Functions
        /// <summary>
        /// Overridden so any string formatting of the object yields its JSON, with one key per
        /// public property such as FileSHA1 and SealType; enums are written as their numbers under
        /// Json.NET's default settings.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The chain is JSON text, then bytes from Encoding.Default, then Base64; characters the
        /// default encoding cannot represent are replaced before the Base64 step.
        /// </summary>
        public string ToBase64String()
        {
            return Convert.ToBase64String(Encoding.Default.GetBytes(ToString()));
        }

        public static PdfFileSealStorage FromBase64String(string p_strB64String)
        {
            // Base64 decoding sits outside the try, so malformed Base64 throws a FormatException
            // to the caller, while a JSON parse failure yields a fresh instance with default
            // values instead.
            string t_strJsonInfo = Encoding.Default.GetString(Convert.FromBase64String(p_strB64String));
            try
            {
                return (PdfFileSealStorage)JsonConvert.DeserializeObject(t_strJsonInfo, typeof(PdfFileSealStorage));
            }
            catch
            {
                return new PdfFileSealStorage();
            }
        }
        #endregion
    }
}

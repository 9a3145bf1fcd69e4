using System;
using System.IO;
using System.Net;
using System.Text;

namespace SealServer
{
    /// <summary>
    /// Client of one seal web server. Every path is appended to the base address as it is, so the
    /// base holds the scheme and no trailing slash (e.g. http://127.0.0.1:8080).
    /// Return values of the calls: 0 = the server answered and the reply was read; -1 = no answer
    /// (connection refused, timeout, HTTP error status); -2 = the reply could not be read; any
    /// other value is what the reply class returned (e.g. -1 for a failed server signature).
    /// </summary>
    public class CSealService
    {
        private string _SealServerAddr;

        public CSealService(string url)
        {
            _SealServerAddr = url;
        }

        /// <summary>
        /// 服务器基地址
        /// </summary>
        public string SealServerAddr
        {
            get { return _SealServerAddr; }
        }

        public override string ToString()
        {
            return _SealServerAddr;
        }

        /// <summary>
        /// Sends paramIn.ToParamInStream() to base + url and hands the reply to
        /// paramOut.ParseParamOutStream. An empty body (e.g. GetSealInfoParamIn, whose request
        /// is all in the path) is sent as GET; any other body as a form POST. The reply is read in
        /// full first, so the stream given to ParseParamOutStream stays readable afterwards.
        /// </summary>
        public int ServiceCall(string url, IParamIn paramIn, IParamOut paramOut)
        {
            string strBody = paramIn.ToParamInStream();
            MemoryStream ms;
            if (string.IsNullOrEmpty(strBody))
                ms = Send(url, "GET", null, null);
            else
                ms = Send(url, "POST", "application/x-www-form-urlencoded; charset=UTF-8", strBody);
            if (ms == null)
                return -1;
            try
            {
                return paramOut.ParseParamOutStream(ms);
            }
            catch
            {
                return -2;
            }
        }

        /// <summary>
        /// POSTs the JSON of paramIn and reads the reply into paramOut.
        /// </summary>
        public int ServiceCallByJson(string url, IParamInJson paramIn, IParamOutJson paramOut)
        {
            return CallJson(url, paramIn.ToJsonString(), paramOut);
        }

        /// <summary>
        /// POSTs the JSON of paramIn and reads the reply into paramOut.
        /// </summary>
        public int ServiceCallByJson(string url, SignJuanParam paramIn, IParamOutJson paramOut)
        {
            return CallJson(url, paramIn.ToJsonString(), paramOut);
        }

        /// <summary>
        /// The judgment call (/api/signjudgment, /api/signrevoked): POSTs the JSON of paramIn and
        /// replaces paramOut with the reply. Returns 0 only when the server answered
        /// success "true"; 1 when it answered otherwise (refused or cancelled, see msg).
        /// </summary>
        public int ServiceCallByJson(string url, SignJuanParam paramIn, ref GetSignjudgmentOut paramOut)
        {
            string strReply = ReadText(Send(url, "POST", "application/json; charset=UTF-8", paramIn.ToJsonString()));
            if (strReply == null)
                return -1;
            paramOut = paramIn.FromJsonString(strReply);
            if (paramOut == null)
            {
                paramOut = new GetSignjudgmentOut();
                return -2;
            }
            if (!string.Equals(paramOut.success, "true", StringComparison.OrdinalIgnoreCase))
                return 1;
            return 0;
        }

        /// <summary>
        /// retmsg of a reply is the Base64 of its UTF-8 text. A message that is not Base64 (a
        /// plain text message, as the server sends with some codes) is returned as it is.
        /// </summary>
        public static string DecodeRetMsg(string retMsg)
        {
            if (string.IsNullOrEmpty(retMsg))
                return retMsg;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(retMsg.Trim()));
            }
            catch (FormatException)
            {
                return retMsg;
            }
        }

        /// <summary>
        /// Polls url every 5 seconds on a background thread, as waitAuthorize does, until the
        /// opening of the seal is approved (the signing then resumes through
        /// MainForm.openResultSuccess) or refused.
        /// </summary>
        public void CreateT(SignJuanParam paramIn, getOpenResultOut paramOut, string url)
        {
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    if (ServiceCallByJson(url, paramIn, paramOut) == 0)
                    {
                        if (paramOut.rslt == "success" && paramOut.openResult == "1")
                        {
                            PdfSigner.MainForm.openResultSuccess(paramOut.openResult);
                            break;
                        }
                        if (paramOut.openResult == "2")
                        {
                            System.Windows.Forms.MessageBox.Show("开印申请被拒绝，请重新申请", "提示");
                            break;
                        }
                    }
                    System.Threading.Thread.Sleep(5000);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private int CallJson(string url, string json, IParamOutJson paramOut)
        {
            string strReply = ReadText(Send(url, "POST", "application/json; charset=UTF-8", json));
            if (strReply == null)
                return -1;
            return paramOut.FromJsonString(strReply);
        }

        private static string ReadText(MemoryStream ms)
        {
            if (ms == null)
                return null;
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// One HTTP exchange with base + url. Returns the whole reply body, or null when the
        /// server could not be reached or answered with an error status.
        /// </summary>
        private MemoryStream Send(string url, string method, string contentType, string body)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_SealServerAddr + url);
                request.Method = method;
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    request.ContentType = contentType;
                    request.ContentLength = bytes.Length;
                    using (Stream writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(bytes, 0, bytes.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream readStream = response.GetResponseStream())
                {
                    MemoryStream ms = new MemoryStream();
                    readStream.CopyTo(ms);
                    ms.Position = 0;
                    return ms;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

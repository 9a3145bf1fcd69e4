/*
 * Exercises the CSealService client against an HttpListener on a free loopback port, checking both
 * what each call puts on the wire and how the reply lands in the output object. Each test calls
 * Answer before calling the client, so a background thread is already blocked waiting for exactly
 * one request. That thread stores the request's method, raw URL, content type and body in the
 * shared fields and then writes a fixed reply. The test joins the thread before asserting, so
 * those fields are complete when read. Form splits a captured urlencoded body so that values can
 * be compared after decoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SealServer;
using Xunit;

namespace PdfSigner.Tests
{
    public class SealServiceTests : IDisposable
    {
        // What the listener received: method, path with query, content type, body
        private string _method, _path, _contentType, _body;
        /// <summary>
        /// One listener per test instance: xUnit builds a new instance for each test, so the
        /// constructor starts a listener and Dispose closes it around every test.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Root URL with no trailing slash; every path handed to the service starts with '/', so
        /// _base + path is the full address.
        /// </summary>
        private readonly string _base;

        public SealServiceTests()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once so that
            // HttpListener can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _base = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end in '/'; this one matches every path under the root,
            // including the seal-rest.do path that carries its own query string.
            _listener.Prefixes.Add(_base + "/");
            _listener.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>Answers the next request with the given status and body.</summary>
        private Thread Answer(int status, string reply, string contentType)
        {
            Thread t = new Thread(() =>
            {
                // Blocks until one request arrives; the thread handles that single exchange and
                // ends, so a test that needs a second reply calls Answer again.
                HttpListenerContext ctx = _listener.GetContext();
                _method = ctx.Request.HttpMethod;
                // RawUrl keeps the query undecoded, so a path such as
                // seal-rest.do?/S1/getThumbnailById is compared exactly as the client sent it.
                _path = ctx.Request.RawUrl;
                _contentType = ctx.Request.ContentType;
                // The whole body is read before the reply is written, so _body holds the full
                // request by the time the client receives its answer.
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    _body = sr.ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                // Setting the length before writing sends a plain Content-Length reply instead of
                // a chunked one.
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            });
            // A background thread cannot keep the test process alive if no request ever comes;
            // closing the listener in Dispose also ends its blocked GetContext.
            t.IsBackground = true;
            t.Start();
            return t;
        }

        /// <summary>
        /// Decodes an application/x-www-form-urlencoded body into a map; a later duplicate key
        /// overwrites the earlier one.
        /// </summary>
        private static Dictionary<string, string> Form(string body)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                // Only kv[1] is kept, so a value is read correctly only when its '=' characters
                // were percent-encoded, for example "%3D".
                string[] kv = pair.Split('=');
                // '+' becomes a space before percent-decoding, as form encoding requires:
                // "cA%2B%2Fw%3D%3D" decodes back to "cA+/w==", while a bare '+' left by the client
                // would turn into a space and fail the comparison.
                d[kv[0]] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
            }
            return d;
        }

        [Fact]
        public void SealListIsPostedAsFormAndReadFromXml()
        {
            string cert = "#0#dXNlcg==#cA+/w==#";
            // The reply holds a return code, a show flag, one user element and a seallist with one
            // seal; the asserts below check that nested elements reach the matching output fields.
            Thread t = Answer(200,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><retcode>0</retcode><retmsg></retmsg><show>1</show>" +
                "<user><userId>7</userId><userName>张三</userName><updateTime>20240101</updateTime></user>" +
                "<seallist><seal><id>S1</id><name>公章</name><isDefault>1</isDefault><isRemote>0</isRemote>" +
                "<width>120</width><height>120</height></seal></seallist></root>", "text/xml; charset=UTF-8");

            GetUserSealParamIn paramIn = new GetUserSealParamIn();
            paramIn.m_strUserCert = cert;
            GetUserSealParamOut paramOut = new GetUserSealParamOut();
            // A return of 0 means the exchange and the parse succeeded; the business code is
            // checked separately through m_strRetCode.
            int ret = new CSealService(_base).ServiceCall("/tseal/external/getCertuserSealAction.do", paramIn, paramOut);
            // The fields are written on the answering thread, so the join must come before any
            // assertion reads them.
            t.Join(5000);

            Assert.Equal(0, ret);
            Assert.Equal("POST", _method);
            Assert.Equal("/tseal/external/getCertuserSealAction.do", _path);
            Assert.StartsWith("application/x-www-form-urlencoded", _contentType);
            Assert.Equal(cert, Form(_body)["userCert"]);
            Assert.Equal("0", paramOut.m_strRetCode);
            Assert.Equal("张三", paramOut.m_strUserName);
            // Assert.Single fails on zero or several entries and returns the element as object,
            // hence the cast.
            GetUserSealParamOut.SealInfo si = (GetUserSealParamOut.SealInfo)Assert.Single(paramOut.m_alSealInfo);
            Assert.Equal("S1", si.m_strId);
            Assert.Equal("0", si.m_strIsRemote);
            Assert.Equal("1", paramOut.m_strSealShowFlag);
        }

        [Fact]
        public void SealImageIsFetchedWithGetOnThePath()
        {
            // No XML declaration and a bare text/xml content type, so parsing must not depend on
            // either.
            Thread t = Answer(200, "<root><retcode>0</retcode><imgB64>iVBORw0K</imgB64></root>", "text/xml");

            GetSealInfoParamOut paramOut = new GetSealInfoParamOut();
            // Same entry point as the form call, but the assertions below require the request to
            // arrive as GET with the query kept intact.
            int ret = new CSealService(_base).ServiceCall("/tseal/external/seal-rest.do?/S1/getThumbnailById",
                new GetSealInfoParamIn(), paramOut);
            t.Join(5000);

            Assert.Equal(0, ret);
            Assert.Equal("GET", _method);
            Assert.Equal("/tseal/external/seal-rest.do?/S1/getThumbnailById", _path);
            Assert.Equal("iVBORw0K", paramOut.m_strImgB64);
        }

        [Fact]
        public void AuthorizeResultIsPostedAsJson()
        {
            // JSON reply whose field names match the output type's members, rslt and
            // authorizeResult among them.
            Thread t = Answer(200, "{\"rslt\":\"success\",\"errorCode\":\"\",\"errorMsg\":\"\",\"authorizeResult\":\"1\"}",
                "application/json");

            getFileAuthResult paramIn = new getFileAuthResult();
            paramIn.appid = "your-app-id";
            paramIn.time = "20240101120000";
            paramIn.hashdata = "0123456789abcdef0123456789abcdef";
            paramIn.applicationNumber = "A-1";
            getFileAuthResultOut paramOut = new getFileAuthResultOut();
            int ret = new CSealService(_base).ServiceCallByJson("/api/getFileAuthorizeResult", paramIn, paramOut);
            t.Join(5000);

            Assert.Equal(0, ret);
            Assert.Equal("POST", _method);
            Assert.Equal("/api/getFileAuthorizeResult", _path);
            Assert.StartsWith("application/json", _contentType);
            // The body is parsed rather than compared as text, so key order and whitespace do not
            // matter.
            JObject sent = JObject.Parse(_body);
            Assert.Equal("your-app-id", (string)sent["appid"]);
            Assert.Equal("20240101120000", (string)sent["time"]);
            Assert.Equal("0123456789abcdef0123456789abcdef", (string)sent["hashdata"]);
            Assert.Equal("A-1", (string)sent["applicationNumber"]);
            Assert.Equal("success", paramOut.rslt);
            Assert.Equal("1", paramOut.authorizeResult);
        }

        [Fact]
        public void RefusedJudgmentIsNotZero()
        {
            // SaveCurFile saves only when the judgment call returns 0
            Thread t = Answer(200, "{\"success\":false,\"msg\":\"cancel\",\"logId\":\"L1\"}", "application/json");

            // HTTP status is 200 but success is false, so the non-zero return must come from the
            // body; msg is still copied into the output.
            GetSignjudgmentIn paramIn = new GetSignjudgmentIn();
            paramIn.sealId = "S1;S2";
            paramIn.docName = "a.pdf";
            paramIn.macAddress = "00-11-22-33-44-55";
            GetSignjudgmentOut paramOut = new GetSignjudgmentOut();
            // This overload takes the output by ref.
            int ret = new CSealService(_base).ServiceCallByJson("/api/signjudgment", paramIn, ref paramOut);
            t.Join(5000);

            Assert.NotEqual(0, ret);
            Assert.Equal("/api/signjudgment", _path);
            Assert.Equal("S1;S2", (string)JObject.Parse(_body)["sealId"]);
            Assert.Equal("cancel", paramOut.msg);
        }

        [Fact]
        public void VerifyResultIsReadFromItsJson()
        {
            // No HTTP here: FromJsonString returns 0 on a successful parse, and ToJsonString must
            // give back the same fields.
            verifySesSignatureOut result = new verifySesSignatureOut();
            Assert.Equal(0, result.FromJsonString("{\"signatureName\":\"Seal1\",\"code\":\"00000\",\"message\":\"ok\"}"));
            JObject back = JObject.Parse(result.ToJsonString());
            Assert.Equal("00000", (string)back["code"]);
            Assert.Equal("Seal1", (string)back["signatureName"]);
        }

        [Fact]
        public void ServerErrorAndBusinessErrorAndNoServer()
        {
            // One service instance is reused for all three exchanges, so a failed call must not
            // spoil the next one.
            CSealService service = new CSealService(_base);

            // HTTP error status: communication failure
            Thread t = Answer(500, "<html>error</html>", "text/html");
            // On a 500 status the call is non-zero and the output stays untouched, so m_strRetCode
            // is still null.
            LocalSignedForPdfParamOut failed = new LocalSignedForPdfParamOut();
            Assert.NotEqual(0, service.ServiceCall("/tseal/external/localSignedForPdfAction.do",
                new LocalSignedForPdfParamIn(), failed));
            t.Join(5000);
            Assert.Null(failed.m_strRetCode);

            // answered, but with a business error and its Base64 message
            t = Answer(200, "<root><retcode>3</retcode><retmsg>" +
                Convert.ToBase64String(Encoding.UTF8.GetBytes("没有打印权限")) + "</retmsg></root>", "text/xml");
            AuthSealPrintParamIn authIn = new AuthSealPrintParamIn();
            authIn.m_strDochash = "q+/=";
            authIn.m_strOaun = "dXNlcg==";
            AuthSealPrintParamOut authOut = new AuthSealPrintParamOut();
            // A business error still returns 0 because the exchange succeeded; the error is
            // carried by retcode "3" and a retmsg holding Base64 of UTF-8 text, which DecodeRetMsg
            // reverses.
            Assert.Equal(0, service.ServiceCall("/tseal/external/authSealPrint.do", authIn, authOut));
            t.Join(5000);
            Assert.Equal("q+/=", Form(_body)["dochash"]);
            Assert.Equal("3", authOut.m_strRetCode);
            Assert.Equal("没有打印权限", CSealService.DecodeRetMsg(authOut.m_strRetMsg));

            // nobody listening
            _listener.Close();
            // With the listener closed, the connection fails, and both the JSON route and the form
            // route must return non-zero instead of throwing.
            getFileAuthResultOut jsonOut = new getFileAuthResultOut();
            Assert.NotEqual(0, service.ServiceCallByJson("/api/getFileAuthorizeResult", new getFileAuthResult(), jsonOut));
            Assert.NotEqual(0, service.ServiceCall("/tseal/external/getQRCodeImg.do",
                new DownloadQRCodeParamIn(), new DownloadQRCodeParamOut()));
        }
    }
}

// Stand-in for the seal web servers: the HTTP listener on 127.0.0.1 and the path table.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SealWebServer
{
    public class Req
    {
        public string Method;
        public string Path;
        public string Query;          // raw query with its '?', e.g. "?/S001/getThumbnailById"
        public byte[] Body;
        public NameValueCollection Headers;
        NameValueCollection _form;

        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        /// <summary>Form fields of an application/x-www-form-urlencoded body (names compared without case).</summary>
        public string F(string name)
        {
            if (_form == null) _form = HttpUtility.ParseQueryString(Text, Encoding.UTF8);
            return _form[name];
        }

        /// <summary>The body as a JSON object, or null when it is not one.</summary>
        public JObject Json()
        {
            try { return JsonConvert.DeserializeObject(Text.TrimEnd('\0')) as JObject; }
            catch (JsonException) { return null; }
        }
    }

    public class Reply
    {
        public int Status = 200;
        public string ContentType;
        public byte[] Body;
        public string Note;           // one line for the log

        public static Reply Json(object o, string note)
        {
            return new Reply { ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)), Note = note };
        }
        public static Reply Xml(string xml, string note)
        {
            return new Reply { ContentType = "text/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(xml), Note = note };
        }
        public static Reply Text(int status, string text)
        {
            return new Reply { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text), Note = text };
        }
    }

    public class Server
    {
        readonly HttpListener _l = new HttpListener();
        readonly Dictionary<string, Func<Req, Reply>> _paths = new Dictionary<string, Func<Req, Reply>>(StringComparer.OrdinalIgnoreCase);
        public readonly Store Store;

        public Server(Store store, int port)
        {
            Store = store;
            _l.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Map(string path, Func<Req, Reply> h) { _paths[path] = h; }
        public IEnumerable<string> Paths { get { return _paths.Keys; } }

        public void Run()
        {
            _l.Start();
            while (true)
            {
                HttpListenerContext c = _l.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }

        void Serve(HttpListenerContext c)
        {
            Reply r;
            Req q = new Req();
            try
            {
                q.Method = c.Request.HttpMethod;
                // "//createTimeStamp" and a trailing slash name the same path
                string p = c.Request.Url.AbsolutePath;
                while (p.Contains("//")) p = p.Replace("//", "/");
                if (p.Length > 1) p = p.TrimEnd('/');
                q.Path = p;
                q.Query = c.Request.Url.Query;
                q.Headers = c.Request.Headers;
                using (MemoryStream ms = new MemoryStream())
                {
                    c.Request.InputStream.CopyTo(ms);
                    q.Body = ms.ToArray();
                }
                Func<Req, Reply> h;
                r = _paths.TryGetValue(q.Path, out h) ? h(q) : Reply.Text(404, "no such path: " + q.Path);
            }
            catch (Exception e)
            {
                r = Reply.Text(500, e.GetType().Name + ": " + e.Message);
                Console.Error.WriteLine(e);
            }
            try
            {
                c.Response.StatusCode = r.Status;
                c.Response.ContentType = r.ContentType;
                c.Response.ContentLength64 = r.Body.Length;
                c.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
                c.Response.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("reply failed: " + e.Message);
            }
            Console.WriteLine("{0} {1} {2}{3} -> {4} {5}", DateTime.Now.ToString("HH:mm:ss"), q.Method, q.Path, q.Query, r.Status, r.Note);
        }
    }
}

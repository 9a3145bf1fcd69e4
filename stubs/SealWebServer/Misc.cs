// Stand-in for the seal web servers: the RFC 3161 time-stamp server, the SSO login, and the admin paths
// of the stand-in itself (approve or reject a pending authorisation, list what is pending).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace SealWebServer
{
    public class Misc
    {
        readonly Store _st;
        readonly AuthApi _auth;
        public Misc(Store st, AuthApi auth) { _st = st; _auth = auth; }

        public void MapAll(Server s)
        {
            s.Map("/tsa", TimeStamp);
            s.Map("/createTimeStamp", TimeStamp);
            s.Map("/sso/oauth2.0/doAuthentication", SsoLogin);
            s.Map("/admin/approve", q => Decide(q, "1"));
            s.Map("/admin/reject", q => Decide(q, "2"));
            s.Map("/admin/pending", q => Reply.Json(_auth.Pending(), "pending"));
            s.Map("/admin/paths", q => Reply.Json(s.Paths.OrderBy(p => p).ToList(), "paths"));
        }

        Reply Decide(Req q, string status)
        {
            string id = HttpUtility.ParseQueryString(q.Query ?? "")["id"];
            string r = id == null ? null : _auth.Decide(id, status);
            return r == null ? Reply.Text(404, "nothing pending with id " + id) : Reply.Text(200, r);
        }

        // RFC 3161: DER TimeStampReq in, DER TimeStampResp out; Basic credentials, when sent, must be an app pair
        Reply TimeStamp(Req q)
        {
            string auth = q.Headers["Authorization"];
            if (auth != null)
            {
                string up = auth.StartsWith("Basic ") ? Store.B64Text(auth.Substring(6).Trim()) : null;
                int c = up == null ? -1 : up.IndexOf(':');
                if (c < 0 || !_st.Apps.Any(a => a.appid == up.Substring(0, c) && a.secret == up.Substring(c + 1)))
                    return Reply.Text(401, "time-stamp credentials refused");
            }
            TimeStampRequest req;
            try { req = new TimeStampRequest(q.Body); }
            catch (Exception)
            {
                try { req = new TimeStampRequest(Gm.FromB64(Encoding.ASCII.GetString(q.Body))); }
                catch (Exception)
                {
                    // an RFC 3161 rejection: PKIStatus rejection, failInfo badDataFormat
                    TimeStampResponse bad = new TimeStampResponseGenerator(null, new List<string>()).GenerateFailResponse(
                        PkiStatus.Rejection, PkiFailureInfo.BadDataFormat, "not a TimeStampReq");
                    return new Reply { ContentType = "application/timestamp-reply", Body = bad.GetEncoded(), Note = "time stamp refused: not a TimeStampReq" };
                }
            }
            TimeStampTokenGenerator tg = new TimeStampTokenGenerator(_st.TsaKey, _st.TsaCert,
                NistObjectIdentifiers.IdSha256.Id, _st.Files.tsa.policy);
            tg.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { _st.TsaCert }));
            // the TSA names itself (its certificate's subject), as the program reads its O for the seal's report
            tg.SetTsa(new Org.BouncyCastle.Asn1.X509.GeneralName(_st.TsaCert.SubjectDN));
            TimeStampResponseGenerator rg = new TimeStampResponseGenerator(tg, new List<string>
            {
                GMObjectIdentifiers.sm3.Id, OiwObjectIdentifiers.IdSha1.Id, NistObjectIdentifiers.IdSha256.Id,
                NistObjectIdentifiers.IdSha384.Id, NistObjectIdentifiers.IdSha512.Id
            });
            int serial = _st.Change(st => ++st.seq);
            TimeStampResponse resp = rg.Generate(req, BigInteger.ValueOf(serial), DateTime.UtcNow);
            return new Reply
            {
                ContentType = "application/timestamp-reply", Body = resp.GetEncoded(),
                Note = "time stamp " + serial + " status " + resp.Status + (resp.GetStatusString() != null ? " " + resp.GetStatusString() : "")
            };
        }

        static string E(string v) { return SecurityElement.Escape(v ?? ""); }

        // SSO: username=..&password=.. (username is the login or the mobile number)
        Reply SsoLogin(Req q)
        {
            string name = q.F("username") ?? "";
            string pwd = q.F("password") ?? "";
            User u = _st.Users.FirstOrDefault(x => x.login == name || (x.mobile != "" && x.mobile == name));
            string result = "0", desc = "login ok", tgt = "", token = "";
            if (u == null || u.password != pwd)
            {
                result = "1";
                desc = u == null ? "unknown user" : "wrong password";
                u = null;
            }
            else
            {
                tgt = "TGT-" + Guid.NewGuid().ToString("N");
                token = Guid.NewGuid().ToString("N");
                string t = token;
                _st.Change(st => st.ssoTokens[t] = u.userId);
            }
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><head><result>" + result + "</result><description>" + E(desc) +
                "</description></head><body><userBasicInfo><userId>" + E(u == null ? "" : u.userId) + "</userId><username>" + E(u == null ? "" : u.login) +
                "</username><phonenum>" + E(u == null ? "" : u.mobile) + "</phonenum><pushcheckcode>" + E(u == null ? "" : u.pushcheckcode) +
                "</pushcheckcode><recommendNo></recommendNo></userBasicInfo><tgt>" + tgt + "</tgt><token>" + token + "</token></body></root>";
            return Reply.Xml(xml, "sso " + name + ": " + result + " " + desc);
        }
    }
}

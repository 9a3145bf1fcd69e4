// Stand-in for the authorisation server (sealAuthorize_server), the QR-seal server (QRSealSvr) and the
// evidence server (SaveEvidence_server): the JSON /api/* requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;

namespace SealWebServer
{
    public class AuthApi
    {
        readonly Store _st;
        public AuthApi(Store st) { _st = st; }

        public void MapAll(Server s)
        {
            s.Map("/api/queryClientAuthorize", QueryClientAuthorize);
            s.Map("/api/getOpenResult", GetOpenResult);
            s.Map("/api/fileApplyAuth", FileApplyAuth);
            s.Map("/api/getFileAuthorizeResult", GetFileAuthorizeResult);
            s.Map("/api/fileSignatureUsed", FileSignatureUsed);
            s.Map("/api/localSignedAndSaveEvidence", SaveEvidence);
            s.Map("/api/signjudgment", SignJudgment);
            s.Map("/api/signrevoked", SignRevoked);
        }

        static string V(JObject o, string k) { JToken t = o == null ? null : o[k]; return t == null || t.Type == JTokenType.Null ? null : t.ToString(); }

        static Reply Fail(string code, string msg)
        {
            return Reply.Json(new { rslt = "fail", errorCode = code, errorMsg = msg }, "fail " + code + ": " + msg);
        }

        /// <summary>The JSON body, or null (with the fail reply in err) when it is unreadable or its hashdata is wrong.</summary>
        JObject Checked(Req q, out Reply err)
        {
            err = null;
            JObject o = q.Json();
            if (o == null) { err = Fail("1000", "request is not JSON"); return null; }
            if (!_st.CheckHash(V(o, "appid"), V(o, "time"), V(o, "hashdata"), false))
            {
                err = Fail("1001", "hashdata check failed for appid " + V(o, "appid"));
                return null;
            }
            return o;
        }

        internal static string QrPng(string text)
        {
            using (QRCodeGenerator g = new QRCodeGenerator())
            using (QRCodeData d = g.CreateQrCode(text, QRCodeGenerator.ECCLevel.M))
                return Convert.ToBase64String(new PngByteQRCode(d).GetGraphic(6));
        }

        static string CertSha1(string certField)
        {
            using (var sha = System.Security.Cryptography.SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(certField ?? "")));
        }

        /// <summary>Applies an approval or rejection file to a pending open request or application.</summary>
        void Refresh(State st, string id)
        {
            string f = _st.ApprovalFileStatus(id);
            if (f != null) Apply(st, id, f);
        }

        /// <summary>Approves ("1") or rejects ("2") a pending open request or application; null when there is none.</summary>
        public string Decide(string id, string status)
        {
            return _st.Change(st => Apply(st, id, status));
        }

        static string Apply(State st, string id, string status)
        {
            OpenRequest o;
            if (st.opens.TryGetValue(id, out o) && o.status == "0")
            {
                o.status = status;
                if (status == "1" && !st.openedUsers.Contains(o.userId)) st.openedUsers.Add(o.userId);
                return "open request " + id + " -> " + status;
            }
            Application a;
            if (st.applications.TryGetValue(id, out a) && a.status == "0")
            {
                a.status = status;
                return "application " + id + " -> " + status;
            }
            return null;
        }

        public object Pending()
        {
            return new
            {
                opens = _st.S.opens.Values.Where(o => o.status == "0").ToList(),
                applications = _st.S.applications.Values.Where(a => a.status == "0").ToList()
            };
        }

        /// <summary>Common checks of B1/B3: user from certBase64, the seal, its ownership.</summary>
        Reply UserAndSeal(JObject o, out User u, out Seal s)
        {
            s = null;
            string why;
            u = _st.FindUserByCertField(V(o, "certBase64"), out why);
            if (u == null) return Fail("1003", why);
            s = _st.FindSeal(V(o, "sealId"));
            if (s == null) return Fail("1002", "unknown seal " + V(o, "sealId"));
            if (!u.seals.Contains(s.id)) return Fail("1005", "seal " + s.id + " is not " + u.login + "'s");
            if (string.IsNullOrEmpty(V(o, "userName"))) return Fail("1004", "userName is empty");
            if (string.IsNullOrEmpty(V(o, "fileName"))) return Fail("1006", "fileName is empty");
            return null;
        }

        // B1
        Reply QueryClientAuthorize(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            User u; Seal s;
            err = UserAndSeal(o, out u, out s);
            if (err != null) return err;
            string file = V(o, "fileName");
            bool opened = u.authorizeOpen || _st.S.openedUsers.Contains(u.userId);
            if (!opened)
            {
                // the user has not opened authorisation yet: an open request to be approved
                OpenRequest r = _st.Change(st =>
                {
                    OpenRequest p = st.opens.Values.FirstOrDefault(x => x.userId == u.userId && x.status == "0");
                    if (p == null)
                    {
                        st.seq++;
                        p = new OpenRequest { serial = "OP" + DateTime.Now.ToString("yyyyMMddHHmmss") + st.seq.ToString("D4"), userId = u.userId, status = "0", created = Store.Now() };
                        st.opens[p.serial] = p;
                    }
                    return p;
                });
                return Reply.Json(new
                {
                    rslt = "success", errorCode = "0", errorMsg = "", openAuthorize = "0",
                    authorizeQrCode = QrPng("openSerialNumber=" + r.serial + "&userId=" + u.userId),
                    openSerialNumber = r.serial, statusResult = "", sharecontent = "", applicationNum = ""
                }, u.login + " not opened, open request " + r.serial);
            }
            Application a = _st.Change(st =>
            {
                foreach (Application x in st.applications.Values.ToList()) Refresh(st, x.number);
                return st.applications.Values.FirstOrDefault(x => x.userId == u.userId && x.sealId == s.id && x.fileName == file && x.status == "1");
            });
            return Reply.Json(new
            {
                rslt = "success", errorCode = "0", errorMsg = "", openAuthorize = "1", authorizeQrCode = "", openSerialNumber = "",
                statusResult = a != null ? "1" : "0",
                sharecontent = V(o, "userName") + " asks to seal " + file + " with " + s.name,
                applicationNum = a != null ? a.number : ""
            }, a != null ? "approved application " + a.number : "no approved application");
        }

        // B2
        Reply GetOpenResult(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            string serial = V(o, "openSerialNumber") ?? "";
            OpenRequest r = _st.Change(st => { Refresh(st, serial); OpenRequest x; st.opens.TryGetValue(serial, out x); return x; });
            if (r == null) return Fail("1007", "unknown openSerialNumber " + serial);
            return Reply.Json(new { rslt = "success", errorCode = "0", errorMsg = "", openResult = r.status }, "open " + serial + " status " + r.status);
        }

        // B3
        Reply FileApplyAuth(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            User u; Seal s;
            err = UserAndSeal(o, out u, out s);
            if (err != null) return err;
            string file = V(o, "fileName");
            if (string.IsNullOrEmpty(u.mobile))
            {
                // nobody can be told of the application: the user is asked to bind a phone first
                return Reply.Json(new { rslt = "success", errorCode = "0", errorMsg = "", statusResult = "3", applicationNumber = "",
                    eQrCode = QrPng("bind-mobile&userId=" + u.userId) }, u.login + " has no mobile");
            }
            string certSha1 = CertSha1(V(o, "certBase64"));
            Tuple<Application, bool> r = _st.Change(st =>
            {
                Application x = st.applications.Values.FirstOrDefault(a => a.userId == u.userId && a.sealId == s.id && a.fileName == file && (a.status == "0" || a.status == "1"));
                if (x != null) return Tuple.Create(x, false);
                st.seq++;
                x = new Application
                {
                    number = "AP" + DateTime.Now.ToString("yyyyMMddHHmmss") + st.seq.ToString("D4"), userId = u.userId, sealId = s.id,
                    sealName = V(o, "sealName"), fileName = file, certSha1 = certSha1, status = "0", created = Store.Now()
                };
                st.applications[x.number] = x;
                return Tuple.Create(x, true);
            });
            return Reply.Json(new { rslt = "success", errorCode = "0", errorMsg = "", statusResult = r.Item2 ? "2" : "1",
                applicationNumber = r.Item1.number, eQrCode = "" }, (r.Item2 ? "new application " : "repeated application ") + r.Item1.number);
        }

        // B4
        Reply GetFileAuthorizeResult(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            string n = V(o, "applicationNumber") ?? "";
            Application a = _st.Change(st => { Refresh(st, n); Application x; st.applications.TryGetValue(n, out x); return x; });
            if (a == null) return Fail("1008", "unknown applicationNumber " + n);
            return Reply.Json(new { rslt = "success", errorCode = "0", errorMsg = "", authorizeResult = a.status }, "application " + n + " status " + a.status);
        }

        // B5, B5': consumes an approved authorisation
        Reply FileSignatureUsed(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            string n = V(o, "applicationNumber") ?? "";
            string res = _st.Change(st =>
            {
                Refresh(st, n);
                Application a;
                if (!st.applications.TryGetValue(n, out a)) return "unknown applicationNumber " + n;
                if (a.status == "3") return "application " + n + " already used";
                if (a.status != "1") return "application " + n + " is not approved";
                a.status = "3";
                a.used = Store.Now();
                return null;
            });
            if (res != null) return Fail("1009", res);
            return Reply.Json(new { rslt = "success", errorCode = "0", errorMsg = "" }, "application " + n + " used");
        }

        // B6
        Reply SaveEvidence(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            Seal s = _st.FindSeal(V(o, "sealId"));
            if (s == null) return Fail("1002", "unknown seal " + V(o, "sealId"));
            try { Gm.ParseCert(Gm.FromB64(V(o, "userCert"))); }
            catch (Exception) { return Fail("1010", "userCert is not a certificate"); }
            if (string.IsNullOrEmpty(V(o, "fileHash"))) return Fail("1011", "fileHash is empty");
            string id = _st.NewId("EV");
            o.Remove("hashdata");
            o["signId"] = id;
            o["received"] = Store.Now();
            File.WriteAllText(_st.StatePath(Path.Combine("evidence", id + ".json")), o.ToString(Formatting.Indented), Encoding.UTF8);
            return Reply.Json(new { rslt = "success", errorCode = "0", errorMsg = "", signId = id }, "evidence " + id);
        }

        // B7 (no appid/hashdata in this request)
        Reply SignJudgment(Req q)
        {
            JObject o = q.Json();
            if (o == null) return Reply.Json(new { success = "false", msg = "request is not JSON", logId = "" }, "not JSON");
            List<string> ids = (V(o, "sealId") ?? "").Split(';').Where(x => x != "").ToList();
            if (ids.Count == 0) return Reply.Json(new { success = "false", msg = "no seal", logId = "" }, "no seal");
            string bad = ids.FirstOrDefault(x => _st.FindSeal(x) == null);
            if (bad != null) return Reply.Json(new { success = "false", msg = "unknown seal " + bad, logId = "" }, "unknown seal " + bad);
            if (string.IsNullOrEmpty(V(o, "docName"))) return Reply.Json(new { success = "false", msg = "docName is empty", logId = "" }, "no docName");
            string id = _st.NewId("LG");
            _st.Change(st => st.judgments[id] = new Judgment { logId = id, sealIds = ids, docName = V(o, "docName"), macAddress = V(o, "macAddress"), created = Store.Now() });
            return Reply.Json(new { success = "true", msg = "", logId = id }, "judgment " + id);
        }

        // B8
        Reply SignRevoked(Req q)
        {
            JObject o = q.Json();
            string id = V(o, "logId") ?? "";
            string res = _st.Change(st =>
            {
                Judgment j;
                if (!st.judgments.TryGetValue(id, out j)) return "unknown logId " + id;
                if (j.revoked) return "logId " + id + " already revoked";
                j.revoked = true;
                return null;
            });
            return Reply.Json(new { success = res == null ? "true" : "false", msg = res ?? "", logId = id }, res ?? "revoked " + id);
        }
    }
}

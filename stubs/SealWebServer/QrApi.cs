// Stand-in for the seal web server's cloud-certificate QR service (SealSvr /apiV2/createqrcode, getdatabyuuid,
// infoverify) and, as /admin/scan, for the phone that scans the code and signs with the user's cloud certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.X509;

namespace SealWebServer
{
    public class QrApi
    {
        /// <summary>One QR request: type "1" login (sign a random challenge), "2" signing (sign toBeSign with certSn's key).</summary>
        class QrRequest
        {
            public string uuid, type, certSn, login, signdata, created;
            public byte[] toBeSign;
        }

        const int TimeoutSeconds = 120;
        readonly Store _st;
        readonly Dictionary<string, QrRequest> _qr = new Dictionary<string, QrRequest>();

        public QrApi(Store st) { _st = st; }

        public void MapAll(Server s)
        {
            s.Map("/apiV2/createqrcode", CreateQrCode);
            s.Map("/apiV2/getdatabyuuid", GetDataByUuid);
            s.Map("/apiV2/infoverify", InfoVerify);
            s.Map("/admin/scan", Scan);
            s.Map("/admin/qrcodes", q => { lock (_qr) return Reply.Json(_qr.Values.Where(r => r.signdata == null).Select(r => new { r.uuid, r.type, r.certSn, r.created }).ToList(), "qr pending"); });
        }

        static string V(JObject o, string k) { JToken t = o == null ? null : o.SelectToken(k); return t == null || t.Type == JTokenType.Null ? null : t.ToString(); }

        static Reply Fail(string code, string msg)
        {
            return Reply.Json(new { rslt = "fail", errorcode = code, errormsg = msg }, "fail " + code + ": " + msg);
        }

        public static string SerialOf(X509Certificate c) { return c.SerialNumber.ToString(16).ToUpperInvariant(); }

        JObject Checked(Req q, out Reply err)
        {
            err = null;
            JObject o = q.Json();
            if (o == null) { err = Fail("20000", "request is not JSON"); return null; }
            if (!_st.CheckHash(V(o, "appid"), V(o, "time"), V(o, "hashdata"), true))
            {
                err = Fail("20001", "hashdata check failed for appid " + V(o, "appid"));
                return null;
            }
            return o;
        }

        QrRequest Find(string uuid)
        {
            QrRequest r;
            lock (_qr) return uuid != null && _qr.TryGetValue(uuid, out r) ? r : null;
        }

        Reply CreateQrCode(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            string type = V(o, "type");
            if (type != "1" && type != "2") return Fail("30001", "unknown type " + type);
            byte[] tbs, hash;
            try { tbs = Gm.FromB64(V(o, "reqData.toBeSign")); hash = Gm.FromB64(V(o, "reqData.hashData")); }
            catch (FormatException) { return Fail("30002", "reqData is not Base64"); }
            if (tbs == null || tbs.Length == 0 || hash == null || !Gm.Sm3(tbs).SequenceEqual(hash))
                return Fail("30002", "hashData is not the SM3 of toBeSign");
            string certSn = V(o, "certSn") ?? "";
            if (type == "2" && !_st.Users.Any(u => SerialOf(u.Cert) == certSn))
                return Fail("30003", "no cloud certificate with serial number " + certSn);
            QrRequest r = new QrRequest { uuid = Guid.NewGuid().ToString("N"), type = type, certSn = certSn, toBeSign = tbs, created = Store.Now() };
            lock (_qr) _qr[r.uuid] = r;
            return Reply.Json(new { rslt = "success", errorcode = "0", errormsg = "", picdata = AuthApi.QrPng("uuid=" + r.uuid + "&type=" + type), uuid = r.uuid, timeout = TimeoutSeconds.ToString() },
                "qr " + r.uuid + " type " + type);
        }

        /// <summary>The phone: the user scans the code and signs toBeSign with the cloud certificate's key.</summary>
        Reply Scan(Req q)
        {
            var a = HttpUtility.ParseQueryString(q.Query ?? "");
            QrRequest r = Find(a["uuid"]);
            User u = _st.FindUserByLogin(a["login"]);
            if (r == null || u == null)
                return Reply.Text(404, "no QR code " + a["uuid"] + " or no user " + a["login"]);
            if (r.type == "2" && SerialOf(u.Cert) != r.certSn)
                return Reply.Text(409, u.login + "'s cloud certificate is not " + r.certSn);
            lock (_qr)
            {
                r.login = u.login;
                r.signdata = Convert.ToBase64String(Gm.Sm2Sign(u.Key, r.toBeSign));
            }
            return Reply.Text(200, u.login + " signed QR " + r.uuid);
        }

        Reply GetDataByUuid(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            QrRequest r = Find(V(o, "uuid"));
            if (r == null) return Fail("30004", "unknown uuid " + V(o, "uuid"));
            string sn = V(o, "certSN");
            if (!string.IsNullOrEmpty(sn) && sn != r.certSn) return Fail("30005", "the QR code is for another certificate");
            if (r.signdata == null)
                return Reply.Json(new { rslt = "success", errorcode = "0", errormsg = "", data = new { uuid = r.uuid } }, "qr " + r.uuid + " not scanned yet");
            User u = _st.FindUserByLogin(r.login);
            X509Certificate c = u.Cert;
            var certdata = new
            {
                givenName = u.userName, commonName = c.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN).Cast<string>().FirstOrDefault(),
                serialNumber = SerialOf(c), issuerCn = c.IssuerDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN).Cast<string>().FirstOrDefault(),
                startDate = c.NotBefore.ToString("yyyy-MM-dd HH:mm:ss"), finalDate = c.NotAfter.ToString("yyyy-MM-dd HH:mm:ss"),
                uniscid = "", zch = "", corpid = u.userId, ou = ""
            };
            return Reply.Json(new
            {
                rslt = "success", errorcode = "0", errormsg = "",
                data = new { uuid = r.uuid, signdata = r.signdata, toBeSigndata = Convert.ToBase64String(r.toBeSign), cert = Convert.ToBase64String(c.GetEncoded()), keydata = "", certdata = certdata }
            }, "qr " + r.uuid + " signed by " + u.login);
        }

        Reply InfoVerify(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            QrRequest r = Find(V(o, "uuid"));
            if (r == null || r.signdata == null) return Fail("30004", "no signed QR code " + V(o, "uuid"));
            X509Certificate c;
            try { c = Gm.ParseCert(Gm.FromB64(V(o, "cert"))); }
            catch (Exception) { c = null; }
            if (c == null) return Fail("30006", "cert is not a certificate");
            if (SerialOf(c) != V(o, "certSN")) return Fail("30007", "certSN is not the certificate's");
            if (_st.FindUserByCert(c.GetEncoded()) == null) return Fail("30008", "the certificate belongs to no user");
            byte[] sig;
            try { sig = Gm.FromB64(V(o, "signdata")); } catch (FormatException) { sig = null; }
            if (!Gm.Sm2Verify(c.GetPublicKey(), r.toBeSign, sig)) return Fail("30009", "the signature does not verify");
            return Reply.Json(new { rslt = "success", errorcode = "0", errormsg = "" }, "qr " + r.uuid + " verified for " + SerialOf(c));
        }
    }
}

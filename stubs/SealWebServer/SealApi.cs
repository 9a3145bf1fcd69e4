// Stand-in for the seal web server (SealSvr): the /tseal/external/*.do requests (form-encoded body,
// XML reply with retcode/retmsg) and the Base64 DER error-log request.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Org.BouncyCastle.Asn1;
using QRCoder;

namespace SealWebServer
{
    public class SealApi
    {
        readonly Store _st;
        public SealApi(Store st) { _st = st; }

        public void MapAll(Server s)
        {
            s.Map("/tseal/external/getCertuserSealAction.do", GetCertuserSeal);
            s.Map("/tseal/external/seal-rest.do", SealRest);
            s.Map("/tseal/external/getSignedCertForPdfAction.do", GetSignedCert);
            s.Map("/tseal/external/remoteSignedForPdfAction.do", RemoteSigned);
            s.Map("/tseal/external/localSignedForPdfAction.do", LocalSigned);
            s.Map("/tseal/external/getQRCodeImg.do", GetQRCodeImg);
            s.Map("/tseal/external/authSealPrint.do", AuthSealPrint);
            s.Map("/tseal/external/finishSealPrint.do", FinishSealPrint);
            s.Map("/services/rs/safeseal/doSaveErrorLog", SaveErrorLog);
            s.Map("/oes/remoteSign", RemoteSign);
        }

        static string E(string v) { return SecurityElement.Escape(v ?? ""); }

        /// <summary>retcode 0 and the given elements.</summary>
        static Reply Ok(string note, params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><retcode>0</retcode><retmsg></retmsg>");
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                sb.AppendFormat("<{0}>{1}</{0}>", nameValues[i], E(nameValues[i + 1]));
            sb.Append("</root>");
            return Reply.Xml(sb.ToString(), note);
        }

        /// <summary>An error: retcode and retmsg (Base64 of the UTF-8 text).</summary>
        static Reply Err(string code, string msg)
        {
            return Reply.Xml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><retcode>" + code + "</retcode><retmsg>" +
                Convert.ToBase64String(Encoding.UTF8.GetBytes(msg)) + "</retmsg></root>", "retcode " + code + ": " + msg);
        }

        static string SealXml(string tag, Seal s, bool isDefault)
        {
            return string.Format("<{0}><id>{1}</id><name>{2}</name><isDefault>{3}</isDefault><isRemote>{4}</isRemote><width>{5}</width><height>{6}</height></{0}>",
                tag, E(s.id), E(s.name), isDefault ? "1" : "0", s.remote ? "1" : "0", s.width, s.height);
        }

        // A1: the seals of the user named by the certificate (or by the remote login form)
        Reply GetCertuserSeal(Req q)
        {
            string why;
            User u = _st.FindUserByCertField(q.F("userCert"), out why);
            if (u == null)
            {
                // retcode 2: the client shows retmsg as it is; the elements its reader requires are there, empty
                return Reply.Xml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><retcode>2</retcode><retmsg>" + E(why) +
                    "</retmsg><show>0</show><user><userId></userId><userName></userName><updateTime></updateTime></user><seallist></seallist></root>",
                    "retcode 2: " + why);
            }
            string updated = File.GetLastWriteTime(_st.DataPath("users.json")).ToString("yyyy-MM-dd HH:mm:ss");
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><retcode>0</retcode><retmsg></retmsg><show>1</show>");
            sb.AppendFormat("<user><userId>{0}</userId><userName>{1}</userName><updateTime>{2}</updateTime></user><seallist>", E(u.userId), E(u.userName), updated);
            int n = 0;
            foreach (string id in u.seals)
            {
                Seal s = _st.FindSeal(id);
                if (s == null) continue;
                sb.Append(SealXml(s.special ? "specialSeal" : "seal", s, s.isDefault));
                n++;
            }
            sb.Append("</seallist><SealShowFlag>1</SealShowFlag></root>");
            return Reply.Xml(sb.ToString(), u.login + ": " + n + " seals");
        }

        // A2: "?/{sealId}/getThumbnailById"
        Reply SealRest(Req q)
        {
            string[] p = (q.Query ?? "").TrimStart('?').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length != 2 || p[1] != "getThumbnailById")
                return Err("1", "unknown seal-rest request " + q.Query);
            string id = Uri.UnescapeDataString(p[0]);
            Seal s = _st.FindSeal(id);
            if (s == null)
                return Err("1", "unknown seal " + id);
            return Ok("thumbnail " + id, "imgB64", Convert.ToBase64String(File.ReadAllBytes(_st.DataPath(s.image))));
        }

        // A3: the signing certificate of a remote seal (signId carries the seal id)
        Reply GetSignedCert(Req q)
        {
            string id = q.F("signId");
            Seal s = _st.FindSeal(id);
            if (s == null)
                return Err("1", "unknown seal " + id);
            if (!s.remote || s.Cert == null)
                return Err("3", "seal " + id + " is not a remote seal");
            return Ok("cert of " + id, "signCert", Convert.ToBase64String(s.Cert.GetEncoded()));
        }

        // A4: remote pre-sign; userCert is "#1#B64(login)#authCodeB64"
        Reply RemoteSigned(Req q)
        {
            string id = q.F("sealId");
            Seal s = _st.FindSeal(id);
            if (s == null)
                return Err("1", "unknown seal " + id);
            if (!s.remote)
                return Err("3", "seal " + id + " is not a remote seal");
            string[] p = (q.F("userCert") ?? "").Split('#');
            User u = p.Length >= 4 ? _st.FindUserByLogin(Store.B64Text(p[2])) : null;
            if (u == null)
                return Err("4", "unknown signer");
            if (u.authCode != Store.B64Text(p[3]))
                return Err("5", "wrong authorisation code");
            if (!u.seals.Contains(id))
                return Err("6", "seal " + id + " is not the signer's");
            string digest = q.F("digest");
            byte[] dg;
            try { dg = Gm.FromB64(digest); } catch (FormatException) { dg = null; }
            if (dg == null || dg.Length == 0)
                return Err("7", "no file digest");
            string signId = _st.NewId("R");
            _st.Change(st => st.presign[signId] = new PreSign
            {
                signId = signId, kind = "remote", sealId = id, userId = u.userId, digest = digest.Replace(' ', '+'),
                fileName = Store.B64Text(q.F("fileName")), contentId = q.F("signedContentId"), created = Store.Now()
            });
            return Ok("remote pre-sign " + signId, "signId", signId);
        }

        // A5: local pre-sign (signId "#", signature "##") and post-sign (the sign id and the signature)
        Reply LocalSigned(Req q)
        {
            string id = q.F("sealId");
            Seal s = _st.FindSeal(id);
            if (s == null)
                return Err("1", "unknown seal " + id);
            string why;
            User u = _st.FindUserByCertField(q.F("userCert"), out why);
            if (u == null)
                return Err("4", why);
            if (!u.seals.Contains(id))
                return Err("6", "seal " + id + " is not the signer's");
            if (s.remote)
                return Err("3", "seal " + id + " is a remote seal");
            string signId = q.F("signId");
            if (signId == "#" || string.IsNullOrEmpty(signId))
            {
                string nid = _st.NewId("L");
                _st.Change(st => st.presign[nid] = new PreSign
                {
                    signId = nid, kind = "local", sealId = id, userId = u.userId,
                    fileName = Store.B64Text(q.F("fileName")), contentId = q.F("signedContentId"), created = Store.Now()
                });
                return Ok("local pre-sign " + nid, "signId", nid);
            }
            string sig = q.F("signature");
            string res = _st.Change(st =>
            {
                PreSign ps;
                if (!st.presign.TryGetValue(signId, out ps)) return "unknown sign id " + signId;
                if (ps.sealId != id || ps.userId != u.userId) return "sign id " + signId + " was issued for another seal or signer";
                if (string.IsNullOrEmpty(sig) || sig == "##") return "no signature";
                ps.signature = sig.Replace(' ', '+');
                ps.signed = Store.Now();
                return null;
            });
            if (res != null)
                return Err("8", res);
            return Ok("local post-sign " + signId, "signId", signId);
        }

        // A6: a QR code image for a sign id issued before
        Reply GetQRCodeImg(Req q)
        {
            string signId = q.F("signId");
            PreSign ps;
            if (signId == null || !_st.S.presign.TryGetValue(signId, out ps))
                return Err("1", "unknown sign id " + signId);
            int w;
            if (!int.TryParse(q.F("width"), out w) || w <= 0) w = 256;
            string text = "signId=" + ps.signId + "&sealId=" + ps.sealId + "&user=" + ps.userId;
            using (QRCodeGenerator g = new QRCodeGenerator())
            using (QRCodeData d = g.CreateQrCode(text, QRCodeGenerator.ECCLevel.M))
            {
                int ppm = Math.Max(1, w / d.ModuleMatrix.Count);
                byte[] png = new PngByteQRCode(d).GetGraphic(ppm);
                return Ok("qr for " + signId, "qrCode", Convert.ToBase64String(png));
            }
        }

        User PrintUser(Req q, bool withPwd, out string why)
        {
            why = null;
            User u = _st.FindUserByLogin(Store.B64Text(q.F("oaun")));
            if (u == null) { why = "unknown user"; return null; }
            if (withPwd && u.password != Store.B64Text(q.F("oapwd"))) { why = "wrong password"; return null; }
            if (u.authCode != Store.B64Text(q.F("authcode"))) { why = "wrong authorisation code"; return null; }
            return u;
        }

        // A7: copies the user may still print of this document
        Reply AuthSealPrint(Req q)
        {
            string why;
            User u = PrintUser(q, true, out why);
            if (u == null)
                return Err("4", why);
            string doc = (q.F("dochash") ?? "").Replace(' ', '+');
            if (doc == "")
                return Err("7", "no document hash");
            int done;
            _st.S.printed.TryGetValue(u.userId + "|" + doc, out done);
            int left = Math.Max(0, u.printQuota - done);
            return Ok(u.login + " may print " + left, "printCount", left.ToString());
        }

        // A8: counts the printed copies against the quota
        Reply FinishSealPrint(Req q)
        {
            string why;
            User u = PrintUser(q, false, out why);
            if (u == null)
                return Err("4", why);
            string doc = (q.F("dochash") ?? "").Replace(' ', '+');
            int n;
            if (!int.TryParse(q.F("printCount"), out n) || n <= 0)
                return Err("7", "bad print count");
            string res = _st.Change(st =>
            {
                string k = u.userId + "|" + doc;
                int done;
                st.printed.TryGetValue(k, out done);
                if (done + n > u.printQuota) return "quota exceeded: " + done + " of " + u.printQuota + " printed";
                st.printed[k] = done + n;
                return null;
            });
            if (res != null)
                return Err("9", res);
            return Ok(u.login + " printed " + n);
        }

        // The remote seal's signing for the OES module: TBS_Sign DER in, the SM2 signature DER out, made with the
        // key of the remote seal whose certificate TBS_Sign names, against a remote pre-sign not yet used.
        Reply RemoteSign(Req q)
        {
            byte[] cert;
            try { cert = ((Asn1OctetString)Asn1Sequence.GetInstance(Asn1Object.FromByteArray(q.Body))[5]).GetOctets(); }
            catch (Exception) { return Reply.Text(400, "not a TBS_Sign"); }
            Seal s = _st.Seals.FirstOrDefault(x => x.remote && x.Cert != null && x.Key != null && x.Cert.GetEncoded().SequenceEqual(cert));
            if (s == null)
                return Reply.Text(403, "the certificate is no remote seal's");
            string signId = _st.Change(st =>
            {
                PreSign ps = st.presign.Values.Where(p => p.kind == "remote" && p.sealId == s.id && p.signed == null)
                    .OrderBy(p => p.created).LastOrDefault();
                if (ps == null) return null;
                ps.signed = Store.Now();
                return ps.signId;
            });
            if (signId == null)
                return Reply.Text(403, "no remote pre-sign open for seal " + s.id);
            byte[] sig = Gm.Sm2Sign(s.Key, q.Body);
            _st.Change(st => st.presign[signId].signature = Convert.ToBase64String(sig));
            return new Reply { ContentType = "application/octet-stream", Body = sig, Note = "remote signature " + signId + " with seal " + s.id };
        }

        // A9: Base64 DER SEQUENCE{cert OCTET STRING, optType, errorContent, mac} -> Base64 DER CommonResponse
        Reply SaveErrorLog(Req q)
        {
            int ret = 0;
            string msg = "saved";
            try
            {
                Asn1Sequence seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Gm.FromB64(q.Text)));
                Gm.ParseCert(((Asn1OctetString)seq[0]).GetOctets());
                string line = Store.Now() + "\t" + string.Join("\t", seq.Cast<Asn1Encodable>().Skip(1).Select(e => ((IAsn1String)e).GetString()));
                lock (this) File.AppendAllText(_st.StatePath("errorlog.txt"), line + "\n", Encoding.UTF8);
            }
            catch (Exception e)
            {
                ret = 1;
                msg = "bad request: " + e.Message;
            }
            byte[] der = new DerSequence(new DerInteger(1), new DerInteger(ret), new DerUtf8String(msg)).GetEncoded();
            return new Reply { ContentType = "text/plain", Body = Encoding.ASCII.GetBytes(Convert.ToBase64String(der)), Note = "errorlog ret " + ret + " " + msg };
        }
    }
}

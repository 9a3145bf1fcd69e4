// Stand-in for the seal web server (SealSvr): the JSON /apiV2/* requests (SM3 hashdata): the seal data
// for signing, the server check of SES signatures, the free-seal record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HxSignSeal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

namespace SealWebServer
{
    public class V2Api
    {
        readonly Store _st;
        public V2Api(Store st) { _st = st; }

        public void MapAll(Server s)
        {
            s.Map("/apiV2/getSealData", GetSealData);
            s.Map("/apiV2/verifySesSignature", VerifySesSignature);
            s.Map("/apiV2/saveFreeUserSignDetail", SaveFreeUserSignDetail);
        }

        static string V(JObject o, string k) { JToken t = o == null ? null : o[k]; return t == null || t.Type == JTokenType.Null ? null : t.ToString(); }

        static Reply Fail(string code, string msg)
        {
            return Reply.Json(new { status = "fail", errorcode = code, errormsg = msg }, "fail " + code + ": " + msg);
        }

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

        /// <summary>
        /// The GM/T 0031 SESeal of a seal for a signer: header, seal id, properties with the signer's certificate
        /// as the one allowed certificate, the seal image, signed by the seal maker.
        /// </summary>
        public ESeal BuildSeal(Seal s, X509Certificate signer)
        {
            DateTime start = signer.NotBefore.ToUniversalTime();
            DateTime end = signer.NotAfter.ToUniversalTime();
            if (_st.SealMakerCert.NotAfter.ToUniversalTime() < end) end = _st.SealMakerCert.NotAfter.ToUniversalTime();
            // ESPropertyInfo writes UTCTime with the runtime calendar's two-digit-year window (2029 on Mono)
            int maxYear = System.Globalization.CultureInfo.CurrentCulture.Calendar.TwoDigitYearMax;
            if (end.Year > maxYear) end = new DateTime(maxYear, 12, 31, 23, 59, 59, DateTimeKind.Utc);
            ESPropertyInfo prop = new ESPropertyInfo(s.type, s.name, new List<byte[]> { signer.GetEncoded() },
                DateTime.UtcNow, start, end);
            ESPictureInfo pic = new ESPictureInfo("png", File.ReadAllBytes(_st.DataPath(s.image)), s.width, s.height);
            ESealInfo info = new ESealInfo(new ESHeader(1), s.id, prop, pic, new List<ExtData>());
            byte[] sig = Gm.Sm2Sign(_st.SealMakerKey, info.GetDerEncoded());
            return new ESeal(info, new SignInfo(_st.SealMakerCert.GetEncoded(), Gm.SM2_SM3_OID, sig));
        }

        // D
        Reply GetSealData(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            string id = V(o, "sealId");
            Seal s = _st.FindSeal(id);
            if (s == null) return Fail("20002", "unknown seal " + id);
            X509Certificate signer;
            try { signer = Gm.ParseCert(Gm.FromB64(V(o, "signCert"))); }
            catch (Exception) { return Fail("20003", "signCert is not a certificate"); }
            if (signer == null) return Fail("20003", "signCert is not a certificate");
            byte[] der = signer.GetEncoded();
            User u = _st.FindUserByCert(der);
            bool sealOwnCert = s.Cert != null && s.Cert.GetEncoded().SequenceEqual(der);
            if (!sealOwnCert && (u == null || !u.seals.Contains(id)))
                return Fail("20004", "the certificate may not use seal " + id);
            ESeal e = BuildSeal(s, signer);
            return Reply.Json(new { status = "success", errorcode = "0", errormsg = "", data = new { sealData = Convert.ToBase64String(e.GetDerEncoded()) } },
                "seal data " + id + " for " + (u != null ? u.login : "the seal's own certificate"));
        }

        // C1
        Reply VerifySesSignature(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            JArray dtos = o["sesSignatureInfoDtos"] as JArray;
            if (dtos == null || dtos.Count == 0) return Fail("20005", "no sesSignatureInfoDtos");
            List<object> res = new List<object>();
            List<string> notes = new List<string>();
            foreach (JToken d in dtos)
            {
                string name = V(d as JObject, "signatureName");
                string msg;
                string code = Verify(V(d as JObject, "sesSignatureHex"), out msg);
                msg = msg.Replace('[', '(').Replace(']', ')');
                res.Add(new { signatureName = name, code = code, msg = msg });
                notes.Add(name + " " + code + " " + msg);
            }
            return Reply.Json(new { status = "success", errorcode = "0", errormsg = "", data = new { sesSignatureVerifyDtos = res } }, string.Join("; ", notes));
        }

        static byte[] Bits(Asn1Encodable e)
        {
            if (e is DerBitString) return ((DerBitString)e).GetBytes();
            if (e is Asn1OctetString) return ((Asn1OctetString)e).GetOctets();
            throw new ArgumentException("not a bit or octet string");
        }

        bool IssuedHere(X509Certificate c)
        {
            try { c.Verify(_st.CaCert.GetPublicKey()); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Checks one SES_Signature (hex DER): GM/T 0031 v1 SEQUENCE{TBS_Sign{version, SESeal, timeInfo, dataHash,
        /// propertyInfo, cert, signatureAlgorithm}, signature} or GB/T 38540 v4 SEQUENCE{TBS_Sign, cert, algorithm,
        /// signature, ...}. The SM2 signature over the TBS with the signer certificate's key, the signer certificate,
        /// the seal maker's signature over the seal, the seal id, the seal's allowed certificates and validity.
        /// Messages hold no brackets (the client strips them from the reply).
        /// </summary>
        public string Verify(string hex, out string msg)
        {
            Asn1Sequence ses, tbs, seal;
            byte[] certDer, sig;
            try
            {
                ses = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Gm.FromHex(hex)));
                tbs = Asn1Sequence.GetInstance(ses[0]);
                if (ses[1] is Asn1OctetString)
                {
                    certDer = ((Asn1OctetString)ses[1]).GetOctets();
                    sig = Bits(ses[3]);
                }
                else
                {
                    certDer = ((Asn1OctetString)tbs[5]).GetOctets();
                    sig = Bits(ses[1]);
                }
                seal = Asn1Sequence.GetInstance(tbs[1]);
            }
            catch (Exception e)
            {
                msg = "malformed SES_Signature: " + e.Message;
                return "10001";
            }
            X509Certificate cert;
            try { cert = Gm.ParseCert(certDer); }
            catch (Exception) { cert = null; }
            if (cert == null) { msg = "signer certificate unreadable"; return "10001"; }
            if (!Gm.Sm2Verify(cert.GetPublicKey(), tbs.GetDerEncoded(), sig))
            {
                msg = "signature does not verify with the signer certificate";
                return "10002";
            }
            if (!IssuedHere(cert)) { msg = "signer certificate not issued by this CA"; return "10007"; }
            if (!cert.IsValidNow) { msg = "signer certificate expired or not yet valid"; return "10006"; }
            try
            {
                Asn1Sequence info = Asn1Sequence.GetInstance(seal[0]);
                Asn1Sequence signInfo = Asn1Sequence.GetInstance(seal[1]);
                X509Certificate maker = Gm.ParseCert(((Asn1OctetString)signInfo[0]).GetOctets());
                if (!maker.GetEncoded().SequenceEqual(_st.SealMakerCert.GetEncoded()) ||
                    !Gm.Sm2Verify(maker.GetPublicKey(), info.GetDerEncoded(), Bits(signInfo[2])))
                {
                    msg = "seal not made by this server or its signature is broken";
                    return "10003";
                }
                string esId = ((IAsn1String)info[1]).GetString();
                if (_st.FindSeal(esId) == null) { msg = "unknown seal " + esId; return "10004"; }
                Asn1Sequence prop = Asn1Sequence.GetInstance(info[2]);
                bool allowed = Asn1Sequence.GetInstance(prop[2]).Cast<Asn1Encodable>()
                    .Any(c => ((Asn1OctetString)c).GetOctets().SequenceEqual(certDer));
                if (!allowed) { msg = "signer certificate is not allowed to use seal " + esId; return "10005"; }
                DateTime from = Asn1UtcTime.GetInstance(prop[4]).ToDateTime();
                DateTime to = Asn1UtcTime.GetInstance(prop[5]).ToDateTime();
                if (DateTime.UtcNow < from || DateTime.UtcNow > to) { msg = "seal " + esId + " is not valid now"; return "10008"; }
                if (ses[1] is DerBitString && !TimeInfoValid(tbs, out msg)) return "10009";
                msg = "valid signature with seal " + esId + " by " + cert.SubjectDN;
                return "00000";
            }
            catch (Exception e)
            {
                msg = "malformed seal: " + e.Message;
                return "10001";
            }
        }

        /// <summary>
        /// The v1 timeInfo: a UTCTime, or an RFC 3161 TimeStampToken, which must be signed by this server's TSA over
        /// the SM3 of the dataHash (as the OES module asks for it).
        /// </summary>
        bool TimeInfoValid(Asn1Sequence tbs, out string msg)
        {
            msg = null;
            byte[] ti = Bits(tbs[2]);
            // a time written as text ("yyMMddHHmmssZ") is a time, not a token
            if (ti.Length > 0 && ti[0] != 0x30 && ti[0] != 0x17 && ti[0] != 0x18)
                return true;
            Asn1Object t = Asn1Object.FromByteArray(ti);
            if (t is Asn1UtcTime || t is Asn1GeneralizedTime) return true;
            try
            {
                TimeStampToken tok = new TimeStampToken(Org.BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(t));
                tok.Validate(_st.TsaCert);
                byte[] hash = Bits(tbs[3]);
                byte[] want = tok.TimeStampInfo.HashAlgorithm.Algorithm.Id == Org.BouncyCastle.Asn1.GM.GMObjectIdentifiers.sm3.Id ? Gm.Sm3(hash) : null;
                if (want != null && !want.SequenceEqual(tok.TimeStampInfo.GetMessageImprintDigest()))
                {
                    msg = "time stamp is not over this signature's data hash";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                msg = "time stamp not valid: " + e.Message;
                return false;
            }
        }

        // B9
        Reply SaveFreeUserSignDetail(Req q)
        {
            Reply err;
            JObject o = Checked(q, out err);
            if (o == null) return err;
            string id = V(o, "sealId");
            Seal s = _st.FindSeal(id);
            if (s == null) return Fail("20002", "unknown seal " + id);
            if (!s.special) return Fail("20006", "seal " + id + " is not a free seal");
            string res = _st.Change(st =>
            {
                int used;
                st.freeUsed.TryGetValue(id, out used);
                if (s.freeQuota > 0 && used >= s.freeQuota) return "free uses of seal " + id + " are spent";
                st.freeUsed[id] = used + 1;
                return null;
            });
            if (res != null) return Fail("20007", res);
            o.Remove("hashdata");
            o["received"] = Store.Now();
            lock (this) File.AppendAllText(_st.StatePath("freesign.jsonl"), o.ToString(Formatting.None) + "\n", Encoding.UTF8);
            return Reply.Json(new { status = "success", errorcode = "0", errormsg = "" }, "free sign of " + id + " recorded");
        }
    }
}

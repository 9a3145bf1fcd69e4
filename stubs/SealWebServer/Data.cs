// Stand-in for the seal web servers: its data files (apps, users, seals, keys) and the state it keeps
// between requests (pre-sign ids, authorisations, print counts, judgments, evidence).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace SealWebServer
{
    public class AppPair
    {
        public string appid;
        public string secret;
    }

    public class User
    {
        public string userId;
        public string login;
        public string userName;
        public string password;
        public string authCode;
        public string mobile;
        public string pushcheckcode;
        public string cert;
        public string key;
        public List<string> seals = new List<string>();
        public bool authorizeOpen;
        public int printQuota;
        [JsonIgnore] public X509Certificate Cert;
        [JsonIgnore] public AsymmetricKeyParameter Key;   // the key of the user's cloud certificate (the phone's)
    }

    public class Seal
    {
        public string id;
        public string name;
        public int type = 1;
        public string image;
        public int width;
        public int height;
        public bool remote;
        public bool special;
        public bool isDefault;
        public int freeQuota;
        public string cert;
        public string key;
        [JsonIgnore] public X509Certificate Cert;
        [JsonIgnore] public AsymmetricKeyParameter Key;
    }

    public class KeyFiles
    {
        public string cert;
        public string key;
        public string subject;
        public string policy;
    }

    public class ServerFiles
    {
        public KeyFiles ca;
        public KeyFiles sealMaker;
        public KeyFiles tsa;
    }

    /// <summary>One pre-sign (sign id) issued by localSignedForPdfAction / remoteSignedForPdfAction.</summary>
    public class PreSign
    {
        public string signId;
        public string kind;          // local | remote
        public string sealId;
        public string userId;
        public string fileName;
        public string digest;
        public string contentId;
        public string signature;     // set by the local post-sign call
        public string created;
        public string signed;
    }

    public class OpenRequest
    {
        public string serial;
        public string userId;
        public string status;        // 0 pending, 1 approved, 2 rejected
        public string created;
    }

    public class Application
    {
        public string number;
        public string userId;
        public string sealId;
        public string sealName;
        public string fileName;
        public string certSha1;
        public string status;        // 0 pending, 1 approved, 2 rejected, 3 used
        public string created;
        public string used;
    }

    public class Judgment
    {
        public string logId;
        public List<string> sealIds;
        public string docName;
        public string macAddress;
        public string created;
        public bool revoked;
    }

    public class State
    {
        public int seq;
        public Dictionary<string, PreSign> presign = new Dictionary<string, PreSign>();
        public Dictionary<string, OpenRequest> opens = new Dictionary<string, OpenRequest>();
        public List<string> openedUsers = new List<string>();
        public Dictionary<string, Application> applications = new Dictionary<string, Application>();
        public Dictionary<string, int> printed = new Dictionary<string, int>();   // userId|dochash -> copies
        public Dictionary<string, Judgment> judgments = new Dictionary<string, Judgment>();
        public Dictionary<string, int> freeUsed = new Dictionary<string, int>();  // sealId -> uses
        public Dictionary<string, string> ssoTokens = new Dictionary<string, string>(); // token -> userId
    }

    public class Store
    {
        public readonly string DataDir;
        public readonly string StateDir;
        public List<AppPair> Apps;
        public List<User> Users;
        public List<Seal> Seals;
        public ServerFiles Files;
        public X509Certificate CaCert;
        public X509Certificate SealMakerCert;
        public AsymmetricKeyParameter SealMakerKey;
        public X509Certificate TsaCert;
        public AsymmetricKeyParameter TsaKey;
        public State S;
        readonly object _lock = new object();

        public Store(string dataDir, string stateDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            StateDir = Path.GetFullPath(stateDir);
        }

        public string DataPath(string rel) { return Path.Combine(DataDir, rel.Replace('/', Path.DirectorySeparatorChar)); }

        static T ReadJson<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path, Encoding.UTF8));
        }

        /// <summary>Reads the JSON lists only (the generator fills in the key files they name).</summary>
        public void LoadLists()
        {
            Apps = ReadJson<List<AppPair>>(DataPath("apps.json"));
            Users = ReadJson<List<User>>(DataPath("users.json"));
            Seals = ReadJson<List<Seal>>(DataPath("seals.json"));
            Files = ReadJson<ServerFiles>(DataPath("server.json"));
        }

        public void Load()
        {
            LoadLists();
            foreach (User u in Users)
            {
                u.Cert = Gm.ReadCert(DataPath(u.cert));
                u.Key = Gm.ReadKey(DataPath(u.key));
            }
            foreach (Seal s in Seals)
            {
                if (!File.Exists(DataPath(s.image)))
                    throw new FileNotFoundException("seal image missing", s.image);
                if (s.cert != null) s.Cert = Gm.ReadCert(DataPath(s.cert));
                if (s.key != null) s.Key = Gm.ReadKey(DataPath(s.key));
            }
            CaCert = Gm.ReadCert(DataPath(Files.ca.cert));
            SealMakerCert = Gm.ReadCert(DataPath(Files.sealMaker.cert));
            SealMakerKey = Gm.ReadKey(DataPath(Files.sealMaker.key));
            TsaCert = Gm.ReadCert(DataPath(Files.tsa.cert));
            TsaKey = Gm.ReadKey(DataPath(Files.tsa.key));

            Directory.CreateDirectory(StateDir);
            Directory.CreateDirectory(Path.Combine(StateDir, "approve"));
            Directory.CreateDirectory(Path.Combine(StateDir, "reject"));
            Directory.CreateDirectory(Path.Combine(StateDir, "evidence"));
            string sp = Path.Combine(StateDir, "state.json");
            S = File.Exists(sp) ? ReadJson<State>(sp) : new State();
        }

        /// <summary>Runs a change of the state under the lock and writes it to state/state.json.</summary>
        public T Change<T>(Func<State, T> f)
        {
            lock (_lock)
            {
                T r = f(S);
                File.WriteAllText(Path.Combine(StateDir, "state.json"), JsonConvert.SerializeObject(S, Formatting.Indented), Encoding.UTF8);
                return r;
            }
        }

        public string NewId(string prefix)
        {
            return Change(s => { s.seq++; return prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + s.seq.ToString("D4"); });
        }

        public static string Now() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }

        /// <summary>True when some app pair with this appid gives this hashdata (MD5 form for /api, SM3 form for /apiV2).</summary>
        public bool CheckHash(string appid, string time, string hashdata, bool sm3)
        {
            if (string.IsNullOrEmpty(appid) || string.IsNullOrEmpty(time) || string.IsNullOrEmpty(hashdata))
                return false;
            foreach (AppPair p in Apps.Where(a => a.appid == appid))
            {
                string h = sm3 ? Gm.Sm3HashData(appid, time, p.secret) : Gm.Md5HashData(appid, time, p.secret);
                if (sm3 ? h == hashdata : h == hashdata.ToLowerInvariant())
                    return true;
            }
            return false;
        }

        public Seal FindSeal(string id)
        {
            return Seals.FirstOrDefault(s => s.id == id);
        }

        /// <summary>The user whose certificate is exactly this DER.</summary>
        public User FindUserByCert(byte[] der)
        {
            if (der == null) return null;
            return Users.FirstOrDefault(u => u.Cert.GetEncoded().SequenceEqual(der));
        }

        public User FindUserByLogin(string login)
        {
            return Users.FirstOrDefault(u => u.login == login);
        }

        /// <summary>
        /// The user a "certBase64" value names: the Base64 DER of the user's certificate, or the remote form
        /// "#type#loginB64#pwdB64#authCodeB64#..." whose login, password and auth code must all match.
        /// </summary>
        public User FindUserByCertField(string value, out string why)
        {
            why = null;
            if (string.IsNullOrEmpty(value)) { why = "no user certificate given"; return null; }
            if (value.StartsWith("#"))
            {
                string[] p = value.Split('#');
                if (p.Length < 5) { why = "malformed user field"; return null; }
                User u = FindUserByLogin(B64Text(p[2]));
                if (u == null) { why = "unknown user"; return null; }
                if (u.password != B64Text(p[3])) { why = "wrong password"; return null; }
                if (u.authCode != B64Text(p[4])) { why = "wrong authorisation code"; return null; }
                return u;
            }
            byte[] der;
            try { der = Gm.FromB64(value); } catch (FormatException) { why = "certificate is not Base64"; return null; }
            User user = FindUserByCert(der);
            if (user == null) why = "certificate belongs to no user";
            return user;
        }

        public static string B64Text(string b64)
        {
            if (b64 == null) return null;
            try { return Encoding.UTF8.GetString(Gm.FromB64(b64)); }
            catch (FormatException) { return null; }
        }

        public string StatePath(string rel) { return Path.Combine(StateDir, rel); }

        /// <summary>A pending id is approved (or rejected) by a file state/approve/&lt;id&gt; (state/reject/&lt;id&gt;).</summary>
        public string ApprovalFileStatus(string id)
        {
            if (File.Exists(Path.Combine(StateDir, "approve", id))) return "1";
            if (File.Exists(Path.Combine(StateDir, "reject", id))) return "2";
            return null;
        }
    }
}

// Stand-in for the seal web servers: makes the key files, certificates and seal images that its data
// files name and that do not exist yet (SM2 sm2p256v1 / SM3withSM2 for the CA, the seal maker, users and
// seals; RSA for the time-stamp authority).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace SealWebServer
{
    public static class Generator
    {
        const string Org = ",O=PdfSigner Stand-in,C=CN";

        public static void Run(Store st)
        {
            st.LoadLists();
            Directory.CreateDirectory(st.DataPath("certs"));
            Directory.CreateDirectory(st.DataPath("seals"));
            ServerFiles f = st.Files;
            X509Certificate ca;
            AsymmetricKeyParameter caKey;
            if (File.Exists(st.DataPath(f.ca.cert)))
            {
                ca = Gm.ReadCert(st.DataPath(f.ca.cert));
                caKey = Gm.ReadKey(st.DataPath(f.ca.key));
            }
            else
            {
                AsymmetricCipherKeyPair k = Gm.NewSm2Key();
                ca = Gm.MakeCert(k.Public, "CN=" + f.ca.subject + Org, null, k.Private, true, false, 20);
                caKey = k.Private;
                Save(st, f.ca, ca, caKey);
            }
            Make(st, f.sealMaker, f.sealMaker.subject, ca, caKey, false, false);
            Make(st, f.tsa, f.tsa.subject, ca, caKey, true, true);
            foreach (User u in st.Users)
                Make(st, new KeyFiles { cert = u.cert, key = u.key }, u.userName + ",OU=" + u.login, ca, caKey, false, false);
            foreach (Seal s in st.Seals)
            {
                if (s.cert != null)
                    Make(st, new KeyFiles { cert = s.cert, key = s.key }, s.name + ",OU=" + s.id, ca, caKey, false, false);
                if (!File.Exists(st.DataPath(s.image)))
                {
                    DrawSeal(s, st.DataPath(s.image));
                    Console.WriteLine("made " + s.image);
                }
            }
        }

        static void Make(Store st, KeyFiles kf, string cn, X509Certificate ca, AsymmetricKeyParameter caKey, bool rsa, bool tsa)
        {
            if (File.Exists(st.DataPath(kf.cert))) return;
            AsymmetricCipherKeyPair k = rsa ? Gm.NewRsaKey() : Gm.NewSm2Key();
            X509Certificate c = Gm.MakeCert(k.Public, "CN=" + cn + Org, ca, caKey, false, tsa, 10);
            Save(st, kf, c, k.Private);
        }

        static void Save(Store st, KeyFiles kf, X509Certificate c, AsymmetricKeyParameter key)
        {
            File.WriteAllBytes(st.DataPath(kf.cert), c.GetEncoded());
            Gm.WriteKey(st.DataPath(kf.key), key);
            Console.WriteLine("made " + kf.cert + " and " + kf.key + ": " + c.SubjectDN);
        }

        /// <summary>A red round seal: ring, star and the seal id, on a transparent ground.</summary>
        static void DrawSeal(Seal s, string path)
        {
            using (Bitmap b = new Bitmap(s.width, s.height, PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(b))
            using (Pen p = new Pen(Color.Red, Math.Max(2, s.width / 25f)))
            using (Brush r = new SolidBrush(Color.Red))
            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(6, s.width / 10f), FontStyle.Bold, GraphicsUnit.Pixel))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                float m = p.Width;
                g.DrawEllipse(p, m, m, s.width - 2 * m, s.height - 2 * m);
                PointF[] star = new PointF[10];
                float cx = s.width / 2f, cy = s.height / 2f, ro = s.width / 5f, ri = ro * 0.4f;
                for (int i = 0; i < 10; i++)
                {
                    double a = -Math.PI / 2 + i * Math.PI / 5;
                    float rr = i % 2 == 0 ? ro : ri;
                    star[i] = new PointF(cx + (float)(rr * Math.Cos(a)), cy + (float)(rr * Math.Sin(a)));
                }
                g.FillPolygon(r, star);
                StringFormat sf = new StringFormat { Alignment = StringAlignment.Center };
                g.DrawString(s.id, font, r, new RectangleF(0, cy + ro, s.width, font.Height + 2), sf);
                if (s.special)
                    g.DrawString("FREE", font, r, new RectangleF(0, cy - ro - font.Height - 2, s.width, font.Height + 2), sf);
                b.Save(path, ImageFormat.Png);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Ogutucu.Tests
{
    /// <summary>
    /// The game with -kk_yerel against the live-stream server stand-in (stubs/KKSunucu): demo code, socket,
    /// ready, viewers' events sent through POST /olay. The server's own fake viewers send an event every 4–8 s
    /// after hazir, so the checks look for this test's viewers (kk_…) only.
    /// </summary>
    public class CanliYayinTestleri
    {
        const string HAZIR_BAS = "YAYINA HAZIRIM'a bas", CANLI = "Bağlandı · demo izleyiciler";

        /// <summary>One server stand-in on a free port and, unless told not to, the game pointed at it.</summary>
        internal sealed class Canli : IDisposable
        {
            readonly Process sunucu;
            readonly StringBuilder gunluk = new StringBuilder();
            readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            public readonly string Adres;
            public readonly Oyun Oyun;

            public Canli(bool oyunla = true)
            {
                var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
                Adres = "http://127.0.0.1:" + port;
                sunucu = Oyun.Baslat("KKSunucu", new[] { port.ToString() });
                sunucu.OutputDataReceived += (_, e) => { if (e.Data != null) lock (gunluk) gunluk.AppendLine(e.Data); };
                sunucu.BeginOutputReadLine();
                Bekle(() => { try { return http.GetAsync(Adres + "/durum?kod=x").Result.IsSuccessStatusCode; } catch (Exception) { return false; } }, "sunucu");
                if (!oyunla) return;
                Oyun = new Oyun(null, "-kk_varsayilan", "-kk_yerel", "-kk_yerelsunucu", Adres);
                Bekle(() => Gunluk.Contains("soket açıldı"), "soket");
            }

            public string Gunluk { get { lock (gunluk) return gunluk.ToString(); } }
            public int Hazirlar => Gunluk.Split('\n').Count(s => s.Contains("{\"type\":\"hazir\"}"));

            public void Gonder(string yol, string govde = "") =>
                http.PostAsync(Adres + yol, new StringContent(govde, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

            /// <summary>The screen once it shows the text (polled every 0.2 s of play).</summary>
            public List<string> EkranGelince(string metin)
            {
                for (int i = 0; i < 40; i++) { var e = Oyun.Ekran("bekle 0.2"); if (e.Contains(metin)) return e; }
                throw new Exception("ekranda yok: " + metin + "\n" + Oyun.Cikti);
            }

            public void Bekle(Func<bool> kosul, string ne)
            {
                var s = Stopwatch.StartNew();
                while (!kosul()) { if (s.Elapsed.TotalSeconds > 20) throw new TimeoutException(ne + "\n" + Gunluk); Thread.Sleep(50); }
            }

            /// <summary>Ready pressed (the menu closes) and the server's ok status shown.</summary>
            public List<string> Hazir()
            {
                EkranGelince(HAZIR_BAS);
                Oyun.Yaz("tikla YAYINA HAZIRIM");
                var e = EkranGelince(CANLI);
                Bekle(() => Hazirlar == 1, "hazir");
                return e;
            }

            public void Dispose()
            {
                Oyun?.Dispose();
                try { sunucu.Kill(true); sunucu.WaitForExit(); } catch (InvalidOperationException) { }
                sunucu.Dispose(); http.Dispose();
            }
        }

        static long Kalan(List<string> e) => long.Parse(e[e.IndexOf("Y I Ğ I N D A    K A L A N") + 1].Replace(".", ""));
        static int Hediyeler(List<string> e) => e.Count(s => s.StartsWith("→ "));
        static string Olay(string tur, string id, string ad, string ek) =>
            "{\"type\":\"" + tur + "\",\"user\":{\"id\":\"" + id + "\",\"name\":\"" + ad + "\",\"avatar\":\"\"}," + ek + "}";

        [Fact]
        public void Sunucuyla_demo_rozeti_hazir_ve_gul_hediyesi_yigini_buyutur()
        {
            using var c = new Canli();
            var menu = c.EkranGelince(HAZIR_BAS);
            Assert.Contains("DEMO", menu);
            Assert.Contains("DEMO · sahte izleyiciler", menu);

            var oyun = c.Hazir();
            Assert.DoesNotContain("AYARLAR", oyun);
            Assert.DoesNotContain("YAYINA HAZIRIM", oyun);
            Assert.Contains("DEMO", oyun);

            // Deste Yağmuru (Ekle1): count × diamonds × jeton × ekle1Kat, the game's defaults under -kk_varsayilan.
            long beklenen = (long)(3 * OyunAyar.Tanim("jeton").varsayilan * OyunAyar.Tanim("ekle1Kat").varsayilan);
            for (int deneme = 0; ; deneme++)
            {
                // A fake viewer's gift in the window (a second notice) spoils the sum: try again.
                var once = c.Oyun.Ekran("bekle 0.3");
                if (Hediyeler(once) > 0 && deneme < 4) { c.Oyun.Yaz("bekle 4.5"); continue; }
                c.Gonder("/olay", Olay("gift", "9001", "kk_gulcu", "\"giftName\":\"Rose\",\"giftId\":5655,\"diamonds\":1,\"count\":3"));
                var hemen = c.Oyun.Ekran("bekle 0.5");
                var sonra = c.Oyun.Ekran("bekle 3.5");
                if ((Hediyeler(hemen) > 1 || Hediyeler(sonra) > 1) && deneme < 4) { c.Oyun.Yaz("bekle 4.5"); continue; }
                string miktar = "+" + (beklenen / 1_000_000) + " milyon";
                Assert.Contains("@kk_gulcu", hemen);
                Assert.Contains("×3", hemen);
                Assert.Contains("→ Deste Yağmuru", hemen);
                Assert.Contains(miktar, hemen);
                Assert.Contains("@kk_gulcu  " + miktar, hemen);      // the amount flying over the counter
                Assert.Equal(beklenen, Kalan(sonra) - Kalan(once));
                break;
            }
        }

        [Fact]
        public void Gecersiz_kod_reddedilir_uyku_seridine_dokunmak_hazir_gonderir()
        {
            using var c = new Canli();
            c.Oyun.Yaz("yaz KodAlan XX-0000-0000");
            c.EkranGelince("Oyun kodu geçersiz.");
            Assert.Contains("GET /durum?kod=XX-0000-0000", c.Gunluk);

            c.Hazir();
            // While the session is live a tap on the strip sends nothing.
            c.Oyun.Yaz("tikla Serit");
            c.Oyun.Ekran("bekle 0.5");
            Assert.Equal(1, c.Hazirlar);

            c.Gonder("/durum-gonder?durum=uyku");
            c.EkranGelince(HAZIR_BAS);
            c.Oyun.Yaz("tikla Serit");
            c.Bekle(() => c.Hazirlar == 2, "ikinci hazir");
            c.EkranGelince(CANLI);
            Assert.DoesNotContain("düğme yok", c.Oyun.Cikti);        // both taps found the strip
        }

        [Fact]
        public void Yorum_her_izleyici_icin_bir_kez_katildi_gosterir()
        {
            using var c = new Canli();
            c.Hazir();
            c.Gonder("/olay", Olay("chat", "9101", "kk_ali", "\"text\":\"selam\""));
            c.Gonder("/olay", Olay("chat", "9101", "kk_ali", "\"text\":\"yine ben\""));
            c.Gonder("/olay", Olay("chat", "9102", "kk_veli", "\"text\":\"merhaba\""));
            var e = c.Oyun.Ekran("bekle 0.5");
            Assert.Equal(1, e.Count(s => s == "@kk_ali katıldı"));
            Assert.Equal(1, e.Count(s => s == "@kk_veli katıldı"));
        }

        [Fact]
        public void Dron_Gelir_hediyesi_adli_dron_ekler()
        {
            using var c = new Canli();
            c.Hazir();
            // Doughnut is Dron Gelir in the gift table; the name is longer than the tag's 16 characters.
            string avatar = c.Adres + "/avatar/3.png";
            c.Gonder("/olay", "{\"type\":\"gift\",\"user\":{\"id\":\"9201\",\"name\":\"kk_dronci_uzun_adli\",\"avatar\":\"" + avatar
                + "\"},\"giftName\":\"Doughnut\",\"count\":1}");
            var e = c.Oyun.Ekran("bekle 0.5");
            Assert.Contains("→ Dron Gelir", e);
            Assert.Contains("@kk_dronci_uzun_a…", e);   // the notice
            Assert.Contains("@kk_dronci_uzun_a", e);    // the tag over the drone: "@" and 16 characters
            // The tag's avatar comes through the client's image proxy.
            c.Bekle(() => c.Gunluk.Contains("GET /img?u=" + Uri.EscapeDataString(avatar) + " → 200"), "avatar");
        }
    }

    /// <summary>The client's avatar pictures (KKBaglanti.Avatar), in process, through the server stand-in's /img.</summary>
    [Collection("Durum")]
    public class KKResimTestleri
    {
        [Fact]
        public void Avatar_onbellegi_300u_asinca_biraktigi_resimleri_yok_eder()
        {
            Oyun.MotorBaslat();
            using var c = new CanliYayinTestleri.Canli(oyunla: false);
            var go = new UnityEngine.GameObject("KK_Baglanti");
            go.SetActive(false);
            var bag = go.AddComponent<ObneRex.KKBaglanti>();
            bag.yerelDeneme = true; bag.yerelSunucu = c.Adres;
            go.SetActive(true);
            try
            {
                // 302 viewers' avatars: the last one drops the 301 cached before it.
                var dokular = new List<UnityEngine.Texture2D>();
                for (int i = 0; i < 302; i++)
                    bag.Avatar(new ObneRex.KKKisi { Avatar = c.Adres + "/avatar/kk" + i + ".png" }, t => dokular.Add(t));
                var s = Stopwatch.StartNew();
                while (dokular.Count < 302 && s.Elapsed.TotalSeconds < 60) { UnityEngine.Motor.Kare(0.02f); Thread.Sleep(5); }
                Assert.Equal(302, dokular.Count);
                Assert.True(dokular.All(t => t is not null));          // each download gave a picture
                Assert.Equal(301, dokular.Count(t => !t));
            }
            finally { UnityEngine.Object.Destroy(go); UnityEngine.Motor.Kare(0.02f); }
        }
    }
}

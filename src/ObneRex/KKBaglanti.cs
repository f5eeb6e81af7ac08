/*
 * Connects the game to a live-stream server through one scene-persistent Unity component. Awake
 * builds a single KKIstemci and forwards its events through this class's own events. Start checks
 * the saved game code and otherwise falls back to a demo code, or to locally generated fake events
 * when no server is reachable. Codes live in PlayerPrefs under keys suffixed with oyunId. Incoming
 * events are dropped until YayinaHazirim is called, then tagged with an action from the merged
 * settings. Update pumps the client's queue every frame, so client events reach listeners on
 * Unity's main thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace ObneRex
{
    /// <summary>
    /// Oyunu canlı yayın sunucusuna bağlayan bileşen.
    ///
    /// Kullanım:
    ///   KKBaglanti.Ornek.Olay += o =&gt; { if (o.Tur=="gift" &amp;&amp; o.Aksiyon=="jump") ...; };
    ///   KKBaglanti.Ornek.YayinaHazirim();   // hazır basma zorunlu
    ///
    /// Varsayılan ayarlar Ayarlar.json'dan okunur.
    /// Oyun KODU + DEMO KODU PlayerPrefs'te saklanır.
    /// </summary>
    public class KKBaglanti : MonoBehaviour
    {
        /// <summary>KK Game Lab'in verdiği oyun id'si (küçük harf, ör. kosu). Her istekte &amp;oyun= ile gider.</summary>
        [Header("Oyun"), Tooltip("KK Game Lab'in verdiği oyun id'si (küçük harf, ör. kosu). Her istekte &oyun= ile gider.")]
        public string oyunId = "oyunid";
        /// <summary>Boşsa Application.version (Player Settings → Version). Teslim zip'inin adındaki sürümle aynı olmalı.</summary>
        [Tooltip("Boşsa Application.version (Player Settings → Version). Teslim zip'inin adındaki sürümle aynı olmalı.")]
        public string surum = "";
        /// <summary>
        /// Used only while yerelDeneme is off; Taban strips any trailing slash from it.
        /// </summary>
        [Header("Sunucu")]
        public string sunucu = "https://canli.obnerex.com";
        /// <summary>Kitteki deneme sunucusuna bağlan: node deneme_sunucusu.mjs --pc &lt;id&gt;. Teslim derlemesinde KAPALI olmalı.</summary>
        [Tooltip("Kitteki deneme sunucusuna bağlan: node deneme_sunucusu.mjs --pc <id>. Teslim derlemesinde KAPALI olmalı.")]
        public bool yerelDeneme;
        [Tooltip("Hediye → aksiyon varsayılanı (Ayarlar.json)")]
        public TextAsset ayarlarJson;
        /// <summary>
        /// Fallback local address when yerelDeneme is on and no -kk_yerelsunucu argument was given.
        /// </summary>
        public string yerelSunucu = "http://localhost:8200";

        /// <summary>
        /// Set by the first instance to run Awake; later duplicates destroy their own GameObject,
        /// so this keeps pointing at the surviving component.
        /// </summary>
        public static KKBaglanti Ornek { get; private set; }

        /// <summary>Canlı bağlantı. Örnek değilken de kendiniz kurabilirsiniz.</summary>
        public KKIstemci Istemci { get; private set; }
        /// <summary>Yayıncının oyun kodu (gösterge için) ya da demo kodu.</summary>
        public string Kod { get; private set; }
        /// <summary>
        /// Overwritten by whichever comes last: a code check passed to Basla, the offline demo, or
        /// a license message's demo flag.
        /// </summary>
        public bool Demo { get; private set; }
        /// <summary>Sunucuya hiç erişilemedi: baloncuklar yerel sahteyle akar.</summary>
        public bool CevrimdisiDemo { get; private set; }
        /// <summary>
        /// Gate checked by OlayGeldi; once set by YayinaHazirim it is not cleared anywhere in this
        /// class.
        /// </summary>
        public bool YayinaHazir { get; private set; }
        /// <summary>
        /// Latest status, either from the server or built locally by Durum; null until the first
        /// one arrives.
        /// </summary>
        public KKDurum SonDurum { get; private set; }
        /// <summary>
        /// Starts as the Ayarlar.json defaults and is replaced by the merge of those defaults with
        /// each server settings message.
        /// </summary>
        public Dictionary<string, object> Ayar { get; private set; }
        /// <summary>Sunucudan gelen son lisans iletisi; gelmediyse null.</summary>
        public Dictionary<string, object> Lisans { get; private set; }

        // ───── olaylar ─────
        public event Action<KKOlay> Olay;
        public event Action<KKDurum> DurumDegisti;
        /// <summary>Kayıtlı kod yok ya da geçersiz: oyun kodu istenir (argüman: neden).</summary>
        public event Action<string> KodGerekli;
        public event Action<Dictionary<string, object>> AyarDegisti;
        public event Action<Dictionary<string, object>> LisansGeldi;

        /// <summary>
        /// Each server settings message is merged onto these file defaults, not onto the previous
        /// merged result.
        /// </summary>
        private Dictionary<string, object> varsayilanAyar = new Dictionary<string, object>();
        /// <summary>
        /// Avatar cache keyed by the original avatar URL, not by the proxied address.
        /// </summary>
        private readonly Dictionary<string, Texture2D> resimler = new Dictionary<string, Texture2D>();
        /// <summary>macOS/Windows geliştirme: -kk_yerelsunucu http://localhost:8200</summary>
        private static string YerelArg()
        {
            // Returns the argument after the flag, or null when the flag is absent or is the last
            // argument.
            string[] a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, "-kk_yerelsunucu");
            return i >= 0 && i + 1 < a.Length ? a[i + 1] : null;
        }
        /// <summary>
        /// With yerelDeneme the command-line address wins over yerelSunucu. The client copies this
        /// value once in Awake, while SurumDenetle reads it again on each call.
        /// </summary>
        private string Taban => (yerelDeneme ? (YerelArg() ?? yerelSunucu) : sunucu).TrimEnd('/');
        /// <summary>
        /// One stored streamer code per oyunId, so different games on one device keep separate
        /// codes.
        /// </summary>
        private string KodAnahtari => "kk_kod_" + oyunId;
        private string DemoAnahtari => "kk_demo_" + oyunId;

        // ───── geliştirme demosu ─────
        private static readonly string[] SahteAd = { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06", "Elif", "Burak", "Ceren", "Selin", "Deniz" };
        /// <summary>
        /// Repeated entries weight the random pick toward them.
        /// </summary>
        private static readonly string[] SahteHediye = { "Rose", "Rose", "Rose", "TikTok", "Finger Heart", "Rosa", "Perfume", "Doughnut", "Hand Heart", "Confetti", "GG", "Ice Cream Cone", "Game Controller" };
        /// <summary>
        /// Coin values pair with SahteHediye by index, so both arrays must keep the same length and
        /// order.
        /// </summary>
        private static readonly int[] SahteJeton = { 1, 1, 1, 1, 5, 10, 20, 30, 100, 100, 1, 1, 100 };
        private static readonly string[] SahteYorum = { "merhaba!", "selam herkese", "harika oyun", "ben de geldim" };
        /// <summary>
        /// Seconds until the next fake event; it starts at zero, so the first one comes on the
        /// first eligible frame.
        /// </summary>
        private float sahteSaat;

        void Awake()
        {
            // A second copy, for example from reloading the scene that holds this component,
            // removes itself and leaves the existing connection alone.
            if (Ornek != null && Ornek != this) { Destroy(gameObject); return; }
            Ornek = this;
            DontDestroyOnLoad(gameObject);
            if (string.IsNullOrEmpty(surum)) surum = Application.version;
            if (ayarlarJson != null)
            {
                // A parse result that is not a JSON object keeps the empty defaults; a parse
                // exception is only logged.
                try { varsayilanAyar = KKJson.Parse(ayarlarJson.text) as Dictionary<string, object> ?? varsayilanAyar; }
                catch (Exception e) { Debug.LogWarning("Ayarlar.json okunamadı: " + e.Message); }
            }
            Ayar = varsayilanAyar;
            // Null becomes empty; the client then leaves cihaz out of the socket address.
            string cihaz = SystemInfo.deviceUniqueIdentifier ?? "";
            // The device id is cut to its first 16 characters before the client sends it.
            Istemci = new KKIstemci(Taban, oyunId, surum, cihaz.Length > 16 ? cihaz.Substring(0, 16) : cihaz);
            Istemci.Olay += OlayGeldi;
            // SonDurum is assigned before listeners run, so handlers that read it see the new
            // status.
            Istemci.DurumDegisti += d => { SonDurum = d; DurumDegisti?.Invoke(d); };
            // A settings message replaces Ayar with the merge and then notifies listeners.
            Istemci.Ayarlar += a => { Ayar = KKAyar.Birlestir(varsayilanAyar, a); AyarDegisti?.Invoke(Ayar); };
            // A license message overrides Demo with its own demo flag before listeners run.
            Istemci.Lisans += l => { Lisans = l; Demo = KKJson.Bool(l, "demo"); LisansGeldi?.Invoke(l); };
            Istemci.Kapandi += Kapandi;
        }

        /// <summary>
        /// Start follows the Awake calls of objects loaded with the scene, so handlers subscribed
        /// there receive the first KodGerekli and status events.
        /// </summary>
        async void Start() { await Baslat(); }

        public async Task Baslat()
        {
            string kayitli = PlayerPrefs.GetString(KodAnahtari, "");
            if (kayitli.Length > 0)
            {
                var r = await Istemci.KodDogrula(kayitli);
                // Network failures retry the saved code every 10 seconds and show the reason as a
                // not-ok status; a rejection from the server is not retried.
                while (r.Ag) { Durum(r.Neden, false); await Task.Delay(10000); r = await Istemci.KodDogrula(kayitli); }
                // A valid saved code connects directly and skips the demo.
                if (r.Gecerli) { Basla(kayitli, r.Demo); return; }
                // Carries the server's reason for rejecting the saved code; the game then runs in
                // demo until KodGir succeeds.
                KodGerekli?.Invoke(r.Neden);
            }
            else KodGerekli?.Invoke("");
            // Reached both when no code was saved and when the saved code was rejected.
            await DemoyaGec();
        }

        /// <summary>Oyun kodunu dene; geçerliyse hatırlanır ve bağlanılır.</summary>
        public async Task<KKKodSonucu> KodGir(string kod)
        {
            // KodDogrula normalises the code itself. The same normalised form is stored and
            // connected, so " ab12345678 " is saved as AB-1234-5678.
            var r = await Istemci.KodDogrula(kod);
            if (r.Gecerli)
            {
                PlayerPrefs.SetString(KodAnahtari, KKIstemci.KodDuzelt(kod));
                PlayerPrefs.Save();
                Basla(KKIstemci.KodDuzelt(kod), r.Demo);
            }
            // On failure nothing is stored and the current connection, such as the demo, keeps
            // running; callers read Neden and Ag from the result.
            return r;
        }

        private async Task DemoyaGec()
        {
            string demo = PlayerPrefs.GetString(DemoAnahtari, "");
            // A stored demo code is rechecked here. A rejection and a network failure both discard
            // it, unlike the retry loop in Baslat.
            if (demo.Length > 0 && !(await Istemci.KodDogrula(demo)).Gecerli) demo = "";
            // DemoKoduAl returns null on any failure, which is folded to empty here.
            if (demo.Length == 0) demo = await Istemci.DemoKoduAl() ?? "";
            if (demo.Length == 0)
            {
                // sunucuya hiç erişilemedi: sahte baloncuklar
                CevrimdisiDemo = true; Demo = true;
                // Offline demo: no connection is opened, and Update generates fake events instead;
                // the local status shows as durum "demo".
                Durum("DEMO", true);
                return;
            }
            PlayerPrefs.SetString(DemoAnahtari, demo);
            PlayerPrefs.Save();
            // A demo code is always connected with demo true, whatever the check reported.
            Basla(demo, true);
        }

        private void Basla(string kod, bool demo)
        {
            // Clearing the offline flag makes Update stop fake events once a real connection
            // starts.
            Kod = kod; Demo = demo; CevrimdisiDemo = false;
            Istemci.Baglan(kod);
        }

        /// <summary>
        /// Only close code 4001 (code rejected, client stops reconnecting) is handled here; for
        /// other codes the client's own loop reconnects.
        /// </summary>
        private async void Kapandi(int kod, string neden)
        {
            if (kod == 4001)
            {
                var r = await Istemci.KodDogrula(Kod);
                // As in Baslat, a network failure retries the same code rather than dropping it.
                while (r.Ag) { Durum(r.Neden, false); await Task.Delay(10000); r = await Istemci.KodDogrula(Kod); }
                if (r.Gecerli) { Basla(Kod, r.Demo); return; }
                // Comparing with the stored demo key tells a lapsed demo code apart from the
                // streamer's own code.
                if (Kod == PlayerPrefs.GetString(DemoAnahtari, ""))
                {
                    // demo kodu düşmüş: yenisini al
                    PlayerPrefs.DeleteKey(DemoAnahtari);
                    // The key is deleted first, so DemoyaGec skips revalidation and requests a
                    // fresh demo code.
                    await DemoyaGec();
                    return;
                }
                // The streamer's stored code is not deleted here, so Baslat tries it again on the
                // next launch while the game falls back to demo meanwhile.
                KodGerekli?.Invoke(r.Neden);
                await DemoyaGec();
            }
        }

        // ───── oyun kuyruğu ─────

        /// <summary>Hazır basılmazsa olay gelmez.</summary>
        public void YayinaHazirim()
        {
            // Setting the local flag also enables offline fake events, which need no server.
            YayinaHazir = true;
            // Gonder returns without sending when the socket is not open, so calling this before a
            // connection opens sends nothing to the server.
            Istemci.Hazir();
        }

        public void DurumSeridineDokunuldu()
        {
            // sunucu "var, kapalı" ve "hazır basılmamış" ekranları dokunuşla toparlanır
            if (SonDurum != null && (SonDurum.Durum == "yayinYok" || SonDurum.Durum == "uyku")) Istemci.Hazir();
        }

        private void OlayGeldi(KKOlay o)
        {
            // Events that arrive before readiness are dropped, not buffered.
            if (!YayinaHazir) return;
            // Overwrites any Aksiyon already on the event with the mapping from the current Ayar.
            o.Aksiyon = KKAyar.AksiyonBul(Ayar, o);
            Olay?.Invoke(o);
        }

        /// <summary>
        /// A local status maps ok true to durum "demo" and false to "koptu", and goes out through
        /// the same event as server statuses.
        /// </summary>
        private void Durum(string metin, bool ok) { SonDurum = new KKDurum { Metin = metin, Ok = ok, Durum = ok ? "demo" : "koptu" }; DurumDegisti?.Invoke(SonDurum); }

        void Update()
        {
            // Every KKIstemci event handler wired in Awake runs from this call, on the main
            // thread.
            if (Istemci != null) Istemci.Isle();
            // The timer counts down only during an offline demo after readiness; unscaled time
            // keeps events coming while Time.timeScale is zero.
            if (CevrimdisiDemo && YayinaHazir && (sahteSaat -= Time.unscaledDeltaTime) <= 0f)
            {
                // The next fake event comes after 2 to 5 seconds.
                sahteSaat = UnityEngine.Random.Range(2f, 5f);
                OlayGeldi(SahteOlay());
            }
        }

        void OnApplicationQuit() { if (Istemci != null) Istemci.Kapat(); }
        /// <summary>
        /// Only the registered instance closes the client; a duplicate returned from Awake before
        /// creating one.
        /// </summary>
        void OnDestroy() { if (Ornek == this && Istemci != null) Istemci.Kapat(); }

        // ───── resimler (Texture2D; uygulama açıkken önbellekli, en fazla 300) ─────
        public void Avatar(KKKisi kisi, Action<Texture2D> bitti)
        {
            // A null person or an empty avatar URL calls back at once with null.
            if (kisi == null || string.IsNullOrEmpty(kisi.Avatar)) { bitti(null); return; }
            // Cache hits call back synchronously; misses call back later from the coroutine, with
            // null on failure.
            if (resimler.TryGetValue(kisi.Avatar, out var t)) { bitti(t); return; }
            StartCoroutine(ResimIndir(kisi.Avatar, bitti));
        }

        private System.Collections.IEnumerator ResimIndir(string url, Action<Texture2D> bitti)
        {
            // The download goes through the server's image proxy, while the cache key stays the
            // original URL.
            using (var isteme = UnityWebRequestTexture.GetTexture(Istemci.ResimAdresi(url)))
            {
                isteme.timeout = 15;
                yield return isteme.SendWebRequest();
                Texture2D t = null;
                if (isteme.result == UnityWebRequest.Result.Success)
                {
                    t = DownloadHandlerTexture.GetContent(isteme);
                    // Past 300 entries the whole cache is dropped and its textures destroyed at once,
                    // so it never holds more than 301 textures.
                    if (resimler.Count > 300) { foreach (var eski in resimler.Values) if (eski) Destroy(eski); resimler.Clear(); }
                    resimler[url] = t;
                }
                // The callback runs on success and on failure alike; concurrent requests for an
                // uncached URL each start their own download.
                bitti(t);
            }
        }

        // ───── güncelleme ─────
        public async void SurumDenetle(Action<string, string> yeniVar)
        {
            // Returns silently when the request fails or the reply lacks ok true.
            var b = await Istemci.SurumBilgisi();
            if (b == null || !KKJson.Bool(b, "ok")) return;
            string s = KKJson.Str(b, "surum", "");
            // Calls back only when the server version compares higher, for example 1.2.10 over
            // 1.2.9. The download path defaults to /indir/ plus oyunId and is appended to Taban.
            if (KKIstemci.YeniSurumMu(s, surum)) yeniVar(s, Taban + KKJson.Str(b, "adres", "/indir/" + oyunId));
        }

        // ───── sahte olaylar (yalnızca yerel demo) ─────
        private KKOlay SahteOlay()
        {
            string ad = SahteAd[UnityEngine.Random.Range(0, SahteAd.Length)];
            var o = new KKOlay { Kisi = new KKKisi { Id = ad.ToLowerInvariant(), Ad = ad, Avatar = "" }, Adet = 1, Metin = "", HediyeAd = "", HediyeResim = "" };
            // The split is chat below 0.55 (55%), gift from 0.55 up to 0.85 (30%), and member
            // otherwise (15%).
            float r = UnityEngine.Random.value;
            if (r < 0.55f) { o.Tur = "chat"; o.Metin = SahteYorum[UnityEngine.Random.Range(0, SahteYorum.Length)]; }
            else if (r < 0.85f)
            {
                // The gift count stays 1, and Jeton is the entry at the same index in SahteJeton.
                o.Tur = "gift"; int i = UnityEngine.Random.Range(0, SahteHediye.Length); o.HediyeAd = SahteHediye[i]; o.Jeton = SahteJeton[i];
            }
            else o.Tur = "member";
            return o;
        }
    }

    // ───── kolay sınıflar ─────
    public class KKKisi
    {
        public string Id, Ad, Avatar;
    }

    /// <summary>
    /// One chat, gift, like, follow, member or share event, built either by KKIstemci.OlayYap from
    /// server JSON or by SahteOlay locally.
    /// </summary>
    public class KKOlay
    {
        public string Tur;               // "chat"|"gift"|"like"|"follow"|"member"|"share"
        public KKKisi Kisi;
        public string Metin;             // chat
        public int Adet;                 // beğeni/hediye
        public string HediyeAd;          // gift
        public long HediyeId;
        public int Jeton;                // gift: bu gönderimin toplamı
        public string HediyeResim;
        /// <summary>Atanan aksiyon kimliği; "" → atanmamış.</summary>
        public string Aksiyon;
        /// <summary>
        /// The raw server message; fake events leave it null.
        /// </summary>
        public Dictionary<string, object> Ham;
    }

    public class KKDurum
    {
        public string Metin;
        public bool Ok;
        public string Durum;             // ör. demo|koptu|uyku|yayinYok
    }

    /// <summary>
    /// Result of KodDogrula: Gecerli is set only on an ok reply, and Ag only when the request
    /// threw, which callers treat as a reason to retry.
    /// </summary>
    public class KKKodSonucu
    {
        public bool Gecerli, Demo, Tum;
        public bool Ag;                  // internet yok (daha sonra tekrar dene)
        public string Neden;
        public Dictionary<string, object> Ham;
    }
}

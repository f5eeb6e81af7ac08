/*
 * Talks to the live-stream server over HTTP for code checks, demo codes and version info, and over
 * a WebSocket for the live feed. Baglan starts a background loop that connects, reads text
 * messages, parses them as JSON and turns them into events. The loop reconnects with backoff until
 * it is cancelled or closed with 4001. Background work does not raise events directly; it queues
 * callbacks that run only when the owner calls Isle on its own thread. The ws field is shared
 * between that loop, Gonder and Kapat, and a semaphore serialises sends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObneRex
{
    /// <summary>
    /// Sunucuyla konuşan istemci (Unity Mono). Mesajlar "type" alanıyla gider.
    /// Olaylar Isle() çağrıldığında ana iş parçacığında gelir (KKBaglanti.Update pompalar).
    /// </summary>
    public class KKIstemci
    {
        /// <summary>
        /// Fixed at construction; trailing slashes are removed from Sunucu, and null values become
        /// empty.
        /// </summary>
        public readonly string Sunucu, Oyun, Surum, Cihaz;

        public event Action<KKOlay> Olay;
        public event Action<KKDurum> DurumDegisti;
        public event Action<Dictionary<string, object>> Ayarlar;
        public event Action<Dictionary<string, object>> Lisans;
        public event Action<List<object>> HediyeListesi;
        public event Action Baglandi;
        public event Action<int, string> Kapandi;   // kod, neden (4001 geçersiz kod: yeniden bağlanılmaz)

        /// <summary>
        /// True only while the loop's current socket is open; between reconnects ws is null.
        /// </summary>
        public bool Acik => ws != null && ws.State == WebSocketState.Open;
        /// <summary>
        /// Set when the server closes with 4001 and cleared by Baglan.
        /// </summary>
        public bool Durdu { get; private set; }

        // ───── tek yönlü iş parçacığı → ana iş parçacığı kuyruğu ─────
        private readonly ConcurrentQueue<Action> kuyruk = new ConcurrentQueue<Action>();
        /// <summary>
        /// Called from the background loop; ConcurrentQueue lets it enqueue while Isle dequeues on
        /// another thread.
        /// </summary>
        private void Kuyruga(Action a) => kuyruk.Enqueue(a);
        public void Isle()
        {
            // Drains everything queued, including callbacks added during the drain; an exception
            // in one handler is logged and the rest still run.
            while (kuyruk.TryDequeue(out var a))
            {
                try { a(); } catch (Exception e) { Console.Error.WriteLine("KK olay işleyici hatası: " + e); }
            }
        }

        /// <summary>
        /// Each Baglan makes a new source, and Kapat cancels it to stop the current loop.
        /// </summary>
        private CancellationTokenSource iptal;
        private ClientWebSocket ws;
        /// <summary>
        /// Allows one SendAsync at a time, since ClientWebSocket does not support concurrent sends.
        /// </summary>
        private readonly SemaphoreSlim yazKilidi = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The normalised code reused on every reconnect.
        /// </summary>
        private string kod;

        public KKIstemci(string sunucu, string oyun, string surum, string cihaz)
        {
            Sunucu = (sunucu ?? "").TrimEnd('/');
            Oyun = oyun;
            Surum = surum ?? "";
            Cihaz = cihaz ?? "";
        }

        /// <summary>Oyun kodunu düzelt: küçük/büyük, boşluk, 10 karakterde tire.</summary>
        public static string KodDuzelt(string k)
        {
            // Uppercases the code and removes spaces, tabs and line breaks.
            string s = (k ?? "").ToUpperInvariant().Replace(" ", "").Replace("\t", "").Replace("\n", "").Replace("\r", "");
            // Only a 10-character code that starts with two letters and has no hyphen is split
            // 2-4-4; anything else is returned as is.
            if (s.Length == 10 && char.IsLetter(s[0]) && char.IsLetter(s[1]) && s.IndexOf('-') < 0)
                s = s.Substring(0, 2) + "-" + s.Substring(2, 4) + "-" + s.Substring(6);
            return s;
        }

        /// <summary>
        /// Image URLs are routed through the server's /img endpoint, with the URL escaped as the u
        /// parameter.
        /// </summary>
        public string ResimAdresi(string url) =>
            string.IsNullOrEmpty(url) ? "" : Sunucu + "/img?u=" + Uri.EscapeDataString(url);

        private static string Q(string s) => Uri.EscapeDataString(s ?? "");

        /// <summary>
        /// Throws on network errors and, as HttpWebRequest does, on error HTTP statuses; each
        /// caller catches.
        /// </summary>
        private static async Task<string> Getir(string adres, int zamanAsimiMs)
        {
            var istek = (HttpWebRequest)System.Net.HttpWebRequest.Create(adres);
            istek.Timeout = zamanAsimiMs;
            istek.UserAgent = "ObneRexOyun";
            using (var cevap = (HttpWebResponse)await istek.GetResponseAsync())
            using (var akis = new System.IO.StreamReader(cevap.GetResponseStream(), Encoding.UTF8))
                return await akis.ReadToEndAsync();
        }

        /// <summary>GET /durum — oyun kodunu doğrular.</summary>
        public async Task<KKKodSonucu> KodDogrula(string k)
        {
            k = KodDuzelt(k);
            var s = new KKKodSonucu();
            // An empty code fails without a request and with Ag false, so callers do not retry it.
            if (k.Length == 0) { s.Neden = "Oyun kodunu yaz."; return s; }
            try
            {
                string yanit = await Getir(Sunucu + "/durum?kod=" + Q(k) + "&oyun=" + Q(Oyun), 12000);
                var o = KKJson.Parse(yanit) as Dictionary<string, object>;
                s.Ham = o;
                // A reply that is not a JSON object counts as invalid, not as a network failure.
                if (o == null) { s.Neden = "Sunucudan beklenmeyen yanıt."; return s; }
                // Any reply without ok true is a rejection; its mesaj text, if present, becomes
                // Neden.
                if (!KKJson.Bool(o, "ok")) { s.Neden = KKJson.Str(o, "mesaj", "Oyun kodu geçersiz."); return s; }
                s.Gecerli = true; s.Demo = KKJson.Bool(o, "demo"); s.Tum = KKJson.Bool(o, "tum");
            }
            catch (Exception) { s.Ag = true; s.Neden = "İnternet bağlantısı yok, yeniden deneniyor…"; }
            return s;
        }

        /// <summary>GET /deneme — yönlendirme adresindeki demo kodu.</summary>
        public async Task<string> DemoKoduAl()
        {
            try
            {
                var istek = (HttpWebRequest)System.Net.HttpWebRequest.Create(Sunucu + "/deneme?oyun=" + Q(Oyun));
                // Redirects are not followed, so the code is read from the redirect's own Location
                // header.
                istek.AllowAutoRedirect = false;
                istek.Timeout = 12000; istek.UserAgent = "ObneRexOyun";
                using (var cevap = (HttpWebResponse)await istek.GetResponseAsync())
                {
                    string yon = cevap.Headers["Location"] ?? "";
                    // Takes the kod value up to the next & and unescapes it: Location
                    // /oyna?kod=AB-12&x=1 gives AB-12, and a header without kod= gives null.
                    int p = yon.IndexOf("kod=", StringComparison.Ordinal);
                    if (p < 0) return null;
                    int son = yon.IndexOf('&', p);
                    return Uri.UnescapeDataString(son < 0 ? yon.Substring(p + 4) : yon.Substring(p + 4, son - p - 4));
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>GET /indir/&lt;oyun&gt;/surum.json</summary>
        public async Task<Dictionary<string, object>> SurumBilgisi()
        {
            // Null on any failure or when the reply is not an object.
            try { return KKJson.Parse(await Getir(Sunucu + "/indir/" + Q(Oyun) + "/surum.json", 12000)) as Dictionary<string, object>; }
            catch (Exception) { return null; }
        }

        public static bool YeniSurumMu(string sunucudaki, string bendeki)
        {
            Version a, b;
            // Both strings must parse as System.Version, so values like v1.2 or a bare 1 give
            // false; otherwise the comparison is numeric per component.
            return Version.TryParse(sunucudaki ?? "", out a) && Version.TryParse(bendeki ?? "", out b) && a > b;
        }

        /// <summary>wss bağlantısını arka planda aç. Kapanırsa yeniden dener; 4001'de durur.</summary>
        public void Baglan(string k)
        {
            // Cancels and aborts any previous loop and socket before the new one starts.
            Kapat();
            kod = KodDuzelt(k);
            Durdu = false;
            iptal = new CancellationTokenSource();
            var t = iptal.Token;
            // The loop runs on a thread-pool thread with its own token.
            Task.Run(() => Dongu(t));
        }

        /// <summary>Sunucuya "hazir" iletisini gönderir.</summary>
        public void Hazir() => Gonder("{\"type\":\"hazir\"}");

        private async void Gonder(string metin)
        {
            var w = ws;
            // Sends are dropped, not queued, while no socket is open.
            if (w == null || w.State != WebSocketState.Open) return;
            await yazKilidi.WaitAsync();
            // The whole message goes out as one UTF-8 text frame.
            try { await w.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(metin)), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { /* ping/dongü sessizce sürer */ }
            finally { yazKilidi.Release(); }
        }

        private async Task Dongu(CancellationToken t)
        {
            // Reconnect delay in milliseconds, reset to 1000 after each successful connect.
            int bekle = 1000;
            while (!t.IsCancellationRequested)
            {
                // 1006 remains when the connection fails or drops without a close frame.
                int kapanis = 1006; string neden = "";
                var w = new ClientWebSocket();
                // Published so that Gonder and Kapat reach the current socket.
                ws = w;
                try
                {
                    // Derives ws or wss from the http or https base, and adds cihaz and surum only
                    // when they are non-empty.
                    string adres = Sunucu.Replace("https://", "wss://").Replace("http://", "ws://")
                        + "/ws?kod=" + Q(kod) + (Cihaz.Length > 0 ? "&cihaz=" + Q(Cihaz) : "") + "&oyun=" + Q(Oyun)
                        + (Surum.Length > 0 ? "&surum=" + Q(Surum) : "");
                    await w.ConnectAsync(new Uri(adres), t);
                    bekle = 1000;
                    Kuyruga(() => Baglandi?.Invoke());

                    var tampon = new byte[16384];
                    // Fragments accumulate here until EndOfMessage, so messages larger than the 16
                    // KB buffer still arrive whole.
                    using (var ms = new System.IO.MemoryStream())
                    {
                        while (w.State == WebSocketState.Open && !t.IsCancellationRequested)
                        {
                            var sonuc = await w.ReceiveAsync(new ArraySegment<byte>(tampon), t);
                            if (sonuc.MessageType == WebSocketMessageType.Close)
                            {
                                // 1005 when the close frame carries no status.
                                kapanis = w.CloseStatus.HasValue ? (int)w.CloseStatus.Value : 1005;
                                neden = w.CloseStatusDescription ?? "";
                                // Answers the close handshake; any failure is ignored because the
                                // socket is discarded next.
                                try { await w.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (Exception) { }
                                break;
                            }
                            ms.Write(tampon, 0, sonuc.Count);
                            if (sonuc.EndOfMessage) { string metin = Encoding.UTF8.GetString(ms.ToArray()); ms.SetLength(0); MesajIsle(metin); }
                        }
                    }
                }
                catch (Exception e) { if (!(e is OperationCanceledException)) neden = e.Message; }
                finally { try { w.Dispose(); } catch (Exception) { } if (ws == w) ws = null; }

                // After cancellation no Kapandi event is raised, so Kapat and a new Baglan end the
                // old loop silently.
                if (t.IsCancellationRequested) return;
                Kuyruga(() => Kapandi?.Invoke(kapanis, neden));
                // A 4001 close stops the loop; KKBaglanti.Kapandi then revalidates the code.
                if (kapanis == 4001) { Durdu = true; return; }
                // A 4002 close waits a flat 30 s. Other closes wait bekle, which doubles after
                // each wait up to 15 s, giving 1, 2, 4, 8, 15, 15 s without a successful connect.
                int simdi = kapanis == 4002 ? 30000 : bekle;
                bekle = Math.Min(bekle * 2, 15000);
                // Cancellation during the wait ends the loop.
                try { await Task.Delay(simdi, t); } catch (Exception) { return; }
            }
        }

        private void MesajIsle(string metin)
        {
            Dictionary<string, object> m;
            // Messages that do not parse, or that are not objects, are ignored.
            try { m = KKJson.Parse(metin) as Dictionary<string, object>; } catch (Exception) { return; }
            if (m == null) return;

            // Unknown types match no case and are dropped.
            string tur = KKJson.Str(m, "type", "");
            switch (tur)
            {
                case "status":
                {
                    var d = new KKDurum { Metin = KKJson.Str(m, "text", ""), Ok = KKJson.Bool(m, "ok"), Durum = KKJson.Str(m, "durum", "") };
                    Kuyruga(() => DurumDegisti?.Invoke(d));
                    break;
                }
                case "ayarlar":
                {
                    // A missing ayarlar object is sent on as an empty dictionary.
                    var ay = KKJson.Obj(m, "ayarlar") ?? new Dictionary<string, object>();
                    Kuyruga(() => Ayarlar?.Invoke(ay));
                    break;
                }
                case "lisans":
                    // The whole message is passed on as the license.
                    Kuyruga(() => Lisans?.Invoke(m));
                    break;
                case "giftlist":
                {
                    var g = KKJson.Arr(m, "gifts") ?? new List<object>();
                    Kuyruga(() => HediyeListesi?.Invoke(g));
                    break;
                }
                case "chat":
                case "like":
                case "gift":
                case "follow":
                case "share":
                case "member":
                {
                    // Event objects are built on the background thread; only the handler call is
                    // queued.
                    var o = OlayYap(tur, m);
                    Kuyruga(() => Olay?.Invoke(o));
                    break;
                }
            }
        }

        public static KKOlay OlayYap(string tur, Dictionary<string, object> m)
        {
            // A missing user gives an empty person, and the name falls back to the id.
            var kisiSozlugu = KKJson.Obj(m, "user") ?? new Dictionary<string, object>();
            return new KKOlay
            {
                Tur = tur, Ham = m,
                Kisi = new KKKisi { Id = KKJson.Str(kisiSozlugu, "id", ""), Ad = KKJson.Str(kisiSozlugu, "name", KKJson.Str(kisiSozlugu, "id", "")), Avatar = KKJson.Str(kisiSozlugu, "avatar", "") },
                Metin = KKJson.Str(m, "text", ""), Adet = (int)Math.Max(1, KKJson.Num(m, "count", 1)),
                HediyeAd = KKJson.Str(m, "giftName", ""), HediyeId = (long)KKJson.Num(m, "giftId", 0),
                Jeton = (int)KKJson.Num(m, "diamonds", 0), HediyeResim = KKJson.Str(m, "giftImage", ""),
            };
        }

        public void Kapat()
        {
            // Cancelling the token makes the loop exit without raising Kapandi.
            if (iptal != null) { iptal.Cancel(); iptal = null; }
            var w = ws; ws = null;
            // Abort drops the socket without a close handshake; errors here are ignored.
            if (w != null) { try { w.Abort(); w.Dispose(); } catch (Exception) { } }
        }
    }
}

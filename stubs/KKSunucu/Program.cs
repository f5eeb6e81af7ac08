// Stand-in for the live-stream relay server (ObneRex client's /durum, /deneme, /ws, /img, /indir): demo codes and fake viewers only.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

int port = args.Length > 0 ? int.Parse(args[0]) : 8200;   // the port may be given as the first argument
const string surum = "1.0";                                  // the newest version, as /indir/<oyun>/surum.json gives it
string taban = "http://127.0.0.1:" + port;
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
string J(object o) => JsonSerializer.Serialize(o, json);
void Log(string s) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + s);

var kodlar = new ConcurrentDictionary<string, string>();      // issued demo code → oyun
var oturumlar = new ConcurrentDictionary<Oturum, byte>();
var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
var rnd = new Random();

// Gifts it knows: name, id, diamonds per unit (images at /hediye/<id>.png).
(string ad, long id, int jeton)[] hediyeler =
{
    ("Rose", 5655, 1), ("TikTok", 5269, 1), ("GG", 6064, 1), ("Ice Cream Cone", 5827, 1), ("Heart Me", 7934, 1),
    ("Finger Heart", 5487, 5), ("Rosa", 8913, 10), ("Friendship Necklace", 9947, 10), ("Perfume", 5658, 20),
    ("Doughnut", 5879, 30), ("Paper Crane", 5659, 99), ("Cap", 6104, 99), ("Hand Heart", 5660, 100),
    ("Confetti", 5585, 100), ("Game Controller", 6052, 100), ("Money Gun", 7168, 500),
};
int Tohum(string s) => s.Aggregate(17, (h, c) => h * 31 + c);
string HediyeResmi(long id) => taban + "/hediye/" + id + ".png";
string[] izleyiciler = { "zeynep.yt", "Emre_34", "aylin", "Kaan", "Mert06", "Elif", "Burak", "Ceren", "Selin", "Deniz", "Oğuz", "İlayda" };
string[] yorumlar = { "merhaba!", "selam herkese", "harika oyun", "ben de katıl", "katıl", "hadi öğüt şunu", "kaç deste kaldı?" };
object Kisi(int i) => new { id = (6900000000000000000L + i).ToString(), name = izleyiciler[i], avatar = taban + "/avatar/" + i + ".png" };
object Durum(string durum) => durum switch
{
    "uyku" => new { type = "status", text = "YAYINA HAZIRIM'a bas", ok = false, durum },
    "yayinYok" => new { type = "status", text = "Yayın kapalı · şeride dokun", ok = false, durum },
    _ => new { type = "status", text = "Bağlandı · demo izleyiciler", ok = true, durum = "canli" },
};
// Viewers here are invented: r below 0.55 gives a chat line, below 0.85 a gift, and the rest a
// member event, so about 55%, 30% and 15%. One gift in four (rnd.Next(4) == 0) has a count of 2–5;
// the others have a count of 1.
object SahteOlay()
{
    int k = rnd.Next(izleyiciler.Length); double r = rnd.NextDouble();
    if (r < 0.55) return new { type = "chat", user = Kisi(k), text = yorumlar[rnd.Next(yorumlar.Length)] };
    if (r < 0.85)
    {
        var h = hediyeler[rnd.Next(hediyeler.Length)];
        return new { type = "gift", user = Kisi(k), giftName = h.ad, giftId = h.id, diamonds = h.jeton, giftImage = HediyeResmi(h.id), count = rnd.Next(4) == 0 ? rnd.Next(2, 6) : 1 };
    }
    return new { type = "member", user = Kisi(k) };
}
async Task<int> Yayinla(string metin, Func<Oturum, bool> kime)
{
    int n = 0;
    foreach (var o in oturumlar.Keys.Where(kime).ToList()) if (await o.Gonder(metin)) n++;
    return n;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls(taban);
var app = builder.Build();
app.UseWebSockets();
app.Use(async (ctx, next) =>
{
    await next();
    Log(ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString + " → " + ctx.Response.StatusCode);
});

app.MapGet("/deneme", (string oyun) =>
{
    const string h = "ABCDEFGHJKLMNPQRSTUVWXYZ", hr = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    string Parca(int n, string a) => new string(Enumerable.Range(0, n).Select(_ => a[rnd.Next(a.Length)]).ToArray());
    // Demo codes are random, in the form two letters, four and four characters, such as
    // "KX-7BQ2-M9TA". They are kept only in kodlar in this process's memory, so a restart forgets
    // every code it has issued.
    string kod = Parca(2, h) + "-" + Parca(4, hr) + "-" + Parca(4, hr);
    kodlar[kod] = oyun ?? "";
    Log("demo kodu verildi: " + kod + " (oyun " + oyun + ")");
    return Results.Redirect("/?kod=" + kod);
});
app.MapGet("/durum", (string kod, string oyun) =>
    Results.Text(kodlar.ContainsKey((kod ?? "").Trim().ToUpperInvariant())
        ? J(new { ok = true, demo = true })
        : J(new { ok = false, mesaj = "Oyun kodu geçersiz." }), "application/json; charset=utf-8"));
app.MapGet("/indir/{oyun}/surum.json", (string oyun) =>
    Results.Text(J(new { ok = true, surum, adres = "/indir/" + oyun + "/" }), "application/json; charset=utf-8"));
app.MapGet("/hediye/{ad}.png", (string ad) => Results.Bytes(Png.Duz(Tohum(ad)), "image/png"));
app.MapGet("/avatar/{ad}.png", (string ad) => Results.Bytes(Png.Duz(Tohum(ad) * 7919), "image/png"));
app.MapGet("/img", async (string u) =>
{
    // Loopback addresses only: the stand-in reaches no other network.
    if (!Uri.TryCreate(u ?? "", UriKind.Absolute, out var adres) || !adres.IsLoopback) return Results.NotFound();
    try
    {
        using var c = await http.GetAsync(adres);
        if (!c.IsSuccessStatusCode) return Results.NotFound();
        return Results.Bytes(await c.Content.ReadAsByteArrayAsync(), c.Content.Headers.ContentType?.ToString() ?? "application/octet-stream");
    }
    catch (Exception) { return Results.NotFound(); }
});

app.MapPost("/olay", async (HttpRequest istek) =>
{
    JsonObject o;
    try { o = JsonNode.Parse(await new System.IO.StreamReader(istek.Body).ReadToEndAsync()) as JsonObject; }
    catch (Exception) { o = null; }
    if (o == null || o["type"] == null) return Results.BadRequest("bir olay JSON'u gönder: {\"type\":\"gift\",…}");
    // A gift it knows gets its id, diamonds and image when the body leaves them out; a missing user gets a fake viewer.
    var h = hediyeler.FirstOrDefault(x => x.ad.Equals((string)o["giftName"], StringComparison.OrdinalIgnoreCase));
    if ((string)o["type"] == "gift" && h.ad != null)
    {
        o["giftId"] ??= h.id; o["diamonds"] ??= h.jeton; o["giftImage"] ??= HediyeResmi(h.id);
    }
    o["user"] ??= JsonSerializer.SerializeToNode(Kisi(rnd.Next(izleyiciler.Length)));
    string metin = o.ToJsonString(json);
    int n = await Yayinla(metin, x => x.Hazir);
    Log("olay → " + n + " soket: " + metin);
    return Results.Text(J(new { gonderildi = n }), "application/json");
});
app.MapPost("/durum-gonder", async (string durum) =>
{
    string metin = J(Durum(durum ?? ""));
    int n = await Yayinla(metin, x => x.Hazir);
    // uyku / yayinYok stop the session's events until the client sends hazir again.
    if (durum == "uyku" || durum == "yayinYok") foreach (var x in oturumlar.Keys) x.Hazir = false;
    Log("durum → " + n + " soket: " + metin);
    return Results.Text(J(new { gonderildi = n }), "application/json");
});
app.MapPost("/kapat", async (string kod, int? neden) =>
{
    int k = neden ?? 4001; kod = (kod ?? "").Trim().ToUpperInvariant();
    // 4001 also withdraws the code, so /durum and /ws agree that it is gone.
    if (k == 4001) kodlar.TryRemove(kod, out _);
    int n = 0;
    foreach (var x in oturumlar.Keys.Where(x => x.Kod == kod).ToList()) if (await x.Kapat(k, k == 4001 ? "Oyun kodu geçersiz." : "Bekle")) n++;
    Log("kapat " + kod + " " + k + " → " + n + " soket");
    return Results.Text(J(new { kapatildi = n }), "application/json");
});

app.Map("/ws", async (HttpContext ctx) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
    var q = ctx.Request.Query;
    string kod = ((string)q["kod"] ?? "").Trim().ToUpperInvariant();
    using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
    var ot = new Oturum { Kod = kod, Ws = ws };
    Log("soket açıldı: kod=" + kod + " cihaz=" + q["cihaz"] + " oyun=" + q["oyun"] + " surum=" + q["surum"]);
    if (!kodlar.ContainsKey(kod))
    {
        Log("soket reddedildi (4001): " + kod);
        await ot.Kapat(4001, "Oyun kodu geçersiz.");
        try { await ws.ReceiveAsync(new byte[256], ctx.RequestAborted); } catch (Exception) { }
        return;
    }
    oturumlar[ot] = 0;
    await ot.Gonder(J(new { type = "lisans", demo = true, kullanici = "Demo", kod }));
    await ot.Gonder(J(new { type = "ayarlar", ayarlar = new JsonObject
    {
        ["chat"] = "Katil",
        ["gift"] = new JsonObject { ["Rose"] = "Ekle1", ["TikTok"] = "Ekle1", ["Heart Me"] = "Kosu", ["Finger Heart"] = "Sil1", ["Doughnut"] = "DronEkle" },
    } }));
    await ot.Gonder(J(new { type = "giftlist", gifts = hediyeler.Select(h => new { giftName = h.ad, giftId = h.id, diamonds = h.jeton, giftImage = HediyeResmi(h.id) }) }));
    // The session starts in the "uyku" state with Hazir false, so no fake events go out until the
    // client's message contains "hazir" and the receive loop switches it on.
    await ot.Gonder(J(Durum("uyku")));
    // Fake viewers: an event every 4–8 s, only while the session is ready.
    _ = Task.Run(async () =>
    {
        while (ws.State == WebSocketState.Open)
        {
            await Task.Delay(rnd.Next(4000, 8001));
            if (ot.Hazir) await ot.Gonder(J(SahteOlay()));
        }
    });
    var tampon = new byte[16384];
    try
    {
        while (ws.State == WebSocketState.Open)
        {
            var m = new System.IO.MemoryStream(); WebSocketReceiveResult r;
            do { r = await ws.ReceiveAsync(tampon, ctx.RequestAborted); m.Write(tampon, 0, r.Count); } while (!r.EndOfMessage);
            if (r.MessageType == WebSocketMessageType.Close) { Log("soket kapandı: " + kod + " (" + (int?)ws.CloseStatus + ")"); break; }
            string metin = Encoding.UTF8.GetString(m.ToArray());
            Log("← " + kod + ": " + metin);
            if (metin.Contains("\"hazir\"")) { ot.Hazir = true; await ot.Gonder(J(Durum("canli"))); }
        }
        if (ws.State == WebSocketState.CloseReceived) await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
    }
    catch (Exception e) { Log("soket koptu: " + kod + " (" + e.GetType().Name + ")"); }
    finally { oturumlar.TryRemove(ot, out _); }
});

Log("canlı yayın sunucusu (yerine geçen) " + taban + " · sürüm " + surum);
app.Run();

class Oturum
{
    public string Kod; public WebSocket Ws; public volatile bool Hazir;
    readonly SemaphoreSlim kilit = new SemaphoreSlim(1, 1);
    public async Task<bool> Gonder(string metin)
    {
        await kilit.WaitAsync();
        try
        {
            if (Ws.State != WebSocketState.Open) return false;
            await Ws.SendAsync(Encoding.UTF8.GetBytes(metin), WebSocketMessageType.Text, true, CancellationToken.None);
            return true;
        }
        catch (Exception) { return false; }
        finally { kilit.Release(); }
    }
    public async Task<bool> Kapat(int kod, string neden)
    {
        await kilit.WaitAsync();
        try { if (Ws.State != WebSocketState.Open) return false; await Ws.CloseOutputAsync((WebSocketCloseStatus)kod, neden, CancellationToken.None); return true; }
        catch (Exception) { return false; }
        finally { kilit.Release(); }
    }
}

// A tiny solid-colour 16×16 PNG (colour from a seed).
static class Png
{
    public static byte[] Duz(int tohum)
    {
        byte r = (byte)(80 + (tohum & 0x7F)), g = (byte)(80 + ((tohum >> 8) & 0x7F)), b = (byte)(80 + ((tohum >> 16) & 0x7F));
        var ham = new System.IO.MemoryStream();
        using (var z = new System.IO.Compression.ZLibStream(ham, System.IO.Compression.CompressionLevel.Optimal, true))
            for (int y = 0; y < 16; y++) { z.WriteByte(0); for (int x = 0; x < 16; x++) { z.WriteByte(r); z.WriteByte(g); z.WriteByte(b); } }
        var s = new System.IO.MemoryStream();
        s.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Parca(s, "IHDR", new byte[] { 0, 0, 0, 16, 0, 0, 0, 16, 8, 2, 0, 0, 0 });
        Parca(s, "IDAT", ham.ToArray());
        Parca(s, "IEND", new byte[0]);
        return s.ToArray();
    }
    static void Parca(System.IO.Stream s, string tur, byte[] veri)
    {
        var govde = Encoding.ASCII.GetBytes(tur).Concat(veri).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte x in govde) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
        crc = ~crc;
        Yaz(s, (uint)veri.Length); s.Write(govde); Yaz(s, crc);
    }
    static void Yaz(System.IO.Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
}

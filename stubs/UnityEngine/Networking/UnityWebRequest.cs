// Stand-in for the Unity engine (UnityEngine.Networking): web requests done as real HTTP GETs on a background task.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient istemci = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource iptal = new CancellationTokenSource();
        volatile bool bitti;
        UnityWebRequestAsyncOperation islem;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public string url { get; set; }
        public string method { get; set; }
        // Seconds; 0 waits for ever.
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => bitti;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (islem != null) throw new InvalidOperationException("UnityWebRequest has already been sent; create a new request");
            islem = new UnityWebRequestAsyncOperation(this);
            if (timeout > 0) iptal.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Gonder);
            return islem;
        }

        async Task Gonder()
        {
            try
            {
                using var cevap = await istemci.SendAsync(new HttpRequestMessage(new HttpMethod(method), url), iptal.Token);
                byte[] veri = await cevap.Content.ReadAsByteArrayAsync(iptal.Token);
                responseCode = (long)cevap.StatusCode;
                if (responseCode >= 400) { Hata(Result.ProtocolError, $"HTTP/1.1 {responseCode} {cevap.ReasonPhrase}"); downloadHandler?.Al(veri); }
                else if (downloadHandler != null && !downloadHandler.Al(veri)) Hata(Result.DataProcessingError, downloadHandler.hata);
                else result = Result.Success;
            }
            catch (OperationCanceledException) { Hata(Result.ConnectionError, iptal.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted"); }
            catch (Exception) { Hata(Result.ConnectionError, "Cannot connect to destination host"); }
            bitti = true;
        }

        void Hata(Result r, string e) { result = r; error = e; }

        public void Abort() { if (!bitti) iptal.Cancel(); }
        public void Dispose() => Abort();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest r) { webRequest = r; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        internal string hata;
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        // Keeps the body; false (with an error) when it cannot be processed.
        internal virtual bool Al(byte[] veri) { data = veri; return true; }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D doku;

        internal override bool Al(byte[] veri)
        {
            base.Al(veri);
            if (Texture2D.Boyut(veri, out _, out _)) return true;
            hata = "Failed to decode image: the data is neither PNG nor JPEG";
            return false;
        }

        // A texture sized from the image header (made on first access, on the caller's thread).
        public Texture2D texture
        {
            get
            {
                if (!doku && Texture2D.Boyut(data, out int w, out int h)) doku = new Texture2D(w, h);
                return doku;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}

// Stand-in for the Unity engine (UnityEngine.Networking): web requests done as real HTTP GETs on a background task.
using System;
using System.Net.Http;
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

        public string url { get; set; }
        public string method { get; set; }
        // Seconds; 0 waits for ever.
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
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
                if ((int)cevap.StatusCode >= 400) result = Result.ProtocolError;
                else result = downloadHandler != null && !downloadHandler.Al(veri) ? Result.DataProcessingError : Result.Success;
            }
            // A timeout, an abort or no connection.
            catch (Exception) { result = Result.ConnectionError; }
            bitti = true;
        }

        public void Abort() { if (!bitti) iptal.Cancel(); }
        public void Dispose() => Abort();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest r) { webRequest = r; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public abstract class DownloadHandler
    {
        // Takes the body; false when it cannot be processed.
        internal abstract bool Al(byte[] veri);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D doku;
        int en, boy;

        // Only the size is read, from the PNG or JPEG header; anything else cannot be decoded.
        internal override bool Al(byte[] veri) => Texture2D.Boyut(veri, out en, out boy);

        // A texture of the image's size (made on first access, on the caller's thread).
        public Texture2D texture
        {
            get
            {
                if (!doku && en > 0 && boy > 0) doku = new Texture2D(en, boy);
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

// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest — a plain HTTP GET through HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = Array.Empty<byte>();
        public string text => System.Text.Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        static readonly HttpClient s_Client = new HttpClient();

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Get(Uri uri) => Get(uri.ToString());

        /// Starts the request; the operation completes when the reply (or the failure) has arrived.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    // With a timeout of 0 the request still gives up after 100 seconds and reports
                    // a timeout, while in Unity a timeout of 0 sets no limit.
                    using var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100));
                    using var req = new HttpRequestMessage(new HttpMethod(method), url);
                    using HttpResponseMessage resp = await s_Client.SendAsync(req, cts.Token);
                    responseCode = (long)resp.StatusCode;
                    byte[] body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                    if (downloadHandler != null) { downloadHandler.m_Data = body; downloadHandler.isDone = true; }
                    if (resp.IsSuccessStatusCode) result = Result.Success;
                    else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
                }
                isDone = true;
                UnityEngine.Host.PlayLoop.Context.Post(_ => op.Complete(), null);
            });
            return op;
        }

        public void Dispose() { downloadHandler?.Dispose(); }
    }
}

// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers: real HTTP through one
// shared HttpClient on a background task. The setting WEB_SERVER_URL (read at each request) sends
// every request to that server, keeping path and query. InFlight counts requests not yet finished.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        volatile byte[] received;
        public byte[] data => received;
        public string text => received == null || received.Length == 0 ? "" : Encoding.UTF8.GetString(received);
        internal void Receive(byte[] bytes) => received = bytes;
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false })
        { Timeout = Timeout.InfiniteTimeSpan };
        static int inFlight;
        /// <summary>Stand-in only: requests (and browser visits) sent and not yet finished.</summary>
        public static int InFlight => Volatile.Read(ref inFlight);
        internal static void Begin() => Interlocked.Increment(ref inFlight);
        internal static void End() => Interlocked.Decrement(ref inFlight);

        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource cancel;
        int finished;
        volatile bool done;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => done;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string url) =>
            new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string url, WWWForm form) => new UnityWebRequest(url, "POST")
        {
            uploadHandler = new UploadHandlerRaw(form.data) { contentType = form.contentType },
            downloadHandler = new DownloadHandlerBuffer()
        };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>The address a request for url really goes to (WEB_SERVER_URL, keeping path and query).</summary>
        internal static string Target(string url)
        {
            string server = Environment.GetEnvironmentVariable("WEB_SERVER_URL");
            return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (cancel != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var operation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message;
            try { message = BuildMessage(); }
            catch (Exception) { Complete(Result.ConnectionError, 0, "Cannot resolve destination host"); return operation; }
            Begin();
            CancellationToken token = cancel.Token;
            Task.Run(() => Run(message, token));
            return operation;
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), Target(url));
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type",
                    headers.TryGetValue("Content-Type", out string type) ? type : uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var header in headers)
                if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return message;
        }

        /// <summary>
        /// Runs on a thread-pool thread. isDone, result, responseCode and the received data can
        /// therefore change between two reads in one frame, whereas Unity updates a request's state
        /// on the main thread.
        /// </summary>
        async Task Run(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(message, token);
                byte[] body = await response.Content.ReadAsByteArrayAsync(token);
                int code = (int)response.StatusCode;
                downloadHandler?.Receive(body);
                if (code >= 400) Complete(Result.ProtocolError, code, $"HTTP/1.1 {code} {response.ReasonPhrase}");
                else Complete(Result.Success, code, null);
            }
            catch (OperationCanceledException) { Complete(Result.ConnectionError, 0, "Request timeout"); }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError)
            { Complete(Result.ConnectionError, 0, "Cannot resolve destination host"); }
            catch (HttpRequestException) { Complete(Result.ConnectionError, 0, "Cannot connect to destination host"); }
            catch (Exception e) { Complete(Result.ConnectionError, 0, e.Message); }
            finally { message.Dispose(); End(); }
        }

        /// <summary>The first outcome wins (an abort before the answer, or the answer).</summary>
        void Complete(Result outcome, long code, string message)
        {
            if (Interlocked.Exchange(ref finished, 1) != 0) return;
            result = outcome;
            responseCode = code;
            error = message;
            done = true;
        }

        public void Abort()
        {
            if (done) return;
            Complete(Result.ConnectionError, 0, "Request aborted");
            cancel?.Cancel();
        }

        /// <summary>A request already sent still completes, as in Unity (an upload outlives its scene).</summary>
        public void Dispose() { }
    }
}

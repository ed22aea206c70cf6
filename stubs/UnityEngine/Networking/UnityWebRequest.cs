// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP through HttpClient.
// The request runs on a worker; isDone turns true there (so code that blocks on it works), completed is raised on the next frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_IsDone;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this() { url = uri?.ToString(); }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => url == null ? null : new Uri(url); set => url = value?.ToString(); }
        public string method { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public bool isDone => m_IsDone;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError || result == Result.DataProcessingError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Once sent, this stub reports 0 until the request finishes and then jumps to 1, while
        /// Unity reports the fraction of the body transferred so far. Before sending, both give -1.
        /// The same applies to uploadProgress on the next line.
        /// </summary>
        public float downloadProgress => m_IsDone ? 1f : m_Operation == null ? -1f : 0f;
        public float uploadProgress => m_IsDone ? 1f : m_Operation == null ? -1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.m_Data?.Length ?? 0);

        /// <summary>
        /// This stub accepts a null value and allows changes after SendWebRequest. Unity throws
        /// ArgumentException for a null value and InvalidOperationException once the request has
        /// been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            m_RequestHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out string v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task.Run(() => Execute(m_Cancel.Token));
            return m_Operation;
        }
        [Obsolete] public AsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (m_IsDone || m_Cancel == null) return;
            m_Cancel.Cancel();
        }

        async Task Execute(CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri target) || (target.Scheme != "http" && target.Scheme != "https" && target.Scheme != "file"))
                {
                    Fail(Result.ConnectionError, "Malformed URL");
                    return;
                }
                if (target.Scheme == "file")
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(target.LocalPath);
                    responseCode = 0;
                    downloadHandler?.Receive(bytes);
                    Finish(Result.Success, null);
                    return;
                }
                using (var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target))
                {
                    byte[] body = uploadHandler?.data;
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                    }
                    foreach (var h in m_RequestHeaders)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (HttpResponseMessage response = await s_Client.SendAsync(request, token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                        m_ResponseHeaders = headers;
                        byte[] data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        if (method != kHttpVerbHEAD) downloadHandler?.Receive(data);
                        if (responseCode >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase);
                        else Finish(Result.Success, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, m_Cancel.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted");
            }
            catch (HttpRequestException e)
            {
                Fail(Result.ConnectionError, e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(Result.DataProcessingError, e.Message);
            }
        }

        void Fail(Result r, string message) => Finish(r, message);
        void Finish(Result r, string message)
        {
            error = message;
            result = r;
            m_IsDone = true;
            UnityWebRequestAsyncOperation op = m_Operation;
            op.m_Progress = 1f;
            op.m_IsDone = true;
            EngineLoop.OnNextFrame(op.Complete);
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            m_Cancel?.Dispose();
        }

        // ---- factory methods ----
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
                r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData, Encoding.UTF8))) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] data = formData.data;
                if (data.Length > 0) r.uploadHandler = new UploadHandlerRaw(data);
                foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            }
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!*'()".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
        public static string UnEscapeURL(string s, Encoding e) => UnEscapeURL(s);
    }
}

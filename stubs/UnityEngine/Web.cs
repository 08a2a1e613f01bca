// Stand-in of UnityWebRequest: hands each request on to HttpClient, asynchronously.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        /// <summary>
        /// A form is always sent as multipart/form-data here, unlike Unity's WWWForm, which sends
        /// application/x-www-form-urlencoded unless binary data has been added.
        /// </summary>
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value) => content.Add(new StringContent(value), fieldName);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            ByteArrayContent part = new ByteArrayContent(contents);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            content.Add(part, fieldName, fileName);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerFile : DownloadHandler
    {
        internal readonly string path;
        public bool removeFileOnAbort;
        public DownloadHandlerFile(string path) { this.path = path; }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private WWWForm form;
        private volatile bool done;

        public string url;
        public string method;
        public int timeout;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public float downloadProgress { get; private set; }
        public bool isDone => done;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string url, WWWForm form) =>
            new UnityWebRequest(url, "POST") { downloadHandler = new DownloadHandlerBuffer(), form = form };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>
        /// The stub does not check for a second call, unlike Unity, which throws if a request is
        /// sent again, so calling it twice here starts a second HTTP send on the same object.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            Engine.operations.Add(op);
            result = Result.InProgress;
            Task.Run(Send);
            return op;
        }

        private async Task Send()
        {
            using CancellationTokenSource cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url);
                if (form != null) req.Content = form.content;
                else if (uploadHandler != null) req.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && req.Content != null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                if (req.Content != null && req.Content.Headers.ContentType == null && uploadHandler?.contentType != null)
                {
                    req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }

                using HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                responseCode = (long)resp.StatusCode;
                long? length = resp.Content.Headers.ContentLength;
                DownloadHandlerFile toFile = downloadHandler as DownloadHandlerFile;
                using (Stream body = await resp.Content.ReadAsStreamAsync(cts.Token))
                using (Stream sink = toFile != null ? File.Create(toFile.path) : new MemoryStream())
                {
                    byte[] buffer = new byte[81920];
                    long total = 0;
                    int n;
                    while ((n = await body.ReadAsync(buffer, 0, buffer.Length, cts.Token)) > 0)
                    {
                        sink.Write(buffer, 0, n);
                        total += n;
                        if (length > 0) downloadProgress = (float)total / length.Value;
                    }
                    if (sink is MemoryStream ms && downloadHandler != null) downloadHandler.data = ms.ToArray();
                }
                if (resp.IsSuccessStatusCode)
                {
                    result = Result.Success;
                    downloadProgress = 1f;
                }
                else
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                Fail("Request timeout");
            }
            catch (Exception e)
            {
                Fail(e is HttpRequestException ? "Cannot connect to destination host" : e.Message);
            }
            done = true;
        }

        private void Fail(string message)
        {
            result = Result.ConnectionError;
            error = message;
            if (downloadHandler is DownloadHandlerFile f && f.removeFileOnAbort && File.Exists(f.path)) File.Delete(f.path);
        }

        /// <summary>
        /// Dispose does nothing here; a request already sent keeps running on its worker task until
        /// it finishes or times out.
        /// </summary>
        public void Dispose() { }
    }
}

// Plain stand-in for the Unity engine's web requests (the engine is not part of this project):
// real HTTP through HttpClient; SendWebRequest gives an operation a coroutine yields on until done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] bytes;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data; }
    }

    public sealed class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage request;

        UnityWebRequest(HttpMethod method, string url, string body)
        {
            request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body));
            }
        }

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public Result result { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(HttpMethod.Get, uri, null); }
        /// <summary>
        /// postData goes out as raw UTF-8 with no content type in this stub. Unity instead
        /// URL-escapes it and sends it as application/x-www-form-urlencoded.
        /// </summary>
        public static UnityWebRequest Post(string uri, string postData) { return new UnityWebRequest(HttpMethod.Post, uri, postData); }
        public static UnityWebRequest Put(string uri, string bodyData) { return new UnityWebRequest(HttpMethod.Put, uri, bodyData); }

        string contentType;

        public void SetRequestHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
            {
                contentType = value;
            }
            else
            {
                request.Headers.TryAddWithoutValidation(name, value);
            }
        }

        /// <summary>
        /// A second call on the same request reuses a message HttpClient has already sent, so it
        /// ends as a ConnectionError here. Unity throws at once instead.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.bytes);
                if (contentType != null)
                {
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
            }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                        result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                        error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host: " + e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }

        public void Dispose() { request.Dispose(); }
    }
}

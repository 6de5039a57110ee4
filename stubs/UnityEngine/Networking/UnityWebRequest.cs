// Stand-in of the Unity engine: UnityEngine.Networking.UnityWebRequest, real HTTP over System.Net.Http.
// SendWebRequest starts the request in the background; the frame loop keeps running, and the result
// is taken in on the main thread when isDone is read and the request has finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> s_Running = new List<UnityWebRequest>();

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        byte[] m_Body;
        Task<Outcome> m_Task;
        long m_Received;
        long m_Expected = -1;
        bool m_Finished;

        class Outcome
        {
            public Result result;
            public long code;
            public string error;
            public byte[] data;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public Result result { get; private set; } = Result.InProgress;

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isDone
        {
            get
            {
                // In this stub, result, responseCode, error and the downloaded data are set only
                // on the first read of isDone (or downloadProgress) after the task ends. Unity
                // fills them in by itself once the request finishes.
                if (!m_Finished && m_Task != null && m_Task.IsCompleted)
                {
                    Outcome outcome = m_Task.Result;
                    result = outcome.result;
                    responseCode = outcome.code;
                    error = outcome.error;
                    downloadHandler.m_Data = outcome.data;
                    m_Finished = true;
                }
                return m_Finished;
            }
        }

        /// <summary>Fraction of the body received (0 while the size is unknown, 1 when done).</summary>
        public float downloadProgress
        {
            get
            {
                if (isDone)
                    return 1f;
                long expected = Interlocked.Read(ref m_Expected);
                return expected > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref m_Received) / expected) : 0f;
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        /// <summary>A PUT of raw bytes (callers switch method to "POST" for a raw POST).</summary>
        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "PUT");
            request.m_Body = bodyData;
            request.m_Headers["Content-Type"] = "application/octet-stream";
            return request;
        }

        /// <summary>A POST of a multipart/form-data body made of the sections.</summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\""
                              + (section.fileName != null ? "; filename=\"" + section.fileName + "\"" : "")
                              + "\r\nContent-Type: " + (section.contentType ?? "text/plain; charset=utf-8") + "\r\n\r\n";
                Write(body, head);
                body.Write(section.sectionData, 0, section.sectionData.Length);
                Write(body, "\r\n");
            }
            Write(body, "--" + boundary + "--\r\n");
            UnityWebRequest request = new UnityWebRequest(uri, "POST");
            request.m_Body = body.ToArray();
            request.m_Headers["Content-Type"] = "multipart/form-data; boundary=" + boundary;
            return request;
        }

        /// <summary>A POST of the form's fields, url-encoded.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST");
            request.m_Body = formData.data;
            request.m_Headers["Content-Type"] = "application/x-www-form-urlencoded";
            return request;
        }

        static void Write(MemoryStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void SetRequestHeader(string name, string value)
        {
            m_Headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call here builds and sends a new request, so a second SendWebRequest sends it
            // again. Unity throws InvalidOperationException when a request is sent a second time.
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            if (m_Body != null)
                message.Content = new ByteArrayContent(m_Body);
            foreach (KeyValuePair<string, string> header in m_Headers)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            s_Running.Add(this);
            m_Task = Task.Run(() => Send(message));
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task<Outcome> Send(HttpRequestMessage message)
        {
            try
            {
                using (message)
                using (HttpResponseMessage response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead))
                {
                    Interlocked.Exchange(ref m_Expected, response.Content.Headers.ContentLength ?? -1);
                    MemoryStream data = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            data.Write(buffer, 0, read);
                            Interlocked.Add(ref m_Received, read);
                        }
                    }
                    int code = (int)response.StatusCode;
                    return new Outcome
                    {
                        result = code >= 400 ? Result.ProtocolError : Result.Success,
                        code = code,
                        error = code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null,
                        data = data.ToArray(),
                    };
                }
            }
            catch (HttpRequestException e)
            {
                bool unresolved = e.InnerException is SocketException socket && socket.SocketErrorCode == SocketError.HostNotFound;
                return new Outcome { result = Result.ConnectionError, error = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host" };
            }
            catch (Exception e) when (e is TaskCanceledException || e is IOException)
            {
                return new Outcome { result = Result.ConnectionError, error = e is TaskCanceledException ? "Request timeout" : "Receiving data failed" };
            }
        }

        /// <summary>True while a sent request has not finished (UnityStandIn.Player waits for these).</summary>
        internal static bool AnyInFlight()
        {
            s_Running.RemoveAll(r => r.m_Task.IsCompleted);
            return s_Running.Count > 0;
        }

        /// <summary>
        /// The body is empty in this stub, whereas Unity's Dispose releases the request and its
        /// upload and download handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The running send of a UnityWebRequest; a coroutine that yields it resumes when it is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { m_Request = request; }

        public override bool isDone => m_Request.isDone;
    }
}

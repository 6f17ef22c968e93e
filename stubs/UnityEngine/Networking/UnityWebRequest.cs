// Stand-in for UnityEngine.Networking.UnityWebRequest: only local file:// addresses are read (at once, on Send);
// any other address reports a network error, since no network is used.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => false;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public AsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Perform();
            var operation = new UnityWebRequestAsyncOperation(this);
            operation.Complete();
            return operation;
        }

        private void Perform()
        {
            isDone = true;
            if (!url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                Fail("Cannot resolve destination host");
                return;
            }
            string path = Uri.UnescapeDataString(url.Substring("file:".Length)).TrimStart('/');
            path = "/" + path;
            if (!File.Exists(path))
            {
                Fail("Cannot connect to destination host");
                return;
            }
            responseCode = 200;
            downloadHandler?.Receive(File.ReadAllBytes(path), path);
        }

        private void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] m_Data;

        public byte[] data => m_Data;

        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);

        public bool isDone => m_Data != null;

        internal virtual void Receive(byte[] bytes, string path) => m_Data = bytes;

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}

// Stand-in for UnityEngine.Networking.UnityWebRequest: only local file:// addresses are read (at once, on Send);
// any other address reports a network error, since no network is used.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// The method argument is ignored and no method property exists in this stub, unlike Unity,
        /// which keeps the verb and exposes it as the request's method.
        /// </summary>
        public UnityWebRequest(string url, string method)
        {
            this.url = url;
        }

        public string url { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isNetworkError { get; private set; }

        public string error { get; private set; }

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

    public abstract class DownloadHandler : IDisposable
    {
        internal abstract void Receive(byte[] bytes, string path);

        public void Dispose() { }
    }
}

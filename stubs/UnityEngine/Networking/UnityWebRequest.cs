// Stand-in for UnityEngine.Networking: there is no network here, so a request to a remote URL ends with a connection error; a file:// URL is read from disk.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The downloaded picture, as a texture that reads the bytes; null when nothing came.</summary>
        public Texture2D texture
        {
            get
            {
                if (data == null) return null;
                var result = new Texture2D(1, 1);
                return result.LoadImage(data) ? result : null;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; }
        public DownloadHandler downloadHandler { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        /// <summary>Ends at once: a local file is read, anything else fails as the host cannot be reached.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                if (File.Exists(uri.LocalPath))
                {
                    downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
                    result = Result.Success;
                }
                else
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host";
                }
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot resolve destination host";
            }
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            operation.Complete();
            return operation;
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }
}

// Stand-in for the Unity engine's web requests (UnityEngine.Networking), written from the game's calls. Nothing is sent
// to any host: a sent request completes at once with a connection error and an empty response.
using System;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        public string text => "";
        public void Dispose() { }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public partial class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public float uploadProgress { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST");

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            error = "Cannot connect to destination host";
            isDone = true;
            op.SetDone();
            return op;
        }

        public void Dispose() { }
    }
}

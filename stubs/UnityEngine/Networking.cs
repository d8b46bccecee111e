// Stand-in for the Unity engine (headless): UnityEngine.Networking's request for an asset bundle. The request is a
// real HTTP GET; its operation completes on the player loop once the answer (or the network error) is in. Unity's
// bundle format isn't rebuilt here, so DownloadHandlerAssetBundle.GetContent hands on no bundle and logs so.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Headless;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        internal readonly string m_url;
        internal byte[] m_data;

        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        internal UnityWebRequest(string url)
        {
            m_url = url;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task<byte[]> download = Task.Run(async () =>
            {
                HttpResponseMessage response = await Client.GetAsync(m_url);
                error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                return await response.Content.ReadAsByteArrayAsync();
            });
            Poll(op, download);
            return op;
        }

        // Looked at once a frame; the frame after the download ends, the request holds its outcome and op is done.
        private void Poll(UnityWebRequestAsyncOperation op, Task<byte[]> download)
        {
            if (!download.IsCompleted)
            {
                Engine.Queue(new AsyncOperation(), () => Poll(op, download));
                return;
            }

            Engine.Queue(op, () =>
            {
                isNetworkError = !download.IsCompletedSuccessfully;
                if (isNetworkError) error = download.Exception?.GetBaseException().Message ?? "Request timeout";
                else m_data = download.Result;
            });
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAssetBundle
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            Debug.LogWarning("[AssetBundle] " + (www.m_data?.Length ?? 0) + " bytes from " + www.m_url +
                             (www.error == null ? "" : " (" + www.error + ")") + ": no asset bundle, Unity's bundle format isn't rebuilt here");
            return null;
        }
    }
}

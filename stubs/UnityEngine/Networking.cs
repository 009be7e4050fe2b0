// Stand-in for the Unity engine, written for this project: UnityWebRequest sends real HTTP GETs in
// the background. UNITYWEBREQUEST_BASE_URL, when set (e.g. http://127.0.0.1:8085), replaces the
// scheme, host and port of every request and keeps its path and query.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string url { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            string target = url;
            string baseUrl = Environment.GetEnvironmentVariable("UNITYWEBREQUEST_BASE_URL");
            if (!string.IsNullOrEmpty(baseUrl))
            {
                var original = new Uri(url);
                target = baseUrl.TrimEnd('/') + original.PathAndQuery;
            }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage reply = await client.GetAsync(target))
                    {
                    }
                }
                catch (Exception)
                {
                    // No network here: a failed request ends quietly, as in Unity.
                }
                operation.isDone = true;
            });
            return operation;
        }

        public void Dispose()
        {
        }
    }
}

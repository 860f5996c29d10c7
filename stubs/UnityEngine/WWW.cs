// Stand-in for Unity's WWW: a real HTTP GET, done before the constructor returns so that runs are repeatable. Written for
// this project, not Unity's code. The setting GAME_CONTENT_URL (e.g. http://127.0.0.1:8000) takes the place of the scheme and
// host of every URL the game names, so the content server's local replacement answers; without it a request fails as offline.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        static readonly Dictionary<string, byte[]> bundleCache = new Dictionary<string, byte[]>();
        byte[] data;
        AssetBundle bundle;

        public static string ContentUrl { get { string u = Environment.GetEnvironmentVariable("GAME_CONTENT_URL"); return string.IsNullOrEmpty(u) ? null : u.TrimEnd('/'); } }

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && data != null)
                    bundle = new AssetBundle { name = url, mainAsset = new Texture2D { name = url.Substring(url.LastIndexOf('/') + 1) } };
                return bundle;
            }
        }

        public WWW(string url)
        {
            this.url = url;
            isDone = true;
            string local = Local(url);
            if (local == null) { error = "Could not resolve host: no internet connection"; return; }
            try
            {
                using (HttpResponseMessage r = client.GetAsync(local).GetAwaiter().GetResult())
                {
                    if (r.IsSuccessStatusCode) data = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    else error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e.GetBaseException().Message; }
        }

        /// <summary>The URL on the local content server, or null when no server is set.</summary>
        static string Local(string url)
        {
            string baseUrl = ContentUrl;
            if (baseUrl == null) return null;
            var u = new Uri(url);
            return baseUrl + u.PathAndQuery;
        }

        /// <summary>As in Unity, the download is kept in the cache on disk (under temporaryCachePath) by URL and version, so a
        /// later start finds it without the network.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string key = url + "#" + version;
            string file = System.IO.Path.Combine(Application.temporaryCachePath, "WWWCache", Uri.EscapeDataString(key));
            byte[] cached;
            if (!bundleCache.TryGetValue(key, out cached) && System.IO.File.Exists(file)) cached = bundleCache[key] = System.IO.File.ReadAllBytes(file);
            if (cached != null) return new WWW { url = url, data = cached, isDone = true };
            var w = new WWW(url);
            if (w.error == null)
            {
                bundleCache[key] = w.data;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                System.IO.File.WriteAllBytes(file, w.data);
            }
            return w;
        }
        WWW() { }

        public void Dispose() { }
    }
}

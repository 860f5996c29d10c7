// Stand-in for Prime31's ContentDownloader (downloadable content from a cloud bucket). Written for this project from how the
// game calls it, not Prime31's code: there is no content bucket here, so a check always finds no new content.
using System;
using UnityEngine;

namespace P31.ContentDownload
{
    public class ContentDownloader : IDisposable
    {
        readonly string cloudBucket;
        bool disposed;

        public event Action<float> Downloading;
        public event Action<string> Failed;
        public event Action NewContent;
        public event Action NoNewContent;

        public ContentDownloader(GameObject host, string cloudBucket)
        {
            this.cloudBucket = cloudBucket;
        }

        /// <summary>The folder that downloaded content is kept in.</summary>
        public static string GetContentPath()
        {
            return Application.persistentDataPath + "/Content";
        }

        /// <summary>Answers at once: NoNewContent.</summary>
        public void CheckForNewContent()
        {
            if (disposed)
            {
                Debug.LogWarning("ContentDownloader: CheckForNewContent after Dispose");
                return;
            }
            Debug.Log("ContentDownloader: no new content in bucket " + cloudBucket);
            if (NoNewContent != null) NoNewContent();
        }

        public void Dispose()
        {
            disposed = true;
            Downloading = null;
            Failed = null;
            NewContent = null;
            NoNewContent = null;
        }
    }
}

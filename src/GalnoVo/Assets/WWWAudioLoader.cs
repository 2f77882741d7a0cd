/*
 * Downloads audio from a fixed URL with a Unity WWW request and passes the clip and raw bytes to a
 * callback; Load starts the request, and UThen calls OnWWWComplete once the request finishes.
 */
using System;
using UnityEngine;
using UThen;

namespace GalnoVo.Assets
{
    public sealed class WWWAudioLoader
    {
        private readonly string url;
        private readonly Action<AudioData> onDownloadComplete;

        public WWWAudioLoader(string url, Action<AudioData> onDownloadComplete)
        {
            this.url = url;
            this.onDownloadComplete = onDownloadComplete;
        }

        public void Load()
        {
            WWW www = new WWW(url);
            Do.Yield(www).ThenDo(() => OnWWWComplete(www));
        }

        private void OnWWWComplete(WWW www)
        {
            if (www == null)
            {
                throw new ArgumentNullException("www");
            }

            // A request error throws instead of invoking the callback, so the caller is not told
            // of the failure through it.
            if (!string.IsNullOrEmpty(www.error))
            {
                throw new AssetLoaderException($"WWW request returned an error{www.error}", url);
            }

            var audioClip = www.GetAudioClip();
            onDownloadComplete(new AudioData(audioClip, www.bytes));
        }

        public void Dispose()
        {
        }
    }
}

using System;
using UnityEngine;
using BestHTTP;
using WyrmTale;


namespace GalnoVo.Assets
{
	/// <summary>
	/// Pairs a decoded clip with the bytes it came from, so the bytes can later be sniffed for
	/// their format and written to the cache. Both arguments are required, and neither can be
	/// changed from outside the class.
	/// </summary>
	public sealed class AudioData
	{
		public AudioData(AudioClip audioClip, byte[] rawData)
		{
			if (audioClip == null)
			{
				throw new ArgumentNullException("audioClip");
			}

			if (rawData == null)
			{
				throw new ArgumentNullException("rawData");
			}

			AudioClip = audioClip;
			RawData = rawData;
		}

		public AudioClip AudioClip { get; private set; }
		public byte[] RawData { get; private set; }
	}
	
	/// <summary>
	/// Loads one audio asset by id: it queries metadata to decide whether a cached file is newer,
	/// and downloads from the server only when it is not.
	/// </summary>
	public sealed class AudioLoader
    {
        private readonly bool shouldStream;
        private AudioFormat audioFormat;
        /// <summary>
        /// Receives the finished AssetData, or null when parsing in OnHttpRequestFinished fails.
        /// CachedAudioLoader rejects a null callback, so Load needs a non-null one.
        /// </summary>
        private Action<AssetData> onDownloadCompleteCallback;
        
        private readonly LocalAssetCache assetCache;
        private readonly AssetData assetData;

        /// <summary>
        /// Only the cache and the asset are checked here. The callback is checked later, when Load
        /// constructs CachedAudioLoader.
        /// </summary>
        public AudioLoader(LocalAssetCache assetCache, Action<AssetData> onDownloadCompleteCallback, AssetData assetData)
        {
            if (assetCache == null)
            {
                throw new ArgumentNullException("assetCache");
            }
            if (assetData == null)
            {
                throw new ArgumentNullException("assetData");
            }

            this.assetCache = assetCache;
            this.assetData = assetData;
            this.onDownloadCompleteCallback = onDownloadCompleteCallback;
        }

        /// <summary>
        /// Read by Load and OnDownloadComplete. As a constant true, it makes every load consult the
        /// cache and every successful download be written to disk.
        /// </summary>
        private static bool ShouldCache { get { return true; } }

        /// <summary>
        /// An empty id throws before any request is made, because the metadata request and the
        /// cache file name are both keyed by id.
        /// </summary>
        public void Load ()
        {
            if (String.IsNullOrEmpty(assetData.id))
            {
                throw new AssetLoaderException("assetData.id is null or empty", assetData.url);
            }

            // ShouldCache is always true, so this check always runs. When the cached file is fresh
            // the callback runs once from the cache; otherwise, or when the metadata request
            // fails, LoadFromServer starts.
            if (ShouldCache)
            {
                // Built before the request so the response closure can ask it whether either
                // format is on disk and, if the file is fresh, load it.
                var cachedAudioLoader = new CachedAudioLoader(assetCache, assetData, onDownloadCompleteCallback); 
                var path = System.IO.Path.Combine(Application.persistentDataPath, assetData.group.GetString());
                // The cached file is <id>.ogg or <id>.wav, Ogg first as CachedAudioLoader looks.
                path = System.IO.Path.Combine(path, assetData.id + (assetCache.IsAssetCached(assetData, AudioFormat.Ogg.ToExtension()) ? AudioFormat.Ogg : AudioFormat.Wav).ToExtension());
                // Here the metadata response is used only for its timestamp; LoadFromServer
                // fetches the download URL through a second request.
                HTTPRequest req = ApiRequest.JalbevikAsset((request, response) => {
                    {
                        if (request == null)
                        {
                            throw new ArgumentNullException("req");
                        }

                        // A failed or missing response does not stop loading: the asset is fetched
                        // from the server as if it were uncached.
                        if (response == null || !response.IsSuccess)
                        {
                            LoadFromServer();
                            return;
                        }

                        try
                        {
                            var dat = new JSON();
                            dat.serialized = response.DataAsText;
                            // An empty objects array makes objs[0] throw, and the catch below
                            // turns that into a server load.
                            var objs = dat.ToArray<JSON>("objects");
                            // The server time is converted to local time because
                            // File.GetLastWriteTime also reports local time, so both values are on
                            // the same clock.
                            var updatedTime = DateTimeOffset.Parse(objs[0].ToString("updated_at")).LocalDateTime;
                            var lastWriteTime = System.IO.File.GetLastWriteTime(path);
                    
                            // The cached file is reused only when it was written strictly after
                            // the server's last update. Equal times or a missing file lead to a
                            // download.
                            if (cachedAudioLoader.IsAudioCached && updatedTime < lastWriteTime)
                            {
                                cachedAudioLoader.Load();
                            }
                            else
                            {
                                LoadFromServer();
                            }
                        }
                        catch
                        {
                            // Any parse error, such as a missing or malformed updated_at, also
                            // falls back to the server.
                            LoadFromServer();
                        }
                    }
                }, assetData.id);

                // Queued and sent at once; the closure above runs when the response arrives.
                RequestQueue.I.AddRequest(req);
                RequestQueue.I.Send();
                return;
            }

            LoadFromServer();
        }

        /// <summary>
        /// Issues a fresh metadata request for the same id. The URL that is actually downloaded
        /// comes from the payload of this response.
        /// </summary>
        private void LoadFromServer()
        {
            var req = ApiRequest.JalbevikAsset(OnHttpRequestFinished, assetData.id);
            RequestQueue.I.AddRequest(req);
            RequestQueue.I.Send();
        }

        /// <summary>
        /// Handles the metadata reply before a download. A failed response returns without invoking
        /// the callback, while a malformed body reports null to it.
        /// </summary>
        private void OnHttpRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
	        if (req == null)
	        {
	            throw new ArgumentNullException("req");
	        }
	        if (resp == null || !resp.IsSuccess)
	        {
	            return;
	        }
            
            try
            {
                var dat = new JSON();
                var texload = new JSON();
                dat.serialized = resp.DataAsText;
                var objs = dat.ToArray<JSON>("objects");
                // The payload field is itself a JSON string, so it is parsed a second time to
                // reach texture_url, which holds this asset's audio URL.
                texload.serialized = objs[0].ToString("payload");

                // Overwrites url so the exceptions in OnDownloadComplete and CacheAudio report the
                // real download location.
                assetData.url = texload.ToString("texture_url");

                LoadAudio_FullUrl(assetData);
            }
            catch
            {
                onDownloadCompleteCallback(null);
            }
        }

        /// <summary>
        /// An empty URL still completes the request: the callback receives the asset with no clip
        /// attached.
        /// </summary>
        private void LoadAudio_FullUrl(AssetData asset)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            if (string.IsNullOrEmpty(asset.url))
            {
                onDownloadCompleteCallback(assetData);
                return;
            }
            DownloadAudioClip(asset.url);
        }

        private void DownloadAudioClip(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            // The result arrives asynchronously in OnDownloadComplete.
            var loader = new WWWAudioLoader(url, OnDownloadComplete);
            loader.Load();
        }

        /// <summary>
        /// A null result throws instead of reporting null to the callback. On success the bytes are
        /// cached first, then the clip is attached and the callback runs.
        /// </summary>
        private void OnDownloadComplete(AudioData audioData)
        {
            if (audioData == null)
            {
                throw new AssetLoaderException("Audio download failed", assetData.url);
            }

            if (ShouldCache)
            {
                CacheAudio(audioData);
            }

            assetData.audioClip = audioData.AudioClip;
            onDownloadCompleteCallback(assetData);
        }

        private void CacheAudio(AudioData audioData)
        {
            if (audioData == null)
            {
                throw new ArgumentNullException("audioData");
            }

            var rawData = audioData.RawData;
            if (rawData == null)
            {
                throw new AssetLoaderException("audioData.rawData is null", assetData.url);
            }

            // The extension comes from the bytes, not the URL. Ogg Vorbis data is stored as .ogg
            // and anything else as .wav, the two names CachedAudioLoader looks for.
            var audioDataFormatDeterminer = new AudioDataFormatDeterminer(rawData);
            assetCache.StoreAsset(assetData, audioDataFormatDeterminer.AudioFormat.ToExtension(), rawData);
        }
	}

    /// <summary>
    /// Classifies audio bytes by their header signatures. It distinguishes only WAV and Ogg Vorbis
    /// and never returns Undefined.
    /// </summary>
    public sealed class AudioDataFormatDeterminer
    {
        private readonly byte[] rawBytes;

        public AudioDataFormatDeterminer(byte[] rawBytes)
        {
            if (rawBytes == null)
            {
                throw new ArgumentNullException("rawBytes");
            }

            this.rawBytes = rawBytes;
        }

        /// <summary>
        /// WAV is tested first and is also the fallback. Data that passes neither test, such as a
        /// 10-byte array, is therefore reported as Wav.
        /// </summary>
        public AudioFormat AudioFormat
        {
            get
            {
                if (IsWav(rawBytes))
                {
                    return AudioFormat.Wav;
                }

                if (IsOgg(rawBytes))
                {
                    return AudioFormat.Ogg;
                }

                return AudioFormat.Wav;
            }
        }

        /// <summary>
        /// Needs more than 40 bytes, then checks the RIFF tag at offsets 0-3 and the WAVE form type
        /// at 8-11. A buffer of exactly 40 bytes fails even when both tags are present.
        /// </summary>
        public static bool IsWav(byte[] rawBytes)
        {
            if (rawBytes.Length <= 40)
            {
                return false;
            }

            var riffBytes = SubArray(rawBytes, 0, 4);
            var ascii = System.Text.Encoding.ASCII;
            var riff = ascii.GetString(riffBytes);
            var waveBytes = SubArray(rawBytes, 8, 4);
            var wave = ascii.GetString(waveBytes);

            return riff == "RIFF" && wave == "WAVE";
        }

        /// <summary>
        /// Needs at least 35 bytes so that offsets 29-34 exist; a 34-byte buffer returns false
        /// without reading past its end. Offset 29 is where a first Ogg page with a one-entry
        /// segment table places the Vorbis identification text: after the 27-byte page header, one
        /// lacing byte and the packet-type byte.
        /// </summary>
        public static bool IsOgg(byte[] rawBytes)
        {
            if (rawBytes.Length < 35)
            {
                return false;
            }

            var OggsBytes = SubArray(rawBytes, 0, 4); // 0-3 "OggS"
            var ascii = System.Text.Encoding.ASCII;
            var OggS = ascii.GetString(OggsBytes);
            var vorbisBytes = SubArray(rawBytes, 29, 6); // 29-34 "vorbis"
            var vorbis = ascii.GetString(vorbisBytes);

            return OggS == "OggS" && vorbis == "vorbis";
        }

        /// <summary>
        /// Copies length elements starting at index. Callers check the buffer length first, so the
        /// copy stays in bounds.
        /// </summary>
        private static T[] SubArray <T>(T[] data, int index, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }

    public static class AudioFormatExtensions
    {
        /// <summary>
        /// Builds the extension from the enum member name, so AudioFormat.Ogg becomes ".ogg".
        /// Undefined throws rather than producing a name.
        /// </summary>
        public static string ToExtension(this AudioFormat audioFormat)
        {
            if (audioFormat == AudioFormat.Undefined)
            {
                throw new ArgumentException("audioFormat is undefined.");
            }

            return "." + audioFormat.ToString().ToLower();
        }
    }

    /// <summary>
    /// Reloads an audio asset from the on-disk cache, preferring an .ogg file over a .wav one.
    /// Before attaching the clip, it checks that the bytes match the file's extension.
    /// </summary>
    public sealed class CachedAudioLoader
    {
        private readonly LocalAssetCache assetCache;
        private readonly AssetData assetData;
        private readonly Action<AssetData> callback;
        /// <summary>
        /// Remembers the format found on disk. It stays Undefined until a file is found, so each
        /// lookup before then queries the cache again.
        /// </summary>
        private AudioFormat cachedAudioFormat;

        public CachedAudioLoader(LocalAssetCache assetCache, AssetData assetData, Action<AssetData> callback)
        {
            if (assetCache == null)
            {
                throw new ArgumentNullException("assetCache");
            }

            if (assetData == null)
            {
                throw new ArgumentNullException("assetData");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            this.assetCache = assetCache;
            this.assetData = assetData;
            this.callback = callback;
        }

        /// <summary>
        /// Can be asked before Load, as AudioLoader does, to learn whether any cached file exists.
        /// </summary>
        public bool IsAudioCached
        {
            get { return CachedAudioFormat != AudioFormat.Undefined; }
        }

        private AudioFormat CachedAudioFormat
        {
            get
            {
                if (cachedAudioFormat != AudioFormat.Undefined)
                {
                    return cachedAudioFormat;
                }

                // Ogg is checked first, so when both files exist the .ogg one wins. This matches
                // the path AudioLoader uses for its timestamp.
                if (assetCache.IsAssetCached(assetData, AudioFormat.Ogg.ToExtension()))
                {
                    return this.cachedAudioFormat = AudioFormat.Ogg;
                }

                if (assetCache.IsAssetCached(assetData, AudioFormat.Wav.ToExtension()))
                {
                    return this.cachedAudioFormat = AudioFormat.Wav;
                }

                this.cachedAudioFormat = AudioFormat.Undefined;
                return this.cachedAudioFormat;
            }
        }

        /// <summary>
        /// Assumes a cached file exists. With none, CachedAssetUrl calls ToExtension on Undefined,
        /// which throws.
        /// </summary>
        public void Load()
        {
            var loader = new WWWAudioLoader(CachedAssetUrl, OnAudioLoaded);
            loader.Load();
        }

        private string CachedAssetUrl
        {
            get {
                var path = System.IO.Path.Combine(Application.persistentDataPath, assetData.group.GetString());
                path = System.IO.Path.Combine(path, assetData.id + CachedAudioFormat.ToExtension());
                path = "file://" + path;
                return path;
            }
        }

        /// <summary>
        /// Validation runs before the clip is attached, so a file with the wrong format throws and
        /// the callback is not invoked.
        /// </summary>
        private void OnAudioLoaded(AudioData audioData)
        {
            if (audioData == null)
            {
                throw new AssetLoaderException("loaded audioData is null.", CachedAssetUrl);
            }

            ValidateAudioFormat(CachedAssetUrl, audioData.RawData);

            assetData.audioClip = audioData.AudioClip;
            callback(assetData);
        }

        /// <summary>
        /// Rejects only a mismatch against the cached format. Because the determiner falls back to
        /// Wav, a .wav file with unrecognised bytes passes, while an .ogg file whose bytes are not
        /// Ogg Vorbis throws.
        /// </summary>
        private void ValidateAudioFormat(string url, byte[] rawData)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException("Value cannot be null or empty.", "url");
            }
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData");
            }

            var audioDataFormatDeterminer = new AudioDataFormatDeterminer(rawData);

            if (CachedAudioFormat == AudioFormat.Undefined)
            {
                throw new AssetLoaderException("CachedAudioFormat is undefined", assetData.url);
            }

            var isWav = CachedAudioFormat == AudioFormat.Wav;
            var loadedWav = audioDataFormatDeterminer.AudioFormat == AudioFormat.Wav;

            if (isWav && !loadedWav)
            {
                throw new AssetLoaderException("Audio loaded is not wav.", url);
            }

            var isOgg = CachedAudioFormat == AudioFormat.Ogg;
            var loadedOgg = audioDataFormatDeterminer.AudioFormat == AudioFormat.Ogg;

            if (isOgg && !loadedOgg)
            {
                throw new AssetLoaderException("Audio loaded is not ogg.", url);
            }
        }

        public void Dispose()
        {
                
        }
    }
}

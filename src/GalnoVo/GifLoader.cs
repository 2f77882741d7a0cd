/*
 * Loads a GIF asset as a Texture2D of its first frame, choosing between a copy on disk and a fresh
 * download. Load queues an API request for the asset's metadata, and its response handler compares
 * the server's updated_at with the local file's write time. A newer local file is read by
 * LocalLoadGif; otherwise the payload's texture_url is written into asset.url and LoadGif_FullUrl
 * starts DownloadGif, which decodes the GIF, stores the bytes through the shared LocalAssetCache
 * and reports back. Results arrive only through the callback, with null for a failed request or
 * download.
 */
using System;
using System.Collections;
using System.IO;
using BestHTTP;
using UnityEngine;
using UThen;
using WyrmTale;

namespace GalnoVo
{
    public sealed class GifLoader
    {
        private const string EXT_GIF = ".gif";
        private readonly LocalAssetCache assetCache;

        /// <summary>
        /// Gates writing downloaded bytes to the cache; it starts true and nothing in this class
        /// changes it.
        /// </summary>
        private bool shouldCache = true;

        public GifLoader(LocalAssetCache assetCache)
        {
            if (assetCache == null)
            {
                throw new ArgumentNullException("assetCache");
            }

            this.assetCache = assetCache;
        }

        public void Load(AssetData asset, Action<AssetData> callback)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            // An asset with no id returns at once, without sending a request or invoking the
            // callback.
            if (string.IsNullOrEmpty(asset.id))
            {
                return;
            }

            HTTPRequest request = ApiRequest.JalbevikAsset((req, resp) =>
            {
                // A missing or failed response reports null, as a failed read below does.
                if (resp == null || !resp.IsSuccess)
                {
                    if (callback != null)
                    {
                        callback(null);
                    }
                    return;
                }

                JSON objJSON = new JSON();
                JSON payloadJSON = new JSON();
                objJSON.serialized = resp.DataAsText;
                // Only the first element of the objects array is read below; an empty array makes
                // that index throw, and the catch turns this into a null callback.
                var objectJSON = objJSON.ToArray<JSON>("objects");
                string path = Path.Combine(Application.persistentDataPath, asset.group.GetString());
                path = Path.Combine(path, asset.id + EXT_GIF);
                try
                {
                    // updated_at is converted to local time so it can be compared with the file's
                    // local write time; for a missing file GetLastWriteTime returns a far-past
                    // time rather than throwing, and IsAssetCached is false in that case anyway.
                    var dateUpdate = DateTimeOffset.Parse(objectJSON[0].ToString("updated_at"));
                    DateTime timeUpdate = dateUpdate.LocalDateTime;
                    var timeWrite = File.GetLastWriteTime(path);
                    // Example: a server update at 10:00 with the file written at 12:00 uses the
                    // local copy; a file written at 09:00, or at exactly 10:00, is downloaded
                    // again.
                    if (assetCache.IsAssetCached(asset, EXT_GIF) && timeUpdate < timeWrite)
                    {
                        Do.Run(LocalLoadGif(asset, callback));
                    }
                    else
                    {
                        // payload holds a nested JSON string, so it is parsed on its own to reach
                        // texture_url.
                        payloadJSON.serialized = objectJSON[0].ToString("payload");
                        asset.url = payloadJSON.ToString("texture_url");
                        LoadGif_FullUrl(asset, callback);
                    }
                }
                catch
                {
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
            }, asset.id);

            // The handler above runs only after the queued request has been sent and answered.
            RequestQueue.I.AddRequest(request, true);
            RequestQueue.I.Send();
        }

        private static IEnumerator LocalLoadGif(AssetData asset, Action<AssetData> callback)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            string path = Path.Combine(Application.persistentDataPath, asset.group.GetString());
            path = Path.Combine(path, asset.id + EXT_GIF);
            WWW www = new WWW("file://" + path);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                Stream fs = new MemoryStream(www.bytes);
                RBGifDecoder decoder = new RBGifDecoder();
                decoder.ReadGif(fs);
                decoder.ReadOneFrame();
                // The texture takes the first frame's size in RGBA32 without mipmaps, so
                // frame.Image must hold width*height*4 bytes, e.g. 40,000 for a 100x100 GIF.
                Texture2D preview = new Texture2D(decoder.GetFrameWidth(), decoder.GetFrameHeight(), TextureFormat.RGBA32, false);
                if (decoder.GetAmountFrames() > 0)
                {
                    RBGifDecoder.RBGifFrame frame = decoder.Frames[0];
                    preview.LoadRawTextureData(frame.Image);
                    preview.Apply();
                }
                else
                {
                    // A GIF with no decoded frame throws instead of reaching the callback.
                    throw new Exception("frames");
                }
                asset.texture2D = preview;
                asset.rawBytes = www.bytes;
            }
            else
            {
                // A failed local read still reports the asset rather than null, with empty
                // rawBytes and texture2D left as it was.
                asset.rawBytes = new byte[0];
            }
            if(callback!=null)
            {
                callback(asset);
            }
        }

        /// <summary>
        /// Load asset by URL
        /// </summary>
        private void LoadGif_FullUrl(AssetData asset, Action<AssetData> callback)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            // With no texture_url the asset is handed back unchanged, with no texture set.
            if (string.IsNullOrEmpty(asset.url))
            {
                if (callback != null)
                {
                    callback(asset);
                }
                return;
            }

            Do.Run(DownloadGif(asset, callback));
        }

        private IEnumerator DownloadGif(AssetData asset, Action<AssetData> callback)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            WWW www = new WWW(asset.url);
            yield return www;
            // Unlike the local read, a download error reports null.
            if (!string.IsNullOrEmpty(www.error))
            {
                if (callback != null)
                {
                    callback(null);
                }
                yield break;
            }

            Stream fs = new MemoryStream(www.bytes);
            RBGifDecoder decoder = new RBGifDecoder();
            decoder.ReadGif(fs);
            decoder.ReadOneFrame();
            Texture2D preview = new Texture2D(decoder.GetFrameWidth(), decoder.GetFrameHeight(), TextureFormat.RGBA32, false);
            if (decoder.GetAmountFrames() > 0)
            {
                RBGifDecoder.RBGifFrame frame = decoder.Frames[0];
                preview.LoadRawTextureData(frame.Image);
                preview.Apply();
            }
            else
            {
                throw new Exception("frames");
            }
            asset.texture2D = preview;
            asset.rawBytes = www.bytes;

            if (shouldCache)
            {
                // The cache path comes from AssetPathMaker rather than the group/id.gif form built
                // in Load.
                assetCache.StoreAsset(asset, EXT_GIF, asset.rawBytes);
            }

            if (callback != null)
            {
                callback(asset);
            }
        }
    }
}

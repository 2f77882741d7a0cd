/*
 * Fetches the binary content of assets, writes it into the given AssetData and then calls back.
 * LoadAssetBinaryData routes by AssetGroup. Preview and icon images are fetched straight from
 * their URL. ID-based images first ask the server for metadata and compare its update time with
 * the cached PNG. Audio and GIF work is handed to AudioLoader and GifLoader. Cached PNGs live
 * under persistentDataPath in a folder named by the group and are read back through coroutines on
 * this component; network requests go through RequestQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BestHTTP;
using WyrmTale;
using GalnoVo.Assets;


namespace GalnoVo
{
	public sealed class AssetsLoader : GlobalSingletonBehaviour<AssetsLoader>
	{
	    /// <summary>
	    /// Images are always cached as PNG whatever format was downloaded, because they are
	    /// re-encoded with EncodeToPNG before storing.
	    /// </summary>
	    private const string EXT_TEX = ".png";
	    private LocalAssetCache assetCache;

	    /// <summary>
	    /// Created on first use and shared by every loader this component starts, including
	    /// AudioLoader and GifLoader.
	    /// </summary>
	    private LocalAssetCache AssetCache
	    {
	        get
	        {
	            return assetCache ?? (assetCache = new LocalAssetCache());
	        }
	    }
	    
	    /// <summary>
	    /// Groups without a case here do nothing, and their callback is never invoked.
	    /// </summary>
	    public void LoadAssetBinaryData(AssetData asset, Action<AssetData> callback)
		{
		    if (asset == null)
		    {
		        throw new ArgumentNullException("asset");
		    }
		    
		    switch (asset.group)
		    {
		        // Project previews, temporary previews and user icons always download and are
		        // never saved, so each load shows the server's current image.
		        case AssetGroup.kProjectPreview:
		        case AssetGroup.kTempPreview:
		            LoadImage_FullUrl(asset, callback, false, true);
		            break;
		        // Own project previews are saved to disk and served from that copy when it exists.
		        case AssetGroup.kOwnProjectPreview:
		            LoadImage_FullUrl(asset, callback, true, false);
		            break;
		        case AssetGroup.kUserIcon:
		            LoadImage_FullUrl(asset, callback, false, true);
		            break;
		        // ID-based images get their URL from the metadata request and are saved after
		        // download.
		        case AssetGroup.kImagePreview:
		        case AssetGroup.kImageFull:
		            LoadImage_ID(asset, callback, true);
		            break;
		        case AssetGroup.kAudio:
		            LoadAudio_ID(asset, callback);
		            break;
                case AssetGroup.kGif:
                    LoadGIF_ID(asset, callback);
                    break;
            }
		}

	    private void LoadGIF_ID(AssetData asset, Action<AssetData> callback)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }

	        var loader = new GifLoader(AssetCache);
	        loader.Load(asset, callback);
	    }
	    
	    private void LoadAudio_ID(AssetData asset, Action<AssetData> callback)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }

            var loader = new AudioLoader(AssetCache, callback, asset);
            loader.Load();
        }

	    /// <summary>
	    /// Batch variant that handles only full images, audio and GIFs; assets of any other group
	    /// in the list are skipped without a callback. Each asset starts its own request, so
	    /// callbacks may arrive in any order.
	    /// </summary>
	    public void LoadAssetsBinaryData(List<AssetData> assets, Action<AssetData> callback)
	    {
	        if (assets == null)
	        {
	            throw new ArgumentNullException("assets");
	        }
            
	        foreach (var _asset in assets)
	        {
	            if (_asset.group == AssetGroup.kImageFull)
	            {
	                LoadImage_ID(_asset, callback, true);
	            }
	            else if (_asset.group == AssetGroup.kAudio)
	            {
	                LoadAudio_ID(_asset, callback);
	            }
	            else if (_asset.group == AssetGroup.kGif)
	            {
	                LoadGIF_ID(_asset, callback);
	            }
	        }
	    }
	    
	    public void LoadAssetBinaryDataFromResources(AssetData asset, Action<AssetData> callback)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }
	        
	        this.StartCoroutine(EI_LoadingFromResources(asset, callback));
	    }
	    
	    /// <summary>
	    /// Treats asset.url as a Resources path and polls every 0.2 seconds until the load
	    /// finishes. A resource that is not a Texture2D leaves texture2D null, but the callback
	    /// still runs.
	    /// </summary>
	    private static IEnumerator EI_LoadingFromResources(AssetData asset, Action<AssetData> callback)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }
            
	        ResourceRequest req = Resources.LoadAsync(asset.url);
            
	        while (!req.isDone)
	        {
	            yield return new WaitForSeconds(0.2f);
	        }
	        
	        asset.texture2D = req.asset as Texture2D;

	        if (callback != null)
	        {
	            callback(asset);
	        }
	    }

	    /// <summary>
	    /// needToSaveLocal writes the downloaded image to disk as PNG, and forceDownload skips any
	    /// disk copy. An empty URL calls back at once with the asset unchanged.
	    /// </summary>
	    private void LoadImage_FullUrl(AssetData asset, Action<AssetData> callback, bool needToSaveLocal, bool forceDownload)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }
            
	        if (string.IsNullOrEmpty(asset.url))
	        {
	            if (callback != null)
	            {
	                callback(asset);
	            }
	            
	            return;
	        }

	        // The disk copy is used only when the load is not forced and a PNG for this id is
	        // present.
	        if (!forceDownload && AssetCache.IsAssetCached(asset, EXT_TEX))
	        {
	            StartCoroutine(LocalLoadImage_FullUrl(asset, callback));
	        }
	        else
	        {
	            HTTPRequest req = new HTTPRequest(
	                new Uri(asset.url), 
	                HTTPMethods.Get, 
	                (request, response) => {
	                    // A failed download still reaches the callback below, with texture2D left
	                    // as it was.
	                    if (response != null && response.IsSuccess)
	                    {
	                        // The downloaded texture is copied into a new texture created without
	                        // mipmaps, and the source is destroyed so that only the copy stays in
	                        // memory.
	                        asset.texture2D = new Texture2D(response.DataAsTexture2D.width, response.DataAsTexture2D.height, response.DataAsTexture2D.format, false);
	                        asset.texture2D.LoadRawTextureData(response.DataAsTexture2D.GetRawTextureData());
	                        Destroy(response.DataAsTexture2D);
	                        asset.texture2D.filterMode = FilterMode.Bilinear;
	                        asset.texture2D.anisoLevel = 1;
	                        asset.texture2D.wrapMode = TextureWrapMode.Repeat;
	                    
	                        // Apply uploads the copied pixel data to the GPU.
	                        asset.texture2D.Apply();
	                    
	                        if (needToSaveLocal)
	                        {
	                            AssetCache.StoreAsset(asset, EXT_TEX, asset.texture2D.EncodeToPNG());
	                        }
	                    }
	                    
	                    if (callback != null)
	                    {
	                        callback(asset);
	                    }
	                }
	            );
	            
	            // Turns off BestHTTP's own response cache, so freshness is decided only by the PNG
	            // files on disk.
	            req.DisableCache = true;
	            RequestQueue.I.AddRequest(req);
	            RequestQueue.I.Send();
	        }
	    }

	    /// <summary>
	    /// Without an id no metadata request can be made, so the asset's URL is loaded directly,
	    /// using a cached PNG if one exists.
	    /// </summary>
	    private void LoadImage_ID(AssetData asset, Action<AssetData> callback, bool needToSaveLocal)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }
	        
	        if (string.IsNullOrEmpty(asset.id))
	        {
	            LoadImage_FullUrl(asset, callback, needToSaveLocal, false);
	            return;
	        }

	        // When offline the cached file is loaded and no metadata request is queued.
	        if (!ConnectionProxy.I.Connected())
	        {
	            StartCoroutine(LocalLoadImage_FullUrl(asset, callback));
	            return;
	        }
            // A failed metadata response returns without invoking the callback.
            HTTPRequest req = ApiRequest.JalbevikAsset((request, response) => {
                if (response == null || !response.IsSuccess)
                {
                    return;
                }

                var dat = new JSON();
                var texload = new JSON();
                dat.serialized = response.DataAsText;
                var objs = dat.ToArray<JSON>("objects");
                
                var path = Path.Combine(Application.persistentDataPath, asset.group.GetString());
                path = Path.Combine(path, asset.id + EXT_TEX);

                try
                {
                    var updatedTime = DateTimeOffset.Parse(objs[0].ToString("updated_at")).LocalDateTime;
                    var lastWriteTime = File.GetLastWriteTime(path);
                    
                    // As in AudioLoader, the PNG is reused only when it was written strictly after
                    // the server's updated_at.
                    if (AssetCache.IsAssetCached(asset, EXT_TEX) && updatedTime < lastWriteTime)
                    {
                        StartCoroutine(LocalLoadImage_FullUrl(asset, callback));
                    }
                    else
                    {
                        // Each group keeps its download URL in a different field: previews use
                        // image_url, and full images use texture_url inside the nested payload
                        // JSON. Other groups keep their current url.
                        if (asset.group == AssetGroup.kImagePreview)
                        {
                            asset.url = objs[0].ToString("image_url");
                        }
                        else if (asset.group == AssetGroup.kImageFull)
                        {
                            texload.serialized = objs[0].ToString("payload");
                            asset.url = texload.ToString("texture_url");
                        }

                        // Forced so the download replaces the stale disk copy.
                        LoadImage_FullUrl(asset, callback, needToSaveLocal, true);
                    }
                }
                catch (Exception)
                {
                    // A parsing or lookup error reports null to the callback instead of the asset.
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
            }, asset.id);

            RequestQueue.I.AddRequest(req);
            RequestQueue.I.Send();
	    }

	    private static IEnumerator LocalLoadImage_FullUrl(AssetData asset, Action<AssetData> callback)
	    {
	        if (asset == null)
	        {
	            throw new ArgumentNullException("asset");
	        }
            
	        string path = Path.Combine(Application.persistentDataPath, asset.group.GetString());
	        path = Path.Combine(path, asset.id + EXT_TEX);
            
	        WWW www = new WWW("file://" + path);
            
	        yield return www;
            
	        if (string.IsNullOrEmpty(www.error))
	        {
	            // As on the network path, the decoded texture is copied into a new one without
	            // mipmaps and the source is destroyed.
	            Texture2D texture = www.texture;
	            asset.texture2D = new Texture2D(texture.width, texture.height, texture.format, false);
	            asset.texture2D.LoadRawTextureData(texture.GetRawTextureData());
	            Destroy(texture);
	            asset.texture2D.filterMode = FilterMode.Bilinear;
	            asset.texture2D.anisoLevel = 1;
	            asset.texture2D.wrapMode = TextureWrapMode.Repeat;

	            asset.texture2D.Apply();
	        }
	        else
	        {
	            asset.texture2D = null;
	        }
	        www.Dispose();

	        if (callback != null)
	        {
	            callback(asset);
	        }
	    }

	    public override void OnDestroy()
	    {
	        base.OnDestroy();
	    }
	}
}

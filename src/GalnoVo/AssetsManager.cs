/*
 * Keeps an in-memory registry of AssetData, with one dictionary per AssetGroup keyed by URL or id,
 * and decides when an entry needs loading through AssetsLoader. Entries are created on first
 * request and reused afterwards, so every caller asking for the same key and group shares one
 * AssetData whose texture, clip or bytes the loaders fill in. Higher-level helpers turn loaded
 * entries into sprites, GIF playback, sound clips or backgrounds. CheckCache and AssetCached
 * inspect the files on disk directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BestHTTP;
using WyrmTale;
using UThen;


namespace GalnoVo
{
public class AssetsManager : IAssetsManager
{
	/// <summary>
	/// Created once, eagerly. The private constructor makes this the only instance, reached through
	/// I.
	/// </summary>
	private static AssetsManager _assetsManager = new AssetsManager();
    /// <summary>
    /// Indexed by (int)AssetGroup, with one dictionary for each value below kMaxNum; a group cast
    /// to kMaxNum or higher is out of range.
    /// </summary>
    private List<Dictionary<string, AssetData>> assets;

    private AssetsManager()
    {
		assets = new List<Dictionary<string, AssetData>>();
		for (int i = 0; i < (int)AssetGroup.kMaxNum; i++)
			assets.Add(new Dictionary<string, AssetData>());
    }

    public static AssetsManager I
    {
		get { return _assetsManager; }
    }

    /// <summary>
    /// Synchronous lookup only: it never creates an entry or starts a load, and it returns null for
    /// unknown keys.
    /// </summary>
    public AssetData GetAssetData(string key, AssetGroup group)
    {
		if (assets[(int)group].ContainsKey(key))
		{
			return assets[(int)group][key];
		}
		else
		{
			return null;
		}
    }

    /// <summary>
    /// An empty key calls back with a fresh blank AssetData that is not registered. The optional id
    /// lets an entry be keyed by a URL while the loaders use a separate id; without it, the key
    /// serves as both.
    /// </summary>
    public void GetAssetData(string key, AssetGroup group, Action<AssetData> callback, string id = null)
    {
		if (string.IsNullOrEmpty(key))
		{
			if (callback != null)
				callback(new AssetData());
			return;
		}

		AssetData asset = null;

		if (assets[(int)group].ContainsKey(key))
		{
		    asset = assets[(int)group][key];
		}
		else
		{
		    asset = new AssetData();
		    asset.id = id == null ? key : id;
		    asset.url = key;
		    asset.group = group;
		    assets[(int)group].Add(key, asset);
		}
        
		// Project, own-project and temporary previews are reloaded on every call. Other groups
		// reload only while IsAssetHasBinaryData reports false; otherwise the stored entry is
		// returned at once.
		if (group == AssetGroup.kProjectPreview || group == AssetGroup.kOwnProjectPreview || group == AssetGroup.kTempPreview || !asset.IsAssetHasBinaryData(group))
		{
		    AssetsLoader.I.LoadAssetBinaryData(asset, callback);
		}
		else
		{
		    if (callback != null)
		    {
		        callback(asset);
		    }
		}
    }

    /// <summary>
    /// Registers every requested key as GetAssetData does, then passes all of them to
    /// LoadAssetsBinaryData without checking for existing data. Each one in a group that the loader
    /// handles is therefore loaded again.
    /// </summary>
    public void GetAssetsData(Dictionary<string, AssetGroup> assetsIDs, Action<AssetData> callback)
    {
	    // This local list shadows the field, so the loop reaches the registry through this.assets.
	    var assets = new List<AssetData>(assetsIDs.Count);
        
	    foreach (var _id in assetsIDs.Keys)
	    {
	        // An empty key gets an immediate blank AssetData only when a callback exists. With no
	        // callback it carries on and is registered under the empty key.
	        if (string.IsNullOrEmpty(_id) && callback != null)
	        {
	            callback(new AssetData());
	            continue;
	        }

	        AssetData asset = null;
	        var intGroup = (int)assetsIDs[_id];
            
	        if (this.assets[intGroup].ContainsKey(_id))
	        {
	            asset = this.assets[intGroup][_id];
	        }
	        else
	        {
	            asset = new AssetData();
	            asset.id = _id;
	            asset.url = _id;
	            asset.group = (AssetGroup) intGroup;
	            this.assets[intGroup].Add(_id, asset);
	        }

	        assets.Add(asset);
	    }
        
	    AssetsLoader.I.LoadAssetsBinaryData(assets, callback);
    }

    /// <summary>
    /// Drops only the in-memory entry; any cached file on disk stays, see ClearCache.
    /// </summary>
    public void ClearAssetData(string key, AssetGroup group)
    {
		if (assets[(int)group].ContainsKey(key))
		{
			assets[(int)group].Remove(key);
		}
    }

    public AssetData GetAssetDataFromResources(string filePath, AssetGroup group)
    {
		if (assets[(int)group].ContainsKey(filePath))
		{
			return assets[(int)group][filePath];
		}
		else
		{
		    return null;
		}
    }

    /// <summary>
    /// Shares the dictionaries with the network lookups, so a key already registered by
    /// GetAssetData is returned from there rather than loaded from Resources.
    /// </summary>
    public void GetAssetDataFromResources(string filePath, AssetGroup group, Action<AssetData> callback)
    {
	    AssetData asset = null;
		if (assets[(int)group].ContainsKey(filePath))
		{
			asset = assets[(int)group][filePath];
		}
		else
		{
			asset = new AssetData();
			asset.id = filePath;
			asset.url = filePath;
			asset.group = group;
			assets[(int)group].Add(filePath, asset);
		}

		if (group == AssetGroup.kProjectPreview || group == AssetGroup.kOwnProjectPreview || group == AssetGroup.kTempPreview || !asset.IsAssetHasBinaryData(group))
		{
		    AssetsLoader.I.LoadAssetBinaryDataFromResources(asset, callback);
		}
		else
		{
		    if (callback != null)
		    {
		        callback(asset);
		    }
		}
    }

    /// <summary>
    /// Returns true only when every image and GIF asset of the starting scene has a cached file. A
    /// missing starting scene returns false, and other asset types are not checked.
    /// </summary>
    public bool CheckCache (ApiDataJalbevik jalbevik)
    {
	    bool result = true;
	    JSON dat = new JSON ();
	    dat.serialized = jalbevik.data;
	    string firstSceneName = dat.ToString ("Starting Scene");

	    var scenes = dat.ToArray<JSON>("Scenes");
	    JSON startingScene = null;
	    for (int i = 0; i < scenes.Length; i++) {
	        // The scene is matched by comparing its Scene Name with the Starting Scene field; the
	        // first match wins.
	        if (scenes[i].ToString("Scene Name").Equals(firstSceneName))
	        {
	            startingScene = scenes[i];
	            break;
	        }
	    }

	    if (startingScene == null) {
	        return false;
	    }

	    var sceneAssets = startingScene.ToArray<JSON>("Assets");
	    for (int j = 0; j < sceneAssets.Length; j++) {
	        KAsset asset = (KAsset)sceneAssets [j];
	        if (asset.assetType == KAsset.AssetType.Image && !AssetCached (asset.UUID, AssetGroup.kImageFull, "png")) {
	            return false;
	        } else if (asset.assetType == KAsset.AssetType.Gif && !AssetCached (asset.UUID, AssetGroup.kGif, "gif")) {
	            return false;
	        }
	    }

	    return result;
    }

    public bool AssetCached(string key, AssetGroup group, string type)
    {
	    // type is appended after a dot, so it is passed without one, as in "png". A key k in group
	    // g resolves to <persistentDataPath>/<folder of g>/k.png.
	    return File.Exists(string.Format("{0}/{1}/{2}.{3}", Application.persistentDataPath, group.GetString(), key, type));
    }

    public void ClearCache(string key, AssetGroup group, string type)
    {
	    if (AssetCached(key, group, type))
	        File.Delete(string.Format("{0}/{1}/{2}.{3}", Application.persistentDataPath, group.GetString(), key, type));
    }

    /// <summary>
    /// An empty uuid shows the placeholder and still makes the request; the request's blank result
    /// shows the placeholder again.
    /// </summary>
    public void GetSprite(KSpriteBehavior spriteBehavior, string asset_uuid, bool scaleIn, bool recreateCollider)
    {
		var spriteRenderer = spriteBehavior.SpriteRend;
        GameObject spinner = null;
		if (string.IsNullOrEmpty(asset_uuid)) {
			spriteBehavior.SetupPlaceholder ();
		}
		
		I.GetAssetData (asset_uuid, AssetGroup.kImageFull, (spriteInfo) => 
		{
			if (spriteRenderer != null && (spriteInfo == null || spriteInfo.texture2D == null)) 
			{
			    spriteBehavior.SetupPlaceholder();
			    return;
            }

			spriteBehavior.HideSpinner (spinner);

			// Equals(null) catches a renderer that Unity destroyed while the load was pending,
			// since such an object compares equal to null.
			if (spriteRenderer == null || spriteRenderer.Equals(null))
				return;
			
			spriteInfo.texture2D.wrapMode = TextureWrapMode.Repeat;
			// The sprite covers the whole texture, pivots on its centre and maps 300 pixels to one
			// world unit.
			spriteRenderer.sprite = Sprite.Create (spriteInfo.texture2D, new Rect (0, 0, spriteInfo.texture2D.width, spriteInfo.texture2D.height), new Vector2(0.5f, 0.5f), 300f);
			
			if (recreateCollider) 
			{
				spriteBehavior.UpdateCollider ();
			}
			
			if (scaleIn) 
			{
				spriteBehavior.ScaleIn ().Run ();
			}
		});
    }

    public void GetGif (KGifBehavior gifBehavior, string asset_uuid, bool scaleIn, bool recreateCollider) {
        GameObject spinner = null;
        gifBehavior.GifPlayer.AssetUUID = asset_uuid;
        if (string.IsNullOrEmpty (asset_uuid)) {
            gifBehavior.SetupPlaceholder ();
            return;
        }

        I.GetAssetData(asset_uuid, AssetGroup.kGif, (gifInfo) => {
            if (gifBehavior.SpriteRend != null && (gifInfo == null || gifInfo.rawBytes == null))
            {
                gifBehavior.SetupPlaceholder();
                return;
            }

            gifBehavior.HideSpinner(spinner);

            if (gifBehavior.SpriteRend == null || gifBehavior.SpriteRend.Equals(null))
                return;

            // Matches the 300 pixels per unit used for static sprites in GetSprite.
            gifBehavior.GifPlayer.PixelPerUnit = 300;

            // A fully decoded cached decoder for this uuid is reused through CheckDecoder.
            // Otherwise, or when the behaviour last showed a different uuid, the raw GIF bytes are
            // decoded again.
            if (!string.IsNullOrEmpty(asset_uuid)) {
                if (string.IsNullOrEmpty(gifBehavior.lastUUID)) {
                    if (!(RBGifGlobalController.I.ExistCachedDecoder(asset_uuid) && RBGifGlobalController.I.GetCachedDecoder(asset_uuid).IsAllFramesRead)) {
                        gifBehavior.GifPlayer.LoadFromBytes(gifInfo.rawBytes);
                    }
                    
                    else if (RBGifGlobalController.I.ExistCachedDecoder(asset_uuid) && RBGifGlobalController.I.GetCachedDecoder(asset_uuid).IsAllFramesRead) {
                        gifBehavior.GifPlayer.CheckDecoder();
                    }
                }

                else {
                    if (gifBehavior.lastUUID != asset_uuid || !(RBGifGlobalController.I.ExistCachedDecoder(asset_uuid) && RBGifGlobalController.I.GetCachedDecoder(asset_uuid).IsAllFramesRead)) {
                        gifBehavior.GifPlayer.LoadFromBytes(gifInfo.rawBytes);
                    }
                    else if (RBGifGlobalController.I.ExistCachedDecoder(asset_uuid) && RBGifGlobalController.I.GetCachedDecoder(asset_uuid).IsAllFramesRead) {
                        gifBehavior.GifPlayer.CheckDecoder();
                    }
                    else {
                        gifBehavior.GifPlayer.LoadFromBytes (gifInfo.rawBytes);
                    }
                }
            }

            if (scaleIn) {
                gifBehavior.ScaleIn ().Run ();
            }
        });
    }

    /// <summary>
    /// soundBehavior.lastUUID must be non-null, because Equals is called on it. The clip is
    /// replaced only when the uuid has changed or no clip is set.
    /// </summary>
    public void GetSound (KSoundBehavior soundBehavior, string asset_uuid) {
        I.GetAssetData (asset_uuid, AssetGroup.kAudio, (audioInfo) => {

            if (!soundBehavior.lastUUID.Equals (asset_uuid) || soundBehavior.Clip == null) {
                // If object's Clip is null and failed retrieve file from server
                if (soundBehavior.Clip == null && !string.IsNullOrEmpty (asset_uuid)) {
                    if (audioInfo == null || audioInfo.audioClip == null) {
                        soundBehavior.Remove ();
                        return;
                    }
                }

                // Records the uuid, so a repeat request for the same sound keeps the current clip.
                soundBehavior.Clip = audioInfo.audioClip;
                soundBehavior.lastUUID = asset_uuid;
            }
		});
    }

    /// <summary>
    /// Passes the loaded texture straight to SetBackgroundImage, including null when loading
    /// produced none.
    /// </summary>
    public void GetBackground (string asset_uuid) {
        I.GetAssetData(asset_uuid, AssetGroup.kImageFull, (data) => {
                KBaseEnviromentManager.GetInstance().SetBackgroundImage(data.texture2D, null);
        });
    }

}
}

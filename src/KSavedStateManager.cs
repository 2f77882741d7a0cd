/*
 * Rebuilds a saved project from its JSON text into the running scene. LoadJalbevik clears the
 * scene and calls DeserializeJalbevik. That method applies the global parameters, the optional
 * leaderboard, and the starting scene's system objects, groups, objects, behaviors and events,
 * then asks AssetsManager for the scene's image and sound assets. Completion comes once every
 * requested asset has answered, or at once if there are none or no atlas is wanted. The completion
 * callback then recreates groups, tells the environment the scene is loaded, clears IsLoading and
 * calls the caller's callback.
 */
using UnityEngine;
using System.Collections;
using WyrmTale;
using System.IO.Compression;
using System;

using Ionic.Zlib;
using System.Collections.Generic;
using GalnoVo;

public class KSavedStateManager : MonoBehaviour {

    private List<string> savedStates;

    private KEnvironmentManager environmentManager;

    private int currentStateIndex = 0;

    private bool isLoading;

    public bool IsLoading { get { return isLoading; } }

    private bool isContinue;

    private static KSavedStateManager instance;

	/// <summary>
	/// Finds the instance with FindObjectOfType and caches it, searching again if the cached one
	/// was destroyed. Returns null while no KSavedStateManager exists in the scene.
	/// </summary>
	public static KSavedStateManager GetInstance()
    {
		if (!instance) {
			instance = (KSavedStateManager) FindObjectOfType(typeof(KSavedStateManager));
		}
 		return instance;
	}

	public void SaveState() {
        
	}

	public void SaveWithDelay() {
	}

    /// <summary>
    /// environmentManager is assigned here, so LoadJalbevik must not run before this Start. PlayManager
    /// waits one second before it loads.
    /// </summary>
    IEnumerator Start()
    {
		environmentManager = KEnvironmentManager.GetInstance();
		yield return null;
	}

    public void LoadJalbevik(string savedJson, Action loadingCallback = null)
    {
        // Cleared by the completion callback passed to DeserializeJalbevik below.
        isLoading = true;

        environmentManager.ResetScene();

        DeserializeJalbevik(savedJson, true, (callback) =>
        {
            KEnvironmentManager.GetInstance().groupManager.RecreateGroups();

            environmentManager.SceneLoaded();

            isLoading = false;

            // Each loaded project starts with an empty saved-state list.
            savedStates = new List<string>();

            if (loadingCallback != null)
            {
                loadingCallback();
            }
        });
    }

	private void DeserializeJalbevik(string jsonStr, bool createSpriteAtlas, System.Action<object> deserialized_callback = null) {
		JSON json = new JSON();
		json.serialized = jsonStr;

		// Deserialize Global Parameters
		JSON[] gParams = json.ToArray<JSON>("Global Parameters");
		KGlobalParametersManager.I.InitParams(gParams);
		
		// Deserialize Lederboard
		if(json.fields.ContainsKey("Leaderboard")){
			JSON leaderboard = json.ToJSON("Leaderboard");
			KLeaderboardManager.I.InitParams(leaderboard);
		}

		// Deserialize Scenes
		string sceneToLoad = json.ToString("Starting Scene");

		JSON sceneJSON = null;
		// The first scene whose "Scene Name" equals "Starting Scene" is used, and the other scenes
		// in the file are ignored.
		JSON[] scenes = json.ToArray<JSON>("Scenes");
		foreach(JSON scn in scenes){
			if(scn.ToString("Scene Name").Equals(sceneToLoad)){
				sceneJSON = scn;
				break;
			}
		}

		// With no matching scene nothing below runs and deserialized_callback is never invoked, so
		// the pending LoadJalbevik does not complete and IsLoading stays true.
		if(sceneJSON == null){
			try{
				Exception e = new Exception();
				e.Data.Add("JSON", "Scene could not be deserialized");
			}catch(Exception){
			}
			return;
		}


		// Load System Options
        JSON[] systemObjects = sceneJSON.ToArray<JSON>("System Objects");
		// Only entries named "System" or "Camera" are applied, each onto the matching existing
		// object, and other names are skipped.
		foreach (JSON sysJson in systemObjects) {
            
			string sysObjectName = sysJson.ToString("Object Name");

			if (sysObjectName == "System"){
				environmentManager.ConfigureSystemObjectFromJSON(sysJson, environmentManager.systemBehavior.ThisObject);
			}
			else if (sysObjectName == "Camera"){
				environmentManager.ConfigureSystemObjectFromJSON(sysJson, environmentManager.cameraBehavior.ThisObject);
			}
		}

		// Load Groups
		string[] groups = sceneJSON.ToArray<string>("Scene Groups");
		foreach (string grp in groups)
		{
			KEnvironmentManager.GetInstance().AddObjectClass(grp);
		}

		// Load Scene Objects
        JSON[] sObjects = sceneJSON.ToArray<JSON>("Scene Objects");
		// Every object is created before any behavior is attached.
		foreach (JSON obj in sObjects) {
			environmentManager.AddObjectToWorldFromJSON(obj);
		}
		
		// Load Scene Object behaviors

		foreach(JSON obj in sObjects){
			// The second pass finds each object by its name, which needs the first pass to have
			// already added it to the world.
			string nameObj = (string)obj["Object Name"];
			KSceneObject ko = (KSceneObject)environmentManager.GetObject(nameObj);
            environmentManager.AddBehaviorsToObjectFromJSON(ko, obj);
		}	
		// Load Events
		JSON[] events = sceneJSON.ToArray<JSON>("Events");
		KEventManager.GetInstance().DeserializeEvents(events);

		if (createSpriteAtlas){
            
            int assetsCount = 0;

			JSON[] assets = sceneJSON.ToArray<JSON>("Assets");

            // Keyed by asset UUID, so Dictionary.Add throws if two assets share one. Only image
            // and sound assets are requested, and other types stay out of the count.
            Dictionary<string, AssetGroup> assets_data = new Dictionary<string, AssetGroup>();

            foreach (JSON asset in assets)
            {
                KAsset kAsset = (KAsset)asset;
                if (kAsset.assetType == KAsset.AssetType.Image)
                {
                    assets_data.Add(kAsset.UUID, AssetGroup.kImageFull);
                }
                else if (kAsset.assetType == KAsset.AssetType.Sound)
                {
                    assets_data.Add(kAsset.UUID, AssetGroup.kAudio);
                }
            }

            AssetsManager.I.GetAssetsData(assets_data, (ad) =>
            {
                // Counts answers: with 3 requested assets, the third callback reaches 3 >= 3 and
                // completes the load.
                assetsCount++;
                if (assetsCount >= assets_data.Count && deserialized_callback != null)
                {
                    deserialized_callback(null);

                    isLoading = false;
                }

            });

            // When no asset was requested, completion is signalled here without waiting on
            // AssetsManager.
            if (assets_data.Count == 0 && deserialized_callback != null){
				deserialized_callback(null);

                isLoading = false;
            }
        } else if (deserialized_callback != null)
        {
            deserialized_callback(null);
            
            isLoading = false;
        }
    }
}

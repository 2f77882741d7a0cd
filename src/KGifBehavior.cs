/*
 * Gives a scene object an animated GIF appearance. Setup builds or reuses a Sprite child, which
 * carries the flips, and a Rotation grandchild, which holds the SpriteRenderer, KSprite and
 * RBGifPlayer; it then registers the editable properties, actions and a condition. Asset changes
 * go through SetSprite, which stores the GifUUID property and asks the assets manager to load the
 * GIF. PropertyUpdated maps each changed property onto the renderer, the player or the transforms.
 * While the behaviour runs, a coroutine keeps the player playing or paused to match Active, and
 * flips, orientation or the Collider choice rebuild the root Collider2D from the current sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class KGifBehavior : KBehavior {

	/// <summary>
	/// Renderer on the Rotation object; the appearance properties write to it, and the collider
	/// sizing reads its sprite bounds.
	/// </summary>
	protected SpriteRenderer sprite;
	/// <summary>
	/// Child named Sprite; its local scale carries the horizontal and vertical flips, and the
	/// polygon collider points are scaled by it.
	/// </summary>
	protected GameObject spriteGameObject;
	/// <summary>
	/// Grandchild named Rotation under Sprite; its z angle is the Image Orientation, and it hosts
	/// the renderer and the GIF player.
	/// </summary>
	protected GameObject rotationGameObject;
	protected delegate void GifChangeCompleteDelegate();
	/// <summary>
	/// Set by SetSpriteForObject to SpriteChangeComplete, which puts it back to null when invoked.
	/// </summary>
	protected GifChangeCompleteDelegate gifChangeCompleteDelegate = null;
	/// <summary>
	/// Asset id most recently requested or shown, copied from the GifUUID property by SetSprite and
	/// SetupPlaceholder.
	/// </summary>
	public string lastUUID { get; set; }
	public RBGifPlayer GifPlayer;
	public SpriteRenderer SpriteRend { get { return this.sprite; } }
	
	public KGifBehavior()
	{
		
	}

    /// <summary>
    /// Lookups by child name and component type let setup run again on an existing object without
    /// duplicating children or components.
    /// </summary>
    protected override void BehaviorSetup() {
        if (Application.isPlaying) {
            // In play mode only, records the garbage-collector generation of this component and of
            // its GameObject in the global controller's list.
            GalnoVo.RBGifGlobalController.I.GenerationsGifs.Add(GC.GetGeneration(this));
            GalnoVo.RBGifGlobalController.I.GenerationsGifs.Add(GC.GetGeneration(gameObject));
        }
        behaviorName = "Gif";
        attributeMask = BehaviorAttribute.ObjectBase;
        behaviorClassName = "KGifBehavior";
        version = new int[] { 2, 1, 0 };

		AddCategoryIcon("Appearance", "Behaviors/Appearance.png");
		AddCategoryIcon("Gif", "Behaviors/Gif.png");
		
		//Set up sprite/rotation game object hierachy if it doesn't exist
		
		if (transform.Find("Sprite") == null) {
			spriteGameObject = new GameObject("Sprite");
			spriteGameObject.transform.parent = gameObject.transform;
			spriteGameObject.transform.localPosition = Vector3.zero;
			spriteGameObject.transform.localEulerAngles = Vector3.zero;
			spriteGameObject.transform.localScale = Vector3.one;
			spriteGameObject.layer = gameObject.layer;
		} else {
			spriteGameObject = transform.Find("Sprite").gameObject;
		}
		
		if(spriteGameObject.transform.Find("Rotation") == null) {
			rotationGameObject = new GameObject("Rotation");
			rotationGameObject.transform.parent = spriteGameObject.transform;
			rotationGameObject.transform.localPosition = Vector3.zero;
			rotationGameObject.transform.localEulerAngles = Vector3.zero;
			rotationGameObject.transform.localScale = Vector3.one;
			rotationGameObject.layer = gameObject.layer;
		} else {
			rotationGameObject = spriteGameObject.transform.Find("Rotation").gameObject;
		}

        // Reuses an existing KSprite or adds one, then hands it the base behaviour's camera view
        // delegate by reference.
        KSprite ks;
        if (rotationGameObject.GetComponent<KSprite>())
            ks = rotationGameObject.GetComponent<KSprite>();
        else
            ks = rotationGameObject.AddComponent<KSprite>();
        ks.SetCallback(ref ((KSceneObject)ThisObject).baseBehavior.cameraViewDelegate);

        sprite = rotationGameObject.GetComponent<SpriteRenderer>();
		
        // Only a newly added renderer gets the Foreground sorting layer; an existing one keeps its
        // layer.
        if (sprite == null) {
			sprite = rotationGameObject.AddComponent<SpriteRenderer>();
			sprite.sortingLayerName = "Foreground";
		}
		
		// In play mode the renderer uses the SpriteOffset material, with its _Offset vector set to
		// zero.
		if(Application.isPlaying && sprite != null) {
			sprite.material = Resources.Load<Material>("Materials/SpriteOffset");
			sprite.material.SetVector("_Offset",new Vector4(0f, 0f, 0f, 0f));
		}
		
		#region GifPlayer initialization
		
		if(rotationGameObject.gameObject.GetComponent<RBGifPlayer>())
		{
			GifPlayer  = rotationGameObject.gameObject.GetComponent<RBGifPlayer>();
		}else
		{
			GifPlayer = rotationGameObject.gameObject.AddComponent<RBGifPlayer>();
		}
        // Hidden text property holding the asset id; its current value seeds the player, which
        // shows the first frame after loading without playing on its own.
        KProperty GifUUID = new KProperty(KProperty.KPropertyGUI.Text, "Appearance", "GifUUID", null);
        GifUUID.showInInspector = false;
        AddProperty("GifUUID", GifUUID);
		
		GifPlayer.AssetUUID = (string)GetProperty("GifUUID").value;
		GifPlayer.ShowFirstFrame = true;
		GifPlayer.PlayAfterLoad = false;
		GifPlayer.OverrideTimeScale = true;
		GifPlayer.TimeScale = 1;
		GifPlayer.ResetFrameAfterPlay = false;
		

        // Opacity runs from 0 to 100 in steps of 1; PropertyUpdated divides it by 100 to get the
        // alpha.
        Dictionary<string, object> opacity_params = new Dictionary<string, object>();

        opacity_params.Add("lowerBound", 0.0f);
        opacity_params.Add("upperBound", 100.0f);
        opacity_params.Add("stepSize", 1.0f);

        KProperty Opacity = new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_opacity", 100.0f, opacity_params);
        Opacity.border = KProperty.BorderType.Dotted;
        AddProperty("Opacity", Opacity);
		
		#endregion
        // Range for ChangeOpacity, a signed step of up to 10 in either direction.
        Dictionary<string, object> change_opacity_params = new Dictionary<string, object>();

        change_opacity_params.Add("lowerBound", -10f);
        change_opacity_params.Add("upperBound", 10f);
        change_opacity_params.Add("stepSize", 0.1f);
        change_opacity_params.Add("units", "a");

        AddProperty("Flipped Horizontally", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_horiz", false));
        AddAction("SetFlippedHorizontally", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_horiz", false));
        AddProperty("Flipped Vertically", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_flip_vert", false));
        AddAction("SetFlippedVertically", new KProperty(KProperty.KPropertyGUI.Bool, "Appearance", "lbl_dsp_set_flip_vert", false));
        AddAction("SetOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_set_opacity", 100.0f));
        AddAction("ChangeOpacity", new KProperty(KProperty.KPropertyGUI.Slider, "Appearance", "lbl_dsp_change_opacity", 1.0f, change_opacity_params));
        AddProperty("Color", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_color", Color.white));
        AddAction("SetColor", new KProperty(KProperty.KPropertyGUI.Color, "Appearance", "lbl_dsp_set_color", Color.white));
        AddProperty("Image Orientation", new KProperty(KProperty.KPropertyGUI.Angle, "Appearance", "lbl_dsp_image_orient", 0.0f));

        Dictionary<string, object> collider_params = new Dictionary<string, object>();

        collider_params.Add("listMembers", new string[] {
            "Box",
            "Circle",
            "Polygon"
        });

        // Collider list defaults to Polygon; any value other than Box or Circle builds a polygon
        // in UpdateCollider.
        AddProperty("Collider", new KProperty(KProperty.KPropertyGUI.List, "Appearance", "lbl_dsp_col", "Polygon", collider_params));
        // Depth Index is kept as text, default unset, and parsed in PropertyUpdated; text that
        // does not parse leaves the sort order unchanged.
        KProperty depthIndex = new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", "unset");
        depthIndex.showInInspector = false;
        AddProperty("Depth Index", depthIndex);
        AddAction("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", "unset"));
        // Speed multiplier from 0 to 2; the same parameters are reused for the
        // SetMultiplierAnimationSpeed action, whose method also clamps to 0..2.
        Dictionary<string, object> multiplierAnimationSpeedParams = new Dictionary<string, object>();
        multiplierAnimationSpeedParams.Add("lowerBound", 0.0f);
        multiplierAnimationSpeedParams.Add("upperBound", 2.0f);
        multiplierAnimationSpeedParams.Add("stepSize", 0.1f);
        multiplierAnimationSpeedParams.Add("units", "x");
        AddProperty("MultiplierAnimationSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_multiplier_animation_speed", 1.0f, multiplierAnimationSpeedParams));
        AddProperty("Loop", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_loop", true));

        AddProperty("Active", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active", true));
        Dictionary<string, object> change_speed_params = new Dictionary<string, object>();

        change_speed_params.Add("lowerBound", -2f);
        change_speed_params.Add("upperBound", 2f);
        change_speed_params.Add("stepSize", 0.1f);
        change_speed_params.Add("units", "x");

        // SetFrame slider runs from 0 to 100; the method passes the value to the player's SetFrame
        // unchanged.
        Dictionary<string, object> frameParams = new Dictionary<string, object>();
        frameParams.Add("lowerBound", 0.0f);
        frameParams.Add("upperBound", 100.0f);
        frameParams.Add("stepSize", 1f);
        AddAction("SetMultiplierAnimationSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_multiplier_anim_speed", 1.0f, multiplierAnimationSpeedParams));
        AddAction("ChangeMultiplierAnimationSpeed", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_change_multiplier_anim_speed", 0.0f, change_speed_params));
        AddAction("SetActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_active", true));
        AddAction("SetLoop", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_loop", true));
        AddAction("SetFrame", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_frame", 0f, frameParams));
        AddCondition("IsPlaying", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_is_playing", null));
    }
	/// <summary>
	/// Starting the runtime launches the active checker; stopping it halts every coroutine on this
	/// component, ScaleIn included, and stops the player.
	/// </summary>
	protected override void RuntimeToggledLogic()
	{
		if(behaviorRunning)
		{
			StartCoroutine(IEActiveChecker());
		}else
		{
			StopAllCoroutines ();
			GifPlayer.Stop();
		}
	}

    /// <summary>
    /// Polls once per frame until stopped. When Active is true, a player that is not Playing is
    /// told to Play; when false, a Playing player is paused, so toggling Active takes effect within
    /// a frame.
    /// </summary>
    private IEnumerator IEActiveChecker () {
        while (true) {
			if(!GifPlayer.Loaded)
				yield return null;
			if((bool)GetProperty("Active").value)
			{
				if (GifPlayer.State != RBPlayingGifState.Playing) {
					GifPlayer.Play ();
				}
			}else
			{
				if (GifPlayer.State == RBPlayingGifState.Playing) {
					GifPlayer.Pause();
				}
			}
            yield return null;
        }
    }
	

    /// <summary>
    /// Overload used with a saved definition: skipped during a saved-state load; otherwise reloads
    /// the stored GifUUID without scaling in but with a new collider.
    /// </summary>
    public override void ObjectAddedToScene(Dictionary<string, object> object_def) {
        if (KSavedStateManager.GetInstance().IsLoading)
            return;

        SetSprite((string)GetProperty("GifUUID").value, false, true);
    }

    /// <summary>
    /// Overload for a freshly placed asset: ignored during loads or with a null id. Otherwise it
    /// loads the asset with scale-in and a collider rebuild, then sets Depth Index one above the
    /// highest sort order, e.g. 7 when the highest is 6.
    /// </summary>
    public override void ObjectAddedToScene(string asset_uuid, string name) {
        if (KSavedStateManager.GetInstance().IsLoading)
            return;

        if (asset_uuid == null)
            return;

        SetSprite(asset_uuid, true, true);
		SetProperty("Depth Index", (KBaseEnviromentManager.GetInstance().CurrentHighestSortOrderIndex() + 1).ToString());
    }

    /// <summary>
    /// Writes the id first so the property, the loader and lastUUID agree; both flags are passed
    /// through to the assets manager's GetGif.
    /// </summary>
    protected virtual void SetSprite(string asset_uuid, bool scaleIn, bool recreateCollider) {
        SetProperty("GifUUID", asset_uuid);
        GalnoVo.AssetsManager.I.GetGif(this, asset_uuid, scaleIn, recreateCollider);
        lastUUID = (string)GetProperty("GifUUID").value;
    }

    /// <summary>
    /// Snaps the object to 0.8 scale and eases it back to 1 over half a second, then enables the
    /// root collider. Because time counts down, the lerp factor Sample(time/maxtime) starts at 1
    /// (scale 0.8) and ends at 0 (scale 1).
    /// </summary>
    public IEnumerator ScaleIn () {
        float time = 0.5f;
        float maxtime = time;
		gameObject.transform.localScale = new Vector3(.8f,.8f,.8f);
        Vector3 startScale = gameObject.transform.localScale;

        while (time > 0) {
            time -= Time.deltaTime;

            transform.localScale = Vector3.Lerp(Vector3.one, startScale, Sample(time / maxtime));
            yield return null;
        }

        CallRefreshManipulator();
    }

    /// <summary>
    /// Clamps the factor to 0..1 and maps f to (1 - sin(pi/2 * (1 - f)))^2, so 1 stays 1 and 0
    /// stays 0 while the middle drops fast: f = 0.5 gives about 0.086, a scale of about 0.983 in
    /// ScaleIn.
    /// </summary>
    float Sample (float factor) {
        float result = Mathf.Clamp01(factor);
        result = 1 - Mathf.Sin((Mathf.PI / 2.0f) * (1 - result));
        result = result * result;
        return result;
    }

    /// <summary>
    /// Shows the bundled placeholder sprite in place of the GIF, records the current id, destroys
    /// the spinner if one is given, and refits the collider to the placeholder.
    /// </summary>
    public void SetupPlaceholder(GameObject spinner = null) {
        sprite.sprite = Resources.Load<Sprite>("Placeholder/Placeholder");
        lastUUID = (string)GetProperty("GifUUID").value;
        HideSpinner(spinner);
        UpdateCollider();
    }

    public void HideSpinner(GameObject spinner) {
        if (spinner != null) {
            GameObject.Destroy(spinner.gameObject);
        }
    }

    /// <summary>
    /// Reloads the current asset without scaling in; initialLoad decides whether the collider is
    /// rebuilt.
    /// </summary>
    public void RefreshTextureAtlas(bool initialLoad) {
        SetSprite((string)(GetProperty("GifUUID")).value, false, initialLoad);
    }

    public void SetSpriteForObject(string asset_uuid) {
        gifChangeCompleteDelegate = SpriteChangeComplete;
        SetSprite(asset_uuid, false, true);
    }

    protected void SpriteChangeComplete() {
        gifChangeCompleteDelegate = null;
    }

    /// <summary>
    /// Re-enables the root Collider2D, if there is one, at the end of ScaleIn.
    /// </summary>
    private void CallRefreshManipulator () {
        if (gameObject.GetComponent<Collider2D>()) {
            gameObject.GetComponent<Collider2D>().enabled = true;
        }
    }

    public override void PropertyUpdated (string propertyName) {

        // Nothing is applied while the GameObject is inactive in the hierarchy.
        if (!gameObject.activeInHierarchy) return;

        switch (propertyName) {
            case "Color":
            case "Opacity":
			// Color and Opacity combine: a null Color becomes white, and the alpha is Opacity/100,
			// e.g. 40 gives 0.4.
			if(GetProperty("Color").value == null)
				SetProperty("Color", Color.white);
			float opacity = (float)(GetProperty("Opacity").value);
			Color c = (Color)GetProperty("Color").value;
			c.a = opacity/100;
			sprite.color = c;
                break;
            case "Depth Index":
			int i;
			// Parsed depth is clamped to 0..100, and objects on the Background layer are moved
			// 1000 lower, so 150 on Background becomes 100 - 1000 = -900, below every
			// non-background object.
			if(Int32.TryParse(GetProperty("Depth Index").value.ToString(),out i))
			{
				i = i > 100 ? 100 : i;
				i = i < 0 ? 0 : i;

				KBaseBehavior kbase = GetComponent<KBaseBehavior>();
				string layerName = (string)kbase.GetProperty("Layer").value;
				if(layerName.Equals("Background"))
				{
					i -= 1000;
				}
				if(sprite != null) sprite.sortingOrder = i;
			}
                break;
            case "GifUUID":
			// An empty or null id is ignored; otherwise the asset loads without scale-in or a
			// collider rebuild.
			string s = (string)GetProperty("GifUUID").value;
			if(string.IsNullOrEmpty(s))
				break;
                SetSprite(s, false, false);
            break;

            case "Flipped Horizontally": //Horizontal scale pivot
                // Only x changes, so a vertical flip already set on y is kept; the collider is
                // rebuilt because its path depends on this scale.
                Vector2 horizontalFlip = (Vector2)spriteGameObject.transform.localScale;
                if ((bool)GetProperty("Flipped Horizontally").value)
                    horizontalFlip.x = -1;
                else
                    horizontalFlip.x = 1;
                spriteGameObject.transform.localScale = horizontalFlip;
                UpdateCollider();
                break;
            case "Flipped Vertically": //Vertical scale pivot
                Vector2 verticalFlip = (Vector2)spriteGameObject.transform.localScale;
                if ((bool)GetProperty("Flipped Vertically").value)
                    verticalFlip.y = -1;
                else
                    verticalFlip.y = 1;
                spriteGameObject.transform.localScale = verticalFlip;
                UpdateCollider();
                break;
            case "Image Orientation":
                float imageOrientation = (float)GetProperty("Image Orientation").value;
                Vector3 orientation = rotationGameObject.transform.localEulerAngles;
                orientation.z = imageOrientation;
                rotationGameObject.transform.localEulerAngles = orientation;
                UpdateCollider();
                break;
            case "Collider":
                UpdateCollider();
                break;
			case "MultiplierAnimationSpeed":
				// Speed and Loop go straight to the player on the Rotation object.
				rotationGameObject.GetComponent<RBGifPlayer>().TimeScale = (float)GetProperty("MultiplierAnimationSpeed").value;
				break;
			case "Loop":
				 rotationGameObject.GetComponent<RBGifPlayer>().Loop = (bool)GetProperty("Loop").value;
				break;
		}
	}
	/// <summary>
	/// Replaces the root Collider2D with one of the chosen shape fitted to the current sprite,
	/// keeping the old collider's enabled, trigger and shared material settings. Returns at once
	/// when no sprite is set yet.
	/// </summary>
	protected void UpdateCollider()
	{
		
		if(sprite.sprite == null)
		{
			return;
		}
		// Settings are read before any collider is destroyed, and the old collider is destroyed
		// only after the new one exists.
		Collider2D oldCollider = GetComponent<Collider2D>();
        bool enabled = oldCollider.enabled;
        bool isTrigger = oldCollider.isTrigger;
        PhysicsMaterial2D material = oldCollider.sharedMaterial;
		string newCollider = (string)GetProperty("Collider").value;
		
		Collider2D t = null;
		if(newCollider.Equals("Box"))
		{
			// Box takes the sprite's bounds size, so a sprite 2 by 1 units gives a 2 by 1 box.
			BoxCollider2D c = gameObject.AddComponent<BoxCollider2D>();
			float x = sprite.sprite.bounds.size.x;
			float y = sprite.sprite.bounds.size.y;
			c.size = new Vector2(x,y);
			t = c;
		}else if (newCollider.Equals("Circle")) {
			DestroyImmediate(gameObject.GetComponent<Collider2D>());
			// Circle radius is half the bounds width, so a sprite 2 units wide gives radius 1.
			CircleCollider2D c = gameObject.AddComponent<CircleCollider2D>();
			c.radius = 0.5f * sprite.sprite.bounds.size.x;
			t = c;
		}else
		{
			// A temporary PolygonCollider2D added beside the SpriteRenderer takes its outline from
			// the sprite. Its paths are copied to the root, with each point rotated by the
			// Rotation z angle and then multiplied by the Sprite flip scale, so flips and
			// orientation show in the root collider.
			PolygonCollider2D p = rotationGameObject.AddComponent<PolygonCollider2D>();
			PolygonCollider2D c = gameObject.AddComponent<PolygonCollider2D>();
			// More than 10 paths collapse to the first path alone.
			c.pathCount = p.pathCount > 10 ? 1 : p.pathCount;
			for (var i = 0; i < c.pathCount; i++){
				Vector2[] newPoints = p.GetPath(i);
				Vector2 scale = new Vector2(spriteGameObject.transform.localScale.x,
				                            spriteGameObject.transform.localScale.y);
				float rotation = rotationGameObject.transform.localEulerAngles.z;
				for(int j = 0; j < newPoints.Length; j++)
				{
					Vector3 v = newPoints[j];
					v = Quaternion.AngleAxis(rotation, Vector3.forward) * v;
					v = new Vector2(v.x*scale.x,v.y*scale.y);
					newPoints[j] = v;
				}
				c.SetPath (i, newPoints);
			}
            // The temporary collider is removed so that only the root holds one.
            DestroyImmediate(p);
			t = c;
		}
		DestroyImmediate(oldCollider);
		
        t.isTrigger = isTrigger;
        t.sharedMaterial = material;
        t.enabled = enabled;
	}
    /// <summary>
    /// Lists the GIF as the only asset, or nothing when GifUUID is null.
    /// </summary>
    public override HashSet<KAsset> AssetList () {
        string uuid = (string)GetProperty("GifUUID").value;
        HashSet<KAsset> assets = new HashSet<KAsset>();
        if (uuid != null) {

            assets.Add(new KAsset(uuid, KAsset.AssetType.Gif));
        }
        return assets;
    }
	public void SetActive(bool b)
	{
		SetProperty("Active",b);
	}
	public void SetLoop(bool b)
	{
		SetProperty("Loop",b);
	}
	public void SetFrame(float f)
	{
		rotationGameObject.GetComponent<RBGifPlayer>().SetFrame(f);
	}
	public void ChangeMultiplierAnimationSpeed(float f)
	{
		// Adds the step and clamps to 0..2, e.g. 1.8 + 0.5 gives 2.
		SetProperty("MultiplierAnimationSpeed",Mathf.Clamp((float)GetProperty("MultiplierAnimationSpeed").value + f,0,2));
	}
	public void SetMultiplierAnimationSpeed(float f)
	{
		SetProperty("MultiplierAnimationSpeed",Mathf.Clamp(f,0,2));
	}
    public void SetOpacity(float a)
	{
         SetProperty("Opacity", a);
	}
    public void ChangeOpacity(float a)
	{
        // Adds the step and clamps to the Opacity slider's own bounds, e.g. 95 + 10 gives 100 and
        // 5 - 10 gives 0.
        SetProperty("Opacity", Mathf.Clamp(((float)GetProperty("Opacity").value + a), (float)GetProperty("Opacity").GetOptionalParameter("lowerBound"),(float)GetProperty("Opacity").GetOptionalParameter("upperBound")));
	}
    public void SetColor(Color c)
    {
        SetProperty("Color", c);
    }
	
	public void SetDepthIndex(string s)
	{
		SetProperty("Depth Index", s);
	}
	
	//Horizontal scale pivot
	public void SetFlippedHorizontally(bool b)
	{
        SetProperty("Flipped Horizontally", b);
	}
	//Vertical scale pivot
	public void SetFlippedVertically(bool b)
	{
        SetProperty("Flipped Vertically", b);
	}

	/// <summary>
	/// True when the playing state matches b: b true asks whether the player is playing, b false
	/// whether it is not.
	/// </summary>
	public bool IsPlaying(bool b)
	{
		if(b)
			return GifPlayer.State == RBPlayingGifState.Playing;
		else
			return GifPlayer.State != RBPlayingGifState.Playing;
	}
}

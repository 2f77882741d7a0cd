/*
 * Keeps the scene's list of KObjects and drives switching between editing and running. Awake finds
 * the tagged root, UI root and background objects, creates the input and system objects, picks up
 * the main camera's KObject and subscribes to window resizes. Run saves each object's state and
 * switches it to runtime, shows the cover images and gives the canvas a fixed reference
 * resolution. Stop undoes this: it destroys copies made at runtime and their groups, restores the
 * saved states and puts back the canvas settings. It also maintains named classes of scene
 * objects, kept in step with KEventManager's group phrases, and a depth order stored in each
 * behavior's "Depth Index" property. It also fits the background sprite to the camera, and its
 * input queries forward to the input behavior.
 */
using System.Text.RegularExpressions;
using WyrmTale;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using System.Reflection;
using GalnoVo;
using HGL;

public class KBaseEnviromentManager : MonoBehaviour
{
	//root object
	[HideInInspector] public GameObject inputGameObject;
	/// <summary>
	/// Created in Awake as a child named "System" and carrying the KSystemBehavior; its KObject is
	/// the first entry put into gameObjects.
	/// </summary>
	[HideInInspector] public GameObject systemGameObject;
	/// <summary>
	/// Found by the "Root" tag in Awake; every object built by AddObjectToWorldWithUUIDAndPos,
	/// AddObjectToWorldFromJSON and DuplicateObject is parented to it.
	/// </summary>
	[HideInInspector] public GameObject rootObject;
	/// <summary>
	/// Found by the "UIRoot" tag; OrthographicSizeChanged takes the UI camera from this object or
	/// its parents.
	/// </summary>
	[HideInInspector] public GameObject	UIObjects;
	
	/// <summary>
	/// While running, DuplicateObject returns null once ActiveClonedObjects exceeds this; with 100,
	/// a copy is still made when exactly 100 exist, and refused at 101.
	/// </summary>
	[HideInInspector] public int		maxClones = 100;
	/// <summary>
	/// Refreshed from systemBehavior.InitialOrthSize in Awake and on every OrthographicSizeChanged,
	/// where it is the divisor that turns the camera's viewport size into a background scale
	/// factor.
	/// </summary>
	[HideInInspector] public float initialCameraOrthoSize;
	
	// need easy access to local components
	//root object
	[HideInInspector]
	public KCameraBehavior cameraBehavior;
	[HideInInspector]
	public KInputBehavior inputBehavior;
	[HideInInspector]
	public KSystemBehavior systemBehavior;
	[HideInInspector]
	public SpriteRenderer bgSpriteRenderer;
    [HideInInspector]
    public KGroupManager groupManager;

    /// <summary>
    /// Only assigned when IsEditor returns true, as the first child of the background;
    /// SetBackgroundImage skips the edge sprite when this is null.
    /// </summary>
    private SpriteRenderer bgEdgeSpriteRenderer;
    private Camera sceneCamera;
	/// <summary>
	/// Asset uuid of the current background; SetBackgroundImage compares it, together with
	/// legacyMode, against the incoming image to decide whether the old sprite must be dropped.
	/// </summary>
	private string bgUUID;
	private bool legacyMode;
	/// <summary>
	/// Reset to one by SetBackgroundImage; OrthographicSizeChanged multiplies the background scale
	/// by it and divides each child's original scale by it.
	/// </summary>
	private Vector3 bgScale = Vector3.one;
	
	// Canvas resize
	private CanvasScaler canvasScaler;
	/// <summary>
	/// Canvas scaler settings captured in Awake and again at each Run, just before
	/// ResizeCanvas(false) overwrites them, so Stop can put them back.
	/// </summary>
	private Vector2 origReferenceResolution;
	private float origMatch = 1;

	/// <summary>
	/// Found by name in Awake; ShowCover does nothing at all if any of the four is missing.
	/// </summary>
	private GameObject coverLeft;
	private GameObject coverRight;
	private GameObject coverTop;
	private GameObject coverBottom;
	/// <summary>
	/// Anchored x positions for the left and right covers, chosen by ShowCover from the orientation
	/// and whether the system uses the legacy resolution.
	/// </summary>
	private readonly Vector2 LEFT_LAND_LEGACY = new Vector2(-1024, 0);
	private readonly Vector2 RIGHT_LAND_LEGACY = new Vector2(1024, 0);
	private readonly Vector2 LEFT_PORT_LEGACY = new Vector2(-576, 0);
	private readonly Vector2 RIGHT_PORT_LEGACY = new Vector2(576, 0);

	private readonly Vector2 LEFT_LAND_WIDE = new Vector2(-1370, 0);
	private readonly Vector2 RIGHT_LAND_WIDE = new Vector2(1370, 0);
	private readonly Vector2 LEFT_PORT_WIDE = new Vector2(-432, 0);
	private readonly Vector2 RIGHT_PORT_WIDE = new Vector2(432, 0);

	/// <summary>
	/// Reference resolution given to the canvas scaler while running.
	/// </summary>
	private readonly Vector2 DEFAULT_RESOLUTION = new Vector2(2048, 1536);

	/// <summary>
	/// Set while the creation and duplication methods build an object; read through
	/// AddingNewObject.
	/// </summary>
	protected bool addingNewObject = false;
	/// <summary>
	/// Master list of managed objects; Awake adds the system and camera objects, but not the input
	/// object, which is why Run and Stop switch inputBehavior separately.
	/// </summary>
	protected List<KObject> gameObjects = null;
	/// <summary>
	/// Original local scales of the background's children, recorded on the first
	/// OrthographicSizeChanged so later rescales divide those values and not already-divided ones.
	/// </summary>
	private List<Vector3> childOrigSizes = new List<Vector3>();
	/// <summary>
	/// Maps a class (group) name to its member scene objects.
	/// </summary>
	private Dictionary<string,List<KSceneObject>> objectClasses;
	private bool isRunning = false;
	private static KBaseEnviromentManager instance;

	private static Action<bool> pc;
	/// <summary>
	/// Starts with an empty handler so Invoke never meets a null delegate; raised with true at the
	/// end of Run and false at the end of Stop.
	/// </summary>
	public event Action<bool> OnToggleRunningState = (a) => { };

	public float OriginalMatch
	{
		get { return origMatch; }
	}

	public Vector2 OriginalReferenceResolution
	{
		get { return origReferenceResolution; }
	}

	public float OrthMult { get { return systemBehavior.OrthMult; } }
	public bool AddingNewObject { get { return this.addingNewObject; } }

	public List<KObject> GameObjects
	{
		get { return this.gameObjects; }
	}

	/// <summary>
	/// Builds a new list on every access and matches the exact type, so objects of a type derived
	/// from KSceneObject are left out.
	/// </summary>
	public List<KSceneObject> SceneObjects
	{
		get
		{
			List<KSceneObject> sceneObjects = new List<KSceneObject>();

			foreach(KObject obj in gameObjects)
			{
				if(obj.GetType() == typeof(KSceneObject)) sceneObjects.Add((KSceneObject)obj);
			}

			return sceneObjects;
		}
	}

	/// <summary>
	/// Returns the KGlobalBehavior components of the first object in gameObjects that has any; the
	/// break means later objects are never looked at, and the list is empty if none has one.
	/// </summary>
	public List<KGlobalBehavior> GlobalParams
	{
		get
		{
			List<KGlobalBehavior> ret = new List<KGlobalBehavior>();

			foreach (KObject o in gameObjects)
			{
				if (o.GetComponent<KGlobalBehavior> () != null) {
					ret.AddRange (o.GetComponents<KGlobalBehavior> ());
					break;
				}
			}
		
			return ret;
		}
	}

	public Dictionary<string, List<KSceneObject>> ObjectClasses
	{
		get { return this.objectClasses; }
	}

	/// <summary>
	/// Returns false when the name already exists, which is how RenameClass refuses a target name
	/// that is taken.
	/// </summary>
	public bool AddObjectClass(string groupName)
	{
		if (!objectClasses.ContainsKey (groupName)) {
			objectClasses.Add (groupName, new List<KSceneObject> ());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears the "Group" property on every member's "Base" behavior, which must be a
	/// KBaseBehavior, then drops the name and deletes the group's event phrases; returns false for
	/// an unknown name.
	/// </summary>
	public bool RemoveObjectClass(string groupName)
	{
		if (objectClasses.ContainsKey (groupName)) {
			List<KSceneObject> classList = GetObjectClass(groupName);
			for (int i = classList.Count - 1; i >= 0; --i) {
                KSceneObject member = classList[i];
                KBaseBehavior baseBehavior = (KBaseBehavior)member.GetBehaviorByName("Base");
                baseBehavior.SetProperty("Group", null);
			}

			objectClasses.Remove(groupName);
			KEventManager.GetInstance().DeleteGroupEventPhrases(groupName);

			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null for a null or unknown name rather than an empty list.
	/// </summary>
	public List<KSceneObject> GetObjectClass(string groupName)
	{
		if (groupName == null) {
			return null;
		}
		if (objectClasses.ContainsKey (groupName)) {
			return objectClasses[groupName];
		}
		return null;
	}

	/// <summary>
	/// Counts members; a null or unknown name gives 0.
	/// </summary>
	public int ObjectClassLength(string groupName)
	{
		if (groupName == null) {
			return 0;
		}
		if (objectClasses.ContainsKey (groupName)) {
			return objectClasses[groupName].Count;
		}
		return 0;
	}

	/// <summary>
	/// Creates the class on first use and never adds the same object twice; a null name is ignored.
	/// </summary>
	public void AddToObjectClass(string groupName, KSceneObject sceneObject)
	{
		if (groupName == null) {
			return;
		}
		if (!objectClasses.ContainsKey (groupName)) {
			objectClasses.Add (groupName, new List<KSceneObject> ());
		}
		List<KSceneObject> classList = objectClasses [groupName];
		if (classList.Contains (sceneObject) == false) {
			classList.Add (sceneObject);
		}
	}

	/// <summary>
	/// Removing the last member leaves an empty list under the name, but the group's event phrases
	/// are deleted at that point.
	/// </summary>
	public void RemoveFromObjectClass(string groupName, KSceneObject sceneObject)
	{
		if (groupName == null) {
			return;
		}
		if (!objectClasses.ContainsKey (groupName)) {
			return;
		}
		List<KSceneObject> classList = objectClasses [groupName];
		if (classList.Contains (sceneObject)) {
			classList.Remove (sceneObject);
		}

		if (classList.Count == 0) {
			KEventManager.GetInstance ().DeleteGroupEventPhrases (groupName);		// if a group is empty, the group cannot have any associated event associated with it anymore

		}
	}

	/// <summary>
	/// The new name must not exist yet and the old one must, since GetObjectClass returns null for
	/// an unknown name. Phrases are renamed first, so RemoveObjectClass(oldName) deletes none of
	/// them. Members then get the new "Group" value before the old class is removed.
	/// </summary>
	public bool RenameClass(string oldName, string newName)
	{
		if (AddObjectClass (newName)) {
			KEventManager.GetInstance ().RenameGroupEventPhrases (oldName, newName);
			List<KSceneObject> classList = GetObjectClass(oldName);
			for (int i = classList.Count - 1; i >= 0; --i) {
	            KSceneObject member = classList[i];
	            KBaseBehavior baseBehavior = (KBaseBehavior)member.GetBehaviorByName("Base");
	            baseBehavior.SetProperty("Group", newName);
			}
			RemoveObjectClass (oldName);

			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Screen-space rectangle of the background measured from the top-left, with x fixed at 0. y
	/// turns the top edge from bottom-up screen coordinates into top-down: on a 1080-pixel screen,
	/// a top edge at 1000 gives y = 80. The width is clamped to Screen.width when the background's
	/// right edge reaches past the screen.
	/// </summary>
	public Rect ViewportRect()
	{
		Bounds spriteBounds = bgSpriteRenderer.bounds;
		Vector3 extendHeight = Camera.main.WorldToScreenPoint(
			new Vector3(spriteBounds.min.x, spriteBounds.max.y, 0));
		Vector3 extendWidth = Camera.main.WorldToScreenPoint(
			new Vector3(spriteBounds.max.x, spriteBounds.min.y, 0));
		if (Screen.width > extendWidth.x){
		return new Rect(
			0,
			Screen.height - extendHeight.y, 
			extendWidth.x - extendHeight.x, 
			extendHeight.y - extendWidth.y);
		}else{
					return new Rect(
			0,
			Screen.height - extendHeight.y, 
			Screen.width, 
			extendHeight.y - extendWidth.y);
		}
	}

	public bool IsRunning
	{
		get { return this.isRunning; }
	}
	
	/// <summary>
	/// Caches the first instance found; the check uses Unity's object truth test, so a destroyed
	/// instance triggers a fresh search, and the result is null when none exists.
	/// </summary>
	public static KBaseEnviromentManager GetInstance()
	{
		if(!instance)
		{
			instance = (KBaseEnviromentManager)FindObjectOfType(typeof(KBaseEnviromentManager));
		}
		return instance;
	}
	
	#region overrides 
	/// <summary>
	/// Needs objects tagged "Root", "UIRoot" and "Background", a "Canvas" with a CanvasScaler, and
	/// a main camera carrying a KObject and KCameraBehavior. The steps are ordered: systemBehavior
	/// must exist before InitialOrthSize is read, and cameraBehavior before InitialState runs.
	/// </summary>
	void Awake()
	{
		this.gameObjects = new List<KObject>();
		this.groupManager = new KGroupManager ();

        rootObject = GameObject.FindGameObjectWithTag("Root");
        UIObjects = GameObject.FindGameObjectWithTag("UIRoot");
        // Moves the UI root one unit further along z in its local space.
        UIObjects.transform.localPosition += new Vector3(0, 0 , 1); 
 		bgSpriteRenderer = GameObject.FindGameObjectWithTag("Background").GetComponent<SpriteRenderer>();

        if (IsEditor())
		{
			bgEdgeSpriteRenderer = bgSpriteRenderer.transform.GetChild(0).GetComponent<SpriteRenderer>();
			bgEdgeSpriteRenderer.transform.localPosition = Vector3.zero;
			// Scales the edge sprite 0.6% larger than the background so that it reaches just past
			// the background's border.
			bgEdgeSpriteRenderer.transform.localScale = new Vector3(1.006F, 1.006F, 1F);
		}
		
		// create and attach input manager
		inputGameObject = new GameObject();
		inputGameObject.transform.parent = this.transform;
		inputGameObject.name = "Input";
		KObject object_component;
		object_component = inputGameObject.AddComponent<KObject>();
		// Awake creates the input object, but never adds it to gameObjects.
		this.inputBehavior = (KInputBehavior)object_component.AddBehavior("KInputBehavior", string.Empty);
		
		// attach the system
		systemGameObject = new GameObject();
		systemGameObject.transform.parent   = this.transform;
		systemGameObject.name               = "System";
		object_component                  = systemGameObject.AddComponent<KObject>();
		this.systemBehavior                 = (KSystemBehavior)object_component.AddBehavior("KSystemBehavior", string.Empty);

	    sceneCamera = Camera.main;
		object_component = sceneCamera.gameObject.GetComponent<KObject>();
		object_component.name = "Camera";

		cameraBehavior = object_component.GetComponent<KCameraBehavior>();
		// Read only after the system behavior above has been created.
		initialCameraOrthoSize = systemBehavior.InitialOrthSize;
		
		gameObjects.Add(this.systemGameObject.GetComponent<KObject>());
		gameObjects.Add(object_component);

		coverLeft = GameObject.Find ("LeftCover");
		coverRight = GameObject.Find ("RightCover");
		coverTop = GameObject.Find ("TopCover");
		coverBottom = GameObject.Find ("BottomCover");

		canvasScaler = GameObject.Find ("Canvas").GetComponent<CanvasScaler>();
		origReferenceResolution = this.canvasScaler.referenceResolution;

		InitialState();
		// Paired with the removal in OnDestroy.
		WindowResizeListener.I.onWindowResized += OnWindowsResized;

	}

	void OnDestroy()
	{
		WindowResizeListener.I.onWindowResized -= OnWindowsResized;
	}

	/*
	NOTE:
	unless we want to destroy everything in the scene and iterate through the game data structure and regenerate the objects each playmode
	we will have to clear all objects on the next run after run (we will just regenerate them from the data structure on "Run")
	 */
	#endregion

	protected  void InitialState()
	{
		this.systemBehavior.InitialState();
		this.cameraBehavior.InitialState();
		this.isRunning = false;
	}

	/// <summary>
	/// Lets the camera recompute its size; the covers are laid out again only while running, since
	/// ShowCover(true) also makes them visible.
	/// </summary>
	protected void OnWindowsResized(float size)
	{
		cameraBehavior.PropertyUpdated("orthographicSize");
		if (isRunning) {
			ShowCover (true);
		}
	}


	public void ToggleRunning()
	{
		if (this.IsRunning == false) 
		{
			this.Run();
		}
		else 
		{
			this.Stop();
		}
	}

	/// <summary>
	/// HackEventsOrder runs only on a real transition into running and is undone by
	/// HackRestoreOrder in Stop. Each object's state is saved before SetRuntime(true) so that
	/// Stop's ResetObjectState can return it to its pre-run values.
	/// </summary>
	public virtual void Run()
	{

		if (!isRunning) {
			KEventManager.GetInstance().HackEventsOrder ();
		}
		ShowCover (true);


		this.isRunning = true;

		// create all the colliders needed for all the groups
		groupManager.CreateCollidersForAllGroups ();

		// iterate through all the game objects
		for(int i = 0; i < this.gameObjects.Count; ++i)
		{
			KObject go = this.gameObjects[i];
			// save the object's state (for iORes)
			go.SaveObjectState();

            // iterate through all the behaviors and call a method "SetRuntime". The behavior implements the appropriate actions
            go.SetRuntime(true);
        }
		// The input object is not in gameObjects, so it is switched here explicitly.
		inputBehavior.SetRuntime(true);
        
		this.OnToggleRunningState.Invoke(this.IsRunning);

		// Captured before ResizeCanvas(false) overwrites the scaler with the running values.
		origMatch = canvasScaler.matchWidthOrHeight;
		origReferenceResolution = this.canvasScaler.referenceResolution;
		ResizeCanvas (false);
	}

	/// <summary>
	/// Subclasses override this and IsMaker; here both report false, so Awake attaches no edge
	/// sprite and SetBackgroundOrientation changes the screen only when run is true.
	/// </summary>
	public virtual bool IsEditor()
	{
		return false;
	}
	
	public virtual bool IsMaker()
	{
		return false;
	}

	/// <summary>
	/// Walks gameObjects backwards because RemoveObject takes entries out of it. Runtime-created
	/// group owners are collected and destroyed only after the loop. Runtime-created objects that
	/// belong to a group are skipped here. Everything else is reactivated, restored to its saved
	/// state and taken out of runtime.
	/// </summary>
	public void Stop()
	{
		if (isRunning) {
			KEventManager.GetInstance().HackRestoreOrder ();
		}
		ShowCover (false);

		ResizeCanvas (true);

		List<KObjectGroup> groupOwnerList = new List<KObjectGroup>();
		
		// Clear the list of objects created at runtime and reset anything else we may have changed at runtime
		for(int i = this.gameObjects.Count - 1; i >= 0; --i)
		{
			KObject gObject = this.gameObjects[i];

			if (gObject.createdAtRuntime)
			{
				// if they are part of a group, delete the group
				if (groupManager.IsGroupOwner(gObject.gameObject))
				{
					groupOwnerList.Add(groupManager.GroupForOwnerGameObject(gObject.gameObject));
					continue;
				}
				// the object does not have a group and was created at runtime. This means it should be destroyed.
				else
				{
					if (groupManager.IsObjectGrouped(gObject) == false)
					{
						RemoveObject(gObject);
					}

					continue;
				}

			}
			if (gObject != null)
			{
				gObject.gameObject.SetActive(true);
				gObject.ResetObjectState();
				gObject.SetRuntime(false);
			}
		}
		
		// destroy any owners and their groups
		foreach (KObjectGroup group in groupOwnerList)
		{
			groupManager.DestroyGroup(group);
		}
		
		// we don't want colliders for groups in the scene
		groupManager.DisableCollidersForAllGroups();

		this.isRunning = false;
		this.inputBehavior.SetRuntime(false);
        
        this.OnToggleRunningState.Invoke(this.IsRunning);
    }

	public virtual void RefreshManipulator()
	{

	}

	public virtual void SelectedObjectLayerChange(KBaseBehavior baseBehavior, Camera fromCam, Camera toCam)
	{
		
	}
	
	#region App Management
	/// <summary>
	/// Empty or null-returning hooks for subclasses.
	/// </summary>
	public virtual void SwapBackgroundModes(Vector3 pos, bool behaviorRunning){}
	public virtual void SetSelectedObject(KSceneObject obj){}
	public virtual void LoadProject(string url){}
	public virtual void CallLeaderboardSending(float value){}
	
	public virtual void RenameObjects(KBehavior behavior, string behaviorName, KObject obj, bool behaviorRunning){}
	
	public virtual Dictionary<string, object> UserProjects(){return null;}
	public virtual Dictionary<string, object> CommunityProjects(){return null;}

	/// <summary>
	/// Collects every behavior on every managed object that is a KCounterBehavior or a derived
	/// type, in list order.
	/// </summary>
	public KCounterBehavior[] Counters()
	{
		List<KCounterBehavior> counters = new List<KCounterBehavior>();
		
		foreach(KObject o in this.gameObjects)
		{
			foreach(KBehavior b in o.Behaviors)
			{
				if(b is KCounterBehavior)
				{
					counters.Add(b as KCounterBehavior);
				}
			}
		}
		
		return counters.ToArray();
	}
	#endregion

	/// <summary>
	/// Turns all four cover images on or off, but positions them only when showing. An
	/// "Orientation" value other than "Landscape" or "Portrait" leaves them where they were. The
	/// top and bottom covers get their height from HeightOffset.
	/// </summary>
	public void ShowCover(bool show) {
		if (coverLeft == null || coverRight == null || coverTop == null || coverBottom == null)
			return;

		coverLeft.GetComponent<Image> ().enabled = show;
		coverRight.GetComponent<Image> ().enabled = show;
		coverTop.GetComponent<Image> ().enabled = show;
		coverBottom.GetComponent<Image> ().enabled = show;
		
		bool legacyRes = systemBehavior.IsLegacyResolution;
		if (show) {
			if (systemBehavior.GetProperty ("Orientation").value.Equals ("Landscape")) {
				coverLeft.GetComponent<RectTransform> ().anchoredPosition = legacyRes ? LEFT_LAND_LEGACY :	LEFT_LAND_WIDE;
				coverRight.GetComponent<RectTransform> ().anchoredPosition = legacyRes ? RIGHT_LAND_LEGACY :	RIGHT_LAND_WIDE;

				coverTop.GetComponent<Image> ().enabled = show;
				coverBottom.GetComponent<Image> ().enabled = show;
				Vector2 heightOffset = HeightOffset();
				coverTop.GetComponent<RectTransform> ().sizeDelta = heightOffset;
				coverBottom.GetComponent<RectTransform> ().sizeDelta = heightOffset;
			} else if (systemBehavior.GetProperty ("Orientation").value.Equals ("Portrait")) {
				coverTop.GetComponent<Image> ().enabled = show;
				coverBottom.GetComponent<Image> ().enabled = show;

				coverLeft.GetComponent<RectTransform> ().anchoredPosition = legacyRes ? LEFT_PORT_LEGACY :	LEFT_PORT_WIDE;
				coverRight.GetComponent<RectTransform> ().anchoredPosition = legacyRes ? RIGHT_PORT_LEGACY :	RIGHT_PORT_WIDE;

				Vector2 heightOffset = HeightOffset();
				coverTop.GetComponent<RectTransform> ().sizeDelta = heightOffset;
				coverBottom.GetComponent<RectTransform> ().sizeDelta = heightOffset;
			}
		}
	}

	/// <summary>
	/// Only legacy portrait and wide landscape get a non-zero height. Legacy portrait takes the
	/// first threshold the aspect fits under: an aspect of 0.56 gives 181, and above 0.67 gives
	/// zero. Wide landscape runs separate ifs, so the last one met wins: 0.78 gives 190, 0.85 gives
	/// 210, and below 0.625 gives zero.
	/// </summary>
	public Vector2 HeightOffset()
	{
		Vector2 res = Vector2.zero;
		
		if (systemBehavior.IsLegacyResolution && systemBehavior.Orientation.Equals ("Portrait")) {
			float aspect = cameraBehavior.Aspect ();
			
			if (aspect <= 0.5f)
			{
				res = new Vector2 (0, 296);
			}
			else if (aspect <= 0.6f)
			{
				res = new Vector2 (0, 181);
			}
			else if (aspect <= 0.64f)
			{
				res = new Vector2 (0, 118);
			}
			else if (aspect <= 0.67f)
			{
				res = new Vector2 (0, 74);
			}
		}
		else if (!systemBehavior.IsLegacyResolution && systemBehavior.Orientation.Equals ("Landscape"))
		{
			float aspect = cameraBehavior.Aspect ();
			
			if (aspect >= 0.625)
			{
				res = new Vector2 (0, 80);
			}
			if (aspect >= 0.75f)
			{
				res = new Vector2 (0, 190);
			}
			if (aspect >= 0.8f)
			{
				res = new Vector2 (0, 210);
			}
		}
		
		return res;
	}
	
	/// <summary>
	/// Restoring reads the saved values through KEnvironmentManager.GetInstance(). Otherwise the
	/// scaler matches height (1) in portrait and width (0) in any other orientation, against the
	/// fixed 2048x1536 reference.
	/// </summary>
	public void ResizeCanvas(bool toOriginal) {
		if (toOriginal) {
			this.canvasScaler.matchWidthOrHeight = KEnvironmentManager.GetInstance().OriginalMatch;
			this.canvasScaler.referenceResolution = KEnvironmentManager.GetInstance().OriginalReferenceResolution;
		} else {
			this.canvasScaler.matchWidthOrHeight = systemBehavior.Orientation.Equals ("Portrait") ? 1 : 0;
			this.canvasScaler.referenceResolution = DEFAULT_RESOLUTION;
		}
	}
	
	#region Editor
	/// <summary>
	/// A null texture makes SetBackgroundImage load the blank default for the current resolution
	/// mode.
	/// </summary>
	public void InitializeBackground()
	{
		SetBackgroundImage(null);
	}
	
	/// <summary>
	/// Has no effect while the background has no sprite.
	/// </summary>
	public void SetBackgroundColor(Color replaceColor)
	{
		if(bgSpriteRenderer.sprite != null)
		{
			bgSpriteRenderer.color = replaceColor;
		}
	}
	
	/// <summary>
	/// Black is reported whenever there is no sprite, whatever color the renderer holds.
	/// </summary>
	public Color CurrentBackgroundColor()
	{
		Color ret = Color.black;
		
		if(bgSpriteRenderer.sprite != null)
		{
			ret = bgSpriteRenderer.color;
		}
		
		return ret;
	}

	/// <summary>
	/// The background counts as new when the asset uuid changes or the resolution mode differs from
	/// the last one applied. A new background frees the old sprite and unloads unused assets. An
	/// existing sprite with the same uuid and mode is kept and the method returns early.
	/// </summary>
	public virtual void SetBackgroundImage(Texture2D replaceImage, string asset_uuid = null)
	{
		
		bool legacyRes = systemBehavior.IsLegacyResolution;
		
		// COMPARE DIFFERENT RESOLUTIONS BACKGROUNDS
		bool new_bg = IsNewBackground(bgUUID, asset_uuid) || legacyRes != legacyMode;
		
		string image_path 	= legacyRes ? "Textures/blank_bg_legacy" : "Textures/blank_bg";
		
		if (bgSpriteRenderer.sprite != null && new_bg){
			bgSpriteRenderer.sprite = null;
			Resources.UnloadUnusedAssets();
		}else if(bgSpriteRenderer.sprite != null && legacyMode == legacyRes){
			return;
		}
		if (bgEdgeSpriteRenderer != null) {
			string edgePath = legacyRes ? "Textures/bg_edge_legacy" : "Textures/bg_edge";
			bgEdgeSpriteRenderer.sprite = Resources.Load<Sprite> (edgePath);
		}
		
		// use default if we don't provide one
		if (replaceImage == null) {
			replaceImage = Resources.Load (image_path) as Texture2D;
			new_bg = false;
		}
		
		// If Texture is not full screen resolution
		if (legacyRes) {
			if (replaceImage.width != 1024 || replaceImage.height != 768) {
				replaceImage = TextureUtils.ScaleToFitTexture (replaceImage, 1024, 768);
			}
		} else {
			if (replaceImage.width != 1920 && replaceImage.height != 1080) {
				replaceImage = TextureUtils.ScaleToFitTexture (replaceImage, 1920, 1080);
			}
		}
		
		// New background sprite by the selected image
		int width = replaceImage.width;
		int height = replaceImage.height;
		bgScale = Vector3.one;
		
		Rect rect = new Rect(0, 0, width, height);
		Vector2 pivot = new Vector2(.5f, .5f);
		// At 300 pixels per unit, a 1920-pixel-wide texture is 6.4 units wide before
		// OrthographicSizeChanged applies its scale.
		Sprite bg_sprite = Sprite.Create(replaceImage, rect, pivot,300f);
		
		// Replace background sprite
		bgSpriteRenderer.sprite = bg_sprite;
		// Stored only after the sprite is replaced, so the next call compares against what is
		// actually shown.
		bgUUID = asset_uuid;
		legacyMode = legacyRes;
		
		OrthographicSizeChanged();
	}
	
	/// <summary>
	/// A null stored uuid is new only if a uuid is given. A stored uuid is new against any
	/// different value, including null, since Equals(null) is false. For example, null against null
	/// is false, and "a" against null is true.
	/// </summary>
	private bool IsNewBackground(string bgUUID, string asset_uuid)
	{
		return (bgUUID == null && asset_uuid != null) || (bgUUID != null && !bgUUID.Equals (asset_uuid));
	}

	// When we just want to know if orientation has change
	public void SetBackgroundOrientation(string orientation, bool run)
	{
		if (IsEditor())
			Screen.orientation = run && orientation.Equals ("Portrait") ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
		else if (run)
			Screen.orientation = orientation.Equals ("Portrait") ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
		OrthographicSizeChanged();
	}
	
	/// <summary>
	/// With viewport size 10 and initial size 5, mult is 2, so with ScaleMult 1 the background
	/// scale is 0.2 on both axes. With ScaleMult 2 it becomes 0.1 on x and 0.4 on y, and the UI
	/// camera's orthographic size is viewport size times ScaleMult.
	/// </summary>
	public void OrthographicSizeChanged()
	{
		if (sceneCamera == null || cameraBehavior == null) return;
		initialCameraOrthoSize = systemBehavior.InitialOrthSize;
		
		var orthSize = cameraBehavior.ViewportSize();
		var mult = orthSize / initialCameraOrthoSize;
		float barUiSize = systemBehavior.ScaleMult;
		
		if (bgSpriteRenderer != null)
		{
			bgSpriteRenderer.gameObject.transform.localScale =
				new Vector3((mult / 10) * bgScale.x / barUiSize,
				            (mult / 10) * bgScale.y * barUiSize, 1);
			
			int i = 0;
			foreach (Transform child in bgSpriteRenderer.transform)
			{
				// Records a child's scale only while fewer scales are stored than there are
				// children, so the first call captures each child's starting scale.
				if (childOrigSizes.Count < bgSpriteRenderer.transform.childCount)
				{
					childOrigSizes.Add(child.localScale);
				}
				child.localScale = new Vector3(childOrigSizes[i].x / bgScale.x,
				                               childOrigSizes[i].y / bgScale.y, 1);
				i++;
			}
			// Any rotation applied to the background is cleared on every resize.
			bgSpriteRenderer.transform.rotation = Quaternion.identity; // can't be rotated
		}
		
		Camera uiCam = UIObjects.GetComponentInParent<Camera>();
		uiCam.orthographicSize = orthSize * barUiSize;
	}
	#endregion
	
	#region Object Managament
	/// <summary>
	/// An object with a depth index is first set to -1 so it drops out of the index search, and
	/// every higher index then moves down one to close the gap. Removing the object at 1 from
	/// indexes 0–3 moves index 2 to 1 and index 3 to 2. A soft delete removes only the sentences
	/// that mention the object; otherwise its events are deleted.
	/// </summary>
	public void RemoveObject(KObject obj, bool soft = false)
	{
		if (obj == null) return;
		
		int objIndex = GetSortOrderIndexForObject(obj);
		if (objIndex != -1)
		{
			SetSortOrderIndexOnObject(obj, -1);
			int highestIndex = CurrentHighestSortOrderIndex();
			int indexToMoveTo = objIndex;
			objIndex += 1;
			for (var i = objIndex; i <= highestIndex; i++)
			{
				KObject theObject = GetObjectAtSortOrderIndex(i);
				if (theObject != null)
					SetSortOrderIndexOnObject(theObject, indexToMoveTo);
				indexToMoveTo = i;
			}
		}
		
		if (obj.GetType () == typeof(KSceneObject)) {
			KSceneObject sObj = (KSceneObject)obj;
			RemoveFromObjectClass (sObj.Class, sObj);
		}
		
		if (soft) KEventManager.GetInstance().DeleteSentencesWithObject(obj);			// if this is part of a push delete operation, do soft delete
		else KEventManager.GetInstance().DeleteEventWithObject(obj);					// otherwise it is a normal delete operation
		
		groupManager.RemoveFromAnyGroup(obj, false);

		gameObjects.Remove(obj);
		DestroyImmediate(obj.gameObject);
	}
	
	/// Returns a reference to an object in the scene
	/// All objects in the scene have the KObject component attached
	public KObject GetObject(KObject objToFind)
	{
		KObject objInArray = null;
		
		for (int i = 0; i < gameObjects.Count; ++i)
		{
			if (objToFind == gameObjects[i])
			{
				objInArray = gameObjects[i];
				break;
			}
		}
		
		return objInArray;
	}
	
	/// <summary>
	/// Returns the first object whose Name equals the given name, or null.
	/// </summary>
	public KObject GetObject(string name)
	{
		KObject objInArray = null;
		
		for(int i = 0; i < gameObjects.Count; ++i)
		{
			if(name == gameObjects[i].Name)
			{
				objInArray = gameObjects[i];
				break;
			}
		}
		
		return objInArray;
	}
	
	/// Returns the number of active cloned objects int he scene
	///
	public int ActiveClonedObjects()
	{
		int count = 0;
		
		foreach (KObject obj in gameObjects)
		{
			if (obj.createdAtRuntime)
			{
				count += 1;
			}
		}
		return count;
	}

	/// <summary>
	/// z is forced to 0, and the object gets a base behavior plus a gif or sprite behavior. A taken
	/// name gets a number starting at 2: "Ball", then "Ball 2", "Ball 3". The object joins
	/// gameObjects only after naming, so the name search never finds the object itself.
	/// </summary>
	public KSceneObject AddObjectToWorldWithUUIDAndPos(string asset_uuid, string object_name, Vector3 pos, string type)
	{
		this.addingNewObject = true;
		GameObject game_object      = new GameObject();

		// set layer for the object being built so that it can be picked by the 
		// raycast used to pick objects and bring up the manipulation handles
		game_object.gameObject.layer = LayerMask.NameToLayer ("Default");
        
		game_object.transform.parent = rootObject.transform;
		game_object.transform.localScale = Vector3.one;
		game_object.transform.position      = new Vector3(pos.x, pos.y, 0);
		game_object.transform.eulerAngles   = new Vector3(0, 0, 0);

		KSceneObject kObject                = game_object.AddComponent<KSceneObject>();

		AddEditorBehaviors(game_object);
		List<string> behaviors = new List<string> ();
		behaviors.Add ("KBaseBehavior");
		if (type == "gif") {
			behaviors.Add ("KGifBehavior");
		} else {
			behaviors.Add ("KSpriteBehavior");
		}
		for (int i = 0; i < behaviors.Count; ++i ) {
			string behaviorName = behaviors [i];
			kObject.AddBehavior (behaviorName, string.Empty);
		}
		string newName = object_name;
		int number = 2;
		while (GetObject (newName) != null) {
			newName = object_name + " " + number.ToString();
			++number;
		}
		kObject.Name = newName;

        // Notify behaviors that the object has been added to the scene
        foreach (KBehavior behavior in kObject.Behaviors)
            behavior.ObjectAddedToScene(asset_uuid, object_name);

		this.gameObjects.Add(kObject);
		this.addingNewObject = false;
		return kObject;
	}

	/// <summary>
	/// Largest parseable "Depth Index" over all behaviors of all objects; it starts at 0, so an
	/// empty scene or one with only -1 values reports 0.
	/// </summary>
	public int CurrentHighestSortOrderIndex()
	{
		int result = 0;
		foreach (KObject kObject in gameObjects)
		{
			foreach (KBehavior behavior in kObject.Behaviors)
			{
				int sortIndex;
				if (behavior.GetProperty ("Depth Index") != null && int.TryParse (behavior.GetProperty ("Depth Index").value.ToString (), out sortIndex))
				{
					if (sortIndex > result)
					{
						result = sortIndex;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Moves down from the object's index until some object is found, then swaps the two. With our
	/// object at 3, index 2 empty and another object at 1, the other object gets 3 and ours gets 1.
	/// An object without an index (-1) or already at 0 is left alone.
	/// </summary>
	public void OnSendBack(GameObject theObject)
	{
		if (theObject == null) return;
		KSceneObject sceneObject = theObject.GetComponent<KSceneObject>();

        // only sendBack Object if target exists
		if (sceneObject == null) return;

		// if the object is the lowest sort index then return
		int origIndex = GetSortOrderIndexForObject(sceneObject);
		if (origIndex == 0) return;

		int indexToDecTo = origIndex;
		KObject theObjToDec = null;

		while (origIndex >= 0 && theObjToDec == null)
		{
			--origIndex;
			theObjToDec = GetObjectAtSortOrderIndex(origIndex);
		}

		if (origIndex < 0 || theObjToDec == null) return;

		SetSortOrderIndexOnObject(theObjToDec, indexToDecTo);		
		SetSortOrderIndexOnObject(sceneObject, origIndex);
	}

	/// <summary>
	/// Mirror of OnSendBack: searches upward until an object is found, swaps with it, and gives up
	/// once the search passes the highest index.
	/// </summary>
	public void OnSendForward(GameObject theObject)
	{
		if (theObject == null) return;
		KSceneObject sceneObject = theObject.GetComponent<KSceneObject>();

        // only send forward if target exists
		if (sceneObject == null) return;

		// if the object is the highest sort index then return
		int origIndex = GetSortOrderIndexForObject(sceneObject);
		int highestIndex = CurrentHighestSortOrderIndex();

		if (origIndex == highestIndex) return;

		int indexToIncTo = origIndex;
		KObject theObjToInc = null;

		while (origIndex <= highestIndex && theObjToInc == null)
		{
			++origIndex;
			theObjToInc = GetObjectAtSortOrderIndex(origIndex);
		}

		if (origIndex > highestIndex || theObjToInc == null) return;

		SetSortOrderIndexOnObject(theObjToInc, indexToIncTo);		
		SetSortOrderIndexOnObject(sceneObject, origIndex);
	}

	/// <summary>
	/// Hands the same value to every behavior of the object.
	/// </summary>
	public void SetSortOrderIndexOnObject(KObject anObj, int sortIndex)
	{
		foreach (KBehavior behavior in anObj.Behaviors)
		{
			behavior.SetProperty("Depth Index", sortIndex);
		}
	}

	/// <summary>
	/// Returns -1 when no behavior has "Depth Index", otherwise the first value that parses. If
	/// every such value fails to parse, TryParse leaves result at 0, so 0 is returned.
	/// </summary>
	public int GetSortOrderIndexForObject(KObject anObj)
	{
		int result = -1;
		if (!ObjectContainsSortOrderIndex(anObj)) return result;

		foreach (KBehavior behavior in anObj.Behaviors)
		{
			if (behavior.GetProperty ("Depth Index") != null && int.TryParse (behavior.GetProperty ("Depth Index").value.ToString (), out result))
				return result;
		}

		return result;
	}

	public bool ObjectContainsSortOrderIndex(KObject anObj)
	{
		foreach (KBehavior behavior in anObj.Behaviors)
		{
			if (behavior.GetProperty ("Depth Index") != null)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first object, in list order, whose any behavior holds the index.
	/// Convert.ToString turns a null value into an empty string, which fails to parse instead of
	/// throwing.
	/// </summary>
	public KObject GetObjectAtSortOrderIndex(int index)
	{
		for (int i = 0; i < gameObjects.Count; ++i)
		{
			for (int j = 0; j < gameObjects[i].Behaviors.Count; ++j)
			{
				int sortIndex;
				if (gameObjects[i].Behaviors[j].GetProperty ("Depth Index") != null && int.TryParse (System.Convert.ToString (gameObjects[i].Behaviors[j].GetProperty ("Depth Index").value), out sortIndex) && index == sortIndex)
					return gameObjects[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Only "Object Name" comes from the JSON, and it is used without the uniqueness check. The
	/// object sits at the camera's x and y in the root's local space; its behaviors are filled in
	/// by AddBehaviorsToObjectFromJSON.
	/// </summary>
	public virtual KSceneObject AddObjectToWorldFromJSON(JSON js)
	{
		this.addingNewObject = true;
		string objectName = (string)js["Object Name"];

		GameObject game_object      = new GameObject();

		// set layer for the object being built so that it can be picked by the 
		// raycast used to pick objects and bring up the manipulation handles
		game_object.gameObject.layer = LayerMask.NameToLayer ("Default");
		
		Vector3 cameraPos = cameraBehavior.GetComponent<Camera>().transform.position;
		game_object.transform.parent = rootObject.transform;
		game_object.transform.localScale = new Vector3(1f, 1f, 1f);
		game_object.transform.localPosition      = new Vector3(cameraPos.x, cameraPos.y, 0);
		game_object.transform.localEulerAngles   = new Vector3(0, 0, 0);
		
		KSceneObject kObject                = game_object.AddComponent<KSceneObject>();

		kObject.Name = objectName;

		AddEditorBehaviors(game_object);
		
		this.gameObjects.Add(kObject);
		this.addingNewObject = false;

		return kObject;
	}

	/// <summary>
	/// Reuses an existing behavior with the saved name, otherwise adds one by class name, so
	/// behaviors already present are not duplicated.
	/// </summary>
	public void AddBehaviorsToObjectFromJSON(KSceneObject kObject, JSON js)
	{
		this.addingNewObject = true;

		JSON[] objectBehaviors = js.ToArray<JSON>("Object Behaviors");
		foreach (JSON behaviorJS in objectBehaviors)
		{
			// using class name - assume we only have one type
			string className = behaviorJS.ToString("Behavior Class Name");
			
			// make sure we won't write over the same behavior twice
			string behaviorName = behaviorJS.ToString("Behavior Name");
			KBehavior kBehavior;
			if ((kBehavior = kObject.GetBehaviorByName(behaviorName)) == null)
				kBehavior = kObject.AddBehavior(className, string.Empty);
			// make sure the behavior knows this wasn't actually created by the user
			kBehavior.ObjectAddedToScene();
			
			JSON[] properties = behaviorJS.ToArray<JSON>("Behavior Properties");
			// Local variables are registered by name before their values are set.
			if (kBehavior is KLocalVariableBehavior)
				foreach (JSON property in properties)
					((KLocalVariableBehavior)kBehavior).AddVariable(property.ToString("Property Name"), null);
			// A version such as "1.2.0" becomes {1, 2, 0}; any non-numeric part makes int.Parse
			// throw.
			string behaviorVersion = behaviorJS.ToString("Version");
			string[] vNumbers = behaviorVersion.Split('.');
			int[] version = new int[vNumbers.Length];
			for (int i = 0; i < vNumbers.Length; ++i)
			{
				version[i] = int.Parse(vNumbers[i]);
			}
			kBehavior.SetPropertiesToJSON(properties, version);
		}

		this.addingNewObject = false;
	}
	
	/// <summary>
	/// Copies every behavior, reusing ones AddEditorBehaviors may already have added, and can
	/// retarget event sentences and rebuild a group. Returns null while running once the clone cap
	/// is exceeded, or for an object named "Arduino UNO", which opens a panel instead.
	/// </summary>
	public KSceneObject DuplicateObject(KObject objectToDup, bool duplicateEvents, KObject cloneAtObj)
	{
		addingNewObject = true;
		
		if (IsRunning && ActiveClonedObjects() > maxClones)	// just being paranoic:
		{
			return null;
		}

		if (objectToDup.Name.Equals ("Arduino UNO")) {
			HGL_WindowManager.I.OpenWindow (null, null, "ArduinoDropPanel", false, false, false);
			return null;
		}
		
		GameObject duplicateObject                  = new GameObject();
		
		Vector3 cameraPos = sceneCamera.transform.position;
		cameraPos.z = 0;
		
		duplicateObject.transform.parent = rootObject.transform;
		duplicateObject.layer = LayerMask.NameToLayer ("Default");
		KSceneObject duplicateSceneObject        = duplicateObject.AddComponent<KSceneObject>();
		AddEditorBehaviors(duplicateObject);
		
		// for each behavior
		Component[] objectBehaviors = objectToDup.GetComponents(typeof(KBehavior));
		
		foreach (KBehavior sourceBehavior in objectBehaviors)
		{
			KBehavior newBehavior = duplicateSceneObject.GetBehaviorByName(sourceBehavior.BehaviorName);
			if (newBehavior == null)
				newBehavior = duplicateSceneObject.AddBehavior(sourceBehavior.BehaviorClassName, string.Empty);
			if (newBehavior == null)
				continue;
			
			
			// need to copy properties to the copy
			newBehavior.SetPropertiesToOther(sourceBehavior);
			newBehavior.ObjectAddedToScene();
			// The copy is not in gameObjects yet, so each of its depth-indexed behaviors gets the
			// same value, one above the current highest: with highest 4, the copy gets 5 and draws
			// on top.
			if (sourceBehavior.GetProperty("Depth Index") != null)
				newBehavior.SetProperty("Depth Index", CurrentHighestSortOrderIndex() + 1);
			if (this.IsRunning)
			{
				newBehavior.SetRuntime(true);
			}
		}
		
		// Cloning at a target takes its position and rotation and flags the copy as created at
		// runtime, so Stop removes it. A plain duplicate takes the source's position, scale and
		// rotation.
		if (cloneAtObj != null)
		{
			duplicateSceneObject.gameObject.transform.position       = cloneAtObj.transform.position;
			duplicateSceneObject.gameObject.transform.rotation       = cloneAtObj.transform.rotation;
			duplicateSceneObject.createdAtRuntime = true;
		}
		else
		{
			duplicateSceneObject.gameObject.transform.position       = objectToDup.transform.position;
			duplicateSceneObject.gameObject.transform.localScale       = objectToDup.transform.localScale;
			duplicateSceneObject.gameObject.transform.rotation       = objectToDup.transform.rotation;
		}

		// Strips a trailing "-c" followed by digits or hyphens, then adds "-c" and the first free
		// number: "Ball" becomes "Ball-c1", and "Ball-c1" becomes "Ball-c2" when "Ball-c1" still
		// exists.
		if (!IsRunning)
		{
			string newName = Regex.Replace(duplicateSceneObject.Name, "-c[\\d-]+$", string.Empty) + "-c";
			string candidateName = newName;
			int number = 1;
			do
			{
				candidateName = newName + number.ToString();
				++number;
			}while (GetObject(candidateName) != null);
			duplicateSceneObject.Name = candidateName;
		}

		if (duplicateEvents) {
			// Works on a snapshot because AddNewEventSentence adds to Events during the loop. A
			// copied sentence is kept only if one of its phrases was subscribed to the source or
			// took it as first parameter. A "CloneObject" phrase taking the source as parameter
			// drops the whole copy.
			List<KEventSentence> sentenceList = new List<KEventSentence>(KEventManager.GetInstance().Events);
			foreach (KEventSentence sentence in sentenceList) {
				bool result = false;
				KEventSentence sentenceCopy = sentence.Copy ();
				foreach (KEventBlock block in sentenceCopy.GetBlocks()) {

					if (block.GetType () == typeof(KEventBlockPhrase)) {
						KEventBlockPhrase kEventBlockPhrase = (KEventBlockPhrase) block;
						if (kEventBlockPhrase.subscribedObject == objectToDup) {
							kEventBlockPhrase.subscribedObject = duplicateSceneObject;
							result = true;
						}
						
						if (kEventBlockPhrase.parameters != null && kEventBlockPhrase.parameters.Length > 0 && kEventBlockPhrase.parameters[0] == objectToDup) {
							if (kEventBlockPhrase.methodName.Equals("CloneObject")) {
								result = false;
								break;
							}
							kEventBlockPhrase.parameters = new object[]{duplicateSceneObject};
							result = true;
						}
					}
				}
				
				if (result) {
					KEventManager.GetInstance().AddNewEventSentence(sentenceCopy);
				}
			}
		}
		gameObjects.Add(duplicateSceneObject);

		// handle any groups needing duplicating
		KBaseBehavior dupOwner = duplicateSceneObject.GetComponent<KBaseBehavior>();
		// The owner flag came over with the copied properties. A fresh group is created and its
		// own parent object removed, and the duplicate becomes the parent under its instance id.
		// Each child is then copied into it.
		if (dupOwner != null && dupOwner.IsGroupOwner()) {
			KObjectGroup srcGroup = groupManager.GroupForOwnerGameObject(duplicateSceneObject.gameObject);
			
			KObjectGroup newGroup = groupManager.CreateGroup(null);
			groupManager.AddGroupToGroupList(newGroup);

			// the group we just created will be destroyed in favor of the one we are duplicating
			// remove from the group list and then destroy
			RemoveObject(newGroup.parent.GetComponent<KObject>());

			newGroup.parent = duplicateSceneObject.gameObject;
			string newOwnerID = duplicateSceneObject.GetInstanceID().ToString();
			
			dupOwner.SetProperty("GroupOwnerID", newOwnerID);
			newGroup.groupID = newOwnerID;
			
			foreach (KObject child in srcGroup.groupObjects) {
				// Each child is cloned at its own spot and flagged as created at runtime as its owner
				// is, so Stop clears grouped copies.
				KObject dupChild = DuplicateObject(child, duplicateEvents, child);
				if (dupChild != null) {
					dupChild.createdAtRuntime = duplicateSceneObject.createdAtRuntime;
					// owner group scale change should affect children also
					Vector3 ownerScale = (Vector3) dupOwner.GetProperty("Scale").value;
					Vector3 childScale = dupChild.transform.localScale;
					dupChild.transform.localScale = new Vector3(childScale.x * ownerScale.x, childScale.y * ownerScale.y, childScale.z * ownerScale.z);

					groupManager.AddToGroup(newGroup, dupChild, true);
				}
			}

			if (cloneAtObj != null) {
				duplicateSceneObject.gameObject.transform.position       = cloneAtObj.transform.position;
			}

			if (this.IsRunning)
			{
				groupManager.RecreateColliderForGroup(newGroup);
			}
			// The owner's own collider is turned off, leaving collision to the group's collider.
			newGroup.parent.GetComponent<Collider2D>().enabled = false;

			// make sure the object we return is not the parent, as we want to manipulate the children
			duplicateSceneObject = (KSceneObject)newGroup.groupObjects[0];
		}

		addingNewObject = false;
		return duplicateSceneObject;
	}

	// gets rid of all game objects in the scene
	public virtual void ResetScene()
	{
		ClearScene();
		this.InitialState();
		this.InitializeBackground();
	}
	
	/// <summary>
	/// Stop comes first so runtime copies and their groups are destroyed and saved states restored
	/// before the scene is emptied. SceneObjects is rebuilt on each access. Only exact KSceneObject
	/// entries are removed, so the system and camera objects stay.
	/// </summary>
	public virtual void ClearScene()
	{
		this.Stop();

		objectClasses = new Dictionary<string, List<KSceneObject>>();
		KEventManager.GetInstance().ClearEvents();
		groupManager.ClearAllGroups ();

		for (int i = SceneObjects.Count - 1; i >= 0; --i)
		{
			RemoveObject(SceneObjects[i]);
		}
	}
	#endregion
	
	#region Lua project to IOS
	
	/// <summary>
	/// Same property loading as AddBehaviorsToObjectFromJSON, but without pre-registering local
	/// variables and without touching addingNewObject.
	/// </summary>
	public void ConfigureSystemObjectFromJSON(JSON js, KObject kObject)
	{
		JSON[] objectBehaviors = js.ToArray<JSON>("Object Behaviors");
		foreach (JSON behaviorJS in objectBehaviors)
		{
			// using class name - assume we only have one type
			string className = behaviorJS.ToString("Behavior Class Name");
			
			// make sure we won't write over the same behavior twice
			string behaviorName = behaviorJS.ToString("Behavior Name");
			KBehavior kBehavior;
			if ((kBehavior = kObject.GetBehaviorByName(behaviorName)) == null)
				kBehavior = kObject.AddBehavior(className, string.Empty);
			// make sure the behavior knows this wasn't actually created by the user
			kBehavior.ObjectAddedToScene();
			
			JSON[] properties = behaviorJS.ToArray<JSON>("Behavior Properties");
			string behaviorVersion = behaviorJS.ToString("Version");
			string[] vNumbers = behaviorVersion.Split('.');
			int[] version = new int[vNumbers.Length];
			for (int i = 0; i < vNumbers.Length; ++i)
			{
				version[i] = int.Parse(vNumbers[i]);
			}
			kBehavior.SetPropertiesToJSON(properties, version);
		}
	}
	
	#endregion
	
	// returns the union of all asset lists in the scene
	public HashSet<KAsset> AssetList()
	{
		HashSet<KAsset> set = new HashSet<KAsset>();

		foreach(KObject obj in GameObjects)
		{
			if(obj.AssetList() != null)
			{
				set.UnionWith(obj.AssetList());
			}
		}

		return set;
	}
	
	/// <summary>
	/// Called on every new or duplicated object right after its KSceneObject is attached and before
	/// any behavior is added; empty here.
	/// </summary>
	protected virtual void AddEditorBehaviors(GameObject obj)
	{
	}
	
	/// <summary>
	/// This and the following queries forward unchanged to the input behavior created in Awake.
	/// </summary>
	public bool KeyPressed(KeyCode key)
	{
		return inputBehavior.KeyPressed(key);
	}
	
	public bool KeyDown(KeyCode key)
	{
		return inputBehavior.KeyDown(key);
	}
	
	public bool KeyUp(KeyCode key)
	{
		return inputBehavior.KeyUp(key);
	}
	
	public bool Clicked(KeyCode key)
	{
		return inputBehavior.Clicked(key);
	}
	
	public bool ClickDown(KeyCode key)
	{
		return inputBehavior.ClickDown(key);
	}
	
	public bool ClickUp(KeyCode key)
	{
		return inputBehavior.ClickUp(key);
	}
	
	public bool ScrollUp(float sensitivity)
	{
		return inputBehavior.ScrollUp(sensitivity);
	}
	
	public bool ScrollDown(float sensitivity)
	{
		return inputBehavior.ScrollDown(sensitivity);
	}
	
	public bool JoyAxis(string dir)
	{
		return inputBehavior.JoyAxis(dir);
	}
	
	public bool JoyPressed(string button)
	{
		return inputBehavior.JoyPressed(button);
	}
	
	public bool JoyDown(string button)
	{
		return inputBehavior.JoyDown(button);
	}
	
	public bool JoyUp(string button)
	{
		return inputBehavior.JoyUp(button);
	}
}

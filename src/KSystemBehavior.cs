/*
 * Holds the scene-wide settings and the runtime conditions and actions that the event system
 * checks. Property changes go through PropertyUpdated to the environment manager, for background
 * colour, background image and orientation. RuntimeToggledLogic resets the run clock and timers at
 * start, and it stops the timer coroutines at stop. EventManagerTick accumulates time for
 * RanLongerThan and RanShorterThan. EventManagerLateTick clears the scene-start flag.
 * RepeatAfterTime starts one coroutine per distinct interval, and each one pulses a flag in
 * timerRepeat. The input conditions and scene loading delegate to KBaseEnviromentManager.
 */
using UnityEngine; 
using System.Collections.Generic; 
using System.Collections; 

public class KSystemBehavior : KBehavior { 
	/// <summary>
	/// True from the moment running starts until the next EventManagerLateTick.
	/// </summary>
	protected bool sceneJustStarted; 
	/// <summary>
	/// Maps each interval asked for by RepeatAfterTime to its current pulse flag; it is created
	/// only when running starts.
	/// </summary>
	protected Dictionary<float, bool> timerRepeat; 
	protected float totalTimeRunning; 

	/// <summary>
	/// Follows the "Aspect" property and picks between the legacy and wide constants below.
	/// </summary>
	private bool isLegacyResolution;

	private const float legacyOrthMult = 1.33f; 
	private const float wideOrthMult = 1.78f; 
	private const float legacyOrthSize = 1.25f; 
	private const float wideOrthSize = 1.795f; 

	public float ScaleMult { 
		get {
			// Before the Orientation property exists, the scale stays at 1.
			if (GetProperty ("Orientation") == null) {
				return 1;
			}
			// Only "Portrait" applies OrthMult; "Landscape" or any other value gives 1.
			return GetProperty ("Orientation").value.Equals ("Portrait") ? OrthMult : 1;
		} 
	} 
	 
	public string Orientation { 
		get {
			// Unlike ScaleMult, this has no null check, so it needs BehaviorSetup to have run.
			return GetProperty ("Orientation").value.ToString ();
		} 
	} 
	 
	public float OrthMult { 
		get { return isLegacyResolution ? legacyOrthMult : wideOrthMult; } 
	} 
	 
	public float InitialOrthSize { 
		get { return isLegacyResolution ? legacyOrthSize : wideOrthSize; } 
	} 

	public bool IsLegacyResolution {
		get { return isLegacyResolution; }
	}
	 
	protected override void BehaviorSetup() { 
		attributeMask = BehaviorAttribute.ObjectBase; 
		behaviorName = "System"; 
		behaviorClassName = "KSystemBehavior"; 
		version = new int[]{2, 1, 0}; 

		AddCategoryIcon ("Runtime", "Behaviors/Runtime.png"); 
		AddCategoryIcon ("Global", "Behaviors/Global.png"); 
		AddCategoryIcon ("Listener", "Behaviors/Listen.png"); 

		AddProperty ("backgroundColor", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "backgroundColor", Color.white)); 
		AddAction ("SetBackgroundColor", new KProperty(KProperty.KPropertyGUI.Color, "Global", "lbl_dsp_set_back_color")); 
		 
		KProperty propBackgroundImageUUID = new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "BackgroundImageUUID", null); 
		propBackgroundImageUUID.showInInspector = false; 
		AddProperty ("BackgroundImageUUID", propBackgroundImageUUID); 
		 
		Dictionary<string, object> orientationDict = new Dictionary<string, object>();
		string[] options = {"Portrait", "Landscape"};
		orientationDict.Add("listMembers", options);
		AddProperty ("Orientation", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_orientation", "Landscape", orientationDict)); 
		 
		AddProperty("Aspect", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_aspect", false)); 

		AddAction("RestartScene", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_restart_scene", null)); 

		Dictionary<string, object> onEveryDict = new Dictionary<string, object>(); 
		// The same options dictionary is shared by the three timing conditions.
		onEveryDict.Add("update_rate", 0.01f); 

		AddCondition("SceneStart", new KProperty(KProperty.KPropertyGUI.None, "Runtime", "lbl_dsp_scene_start", null)); 
		AddCondition("RanLongerThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_ran_long", null, onEveryDict)); 
		AddCondition("RanShorterThan", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_ran_short", null, onEveryDict)); 
		AddCondition("RepeatAfterTime", new KProperty(KProperty.KPropertyGUI.Number, "Runtime", "lbl_dsp_repeat_every", null, onEveryDict)); 
		AddCondition ("EveryFrame", new KProperty (KProperty.KPropertyGUI.None, "Runtime", "lbl_dsp_every_frame", null)); 
		 

		Dictionary<string, object> keyDict = new Dictionary<string, object>(); 
		keyDict.Add("inputType", "keyboard"); 
		AddCondition("KeyPressed", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_key_press", null, keyDict));
		AddCondition("KeyDown", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_key_down", null, keyDict));
		AddCondition("KeyUp", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_key_up", null, keyDict));
		 

		Dictionary<string, object> mouseDict = new Dictionary<string, object>(); 
		mouseDict.Add("inputType", "mouse"); 
		AddCondition("Clicked", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_click", null, mouseDict));
		AddCondition("ClickDown", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_click_down", null, mouseDict));
		AddCondition("ClickUp", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_click_up", null, mouseDict));
		 
		Dictionary<string, object> scrollDict = new Dictionary<string, object>(); 
		scrollDict.Add("lowerBound", 0f); 
		scrollDict.Add("upperBound", 1f); 
		scrollDict.Add("stepSize", 0.001f); 
		AddCondition ("ScrollUp", new KProperty (KProperty.KPropertyGUI.Slider, "Listener", "lbl_dsp_scroll_up", 0.01f, scrollDict)); 
		AddCondition ("ScrollDown", new KProperty (KProperty.KPropertyGUI.Slider, "Listener", "lbl_dsp_scroll_down", 0.01f, scrollDict)); 
		 

		Dictionary<string, object> axisDict = new Dictionary<string, object>(); 
		axisDict.Add("inputType", "axis"); 
		AddCondition ("JoyAxis", new KProperty (KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_axis", null, axisDict)); 
		 

		Dictionary<string, object> buttonDict = new Dictionary<string, object>(); 
		buttonDict.Add("inputType", "joystick"); 
		AddCondition("JoyPressed", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_press", null, buttonDict));
		AddCondition("JoyDown", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_down", null, buttonDict));
		AddCondition("JoyUp", new KProperty(KProperty.KPropertyGUI.Input, "Listener", "lbl_dsp_joy_up", null, buttonDict));
		 

		// The first entry of the user's "projects" list becomes the default choice. Any exception
		// here, such as an empty list or a missing key, registers the action with no list instead.
		try {
			AddAction ("LoadScene", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_load_my_project", ((IList)KBaseEnviromentManager.GetInstance().UserProjects()["projects"])[0], KBaseEnviromentManager.GetInstance().UserProjects()));
		} catch { 
			AddAction("LoadScene", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_load_my_project", null)); 
		}

		// Same fallback as LoadScene, using the community project list.
		try{ 
			AddAction("LoadCommunityScene", new KProperty(KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_load_comm_project", ((IList)KBaseEnviromentManager.GetInstance().CommunityProjects()["projects"])[0], KBaseEnviromentManager.GetInstance().CommunityProjects()));
		} 
		catch { 
			AddAction("LoadCommunityScene", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_load_comm_project", null));
		}
	} 
	

	/// <summary>
	/// Resets the background to white with no image.
	/// </summary>
	public void InitialState() {
		SetProperty ("backgroundColor", Color.white);
		SetProperty ("BackgroundImageUUID", string.Empty);
	}

	public override void PropertyUpdated (string propertyName) {
		switch (propertyName) { 
		case "backgroundColor": 
			Color c = (Color)GetProperty("backgroundColor").value; 
			KBaseEnviromentManager.GetInstance().SetBackgroundColor(c); 
			break; 
		case "BackgroundImageUUID": 
			Debug.Log ("<color=cyan>BackgroundImageUUID - Loading: " + KSavedStateManager.GetInstance().IsLoading + " running: " + behaviorRunning + "</color>");
			string asset_uuid = (string)GetProperty("BackgroundImageUUID").value; 
				// An empty UUID shows no image. It only restores a colour in the case below.
				if (string.IsNullOrEmpty(asset_uuid))
				{ 
					// if I am loading a project but the behavior isn't running it means I have a saved background color that needs to be applied instead of SetProperty
					if (KSavedStateManager.GetInstance ().IsLoading && !behaviorRunning) {
						Color oldColor = KBaseEnviromentManager.GetInstance ().CurrentBackgroundColor ();
						// A black current colour is left unchanged, so no colour is re-applied.
						if (oldColor != Color.black) {
							KBaseEnviromentManager.GetInstance ().SetBackgroundImage (null, null);
							KBaseEnviromentManager.GetInstance ().SetBackgroundColor (oldColor);
						}
					}
				} else { 
					SetBackground( asset_uuid);
				} 
			break; 
		case "Orientation": 
			string orientation = (string)GetProperty("Orientation").value; 
			environmentManager.SetBackgroundOrientation(orientation, behaviorRunning); 
			break; 
		case "Aspect": 
			// Changing the aspect re-requests the current background image. An empty string is not
			// null, so it is passed to SetBackground too.
			isLegacyResolution = (bool)GetProperty ("Aspect").value; 
			if (GetProperty("BackgroundImageUUID").value != null)
				SetBackground((string)GetProperty("BackgroundImageUUID").value); 
			break; 
		} 
	} 
	 
	/// <summary>
	/// Virtual so that subclasses can change how the image is fetched for a UUID.
	/// </summary>
	protected virtual void SetBackground (string asset_uuid)
	{
		GalnoVo.AssetsManager.I.GetBackground (asset_uuid);
	}
	 
	/// <summary>
	/// Example: three ticks of 0.02 s give totalTimeRunning 0.06.
	/// </summary>
	public override void EventManagerTick() { 
		totalTimeRunning += Time.deltaTime; 
	} 
	 
	public override void EventManagerLateTick() { 
		sceneJustStarted = false; 
	} 
	 
	/// <summary>
	/// Each loop raises the flag for one frame, then lowers it for `time` seconds, and repeats
	/// until running stops.
	/// </summary>
	protected IEnumerator SetTimerRepeat(float time) { 
		while (behaviorRunning) { 
			timerRepeat[time] = true; 
			yield return null; 
			timerRepeat[time] = false; 
			yield return new WaitForSeconds(time); 
		} 
	} 
	 
	protected override void RuntimeToggledLogic() { 
		if (behaviorRunning) { 
			// Each run starts with a fresh clock and an empty timer table, so intervals from a
			// previous run start over.
			sceneJustStarted = true; 
			totalTimeRunning = 0f; 
			timerRepeat = new Dictionary<float, bool>(); 
		} else { 
			// Stops every coroutine on this behavior, including all repeat timers.
			StopAllCoroutines(); 
		} 
	} 
	 
	public bool EveryFrame() { 
		return true; 
	} 
	 
	public bool SceneStart() { 
		return sceneJustStarted; 
	} 
	 
	/// <summary>
	/// Both comparisons are strict: at exactly secs, neither RanLongerThan nor RanShorterThan is
	/// true.
	/// </summary>
	public bool RanLongerThan(float secs) { 
		return totalTimeRunning > secs; 
	} 
	 
	public bool RanShorterThan(float secs) { 
		return totalTimeRunning < secs; 
	} 
	 
	/// <summary>
	/// The first call for a new interval starts its coroutine, which sets the flag to true before
	/// its first yield, so that call returns true. Example: secs 2 is true now, then false until
	/// about two seconds and a frame later. Intervals are matched by exact float value, so 2 and
	/// 2.001 run separate timers.
	/// </summary>
	public bool RepeatAfterTime(float secs) { 
		if (!timerRepeat.ContainsKey(secs)) { 
			timerRepeat.Add(secs, false); 
			StartCoroutine(SetTimerRepeat(secs)); 
		} 
		return timerRepeat[secs]; 
	} 
	 
	public void SetBackgroundColor(Color c) { 
		SetProperty("backgroundColor", c); 
	} 
	 
	public void SetBackgroundImageUUID(string uuid) { 
		SetProperty("BackgroundImageUUID", uuid); 
	} 
	 
	/// <summary>
	/// The key, click, scroll and joystick conditions below return whatever the environment manager
	/// reports for the current frame.
	/// </summary>
	public bool KeyPressed(KeyCode key) { 
		return KBaseEnviromentManager.GetInstance().KeyPressed(key); 
	} 
	 
	public bool KeyDown(KeyCode key) { 
		return KBaseEnviromentManager.GetInstance().KeyDown(key); 
	} 
	 
	public bool KeyUp(KeyCode key) { 
		return KBaseEnviromentManager.GetInstance().KeyUp(key); 
	} 
	 
	public bool Clicked(KeyCode key) { 
		return KBaseEnviromentManager.GetInstance().Clicked(key); 
	} 
	 
	public bool ClickDown(KeyCode key) { 
		return KBaseEnviromentManager.GetInstance().ClickDown(key); 
	} 
	 
	public bool ClickUp(KeyCode key) { 
		return KBaseEnviromentManager.GetInstance().ClickUp(key); 
	} 
	 
	public bool ScrollUp(float sensitivity) { 
		return KBaseEnviromentManager.GetInstance().ScrollUp(sensitivity); 
	} 
	 
	public bool ScrollDown(float sensitivity) { 
		return KBaseEnviromentManager.GetInstance().ScrollDown(sensitivity); 
	} 
	 
	public bool JoyAxis(string dir) { 
		return KBaseEnviromentManager.GetInstance().JoyAxis(dir); 
	} 
	 
	public bool JoyPressed(string button) { 
		return KBaseEnviromentManager.GetInstance().JoyPressed(button); 
	} 
	 
	public bool JoyDown(string button) { 
		return KBaseEnviromentManager.GetInstance().JoyDown(button); 
	} 
	 
	public bool JoyUp(string button) { 
		return KBaseEnviromentManager.GetInstance().JoyUp(button); 
	} 
	 
	public void RestartScene() 
	{ 
		// Stop followed by Run restarts the scene.
		if (environmentManager != null) {
			environmentManager.Stop ();
			environmentManager.Run ();
		} else {
			// Without a cached manager, the restart waits in WaitForInit until an instance exists.
			StartCoroutine(WaitForInit ());
		}
	} 
	 
	/// <summary>
	/// Both load actions open a project from the header's url.
	/// </summary>
	public void LoadScene(GalnoVo.ApiDataJalbevikHeader jalbevik) { 
		KBaseEnviromentManager.GetInstance().LoadProject(jalbevik.url); 
	} 
	 
	public void LoadCommunityScene(GalnoVo.ApiDataJalbevikHeader jalbevik) { 
		KBaseEnviromentManager.GetInstance().LoadProject(jalbevik.url); 
	} 



	protected override void VersionUpgrade(int[] deserializedVersion) {
		// Data saved at version 2.0.0 is switched to the legacy resolution, and "Aspect" is set to
		// match.
		if (deserializedVersion [0] == 2 && deserializedVersion [1] == 0 && deserializedVersion [2] == 0) {
			isLegacyResolution = true;
			SetProperty ("Aspect", isLegacyResolution);
		}
	}

	protected IEnumerator WaitForInit() {
		// Polls once per frame, then caches the manager so later restarts run at once.
		while (KBaseEnviromentManager.GetInstance () == null) {
			yield return null;
		}
		environmentManager = KBaseEnviromentManager.GetInstance ();
		environmentManager.Stop ();
		environmentManager.Run ();
	}
} 

/*
 * Moves its GameObject in up to eight directions from an on-screen virtual joystick or from WASD
 * or arrow keys. BehaviorSetup registers the editable properties, actions and conditions.
 * PropertyUpdated reacts to edits by creating, reusing or releasing the KVirtualJoystick held in a
 * field, and by pushing settings onto it. When the behavior starts running, the SetupJoystick
 * coroutine places, sizes and activates the joystick. Each frame, Update rebuilds the movement
 * vector from input, limits it by the Directions setting, scales it, may turn the object toward
 * it, and sets the velocity; when Physics is on, FixedUpdate applies the same vector as a force
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class K8DirectionMoveBehavior : KBehavior {

	private Vector2 moveVector;
	/// <summary>
	/// The joystick in use. It is null until "Default Controls" names a joystick, and an existing
	/// UI object with that name is reused rather than created again.
	/// </summary>
	private KVirtualJoystick joystick;
	/// <summary>
	/// Rebuilt in every active Update as the joystick axes plus key directions, times Speed, then
	/// limited by Directions and multiplied by 10. FixedUpdate reads it as the physics force.
	/// </summary>
	private Vector2 translateVector;
	/// <summary>
	/// Unscaled direction of this frame's input, read by DirectionPressed. Later key checks
	/// overwrite earlier ones, so holding W and D leaves it at (1, 0).
	/// </summary>
	private Vector2 rawVector;
	private const string LEFT_JOYSTICK = "Left Joystick (WASD)";
	private const string RIGHT_JOYSTICK = "Right Joystick (Arrows)";
	private const string PRESS_RIGHT = "Right is pressed";
	private const string PRESS_LEFT = "Left is pressed";
	private const string PRESS_UP = "Up is pressed";
	private const string PRESS_DOWN = "Down is pressed";

	/// <summary>
	/// Lets a non-physics body have its velocity zeroed once, on the first frame after a drag ends.
	/// </summary>
	private bool wasJoystickBeingDragged;

	// Here you must define all your properties. Example:
	// AddProperty(String name, KProperty property);
	protected override void BehaviorSetup() {

		attributeMask = KBehavior.BehaviorAttribute.AdditionalFunctionality;
		behaviorName = "Control Pad";
		behaviorClassName = "K8DirectionMoveBehavior";
		AddCategoryIcon (behaviorName, "Behaviors/b_8direction.png");
		version = new int[] { 2, 0, 0 };

		Dictionary<string, object> speedDictionary = new Dictionary<string, object> ();
		speedDictionary.Add ("lowerBound", 0.1f);
		speedDictionary.Add ("upperBound", 7.072f);
		speedDictionary.Add ("stepSize", 0.01f);
		speedDictionary.Add ("units", "m/s");
		speedDictionary.Add ("mathFunc", "SpeedMathFunc");

		AddProperty ("Speed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 2.5f, speedDictionary));
		AddAction ("SetSpeed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_set_speed", 2.5f, speedDictionary));
		AddCondition ("IsSpeedGreaterThan", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_gr_speed", null, speedDictionary));
		AddCondition ("IsSpeedLessThan", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_ls_speed", null, speedDictionary));

		Dictionary<string, object> directionsDictionary = new Dictionary<string, object> ();
		// Update compares these exact strings, so renaming an entry here breaks the matching
		// branch there.
		directionsDictionary.Add ("listMembers", new string[] { "All Directions", "Up/Down, Left/Right", "Left & Right", "Up & Down" });

		AddProperty ("Directions", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", "All Directions", directionsDictionary));
		AddAction ("SetDirections", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_set_dir", "All Directions", directionsDictionary));
		AddCondition ("IsDirections", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir", null, directionsDictionary));

		AddProperty ("Modify Angle", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", false));
		AddAction ("SetModifyAngle", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_angle", false));
		AddCondition ("IsModifyAngle", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_change_angle", null));

		KProperty physicsProperty = new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_physics", false);

		AddProperty ("Physics", physicsProperty);


		Dictionary <string, object> controlsDictionary = new Dictionary <string, object> ();
		// The chosen entry also becomes the joystick GameObject's name, which is how
		// PropertyUpdated finds it under UIObjects with Transform.Find.
		controlsDictionary.Add ("listMembers", new string[] { LEFT_JOYSTICK, RIGHT_JOYSTICK, "None" });


		KProperty controlsProperty = new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_controls", LEFT_JOYSTICK, controlsDictionary);
		AddProperty ("Default Controls", controlsProperty);
		AddProperty ("visibleWhenNotActive", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_visible", true));
		AddProperty ("positionAtTouchLocation", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_center_touch", false));
		AddProperty ("anyTouchActivatesControl", new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_touch_any", true));
		Dictionary<string, object> scaleDictionary = new Dictionary<string, object> ();
		scaleDictionary.Add ("lowerBound", 1.0f);
		scaleDictionary.Add ("upperBound", 2f);
		scaleDictionary.Add ("stepSize", 0.01f);
		scaleDictionary.Add ("units", " unit");
		AddProperty("scale", new KProperty(KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_scale", 1.0f, scaleDictionary));
		AddProperty ("JoystickActive", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_joy_active", true));
		AddCondition ("IsJoystickActive", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_joy_active", null));
		AddAction ("SetJoystickActive", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_set_joy_active"));
		AddProperty ("Color", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_joy_color", Color.white));
		Dictionary<string, object> directionsPressedDictionary = new Dictionary<String, object> ();
		directionsPressedDictionary.Add ("listMembers", new string[] { PRESS_RIGHT, PRESS_LEFT, PRESS_UP, PRESS_DOWN });
		// These strings must match the case labels in DirectionPressed, or the condition always
		// returns false.
		AddCondition ("DirectionPressed", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_dir_press", PRESS_RIGHT, directionsPressedDictionary));
	}
	

	/// <summary>
	/// Squares the value, or takes its square root when inverse is true. For example, 2.5 becomes
	/// 6.25, and 6.25 maps back to 2.5.
	/// </summary>
	public float SpeedMathFunc(float value, bool inverse){
		if (inverse) {
			return Mathf.Sqrt (value);
		} 
		return Mathf.Pow(value, 2f);
		
	}

	/// <summary>
	/// Instantiates the joystick prefab under the UI root and names it after the current control
	/// choice, so later lookups can find it. Its canvas renders with the camera on the UI root's
	/// parent. The object is returned inactive, and SetupJoystick turns it on.
	/// </summary>
	private KVirtualJoystick CreateJoystick(){
		GameObject joystickObject = Instantiate (Resources.Load ("Editor Prefabs/VirtualJoystick")) as GameObject;
		joystickObject.transform.parent = KBaseEnviromentManager.GetInstance().UIObjects.transform;
		joystickObject.layer = KConstants.SceneUILayer;
		joystickObject.name = (string)GetProperty ("Default Controls").value;
		joystickObject.GetComponent<Canvas> ().worldCamera = KBaseEnviromentManager.GetInstance().UIObjects.transform.parent.GetComponent<Camera>();

		TMPro.TextMeshProUGUI joystickText = joystickObject.transform.FindDeepChild ("Text").GetComponent<TMPro.TextMeshProUGUI> ();
		// The key-hint label is hidden on iPhone and Android builds.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
			joystickText.gameObject.SetActive (false);
		}
		if (((string)GetProperty ("Default Controls").value).Equals (LEFT_JOYSTICK)) {

			joystickText.text = "AWSD";
		} else {
			joystickText.text = "ARROWS";
		}

		joystickObject.SetActive (false);
		KVirtualJoystick joystick = joystickObject.GetComponent<KVirtualJoystick> ();
		joystick.Name = joystickObject.name;
		return joystick;
	}


	// Called when you update a property in the editor, and for some built-in behaviors. For built-in behaviors,
	// you will want to use this to handle what the property does. Example:
	// if(propertyName == "someProperty") { ChangeSomething((bool)GetProperty("someProperty").value); }
	public override void PropertyUpdated (string propertyName) {

		// Four cases. If there is no matching UI object and no held joystick, one is created. If a
		// match exists and none is held, it is adopted. If a match exists but the held joystick
		// has another name, the old one is released and the match adopted. If there is no match
		// and the held joystick's name differs, the old one is released and a new one created. If
		// the held name already matches, nothing changes.
		if (propertyName == "Default Controls") {
			if (!((string)GetProperty ("Default Controls").value).Equals ("None")) {
				Transform newJoystickTransform = KBaseEnviromentManager.GetInstance().UIObjects.transform.Find ((string)GetProperty ("Default Controls").value);
				if (newJoystickTransform == null && joystick == null) {
					joystick = CreateJoystick ();
				} else if (newJoystickTransform != null && joystick == null) {
					joystick = newJoystickTransform.gameObject.GetComponent<KVirtualJoystick> ();
				} else if (newJoystickTransform != null && !joystick.Name.Equals ((string)GetProperty ("Default Controls").value)) {
					joystick.Release ();
					joystick = newJoystickTransform.gameObject.GetComponent<KVirtualJoystick> ();
				} else if (!joystick.Name.Equals ((string)GetProperty ("Default Controls").value)) {
					joystick.Release ();
					joystick = CreateJoystick ();
				}
			} else {
				// "None" releases the current joystick. Keyboard input in DefaultControlInput then
				// matches neither control string.
				if (joystick != null) {
					joystick.Release ();
				}
			}
		} else if (propertyName == "visibleWhenNotActive") {
			if (joystick != null) {
				joystick.VisibleWhenNotActive = (bool)GetProperty ("visibleWhenNotActive").value;
			}
		} else if (propertyName == "positionAtTouchLocation") {
			if (joystick != null) {
				joystick.PositionAtTouchLocation = (bool)GetProperty ("positionAtTouchLocation").value;
			}
		} else if (propertyName == "anyTouchActivatesControl") {
			if (joystick != null) {
				joystick.AnyTouchActivatesControl = (bool)GetProperty ("anyTouchActivatesControl").value;
			}
		} else if (propertyName == "JoystickActive" && behaviorRunning) {
			if (joystick != null) {
				joystick.gameObject.SetActive ((bool)GetProperty ("JoystickActive").value);
			}
		} else if (propertyName == "Color" && behaviorRunning) {
			// A null Color is reset to white first, since unboxing null to Color would throw.
			if (GetProperty ("Color").value == null) {
				SetProperty ("Color", Color.white);
			}

			if (joystick != null) {
				// Mobile builds use the full colour; other platforms force the alpha to 0.5.
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
					joystick.SetColor ((Color)GetProperty ("Color").value);
				} else {
					Color joyColor = (Color)GetProperty ("Color").value;
					joyColor.a = 0.5f;
					joystick.SetColor (joyColor);
				}
			}
		} else if(propertyName == "scale" && behaviorRunning) {
			if (joystick != null) {
				// Uses a base factor of 0.24 times the property, so scale 1.5 gives 0.36. Unlike
				// SetupJoystick, it has no camera-size factor.
				joystick.transform.localScale = new Vector3(0.24f * (float)GetProperty("scale").value, 0.24f * (float)GetProperty("scale").value, 1.0f);
			}
		}

	}

	/// <summary>
	/// When turned on, the joystick is laid out through a coroutine. When turned off, it is hidden
	/// and positioning at the touch point is disabled.
	/// </summary>
	protected override void RuntimeToggledLogic () {

		//Fix bug in physics engine where rotation is visible even when magnitude of collider is small
		gameObject.GetComponent<Rigidbody2D> ().freezeRotation = true;

		if (behaviorRunning) {
			if (joystick != null) {
				StartCoroutine (SetupJoystick());
			}
		} else {
			if (joystick != null) {
				joystick.gameObject.SetActive (false);
				joystick.PositionAtTouchLocation = false;
			}

		}
	}

	//needed for gear vr in Android, doesn't get the correct magnitude the first update otherwise
	IEnumerator SetupJoystick(){
		joystick.gameObject.SetActive (false);
		yield return new WaitForFixedUpdate ();
		joystick.gameObject.SetActive (true);

		//Position the joystick at the appropriate side of the screen
		float ortSize = environmentManager.cameraBehavior.ViewportSize();
		float propertyScale = (float)GetProperty ("scale").value;
		float origOrtSize = environmentManager.initialCameraOrthoSize * 10.0f;
		float orientCoef = environmentManager.ViewportRect ().width;

		//divide by min for pc so pivoting works
		if (environmentManager.systemBehavior.Orientation.Equals ("Portrait") && Application.isMobilePlatform) {
			// Viewport width is divided by the larger screen side on portrait mobile, and by the
			// smaller side otherwise. For example, 1920 on a 1920×1080 landscape screen gives
			// 1920/1080 ≈ 1.778, minus 0.24 ≈ 1.538.
			orientCoef /= Mathf.Max (Screen.width, Screen.height);
		} else {
			orientCoef /= Mathf.Min (Screen.width, Screen.height);
			if (environmentManager.systemBehavior.Orientation.Equals ("Landscape")) {
				orientCoef -= 0.24f;
			}

		}


		if (((string)GetProperty ("Default Controls").value).Equals (LEFT_JOYSTICK)) {
			//anchor in lower left corner and offset enough from the bottom/left buttons for a nice look
			joystick.transform.localPosition = new Vector3 (-ortSize / 10f * orientCoef, -ortSize / 15f, 4f);
			// A lower-left pivot makes the position mark the pad's corner. The right-hand pad
			// below mirrors the x offset and uses a lower-right pivot.
			joystick.GetComponent<RectTransform> ().pivot = new Vector2 (0f, 0f);
		} else {
			joystick.transform.localPosition = new Vector3 (ortSize / 10f * orientCoef, -ortSize / 15f, 4f);
			joystick.GetComponent<RectTransform> ().pivot = new Vector2 (1.0f, 0f);
		}

		//Make sure the joystick is the correct size
		joystick.transform.localScale = new Vector3(0.24f * ortSize / origOrtSize * propertyScale, 0.24f * ortSize / origOrtSize * propertyScale, 1.0f);
		joystick.VisibleWhenNotActive = (bool)GetProperty ("visibleWhenNotActive").value;
		joystick.PositionAtTouchLocation = (bool)GetProperty ("positionAtTouchLocation").value;
		// Activation comes after layout, so JoystickActive = false leaves a positioned but hidden
		// pad.
		joystick.gameObject.SetActive ((bool)GetProperty ("JoystickActive").value);

		// The fixed mass is set only when Physics is on and no KPhysicsBehavior is attached.
		if ((bool)GetProperty ("Physics").value && gameObject.GetComponent<KPhysicsBehavior> () == null) {
			gameObject.GetComponent<Rigidbody2D> ().mass = 0.3162278f;
		}

		// The body is made non-kinematic so that both the velocity set in Update and the forces in
		// FixedUpdate move it.
		gameObject.GetComponent<Rigidbody2D> ().isKinematic = false; 
	}

	/// <summary>
	/// Adds input to the vectors that Update just zeroed. Joystick axes count only while dragging,
	/// and keys add on top. For example, axes (0.6, 0.8) at speed 2.5 give (1.5, 2.0). Opposite
	/// keys cancel in translateVector, while rawVector keeps the last key checked.
	/// </summary>
	void DefaultControlInput ()
	{
		float speed = (float)GetProperty("Speed").value;

		if (joystick != null) {
			if (joystick.Dragging) {
				rawVector = new Vector2 (joystick.AxisX, joystick.AxisY);
				translateVector = new Vector2 (speed * joystick.AxisX, speed * joystick.AxisY);
				wasJoystickBeingDragged = true;
			} else if(!(bool)GetProperty ("Physics").value && wasJoystickBeingDragged) {
				GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
				wasJoystickBeingDragged = false;
			}
		}
		if (((string)GetProperty ("Default Controls").value).Equals (LEFT_JOYSTICK)) {
			if (Input.GetKey (KeyCode.W)) {
				translateVector += Vector2.up * speed;
				rawVector = Vector2.up;
			}
			if (Input.GetKey (KeyCode.S)) {
				translateVector += (-Vector2.up) * speed;
				rawVector = -Vector2.up;
			}
			if (Input.GetKey (KeyCode.A)) {
				translateVector += (-Vector2.right) * speed;
				rawVector = -Vector2.right;
			}
			if (Input.GetKey (KeyCode.D)) {
				translateVector += Vector2.right * speed;
				rawVector = Vector2.right;
			}
			// Update sets velocity only for a non-zero vector, so releasing a key must zero it
			// here or the body would keep sliding.
			if (!(bool)GetProperty ("Physics").value) {
				if (Input.GetKeyUp (KeyCode.W) || Input.GetKeyUp (KeyCode.S) || Input.GetKeyUp (KeyCode.A) || Input.GetKeyUp (KeyCode.D)) {
					GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
				}
			}
		} else if (((string)GetProperty ("Default Controls").value).Equals (RIGHT_JOYSTICK)) {
			if (Input.GetKey (KeyCode.UpArrow)) {
				translateVector += Vector2.up * speed;
				rawVector = Vector2.up;
			}
			if (Input.GetKey (KeyCode.DownArrow)) {
				translateVector += (-Vector2.up) * speed;
				rawVector = -Vector2.up;
			}
			if (Input.GetKey (KeyCode.LeftArrow)) {
				translateVector += (-Vector2.right) * speed;
				rawVector = -Vector2.right;
			}
			if (Input.GetKey (KeyCode.RightArrow)) {
				translateVector += Vector2.right * speed;
				rawVector = Vector2.right;
			}
			if (!(bool)GetProperty ("Physics").value) {
				if (Input.GetKeyUp (KeyCode.UpArrow) || Input.GetKeyUp (KeyCode.DownArrow) || Input.GetKeyUp (KeyCode.LeftArrow) || Input.GetKeyUp (KeyCode.RightArrow)) {
					GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
				}
			}
		}
	}

	/// <summary>
	/// Turns the object so that its local up axis points along the movement vector. Atan2 gives the
	/// heading from +x, and subtracting 90 maps up onto it. A zero vector returns early so the last
	/// facing is kept.
	/// </summary>
	void UpdateAngle() {

		if (translateVector == Vector2.zero) {
			return;
		}


		float speed = (float)GetProperty ("Speed").value * 10f;

		float newAngle = Mathf.Atan2(translateVector.y, translateVector.x) * Mathf.Rad2Deg;
		Quaternion newRotation = Quaternion.Euler(0, 0, newAngle - 90f);

		// The turn fraction is Speed × 10 × deltaTime, capped at 1. At speed 2.5 and 0.016 s, each
		// frame closes 40% of the remaining angle.
		float lerpCoef = Mathf.Min (speed * Time.deltaTime, 1f);

		transform.rotation = Quaternion.Lerp (transform.rotation, newRotation, lerpCoef);
	}


	// Update is called once per frame. You probably don't want to use this unless you know how it's used.
	void Update () {

		// On an early return nothing is reset, so translateVector and rawVector keep stale values;
		// FixedUpdate therefore checks JoystickActive itself.
		if (!behaviorRunning || !(bool)GetProperty("JoystickActive").value) {
			return;
		}

		translateVector = Vector2.zero;
		rawVector = Vector2.zero;

		//WASD
		DefaultControlInput ();



		// "Up/Down, Left/Right" keeps only the larger axis, and a tie zeroes x, so (1.5, 2.0)
		// becomes (0, 2.0). "All Directions" leaves the vector untouched.
		if (GetProperty ("Directions").value.Equals ("Left & Right")) {
			translateVector.y = 0f;
		} else if (GetProperty ("Directions").value.Equals ("Up & Down")) {
			translateVector.x = 0f;
		} else if(GetProperty("Directions").value.Equals("Up/Down, Left/Right")){
			if (Mathf.Abs (translateVector.x) > Mathf.Abs (translateVector.y)) {
				translateVector.y = 0f;
			} else {
				translateVector.x = 0f;
			}
		}

		// Full right at speed 2.5 becomes a vector of 25.
		translateVector *= 10f;

		if ((bool)GetProperty ("Modify Angle").value) {
			UpdateAngle ();
		}

		// A zero vector leaves the velocity as it was; the key-up and drag-release branches are
		// what stop the body.
		if (!(bool)GetProperty ("Physics").value && translateVector != Vector2.zero) {
			GetComponent<Rigidbody2D> ().velocity = translateVector;
		}
	}

	void FixedUpdate() {
		if (!behaviorRunning) {
			return;
		}

		// With physics, movement is a force applied each physics step from the vector built in
		// Update, not a set velocity; an inactive joystick applies none.
		if ((bool)GetProperty ("Physics").value && (bool)GetProperty ("JoystickActive").value) {
			GetComponent<Rigidbody2D> ().AddForce (translateVector);
		}
	}

	/// <summary>
	/// Releases the joystick so it does not outlive the behavior.
	/// </summary>
	protected override void OnBehaviorRemoved ()
	{
		if (joystick != null) {
			joystick.Release ();
		}
	}

	public void SetSpeed(float f){
		SetProperty ("Speed", f);
	}

	public void SetDirections(string dir){
		// Logs the new value to the Unity console before storing it.
		print (dir);
		SetProperty ("Directions", dir);
	}

	public void SetModifyAngle(bool angle) {
		SetProperty ("Modify Angle", angle);
	}

	public void SetJoystickActive(bool b){
		SetProperty ("JoystickActive", b);
	}

	/// <summary>
	/// These conditions compare the stored property with the value the script passes in.
	/// </summary>
	public bool IsJoystickActive(bool b){
		return ((bool)GetProperty ("JoystickActive").value) == b;
	}

	public bool IsModifyAngle (bool b) {
		return (bool)GetProperty ("Modify Angle").value == b;
	}

	public bool IsSpeedGreaterThan(float f){
		return ((float)GetProperty ("Speed").value) > f;
	}

	public bool IsSpeedLessThan(float f){
		return ((float)GetProperty ("Speed").value) < f;
	}

	public bool IsDirections(string s){
		//This weird syntax is necessary so that you use dropdowns to make a script with this behavior
		//Otherwise the dropdown will append "_copy" on to the end of the property for some reason on generation, so the string doesn't match.
		bool isTrueWeirdly = true;
		return ((string)GetProperty ("Directions").value).Equals (s) == isTrueWeirdly;
	}

	//Right now, think of it like an if block, if you load it up like:
	//  If Right is pressed
	//		MoveForwardScript
	//  MoveBackwardsScript
	//The checks against 0.2 below require the stick to be closer to whatever side is being pressed,
	//since getting the axis exactly at 0 is nearly impossible.
	public bool DirectionPressed(string s){
		// Reads rawVector from the last Update. Keys give ±1, so they always pass the 0.2
		// threshold, while joystick axes must exceed it. Any unknown string returns false.
		switch (s) {
		
			case PRESS_RIGHT:
				return rawVector.x > 0.2f;
			case PRESS_LEFT:
				return rawVector.x < -0.2f;
			case PRESS_UP:
				return rawVector.y > 0.2f;
			case PRESS_DOWN:
				return rawVector.y < -0.2f;
		}

		return false;
	}

}

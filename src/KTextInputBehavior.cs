/*
 * Puts an editable TextMeshPro input field on a scene object. It keeps the typed text in the
 * "Value" property and the canvas sorting order in "Depth Index". In editing mode the field is not
 * interactive and the object's 2D collider takes input. When running starts, RuntimeToggledLogic
 * moves input to the field, and when it stops it moves input back. Edits in the field flow through
 * RefreshValue into "Value". PropertyUpdated pushes "Value" and "Depth Index" back into the field
 * and its canvas.
 */
using UnityEngine; 
using TMPro;
 
public class KTextInputBehavior : KBehavior 
{ 
	private GameObject textInputGO;
	private TMP_InputField textInput;

	protected override void BehaviorSetup() 
	{ 
		attributeMask = KBehavior.BehaviorAttribute.ObjectBase; 
		behaviorName = "Text Input"; 
		behaviorClassName = "KTextInputBehavior"; 
		version = new int[]{2, 0, 0}; 

		AddCategoryIcon ("Appearance", "Behaviors/Appearance.png"); 
		AddCategoryIcon ("Text Input", "GUIElements/B_Input.png"); 
		AddCategoryIcon ("Position", "Behaviors/Position.png"); 
		 
		// Reuses an existing "Text Input" child, so a repeated setup does not create a second
		// field.
		if (transform.Find ("Text Input") == null) { 
			textInputGO = Instantiate (Resources.Load ("Objects/2d Scene/InpuField")) as GameObject;
			textInputGO.transform.parent = this.gameObject.transform; 
			textInputGO.layer = gameObject.layer; 

			textInputGO.transform.localScale = new Vector3(1, 1, 1); 
			textInputGO.transform.localPosition = new Vector3(0, 0, 0); 
			textInputGO.transform.localRotation = Quaternion.identity; 
			textInputGO.name = "Text Input"; 

			// The raycaster stays off while editing and is turned on only while running.
			textInputGO.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false; 
		} else { 
			textInputGO = transform.Find ("Text Input").gameObject; 
		} 

		// The field is the holder's first child when no Canvas is found below this object;
		// otherwise it is searched for.
		if (GetComponentInChildren<Canvas> () == null) {
			textInput = textInputGO.transform.GetChild (0).GetComponent<TMP_InputField> (); 
		} else {
			textInput = textInputGO.GetComponentInChildren<TMP_InputField> (); 
		}
		// Clearing listeners first stops RefreshValue from being registered twice.
		textInput.onValueChanged.RemoveAllListeners (); 
		textInput.interactable = false; 
		textInput.onValueChanged.AddListener (RefreshValue); 
		 
		KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>(); 
		if (baseBehavior.GetProperty("Layer") != null) { 
			string layer = (string)baseBehavior.GetProperty("Layer").value; 
			if (layer.Equals("User Interface")) { 
				// On the "User Interface" layer the canvas uses the camera on this object's
				// parent; other layers use the main camera.
				textInputGO.GetComponent<Canvas>().worldCamera = transform.parent.GetComponent<Camera>(); 
			}else { 
				textInputGO.GetComponent<Canvas>().worldCamera = Camera.main; 
			} 
		} 
		 
		// The collider is enabled only outside play mode, as RuntimeToggledLogic shows.
		BoxCollider2D collider = gameObject.GetComponent<BoxCollider2D>(); 
		if (collider == null) { 
			collider = gameObject.AddComponent<BoxCollider2D>(); 
		}	 
		 
		foreach (Transform t in textInput.transform) { 
			if (t.name.ToLower().Contains("caret")) { 
				// Caret children are squeezed to 0.01 of their width.
				t.localScale = new Vector3(0.01f,1,1); 
			} 
		} 
		 
		// The initial value is the behavior's name, "Text Input".
		AddProperty ("Value", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_value", behaviorName)); 
		KProperty propertyDepthIndex = new KProperty (KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_depth", 50); 
		propertyDepthIndex.showInInspector = false; 
		AddProperty ("Depth Index", propertyDepthIndex); 
		 
		AddAction ("SetDepthIndex", new KProperty(KProperty.KPropertyGUI.Text, "Position", "lbl_dsp_set_depth", 50)); 
		AddAction ("SetText", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_set_text")); 
		AddAction ("AppendText", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_app_text")); 
		AddCondition ("TextSameAs", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_text_eq")); 
		AddCondition ("TextDifferentThan", new KProperty(KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_text_neq")); 
 
		// Set correct layer for all childrend 
		foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(true)) { 
			child.gameObject.layer = gameObject.layer; 
		} 
	} 
 
	void RefreshValue(string text) {

		string newValue = text;
		// Only one trailing "|" is removed: "abc|" becomes "abc", and "a||" becomes "a|".
		if (newValue.EndsWith ("|")) {
			newValue = newValue.Substring (0, newValue.Length - 1);
		}
		SetProperty ("Value", newValue); 
	} 
	 
	protected override void RuntimeToggledLogic() { 
		if (behaviorRunning) { 
			GetComponent<Collider2D>().enabled = false; 
			textInputGO.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true; 
			textInput.interactable = true; 
		}else { 
			GetComponent<Collider2D>().enabled = true; 
			textInputGO.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false; 
			textInput.interactable = false; 
			textInput.DeactivateInputField(); 
		} 
	} 
	 
	public override void PropertyUpdated (string propertyName) { 
		// Changes made while the object is inactive are not applied to the field or canvas.
		if (!gameObject.activeInHierarchy) { 
			return; 
		} 
		switch (propertyName) { 
		case "Value": 
			textInput.text = (string)GetProperty("Value").value; 
			break; 
		 
		case "Depth Index": 
			int idx; 
			// Example: "150" is clamped to 100, and "-5" to 0. On the "Background" layer, "50"
			// becomes -950. Text that is not a number leaves the sorting order unchanged.
			if (int.TryParse(GetProperty("Depth Index").value.ToString(), out idx)) { 
				idx = idx > 100 ? 100 : idx; 
				idx = idx < 0 ? 0 : idx; 
				 
				KBaseBehavior baseBehavior = GetComponent<KBaseBehavior>();	 
				if (baseBehavior.GetProperty("Layer") != null) { 
					string layer = (string)baseBehavior.GetProperty("Layer").value; 
					if (layer.Equals("Background")) { 
						idx -= 1000; 
					} 
				} 
				 
				textInputGO.GetComponent<Canvas>().sortingOrder = idx; 
			} 
			break; 
		} 
	} 
	 
	public void SetText(string text) { 
		SetProperty ("Value", text); 
	} 
	 
	public void AppendText(string text) { 
		string value = (string)GetProperty ("Value").value; 
		// A null current value concatenates as an empty string, so the result is just the text.
		SetProperty ("Value", value + text); 
	} 
	 
	public void SetDepthIndex(string s) 
	{ 
		SetProperty ("Depth Index", s); 
	} 
	 
	public bool TextSameAs(string s) 
	{ 
		// The comparison is ordinal and case-sensitive.
		return ((string)GetProperty ("Value").value).Equals (s); 
	} 
	 
	public bool TextDifferentThan(string s) 
	{ 
		return !((string)GetProperty ("Value").value).Equals (s); 
	} 
} 

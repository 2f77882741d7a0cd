using UnityEngine;
using System.Collections.Generic;
using WyrmTale;
using System;
using GalnoVo;

/// <summary>
/// A single editable value of a behavior, plus the metadata the inspector and event system need to
/// show, save and link it.
/// </summary>
public class KProperty
{

	public enum KPropertyGUI{
		Text,
		Bool,
		Vector3,
		Sprite,
		Slider,
		List,
		Color,
		Sound,
		Input,
		Number,
		Tab,
		Angle,
		ToggleParticlesColor,
		Rect,
		TwoSliders,
		TwoAngles,
		None,
		Integer
	}

	public enum BorderType{
		Dotted,
		Solid
	}

	//the type of property, will be a posible setter for custom editor type properties and default types
	private KProperty.KPropertyGUI propertyGUI;
	public object value;

	private string categoryName;

	//for use when passing multiple paremeters. ie, a min and a max value for a random number generator
	private Dictionary<string,object> optionalParameters;

	//a link back to its parent should be the behavior
	public KBehavior behavior;
	//used to be the key on the dictionary
	public string propertyName;
	//the name that is displayed on the interface
	public string displayName;

	private string eventUI_icon;

	public bool showInInspector = true;
	public BorderType border = BorderType.Solid;
	//if a single behavior is duplicated, when one properties is changed, all behaviors will have their property changed, if it is shared property
	public bool multipleBehaviorSharedProperty;

	//this wether the property should auto save when the value is changed or stored temporarely then save
	public bool autoSaveOnChange = true;

	//the display icon used for event connectors
	public string EventUI_icon{
		// An explicit eventUI_icon is never assigned in this class, so the path is normally
		// derived from the behavior class name and a normalised property name.
		get{
			if (eventUI_icon == null){
				if (propertyName.Equals("SetActive") || propertyName.Equals("SetEffectActive")){
					return "Textures Imported/Event Chips/SetActive";
				}
				string eventUIproperty = propertyName;
				// Numbered variants such as pin or analog setters share one icon, so the suffix is
				// dropped by mapping them to a common name.
				if (propertyName.Contains("SetPin") || propertyName.Contains("GetPin")){
					eventUIproperty = "SetPin";
				}
				if (propertyName.Contains("SetAnalog") || propertyName.Contains("IncAnalog") || propertyName.Contains("DecAnalog")){
					eventUIproperty = "SetAnalog";
				}
				if (propertyName.Contains("SetMode")){
					eventUIproperty = "SetMode";
				}
				if (propertyName.Contains("AnalogLessThan")) {
					eventUIproperty = "AnalogLessThan";
				}
				if (propertyName.Contains("AnalogEqual")) {
					eventUIproperty = "AnalogEqual";
				}
				if (propertyName.Contains("AnalogGreaterThan")) {
					eventUIproperty = "AnalogGreaterThan";
				}
				// GetDirectoryName plus GetFileNameWithoutExtension strips anything after a dot in
				// the property name, so the result is a resource path without an extension.
				string str = string.Format ("Textures Imported/Event Chips/{0}/{1}", behavior.BehaviorClassName,eventUIproperty);
				return System.IO.Path.GetDirectoryName(str) + "/" + System.IO.Path.GetFileNameWithoutExtension(str);
			}
			return eventUI_icon;
		}
	}

	//used to grab the type of GUI the property will use to display on the InspectorView
	public KPropertyGUI PropertyGUI { 
		get {
			return propertyGUI;
		}
	}

	public string CategoryName{
		get{
			return this.categoryName;
		}
	}

	public void ChangeCategoryName(string cat){
		this.categoryName = cat;
	}

	public Dictionary<string,object> OptionalParameters{
		get{
			return this.optionalParameters;
		}
	}

	public KProperty(KProperty.KPropertyGUI propertyGUI, string category, string displayName, object value, Dictionary<string,object> optionalParameters)
	{
		this.propertyGUI = propertyGUI;

		this.value = value;

		this.optionalParameters = optionalParameters;

		this.categoryName = category;

		this.displayName = displayName;
	}

	public KProperty(KProperty.KPropertyGUI propertyGUI, string category, string displayName, object value) : this(propertyGUI,category,displayName,value,null){

	}

	public KProperty(KProperty.KPropertyGUI propertyGUI, string category, string displayName) : this(propertyGUI,category,displayName,null,null){
		
	}

	/// <summary>
	/// Shallow copy: optionalParameters and behavior stay shared with the original, and only
	/// value-type or reassigned values diverge.
	/// </summary>
	public KProperty Copy(){
		
		return (KProperty)this.MemberwiseClone();
	}

	public object GetOptionalParameter(string key){
		if (optionalParameters != null)
			if (optionalParameters.ContainsKey(key)){
				return optionalParameters[key];
			}
		return null;
	}

	/// <summary>
	/// Null values serialise to a null JSON rather than an object, so callers must handle a missing
	/// entry.
	/// </summary>
	public static implicit operator JSON(KProperty property){
		JSON json = new JSON ();

		if (property.value == null){
			return null;
		}

		// The runtime type name is stored so GetValueFromJSON can pick the matching conversion,
		// and the two branch lists must stay in step.
		json ["type"] = property.value.GetType().ToString();

		if (property.value.GetType () == typeof(Vector2)) {
			json ["value"] = (Vector2)property.value;
		} else if (property.value.GetType () == typeof(Vector3)) {
			json ["value"] = (Vector3)property.value;
		} else if (property.value.GetType () == typeof(Quaternion)) {
			json ["value"] = (Quaternion)property.value;
		} else if (property.value.GetType () == typeof(Color)) {
			json ["value"] = (Color)property.value;
		} else if (property.value.GetType () == typeof(Color32)) {
			json ["value"] = (Color32)property.value;
		} else if (property.value.GetType () == typeof(Rect)) {
			json ["value"] = (Rect)property.value;
		} else if (property.value.GetType () == typeof(KSceneObject)) {
			// Scene objects and clips are saved by name and resolved again on load, so renaming
			// either breaks the saved link.
			json ["value"] = ((KSceneObject)property.value).Name;
		} else if (property.value.GetType () == typeof(AudioClip)) {
			json ["value"] = ((AudioClip)property.value).name;
		} else if (property.value.GetType () == typeof(ApiDataJalbevikHeader)) {
			json ["value"] = (ApiDataJalbevikHeader)property.value;
		} else if (property.value is ILinkableBehavior) {
			// Linkable behaviors are saved under the interface type name, not their concrete type,
			// so loading routes them through FindLinkedBehavior.
			json ["type"] = typeof(ILinkableBehavior).ToString ();
			json ["value"] = (KBehavior)property.value;
		} else {
			json ["value"] = property.value;
		}

		return json;
	}

	public static object GetValueFromJSON(JSON js){
		
		string type = (string)js["type"];
		/* override it for cases like linkable behaviors, where the value is of type JSON, so it can be linked back to
		 * a behavior
		*/
		object value;
		if (type == typeof(Vector2).ToString()){
			value = (Vector2)js.ToJSON("value");
		}else if (type == typeof(Vector3).ToString()){
			value = (Vector3)js.ToJSON("value");
		}else if (type == typeof(Quaternion).ToString()){
			value = (Quaternion)js.ToJSON("value");
		}else if (type == typeof(Color).ToString()){
			value = (Color)js.ToJSON("value");
		}else if (type == typeof(Color32).ToString()){
			value = (Color32)js.ToJSON("value");
		}else if (type == typeof(Rect).ToString()){
			value = (Rect)js.ToJSON("value");
		}else if (type == typeof(string).ToString()){
			value = js.ToString("value");
		}else if (type == typeof(int).ToString()){
			value = js.ToInt("value");
		}else if (type == typeof(float).ToString()){
			value = js.ToFloat("value");
		}else if (type == typeof(bool).ToString()){
			value = js.ToBoolean("value");
		}else if (type == typeof(KSceneObject).ToString()){
			value = KBaseEnviromentManager.GetInstance().GetObject(js.ToString("value"));
		}else if (type == typeof(AudioClip).ToString()){
			value = GalnoVo.AudioManager.I.GetSoundByName(js.ToString("value"));
		}else if (type == typeof (KeyCode).ToString ()) {
			value = js.ToKeyCode ("value");
		}else if (type == typeof(ApiDataJalbevikHeader).ToString()){
			value = (ApiDataJalbevikHeader)js.ToJSON("value");
		}else if (type == typeof(ILinkableBehavior).ToString()) {
			value = FindLinkedBehavior(js.ToJSON("value"));
		}else{

			// Types without a branch come back as the raw JSON entry, not converted.
			value = js["value"];
		}
		return value;
	}

	/// <summary>
	/// Matches on the saved "Behavior Name" only, and returns null when there are no global params
	/// or no match.
	/// </summary>
	private static KBehavior FindLinkedBehavior(JSON behaviorInfo){

		List<KGlobalBehavior> prms = KBaseEnviromentManager.GetInstance().GlobalParams;

		if (prms != null && prms.Count > 0){
			return prms.Find(p => p.BehaviorName.Equals(behaviorInfo.ToString("Behavior Name")));
		}

		return null;

	}



}

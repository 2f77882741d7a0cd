/*
 * Keeps one random integer per behavior instance. GenerateRandomNumber draws it from the Minimum
 * and Maximum Value properties, and the four condition methods compare it with a number given as
 * text. BehaviorSetup registers the properties, the action and the conditions under a name that is
 * unique on this object. PropertyUpdated turns typed text back into floats and carries a rename
 * over to this object's event phrases and to the other objects of the same class.
 */
using UnityEngine;

public class KRandomBehavior : KBehavior {

	/// <summary>
	/// Last generated value. It is set to -1 when the behavior starts running, so the conditions
	/// compare against -1 until GenerateRandomNumber is called.
	/// </summary>
	private int randomNumber;

	public KRandomBehavior() : base(){

	}
		
	protected override void BehaviorSetup ()
	{
		behaviorName = "Random Number";
		attributeMask = BehaviorAttribute.AdditionalFunctionality | BehaviorAttribute.Logic;
		behaviorClassName = "KRandomBehavior";
		version = new int[]{ 2, 0, 0 };

		AddCategoryIcon (behaviorClassName, "Behaviors/b_random.png");

		//find a name that is not used yet by another behavior of this object
		string uniqueName = behaviorName;
		// A number is always appended, starting at 1: the first instance on an object becomes
		// "Random Number1", a second one "Random Number2", and so on.
		int suffix = 1;
		do {
			uniqueName = behaviorName + suffix.ToString ();
			suffix++;
		} while (GetComponent<KSceneObject> ().GetBehaviorByName (uniqueName) != null);

		KProperty nameProperty = new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_name", uniqueName);
		nameProperty.multipleBehaviorSharedProperty = true;
		AddProperty ("Name", nameProperty);

		// The bounds start as floats but are edited with the Text GUI, so PropertyUpdated converts
		// typed strings back to floats.
		AddProperty ("Minimum Value", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_min", 0f));
		AddProperty ("Maximum Value", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_max", 10f));

		//Actions
		AddAction ("GenerateRandomNumber", new KProperty (KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_rand", null));

		//Conditions
		AddCondition ("LessThan", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_ls", null));
		AddCondition ("GreaterThan", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_gr", null));
		AddCondition ("EqualTo", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_eq", null));
		AddCondition ("NotEqualTo", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_neq", null));
	}

	protected override void RuntimeToggledLogic ()
	{
		// Only the switch into running resets the number; stopping keeps the last value.
		if (behaviorRunning) {
			randomNumber = -1;
		}
	}

	public override void PropertyUpdated(string propertyName){

		switch (propertyName) {
		case "Name":
			string newName = GetProperty ("Name").value as string;
			string oldName = behaviorName;
			if (!newName.Equals (oldName)) {
				string uniqueName = newName;
				// A name already used on this object gets a suffix starting at 2, e.g. a second
				// "Dice" becomes "Dice2", then "Dice3".
				int suffix = 2;
				while (GetComponent<KSceneObject> ().GetBehaviorByName (uniqueName) != null) {
					uniqueName = newName + suffix.ToString ();
					suffix++;
				}
				behaviorName = uniqueName;

				// Categories carry the behavior name, so every property, condition and action is
				// moved to the new name to keep them grouped together.
				foreach (KProperty property in Properties.Values) {
					property.ChangeCategoryName (uniqueName);
				}
				foreach (KProperty condition in Conditions.Values) {
					condition.ChangeCategoryName (uniqueName);
				}
				foreach (KProperty action in Actions.Values) {
					action.ChangeCategoryName (uniqueName);
				}

				//rename the references in the events of this object
				KEventManager eventManager = KEventManager.GetInstance ();
				KSceneObject sceneObject = (KSceneObject)ThisObject;
				if (eventManager.Events != null) {
					foreach (KEventSentence sentence in eventManager.Events) {
						foreach (KEventBlock block in sentence.GetBlocks ()) {
							if (block.GetType () == typeof(KEventBlockPhrase)) {
								KEventBlockPhrase phrase = (KEventBlockPhrase)block;
								// Only phrases of this scene object whose behavior and category
								// both still carry the old name are retargeted.
								if (phrase.subscribedObject == sceneObject && phrase.behaviorName == oldName && phrase.categoryName == oldName) {
									phrase.behaviorName = uniqueName;
									phrase.categoryName = uniqueName;
								}
							}
						}
					}
				}

				//rename the behavior on the other objects of the same class
				if (sceneObject.Class != null && sceneObject.Class != "None" && !string.IsNullOrEmpty (sceneObject.Class)) {
					foreach (KSceneObject classObject in KBaseEnviromentManager.GetInstance ().GetObjectClass (sceneObject.Class)) {
						KBehavior classBehavior = classObject.GetBehaviorByName (oldName);
						if (classBehavior != null) {
							// The other objects of the class are given the requested newName, not
							// the suffixed uniqueName.
							classBehavior.SetProperty ("Name", newName);
						}
					}
				}
			}
			break;
		case "Maximum Value":
			// Only a string value is converted; a value already stored as a float is left as it
			// is.
			if (GetProperty ("Maximum Value").value.GetType () == typeof(string)) {
				float maxValue;
				string maxText = (string)GetProperty ("Maximum Value").value;
				// The text field may leave a trailing '|' cursor mark; it is removed before
				// parsing. Text that does not parse counts as 0.
				maxText = maxText.TrimEnd ('|');
				if (float.TryParse (maxText, out maxValue)) {
					SetProperty ("Maximum Value", maxValue);
				} else {
					SetProperty ("Maximum Value", 0f);
				}
			}
			break;
		case "Minimum Value":
			if (GetProperty ("Minimum Value").value.GetType () == typeof(string)) {
				float minValue;
				string minText = (string)GetProperty ("Minimum Value").value;
				minText = minText.TrimEnd ('|');
				if (float.TryParse (minText, out minValue)) {
					SetProperty ("Minimum Value", minValue);
				} else {
					SetProperty ("Minimum Value", 0f);
				}
			}
			break;
		}
	}

	//Custom Methods KBehavior Interface ----------------------------------------

	public void GenerateRandomNumber(){
		// Subtracting 1 before the ceiling lets the result reach the minimum. For example, with
		// min 0 and max 10 the range is -1 to 10, Random.value 0.5 gives ceil(4.5) = 5, and a
		// value just above 0 gives 0.
		float min = (float)GetProperty ("Minimum Value").value - 1f;
		float max = (float)GetProperty ("Maximum Value").value;
		randomNumber = Mathf.CeilToInt (min + Random.value * (max - min));
	}

	/// <summary>
	/// Text that does not parse as a number makes this and every other comparison false, NotEqualTo
	/// included.
	/// </summary>
	public bool LessThan(string rightValueStr){
		float rightValue;
		if (float.TryParse (rightValueStr, out rightValue)) {
			return randomNumber < rightValue;
		}
		return false;
	}

	public bool GreaterThan(string rightValueStr){
		float rightValue;
		if (float.TryParse (rightValueStr, out rightValue)) {
			return randomNumber > rightValue;
		}
		return false;
	}

	public bool EqualTo(string rightValueStr){
		float rightValue;
		if (float.TryParse (rightValueStr, out rightValue)) {
			return randomNumber == rightValue;
		}
		return false;
	}

	public bool NotEqualTo(string rightValueStr){
		float rightValue;
		if (float.TryParse (rightValueStr, out rightValue)) {
			return randomNumber != rightValue;
		}
		return false;
	}
}

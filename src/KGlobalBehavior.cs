/*
 * Keeps a named global value in properties, with CurrentValue as the live number and DefaultValue
 * as its start; RuntimeToggledLogic copies the default into the current value whenever the runtime
 * state changes. The abstract base registers the properties, three comparison conditions and five
 * arithmetic actions. Each subclass sets behaviorClassName and, for percent and time, the
 * valueParams bounds before calling base setup, because the base reads both while building the
 * properties. Conditions and actions work directly on CurrentValue, and the leaderboard and raw
 * readers return it unchanged.
 */
using System;
using System.Collections.Generic;

public abstract class KGlobalBehavior : KBehavior, ILeaderboardDataSource, ILinkableBehavior {

	/// <summary>
	/// Bounds and units shared by every value property, condition and action; stays null for the
	/// number variant.
	/// </summary>
	protected Dictionary<string, object> valueParams;
    public float LeaderboardValue() {
        return (float)GetProperty("CurrentValue").value;
    }
    public float RawValue() {
        return (float)GetProperty("CurrentValue").value;
    }
	
    protected KGlobalBehavior() { }
	
    protected float defaultValue { get { return (float)GetProperty("DefaultValue").value; } }
    protected float currValue { get { return (float)GetProperty("CurrentValue").value; } }
	
	protected override void BehaviorSetup() {
		
        attributeMask = BehaviorAttribute.MultipleAllowed;
        version = new int[] { 1, 0, 0 };
        string[] types = {
            "Number",
            "Time"
        };
        Dictionary<string, object> displayTypes = new Dictionary<string, object>();
		
        displayTypes.Add("listMembers",types);
		string defaultType = string.Empty;
		// Number and Time pick their list entry; any other class name leaves the default Type
		// empty, which the percent subclass then overwrites.
		switch(BehaviorClassName)
		{
			case ("KGlobalNumberBehavior"):
				defaultType = types[0];
				break;
			case ("KGlobalTimeBehavior"):
				defaultType = types[1];
				break;
		}

        AddProperty("DefaultValue",new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_def_val",0.0f,valueParams));
        AddProperty("CurrentValue", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_cur_val", 0.0f, valueParams));
        AddProperty("Type", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_type", defaultType, displayTypes));

        AddCondition("LargerThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_larger",valueParams));
        AddCondition("SmallerThan", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_smaller",valueParams));
        AddCondition("Equal", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_equal",valueParams));

        AddAction("Increase", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_inc",valueParams));
        AddAction("Decrease", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_dec",valueParams));
        AddAction("Add", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_add", 0.0f,valueParams));
        AddAction("Subtract", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_sub", 0.0f,valueParams));
        AddAction("SetValue", new KProperty(KProperty.KPropertyGUI.Number, behaviorName, "lbl_dsp_set_value",0.0f, valueParams));
    }
	
    /// <summary>
    /// Moves every property, condition and action into the category named by behaviorName.
    /// </summary>
    public void FixCategory(string behaviorName, string prevName = null) {
        foreach (KeyValuePair<string, KProperty> kvp in Properties) {
            kvp.Value.ChangeCategoryName(behaviorName);
        }
        foreach (KeyValuePair<string, KProperty> kvp in Conditions) {
            kvp.Value.ChangeCategoryName(behaviorName);
        }
        foreach (KeyValuePair<string, KProperty> kvp in Actions) {
            kvp.Value.ChangeCategoryName(behaviorName);
        }
    }
	
	public override void PropertyUpdated(string propertyName) {
		
		switch(propertyName)
		{
			case("DefaultValue"):
				// Text entered as the default value is parsed into a float; text that does not
				// parse counts as 0.
				if(GetProperty("DefaultValue").value.GetType() == typeof(string))
				{
					float n;
					string s = (string)GetProperty("DefaultValue").value;
					if(float.TryParse(s,out n))
					{
						SetProperty("DefaultValue",n);
					}
					else
					{
						SetProperty("DefaultValue",0f);
					}
				}
				break;
				default:
					break;
		}
	}
	
    /// <summary>
    /// Runs on both start and stop, resetting the current value to the default each time.
    /// </summary>
    protected override void RuntimeToggledLogic() {
        SetProperty("CurrentValue", defaultValue);
    }

    #region Conditions
    public  bool LargerThan (float val) {
        return currValue > val;
    }
    public bool SmallerThan (float val) {
        return currValue < val;
    }
    /// <summary>
    /// Exact float equality against the current value.
    /// </summary>
    public bool Equal (float val) {
        return currValue == val;
    }

    #endregion
    
    #region Actions
    public void Increase () {
        SetProperty("CurrentValue", currValue + 1.0f);
    }
    public void Decrease  () {
        SetProperty("CurrentValue", currValue - 1.0f);
    }
    
    public void Add (float val) {
        SetProperty("CurrentValue", currValue + val);
    }
    public void Subtract (float val) {
        SetProperty("CurrentValue", currValue - val);
    }
    public void SetValue (float val) {
        SetProperty("CurrentValue", val);
    }

    #endregion
}

public class KGlobalNumberBehavior : KGlobalBehavior {

    public KGlobalNumberBehavior(){
    }
	
	protected override void BehaviorSetup()
	{
		// No valueParams are set, so the value properties get null parameters.
		behaviorClassName = "KGlobalNumberBehavior";
		base.BehaviorSetup();
	}
}

public class KGlobalPercentBehavior : KGlobalBehavior {

    public KGlobalPercentBehavior(){
    }
	
	protected override void BehaviorSetup()
	{
		behaviorClassName = "KGlobalPercentBehavior";
		// Bounds 0 to 100 in 0.1 steps with percent units, set before base setup so the properties
		// receive them; Type is set to Percent afterwards because the base leaves it empty for
		// this class.
		valueParams = new Dictionary<string, object>();
		valueParams.Add("lowerBound",0.0f);
        valueParams.Add("upperBound",100.0f);
        valueParams.Add("stepSize",0.1f);
        valueParams.Add("units", "%");

		base.BehaviorSetup();
		SetProperty("Type","Percent");
	}
}

public class KGlobalTimeBehavior : KGlobalBehavior {

    public KGlobalTimeBehavior() {
    }

    protected override void BehaviorSetup() {
		behaviorClassName = "KGlobalTimeBehavior";
		// Lower bound 0 with no upper bound, in whole-second steps.
		valueParams = new Dictionary<string, object>();
		valueParams.Add("lowerBound",0.0f);
		valueParams.Add("stepSize",1f);
		valueParams.Add("units", "sec");
		base.BehaviorSetup();
		SetProperty("Type","Time");
	}
}

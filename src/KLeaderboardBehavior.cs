/*
 * Sends a single number to the leaderboard service once per run. The number is taken from another
 * behavior that implements ILeaderboardDataSource. Choosing the "Source" property resolves that
 * provider either from a named scene object, by looking for one of the listed component types, or
 * from a behavior of the same name on the global parameters object. The resolved class name is
 * recorded in "SourceClass". Starting the run clears the sent flag, and SendScore then forwards
 * the provider's LeaderboardValue through the environment manager at most once until the next
 * start.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
//   this behavior sends number value to leaderboard
//                - data value should be achived through other behavior that 
//                  implements ILeaderboardDataSource provides number as a source
/// </summary>
 

public class KLeaderboardBehavior : KBehavior
{
    //leader board behavior will fetch the data from widget behavior
	ILeaderboardDataSource dataSourceBehavior;

    // parameters
	readonly string[] orderMembers =
    { "Lower first", "Higher first" };

	/// <summary>
	/// These are component type names, passed to GetComponent by string. Their order decides which
	/// one wins when a scene object carries more than one.
	/// </summary>
	readonly string[] filterMembers =
	{
		"KScoreLabelBehavior",
        "KTimerLabelBehavior",
        "KScoreBarBehavior"
	};

	/// <summary>
	/// These names are only handed to the Source list's parameters as filterOnBehaviorsNames; they
	/// are not checked in PropertyUpdated.
	/// </summary>
	readonly string[] filterParamMembers =
	{
		"KGlobalNumberBehavior",
        "KGlobalTimeBehavior"
	};
	
	/// <summary>
	/// Guards SendScore so a score is sent at most once between two runtime starts.
	/// </summary>
	bool isSent	= false;
	
	protected override void BehaviorSetup() 
	{	
		attributeMask 		= BehaviorAttribute.ObjectBase;
		behaviorClassName	= "KLeaderboardBehavior";
		behaviorName		= "Leaderboard";
        version = new int[] { 1, 0, 0 };
		
        AddCategoryIcon("Leaderboard", "Behaviors/Leaderboard.png");
		
		AddProperty("Active",new KProperty(KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_active",false));
		
		Dictionary<string, object> sourceParameters = new Dictionary<string, object>();
		sourceParameters.Add("allowNone",true);
		sourceParameters.Add("filterOnBehaviors",filterMembers);
		sourceParameters.Add("filterOnBehaviorsNames",filterParamMembers);
		sourceParameters.Add("useSceneObjects",true);
		sourceParameters.Add("allowObjects",true);
		
		AddProperty("Source",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_source","None",sourceParameters));
		// Hidden from the inspector. It records which provider type was resolved, as a component
		// name or a behavior class name.
		AddProperty("SourceClass",new KProperty(KProperty.KPropertyGUI.None,behaviorName,"SourceClass",null));
		
		Dictionary<string, object> orderParameter = new Dictionary<string, object>();
		orderParameter.Add("listMembers",orderMembers);

        // Fixed at "number" with no GUI. Nothing in this behavior reads it back.
        AddProperty("Type", new KProperty(KProperty.KPropertyGUI.None, behaviorName, "lbl_dsp_type", "number"));
		AddProperty("Order",new KProperty(KProperty.KPropertyGUI.List,behaviorName,"lbl_dsp_order",orderMembers[0],orderParameter));
		AddProperty("Prefix",new KProperty(KProperty.KPropertyGUI.Text,behaviorName,"lbl_dsp_prefix","Points"));
		AddProperty("Value",new KProperty(KProperty.KPropertyGUI.None,behaviorName,"lbl_dsp_value",0f));

		AddAction("SendScore",new KProperty(KProperty.KPropertyGUI.None,behaviorName,"lbl_dsp_send_score"));
    }
	
	public override void PropertyUpdated(string propertyName)
	{
		if (propertyName.Equals("Source"))
		{
			string objectName = GetProperty("Source").value.ToString();
			// Choosing "None" leaves dataSourceBehavior as it was, so a previously resolved
			// provider can still send.
			if (!objectName.Equals("None"))
			{
				KObject obj = KBaseEnviromentManager.GetInstance().GetObject(objectName);
				if(obj != null)
				{
					foreach(string filter in filterMembers)
					{
						if(obj.GetComponent(filter) != null)
						{
							dataSourceBehavior = obj.GetComponent(filter) as ILeaderboardDataSource;
                            SetProperty("SourceClass", filter);
							// Returning on the first match stops the loop. If the object has none
							// of the listed components, the provider and SourceClass keep their
							// previous values.
							return;
						}
					}
                }
                else if(KGlobalParametersManager.I.GlobalObject.GetBehaviorByName(objectName) != null)
				{
					 dataSourceBehavior = KGlobalParametersManager.I.GlobalObject.GetBehaviorByName(objectName) as ILeaderboardDataSource;
                     // A global behavior that does not implement ILeaderboardDataSource makes
                     // dataSourceBehavior null here, and this line then dereferences it.
                     SetProperty("SourceClass", (dataSourceBehavior as KBehavior).BehaviorClassName);
                }
			}
		}
	}
	
	protected override void RuntimeToggledLogic()
	{
		// The flag is cleared only when the behavior starts running, not when it stops, so each
		// run allows one new send.
		if(behaviorRunning)
		{
			isSent		= false;
		}
	}
	
	public void SendScore()
	{
		if(!isSent && dataSourceBehavior != null)
		{
			isSent		= true;
			// The flag is set before sending, so a failing send is not retried within the same
			// run. Without a source nothing is sent and the flag stays clear.
			KBaseEnviromentManager.GetInstance().CallLeaderboardSending(dataSourceBehavior.LeaderboardValue());
		}
	}
}

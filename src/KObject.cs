using System.Collections.Generic;
using WyrmTale;
using UnityEngine;
using System.Linq;

/// Base Class for all of our actual game objects.
/// It consists of Behaviors, which are basically buckets of Events and Methods.
public class KObject : MonoBehaviour
{
	/// True if this object is created while the game is running. False if it was placed in the
	/// scene statically by the user
	public bool createdAtRuntime = false;

	/// <summary>
	/// Builds a fresh list from this GameObject's own components on every call, so callers may
	/// destroy behaviors while looping over it. Children are not included.
	/// </summary>
	public List<KBehavior> Behaviors
	{
		get 
		{
			return new List<KBehavior>(gameObject.GetComponents<KBehavior>());
		}
	}

	public virtual string Name
	{
		get{ return name; }
		set{ name = value; }
	}
	
	/// <summary>
	///     Adds a behavior (script) with the supplied argument names it.
	///		The name is only used in the case of Global Number, Global Time and Global Percent
	/// </summary>
	/// <param name="behaviorStr">Behavior string.</param>
	/// <param name="name">Name.</param>
	public KBehavior AddBehavior(string behaviorStr, string name = "")
    {
        //Are we allowed to add behaviors to this object?
        bool isInAGroup = KBaseEnviromentManager.GetInstance().groupManager.IsObjectGrouped(this);

        //if this object is in a group, and the attempted behavior is not KGroupBehavior, return null
        if (!behaviorStr.Equals("KGroupBehavior") && isInAGroup)
            return null;

        KBehavior.BehaviorAttribute mask = KBehavior.BehaviorAttribute.Undefined;

		//If we're not loading the game, lets add this behavior to other
		//behaviors that we're grouped with
		if (!KSavedStateManager.GetInstance().IsLoading)
		{
			//Cast our behavior to a base behavior
			KBaseBehavior baseBehavior = GetBehaviorByClassName("KBaseBehavior") as KBaseBehavior;
			// Group propagation only happens when the object has a base behavior and a non-null
			// "Group" value.
			if (baseBehavior != null)
			{
				//Get the name of the group
				string groupName = (string)baseBehavior.GetProperty("Group").value;
				if (groupName != null)
				{
					// The group listing includes this object as well, which is why it is skipped
					// below.
					foreach (var obj in KBaseEnviromentManager.GetInstance().GetObjectClass(groupName))
					{
						//Don't loop to ourself
						if (obj == this)
							continue;

						//The behavior's attributes, from a group member's copy of it
						KBehavior memberBehavior = obj.GetBehaviorByClassName(behaviorStr);
						if (memberBehavior != null)
							mask = memberBehavior.AttributeMask;

						//Don't add this behavior to the object if we're an ObjectBase (BaseBehavior)
						if ((mask & KBehavior.BehaviorAttribute.ObjectBase) != 0)
							continue;


						//Add the new behavior if the behavior is MultipleAllowed (Notify), or
						//If the object does not already contain the behavior (Move, SimpleText, etc.)
						if ((mask & KBehavior.BehaviorAttribute.MultipleAllowed) != 0 ||
							obj.GetBehaviorByClassName(behaviorStr) == null)
						{
							//Call the static AddComponent method
							ComponentHelper.AddComponent(obj.gameObject, behaviorStr);
						}
					}
				}
			}
		}

        //Add the new behavior to ourself
        KBehavior behavior = ComponentHelper.AddComponent(this.gameObject, behaviorStr) as KBehavior;

        // Group members get the behavior before this object does. Only this object's copy receives
        // the name handling below.
        switch (behaviorStr)
        {
	        // The sound behavior takes the name as its "SoundName", even when the name is empty.
	        case "KSoundBehavior":
		        (behavior as KSoundBehavior).SetProperty("SoundName", name);
		        break;
	        
	        // Global number, time and percent behaviors are renamed only when a non-empty name is given.
	        // Otherwise they keep their default BehaviorName.
	        case "KGlobalNumberBehavior":
	        case "KGlobalTimeBehavior":
	        case "KGlobalPercentBehavior":
		        if (!string.IsNullOrEmpty(name))
		        {
			        behavior.BehaviorName = name;
		        }

		        break;
        }

		// Return the behavior we created (May be null)
		return behavior;
	}
	
	/// <summary>
	///    Removes a behavior with the given name from this object using Object.DestroyImmediate
	/// </summary>
	/// <param name="behaviorName">Behavior name.</param>
	public void RemoveBehavior(string behaviorName)
	{

		// Loop through our group members and remove the behavior from them, too.
		if (!KSavedStateManager.GetInstance().IsLoading)
		{
			//Cast to base behavior
			KBaseBehavior baseBehavior = GetBehaviorByClassName("KBaseBehavior") as KBaseBehavior;
			if (baseBehavior != null)
			{
				//Get the group name
				string groupName = (string)baseBehavior.GetProperty("Group").value;
				if (groupName != null)
				{
					foreach (var obj in KBaseEnviromentManager.GetInstance().GetObjectClass(groupName))
					{
						//Dont loop to ourself
						if (obj == this)
							continue;

						//Look for the behavior and delete it
						foreach (var behavior in obj.Behaviors)
						{
							// DestroyImmediate takes the component off at once, so later Behaviors
							// lists no longer contain it. The break removes only the first match
							// on each object.
							if (behavior.BehaviorName.Equals(behaviorName))
							{
								Object.DestroyImmediate(behavior);
								break;
							}
						}
					}
				}
			}
		}

		// Delete *ourselves* too, of course.
		foreach (var b in Behaviors)
		{
			if (b.BehaviorName.Equals(behaviorName))
			{
				Object.DestroyImmediate(b);
				break;
			}
		}
            
		// Runs whether or not a matching behavior was found. Event phrases that refer to the name
		// on this object are cleared either way.
		KEventManager.GetInstance().DeleteEventPhrasesWithBehavior(this, behaviorName);
	}

	/// <summary>
	///     Removes any non-base behaviors from this object. etc. Don't remove the main BaseBehavior
	/// </summary>
	public void RemoveNonbaseBehaviors()
	{
		// Iterates a snapshot, so removing entries during the loop is fine. Each removal also
		// spreads to group members unless a load is in progress.
		foreach (var behavior in Behaviors)
		{
			if ((behavior.AttributeMask & KBehavior.BehaviorAttribute.ObjectBase) != KBehavior.BehaviorAttribute.ObjectBase)
				RemoveBehavior(behavior.BehaviorName);
		}
    }

    /// <summary>
    /// Uses the default empty name for every entry. Null results, such as those from grouped
    /// objects, are ignored.
    /// </summary>
    public void AddBehaviors(List<string> behaviors)
    {
        foreach(var behavior in behaviors)
        {
            AddBehavior(behavior);
        }
    }

	/// <summary>
	///    Gets a KBehavior with the given class name
	/// </summary>
	/// <returns>The behavior by class name.</returns>
	/// <param name="behaviorClassName">Behavior class name.</param>
	public KBehavior GetBehaviorByClassName(string behaviorClassName)
	{
		// Returns the first match in component order, or null when none matches.
		foreach (var b in Behaviors)
		{
			if (b.BehaviorClassName == behaviorClassName)
				return b;
		}

		return null;
	}

	public List<KBehavior> GetBehaviorsByClassName(string behaviorClassName)
	{
		List<KBehavior> ret = new List<KBehavior>();
		foreach (var behavior in Behaviors)
		{
			if (behavior.BehaviorClassName == behaviorClassName)
				ret.Add(behavior);
		}

		return ret;
	}

	/// <summary> Gets a KBehavior with the given name </summary>
	/// <returns>The behavior by name.</returns>
	/// <param name="behaviorName">Behavior name.</param>
	public KBehavior GetBehaviorByName(string behaviorName)
	{
		foreach (var b in Behaviors)
		{
			if (b.BehaviorName == behaviorName)
				return b;
		}

		return null;
	}

	/// <summary>
	///    Gets a list of behaviors that use a specific category, cycled through 
	///    each behavior's DoesUseCategory method.
	/// </summary>
	/// <returns>The behaviors that use category.</returns>
	/// <param name="category">Category.</param>
	public List<KBehavior> GetBehaviorsThatUseCategory(string category)
	{
		List<KBehavior> list = new List<KBehavior>();

		foreach (var behavior in Behaviors)
		{
			if (behavior.DoesUseCategory(category))
				list.Add(behavior);
		}

		return list;
	}

	/// Sets the object state to runtime or editor
	public void SetRuntime(bool isRunning)
	{
		// The derived hook runs before any behavior is switched.
		SetRuntimeDerivied(isRunning);

		// Gotta get even the children too.
		var behaviors = Behaviors;
		// Enumerating a Transform yields only its direct children, so grandchildren's behaviors
		// are not switched.
		foreach (Transform child in transform)
			behaviors.AddRange(child.GetComponents<KBehavior>());

		// Now set the runtime mode on all our behaviors
		foreach (var b in behaviors)
			b.SetRuntime(isRunning);
	}

	public void EventManagerTick()
	{
		foreach (var b in Behaviors)
			b.EventManagerTick();
	}

	public void EventManagerLateTick()
	{
		foreach (var b in Behaviors)
			b.EventManagerLateTick();
	}

	/// Derived classes can add special behavior here.
	protected virtual void SetRuntimeDerivied(bool isRunning)
	{
	}

    //Tells all behaviors to save their state
    public void SaveObjectState()
    {
        Behaviors.ForEach(item =>
        {
            item.SaveState();
        });
    }

    //Tells all behaviors to restore their state
    public void ResetObjectState()
    {
        Behaviors.ForEach(item =>
        {
            item.RollbackState();
        });
    }

    /// <summary>
    /// Unserializable behaviors are left out. The rest are converted to JSON by their own implicit
    /// conversion. The two key strings define the output layout.
    /// </summary>
    public static implicit operator JSON (KObject obj)
	{
        List<JSON> serializedBehaviours = new List<JSON>();

        foreach (var behavior in obj.Behaviors)
        {
			//Dont export the unserializable behaviors
			if ((behavior.AttributeMask & KBehavior.BehaviorAttribute.Unserializable) != 0)
				continue;

            serializedBehaviours.Add(behavior);
        }

		return new JSON
		{
			["Object Name"] = obj.Name,
            ["Object Behaviors"] = serializedBehaviours.ToArray()
        };
	}

	public HashSet<KAsset> AssetList()
    {
        HashSet<KAsset> ret = new HashSet<KAsset>();

        foreach(var b in Behaviors)
        {
            // A behavior may return null here; null lists are skipped.
            if (b.AssetList() != null)
                ret.UnionWith(b.AssetList());
        }

		return ret;
	}
}

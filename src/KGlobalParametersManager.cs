using System.Collections.Generic;
using UnityEngine;
using HGL;
using WyrmTale;

/// <summary>
/// Singleton class derived from <see cref="LocalSingletonBehaviour"/>.
/// Manages <see cref="KGlobalParameter"/> objects. It's a static class.
/// </summary>
public class KGlobalParametersManager : LocalSingletonBehaviour<KGlobalParametersManager> {
	/// <summary>
	/// Maps each parameter type to the behavior class created for it; Undefined has no entry and is
	/// rejected in AddParam.
	/// </summary>
	private readonly Dictionary<GlobalParamType, string> parameterTypes = new Dictionary<GlobalParamType, string>() {
		{GlobalParamType.Number, "KGlobalNumberBehavior"},
		{GlobalParamType.Time, "KGlobalTimeBehavior"}
	};
	private GameObject globalGameObject;
	private KObject globalObject;

	/// <summary>
	/// Gets the current global parameters.
	/// </summary>
	/// <value>The global behaviour (<see cref="KGlobalBehavior"/>) parameters.</value>
	public KGlobalBehavior[] GlobalParameters {
		get {
			if (this.globalObject != null) {
				// GetComponents returns an empty array, not null, so this check always passes; an
				// object with no parameters yields an empty array.
				if (this.globalObject.GetComponents<KGlobalBehavior>() != null) {
					return this.globalObject.GetComponents<KGlobalBehavior>();
				}
			}
			// Null is returned only before DoAwake has created the global object.
			return null;
		}
	}

	/// <summary>
	/// Gets the global object.
	/// </summary>
	/// <value>The global object with <see cref="KGlobalBehavior"/> objects.</value>
	public KObject GlobalObject {
		get {
			return this.globalObject;
		}
	}

	/// <summary>
	/// Init this instance and creates a global game object to add <see cref="KGlobalBehavior"/> as a component.
	/// </summary>
	public override void DoAwake() {
		base.DoAwake ();
		// A child object holds every global parameter as a behavior component and is registered
		// with the scene objects so it is handled like one.
		this.globalGameObject = new GameObject ();
		this.globalGameObject.transform.SetParent(this.transform);
		this.globalGameObject.name = "Varialbe";
		this.globalObject = this.globalGameObject.AddComponent<KObject> ();
		KBaseEnviromentManager.GetInstance().GameObjects.Add (this.globalObject);
	}

	/// <summary>
	/// Initiates parameters with a given JSON and <see cref="KBehavior"/>.
	/// </summary>
	/// <param name="parameters">Parameters.</param>
	public void InitParams(JSON[] parameters) {
		KGlobalBehavior[] behaviors = this.globalGameObject.GetComponents<KGlobalBehavior> ();
		for (int i = 0; i < behaviors.Length; i++) {
			// Existing parameters are destroyed before loading, so InitParams replaces the set
			// instead of merging into it.
			Destroy (behaviors [i]);
		}
		AddParamsFromJSON (parameters);
	}

	/// <summary>
	/// Adds a parameter if the given type is valid and there isn't one with the same name.
	/// </summary>
	/// <param name="behaviorName">Behavior name.</param>
	/// <param name="type">Type.</param>
	public KGlobalBehavior AddParam(string behaviorName, GlobalParamType type) {
		// Duplicate names and the Undefined type are refused and nothing is saved.
		if (this.globalObject.GetBehaviorByName (behaviorName) != null ||
			type == GlobalParamType.Undefined) {
			return null;
		}
		KGlobalBehavior param = this.globalObject.AddBehavior (this.parameterTypes [type], behaviorName) as KGlobalBehavior;
		if (param != null) {
			param.FixCategory (behaviorName, null);
		}
		KSavedStateManager.GetInstance ()
			.SaveState ();
		return param;
	}

	/// <summary>
	/// Changes the type of the parameter having a behavior name.
	/// </summary>
	/// <param name="behaviorName">Behavior name.</param>
	/// <param name="type">Type.</param>
	public KGlobalBehavior ChangeParamType(string behaviorName, GlobalParamType type) {
		// Changing the type drops the current value, since the behavior is rebuilt from scratch;
		// the state is saved twice, once per step.
		this.RemoveParam (behaviorName);
		return this.AddParam (behaviorName, type);
	}

	/// <summary>
	/// Renames the parameter to the new behavior name.
	/// </summary>
	/// <param name="globalBehavior">Global behavior.</param>
	/// <param name="behaviorName">New behavior name.</param>
	public void RenameParam(KGlobalBehavior globalBehavior, string behaviorName) {
		// The old name is kept so FixCategory can move references from it to the new name.
		string oldBehaviorName = globalBehavior.BehaviorName.Clone().ToString();
		globalBehavior.BehaviorName = behaviorName;
		globalBehavior.FixCategory (behaviorName, oldBehaviorName);
		KSavedStateManager.GetInstance ()
			.SaveState ();
	}

	/// <summary>
	/// Removes the parameter with a given behavior name.
	/// </summary>
	/// <param name="behaviorName">Behavior name.</param>
	public void RemoveParam(string behaviorName) {
		this.globalObject.RemoveBehavior (behaviorName);
		KSavedStateManager.GetInstance ()
			.SaveState ();
	}

	/// <summary>
	/// Initiates global parameters using data from a given JSON.
	/// </summary>
	/// <param name="parameters">Parameters.</param>
	private void AddParamsFromJSON(JSON[] parameters) {
		foreach (JSON parameter in parameters) {
			JSON[] data = parameter.ToArray<JSON> ("Behavior Properties");
			// Version text such as "1.2.0" becomes {1, 2, 0}; a part that is not a number makes
			// int.Parse throw and stops the load.
			string version = parameter.ToString ("Version");

			string bClassName = parameter.ToString ("Behavior Class Name");
			string bName = parameter.ToString ("Behavior Name");

			string[] versionSplit = version.Split (new char[] {
				'.'
			});
			int[] intVersion = new int[versionSplit.Length];
			for (int i = 0; i < versionSplit.Length; i++) {
				intVersion [i] = int.Parse (versionSplit [i]);
			}
			// Unlike AddParam, this skips the duplicate and type checks and does not save state,
			// since it rebuilds from saved data.
			KGlobalBehavior newBehaviour = this.globalObject.AddBehavior (bClassName, bName) as KGlobalBehavior;
			newBehaviour.SetPropertiesToJSON (data, intVersion);
			newBehaviour.FixCategory (bName, null);
		}
	}
}

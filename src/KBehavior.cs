/*
 * Provides an abstract Unity component base that keeps three name-keyed tables of KProperty
 * entries: properties, conditions and actions. Awake calls Init, which runs the subclass's
 * BehaviorSetup once to fill the tables and then passes every property through PropertyUpdated.
 * Edits go through SetProperty, which skips equal values, notifies the subclass and can trigger a
 * global saved-state save. SaveState and RollbackState snapshot and restore property copies, and
 * InvokeMethod calls subclass methods by name through reflection. The implicit JSON conversion and
 * SetPropertiesToJSON write and restore the properties together with a dotted version string.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using WyrmTale;

public abstract class KBehavior : MonoBehaviour {

    /// <summary>
    /// The values are powers of two so they can be OR-ed into attributeMask; Sounds is
    /// AdditionalFunctionality | Effects, which is 18, so it shares its bits with both.
    /// </summary>
    public enum BehaviorAttribute {
        Undefined = 0,
        ObjectBase = 1,
        AdditionalFunctionality = 2,
        MultipleAllowed = 4,
        Physics = 8,
        Effects = 16,
        Sounds = AdditionalFunctionality | Effects,
        Unserializable = 32,
        Movement = 64,
        Colliders = 128,
        Hidden = 256,
        Logic = 512,
        Visible = 1024,
        ObjectMobile = 2048,
        ObjectStationary = 4096,
        ObjectFixed = 8192
    }
    
    private KObject thisObject;
    private KSceneObject thisSceneObject;

    /// <summary>
    /// When true, SetRuntime clears isKinematic on the Rigidbody2D on entering runtime, so a
    /// behavior that sets it needs that component on its object.
    /// </summary>
    protected bool physicsEnabled;
    protected bool behaviorRunning; // This states if we are in runtime or not
    protected KBaseEnviromentManager environmentManager;
    protected string behaviorClassName;
    [SerializeField] protected string behaviorName;

    /// <summary>
    /// Subclasses fill this in BehaviorSetup; the JSON conversion reads its Length, so it must be
    /// set before the behavior is serialized.
    /// </summary>
    protected int[] version;
    Dictionary<string, KProperty> properties;
    Dictionary<string, KProperty> savedProperties = null; //this is the saved state's properties, or null if no save state exists
    Dictionary<string, KProperty> conditions;
    Dictionary<string, KProperty> actions;
    protected BehaviorAttribute attributeMask;
    /// <summary>
    /// Becomes true at the end of the first Init and stops later Init calls from running
    /// BehaviorSetup again.
    /// </summary>
    bool setup = false;
    /// <summary>
    /// This is only created inside Init, just before BehaviorSetup, so AddCategoryIcon and
    /// GetCategoryIconTexturePath depend on Init having run.
    /// </summary>
    Dictionary<string, string> categoryIconTexturePath;

    /// <summary>
    /// The three tables are created here rather than in Init, so they exist before BehaviorSetup
    /// registers entries into them.
    /// </summary>
    public KBehavior()
    {
        // Runs as soon as the behaviour is added to the object
        // creating the class should only be setting easy (I.E. non component) variables.
        behaviorName = "behavior";
        properties = new Dictionary<string, KProperty>();
        conditions = new Dictionary<string, KProperty>();
        actions = new Dictionary<string, KProperty>();
    }
    abstract protected void BehaviorSetup();

    /// <summary>
    /// Looks up the component lazily and caches it; Init also assigns it directly.
    /// </summary>
    public KObject ThisObject {
        get {
            if(thisObject == null) {
                thisObject = GetComponent<KObject>();
            }
            return thisObject;
        }
    }

    public KSceneObject ThisSceneObject {
        get {
            if (thisSceneObject == null) {
                thisSceneObject = GetComponent<KSceneObject>();
            }
            return thisSceneObject;
        }
    }

    public string BehaviorName {
        get {
            return behaviorName;
        }
        set {
            behaviorName = value;
        }
    }

    public bool Setup {
        get {
            return setup;
        }
    }

    /// <summary>
    /// An unknown category gives null rather than throwing.
    /// </summary>
    public string GetCategoryIconTexturePath(string key) {
        if (categoryIconTexturePath.ContainsKey(key))
            return categoryIconTexturePath[key];
        else
            return null;
    }

    void Awake() {
        Init();
    }

    void OnDestroy() {
        OnBehaviorRemoved();
    }

    /// <summary>
    /// Later calls skip both the name argument and BehaviorSetup, but they still push every
    /// property through PropertyUpdated again; Awake passes no name.
    /// </summary>
    public void Init(string name = null) {
        thisObject = this.GetComponent<KObject>();
        environmentManager = KBaseEnviromentManager.GetInstance();

        if (!setup) {
            if (name != null)
                behaviorName = name;
            categoryIconTexturePath = new Dictionary<string, string>();
            BehaviorSetup();
        }
        // This runs before setup is set, so during the first pass subclass PropertyUpdated code
        // still sees Setup as false.
        PropertiesUpdated();
        setup = true;
    }

    protected void AddCategoryIcon(string categoryName, string iconPath) {
        // For example, "Behaviors/b_bullet.png" becomes "Textures Imported/Behaviors/b_bullet",
        // which drops the extension.
        iconPath = "Textures Imported/" + System.IO.Path.GetDirectoryName(iconPath) + "/" + System.IO.Path.GetFileNameWithoutExtension(iconPath);
        // Dictionary.Add throws if the same category name is registered twice.
        categoryIconTexturePath.Add(categoryName, iconPath);
    }

    public string BehaviorClassName {
        get {
            return behaviorClassName;
        }
    }

    public int[] Version {
        get {
            return version;
        }
    }

    public Dictionary<string, KProperty> Properties {
        get {
            return properties;
        }
    }

    public Dictionary<string, KProperty> Conditions {
        get {
            return conditions;
        }
    }

    public Dictionary<string, KProperty> Actions {
        get {
            return actions;
        }
    }

    public BehaviorAttribute AttributeMask {
        get {
            return attributeMask;
        }
    }

    /// <summary>
    /// A duplicate name is ignored and the first registration is kept; the property is linked back
    /// to this behavior and told its key.
    /// </summary>
    protected void AddProperty(string name, KProperty property) {
        if (!properties.ContainsKey(name)) {
            properties.Add(name, property);
            property.behavior = this;
            property.propertyName = name;
        }
    }

    /// <summary>
    /// This function should always be used to modify properties in a behaviour. Only a few select (namely slider and integer) don't use it.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public void SetProperty(string name, object value) {
        // Names that were never registered are silently ignored.
        if (properties.ContainsKey(name)) {
            // Boxed Equals also compares types, so the current float 6 matches a new float 6 but
            // not an int 6. A null current value is always overwritten.
            if (properties[name].value != null && properties[name].value.Equals(value)) {
                return;
            }
            properties[name].value = value;
            PropertyUpdated(name);
            
            // The save only runs for autoSaveOnChange properties whose GUI is not one of these
            // five kinds.
            if (properties[name].autoSaveOnChange && 
                    properties[name].PropertyGUI != KProperty.KPropertyGUI.Slider && 
                    properties[name].PropertyGUI != KProperty.KPropertyGUI.Integer &&
                    properties[name].PropertyGUI != KProperty.KPropertyGUI.Vector3 &&
                    properties[name].PropertyGUI != KProperty.KPropertyGUI.Color &&
                    properties[name].PropertyGUI != KProperty.KPropertyGUI.Number)
                    KSavedStateManager.GetInstance().SaveState();
        }
    }

    /// <summary>
    /// Each value goes through SetProperty, so keys this behavior lacks are skipped, and each
    /// change can notify the subclass and trigger a save.
    /// </summary>
    public void SetPropertiesToOther(KBehavior b) {
        foreach (KeyValuePair<string, KProperty> entry in b.Properties) {
            KProperty property = entry.Value;
            SetProperty(entry.Key, property.value);
        }
    }

    public void SetPropertiesToOtherWithExceptions(KBehavior b, List<string> exceptionList) {
        foreach (KeyValuePair<string, KProperty> entry in b.Properties) {
            // A null exception list means every property is copied.
            if (exceptionList != null) {
                if (!exceptionList.Contains(entry.Key)) {
                    KProperty property = entry.Value;
                    SetProperty(entry.Key, property.value);
                }
            }
            else {
                KProperty property = entry.Value;
                SetProperty(entry.Key, property.value);
            }
        }
    }

    public KProperty GetProperty(string name) {
        if(properties.ContainsKey(name)) {
            return properties[name];
        }
        return null;
    }

    public void AddCondition(string name, KProperty property) {
        if (!conditions.ContainsKey(name)) {
            conditions.Add(name, property);
            property.behavior = this;
            property.propertyName = name;
        }
    }

    public void AddAction(string name, KProperty property) {
        if (!actions.ContainsKey(name)) {
            actions.Add(name, property);
            property.behavior = this;
            property.propertyName = name;
        }
    }

    bool CheckListForCategory(List<KProperty> properties, string category) {
        foreach(KProperty p in properties) {
            if(p.CategoryName == category) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The tables are checked in the order actions, conditions, properties, and the check stops at
    /// the first entry whose CategoryName matches.
    /// </summary>
    public bool DoesUseCategory(string category) {
        List<KProperty> actionsList = new List<KProperty>(actions.Values);
        List<KProperty> conditionsList = new List<KProperty>(conditions.Values);
        List<KProperty> propertiesList = new List<KProperty>(properties.Values);
        return (CheckListForCategory(actionsList, category) || CheckListForCategory(conditionsList, category) || CheckListForCategory(propertiesList, category));
    }

    public void LoggerPrint() {
    }

    /*
     * This function takes the name and the paramaters of the function that you want to call.
     * This can be a property or an event.
     */
    public object InvokeMethod(string method, object[] args) {
        Type thisType = this.GetType();
        // Only public methods are found, by name alone.
        MethodInfo theMethod = thisType.GetMethod(method);
        // Any exception inside this block, including one from a missing method or a failing
        // target, becomes a null result, the same as a void method returns.
        try {
            // A linked value in the first argument is replaced by its RawValue. It is passed as a
            // string or as is, depending on whether the target's first parameter is string or
            // float, and any further arguments are dropped.
            if (args != null && args.Length > 0 && args[0] is ILinkableBehavior) {
                object[] convertedArgs = new object[1];
                if (theMethod.GetParameters()[0].ParameterType == typeof(string)) {
                    convertedArgs[0] = (args[0] as ILinkableBehavior).RawValue().ToString();
                } else if (theMethod.GetParameters()[0].ParameterType == typeof(float)) {
                    convertedArgs[0] = (args[0] as ILinkableBehavior).RawValue();
                } else {
                    // This is caught just below, so a parameter of another type makes the call
                    // return null.
                    throw new UnityException("Unexpected parameter type");
                }
                return theMethod.Invoke(this, convertedArgs);
            }

            return theMethod.Invoke(this, args);
        } catch {
            return null;
        }
    }

    /// <summary>
    /// If there is no public method with this name, theMethod is null and this call throws.
    /// </summary>
    public ParameterInfo[] GetMethodParameters(string method) {
        Type thisType = this.GetType();
        MethodInfo theMethod = thisType.GetMethod(method);
        return theMethod.GetParameters();
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException here, unlike GetProperty, which returns null.
    /// </summary>
    public KProperty ActionPropertyInfo(string method) {
        return actions[method];

    }
    public KProperty ConditionPropertyInfo(string method) {
        return conditions[method];
    }

    /// <summary>
    /// Saves the state of the behavior (all of the properties).
    /// </summary>
    public void SaveState() {
        // Each call discards the previous snapshot and takes a new one.
        savedProperties = new Dictionary<string, KProperty>();

        foreach (var prop in properties) {
            savedProperties.Add(prop.Key, prop.Value.Copy());      //copy all properties from current list into a new list
        }
    }

    /// <summary>
    /// Rolls back the behavior to the saved state.
    /// </summary>
    public void RollbackState() {
        // With no snapshot this does nothing. It never calls PropertyUpdated, so a subclass only
        // reacts to restored values once PropertiesUpdated is called.
        if (savedProperties != null) {
            // The live properties are copies of the saved ones, so a later edit without another
            // SaveState leaves the saved state as it was.
            properties = new Dictionary<string, KProperty>();           //replace the current list with the saved state, null means no save state exists
            foreach (var prop in savedProperties) {
                properties.Add(prop.Key, prop.Value.Copy());
            }
        }
    }

    public void PropertiesUpdated() {
        if (properties != null) {
            foreach (var prop in properties.Keys) {
                PropertyUpdated(prop);
            }
        }
    }

    /// <summary>
    /// Setting the same state twice is a no-op. The properties are refreshed before
    /// RuntimeToggledLogic runs, and both see the new behaviorRunning.
    /// </summary>
    public void SetRuntime(bool running) {
        if(running != behaviorRunning) {
            behaviorRunning = running;
            PropertiesUpdated();
            RuntimeToggledLogic();

            //have to wake up physics for this object. Objects starting in play can be frozen otherwise.
            if(running && physicsEnabled) {
                GetComponent<Rigidbody2D>().isKinematic = false;
            }
        }
    }

    /// <summary>
    /// The cast picks the dictionary overload, so overriding that overload also covers this call.
    /// </summary>
    public void ObjectAddedToScene() { ObjectAddedToScene((Dictionary<string, object>)null); }
    virtual public void ObjectAddedToScene(Dictionary<string, object> object_def) {}
    virtual public void ObjectAddedToScene(string asset_uuid, string name) {}

    virtual public void PropertyUpdated(string propertyName) {}
    virtual public void EventManagerTick() { }
    virtual public void EventManagerLateTick() { }
    virtual protected void OnBehaviorRemoved() {}
    virtual protected void RuntimeToggledLogic() { }

    /// <summary>
    /// Called when behavior is about to be deserialized to allow version upgrade.
    /// </summary>
    /// <param name="deserializedVersion">Version from JSON used to determine upgrading</param>
    protected virtual void VersionUpgrade(int[] deserializedVersion) { }
    /// <summary>
    /// Null stands for a behavior with no assets.
    /// </summary>
    public virtual HashSet<KAsset> AssetList() { return null; }

    /// <summary>
    /// Each property becomes an object with "Property Name" and "Property Info" entries. Properties
    /// whose own JSON conversion yields null are left out.
    /// </summary>
    public static implicit operator JSON(KBehavior behavior) {
        List<JSON> props = new List<JSON>();

        foreach (string key in behavior.properties.Keys) {
            KProperty prop = behavior.properties[key];
            JSON propertyData = new JSON();
            propertyData["Property Name"] = key;
            propertyData["Property Info"] = (JSON)prop;
            if (propertyData["Property Info"] == null) { continue; } //do not serialize it if it's null
            props.Add(propertyData);
        }

        JSON behaviorData = new JSON();
        behaviorData["Behavior Class Name"] = behavior.BehaviorClassName;
        behaviorData["Behavior Name"] = behavior.BehaviorName;

        var version = string.Empty;
        for (int i = 0; i < behavior.Version.Length; ++i) {
            version += behavior.version[i].ToString() + ".";
        }
        // For version {2, 0, 0}, the loop builds "2.0.0." and the trim leaves "2.0.0".
        version = version.Trim('.');
        behaviorData["Version"] = version;
        behaviorData["Behavior Properties"] = props.ToArray(); //Wyrmtale serializes lists as null? weird. Convert it to array.

        return behaviorData;
    }

    public void SetPropertiesToJSON(JSON[] jsonProperties, int[] deserializedVersion) {
        // The upgrade hook runs before any value is applied, so a subclass can adapt to the stored
        // version first.
        VersionUpgrade(deserializedVersion);
        foreach (JSON prop in jsonProperties) {
            string propertyName = (string)prop["Property Name"];
            JSON propertyInfo = (JSON)prop["Property Info"];

            object value = KProperty.GetValueFromJSON(propertyInfo);
            
            // Because this uses SetProperty, unknown names are ignored, unchanged values are
            // skipped, and each change can notify the subclass and trigger a save.
            SetProperty(propertyName, value);
        }

        // After loading, Version reports the stored version instead of the one set in
        // BehaviorSetup.
        version = deserializedVersion;
    }
}

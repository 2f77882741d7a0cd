using System.Collections.Generic;
using System.Linq;
using WyrmTale;

/// <summary>
/// One condition or action of an event: the method <see cref="methodName"/>, with its parameters, of
/// the behaviour named <see cref="behaviorName"/> on <see cref="subscribedObject"/>, or on every member
/// of the object class <see cref="groupName"/> when that is set. Saved as
/// <c>{ "Type": "ActionBlock", "Object Name" | "Group Name", "Behavior Name", "Category Name",
/// "Method Name", "Parameters": [ { "type", "value" } ] }</c>, each parameter in the encoding of a
/// property's value.
/// </summary>
public class KEventBlockPhrase : KEventBlock
{
    public KObject subscribedObject;
    public string groupName;
    public string behaviorName;
    public string categoryName;
    public string methodName;
    public object[] parameters;

    /// <summary>
    /// The objects the phrase runs on: the class's members, or the subscribed object.
    /// </summary>
    public IEnumerable<KObject> Targets()
    {
        if (groupName == null)
        {
            return new[] { subscribedObject };
        }

        List<KSceneObject> members = KBaseEnviromentManager.GetInstance().GetObjectClass(groupName);
        return members == null ? new KObject[0] : members.Cast<KObject>().ToArray();
    }

    /// <summary>
    /// True when the phrase's behaviour, on one of its objects, answers the method with true.
    /// </summary>
    public bool Test()
    {
        return Targets().Any(target => true.Equals(Invoke(target)));
    }

    /// <summary>
    /// Runs the method on each of the phrase's objects.
    /// </summary>
    public void Run()
    {
        foreach (KObject target in Targets())
        {
            Invoke(target);
        }
    }

    private object Invoke(KObject target)
    {
        // A removed object compares equal to null.
        if (target == null)
        {
            return null;
        }

        KBehavior behavior = target.GetBehaviorByName(behaviorName);
        return behavior == null ? null : behavior.InvokeMethod(methodName, parameters);
    }

    public override bool IsValid()
    {
        return (subscribedObject != null || groupName != null) && !string.IsNullOrEmpty(behaviorName) && !string.IsNullOrEmpty(methodName);
    }

    public override string BlockText()
    {
        return (groupName ?? (subscribedObject != null ? subscribedObject.Name : "?")) + " " + behaviorName + " " + methodName;
    }

    public static implicit operator JSON(KEventBlockPhrase phrase)
    {
        object[] parameters = phrase.parameters ?? new object[0];

        return new JSON
        {
            ["Type"] = "ActionBlock",
            ["Object Name"] = phrase.groupName == null && phrase.subscribedObject != null ? phrase.subscribedObject.Name : null,
            ["Group Name"] = phrase.groupName,
            ["Behavior Name"] = phrase.behaviorName,
            ["Category Name"] = phrase.categoryName,
            ["Method Name"] = phrase.methodName,
            ["Parameters"] = parameters.Select(p => (JSON)new KProperty(KProperty.KPropertyGUI.None, phrase.categoryName, null, p)).ToArray()
        };
    }

    /// <summary>
    /// The object is looked up by name among the scene's objects, so the objects must exist first.
    /// </summary>
    public static explicit operator KEventBlockPhrase(JSON json)
    {
        string objectName = json.ToString("Object Name");
        string groupName = json.ToString("Group Name");

        return new KEventBlockPhrase
        {
            subscribedObject = objectName.Length > 0 ? KBaseEnviromentManager.GetInstance().GetObject(objectName) : null,
            groupName = groupName.Length > 0 ? groupName : null,
            behaviorName = json.ToString("Behavior Name"),
            categoryName = json.ToString("Category Name"),
            methodName = json.ToString("Method Name"),
            parameters = json.ToArray<JSON>("Parameters").Select(p => KProperty.GetValueFromJSON(p)).ToArray()
        };
    }
}

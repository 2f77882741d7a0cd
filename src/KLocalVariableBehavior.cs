public class KLocalVariableBehavior : KBehavior
{
    protected override void BehaviorSetup()
    {
        behaviorName = "Local Variables";
    }

    public void AddVariable(string variableName, string defaultValue)
    {
        // The variable's name is also its label and the default is its value, so variable names
        // must be unique on this object.
        AddProperty(variableName, new KProperty(KProperty.KPropertyGUI.Text, behaviorName, variableName, defaultValue));
    }

    public object GetVariable(string variable)
    {
        // Throws when no variable of that name was added.
        return GetProperty(variable).value;
    }

    public void SetVariable(string variableName, string variableValue)
    {
        SetProperty(variableName, variableValue);
    }
}

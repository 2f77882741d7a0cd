/// <summary>
/// The kinds of global parameter a game can declare.
/// </summary>
public enum GlobalParamType
{
    Undefined,
    Number,
    Time
}

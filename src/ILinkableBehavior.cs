/// <summary>
/// A behaviour whose live number can stand as an event argument (a global parameter); the event
/// system reads it through <see cref="RawValue"/> when the phrase runs.
/// </summary>
public interface ILinkableBehavior
{
    float RawValue();
}

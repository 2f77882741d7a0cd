/// <summary>
/// A direction on screen.
/// </summary>
public enum KDirection
{
    Left,
    Right,
    Up,
    Down
}

using UnityEngine;

/// <summary>
/// The game screen's portrait/landscape switch; the play manager holds it, and the orientation is set
/// through the environment manager.
/// </summary>
public class ScreenModeSwitcher : MonoBehaviour
{
}

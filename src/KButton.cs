using UnityEngine;

/// <summary>
/// An on-screen control button of the game's UI, which the joystick moves out of its way.
/// </summary>
public class KButton : MonoBehaviour
{
}

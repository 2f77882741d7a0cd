/*
 * Plays the load sound effect each time this component is enabled.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    void OnEnable()
    {
        AudioWrapper.I.PlaySfx("load");
    }
}

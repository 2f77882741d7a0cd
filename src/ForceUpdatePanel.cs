/*
 * Sends the player to the Google Play store page for this app's own package identifier.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceUpdatePanel : MonoBehaviour
{
    public void OnForceUpdate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }
}

/*
 * After half a real-time second, hands off to the start loader screen.
 */
using System.Collections;
using UnityEngine;

public class SplahScreen : MonoBehaviour
{
	IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(0.5f);

        TransitionManager.I.LoadStartLoaderScreen();
    }
}

using System;
using UnityEngine;

/// <summary>
/// Watches the screen's size each frame and tells its listeners, with the new aspect (width over
/// height), when it changes (the phone turned, or the game set another orientation). It makes itself
/// on first use and lasts the whole session, so it is there for every listener from Awake to
/// OnDestroy.
/// </summary>
public class WindowResizeListener : GlobalSingletonBehaviour<WindowResizeListener>
{
    public Action<float> onWindowResized;

    private int width;
    private int height;

    private void Awake()
    {
        width = Screen.width;
        height = Screen.height;
    }

    private void Update()
    {
        if (Screen.width == width && Screen.height == height)
        {
            return;
        }

        width = Screen.width;
        height = Screen.height;

        if (onWindowResized != null)
        {
            onWindowResized((float)width / height);
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Watches the screen's size each frame and tells its listeners, with the new aspect (width over
/// height), when it changes (the phone turned, or the game set another orientation).
/// </summary>
public class WindowResizeListener : LocalSingletonBehaviour<WindowResizeListener>
{
    public Action<float> onWindowResized;

    private int width;
    private int height;

    public override void DoAwake()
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

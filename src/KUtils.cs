using UnityEngine;

/// <summary>
/// Helpers for sizes of scene objects.
/// </summary>
public static class KUtils
{
    /// <summary>
    /// The size of what the object draws (its renderers and those of its children) in pixels at
    /// 300 pixels per world unit, the scale sprites are made at. The camera does not change the
    /// size of an orthographic 2D scene; with <paramref name="includeHidden"/> disabled renderers count
    /// too. An object that draws nothing has size zero.
    /// </summary>
    public static Vector2 SizeOfObject(KObject obj, Camera camera = null, bool includeHidden = false)
    {
        Bounds bounds = new Bounds();
        bool found = false;

        foreach (Renderer renderer in obj.GetComponentsInChildren<Renderer>(includeHidden))
        {
            if (!renderer.enabled && !includeHidden)
            {
                continue;
            }

            if (found)
            {
                bounds.Encapsulate(renderer.bounds);
            }
            else
            {
                bounds = renderer.bounds;
                found = true;
            }
        }

        return found ? new Vector2(bounds.size.x, bounds.size.y) * 300f : Vector2.zero;
    }
}

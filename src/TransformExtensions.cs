using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// The first descendant of that name, nearest levels first; null when there is none.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child;
            }
        }

        foreach (Transform child in parent)
        {
            Transform found = child.FindDeepChild(name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}

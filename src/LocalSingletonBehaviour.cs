using UnityEngine;

/// <summary>
/// Scene-local singleton: the instance lives in the scene and goes away with it (it is not kept across
/// scene loads). Derived classes put their start-up code in <see cref="DoAwake"/> rather than Awake.
/// </summary>
/// <typeparam name="T">The derived class itself.</typeparam>
public class LocalSingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    /// <summary>
    /// The registered instance or, before its Awake has run (or after it was destroyed), the first one
    /// found in the scene, inactive ones included. Null when the scene has none.
    /// </summary>
    public static T I
    {
        get
        {
            if (instance == null)
            {
                T[] found = FindObjectsOfType<T>(true);
                instance = found.Length > 0 ? found[0] : null;
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = this as T;

        DoAwake();
    }

    /// <summary>
    /// Called from Awake, once the instance is registered.
    /// </summary>
    public virtual void DoAwake()
    {
    }

    /// <summary>
    /// Forgets the instance when it is this one.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

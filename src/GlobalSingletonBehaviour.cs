using UnityEngine;

/// <summary>
/// Application-wide singleton. The first access to <see cref="I"/> takes the instance already in the
/// scene or, when there is none, creates one on a GameObject of its own; either way the object is kept
/// across scene loads, so state set in one scene (e.g. the play type) is still there in the next.
/// </summary>
/// <typeparam name="T">The derived class itself.</typeparam>
public class GlobalSingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    /// <summary>
    /// The single instance, created on first use. A destroyed instance compares equal to null, so it
    /// is replaced by a new one.
    /// </summary>
    public static T I
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();

                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                DontDestroyOnLoad(instance.gameObject);
            }

            return instance;
        }
    }

    /// <summary>
    /// Forgets the instance when it is this one, so the next access finds or creates another.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

using System;
using UnityEngine;

namespace HGL
{
    /// <summary>
    /// Opens and closes the app's windows by name. A window is a GameObject of that name anywhere in the
    /// loaded scene, active or not: opening activates it (so its OnEnable runs on every open) and closing
    /// deactivates it.
    /// </summary>
    public class HGL_WindowManager : LocalSingletonBehaviour<HGL_WindowManager>
    {
        /// <summary>
        /// Shows a window. Callers pass <paramref name="fullScreen"/> true for screens and false for
        /// pop-ups, and <paramref name="hint"/> true for the leaderboard hint; here every window is
        /// simply activated, whatever the flags.
        /// </summary>
        /// <param name="onBeforeOpen">Runs before the window is shown; may be null.</param>
        /// <param name="onAfterOpen">Runs once the window is shown; may be null.</param>
        /// <param name="windowName">The window's GameObject name.</param>
        /// <param name="fullScreen">A full screen rather than a pop-up.</param>
        /// <param name="hint">A hint shown over the current screen.</param>
        /// <param name="unused">Always false in the callers; no effect.</param>
        public void OpenWindow(Action onBeforeOpen, Action onAfterOpen, string windowName, bool fullScreen = true, bool hint = false, bool unused = false)
        {
            GameObject window = GetWindow(windowName);
            if (window == null) return;

            if (onBeforeOpen != null) onBeforeOpen();

            window.SetActive(true);

            if (onAfterOpen != null) onAfterOpen();
        }

        /// <summary>
        /// Hides a window (its OnDisable runs).
        /// </summary>
        /// <param name="onBeforeClose">Runs before the window is hidden; may be null.</param>
        /// <param name="onAfterClose">Runs once the window is hidden; may be null.</param>
        /// <param name="windowName">The window's GameObject name.</param>
        /// <param name="fullScreen">A full screen rather than a pop-up (no effect).</param>
        /// <param name="hint">Always false in the callers; no effect.</param>
        public void CloseWindow(Action onBeforeClose, Action onAfterClose, string windowName, bool fullScreen = true, bool hint = false)
        {
            GameObject window = GetWindow(windowName);
            if (window == null) return;

            if (onBeforeClose != null) onBeforeClose();

            window.SetActive(false);

            if (onAfterClose != null) onAfterClose();
        }

        /// <summary>
        /// The window's GameObject, found even while it is closed (inactive), so callers can set it up
        /// before opening it. Null, with a warning, when the scene has no such window.
        /// </summary>
        public GameObject GetWindow(string windowName)
        {
            // Every object of the loaded scene, inactive ones included.
            foreach (Transform t in FindObjectsOfType<Transform>(true))
            {
                if (t.name == windowName)
                {
                    return t.gameObject;
                }
            }

            Debug.LogWarning("HGL_WindowManager: no window named " + windowName);
            return null;
        }
    }
}

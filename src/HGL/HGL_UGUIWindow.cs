using System;
using UnityEngine;

namespace HGL
{
    /// <summary>
    /// A panel inside a window that shows and hides itself, with callbacks around the change. It changes
    /// at once: the flags (animation options in the callers' eyes; all false in MessagePanel) have no
    /// effect.
    /// </summary>
    public class HGL_UGUIWindow : MonoBehaviour
    {
        /// <summary>
        /// Activates the panel.
        /// </summary>
        /// <param name="animate">No effect.</param>
        /// <param name="fade">No effect.</param>
        /// <param name="scale">No effect.</param>
        /// <param name="onBeforeOpen">Runs before the panel is shown; may be null.</param>
        /// <param name="onAfterOpen">Runs once the panel is shown; may be null.</param>
        public void Open(bool animate, bool fade, bool scale, Action onBeforeOpen, Action onAfterOpen)
        {
            if (onBeforeOpen != null) onBeforeOpen();

            gameObject.SetActive(true);

            if (onAfterOpen != null) onAfterOpen();
        }

        /// <summary>
        /// Deactivates the panel; <paramref name="onAfterClose"/> runs after that (MessagePanel closes
        /// its whole window there).
        /// </summary>
        /// <param name="animate">No effect.</param>
        /// <param name="fade">No effect.</param>
        /// <param name="onBeforeClose">Runs before the panel is hidden; may be null.</param>
        /// <param name="onAfterClose">Runs once the panel is hidden; may be null.</param>
        /// <param name="scale">No effect.</param>
        public void Close(bool animate, bool fade, Action onBeforeClose, Action onAfterClose, bool scale)
        {
            if (onBeforeClose != null) onBeforeClose();

            gameObject.SetActive(false);

            if (onAfterClose != null) onAfterClose();
        }
    }
}

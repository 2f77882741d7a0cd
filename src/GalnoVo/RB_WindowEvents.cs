namespace GalnoVo
{
    using UnityEngine;

    /// <summary>
    /// Window events container.
    /// </summary>
    [AddComponentMenu("UI/GalnoVo/WindowEvents")]
    public class RB_WindowEvents : MonoBehaviour
    {
        /// <summary>
        /// Gets or sets action before window open.
        /// </summary>
        public RB_WindowEvent OnBeforeOpen = new RB_WindowEvent();

        /// <summary>
        /// Gets or sets action after window open.
        /// </summary>
        public RB_WindowEvent OnAfterOpen = new RB_WindowEvent();

        /// <summary>
        /// Gets or sets action before window close.
        /// </summary>
        public RB_WindowEvent OnBeforeClose = new RB_WindowEvent();

        /// <summary>
        /// Gets or sets action after window close.
        /// </summary>
        public RB_WindowEvent OnAfterClose = new RB_WindowEvent();
    }

    /// <summary>
    /// Window event.
    /// </summary>
    [System.Serializable]
    public class RB_WindowEvent : UnityEngine.Events.UnityEvent<RB_Window>
    {
    }
}

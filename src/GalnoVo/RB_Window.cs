namespace GalnoVo
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Window component.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UI/GalnoVo/Window")]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(Animator))]
    public class RB_Window : MonoBehaviour, RB_IWindow
    {
        public bool UseOpenStateAnimation;

        /// <summary>
        /// Gets or sets stored CanvasGroup component.
        /// </summary>
        /// <value>CanvasGroup component.</value>
        private CanvasGroup m_canvasGroup;

        /// <summary>
        /// Gets or sets stored Animator component.
        /// </summary>
        /// <value>Animator component.</value>
        private Animator m_animator;

        /// <summary>
        /// Gets or sets stored WindowEvents component.
        /// </summary>
        /// <value>WindowEvents component.</value>
        private RB_WindowEvents m_events;

        /// <summary>
        /// Gets the CanvasGroup component.
        /// </summary>
        public CanvasGroup CanvasGroup
        {
            get
            {
                if (this.m_canvasGroup == null)
                {
                    this.m_canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
                }

                return this.m_canvasGroup;
            }
        }

        /// <summary>
        /// Gets the Animator component.
        /// </summary>
        private Animator Animator
        {
            get
            {
                if (this.m_animator == null)
                {
                    this.m_animator = this.gameObject.GetComponent<Animator>();
                }

                return this.m_animator;
            }
        }

        /// <summary>
        /// Gets the WindowEvent container.
        /// </summary>
        private RB_WindowEvents Events
        {
            get
            {
                if (this.m_events == null)
                {
                    this.m_events = this.gameObject.GetComponent<RB_WindowEvents>();
                }

                return this.m_events;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this window is showed.
        /// </summary>
        /// <value><c>true</c> if this window is showed; otherwise, <c>false</c>.</value>
        public bool IsShowed { get; protected set; }

        /// <summary>
        /// Gets or sets an state to entry point.
        /// </summary>
        public string EntryPointState = "Entry point";

        /// <summary>
        /// Gets or sets an state to open state.
        /// </summary>
        public string OpenState = "Open state";

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RB_Window"/> needs to be.
        /// forcibly disabled or not.
        /// </summary>
        /// <value><c>true</c> if need force active; otherwise, <c>false</c>.</value>
        public bool NeedForceActive = true;

        /// <summary>
        /// Deactivates the window and makes it non-interactive
        /// when forced deactivation is required.
        /// </summary>
        private void Awake()
        {
            // Starting hidden means the first Show plays its open animation from the entry state,
            // and raycasts stay off until something enables them.
            if (this.NeedForceActive)
            {
                this.gameObject.SetActive(false);
                this.SetInteractive(false);
            }
        }

        /// <summary>
        /// Snaps the animator back to the entry state with no blend, so the next activation starts
        /// from the closed pose rather than wherever it was left.
        /// </summary>
        private void OnDisable()
        {
            if (this.Animator != null)
            {
                this.Animator.CrossFade(this.EntryPointState, 0f);
            }
        }

        /// <summary>
        /// Shows window.
        /// </summary>
        /// <param name="trigger">Trigger for animator.</param>
        public void Show(string trigger)
        {
            // IsShowed only becomes true once the open animation reaches OpenState, so a second
            // Show during that animation passes this guard and fires the trigger again.
            if (this.IsShowed)
            {
                return;
            }

            this.gameObject.SetActive(true);

            // With no trigger the object is still activated, but no event fires, no animation
            // plays and IsShowed stays false.
            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            this.gameObject.SetActive(true);

            if (this.Events != null)
            {
                this.Events.OnBeforeOpen?.Invoke(this);
            }

            if (this.Animator != null)
            {
                // Re-enabled because WaitOpenAnimate may have disabled the animator after the
                // previous open.
                this.Animator.enabled = true;
                this.Animator.SetTrigger(trigger);
            }

            // Moves the window to the end of its parent's children so it draws above its siblings.
            this.transform.SetAsLastSibling();
            this.StartCoroutine(this.WaitOpenAnimate(false));
        }

        /// <summary>
        /// Shows window with force.
        /// </summary>
        /// <param name="trigger">Trigger for animator.</param>
        public void ForceShow(string trigger)
        {
            // Same flow as Show, except the coroutine jumps straight to OpenState instead of
            // waiting for the triggered transition.
            if (this.IsShowed)
            {
                return;
            }

            this.gameObject.SetActive(true);

            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            if (this.Events != null)
            {
                this.Events.OnBeforeOpen?.Invoke(this);
            }

            if (this.Animator != null)
            {
                this.Animator.enabled = true;
                this.Animator.SetTrigger(trigger);
            }

            this.transform.SetAsLastSibling();
            this.StartCoroutine(this.WaitOpenAnimate(true));
        }

        /// <summary>
        /// Hides window.
        /// </summary>
        /// <param name="trigger">Trigger for animator.</param>
        public void Hide(string trigger)
        {
            // IsShowed is still false while an open animation runs, so a hide requested during
            // opening is ignored.
            if (!this.IsShowed)
            {
                return;
            }

            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            if (this.Events != null)
            {
                this.Events.OnBeforeClose?.Invoke(this);
            }

            if (this.Animator != null)
            {
                this.Animator.enabled = true;
                this.Animator.SetTrigger(trigger);
            }

            // IsShowed stays true until the animator is back in EntryPointState; a second Hide in
            // the meantime fires the trigger again.
            this.StartCoroutine(this.WaitCloseAnimate(false));
        }

        /// <summary>
        /// Hides window with force.
        /// </summary>
        /// <param name="trigger">Trigger for animator.</param>
        public void ForceHide(string trigger)
        {
            if (!this.IsShowed)
            {
                return;
            }

            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            if (this.Events != null)
            {
                this.Events.OnBeforeClose?.Invoke(this);
            }

            if (this.Animator != null)
            {
                this.Animator.enabled = true;
                this.Animator.SetTrigger(trigger);
            }

            this.StartCoroutine(this.WaitCloseAnimate(true));
        }

        /// <summary>
        /// Makes window interactive.
        /// </summary>
        /// <param name="blocksRaycasts">Define interactivity.</param>
        public void SetInteractive(bool blocksRaycasts)
        {
            if (this.CanvasGroup != null)
            {
                this.CanvasGroup.blocksRaycasts = blocksRaycasts;
            }
        }

        /// <summary>
        /// Waits close animate.
        /// </summary>
        /// <returns>Block of code.</returns>
        private IEnumerator WaitCloseAnimate(bool isForce)
        {
            if (this.Animator != null)
            {
                if (isForce)
                {
                    // Jumps to the entry state at once. The one-frame yield lets the animator
                    // apply the jump before the state check below reads it.
                    this.Animator.CrossFade(this.EntryPointState, 0f);
                    yield return null;
                }

                // Polls each frame; if the controller never enters a state with this name, the
                // loop never ends and OnAfterClose never fires.
                while (!this.Animator.GetCurrentAnimatorStateInfo(0).IsName(this.EntryPointState))
                {
                    yield return null;
                }
            }

            this.IsShowed = false;

            if (this.Events != null)
            {
                this.Events.OnAfterClose?.Invoke(this);
            }

            // Only windows that start inactive are deactivated again, which also triggers
            // OnDisable.
            if (this.NeedForceActive)
            {
                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Waits the open animate.
        /// </summary>
        /// <returns>Block of code.</returns>
        private IEnumerator WaitOpenAnimate(bool isForce)
        {
            if (this.Animator != null)
            {
                if (isForce)
                {
                    // Jumps to the open state at once; the yield gives the animator a frame to
                    // apply it before the state check reads it.
                    this.Animator.CrossFade(this.OpenState, 0f);
                    yield return null;
                }

                while (!this.Animator.GetCurrentAnimatorStateInfo(0).IsName(this.OpenState))
                {
                    yield return null;
                }
            }

            this.IsShowed = true;

            if (this.Events != null)
            {
                this.Events.OnAfterOpen?.Invoke(this);
            }

            // Stopping the animator freezes the opened pose; set UseOpenStateAnimation to keep a
            // looping open-state animation running.
            if (!UseOpenStateAnimation && this.Animator != null)
            {
                this.Animator.enabled = false;
            }
        }
    }
}

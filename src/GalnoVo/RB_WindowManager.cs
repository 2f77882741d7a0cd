namespace GalnoVo
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using UnityEngine;

    /// <summary>
    /// Window manager.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UI/GalnoVo/WindowManager")]
    public class RB_WindowManager : LocalSingletonBehaviour<RB_WindowManager>
    {
        /// <summary>
        /// Gets or sets an array of all pages in project.
        /// </summary>
        /// <value>Array of pages.</value>
        [SerializeField]
        private List<RB_WindowPage> m_pagesList = new List<RB_WindowPage>();

        /// <summary>
        /// Gets or sets an array of all opened pages in project.
        /// </summary>
        /// <value>Array of opened pages.</value>
        private List<RB_OpenWindowInfo> m_openPagesList = new List<RB_OpenWindowInfo>();

        /// <summary>
        /// Opens a page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="trigger">Trigger for Open mode.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void Open(string name, string trigger, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                // Maps each panel name to the same trigger. Panels sharing a name share one entry,
                // so they receive the same trigger.
                var dict = new Dictionary<string, string>();
                foreach (var panel in page.Panels)
                {
                    if (!dict.Keys.Contains(panel.name))
                    {
                        dict.Add(panel.name, trigger);
                    }
                }

                I.OpenPage(page, dict, onAfterOpen);
            }
        }

        /// <summary>
        /// Opens a page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void Open(string name, Dictionary<string, string> triggers, Action onAfterOpen = null)
        {
            // The caller's dictionary is passed through as given; what happens to panels missing
            // from it is decided by the page.
            var page = I.GetPage(name);
            if (page != null)
            {
                I.OpenPage(page, triggers, onAfterOpen);
            }
        }

        /// <summary>
        /// Opens a modal page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="trigger">Trigger for Open mode.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void OpenModal(string name, string trigger, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                // Same per-panel trigger map as Open, for a modal page.
                var dict = new Dictionary<string, string>();
                foreach (var panel in page.Panels)
                {
                    if (!dict.Keys.Contains(panel.name))
                    {
                        dict.Add(panel.name, trigger);
                    }
                }

                I.OpenPage(page, dict, onAfterOpen, true);
            }
        }

        /// <summary>
        /// Opens a modal page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void OpenModal(string name, Dictionary<string, string> triggers, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                I.OpenPage(page, triggers, onAfterOpen, true);
            }
        }

        /// <summary>
        /// Force opens a page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="trigger">Trigger for Forse Open mode.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void ForceOpen(string name, string trigger, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                // Same per-panel trigger map as Open; only the page's forced open path differs.
                var dict = new Dictionary<string, string>();
                foreach (var panel in page.Panels)
                {
                    if (!dict.Keys.Contains(panel.name))
                    {
                        dict.Add(panel.name, trigger);
                    }
                }

                I.ForceOpenPage(page, dict, onAfterOpen);
            }
        }

        /// <summary>
        /// Force opens a page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void ForceOpen(string name, Dictionary<string, string> triggers, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                I.ForceOpenPage(page, triggers, onAfterOpen);
            }
        }

        /// <summary>
        /// Force opens a modal page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="trigger">Trigger for Open mode.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void ForceOpenModal(string name, string trigger, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                var dict = new Dictionary<string, string>();
                foreach (var panel in page.Panels)
                {
                    if (!dict.Keys.Contains(panel.name))
                    {
                        dict.Add(panel.name, trigger);
                    }
                }

                I.ForceOpenPage(page, dict, onAfterOpen, true);
            }
        }

        /// <summary>
        /// Force opens a modal page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        public static void ForceOpenModal(string name, Dictionary<string, string> triggers, Action onAfterOpen = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                I.ForceOpenPage(page, triggers, onAfterOpen, true);
            }
        }

        /// <summary>
        /// Closes the page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="trigger">Trigger for close mode.</param>
        /// <param name="onBeforeClose">Action when page is closed.</param>
        public static void Close(string name, string trigger, Action onBeforeClose = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                // Every panel gets the same close trigger, keyed by panel name.
                var dict = new Dictionary<string, string>();
                foreach (var panel in page.Panels)
                {
                    if (!dict.Keys.Contains(panel.name))
                    {
                        dict.Add(panel.name, trigger);
                    }
                }

                I.ClosePage(page, dict, onBeforeClose);
            }
        }

        /// <summary>
        /// Closes the page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onBeforeClose">Action when page is closed.</param>
        public static void Close(string name, Dictionary<string, string> triggers, Action onBeforeClose = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                I.ClosePage(page, triggers, onBeforeClose);
            }
        }

        /// <summary>
        /// Force close the page.
        /// </summary>
        /// <param name="name">Name of Page.</param>
        /// <param name="trigger">Trigger for close mode.</param>
        /// <param name="onBeforeClose">Action when page is closed.</param>
        public static void ForceClose(string name, string trigger, Action onBeforeClose = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                var dict = new Dictionary<string, string>();
                foreach (var panel in page.Panels)
                {
                    if (!dict.Keys.Contains(panel.name))
                    {
                        dict.Add(panel.name, trigger);
                    }
                }

                I.ForceClosePage(page, dict, onBeforeClose);
            }
        }

        /// <summary>
        /// Forces the close page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onBeforeClose">Action when page is closed.</param>
        public static void ForceClose(string name, Dictionary<string, string> triggers, Action onBeforeClose = null)
        {
            var page = I.GetPage(name);
            if (page != null)
            {
                I.ForceClosePage(page, triggers, onBeforeClose);
            }
        }

        /// <summary>
        /// Opens the page.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="triggers">array of Triggers for panels.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        /// <param name="isModal">You need to modal page.</param>
        private void OpenPage(RB_WindowPage page, Dictionary<string, string> triggers, Action onAfterOpen = null, bool isModal = false)
        {
            // Opening an already open page is a no-op, and its callback is not invoked.
            if (!page.IsOpen)
            {
                if (isModal)
                {
                    // Raycasts are turned off on the pages already open before this page is added,
                    // so the new modal page itself is not made non-interactive.
                    I.SetInteractiveOpenedPages(false);
                }

                I.AddToOpens(page, isModal);
                page.Open(triggers);

                // onAfterOpen runs only once the page reports open, which happens after every
                // panel's open animation finishes.
                this.StartCoroutine(this.Wait(true, page, onAfterOpen));
            }
        }
        
        /// <summary>
        /// Forces the open page.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="triggers">array of Triggers for panels.</param>
        /// <param name="onAfterOpen">Action when page is opened.</param>
        /// <param name="isModal">You need to modal page.</param>
        private void ForceOpenPage(RB_WindowPage page, Dictionary<string, string> triggers, Action onAfterOpen = null, bool isModal = false)
        {
            if (!page.IsOpen)
            {
                if (isModal)
                {
                    I.SetInteractiveOpenedPages(false);
                }

                I.AddToOpens(page, isModal);
                page.ForceOpen(triggers);

                this.StartCoroutine(this.Wait(true, page, onAfterOpen));
            }
        }

        /// <summary>
        /// Closes the page.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="triggers">Trigger for close mode.</param>
        /// <param name="onBeforeClose">Action when page is closed.</param>
        private void ClosePage(RB_WindowPage page, Dictionary<string, string> triggers, Action onBeforeClose = null)
        {
            if (page.IsOpen)
            {
                // Open pages are matched by name, not by reference.
                var checkPage = I.m_openPagesList.FirstOrDefault(x => x.Page.Name == page.Name);
                I.DeleteFromOpens(page);
                if (checkPage != null && checkPage.IsModal)
                {
                    // Restores raycasts on the pages left open, once this one is removed. Pages
                    // beneath another modal that is still open stay blocked.
                    I.SetInteractiveOpenedPages(true);
                }

                page.Close(triggers);

                // The callback runs after the page reports closed, when its close animations have
                // finished, despite its name.
                this.StartCoroutine(this.Wait(false, page, onBeforeClose));
            }
        }

        /// <summary>
        /// Force closes the page.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="triggers">Triggers for panels.</param>
        /// <param name="onBeforeClose">Action when page is closed.</param>
        private void ForceClosePage(RB_WindowPage page, Dictionary<string, string> triggers, Action onBeforeClose = null)
        {
            if (page.IsOpen)
            {
                // Same modal bookkeeping as ClosePage, with the page's forced close path.
                var checkPage = I.m_openPagesList.FirstOrDefault(x => x.Page.Name == page.Name);
                I.DeleteFromOpens(page);
                if (checkPage != null && checkPage.IsModal)
                {
                    I.SetInteractiveOpenedPages(true);
                }

                page.ForceClose(triggers);

                this.StartCoroutine(this.Wait(false, page, onBeforeClose));
            }
        }

        /// <summary>
        /// Check status.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <returns>Complete or incomplete.</returns>
        public static bool IsOpen(string name)
        {
            var page = I.GetPage(name);
            // An unknown page name reports false.
            return page != null ? page.IsOpen : false;
        }

        /// <summary>
        /// Checks the name.
        /// </summary>
        /// <param name="name">Name of window.</param>
        /// <returns>Valid or not.</returns>
        public bool CheckValidName(string name)
        {
            // A name is rejected only when it is empty or shared by two or more pages; a name used
            // by no page passes.
            if (string.IsNullOrEmpty(name) || this.m_pagesList.Count(x => x.Name == name) > 1)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Deletes From Opens.
        /// </summary>
        /// <param name="page">Page.</param>
        private void DeleteFromOpens(RB_WindowPage page)
        {
            // Removes every entry with this name, so the list holds at most one entry per page
            // name.
            if (I.m_openPagesList.Any(x => x.Page.Name == page.Name))
            {
                I.m_openPagesList.RemoveAll(x => x.Page.Name == page.Name);
            }
        }

        /// <summary>
        /// Adds to Opens.
        /// </summary>
        /// <param name="page">Page.</param>
        private void AddToOpens(RB_WindowPage page, bool isModal = false)
        {
            // Duplicate names are skipped, so a page keeps the modal flag from its first entry
            // until it is removed.
            if (!I.m_openPagesList.Any(x => x.Page.Name == page.Name))
            {
                I.m_openPagesList.Add(new RB_OpenWindowInfo()
                {
                    Page = page,
                    IsModal = isModal,
                });
            }
        }

        /// <summary>
        /// Sets the interactive opened pages.
        /// </summary>
        /// <param name="isActive">Interactivity.</param>
        private void SetInteractiveOpenedPages(bool isActive)
        {
            // Turning input off applies to every panel of every open page; turning it back on starts
            // at the last modal page still open, so the pages beneath it stay blocked.
            foreach (var page in this.m_openPagesList.Skip(isActive ? Math.Max(0, this.m_openPagesList.FindLastIndex(x => x.IsModal)) : 0))
            {
                foreach (var panel in page.Page.Panels)
                {
                    panel.SetInteractive(isActive);
                }
            }
        }

        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <param name="name">Name of page.</param>
        /// <returns>Page component.</returns>
        private RB_WindowPage GetPage(string name)
        {
            // The first page with a matching name wins; later duplicates are unreachable by name.
            return I.m_pagesList.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Functional waiting to complete the page.
        /// </summary>
        /// <param name="expectedState">Excepted state.</param>
        /// <param name="page">Page component.</param>
        /// <param name="action">Action when the page reaches the expected state.</param>
        /// <returns>Block of code.</returns>
        private IEnumerator Wait(bool expectedState, RB_WindowPage page, Action action)
        {
            // Checks once per frame. If the page never reaches the expected state, the action is
            // never invoked and the coroutine never ends.
            while (page.IsOpen != expectedState)
            {
                yield return null;
            }

            action?.Invoke();
        }
    }

    /// <summary>
    /// Windows manager open pages info.
    /// </summary>
    internal class RB_OpenWindowInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether this page is modal.
        /// </summary>
        /// <value><c>true</c> if this instance is modal; otherwise, <c>false</c>.</value>
        public bool IsModal { get; set; }

        /// <summary>
        /// Gets or sets a window page.
        /// </summary>
        /// <value>Window page.</value>
        public RB_WindowPage Page { get; set; }
    }
}

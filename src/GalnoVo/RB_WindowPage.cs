/*
 * Tracks a page of windows and opens or closes them by name, with each trigger mapping a window
 * name to an animation clip name. The serialized info array is the page's only list of windows:
 * Panels is rebuilt from it on every read, and UpdateInfoPanels replaces it with snapshots of just
 * the showing windows and their CanvasGroup flags. Open and ForceOpen start a coroutine on the
 * window manager that waits for a set number of showing windows, then enables them, takes a new
 * snapshot and sets IsOpen. Windows already showing when opened are remembered by name, so a later
 * close can restore their saved flags instead of hiding them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalnoVo
{
    [System.Serializable]
    public class RB_WindowPage
    {
        #region Variables

        [SerializeField]
        public string Name = string.Empty;

        /// <summary>
        /// Holds one saved snapshot per window and is also the only source Panels draws from, so a
        /// window left out of it is invisible to every method here.
        /// </summary>
        [SerializeField]
        private RB_WindowInfo[] m_panelsInfoList;

        /// <summary>
        /// Holds the names of windows that were already showing when an open call named them. Open
        /// and ForceOpen add to it, Close and ForceClose remove entries one by one, and a name is
        /// never added twice.
        /// </summary>
        private IList<string> m_panelsNameList = new List<string>();
        #endregion

        #region MethodRegion
        /// <summary>
        /// Only the coroutines change this: the showing wait sets it true once its count matches,
        /// and the hiding wait sets it false.
        /// </summary>
        public bool IsOpen { get; protected set; }
        /// <summary>
        /// Builds a new array from the snapshot list on every read, so each use inside loops and
        /// lambdas repeats the projection.
        /// </summary>
        public RB_Window[] Panels => m_panelsInfoList.Select(x => x.Window).ToArray();

        public void UpdateInfoPanels()
        {
            // Panels is read once here, so replacing the field below does not disturb this query.
            // Hidden windows are dropped, so afterwards Panels holds only the windows that were
            // showing.
            var openPanels = Panels.Where(x => x.IsShowed);

            m_panelsInfoList = new RB_WindowInfo[openPanels.Count()];

            int index = 0;

            foreach (var panel in openPanels)
            {
                var panelInfo = FillPanelInfo(panel);
                m_panelsInfoList[index] = panelInfo;
                index++;
            }
        }

        public void SetPreviousStatePanels()
        {
            foreach (RB_Window l_panel in Panels)
            {
                // Matches by GameObject name, so if two windows share a name, both get the first
                // matching snapshot.
                var panelInfo = m_panelsInfoList.FirstOrDefault(x => x.Window.name == l_panel.name);

                if (panelInfo != null)
                {
                    l_panel.CanvasGroup.interactable = panelInfo.PreviousValueIntrectable;
                    l_panel.CanvasGroup.blocksRaycasts = panelInfo.PreviousValueBlocksRaycasts;
                }
            }
        }

        /// <summary>
        ///   <para>Use for reveal panel</para>
        /// </summary>
        /// <param name="triggers">Key it is name RB_Window and Value it is name reveal Animation clip</param>
        public void Open(Dictionary<string, string> triggers)
        {
            // Counts only trigger keys that name a window on this page; for example, triggers A, B
            // and X with only A and B on the page give 2. Unity runs the coroutine up to its first
            // yield at once, so if exactly 2 windows already show, the page is marked open before
            // the loop runs.
            RB_WindowManager.I.StartCoroutine(WaitAllShowing(triggers.Count(x => Panels.Any(y => y.name == x.Key))));

            foreach (var l_trigger in triggers)
            {
                RB_Window l_panel = Panels
                    .FirstOrDefault(x => x.name == l_trigger.Key);

                if (l_panel != null)
                {
                    // A window that is already showing is not shown again; its name is kept so
                    // that Close returns it to its snapshot state rather than hiding it.
                    if (l_panel.IsShowed)
                    {
                        if (!m_panelsNameList.Contains(l_panel.name))
                        {
                            m_panelsNameList.Add(l_panel.name);
                        }
                        l_panel.SetInteractive(true);
                    }
                    else
                    {
                        // The trigger value is passed on as the reveal clip name.
                        l_panel.Show(l_trigger.Value);
                    }
                }
            }
        }

        /// <summary>
        ///   <para>Use for reveal panel</para>
        /// </summary>
        /// <param name="triggers">Key it is name RB_Window and Value it is name reveal Animation clip</param>
        public void ForceOpen(Dictionary<string, string> triggers)
        {
            // Counts the same way as Open; only the show call below differs.
            RB_WindowManager.I.StartCoroutine(WaitAllShowing(triggers.Count(x => Panels.Any(y => y.name == x.Key))));

            foreach (var l_trigger in triggers)
            {
                RB_Window l_panel = Panels
                    .FirstOrDefault(x => x.name == l_trigger.Key);

                if (l_panel != null)
                {
                    if (l_panel.IsShowed)
                    {
                        if (!m_panelsNameList.Contains(l_panel.name))
                        {
                            m_panelsNameList.Add(l_panel.name);
                        }
                        l_panel.SetInteractive(true);
                    }
                    else
                    {
                        l_panel.ForceShow(l_trigger.Value);
                    }
                }
            }
        }

        /// <summary>
        ///   <para>Use for hide panel</para>
        /// </summary>
        /// <param name="triggers">Key it is name RB_Window and Value it is name hide Animation clip</param>
        public void Close(Dictionary<string, string> triggers)
        {
            // Counts the windows this call will actually hide: keys that are on the page and not
            // remembered as already open. For example, page A, B, C with triggers A and B, where B
            // is remembered, gives 1, and the wait ends when exactly one window is not showing.
            RB_WindowManager.I.StartCoroutine(WaitAllUnshowing(triggers.Count(x => m_panelsNameList.FirstOrDefault(y => y == x.Key) == null && Panels.Any(y => y.name == x.Key))));

            foreach (var l_trigger in triggers)
            {
                RB_Window l_panel = Panels
                    .FirstOrDefault(x => x.name == l_trigger.Key);

                if (l_panel == null) continue;

                // A remembered window that has a snapshot stays shown and only takes its
                // interactivity from the saved blocksRaycasts flag; without a snapshot it is
                // hidden like any other window.
                if (m_panelsNameList.Contains(l_panel.name))
                {
                    var panelInfo = m_panelsInfoList.FirstOrDefault(x => x.Window.name == l_panel.name);

                    if (panelInfo != null)
                    {
                        l_panel.SetInteractive(panelInfo.PreviousValueBlocksRaycasts);
                        m_panelsNameList.Remove(l_panel.name);
                    }
                    else
                    {
                        // Raycasts are turned off before Hide is called, so input stops reaching
                        // the window right away.
                        l_panel.CanvasGroup.blocksRaycasts = false;
                        l_panel.Hide(l_trigger.Value);
                    }
                }
                else
                {
                    l_panel.CanvasGroup.blocksRaycasts = false;
                    l_panel.Hide(l_trigger.Value);
                }
            }
        }

        /// <summary>
        ///   <para>Use for hide panel</para>
        /// </summary>
        /// <param name="triggers">Key it is name RB_Window and Value it is name hide Animation clip</param>
        public void ForceClose(Dictionary<string, string> triggers)
        {
            // Counts the same way as Close; only the hide call below differs.
            RB_WindowManager.I.StartCoroutine(WaitAllUnshowing(triggers.Count(x => m_panelsNameList.FirstOrDefault(y => y == x.Key) == null && Panels.Any(y => y.name == x.Key))));

            foreach (var l_trigger in triggers)
            {
                RB_Window l_panel = Panels
                    .FirstOrDefault(x => x.name == l_trigger.Key);

                if (l_panel == null) continue;

                if (m_panelsNameList.Contains(l_panel.name))
                {
                    var panelInfo = m_panelsInfoList.FirstOrDefault(x => x.Window.name == l_panel.name);

                    if (panelInfo != null)
                    {
                        l_panel.SetInteractive(panelInfo.PreviousValueBlocksRaycasts);
                        m_panelsNameList.Remove(l_panel.name);
                    }
                    else
                    {
                        l_panel.CanvasGroup.blocksRaycasts = false;
                        l_panel.ForceHide(l_trigger.Value);
                    }
                }
                else
                {
                    l_panel.CanvasGroup.blocksRaycasts = false;
                    l_panel.ForceHide(l_trigger.Value);
                }
            }
        }

        /// <summary>
        /// If there is no CanvasGroup, both saved flags stay false, so a later restore turns input
        /// off for that window.
        /// </summary>
        private RB_WindowInfo FillPanelInfo(RB_Window panel)
        {
            var panelInfo = new RB_WindowInfo();

            panelInfo.Window = panel;

            if (panel.CanvasGroup != null)
            {
                panelInfo.PreviousValueBlocksRaycasts = panel.CanvasGroup.blocksRaycasts;
                panelInfo.PreviousValueIntrectable = panel.CanvasGroup.interactable;
            }

            panelInfo.IsOpen = panel.IsShowed;

            return panelInfo;
        }

        private IEnumerator WaitAllShowing(int countPanels)
        {
            // Finishes only when the number of showing panels equals the number of triggers that
            // name a panel exactly. Other panels showing or hiding at the same time change this count.
            while (Panels.Count(x => x.IsShowed) != countPanels)
            {
                yield return null;
            }
            
            // Every showing window gets input here, including windows the triggers did not name.
            foreach (var l_panel in Panels.Where(x => x.IsShowed))
            {
                l_panel.SetInteractive(true);
            }

            // The snapshot is taken after the SetInteractive calls, so it records the flags as
            // they stand afterwards, and windows that are not showing drop out of Panels.
            UpdateInfoPanels();

            IsOpen = true;

            yield break;
        }

        private IEnumerator WaitAllUnshowing(int countPanels)
        {
            // Counts every window on the page that is not showing, including windows that were
            // hidden before this call.
            while (Panels.Count(x => !x.IsShowed) != countPanels)
            {
                yield return null;
            }

            IsOpen = false;

            yield break;
        }
        #endregion
    }

    /// <summary>
    /// Serialized snapshot of one window and its CanvasGroup flags as FillPanelInfo read them.
    /// </summary>
    [System.Serializable]

    public class RB_WindowInfo
    {
        /// <summary>
        ///  <para>ID panel</para>
        /// </summary>
        public RB_Window Window;
        /// <summary>>
        ///  <para>Is the window open?</para>
        /// </summary>
        public bool IsOpen;
        /// <summary>
        /// <para>Was this panel interactable?</para>
        /// </summary>
        public bool PreviousValueIntrectable;
        /// <summary>
        ///  <para>Is this panel was block raycast on the scene?</para>
        /// </summary>
        public bool PreviousValueBlocksRaycasts;
    }
}

/*
 * Pauses play and opens the pause window that matches the current play type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameScreen : MonoBehaviour
{
    public void OnButtonPauseClicked()
    {
        PlayManager.I.Pause();

        if (TransitionManager.I.CurrentPlayType == PlayTypes.Practice)
        {
            // The replay button is enabled before the practice screen opens, so it is visible on
            // arrival.
            var playPracticeScreen = HGL.HGL_WindowManager.I.GetWindow(
                "PlayPracticeScreen").GetComponent<PlayPracticeScreen>();
            playPracticeScreen.SetActiveReplayButton(true);
            HGL.HGL_WindowManager.I.OpenWindow(null, null, "PlayPracticeScreen", true, false, false);
        }
        else
        {
            HGL.HGL_WindowManager.I.OpenWindow(null, null, "PlayOfficialScreen", true, false, false);
        }
    }

    public void UpdateScores()
    {

    }
}

/*
 * Runs the pause window of a practice run, with the cached competition cover as background. Play
 * stays hidden behind a spinner until SetInteractablePlayButton(true). Replay is shown separately
 * through SetActiveReplayButton. Play and Replay close the window and hand control to PlayManager.
 * Exit restores the time scale and loads the main screen.
 */
using HGL;
using GalnoVo;
using UnityEngine;
using UnityEngine.UI;

public class PlayPracticeScreen : MonoBehaviour
{
    [SerializeField]
    private Button replayButton;

    [SerializeField]
    private Button playButton;

    [SerializeField]
    private Image background;

    [SerializeField]
    private GameObject spinner;

    private void OnEnable()
    {
        background.sprite = UserData.I.LastGameCover;
        background.color = Color.white;

        UserData.I.LastGameCover = background.sprite;

        ResizeBackground(background.mainTexture.width, background.mainTexture.height);
    }

    private void Awake()
    {
        playButton.gameObject.SetActive(false);
    }

    public void SetInteractablePlayButton(bool value)
    {
        spinner.SetActive(!value);
        playButton.gameObject.SetActive(value);
    }

    /// <summary>
    /// Independent of the spinner, so Replay can show while Play is still waiting.
    /// </summary>
    public void SetActiveReplayButton(bool value)
    {
        replayButton.gameObject.SetActive(value);
    }

    #region Buttons(From Inspector)
    public void OnButtonPlayClicked()
    {
        HGL_WindowManager.I.CloseWindow(null, null, "PlayPracticeScreen", true, false);
        PlayManager.I.Play();
    }

    public void OnButtonReplayClicked()
    {
        HGL_WindowManager.I.CloseWindow(null, null, "PlayPracticeScreen", true, false);
        PlayManager.I.Replay();
    }

    //On Exit from play screen in test practice
    public void OnButtonExitClicked()
    {
        AudioWrapper.I.PlaySfx("exit");
        // Restores normal game speed before leaving, so the main screen's animations do not run at
        // whatever Time.timeScale the practice run left set.
        Time.timeScale = 1f;
        TransitionManager.I.LoadMainScreen();
    }
    #endregion

    private void ResizeBackground(float width, float height)
    {
        var size = background.rectTransform.rect.size;

        if (Screen.width > Screen.height)
        {
            background.rectTransform.sizeDelta = new Vector2(0f, height);
        }
        else
        {
            background.rectTransform.sizeDelta = new Vector2(width, 0f);
        }
    }
}

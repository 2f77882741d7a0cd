/*
 * Runs the pause window of an official run, with the cached competition cover as background. The
 * play button stays hidden with the spinner shown until SetInteractablePlayButton(true) is called.
 * Play then closes the window and calls PlayManager.I.Play; Exit opens the exit confirmation
 * window.
 */
using HGL;
using GalnoVo;
using UnityEngine;
using UnityEngine.UI;

public class PlayOfficialScreen : MonoBehaviour
{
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

    /// <summary>
    /// Awake runs once before the first OnEnable, so the button starts hidden only on creation and
    /// later toggles come from SetInteractablePlayButton.
    /// </summary>
    private void Awake()
    {
        playButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// The spinner and the play button are always opposite, so exactly one of them shows.
    /// </summary>
    public void SetInteractablePlayButton(bool value)
    {
        spinner.SetActive(!value);
        playButton.gameObject.SetActive(value);
    }

    #region Buttons(From Inspector)
    public void OnButtonPlayClicked()
    {
        HGL_WindowManager.I.CloseWindow(null, null, "PlayOfficialScreen", true, false);
        PlayManager.I.Play();
    }

    public void OnButtonExitClicked()
    {
        AudioWrapper.I.PlaySfx("exit");
        HGL_WindowManager.I.CloseWindow(null, null, "PlayOfficialScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "ExitPlayConfirmationScreen", true, false, false);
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

/*
 * Runs the confirmation step before an official run, using the cover image cached in
 * UserData.LastGameCover. Completing plays an intro video and then loads the official game,
 * skipping the video when the user already has scores. Closing returns to MainScreen and restarts
 * the main music once that window has opened.
 */
using System.Collections;
using HGL;
using GalnoVo;
using UnityEngine;
using UnityEngine.UI;

public class OfficialRunConfirmationScreen : MonoBehaviour
{
    [SerializeField]
    private Image background;

    [SerializeField]
    private UnityEngine.Video.VideoPlayer videoPlayer;

    private void OnEnable()
    {
        background.sprite = UserData.I.LastGameCover;
        background.color = Color.white;

        UserData.I.LastGameCover = background.sprite;

        ResizeBackground(background.mainTexture.width, background.mainTexture.height);
    }

    #region Buttons(From Inspector)
    public void OnButtonCloseClicked()
    {
        AudioWrapper.I.PlaySfx("exit");
        HGL_WindowManager.I.CloseWindow(null, null, "OfficialRunConfirmationScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, () =>
        {
            AudioWrapper.I.PlayMusic("main");
        }, "MainScreen", true, false, false);
    }

    public void OnButtonCompleteNowClicked()
    {
        StartCoroutine(IE_PlayVideo());
    }

    public void OnButtonPlayPracticeInsteadClicked()
    {
        TransitionManager.I.LoadGameScreen(PlayTypes.Practice);
    }
    #endregion

    /// <summary>
    /// Users who already have scores go straight to the official game without the video.
    /// </summary>
    private IEnumerator IE_PlayVideo()
    {
        if (UserData.I.HasUserScores(CompetitonKandus.I.CurrentJalbevik.header.url))
        {
            TransitionManager.I.LoadGameScreen(PlayTypes.Official);
            yield break;
        }

        videoPlayer.gameObject.SetActive(true);
        videoPlayer.Play();

        // Waits one second before polling, because the loop below only waits while isPlaying is
        // true.
        yield return new WaitForSecondsRealtime(1f);

        while (videoPlayer.isPlaying)
        {
            // Yielding 0 waits a single frame between checks.
            yield return 0;
        }

        // The game loads while the video is still visible, and the player is hidden half a second
        // later so the change of screens stays covered.
        TransitionManager.I.LoadGameScreen(PlayTypes.Official);

        yield return new WaitForSecondsRealtime(0.5f);

        videoPlayer.gameObject.SetActive(false);
    }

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

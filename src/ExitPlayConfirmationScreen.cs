/*
 * Fills a confirmation background with the last game cover and sizes it to the screen's
 * orientation. Cancel swaps this window for the official play screen. Exit anyway restores normal
 * time and loads the main screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitPlayConfirmationScreen : MonoBehaviour
{
    [SerializeField]
    private Image background;

    private void OnEnable()
    {
        background.sprite = UserData.I.LastGameCover;

        background.color = Color.white;
        UserData.I.LastGameCover = background.sprite;
        // Passes the cover texture's pixel size, so the background keeps the cover's dimensions
        // along the axis it sets.
        ResizeBackground(background.mainTexture.width, background.mainTexture.height);
    }

    public void OnButtonCancelClicked()
    {
        HGL.HGL_WindowManager.I.CloseWindow(null, null, "ExitPlayConfirmationScreen", true, false);
        HGL.HGL_WindowManager.I.OpenWindow(null, null, "PlayOfficialScreen", true, false, false);

    }

    public void OnButtonExitAnywayClicked()
    {
        AudioWrapper.I.PlaySfx("exit");
        // Resets time scale before leaving, so the main screen does not run with whatever scale
        // gameplay last set.
        Time.timeScale = 1;
        TransitionManager.I.LoadMainScreen();
    }

    void ResizeBackground(float width, float height)
    {
        var screenSize = background.rectTransform.rect.size;

        // Landscape sets only the height from the texture and portrait sets only the width,
        // leaving the other axis of sizeDelta at zero.
        if (Screen.width > Screen.height)
        {
            background.rectTransform.sizeDelta = new Vector2(0, height);
        }
        else
        {
            background.rectTransform.sizeDelta = new Vector2(width, 0);
        }
    }
}

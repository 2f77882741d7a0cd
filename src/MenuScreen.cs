/*
 * Runs the side menu. It shows the stored user name and an edit button only when logged in. It
 * navigates to how-it-works and settings, opens the legal pages and a support mail, and can ask
 * the server to reset the current competition's leaderboard.
 */
using HGL;
using GalnoVo;
using TMPro;
using UnityEngine;
using WyrmTale;

public class MenuScreen : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI userNameText;

    [SerializeField]
    private GameObject btnEdit;

    /// <summary>
    /// Refreshed on every enable, so a login or logout made while the menu was closed shows the
    /// next time it opens.
    /// </summary>
    private void OnEnable()
    {
        if (UserData.I.IsLogin)
        {
            userNameText.text = UserData.I.LastUserName;
            btnEdit.SetActive(true);
        }
        else
        {
            userNameText.text = string.Empty;
            btnEdit.SetActive(false);
        }
    }

    #region Buttons(From Inspector)
    public void OnButtonCloseClicked()
    {
        AudioWrapper.I.PlaySfx("menu-sound");
        HGL_WindowManager.I.CloseWindow(null, null, "MenuScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "MainScreen", true, false, false);
    }

    public void OnButtonHowItWorksClicked()
    {
        HGL_WindowManager.I.CloseWindow(null, null, "MenuScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "HowItWorksScreen", true, false, false);
    }

    public void OnButtonEditClicked()
    {
        HGL_WindowManager.I.CloseWindow(null, null, "MenuScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "SettingsScreen", true, false, false);
    }

    public void OnButtonContactSupportClicked()
    {
        // A mailto link, so the device's default mail app opens with the support address filled
        // in.
        Application.OpenURL("mailto:win@gamehub.example");
    }

    public void OnButtonClearLeaderboardClicked()
    {
        // Sent directly with request.Send() rather than through RequestQueue. The reply is ignored
        // and nothing on screen refreshes.
        var request = ApiRequest.ResetLeaderboard((req, resp) =>
        {

        }, CompetitonKandus.I.CurrentJalbevik.header);

        request.Send();
    }

    public void OnButtonTermOfService_Clicked()
    {
        Application.OpenURL("https://www.gamehub.example/com-tos");
    }

    public void OnButtonPrivacy_Clicked()
    {
        Application.OpenURL("https://www.gamehub.example/com-privacy");
    }

    public void OnButtonRules_Clicked()
    {
        Application.OpenURL("https://www.gamehub.example/com-rules");
    }
    #endregion
}

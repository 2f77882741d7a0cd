/*
 * Edits the player's user name and payment email. Each time the screen is enabled it fills both
 * fields from UserData and remembers those values. Save checks the connection, validates only the
 * fields that changed, and sends one change request carrying just the changed values. It returns
 * to the menu on success or when nothing changed, and errors are shown through the shared
 * MessagePanel.
 */
using UnityEngine;
using GalnoVo;
using WyrmTale;
using BestHTTP;
using TMPro;
using HGL;
using System.Text.RegularExpressions;

public class SettingsScreen : MonoBehaviour
{
	[SerializeField]
	private TMP_InputField userNameText;

	[SerializeField]
	private TMP_InputField paymentEmailText;

	private string lastUserName;
	private string lastPaymentEmail;

	/// <summary>
	/// Allows 3 to 30 letters, digits, underscores, hyphens or dots, in any case: "ab" fails on
	/// length and "a.b_c" passes.
	/// </summary>
	private Regex validName = new Regex(@"^[a-z0-9_\-\.]{3,30}$", RegexOptions.IgnoreCase);
	private Regex validEmail = new Regex(@"^\w+[\w-\.]*\@\w+([-\.]\w+)*\.[a-z]{2,}$", RegexOptions.IgnoreCase);

	private void OnEnable ()
	{
		Init();
    }

	private void Init()
	{
		userNameText.text = UserData.I.LastUserName;
		paymentEmailText.text = UserData.I.CurrentUser.payment_email;

		lastUserName = UserData.I.LastUserName;
		lastPaymentEmail = UserData.I.CurrentUser.payment_email;
	}
	
	public void OnButtonCloseClicked()
    {
        // Only Close plays the menu sound; Cancel and Save switch windows silently.
        AudioWrapper.I.PlaySfx("menu-sound");
        
        HGL_WindowManager.I.CloseWindow(null, null, "SettingsScreen", true);
        HGL_WindowManager.I.OpenWindow(null, null, "MenuScreen", true);
    }

	public void OnButtonCancelClicked()
	{
		HGL_WindowManager.I.CloseWindow(null, null, "SettingsScreen", true);
        HGL_WindowManager.I.OpenWindow(null, null, "MenuScreen", true);
	}

	public void OnButtonSaveClicked()
	{
		if (!ConnectionProxy.I.Connected())
		{
			MessagePanel.title = "lbl_oops";
			MessagePanel.message = "dsc_no_connection";
			MessagePanel.OnOKClick = null;
			HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false);

			return;
		}

		// An unchanged name skips validation, so a stored name is accepted even if it no longer
		// matches.
		if (!lastUserName.Equals(userNameText.text) && !validName.IsMatch(userNameText.text))
		{
			MessagePanel.title = "lbl_oops";
			MessagePanel.message = "dsc_signup_short_username";
			MessagePanel.OnOKClick = null;
			HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false);

			return;
		}

		if (!lastPaymentEmail.Equals(paymentEmailText.text) && !validEmail.IsMatch(paymentEmailText.text))
		{
			MessagePanel.title = "lbl_oops";
			MessagePanel.message = "dsc_signup_email_error";
			MessagePanel.OnOKClick = null;
			HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false);

			return;
		}

		// Any unchanged field is sent as null.
		if (!lastUserName.Equals(userNameText.text) || !lastPaymentEmail.Equals(paymentEmailText.text))
		{
			HTTPRequest request = ApiRequest.ChangeHandle((req, resp) =>
			 {
				 if (resp != null && resp.IsSuccess)
				 {
					 // Stored in lower case, though the request sent the name as typed.
					 UserData.I.LastUserName = userNameText.text.ToLower();
					 UserData.I.ReloadUser();

					 HGL_WindowManager.I.CloseWindow(null, null, "SettingsScreen", true);
					 HGL_WindowManager.I.OpenWindow(null, null, "MenuScreen", true);
				 }
				 else if (resp != null)
				 {
					 MessagePanel.title = "lbl_oops";
					 MessagePanel.message = "dsc_username_error";
					 MessagePanel.OnOKClick = null;
					 HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false);
				 }
			 }, lastUserName.Equals(userNameText.text) ? null : userNameText.text
            , lastPaymentEmail.Equals(paymentEmailText.text) ? null : paymentEmailText.text);

			request.Send();
		}
		else
		{
            HGL_WindowManager.I.CloseWindow(null, null, "SettingsScreen", true);
            HGL_WindowManager.I.OpenWindow(null, null, "MenuScreen", true);
        }

	}
}

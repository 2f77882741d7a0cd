/*
 * Runs the sign-in window, offering Google and Facebook login plus links to the terms, privacy and
 * rules pages. A Google click starts the Android plugin, and the token later arrives through
 * GoogleSignIn. A Facebook click asks the SDK for read permissions, and FacebookAuthCallback sends
 * the resulting access token to the server. A successful server reply stores the returned token in
 * UserData and then waits for UserData's authentication-status event. Every failure calls
 * OnUserAuthenticationStatusChanged(false) directly. That method closes the window, runs the
 * caller's one-shot LoginResult only on success, and re-enables the buttons that were disabled
 * with the spinner at the click.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Facebook.Unity;
using HGL;
using GalnoVo;
using UnityEngine;
using UnityEngine.UI;
using WyrmTale;

public class LoginPanel : MonoBehaviour
{
    [SerializeField]
    private Button btnGoogleSighIn;

    [SerializeField]
    private Button btnFacebookSighIn;

    [SerializeField]
    private Button btnTerms;

    [SerializeField]
    private Button btnPrivacy;

    [SerializeField]
    private Button btnRules;

    [SerializeField]
    private Button btnClose;

    [SerializeField]
    private GameObject spinner;

    /// <summary>
    /// One-shot callback set by the opener; MainScreen sets it before opening LogInScreen. It runs
    /// only after a successful login and is cleared on every outcome that reaches
    /// OnUserAuthenticationStatusChanged.
    /// </summary>
    public System.Action LoginResult;

    public void OnGoogleSignInClick()
    {
        // Disables every button and shows the spinner until a callback re-enables them; on
        // platforms other than Android no sign-in starts, so the panel stays as it is.
        if (Application.platform == RuntimePlatform.Android)
        {
            EnableButtons(false);
            GoogleSignInAndroid.Init(gameObject.name);
            GoogleSignInAndroid.SignIn();
        }
    }

    /// <summary>
    /// Start runs once per component, so the buttons are reset here only on the first show; later
    /// resets come from EnableButtons(true) at the end of each attempt. It also reports the signup
    /// page view with the current competition's url through MixpanelWrapper.
    /// </summary>
    private IEnumerator Start()
    {
        EnableButtons(true);

        MixpanelWrapper.I.OnSignupPage("userID", CompetitonKandus.I.CurrentJalbevik.header.url, "sessionID");

        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Toggles each Button component's enabled flag and shows the spinner exactly when the buttons
    /// are off, so the two always flip together.
    /// </summary>
    private void EnableButtons(bool val)
    {
        btnGoogleSighIn.enabled = val;
        btnFacebookSighIn.enabled = val;
        btnTerms.enabled = val;
        btnPrivacy.enabled = val;
        btnRules.enabled = val;
        btnClose.enabled = val;

        spinner.SetActive(!val);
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

    /// <summary>
    /// Returns to MainScreen without clearing LoginResult, so a callback set by the opener stays
    /// pending and runs if a later login succeeds.
    /// </summary>
    public void OnButtonClose_Clicked()
    {
        HGL_WindowManager.I.CloseWindow(null, null, "LogInScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "MainScreen", true, false, false);
    }

    public void OnFacebookSignInClick()
    {
        EnableButtons(false);

        // Read permissions requested from Facebook; the server signup uses the access token these
        // grant.
        var perms = new List<string>() { "public_profile", "email" };

        FB.LogInWithReadPermissions(perms, FacebookAuthCallback);
    }

    private void FacebookAuthCallback(ILoginResult result)
    {
        // Success is judged by FB.IsLoggedIn rather than by the result argument. A cancel or an
        // SDK failure just re-enables the buttons, with no message shown.
        if (FB.IsLoggedIn)
        {
            var accessToken = AccessToken.CurrentAccessToken;

            var request = ApiRequest.FacebookSignup(OnFacebookSignin, accessToken.TokenString);
            // The request is queued on the shared RequestQueue and then sent; OnFacebookSignin
            // receives the reply.
            RequestQueue.I.AddRequest(request, false);
            RequestQueue.I.Send();
        }
        else
        {
            EnableButtons(true);
        }
    }

    private void OnLogin(HTTPRequest req, HTTPResponse resp)
    {
        if (resp != null && resp.IsSuccess)
        {
            JSON rsp = new JSON();
            rsp.serialized = resp.DataAsText;
            JSON jsonDataObj = rsp.ToJSON("access_token");

            string token = jsonDataObj.ToString("token");

            UserData.I.OnUserAuthenticationStatusChanged += OnUserAuthenticationStatusChanged;
            UserData.I.UserToken = token;
        }
        else
        {
            OnUserAuthenticationStatusChanged(false);
        }
    }

    /// <summary>
    /// Entry point for the Google token after OnGoogleSignInClick. It sends the token to the
    /// server, and OnGoogleSignIn handles the reply. The buttons stay disabled until that handler
    /// finishes.
    /// </summary>
    public void GoogleSignIn(string token)
    {
        var request = ApiRequest.GoogleSignup(OnGoogleSignIn, token);
        RequestQueue.I.AddRequest(request, false);
        RequestQueue.I.Send();
    }

    public void DebugUnity(string text)
    {
    }

    private void OnGoogleSignIn(HTTPRequest req, HTTPResponse resp)
    {
        if (resp != null && resp.IsSuccess)
        {
            JSON rsp = new JSON();
            rsp.serialized = resp.DataAsText;
            JSON jsonDataObj = rsp.ToJSON("access_token");

            string token = jsonDataObj.ToString("token");

            // The panel does not finish here on success. It attaches its handler just before
            // storing the token and waits for UserData to raise the status event; the handler then
            // detaches itself.
            UserData.I.OnUserAuthenticationStatusChanged += OnUserAuthenticationStatusChanged;
            UserData.I.UserToken = token;

            // Set before the analytics call below, which reads PlatformSignIn back.
            UserData.I.PlatformSignIn = "Google";

            //Mixpanel Signup Success
            MixpanelWrapper.I.OnSignupSuccess("userID", CompetitonKandus.I.CurrentJalbevik.header.url, "sessionID", UserData.I.PlatformSignIn);
        }
        else if (resp != null)
        {
            JSON rsp = new JSON();
            rsp.serialized = resp.DataAsText;
            string str = rsp.ToString("error");
            // Exact string match on the server's error text; any other wording falls through to
            // the generic message.
            if(str.Equals("Email is already exist"))
            {
                MessagePanel.title = "lbl_oops";
                MessagePanel.message = "dsc_google_exist";
                // MessagePanel's fields are static and shared, so an empty OnOKClick replaces any
                // handler left behind by an earlier message.
                MessagePanel.OnOKClick = () =>
                {

                };
                HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);
            }
            else
            {
                MessagePanel.title = "lbl_oops";
                MessagePanel.message = "dsc_unexpected_error";
                HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);
            }

            // After any message, the attempt still ends: the login window closes and the buttons
            // come back.
            OnUserAuthenticationStatusChanged(false);
        }
        else
        {
            // No response object at all, so nothing can be parsed and a Google-specific error is
            // shown.
            MessagePanel.title = "lbl_oops";
            MessagePanel.message = "dsc_google_error";
            HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);

            OnUserAuthenticationStatusChanged(false);
        }
    }

    private void OnFacebookSignin(HTTPRequest req, HTTPResponse resp)
    {
        if (resp != null && resp.IsSuccess)
        {
            JSON rsp = new JSON();
            rsp.serialized = resp.DataAsText;
            JSON jsonDataObj = rsp.ToJSON("access_token");

            string token = jsonDataObj.ToString("token");

            UserData.I.OnUserAuthenticationStatusChanged += OnUserAuthenticationStatusChanged;
            UserData.I.UserToken = token;

            UserData.I.PlatformSignIn = "Facebook";

            //Mixpanel Signup Success
            MixpanelWrapper.I.OnSignupSuccess("userID", CompetitonKandus.I.CurrentJalbevik.header.url, "sessionID", UserData.I.PlatformSignIn);
        }
        else if (resp != null)
        {
            JSON rsp = new JSON();
            rsp.serialized = resp.DataAsText;
            string str = rsp.ToString("error");
            if (str.Equals("Email is already exist"))
            {
                MessagePanel.title = "lbl_oops";
                MessagePanel.message = "dsc_facebook_exist";
                MessagePanel.OnOKClick = () =>
                {

                };
                HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);
            }
            else
            {
                MessagePanel.title = "lbl_oops";
                MessagePanel.message = "dsc_unexpected_error";
                HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);
            }

            OnUserAuthenticationStatusChanged(false);

            // Logs out of the Facebook SDK so that FB.IsLoggedIn is false and the next attempt
            // starts a fresh Facebook login. The Google path has no counterpart.
            FB.LogOut();
        }
        else
        {
            MessagePanel.title = "lbl_oops";
            MessagePanel.message = "dsc_facebook_error";
            HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);

            OnUserAuthenticationStatusChanged(false);

            FB.LogOut();
        }
    }

    private void OnUserAuthenticationStatusChanged(bool isLoggedIn)
    {
        // Removing the handler first makes it run once per subscription. On failure paths it was
        // never attached, and removing a delegate that is not in the list leaves the event
        // unchanged.
        UserData.I.OnUserAuthenticationStatusChanged -= OnUserAuthenticationStatusChanged;

        HGL_WindowManager.I.CloseWindow(null, null, "LogInScreen", true, false);

        Debug.Log(isLoggedIn);
        // For example, if isLoggedIn is true and MainScreen set LoginResult, the official-play
        // check runs. If isLoggedIn is false, the callback is dropped by the next line without
        // running.
        if (isLoggedIn && LoginResult != null)
        {
            LoginResult();
        }
        LoginResult = null;

        EnableButtons(true);
    }
}

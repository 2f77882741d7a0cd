/*
 * Boot screen that initializes or activates the Facebook SDK and the connection proxy, then waits
 * one second. If online it loads the current competition data; if not it shows a message whose OK
 * reloads this screen. Once the data arrives, the first pass loads the user and waits for the
 * authentication event before opening the main screen, and later passes open it directly.
 */
using System.Collections;
using UnityEngine;

using HGL;
using GalnoVo;
using Facebook.Unity;

public class StartLoader : MonoBehaviour
{
    private void Awake()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(FacebookInitCallback);
        }
        else
        {
            FB.ActivateApp();
        }

        ConnectionProxy.I.Init(2, 1);
    }

    private void FacebookInitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
    }

    // Use this for initialization
    IEnumerator Start()
    {
        yield return new WaitForSeconds(1);

        if(ConnectionProxy.I.Connected())
        {
            LoadCurrentJalbevik();
        }
        else
        {
            MessagePanel.title = "lbl_oops";
            MessagePanel.message = "dsc_no_connection";
            // OK reloads this loader screen, so the online check repeats.
            MessagePanel.OnOKClick = () =>
            {
                TransitionManager.I.LoadStartLoaderScreen();
            };
            HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false);
        }

        yield return 0;
    }

    void LoadCurrentJalbevik()
    {
        CompetitonKandus.I.LoadCurrentJalbevik(OnLoadCurrentJalbevik);
        CompetitonKandus.I.LoadLeaderboardJalbevik(null);
    }

    void OnLoadCurrentJalbevik()
    {
        if (!UserData.I.IsUserLoaded)
        {
            LoadUser();
            // Set right after Load starts, so a reload of this screen goes straight to the main
            // screen.
            UserData.I.IsUserLoaded = true;
        }
        else
        { 
            TransitionManager.I.LoadMainScreen();
        }
    }

    void LoadUser()
    {
        MixpanelWrapper.I.OnAppSession("userID", CompetitonKandus.I.CurrentJalbevik.header.url, "sessionID");

        UserData.I.OnUserAuthenticationStatusChanged += OnUserAuthenticationStatusChanged;

        UserData.I.Load();
    }

    private void OnUserAuthenticationStatusChanged(bool isLogin)
    {
        // Unsubscribes first, so only one authentication change leads to the main screen.
        UserData.I.OnUserAuthenticationStatusChanged -= OnUserAuthenticationStatusChanged;

        TransitionManager.I.LoadMainScreen();
    }
}

using System;
using BestHTTP;
using GalnoVo;
using UnityEngine;
using WyrmTale;

/// <summary>
/// The player's data: sign-in (token, user href, user record), a few one-time flags and the official
/// scores already recorded. Stored values live in PlayerPrefs and are read from there on every access,
/// so they survive restarts; IsLogin, CurrentUser, IsUserLoaded and LastGameCover last one session.
/// </summary>
public class UserData : GlobalSingletonBehaviour<UserData>
{
    private const string FirstLaunchKey = "FirstLaunch";
    private const string LeaderboardHintShowedKey = "LeaderboardHintShowed";
    private const string UserTokenKey = "UserToken";
    private const string UserHrefKey = "UserHref";
    private const string LastUserNameKey = "LastUserName";
    private const string PlatformSignInKey = "PlatformSignIn";
    private const string UserScoresKeyPrefix = "UserScores ";

    /// <summary>
    /// Raised once at the end of every authentication (<see cref="Load"/> or setting
    /// <see cref="UserToken"/>): true when the stored token was accepted and the user record was
    /// loaded, false on any failure (no token, no response, an error status).
    /// </summary>
    public event Action<bool> OnUserAuthenticationStatusChanged;

    /// <summary>
    /// Whether the user has been loaded this session (set by the loader screen).
    /// </summary>
    public bool IsUserLoaded { get; set; }

    /// <summary>
    /// True after a successful authentication; <see cref="CurrentUser"/> is set then.
    /// </summary>
    public bool IsLogin { get; private set; }

    /// <summary>
    /// The signed-in user's record from the server.
    /// </summary>
    public ApiDataUser CurrentUser { get; private set; }

    /// <summary>
    /// The cover of the current competition, kept for the screens that show it again.
    /// </summary>
    public Sprite LastGameCover { get; set; }

    /// <summary>
    /// True until the first launch has been recorded.
    /// </summary>
    public bool FirstLaunch
    {
        get { return PlayerPrefs.GetInt(FirstLaunchKey, 1) == 1; }
        set { PlayerPrefs.SetInt(FirstLaunchKey, value ? 1 : 0); }
    }

    public bool LeaderboardHintShowed
    {
        get { return PlayerPrefs.GetInt(LeaderboardHintShowedKey, 0) == 1; }
        set { PlayerPrefs.SetInt(LeaderboardHintShowedKey, value ? 1 : 0); }
    }

    /// <summary>
    /// The user's API token. Setting it stores it and authenticates it, which ends by raising
    /// <see cref="OnUserAuthenticationStatusChanged"/>.
    /// </summary>
    public string UserToken
    {
        get { return PlayerPrefs.GetString(UserTokenKey, string.Empty); }
        set
        {
            PlayerPrefs.SetString(UserTokenKey, value);
            Authenticate();
        }
    }

    /// <summary>
    /// The user's API path, e.g. "/users/u1" (set by the authentication).
    /// </summary>
    public string UserHref
    {
        get { return PlayerPrefs.GetString(UserHrefKey, string.Empty); }
        private set { PlayerPrefs.SetString(UserHrefKey, value); }
    }

    /// <summary>
    /// The user's handle as last known (shown in the menu and the settings).
    /// </summary>
    public string LastUserName
    {
        get { return PlayerPrefs.GetString(LastUserNameKey, string.Empty); }
        set { PlayerPrefs.SetString(LastUserNameKey, value); }
    }

    /// <summary>
    /// The provider used to sign in: "Google" or "Facebook".
    /// </summary>
    public string PlatformSignIn
    {
        get { return PlayerPrefs.GetString(PlatformSignInKey, string.Empty); }
        set { PlayerPrefs.SetString(PlatformSignInKey, value); }
    }

    /// <summary>
    /// Authenticates the stored token, if any. Always ends by raising
    /// <see cref="OnUserAuthenticationStatusChanged"/> once.
    /// </summary>
    public void Load()
    {
        Authenticate();
    }

    /// <summary>
    /// Writes the stored values to disk.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Fetches the user record again (e.g. after the handle or e-mail changed). Raises no event; on a
    /// failure the old record is kept.
    /// </summary>
    public void ReloadUser()
    {
        RequestUser(null);
    }

    /// <summary>
    /// Whether this user already has an official score recorded for the competition.
    /// </summary>
    public bool HasUserScores(string jalbevikUrl)
    {
        return PlayerPrefs.HasKey(UserScoresKey(jalbevikUrl));
    }

    /// <summary>
    /// Records this user's official score for the competition.
    /// </summary>
    public void SaveUserScores(string jalbevikUrl, float value)
    {
        PlayerPrefs.SetFloat(UserScoresKey(jalbevikUrl), value);
        PlayerPrefs.Save();
    }

    private static string UserScoresKey(string jalbevikUrl)
    {
        return UserScoresKeyPrefix + jalbevikUrl;
    }

    /// <summary>
    /// test_authentication turns the token into the user's href; the user request then loads the
    /// user's record.
    /// </summary>
    private void Authenticate()
    {
        if (string.IsNullOrEmpty(UserToken))
        {
            SetLoginStatus(false);
            return;
        }

        HTTPRequest request = ApiRequest.UserTestAuthentication(OnTestAuthentication, UserToken);
        RequestQueue.I.AddRequest(request, false);
        RequestQueue.I.Send();
    }

    private void OnTestAuthentication(HTTPRequest req, HTTPResponse resp)
    {
        string href = null;

        if (resp != null && resp.IsSuccess)
        {
            // The answer is {"user":{"href":"/users/<id>","text":"<handle>"}}. A body that does not
            // parse counts as a failure, so the status event is raised in every case.
            try
            {
                JSON rsp = new JSON();
                rsp.serialized = resp.DataAsText;
                JSON user = rsp.ToJSON("user");
                if (user != null)
                {
                    href = user.ToString("href");
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("UserData: bad test_authentication answer: " + e.Message);
            }
        }

        if (string.IsNullOrEmpty(href))
        {
            SetLoginStatus(false);
            return;
        }

        UserHref = href;
        RequestUser(SetLoginStatus);
    }

    /// <summary>
    /// Loads the user record from UserHref. On success it sets CurrentUser and LastUserName; the
    /// result (true on success) goes to <paramref name="done"/> when given.
    /// </summary>
    private void RequestUser(Action<bool> done)
    {
        HTTPRequest request = ApiRequest.JalbevikUser((req, resp) =>
        {
            bool loaded = false;

            if (resp != null && resp.IsSuccess)
            {
                try
                {
                    CurrentUser = new ApiDataUser(resp.DataAsText);
                    LastUserName = CurrentUser.handle;
                    loaded = true;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("UserData: bad user answer: " + e.Message);
                }
            }

            if (done != null)
            {
                done(loaded);
            }
        });
        RequestQueue.I.AddRequest(request, false);
        RequestQueue.I.Send();
    }

    private void SetLoginStatus(bool isLogin)
    {
        IsLogin = isLogin;

        if (OnUserAuthenticationStatusChanged != null)
        {
            OnUserAuthenticationStatusChanged(isLogin);
        }
    }
}

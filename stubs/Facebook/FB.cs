// Stand-in for the Facebook SDK's Facebook.Unity.FB (plain, not the real library): sign-in that always succeeds
// with an access token of its own, stable per install.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result);

    public static class FB
    {
        /// <summary>PlayerPrefs key of this stand-in (not the project's) holding the install's token.</summary>
        private const string TokenKey = "facebook_stub_token";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>Becomes initialized; the callback runs on the next frame.</summary>
        public static void Init(InitDelegate onInitComplete)
        {
            Host.Print("[facebook] init");
            IsInitialized = true;
            if (onInitComplete != null)
                Host.Post(() => onInitComplete());
        }

        public static void ActivateApp()
        {
            Host.Print("[facebook] activate app");
        }

        /// <summary>Signs in with this install's token; the callback runs on the next frame.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Host.Print("[facebook] login");
            if (!PlayerPrefs.HasKey(TokenKey))
                PlayerPrefs.SetString(TokenKey, "fb-" + Guid.NewGuid().ToString("N"));
            var token = new AccessToken(PlayerPrefs.GetString(TokenKey));

            Host.Post(() =>
            {
                AccessToken.CurrentAccessToken = token;
                if (callback != null)
                    callback(new LoginResult(token));
            });
        }

        public static void LogOut()
        {
            Host.Print("[facebook] logout");
            AccessToken.CurrentAccessToken = null;
        }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        /// <summary>The signed-in user's token, null when signed out.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
    }

    public interface ILoginResult
    {
        AccessToken AccessToken { get; }
    }

    internal class LoginResult : ILoginResult
    {
        public LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; private set; }
    }
}

// Stand-in for the Google sign-in Java plug-in com.privilin.signinplugin.SignIn (plain, not the real plug-in):
// signs in with a token of its own, stable per install, and reports it by UnitySendMessage.
using System;
using UnityEngine;

namespace Android
{
    internal static class GoogleSignInPlugin
    {
        /// <summary>PlayerPrefs key of this plug-in stand-in (not the project's) holding the install's token.</summary>
        private const string TokenKey = "google_signin_plugin_token";

        /// <summary>Name of the GameObject that gets the "GoogleSignIn" message.</summary>
        private static string receiverName;

        public static void Init(object context, object activity, string objectName, string clientId)
        {
            receiverName = objectName;
        }

        /// <summary>A frame later sends "GoogleSignIn" with the token to the object named in Init.</summary>
        public static void SignIn()
        {
            Host.Print("[google] sign in");
            if (!PlayerPrefs.HasKey(TokenKey))
                PlayerPrefs.SetString(TokenKey, "g-" + Guid.NewGuid().ToString("N"));
            string token = PlayerPrefs.GetString(TokenKey);
            string receiver = receiverName;

            Host.Post(() =>
            {
                if (receiver == null)
                    return;
                GameObject target = GameObject.Find(receiver);
                if (target != null)
                    target.SendMessage("GoogleSignIn", token);
            });
        }
    }
}

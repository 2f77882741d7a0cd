/*
 * Forwards Unity calls to a static Java sign-in class on Android, handing Init the application
 * context, current activity, a game object name and the server client ID; SignIn passes no
 * arguments.
 */
using UnityEngine;
public class GoogleSignInAndroid
{
	// Server Client ID
	private static readonly string CLIENT_ID ="YOUR_SERVER_CLIENT_ID.apps.googleusercontent.com";

    private static AndroidJavaClass signInClass;
	public static AndroidJavaClass getClass()
	{

		// The Java class handle is created on first use and cached, so later calls reuse it.
		if (signInClass == null) {
            signInClass = new AndroidJavaClass ("com.privilin.signinplugin.SignIn");
		}
        return signInClass;
	}

	public static void Init(string gameObject)
	{
		AndroidJavaClass jcPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    	AndroidJavaObject activity = jcPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
		getClass ().CallStatic("Init",new object[]{context,activity,gameObject,CLIENT_ID});
	}

    public static void SignIn()
    {
		getClass().CallStatic("SignIn");
    }
}

// Stand-in for Unity's Java class com.unity3d.player.UnityPlayer and its activity (plain, not the real classes).
namespace Android
{
    /// <summary>com.unity3d.player.UnityPlayer: holds the running activity.</summary>
    internal static class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();
    }

    /// <summary>The app's activity (android.app.Activity).</summary>
    internal class Activity
    {
        private readonly Context applicationContext = new Context();

        public Context getApplicationContext()
        {
            return applicationContext;
        }
    }

    /// <summary>The application context (android.content.Context); nothing is read from it.</summary>
    internal class Context
    {
    }
}

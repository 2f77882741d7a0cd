using System.Collections.Generic;
using mixpanel;

/// <summary>
/// Analytics facade: each method tracks one Mixpanel event with the user id, the contest (jalbevik) url, the
/// session id and, where given, the sign-in platform as properties.
/// </summary>
public class MixpanelWrapper : GlobalSingletonBehaviour<MixpanelWrapper>
{
    public void OnAppSession(string userId, string jalbevikUrl, string sessionId)
    {
        Track("App Session", userId, jalbevikUrl, sessionId, null);
    }

    public void OnSignupPage(string userId, string jalbevikUrl, string sessionId)
    {
        Track("Signup Page", userId, jalbevikUrl, sessionId, null);
    }

    public void OnSignupSuccess(string userId, string jalbevikUrl, string sessionId, string platform)
    {
        Track("Signup Success", userId, jalbevikUrl, sessionId, platform);
    }

    public void OnTournamentGame(string userId, string jalbevikUrl, string sessionId, string platform)
    {
        Track("Tournament Game", userId, jalbevikUrl, sessionId, platform);
    }

    public void OnPracticeGame(string userId, string jalbevikUrl, string sessionId, string platform)
    {
        Track("Practice Game", userId, jalbevikUrl, sessionId, platform);
    }

    private void Track(string eventName, string userId, string jalbevikUrl, string sessionId, string platform)
    {
        var properties = new Dictionary<string, object>
        {
            { "userId", userId },
            { "jalbevikUrl", jalbevikUrl },
            { "sessionId", sessionId }
        };
        if (platform != null)
            properties.Add("platform", platform);

        Mixpanel.Track(eventName, properties);
    }
}

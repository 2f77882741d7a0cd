/*
 * Tests the startup path: Splash hands over to StartLoader, which loads the competition, its
 * leaderboard and the user and then the Main scene. With no connection, the loader shows a message
 * whose OK button runs it again. A stored token that the server rejects still ends on Main, signed
 * out. The Splash test steps the host clock by hand; the others poll with App.Until.
 */
using System.Linq;
using HGL;
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The start: Splash, then the start loader's connection check and loads.</summary>
    public class StartTests
    {
        [Fact]
        public void SplashLoadsTheStartLoaderAfterHalfASecond()
        {
            App.Start(App.DeadUrl());
            // Each Host.Step moves 0.1 s, so the checks fall at 0.1, 0.4 and 0.7 s.
            Host.Step(0.1f);
            Assert.StartsWith("scene: Splash", Host.ScreenText());
            Assert.Contains("\nSplashScreen", Host.ScreenText());
            for (var i = 0; i < 3; i++) Host.Step(0.1f);
            // At 0.4 s Splash is still active; by 0.7 s StartLoader has replaced it.
            Assert.Equal("Splash", Host.ActiveScene);

            for (var i = 0; i < 3; i++) Host.Step(0.1f);
            Assert.Equal("StartLoader", Host.ActiveScene);
            Assert.Contains("LoadingView", Host.ScreenText());
            Assert.DoesNotContain("SplashScreen", Host.ScreenText());
        }

        [Fact]
        public void StartLoaderLoadsCompetitionLeaderboardAndUserThenTheMainScene()
        {
            using var server = App.Server();
            App.Start(server.Url);

            Assert.True(App.Until(() => Host.ActiveScene == "Main"), Host.ScreenText());
            Assert.Equal("/kandus/k1", CompetitonKandus.I.CurrentJalbevik.header.url);
            Assert.Contains("Starting Scene", CompetitonKandus.I.CurrentJalbevik.data);
            Assert.Contains(server.Log, l => l.StartsWith("GET /kandus?url$in=/kandus/k1") && l.EndsWith("200"));
            // The leaderboard loads alongside and is not awaited.
            Assert.True(App.Until(() => server.Log.Any(l => l.StartsWith("GET /scores?jalbevik.href=/kandus/k1&_sort=-value"))));
            // LeaderboardJson stays null until the leaderboard arrives, hence the ?. and the ==
            // true.
            Assert.True(App.Until(() => CompetitonKandus.I.LeaderboardJson?.Contains("alice") == true));
            Assert.Contains("[analytics] App Session userId=userID, jalbevikUrl=/kandus/k1, sessionId=sessionID", Host.Output);
        }

        [Fact]
        public void WithoutConnectionTheLoaderSaysSoAndOkChecksAgain()
        {
            App.Start(App.DeadUrl());

            Assert.True(App.Until(() => App.Shown("MessagePanel")), Host.ScreenText());
            Assert.Equal(Localization.GetString("lbl_oops"), App.Text("messageTitleText"));
            Assert.Equal(Localization.GetString("dsc_no_connection"), App.Text("messageText"));
            // Checks that the text was localized and is not the raw key.
            Assert.NotEqual("dsc_no_connection", App.Text("messageText"));

            App.Click("OkButton");
            // OK reloads StartLoader, counted by its "[scene] StartLoader" line reaching 2, and
            // the message appears again.
            Assert.True(App.Until(() => App.Printed("[scene] StartLoader") == 2));
            Assert.True(App.Until(() => App.Shown("MessagePanel")));
            Assert.Equal("StartLoader", Host.ActiveScene);
        }

        [Fact]
        public void AStoredTokenTheServerRejectsLoadsTheMainSceneSignedOut()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.Start(server.Url, data);
            // The token is stored right after Start; the server log below shows the loader sent it
            // and got 401.
            PlayerPrefs.SetString("UserToken", "tok-unknown");

            Assert.True(App.Until(() => Host.ActiveScene == "Main"));
            Assert.False(UserData.I.IsLogin);
            Assert.Contains(server.Log, l => l.StartsWith("GET /meta/test_authentication?_access_token=tok-unknown -> 401"));
        }
    }
}

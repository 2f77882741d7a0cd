/*
 * Tests signing in from the official-play button with Facebook or Google against the test server,
 * and what the confirmation screen's buttons lead to. They also cover the login window's legal
 * links and its close button. Each test reaches the main screen with App.StartToMain. Passing the
 * same App.NewData object to a second StartToMain restarts the app with the stored data kept,
 * which is how staying signed in across a restart is checked.
 */
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>Signing in before the official run, and the official run's confirmation.</summary>
    public class SignInTests
    {
        [Fact]
        public void FacebookSignInOpensTheConfirmationAndStaysSignedInAtTheNextStart()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);

            App.SignInWithFacebook();
            Assert.False(App.Shown("LogInScreen"));
            Assert.True(UserData.I.IsLogin);
            Assert.Equal("Facebook", UserData.I.PlatformSignIn);
            // The OAuth token carries a per-provider prefix ("fb-" here, "g-" for Google), and the
            // provider is named in the query.
            Assert.Contains(server.Log, l => l.StartsWith("POST /meta/login/oauth?token=fb-") && l.Contains("provider=facebook"));
            // A successful signup sends an analytics event with user, competition, session and
            // platform.
            Assert.Contains("[analytics] Signup Success userId=userID, jalbevikUrl=/kandus/k1, sessionId=sessionID, platform=Facebook", Host.Output);

            App.Click("ConfirmCloseButton");
            App.Click("MenuButton");
            Assert.Equal("player1", App.Text("userNameText"));
            Assert.True(App.Shown("EditButton"));

            // The second start reuses the stored data, so the player is still signed in and
            // official play goes straight to the confirmation screen.
            App.StartToMain(server.Url, data);
            Assert.True(UserData.I.IsLogin);
            App.Click("PlayOfficialButton");
            Assert.True(App.Shown("OfficialRunConfirmationScreen"));
            Assert.False(App.Shown("LogInScreen"));
        }

        [Fact]
        public void GoogleSignInOpensTheConfirmation()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);

            App.Click("PlayOfficialButton");
            App.Click("GoogleButton");
            // The Google path is waited for with App.Until rather than checked at once.
            Assert.True(App.Until(() => App.Shown("OfficialRunConfirmationScreen")), Host.ScreenText());
            Assert.Contains(server.Log, l => l.StartsWith("POST /meta/login/oauth?token=g-") && l.Contains("provider=google"));
            Assert.Equal("Google", UserData.I.PlatformSignIn);
            App.Click("ConfirmCloseButton");
            App.Click("MenuButton");
            Assert.Equal("player1", App.Text("userNameText"));
        }

        [Fact]
        public void ConfirmationClosesToTheMainScreenOrStartsThePracticeOrOfficialGame()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);
            App.SignInWithFacebook();

            // Sign-in stops the main music; only after that is the count of "[sound] main" lines
            // taken as a baseline.
            Assert.True(App.Until(() => Host.Output.Contains("[music] stop main")));
            var music = App.Printed("[sound] main");
            App.Click("ConfirmCloseButton");
            Assert.True(App.Shown("MainScreen") && !App.Shown("OfficialRunConfirmationScreen"));
            // Closing the confirmation prints "[sound] main" exactly once more.
            Assert.Equal(music + 1, App.Printed("[sound] main"));

            App.Click("PlayOfficialButton");
            App.Click("PlayPracticeInsteadButton");
            Assert.True(App.Until(() => Host.ActiveScene == "Game"));
            Assert.Equal(PlayTypes.Practice, TransitionManager.I.CurrentPlayType);

            // Restarts to the main screen with the same data, still signed in.
            App.StartToMain(server.Url, data);
            App.Click("PlayOfficialButton");
            App.Click("CompleteNowButton");
            Assert.True(App.Until(() => Host.Output.Contains("[video] play")));
            // Half a second after the video starts, the scene is still Main; the game scene loads
            // only later, as an official run.
            App.Wait(0.5);
            Assert.Equal("Main", Host.ActiveScene);
            Assert.True(App.Until(() => Host.ActiveScene == "Game"));
            Assert.Equal(PlayTypes.Official, TransitionManager.I.CurrentPlayType);
        }

        [Fact]
        public void LoginWindowShowsTheLegalPagesAndClosesToTheMainScreen()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);

            App.Click("PlayOfficialButton");
            Assert.True(App.Shown("LogInScreen"));
            // Waits 0.2 s after the login screen shows before clicking its buttons.
            App.Wait(0.2);
            App.Click("LoginTermsButton");
            App.Click("LoginPrivacyButton");
            App.Click("LoginRulesButton");
            // Each legal button opens its URL, which shows in the output as an "[url]" line.
            Assert.Contains("[url] https://www.gamehub.example/com-tos", Host.Output);
            Assert.Contains("[url] https://www.gamehub.example/com-privacy", Host.Output);
            Assert.Contains("[url] https://www.gamehub.example/com-rules", Host.Output);

            App.Click("LoginCloseButton");
            Assert.False(App.Shown("LogInScreen"));
            Assert.True(App.Shown("MainScreen"));
            Assert.False(UserData.I.IsLogin);
        }
    }
}

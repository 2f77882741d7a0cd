/*
 * Starts the app against a stub server and checks the main scene's windows: the first-launch
 * tutorial, the competition on the main screen, the menu and its links, the leaderboard with its
 * hint and footer, the settings form and the force-update panel. Tests that restart pass the same
 * NewData folder to each start, so what the first start stored carries over to the next, such as
 * the tutorial having been seen or a saved score. Most steps use App.Click or App.Type, followed
 * by assertions on App.Shown, App.Text or the server log.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using HGL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The main scene's windows: tutorial, main screen, menu, leaderboard, settings, force update.</summary>
    public class MainSceneTests
    {
        [Fact]
        public void FirstLaunchShowsHowItWorksOnceThenTheMainScreen()
        {
            using var server = App.Server();
            // A fresh data folder, reused by the second Start, so the tutorial does not return
            // after a restart.
            var data = App.NewData();
            App.Start(server.Url, data);

            Assert.True(App.Until(() => App.Shown("HowItWorksScreen")), Host.ScreenText());
            Assert.False(App.Shown("MainScreen"));
            // The slides advance one at a time. The close button appears only once Continue is
            // gone, on the third slide.
            Assert.True(App.Shown("Slide1"));
            App.Click("ContinueButton");
            Assert.True(App.Shown("Slide2") && !App.Shown("Slide1"));
            Assert.False(App.Shown("HowItWorksCloseButton"));
            App.Click("ContinueButton");
            Assert.True(App.Shown("Slide3"));
            Assert.False(App.Shown("ContinueButton"));
            App.Click("HowItWorksCloseButton");
            Assert.True(App.Shown("MainScreen"));
            Assert.False(App.Shown("HowItWorksScreen"));

            App.Start(server.Url, data);
            Assert.True(App.Until(() => App.Shown("MainScreen")));
            Assert.False(App.Shown("HowItWorksScreen"));
        }

        [Fact]
        public void MainScreenShowsTheCompetitionCountdownCoverAndMusic()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);

            // Title, description and prize come from the competition, and the background sprite is
            // 64 pixels wide.
            Assert.Equal("Space Run", App.Text("titleText"));
            Assert.Equal("Dodge the rocks and collect the stars", App.Text("descText"));
            Assert.Equal("$25,000", App.Text("prizeText"));
            Assert.Equal(64, App.Find("Background").GetComponent<Image>().sprite.texture.width);
            Assert.Contains("[sound] main", Host.Output);
            // The cover is fetched with status 200 and the client version is queried for the
            // Android client.
            Assert.Contains(server.Log, l => l.StartsWith("GET /jalbevik/cover.png -> 200"));
            Assert.Contains(server.Log, l => l.StartsWith("GET /client_version?client=competition_android"));
            Assert.True(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);

            // The countdown starts at 167:59:, just under the 168 hours of seven days, and must
            // change within 1.2 s.
            Assert.True(App.Until(() => App.Text("timeText").StartsWith("167:59:")), App.Text("timeText"));
            var before = App.Text("timeText");
            App.Wait(1.2);
            Assert.NotEqual(before, App.Text("timeText"));
        }

        [Fact]
        public void WithoutTheCoverTheMainScreenStillShowsTheCompetition()
        {
            using var server = App.Server();
            App.Start(server.Url);
            Assert.True(App.Until(() => App.Shown("HowItWorksScreen")), Host.ScreenText());
            // The server is stopped while the tutorial is showing, so the main screen loads after
            // that. Once the loader is gone, the title and an enabled official button must still
            // be there.
            server.Stop();
            App.Click("ContinueButton");
            App.Click("ContinueButton");
            App.Click("HowItWorksCloseButton");

            Assert.True(App.Until(() => !App.Shown("Loader")), Host.ScreenText());
            Assert.Equal("Space Run", App.Text("titleText"));
            Assert.True(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void OfficialButtonIsGreyedWhenAScoreIsStoredForThisCompetition()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);
            // Saving a score for this competition and then restarting with the same data greys the
            // official button.
            UserData.I.SaveUserScores("/kandus/k1", 10);

            App.StartToMain(server.Url, data);
            Assert.False(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void WhenTheCompetitionEndsTheMainScreenGoesBackToTheStartLoader()
        {
            // The competition lasts 6 s. Within 10 s the StartLoader scene line must have been
            // printed a second time.
            using var server = App.Server(competitionSeconds: 6);
            App.StartToMain(server.Url);

            Assert.True(App.Until(() => App.Printed("[scene] StartLoader") == 2, 10));
        }

        [Fact]
        public void MenuShowsTheAccountLinksAndClearsTheLeaderboard()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);
            App.StartToMain(server.Url, data);

            App.Click("MenuButton");
            Assert.True(App.Shown("MenuScreen") && !App.Shown("MainScreen"));
            // Without sign-in, the user name is empty and the edit button is hidden.
            Assert.Equal("", App.Text("userNameText"));
            Assert.False(App.Shown("EditButton"));

            App.Click("MenuTermsButton");
            App.Click("MenuPrivacyButton");
            App.Click("MenuRulesButton");
            App.Click("ContactSupportButton");
            // Each of the four menu links prints a [url] line with its address.
            Assert.Contains("[url] https://www.gamehub.example/com-tos", Host.Output);
            Assert.Contains("[url] https://www.gamehub.example/com-privacy", Host.Output);
            Assert.Contains("[url] https://www.gamehub.example/com-rules", Host.Output);
            Assert.Contains("[url] mailto:win@gamehub.example", Host.Output);

            App.Click("ClearLeaderboardButton");
            // Clearing the leaderboard brings the server's score count down to 0.
            Assert.True(App.Until(() => server.ScoreCount == 0));

            App.Click("HowItWorksButton");
            Assert.True(App.Shown("HowItWorksScreen") && !App.Shown("MenuScreen"));
            App.Click("ContinueButton");
            App.Click("ContinueButton");
            App.Click("HowItWorksCloseButton");
            Assert.True(App.Shown("MenuScreen"));

            App.Click("MenuCloseButton");
            Assert.True(App.Shown("MainScreen") && !App.Shown("MenuScreen"));
        }

        [Fact]
        public void LeaderboardListsTheTopScoresAndShowsTheHintOnce()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);

            App.Click("LeaderboardButton");
            Assert.True(App.Shown("LeaderboardScreen") && !App.Shown("MainScreen"));
            var rows = App.Find("Container").GetComponentsInChildren<LeaderboardItem>();
            // The rows list the top three players in rank order, and the first row's score is
            // 1200.
            Assert.Equal(new[] { "1. alice", "2. bob", "3. carol" }, rows.Select(r => r.transform.Find("userTextMesh").GetComponent<TMPro.TMP_Text>().text));
            Assert.Equal("1200", rows[0].transform.Find("scoreTextMesh").GetComponent<TMPro.TMP_Text>().text);
            // The hint shows on the first visit and is gone after Got It. After a restart with the
            // same data it stays hidden.
            Assert.True(App.Shown("LeaderboardHint"));
            App.Click("GotItButton");
            Assert.False(App.Shown("LeaderboardHint"));
            App.Click("LeaderboardCloseButton");
            Assert.True(App.Shown("MainScreen"));

            App.StartToMain(server.Url, data);
            App.Click("LeaderboardButton");
            Assert.True(App.Shown("LeaderboardScreen"));
            Assert.False(App.Shown("LeaderboardHint"));
        }

        [Fact]
        public void LeaderboardFooterShowsTheSignedInPlayersOwnScoreBelowTheTopTen()
        {
            using var server = App.Server();
            var data = App.NewData();
            App.StartToMain(server.Url, data);
            App.SignInWithFacebook();
            // Ten other players sign in through the OAuth endpoint; the token is element 5 after
            // splitting the response on double quotes. They post scores from 2000 to 2009, filling
            // the top ten, and the signed-in player then posts 5. Each .Result blocks until its
            // request finishes.
            using (var http = new HttpClient())
            {
                string Post(string path, string form = "") =>
                    http.PostAsync(server.Url + path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
                for (var i = 0; i < 10; i++)
                {
                    var token = Post("/meta/login/oauth?token=other" + i + "&client=competition_android&provider=google").Split('"')[5];
                    Post("/scores", "value=" + (2000 + i) + "&jalbevik=/kandus/k1&_access_token=" + token);
                }
                Post("/scores", "value=5&jalbevik=/kandus/k1&_access_token=" + UserData.I.UserToken);
            }

            App.StartToMain(server.Url, data);
            App.Click("LeaderboardButton");
            // Only ten rows are listed, so the player's own score of 5 appears in the footer. The
            // footer name is shown with a leading space.
            Assert.Equal(10, App.Find("Container").transform.childCount);
            Assert.True(App.Until(() => App.Shown("FooterItem")));
            Assert.Equal(" player1", App.Text("footerUserText"));
            Assert.Equal("5", App.Text("footerScoreText"));
        }

        [Fact]
        public void LeaderboardWithoutScoresSaysSoAndOkReturnsToTheMainScreen()
        {
            // With scores turned off on the server, opening the leaderboard shows the localized
            // error message instead, and Ok goes back to the main screen.
            using var server = App.Server(scores: false);
            App.StartToMain(server.Url);

            App.Click("LeaderboardButton");
            Assert.True(App.Shown("MessagePanel"));
            Assert.Equal(Localization.GetString("dsc_leaderboard_error"), App.Text("messageText"));
            App.Click("OkButton");
            Assert.True(App.Shown("MainScreen"));
            Assert.False(App.Shown("LeaderboardScreen"));
            Assert.False(App.Shown("MessagePanel"));
        }

        [Fact]
        public void SettingsCheckTheNameAndEmailAndSendAValidChange()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            App.SignInWithFacebook();
            App.Click("ConfirmCloseButton");
            App.Click("MenuButton");
            Assert.Equal("player1", App.Text("userNameText"));

            App.Click("EditButton");
            Assert.True(App.Shown("SettingsScreen"));
            Assert.Equal("player1", App.Find("UserNameField").GetComponent<TMPro.TMP_InputField>().text);
            Assert.Equal("player1@mail.example", App.Find("PaymentEmailField").GetComponent<TMPro.TMP_InputField>().text);

            // A two-letter name gives the short-name message, and an email without a dot after the
            // @ gives the email error. Neither sends a request, as the empty log of POST /users/
            // shows after 0.5 s.
            App.Type("UserNameField", "ab");
            App.Click("SettingsSaveButton");
            Assert.Equal(Localization.GetString("dsc_signup_short_username"), App.Text("messageText"));
            App.Click("OkButton");
            App.Type("UserNameField", "player1");
            App.Type("PaymentEmailField", "pay@mail");
            App.Click("SettingsSaveButton");
            Assert.Equal(Localization.GetString("dsc_signup_email_error"), App.Text("messageText"));
            App.Click("OkButton");
            App.Wait(0.5);
            Assert.DoesNotContain(server.Log, l => l.StartsWith("POST /users/"));

            // A name the server rejects makes the username error appear once the reply comes back.
            App.Type("UserNameField", "alice");
            App.Type("PaymentEmailField", "player1@mail.example");
            App.Click("SettingsSaveButton");
            Assert.True(App.Until(() => App.Shown("MessagePanel")));
            Assert.Equal(Localization.GetString("dsc_username_error"), App.Text("messageText"));
            App.Click("OkButton");

            // A valid name and email are saved. The menu shows the name in lower case, and the
            // stored payment email is updated.
            App.Type("UserNameField", "Star_Pilot");
            App.Type("PaymentEmailField", "pay@mail.example.info");
            App.Click("SettingsSaveButton");
            Assert.True(App.Until(() => App.Shown("MenuScreen")), Host.ScreenText());
            Assert.Equal("star_pilot", App.Text("userNameText"));
            Assert.True(App.Until(() => UserData.I.CurrentUser.payment_email == "pay@mail.example.info"));

            // Cancel and the close button each lead back to the menu without saving.
            App.Click("EditButton");
            App.Click("SettingsCancelButton");
            Assert.True(App.Shown("MenuScreen"));
            App.Click("EditButton");
            App.Click("SettingsCloseButton");
            Assert.True(App.Shown("MenuScreen") && !App.Shown("SettingsScreen"));
        }

        [Fact]
        public void ANewerClientVersionOpensTheForceUpdatePanel()
        {
            // With the server's client version set to 15, the force-update panel opens over the
            // main screen. Update prints the store link exactly once.
            using var server = App.Server(clientVersion: 15);
            App.StartToMain(server.Url);

            Assert.True(App.Until(() => App.Shown("ForceUpdatePanel")));
            Assert.True(App.Shown("MainScreen"));
            App.Click("UpdateButton");
            Assert.Equal(1, App.Printed("[url] https://play.google.com/store/apps/details?id=com.galnovo.app"));
        }
    }
}

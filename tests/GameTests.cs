/*
 * Drives the game scene through App and Host against a stub server: practice play, pausing and
 * replay, the official run, leaving it, and a game whose starting scene cannot be found. In the
 * practice test no score is posted, while the official run that reaches its end posts exactly one
 * and then disables its button. The score screen is checked after 20 s of play in the runs that
 * reach it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The competition's game in the Game scene: practice, pause, the official run, leaving it.</summary>
    public class GameTests
    {
        [Fact]
        public void PracticeLoadsTheGameWithItsImagePlaysItAndShowsTheScoreAtTheEnd()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);

            App.Click("PlayPracticeButton");
            // While the game loads, the spinner shows and the Play button does not. Once Play
            // appears, the spinner and the replay button are gone.
            Assert.True(App.Until(() => Host.ActiveScene == "Game" && App.Shown("Spinner")), Host.ScreenText());
            Assert.False(App.Shown("PlayButton"));
            Assert.True(App.Until(() => App.Shown("PlayButton")), Host.ScreenText());
            Assert.False(App.Shown("Spinner") || App.Shown("ReplayButton"));
            // Loading requests the game's asset by its id, then the star image, whose texture is
            // 32 pixels wide.
            Assert.Contains(server.Log, l => l.StartsWith("GET /assets?url$in=/assets/00000000-0000-4000-8000-000000000001"));
            Assert.Contains(server.Log, l => l.StartsWith("GET /files/star.png"));
            Assert.Equal(32, App.Find("Star").GetComponentInChildren<SpriteRenderer>().sprite.texture.width);

            App.Click("PlayButton");
            // The analytics line is matched only up to platform=, so the platform value itself is
            // not checked.
            Assert.Contains("[analytics] Practice Game userId=userID, jalbevikUrl=/kandus/k1, sessionId=sessionID, platform=", Host.Output);
            App.Touch("Star");
            Assert.Equal("1", App.Text("ScoreText"));
            App.Touch("Star");
            Assert.Equal("2", App.Text("ScoreText"));
            Assert.False(App.Shown("GameScoreScreen"));

            App.Play(20);
            Assert.True(App.Shown("GameScoreScreen"));
            Assert.Equal("2", App.Text("scoreText"));
            // Practice ends on the score screen without any POST to /scores.
            Assert.DoesNotContain(server.Log, l => l.StartsWith("POST /scores"));

            App.Click("ScoreExitButton");
            Assert.True(App.Until(() => App.Shown("MainScreen")));
        }

        [Fact]
        public void PausingStopsTheClockReplayStartsOverAndPlayResumes()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            App.Click("PlayButton");
            App.Touch("Star");
            App.Play(2);

            App.Click("PauseButton");
            Assert.True(App.Shown("PlayPracticeScreen") && App.Shown("ReplayButton"));
            // While paused, the clock label stays the same over 2 s of play. After Play it moves
            // on again, and the score of 1 from before the pause is kept.
            string clock = App.Text("Clock");
            App.Play(2);
            Assert.Equal(clock, App.Text("Clock"));

            App.Click("PlayButton");
            Assert.False(App.Shown("PlayPracticeScreen"));
            App.Play(1);
            Assert.NotEqual(clock, App.Text("Clock"));
            Assert.Equal("1", App.Text("ScoreText"));

            App.Click("PauseButton");
            App.Click("ReplayButton");
            // Replay sets the score back to 0 and restarts the clock, which reads 00: at its start
            // after 0.5 s.
            Assert.Equal("0", App.Text("ScoreText"));
            App.Play(0.5);
            Assert.StartsWith("00:", App.Text("Clock"));
            App.Touch("Star");
            Assert.Equal("1", App.Text("ScoreText"));
        }

        [Fact]
        public void TheOfficialRunPostsItsScoreOnceAndCannotBePlayedAgain()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            // The count is taken before sign-in and the run, so the later check expects exactly
            // one more score.
            int scores = server.ScoreCount;
            App.SignInWithFacebook();

            App.Click("CompleteNowButton");
            Assert.True(App.Until(() => Host.ActiveScene == "Game" && App.Shown("PlayOfficialScreen")), Host.ScreenText());
            Assert.True(App.Until(() => App.Shown("PlayButton")), Host.ScreenText());
            Assert.False(App.Shown("ReplayButton"));
            App.Click("PlayButton");
            App.Touch("Star");
            App.Touch("Star");
            App.Touch("Star");
            App.Play(20);

            Assert.True(App.Shown("GameScoreScreen"));
            Assert.Equal("3", App.Text("scoreText"));
            Assert.True(UserData.I.HasUserScores("/kandus/k1"));
            // After the score arrives, 2 s more of play must still leave a single POST to /scores
            // in the log.
            Assert.True(App.Until(() => server.ScoreCount == scores + 1));
            App.Play(2);
            Assert.Single(server.Log, l => l.StartsWith("POST /scores"));

            App.Click("ScoreExitButton");
            Assert.True(App.Until(() => App.Shown("MainScreen") && !App.Shown("Loader")));
            // Back on the main screen, the official button is no longer interactable, and a click
            // on it through Host fails.
            Assert.False(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);
            Assert.False(Host.Click("PlayOfficialButton"));
        }

        [Fact]
        public void LeavingThePausedOfficialRunPostsNoScore()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            App.SignInWithFacebook();
            App.Click("CompleteNowButton");
            Assert.True(App.Until(() => Host.ActiveScene == "Game" && App.Shown("PlayButton")), Host.ScreenText());
            App.Click("PlayButton");
            App.Play(1);

            App.Click("PauseButton");
            App.Click("ExitButton");
            // The exit confirmation replaces the official screen, and Cancel brings it back.
            // Time.timeScale stays 0 while the game is paused.
            Assert.True(App.Shown("ExitPlayConfirmationScreen") && !App.Shown("PlayOfficialScreen"));
            App.Click("CancelButton");
            Assert.True(App.Shown("PlayOfficialScreen") && !App.Shown("ExitPlayConfirmationScreen"));
            Assert.Equal(0f, Time.timeScale);

            App.Click("ExitButton");
            App.Click("ExitAnywayButton");
            Assert.True(App.Until(() => App.Shown("MainScreen")));
            // Leaving through Exit Anyway sets timeScale back to 1, stores and posts no score, and
            // leaves the official button usable.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(UserData.I.HasUserScores("/kandus/k1"));
            Assert.DoesNotContain(server.Log, l => l.StartsWith("POST /scores"));
            Assert.True(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void AGameWhoseStartingSceneIsMissingKeepsTheSpinner()
        {
            // The starting scene is renamed to one that does not exist, so PracticeGameNeverLoads
            // can check that loading never finishes.
            using var server = App.ServerWithGame(game => game.Replace("\"Starting Scene\": \"Main\"", "\"Starting Scene\": \"Nowhere\""));
            App.StartToMain(server.Url);

            App.PracticeGameNeverLoads();
        }
    }
}

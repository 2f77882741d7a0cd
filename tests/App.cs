using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GalnoVo.StubServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalnoVo.Tests
{
    /// <summary>
    /// Starts the app as the launcher does (scenes registered, Splash loaded) on a fresh engine and its own data folder,
    /// and finds what is on screen.
    /// </summary>
    public static class App
    {
        private static bool registered;

        /// <summary>A server stand-in; game is a path or a file of its data folder (null: game.json).</summary>
        public static ApiServer Server(int clientVersion = 14, double competitionSeconds = 7 * 24 * 3600, bool scores = true, string game = null)
        {
            var server = new ApiServer(new ServerOptions { ClientVersion = clientVersion, CompetitionSeconds = competitionSeconds, NoScores = !scores, GamePath = game });
            server.Start();
            return server;
        }

        /// <summary>A server whose game is the served game file (default game.json) changed by edit.</summary>
        public static ApiServer ServerWithGame(Func<string, string> edit, string file = "game.json")
        {
            string game = Path.Combine(NewData(), file);
            File.WriteAllText(game, edit(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", file))));
            return Server(game: game);
        }

        /// <summary>A server serving that game (a file of its data folder, changed by edit if given), the app started on it and the game played in practice.</summary>
        public static ApiServer PlayGame(string game, Func<string, string> edit = null)
        {
            var server = edit == null ? Server(game: game) : ServerWithGame(edit, game);
            StartToMain(server.Url);
            ToPracticeGame();
            Click("PlayButton");
            return server;
        }

        /// <summary>A loopback URL where nothing listens.</summary>
        public static string DeadUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        public static string NewData() => Directory.CreateTempSubdirectory("galnovo-").FullName;

        /// <summary>Starts the app on Splash; the same data folder again is the next start on the same device.</summary>
        public static void Start(string serverUrl, string data = null)
        {
            if (!registered) SceneLayouts.Register();
            registered = true;
            Host.Reset();
            // A new start: the assets the last run held in memory are gone.
            typeof(AssetsManager).GetField("_assetsManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(AssetsManager), true));
            Environment.SetEnvironmentVariable("STUB_SERVER_URL", serverUrl);
            Environment.SetEnvironmentVariable("GALNOVO_DATA", data ?? NewData());
            SceneManager.LoadScene("Splash");
        }

        /// <summary>
        /// Starts the app and runs it until the main screen shows with its cover loaded, stepping through the
        /// first-launch slides when they show.
        /// </summary>
        public static void StartToMain(string serverUrl, string data = null)
        {
            Start(serverUrl, data);
            Assert.True(Until(() => Shown("MainScreen") || Shown("HowItWorksScreen")), Host.ScreenText());
            if (Shown("HowItWorksScreen"))
            {
                Click("ContinueButton");
                Click("ContinueButton");
                Click("HowItWorksCloseButton");
            }
            Assert.True(Until(() => Shown("MainScreen") && !Shown("Loader")), "main screen did not load:\n" + Host.ScreenText());
        }

        public static bool Until(Func<bool> done, double seconds = 10) => Host.RunUntil(done, seconds);

        /// <summary>Runs that much game time at 60 frames a second, as fast as it goes (for a running game, which waits on nothing outside).</summary>
        public static void Play(double seconds)
        {
            for (int i = 0; i < seconds * 60; i++) Host.Step();
        }

        /// <summary>Presses and releases the pointer on a game object, a frame each.</summary>
        public static void Touch(string name)
        {
            Assert.True(Host.Touch(name), "no object " + name + ":\n" + Host.ScreenText());
            Play(3.0 / 60);
        }

        /// <summary>From the main screen's practice button into a game that never loads: the spinner stays, nothing fails.</summary>
        public static void PracticeGameNeverLoads()
        {
            Click("PlayPracticeButton");
            Assert.True(Until(() => Host.ActiveScene == "Game"));
            Wait(3);
            Assert.True(Shown("Spinner"));
            Assert.False(Shown("PlayButton"));
            Assert.DoesNotContain(Host.Output, l => l.StartsWith("[error]"));
        }

        /// <summary>From the main screen's practice button to the loaded game with its play button.</summary>
        public static void ToPracticeGame()
        {
            Click("PlayPracticeButton");
            Assert.True(Until(() => Host.ActiveScene == "Game" && Shown("PlayButton")), Host.ScreenText());
        }

        public static void Wait(double seconds) => Host.Run(seconds);

        /// <summary>The active object of that name, or null.</summary>
        public static GameObject Find(string name) => GameObject.Find(name);

        public static bool Shown(string name) => Find(name) != null;

        public static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;

        public static void Click(string name) => Assert.True(Host.Click(name), "cannot click " + name + ":\n" + Host.ScreenText());

        public static void Type(string name, string text) => Assert.True(Host.Type(name, text));

        public static int Printed(string line) => Host.Output.Count(l => l == line);

        /// <summary>Signs in with Facebook through the login window and waits for the confirmation screen.</summary>
        public static void SignInWithFacebook()
        {
            Click("PlayOfficialButton");
            Assert.True(Until(() => Shown("LogInScreen")));
            Click("FacebookButton");
            Assert.True(Until(() => Shown("OfficialRunConfirmationScreen")), Host.ScreenText());
        }
    }
}

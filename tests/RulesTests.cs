/*
 * Drives the app through the App and Host helpers against a test server and checks a set of rules
 * and error paths. These cover header parsing, the loader when no competition is running,
 * RequestQueue's kept and one-shot requests, RB_WindowManager's page and modal handling,
 * leaderboard row formatting, and the messages shown when sign-in fails or the player has already
 * played. Most tests start the app and then poll with App.Until, so each assertion runs only after
 * the asynchronous work it depends on has finished. Page builds window pages by writing private
 * fields through reflection, so it breaks if those field names change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BestHTTP;
using HGL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RulesTests
    {
        [Fact]
        public void HeadersWithoutAnUpdateDateOrWithBadCompetitionDatesAreDropped()
        {
            // The good header has every field; its name is URL-encoded, with + for a space, and
            // the test expects it decoded.
            const string good = "{\"url\":\"/kandus/a\",\"name\":\"A+b%21\",\"updated_at\":\"2024-05-01T12:00:00Z\",\"user\":{\"href\":\"/users/x\"}," +
                "\"competition_start_on\":\"2024-05-01T00:00:00.000000\",\"competition_end_on\":\"2030-01-01T10:30:00.000000\"}";
            // Builds three objects: the good one, a copy with updated_at removed, and a copy whose
            // end date ends in Z instead of the six-digit fraction.
            var body = "{\"objects\":[" + good + "," + good.Replace("\"updated_at\":\"2024-05-01T12:00:00Z\",", "") + "," +
                good.Replace("10:30:00.000000", "10:30:00Z") + "]}";

            var headers = ApiDataJalbevikHeader.Create(body);

            // Only the first header survives, so a missing update date and the differently written
            // end date are each enough to drop a header.
            Assert.Single(headers);
            Assert.Equal("A b!", headers[0].name);
            // An end date written with no zone, "2030-01-01T10:30:00.000000", comes out with
            // DateTimeKind.Utc.
            Assert.Equal(new DateTime(2030, 1, 1, 10, 30, 0, DateTimeKind.Utc), headers[0].competitionEndOn);
        }

        [Fact]
        public void WithNoCompetitionRunningNowTheLoaderStaysUp()
        {
            // Builds the server with competitionSeconds of -60, the setting this test pairs with
            // no competition running now.
            using var server = App.Server(competitionSeconds: -60);
            App.Start(server.Url);

            // Waits until the header list request (the one with _exclude) has reached the server,
            // so the checks below run after the loader had the headers.
            Assert.True(App.Until(() => server.Log.Any(l => l.StartsWith("GET /kandus?_exclude="))));
            // Two more seconds give any late scene change or detail request time to show up.
            App.Wait(2);
            Assert.Equal("StartLoader", Host.ActiveScene);
            // The url$in request fetches a chosen competition's details, as StartTests shows; its
            // absence means no competition was picked.
            Assert.DoesNotContain(server.Log, l => l.StartsWith("GET /kandus?url$in="));
        }

        [Fact]
        public void QueuedRequestsThatMustArriveAreKeptUntilTheServerTakesThem()
        {
            using var server = App.Server();
            App.Start(server.Url);
            var calls = 0;
            // Both callbacks bump the same counter, so calls counts answers from either request.
            var forced = new HTTPRequest(new Uri(ApiConsts.ApiUrl + "missing"), (req, resp) => calls++);
            var once = new HTTPRequest(new Uri(ApiConsts.ApiUrl + "missing-once"), (req, resp) => calls++);

            // Added with the default, this request must arrive; the one added with false is sent
            // only once.
            RequestQueue.I.AddRequest(forced);
            RequestQueue.I.AddRequest(once, false);
            RequestQueue.I.Send();
            // After one Send both callbacks have run, yet the queue still holds a request: the
            // forced one stays queued because the server did not take it.
            Assert.True(App.Until(() => calls == 2));
            Assert.True(RequestQueue.I.IsHasRequests());

            // The second Send repeats only the kept request, so the server logs /missing twice and
            // /missing-once once, and calls reaches 3.
            RequestQueue.I.Send();
            Assert.True(App.Until(() => calls == 3));
            Assert.Equal(2, server.Log.Count(l => l.StartsWith("GET /missing ")));
            Assert.Single(server.Log, l => l.StartsWith("GET /missing-once "));
        }

        [Fact]
        public void ARequestWhoseCallbackFailsLeavesTheQueueAndIsLogged()
        {
            using var server = App.Server();
            App.Start(server.Url);
            // The callback throws, to check that a failing answer handler does not leave the
            // request stuck.
            var failing = new HTTPRequest(new Uri(ApiConsts.ApiUrl + "client_version"), (req, resp) => throw new InvalidOperationException("bad answer"));

            RequestQueue.I.AddRequest(failing, false);
            RequestQueue.I.Send();
            // Waits until the request has left RequestsInProcessing.
            Assert.True(App.Until(() => !RequestQueue.I.RequestsInProcessing.Contains(failing)));
            // The exception is written to the output as "[error] type: message".
            Assert.Contains(Host.Output, l => l.StartsWith("[error] InvalidOperationException: bad answer"));
        }

        /// <summary>A window page of that name, added to the manager, with one window per panel name.</summary>
        private static RB_WindowPage Page(RB_WindowManager manager, string name, params string[] panels)
        {
            var page = new RB_WindowPage { Name = name };
            // Each panel gets a CanvasGroup and an Animator before its RB_Window is added; the
            // tests below read the panel's CanvasGroup.
            var infos = panels.Select(panel =>
            {
                var go = new GameObject(panel);
                go.AddComponent<CanvasGroup>();
                go.AddComponent<Animator>();
                return new RB_WindowInfo { Window = go.AddComponent<RB_Window>() };
            }).ToArray();
            // If either private field is renamed, GetField returns null and this line throws, so
            // these names must track RB_WindowPage and RB_WindowManager.
            typeof(RB_WindowPage).GetField("m_panelsInfoList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, infos);
            ((List<RB_WindowPage>)typeof(RB_WindowManager).GetField("m_pagesList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager)).Add(page);
            return page;
        }

        [Fact]
        public void AWindowPageOpensAndClosesPastATriggerThatNamesNoPanel()
        {
            // Resets the host so windows left by earlier tests do not leak into this manager.
            Host.Reset();
            var manager = new GameObject("WindowManager").AddComponent<RB_WindowManager>();
            var panel = Page(manager, "Shop", "ShopPanel").Panels[0];
            // Each trigger map names "Missing", a panel the page lacks, beside the real panel,
            // both set to the same state.
            Dictionary<string, string> Triggers(string state) => new Dictionary<string, string> { ["Missing"] = state, ["ShopPanel"] = state };

            // Opening and closing must each finish within 2 seconds despite the unknown panel
            // name.
            RB_WindowManager.Open("Shop", Triggers(panel.OpenState));
            Assert.True(App.Until(() => RB_WindowManager.IsOpen("Shop"), 2));
            RB_WindowManager.Close("Shop", Triggers(panel.EntryPointState));
            Assert.True(App.Until(() => !RB_WindowManager.IsOpen("Shop"), 2));
            Assert.False(panel.IsShowed);

            // Repeats the round trip through the forced path with the same unknown entry.
            RB_WindowManager.ForceOpen("Shop", Triggers(panel.OpenState));
            Assert.True(App.Until(() => RB_WindowManager.IsOpen("Shop"), 2));
            RB_WindowManager.ForceClose("Shop", Triggers(panel.EntryPointState));
            Assert.True(App.Until(() => !RB_WindowManager.IsOpen("Shop"), 2));
            Assert.False(panel.IsShowed);
        }

        [Fact]
        public void ClosingTheTopModalPageLeavesThePagesBeneathTheOtherModalBlocked()
        {
            Host.Reset();
            var manager = new GameObject("WindowManager").AddComponent<RB_WindowManager>();
            var basePanel = Page(manager, "Base", "BasePanel").Panels[0];
            var firstModal = Page(manager, "Modal1", "Modal1Panel").Panels[0];
            Page(manager, "Modal2", "Modal2Panel");

            // Opens Base normally, then stacks two modal pages on it in order.
            RB_WindowManager.Open("Base", basePanel.OpenState);
            Assert.True(App.Until(() => RB_WindowManager.IsOpen("Base"), 2));
            RB_WindowManager.OpenModal("Modal1", basePanel.OpenState);
            Assert.True(App.Until(() => RB_WindowManager.IsOpen("Modal1"), 2));
            RB_WindowManager.OpenModal("Modal2", basePanel.OpenState);
            Assert.True(App.Until(() => RB_WindowManager.IsOpen("Modal2"), 2));
            // Closes only the top modal and leaves Modal1 open.
            RB_WindowManager.Close("Modal2", basePanel.EntryPointState);
            Assert.True(App.Until(() => !RB_WindowManager.IsOpen("Modal2"), 2));

            // Modal1 takes input again, while Base stays blocked because Modal1 is still open
            // above it.
            Assert.True(firstModal.CanvasGroup.blocksRaycasts);
            Assert.False(basePanel.CanvasGroup.blocksRaycasts);
        }

        [Fact]
        public void TimeLeaderboardsShowMinutesAndSecondsAndOtherTypesTheNumber()
        {
            App.Start(App.DeadUrl());
            var row = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(SceneLayouts.LeaderboardItemPath)).GetComponent<LeaderboardItem>();
            string Shown(string child) => row.transform.Find(child).GetComponent<TMP_Text>().text;

            // 3725 is 1 hour, 2 minutes and 5 seconds; it shows as "02:05", so the hour part does
            // not appear.
            row.Init(2, "alice", 3725, ScoreType.Time);
            Assert.Equal("2. alice", Shown("userTextMesh"));
            Assert.Equal("02:05", Shown("scoreTextMesh"));

            // A rank of -1 prints no number, which leaves only the leading space, and Undefined
            // shows the raw score.
            row.Init(-1, "bob", 450, ScoreType.Undefined);
            Assert.Equal(" bob", Shown("userTextMesh"));
            Assert.Equal("450", Shown("scoreTextMesh"));
        }

        [Fact]
        public void SignInWithoutAServerAnswerSaysSoAndStaysSignedOut()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            // Stops the server after the main screen is up, so the sign-in request gets no answer.
            server.Stop();

            App.Click("PlayOfficialButton");
            App.Click("FacebookButton");
            Assert.True(App.Until(() => App.Shown("MessagePanel")), Host.ScreenText());
            Assert.Equal(Localization.GetString("dsc_facebook_error"), App.Text("messageText"));
            Assert.False(App.Shown("LogInScreen"));
            Assert.False(UserData.I.IsLogin);
            // A failed sign-in also logs out of Facebook, as the output shows.
            Assert.Contains("[facebook] logout", Host.Output);
        }

        [Fact]
        public void APlayerWhoAlreadyPlayedIsToldSoAfterSigningIn()
        {
            using var server = App.Server();
            App.StartToMain(server.Url);
            // The official button starts out interactable, so the later false comes from the saved
            // score.
            Assert.True(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);
            // /kandus/k1 is the competition the test server serves (see StartTests), so this marks
            // the player as having played it.
            UserData.I.SaveUserScores("/kandus/k1", 300);

            App.Click("PlayOfficialButton");
            App.Click("FacebookButton");

            Assert.True(App.Until(() => App.Shown("MessagePanel")), Host.ScreenText());
            Assert.Equal(Localization.GetString("dsc_already_played"), App.Text("messageText"));
            // After the message, the official button is disabled and no confirmation screen opens.
            Assert.False(App.Find("PlayOfficialButton").GetComponent<Button>().interactable);
            Assert.False(App.Shown("OfficialRunConfirmationScreen"));
        }
    }
}

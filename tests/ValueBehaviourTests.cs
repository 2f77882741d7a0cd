/*
 * Tests the effects game's value behaviours after starting it with EffectsGameTests.Play, which
 * can edit the game's JSON text before it runs. Each test finds a behaviour by object name, sets
 * values or properties as text the way the game's events do, and advances time with App.Play where
 * needed. It then checks what the screen, the components or the comparison methods report.
 * NoErrors confirms that bad input was absorbed without an "[error]" line.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The effects game's value behaviours (score bar, timer, counter, random, globals, local variables, leaderboard) and its button, read and set as the game's events do.</summary>
    public class ValueBehaviourTests
    {
        static T Behaviour<T>(string name) => App.Find(name).GetComponent<T>();

        static void NoErrors() => Assert.DoesNotContain(Host.Output, l => l.StartsWith("[error]"));

        [Fact]
        public void ValuesGivenAsTextThatIsNotANumberCountAsZero()
        {
            // Turns a float value of 40.0 in the game's JSON into the text "lots".
            using var server = EffectsGameTests.Play(g => g.Replace("{\"type\": \"System.Single\", \"value\": 40.0}", "{\"type\": \"System.String\", \"value\": \"lots\"}"));
            NoErrors();
            // The Health global reads 0 instead of failing.
            Assert.Equal(0f, KGlobalParametersManager.I.GlobalObject.GetBehaviorByName("Health").GetProperty("CurrentValue").value);

            Behaviour<KScoreBarBehavior>("Energy").SetValue("lots");
            Assert.Contains("Energy [bar 0/10]", Host.ScreenText());

            var clock = Behaviour<KTimerLabelBehavior>("Clock");
            clock.SetTimer("lots");
            clock.ResetTimer();
            Assert.Equal(0f, clock.LeaderboardValue());

            var dice = Behaviour<KRandomBehavior>("Go");
            // A minimum of "lots" counts as 0 and the maximum is 1, so the random number is below
            // 2.
            dice.SetProperty("Minimum Value", "lots");
            dice.SetProperty("Maximum Value", "1");
            dice.GenerateRandomNumber();
            Assert.True(dice.LessThan("2"));

            var taps = Behaviour<KCounterBehavior>("Go");
            taps.SetProperty("Value", "lots");
            Assert.True(taps.EqualTo("0"));

            var score = Behaviour<KScoreLabelBehavior>("Score");
            score.SetProperty("Value", "lots");
            Assert.True(score.EqualTo("0"));
        }

        [Fact]
        public void TheScoreBarFillsFromItsMinimumAndAnObjectWithoutRenderersIsNotSeen()
        {
            using var server = EffectsGameTests.Play();
            var bar = Behaviour<KScoreBarBehavior>("Energy");
            // Worked example: with a minimum of 5 and a value of 7, the fill is (7 − 5) / (10 − 5)
            // = 0.4, using the maximum of 10 seen as "bar 0/10" in the test above.
            bar.SetProperty("Min Value", "5");
            bar.SetValue("7");
            Assert.Equal(0.4f, App.Find("Energy").GetComponentsInChildren<Image>().Single(i => i.type == Image.Type.Filled).fillAmount, 3);

            // Energy has no renderers, so IsSeen reports false.
            Assert.False(Behaviour<KBaseBehavior>("Energy").IsSeen(true));
        }

        [Fact]
        public void AButtonsSizeSetsItsHitAreaAndWithoutHoldDownItSpringsBackOnce()
        {
            using var server = EffectsGameTests.Play();
            var button = Behaviour<KButtonBehavior>("Go");
            // A size of 400 by 100 yields a 2 by 0.5 collider, the size divided by 200.
            button.SetProperty("Size", new Vector3(400, 100, 0));
            App.Play(0.1);
            Assert.Equal(new Vector2(2f, 0.5f), App.Find("Go").GetComponent<BoxCollider2D>().size);

            // Without hold-down, a touch shrinks the button and it springs back to scale one on
            // its own.
            button.canButtonBeHeldDown = false;
            App.Touch("Go");
            App.Play(0.5);
            Assert.Equal(Vector3.one, App.Find("Go").transform.localScale);
            // Once back, the button leaves its scale to the game's actions.
            Behaviour<KBaseBehavior>("Go").SetScale(new Vector3(2, 2, 1));
            App.Play(0.2);
            Assert.Equal(new Vector3(2, 2, 1), App.Find("Go").transform.localScale);
        }

        [Fact]
        public void ALocalVariableAddedWithADefaultValueReadsIt()
        {
            using var server = EffectsGameTests.Play();
            var variables = Behaviour<KLocalVariableBehavior>("Title");
            variables.AddVariable("level", "2");
            Assert.Equal("2", variables.GetVariable("level"));
        }

        [Fact]
        public void ALeaderboardWithoutASourceSendsNothingUntilItHasOne()
        {
            // Sets the leaderboard's Source property to None in the game's JSON.
            using var server = EffectsGameTests.Play(g => g.Replace("\"Source\", \"Property Info\": {\"type\": \"System.String\", \"value\": \"Points\"}", "\"Source\", \"Property Info\": {\"type\": \"System.String\", \"value\": \"None\"}"));
            App.Touch("Go");
            // 21 seconds of play pass with no error and no score screen.
            App.Play(21);
            NoErrors();
            Assert.False(App.Shown("GameScoreScreen"));

            // Once a source is set, the score screen appears within 0.1 s and shows the Points
            // value, 2.
            KLeaderboardManager.I.leaderboardBehavior.SetProperty("Source", "Points");
            App.Play(0.1);
            Assert.True(App.Shown("GameScoreScreen"), Host.ScreenText());
            Assert.Equal("2", App.Text("scoreText"));
        }
    }
}

/*
 * Plays the effects.json game in practice and checks, through screen text, printed output and
 * component state, how touches, typed text, keys and events change labels, globals, groups,
 * sounds, particle effects, a trail, a scrolling texture and RSS labels. Play serves the game,
 * rewritten first if an edit is given, and plays 0.1 s so the scene is running before a test acts.
 * Key sends a key and then plays three frames at 60 per second. Effects keeps only the screen
 * lines that describe effects, and Global reads the current value of a named global parameter.
 */
using System;
using System.IO;
using System.Linq;
using GalnoVo.StubServer;
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The effects game (data/effects.json) in practice: labels, bars, counters, globals, groups, sound, particles, trail, scrolling, RSS.</summary>
    public class EffectsGameTests
    {
        /// <summary>The effects game (changed by edit if given) played in practice.</summary>
        internal static ApiServer Play(Func<string, string> edit = null)
        {
            var server = App.PlayGame("effects.json", edit);
            // The returned server is still open; each caller disposes it with a using declaration.
            App.Play(0.1);
            return server;
        }

        static void Key(KeyCode key)
        {
            Host.Key(key);
            // 3.0 / 60 is 0.05 s, three frames at 60 frames per second, so the key's handlers have
            // run before the next assertion.
            App.Play(3.0 / 60);
        }

        /// <summary>
        /// Each effect line ends in its state, such as [effect playing] or [effect stopped], which
        /// the tests match with EndsWith.
        /// </summary>
        static string[] Effects() => Host.ScreenText().Split('\n').Where(l => l.Contains("[effect")).ToArray();

        /// <summary>
        /// The cast unboxes the property value as float; a value boxed as another type would throw
        /// InvalidCastException.
        /// </summary>
        static float Global(string name) => (float)KGlobalParametersManager.I.GlobalObject.GetBehaviorByName(name).GetProperty("CurrentValue").value;

        [Fact]
        public void TheButtonsEventsChangeLabelsBarCounterAndRandomNumbersAndTheTextInputIsRead()
        {
            using var server = Play();
            Assert.Equal("Ready", App.Text("Title"));
            string clock = App.Text("Clock");

            App.Touch("Go");
            Assert.Equal("Go!", App.Text("Title"));
            // One touch of Go adds one click sound to the output; after three touches there are
            // three.
            Assert.Equal(1, App.Printed("[sound] Click"));
            App.Touch("Go");
            App.Touch("Go");
            Assert.Equal(3, App.Printed("[sound] Click"));
            // One point per roll of the dice within 1..3.
            Assert.Equal("3", App.Text("Score"));
            // The clock label must have changed by the time of the third touch.
            Assert.NotEqual(clock, App.Text("Clock"));
            App.Play(0.2);
            var screen = Host.ScreenText();
            // After 0.2 s more, the energy bar reads 8 of 10, and a cloned label shows the tap
            // count of 3 at (0, 4).
            Assert.Contains("Energy [bar 8/10]", screen);
            Assert.Contains("Label(Clone) @(0.00, 4.00): \"Taps:3\"", screen);

            // Typing the expected answer into the text input changes the title to Right within 0.1
            // s.
            App.Type("Answer", "GalnoVo");
            App.Play(0.1);
            Assert.Equal("Right", App.Text("Title"));
        }

        [Fact]
        public void EventsSetAddAndCompareGlobalsMoveTheGroupAndTheLeaderboardTakesAGlobal()
        {
            using var server = Play();
            // The title's local variable lives starts at 3, and the Bonus global starts at 10.
            Assert.Equal("3", App.Find("Title").GetComponent<KLocalVariableBehavior>().GetVariable("lives"));
            Assert.Equal(10f, Global("Bonus"));
            float red = App.Find("Red").transform.position.y, kite = App.Find("Kite").transform.position.y;

            // Two touches leave the title at Go!. The third brings Points to 6 and Health to 100,
            // sets the title to Full, doubles Bonus from 10 to 20, and raises both Red and Kite by
            // 15.
            App.Touch("Go");
            App.Touch("Go");
            Assert.Equal("Go!", App.Text("Title"));
            App.Touch("Go");
            Assert.Equal(6f, Global("Points"));
            Assert.Equal(100f, Global("Health"));
            Assert.Equal("Full", App.Text("Title"));
            Assert.Equal(20f, Global("Bonus"));
            Assert.Equal(red + 15f, App.Find("Red").transform.position.y, 3);
            Assert.Equal(kite + 15f, App.Find("Kite").transform.position.y, 3);

            // After 20 s the score screen shows 6, the value held in Points.
            App.Play(20);
            Assert.True(App.Shown("GameScoreScreen"));
            Assert.Equal("6", App.Text("scoreText"));
        }

        [Fact]
        public void KeysPlayAndStopTheSoundAndTheEffectsTheTrailFollowsAndTheTextureScrolls()
        {
            using var server = Play();
            // At the start, ten effects are playing and the impact effect is stopped.
            Assert.Equal(10, Effects().Count(l => l.EndsWith("[effect playing]")));
            Assert.Contains(Effects(), l => l.Contains("IMPACT Particle Effect") && l.EndsWith("[effect stopped]"));
            App.Play(1);
            // Within 1 s the Rotation sprite's _Offset x falls below -0.9, so the texture scrolls.
            // S stops every effect and sets the offset back to 0, and P plays them all again,
            // along with the chime and pop sounds.
            Assert.True(App.Find("Rotation").GetComponent<SpriteRenderer>().material.GetVector("_Offset").x < -0.9f);

            Key(KeyCode.S);
            Assert.All(Effects(), l => Assert.EndsWith("[effect stopped]", l));
            Assert.Equal(0f, App.Find("Rotation").GetComponent<SpriteRenderer>().material.GetVector("_Offset").x);
            Key(KeyCode.P);
            Assert.All(Effects(), l => Assert.EndsWith("[effect playing]", l));
            Assert.Contains("[sound] chime", Host.Output);
            Assert.Contains("[sound] Pop", Host.Output);

            // The chime lasts half a second: stopped later, it has ended unless it loops.
            App.Play(1);
            Key(KeyCode.S);
            // The chime started by P has ended 1 s later, so S prints no stop line for it. L then
            // plays a second chime, and S, a second after that, must print the stop.
            Assert.DoesNotContain("[sound] stop chime", Host.Output);
            Key(KeyCode.L);
            Assert.Equal(2, App.Printed("[sound] chime"));
            App.Play(1);
            Key(KeyCode.S);
            Assert.Contains("[sound] stop chime", Host.Output);

            Key(KeyCode.D);
            // After D, the fire effect's line shows sorting order 6.
            Assert.Contains(Effects(), l => l.Contains("Fire Particle Effect") && l.Contains("[order 6]"));

            // The rain and the snow move with their object.
            Key(KeyCode.M);
            // After M, Fx has moved off y 0, and the rain and snow effects share its exact
            // position.
            var fx = App.Find("Fx").transform.position;
            Assert.NotEqual(0f, fx.y);
            Assert.Equal(fx, App.Find("Rain Drops Effect").transform.position);
            Assert.Equal(fx, App.Find("Snow Particle Effect").transform.position);

            var trail = App.Find("Red").GetComponentInChildren<TrailRenderer>();
            App.Touch("Go");
            App.Touch("Go");
            // After two touches of Go the trail has three points, the last at Red's current
            // position.
            Assert.Equal(3, trail.positionCount);
            Assert.Equal(App.Find("Red").transform.position, trail.GetPosition(2));
        }

        [Fact]
        public void DeselectingAnEffectWhileTheGameRunsKeepsItPlayingAndKeepsTheActiveSetWhileSelected()
        {
            using var server = Play();
            var fireworks = App.Find("Fx").GetComponent<KParticleFireworksBehavior>();
            // Selecting and then deselecting the fireworks during play must leave that effect
            // playing.
            fireworks.OnObjectSelected();
            fireworks.OnObjectDeselected();
            App.Play(0.1);
            Assert.Contains(Effects(), l => l.Contains("Fireworks Effect") && l.EndsWith("[effect playing]"));

            var particles = App.Find("Fx").GetComponent<KParticleParameterizableBehavior>();
            // Turning the effect off while selected must still hold after deselection: the
            // Particles child's emission stays disabled.
            particles.OnObjectSelected();
            particles.SetEffectActive(false);
            particles.OnObjectDeselected();
            Assert.False(App.Find("Fx").transform.Find("Particles").GetComponent<ParticleSystem>().emission.enabled);
        }

        [Fact]
        public void AGroupOwnersImpactAppliedToItsMembersStaysHiddenWhenItsEffectChanges()
        {
            string game = Path.Combine(App.NewData(), "effects.json");
            // The game is copied into a fresh data folder. The replacement adds an IMPACT Particle
            // Effect bang behaviour with Apply To Members set, after the object whose GroupOwnerID
            // is G1.
            File.WriteAllText(game, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "effects.json")).Replace(
                "\"GroupOwnerID\", \"Property Info\": {\"type\": \"System.String\", \"value\": \"G1\"}}]}",
                "\"GroupOwnerID\", \"Property Info\": {\"type\": \"System.String\", \"value\": \"G1\"}}]}, {\"Behavior Class Name\": \"KParticleBangBehavior\", \"Behavior Name\": \"IMPACT Particle Effect\", \"Version\": \"2.0.0\", \"Behavior Properties\": [{\"Property Name\": \"Apply To Members\", \"Property Info\": {\"type\": \"System.Boolean\", \"value\": true}}]}"));
            using var server = App.Server(game: game);
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            App.Click("PlayButton");
            App.Play(0.1);
            // Kite, a member, receives a copy of the behaviour, while the impact object under Pair
            // stays inactive.
            Assert.NotNull(App.Find("Kite").GetComponent<KParticleBangBehavior>());
            Assert.False(App.Find("Pair").transform.Find("IMPACT Particle Effect").gameObject.activeSelf);

            App.Find("Pair").GetComponent<KParticleBangBehavior>().SetWhichParticle("Poof");
            // After Pair switches to Poof, Kite's copy takes the same effect, and Pair's own
            // impact object is still inactive.
            App.Play(0.1);
            Assert.Equal("Poof", App.Find("Kite").GetComponent<KParticleBangBehavior>().GetProperty("Effect").value);
            Assert.False(App.Find("Pair").transform.Find("IMPACT Particle Effect").gameObject.activeSelf);
        }

        [Fact]
        public void TheRssLabelsShowTheFeedsFirstItemAndNextItemTheSecond()
        {
            using var server = Play();
            // Until waits for the feed to load; the screen text is the failure message. The server
            // log must show a GET to /rss.
            Assert.True(App.Until(() => App.Text("Headline") == "Welcome to Space Run"), Host.ScreenText());
            Assert.Equal("The new competition is open.", App.Text("Story"));
            Assert.Contains(server.Log, l => l.StartsWith("GET /rss"));

            // Touching the headline moves both labels on to the feed's second item.
            App.Touch("Headline");
            Assert.Equal("Prize raised", App.Text("Headline"));
            Assert.Equal("This week the prize is 25000 dollars.", App.Text("Story"));

            // A shorter feed that arrives after Next Item shows its first item.
            App.Find("Headline").GetComponent<KRSSBehavior>().ReadXML("<rss><channel><item><title>Closed</title><description>Thanks for playing.</description></item></channel></rss>");
            Assert.Equal("Closed", App.Text("Headline"));
            Assert.Equal("Thanks for playing.", App.Text("Story"));
        }
    }
}

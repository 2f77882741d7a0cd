using GalnoVo.StubServer;
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The movement, physics and joint behaviours in the served second game (physics.json), in practice play.</summary>
    public class BehaviourTests
    {
        static ApiServer PlayPhysicsGame() => App.PlayGame("physics.json");

        static Vector3 At(string name) => App.Find(name).transform.position;

        static float Apart(string a, string b) => Vector2.Distance(At(a), At(b));

        [Fact]
        public void TheBallFallsOntoTheFloorAndScoresTheBulletBouncesTheSpinnerTurnsAndTheChaserApproaches()
        {
            using var server = PlayPhysicsGame();
            App.Play(0.5);
            Assert.Equal(-10f, At("Bullet").y, 0);
            Assert.Equal(-12f, At("Bullet").x, 2);
            Assert.InRange(At("Ball").y, 6f, 7.5f);
            Assert.Equal("0", App.Text("Score"));
            Assert.InRange(Apart("Chaser", "Ghost"), 12f, 13f);

            App.Play(1.7);
            Assert.Equal("1", App.Text("Score"));
            Assert.Equal(-12.4f, At("Ball").y, 1);
            Assert.InRange(At("Bullet").y, -4f, 3f);
            var screen = Host.ScreenText();
            Assert.Matches(@"Spinner\n *Sprite\n *Rotation \[sprite 32x32\] @\(5\.00, 13\.00\) rot 13[0-3]\n", screen);
            Assert.Contains("Ghost\n    Sprite\n      Rotation @(0.00, 10.00) [hidden]\n", screen);

            App.Play(1);
            Assert.Equal(2.5f, Apart("Chaser", "Ghost"), 0);
            // Its rubber bounced it off the floor, where the Ball lies.
            Assert.InRange(At("Bouncer").y, -5f, 5f);
        }

        [Fact]
        public void KeysTiltAndDragMoveTheirObjectsTheFrameHoldsTheTilterTheRecorderReplaysAndInputScores()
        {
            using var server = PlayPhysicsGame();
            Host.Key(KeyCode.D, 0.5f);
            Host.Tilt(1f, 0f);
            App.Play(1);
            Assert.Equal(15f, At("Pad").x, 1);
            Assert.Equal(-12f, At("Pad").y, 2);
            Assert.InRange(Camera.main.WorldToViewportPoint(At("Tilter")).x, 0.98f, 1.002f);
            Assert.Equal(14f, At("Carrier").x, 0);

            Host.Key(KeyCode.Space);
            Host.Key(KeyCode.K);
            App.Play(0.1);
            Assert.Equal("1010", App.Text("Score"));
            Assert.True(Host.Drag("Dragger", 1500, 300));
            App.Play(0.2);
            var dragged = Camera.main.WorldToScreenPoint(At("Dragger"));
            Assert.Equal(1500f, dragged.x, 0);
            Assert.Equal(300f, dragged.y, 0);
            Assert.Equal("1110", App.Text("Score"));
        }

        [Fact]
        public void TheScrollWheelAndTheControllerMoveAndTurnTheKnob()
        {
            using var server = App.Server(game: "physics.json");
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            Host.Controller("Xbox One Controller");
            App.Click("PlayButton");
            var start = At("Knob");

            Host.Axis("Mouse ScrollWheel", 0.5f);
            App.Play(0.5);
            Host.Axis("Mouse ScrollWheel", -0.5f);
            App.Play(0.2);
            Host.Axis("Mouse ScrollWheel", 0f);
            Host.Axis("HorizontalAxis", 1f);
            App.Play(0.5);
            Host.Axis("HorizontalAxis", 0f);
            Host.Button("AXboxOne", 0.5f);
            App.Play(1);
            Assert.True(Vector2.Distance(At("Knob") - start, new Vector2(5f, 3f)) < 0.3f, At("Knob").ToString());
            Assert.Equal(315f, App.Find("Knob").transform.eulerAngles.z, 0);
        }

        [Fact]
        public void JoinedObjectsFollowTheCarrierAndTheJointsDrawTheirLines()
        {
            using var server = PlayPhysicsGame();
            App.Play(0.5);
            var carrier = At("Carrier");
            Assert.Equal(13f, carrier.x, 0);
            Assert.True(Vector2.Distance(At("JoinA") - carrier, new Vector2(0f, 4f)) < 0.5f);
            Assert.True(Vector2.Distance(At("StrutB") - carrier, new Vector2(0f, -4f)) < 0.5f);
            Assert.Equal(4f, Apart("HingeC", "Carrier"), 1);
            Assert.Equal(45f, App.Find("Carrier").GetComponents<HingeJoint2D>()[0].jointAngle, 0);
            Assert.Equal(4f, Apart("ElbowD", "Carrier"), 1);
            Assert.InRange(At("BandE").x, 14f, 19f);
            foreach (var (line, joined) in new[] { ("KStrutBehavior Join 1", "StrutB"), ("KHingeJointBehavior Hinge 1", "HingeC"),
                ("KElbowJointBehavior Joint 1", "ElbowD"), ("KRubberbandJointBehavior Rubberband 1", "BandE") })
            {
                var drawn = App.Find(line).GetComponent<LineRenderer>();
                Assert.True(Vector2.Distance(drawn.GetPosition(0), carrier) < 0.5f, line);
                Assert.True(Vector2.Distance(drawn.GetPosition(1), At(joined)) < 0.5f, line);
            }

            // At strength 5 the elbow has turned to its new angle (270, less the sag while the carrier moves) within 0.15 s; at 1 it is still turning.
            Host.Key(KeyCode.M);
            App.Play(0.15);
            Assert.InRange(App.Find("ElbowD").transform.eulerAngles.z, 265f, 272f);
            Host.Key(KeyCode.J);
            App.Play(0.1);
            Assert.Equal(App.Find("Carrier").transform, App.Find("Ghost").transform.parent);
        }
    }
}

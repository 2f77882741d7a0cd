/*
 * Plays the physics.json game in practice and asserts where named objects are after set spans of
 * play, how keys, tilt, scroll, axes, buttons and drags move and turn them, and how joints, groups
 * and classes behave. Each test holds its server in a using declaration, so the server is disposed
 * when the test ends. PlayPhysicsGame passes an optional edit to App.PlayGame, so a test can
 * rewrite the game's JSON text before it is served. Positions come from At, and Apart measures the
 * distance between two of them in x and y only.
 */
using System;
using GalnoVo.StubServer;
using UnityEngine;
using Xunit;

namespace GalnoVo.Tests
{
    /// <summary>The movement, physics and joint behaviours in the served second game (physics.json), in practice play.</summary>
    public class BehaviourTests
    {
        /// <summary>
        /// When edit is not null, it receives the game's JSON text and returns the text to serve.
        /// string.Replace leaves the text unchanged when a substring is not found, so the edits in
        /// ActionsTurnThePadAndTheTilter only take effect while physics.json keeps those exact
        /// substrings, line break included.
        /// </summary>
        static ApiServer PlayPhysicsGame(Func<string, string> edit = null) => App.PlayGame("physics.json", edit);

        /// <summary>
        /// The world position of the object that App.Find returns for this name. The z value is
        /// kept here, but Apart drops it.
        /// </summary>
        static Vector3 At(string name) => App.Find(name).transform.position;

        /// <summary>
        /// Passing the Vector3 positions to Vector2.Distance converts them implicitly, so z plays
        /// no part in the distance.
        /// </summary>
        static float Apart(string a, string b) => Vector2.Distance(At(a), At(b));

        [Fact]
        public void TheBallFallsOntoTheFloorAndScoresTheBulletBouncesTheSpinnerTurnsAndTheChaserApproaches()
        {
            using var server = PlayPhysicsGame();
            App.Play(0.5);
            // Assert.Equal with a precision rounds both values to that many decimals. At 0 the
            // bullet's y must round to -10, so it lies within about 0.5 of -10; at 2 on the next
            // line, x must lie within 0.005 of -12.
            Assert.Equal(-10f, At("Bullet").y, 0);
            Assert.Equal(-12f, At("Bullet").x, 2);
            // Half a second in, the ball is still between 6 and 7.5, above the floor, so the score
            // is still 0.
            Assert.InRange(At("Ball").y, 6f, 7.5f);
            Assert.Equal("0", App.Text("Score"));
            Assert.InRange(Apart("Chaser", "Ghost"), 12f, 13f);

            // After 2.2 s in all, the ball lies at about -12.4 and the score has become 1.
            App.Play(1.7);
            Assert.Equal("1", App.Text("Score"));
            Assert.Equal(-12.4f, At("Ball").y, 1);
            Assert.InRange(At("Bullet").y, -4f, 3f);
            var screen = Host.ScreenText();
            // The screen text shows each object with its components on indented lines. The regex
            // accepts any run of spaces as indent and a rotation of 130 to 133 degrees for the
            // spinner's sprite at (5, 13).
            Assert.Matches(@"Spinner\n *Sprite\n *Rotation \[sprite 32x32\] @\(5\.00, 13\.00\) rot 13[0-3]\n", screen);
            // This match is exact: Ghost's lines use four and six spaces of indent, and the sprite
            // is at (0, 10) and marked hidden.
            Assert.Contains("Ghost\n    Sprite\n      Rotation @(0.00, 10.00) [hidden]\n", screen);

            App.Play(1);
            // At 0.5 s the chaser was 12 to 13 units from Ghost; after 3.2 s the distance, rounded
            // to whole units, matches 2.5 rounded the same way.
            Assert.Equal(2.5f, Apart("Chaser", "Ghost"), 0);
            // Its rubber bounced it off the floor, where the Ball lies.
            Assert.InRange(At("Bouncer").y, -5f, 5f);
        }

        [Fact]
        public void KeysTiltAndDragMoveTheirObjectsTheFrameHoldsTheTilterTheRecorderReplaysAndInputScores()
        {
            using var server = PlayPhysicsGame();
            // A D key press (given 0.5f) and a full tilt along x are applied before 1 s of play.
            // The pad ends at x 15 and stays at y -12, and the carrier reaches x 14.
            Host.Key(KeyCode.D, 0.5f);
            Host.Tilt(1f, 0f);
            App.Play(1);
            Assert.Equal(15f, At("Pad").x, 1);
            Assert.Equal(-12f, At("Pad").y, 2);
            // Viewport x runs from 0 at the camera's left edge to 1 at its right, so 0.98 to 1.002
            // puts the tilter at the right edge, allowing a hair past it.
            Assert.InRange(Camera.main.WorldToViewportPoint(At("Tilter")).x, 0.98f, 1.002f);
            Assert.Equal(14f, At("Carrier").x, 0);

            Host.Key(KeyCode.Space);
            Host.Key(KeyCode.K);
            App.Play(0.1);
            // Space and K together bring the score to 1010. The later 1110 means the drag and the
            // 0.2 s after it add 100.
            Assert.Equal("1010", App.Text("Score"));
            // Drag returns whether it took place. Its target is screen point (1500, 300), and
            // after 0.2 s WorldToScreenPoint must give that point back to the nearest whole pixel.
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
            // Set up step by step instead of through PlayPhysicsGame, so the controller is
            // attached before the Play button is clicked.
            using var server = App.Server(game: "physics.json");
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            Host.Controller("Xbox One Controller");
            App.Click("PlayButton");
            var start = At("Knob");

            // Scroll of +0.5 for 0.5 s, then -0.5 for 0.2 s, a horizontal axis of 1 for 0.5 s, and
            // then the A button with 1 s of play must move the knob by (5, 3), within 0.3, and
            // leave it turned to 315 degrees.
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
            // The knob's actual position is the failure message, so a miss shows where it ended.
            Assert.True(Vector2.Distance(At("Knob") - start, new Vector2(5f, 3f)) < 0.3f, At("Knob").ToString());
            Assert.Equal(315f, App.Find("Knob").transform.eulerAngles.z, 0);
        }

        [Fact]
        public void JoinedObjectsFollowTheCarrierAndTheJointsDrawTheirLines()
        {
            using var server = PlayPhysicsGame();
            // After 0.5 s the carrier is at x 13. JoinA must sit 4 above it and StrutB 4 below;
            // HingeC and ElbowD must be 4 away in any direction; and BandE, on the rubber band,
            // may be anywhere from x 14 to 19.
            App.Play(0.5);
            var carrier = At("Carrier");
            Assert.Equal(13f, carrier.x, 0);
            Assert.True(Vector2.Distance(At("JoinA") - carrier, new Vector2(0f, 4f)) < 0.5f);
            Assert.True(Vector2.Distance(At("StrutB") - carrier, new Vector2(0f, -4f)) < 0.5f);
            Assert.Equal(4f, Apart("HingeC", "Carrier"), 1);
            // The first of the carrier's HingeJoint2D components must hold an angle of 45 degrees,
            // to the whole degree.
            Assert.Equal(45f, App.Find("Carrier").GetComponents<HingeJoint2D>()[0].jointAngle, 0);
            Assert.Equal(4f, Apart("ElbowD", "Carrier"), 1);
            Assert.InRange(At("BandE").x, 14f, 19f);
            // Each pair gives the name of a joint's line object and the object it joins. Point 0
            // of the LineRenderer must be within 0.5 of the carrier and point 1 within 0.5 of that
            // object; the line name is the failure message.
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
            // J makes Ghost a child of Carrier within 0.1 s, as the comparison of transform
            // parents shows.
            Host.Key(KeyCode.J);
            App.Play(0.1);
            Assert.Equal(App.Find("Carrier").transform, App.Find("Ghost").transform.parent);
        }

        [Fact]
        public void ActionsTurnThePadAndTheTilterAndInactiveMoversPushNothing()
        {
            // A JSON property entry that turns Physics on. The last two Replace calls append it to
            // the property lists their substrings end. The first Replace changes one y value from
            // -0.5 to -1.3, and the second adds Active false after Bounce Off Solids.
            const string physics = ", {\"Property Name\": \"Physics\", \"Property Info\": {\"type\": \"System.Boolean\", \"value\": true}}";
            // The Bullet lies on the Floor, inactive; the Pad and the Tilter move by forces.
            using var server = PlayPhysicsGame(game => game
                .Replace("{\"x\": -1.2, \"y\": -0.5}", "{\"x\": -1.2, \"y\": -1.3}")
                .Replace("\"Bounce Off Solids\", \"Property Info\": {\"type\": \"System.Boolean\", \"value\": true}}", "\"Bounce Off Solids\", \"Property Info\": {\"type\": \"System.Boolean\", \"value\": true}}, {\"Property Name\": \"Active\", \"Property Info\": {\"type\": \"System.Boolean\", \"value\": false}}")
                .Replace("\"value\": false}}]}]},\n  {\"Object Name\": \"Tilter\"", "\"value\": false}}" + physics + "]}]},\n  {\"Object Name\": \"Tilter\"")
                .Replace("\"value\": 2.0}}]}", "\"value\": 2.0}}" + physics + "]}"));
            var pad = App.Find("Pad").GetComponent<K8DirectionMoveBehavior>();
            var tilter = App.Find("Tilter").GetComponent<KTiltToMoveBehavior>();
            // Both methods are called by name through InvokeMethod. After 0.2 s of movement the
            // pad must be turned to between 270 and 300 degrees, while the tilter's z rotation
            // stays exactly 0.
            pad.InvokeMethod("SetModifyAngle", new object[] { true });
            tilter.InvokeMethod("SetAffectsOrientation", new object[] { false });
            Host.Key(KeyCode.D, 0.5f);
            Host.Tilt(1f, 0f);
            App.Play(0.2);
            Assert.InRange(pad.transform.eulerAngles.z, 270f, 300f);
            Assert.Equal(0f, tilter.transform.eulerAngles.z);

            // Once the joystick and the tilter are switched off, velocities sampled 0.1 s later
            // must stay the same to two decimals over the next 0.5 s, so nothing pushes them any
            // more. The inactive bullet must stay at x -12, between -13 and -12 in y.
            pad.SetJoystickActive(false);
            tilter.SetActive(false);
            App.Play(0.1);
            var padSpeed = pad.GetComponent<Rigidbody2D>().velocity.x;
            var tilterSpeed = tilter.GetComponent<Rigidbody2D>().velocity.x;
            App.Play(0.5);
            Assert.Equal(padSpeed, pad.GetComponent<Rigidbody2D>().velocity.x, 2);
            Assert.Equal(tilterSpeed, tilter.GetComponent<Rigidbody2D>().velocity.x, 2);
            Assert.Equal(-12f, At("Bullet").x, 1);
            Assert.InRange(At("Bullet").y, -13f, -12f);
        }

        [Fact]
        public void TheTilterWrapsThroughTheTopOfAPortraitFrameToItsBottom()
        {
            using var server = App.Server(game: "physics.json");
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            // Orientation and Aspect are set on the system behaviour before Play is clicked, so
            // the game starts in a portrait frame.
            var system = KBaseEnviromentManager.GetInstance().systemBehavior;
            system.SetProperty("Orientation", "Portrait");
            system.SetProperty("Aspect", true);
            App.Click("PlayButton");
            // With the reaction set to Wrap Around, a full upward tilt for 1.1 s carries the
            // tilter out through the top of the frame.
            App.Find("Tilter").GetComponent<KStayInFrameBehavior>().SetReaction("Wrap Around");
            Host.Tilt(0f, 1f);
            App.Play(1.1);
            // Out through the frame's top, and in again at its bottom, above the 90.5 pixels the cover hides.
            Assert.InRange(Camera.main.WorldToScreenPoint(At("Tilter")).y, 90.5f, 250f);
        }

        [Fact]
        public void JointsMadeInPlayTakeCollideConnectedAndTheElbowWithoutOneUsesNoMotor()
        {
            using var server = PlayPhysicsGame();
            App.Play(0.2);
            var carrier = App.Find("Carrier");
            var hinge = carrier.GetComponent<KHingeJointBehavior>();
            var elbow = carrier.GetComponent<KElbowJointBehavior>();
            var band = carrier.GetComponent<KRubberbandJointBehavior>();
            // All three joints are undone, and 0.1 s passes after CollideConnected is set, before
            // rejoining, so the joints made by JoinTo are new ones. UsingMotor, called with false
            // on the elbow, must return true.
            hinge.UnJoin();
            elbow.UnJoin();
            band.UnJoin();
            Assert.Equal(true, elbow.InvokeMethod("UsingMotor", new object[] { false }));
            hinge.SetCollideConnected(true);
            elbow.SetCollideConnected(true);
            band.SetCollideConnected(true);
            App.Play(0.1);
            hinge.JoinTo(App.Find("HingeC").GetComponent<KSceneObject>());
            elbow.JoinTo(App.Find("ElbowD").GetComponent<KSceneObject>());
            band.JoinTo(App.Find("BandE").GetComponent<KSceneObject>());
            carrier.GetComponent<KStrutBehavior>().JoinTo(App.Find("Ghost").GetComponent<KSceneObject>());
            App.Play(0.1);
            // After rejoining, the carrier holds exactly two HingeJoint2D components, and each
            // one, like the SpringJoint2D, has enableCollision set.
            Assert.Equal(2, carrier.GetComponents<HingeJoint2D>().Length);
            Assert.All(carrier.GetComponents<HingeJoint2D>(), joint => Assert.True(joint.enableCollision));
            Assert.True(carrier.GetComponent<SpringJoint2D>().enableCollision);
            // The strut's CollideConnected is off, so it ignores collisions with its new target.
            Assert.True(Physics2D.GetIgnoreCollision(carrier.GetComponent<Collider2D>(), App.Find("Ghost").GetComponent<Collider2D>()));
        }

        [Fact]
        public void GroupsKeepTheirIdAndColliderPathsCopiesOutsidePlayAreNoClonesAndAClassSharesItsBehaviours()
        {
            using var server = App.Server(game: "physics.json");
            App.StartToMain(server.Url);
            App.ToPracticeGame();
            var scene = KBaseEnviromentManager.GetInstance();
            var spinner = App.Find("Spinner").GetComponent<KSceneObject>();
            var outline = spinner.GetComponent<PolygonCollider2D>();
            // A second path, a small triangle, is added to the spinner's outline, so the check
            // after RecreateColliderForGroup can show that both paths survive.
            outline.pathCount = 2;
            outline.SetPath(1, new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f) });
            // The group made for ID "Pair" records that ID as the GroupOwnerID property of its
            // parent's base behaviour.
            scene.groupManager.AddToGroupWithGroupID("Pair", spinner);
            var group = scene.groupManager.GroupForGroupID("Pair");
            Assert.Equal("Pair", group.parent.GetComponent<KBaseBehavior>().GetProperty("GroupOwnerID").value);
            scene.groupManager.RecreateColliderForGroup(group);
            Assert.Equal(2, group.parent.GetComponent<PolygonCollider2D>().pathCount);
            // DuplicateObject, called with false and null before play starts, must give an object
            // that is not flagged createdAtRuntime.
            Assert.False(scene.DuplicateObject(group.parent.GetComponent<KSceneObject>(), false, null).createdAtRuntime);

            // A class's members each get every behaviour added to one, one more of a behaviour that may be there more than once.
            var joinA = App.Find("JoinA").GetComponent<KSceneObject>();
            var strutB = App.Find("StrutB").GetComponent<KSceneObject>();
            joinA.baseBehavior.SetProperty("Group", "Pair");
            strutB.baseBehavior.SetProperty("Group", "Pair");
            joinA.AddBehavior("KCounterBehavior");
            joinA.AddBehavior("KCounterBehavior");
            // JoinA got two counters, and StrutB, the other member of the same group, must now
            // hold two as well.
            Assert.Equal(2, strutB.GetComponents<KCounterBehavior>().Length);
        }
    }
}

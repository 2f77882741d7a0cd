using GalnoVo;
using HGL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Game scene, where the competition's game runs on the K* engine, and the prefabs the engine's
/// behaviours load. Scene objects are made under the "Root" object, scaled ×10 as the engine's world
/// scale expects, and seen by the main camera ("_Scene UI Root (2D)/Scene Camera"); objects on the User
/// Interface layer go under "UIRoot", whose parent is the UI camera.
/// </summary>
public static partial class SceneLayouts
{
    static void BuildGame()
    {
        // Registries the behaviours read while they are set up.
        var registries = new GameObject("Registries");
        var fonts = registries.AddComponent<FontManager>();
        fonts.newfonts = new[] { Resources.Load<TMP_FontAsset>("Fonts/Default") };
        fonts.newfontsNames = new[] { "Default" };
        fonts.defaultButton = Resources.Load<Sprite>("UI/button");
        Set(registries.AddComponent<MaterialManager>(), "materials", new[] { new PhysicsMaterial2D("Rubber") { bounciness = 0.8f } });
        registries.AddComponent<AudioManager>();

        // The scene camera carries the engine's "Camera" object.
        var cameraRoot = new GameObject("_Scene UI Root (2D)");
        var camera = new GameObject("Scene Camera");
        camera.transform.SetParent(cameraRoot.transform, false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<KObject>();
        camera.AddComponent<KCameraBehavior>();

        var uiCamera = new GameObject("Runtime Scene UI Camera");
        uiCamera.AddComponent<Camera>().orthographic = true;
        var uiRoot = new GameObject("UIRoot");
        uiRoot.tag = "UIRoot";
        uiRoot.transform.SetParent(uiCamera.transform, false);

        var root = new GameObject("Root");
        root.tag = "Root";
        root.transform.localScale = new Vector3(10f, 10f, 10f);

        var background = new GameObject("Background");
        background.tag = "Background";
        background.AddComponent<SpriteRenderer>();

        var canvas = AddCanvas();
        foreach (var cover in new[] { "LeftCover", "RightCover", "TopCover", "BottomCover" })
        {
            var image = AddImage(cover, canvas, null);
            image.enabled = false;
        }

        // The in-game screen with its pause button, always shown.
        var game = AddUI("GameScreen", canvas).AddComponent<GameScreen>();
        AddButton("PauseButton", game.transform, game.OnButtonPauseClicked);

        // Windows, inactive at load: the play manager opens the practice or official one.
        var practice = AddWindow("PlayPracticeScreen", canvas).AddComponent<PlayPracticeScreen>();
        var t = practice.transform;
        Set(practice, "background", AddImage("PracticeBackground", t, null));
        Set(practice, "spinner", AddImage("Spinner", t, "UI/spinner").gameObject);
        Set(practice, "playButton", AddButton("PlayButton", t, practice.OnButtonPlayClicked));
        Set(practice, "replayButton", AddButton("ReplayButton", t, practice.OnButtonReplayClicked));
        AddButton("ExitButton", t, practice.OnButtonExitClicked);

        var official = AddWindow("PlayOfficialScreen", canvas).AddComponent<PlayOfficialScreen>();
        t = official.transform;
        Set(official, "background", AddImage("OfficialBackground", t, null));
        Set(official, "spinner", AddImage("Spinner", t, "UI/spinner").gameObject);
        Set(official, "playButton", AddButton("PlayButton", t, official.OnButtonPlayClicked));
        AddButton("ExitButton", t, official.OnButtonExitClicked);

        var exit = AddWindow("ExitPlayConfirmationScreen", canvas).AddComponent<ExitPlayConfirmationScreen>();
        t = exit.transform;
        Set(exit, "background", AddImage("ExitBackground", t, null));
        AddText("exitText", t, "Leave the official run? It will not count.");
        AddButton("CancelButton", t, exit.OnButtonCancelClicked);
        AddButton("ExitAnywayButton", t, exit.OnButtonExitAnywayClicked);

        var score = AddWindow("GameScoreScreen", canvas).AddComponent<GameScoreScreen>();
        Set(score, "scoreText", AddText("scoreText", score.transform));
        AddButton("ScoreExitButton", score.transform, score.OnButtonExitClicked);

        // The engine's managers, after the objects they find in Awake; the global parameters and the
        // leaderboard add their objects to the environment's, so they come after it.
        var engine = new GameObject("Engine");
        engine.AddComponent<KEventManager>();
        engine.AddComponent<KSavedStateManager>();
        engine.AddComponent<KEnvironmentManager>();
        engine.AddComponent<KGlobalParametersManager>();
        engine.AddComponent<KLeaderboardManager>();

        new GameObject("WindowManager").AddComponent<HGL_WindowManager>();
        var play = new GameObject("PlayManager");
        Set(play.AddComponent<PlayManager>(), "screenModeSwitcher", play.AddComponent<ScreenModeSwitcher>());
    }

    // The frame a GIF player shows (it counts one ahead once it plays), for the screen text.
    static string GifFrame(GameObject go)
    {
        var gif = go.GetComponent<RBGifPlayer>();
        if (gif == null || !gif.Loaded) return null;
        return " [gif frame " + Mathf.Max(0, gif.CurrentFrameNumber - 1) + "/" + gif.GetNumberOfFrames() + "]";
    }

    // What a score bar shows, on its object's line.
    static string Bar(GameObject go)
    {
        var bar = go.GetComponent<KScoreBarBehavior>() ? go.GetComponentInChildren<ProgressBar>() : null;
        return bar == null ? null : " [bar " + bar.Shown + "]";
    }

    static readonly string[] ParticlePrefabs =
    {
        "Particles_Effect", "Impact_Bang_1", "Impact_Poof_1", "Impact_Splat_1", "Impact_Zap_1", "Impact_Splash_1",
        "Fire_1", "Smoke_1", "Steam_1", "Rocket_1", "Rain_Drops_Effect_1", "Snow_1", "Star_Trail_1", "Firework_Effect_Show_1"
    };

    // The prefabs the behaviours instantiate, each with the components its caller looks up.
    static void RegisterGamePrefabs()
    {
        Host.RegisterPrefab("Editor Prefabs/Label", () => new GameObject("Label", typeof(TextMeshPro)));
        Host.RegisterPrefab("Materials/Trail", () => new GameObject("Trail", typeof(TrailRenderer)));
        // The sounds the games play by name (AudioManager loads Resources/Sfx).
        foreach (var sfx in new[] { "Click", "Pop" }) Host.RegisterAsset("Sfx/" + sfx);

        // A score bar: child 0 is the bar (its background), whose child 0 is the fill.
        Host.RegisterPrefab("Objects/2d Scene/ProgressBar", () =>
        {
            var root = new GameObject("ProgressBar", typeof(Canvas));
            var bar = AddUI("Bar", root.transform);
            bar.AddComponent<Image>();
            bar.AddComponent<CanvasGroup>();
            var fill = AddImage("Fill", bar.transform, null);
            fill.type = Image.Type.Filled;
            Set(bar.AddComponent<ProgressBar>(), "fill", fill);
            return root;
        });

        Host.RegisterPrefab("Objects/2d Scene/InpuField", () =>
        {
            var root = new GameObject("InpuField", typeof(Canvas), typeof(GraphicRaycaster));
            AddUI("InputField", root.transform).AddComponent<TMP_InputField>();
            return root;
        });

        // The on-screen joystick: child 0 is the background, whose child 0 is the handle; "Text" names its keys.
        Host.RegisterPrefab("Editor Prefabs/VirtualJoystick", () =>
        {
            var root = new GameObject("VirtualJoystick", typeof(Canvas));
            var background = AddImage("Background", root.transform, "UI/joystick-background");
            AddImage("Handle", background.transform, "UI/joystick-handle");
            AddText("Text", root.transform);
            root.AddComponent<KVirtualJoystick>();
            return root;
        });

        foreach (var name in ParticlePrefabs)
        {
            string effect = name;
            Host.RegisterPrefab("Particles/Prefabs/" + effect, () =>
            {
                var root = new GameObject(effect, typeof(ParticleSystem));
                var main = root.GetComponent<ParticleSystem>().main;
                main.loop = !effect.StartsWith("Impact_"); // impacts are one-shot bursts
                if (effect == "Firework_Effect_Show_1")
                {
                    new GameObject("Firework_Show_Looper_1", typeof(ParticleSystem)).transform.SetParent(root.transform, false);
                }
                return root;
            });
        }
    }
}

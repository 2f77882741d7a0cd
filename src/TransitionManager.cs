using UnityEngine.SceneManagement;

/// <summary>
/// How the game scene is played: practice (unlimited, no score sent) or the official run.
/// </summary>
public enum PlayTypes
{
    Practice,
    Official
}

/// <summary>
/// Moves between the app's scenes (Splash → StartLoader → Main → Game). It is kept across scene loads,
/// so the play type chosen on the main screen is still known in the game scene.
/// </summary>
public class TransitionManager : GlobalSingletonBehaviour<TransitionManager>
{
    private const string StartLoaderScene = "StartLoader";
    private const string MainScene = "Main";
    private const string GameScene = "Game";

    /// <summary>
    /// The play type of the last <see cref="LoadGameScreen"/>.
    /// </summary>
    public PlayTypes CurrentPlayType { get; private set; }

    /// <summary>
    /// Loads the loader scene, which checks the connection and loads the current competition.
    /// </summary>
    public void LoadStartLoaderScreen()
    {
        SceneManager.LoadScene(StartLoaderScene);
    }

    public void LoadMainScreen()
    {
        SceneManager.LoadScene(MainScene);
    }

    /// <summary>
    /// Remembers the play type, then loads the game scene, which reads it on start.
    /// </summary>
    public void LoadGameScreen(PlayTypes playType)
    {
        CurrentPlayType = playType;

        SceneManager.LoadScene(GameScene);
    }
}

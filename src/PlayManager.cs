/*
 * Drives the play screen for the loaded project. DoAwake opens the practice or official play
 * window, and Start waits one second, then loads the current project's JSON once through
 * KSavedStateManager. When loading finishes, that window's play button becomes usable. Play starts
 * the scene the first time, logging a tournament or practice game to Mixpanel, and resumes it
 * afterwards. Pause and Replay pause or restart the running scene.
 */
using UnityEngine;
using System.Collections;
using WyrmTale;
using GalnoVo;
using HGL;

public class PlayManager : LocalSingletonBehaviour<PlayManager>
{
    [SerializeField]
    private ScreenModeSwitcher screenModeSwitcher;

    private bool isLoading;

    public bool IsRunned { get; private set; }

    public bool IsLoaded { get; private set; }

    public void Play()
    {
        // After the first run, Play only resumes and restores the orientation stored in the System
        // object's "Orientation" property.
        if (IsRunned)
        {
            KEnvironmentManager.GetInstance().UnpauseScene();
            KEnvironmentManager.GetInstance().SetBackgroundOrientation(KEnvironmentManager.GetInstance().systemBehavior.GetProperty("Orientation").value.ToString(), true);
        }
        else
        {
            KEnvironmentManager.GetInstance().Run();
            IsRunned = true;

            if (TransitionManager.I.CurrentPlayType == PlayTypes.Official)
            {
                MixpanelWrapper.I.OnTournamentGame("userID", CompetitonKandus.I.CurrentJalbevik.header.url, "sessionID", UserData.I.PlatformSignIn);
            }
            else
            {
                MixpanelWrapper.I.OnPracticeGame("userID", CompetitonKandus.I.CurrentJalbevik.header.url, "sessionID", UserData.I.PlatformSignIn);
            }
        }
    }

    public void Pause()
    {
        KEnvironmentManager.GetInstance().ResizeCanvas(true);
        KEnvironmentManager.GetInstance().PauseScene();
        // Pausing forces portrait, and Play later restores the project's own orientation.
        KEnvironmentManager.GetInstance().SetBackgroundOrientation("Portrait", true);
    }

    public override void DoAwake()
    {
        if (TransitionManager.I.CurrentPlayType == PlayTypes.Practice)
        {   
            // In practice mode the replay button starts hidden.
            PlayPracticeScreen playScreen = HGL_WindowManager.I.GetWindow("PlayPracticeScreen").GetComponent<PlayPracticeScreen>();
            playScreen.SetActiveReplayButton(false);

            HGL_WindowManager.I.OpenWindow(null, null, "PlayPracticeScreen", true);
        }
        else
        {
            HGL_WindowManager.I.OpenWindow(null, null, "PlayOfficialScreen", true);
        }
    }

    public void Replay()
    {
        KEnvironmentManager.GetInstance().UnpauseScene();

        KEnvironmentManager.GetInstance().Stop();
        KEnvironmentManager.GetInstance().Run();
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(1);

        LoadProject();
    }

    private void LoadProject()
    {
        // isLoading is never reset, so each PlayManager loads a project at most once.
        if (!isLoading)
        {
            isLoading = true;
            DeserializeJSON(CompetitonKandus.I.CurrentJalbevik.data);
        }
    }

    private void DeserializeJSON(string jsonStr)
    {
        KSavedStateManager.GetInstance().LoadJalbevik(jsonStr, () =>
        {
            OnProjectWasLoaded();
        });
    }

    void OnProjectWasLoaded()
    {
        IsLoaded = true;

        // Enables the button of whichever window DoAwake opened for this play type.
        if (TransitionManager.I.CurrentPlayType == PlayTypes.Practice)
        {
            PlayPracticeScreen playScreen = HGL_WindowManager.I.GetWindow("PlayPracticeScreen").GetComponent<PlayPracticeScreen>();
            playScreen.SetInteractablePlayButton(true);
        }
        else
        {
            PlayOfficialScreen playScreen = HGL_WindowManager.I.GetWindow("PlayOfficialScreen").GetComponent<PlayOfficialScreen>();
            playScreen.SetInteractablePlayButton(true);
        }
    }
}

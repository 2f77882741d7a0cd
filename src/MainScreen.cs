/*
 * Shows the current competition (cover, title, description, prize and a countdown) and routes to
 * the menu, leaderboard, practice and official play. On the first enable it requests the cover
 * image, and the reply also fills in the texts and sets the play button through CheckUserTry.
 * Later enables only restart the countdown. Every enable also asks the server for the latest
 * version and opens ForceUpdatePanel when it is newer than the local one. Official play needs a
 * login, so a logged-out user gets a LoginPanel callback before the login window opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BestHTTP;
using HGL;
using GalnoVo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WyrmTale;

public class MainScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject loader;

    [SerializeField]
    private TextMeshProUGUI timeText;

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI descText;

    [SerializeField]
    private TextMeshProUGUI prizeText;

    [SerializeField]
    private Image background;

    [SerializeField]
    private LeaderboardScreen leaderboardScreen;

    [SerializeField]
    private Sprite competitionPlayButtonOn;

    [SerializeField]
    private Sprite competitionPlayButtonDis;

    [SerializeField]
    private Button competitionPlayButton;

    /// <summary>
    /// Taken from the end time minus UtcNow at each launch, then lowered by one second per tick; it
    /// is recomputed on every enable and every resume.
    /// </summary>
    private TimeSpan remainTime;
    private IEnumerator timeCounter;
    /// <summary>
    /// Set once Init has queued the cover request. Later enables keep the texts and cover from that
    /// first competition.
    /// </summary>
    private bool inited;

    /// <summary>
    /// CheckVersion comes first, so the version check runs on every enable, including those that
    /// return early below.
    /// </summary>
    private void OnEnable()
    {
        CheckVersion();

        if (inited)
        {  
            TryLaunchTimeCounter();
            return;
        }

        Init(CompetitonKandus.I.CurrentJalbevik);

        TrySetLeaderboard();

        TryLaunchTimeCounter();
    }

    /// <summary>
    /// While the app is paused the countdown does not tick, so resuming recomputes remainTime from
    /// the clock.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            TryLaunchTimeCounter();
        }
    }

    private void TrySetLeaderboard()
    {
        // The leaderboard is filled only when both the cached JSON and its competition header
        // exist; otherwise it keeps whatever it last showed.
        if (!string.IsNullOrEmpty(CompetitonKandus.I.LeaderboardJson) && CompetitonKandus.I.LeaderboardJalbevikHeader != null)
        {
            leaderboardScreen.Init(CompetitonKandus.I.LeaderboardJson);
            leaderboardScreen.UpdateJalbevikInfo(
                CompetitonKandus.I.LeaderboardJalbevikHeader.name,
                CompetitonKandus.I.LeaderboardJalbevikHeader.description,
                CompetitonKandus.I.LeaderboardJalbevikHeader.competitionEndOn);
        }
    }

    private void Init(ApiDataJalbevik jalbevik)
    {
        var imageUrl = jalbevik.header.imageUrl;
        // Only the file name after the last '/' is kept and appended to ApiConsts.AwsUrl. For
        // example, "x/y/cover.png" becomes AwsUrl + "cover.png"; with no '/', LastIndexOf gives -1
        // and Substring(0) keeps the whole string.
        var indx = imageUrl.LastIndexOf("/");
        imageUrl = ApiConsts.AwsUrl + imageUrl.Substring(indx + 1);

        // The "0,0" pattern groups thousands with commas and always prints at least two digits.
        // For example, 1234567 gives "$1,234,567" and 5 gives "$05".
        prizeText.text = "$" + string.Format(CultureInfo.InvariantCulture, "{0:0,0}", CompetitonKandus.I.CurrentJalbevik.header.competitionPrize);

        HTTPRequest request = new HTTPRequest(new Uri(imageUrl), (originalRequest, response) =>
        {
            // The image callback also fills in the title and text and hides the loader (through
            // CheckUserTry), so the loader stays up until the cover request ends; a failed one
            // leaves the cover out.
            if (response != null && response.IsSuccess)
            {
                background.sprite = Sprite.Create(response.DataAsTexture2D, new Rect(0, 0, response.DataAsTexture2D.width, response.DataAsTexture2D.height), new Vector2(0.5f, 0.5f));
                background.color = Color.white;

                // Later screens (OfficialRunConfirmationScreen and the play screens) read this
                // sprite on enable instead of downloading the cover again.
                UserData.I.LastGameCover = background.sprite;

                ResizeBackground(response.DataAsTexture2D.width, response.DataAsTexture2D.height);
            }

            titleText.text = jalbevik.header.name;
            descText.text = jalbevik.header.description;

            CheckUserTry();
        });

        RequestQueue.I.AddRequest(request, false);
        RequestQueue.I.Send();

        // Set right after queuing rather than in the callback, so re-enabling before the reply
        // arrives does not queue a second cover request.
        inited = true;
    }

    /// <summary>
    /// A user who already has scores for this competition's url gets a disabled official play
    /// button, allowing one official run per competition. It also hides the loader and starts the
    /// main music, ending the loading phase.
    /// </summary>
    private void CheckUserTry()
    {
        if (UserData.I.HasUserScores(CompetitonKandus.I.CurrentJalbevik.header.url))
        {
            SetInteractableCompetitionPlayButton(false);
        }
        else
        {
            SetInteractableCompetitionPlayButton(true);
        }

        loader.gameObject.SetActive(false);

        AudioWrapper.I.PlayMusic("main");
    }

    private void SetInteractableCompetitionPlayButton(bool value)
    {
        competitionPlayButton.interactable = value;
        // The sprite is swapped as well as the interactable flag, so the disabled look comes from
        // competitionPlayButtonDis.
        competitionPlayButton.image.sprite = value ? competitionPlayButtonOn : competitionPlayButtonDis;
    }

    /// <summary>
    /// Landscape screens drive the height from the texture and portrait screens drive the width.
    /// The effect of sizeDelta depends on the RectTransform's anchors.
    /// </summary>
    private void ResizeBackground(float width, float height)
    {
        var size = background.rectTransform.rect.size;

        if (Screen.width > Screen.height)
        {
            background.rectTransform.sizeDelta = new Vector2(0f, height);
        }
        else
        {
            background.rectTransform.sizeDelta = new Vector2(width, 0f);
        }
    }

    private void TryLaunchTimeCounter()
    {
        // Stops any running countdown first, so repeated enables and resumes never leave two
        // coroutines updating timeText.
        if (timeCounter != null)
        {
            StopCoroutine(timeCounter);
        }

        var now = DateTime.UtcNow;

        // The end time is subtracted from UtcNow, so competitionEndOn is treated as a UTC time.
        remainTime = CompetitonKandus.I.CurrentJalbevik.header.competitionEndOn - now;

        timeCounter = IETimeCounter();
        StartCoroutine(timeCounter);
    }

    private IEnumerator IETimeCounter()
    {
        while (gameObject.activeSelf)
        {
            // The first update comes one real second after launch; WaitForSecondsRealtime ignores
            // Time.timeScale.
            yield return new WaitForSecondsRealtime(1f);
            remainTime = remainTime.Subtract(TimeSpan.FromSeconds(1));
            // Days fold into hours. For example, 1 day 2:03:04 left shows "26:03:04". Once the
            // time passes zero every part clamps to 0, and more than 99 hours prints three digits.
            var hours = Math.Max(0, remainTime.Days * 24 + remainTime.Hours);
            var minutes = Math.Max(0, remainTime.Minutes);
            var seconds = Math.Max(0, remainTime.Seconds);
            timeText.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);

            // The end is checked against the real clock, not remainTime, so drift in the counter
            // cannot delay the transition.
            if (DateTime.UtcNow >= CompetitonKandus.I.CurrentJalbevik.header.competitionEndOn)
            {
                TransitionManager.I.LoadStartLoaderScreen();
                yield break;
            }
        }

        timeCounter = null;
    }

    #region Buttons(From Inspector)
    public void OnButtonMenuClicked()
    {
        AudioWrapper.I.PlaySfx("menu-sound");
        HGL_WindowManager.I.CloseWindow(null, null, "MainScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "MenuScreen", true, false, false);
    }

    public void OnButtonLeaderboardClicked()
    {
        AudioWrapper.I.PlaySfx("lead-sound");
        HGL_WindowManager.I.CloseWindow(null, null, "MainScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "LeaderboardScreen", true, false, false);
    }

    public void OnButtonPlayPracticeClicked()
    {
        AudioWrapper.I.PlaySfx("practice-sound");
        AudioWrapper.I.StopOtherMusic("", 0.1f);
        TransitionManager.I.LoadGameScreen(PlayTypes.Practice);
    }

    public void OnButtonPlayOfficialClicked()
    {
        AudioWrapper.I.PlaySfx("oficial");

        if (UserData.I.IsLogin)
        {
            DoPlayOfficial();
        }
        else
        {
            var loginPanel = HGL_WindowManager.I.GetWindow("LogInScreen").GetComponent<LoginPanel>();
            // The callback runs only after a successful login. It checks scores again because the
            // user who just logged in may already have played this competition.
            loginPanel.LoginResult = () =>
            {
                if (UserData.I.HasUserScores(CompetitonKandus.I.CurrentJalbevik.header.url))
                {
                    SetInteractableCompetitionPlayButton(false);

                    MessagePanel.title = "lbl_oops";
                    MessagePanel.message = "dsc_already_played";
                    MessagePanel.OnOKClick = () =>
                    {

                    };
                    HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);
                }
                else
                {
                    DoPlayOfficial();
                }
            };

            HGL_WindowManager.I.OpenWindow(null, null, "LogInScreen", true, false, false);
        }
    }

    private void DoPlayOfficial()
    {
        AudioWrapper.I.StopOtherMusic("", 0.1f);

        HGL_WindowManager.I.CloseWindow(null, null, "MainScreen", true, false);
        HGL_WindowManager.I.OpenWindow(null, null, "OfficialRunConfirmationScreen", true, false, false);
    }
    #endregion

    private void CheckVersion()
    {
        var request = ApiRequest.GetVersion((req, resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                var rsp = new JSON();
                rsp.serialized = resp.DataAsText;
                var dataObj = rsp.ToArray<JSON>("objects");

                if (dataObj.Length > 0)
                {
                    // Only the first entry of "objects" is compared, against element 3 of
                    // ApiConsts.ApiVersionInt. A failed request or an empty list leaves the screen
                    // unchanged.
                    int latestVersion = dataObj[0].ToInt("version");

                    //Force new
                    if (latestVersion > ApiConsts.ApiVersionInt[3])
                    {
                        ShowForceUpdatePanel();
                    }
                }
            }
        });
        RequestQueue.I.AddRequest(request, false);
        RequestQueue.I.Send();
    }

    private void ShowForceUpdatePanel()
    {
        HGL_WindowManager.I.OpenWindow(null, null, "ForceUpdatePanel", true, false, false);
    }
}

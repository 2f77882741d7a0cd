/*
 * Rebuilds a leaderboard from a JSON string and adds a footer for the current user when they are
 * not in the list. Init parses the scores, destroys old rows, creates one row per entry and checks
 * each entry against the user's href. If the user is missing, a one-entry request for the user's
 * own score is queued, and its callback fills the footer or shows an error. OnEnable relies on
 * Init having run first: without rows it opens an error message that leads back to the main
 * screen.
 */
using UnityEngine;
using BestHTTP;
using HGL;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using GalnoVo;

namespace GalnoVo
{
public class LeaderboardScreen : MonoBehaviour
{
    [SerializeField]
    private Transform container;

    [SerializeField]
    private LeaderboardItem prefabItem;

    [SerializeField]
    private LeaderboardItem footerItem;

    [SerializeField]
    private GameObject footerErrorMessage;

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI descText;

    [SerializeField]
    private TextMeshProUGUI dateText;

    private List<LeaderboardItem> items = new List<LeaderboardItem>();
    /// <summary>
    /// True only after Init received a non-empty string and the container holds at least one child.
    /// </summary>
    private bool inited = false;

    public void UpdateJalbevikInfo(string title, string desc, DateTime date)
    {
        titleText.text = title;
        descText.text = desc;
        dateText.text = date.ToString("dd MMMM, yyyy");
    }

    private void OnEnable()
    {
        if (!inited)
        {
            // MessagePanel reads these statics when it enables, so they must be set before the
            // window opens.
            MessagePanel.title = "lbl_oops";
            MessagePanel.message = "dsc_leaderboard_error";
            MessagePanel.OnOKClick = () =>
            {
                HGL.HGL_WindowManager.I.CloseWindow(null, null, "LeaderboardScreen", true, false);
                HGL.HGL_WindowManager.I.OpenWindow(null, null, "MainScreen", true, false, false);
            };
            HGL.HGL_WindowManager.I.OpenWindow(null, null, "MessagePanel", false, false, false);
        }
        else
        {
            // The flag is saved before the hint opens, so the hint appears once per user data.
            if (!UserData.I.LeaderboardHintShowed)
            {
                UserData.I.LeaderboardHintShowed = true;
                UserData.I.Save();
                HGL.HGL_WindowManager.I.OpenWindow(null, null, "LeaderboardHint", false, true, false);
            }
        }
    }

    public void Init(string jsString)
    {
        var scores = ApiLeaderboardScore.Create(jsString);
        // An empty result keeps the previous rows, and inited then depends on whether any rows
        // remain.
        if (scores.Count > 0)
        {
            // Also hides the footer, so a footer from an earlier load does not linger.
            Reset();

            var scoreTypeString = CompetitonKandus.I.CurrentJalbevik.header.leaderboardHeader.leaderboardType;
            var displayFooter = true;
            var scoreType = ScoreType.Undefined;
            // Any other string leaves Undefined, which LeaderboardItem shows as a plain number.
            switch (scoreTypeString)
            {
                case "score": scoreType = ScoreType.Score; break;
                case "time": scoreType = ScoreType.Time; break;
            }

            // Places start at 1 and follow the order of the parsed list.
            var place = 1;
            foreach (var item in scores)
            {
                var row = Instantiate(prefabItem);
                row.transform.SetParent(container);
                row.Init(place++, item.userName, item.value, scoreType);
                items.Add(row);

                if (item.userHref.Equals(UserData.I.UserHref)) displayFooter = false;
            }

            if (displayFooter)
            {
                // The callback runs after Init returns, so the footer appears later. Only the
                // first returned entry is used, and a hidden entry shows the error message instead
                // of a row.
                var request = ApiRequest.GetUserLeaderboardScores((req, resp) =>
                {
                    if (resp != null && resp.IsSuccess)
                    {
                        var userScores = ApiLeaderboardScore.Create(resp.DataAsText);
                        Debug.Log(resp.DataAsText);
                        if (userScores != null && userScores.Count > 0)
                        {
                            Debug.Log("userScores[0].hidden: " + userScores[0].hidden);
                            if (userScores[0].hidden)
                            {
                                Debug.Log("userScores[0].hidden: true");
                                footerErrorMessage.SetActive(true);
                            }
                            else
                            {
                                Debug.Log("userScores[0].hidden: false");
                                // Place -1 makes the footer row show no place number.
                                footerItem.Init(-1, userScores[0].userName, userScores[0].value, scoreType);
                                footerItem.gameObject.SetActive(true);
                            }
                        }
                    }
                }, CompetitonKandus.I.LeaderboardJalbevikHeader, UserData.I.UserHref, 1);
                RequestQueue.I.AddRequest(request, false);
                RequestQueue.I.Send();
            }
        }

        // Checking children lets a failed reload still count as inited when earlier rows remain.
        inited = !string.IsNullOrEmpty(jsString) && container.childCount > 0;
    }

    private void Reset()
    {
        foreach (var item in items)
        {
            Destroy(item.gameObject);
        }
        items.Clear();
        footerItem.gameObject.SetActive(false);
    }

    public void OnButtonCloseClicked()
    {
        AudioWrapper.I.PlaySfx("lead-sound");
        HGL.HGL_WindowManager.I.CloseWindow(null, null, "LeaderboardScreen", true, false);
        HGL.HGL_WindowManager.I.OpenWindow(null, null, "MainScreen", true, false, false);
    }

    public void OnButtonGotItHintClicked()
    {
        HGL.HGL_WindowManager.I.CloseWindow(null, null, "LeaderboardHint", true, false);
    }
}
}

/*
 * Fills one leaderboard row with a place prefix, a user name and a score. Time scores are shown as
 * minutes and seconds, and every other score type is shown as a plain number.
 */
using GalnoVo;
using System;
using TMPro;
using UnityEngine;

namespace GalnoVo
{
public class LeaderboardItem : MonoBehaviour
  {
        [SerializeField]
        private TextMeshProUGUI userTextMesh;

        [SerializeField]
        private TextMeshProUGUI scoreTextMesh;

        public void Init(int place, string userName, float score, ScoreType type)
        {
            // Place zero or below gives no prefix, so the text keeps only a leading space before
            // the name.
            var placeText = place > 0 ? string.Format("{0}.", place.ToString()) : string.Empty;
            userTextMesh.text = string.Format("{0} {1}", placeText, userName);
           

            switch (type)
            {
               default:
                    scoreTextMesh.text = score.ToString();
                   
                    break;
               case ScoreType.Time:
                    var ts = TimeSpan.FromSeconds(score);
                    // Uses the Minutes and Seconds components, so 125 s shows "02:05" and hours
                    // are dropped: 3725 s also shows "02:05".
                    scoreTextMesh.text = string.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
                    break;
            }
        }

  }
}

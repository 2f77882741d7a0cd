/*
 * Holds a leaderboard's type, sort direction and value prefix. It defaults to "score", "asc" and
 * "Points", and Create or SaveHeader overwrite these.
 */
using System;
using UnityEngine;
using WyrmTale;
using Object = UnityEngine.Object;

namespace GalnoVo
{
    public class ApiLeaderboardHeader
    {
        private static readonly string TYPE_SCORE = "score";
        private static readonly string TYPE_TIME = "time";

        private static readonly string SORT_ASC = "asc";
        private static readonly string SORT_DESC = "desc";

        public string leaderboardType { get; private set; }
        public string leaderboardSorting { get; private set; }
        public string leaderboardPrefix { get; private set; }

        public ApiLeaderboardHeader()
        {
            leaderboardType = TYPE_SCORE;
            leaderboardSorting = SORT_ASC;
            leaderboardPrefix = "Points";
        }

        /// <summary>
        /// Replaces all three defaults with the JSON strings as read; they are not checked against
        /// the type and sort constants.
        /// </summary>
        public static ApiLeaderboardHeader Create(JSON jsonData)
        {
            var data = new ApiLeaderboardHeader();

            data.leaderboardType = jsonData.ToString("leaderboard_type");
            // ApiRequest orders scores ascending only when this equals "asc"; any other value
            // sorts descending.
            data.leaderboardSorting = jsonData.ToString("leaderboard_sorting");
            data.leaderboardPrefix = jsonData.ToString("leaderboard_prefix");

            return data;
        }

        /// <summary>
        /// Overwrites all three values at once, with no validation.
        /// </summary>
        public void SaveHeader (string type, string sorting, string prefix)
        {
            leaderboardType = type;
            leaderboardSorting = sorting;
            leaderboardPrefix = prefix;
        }
    }
}

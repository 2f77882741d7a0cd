/*
 * Parses leaderboard score entries, each with the user's display text and href from a nested
 * "user" object, a numeric value and a hidden flag. The string overload builds one entry per
 * element of the "objects" array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;
using Object = UnityEngine.Object;

namespace GalnoVo
{
    /// <summary>
    /// Public fields with no defaults set in the constructor, so the strings are null and value is
    /// 0 until Create fills them.
    /// </summary>
    public class ApiLeaderboardScore
    {
        public string userName;
        public string userHref;
        public float value;
        public bool hidden;
        public ApiLeaderboardScore()
        {
            
        }

        public static ApiLeaderboardScore Create(JSON jsonData)
        {
            var apiLeaderboardScore = new ApiLeaderboardScore ();
            // Looks up "user" once for each of the two fields it reads.
            apiLeaderboardScore.userName = jsonData.ToJSON("user").ToString("text");
            apiLeaderboardScore.userHref = jsonData.ToJSON("user").ToString("href");
            apiLeaderboardScore.value = jsonData.ToFloat("value");
            apiLeaderboardScore.hidden = jsonData.ToBoolean("hidden");

            return apiLeaderboardScore;
        }

        public static List<ApiLeaderboardScore> Create (string jsonString)
        {
            List<ApiLeaderboardScore> list = new List<ApiLeaderboardScore>();

            JSON data = new JSON();
            data.serialized = jsonString;
            var jList = data.ToArray<JSON>("objects");

            // No per-item catch, so one malformed score makes the whole parse throw.
            foreach (var jsonData in jList)
            {
                var apiLeaderboardScore = ApiLeaderboardScore.Create(jsonData);
                list.Add(apiLeaderboardScore);
            }

            return list;
        }
    }
}

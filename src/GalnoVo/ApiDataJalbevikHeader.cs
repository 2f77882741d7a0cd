/*
 * Holds one item's summary data and builds it from WyrmTale JSON: counts, unescaped text, links,
 * an optional bitmap, a Unix-seconds timestamp, competition dates and prize, and leaderboard
 * settings read from the same JSON object. The single-object Create fills a default instance field
 * by field. The string overload parses an "objects" array and keeps only the items that build
 * without an exception. The constructors, Init and the setters fill or change an instance without
 * JSON.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;
using Object = UnityEngine.Object;

namespace GalnoVo
{
    public class ApiDataJalbevikHeader
    {
        public int likeCount { get; private set; }
        public int playCount { get; private set; }
        public int remixCount { get; private set; }

        public string name { get; private set; }
        public string description { get; private set; }
        public string instructions { get; private set; }
        public string imageUrl { get; private set; }
        public string url { get; private set; }
        public string userHref { get; private set; }
        public byte[] bitmap { get; private set; }
        public long timestamp {get; private set;}

        public DateTime competitionStartOn { get; private set; }
        public DateTime competitionEndOn { get; private set; }
        public int competitionPrize { get; private set; }

        public ApiLeaderboardHeader leaderboardHeader { get; private set; }

        /// <summary>
        /// Starts with zero counts, empty strings and a default leaderboard header. The timestamp
        /// is whole seconds since 1970-01-01, computed from UtcNow.
        /// </summary>
        public ApiDataJalbevikHeader()
        {
            likeCount = 0; 
            playCount = 0; 
            remixCount = 0; 

            name = String.Empty; 
            description = String.Empty; 
            instructions = String.Empty;
            imageUrl = String.Empty; 
            url = String.Empty;
            userHref = String.Empty; 
            timestamp = (long)(DateTime.UtcNow- new DateTime(1970, 1, 1)).TotalSeconds;

            leaderboardHeader = new ApiLeaderboardHeader();
        }

        public ApiDataJalbevikHeader(string name, string description, string userHref, byte[] bitmap, string url = null, ApiLeaderboardHeader leaderboardHeader = null)
        {
            this.name = WWW.UnEscapeURL(name);
            this.description = WWW.UnEscapeURL(description);
            this.instructions = String.Empty;
            this.bitmap = bitmap;
            this.userHref = userHref;
            this.imageUrl = String.Empty;
            this.url = url;
            this.timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            this.leaderboardHeader = leaderboardHeader;
        }

        /// <summary>
        /// Sets only name and url. The other strings and leaderboardHeader stay null, and timestamp
        /// stays 0.
        /// </summary>
        public ApiDataJalbevikHeader (string name, string url)
        {
            this.name = WWW.UnEscapeURL(name);
            this.url = url;
        }

        /// <summary>
        /// Overwrites the defaults from JSON. Text fields are URL-unescaped, while links and
        /// image_url are kept raw.
        /// </summary>
        public static ApiDataJalbevikHeader Create (JSON jsonData)
        {
            var data = new ApiDataJalbevikHeader();

            data.likeCount = jsonData.ToInt("like_count");
            data.playCount = jsonData.ToInt("play_count");
            data.remixCount = jsonData.ToInt("remix_count");

            data.name = WWW.UnEscapeURL(jsonData.ToString("name"));
            data.description = WWW.UnEscapeURL(jsonData.ToString("description"));
            data.instructions = WWW.UnEscapeURL(jsonData.ToString("instructions"));

            data.imageUrl = jsonData.ToString("image_url");
            data.url = jsonData.ToString("url");
            // DateTime.Parse reads updated_at in the current culture, and the epoch is subtracted
            // from the result to give whole seconds.
            data.timestamp = (long)(DateTime.Parse(jsonData.ToString("updated_at")) - new DateTime(1970, 1, 1)).TotalSeconds;

            var jUser = jsonData.ToJSON("user");
            data.userHref = jUser.ToString("href");

            // ParseExact needs exactly six fractional-second digits and nothing after them, or it
            // throws FormatException. The result is marked as UTC.
            data.competitionStartOn = DateTime.ParseExact(jsonData.ToString("competition_start_on"), "yyyy-MM-dd'T'HH:mm:ss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            data.competitionEndOn = DateTime.ParseExact(jsonData.ToString("competition_end_on"), "yyyy-MM-dd'T'HH:mm:ss.ffffff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            data.competitionPrize = jsonData.ToInt("competition_prize");

            // Leaderboard fields are read from this same top-level object, not from a nested one.
            data.leaderboardHeader = ApiLeaderboardHeader.Create(jsonData);

            return data;
        }

        /// <summary>
        /// Lets callers write (ApiDataJalbevikHeader)json as a cast for Create.
        /// </summary>
        public static explicit operator ApiDataJalbevikHeader (JSON jsonData)
        {
            return Create(jsonData);
        }

        public static List<ApiDataJalbevikHeader> Create (string jsonString)
        {
            List<ApiDataJalbevikHeader> list = new List<ApiDataJalbevikHeader>();

            JSON data = new JSON();
            data.serialized = jsonString;
            var jList = data.ToArray<JSON>("objects");
          
            // Any exception while building one item skips only that item. For example, a bad
            // competition date drops that entry and the rest of the list is kept.
            foreach (var jsonData in jList)
            {
                try
                {
                    var jalbevikHeaderData = ApiDataJalbevikHeader.Create(jsonData);
                    list.Add(jalbevikHeaderData);
                }
                catch
                {
                    continue;
                }
            }

            return list;
        }

        /// <summary>
        /// Unlike Create, stores every string as passed, with no unescaping, and sets
        /// leaderboardHeader to null when it is omitted. The bitmap and competition fields are not
        /// touched.
        /// </summary>
        public void Init(int likeCount, int playCount, int remixCount, 
        string name, string description, string instruction, string imageUrl, string url, string userHref, long timestamp,
        ApiLeaderboardHeader leaderboardHeader = null)
        {
            this.likeCount = likeCount;
            this.playCount = playCount;
            this.remixCount = remixCount;

            this.name = name;
            this.description = description;
            instructions = instruction;

            this.imageUrl = imageUrl;
            this.url = url;
            this.userHref = userHref;

            this.timestamp = timestamp;

            this.leaderboardHeader = leaderboardHeader;
        }

        public void SetUrl(string url)
        {
            this.url = url;
        }

        public void SetBitmap (byte[] bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>
        /// Resets the timestamp to the current UTC time in whole Unix seconds, as the constructors
        /// do.
        /// </summary>
        public void SetTimestamp()
        {
            timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public override string ToString()
        {
            return "ApiDataJalbevikHeader:"
                + "\n  name: " + name
                + "\n  description: " + description
                + "\n  instructions: " + instructions
                + "\n  imageUrl: " + imageUrl
                + "\n  likeCount: " + likeCount
                + "\n  playCount: " + playCount
                + "\n  remixCount: " + remixCount;
        }

    }
}

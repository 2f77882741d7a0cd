/*
 * Holds a user's profile read from a JSON string: counts received, handle, description, image
 * links, creation time, payment email and plan id. Construction either clears every field or
 * parses at once. Init can be called again on an existing instance to refill it.
 */
using UnityEngine;
using WyrmTale;

namespace GalnoVo
{
    public class ApiDataUser
    {
        public int likeCount { get; private set; }
        public int playCount { get; private set; }
        public int remixCount { get; private set; }

        public string handle { get; private set; }
        public string description { get; private set; }
        public string bannerUrl { get; private set; }
        public string imageUrl { get; private set; }
        public string createdAt { get; private set; }
        public string plan { get; private set; }
        public string payment_email { get; private set; }


        /// <summary>
        /// Starts from the cleared state, with zeros and empty strings.
        /// </summary>
        public ApiDataUser()
        {
            Clear();
        }

        public ApiDataUser(string jsonString)
        {
            Init(jsonString);
        }

        /// <summary>
        /// Each call builds a fresh parser and overwrites every field, so values from an earlier
        /// Init are not kept.
        /// </summary>
        public void Init(string jsonString)
        {
            JSON jsonParser = new JSON();
            jsonParser.serialized = jsonString;

            likeCount = jsonParser.ToInt("likes_received");
            playCount = jsonParser.ToInt("plays_received");
            remixCount = jsonParser.ToInt("remixes_received");

            handle = jsonParser.ToString("handle");
            description = jsonParser.ToString("description");
            bannerUrl = jsonParser.ToString("banner_url");
            imageUrl = jsonParser.ToString("image_url");
            createdAt = jsonParser.ToString("created_at");
            payment_email = jsonParser.ToString("payment_email");

            // plan has three states: the plan's "id" when a plan object is present, null when
            // ToJSON returns null, and an empty string after Clear.
            var jsonPlan = jsonParser.ToJSON("plan");
            if (jsonPlan != null)
                plan = jsonPlan.ToString("id");
            else
                plan = null;
        }

        /// <summary>
        /// Also used by the default constructor, so a new user has empty strings rather than nulls.
        /// </summary>
        public void Clear()
        {
            likeCount = 0; 
            playCount = 0; 
            remixCount = 0;

            handle = string.Empty; 
            description = string.Empty; 
            bannerUrl = string.Empty; 
            imageUrl = string.Empty; 
            createdAt = string.Empty;
            payment_email = string.Empty;
            plan = string.Empty;
        }

        /// <summary>
        /// Leaves out createdAt, plan and payment_email.
        /// </summary>
        public override string ToString()
        {
            return "ApiDataUser:"
                    + "\n  handle: " + handle
                    + "\n  description: " + description
                    + "\n  bannerUrl: " + bannerUrl
                    + "\n  imageUrl: " + imageUrl
                    + "\n  likeCount: " + likeCount
                    + "\n  playCount: " + playCount
                    + "\n  remixCount: " + remixCount;
        }
    }
}

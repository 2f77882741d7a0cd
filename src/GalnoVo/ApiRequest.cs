/*
 * Builds HTTP requests for the backend API by joining ApiConsts.ApiUrl, a path and query text, and
 * returns them unsent with the caller's callback attached. The caller sends them directly or
 * passes them to RequestQueue. Several requests read the signed-in user's href and token from
 * UserData.I, so that data must be set before they are built. The request that posts a score adds
 * an MD5 signature over the app key, the token and the score.
 */
using System.Text;
using BestHTTP;

namespace GalnoVo
{
	public static class ApiRequest
	{
        /// <summary>
        /// Asks for up to amount tabs in descending weight order, filtered to one environment.
        /// </summary>
        public static HTTPRequest DiscoveryTabs(OnRequestFinishedDelegate callback, string environment, int amount = 50)
        {
			string request = ApiConsts.ApiUrl + "tabs" +
								"?_limit=" + amount.ToString() +
						        "&_sort=-weight" + 
						        "&_user_agent=" + ApiConsts.Agent +
                                "&environments_list=" + environment;

            HTTPRequest http = new HTTPRequest (new System.Uri (request), HTTPMethods.Get, callback);
			return http;
		}

        /// <summary>
        /// Pages through a tab's placements with _limit and _skip. For example, amount 50 and skip
        /// 100 ask for the third page of 50.
        /// </summary>
        public static HTTPRequest TabPlacements(OnRequestFinishedDelegate callback, string tabUrl, string sort = "-weight", int amount = 50, int skip = 0)
        {
            string request = ApiConsts.ApiUrl + "placements" +
                                "?_limit=" + amount.ToString() +
                                "&tab.href=" + tabUrl +
                                "&_skip=" + skip.ToString() +
                                "&_sort=" + sort +
                                "&_user_agent=" + ApiConsts.Agent;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);
            return http;
        }


		/// <summary>
		/// Needs at least one placement, since index 0 is read first. The hrefs are joined with
		/// commas, so "/a", "/b" and "/c" become "/a,/b,/c" for the url$in filter.
		/// </summary>
		public static HTTPRequest JalbevikHeaders(OnRequestFinishedDelegate callback, System.Collections.Generic.List<ApiDataPlacement> jalbevikUrls)
		{
            string strJalbevikUrls = jalbevikUrls[0].jalbevikHref;
            for (int i = 1; i < jalbevikUrls.Count; i++)
            {
                strJalbevikUrls += "," + jalbevikUrls[i].jalbevikHref;
            }

            return ApiRequest.JalbevikHeaders(callback, strJalbevikUrls);
		}

        /// <summary>
        /// The _exclude list leaves many fields out of the response, and url$in takes the
        /// comma-joined list.
        /// </summary>
        public static HTTPRequest JalbevikHeaders(OnRequestFinishedDelegate callback, string strJalbevikUrls)
        {
            string request = ApiConsts.ApiUrl + "kandus" +
                                "?_exclude=app_data,remix_source,archived,app_type,state,device_id,remix_locked,banned,unhandled_flag_count,stamp_counts,created_at,device_name,tags_list,published,client_version,_id,challenge,flag_count" +
                                "&url$in=" + strJalbevikUrls +
                                "&_user_agent=" + ApiConsts.Agent;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);
            return http;
        }

		/// <summary>
		/// Sends the credentials as POST form fields, not in the URL; the line just before logs
		/// only the base URL.
		/// </summary>
		public static HTTPRequest UserLogin (OnRequestFinishedDelegate callback, string userName, string userPass)
        {
            string request = ApiConsts.ApiUrl + "meta/login";

            UnityEngine.Debug.Log(ApiConsts.ApiUrl);

			HTTPRequest http = new HTTPRequest (new System.Uri (request), HTTPMethods.Post, callback);

			http.AddField("handle", userName);
			http.AddField("password", userPass);
			http.AddField("_user_agent", ApiConsts.Agent);

			return http;
		}

        /// <summary>
        /// Same request as FacebookSignup except for the provider value.
        /// </summary>
        public static HTTPRequest GoogleSignup(OnRequestFinishedDelegate callback, string token)
        {
            string request = ApiConsts.ApiUrl + "meta/login/oauth" + 
                "?token=" + token + 
                "&client=" + ApiConsts.Client + 
                "&provider=google";

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Post, callback);

            return http;
        }

        public static HTTPRequest FacebookSignup(OnRequestFinishedDelegate callback, string token)
        {
            string request = ApiConsts.ApiUrl + "meta/login/oauth" +
                "?token=" + token +
                "&client=" + ApiConsts.Client +
                "&provider=facebook";

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Post, callback);

            return http;
        }

		public static HTTPRequest UserTestAuthentication (OnRequestFinishedDelegate callback, string userToken)
		{
			string request = ApiConsts.ApiUrl + "meta/test_authentication" +
								"?_access_token=" + userToken;

			HTTPRequest http = new HTTPRequest (new System.Uri (request), HTTPMethods.Get, callback);

            return http;
		}

        /// <summary>
        /// Remove(0, 1) drops the href's first character, so "/users/7" becomes "users/7" and
        /// follows ApiUrl like the other paths. UserHref must not be empty.
        /// </summary>
        public static HTTPRequest JalbevikUser(OnRequestFinishedDelegate callback)
        {
            string request = ApiConsts.ApiUrl + UserData.I.UserHref.Remove(0, 1) +
                "?_access_token=" + UserData.I.UserToken;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);

            return http;
        }

        public static HTTPRequest JalbevikAsset (OnRequestFinishedDelegate callback, string assetID)
        {
            string request = ApiConsts.ApiUrl + "assets" +
                                "?url$in=/assets/" + assetID +
                                "&_user_agent=" + ApiConsts.Agent;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);

            return http;
        }

        /// <summary>
        /// Appends "/assets/{id}," for each id, so ids "1" and "2" give
        /// "url$in=/assets/1,/assets/2," followed by the agent and limit. An empty list gives an
        /// empty url$in value.
        /// </summary>
        public static HTTPRequest JalbevikAssets(OnRequestFinishedDelegate callback, System.Collections.Generic.List<string> assetsIDs, int amount = 5000)
        {
            System.Text.StringBuilder request = new System.Text.StringBuilder(
                        string.Format(
                            "{0}{1}",
                            ApiConsts.ApiUrl,
                            "assets?url$in="
                        )
                    );

            foreach(string id in assetsIDs)
            {
                request.AppendFormat("/assets/{0},", id);
            }

            request.AppendFormat("&_user_agent={0}", ApiConsts.Agent);
            request.AppendFormat("&_limit={0}", amount);

            HTTPRequest http = new HTTPRequest(new System.Uri(request.ToString()), HTTPMethods.Get, callback);

            return http;
        }

        /// <summary>
        /// Lists one user's assets, paged with _limit and _skip.
        /// </summary>
        public static HTTPRequest JalbevikAssets(OnRequestFinishedDelegate callback, string userHref, int amount = 5000, int skip = 0)
        {
            string request = ApiConsts.ApiUrl + "assets" +
                            "?user.href$in=" + userHref +
                            "&_limit=" + amount.ToString() +
                            "&_skip=" + skip.ToString() +
                            "&_user_agent=" + ApiConsts.Agent;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);

            return http;
        }

        public static HTTPRequest JalbevikData(OnRequestFinishedDelegate callback, string jalbevikUrl)
        {
            string request = ApiConsts.ApiUrl + "kandus" +
                "?url$in=" + jalbevikUrl +
                "&_user_agent=" + ApiConsts.Agent;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);

            return http;
        }

        /// <summary>
        /// The value is truncated to an int before use, so 12.9 is sent and signed as "12". The
        /// form field and the signature use the same string.
        /// </summary>
        public static HTTPRequest SendLeaderboardScore(OnRequestFinishedDelegate callback, float value, string userHref, ApiDataJalbevikHeader jalbevik)
        {
            string request = ApiConsts.ApiUrl + "scores";

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Post, callback);

            http.AddField("value", ((int)value).ToString());
            http.AddField("user", userHref);
            http.AddField("jalbevik", jalbevik.url);

            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {
                // The signature is the MD5 of the UTF-8 bytes of app key, then token, then score
                // string, joined with no separators.
                byte[] scoreSignature = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(ApiConsts.CompetitionAppKey + UserData.I.UserToken + ((int)value).ToString()));
                string hash = ByteArrayToString(scoreSignature);

                http.AddField("_access_token", UserData.I.UserToken);
                http.AddField("_score_signature", hash);
            }

            return http;
        }

        public static HTTPRequest GetTopLeaderboardScores (OnRequestFinishedDelegate callback, ApiDataJalbevikHeader jalbevik, int limit = 10)
        {
            // "%2b" is the percent-encoded plus sign, so the server gets "+value" for ascending
            // order instead of a space.
            var sorting = (jalbevik.leaderboardHeader.leaderboardSorting.Equals("asc"))? "%2bvalue" : "-value";

            string request = ApiConsts.ApiUrl + "scores" +
                                "?jalbevik.href=" + jalbevik.url + 
                                "&_sort=" + sorting +
                                "&_limit=" + limit.ToString();

            UnityEngine.Debug.Log(request);
            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);

            return http;
        }

        /// <summary>
        /// Uses the same sort rule as GetTopLeaderboardScores, filters by user and defaults to one
        /// result. The access token goes in the query string.
        /// </summary>
        public static HTTPRequest GetUserLeaderboardScores(OnRequestFinishedDelegate callback, ApiDataJalbevikHeader jalbevik, string userHref, int limit = 1)
        {
            var sorting = (jalbevik.leaderboardHeader.leaderboardSorting.Equals("asc")) ? "%2bvalue" : "-value";

            string request = ApiConsts.ApiUrl + "scores" +
                                "?jalbevik.href=" + jalbevik.url +
                                "&user.href=" + userHref +
                                "&_sort=" + sorting +
                                "&_limit=" + limit.ToString() + 
                                "&_access_token=" + UserData.I.UserToken;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);

            return http;
        }

        /// <summary>
        /// POSTs the item's url with the user's token. The request URL and item url are logged.
        /// </summary>
        public static HTTPRequest ResetLeaderboard(OnRequestFinishedDelegate callback, ApiDataJalbevikHeader jalbevik)
        {
            string request = ApiConsts.ApiUrl + "meta/clear_leaderboard";

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Post, callback);

            http.AddField("jalbevik", jalbevik.url);
            http.AddField("_access_token", UserData.I.UserToken);

            UnityEngine.Debug.Log(request);
            UnityEngine.Debug.Log("jalbevik: " + jalbevik.url);

            return http;
        }

        /// <summary>
        /// POSTs to the user's own href. Empty or null handle and email are left out, and the ones
        /// sent are lowercased.
        /// </summary>
        public static HTTPRequest ChangeHandle(OnRequestFinishedDelegate callback, string handle, string paymentEmail)
        {
            string request = ApiConsts.ApiUrl + UserData.I.UserHref.Remove(0, 1);

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Post, callback);

            if (!string.IsNullOrEmpty(handle))
                http.AddField("handle", handle.ToLower());

            if (!string.IsNullOrEmpty(paymentEmail))
                http.AddField("payment_email", paymentEmail.ToLower());

            http.AddField("_access_token", UserData.I.UserToken);

            return http;
        }

        public static HTTPRequest GetVersion(OnRequestFinishedDelegate callback){
            string request = ApiConsts.ApiUrl + "client_version?client=" + ApiConsts.Client;

            HTTPRequest http = new HTTPRequest(new System.Uri(request), HTTPMethods.Get, callback);
            return http;
        }



        /// <summary>
        /// Writes each byte as two lowercase hex digits, so 10 becomes "0a" and a 16-byte MD5 hash
        /// gives 32 characters.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }

            return hex.ToString();
        }
	}
}

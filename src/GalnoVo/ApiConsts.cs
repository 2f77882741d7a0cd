namespace GalnoVo
{
    using UnityEngine;

    /// <summary>
    /// Holds values universal to all client code.  Basically constants but has as methods to prevent api users from editing them.
    /// </summary>
    public static class ApiConsts
    {
        /// <summary>production/competition toggle</summary>
        private static bool _isProduction = true;

        /// <summary>the version of the server api</summary>
        private static int[] _api_version = new int[4] {1, 0, 0, 14};

        //
        // server locations
        //

        /// <summary>development server api location.</summary>
        private static string _dev_ApiUrl = "https://staging-api.platform.example/";

        /// <summary>development server asset location.</summary>
        private static string _dev_AwsUrl = "https://s3.amazonaws.com/jalbevik-staging/";

        /// <summary>production/competition server api location.</summary>
        private static string _prod_ApiUrl = "https://api.platform.example/";

        /// <summary>production/competition server asset location.</summary>
        private static string _prod_AwsUrl = "https://s3.amazonaws.com/jalbevik/";

        //
        // app keys give the user certain priviledges on the server
        //

        /// <summary>development app key.</summary>
        private static string _dev_AppKey = "YOUR_DEV_APP_KEY";

        /// <summary>production/competition app key.</summary>
        private static string _prod_AppKey = "YOUR_PROD_APP_KEY";

        /// <summary>sort by weight</summary>
        public const string SORT_WEIGHT = "-weight";

        /// <summary>sort by weight, reversed</summary>
        public const string SORT_WEIGHTREV = "%2bweight";

        /// <summary>version of api the client developer has tested. the server and
        /// client are arranged like a stack so the latest/top client will be able
        /// to use all apis available on the server.  This way the client developer
        /// can decide what functionality/apis they want their end user to have.</summary>
        /// <returns>version of the api</returns>
        public const string ClientApiVersion = "Not Set";

        /// <summary>code the client sends when letting a user in</summary>
        /// <returns>app key for the environment the user is accessing';</returns>
        public static string CompetitionAppKey {
            // All three environment getters read the same flag, so the key, API URL and asset URL
            // always switch together.
            get {
                // The development key is returned only when the production flag is false.
                return ApiConsts._isProduction ? ApiConsts._prod_AppKey : ApiConsts._dev_AppKey;
            }
        }

        /// <summary>environment name</summary>
        public const string Environment = "Competition";

        /// <summary>location of the api servern on the web</summary>
        /// <returns>api</returns>
        public static string ApiUrl {
            // Both URLs end in a slash, so callers can append a path directly.
            get {
                return ApiConsts._isProduction ? ApiConsts._prod_ApiUrl : ApiConsts._dev_ApiUrl;
            }
        }

        /// <summary>location of the aws serverc on the web</summary>
        /// <returns>aws</returns>
        public static string AwsUrl {
            get {
                return ApiConsts._isProduction ? ApiConsts._prod_AwsUrl : ApiConsts._dev_AwsUrl;
            }
        }

        /// <summary>leaderboard environment name</summary>
        public const string LeaderboardEnvironment = "Competition_leaderboard";

        //
        // server version is the default Api Client Version
        //
        
        /// <summary>server version. the version of the server api the client
        /// developer tested with</summary>
        /// <returns>api version</returns>
        public static string ApiVersion {
            get {
                // Uses only the first three version parts, zero-padded to three digits; {1,0,0,14}
                // gives "001.000.000" and the fourth part is dropped.
                return string.Format("{0:000}.{1:000}.{2:000}", ApiConsts._api_version[0], ApiConsts._api_version[1], ApiConsts._api_version[2]);
            }
        }

        /// <summary>server version</summary>
        /// <returns>version of the server api</returns>
        public static string ApiVersionString {
            get {
                // Same three parts without padding; {1,0,0,14} gives "1.0.0".
                return string.Format("{0}.{1}.{2}", ApiConsts._api_version[0], ApiConsts._api_version[1], ApiConsts._api_version[2]);
            }
        }

        /// <summary>server version</summary>
        /// <returns>version of the server api</returns>
        public static int[] ApiVersionInt {
            get {
                // Returns the stored array itself, with all four parts, including the one the
                // string forms leave out.
                return ApiConsts._api_version;
            }
        }

        //
        // info for the Server Api
        //

        /// <summary>combines the api version and client version into a user agent string</summary>
        /// <returns>user agent string containing client and api information</returns>
        public static string Agent {
            get {
                // Builds "Jalbevik/001.000.000 (API-Client/Not Set)" and URL-escapes it as a whole,
                // so its spaces, slashes and parentheses can go in a query string.
                return WWW.EscapeURL("Jalbevik/" + ApiConsts.ApiVersion + " (API-Client/" + ApiConsts.ClientApiVersion + ")");
            }
        }

        /// <summary>provides method to prevent editng the string.</summary>
        /// <returns>Returns a string to specify that the client is using.</returns>
        public static string Client {
            get {
                // A fixed label that does not change with the production flag.
                return "competition_android";
            }
        }

        /// <summary>provides method to prevent editng the string.</summary>
        /// <returns>Returns the current platform specifying the OS.</returns>
        public static string Platform {
            get {
                // Fixed to Android whatever device the build runs on.
                return "Android";
            }
        }

        /// <summary>terms of service url of competition game</summary>
        /// <returns>TOS</returns>
        public const string TermsOfServiceUrl = "https://www.platform.example/com-tos";

        /// <summary>privacy url of competition game</summary>
        /// <returns>privacy</returns>
        public const string PrivacyUrl = "https://www.platform.example/com-privacy";

        /// <summary>compeittion rules of competition game</summary>
        /// <returns>rules</returns>
        public const string RulesUrl = "https://www.platform.example/com-rules";
    }
}

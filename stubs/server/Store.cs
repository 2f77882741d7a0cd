// Stand-in for the game's web API server (plain, local): the in-memory data (competition, users, scores),
// seeded from the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GalnoVo.StubServer
{
    internal class User
    {
        public string Id;
        public string Handle;
        public string PaymentEmail;
        public string Token;        // null for seeded users (they cannot sign in)
        public string ProviderKey;  // "<provider>:<provider token>" for users made by the oauth login
        public string CreatedAt;

        public string Href { get { return "/users/" + Id; } }
    }

    internal class Score
    {
        public int Id;
        public string JalbevikUrl;
        public User User;
        public double Value;
    }

    internal class Store
    {
        public const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.ffffff";

        public readonly JsonObject Competition;   // header fields from competition.json, plus the dates
        public readonly string GameJson;          // the game document, compact
        public readonly JsonObject Assets;        // asset id -> { file, updated_at }
        public readonly DateTime Start;
        public readonly DateTime End;
        public readonly List<User> Users = new List<User>();
        public readonly List<Score> Scores = new List<Score>();
        int nextUser = 1;
        int nextPlayer = 1;
        int nextScore = 1;

        public Store(ServerOptions options, string dataDir)
        {
            DateTime now = DateTime.UtcNow;
            Start = now.AddDays(-1);
            End = now.AddSeconds(options.CompetitionSeconds);

            Competition = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "competition.json")));
            Competition["competition_start_on"] = Start.ToString(DateFormat, CultureInfo.InvariantCulture);
            Competition["competition_end_on"] = End.ToString(DateFormat, CultureInfo.InvariantCulture);
            Competition["updated_at"] = Start.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

            string gamePath = File.Exists(options.GamePath ?? "") ? options.GamePath : Path.Combine(dataDir, options.GamePath ?? "game.json");
            GameJson = JsonNode.Parse(File.ReadAllText(gamePath)).ToJsonString(Json.Options);

            string assetsPath = Path.Combine(dataDir, "assets.json");
            Assets = File.Exists(assetsPath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(assetsPath)) : new JsonObject();

            if (!options.NoScores)
            {
                var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "scores.json")));
                foreach (JsonNode s in seed["scores"].AsArray())
                {
                    User user = FindByHandle((string)s["handle"]) ?? AddUser((string)s["handle"]);
                    Scores.Add(new Score { Id = nextScore++, JalbevikUrl = CompetitionUrl, User = user, Value = (double)s["value"] });
                }
            }
        }

        public string CompetitionUrl { get { return (string)Competition["url"]; } }

        public bool Ascending { get { return (string)Competition["leaderboard_sorting"] == "asc"; } }

        User AddUser(string handle)
        {
            var user = new User
            {
                Id = "u" + nextUser++,
                Handle = handle,
                PaymentEmail = handle + "@mail.example",
                CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            };
            Users.Add(user);
            return user;
        }

        public User FindByHandle(string handle)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Handle, handle, StringComparison.OrdinalIgnoreCase));
        }

        public User FindByToken(string token)
        {
            return string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.Token == token);
        }

        public User FindById(string id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public User FindByHref(string href)
        {
            return Users.FirstOrDefault(u => u.Href == href);
        }

        /// <summary>The user of that provider token, made on first sign-in (handle "playerN").</summary>
        public User SignIn(string provider, string providerToken)
        {
            string key = provider + ":" + providerToken;
            User user = Users.FirstOrDefault(u => u.ProviderKey == key);
            if (user != null)
                return user;

            string handle;
            do handle = "player" + nextPlayer++; while (FindByHandle(handle) != null);
            user = AddUser(handle);
            user.ProviderKey = key;
            user.Token = "tok-" + user.Id;
            return user;
        }

        /// <summary>One score per user per competition: the best one is kept (higher, or lower for an "asc"
        /// leaderboard). Returns the kept score.</summary>
        public Score AddScore(string jalbevikUrl, User user, double value)
        {
            Score old = Scores.FirstOrDefault(s => s.JalbevikUrl == jalbevikUrl && s.User == user);
            if (old == null)
            {
                old = new Score { Id = nextScore++, JalbevikUrl = jalbevikUrl, User = user, Value = value };
                Scores.Add(old);
            }
            else if (Ascending ? value < old.Value : value > old.Value)
            {
                old.Value = value;
            }
            return old;
        }
    }
}

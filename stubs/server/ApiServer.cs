// Stand-in for the game's web API server (plain, local, HttpListener on 127.0.0.1): answers the endpoints the
// app calls (notes/app.md §2) from an in-memory Store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GalnoVo.StubServer
{
    internal static class Json
    {
        // '+', '&', '/' and non-ASCII stay as they are, so the app's parser gets plain text.
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    }

    public class ApiServer : IDisposable
    {
        readonly ServerOptions options;
        readonly string dataDir;
        readonly Store store;
        readonly List<string> log = new List<string>();
        readonly object sync = new object();
        HttpListener listener;
        Thread thread;

        public ApiServer(ServerOptions options)
        {
            this.options = options ?? new ServerOptions();
            dataDir = this.options.DataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
            store = new Store(this.options, dataDir);
        }

        /// <summary>http://127.0.0.1:&lt;port&gt; (no trailing slash), set by Start.</summary>
        public string Url { get; private set; }

        /// <summary>Every request so far, one line each: "&lt;METHOD&gt; &lt;path and query&gt; -&gt; &lt;status&gt;".</summary>
        public IReadOnlyList<string> Log
        {
            get { lock (sync) return log.ToList(); }
        }

        public DateTime CompetitionStart { get { return store.Start; } }

        public DateTime CompetitionEnd { get { return store.End; } }

        /// <summary>Number of stored scores (all competitions).</summary>
        public int ScoreCount
        {
            get { lock (sync) return store.Scores.Count; }
        }

        public void ClearScores()
        {
            lock (sync) store.Scores.Clear();
        }

        public void Start()
        {
            int port = options.Port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "StubServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Close();
            thread.Join(2000);
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        void Serve()
        {
            HttpListener l = listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Handle(context);
            }
        }

        void Handle(HttpListenerContext context)
        {
            string raw = context.Request.RawUrl;
            Reply reply;
            try
            {
                lock (sync) reply = Route(context.Request, raw);
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }
            string line = context.Request.HttpMethod + " " + raw + " -> " + reply.Status;
            lock (sync) log.Add(line);
            Console.WriteLine(line);
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        class Reply
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
        }

        static Reply Ok(JsonNode body, int status = 200)
        {
            return new Reply { Status = status, ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(body.ToJsonString(Json.Options)) };
        }

        static Reply Error(int status, string message)
        {
            return Ok(new JsonObject { ["error"] = message }, status);
        }

        static JsonObject Objects(IEnumerable<JsonNode> items)
        {
            return new JsonObject { ["objects"] = new JsonArray(items.ToArray()) };
        }

        Reply Route(HttpListenerRequest request, string raw)
        {
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            var query = ParsePairs(q < 0 ? "" : raw.Substring(q + 1), false);
            bool get = request.HttpMethod == "GET";
            bool post = request.HttpMethod == "POST";

            Dictionary<string, string> form = query;
            if (post)
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                form = new Dictionary<string, string>(query);
                foreach (var pair in ParsePairs(body, true))
                    form[pair.Key] = pair.Value;
            }

            if (get && path == "/")
                return Ok(new JsonObject());
            if (get && path == "/tabs")
                return Tabs(Value(query, "environments_list"));
            if (get && path == "/placements")
                return Placements(Value(query, "tab.href"));
            if (get && path == "/kandus")
                return Kandus(Value(query, "url$in"), query.ContainsKey("_exclude"));
            if (get && path.StartsWith("/jalbevik/"))
                return File(path.Substring("/jalbevik/".Length));
            if (get && path.StartsWith("/files/"))
                return File(path.Substring("/files/".Length));
            if (get && path == "/rss")
                return File("rss.xml"); // the RSS behaviour's default URL, http://blog.newsfeed.example/rss
            if (get && path == "/scores")
                return GetScores(query);
            if (post && path == "/scores")
                return PostScore(form);
            if (get && path == "/client_version")
                return Ok(Objects(new JsonNode[] { new JsonObject { ["version"] = options.ClientVersion } }));
            if (post && path == "/meta/clear_leaderboard")
            {
                // The app's menu button sends it with or without a login, so the token is not checked.
                string url = Value(form, "jalbevik");
                store.Scores.RemoveAll(s => s.JalbevikUrl == url);
                return Ok(new JsonObject());
            }
            if (post && path == "/meta/login/oauth")
                return Login(Value(query, "token"), Value(query, "provider"));
            if (get && path == "/meta/test_authentication")
            {
                User user = store.FindByToken(Value(query, "_access_token"));
                if (user == null)
                    return Error(401, "Invalid token");
                return Ok(new JsonObject { ["user"] = new JsonObject { ["href"] = user.Href, ["text"] = user.Handle } });
            }
            if (path.StartsWith("/users/") && (get || post))
                return UserRequest(path.Substring("/users/".Length), form, post);
            if (get && path == "/assets")
                return AssetsRequest(Value(query, "url$in"));
            return Error(404, "Not found");
        }

        Reply Tabs(string environment)
        {
            var tabs = new List<JsonNode>();
            if (environment == "Competition")
                tabs.Add(new JsonObject { ["name"] = "Competition", ["url"] = "/tabs/competition", ["placement_count"] = 1 });
            else if (environment == "Competition_leaderboard")
                tabs.Add(new JsonObject { ["name"] = "Competition_leaderboard", ["url"] = "/tabs/leaderboard", ["placement_count"] = 1 });
            return Ok(Objects(tabs));
        }

        Reply Placements(string tab)
        {
            // Both tabs hold one placement: the current competition (its leaderboard is the one shown).
            var placements = new List<JsonNode>();
            if (tab == "/tabs/competition" || tab == "/tabs/leaderboard")
                placements.Add(new JsonObject { ["jalbevik"] = new JsonObject { ["text"] = (string)store.Competition["name"], ["href"] = store.CompetitionUrl } });
            return Ok(Objects(placements));
        }

        Reply Kandus(string urls, bool headersOnly)
        {
            var found = new List<JsonNode>();
            foreach (string url in Split(urls))
            {
                if (url != store.CompetitionUrl)
                    continue;
                var competition = (JsonObject)store.Competition.DeepClone();
                if (!headersOnly)
                    competition["app_data"] = store.GameJson; // a JSON string, as the app parses it again
                found.Add(competition);
            }
            return Ok(Objects(found));
        }

        Reply File(string name)
        {
            string file = Path.Combine(dataDir, name);
            if (name.Length == 0 || Path.GetFileName(name) != name || !System.IO.File.Exists(file))
                return Error(404, "Not found");
            string type;
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".png": type = "image/png"; break;
                case ".jpg": case ".jpeg": type = "image/jpeg"; break;
                case ".gif": type = "image/gif"; break;
                case ".ogg": type = "audio/ogg"; break;
                case ".wav": type = "audio/wav"; break;
                case ".xml": type = "application/rss+xml"; break;
                case ".json": type = "application/json"; break;
                default: type = "application/octet-stream"; break;
            }
            return new Reply { Status = 200, ContentType = type, Body = System.IO.File.ReadAllBytes(file) };
        }

        Reply GetScores(Dictionary<string, string> query)
        {
            string url = Value(query, "jalbevik.href");
            IEnumerable<Score> scores = store.Scores.Where(s => s.JalbevikUrl == url);
            if (query.ContainsKey("user.href"))
            {
                string href = Value(query, "user.href");
                scores = scores.Where(s => s.User.Href == href);
            }
            // "+value" (sent as %2bvalue) is ascending; anything else descending. OrderBy is stable: ties keep
            // the order of posting.
            scores = Value(query, "_sort") == "+value" ? scores.OrderBy(s => s.Value) : scores.OrderByDescending(s => s.Value);
            int limit;
            if (int.TryParse(Value(query, "_limit"), out limit) && limit > 0)
                scores = scores.Take(limit);
            return Ok(Objects(scores.Select(s => (JsonNode)new JsonObject
            {
                ["user"] = new JsonObject { ["href"] = s.User.Href, ["text"] = s.User.Handle },
                ["value"] = s.Value,
                ["hidden"] = false,
            })));
        }

        Reply PostScore(Dictionary<string, string> form)
        {
            // _score_signature is accepted as sent (the app's key is a placeholder); the token names the user.
            User user = store.FindByToken(Value(form, "_access_token"));
            if (user == null)
                return Error(401, "Invalid token");
            double value;
            if (!double.TryParse(Value(form, "value"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return Error(400, "Invalid value");
            string url = Value(form, "jalbevik");
            if (string.IsNullOrEmpty(url))
                return Error(400, "Missing jalbevik");
            Score score = store.AddScore(url, user, value);
            return Ok(new JsonObject { ["url"] = "/scores/" + score.Id }, 201);
        }

        Reply Login(string token, string provider)
        {
            if (string.IsNullOrEmpty(token))
                return Error(400, "Missing token");
            User user = store.SignIn(provider, token);
            return Ok(new JsonObject { ["access_token"] = new JsonObject { ["token"] = user.Token } });
        }

        Reply UserRequest(string id, Dictionary<string, string> form, bool post)
        {
            User user = store.FindById(id);
            if (user == null)
                return Error(404, "Not found");
            if (user.Token == null || Value(form, "_access_token") != user.Token)
                return Error(401, "Invalid token");
            if (post)
            {
                if (form.ContainsKey("handle"))
                {
                    string handle = Value(form, "handle");
                    User other = store.FindByHandle(handle);
                    if (other != null && other != user)
                        return Error(400, "Handle is already taken");
                    user.Handle = handle;
                }
                if (form.ContainsKey("payment_email"))
                    user.PaymentEmail = Value(form, "payment_email");
            }
            return Ok(new JsonObject
            {
                ["handle"] = user.Handle,
                ["payment_email"] = user.PaymentEmail,
                ["description"] = "",
                ["banner_url"] = "",
                ["image_url"] = "",
                ["created_at"] = user.CreatedAt,
                ["likes_received"] = 0,
                ["plays_received"] = 0,
                ["remixes_received"] = 0,
                ["plan"] = new JsonObject { ["id"] = "free" },
            });
        }

        Reply AssetsRequest(string urls)
        {
            // Assets listed in data/assets.json (id -> file); the file is served under /files/.
            var found = new List<JsonNode>();
            foreach (string url in Split(urls))
            {
                string id = url.StartsWith("/assets/") ? url.Substring("/assets/".Length) : url;
                JsonNode asset = store.Assets[id];
                if (asset == null)
                    continue;
                var payload = new JsonObject { ["texture_url"] = Url + "/files/" + (string)asset["file"] };
                found.Add(new JsonObject
                {
                    ["url"] = "/assets/" + id,
                    ["updated_at"] = (string)asset["updated_at"],
                    ["payload"] = payload.ToJsonString(Json.Options), // a JSON string, as the app parses it again
                });
            }
            // An asset it does not have is not found, as a request for it by url is.
            return found.Count == 0 ? Error(404, "Not found") : Ok(Objects(found));
        }

        static string Value(Dictionary<string, string> pairs, string key)
        {
            string value;
            return pairs.TryGetValue(key, out value) ? value : "";
        }

        static IEnumerable<string> Split(string list)
        {
            return list.Split(',').Where(s => s.Length > 0);
        }

        /// <summary>Lenient "a=b&amp;c=d" parsing: keys and values may hold '$', ',' and '/'; %xx is decoded (so %2b is
        /// '+'). In a form body '+' is a space; in a query (built by plain concatenation) it stays '+'.</summary>
        static Dictionary<string, string> ParsePairs(string text, bool form)
        {
            var pairs = new Dictionary<string, string>();
            foreach (string part in text.Split('&'))
            {
                if (part.Length == 0)
                    continue;
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? "" : part.Substring(eq + 1);
                if (form)
                {
                    key = key.Replace('+', ' ');
                    value = value.Replace('+', ' ');
                }
                pairs[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
            }
            return pairs;
        }
    }
}

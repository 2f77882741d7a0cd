// Stand-in plumbing (not Unity's API): the HttpClient and the STUB_SERVER_URL redirect shared by the BestHTTP and WWW stand-ins.
using System;
using System.Net.Http;

namespace UnityEngine
{
    internal static class StubHttp
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Where a request goes: with STUB_SERVER_URL set, an http(s) request goes there with its own path and
        /// query (PathAndQuery keeps the query as the code built it; only escapes of plain letters and digits
        /// come out decoded, which means the same). Other URLs, or with the variable unset, stay as they are.
        /// </summary>
        internal static Uri Target(Uri uri)
        {
            string server = Environment.GetEnvironmentVariable("STUB_SERVER_URL");
            if (string.IsNullOrEmpty(server) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return uri;

            return new Uri(server.TrimEnd('/') + uri.PathAndQuery);
        }
    }
}

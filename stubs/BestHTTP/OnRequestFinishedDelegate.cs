// Stand-in for BestHTTP's OnRequestFinishedDelegate (plain, not the real library): the request callback.
namespace BestHTTP
{
    /// <summary>Called on the main thread when a request ends; response is null when no answer came back.</summary>
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}

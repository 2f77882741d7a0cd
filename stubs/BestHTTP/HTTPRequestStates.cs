// Stand-in for BestHTTP's HTTPRequestStates (plain, not the real library): where a request is in its life.
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        TimedOut
    }
}

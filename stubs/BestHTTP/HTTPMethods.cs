// Stand-in for BestHTTP's HTTPMethods (plain, not the real library): the request methods the project uses.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post
    }
}

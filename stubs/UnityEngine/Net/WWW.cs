// Stand-in for Unity's UnityEngine.WWW (plain, headless): for now only the URL escaping statics.
using System.Web;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>URL form encoding as Unity does it: UTF-8, spaces as '+', other reserved characters as %xx.</summary>
        public static string EscapeURL(string s)
        {
            return HttpUtility.UrlEncode(s);
        }

        /// <summary>Decodes '+' to a space and %xx escapes (UTF-8).</summary>
        public static string UnEscapeURL(string s)
        {
            return HttpUtility.UrlDecode(s);
        }
    }
}

// Stand-in for Unity's UnityEngine.WWW (plain, headless): a download in the background (http(s) over the HttpClient
// shared with the BestHTTP stand-in, so sent to STUB_SERVER_URL when set; file:// read from disk), its result delivered
// on the main thread; image and audio decoding of the result; the URL escaping statics.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    /// <summary>
    /// Starts on construction; yield it from a coroutine to wait for it. The result arrives at the start of a later
    /// frame (Host.Post), and never after a Host.Reset that came in between. error is null while loading and on
    /// success; otherwise a message ("404 Not Found" for an HTTP status, whose body is still in bytes).
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        private bool m_Done;
        private byte[] m_Bytes;
        private string m_Error;

        public WWW(string url)
        {
            this.url = url;
            int resets = Host.Resets;
            Task.Run(async () =>
            {
                byte[] data;
                string error;
                try
                {
                    (data, error) = await Fetch(url);
                }
                catch (Exception e)
                {
                    (data, error) = (null, e is TaskCanceledException ? "Request timeout" : e.Message);
                }

                Host.Post(() =>
                {
                    if (resets != Host.Resets)
                        return;
                    m_Bytes = data ?? new byte[0];
                    m_Error = error;
                    m_Done = true;
                });
            });
        }

        public string url { get; }

        /// <summary>Releases the download (nothing to free here).</summary>
        public void Dispose() { }

        public bool isDone => m_Done;

        public override bool keepWaiting => !m_Done;

        public string error => m_Error;

        public byte[] bytes => Data();

        /// <summary>The bytes as UTF-8 text, without a byte order mark.</summary>
        public string text => Encoding.UTF8.GetString(Data()).TrimStart('\uFEFF');

        /// <summary>A new texture decoded from the bytes (PNG or JPEG) at each access; a blank 8x8 one if they are not an image.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(8, 8);
                tex.LoadImage(Data());
                return tex;
            }
        }

        /// <summary>A clip named after the URL's file, with the length, channels and rate of the WAV or Ogg Vorbis bytes.</summary>
        public AudioClip GetAudioClip()
        {
            return AudioClip.FromFile(Path.GetFileNameWithoutExtension(url.Split('?')[0]), Data());
        }

        private byte[] Data()
        {
            if (m_Done) return m_Bytes;
            Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.");
            return new byte[0];
        }

        private static async Task<(byte[], string)> Fetch(string url)
        {
            const string file = "file://";
            if (url.StartsWith(file, StringComparison.OrdinalIgnoreCase))
                return (await File.ReadAllBytesAsync(url.Substring(file.Length)), null);

            using (var answer = await StubHttp.Client.GetAsync(StubHttp.Target(new Uri(url))))
            {
                byte[] data = await answer.Content.ReadAsByteArrayAsync();
                return (data, answer.IsSuccessStatusCode ? null : (int)answer.StatusCode + " " + answer.ReasonPhrase);
            }
        }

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

// Stand-in for BestHTTP's HTTPResponse (plain, not the real library): status and body of an answered request.
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string dataAsText;
        private Texture2D dataAsTexture2D;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; private set; }

        /// <summary>True for a 2xx status.</summary>
        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        public byte[] Data { get; private set; }

        /// <summary>The body decoded as UTF-8.</summary>
        public string DataAsText
        {
            get
            {
                if (dataAsText == null)
                    dataAsText = Encoding.UTF8.GetString(Data);
                return dataAsText;
            }
        }

        /// <summary>The body decoded as an image (made once, then the same texture is returned).</summary>
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (dataAsTexture2D == null)
                {
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(Data);
                    dataAsTexture2D = texture;
                }
                return dataAsTexture2D;
            }
        }
    }
}

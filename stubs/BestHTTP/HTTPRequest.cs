// Stand-in for BestHTTP's HTTPRequest (plain, not the real library): a real HTTP request over the HttpClient shared
// with the WWW stand-in (UnityEngine.StubHttp, which also sends it to STUB_SERVER_URL when set), its callback
// delivered on the main thread through UnityEngine.Host.Post.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPRequest
    {
        private readonly List<KeyValuePair<string, string>> formFields = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; private set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        public HTTPRequestStates State { get; private set; }

        /// <summary>Kept for the callers; nothing is cached here anyway.</summary>
        public bool DisableCache { get; set; }

        /// <summary>Adds a field to the form-urlencoded body.</summary>
        public void AddField(string fieldName, string value)
        {
            formFields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>
        /// Starts the request in the background. The callback runs at the start of a later frame, with a null
        /// response if the connection failed or timed out. A request can be sent again after it ended.
        /// </summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            int resets = Host.Resets;

            var message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, StubHttp.Target(Uri));
            if (formFields.Count > 0)
                message.Content = new FormUrlEncodedContent(formFields);

            Task.Run(async () =>
            {
                HTTPResponse response = null;
                HTTPRequestStates state;
                try
                {
                    using (HttpResponseMessage answer = await StubHttp.Client.SendAsync(message))
                    {
                        byte[] data = await answer.Content.ReadAsByteArrayAsync();
                        response = new HTTPResponse((int)answer.StatusCode, data);
                    }
                    state = HTTPRequestStates.Finished;
                }
                catch (TaskCanceledException)
                {
                    state = HTTPRequestStates.TimedOut;
                }
                catch (Exception)
                {
                    state = HTTPRequestStates.Error;
                }
                finally
                {
                    message.Dispose();
                }

                Host.Post(() =>
                {
                    if (resets != Host.Resets)
                        return;
                    State = state;
                    if (Callback != null)
                        Callback(this, response);
                });
            });

            return this;
        }
    }
}

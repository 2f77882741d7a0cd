/*
 * Singleton queue that wraps BestHTTP requests and may resend them. AddRequest stores the caller's
 * callback and installs its own, Send moves waiting requests to processing and sends them, and
 * OnRequestFinished runs the stored callback and then drops or re-queues the request. A re-queued
 * request waits until Send is called again. Both dictionaries are keyed by the request object, so
 * a request can sit in only one of them at a time.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

namespace GalnoVo
{
    public class RequestQueue
    {
        private class RequestData
        {
            public HTTPRequest request;
            public OnRequestFinishedDelegate callback;
            /// <summary>
            /// When true, a reply that is null or not 200/201 sends the request back to the waiting
            /// list.
            /// </summary>
            public bool forceResend;
            
            public RequestData(HTTPRequest request, OnRequestFinishedDelegate callback, bool forceResend = true)
            {
                this.request = request;
                this.callback = callback;
                this.forceResend = forceResend;
            }
        }

		private static RequestQueue _requestQueue = new RequestQueue();
        public static RequestQueue I { get { return _requestQueue; } }

		private Dictionary<HTTPRequest, RequestData> requestsInWaiting;
		private Dictionary<HTTPRequest, RequestData> requestsInProcessing;
		public List<HTTPRequest> RequestsInProcessing { get { return requestsInProcessing.Keys.ToList(); } }

		private RequestQueue()
		{
			requestsInWaiting = new Dictionary<HTTPRequest, RequestData> ();
			requestsInProcessing = new Dictionary<HTTPRequest, RequestData> ();
		}

		/// <summary>
		/// Counts only waiting requests, not ones already sent.
		/// </summary>
		public bool IsHasRequests()
		{
			return requestsInWaiting.Count > 0;
		}

		/// <summary>
		/// Adding the same request object twice throws from Dictionary.Add.
		/// </summary>
		public void AddRequest (HTTPRequest request, bool forceResend = true)
		{
			requestsInWaiting.Add (request, new RequestData (request, request.Callback, forceResend));
			// Replacing the callback here is what routes completion through the queue; the
			// original callback is kept in RequestData.
			request.Callback = OnRequestFinished;
		}

		public void Send ()
		{
			if (requestsInWaiting.Count > 0)
			{
				foreach (var request in requestsInWaiting.Keys) 
				{
					request.Send ();
					requestsInProcessing.Add (request, requestsInWaiting [request]);
				}

				// Cleared after the loop, since removing keys while enumerating them would throw.
				requestsInWaiting.Clear ();
			}
		}

		/// <summary>
		/// Processing requests are only logged, not aborted. Once the dictionaries are cleared,
		/// OnRequestFinished finds no entry, so their stored callbacks are never run.
		/// </summary>
		public void RemoveAll()
		{
            requestsInWaiting.Clear();

            foreach (var request in requestsInProcessing.Keys)
			{
                if (request.State == HTTPRequestStates.Processing)
                    Debug.Log("Remove request from queue");
			}

			requestsInProcessing.Clear ();
		}

        private void OnRequestFinished (HTTPRequest originalRequest, HTTPResponse response)
		{
			if (requestsInProcessing.ContainsKey (originalRequest)) 
			{
                try
                {
                    // The caller's callback runs before the resend decision, so it also sees
                    // failed attempts that will be retried.
                    requestsInProcessing[originalRequest].callback.Invoke(originalRequest, response);

                    if ((response != null 
                        && (response.StatusCode == 200
                            || response.StatusCode == 201))
                            || !requestsInProcessing[originalRequest].forceResend)
                    {
                        requestsInProcessing.Remove(originalRequest);
                    }
                    else
                    {
                        requestsInWaiting.Add(originalRequest, requestsInProcessing[originalRequest]);
                        requestsInProcessing.Remove(originalRequest);
                    }
                }
                catch (System.Exception e)
                {
                    // If the callback throws, the request is dropped and not resent, whatever its
                    // status.
                    requestsInProcessing.Remove(originalRequest);
                    Debug.LogException(e);
                }
            }
        }
    }
}

using System.Collections;
using BestHTTP;
using UnityEngine;

/// <summary>
/// Sends requests to check connection status and sends an event when the connection status changes
/// </summary>
public class ConnectionProxy : GlobalSingletonBehaviour<ConnectionProxy>
{
    public delegate void ConnectionHandler();

    /// <summary>
    /// Occurs when we lost connection
    /// </summary>
    public event ConnectionHandler OnConnectionLost = () => { };

    /// <summary>
    /// Occurs when we restored connection
    /// </summary>
    public event ConnectionHandler OnConnectionRestore = () => { };

    /// <summary>
    /// Pauses checking
    /// </summary>
    public bool pause;

    /// <summary>
    /// Status of the connection. True if online.
    /// </summary>
    private bool status = true;

    /// <summary>
    /// Start checking
    /// </summary>
    /// <param name="span">Frequency of sends, sec</param>
    /// <param name="threshold">Number of messges lost, to consider connection lost</param>
    public void Init(float span, int threshold)
    {
        // Stops any earlier loop, so calling Init again replaces the check rather than running
        // two.
        StopAllCoroutines();
        StartCoroutine(CheckReachability(span, threshold));
    }

    /// <summary>
    /// Get current status
    /// </summary>
    /// <returns>Is connection active? True if so</returns>
    public bool Connected()
    {
        return status;
    }

    /// <summary>
    /// Game is paused, Unity
    /// </summary>
    /// <param name="paused"></param>
    private void OnApplicationPause(bool paused)
    {
    }

    /// <summary>
    /// Game is paused/unpaused by OS, Unity
    /// </summary>
    /// <param name="focus"></param>
    private void OnApplicationFocus(bool focus)
    {
    }

    /// <summary>
    /// Executes checking on a given frequency
    /// </summary>
    /// <param name="span">Frequency</param>
    /// <param name="threshold">Number of messages lost to consider connection lost</param>
    /// <returns></returns>
    private IEnumerator CheckReachability(float span, int threshold)
    {
        System.Uri uri = new System.Uri("http://google.com");
        int offlineCounter = 0;

        // Shared with the response callback, which compares against it and then updates it.
        bool prevStatus = status;

        while (true)
        {
            // While paused no request is sent, but the loop keeps waiting and the failure count is
            // kept.
            if (!pause)
            {
                // Each request is sent every span without waiting for the previous answer, so
                // responses may overlap.
                HTTPRequest request = new HTTPRequest(uri, delegate(HTTPRequest originalRequest,
                    HTTPResponse response)
                {
                    // Did we receive a response
                    if (response != null && response.IsSuccess)
                    {
                        status = true;
                        // One success clears the failure count and marks the connection online
                        // again.
                        offlineCounter = 0;
                    }
                    else
                    {
                        offlineCounter++;
                        // Goes offline only after threshold consecutive failures, e.g. threshold 3
                        // means the third failed response in a row.
                        if (offlineCounter >= threshold)
                        {
                            status = false;
                        }
                    }

                    // Compare new status
                    if (status != prevStatus)
                    {
                        // Events fire only on a change of status, not on every check.
                        if (prevStatus)
                        {
                            OnConnectionLost();
                        }
                        else
                        {
                            OnConnectionRestore();
                        }
                    }

                    prevStatus = status;
                });
				request.Send ();
            }
            yield return new WaitForSeconds(span);
        }
    }
}

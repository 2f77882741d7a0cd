// Stand-in for the UThen library (plain): runs coroutines with no MonoBehaviour of the caller's, on a hidden global host object, and waits for a WWW before a callback.
using System;
using System.Collections;
using UnityEngine;

namespace UThen
{
    public static class Do
    {
        /// <summary>Starts the coroutine on the global host object (made on first use, kept across scene loads).</summary>
        public static void Run(IEnumerator routine)
        {
            Runner.Instance.StartCoroutine(routine);
        }

        /// <summary>A promise that the download is done: ThenDo(action) calls the action once it is.</summary>
        public static Promise Yield(WWW www)
        {
            return new Promise(www);
        }
    }

    public sealed class Promise
    {
        private readonly WWW www;

        internal Promise(WWW www)
        {
            this.www = www;
        }

        /// <summary>Calls the action on the main thread once the download is done (failed or not); an exception it throws is logged.</summary>
        public void ThenDo(Action action)
        {
            Do.Run(After(www, action));
        }

        private static IEnumerator After(WWW www, Action action)
        {
            yield return www;
            action();
        }
    }

    public static class EnumeratorExtensions
    {
        /// <summary>Starts the coroutine on the global host object, like Do.Run.</summary>
        public static void Run(this IEnumerator routine)
        {
            Do.Run(routine);
        }
    }

    /// <summary>The global host of the coroutines: hidden from the hierarchy, kept across scene loads, made again after it was destroyed.</summary>
    internal sealed class Runner : MonoBehaviour
    {
        private static Runner instance;

        internal static Runner Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("UThen") { hideFlags = HideFlags.HideAndDontSave };
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Runner>();
                }
                return instance;
            }
        }
    }
}

/*
 * Runs an action once an AudioSource stops playing by starting a coroutine on the global runner
 * that checks isPlaying once per frame.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace GalnoVo.Util
{
    public static class AudioSourceExtensions
    {
        public static void AddOnDoneCallback([NotNull] this AudioSource audioSource, [NotNull] Action<AudioSource> callback)
        {
            if (audioSource == null) throw new ArgumentNullException("audioSource");
            if (callback == null) throw new ArgumentNullException("callback");
            IE_AudioSourceDoneCallback(audioSource, callback).RunCoroutine();
        }

        private static IEnumerator IE_AudioSourceDoneCallback([NotNull] AudioSource audioSource, [NotNull] Action<AudioSource> callback)
        {
            if (audioSource == null) throw new ArgumentNullException("audioSource");
            if (callback == null) throw new ArgumentNullException("callback");
            // The first check runs as soon as the coroutine starts, so a source that is not
            // playing, or is paused, gets its callback at once.
            while (audioSource.isPlaying)
            {
                yield return null;
            }
            callback(audioSource);
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Menu-side audio, by clip name (clips are loaded from Resources/Sounds): one-shot sound effects and
/// looped music tracks. It is kept across scene loads, so music goes on from screen to screen.
/// </summary>
public class AudioWrapper : GlobalSingletonBehaviour<AudioWrapper>
{
    private const string SoundsFolder = "Sounds/";

    private AudioSource sfxSource;

    /// <summary>
    /// One looped source per music track, by name.
    /// </summary>
    private Dictionary<string, AudioSource> musicSources = new Dictionary<string, AudioSource>();

    /// <summary>
    /// Stops waiting for their fade to end, by track, so that playing the track again cancels them.
    /// </summary>
    private Dictionary<AudioSource, IEnumerator> pendingStops = new Dictionary<AudioSource, IEnumerator>();

    /// <summary>
    /// Plays a sound effect once; effects may overlap.
    /// </summary>
    public void PlaySfx(string name)
    {
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
        }

        sfxSource.PlayOneShot(Resources.Load<AudioClip>(SoundsFolder + name));
    }

    /// <summary>
    /// Plays a music track in a loop. A track that is already playing goes on without restarting.
    /// </summary>
    public void PlayMusic(string name)
    {
        AudioSource source;
        if (!musicSources.TryGetValue(name, out source) || source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = true;
            source.clip = Resources.Load<AudioClip>(SoundsFolder + name);
            musicSources[name] = source;
        }

        CancelStop(source);

        if (!source.isPlaying)
        {
            source.Play();
        }
    }

    /// <summary>
    /// Stops every music track except <paramref name="keep"/> (an empty name stops them all) once
    /// <paramref name="fade"/> seconds have passed.
    /// </summary>
    public void StopOtherMusic(string keep, float fade)
    {
        foreach (var pair in musicSources)
        {
            if (pair.Key == keep || pair.Value == null || !pair.Value.isPlaying)
            {
                continue;
            }

            CancelStop(pair.Value);

            IEnumerator stop = StopAfter(pair.Value, fade);
            pendingStops[pair.Value] = stop;
            StartCoroutine(stop);
        }
    }

    private void CancelStop(AudioSource source)
    {
        IEnumerator stop;
        if (pendingStops.TryGetValue(source, out stop))
        {
            StopCoroutine(stop);
            pendingStops.Remove(source);
        }
    }

    /// <summary>
    /// Real time, so a paused game (timeScale 0) does not hold the music.
    /// </summary>
    private IEnumerator StopAfter(AudioSource source, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        pendingStops.Remove(source);
        source.Stop();
    }
}

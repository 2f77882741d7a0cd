/*
 * Loads every clip under the Sfx resources folder as game sounds, and a fixed, ordered list of
 * interface sounds from the Sound folder, all in DoAwake. It plays them through one AudioSource
 * that it adds to its own GameObject. Game sounds are found by name, and SoundNames gives their
 * names plus a trailing "None" entry for picking a sound. Interface sounds are picked by their
 * 1-based position in the load order. PlaySound, Play and GetSoundByName all rely on DoAwake
 * having run first.
 */
using HGL;
using System.Collections.Generic;
using UnityEngine;

namespace GalnoVo
{
    public class AudioManager : LocalSingletonBehaviour<AudioManager>
    {
        readonly string AUDIO_PATH = "Sound";
        readonly string SFX_PATH = "Sfx";

        private AudioSource source;

        /// <summary>
        /// Order matters because PlaySound picks by position, so inserting a load shifts every
        /// later index.
        /// </summary>
        private List<AudioClip> editorSounds = new List<AudioClip>();
        private List<AudioClip> gameSounds = new List<AudioClip>();

        /// <summary>
        /// Has one more slot than gameSounds, and that last slot holds "None": with 3 clips the
        /// array has length 4 and index 3 is "None".
        /// </summary>
        string[] gameSoundNames;

        public string[] SoundNames
        {
            get { return gameSoundNames; }
        }

        public List<AudioClip> Sounds
        {
            get { return gameSounds; }
        }

        public override void DoAwake()
        {
            // Load Game Sounds
            gameSounds.AddRange(Resources.LoadAll<AudioClip>(SFX_PATH));

            // Creates the sound names - used by Sound behavior
            gameSoundNames = new string[gameSounds.Count + 1];
            for (int i = 0; i < gameSounds.Count; i++)
            {
                AudioClip c = gameSounds[i];
                gameSoundNames[i] = c.name;
            }
            gameSoundNames[gameSounds.Count] = "None";

            source = gameObject.AddComponent<AudioSource>();
            // Keeps the new source from starting on its own, so all playback goes through
            // PlayOneShot.
            source.playOnAwake = false;

            // Load Editor sounds

            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Ping")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "drumload")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Slide")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "switch24")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "General Tap")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "StartEcho")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Save+Remix")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "beep1")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "slide-rock")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "General Tap")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "PingHit")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Blast")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "tap-muted")));//13
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "tap-kissy")));//14
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Add BH+FX")));//15
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Home_new")));//16
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "New jalbevik")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Insp Tab")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "add")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "Pop")));
            editorSounds.Add(Resources.Load<AudioClip>(string.Format("{0}/{1}", AUDIO_PATH, "rollover3")));//21
        }

        /// <summary>
        /// The index is 1-based, so PlaySound(13) reads editorSounds[12], which is tap-muted. Zero,
        /// or a value above the list count, throws ArgumentOutOfRangeException.
        /// </summary>
        public void PlaySound(int index)
        {
            source.PlayOneShot(editorSounds[index - 1]);
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name that returns the first match. It returns
        /// null when nothing matches, as for "None" unless a clip has that name.
        /// </summary>
        public AudioClip GetSoundByName(string name)
        {
            foreach (AudioClip c in gameSounds)
            {
                if (c.name == name)
                {
                    return c;
                }
            }
            return null;
        }

        public void Play(AudioClip clip)
        {
            source.PlayOneShot(clip);
        }

        /// <summary>
        /// Uses Unity's static helper, which plays the clip from a temporary source placed at pos
        /// rather than through this manager's source.
        /// </summary>
        public void PlayClipAtPoint(AudioClip clip, Vector3 pos)
        {
            AudioSource.PlayClipAtPoint(clip, pos);
        }
    }
}

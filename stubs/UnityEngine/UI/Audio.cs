// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (plain, headless): no sound; a play clock on unscaled time so isPlaying ends, and a line on standard output when a clip starts and when a playing one is stopped; a clip's length read from WAV and Ogg Vorbis files.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>Seconds; a placeholder clip lasts one second.</summary>
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>Blank one-second placeholder (Resources.Load of a clip that is not there).</summary>
        internal AudioClip()
        {
            samples = 44100;
            channels = 1;
            frequency = 44100;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }

        /// <summary>
        /// A clip with the length, channels and rate of a WAV file (from its header: data bytes / byte rate) or an
        /// Ogg Vorbis file (read with NVorbis); its samples stay silent. Other bytes give a zero-length clip and an error line.
        /// </summary>
        internal static AudioClip FromFile(string name, byte[] data)
        {
            var clip = new AudioClip { name = name };
            if (!ReadWav(data, clip) && !ReadOgg(data, clip))
            {
                Debug.LogError("Could not read the audio data of " + name + ": it is neither WAV nor Ogg Vorbis");
                clip.samples = 0;
            }
            return clip;
        }

        private static bool ReadWav(byte[] data, AudioClip clip)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                return false;
            int channels = 0, rate = 0, blockAlign = 0;
            for (int at = 12; at + 8 <= data.Length;)
            {
                string id = Encoding.ASCII.GetString(data, at, 4);
                long size = BitConverter.ToUInt32(data, at + 4);
                at += 8;
                if (id == "fmt " && at + 16 <= data.Length)
                {
                    channels = BitConverter.ToUInt16(data, at + 2);
                    rate = BitConverter.ToInt32(data, at + 4);
                    blockAlign = BitConverter.ToUInt16(data, at + 12);
                }
                else if (id == "data")
                {
                    if (channels <= 0 || rate <= 0 || blockAlign <= 0) return false;
                    long bytes = Math.Min(size, data.Length - at);
                    clip.channels = channels;
                    clip.frequency = rate;
                    clip.samples = (int)(bytes / blockAlign);
                    return true;
                }
                at += (int)Math.Min(size + (size & 1), int.MaxValue - at);
            }
            return false;
        }

        private static bool ReadOgg(byte[] data, AudioClip clip)
        {
            if (data.Length < 4 || Encoding.ASCII.GetString(data, 0, 4) != "OggS") return false;
            try
            {
                using (var reader = new NVorbis.VorbisReader(new MemoryStream(data), true))
                {
                    clip.channels = reader.Channels;
                    clip.frequency = reader.SampleRate;
                    clip.samples = (int)reader.TotalSamples;
                }
                return clip.channels > 0 && clip.frequency > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Interleaved samples, starting at frame offsetSamples.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            var all = Samples();
            int start = offsetSamples * channels;
            int count = Math.Max(0, Math.Min(data.Length, all.Length - start));
            Array.Copy(all, start, data, 0, count);
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            var all = Samples();
            int start = offsetSamples * channels;
            int count = Math.Max(0, Math.Min(data.Length, all.Length - start));
            Array.Copy(data, 0, all, start, count);
            return true;
        }

        private float[] Samples()
        {
            if (m_Data == null) m_Data = new float[samples * channels];
            return m_Data;
        }
    }

    /// <summary>
    /// A clip plays for clip.length seconds of unscaled time; a looped one until stopped.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedAt;
        private float m_OneShotEnd = -1f;

        public AudioClip clip { get; set; }

        private bool m_Loop;

        /// <summary>Turned off while it plays, the clip plays to the end of the round it is in.</summary>
        public bool loop
        {
            get { return m_Loop; }
            set
            {
                if (m_Loop && !value && m_Playing && !m_Paused && clip != null && clip.length > 0f)
                    m_StartTime = Time.unscaledTime - (Time.unscaledTime - m_StartTime) % clip.length;
                m_Loop = value;
            }
        }

        public float volume { get; set; } = 1f;

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                float now = Time.unscaledTime;
                if (now < m_OneShotEnd) return true;
                if (!m_Playing || m_Paused || clip == null) return false;
                return loop || now < m_StartTime + clip.length;
            }
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        private void OnDisable()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = -1f;
        }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Time.unscaledTime;
            Host.Print("[sound] " + clip.name);
        }

        public void Stop()
        {
            if (clip != null && (isPlaying || (m_Playing && m_Paused)))
            {
                Host.Print((loop ? "[music] stop " : "[sound] stop ") + clip.name);
            }
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = -1f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Paused = true;
            m_PausedAt = Time.unscaledTime;
        }

        /// <summary>Goes on from where it was paused.</summary>
        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartTime += Time.unscaledTime - m_PausedAt;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            m_OneShotEnd = Math.Max(m_OneShotEnd, Time.unscaledTime + clip.length);
            Host.Print("[sound] " + clip.name);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip == null) return;
            Host.Print("[sound] " + clip.name);
        }
    }
}

// Stands in for UnityEngine.AudioSource, AudioClip, AudioListener, AudioRolloffMode, FFTWindow and UnityEngine.Audio.AudioMixerGroup (sources play for their clip's length in unscaled time; no sound).
using System;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public enum FFTWindow { Rectangular }

    public class AudioClip : Object
    {
        AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        // Stand-in-only: a silent clip of that length, since clips are assets.
        public static AudioClip Create(string name, float length, int frequency = 44100)
        {
            return new AudioClip { name = name, samples = (int)(length * frequency), frequency = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing, m_Paused;
        float m_Start, m_PausedAt, m_Offset, m_OneShotEnd, m_LooseShotEnd;

        public float volume { get; set; } = 1f;
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool ignoreListenerVolume { get; set; }
        public int priority { get; set; } = 128;
        public float maxDistance { get; set; } = 500f;
        public float minDistance { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }

        float Now => m_Paused ? m_PausedAt : Time.unscaledTime;
        /// <summary>
        /// Playback advances one second per unscaled second whatever the pitch; in Unity pitch
        /// changes the rate, so a clip at pitch 2 ends in half its length.
        /// </summary>
        float Position => m_Playing ? Now - m_Start : m_Offset;

        public bool isPlaying => !m_Paused && (m_Playing && clip != null && (loop || Position < clip.length) || Time.unscaledTime < m_OneShotEnd) || Time.unscaledTime < m_LooseShotEnd;

        public int timeSamples
        {
            get
            {
                if (clip == null || clip.samples == 0) return 0;
                int s = (int)(Position * clip.frequency);
                return loop ? s % clip.samples : Math.Min(s, clip.samples);
            }
            set
            {
                float t = clip == null || clip.frequency == 0 ? 0f : (float)value / clip.frequency;
                if (m_Playing) m_Start = Now - t; else m_Offset = t;
            }
        }

        // Starts from the position set while stopped, else from the beginning.
        public void Play()
        {
            m_Start = Time.unscaledTime - (m_Playing ? 0f : m_Offset);
            m_Playing = true;
            m_Paused = false;
            m_Offset = 0f;
        }

        public void Stop() { m_Playing = m_Paused = false; m_Offset = m_OneShotEnd = m_LooseShotEnd = 0f; }

        public void Pause()
        {
            if (m_Paused) return;
            m_PausedAt = Time.unscaledTime;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            float gap = Time.unscaledTime - m_PausedAt;
            m_Start += gap;
            m_OneShotEnd += gap;
            m_Paused = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            // A one-shot started while paused plays at once (MusicManager pauses the music, then plays a jingle on it).
            if (clip != null && m_Paused) m_LooseShotEnd = Math.Max(m_LooseShotEnd, Time.unscaledTime + clip.length);
            else if (clip != null) m_OneShotEnd = Math.Max(m_OneShotEnd, Time.unscaledTime + clip.length);
        }

        /// <summary>
        /// Always fills zeros, as nothing sounds here; Unity fills the array with the source's
        /// current spectrum.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }
}

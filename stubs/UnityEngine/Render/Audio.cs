// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener: sources keep their settings and play state
// (playing from Play until Stop; nothing is heard); clips are sample counts at a frequency (no samples are held).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { name = ""; }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0) throw new ArgumentException("AudioClip.Create: bad length, channels or frequency.");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
            };
        }

        // There are no samples to load.
        public bool LoadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        private float m_Volume = 1f;
        private bool m_Playing;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float time { get; set; }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Unlike Unity, where a clip that does not loop stops on its own at its end, this stays
        /// true until Stop or OnDisable, and time is never advanced.
        /// </summary>
        public bool isPlaying => m_Playing;

        private void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        private void OnDisable() => Stop();

        public void Play()
        {
            // Playing a source that is not active and enabled quietly does nothing here, without
            // the warning Unity logs in that case.
            if (!isActiveAndEnabled) return;
            m_Playing = true;
            time = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            time = 0f;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}

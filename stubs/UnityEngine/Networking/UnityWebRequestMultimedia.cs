// Stand-in for UnityEngine.Networking.UnityWebRequestMultimedia and DownloadHandlerAudioClip, with UnityEngine.AudioType:
// a local WAV file becomes an AudioClip of its length (its samples are not decoded); other audio a one-sample clip.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's audio types are defined here, with the same numbers Unity gives them;
    /// any other format cannot be named.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0,
        WAV = 20
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType m_AudioType;
        private AudioClip m_Clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            m_AudioType = audioType;
        }

        public AudioClip audioClip => m_Clip;

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;

        internal override void Receive(byte[] bytes, string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            if (m_AudioType == AudioType.WAV && TryReadWavHeader(bytes, out int samples, out int channels, out int frequency))
                m_Clip = AudioClip.Create(name, samples, channels, frequency, false);
            else
                m_Clip = AudioClip.Create(name, 1, 1, 44100, false);
        }

        // Reads the "fmt " and "data" chunks of a RIFF WAVE file.
        private static bool TryReadWavHeader(byte[] b, out int samples, out int channels, out int frequency)
        {
            samples = channels = frequency = 0;
            if (b.Length < 12 || b[0] != 'R' || b[1] != 'I' || b[2] != 'F' || b[3] != 'F' || b[8] != 'W' || b[9] != 'A' || b[10] != 'V' || b[11] != 'E')
                return false;
            int bits = 16, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt " && pos + 24 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, pos + 10);
                    frequency = BitConverter.ToInt32(b, pos + 12);
                    bits = BitConverter.ToInt16(b, pos + 22);
                }
                else if (id == "data" && channels > 0 && bits > 0)
                {
                    samples = Math.Min(size, b.Length - pos - 8) / (channels * Math.Max(1, bits / 8));
                    return frequency > 0;
                }
                pos += 8 + size + (size & 1);
            }
            return false;
        }
    }
}

// Stand-in for the Unity engine's audio (UnityEngine.AudioSource, AudioClip, AudioListener, AudioSettings, FFTWindow):
// sources and clips hold their values and samples; nothing is played, so output and spectrum read as silence.
using System;

namespace UnityEngine
{
    /// <summary>
    /// AudioClip keeps its samples interleaved in one flat array, and GetData and SetData copy
    /// between it and the caller's array, starting at offsetSamples times channels. AudioSource
    /// only stores its settings.
    /// </summary>
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed partial class AudioClip : Object
    {
        internal float[] data = Array.Empty<float>();
        public int samples { get; internal set; }
        public int channels { get; internal set; } = 1;
        public int frequency { get; internal set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Max(0, Math.Min(data.Length, this.data.Length - start));
            Array.Copy(this.data, start, data, 0, n);
            Array.Clear(data, n, data.Length - n);
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Max(0, Math.Min(data.Length, this.data.Length - start));
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }
    }

    public sealed partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        /// <summary>
        /// This is fixed at false even after Play, unlike Unity, which reports true while a clip is
        /// playing.
        /// </summary>
        public bool isPlaying => false;
        public float time { get; set; }
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}

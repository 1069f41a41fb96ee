using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using FMOD;
using FMODUnity;

/// <summary>
/// Scene singleton that runs an FFT on the music bus and gives the band levels the disco and neon
/// lights follow: lowEnd and bass each frame, and the Nice values, which jump up to a new peak and
/// fall back at niceFallPerSecond. The FFT is made once and stays on the music bus, so scenes that
/// load later reuse it. The bins are those TestFmodFFT found for its 4096 window.
/// </summary>
public class FmodFFTSpectrum : MonoBehaviour
{
    public float lowEnd;
    public float lowEndNice;
    public float midLowEndNice;
    public float bass;

    public float lowMultiplier = 1f;
    public float midLowMultiplier = 0.5f;
    public float bassMultiplier = 1.15f;
    public float niceFallPerSecond = 2f;

    const int WindowSize = 4096;
    const int SPECTRUM_LOWEND_START = 12;
    const int SPECTRUM_LOWEND_END = 27;
    const int SPECTRUM_MIDLOWEND_START = 60;
    const int SPECTRUM_MIDLOWEND_END = 151;

    static DSP fft;
    static bool hasSetup;

    IEnumerator Start()
    {
        if (hasSetup)
        {
            yield break;
        }
        FMOD.Studio.Bus musicBus = RuntimeManager.GetBus("bus:/Master/Music");
        musicBus.lockChannelGroup();

        // The bus's channel group may not exist yet, so poll once per frame.
        ChannelGroup cg;
        while (musicBus.getChannelGroup(out cg) != RESULT.OK)
        {
            yield return null;
        }

        RuntimeManager.CoreSystem.createDSPByType(DSP_TYPE.FFT, out fft);
        fft.setParameterInt((int)DSP_FFT.WINDOWSIZE, WindowSize);
        cg.addDSP(-1, fft);
        hasSetup = true;
    }

    void Update()
    {
        float low = 0f;
        float midLow = 0f;
        if (hasSetup)
        {
            fft.getParameterData((int)DSP_FFT.SPECTRUMDATA, out IntPtr ptr, out uint length);
            DSP_PARAMETER_FFT data = (DSP_PARAMETER_FFT)Marshal.PtrToStructure(ptr, typeof(DSP_PARAMETER_FFT));
            // There are no channels until music has been processed; channel 0 is used.
            if (data.numchannels > 0)
            {
                float[] spectrum = data.spectrum[0];
                for (int i = SPECTRUM_LOWEND_START; i < SPECTRUM_LOWEND_END; i++)
                {
                    low += spectrum[i];
                }
                for (int i = SPECTRUM_MIDLOWEND_START; i < SPECTRUM_MIDLOWEND_END; i++)
                {
                    midLow += spectrum[i];
                }
            }
        }

        lowEnd = low * lowMultiplier;
        float midLowEnd = midLow * midLowMultiplier;
        bass = Mathf.Clamp01((lowEnd + midLowEnd) * bassMultiplier);

        float fall = Time.deltaTime * niceFallPerSecond;
        lowEndNice = Mathf.Max(lowEnd, Mathf.Max(lowEndNice - fall, 0f));
        midLowEndNice = Mathf.Max(midLowEnd, Mathf.Max(midLowEndNice - fall, 0f));
    }
}

/*
 * Draws a live frequency spectrum of an FMOD music event with a LineRenderer and drives a pulsing
 * "bass" indicator from it. Start runs as a coroutine: it creates the event instance and an FFT
 * DSP, polls until the event's channel group exists, attaches the DSP, starts playback, waits
 * until the DSP reports active, and only then sets hasSetup. Each Update after that reads the
 * DSP's spectrum, sums two bin ranges into a bass value clamped to 0..1, plots every bin as a dB
 * height, and scales the optional bassDebug transform with a fast attack and slow decay.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using FMODUnity;
using FMOD;
using FMOD.Studio;

public class TestFmodFFT : MonoBehaviour {

    /// <summary>
    /// Exponent applied to both the normalised dB heights and the bass value; 1 keeps them linear,
    /// while values above 1 push quiet values down, since the base is always within 0..1.
    /// </summary>
    public float pow = 1;

    public float bassMul = 1.15f;
    public float bassDisplayHeight = 5f;

    public bool includeLowInBass = true;
    public float lowMultiplier = 1f;

    public bool includeLowMidInBass = true;
    public float lowMidMultiplier = .5f;

    public string eventName = "event:/Music/Disco_Combat_2_3D";

    EventInstance musicInstance;
    FMOD.DSP fft;

    LineRenderer lineRenderer;

    public Transform bassDebug;

    /// <summary>
    /// Set only as the last step of Start, so Update does nothing until the DSP is attached and
    /// active.
    /// </summary>
    bool hasSetup;

    const float WIDTH = 10;
    const float HEIGHT = .1f;

    float prev_bass;

    const int SpectrumRange = 24000;
    const float MINLOWENDHZ = 60;
    const float MAXLOWENDHZ = 130;
    const float MIN_MIDLOWENDHZ = 301;
    const float MAX_MIDLOWENDHZ = 750;

    const int WindowSize = 4096;
    const float WindowSizeMul = 1f;

    /// <summary>
    /// Bin index ranges summed into the bass value, with start inclusive and end exclusive: 15 low
    /// bins (12..26) and 91 low-mid bins (60..150).
    /// </summary>
    const int SPECTRUM_LOWEND_START = 12;
    const int SPECTRUM_LOWEND_END = 27;

    const int SPECTRUM_MIDLOWEND_START = 60;
    const int SPECTRUM_MIDLOWEND_END = 151;

    const int SPECTRUM_START = 8;
    const int SPECTRUM_END = 3000;

    IEnumerator Start()
	{
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.SetVertexCount(WindowSize);
        lineRenderer.SetWidth(HEIGHT,HEIGHT);

        musicInstance = RuntimeManager.CreateInstance(eventName);
		RuntimeManager.GetBus("bus:/Master/Music");

        // The window size is passed as parameter 0 of the new FFT DSP.
        RuntimeManager.CoreSystem.createDSPByType(FMOD.DSP_TYPE.FFT, out fft);
        fft.setParameterInt(1, 1);
        fft.setParameterInt(0, WindowSize);

        RESULT result;
        ChannelGroup cg;
        result = musicInstance.getChannelGroup(out cg);
        // The channel group is not available right after the instance is created, so this polls
        // once per frame until the call returns OK, because addDSP needs a valid group.
        while (result != RESULT.OK)
        {
            yield return null;
            result = musicInstance.getChannelGroup(out cg);
        }

        cg.addDSP(-1, fft);

        musicInstance.start();

        bool isFFTActive = false;
        fft.getActive(out isFFTActive);
        // Playback has already started, but the spectrum is only read after the DSP reports that
        // it is active.
        while (!isFFTActive)
        {
            yield return null;
            fft.getActive(out isFFTActive);
            UnityEngine.Debug.Log("isFFTActive: " + isFFTActive);
        }

        UnityEngine.Debug.Log(SPECTRUM_LOWEND_START + " : " + SPECTRUM_LOWEND_END + " :: "+
            SPECTRUM_MIDLOWEND_START + " : " + SPECTRUM_MIDLOWEND_END);

        hasSetup = true;

        yield break;
    }

    private void Update()
    {
        if (hasSetup)
        {
            IntPtr ptr;
            uint length;
            fft.getParameterData((int)DSP_FFT.SPECTRUMDATA, out ptr, out length);
            // The DSP returns a pointer to native memory, and PtrToStructure builds a managed
            // DSP_PARAMETER_FFT from it so that the spectrum can be indexed.
            var fftParameter = (FMOD.DSP_PARAMETER_FFT)Marshal.PtrToStructure(ptr, typeof(FMOD.DSP_PARAMETER_FFT));

            // When numchannels is zero there is no spectrum to read, and the frame is skipped;
            // only the first channel is used.
            if (fftParameter.numchannels > 0)
            {
                var data = fftParameter.spectrum[0];

                float bass = 0;
                float multiplier = 1;

                if (includeLowInBass)
                {
                    for (int frequency = SPECTRUM_LOWEND_START; frequency < SPECTRUM_LOWEND_END; frequency++)
                    {
                        bass += data[frequency] * lowMultiplier;
                    }
                }

                if (includeLowMidInBass)
                {
                    for (int frequency = SPECTRUM_MIDLOWEND_START; frequency < SPECTRUM_MIDLOWEND_END; frequency++)
                    {
                        bass += data[frequency] * multiplier * lowMidMultiplier;
                    }
                }

                
                // The clamp keeps bass within 0..1, so the pow and the indicator scale below stay
                // bounded.
                bass *= bassMul / 1f;
                bass = Mathf.Clamp01(bass);


                Vector3 pos = Vector3.zero;
                pos.x = -WIDTH/2;
                // Each point moves right by WIDTH/WindowSize; a bin at 0.01 gives -40 dB, and with
                // pow 1 its height is (40/80) * 80 * 0.1 = 4.
                for (int i = 0; i < WindowSize; i++)
                {
                    pos.x += WIDTH / WindowSize;
                    float dB = lin2dB(data[i]);
                    pos.y = Mathf.Pow((80.0f + dB) / 80.0f,pow) * 80.0f * HEIGHT;
                    lineRenderer.SetPosition(i, pos);
                }


                float displayBass = Mathf.Pow(bass, pow);

                if (bassDebug)
                {
                    // The indicator's scale is stored as 3 × displayBass. A louder value makes it
                    // jump up at once; otherwise it shrinks by 2 units per second, clamped to
                    // HEIGHT..3. For example, a scale of 3 with a delta time of 0.016 becomes
                    // 2.968.
                    float bassScale = bassDebug.localScale.x / 3f;
                    
                    if (bassScale < displayBass)
                    {
                        bassScale = displayBass * 3;
                        bassDebug.localScale = new Vector3(bassScale, bassScale, bassScale);
                    }
                    else
                    {
                        bassScale *= 3f;
                        bassScale -= Time.deltaTime * 2f;
                        bassScale = Mathf.Clamp(bassScale, HEIGHT, 3f);
                        bassDebug.localScale = new Vector3(bassScale, bassScale, bassScale);
                    }
                }

                // This overwrites the last 50 points as a flat bar at the bass height, and x keeps
                // advancing from where the spectrum loop ended.
                for (int i = 4046; i < WindowSize; i++)
                {
                    pos.x += WIDTH / WindowSize;
                    pos.y = displayBass * bassDisplayHeight;
                    lineRenderer.SetPosition(i, pos);
                }
            }
        }
    }

    /// <summary>
    /// Converts amplitude to decibels, clamped to -80..0: 1 gives 0 dB, and 0 gives log10 =
    /// -infinity, which clamps to -80 and so plots at height 0.
    /// </summary>
    float lin2dB(float linear)
    {
        return Mathf.Clamp(Mathf.Log10(linear) * 20.0f, -80.0f, 0.0f);
    }

    /// <summary>
    /// Linear interpolation through (x1,y1) and (x2,y2): mix(0,10,0,100,5) = (-100/-10) * 5 + 0 =
    /// 50. Equal x1 and x2 divide by zero.
    /// </summary>
    float mix(float x1, float x2, float y1, float y2, float x)
    {
        return (y1 - y2) / (x1 - x2) * (x - x1) + y1;
    }
}

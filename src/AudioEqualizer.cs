using UnityEngine;

/// <summary>
/// Scene marker for the club's audio equalizer. DiscoMixer looks it up; the sliders are driven by
/// FmodFFTSpectrum, so it holds nothing.
/// </summary>
public class AudioEqualizer : MonoBehaviour
{
}

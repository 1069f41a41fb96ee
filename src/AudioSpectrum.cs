/*
 * Samples one AudioSource's output each frame and derives its loudness in decibels and its
 * dominant pitch from the sample buffer and the FFT spectrum. The static getters all route through
 * AnalyzeSound, which computes at most once per frame. The getters rely on the static source and
 * arrays that OnEnable fills in. Separately, each enabled instance runs a coroutine that turns the
 * output peak into emission brightness on its own copy of a renderer's material.
 */
using System.Collections;
using UnityEngine;

public class AudioSpectrum : MonoBehaviour
{
	public AudioSource aSource;

	private static AudioSource audioSource;

	public Renderer neonTest;

	private Texture2D texture;

	private Color[] blackArray;

	private int size = 1024;

	public const int qSamples = 1024;

	public static float refValue = 0.1f;

	public static float threshold = 0.02f;

	public static float rmsValue;

	private static float dbValue;

	private static float pitchValue;

	public static float[] samples;

	public static float[] spectrum;

	private Material neonMaterial;

	private Material originalMaterial;

	/// <summary>
	/// Holds the Time.frameCount of the last analysis, so repeated getter calls in one frame reuse
	/// the same results; -1 makes the first call always run.
	/// </summary>
	private static int LastUpdatedFrame = -1;

	private void OnEnable()
	{
		// The static getters read this copy, so the most recently enabled instance decides which
		// source they analyse.
		audioSource = aSource;
		samples = new float[qSamples];
		spectrum = new float[qSamples];
		blackArray = new Color[524288];
		for (int i = 0; i < blackArray.Length; i++)
		{
			blackArray[i] = new Color(0f, 0f, 0f, 0f);
		}
		// Swaps in a private material copy so emission changes stay on this renderer; OnDisable
		// restores the original and destroys the copy.
		originalMaterial = neonTest.sharedMaterial;
		neonMaterial = new Material(neonTest.sharedMaterial);
		neonTest.sharedMaterial = neonMaterial;
	}

	private void OnDisable()
	{
		if (neonMaterial)
		{
			neonTest.sharedMaterial = originalMaterial;
			Object.DestroyImmediate(neonMaterial);
		}
	}

	private IEnumerator Start()
	{
		// Every 0.05 seconds, takes the largest positive sample of a fresh output buffer as the
		// peak.
		while (base.enabled)
		{
			float[] outputData = new float[size];
			aSource.GetOutputData(outputData, 0);
			float peak = 0f;
			for (int i = 0; i < size; i++)
			{
				if (outputData[i] > peak)
				{
					peak = outputData[i];
				}
			}
			// Maps the peak from 0.1..0.9 onto 0..1, then steepens it: a peak of 0.5 gives 0.5,
			// then 0.5^5*50 = 1.5625, while 0.9 or more gives 50 and is clamped to 25.
			peak = (Mathf.Clamp(peak, 0.1f, 0.9f) - 0.1f) / 0.8f;
			peak = Mathf.Pow(peak, 5f) * 50f;
			peak = Mathf.Clamp(peak, 0.01f, 25f);
			neonMaterial.EnableKeyword("_EMISSION");
			neonMaterial.SetColor("_EmissionColor", new Color(peak, peak, peak, 1f));
			yield return new WaitForSeconds(0.05f);
		}
	}

	public static void AnalyzeSound()
	{
		if (LastUpdatedFrame != Time.frameCount)
		{
			LastUpdatedFrame = Time.frameCount;
			audioSource.GetOutputData(samples, 0);
			int i = 0;
			float sumOfSquares = 0f;
			for (; i < qSamples; i++)
			{
				sumOfSquares += samples[i] * samples[i];
			}
			// RMS over all 1024 samples, in dB relative to refValue: an RMS of 0.01 gives -20 dB,
			// and silence is floored at -160.
			rmsValue = Mathf.Sqrt(sumOfSquares / 1024f);
			dbValue = 20f * Mathf.Log10(rmsValue / refValue);
			if (dbValue < -160f)
			{
				dbValue = -160f;
			}
			audioSource.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
			float maxValue = 0f;
			int maxIndex = 0;
			// Only bins above threshold count, so with no such bin maxIndex stays 0 and the pitch
			// comes out 0.
			for (i = 0; i < qSamples; i++)
			{
				if (spectrum[i] > maxValue && spectrum[i] > threshold)
				{
					maxValue = spectrum[i];
					maxIndex = i;
				}
			}
			float frequencyIndex = maxIndex;
			// Shifts the peak bin using its neighbours' ratios: left 0.2 and right 0.8 give
			// 0.5*(0.64-0.04) = +0.3 bins. Edge bins are not shifted.
			if (maxIndex > 0 && maxIndex < 1023)
			{
				float left = spectrum[maxIndex - 1] / spectrum[maxIndex];
				float right = spectrum[maxIndex + 1] / spectrum[maxIndex];
				frequencyIndex += 0.5f * (right * right - left * left);
			}
			// Bin to Hz as computed here, e.g. bin 10 at 48000 Hz gives 234.375.
			pitchValue = frequencyIndex * (AudioSettings.outputSampleRate * 0.5f) / 1024f;
		}
	}

	public static float GetDB()
	{
		AnalyzeSound();
		return dbValue;
	}

	public static float GetPitch()
	{
		AnalyzeSound();
		return pitchValue;
	}

	public static float GetHighestValueInSpectrumRange(float min, float max)
	{
		AnalyzeSound();
		// min and max are fractions of the 1024 bins: 0.25 to 0.5 scans bins 256 to 511.
		int minIndex = Mathf.FloorToInt(min * 1024f);
		int maxIndex = Mathf.FloorToInt(max * 1024f);
		float highest = 0f;
		for (int i = minIndex; i < maxIndex; i++)
		{
			float value = spectrum[i];
			if (value > highest)
			{
				highest = value;
			}
		}
		return highest;
	}
}

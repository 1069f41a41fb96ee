/// <summary>
/// Pairs a post-processing profile with a layer index and a contribution weight, plus one flag per
/// profile setting; the helper methods set those flags in groups.
/// </summary>
public class PostProcessLayer
{
	public int layer;

	public float contribution = 1f;

	public bool onlyRaiseIntensities;

	public UnityEngine.PostProcessing.PostProcessingProfile postProfile;

	public bool modifyBloomIntensity;

	public bool modifyColourGradingBasicTemperature;

	public bool modifyColourGradingBasicTint;

	public bool modifyColourGradingBasicHueShift;

	public bool modifyColourGradingBasicSaturation;

	public bool modifyColourGradingBasicContrast;

	public bool modifyColourLogSlope;

	public bool modifyColourLogPower;

	public bool modifyColourLogOffset;

	public bool modifyColourLinearLift;

	public bool modifyColourLinearGamma;

	public bool modifyColourLinearGain;

	public bool modifyChannelMixerRed;

	public bool modifyChannelMixerGreen;

	public bool modifyChannelMixerBlue;

	public bool modifyChromaticAberrationIntensity;

	public bool modifyVignetteIntensity;

	public bool modifyVignetteColour;

	public bool modifyPostExposure;

	/// <summary>
	/// Instances built here start with a contribution of 0 unless one is passed, in place of the
	/// field's initial 1.
	/// </summary>
	public PostProcessLayer(int layer, UnityEngine.PostProcessing.PostProcessingProfile postProfile, float contribution = 0f)
	{
		this.layer = layer;
		this.postProfile = postProfile;
		this.contribution = contribution;
	}

	/// <summary>
	/// Sets every flag, including post exposure, because both group methods use their all-true
	/// defaults. It only sets flags and never clears one.
	/// </summary>
	public void ModifyAll(bool onlyRaiseIntensities = false)
	{
		ModifyVignetteAberrationBloom();
		ModifyColourGrading();
		modifyPostExposure = true;
		this.onlyRaiseIntensities = onlyRaiseIntensities;
	}

	/// <summary>
	/// One vignette argument controls both vignette intensity and colour.
	/// </summary>
	public void ModifyVignetteAberrationBloom(bool vignette = true, bool aberration = true, bool bloom = true)
	{
		modifyVignetteIntensity = vignette;
		modifyVignetteColour = vignette;
		modifyChromaticAberrationIntensity = aberration;
		modifyBloomIntensity = bloom;
	}

	/// <summary>
	/// Each argument sets a whole group: basic grading covers five settings, the colour wheels
	/// cover the three log and three linear values, and the mixer covers its three channels.
	/// </summary>
	public void ModifyColourGrading(bool basicGrading = true, bool colourWheels = true, bool mixer = true)
	{
		modifyColourGradingBasicTemperature = basicGrading;
		modifyColourGradingBasicTint = basicGrading;
		modifyColourGradingBasicHueShift = basicGrading;
		modifyColourGradingBasicSaturation = basicGrading;
		modifyColourGradingBasicContrast = basicGrading;
		modifyColourLogSlope = colourWheels;
		modifyColourLogPower = colourWheels;
		modifyColourLogOffset = colourWheels;
		modifyColourLinearLift = colourWheels;
		modifyColourLinearGamma = colourWheels;
		modifyColourLinearGain = colourWheels;
		modifyChannelMixerRed = mixer;
		modifyChannelMixerGreen = mixer;
		modifyChannelMixerBlue = mixer;
	}
}

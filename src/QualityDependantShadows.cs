/*
 * Sets a light's shadow type from the graphics shadow-quality option and follows later changes
 * through a callback registered with GraphicsManager. With lodUpdates, it caches squared distances
 * and the light's position and registers with LightCuller, which reads these public fields every
 * frame. LODStateChanged picks a shadow resolution for each distance layer. If both updates and
 * lodUpdates are off, the component applies the quality setting once and then destroys itself.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class QualityDependantShadows : MonoBehaviour, BeneathCull
{
	public bool updates = true;
    public LightShadows lowShadows;
	public LightShadows highShadows = LightShadows.Soft;

	/// <summary>
	/// Shadow type for the current quality setting; LightCuller restores it when the light comes
	/// back within range.
	/// </summary>
	[System.NonSerialized]
    public LightShadows currentShadows;

	public bool lodUpdates = true;

	/// <summary>
	/// Set in OnEnable from shadowIntensityClose &gt; 0; gates LightCuller's shadow fading.
	/// </summary>
	[System.NonSerialized]
	public bool doShadows;
	/// <summary>
	/// True while the camera is beyond shadowFarDistance; LightCuller flips it as the boundary is
	/// crossed.
	/// </summary>
	[System.NonSerialized]
	public bool beyondFar;
	[System.NonSerialized]
	public float lightCloseDistanceSqr;
	[System.NonSerialized]
	public float lightFarDistanceSqr;
	[System.NonSerialized]
	public float shadowCloseDistanceSqr;
	[System.NonSerialized]
	public float shadowFarDistanceSqr;

    public float shadowIntensityClose = 1f;
    public float shadowIntensityFar = 1f;
    public float lightIntensityClose = 1f;
    public float lightIntensityFar = 1f;
    public float lightCloseDistance = 20f;
    public float lightFarDistance = 40f;
    public float shadowCloseDistance = 20f;
    public float shadowFarDistance = 40f;
    /// <summary>
    /// Casting -1 selects LightShadowResolution.FromQualitySettings as the close default.
    /// </summary>
    public LightShadowResolution shadowResolutionClose = (LightShadowResolution)(-1);
    public LightShadowResolution shadowResolutionMedium;
    public LightShadowResolution shadowResolutionFar;

	public bool noShadowsWhenFar;
	public bool noIntensityWhenFar;

    [System.NonSerialized]
    public Light light;
    /// <summary>
    /// Position is cached once in OnEnable, so a light that moves keeps its old position in
    /// LightCuller until it is re-enabled.
    /// </summary>
    [System.NonSerialized]
    public float positionX;
    [System.NonSerialized]
    public float positionY;
    [System.NonSerialized]
    public float positionZ;

	int lodIndex = -1;
 	int distanceLayer = -1;

	[System.NonSerialized]
	public float lodLightIntensity = 1;

	public bool forceOnSwitch;
	public LightShadows forcedSwitchSetting;
	
	public bool forceOnXboxOne;
	public LightShadows forcedXboxOneSetting;
	
	public bool forceOnPS4;
	public LightShadows forcedPS4Setting;

    public void OnEnable()
    {
		light = this.GetComponent<Light>();

		if(light)
		{
			// Quality 0 maps to highShadows, 1 to lowShadows, and any other value to no shadows;
			// ShadowsChanged uses the same mapping.
			int shadowQuality = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.GraphicsOption.Shadows);
			if(shadowQuality == 1)
			{
				light.shadows = lowShadows;
			}
			else if(shadowQuality == 0)
			{
				light.shadows = highShadows;
			}
			else
			{
				light.shadows = LightShadows.None;
			}
			currentShadows = light.shadows;
		}

		// With neither kind of update wanted, the quality setting above is the only work, so the
		// component removes itself.
		if(!updates && !lodUpdates)
		{
			Destroy(this);
			return;
		}
		
		if(updates)
			GraphicsManager.RegisterShadowsChangedCallback(ShadowsChanged);
		
		if(lodUpdates)
		{
			// Distances are squared here to match the squared distances LightCuller computes.
			doShadows = shadowIntensityClose > 0;
			beyondFar = false;
			lightCloseDistanceSqr = lightCloseDistance*lightCloseDistance;
			lightFarDistanceSqr = lightFarDistance*lightFarDistance;
			shadowCloseDistanceSqr = shadowCloseDistance*shadowCloseDistance;
			shadowFarDistanceSqr = shadowFarDistance*shadowFarDistance;
			
			Vector3 lightPosition = transform.position;
			positionX = lightPosition.x;
			positionY = lightPosition.y;
			positionZ = lightPosition.z;
			
			LightCuller.RegisterLight(this);
		}
    }

	void OnDisable()
	{
		if(lodUpdates)
		{
			LightCuller.DeregisterLight(this);
		}		
	}

    void OnDestroy()
    {
		// Called whether or not updates was set, so it also runs when no callback was registered.
		GraphicsManager.UnregisterShadowsChangedCallback(ShadowsChanged);
		if(lodIndex >= 0)
		{
   			LODCullingManager.DeregisterLODObject(lodIndex);
   		}
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    void ShadowsChanged(int shadowQuality)
    {
        if (light)
        {
			if(shadowQuality == 1)
			{
				currentShadows = lowShadows;
			}
			else if(shadowQuality == 0)
			{
				currentShadows = highShadows;
			}
			else
			{
				currentShadows = LightShadows.None;
			}
			
			// While the light is held beyond its far distance with zero far shadow intensity, only
			// currentShadows changes. LightCuller applies the new setting when the light comes
			// back in range.
			if(!lodUpdates || !beyondFar || shadowIntensityFar > 0)
        	{
                light.shadows = currentShadows;
        	}
        }
		else
		{
			//the light may have been destroyed
			Destroy(this);
		}
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
    public virtual void LODStateChanged(bool isVisible, int distanceLayer)
    {
		this.distanceLayer = distanceLayer;

		
		// Layer 0 gets the close resolution, 1 the medium one, and any other layer the far one.
		if(distanceLayer == 0)
		{
			light.shadowResolution = shadowResolutionClose;
		}
		else if(distanceLayer == 1)
		{
			light.shadowResolution = shadowResolutionMedium;
		}
		else
		{
			light.shadowResolution = shadowResolutionFar;
		}
    }
}

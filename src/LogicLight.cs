/*
 * Switches a light on or off from the trigger's isOn state, together with its matching materials,
 * renderers, particle emission and emissive ping-pong materials. In user-made levels, OnEnable
 * first reads the prop's stored values, and ApplyState then pushes the state out. An advanced
 * light is used when present; otherwise a plain Unity light is used. The LightsOut level modifier
 * removes the component before any of this runs.
 */
using System;
using UnityEngine;

public class LogicLight : LogicTrigger
{
	private void OnEnable ()
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut))
		{
			Destroy(this);
			return;
		}

		aLight = GetComponentInChildren<AdvancedLight>();
		light = GetComponentInChildren<Light>();

		if (GameManager.IsUGC)
		{
			if (LevelEditorPlay.Instance &&
				LevelEditorPlay.LastCreatedItemID >= 0 &&
				LevelEditorPlay.CreatingObjects)
			{
				UGCExtraObjectInfo extraInfo = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort) LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex);
				if (extraInfo != null)
				{
					// Stored integers: index 0 is on or off, index 1 is the baked shadow map flag,
					// and indexes 2 to 4 hold the colour channels, which are read only when
					// hasExtraSettings is set.
					if (extraInfo.intValues != null &&
						extraInfo.intValues.Length > 0)
					{
						isOn = extraInfo.intValues[0].boolValue;

						if (extraInfo.intValues != null &&
							extraInfo.intValues.Length > 1)
						{
							bool bakedShadowmap = extraInfo.intValues[1].boolValue;

							if (aLight)
							{
								aLight.useBakedShadowMap = bakedShadowmap;
							}
						}
					}

					if (hasExtraSettings)
					{
						if (extraInfo.intValues != null &&
							extraInfo.intValues.Length > 2 + 2)
						{
							int r = extraInfo.intValues[2 + 0].value;
							int g = extraInfo.intValues[2 + 1].value;
							int b = extraInfo.intValues[2 + 2].value;

							if (aLight)
							{
								// Channels are expected in the range 0 to 255, and the byte cast
								// does not clamp them.
								aLight.m_Color = new Color32((byte) r, (byte) g, (byte) b, 255);
							}
						}

						if (extraInfo.floatValues != null &&
							extraInfo.floatValues.Length > 1)
						{
							float range = extraInfo.floatValues[0].value;
							float intensity = extraInfo.floatValues[1].value;

							if (aLight)
							{
								// Range is held to 0 to 100 and intensity to 0 to 10, so a stored
								// range of 250 becomes 100.
								aLight.m_Range = Mathf.Clamp(range, 0f, 100f);
								aLight.m_Intensity = Mathf.Clamp(intensity, 0f, 10f);
							}
						}
					}
				}
			}
		}

		ApplyState();
	}

	private void Start()
	{
		LevelEditorPrimitive primitive = GetComponentInParent<LevelEditorPrimitive>();

		// A primitive that moves along a path needs its light marked as both changing and moving.
		if (primitive &&
			primitive.hasPath &&
			aLight)
		{
			aLight.wontChange = false;
			aLight.wontMove = false;
		}
	}

	public override void ApplyState()
	{
		// Turn the light component on/off
		if (aLight)
		{
			aLight.enabled = isOn;

			// The light's LOD band from its position picks the shadow map size and bias
			// multiplier, and a band past the end of the size list leaves the current shadow
			// settings unchanged.
			if (isOn && aLight.useBakedShadowMapLODs)
			{
				int lightLODBand = AdvancedLightCamera.GetLightLODBandFromPosition(aLight.transform.position);
				if (lightLODBand < aLight.bakedShadowMapSizeLODs.Length)
				{
					aLight.bakedShadowMapSize = aLight.bakedShadowMapSizeLODs[lightLODBand];
					aLight.useShadowBias = aLight.shadowBias * aLight.shadowBiasLODMultipliers[lightLODBand];
					aLight.QueueRenderShadowMap(true);
					aLight.shouldHaveLODShadow = true;
				}
			}
		}
		else if (light)
		{
			light.enabled = isOn;
		}

		// Set materials
		for (int i = 0; i < onOffMaterials.Length; i++)
		{
			if (!onOffMaterials[i].isSubmesh)
			{
				onOffMaterials[i].renderer.sharedMaterial = isOn ? onOffMaterials[i].onMaterial : onOffMaterials[i].offMaterial;
			}
			else
			{
				// sharedMaterials returns a copy of the array, so the edited array must be
				// assigned back for the change to show.
				Material[] materials = onOffMaterials[i].renderer.sharedMaterials;
				materials[onOffMaterials[i].subMeshIndex] = isOn ? onOffMaterials[i].onMaterial : onOffMaterials[i].offMaterial;
				onOffMaterials[i].renderer.sharedMaterials = materials;
			}
		}

		// Turn the renderers on/off
		for (int i = 0; i < onOffRenderers.Length; i++)
		{
			onOffRenderers[i].enabled = isOn;
		}

		for (int i = 0; i < onOffParticles.Length; i++)
		{
			// The emission module is a handle onto the particle system, so setting enabled on this
			// local copy still takes effect.
			ParticleSystem.EmissionModule emission = onOffParticles[i].emission;
			emission.enabled = isOn;
		}

		for (int i = 0; i < onOffPingPongMaterial.Length; i++)
		{
			onOffPingPongMaterial[i].enabled = isOn;
		}
	}

	[Serializable]
	public struct RendererMaterial
	{
		public Renderer renderer;
		public Material onMaterial;
		public Material offMaterial;
		public bool isSubmesh;
		public int subMeshIndex;
	}

	public AdvancedLight aLight;
	public Light light;
	public bool hasExtraSettings;
	public RendererMaterial[] onOffMaterials;
	public Renderer[] onOffRenderers;
	public ParticleSystem[] onOffParticles;
	public PingPongMaterialEmissive[] onOffPingPongMaterial;
}

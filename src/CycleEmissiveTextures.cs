/*
 * Steps a renderer's emission map through a list of textures at a fixed interval, on a private
 * copy of its material. OnEnable sets up the copy and the emission keyword, the Start coroutine
 * does the cycling, and OnDestroy frees the copy. With the LightsOut modifier the component
 * removes itself instead.
 */
using System;
using System.Collections;
using UnityEngine;

public class CycleEmissiveTextures : MonoBehaviour
{
	private void OnEnable()
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false))
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		CycleEmissiveTextures.EmissiveTextureID = Shader.PropertyToID("_EmissionMap");
		// The copy is made once and reused when the component is enabled again.
		if (!this.emissiveMaterial)
		{
			this.emissiveMaterial = new Material(this.emissiveRenderer.sharedMaterial);
		}
		this.emissiveMaterial.EnableKeyword("_EMISSION");
		this.emissiveRenderer.sharedMaterial = this.emissiveMaterial;
	}

	private void OnDestroy()
	{
		if (this.emissiveMaterial)
		{
			UnityEngine.Object.DestroyImmediate(this.emissiveMaterial);
		}
		this.emissiveMaterial = null;
	}

	private IEnumerator Start()
	{
		int texturesLength = this.textures.Length;
		int tIndex = 0;
		while (true)
		{
			if (!base.enabled)
			{
				yield return null;
				continue;
			}
			for (float t = this.frequency; t > 0f; t -= Time.deltaTime)
			{
				yield return null;
			}
			// The first swap shows index 1; with three textures the order is 1, 2, 0, 1 and so on.
			tIndex = (tIndex + 1) % texturesLength;
			this.emissiveMaterial.SetTexture(CycleEmissiveTextures.EmissiveTextureID, this.textures[tIndex]);
		}
	}

	public Renderer emissiveRenderer;

	public Texture2D[] textures;

	public float frequency = 0.2f;

	private const string Param_EMISSION = "_EMISSION";

	private static int EmissiveTextureID;

	private Material emissiveMaterial;
}

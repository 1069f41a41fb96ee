/*
 * Plays animated images on a screen from 8 by 8 texture atlases of 64 frames, with a white-noise
 * overlay that shows full static between clips and a faint flicker during them. Start runs the
 * atlas loop and launches WhiteNoiseRoutine; the two share the whiteNoise flag, which the atlas
 * loop sets and the noise routine reads. Atlases are grouped in pairs per level, and
 * NewLevelImages picks a new level every 15 to 40 seconds. The Add methods can share the material
 * copies made on enable with other renderers, and the copies are destroyed with the component.
 */
using System.Collections;
using UnityEngine;

public class DisplayAnimatedImage : MonoBehaviour
{
	private const int NumImagesX = 8;

	private const int NumImagesY = 8;

	private const int NumImages = 64;

	private const float TextureScaleXRecip = 0.125f;

	private const float TextureScaleYRecip = 0.125f;

	private const string EmissiveMapName = "_EmissionMap";

	private const float WhiteNoiseFadeMin = 0.01f;

	private const float WhiteNoiseFadeMax = 0.15f;

	private const float TimeBetweenGIFsMin = 1f;

	private const float TimeBetweenGIFsMax = 4f;

	public Texture2D[] atlases;

	private int numAtlases;

	private int atlasIndex;

	private int atlasLevel;

	private const int NumAtlasesPerLevel = 2;

	public Texture2D[] whiteNoiseTextures;

	public Renderer whiteNoiseRenderer;

	private Color whiteNoiseColour = new Color(1f, 1f, 1f, 1f);

	private float whiteNoiseTargetAlpha = 1f;

	private int numWhiteNoise;

	public float whiteNoiseAlphaSpeed = 1f;

	public float whiteNoiseTime = 0.1f;

	public bool findAtlases;

	private float nextLevelTime;

	private bool whiteNoise = true;

	/// <summary>
	/// Scales the UVs so that one atlas cell, an eighth of the texture on each axis, fills the
	/// surface.
	/// </summary>
	private static Vector2 AtlasTextureScale = new Vector2(TextureScaleXRecip, TextureScaleYRecip);

	private Material materialInstance;

	private Material whiteNoiseMaterialInstance;

	private Material projectionMaterialInstance;

	private void OnEnable()
	{
		Renderer thisRenderer = GetComponent<Renderer>();
		// Both renderers need exactly one material and there must be at least one noise texture;
		// otherwise the component removes itself.
		if (whiteNoiseTextures != null && whiteNoiseTextures.Length != 0 && whiteNoiseRenderer && whiteNoiseRenderer.sharedMaterial && whiteNoiseRenderer.sharedMaterials.Length == 1 && thisRenderer && thisRenderer.sharedMaterial && thisRenderer.sharedMaterials.Length == 1)
		{
			materialInstance = new Material(thisRenderer.sharedMaterial);
			materialInstance.mainTextureScale = AtlasTextureScale;
			thisRenderer.sharedMaterial = materialInstance;
			numWhiteNoise = whiteNoiseTextures.Length;
			whiteNoiseMaterialInstance = new Material(whiteNoiseRenderer.sharedMaterial);
			whiteNoiseRenderer.sharedMaterial = whiteNoiseMaterialInstance;
		}
		else
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	private void OnDestroy()
	{
		if (materialInstance)
		{
			UnityEngine.Object.DestroyImmediate(materialInstance);
			materialInstance = null;
		}
		if (whiteNoiseMaterialInstance)
		{
			UnityEngine.Object.DestroyImmediate(whiteNoiseMaterialInstance);
			whiteNoiseMaterialInstance = null;
		}
		if (projectionMaterialInstance)
		{
			UnityEngine.Object.DestroyImmediate(projectionMaterialInstance);
			projectionMaterialInstance = null;
		}
	}

	public void AddMaterialToAdditionalRenderers(Renderer[] renderers)
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].sharedMaterial = materialInstance;
		}
	}

	public void AddWhiteNoiseMaterialToAdditionalRenderers(Renderer[] renderers)
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].sharedMaterial = whiteNoiseMaterialInstance;
		}
	}

	public void AddProjectionRenderers(Renderer[] renderers, Material projectionMat)
	{
		// The projection copy is made once from the first material passed in. Later calls reuse it
		// and ignore projectionMat.
		if (projectionMaterialInstance == null)
		{
			projectionMaterialInstance = new Material(projectionMat);
			projectionMaterialInstance.mainTextureScale = AtlasTextureScale;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].sharedMaterial = projectionMaterialInstance;
		}
	}

	private IEnumerator Start()
	{
		StartCoroutine(WhiteNoiseRoutine());
		NewLevelImages();
		if (whiteNoiseMaterialInstance != null && materialInstance != null)
		{
			Vector2 imageOffset = default(Vector2);
			numAtlases = atlases.Length;
			atlasIndex = Random.Range(0, 2);
			float timeUntilNextGIF = 0f;
			while (base.enabled)
			{
				if (findAtlases && nextLevelTime <= Time.time)
				{
					NewLevelImages();
				}
				if (findAtlases && numAtlases > 0)
				{
					// There are two atlases per level, so with atlasLevel up to 3 the array needs
					// eight entries. For example, level 2 with index 1 reads atlases[5].
					Texture2D currentAtlas = atlases[atlasIndex + atlasLevel * 2];
					if (currentAtlas != null)
					{
						// Holds static on screen for the random pause left over from the previous
						// clip.
						while (timeUntilNextGIF > 0f)
						{
							timeUntilNextGIF -= Time.deltaTime;
							whiteNoise = true;
							yield return null;
						}
						materialInstance.SetTexture("_EmissionMap", currentAtlas);
						string atlasName = currentAtlas.name;
						// The text after the last dash is read as the clip length in hundredths of
						// a second and spread across the 64 frames. For example, a suffix of 200
						// gives 2 seconds / 64 = 0.03125 seconds per frame.
						int dashIndex = atlasName.LastIndexOf('-');
						if (dashIndex > 0)
						{
							string rateText = atlasName.Substring(dashIndex + 1, atlasName.Length - dashIndex - 1);
							float clipHundredths = 1f;
							if (float.TryParse(rateText, out clipHundredths))
							{
								whiteNoise = false;
								float updateRate = 0.015625f * (clipHundredths * 0.01f);
								float t = updateRate;
								for (int i = 0; i < NumImages; i++)
								{
									while (t > 0f)
									{
										t -= Time.deltaTime;
										yield return null;
									}
									int column = i % NumImagesX;
									int row = Mathf.FloorToInt(i / NumImagesX);
									imageOffset.x = column * TextureScaleXRecip;
									// V is flipped so that frame 0 is the top-left cell. For
									// example, frame 10 is column 2, row 1, at offset (0.25,
									// 0.75).
									imageOffset.y = 1f - row * TextureScaleYRecip - TextureScaleYRecip;
									materialInstance.mainTextureOffset = imageOffset;
									// Adding the overshoot back keeps frame timing from drifting
									// when a frame runs long.
									t = updateRate + t;
									// Only the value from the last frame survives, and it sets the
									// static pause before the next clip.
									timeUntilNextGIF = Random.Range(1f, 4f);
								}
							}
						}
					}
					else
					{
						whiteNoise = true;
					}
					// Alternates between the two atlases of the current level.
					atlasIndex++;
					if (atlasIndex >= 2)
					{
						atlasIndex = 0;
					}
				}
				else
				{
					whiteNoise = true;
				}
				yield return null;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	private IEnumerator WhiteNoiseRoutine()
	{
		Vector2 imageOffset = default(Vector2);
		float whiteNoiseT = 0f;
		whiteNoiseTargetAlpha = Random.Range(WhiteNoiseFadeMin, WhiteNoiseFadeMax);
		while (base.enabled)
		{
			// Static is fully opaque while no clip plays. During a clip the alpha drifts toward a
			// random target between 0.01 and 0.15 at whiteNoiseAlphaSpeed per second and picks a
			// new target each time it arrives.
			if (whiteNoise)
			{
				whiteNoiseColour.a = 1f;
				whiteNoiseMaterialInstance.color = whiteNoiseColour;
			}
			else
			{
				if (whiteNoiseColour.a < whiteNoiseTargetAlpha)
				{
					whiteNoiseColour.a += Time.deltaTime * whiteNoiseAlphaSpeed;
					if (whiteNoiseColour.a >= whiteNoiseTargetAlpha)
					{
						whiteNoiseColour.a = whiteNoiseTargetAlpha;
						whiteNoiseTargetAlpha = Random.Range(WhiteNoiseFadeMin, WhiteNoiseFadeMax);
					}
				}
				else if (whiteNoiseColour.a >= whiteNoiseTargetAlpha)
				{
					whiteNoiseColour.a -= Time.deltaTime * whiteNoiseAlphaSpeed;
					if (whiteNoiseColour.a <= whiteNoiseTargetAlpha)
					{
						whiteNoiseColour.a = whiteNoiseTargetAlpha;
						whiteNoiseTargetAlpha = Random.Range(WhiteNoiseFadeMin, WhiteNoiseFadeMax);
					}
				}
				whiteNoiseMaterialInstance.color = whiteNoiseColour;
			}
			// Every whiteNoiseTime seconds a random noise texture is shown at a random offset.
			if (whiteNoiseT <= 0f)
			{
				whiteNoiseT = whiteNoiseTime;
				whiteNoiseMaterialInstance.SetTexture("_EmissionMap", whiteNoiseTextures[Random.Range(0, numWhiteNoise)]);
				imageOffset.x = Random.value;
				imageOffset.y = Random.value;
				whiteNoiseMaterialInstance.mainTextureOffset = imageOffset;
			}
			whiteNoiseT -= Time.deltaTime;
			yield return null;
		}
	}

	[ContextMenu("New Level Images")]
	public void NewLevelImages()
	{
		nextLevelTime = Time.time + Random.Range(15f, 40f);
		atlasLevel = Random.Range(0, 4);
	}
}

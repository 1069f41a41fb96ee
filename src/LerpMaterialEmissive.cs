/*
 * Cycles one material slot's emission colour smoothly through a looping list of colours, working
 * on a copy of that material. OnEnable puts the copy into the renderer's slot and Update blends
 * between neighbouring colours. OnDisable puts the original material back and frees the copy, so
 * each enable makes a fresh copy. With the LightsOut modifier the component removes itself
 * instead.
 */
using System;
using UnityEngine;

public class LerpMaterialEmissive : MonoBehaviour
{
	private void OnEnable()
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false))
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		LerpMaterialEmissive.EmissiveColourID = Shader.PropertyToID("_EmissionColor");
		this.init();
	}

	private void init()
	{
		this.originalMaterial = this.targetRenderer.sharedMaterials[this.materialIndex];
		this.material = new Material(this.originalMaterial);
		this.material.EnableKeyword("_EMISSION");
		Material[] sharedMaterials = this.targetRenderer.sharedMaterials;
		sharedMaterials[this.materialIndex] = this.material;
		// sharedMaterials returns a copy of the array, so the edited array must be assigned back.
		this.targetRenderer.sharedMaterials = sharedMaterials;
		this.numColours = this.lerpThroughColours.Length;
		this.tPerColour = 1f / this.numColours;
	}

	private void OnDisable()
	{
		if (this.material)
		{
			if (this.targetRenderer)
			{
				Material[] sharedMaterials = this.targetRenderer.sharedMaterials;
				sharedMaterials[this.materialIndex] = this.originalMaterial;
				this.targetRenderer.sharedMaterials = sharedMaterials;
			}
			UnityEngine.Object.DestroyImmediate(this.material);
			this.material = null;
		}
	}

	private void OnDestroy()
	{
		if (this.material)
		{
			UnityEngine.Object.DestroyImmediate(this.material);
			this.material = null;
		}
	}

	private void Update()
	{
		this.lerpT += Time.deltaTime * this.lerpSpeed;
		while (this.lerpT > 1f)
		{
			this.lerpT -= 1f;
		}
		// lerpT spans one full loop. E.g. with 4 colours and lerpT 0.6, the index is 2 and t is
		// (0.6 - 0.5) × 4 = 0.4, so colour 2 blends toward colour 3; the last colour blends back
		// to the first.
		int colourIndex = Mathf.FloorToInt(this.lerpT * this.numColours) % this.numColours;
		float t = (this.lerpT - colourIndex * this.tPerColour) * this.numColours;
		Color currentColour = this.lerpThroughColours[colourIndex];
		Color nextColour = this.lerpThroughColours[(colourIndex + 1) % this.numColours];
		Color blendedColour = Color.Lerp(currentColour, nextColour, t);
		if (this.material)
		{
			this.material.SetColor(LerpMaterialEmissive.EmissiveColourID, blendedColour);
		}
	}

	public Renderer targetRenderer;

	public int materialIndex;

	[ColorUsage(true, true)]
	public Color[] lerpThroughColours;

	public float lerpSpeed = 0.1f;

	private const string Param_EMISSION = "_EMISSION";

	private static int EmissiveColourID;

	private Material material;

	private Material originalMaterial;

	private float lerpT;

	private int numColours = 1;

	private float tPerColour;
}

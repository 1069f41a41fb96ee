/*
 * Tints a staff gem between blue and red through Set, on its own copy of material slot 1.
 * OnDestroy destroys that copy and puts originalmat back; the live gem is held in the static
 * Instance.
 */
using UnityEngine;

public class MageStaffGem : MonoBehaviour
{
	public Color blueColour;

	[ColorUsage(true, true)]
	public Color blueColourEmission;

	public Color redColour;

	[ColorUsage(true, true)]
	public Color redColourEmission;

	private Material mat;

	public Material originalmat;

	public WeaponBase weapon;

	private float previousT = -1f;

	private float previousT2 = -1f;

	public static MageStaffGem Instance;

	private void Start()
	{
		Instance = this;
		Renderer gemRenderer = GetComponent<Renderer>();
		Material[] sharedMaterials = gemRenderer.sharedMaterials;
		mat = new Material(sharedMaterials[1]);
		sharedMaterials[1] = mat;
		gemRenderer.sharedMaterials = sharedMaterials;
	}

	private void OnDestroy()
	{
		if (mat)
		{
			DestroyImmediate(mat);
			mat = null;
		}
		Renderer gemRenderer = GetComponent<Renderer>();
		if (gemRenderer)
		{
			Material[] sharedMaterials = gemRenderer.sharedMaterials;
			sharedMaterials[1] = originalmat;
			gemRenderer.sharedMaterials = sharedMaterials;
		}
		Instance = null;
	}

	public void Set(float t, float t2)
	{
		// Unchanged values are skipped unless t2 is positive, so the pulse still updates each
		// call. Above 0.5, the emission blend is scaled by a wave between 0 and 1: with t = 1 it
		// swings from 0 to 1.
		if (t2 > 0f || previousT != t || previousT2 != t2)
		{
			previousT = t;
			previousT2 = t2;
			float emissionBlend = t;
			if (t2 > 0.5f)
			{
				emissionBlend *= Mathf.Sin(Time.time * 10f) * 0.5f + 0.5f;
			}
			mat.SetColor("_EmissionColor", Color.Lerp(blueColourEmission, redColourEmission, emissionBlend));
			mat.color = Color.Lerp(blueColour, redColour, t);
		}
	}
}

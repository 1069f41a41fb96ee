using UnityEngine;

/// <summary>
/// Staff gem tinted from blue toward red; the latest instance is reachable through Instance.
/// </summary>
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
		Renderer component = GetComponent<Renderer>();
		Material[] sharedMaterials = component.sharedMaterials;
		mat = new Material(sharedMaterials[1]);
		sharedMaterials[1] = mat;
		component.sharedMaterials = sharedMaterials;
	}

	private void OnDestroy()
	{
		if ((bool)mat)
		{
			DestroyImmediate(mat);
			mat = null;
		}
		Renderer component = GetComponent<Renderer>();
		if ((bool)component)
		{
			// Slot 1 goes back to originalmat so the renderer is not left holding a destroyed
			// material.
			Material[] sharedMaterials = component.sharedMaterials;
			sharedMaterials[1] = originalmat;
			component.sharedMaterials = sharedMaterials;
		}
		Instance = null;
	}

	public void Set(float t, float t2)
	{
		// Work is skipped when inputs are unchanged, except when t2 is positive, since the pulse
		// changes over time.
		if (t2 > 0f || previousT != t || previousT2 != t2)
		{
			previousT = t;
			previousT2 = t2;
			float t3 = t;
			if (t2 > 0.5f)
			{
				// Above 0.5 the emission blend pulses between 0 and t, about 1.6 times a second.
				t3 *= Mathf.Sin(Time.time * 10f) * 0.5f + 0.5f;
			}
			mat.SetColor("_EmissionColor", Color.Lerp(blueColourEmission, redColourEmission, t3));
			mat.color = Color.Lerp(blueColour, redColour, t);
		}
	}
}

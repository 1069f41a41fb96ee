/*
 * Gives the renderer its own emission-enabled copy of its material and fades the emission colour
 * between random colours each frame, while OnDisable puts the original material back and destroys
 * the copy.
 */
using UnityEngine;

public class EmissiveCycle : MonoBehaviour
{
	public float cycleSpeed = 5f;

	public float intensity = 5f;

	private Renderer thisRenderer;

	private Material thisMaterial;

	private Material originalMaterial;

	private float t;

	private Color lastColour;

	private Color nextColour;

	private void OnEnable()
	{
		thisRenderer = GetComponent<Renderer>();
		originalMaterial = thisRenderer.sharedMaterial;
		thisMaterial = new Material(originalMaterial);
		thisMaterial.EnableKeyword("_EMISSION");
		thisRenderer.sharedMaterial = thisMaterial;
		lastColour = RandomBrightColour();
		nextColour = RandomBrightColour();
	}

	private void OnDisable()
	{
		if (thisMaterial)
		{
			if (thisRenderer)
			{
				thisRenderer.sharedMaterial = originalMaterial;
			}
			Object.DestroyImmediate(thisMaterial);
		}
	}

	private void Update()
	{
		// t grows by cycleSpeed per second, so the default of 5 finishes a fade every 0.2 seconds
		// before the next target colour is picked.
		t += Time.deltaTime * cycleSpeed;
		if (t > 1f)
		{
			t %= 1f;
			lastColour = nextColour;
			nextColour = RandomBrightColour();
		}
		Color emissionColor = Color.Lerp(lastColour, nextColour, t);
		thisMaterial.SetColor("_EmissionColor", emissionColor);
	}

	private Color RandomBrightColour()
	{
		// These are the absolute values of a point on a sphere of radius intensity, so each
		// channel lies between 0 and intensity.
		Vector3 colourVector = Random.onUnitSphere * intensity;
		colourVector.x = Mathf.Abs(colourVector.x);
		colourVector.y = Mathf.Abs(colourVector.y);
		colourVector.z = Mathf.Abs(colourVector.z);
		return new Color(colourVector.x, colourVector.y, colourVector.z, 1f);
	}
}

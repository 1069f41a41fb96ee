/*
 * Sets the attached light's intensity to the square of the glow value, so 0.5 gives 0.25.
 */
using UnityEngine;

public class Cigarette : MonoBehaviour
{
	public Light light;

	public void SetGlow(float glow)
	{
		light.intensity = glow * glow;
	}
}

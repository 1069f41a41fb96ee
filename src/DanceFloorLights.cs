/*
 * Tints child lights from the current dance floor texture. OnEnable gathers every AdvancedLight
 * below this object, gives them all one intensity and maps each light's world x/z position to a
 * texture coordinate between the two corner transforms. SetLightColours then samples the texture
 * at those coordinates.
 */
using UnityEngine;

public class DanceFloorLights : MonoBehaviour
{
	private void OnEnable()
	{
		this.lights = base.GetComponentsInChildren<AdvancedLight>();
		this.numLights = this.lights.Length;
		for (int i = 0; i < this.numLights; i++)
		{
			this.lights[i].m_Intensity = this.lightIntensity;
		}
		this.lightUVs = new Vector2[this.numLights];
		this.SetLightUVCoords();
	}

	public void SetLightColours(Texture2D tex)
	{
		for (int i = 0; i < this.numLights; i++)
		{
			// The coordinates are fixed at enable time, so a light that moves afterwards keeps
			// sampling its old spot.
			this.lights[i].m_Color = tex.GetPixelBilinear(this.lightUVs[i].x, this.lightUVs[i].y);
		}
	}

	private void SetLightUVCoords()
	{
		float x = this.lowerLeftCorner.position.x;
		float z = this.lowerLeftCorner.position.z;
		float width = Mathf.Abs(this.upperRightCorner.position.x - x);
		float depth = Mathf.Abs(this.upperRightCorner.position.z - z);
		for (int i = 0; i < this.numLights; i++)
		{
			Vector3 position = this.lights[i].transform.position;
			Vector2 uv;
			// Offsets are divided by the span, so with width 10 a light 5 units in
			// gets u = 0.5, inside the 0..1 range of the floor texture.
			uv.x = (position.x - x) / width;
			uv.y = (position.z - z) / depth;
			this.lightUVs[i] = uv;
		}
	}

	public Transform lowerLeftCorner;

	public Transform upperRightCorner;

	public float lightIntensity = 2f;

	private AdvancedLight[] lights;

	private Vector2[] lightUVs;

	private int numLights;
}

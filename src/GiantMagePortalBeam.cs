/*
 * Aims the beam at the end point and sizes it to the distance; e.g. 50 units gives particle
 * lifetimes of 0.5 and an x scale of 3.5.
 */
using UnityEngine;

public class GiantMagePortalBeam : MonoBehaviour
{
	public void Setup(Vector3 start, Vector3 end)
	{
		base.transform.LookAt(end);
		float distance = PrideTor.Distance(start, end);
		ParticleSystem.MainModule main = this.systems[0].main;
		main.startLifetime = distance * 0.01f;
		main = this.systems[1].main;
		main.startLifetime = distance * 0.01f;
		this.scaledXform.localScale = new Vector3(0.07f * distance, 1f, 1f);
	}

	public ParticleSystem[] systems;

	public Transform scaledXform;
}

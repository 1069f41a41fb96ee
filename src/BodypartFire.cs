/*
 * Drives a fire particle effect on a body part. It caches the child particle system's shape and
 * emission modules, can point the shape at a mesh renderer, and on CleanUp stops emission and
 * destroys the object after two seconds.
 */
using System.Collections;
using UnityEngine;

public class BodypartFire : MonoBehaviour
{
	private ParticleSystem.ShapeModule shapeModule;

	private ParticleSystem.EmissionModule emissionModule;

	private void OnEnable()
	{
		// Module structs act as handles to the particle system, so later changes to these cached
		// copies apply to the live system.
		shapeModule = GetComponentInChildren<ParticleSystem>().shape;
		emissionModule = GetComponentInChildren<ParticleSystem>().emission;
	}

	public void SetMeshRenderer(MeshRenderer meshRenderer)
	{
		// A missing renderer leaves the current shape untouched.
		if (meshRenderer)
		{
			shapeModule.shapeType = ParticleSystemShapeType.MeshRenderer;
			shapeModule.meshRenderer = meshRenderer;
		}
	}

	public void CleanUp()
	{
		emissionModule.enabled = false;
		shapeModule.meshRenderer = null;
		StartCoroutine(DestroyObject());
	}

	private IEnumerator DestroyObject()
	{
		// Counts scaled time, so while time is stopped the object is not destroyed; the two
		// seconds let live particles fade.
		float t = 2f;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		Object.Destroy(base.gameObject);
	}
}

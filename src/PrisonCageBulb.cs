/*
 * Removes this component as soon as it wakes, so its fields have no effect at runtime.
 */
using UnityEngine;

public class PrisonCageBulb : MonoBehaviour
{
	public Renderer lightRenderer;
	public Material onMaterial;
	public Material offMaterial;
	public GameObject lightObject;

	private void Awake()
	{
		Destroy(this);
	}
}

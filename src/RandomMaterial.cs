/*
 * On enable, gives every listed renderer the same randomly picked shared material; the context
 * menu fills the list from child renderers.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour
{
	public Renderer[] renderers;
	public Material[] materialOptions;

	void OnEnable()
	{
		Material material = materialOptions[Random.Range(0, materialOptions.Length)];
		for (int numRenderer = renderers.Length, rendererIndex = 0; rendererIndex < numRenderer; ++rendererIndex)
		{
			renderers[rendererIndex].sharedMaterial = material;
		}
	}

	[ContextMenu("Find Child Renderers")]
	void GetChildRenderers()
	{
		renderers = GetComponentsInChildren<Renderer>();
	}
}

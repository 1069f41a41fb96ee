/*
 * On Awake, puts a replacement into one slot of a renderer's shared materials when onPC is set,
 * then removes this component.
 */
using UnityEngine;

public class ReplaceMaterialOnPlatform : MonoBehaviour
{
	public bool overrideOnXboxSeries;
	public bool overrideOnPS5;
	public Renderer rendererWithMaterial;
	public int materialIndex;
	public Material replacementMaterial;
	public bool onPC = true;
	public bool onPS4 = true;
	public bool onXboxOne = true;
	public bool onSwitch = true;
	public bool onXboxSeries = true;
	public bool onPS5 = true;
	public bool onDefault = true;

	void Awake()
	{

		if (onPC && replacementMaterial && rendererWithMaterial)
		{
			// The copy is edited and assigned back because changing elements of the returned array
			// alone does not update the renderer.
			Material[] rendererMaterials = rendererWithMaterial.sharedMaterials;

			// An index past the end leaves the materials unchanged.
			if (rendererWithMaterial.sharedMaterials.Length > materialIndex)
			{
				rendererMaterials[materialIndex] = replacementMaterial;

				rendererWithMaterial.sharedMaterials = rendererMaterials;
			}
		}

		// Destroy us (Useless component, best to destroy it :-))
		Destroy(this);
	}
}

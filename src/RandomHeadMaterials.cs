/*
 * Picks one random material group on each enable and applies its head, face and wince materials to
 * three renderers.
 */
using UnityEngine;

public class RandomHeadMaterials : MonoBehaviour
{
	[System.Serializable]
	public struct HeadMaterialGroup
	{
		public Material head, face, faceWince;
	}

	public HeadMaterialGroup[] headMaterials;

	public Renderer headMaterial, faceMaterial, faceWinceMaterial;


	void OnEnable()
	{
		// The integer overload of Random.Range excludes its upper bound, so inx is always a valid
		// index.
		int inx = Random.Range(0, headMaterials.Length);

		headMaterial.sharedMaterial 		= headMaterials[inx].head;
		faceMaterial.sharedMaterial 		= headMaterials[inx].face;
		faceWinceMaterial.sharedMaterial 	= headMaterials[inx].faceWince;
	}

}

/*
 * Context-menu helper that assigns one material as the shared material of every renderer in the
 * texture baker's combine list.
 */
using UnityEngine;

public class SetMaterialOnMatBakerList : MonoBehaviour 
{
	public Material mat;
	public MB3_TextureBaker texBaker;

	[ContextMenu("Set Material")]
	void SetMaterial()
	{
		var objs = texBaker.GetObjectsToCombine();
		for(int i = 0; i < objs.Count; ++i)
		{
			var rend = objs[i].GetComponent<Renderer>();
			if (rend)
			{
				rend.sharedMaterial = mat;
			}
		}
	}
}

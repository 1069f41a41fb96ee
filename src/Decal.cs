/*
 * Draws the decal's box in the editor when the object is selected.
 */
using UnityEngine;

public class Decal : MonoBehaviour
{
	public DecalMesh decalMesh;

	public MeshFilter[] testMeshFilters;

	private void Update()
	{
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.matrix = base.transform.localToWorldMatrix;
		// Centred at z 0.5, the unit cube spans z 0 to 1 in local space.
		Gizmos.DrawWireCube(new Vector3(0f, 0f, 0.5f), Vector3.one);
		Gizmos.matrix = Matrix4x4.identity;
	}
}

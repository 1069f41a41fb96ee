/*
 * On Start, builds an eight-vertex mesh of a 90-degree square frustum running along local +Z from
 * nearClipPlane to farClipPlane and gives it to a convex MeshCollider, adding one when none
 * exists. OnDisable destroys the mesh, and OnDrawGizmos draws the centre line and the four corner
 * edges out to the far distance.
 */
using UnityEngine;

public class TestFrustumMesh : MonoBehaviour
{
	public float nearClipPlane = 0.01f;

	public float farClipPlane = 30f;

	private Mesh mesh;

	private Vector3[] vertices;

	private int[] triangles;

	/// <summary>
	/// This is the square root of 3: a normalized (±1, ±1, 1) has a z of 1/sqrt(3), so scaling it
	/// by d times this value puts the corner at depth d, for example farClipPlane 30 gives (±30,
	/// ±30, 30).
	/// </summary>
	private const float AngleSinCornerInv = 1.7320509f;

	private void Start()
	{
		Vector3 topLeftDir = new Vector3(-1f, 1f, 1f).normalized;
		Vector3 topRightDir = new Vector3(1f, 1f, 1f).normalized;
		Vector3 bottomLeftDir = new Vector3(-1f, -1f, 1f).normalized;
		Vector3 bottomRightDir = new Vector3(1f, -1f, 1f).normalized;
		float nearCornerScale = nearClipPlane * 1.7320509f;
		float farCornerScale = farClipPlane * 1.7320509f;
		vertices = new Vector3[8]
		{
			topLeftDir * nearCornerScale,
			topRightDir * nearCornerScale,
			bottomRightDir * nearCornerScale,
			bottomLeftDir * nearCornerScale,
			topLeftDir * farCornerScale,
			topRightDir * farCornerScale,
			bottomRightDir * farCornerScale,
			bottomLeftDir * farCornerScale
		};
		// There are two triangles per face: the near face uses vertices 0 to 3, the far face uses
		// 4 to 7 wound in reverse so it faces the other way, and the four sides follow.
		triangles = new int[36]
		{
			0,
			1,
			2,
			0,
			2,
			3,
			4,
			6,
			5,
			4,
			7,
			6,
			4,
			0,
			3,
			4,
			3,
			7,
			1,
			5,
			6,
			1,
			6,
			2,
			0,
			4,
			5,
			0,
			5,
			1,
			2,
			6,
			7,
			2,
			7,
			3
		};
		mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		vertices = null;
		triangles = null;
		MeshCollider meshCollider = GetComponent<MeshCollider>();
		if (meshCollider == null)
		{
			meshCollider = base.gameObject.AddComponent<MeshCollider>();
		}
		meshCollider.convex = true;
		meshCollider.sharedMesh = mesh;
		meshCollider.convex = true;
	}

	private void OnDisable()
	{
		if (mesh)
		{
			Object.DestroyImmediate(mesh);
		}
	}

	private void OnDrawGizmos()
	{
		Vector3 topLeftDir = new Vector3(-1f, 1f, 1f).normalized;
		Vector3 topRightDir = new Vector3(1f, 1f, 1f).normalized;
		Vector3 bottomLeftDir = new Vector3(-1f, -1f, 1f).normalized;
		Vector3 bottomRightDir = new Vector3(1f, -1f, 1f).normalized;
		// Sin(0.6154797) is about 0.57735, so rayLength is about farClipPlane*1.7320509. That makes
		// these lines reach the same far corners as the mesh.
		float rayLength = farClipPlane / Mathf.Sin(0.6154797f);
		Gizmos.DrawLine(default(Vector3), Vector3.forward * farClipPlane);
		Gizmos.DrawLine(default(Vector3), topLeftDir * rayLength);
		Gizmos.DrawLine(default(Vector3), topRightDir * rayLength);
		Gizmos.DrawLine(default(Vector3), bottomLeftDir * rayLength);
		Gizmos.DrawLine(default(Vector3), bottomRightDir * rayLength);
	}
}

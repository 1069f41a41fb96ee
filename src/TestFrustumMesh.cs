using UnityEngine;

public class TestFrustumMesh : MonoBehaviour
{
	public float nearClipPlane = 0.01f;

	public float farClipPlane = 30f;

	private Mesh mesh;

	private Vector3[] vertices;

	private int[] triangles;

	private const float AngleSinCornerInv = 1.7320509f;

	private void Start()
	{
		Vector3 normalized = new Vector3(-1f, 1f, 1f).normalized;
		Vector3 normalized2 = new Vector3(1f, 1f, 1f).normalized;
		Vector3 normalized3 = new Vector3(-1f, -1f, 1f).normalized;
		Vector3 normalized4 = new Vector3(1f, -1f, 1f).normalized;
		// Scaling the unit diagonal (1,1,1)/|(1,1,1)| by d*1.7320509 gives (d,d,d). With near 0.01
		// and far 30, the corners are (±0.01,±0.01,0.01) and (±30,±30,30), which is a 90-degree
		// square frustum.
		float num = nearClipPlane * 1.7320509f;
		float num2 = farClipPlane * 1.7320509f;
		vertices = new Vector3[8]
		{
			normalized * num,
			normalized2 * num,
			normalized4 * num,
			normalized3 * num,
			normalized * num2,
			normalized2 * num2,
			normalized4 * num2,
			normalized3 * num2
		};
		// There are 12 triangles: near, far, left, right, top, bottom.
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
		// The mesh holds its own arrays, so the fields are cleared after they are assigned.
		vertices = null;
		triangles = null;
		MeshCollider meshCollider = GetComponent<MeshCollider>();
		if (meshCollider == null)
		{
			meshCollider = base.gameObject.AddComponent<MeshCollider>();
		}
		// A MeshCollider needs convex set to true for trigger or non-kinematic use.
		meshCollider.convex = true;
		meshCollider.sharedMesh = mesh;
		meshCollider.convex = true;
	}

	private void OnDisable()
	{
		if ((bool)mesh)
		{
			Object.DestroyImmediate(mesh);
		}
	}

	private void OnDrawGizmos()
	{
		Vector3 normalized = new Vector3(-1f, 1f, 1f).normalized;
		Vector3 normalized2 = new Vector3(1f, 1f, 1f).normalized;
		Vector3 normalized3 = new Vector3(-1f, -1f, 1f).normalized;
		Vector3 normalized4 = new Vector3(1f, -1f, 1f).normalized;
		// Sin(0.6154797) is about 0.57735, so num is about farClipPlane*1.7320509. That makes
		// these lines reach the same far corners as the mesh.
		float num = farClipPlane / Mathf.Sin(0.6154797f);
		Gizmos.DrawLine(default(Vector3), Vector3.forward * farClipPlane);
		Gizmos.DrawLine(default(Vector3), normalized * num);
		Gizmos.DrawLine(default(Vector3), normalized2 * num);
		Gizmos.DrawLine(default(Vector3), normalized3 * num);
		Gizmos.DrawLine(default(Vector3), normalized4 * num);
	}
}

/*
 * Every frame, including in edit mode, logs whether testCollider's bounds touch a 90-degree square
 * frustum placed at this transform; the 180-degree turn about Y makes the projection's -Z view
 * face the transform's forward.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestFrustum : MonoBehaviour
{
	public Collider testCollider;

	private void Update()
	{
		if (testCollider)
		{
			Bounds bounds = testCollider.bounds;
			Quaternion flippedRotation = base.transform.rotation * Quaternion.Euler(0f, 180f, 0f);
			Matrix4x4 worldToFrustum = Matrix4x4.TRS(base.transform.position, flippedRotation, Vector3.one).inverse;
			if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(Matrix4x4.Perspective(90f, 1f, 0.01f, 100f) * worldToFrustum), bounds))
			{
				Debug.Log("Inside");
			}
			else
			{
				Debug.Log("Outside");
			}
		}
	}
}

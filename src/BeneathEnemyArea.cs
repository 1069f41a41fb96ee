/*
 * Marks a box region for enemies. On enable it caches a world-space Bounds from position and
 * scale, and IsPointInsideArea tests points against that cached box. It samples random points the
 * same way Area does and draws a green cube in the editor.
 */
using System;
using UnityEngine;

public class BeneathEnemyArea : MonoBehaviour
{
	protected virtual void OnEnable()
	{
		this.SetupBounds();
	}

	public void SetupBounds()
	{
		// A noticeable x component in forward means the object is turned about 90 degrees, so x
		// and z scale are swapped to keep the box matching; scale (2,1,8) facing +x gives bounds
		// size (8,1,2).
		if (Mathf.Abs(base.transform.forward.x) > 0.1f)
		{
			Vector3 localScale = base.transform.localScale;
			float x = localScale.x;
			localScale.x = localScale.z;
			localScale.z = x;
			this.bounds = new Bounds(base.transform.position, localScale);
			return;
		}
		this.bounds = new Bounds(base.transform.position, base.transform.localScale);
	}

	public void OnValidate()
	{
		// Inspector edits reset rotation so the object stays world-aligned like the Bounds used
		// for point tests.
		base.transform.rotation = Quaternion.identity;
	}

	public virtual Vector3 GetRandomPosition()
	{
		float d = base.transform.localScale.x * 0.5f;
		float d2 = base.transform.localScale.y * 0.5f;
		float d3 = base.transform.localScale.z * 0.5f;
		return base.transform.position + base.transform.right * UnityEngine.Random.Range(-d, d) + base.transform.up * UnityEngine.Random.Range(-d2, d2) + base.transform.forward * UnityEngine.Random.Range(-d3, d3);
	}

	public virtual Vector3 GetRandomPositionXZ()
	{
		float d = base.transform.localScale.x * 0.5f;
		float d2 = base.transform.localScale.z * 0.5f;
		return base.transform.position + base.transform.right * UnityEngine.Random.Range(-d, d) + base.transform.forward * UnityEngine.Random.Range(-d2, d2);
	}

	public virtual bool IsPointInsideArea(Vector3 point)
	{
		// Reads the cached bounds, so moving or scaling the object changes nothing until
		// SetupBounds runs again.
		return this.bounds.Contains(point);
	}

	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = BeneathEnemyArea.gizmoColor;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.DrawCube(Vector3.zero, Vector3.one);
		Gizmos.matrix = Matrix4x4.identity;
	}

	protected static Color gizmoColor = new Color(0.2f, 0.7f, 0.1f, 0.3f);

	private Bounds bounds;
}

/*
 * Picks random points inside the box set by this object's position, rotation and scale, and draws
 * that box as a translucent cube when selected in the editor.
 */
using System;
using UnityEngine;

public class Area : MonoBehaviour
{
	protected static Color gizmoColor = new Color(0.7f, 0.3f, 0.1f, 0.3f);

	public virtual Vector3 GetRandomPosition()
	{
		// Half the scale on each axis is the half-extent, so a scale of 4 on x gives offsets from
		// -2 to 2 along the object's own right axis.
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

	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Area.gizmoColor;
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.DrawCube(Vector3.zero, Vector3.one);
		Gizmos.matrix = Matrix4x4.identity;
	}
}

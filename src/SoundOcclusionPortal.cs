/*
 * A zone variant used as a portal between zones: it caches the center of its bounds and refreshes
 * that center after every base bounds update. In the editor its gizmo draws its own box and the
 * box of each zone listed in touchingZoneIDs.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SoundOcclusionPortal : SoundOcclusionZone
{
	[System.NonSerialized]
	public int calculationIndex;

	private Vector3 centerPosition = Vector3.zero;
	public Vector3 CenterPosition => centerPosition;
	protected override void OnEnable()
	{
		// Replaces the base OnEnable without calling it, so the collider is not made a trigger, no
		// counts are set and IsMergedWith finds no match on a portal; bounds are read before the
		// collider is disabled.
		Collider col = GetComponent<Collider>();
		triggerBounds = col.bounds;
		centerPosition = triggerBounds.center;
		col.enabled = false;
	}

	public override void UpdateBounds()
	{
		base.UpdateBounds();
		centerPosition = triggerBounds.center;
	}

	public override void UpdateBoundsReenableIfReqiured()
	{
		base.UpdateBoundsReenableIfReqiured();
		centerPosition = triggerBounds.center;
	}

	public override void UpdateBounds(Vector3 center, Vector3 size)
	{
		base.UpdateBounds(center, size);
		centerPosition = triggerBounds.center;
	}

	public override void UpdateBoundsSize(Vector3 size)
	{
		base.UpdateBoundsSize(size);
		centerPosition = triggerBounds.center;
	}

	private void OnDrawGizmosSelected()
	{
		Collider col = GetComponent<Collider>();
		Gizmos.color = new Color(0.1f, 2.0f, 1.0f, 0.5f);
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawCube(((BoxCollider)col).center, ((BoxCollider)col).size);
		Gizmos.DrawCube(((BoxCollider)col).center, -((BoxCollider)col).size);

		Gizmos.matrix = Matrix4x4.identity;

		SoundOcclusionManager som = null;
		if (!Application.isPlaying)
		{
			som = FindObjectOfType<SoundOcclusionManager>();
		}

		for (int i = 0; i < touchingZoneIDs.Length; i++)
		{
			SoundOcclusionZone portal;

			if (Application.isPlaying)
			{
				// Here touchingZoneIDs index zones, taken from the static table at play time and
				// from the scene's manager in the editor.
				portal = SoundOcclusionManager.zones[touchingZoneIDs[i]];
			}
			else
			{
				portal = som.levelZones[touchingZoneIDs[i]];
			}

			if (portal == null) continue;

			col = portal.GetComponent<BoxCollider>();
			Gizmos.color = new Color(1.0f, 0.6f, 0.0f, 0.3f);
			Gizmos.matrix = portal.transform.localToWorldMatrix;
			Gizmos.DrawCube(((BoxCollider)col).center, ((BoxCollider)col).size);
			Gizmos.DrawCube(((BoxCollider)col).center, -((BoxCollider)col).size);

			Gizmos.matrix = Matrix4x4.identity;
		}
	}
}

/*
 * Claims network ownership of synced rigidbodies near this object. Setup adds a trigger sphere.
 * Each synced body entering it gets TakeOwnership with ownershipTime. When a tracked body leaves
 * while still owned locally, its time is cut to reducedOwnershipTime. Outside multiplayer the
 * GameObject is destroyed on enable.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetPhysicsOwnTrigger : MonoBehaviour
{
	private bool doDestroy;

	private float destroyAtTime = -1f;

	private float ownershipTime = 30f;

	private float reducedOwnershipTime = 3f;

	private SphereCollider sphereCollider;

	/// <summary>
	/// Only bodies listed here get the shorter time on exit. A body with several colliders is added
	/// once per entering collider.
	/// </summary>
	private List<Rigidbody> rbodies = new List<Rigidbody>(80);

	private void OnEnable()
	{
		if (!NetworkManager.IsMultiplayer)
		{
			Object.Destroy(base.gameObject);
			base.enabled = false;
		}
	}

	private void OnDestroy()
	{
		if (sphereCollider)
		{
			Object.Destroy(sphereCollider);
		}
	}

	public void Setup(float range, float ownTime, float ownTimeExit, float destroyTime)
	{
		sphereCollider = base.gameObject.AddComponent<SphereCollider>();
		sphereCollider.radius = range;
		sphereCollider.isTrigger = true;
		doDestroy = destroyTime > 0f;
		// Uses real time, so Time.timeScale does not affect it. For example, destroyTime 5 at
		// realtime 100 means removal at or after 105.
		destroyAtTime = Time.realtimeSinceStartup + destroyTime;
		ownershipTime = ownTime;
		reducedOwnershipTime = ownTimeExit;
	}

	private void LateUpdate()
	{
		if (doDestroy && Time.realtimeSinceStartup >= destroyAtTime)
		{
			// Removes only this component, and OnDestroy then removes the sphere it added.
			Object.Destroy(this);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!NetworkManager.IsMultiplayer)
		{
			return;
		}
		Rigidbody attachedRigidbody = other.attachedRigidbody;
		if (attachedRigidbody)
		{
			JALVIRIOSyncRigidbody syncRigidbody = attachedRigidbody.GetComponent<JALVIRIOSyncRigidbody>();
			if (syncRigidbody && syncRigidbody.isActive)
			{
				syncRigidbody.TakeOwnership(ownershipTime, false);
				rbodies.Add(attachedRigidbody);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (!NetworkManager.IsMultiplayer)
		{
			return;
		}
		Rigidbody attachedRigidbody = other.attachedRigidbody;
		if (attachedRigidbody && rbodies.Contains(attachedRigidbody))
		{
			JALVIRIOSyncRigidbody syncRigidbody = attachedRigidbody.GetComponent<JALVIRIOSyncRigidbody>();
			if (syncRigidbody && syncRigidbody.isActive && syncRigidbody.OwnedByLocalPlayer())
			{
				syncRigidbody.ChangeOwnTime(reducedOwnershipTime);
			}
			rbodies.Remove(attachedRigidbody);
		}
	}
}

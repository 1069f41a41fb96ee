/*
 * Runs the shared per-frame upkeep for voxel elements and breaks elements into physics-driven
 * pieces. The static late-update pass does several jobs in order. It tops up a pool of pre-built
 * elements and advances regeneration. It drains the recreate queue, running extra passes while
 * work lands in the alternate list. It moves a round-robin cursor through spatial partition
 * updates and periodically resets modified block bounds. Explosion entry points replicate to
 * peers, then group blocks into chunks by sampling a shared Voronoi table and split them through
 * SeparateChunks. AddPhysics reads static explosion fields that DoExplodeIntoChunks sets before
 * separating and zeroes afterwards; outside that window it falls back to the latest hit force.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Steps run in a fixed order: pool top-up, regeneration, recreate drain, spatial partition
	/// sweep, timed bounds reset, multiplayer blank packet, buffer consolidation, then common-mesh
	/// cleanup.
	/// </summary>
	public static void LateUpdateVoxelElements()
	{
		bool isSinglePlayerOrHost = NetworkManager.IsSinglePlayerOrHost;
		VoxelElement.CacheVoxelElementObjectsAddedLastFrame = 0;
		// At most one pooled element is created per call, so the pool fills gradually up to 100
		// rather than all at once.
		if (VoxelElement.CacheVoxelElementObjectsCount < 100)
		{
			// The parent is found by name first, so an existing cache parent in the scene is
			// reused instead of duplicated.
			if (VoxelElement.CacheVoxelElementObjectsParent == null)
			{
				GameObject cacheParentObject = GameObject.Find("CacheVoxelElementParent");
				if (cacheParentObject)
				{
					VoxelElement.CacheVoxelElementObjectsParent = cacheParentObject.transform;
				}
				else
				{
					VoxelElement.CacheVoxelElementObjectsParent = new GameObject("CacheVoxelElementParent").transform;
				}
			}
			VoxelElement cachedElement = UnityEngine.Object.Instantiate<GameObject>(EntityManager.Instance.voxelElementPrefabMeshCollider).GetComponent<VoxelElement>();
			cachedElement.transform.SetParent(VoxelElement.CacheVoxelElementObjectsParent);
			VoxelElement.CacheVoxelElementObjects.Enqueue(cachedElement);
			VoxelElement.CacheVoxelElementObjectsAddedLastFrame++;
			VoxelElement.CacheVoxelElementObjectsCount++;
		}
		// Entries whose UpdateRegen returns false are removed in place. Both count and i step back
		// so the element that shifts into the freed slot is not skipped. For example, with
		// [A,B,C], B fails at i=1, count becomes 2 and i returns to 0. The next iteration then
		// visits C at index 1.
		int count = VoxelElement.VoxelElementsToRegenerate.Count;
		for (int i = 0; i < count; i++)
		{
			if (!VoxelElement.VoxelElementsToRegenerate[i].UpdateRegen())
			{
				VoxelElement.VoxelElementsToRegenerate.RemoveAt(i);
				count--;
				i--;
			}
		}
		// The flag marks the drain as in progress. The loop only runs another pass when
		// HasVoxelElementInAltRecreateList is raised and VoxelElementsToRecreateAlt holds the new
		// work.
		VoxelElement.HasVoxelElementInAltRecreateList = false;
		VoxelElement.IsInRecreationLoop = true;
		int extraPasses = 0;
		for (;;)
		{
			// Count is captured at the start of each pass, so only entries present then are
			// visited before Clear empties the list.
			int numToRecreate = VoxelElement.VoxelElementsToRecreate.Count;
			for (int j = 0; j < numToRecreate; j++)
			{
				VoxelElement voxelElement = VoxelElement.VoxelElementsToRecreate[j];
				// Null, inactive and destroyed elements are skipped but still cleared from the
				// list below.
				if (voxelElement != null && voxelElement.isActiveAndEnabled && !voxelElement.destroyed)
				{
					voxelElement.DoLateUpdate(isSinglePlayerOrHost);
					if (voxelElement.RequiresModifiedReset())
					{
						// Collected here and reset in bulk by the timed block further down, at
						// most once every two seconds.
						VoxelElement.VoxelElementsToResetModified.Add(voxelElement);
					}
				}
			}
			VoxelElement.VoxelElementsToRecreate.Clear();
			if (!VoxelElement.HasVoxelElementInAltRecreateList)
			{
				break;
			}
			// Work queued during the pass becomes the next pass's list, and the alternate list and
			// flag are reset for that pass.
			VoxelElement.VoxelElementsToRecreate.AddRange(VoxelElement.VoxelElementsToRecreateAlt);
			VoxelElement.VoxelElementsToRecreateAlt.Clear();
			VoxelElement.HasVoxelElementInAltRecreateList = false;
			extraPasses++;
			// Passes are not capped. The error is logged only once, when the second extra pass has
			// been queued, and later passes are not reported.
			if (extraPasses == 2)
			{
				Debug.LogError("Probably something bad and recursive");
			}
		}
		VoxelElement.IsInRecreationLoop = false;
		VoxelElement.HasVoxelElementInAltRecreateList = false;
		int numAllElements = VoxelElement.AllVoxelElements.Count;
		// Each frame inspects at most VoxelElementsToCheckPerFrame elements. Scanning also stops
		// early once 100 of them report a successful partition update, so large lists are spread
		// across frames.
		int maxToCheck = Mathf.Min(VoxelElement.VoxelElementsToCheckPerFrame, numAllElements);
		int maxUpdates = Mathf.Min(100, numAllElements);
		// Threshold handed to SpatialPartitioning.UpdateVoxelElement: the current time minus
		// ClearAfterTime.
		float spatialPartitionThatHaveNotBeenUpdatedForTime = Time.time - VoxelElement.ClearAfterTime;
		int numUpdated = 0;
		for (int k = 0; k < maxToCheck; k++)
		{
			if (numUpdated >= maxUpdates)
			{
				break;
			}
			if (numAllElements <= 0)
			{
				break;
			}
			// A negative cursor stops the sweep for the frame, and nothing here moves it back into
			// range.
			if (VoxelElement.AllVoxelElementsUpdateIndex < 0)
			{
				break;
			}
			// The cursor wraps when the list has shrunk or the end is reached. For example, with
			// 50 elements a cursor of 50 restarts at 0.
			if (VoxelElement.AllVoxelElementsUpdateIndex >= numAllElements)
			{
				VoxelElement.AllVoxelElementsUpdateIndex = 0;
			}
			VoxelElement partitionElement = VoxelElement.AllVoxelElements[VoxelElement.AllVoxelElementsUpdateIndex];
			// Null elements, opted-out elements and elements with a living enemy are passed over,
			// but the cursor still advances past them.
			if (partitionElement && !partitionElement.dontSpatialPartition && !partitionElement.hasAliveEnemy)
			{
				Transform elementTransform = partitionElement.transform;
				// Only updates that return true count toward the maxUpdates budget.
				if (SpatialPartitioning.UpdateVoxelElement(partitionElement, elementTransform.position, elementTransform.rotation, spatialPartitionThatHaveNotBeenUpdatedForTime))
				{
					numUpdated++;
				}
			}
			VoxelElement.AllVoxelElementsUpdateIndex++;
		}
		// Resets are batched, so elements queued across roughly two seconds of frames are reset
		// together.
		if (Time.time > VoxelElement.LastModifiedResetTime + 2f)
		{
			int numToReset = VoxelElement.VoxelElementsToResetModified.Count;
			if (numToReset > 0)
			{
				for (int l = 0; l < numToReset; l++)
				{
					VoxelElement resetElement = VoxelElement.VoxelElementsToResetModified[l];
					if (resetElement != null && resetElement.isActiveAndEnabled)
					{
						resetElement.ResetModifiedBlockBounds();
					}
				}
				VoxelElement.VoxelElementsToResetModified.Clear();
			}
			// The timestamp advances even when nothing was queued, so the next reset waits another
			// two seconds.
			VoxelElement.LastModifiedResetTime = Time.time;
		}
		if (NetworkManager.IsMultiplayer)
		{
			// Sent every frame while in multiplayer, independent of whether anything changed.
			NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others, null);
		}
		if (VoxelElement.BlocksBufferSpacesUpdated)
		{
			VoxelElement.ConsolidateBlocksBufferSpaces();
		}
		VoxelElementMeshCombined.RemoveUnusedCommonMeshes();
	}

	/// <summary>
	/// Performs only the recreate drain from LateUpdateVoxelElements, with no pool, regeneration,
	/// partition or reset work. It does nothing outside play mode. Unlike the main pass, it does
	/// not skip elements flagged destroyed.
	/// </summary>
	public static void LateUpdateVoxelElements2()
	{
		bool isSinglePlayerOrHost = NetworkManager.IsSinglePlayerOrHost;
		if (!Application.isPlaying)
		{
			return;
		}
		VoxelElement.HasVoxelElementInAltRecreateList = false;
		VoxelElement.IsInRecreationLoop = true;
		int extraPasses = 0;
		for (;;)
		{
			int count = VoxelElement.VoxelElementsToRecreate.Count;
			for (int i = 0; i < count; i++)
			{
				VoxelElement voxelElement = VoxelElement.VoxelElementsToRecreate[i];
				if (voxelElement != null && voxelElement.isActiveAndEnabled)
				{
					voxelElement.DoLateUpdate(isSinglePlayerOrHost);
					if (voxelElement.RequiresModifiedReset())
					{
						VoxelElement.VoxelElementsToResetModified.Add(voxelElement);
					}
				}
			}
			VoxelElement.VoxelElementsToRecreate.Clear();
			if (!VoxelElement.HasVoxelElementInAltRecreateList)
			{
				break;
			}
			VoxelElement.VoxelElementsToRecreate.AddRange(VoxelElement.VoxelElementsToRecreateAlt);
			VoxelElement.VoxelElementsToRecreateAlt.Clear();
			VoxelElement.HasVoxelElementInAltRecreateList = false;
			extraPasses++;
			if (extraPasses == 2)
			{
				Debug.LogError("Probably something bad and recursive");
			}
		}
		VoxelElement.IsInRecreationLoop = false;
		VoxelElement.HasVoxelElementInAltRecreateList = false;
	}

	/// <summary>
	/// In single player the extras separate locally. In multiplayer with extras, the host separates
	/// them and tells the others with argument 0. A client instead asks the host with argument 1
	/// and separates only when the host's reply arrives. With no extras the element is simply
	/// marked as separated.
	/// </summary>
	public void SeparateExtraObjects()
	{
		if (NetworkManager.IsSinglePlayer)
		{
			this.DoSeparateExtraObjects(0);
			return;
		}
		if (this.extraObjectInstances != null && this.extraObjectInstances.Count > 0)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				this.DoSeparateExtraObjects(0);
				if (this.tnObject)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_VoxelObjectSeparateExtraObjects, new object[]
					{
						(byte)0
					});
				}
			}
			else if (this.tnObject)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, this.tnObject, PTTRNet.RFC_VoxelObjectSeparateExtraObjects, new object[]
				{
					(byte)1
				});
			}
		}
		else
		{
			// Marks the work as done so later DoSeparateExtraObjects calls return at once.
			this.hasSeparatedExtraObjects = true;
		}
	}

	/// <summary>
	/// Argument 1 marks a request forwarded by a client. The host then rebroadcasts with 0 to every
	/// other peer, including the requester, so all peers end up separating.
	/// </summary>
	[TNet.RFC(84)]
	private void DoSeparateExtraObjects(byte fromClient = 0)
	{
		// This guard makes repeated calls and echoed messages harmless; each element separates its
		// extras once.
		if (this.hasSeparatedExtraObjects)
		{
			return;
		}
		if (NetworkManager.IsMultiplayerAndHost && fromClient == 1)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_VoxelObjectSeparateExtraObjects, new object[]
			{
				(byte)0
			});
		}
		// Set before the loop, so a re-entrant call during separation returns immediately.
		this.hasSeparatedExtraObjects = true;
		if (this.extraObjectInstances != null)
		{
			int count = this.extraObjectInstances.Count;
			for (int i = 0; i < count; i++)
			{
				GameObject extraObjectInstance = this.extraObjectInstances[i];
				// extraObjects is indexed in step with extraObjectInstances. Only non-voxel extras
				// marked removeOnHit are released.
				if (extraObjectInstance && !this.extraObjects[i].extraEnemyObject.isVoxelObject && this.extraObjects[i].extraEnemyObject.removeOnHit)
				{
					Collider[] extraColliders = extraObjectInstance.GetComponentsInChildren<Collider>();
					int colliderCount = extraColliders.Length;
					for (int j = 0; j < colliderCount; j++)
					{
						// Colliders are enabled and rigidbodies made dynamic so the freed extra
						// falls as its own physics object.
						extraColliders[j].enabled = true;
					}
					Rigidbody[] extraRigidbodies = extraObjectInstance.GetComponentsInChildren<Rigidbody>();
					int rigidbodyCount = extraRigidbodies.Length;
					for (int k = 0; k < rigidbodyCount; k++)
					{
						extraRigidbodies[k].isKinematic = false;
						if (NetworkManager.IsMultiplayer)
						{
							// In multiplayer the sync component is switched on so the now-moving
							// body is kept in step across peers.
							JALVIRIOSyncRigidbody syncRigidbody = extraRigidbodies[k].GetComponent<JALVIRIOSyncRigidbody>();
							if (syncRigidbody)
							{
								syncRigidbody.isActive = true;
							}
						}
					}
					// Detaching prevents the extra from following the element's transform after it
					// is released.
					extraObjectInstance.transform.parent = null;
				}
			}
		}
	}

	/// <summary>
	/// The effect is applied locally first. It is broadcast only when sync is true, so received
	/// messages call DoShock directly and are not echoed back.
	/// </summary>
	public void Shock(float shockTime = 2.3f, bool sync = true)
	{
		this.DoShock(shockTime);
		if (sync && NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_ShockVoxelObject, new object[]
			{
				shockTime
			});
		}
	}

	[TNet.RFC(89)]
	private void DoShock(float shockTime)
	{
		// An active shock with an existing skeleton only has its timer refreshed. Otherwise a
		// child object carrying DrawSkeletonVE is created at the element's local origin.
		if (this.shockTime > 0f && this.drawSkeleton)
		{
			this.shockTime = shockTime;
			return;
		}
		GameObject skeletonObject = new GameObject();
		skeletonObject.transform.parent = base.transform;
		skeletonObject.transform.localPosition = Vector3.zero;
		skeletonObject.transform.localRotation = Quaternion.identity;
		this.drawSkeleton = skeletonObject.AddComponent<DrawSkeletonVE>();
		this.drawSkeleton.voxelElement = this;
		this.shockTime = shockTime;
	}

	/// <summary>
	/// Free debris that is dynamic and more than 10 units below the lowest navmesh height is
	/// destroyed instead of frozen. For example, with the lowest height at 0, a piece at y = -12
	/// gives -12 &lt; -10 and is destroyed.
	/// </summary>
	public void DisableProximityCollision()
	{
		this.proximityCollisionEnabled = false;
		bool hasRigidbody = this.thisRigidbody != null;
		if (!this.hasAliveEnemy)
		{
			if (hasRigidbody && !this.thisRigidbody.isKinematic && base.transform.position.y - Level.GetLowestNavMeshHeight(false) < -10f)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
		}
		// Non-enemy bodies are frozen kinematic, while living managed enemies switch to their
		// capsule collider.
		if (!this.hasAliveEnemy && hasRigidbody)
		{
			this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
			this.thisRigidbody.isKinematic = true;
		}
		else if (this.hasAliveEnemy && this.manageEnemy)
		{
			this.enemy.SetCapsuleCollider(true);
		}
		// The mesh collider takes precedence; the box collider is only touched when there is no
		// mesh collider.
		if (this.thisMeshCollider)
		{
			this.thisMeshCollider.enabled = false;
			return;
		}
		if (this.thisBoxCollider)
		{
			this.thisBoxCollider.enabled = false;
		}
	}

	/// <summary>
	/// Reverses DisableProximityCollision. It also rebuilds the collision mesh if an update is
	/// pending.
	/// </summary>
	public void EnableProximityCollision()
	{
		this.proximityCollisionEnabled = true;
		if (!this.hasAliveEnemy && this.thisRigidbody)
		{
			this.thisRigidbody.isKinematic = false;
		}
		else if (this.hasAliveEnemy && this.manageEnemy)
		{
			this.enemy.SetCapsuleCollider(false);
		}
		if (this.thisMeshCollider)
		{
			this.thisMeshCollider.enabled = true;
		}
		else if (this.thisBoxCollider)
		{
			this.thisBoxCollider.enabled = true;
		}
		if (this.requiresCollisionMeshUpdate)
		{
			this.UpdateCollisionMesh();
		}
		// Records the active block count at which the collider was last brought up to date.
		this.numBlocksWhenLastUpdatedMeshCollider = this.numActiveBlocks;
	}

	/// <summary>
	/// A forced call bypasses the once-only guard without setting addedPhysics, so a later normal
	/// call still runs.
	/// </summary>
	public void AddPhysics(bool force = false)
	{
		if (this.addedPhysics && !force)
		{
			return;
		}
		if (!force)
		{
			this.addedPhysics = true;
		}
		this.lockToParent = false;
		if (this.thisMeshCollider)
		{
			this.thisMeshCollider.enabled = true;
		}
		else if (this.thisBoxCollider)
		{
			this.thisBoxCollider.enabled = true;
		}
		// An existing rigidbody on the object is reused unless addOwnRigidbody is set. Otherwise a
		// new one is added with rigbodyMass.
		if (this.thisRigidbody == null)
		{
			if (this.addOwnRigidbody)
			{
				this.thisRigidbody = base.gameObject.AddComponent<Rigidbody>();
				this.thisRigidbody.mass = this.rigbodyMass;
			}
			else
			{
				this.thisRigidbody = base.GetComponent<Rigidbody>();
				if (!this.thisRigidbody)
				{
					this.thisRigidbody = base.gameObject.AddComponent<Rigidbody>();
					this.thisRigidbody.mass = this.rigbodyMass;
				}
			}
		}
		this.thisRigidbody.constraints = RigidbodyConstraints.None;
		this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
		// The body stays kinematic for now; the coroutines started below make it dynamic after the
		// next fixed update.
		this.thisRigidbody.isKinematic = true;
		this.thisRigidbody.useGravity = true;
		// The sound is retriggered only for pieces of six or more blocks. All three branches make
		// the same call.
		if (this.numActiveBlocks >= 6)
		{
			if (this.severed)
			{
				this.ReTriggerBodypartSoundTrigger();
			}
			else if (this.bodyPart && this.bodyPart.enemy)
			{
				this.ReTriggerBodypartSoundTrigger();
			}
			else
			{
				this.ReTriggerBodypartSoundTrigger();
			}
		}
		// A positive ExplosionForceMax means this call happens inside DoExplodeIntoChunks. A
		// random force in the min–max range is then applied, and otherwise the last recorded hit
		// point and force are used.
		if (VoxelElement.ExplosionForceMax > 0f)
		{
			base.StartCoroutine(this.SetNotKinematic(UnityEngine.Random.Range(VoxelElement.ExplosionForceMin, VoxelElement.ExplosionForceMax), VoxelElement.ExplosionPosition, VoxelElement.ExplosionRadius, VoxelElement.ExplosionUpwardsModifier));
		}
		else
		{
			base.StartCoroutine(this.SetNotKinematicWithForceAtPoint(this.mostRecentHitPoint, this.mostRecentHitForce));
		}
		this.addPhysicsTime = Time.time;
		// Registers the element with the player's nearby trigger for nearby-physics handling.
		if (CharacterManager.player)
		{
			CharacterManager.player.nearbyEnemyTrigger.AddVoxelElement(this);
		}
		if (this.teleporterFadeOnSeparation)
		{
			this.TeleporterFadeAndDestroy();
		}
	}

	/// <summary>
	/// Backdates addPhysicsTime by subTime and registers with the player's nearby trigger without
	/// adding physics.
	/// </summary>
	public void SetForceTempPhysicsCollision(float subTime = 0f)
	{
		this.addPhysicsTime = Time.time - subTime;
		if (CharacterManager.player)
		{
			CharacterManager.player.nearbyEnemyTrigger.AddVoxelElement(this);
		}
	}

	/// <summary>
	/// Waits one fixed step, then makes the body dynamic unless it is stuck or its rigidbody is
	/// gone.
	/// </summary>
	private IEnumerator SetNotKinematic(float explosionForce, Vector3 explosionPosition, float explosionRadius, float explosionUpwardsModifier)
	{
		yield return new WaitForFixedUpdate();
		if (!this.stuck && this.thisRigidbody != null)
		{
			this.thisRigidbody.isKinematic = false;
			this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			if (explosionForce > 0f)
			{
				float t = UnityEngine.Random.value;
				// The force is lerped from the full value down to 20% by t squared, so it is
				// biased toward strong pushes. For example, t = 0.5 gives t² = 0.25 and a force of
				// F - 0.8F × 0.25 = 0.8F.
				float force = Mathf.LerpUnclamped(explosionForce, explosionForce * 0.2f, t * t);
				this.thisRigidbody.AddExplosionForce(force, explosionPosition, explosionRadius, explosionUpwardsModifier);
			}
		}
		yield break;
	}

	private IEnumerator SetNotKinematicWithForceAtPoint(Vector3 point, Vector3 force)
	{
		yield return new WaitForFixedUpdate();
		if (!this.stuck && this.thisRigidbody != null)
		{
			this.thisRigidbody.isKinematic = false;
			this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			float magnitude = force.magnitude;
			// The force is capped at magnitude 20 while keeping its direction. For example,
			// (30,40,0) has magnitude 50 and becomes (12,16,0).
			if (magnitude > 20f)
			{
				force /= magnitude;
				force *= 20f;
			}
			this.thisRigidbody.AddForceAtPosition(force, point);
		}
		yield break;
	}

	/// <summary>
	/// Same delayed switch to dynamic, but the velocities are set directly instead of applying a
	/// force.
	/// </summary>
	private IEnumerator SetNotKinematicWithForce(Vector3 velocity, Vector3 angularVelocity)
	{
		yield return new WaitForFixedUpdate();
		if (!this.stuck && this.thisRigidbody != null)
		{
			this.thisRigidbody.isKinematic = false;
			this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			this.thisRigidbody.velocity = velocity;
			this.thisRigidbody.angularVelocity = angularVelocity;
		}
		yield break;
	}

	public void IgnoreOthers(float time)
	{
		base.StartCoroutine(this.IgnoreOthersRoutine(time));
	}

	/// <summary>
	/// Counts down by frame delta time. A time of zero or less switches the layer at once, inside
	/// the starting call.
	/// </summary>
	private IEnumerator IgnoreOthersRoutine(float time)
	{
		while (time > 0f)
		{
			time -= Time.deltaTime;
			yield return null;
		}
		base.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
		if (this.extraObjectInstances != null)
		{
			int numExtraObjects = this.extraObjectInstances.Count;
			for (int i = 0; i < numExtraObjects; i++)
			{
				VoxelElement voxelElement;
				// Extras that are voxel elements themselves are moved to the same layer as this
				// element.
				if (this.extraObjectInstances[i] && VoxelElement.GetVoxelElementFromGameObject(this.extraObjectInstances[i].gameObject, out voxelElement))
				{
					voxelElement.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
				}
			}
		}
		yield break;
	}

	private bool IsMPSeveredOrDeadElement()
	{
		// True when any link to a living, networked, attached enemy is missing: a clone, no
		// network object, severed, no body part or enemy, or a dead enemy.
		return this.isClone || this.tnObject == null || this.severed || this.bodyPart == null || this.bodyPart.enemy == null || this.bodyPart.enemy.isDead;
	}

	/// <summary>
	/// Works depth-first through connections. It recurses into each non-removed child element
	/// before deleting this connection's reliant objects. Parent and transform-child links are not
	/// followed.
	/// </summary>
	public void RemoveConnectionsReliantObjects(bool force = false)
	{
		int connectionCount = this.connections.Length;
		for (int i = 0; i < connectionCount; i++)
		{
			if (!this.connections[i].removed)
			{
				VoxelElement voxelElement;
				if (!this.connections[i].otherIsParent && !this.connections[i].otherIsTransformChild && this.connections[i].other && VoxelElement.GetVoxelElementFromGameObject(this.connections[i].other.gameObject, out voxelElement))
				{
					voxelElement.RemoveConnectionsReliantObjects(force);
				}
				this.DeleteReliantObjects(this.connections[i]);
			}
		}
	}

	/// <summary>
	/// Recurses through child elements, optionally clearing their reliant objects, and destroys
	/// transform-child objects outright when that option is set. It then strips this element's own
	/// non-bone blocks.
	/// </summary>
	public void RemoveAllNonBoneTree(bool removeConnectionReliantObjects = true)
	{
		int connectionCount = this.connections.Length;
		for (int i = 0; i < connectionCount; i++)
		{
			if (!this.connections[i].removed && !this.connections[i].otherIsParent && this.connections[i].other)
			{
				if (!this.connections[i].otherIsTransformChild)
				{
					VoxelElement voxelElement;
					if (VoxelElement.GetVoxelElementFromGameObject(this.connections[i].other.gameObject, out voxelElement))
					{
						if (removeConnectionReliantObjects)
						{
							voxelElement.RemoveConnectionsReliantObjects(false);
						}
						voxelElement.RemoveAllNonBoneTree(removeConnectionReliantObjects);
					}
				}
				else if (removeConnectionReliantObjects)
				{
					UnityEngine.Object.Destroy(this.connections[i].other.gameObject);
				}
			}
		}
		this.RemoveAllNonBone();
	}

	public unsafe void RemoveAllNonBone()
	{
		int i = 0;
		while (i < this.blocksArrayLength)
		{
			byte blockType = this.blocks[i];
			// Empty (0) and 255 blocks are skipped. Block types index blockTypeInfo from 1, and
			// blocks whose info has bit 2 set are kept.
			if (blockType != 0 && blockType != 255 && (this.blockTypeInfo[blockType - 1] & 2) != 2)
			{
				this.SetBlock(i, 0);
			}
			i++;
		}
	}

	public unsafe void RemoveAllBlockType(byte removeBlockType)
	{
		for (int i = 0; i < this.blocksArrayLength; i++)
		{
			// Only blocks exactly equal to the given type are cleared.
			if (this.blocks[i] == removeBlockType)
			{
				this.SetBlock(i, 0);
			}
		}
	}

	public unsafe void RemoveAllBlocksWithStrengthAbove(float strengthMax)
	{
		for (int i = 0; i < this.blocksArrayLength; i++)
		{
			byte blockType = this.blocks[i];
			if (blockType > 0)
			{
				// The block type maps through blockTypeIndexMap to an index in the strength table.
				// Only strengths strictly above the limit are removed.
				byte typeIndex = this.blockTypeIndexMap[blockType - 1];
				if (this.blockTypeStrengths[typeIndex] > strengthMax)
				{
					this.SetBlock(i, 0);
				}
			}
		}
	}

	public unsafe void RemoveAllBlocksWithDamageBelow(float damageMin)
	{
		for (int i = 0; i < this.blocksArrayLength; i++)
		{
			byte blockType = this.blocks[i];
			if (blockType > 0)
			{
				byte typeIndex = this.blockTypeIndexMap[blockType - 1];
				// Same mapping as the strength filter. Only damage amounts strictly below the
				// minimum are removed.
				if (this.blockTypeDamageAmounts[typeIndex] < damageMin)
				{
					this.SetBlock(i, 0);
				}
			}
		}
	}

	/// <summary>
	/// Child elements marked explodesInTree explode first, then this element explodes without
	/// removing base blocks.
	/// </summary>
	public void ExplodeTreeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f)
	{
		if (this.enemy && !this.enemy.canExplode)
		{
			return;
		}
		int connectionCount = this.connections.Length;
		for (int i = 0; i < connectionCount; i++)
		{
			if (!this.connections[i].removed && !this.connections[i].otherIsParent && !this.connections[i].otherIsTransformChild && this.connections[i].other)
			{
				VoxelElement voxelElement;
				if (VoxelElement.GetVoxelElementFromGameObject(this.connections[i].other.gameObject, out voxelElement) && voxelElement.explodesInTree)
				{
					voxelElement.ExplodeTreeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
				}
			}
		}
		this.ExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount, false, false);
	}

	public void ExplodeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f, bool removeBaseBlocks = false, bool disableIndestructibleBones = false)
	{
		if (this.enemy && !this.enemy.canExplode)
		{
			return;
		}
		// Indestructible bones force the skeleton to be kept.
		if (this.indestructibleBones)
		{
			keepSkeleton = true;
		}
		// The explosion is broadcast only from a non-clone networked element when there is no
		// enemy, the enemy is dying, or part of the body is kept. It is then applied locally.
		if (!this.isClone && this.tnObject && (!this.enemy || this.enemy.IsDeadOrWillDie() || keepAmount > 0f))
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_ExplodeVoxelObject, new object[]
			{
				forceMin,
				forceMax,
				explosionCenter,
				keepSkeleton,
				keepBrain,
				sizeModifier,
				keepAmount,
				removeBaseBlocks,
				disableIndestructibleBones
			});
		}
		this.DoExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount, removeBaseBlocks, disableIndestructibleBones);
	}

	[TNet.RFC(88)]
	public unsafe void DoExplodeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f, bool removeBaseBlocks = false, bool disableIndestructibleBones = false)
	{
		// Unlike the public entry points, this check only blocks non-explodable enemies that still
		// have blocks.
		if (this.enemy && !this.enemy.canExplode && this.numActiveBlocks > 0)
		{
			return;
		}
		if (disableIndestructibleBones && this.indestructibleBones)
		{
			this.indestructibleBones = false;
		}
		if (removeBaseBlocks)
		{
			this.RemoveBaseBlocksAndConnections(0f);
		}
		int numGroups = 0;
		this.numConnections = ((this.connections != null) ? this.connections.Length : 0);
		for (int i = 0; i < this.numConnections; i++)
		{
			if (this.enemy && this.enemy.IsDeadOrWillDie())
			{
				// The stored chance is compared against a fresh random value, so a chance of 1
				// always fires. The child is detached before it explodes.
				if (this.connections[i] != null && !this.connections[i].removed && this.connections[i].explodeThisWhenParentExplodesChance >= UnityEngine.Random.value && this.connections[i].other)
				{
					VoxelElement voxelElement = VoxelElement.VoxelElementsMap[this.connections[i].other.gameObject];
					this.RemoveConnection(i);
					if (voxelElement)
					{
						voxelElement.ExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount, false, false);
					}
				}
				if (this.connections[i] != null && !this.connections[i].removed && this.connections[i].removeOnExplodeChance >= UnityEngine.Random.value)
				{
					this.RemoveConnection(i);
				}
			}
			// Every connection's group slot is cleared, whether or not it was removed above.
			VoxelElement.ConnectionGroups[i] = null;
		}
		// These static scratch structures are shared by all elements and reset at the start of
		// each call.
		VoxelElement.BlockGroupsArrayLength = 0;
		VoxelElement.voronoiGroups.Clear();
		float voronoiScale = 0.65f * sizeModifier * this.explodeSizeMod;
		Vector3 position = base.transform.position;
		// Absolute coordinates are used, so mirrored positions sample the same Voronoi cells.
		float x = Mathf.Abs(position.x);
		float y = Mathf.Abs(position.y);
		float z = Mathf.Abs(position.z);
		for (int j = 0; j < this.width; j++)
		{
			for (int k = 0; k < this.height; k++)
			{
				for (int l = 0; l < this.depth; l++)
				{
					// The layout is x-major. For example, on a 4×4×4 grid, block (1,2,3) is at
					// 1×16 + 2×4 + 3 = 27.
					int blockIndex = j * this.heightTimesDepth + k * this.depth + l;
					byte blockType = this.blocks[blockIndex];
					if (blockType != 0 && blockType != 255)
					{
						byte typeInfo = this.blockTypeInfo[blockType - 1];
						int baseBlockIndex;
						bool isBaseBlock = this.IsBaseBlock(blockIndex, out baseBlockIndex);
						double chunkKey;
						// Kept blocks, whether bones, brain, base blocks or blocks picked by the
						// per-block keepAmount roll, are all keyed to 2.0, so they share one
						// chunk.
						if ((keepSkeleton && (typeInfo & 2) == 2) || (keepBrain && (typeInfo & 4) == 4) || UnityEngine.Random.value <= keepAmount || (keepSkeleton && isBaseBlock))
						{
							chunkKey = 2.0;
						}
						else
						{
							// Blocks are assigned to chunks by sampling a shared Voronoi table at
							// the element's absolute world position plus the block offset, scaled
							// by voronoiScale and wrapped to VoronoiCacheSize. Each distinct cell value
							// becomes one chunk. With sizeModifier 1 and explodeSizeMod 1, voronoiScale =
							// 0.65, so block x = 4 at world x = 10 samples cell round(12.6) = 13.
							int cellX = Mathf.RoundToInt(x + j * voronoiScale) % VoxelElement.VoronoiCacheSize;
							int cellY = Mathf.RoundToInt(y + k * voronoiScale) % VoxelElement.VoronoiCacheSize;
							int cellZ = Mathf.RoundToInt(z + l * voronoiScale) % VoxelElement.VoronoiCacheSize;
							int cellIndex = cellX * VoxelElement.VoronoiCacheSizeBySize + cellY * VoxelElement.VoronoiCacheSize + cellZ;
							chunkKey = VoxelElement.VoronoiCacheData.VoronoiCache[cellIndex];
						}
						VoxelElement.BlockChunk blockChunk2;
						// Each distinct key maps to one chunk for the duration of this call.
						VoxelElement.BlockChunk blockChunk = (!VoxelElement.voronoiGroups.TryGetValue(chunkKey, out blockChunk2)) ? null : blockChunk2;
						if (blockChunk == null)
						{
							// BlockChunk objects are pooled across calls; Init clears a reused one
							// before it is filled.
							if ((blockChunk = VoxelElement.BlockGroups[VoxelElement.BlockGroupsArrayLength]) == null)
							{
								blockChunk = new VoxelElement.BlockChunk();
								VoxelElement.BlockGroups[VoxelElement.BlockGroupsArrayLength] = blockChunk;
							}
							blockChunk.Init();
							VoxelElement.BlockGroupsArrayLength++;
							// All three parallel arrays grow together by 256 so they stay the same
							// length.
							if (VoxelElement.BlockGroupsArrayLength >= VoxelElement.MaxBlockGroupsArrayLength)
							{
								VoxelElement.MaxBlockGroupsArrayLength += 256;
								Array.Resize<VoxelElement.BlockChunk>(ref VoxelElement.BlockGroups, VoxelElement.MaxBlockGroupsArrayLength);
								Array.Resize<bool>(ref VoxelElement.touchingGroup, VoxelElement.MaxBlockGroupsArrayLength);
								Array.Resize<bool>(ref VoxelElement.BlockGroupsUtilised, VoxelElement.MaxBlockGroupsArrayLength);
								Debug.Log("Resizing BlockChunk arrays in DoExplodeIntoChunks from " + (VoxelElement.MaxBlockGroupsArrayLength - 256).ToString() + " to " + VoxelElement.MaxBlockGroupsArrayLength.ToString());
							}
							numGroups++;
							VoxelElement.voronoiGroups[chunkKey] = blockChunk;
						}
						blockChunk.BlocksAdd(blockIndex, j, k, l);
						// Without keepSkeleton the first chunk to claim a connection's base block
						// keeps it. With keepSkeleton all base blocks sit in the kept chunk
						// anyway.
						if (!keepSkeleton && isBaseBlock)
						{
							int connectionIndex = this.baseBlocksConnections[baseBlockIndex];
							if (VoxelElement.ConnectionGroups[connectionIndex] == null)
							{
								VoxelElement.ConnectionGroups[connectionIndex] = blockChunk;
							}
						}
						else if (keepSkeleton && isBaseBlock)
						{
							VoxelElement.ConnectionGroups[this.baseBlocksConnections[baseBlockIndex]] = blockChunk;
						}
					}
				}
			}
		}
		VoxelElement.voronoiGroups.Clear();
		// The center of the block grid in world space, measured from the transform along its axes.
		// For example, width 8 with blockSize 0.1 gives an offset of 0.4 along right.
		Vector3 boxCenter = base.transform.position + (base.transform.right * this.width * 0.5f + base.transform.up * this.height * 0.5f + base.transform.forward * this.depth * 0.5f) * this.blockSize;
		VoxelElement.ExplosionForceMin = forceMin;
		VoxelElement.ExplosionForceMax = forceMax;
		// The Splatter modifier multiplies both force bounds by 5.
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Splatter, false))
		{
			VoxelElement.ExplosionForceMin *= 5f;
			VoxelElement.ExplosionForceMax *= 5f;
		}
		// A zero vector stands for no given center, and the box center is used instead.
		if (explosionCenter.x == 0f && explosionCenter.y == 0f && explosionCenter.z == 0f)
		{
			VoxelElement.ExplosionPosition = boxCenter;
		}
		else
		{
			VoxelElement.ExplosionPosition = explosionCenter;
		}
		// The breakup counts as final when the enemy is dying or nothing is kept.
		bool isFinalBreakUp = (this.enemy && this.enemy.IsDeadOrWillDie()) || keepAmount == 0f;
		if (this.bodyPart && this.canDoExplosionBlood)
		{
			// A raging main player or the BoomHands modifier adds a directional blood burst away
			// from the explosion center.
			if (EntityManager.MainPlayer && (EntityManager.MainPlayer.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands, false)))
			{
				EntityManager.BloodExplosionEffectDirectional(boxCenter, (boxCenter - explosionCenter).normalized, this.bodyPart.isHead, (this.bodyPart != null) ? this.bodyPart.bloodType : EntityManager.BloodType.Normal);
				EntityManager.BloodExplosionEffect(boxCenter, this.bodyPart.isHead, (this.bodyPart != null) ? this.bodyPart.bloodType : EntityManager.BloodType.Normal);
				// After a final breakup this element shows no further explosion blood.
				if (isFinalBreakUp)
				{
					this.canDoExplosionBlood = false;
				}
			}
			else
			{
				EntityManager.BloodExplosionEffect(boxCenter, this.bodyPart.isHead, (this.bodyPart != null) ? this.bodyPart.bloodType : EntityManager.BloodType.Normal);
				if (isFinalBreakUp)
				{
					this.canDoExplosionBlood = false;
				}
			}
		}
		if (keepSkeleton && keepAmount == 0f)
		{
			this.noSkinOnThis = true;
		}
		// Cleared before SeparateChunks and read right after it to process each new clone.
		VoxelElement.NewClones.Clear();
		VoxelElement.NumSeparateGroups = numGroups;
		// The change flags are set before separation so the following work sees the element as
		// modified.
		this.blocksChangedThisFrame = true;
		this.lastChangeWasRegen = false;
		this.skipRegenForFrame = true;
		this.modified = true;
		this.SeparateChunks(false, isFinalBreakUp, true);
		this.Recreate = true;
		int count = VoxelElement.NewClones.Count;
		for (int m = 0; m < count; m++)
		{
			if (VoxelElement.NewClones[m])
			{
				VoxelElement.NewClones[m].SeparateChunks(true, isFinalBreakUp, false);
			}
		}
		// Physics is added when nothing was cloned in a full breakup, or whenever the enemy is
		// dying.
		if ((count == 0 && keepAmount == 0f) || (this.enemy && this.enemy.IsDeadOrWillDie()))
		{
			this.AddPhysics(false);
		}
		// Zeroed so later AddPhysics calls fall back to the hit-force path.
		VoxelElement.ExplosionForceMin = 0f;
		VoxelElement.ExplosionForceMax = 0f;
		base.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
	}

	/// <summary>
	/// The guard is checked when scheduling, and ExplodeIntoChunks checks again when the delay
	/// ends.
	/// </summary>
	public void ExplodeDelayed(float delay, float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f, bool removeBaseBlocks = false, bool disableIndestructibleBones = false)
	{
		if (this.enemy && !this.enemy.canExplode)
		{
			return;
		}
		base.StartCoroutine(this.DoExplodeDelayed(delay, forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount, removeBaseBlocks, disableIndestructibleBones));
	}

	protected IEnumerator DoExplodeDelayed(float delay, float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f, bool removeBaseBlocks = false, bool disableIndestructibleBones = false)
	{
		// Uses scaled time. Deactivating or destroying the GameObject stops the coroutine, and the
		// explosion then never happens.
		yield return new WaitForSeconds(delay);
		this.ExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount, removeBaseBlocks, disableIndestructibleBones);
		yield break;
	}

	public void SetAllToNoSkin()
	{
		// Sets bit 16 on the first 32 entries of blockTypeInfo.
		for (int i = 0; i < 32; i++)
		{
			blockTypeInfo[i] |= 16;
		}
	}
}

/*
 * Switches a character between animation-driven and physics-driven motion, and back again through
 * a blended get-up. Setting Ragdolled to true turns on physics for the listed rigidbodies. Setting
 * it to false snapshots each part's world pose and turns physics off; BlendToAnim then starts a
 * get-up clip, and LateUpdate realigns the root and fades the bones from the snapshot into the
 * animated pose. TransitioningToAnimation finally returns the state to animated. Joints and
 * rigidbodies on non-root parts are destroyed while animated and rebuilt from PhysicsStorage,
 * keyed by characterType and part index, when physics returns. Severing detaches a subtree as a
 * free physics piece and clears its slots so later passes skip it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
	/// <summary>
	/// Reads true in every state except animated, so it also reads true during blendToAnim and
	/// animatingGetUp.
	/// </summary>
	public bool Ragdolled
	{
		get
		{
			return this.state != Ragdoll.RagdollState.animated;
		}
		set
		{
			// Enabling is a no-op if physics is already on, but the state is still forced to
			// ragdolled.
			if (value)
			{
				this.EnableRagdoll();
				this.state = Ragdoll.RagdollState.ragdolled;
				return;
			}
			// Turning off only acts from ragdolled; a false assignment during the blend or get-up
			// states does nothing.
			if (this.state == Ragdoll.RagdollState.ragdolled)
			{
				// Getting up needs head, hips and right foot, and a left foot only if one existed
				// at Awake. If any of these has been destroyed, for example by severing, an enemy
				// is killed instead of standing up.
				if (this.head && this.hips && (!this.hadLeftFoot || this.leftFoot) && this.rightFoot && base.transform)
				{
					// Captures each part's world pose while physics still holds it. LateUpdate
					// later blends from these values.
					foreach (Ragdoll.BodyPart bodyPart in this.bodyParts)
					{
						if (bodyPart.transform)
						{
							bodyPart.storedRotation = bodyPart.transform.rotation;
							bodyPart.storedPosition = bodyPart.transform.position;
						}
					}
					// Uses the midpoint of both feet, or the right foot alone when the left is
					// gone.
					if (this.leftFoot && this.rightFoot)
					{
						this.ragdolledFeetPosition = 0.5f * (this.leftFoot.position + this.rightFoot.position);
					}
					else
					{
						this.ragdolledFeetPosition = this.rightFoot.position;
					}
					this.ragdolledHeadPosition = this.head.position;
					this.ragdolledHipPosition = this.hips.position;
					// Lifts or drops the root to the hips' height before the animator takes over.
					Vector3 position = base.transform.position;
					position.y = this.ragdolledHipPosition.y;
					base.transform.position = position;
					Vector3 nearestWalkablePoint = ModuleLevelGenerator.GetNearestWalkablePoint(position);
					// 2.25 is a squared distance, so this accepts walkable points within 1.5 units
					// horizontally.
					if (PrideTor.DistanceXZSqr(nearestWalkablePoint, position) < 2.25f)
					{
						float heightDifference = Mathf.Abs(nearestWalkablePoint.y - position.y);
						if (heightDifference < 2.5f && heightDifference > 0.2f)
						{
							position.y = nearestWalkablePoint.y;
						}
					}
					// Physics must be off before the blend starts. ragdollingEndTime is the zero
					// point for both timing windows in LateUpdate.
					this.DisableRagdoll();
					this.ragdollingEndTime = Time.time;
					base.StartCoroutine(this.BlendToAnim());
					return;
				}
				if (this.thisEnemy)
				{
					this.thisEnemy.Kill(this.thisEnemy.RecentlyDamagedByPlayer());
				}
			}
		}
	}

	/// <summary>
	/// Levels the root to face its horizontal forward and uses the hips' orientation to choose a
	/// back or belly get-up clip. It waits until the end of the frame, then makes sure the animator
	/// runs and evaluates the clip at once.
	/// </summary>
	private IEnumerator BlendToAnim()
	{
		this.state = Ragdoll.RagdollState.blendToAnim;
		Vector3 forward = base.transform.forward;
		forward.y = 0f;
		forward.Normalize();
		// Builds a rotation from the flattened forward with the negated PrideTor.Vector3Up as the
		// up hint. The check below rolls it 180 degrees about forward whenever the resulting up
		// points downward, so the root always ends with up.y at zero or above.
		base.transform.rotation = Quaternion.LookRotation(forward, -PrideTor.Vector3Up);
		if (base.transform.up.y < 0f)
		{
			base.transform.Rotate(0f, 0f, 180f, Space.Self);
		}
		if (this.thisAnimator)
		{
			Transform hipsBone = this.hips;
			if (hipsBone == null)
			{
				hipsBone = this.thisAnimator.GetBoneTransform(HumanBodyBones.Hips);
			}
			if (hipsBone == null && this.thisEnemy)
			{
				hipsBone = this.thisEnemy.hipsTransform;
			}
			// Hips whose up points down mean the body lies on its back. If no hips can be found,
			// the back clip is the default.
			if (hipsBone == null || hipsBone.up.y < 0f)
			{
				this.thisAnimator.SetTrigger("GetUpFromBack");
				this.thisAnimator.Play("GetUpFromBack");
			}
			else
			{
				this.thisAnimator.SetTrigger("GetUpFromBelly");
				this.thisAnimator.Play("GetUpFromBelly");
			}
			yield return new WaitForEndOfFrame();
			if (this.thisAnimator)
			{
				this.thisAnimator.enabled = true;
				this.thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				// Update(0) evaluates the pose without advancing time, so this frame shows the
				// first get-up pose.
				this.thisAnimator.Update(0f);
			}
		}
		yield break;
	}

	/// <summary>
	/// Same effect as assigning true to Ragdolled.
	/// </summary>
	public void ForceRagdoll()
	{
		this.EnableRagdoll();
		this.state = Ragdoll.RagdollState.ragdolled;
	}

	public bool IsEnabled
	{
		get
		{
			return this.isEnabled;
		}
	}

	/// <summary>
	/// Caches components and fills in any foot, head or hips bone not assigned in the inspector
	/// from a humanoid Animator. It scales masses, builds the BodyPart list and records physics
	/// settings for this characterType. Unless enabledAtStart is set, it removes the non-root
	/// physics components so the character starts animated.
	/// </summary>
	private void Awake()
	{
		this.thisRigidbody = base.GetComponent<Rigidbody>();
		this.thisAnimator = base.GetComponent<Animator>();
		this.thisEnemy = base.GetComponent<Enemy>();
		if (this.thisAnimator)
		{
			if (!this.leftFoot)
			{
				this.leftFoot = this.thisAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
			}
			if (!this.rightFoot)
			{
				this.rightFoot = this.thisAnimator.GetBoneTransform(HumanBodyBones.RightFoot);
			}
			if (!this.head)
			{
				this.head = this.thisAnimator.GetBoneTransform(HumanBodyBones.Head);
			}
			if (!this.hips)
			{
				this.hips = this.thisAnimator.GetBoneTransform(HumanBodyBones.Hips);
			}
			// Lets the setter and LateUpdate tell a left foot lost at runtime apart from a rig
			// that never had one. It is only set when an Animator exists.
			this.hadLeftFoot = (this.leftFoot != null);
		}
		this.physicsJerkFixes = base.GetComponentsInChildren<PhysicsJerkFix>();
		int rigidbodyCount = this.ragdollRigidbodies.Length;
		for (int i = 0; i < rigidbodyCount; i++)
		{
			// Applied once per Awake. The root body keeps its own interpolation setting.
			this.ragdollRigidbodies[i].mass *= this.massMultiplier;
			if (this.ragdollRigidbodies[i] != this.thisRigidbody)
			{
				this.ragdollRigidbodies[i].interpolation = this.interpolateation;
			}
		}
		this.ragdollRigidbodiesGOs = new GameObject[rigidbodyCount];
		for (int j = 0; j < rigidbodyCount; j++)
		{
			Rigidbody partRigidbody = this.ragdollRigidbodies[j];
			Ragdoll.BodyPart bodyPart = new Ragdoll.BodyPart();
			bodyPart.transform = partRigidbody.transform;
			this.bodyParts.Add(bodyPart);
			PhysicsStorage.Setup();
			this.ragdollRigidbodiesGOs[j] = partRigidbody.gameObject;
			// characterType indexes a static array of 30 flags, so it must be 0 to 29. Only the
			// first instance of each type records settings, and only from non-root parts. The flag
			// is set after the loop.
			if (!Ragdoll.HasStoredPhysicsCharacterTypes[this.characterType] && this.thisRigidbody != partRigidbody)
			{
				CharacterJoint characterJoint = partRigidbody.GetComponent<CharacterJoint>();
				if (characterJoint)
				{
					PhysicsStorage.CopyCharacterJointSettings(this.characterType, characterJoint);
				}
				else
				{
					PhysicsStorage.AddEmptyCharacterJointSettings(this.characterType);
				}
				PhysicsStorage.CopyRigidbodySettings(this.characterType, partRigidbody);
			}
			// isEnabled is still false here, so this strips the joint and rigidbody of each
			// non-root part whenever the character does not start ragdolled. EnableRagdoll
			// rebuilds them from the stored settings.
			if (!this.isEnabled && !this.enabledAtStart && partRigidbody != this.thisRigidbody)
			{
				Object.Destroy(partRigidbody.GetComponent<CharacterJoint>());
				Object.Destroy(partRigidbody);
			}
		}
		Ragdoll.HasStoredPhysicsCharacterTypes[this.characterType] = true;
		int fixCount = this.physicsJerkFixes.Length;
		for (int k = 0; k < fixCount; k++)
		{
			this.physicsJerkFixes[k].enabled = false;
		}
		// DisableRagdoll returns at once here because isEnabled is false. Only the physics
		// components stripped above reflect the animated start.
		if (this.enabledAtStart)
		{
			this.EnableRagdoll();
			return;
		}
		this.DisableRagdoll();
	}

	/// <summary>
	/// Does work only in blendToAnim. For the first mecanimToGetUpTransitionTime seconds after
	/// ragdolling ends, it moves and turns the root each frame so the animated hips and facing
	/// match the snapshot. Throughout the state, it overrides the animator's bone pose with a
	/// fading blend toward the snapshot.
	/// </summary>
	private void LateUpdate()
	{
		if (this.state == Ragdoll.RagdollState.blendToAnim)
		{
			if (Time.time <= this.ragdollingEndTime + this.mecanimToGetUpTransitionTime)
			{
				// Shifts the root by the gap between the snapshot hips and the hips as the get-up
				// clip now places them.
				Vector3 hipOffset = this.ragdolledHipPosition - this.hips.position;
				Vector3 targetPosition = base.transform.position + hipOffset;
				// Takes the hit nearest in height within 1 unit, ignoring the character's own
				// colliders. With no such hit, the height is left unchanged.
				RaycastHit[] hits = Physics.RaycastAll(new Ray(targetPosition, Vector3.down));
				float originY = targetPosition.y;
				float closestDistance = 1f;
				foreach (RaycastHit raycastHit in hits)
				{
					if (!raycastHit.transform.IsChildOf(base.transform))
					{
						float distance = Mathf.Abs(raycastHit.point.y - originY);
						if (closestDistance > distance)
						{
							targetPosition.y = raycastHit.point.y;
							closestDistance = distance;
						}
					}
				}
				base.transform.position = targetPosition;
				if (this.thisEnemy)
				{
					this.thisEnemy.Teleport(targetPosition);
				}
				// Snapshot facing is head minus feet flattened to the horizontal plane. The root
				// is turned until the animated head-minus-feet direction points the same way.
				Vector3 ragdolledFacing = this.ragdolledHeadPosition - this.ragdolledFeetPosition;
				ragdolledFacing.y = 0f;
				Vector3 feetPosition = this.hadLeftFoot ? (0.5f * (this.leftFoot.position + this.rightFoot.position)) : this.rightFoot.position;
				Vector3 currentFacing = this.head.position - feetPosition;
				currentFacing.y = 0f;
				base.transform.rotation *= Quaternion.FromToRotation(currentFacing.normalized, ragdolledFacing.normalized);
			}
			// Worked example with the defaults (0.5 and 0.75): at end+0.5 s the value is 1, at
			// end+0.875 s it is 0.5, and at end+1.25 s it is 0. Earlier times give values above 1
			// that are clamped, so bones hold the ragdoll pose for 0.5 s and then fade over 0.75
			// s.
			float blend = 1f - (Time.time - this.ragdollingEndTime - this.mecanimToGetUpTransitionTime) / this.ragdollToMecanimBlendTime;
			blend = Mathf.Clamp01(blend);
			foreach (Ragdoll.BodyPart bodyPart in this.bodyParts)
			{
				if (bodyPart.transform != base.transform && bodyPart.transform != null)
				{
					// Only the hips take a blended position; every other part is blended by
					// rotation alone.
					if (bodyPart.transform == this.hips)
					{
						bodyPart.transform.position = Vector3.Lerp(bodyPart.transform.position, bodyPart.storedPosition, blend);
					}
					// Because this runs after the animator each frame, a blend of 1 fully replaces
					// the animated rotation and 0 leaves it untouched.
					bodyPart.transform.rotation = Quaternion.Slerp(bodyPart.transform.rotation, bodyPart.storedRotation, blend);
				}
			}
			// Leaving blendToAnim here makes this branch, and the coroutine start, happen once per
			// get-up.
			if (blend <= 0f)
			{
				this.state = Ragdoll.RagdollState.animatingGetUp;
				base.StartCoroutine(this.TransitioningToAnimation(0.5f));
			}
		}
	}

	/// <summary>
	/// Finishes the get-up after a delay, but only if nothing changed the state in the meantime.
	/// Re-ragdolling during the wait leaves the state as ragdolled.
	/// </summary>
	private IEnumerator TransitioningToAnimation(float time)
	{
		yield return new WaitForSeconds(time);
		if (this.state == Ragdoll.RagdollState.animatingGetUp)
		{
			this.state = Ragdoll.RagdollState.animated;
			if (this.thisAnimator)
			{
				// Humans and force-always-animate enemies keep AlwaysAnimate; all others go back
				// to the shared enemy cull mode.
				if (!this.thisEnemy || (!this.thisEnemy.isHuman && !this.thisEnemy.forceAlwaysAnimate))
				{
					this.thisAnimator.cullingMode = Enemy.EnemyFullCullMode;
				}
				this.thisAnimator.Update(0f);
			}
			this.SetColliderLayersToNormal();
		}
		yield break;
	}

	[ContextMenu("Enable Ragdoll")]
	private void EnableRagdoll()
	{
		if (this.isEnabled)
		{
			return;
		}
		this.isEnabled = true;
		base.StopCoroutine(this.BlendToAnim());
		if (this.thisAnimator)
		{
			this.thisAnimator.enabled = false;
			this.thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}
		if (this.thisAnimation)
		{
			this.thisAnimation.enabled = false;
		}
		int colliderCount = this.enableCollidersOnRagdoll.Length;
		for (int i = 0; i < colliderCount; i++)
		{
			if (this.enableCollidersOnRagdoll[i])
			{
				this.enableCollidersOnRagdoll[i].enabled = true;
			}
		}
		bool isEnemy = this.thisEnemy != null;
		int objectCount = this.ragdollRigidbodiesGOs.Length;
		for (int j = 0; j < objectCount; j++)
		{
			if (this.ragdollRigidbodiesGOs[j] != null)
			{
				Rigidbody partRigidbody = this.ragdollRigidbodiesGOs[j].GetComponent<Rigidbody>();
				if (partRigidbody == null)
				{
					// Re-created bodies start as Discrete. Non-voxel parts are raised to
					// ContinuousDynamic further down.
					partRigidbody = PhysicsStorage.AddStoredRigidbody(this.characterType, j, this.ragdollRigidbodiesGOs[j]);
					partRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
				}
				this.ragdollRigidbodies[j] = partRigidbody;
				// Knock-down impacters are only attached on single player or the host, and only
				// for body parts flagged for it.
				if (isEnemy && NetworkManager.IsSinglePlayerOrHost)
				{
					Bodypart bodypart = partRigidbody.GetComponent<Bodypart>();
					if (bodypart != null && bodypart.doKnockedDownImpacter)
					{
						EnemyKnockedDownImpacter impacter = this.ragdollRigidbodiesGOs[j].AddComponent<EnemyKnockedDownImpacter>();
						impacter.enemy = this.thisEnemy;
						impacter.bodyPart = bodypart;
					}
				}
			}
		}
		int rigidbodyCount = this.ragdollRigidbodies.Length;
		for (int k = 0; k < rigidbodyCount; k++)
		{
			Rigidbody partRigidbody = this.ragdollRigidbodies[k];
			if (partRigidbody != null)
			{
				VoxelElement voxelElement;
				bool hasVoxelElement = VoxelElement.GetVoxelElementFromGameObject(partRigidbody.gameObject, out voxelElement);
				Rigidbody jointTarget = null;
				bool noJoint = false;
				if (hasVoxelElement)
				{
					jointTarget = voxelElement.jointTarget;
					noJoint = voxelElement.noJoint;
				}
				else
				{
					noJoint = partRigidbody.GetComponent<DontAddJoint>();
				}
				// A joint is added only for a non-root part that has not opted out and does not
				// already have one.
				if (!noJoint && partRigidbody != this.thisRigidbody && !partRigidbody.gameObject.GetComponent<CharacterJoint>())
				{
					CharacterJoint characterJoint = PhysicsStorage.AddStoredCharacterJoint(this.characterType, k, partRigidbody.gameObject, jointTarget);
					if (characterJoint)
					{
						characterJoint.enablePreprocessing = false;
						// A joint with no connected body would attach to a fixed point in world
						// space, so it is removed instead.
						if (characterJoint.connectedBody == null)
						{
							Object.Destroy(characterJoint);
						}
						else if (voxelElement)
						{
							voxelElement.joint = characterJoint;
						}
					}
				}
				if (partRigidbody != this.thisRigidbody)
				{
					partRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				}
				partRigidbody.constraints = RigidbodyConstraints.None;
				// Voxel elements get their own physics setup and are unparented so they move
				// freely; other parts are simply made dynamic.
				if (voxelElement)
				{
					voxelElement.AddPhysics(true);
					voxelElement.transform.parent = null;
					voxelElement.thisRigidbody = partRigidbody;
				}
				else
				{
					partRigidbody.isKinematic = false;
					partRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				}
				partRigidbody.WakeUp();
			}
		}
		base.StartCoroutine(this.SetColliderLayersToRagdoll());
	}

	[ContextMenu("Disable Ragdoll")]
	private void DisableRagdoll()
	{
		if (!this.isEnabled)
		{
			return;
		}
		this.isEnabled = false;
		int colliderCount = this.enableCollidersOnRagdoll.Length;
		for (int i = 0; i < colliderCount; i++)
		{
			if (this.enableCollidersOnRagdoll[i])
			{
				this.enableCollidersOnRagdoll[i].enabled = false;
			}
		}
		int rigidbodyCount = this.ragdollRigidbodies.Length;
		for (int j = 0; j < rigidbodyCount; j++)
		{
			Rigidbody partRigidbody = this.ragdollRigidbodies[j];
			if (partRigidbody != null)
			{
				if (partRigidbody != this.thisRigidbody)
				{
					VoxelElement voxelElement;
					if (VoxelElement.GetVoxelElementFromGameObject(partRigidbody.gameObject, out voxelElement))
					{
						voxelElement.transform.parent = voxelElement.ragdollParent;
						voxelElement.transform.localPosition = voxelElement.ragdollParentLocalPos;
					}
					// The impacter and joint are destroyed before the rigidbody, because Unity
					// does not allow removing a Rigidbody while a joint still depends on it.
					Object.Destroy(partRigidbody.GetComponent<EnemyKnockedDownImpacter>());
					Object.Destroy(partRigidbody.GetComponent<CharacterJoint>());
					Object.Destroy(partRigidbody);
				}
				else
				{
					partRigidbody.isKinematic = true;
				}
			}
		}
		if (this.thisAnimator)
		{
			if (!this.thisEnemy || (!this.thisEnemy.isHuman && !this.thisEnemy.forceAlwaysAnimate))
			{
				this.thisAnimator.cullingMode = Enemy.EnemyFullCullMode;
			}
			this.thisAnimator.enabled = true;
			Enemy enemy = this.thisEnemy;
			if (enemy != null)
			{
				enemy.ChangeAnimatorControllerIfNeeded();
			}
			Enemy enemyToRebind = this.thisEnemy;
			if (enemyToRebind == null)
			{
				return;
			}
			enemyToRebind.RebindAnimatorControllerIfNeeded();
		}
	}

	/// <summary>
	/// Toggles the mesh collider, or the box collider when there is no mesh collider, of each
	/// voxel-element part. The character's own object and severed slots are skipped, and each
	/// change is logged.
	/// </summary>
	public void SetVoxelElementColliders(bool enable)
	{
		int objectCount = this.ragdollRigidbodiesGOs.Length;
		for (int i = 0; i < objectCount; i++)
		{
			GameObject partObject = this.ragdollRigidbodiesGOs[i];
			VoxelElement voxelElement;
			if (partObject != null && partObject != base.gameObject && VoxelElement.GetVoxelElementFromGameObject(partObject, out voxelElement))
			{
				Debug.Log(voxelElement?.ToString() + " " + enable.ToString(), voxelElement);
				if (voxelElement.thisMeshCollider)
				{
					voxelElement.thisMeshCollider.enabled = enable;
				}
				else if (voxelElement.thisBoxCollider)
				{
					voxelElement.thisBoxCollider.enabled = enable;
				}
			}
		}
	}

	public void DisconnectAllChildren()
	{
	}

	/// <summary>
	/// Moves non-root parts and their voxel extra instances to the ragdoll layer. After about two
	/// seconds it moves them to the after-time layer, but only if still ragdolled. With
	/// changeLayers off it changes nothing yet still waits.
	/// </summary>
	private IEnumerator SetColliderLayersToRagdoll()
	{
		int colliderLayerI = LayerMask.NameToLayer(this.colliderLayersWhenRagdoll);
		int colliderLayersWhenRagdollAfterTimeI = LayerMask.NameToLayer(this.colliderLayersWhenRagdollAfterTime);
		int rigidbodyCount = this.ragdollRigidbodies.Length;
		for (int i = 0; i < rigidbodyCount; i++)
		{
			Rigidbody partRigidbody = this.ragdollRigidbodies[i];
			if (partRigidbody != null && partRigidbody != this.thisRigidbody && this.changeLayers)
			{
				VoxelElement voxelElement;
				bool hasVoxelElement = VoxelElement.GetVoxelElementFromGameObject(partRigidbody.gameObject, out voxelElement);
				partRigidbody.gameObject.layer = colliderLayerI;
				if (hasVoxelElement && voxelElement.extraObjectInstances != null)
				{
					int extraCount = voxelElement.extraObjectInstances.Count;
					for (int j = 0; j < extraCount; j++)
					{
						VoxelElement extraElement;
						if (voxelElement.extraObjectInstances[j] && VoxelElement.GetVoxelElementFromGameObject(voxelElement.extraObjectInstances[j], out extraElement))
						{
							extraElement.gameObject.layer = colliderLayerI;
						}
					}
				}
			}
		}
		// Counts down by scaled frame time, so this is roughly 120 frames at 60 fps and stretches
		// while time is slowed.
		for (float timer = 2f; timer > 0f; timer -= Time.deltaTime)
		{
			yield return null;
		}
		// A character that has begun getting up keeps its current layers; TransitioningToAnimation
		// later sets the normal layer.
		if (this.state != Ragdoll.RagdollState.ragdolled)
		{
			yield break;
		}
		rigidbodyCount = this.ragdollRigidbodies.Length;
		for (int i = 0; i < rigidbodyCount; i++)
		{
			Rigidbody partRigidbody = this.ragdollRigidbodies[i];
			if (partRigidbody != null && partRigidbody != this.thisRigidbody && this.changeLayers)
			{
				partRigidbody.gameObject.layer = colliderLayersWhenRagdollAfterTimeI;
				VoxelElement voxelElement;
				if (VoxelElement.GetVoxelElementFromGameObject(partRigidbody.gameObject, out voxelElement) && voxelElement.extraObjectInstances != null)
				{
					int extraCount = voxelElement.extraObjectInstances.Count;
					for (int k = 0; k < extraCount; k++)
					{
						VoxelElement extraElement;
						if (voxelElement.extraObjectInstances[k] && VoxelElement.GetVoxelElementFromGameObject(voxelElement.extraObjectInstances[k], out extraElement))
						{
							extraElement.gameObject.layer = colliderLayersWhenRagdollAfterTimeI;
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Unlike the ragdoll layer pass, this walks the GameObject slots, so the root object is
	/// included. Severed slots are null and skipped.
	/// </summary>
	private void SetColliderLayersToNormal()
	{
		if (this.changeLayers)
		{
			int normalLayer = LayerMask.NameToLayer(this.colliderLayersWhenNormal);
			int objectCount = this.ragdollRigidbodiesGOs.Length;
			int index = 0;
			while (index < objectCount)
			{
				if (this.ragdollRigidbodiesGOs[index] != null)
				{
					this.ragdollRigidbodiesGOs[index].layer = normalLayer;
					VoxelElement voxelElement;
					if (VoxelElement.GetVoxelElementFromGameObject(this.ragdollRigidbodiesGOs[index], out voxelElement) && voxelElement.extraObjectInstances != null)
					{
						int extraCount = voxelElement.extraObjectInstances.Count;
						for (int i = 0; i < extraCount; i++)
						{
							VoxelElement extraElement;
							if (voxelElement.extraObjectInstances[i] && VoxelElement.GetVoxelElementFromGameObject(voxelElement.extraObjectInstances[i], out extraElement))
							{
								extraElement.gameObject.layer = normalLayer;
							}
						}
					}
				}
				index++;
			}
		}
	}

	private void IgnoreCollision()
	{
		// Disables collision between every listed collider and every part collider, but only for
		// pairs where both are currently enabled.
		for (int i = 0; i < this.ignoreCollisionWithColliders.Length; i++)
		{
			for (int j = 0; j < this.ragdollRigidbodies.Length; j++)
			{
				if (this.ragdollRigidbodies[j] != null)
				{
					Collider partCollider = this.ragdollRigidbodies[j].GetComponent<Collider>();
					if (partCollider.enabled && this.ignoreCollisionWithColliders[i].enabled)
					{
						Physics.IgnoreCollision(this.ignoreCollisionWithColliders[i], partCollider, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless physics is on. Otherwise the force is applied from a coroutine so
	/// kinematic parts have time to become dynamic.
	/// </summary>
	public void ApplyForceToRagdoll(Vector3 force, Vector3 forceAtPosition, float atPositionWeight = 1f)
	{
		if (!this.IsEnabled)
		{
			return;
		}
		base.StartCoroutine(this.ApplyForceOverFrames(force, forceAtPosition, atPositionWeight));
	}

	/// <summary>
	/// Doubles the force, then checks up to three fixed steps for a moment when no remaining part
	/// is kinematic. At that point it applies one impulse to every part and stops; if that moment
	/// never comes, no force is applied. Each part receives the full impulse; it is not divided
	/// among parts.
	/// </summary>
	private IEnumerator ApplyForceOverFrames(Vector3 force, Vector3 forceAtPosition, float atPositionWeight)
	{
		force *= 2f;
		int i = 0;
		while (i < 3)
		{
			int rigidbodyCount = this.ragdollRigidbodies.Length;
			bool allPhysical = true;
			for (int j = 0; j < rigidbodyCount; j++)
			{
				Rigidbody partRigidbody = this.ragdollRigidbodies[j];
				if (partRigidbody != null && partRigidbody.isKinematic)
				{
					allPhysical = false;
					break;
				}
			}
			if (allPhysical)
			{
				for (int k = 0; k < rigidbodyCount; k++)
				{
					Rigidbody partRigidbody = this.ragdollRigidbodies[k];
					if (partRigidbody != null)
					{
						if (atPositionWeight < 1f)
						{
							// Weight splits the impulse between the centre of mass and
							// forceAtPosition. Example: force (10,0,0) doubled to 20 and scaled by
							// 0.025 gives 0.5. With weight 0.25, 0.375 goes to the centre and
							// 0.125 to the position.
							partRigidbody.AddForce(ExpectedFixedTimeStep * force * (1f - atPositionWeight), ForceMode.Impulse);
						}
						if (atPositionWeight > 0f)
						{
							partRigidbody.AddForceAtPosition(ExpectedFixedTimeStep * force * atPositionWeight, forceAtPosition, ForceMode.Impulse);
						}
					}
				}
				yield break;
			}
			yield return new WaitForFixedUpdate();
			i++;
		}
		yield break;
	}

	/// <summary>
	/// Detaches point and the ragdoll parts beneath it as a free physics piece and returns point's
	/// rigidbody, which is null if point was not a ragdoll part. Returns null at once if point was
	/// already severed.
	/// </summary>
	public Rigidbody SeverRagdollFromPoint(Transform point, bool includeSelf = false)
	{
		if (this.partsSevered.Contains(point))
		{
			return null;
		}
		bool useCustomRebinder = false;
		CustomAnimatorRebinder customAnimatorRebinder = null;
		// GetComponentsInChildren includes point itself.
		Transform[] children = point.GetComponentsInChildren<Transform>();
		int childCount = children.Length;
		int objectCount = this.ragdollRigidbodiesGOs.Length;
		bool[] severed = new bool[objectCount];
		for (int i = 0; i < childCount; i++)
		{
			// On a non-host client, weapons in the subtree are unparented and left out of the
			// severed piece.
			if (NetworkManager.IsMultiplayerAndNotHost && children[i].GetComponent<WeaponBase>())
			{
				children[i].SetParent(null, true);
			}
			else
			{
				for (int j = 0; j < objectCount; j++)
				{
					if (this.ragdollRigidbodiesGOs[j] && this.ragdollRigidbodiesGOs[j].transform == children[i])
					{
						severed[j] = true;
						this.partsSevered.Add(children[i].transform);
						Rigidbody partRigidbody = this.ragdollRigidbodiesGOs[j].GetComponent<Rigidbody>();
						if (!partRigidbody)
						{
							partRigidbody = PhysicsStorage.AddStoredRigidbody(this.characterType, j, this.ragdollRigidbodiesGOs[j]);
						}
						this.ragdollRigidbodies[j] = partRigidbody;
						partRigidbody.isKinematic = false;
						partRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
						partRigidbody.constraints = RigidbodyConstraints.None;
						if (this.changeLayers)
						{
							partRigidbody.gameObject.layer = LayerMask.NameToLayer(this.colliderLayersWhenRagdoll);
							VoxelElement voxelElement;
							if (VoxelElement.GetVoxelElementFromGameObject(partRigidbody.gameObject, out voxelElement) && voxelElement && voxelElement.extraObjectInstances != null)
							{
								int extraCount = voxelElement.extraObjectInstances.Count;
								for (int k = 0; k < extraCount; k++)
								{
									VoxelElement extraElement;
									if (voxelElement.extraObjectInstances[k] && VoxelElement.GetVoxelElementFromGameObject(voxelElement.extraObjectInstances[k], out extraElement))
									{
										extraElement.gameObject.layer = LayerMask.NameToLayer(this.colliderLayersWhenRagdoll);
									}
								}
							}
						}
						if (partRigidbody != this.thisRigidbody)
						{
							partRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
						}
						// Clearing the slot makes Enable, Disable, layer and collider passes skip
						// this part from now on.
						this.ragdollRigidbodiesGOs[j] = null;
						break;
					}
				}
			}
		}
		for (int l = 0; l < objectCount; l++)
		{
			if (severed[l])
			{
				Rigidbody severedRigidbody = this.ragdollRigidbodies[l];
				Rigidbody jointTarget = null;
				bool noJoint = false;
				VoxelElement severedElement;
				if (VoxelElement.GetVoxelElementFromGameObject(severedRigidbody.gameObject, out severedElement))
				{
					jointTarget = severedElement.jointTarget;
					noJoint = severedElement.noJoint;
				}
				else
				{
					noJoint = severedRigidbody.GetComponent<DontAddJoint>();
				}
				// Joints are kept inside the severed piece, but point itself gets none unless
				// includeSelf is set, so it becomes the piece's free root.
				if (!noJoint && severedRigidbody != this.thisRigidbody && (includeSelf || point != this.ragdollRigidbodies[l].transform) && !severedRigidbody.gameObject.GetComponent<CharacterJoint>())
				{
					CharacterJoint characterJoint = PhysicsStorage.AddStoredCharacterJoint(this.characterType, l, severedRigidbody.gameObject, jointTarget);
					if (characterJoint)
					{
						characterJoint.enablePreprocessing = false;
					}
					if (severedElement)
					{
						severedElement.joint = characterJoint;
					}
				}
				if (severedElement)
				{
					if (severedElement.bodyPart)
					{
						// Severed voxel body parts drop their animator link; a custom rebinder
						// found on any of them replaces the enemy's rebind below.
						severedElement.bodyPart.enemyAnimator = null;
						if (severedElement.hasCustomRebinder)
						{
							customAnimatorRebinder = severedElement.customRebinder;
							useCustomRebinder = true;
						}
					}
					severedElement.Sever();
					severedElement.AddPhysics(false);
				}
				severedRigidbody.WakeUp();
				// Nulling the rigidbody slot keeps DisableRagdoll from destroying the severed
				// piece's body.
				this.ragdollRigidbodies[l] = null;
			}
		}
		Vector3 position = point.position;
		Quaternion rotation = point.rotation;
		point.SetParent(null, true);
		VoxelElement pointElement;
		if (VoxelElement.GetVoxelElementFromGameObject(point.gameObject, out pointElement))
		{
			pointElement.Sever();
		}
		// When the body is still animated, the animator is rebound after the piece leaves the
		// hierarchy. The pose captured before unparenting is then written back to point.
		if (!this.Ragdolled)
		{
			if (!useCustomRebinder)
			{
				this.thisEnemy.RebindAnimator();
			}
			else
			{
				customAnimatorRebinder.RebindAnimator();
			}
			point.position = position;
			point.rotation = rotation;
		}
		return point.GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Waits one frame, then destroys the given object if it still exists.
	/// </summary>
	private IEnumerator RecreateSeveredElements(GameObject point, Vector3 pos, Quaternion rot)
	{
		yield return null;
		if (point)
		{
			Object.Destroy(point);
		}
		yield break;
	}

	/// <summary>
	/// After timeUntilStatic seconds, if physics is still on, freezes the given bodies and moves
	/// their collider objects to the static layer. It also disables those colliders when
	/// noCollisionWhenStatic is set.
	/// </summary>
	private IEnumerator SetStatic(Rigidbody[] rigidbodies)
	{
		yield return new WaitForSeconds(this.timeUntilStatic);
		if (this.IsEnabled)
		{
			int count = rigidbodies.Length;
			int layer = LayerMask.NameToLayer(this.colliderLayersWhenStatic);
			for (int i = 0; i < count; i++)
			{
				if (rigidbodies[i] != null)
				{
					rigidbodies[i].isKinematic = true;
					Collider partCollider = rigidbodies[i].GetComponent<Collider>();
					if (partCollider)
					{
						if (this.noCollisionWhenStatic)
						{
							partCollider.enabled = false;
						}
						partCollider.gameObject.layer = layer;
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Index-aligned with ragdollRigidbodiesGOs and with the PhysicsStorage slots. Entries become
	/// null or destroyed when physics is off or a part is severed.
	/// </summary>
	public Rigidbody[] ragdollRigidbodies;

	public int[] ragdollRigidbodiesToSync;

	public float massMultiplier = 1f;

	public float timeUntilStatic = 10f;

	public bool noCollisionWhenStatic = true;

	/// <summary>
	/// Filled in Awake and kept while rigidbodies come and go. A slot is nulled only when its part
	/// is severed.
	/// </summary>
	private GameObject[] ragdollRigidbodiesGOs;

	/// <summary>
	/// Guards SeverRagdollFromPoint against severing the same transform twice.
	/// </summary>
	private List<Transform> partsSevered = new List<Transform>(12);

	public bool enabledAtStart;

	public Collider[] ignoreCollisionWithColliders;

	public Collider[] enableCollidersOnRagdoll;

	public RigidbodyInterpolation interpolateation;

	public bool becomeStatic;

	public bool changeLayers;

	public string colliderLayersWhenNormal = "VoxelObjectAnimating";

	public string colliderLayersWhenRagdoll = "VoxelObject";

	public string colliderLayersWhenRagdollAfterTime = "VoxelObjectIgnoreOthers";

	public string colliderLayersWhenStatic = "VoxelObjectIgnoreOthers";

	public string colliderLayersWhenNoEnvironment = "EnemyNoEnvironment";

	[System.NonSerialized]
	public bool allowLayerChange = true;

	public const float PostRagdollLayerChangeTime = 2f;

	private PhysicsJerkFix[] physicsJerkFixes;

	private Enemy thisEnemy;

	private Animator thisAnimator;

	public Animation thisAnimation;

	public Transform leftFoot;

	/// <summary>
	/// Set once in Awake from whether a left foot was found or assigned.
	/// </summary>
	private bool hadLeftFoot;

	public Transform rightFoot;

	public Transform head;

	public Transform hips;

	private float ragdollToMecanimBlendTime = 0.75f;

	private float mecanimToGetUpTransitionTime = 0.5f;

	/// <summary>
	/// Time the ragdoll last turned off. The initial -100 makes LateUpdate's timing windows start
	/// already expired.
	/// </summary>
	private float ragdollingEndTime = -100f;

	/// <summary>
	/// Shared by the setter, both coroutines and LateUpdate to sequence ragdolled, blend, get-up
	/// and animated.
	/// </summary>
	public Ragdoll.RagdollState state;

	private List<Ragdoll.BodyPart> bodyParts = new List<Ragdoll.BodyPart>();

	public int characterType;

	private Vector3 ragdolledHipPosition;

	private Vector3 ragdolledHeadPosition;

	private Vector3 ragdolledFeetPosition;

	/// <summary>
	/// Static and shared by every Ragdoll instance: one flag per characterType, set once that
	/// type's physics settings are recorded.
	/// </summary>
	private static bool[] HasStoredPhysicsCharacterTypes = new bool[30];

	[System.NonSerialized]
	public Rigidbody thisRigidbody;

	private bool isEnabled;

	/// <summary>
	/// Turns a force into a per-step impulse for a 40 Hz fixed step.
	/// </summary>
	private const float ExpectedFixedTimeStep = 0.025f;

	private const int NumForceFrames = 1;

	public enum RagdollState
	{
		animated,
		ragdolled,
		blendToAnim,
		animatingGetUp
	}

	/// <summary>
	/// World pose of one ragdoll part, captured when physics ends and used as the starting pose of
	/// the blend.
	/// </summary>
	public class BodyPart
	{
		public Transform transform;

		public Vector3 storedPosition;

		public Quaternion storedRotation;
	}
}

/*
 * Turns particle collisions into splat sounds, blood decals, voxel blood and optional damage. For
 * each collision event, a random quality filter thins the events and a throttle shared by every
 * instance limits the sound. Blood particles then go by what they hit: the static default layer
 * gets a zone decal, a voxel element with blocks gets blood and possibly damage, an object with a
 * decal system gets a decal in its parent system, and anything else gets a zone decal. Non-blood
 * particles make fixed-colour decals of random size, optionally only on upward-facing surfaces.
 * Once more than maxDecals events are counted, the component removes itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodCollision : MonoBehaviour
{
	public ParticleSystem part;

	/// <summary>
	/// Reused buffer created in OnEnable; collisions arriving before then are ignored by the null
	/// check.
	/// </summary>
	public List<ParticleCollisionEvent> collisionEvents;

	private SoundLibrary.Sound splatSound;

	public string spatSoundName = "BloodSplat";

	public bool playSound = true;

	public float quality = 1f;

	public EntityManager.BloodType bloodType;

	public bool isBlood = true;

	public Color decalColour = new Color(0f, 0f, 1f, 0.92f);

	public float minSize = 0.15f;

	public float maxSize = 0.25f;

	/// <summary>
	/// A negative value means no limit.
	/// </summary>
	public int maxDecals = -1;

	public bool onlyIfNormalIsUp;

	/// <summary>
	/// Counts every event that reaches a collider, whether or not it made a decal, except hits on
	/// decal systems, which skip the count.
	/// </summary>
	private int numDecals;

	public float damageAmount;

	public bool hasAoeZoneForDamage;

	public AOEZone aoeZoneForDamage;

	public bool blockDamage;

	public bool boneDamageOnWeakEnemies;

	public bool doHitEffect;

	public GameObject hitEffect;

	/// <summary>
	/// Static, so all instances share one sound throttle.
	/// </summary>
	private static float lastSplatSound;

	private const float MaxSoundDistance = 400f;

	private void OnEnable()
	{
		part = GetComponent<ParticleSystem>();
		collisionEvents = new List<ParticleCollisionEvent>(16);
		if (playSound)
		{
			splatSound = SoundLibrary.GetSound(spatSoundName);
		}
	}

	private void OnParticleCollision(GameObject other)
	{
		if (!(other != null) || this.collisionEvents == null)
		{
			return;
		}
		int collisionEvents = part.GetCollisionEvents(other, this.collisionEvents);
		for (int i = 0; i < collisionEvents; i++)
		{
			// For example, quality 0.3 keeps about 30% of events; a value of 1 or more keeps all
			// of them.
			if (!(quality >= 1f) && !(Random.value < quality))
			{
				continue;
			}
			ParticleCollisionEvent particleCollisionEvent = this.collisionEvents[i];
			Collider hitCollider = particleCollisionEvent.colliderComponent as Collider;
			if (!hitCollider)
			{
				continue;
			}
			// Realtime clock, so the throttle does not depend on time scale.
			if (playSound && Time.realtimeSinceStartup - lastSplatSound > SoundSettings.BloodSplatMinSoundFrequency)
			{
				Vector3 intersection = particleCollisionEvent.intersection;
				if (EntityManager.WithinSqrDistanceFromMainPlayer(intersection, MaxSoundDistance))
				{
					lastSplatSound = Time.realtimeSinceStartup;
					JALVIRIOSoundManager.PlayOneShotSimple(splatSound, intersection);
				}
			}
			if (isBlood)
			{
				if (hitCollider.gameObject.layer == LayerManager.StaticDefaultLayer)
				{
					BloodDecalsManager.CreateDecal(particleCollisionEvent.intersection, particleCollisionEvent.normal, hitCollider, BloodDecalsManager.BloodColour(bloodType));
				}
				else if (VoxelElement.GetVoxelElementFromGameObject(hitCollider.gameObject, out var voxelElement))
				{
					if (voxelElement.hasBlocksArray)
					{
						// The second point steps back along the particle's velocity by one
						// unscaled frame, giving a segment that runs into the surface.
						voxelElement.BloodCollide(particleCollisionEvent.intersection, particleCollisionEvent.intersection - particleCollisionEvent.velocity * Time.unscaledDeltaTime, 0.11f, bloodType, blockDamage, boneDamageOnWeakEnemies && !voxelElement.isClone && voxelElement.bodyPart && voxelElement.bodyPart.enemy && voxelElement.bodyPart.enemy.weakToPowerAttacks);
						if (damageAmount > 0f)
						{
							if (hasAoeZoneForDamage)
							{
								// With an AOE zone, damage is applied only on a multiplayer client
								// that is not the host, and only to an enemy the zone can damage.
								if (NetworkManager.IsMultiplayerAndNotHost && voxelElement.bodyPart && voxelElement.bodyPart.enemy && aoeZoneForDamage.CanDamageEnemy(voxelElement.bodyPart.enemy))
								{
									voxelElement.bodyPart.Hit(damageAmount, base.transform.position, particleCollisionEvent.intersection, -particleCollisionEvent.normal, 0f, 0f, null, noWeaponPlayerAttack: true);
								}
							}
							else if (voxelElement.bodyPart)
							{
								voxelElement.bodyPart.Hit(damageAmount, base.transform.position, particleCollisionEvent.intersection, -particleCollisionEvent.normal, 0f, 0f, null, noWeaponPlayerAttack: true);
							}
						}
					}
				}
				else
				{
					PTTRDecalSystem parentSystem = hitCollider.GetComponent<PTTRDecalSystem>();
					if (parentSystem)
					{
						parentSystem = parentSystem.ParentSystem;
						if (!parentSystem.atCapacity && !parentSystem.ignoreThis)
						{
							// Uses the reversed particle direction as the normal instead of the
							// surface normal.
							BloodDecalsManager.CreateDecalInSystem(parentSystem, particleCollisionEvent.intersection, -particleCollisionEvent.velocity.normalized, parentSystem.transform, BloodDecalsManager.BloodColour(bloodType, !parentSystem.singleColour));
						}
						// Skips the numDecals count below, so hits on decal systems do not move
						// toward maxDecals.
						continue;
					}
					BloodDecalsManager.CreateDecal(particleCollisionEvent.intersection, particleCollisionEvent.normal, hitCollider, BloodDecalsManager.BloodColour(bloodType));
				}
			}
			else
			{
				Vector3 normal = particleCollisionEvent.normal;
				// For a unit normal, y above 0.875 means within about 29 degrees of straight up.
				if (!onlyIfNormalIsUp || normal.y > 0.875f)
				{
					BloodDecalsManager.CreateDecal(particleCollisionEvent.intersection, normal, hitCollider, decalColour, Random.Range(minSize, maxSize));
				}
			}
			numDecals++;
			// With maxDecals 3 the component is destroyed on the fourth counted event; because
			// destruction is deferred, the remaining events in this call are still processed.
			if (maxDecals >= 0 && numDecals > maxDecals)
			{
				Object.Destroy(this);
			}
		}
	}
}

/*
 * Pins an enemy's voxel body part to this object when a trigger touch or a forward ray hits it, in
 * single player or on the host only, and holds at most one pinned part at a time. Each hit reports
 * the enemy to an EnemyStickToDamager found in the parents, which damages it once. UnStickAll
 * frees the pinned part and tells the damager about every enemy it reported. Stick also handles
 * optional blood effects, a throttled hit sound and a timed release for living enemies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyStickTo : MonoBehaviour
{
	public bool doBloodWound = true;

	public float unstickLivingAfterTime = -1f;

	public float rayVersionLength = 1f;

	public WeaponSoundData.SwingType hitSwingSound = WeaponSoundData.SwingType.Swing;

	private VoxelElement stuckBodypart;

	private Collider thisCollider;

	/// <summary>
	/// Local point for blood effects: the box collider's centre, or the transform origin for other
	/// collider types.
	/// </summary>
	private Vector3 bloodPosition;

	private EnemyStickToDamager damager;

	/// <summary>
	/// Enemies reported to the damager without being pinned here; UnStickAll releases them too.
	/// </summary>
	private List<Enemy> unpinnedDamagedEnemies = new List<Enemy>(10);

	public bool playHitSound;

	private float lastHitSound;

	public WeaponSoundData.WeaponType hitSound;

	private const float BloodFrequency = 4f;

	private void OnEnable()
	{
		damager = GetComponentInParent<EnemyStickToDamager>();
		thisCollider = GetComponent<Collider>();
		if (thisCollider is BoxCollider)
		{
			bloodPosition = ((BoxCollider)thisCollider).center;
		}
	}

	public void CheckRayWithEnemy(Enemy enemy)
	{
		if (stuckBodypart || !NetworkManager.IsSinglePlayerOrHost)
		{
			return;
		}
		VoxelElement[] voxelElements = enemy.GetVoxelElements();
		int elementCount = voxelElements.Length;
		// Casts rayVersionLength along forward against each eligible element. The first hit ends
		// the search whether or not a damager exists.
		Ray ray = new Ray(base.transform.position, base.transform.forward);
		for (int i = 0; i < elementCount; i++)
		{
			VoxelElement voxelElement = voxelElements[i];
			if (!voxelElement || voxelElement.stuck || (!voxelElement.bodyPart || !voxelElement.bodyPart.enemy || voxelElement.bodyPart.severed))
			{
				continue;
			}
			Collider collider = voxelElement.thisBoxCollider;
			if (!collider)
			{
				collider = voxelElement.thisMeshCollider;
			}
			if (collider && collider.Raycast(ray, out var _, rayVersionLength))
			{
				Stick(voxelElement);
				Vector3 bloodPoint = base.transform.TransformPoint(bloodPosition);
				if (doBloodWound)
				{
					EntityManager.BluntWoundEffectMinor(base.transform, bloodPoint, base.transform.forward, voxelElement.bodyPart.ShouldSprayBlood(), voxelElement.bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost);
				}
				if (!(damager != null))
				{
					break;
				}
				damager.EnemyStuck(voxelElement.bodyPart.enemy, bloodPoint);
				return;
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (stuckBodypart != null || !NetworkManager.IsSinglePlayerOrHost)
		{
			return;
		}
		VoxelElement hitElement = other.GetComponentInParent<VoxelElement>();
		bool hitVoxelElement = hitElement != null;
		if (hitVoxelElement && !hitElement.stuck && hitElement.bodyPart && hitElement.bodyPart.enemy && !hitElement.bodyPart.severed)
		{
			Enemy hitEnemy = hitElement.bodyPart.enemy;
			Vector3 point = base.transform.TransformPoint(bloodPosition);
			bool hasDamager = damager != null;
			if (hitElement.bodyPart.enemy.canBeKnockedDown)
			{
				Stick(hitElement);
				// lastStickToWound lives on the enemy, so all sticking objects together spawn at
				// most one wound effect per enemy every 4 seconds.
				if (doBloodWound && hitEnemy.lastStickToWound < Time.time - 4f)
				{
					EntityManager.BluntWoundEffectMinor(base.transform, point, base.transform.forward, hitElement.bodyPart.ShouldSprayBlood(), hitElement.bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost);
					hitEnemy.lastStickToWound = Time.time;
				}
			}
			else if (hasDamager && doBloodWound && hitEnemy.lastStickToWound < Time.time - 4f)
			{
				EntityManager.BluntWoundEffectMinor(hitElement.bodyPart.transform, point, base.transform.forward, hitElement.bodyPart.ShouldSprayBlood(), hitElement.bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost);
				hitEnemy.lastStickToWound = Time.time;
			}
			if (hasDamager)
			{
				damager.EnemyStuck(hitElement.bodyPart.enemy, point);
				// Enemies that were damaged but not pinned, because they cannot be knocked down or
				// Stick refused, are tracked so that UnStickAll still releases them from the
				// damager.
				if (stuckBodypart == null && !unpinnedDamagedEnemies.Contains(hitEnemy))
				{
					unpinnedDamagedEnemies.Add(hitEnemy);
				}
			}
		}
		else if (!hitVoxelElement)
		{
			// A non-voxel collider that belongs to an Enemy only switches on that enemy's
			// proximity collision.
			Enemy otherEnemy = other.GetComponent<Enemy>();
			if (otherEnemy)
			{
				otherEnemy.ForceEnableProximityCollision();
			}
		}
	}

	public void Stick(VoxelElement bodypart)
	{
		if (!bodypart.Stick())
		{
			return;
		}
		stuckBodypart = bodypart;
		// Hit sounds are throttled to one per 0.1 seconds and skipped when hitSound is its zero
		// value.
		if (playHitSound && lastHitSound < Time.time - 0.1f && hitSound != 0)
		{
			lastHitSound = Time.time;
			JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponAttack, base.transform.position, null, true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(hitSound, hitSwingSound), false, false, null);
		}
		if (unstickLivingAfterTime > 0f && bodypart != null && bodypart.enemy != null && !bodypart.enemy.isDead)
		{
			StartCoroutine(UnstickAfterTime(unstickLivingAfterTime));
		}
	}

	public void UnStickAll()
	{
		if (stuckBodypart)
		{
			stuckBodypart.UnStick();
			if (damager != null && stuckBodypart.bodyPart)
			{
				damager.EnemyUnstuck(stuckBodypart.bodyPart.enemy);
			}
		}
		stuckBodypart = null;
		// The list is only filled when a damager exists, so damager is set whenever this loop
		// runs.
		for (int i = 0; i < unpinnedDamagedEnemies.Count; i++)
		{
			damager.EnemyUnstuck(unpinnedDamagedEnemies[i]);
		}
		unpinnedDamagedEnemies.Clear();
	}

	public void Enable()
	{
		thisCollider.enabled = true;
	}

	public void Disable()
	{
		if (thisCollider)
		{
			thisCollider.enabled = false;
		}
		UnStickAll();
	}

	public IEnumerator UnstickAfterTime(float time)
	{
		while (time > 0f)
		{
			time -= Time.deltaTime;
			yield return null;
		}
		// Only a part still pinned to a living enemy is released. Disable also turns the collider
		// off, and Enable turns it back on.
		if (stuckBodypart != null && stuckBodypart.enemy != null && !stuckBodypart.enemy.isDead)
		{
			Disable();
		}
	}
}

/*
 * Handles weapon and blood hits on this voxel element. It finds the blocks near a point, a swept
 * line or a set of triangles, spends the weapon's hit force removing or bruising them, and paints
 * blood or burn effects on blocks that border empty cells. WeaponHit is the local entry point:
 * after block damage it applies enemy-level results such as knockback, fire, lethal damage and
 * explosions, and in multiplayer it packs the local hit geometry into a 34-byte message.
 * SyncWeaponHitVisualRFC decodes that message and replays it through SyncWeaponHitVisual, which
 * reuses DoDamageToBlocks but makes no Damage, Kill or Explode call on the enemy. The unmanaged
 * base-block mask from SetBaseBlocksMask must exist before IsBaseBlock or DoDamageToBlocks read
 * it.
 */
using System;
using FMODUnity;
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Builds an unmanaged bitset with one bit per block index, setting bit (index % 8) of byte
	/// (index / 8) for every entry of baseBlocks, so IsBaseBlock and DoDamageToBlocks test
	/// membership with one shift and AND rather than a scan of baseBlocks.
	/// </summary>
	private unsafe void SetBaseBlocksMask()
	{
		// The division is integer, so the length is blocksArrayLength / 8 rounded down plus one
		// byte; for 20 blocks that is 2 + 1 = 3 bytes, covering indices 0 to 23.
		baseBlockMaskArrayLength = Mathf.CeilToInt(blocksArrayLength / 8 + 1);
		baseBlockMask = (byte*)Unmanaged.NewAndInit(baseBlockMaskArrayLength, 1);
		int baseBlockCount = baseBlocks.Length;
		for (int i = 0; i < baseBlockCount; i++)
		{
			// Integer division picks the byte: base block 13 lands in byte 1 and gets bit 13 % 8 =
			// 5, value 32. Bits are OR'd, so base blocks sharing a byte and duplicate entries are
			// both harmless.
			byte* ptr = baseBlockMask + Mathf.FloorToInt(baseBlocks[i] / 8 + Mathf.Epsilon);
			*ptr |= (byte)(1 << baseBlocks[i] % 8);
		}
	}

	/// <summary>
	/// Linear search returning where block index i sits in baseBlocks, the first match if it
	/// appears more than once, or -1 when it is not a base block.
	/// </summary>
	public int BaseBlockIndex(int i)
	{
		int baseBlockCount = baseBlocks.Length;
		for (int j = 0; j < baseBlockCount; j++)
		{
			if (baseBlocks[j] == i)
			{
				return j;
			}
		}
		return -1;
	}

	/// <summary>
	/// Same search as BaseBlockIndex, giving membership as the return value and the position
	/// through baseBlockIndex, which stays -1 on a miss.
	/// </summary>
	public bool IsBaseBlock(int i, out int baseBlockIndex)
	{
		bool result = false;
		baseBlockIndex = -1;
		int baseBlockCount = baseBlocks.Length;
		for (int j = 0; j < baseBlockCount; j++)
		{
			if (baseBlocks[j] == i)
			{
				baseBlockIndex = j;
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Paints blood onto the surface blocks within radius of a world point. The point is moved into
	/// local space, BlocksNearPoint collects the candidates, and each candidate that borders an
	/// empty cell gets an effect chosen from the blood type and its current effect. Only the Green
	/// branch flags blocks for removal, so destroyHitBlocks removes nothing for the other types.
	/// </summary>
	public unsafe void BloodCollide(Vector3 point, Vector3 fromPoint, float radius, EntityManager.BloodType bloodType = EntityManager.BloodType.Normal, bool destroyHitBlocks = false, bool destroyHitBones = false)
	{
		int hitBlocksLength = 0;
		Vector3 center = base.transform.InverseTransformPoint(point);
		int* hitBlocks = BlocksNearPoint(center, radius, !destroyHitBlocks, out hitBlocksLength);
		bool[] blocksToDestroy = null;
		if (destroyHitBlocks)
		{
			// One flag per candidate, indexed in step with hitBlocks.
			blocksToDestroy = new bool[hitBlocksLength];
		}
		if (bloodType == EntityManager.BloodType.Normal)
		{
			for (int i = 0; i < hitBlocksLength; i++)
			{
				// Normal blood leaves blocks already at effect 1 or 3 alone, upgrades effect 2 to
				// 3, and sets anything else to 1.
				if (IsBlockTouchingAir(hitBlocks[i]) && blockEffects[hitBlocks[i]] != 3 && blockEffects[hitBlocks[i]] != 1)
				{
					if (blockEffects[hitBlocks[i]] == 2)
					{
						SetBlockEffect(hitBlocks[i], 3);
					}
					else
					{
						SetBlockEffect(hitBlocks[i], 1);
					}
				}
			}
		}
		else if (bloodType == EntityManager.BloodType.Blue)
		{
			for (int j = 0; j < hitBlocksLength; j++)
			{
				if (IsBlockTouchingAir(hitBlocks[j]) && blockEffects[hitBlocks[j]] != 7 && blockEffects[hitBlocks[j]] != 5)
				{
					// Blue blood turns effects 2, 3, 8 and the orange bruise constant into 7 and
					// everything else into 5; blocks already at 5 or 7 are skipped.
					if (blockEffects[hitBlocks[j]] == 2 || blockEffects[hitBlocks[j]] == 3 || blockEffects[hitBlocks[j]] == 8 || blockEffects[hitBlocks[j]] == VoxelEffect_BloodBruiseOrange)
					{
						SetBlockEffect(hitBlocks[j], 7);
					}
					else
					{
						SetBlockEffect(hitBlocks[j], 5);
					}
				}
			}
		}
		else if (bloodType == EntityManager.BloodType.Green)
		{
			for (int k = 0; k < hitBlocksLength; k++)
			{
				if (IsBlockTouchingAir(hitBlocks[k]))
				{
					// Green blood does not repaint blocks already at 6 or 8; with destroyHitBlocks
					// those blocks are instead flagged for the removal pass.
					if (blockEffects[hitBlocks[k]] != 8 && blockEffects[hitBlocks[k]] != 6)
					{
						if (blockEffects[hitBlocks[k]] == 2 || blockEffects[hitBlocks[k]] == 3 || blockEffects[hitBlocks[k]] == 7 || blockEffects[hitBlocks[k]] == VoxelEffect_BloodBruiseOrange)
						{
							SetBlockEffect(hitBlocks[k], 8);
						}
						else
						{
							SetBlockEffect(hitBlocks[k], 6);
						}
					}
					else if (destroyHitBlocks)
					{
						blocksToDestroy[k] = true;
					}
				}
			}
		}
		else if (bloodType == EntityManager.BloodType.Orange)
		{
			for (int l = 0; l < hitBlocksLength; l++)
			{
				// Orange blood turns effects 2, 3, 7 and 8 into the orange bruise constant and
				// everything else into 9, skipping blocks already at either of those.
				if (IsBlockTouchingAir(hitBlocks[l]) && blockEffects[hitBlocks[l]] != VoxelEffect_BloodBruiseOrange && blockEffects[hitBlocks[l]] != 9)
				{
					if (blockEffects[hitBlocks[l]] == 2 || blockEffects[hitBlocks[l]] == 3 || blockEffects[hitBlocks[l]] == 7 || blockEffects[hitBlocks[l]] == 8)
					{
						SetBlockEffect(hitBlocks[l], VoxelEffect_BloodBruiseOrange);
					}
					else
					{
						SetBlockEffect(hitBlocks[l], 9);
					}
				}
			}
		}
		// Without destroyHitBlocks, blocksToDestroy is null, so the method must return here before the
		// removal loop.
		if (!destroyHitBlocks)
		{
			return;
		}
		// Removal runs as its own pass after all painting, and destroyHitBones is handed to
		// DestroyBlock for each flagged block.
		for (int m = 0; m < hitBlocksLength; m++)
		{
			if (blocksToDestroy[m])
			{
				DestroyBlock(hitBlocks[m], destroyHitBones);
			}
		}
	}

	/// <summary>
	/// Allocates the picked-burn buffer, sized MaxPickedBurnVoxels, only on first use and marks the
	/// element burning; an existing buffer and its contents are kept.
	/// </summary>
	public void SetOnFire()
	{
		if (burnNextIndices == null)
		{
			burnNextIndices = new int[MaxPickedBurnVoxels];
		}
		onFire = true;
	}

	/// <summary>
	/// On the host, the same RFC is first forwarded to the other peers. Every picked burn index of
	/// 0 or more then gets effect 4, and the pick count is cleared so the next batch starts empty.
	/// If no buffer exists yet, burnableBlockIndex becomes the single pick.
	/// </summary>
	[TNet.RFC(82)]
	public void SetBurnOnOuterBlocks()
	{
		if (NetworkManager.IsMultiplayerAndHost && tnObject)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_BurnVoxels);
		}
		if (burnNextIndices == null)
		{
			burnNextIndices = new int[MaxPickedBurnVoxels];
			burnNextIndices[0] = burnableBlockIndex;
			numBurnVoxelsPicked = 1;
		}
		for (int i = 0; i < numBurnVoxelsPicked; i++)
		{
			if (burnNextIndices[i] >= 0)
			{
				int blockIndex = burnNextIndices[i];
				SetBlockEffect(blockIndex, 4);
			}
		}
		numBurnVoxelsPicked = 0;
	}

	/// <summary>
	/// True when any of the six face neighbours is empty, meaning value 0 or 255, the same empty
	/// test that DoDamageToBlocks uses.
	/// </summary>
	private unsafe bool IsBlockTouchingAir(int blockIndex)
	{
		// A grid thinner than three cells on any axis has no interior cell, so every block counts
		// as surface.
		if (width <= 2 || height <= 2 || depth <= 2)
		{
			return true;
		}
		// The index layout is x * heightTimesDepth + y * depth + z. With height and depth 4,
		// heightTimesDepth is 16, and index 21 gives x = 1, y = (21 - 16) / 4 = 1, z = 21 - 16 - 4
		// = 1.
		int x = (int)(blockIndex / (float)heightTimesDepth);
		int y = (int)((blockIndex - x * (float)heightTimesDepth) / depth);
		int z = blockIndex - x * heightTimesDepth - y * depth;
		// Boundary blocks count as touching air, and returning here keeps the six neighbour
		// offsets below inside the array.
		if (x == 0 || y == 0 || z == 0 || x == width - 1 || y == height - 1 || z == depth - 1)
		{
			return true;
		}
		// The neighbours are x ± 1, y ± 1 and z ± 1, reached through the strides heightTimesDepth,
		// depth and 1.
		byte neighbourBlock = blocks[blockIndex + heightTimesDepth];
		if (neighbourBlock == 0 || neighbourBlock == byte.MaxValue)
		{
			return true;
		}
		neighbourBlock = blocks[blockIndex - heightTimesDepth];
		if (neighbourBlock == 0 || neighbourBlock == byte.MaxValue)
		{
			return true;
		}
		neighbourBlock = blocks[blockIndex + depth];
		if (neighbourBlock == 0 || neighbourBlock == byte.MaxValue)
		{
			return true;
		}
		neighbourBlock = blocks[blockIndex - depth];
		if (neighbourBlock == 0 || neighbourBlock == byte.MaxValue)
		{
			return true;
		}
		neighbourBlock = blocks[blockIndex + 1];
		if (neighbourBlock == 0 || neighbourBlock == byte.MaxValue)
		{
			return true;
		}
		neighbourBlock = blocks[blockIndex - 1];
		if (neighbourBlock == 0 || neighbourBlock == byte.MaxValue)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// An enabled trigger has its lifetime reset; a disabled one is set up again with this
	/// element's sound type and current active block count.
	/// </summary>
	public void ReTriggerBodypartSoundTrigger()
	{
		if (enemyBodypartSoundTrigger)
		{
			if (enemyBodypartSoundTrigger.enabled)
			{
				enemyBodypartSoundTrigger.ResetLifetime();
			}
			else
			{
				enemyBodypartSoundTrigger.Setup(thisSoundType, numActiveBlocks);
			}
		}
	}

	/// <summary>
	/// hasChunkStick guards the Destroy call, so repeat calls do nothing once the stick is gone.
	/// </summary>
	public void RemoveChunkStick()
	{
		if (hasChunkStick)
		{
			UnityEngine.Object.Destroy(chunkStick);
			hasChunkStick = false;
		}
	}

	public bool IsVoxelElement()
	{
		return true;
	}

	public VoxelElement GetVoxelElement()
	{
		return this;
	}

	public Vector3 GetWorldCenter()
	{
		return base.transform.position + worldSpaceCenterOffset;
	}

	public float GetRadius()
	{
		return radius;
	}

	/// <summary>
	/// An element stops being hittable once it is destroyed or has no active blocks left.
	/// </summary>
	public bool IsHittable()
	{
		return !destroyed && numActiveBlocks > 0;
	}

	/// <summary>
	/// Handles one contact from a weapon part. It finds the touched blocks, spends the hit force on
	/// them, then applies knockback, fire, damage, kills or explosions to the enemy that owns this
	/// element, and finally sends the hit geometry to other peers. The return value is hasBlood,
	/// which here is true whenever any blocks were found.
	/// </summary>
	public unsafe bool WeaponHit(VoxelWeapon weapon)
	{
		// Init runs lazily, so a hit that arrives before setup still has block data.
		if (!hasRunInit)
		{
			Init();
		}
		if (!hasBlocksArray || numActiveBlocks <= 0)
		{
			return false;
		}
		if (weapon == null)
		{
			return false;
		}
		WeaponBase weaponBase = weapon.parentWeapon;
		bool hasWeaponBase = weaponBase != null;
		bool isHeldByThisPlayer = (hasWeaponBase && weaponBase.wasLastHeldByThisPlayer) || (!weaponBase && weapon.hasBullet && !weapon.bullet.IsVisualOnly());
		// Non-host clients process only hits from their own weapon or from a real bullet with no
		// parent weapon; every other hit returns false here.
		if (NetworkManager.IsMultiplayerAndNotHost && !isHeldByThisPlayer)
		{
			return false;
		}
		bool hasBodyPart = bodyPart != null;
		// A hit counts as player-caused when this player holds the weapon, when there is no parent
		// weapon, or when the parent weapon was last held by a player.
		bool wasLastHeldByPlayer = isHeldByThisPlayer || !hasWeaponBase || weapon.parentWeapon.wasLastHeldByPlayer;
		IEnemyTarget enemyTargetHolding = ((!hasWeaponBase) ? null : weapon.parentWeapon.characterHolding);
		Enemy enemy = ((enemyTargetHolding == null) ? null : enemyTargetHolding.GetEnemy());
		Enemy enemyIAmAttachedTo = ((hasBodyPart && !bodyPart.severed) ? bodyPart.enemy : null);
		bool isHoldingEnemy = enemyTargetHolding != null;
		bool isAttachedToEnemy = enemyIAmAttachedTo != null;
		if (enemyIAmAttachedTo && !enemyIAmAttachedTo.CanDamageVoxels())
		{
			return false;
		}
		// Enemy weapon hits are superficial unless enemies may kill each other or the weapon is a
		// bullet. An enemy that likes the player lifts this, whether it holds the weapon or owns
		// this element. forceSuperficialDamage overrides both.
		bool isSuperficial = !wasLastHeldByPlayer && !CharacterManager.EnemiesKillEachother && !weapon.hasBullet;
		if (isSuperficial && ((isHoldingEnemy && enemy.LikesPlayer()) || (isAttachedToEnemy && enemyIAmAttachedTo.LikesPlayer())))
		{
			isSuperficial = false;
		}
		if (forceSuperficialDamage)
		{
			isSuperficial = true;
		}
		bool hasBlood = false;
		bool destroyedBrain = false;
		bool hitDownwards = true;
		bool hitBaseBlocks = false;
		bool enemyIAmAttachedToIsDead = isAttachedToEnemy && enemyIAmAttachedTo.isDead;
		Vector3 attackOrigin;
		int hitStartBlockIndex = 0;
		// The stride reciprocals are refreshed on every hit, before any block query.
		heightTimesDepthRecip = 1f / heightTimesDepth;
		depthRecip = 1f / depth;
		float hitForce = weapon.hitForce;
		if (weapon.usePointLineTest)
		{
			// Only the x component of localScale converts the world damage radius into local
			// units.
			float localRadius = weapon.damageRadius / base.transform.localScale.x;
			Vector3 currentPosition = weapon.CurrentPosition;
			attackOrigin = weapon.PreviousPosition;
			Vector3 direction = (currentPosition - weapon.PreviousPosition).normalized;
			// The swept segment is lengthened by localRadius along the travel direction at both
			// ends and moved into local space; these endpoints go into packet slots 0 and 1.
			Vector3 lineEnd = base.transform.InverseTransformPoint(currentPosition + direction * localRadius);
			Vector3 lineStart = base.transform.InverseTransformPoint(weapon.PreviousPosition - direction * localRadius);
			NetSendWeaponLocalData[0] = lineEnd;
			NetSendWeaponLocalData[1] = lineStart;
			int hitBlocksLength = 0;
			int* hitBlocks = BlocksNearLine(lineStart, lineEnd, localRadius, false, out hitBlocksLength);
			if (hitBlocksLength > 0)
			{
				float blockStrengthMod = 1f;
				// Hammers against enemies whose hammerDamageMultiplier exceeds 1 make every block
				// cost a tenth of its usual force.
				if (isAttachedToEnemy && hasWeaponBase && weaponBase.isHammer && enemyIAmAttachedTo.hammerDamageMultiplier > 1f)
				{
					blockStrengthMod = 0.1f;
				}
				// The first entry is read before sorting, so the reported hit cell is the query's
				// first result, not the first in sorted order.
				hitStartBlockIndex = *hitBlocks;
				Vector3 localDirection = base.transform.InverseTransformDirection(direction);
				NetSendWeaponLocalData[2] = localDirection;
				Plane plane = new Plane(localDirection, lineStart);
				// Blocks are sorted by distance along the travel direction, measured from the
				// plane through lineStart, and DoDamageToBlocks spends force in that order.
				SortBlocksByDistance(ref hitBlocks, hitBlocksLength, localDirection, plane.distance);
				// DoDamageToBlocks' outputs hasBlood and didDamage land here in hitDownwards and
				// hitBaseBlocks.
				DoDamageToBlocks(ref hitBlocks, hitBlocksLength, weapon, isSuperficial, true, blockStrengthMod, out var numBrainRemoved, out hitDownwards, out hitBaseBlocks);
				hasBlood = true;
				if (isAttachedToEnemy && !enemyIAmAttachedTo.survivesBrainDamage)
				{
					destroyedBrain = numBrainRemoved > 0;
				}
			}
		}
		else
		{
			Vector3[] testPoints = weapon.TriangleTestPoints();
			// The damage radius is widened by half a block, converted to local units and squared.
			float localRadiusSqr = Mathf.Pow((weapon.damageRadius + halfBlockSize) / base.transform.localScale.x, 2f);
			if (!weapon.hasBullet)
			{
				// Melee hits use the midpoint of the first two test points as the attack origin;
				// bullets use the first point.
				attackOrigin = testPoints[0] * 0.5f + testPoints[1] * 0.5f;
			}
			else
			{
				attackOrigin = testPoints[0];
			}
			// All four test points move into local space and are also kept for the network packet.
			for (int i = 0; i < 4; i++)
			{
				testPoints[i] = base.transform.InverseTransformPoint(testPoints[i]);
			}
			NetSendWeaponLocalData[0] = testPoints[0];
			NetSendWeaponLocalData[1] = testPoints[1];
			NetSendWeaponLocalData[2] = testPoints[2];
			NetSendWeaponLocalData[3] = testPoints[3];
			int hitBlocksLength = 0;
			int* hitBlocks = BlocksNearTrianglesAndSort(testPoints, localRadiusSqr, out hitBlocksLength);
			if (hitBlocksLength > 0)
			{
				float blockStrengthMod = 1f;
				if (isAttachedToEnemy && hasWeaponBase && weaponBase.isHammer && enemyIAmAttachedTo.hammerDamageMultiplier > 1f)
				{
					blockStrengthMod = 0.1f;
				}
				hitStartBlockIndex = *hitBlocks;
				DoDamageToBlocks(ref hitBlocks, hitBlocksLength, weapon, isSuperficial, true, blockStrengthMod, out var numBrainRemoved, out hitDownwards, out hitBaseBlocks);
				hasBlood = true;
				if (isAttachedToEnemy && !enemyIAmAttachedTo.survivesBrainDamage)
				{
					destroyedBrain = numBrainRemoved > 0;
				}
			}
		}
		// A kill shot from the holding enemy aimed at this element's enemy counts as a brain hit
		// even if no brain block was removed.
		if (!wasLastHeldByPlayer && hasBodyPart && hasWeaponBase && isHoldingEnemy && enemy.killShotOnEnemy && enemy.killShotOnEnemy == enemyIAmAttachedTo)
		{
			hasBlood = true;
			destroyedBrain = true;
		}
		bool didSendDamageRPC = false;
		bool syncHitForce = false;
		if (weapon.hasBullet && !weapon.bullet.IsVisualOnly())
		{
			// A bullet with no parent weapon of its own borrows the bullet's parent weapon for the
			// weapon-level calls below.
			if (!hasWeaponBase)
			{
				weaponBase = weapon.bullet.parentWeapon;
				if (weaponBase)
				{
					hasWeaponBase = true;
				}
			}
			if (hasBlood)
			{
				weapon.bullet.HitEnemy(enemyIAmAttachedTo);
				// Hitting the same enemy as the bullet's previous hit sets syncHitForce, which
				// later skips weaponBase.Hit for this contact.
				if (enemyIAmAttachedTo == weapon.bullet.lastEnemyHit)
				{
					syncHitForce = true;
				}
				weapon.bullet.lastEnemyHit = enemyIAmAttachedTo;
				weapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(weapon.bullet.soundType, false, SoundSurface.SurfaceType.Flesh, false));
				if (weapon.bullet.hitForce <= 0f)
				{
					weapon.bullet.DestroyNextFrame();
				}
			}
			// With alwaysDamages, a hit that sets hitBaseBlocks deals 100000 damage at the centre
			// of the first hit cell.
			if (weapon.alwaysDamages && hitBaseBlocks && isAttachedToEnemy)
			{
				Vector3 cellWorldPoint = default(Vector3);
				int startIndex = hitStartBlockIndex;
				int cellX = (int)(startIndex / (float)heightTimesDepth);
				int cellY = (int)((startIndex - cellX * (float)heightTimesDepth) / depth);
				int cellZ = startIndex - cellX * heightTimesDepth - cellY * depth;
				// A cell centre in local space is (cell + 0.5) * blockSize plus the axis offset.
				// With cellX 2, blockSize 0.1 and xOffset -0.5 that gives 0.25 - 0.5 = -0.25, and
				// the matrix then maps the point to world space.
				cellWorldPoint.x = (cellX + 0.5f) * blockSize + xOffset;
				cellWorldPoint.y = (cellY + 0.5f) * blockSize + yOffset;
				cellWorldPoint.z = (cellZ + 0.5f) * blockSize + zOffset;
				cellWorldPoint = base.transform.localToWorldMatrix.MultiplyPoint3x4(cellWorldPoint);
				enemyIAmAttachedTo.Damage(100000f, cellWorldPoint, PrideTor.Vector3Zero, PrideTor.Vector3Zero);
			}
			if (hasBlood && hasBodyPart && !bodyPart.severed && enemyIAmAttachedTo)
			{
				// Knockdown is tried first, with a random force between the bullet's min and max
				// along its velocity; enemies that cannot be knocked down get a knockback instead.
				if (weapon.bullet.knockbackForceMax > 0f)
				{
					Vector3 normalized = weapon.bullet.velocity.normalized;
					enemyIAmAttachedTo.Knockdown(UnityEngine.Random.Range(weapon.bullet.knockbackForceMin, weapon.bullet.knockbackForceMax) * normalized, weapon.bullet.transform.position - normalized * 2.5f, true);
					if (!enemyIAmAttachedTo.canBeKnockedDown)
					{
						enemyIAmAttachedTo.Knockback(UnityEngine.Random.Range(weapon.bullet.knockbackBackForceMin, weapon.bullet.knockbackBackForceMax) * normalized);
					}
				}
				// fireChance is compared against a random value in [0, 1], so 0.25 ignites about
				// one hit in four. The host or single player ignites directly; clients use the
				// client call.
				if (weapon.bullet.fireChance > UnityEngine.Random.value)
				{
					if (NetworkManager.IsSinglePlayerOrHost)
					{
						enemyIAmAttachedTo.SetOnFire();
					}
					else
					{
						enemyIAmAttachedTo.SetOnFireClient();
					}
				}
			}
			// Set for any real bullet, whether or not blocks were hit; the arena sting below
			// requires it.
			didSendDamageRPC = true;
		}
		if (hasBlood && hasWeaponBase)
		{
			Vector3 a = default(Vector3);
			int startIndex = hitStartBlockIndex;
			int cellX = (int)(startIndex / (float)heightTimesDepth);
			int cellY = (int)((startIndex - cellX * (float)heightTimesDepth) / depth);
			int cellZ = startIndex - cellX * heightTimesDepth - cellY * depth;
			a.x = (cellX + 0.5f) * blockSize + xOffset;
			a.y = (cellY + 0.5f) * blockSize + yOffset;
			a.z = (cellZ + 0.5f) * blockSize + zOffset;
			a = base.transform.localToWorldMatrix.MultiplyPoint3x4(a);
			if (hasBodyPart && isAttachedToEnemy)
			{
				if (!syncHitForce)
				{
					Vector3 force = default(Vector3);
					// The force vector passed in is zero; the hit point and the force that comes
					// back are stored on this element.
					mostRecentHitPoint = a;
					weaponBase.Hit(bodyPart, a, force, (attackOrigin - a).normalized, attackOrigin, wasLastHeldByPlayer && !isSuperficial, weapon, hitDownwards, hitBaseBlocks ? 1f : 0f, out mostRecentHitForce);
				}
			}
			else
			{
				weaponBase.HitASeveredElement(a);
				// Elements without a living attached enemy may burst into chunks on a random roll
				// against cloneExplodeChance; otherwise a downward hit may leave a blunt wound.
				if (weaponBase.GetRandomExplosionChance(cloneExplodeChance))
				{
					ExplodeIntoChunks(weaponBase.explodeVoxelForceMin, weaponBase.explodeVoxelForceMax, attackOrigin, UnityEngine.Random.value < 0.2f, false, weaponBase.explodeVoxelSize, 0f);
				}
				else if (hitDownwards && cloneBodyPartBlood)
				{
					// The counter resets whenever the frame number advances, so each frame allows
					// at most three wound attempts.
					if (bloodWoundsFrame < Time.frameCount)
					{
						bloodWoundsFrame = Time.frameCount;
						bloodWoundsThisFrame = 0;
					}
					if (bloodWoundsThisFrame < 3)
					{
						if (wasLastHeldByPlayer)
						{
							EntityManager.BluntWoundEffect(base.transform, a, (attackOrigin - a).normalized, true, cloneBodyPartBloodType, NetworkManager.IsMultiplayerAndHost);
						}
						bloodWoundsThisFrame++;
					}
				}
			}
			// Raging or the BoomHands modifier turns this player's hits into explosions. An enemy
			// that is dead or about to die is killed and its part blown apart, a living one has
			// its part exploded with different flags, and an element with no enemy explodes into
			// chunks.
			if (isHeldByThisPlayer && (CharacterManager.player.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands)))
			{
				if (isAttachedToEnemy)
				{
					if (enemyIAmAttachedTo.IsDeadOrWillDie())
					{
						if (NetworkManager.IsSinglePlayerOrHost)
						{
							enemyIAmAttachedTo.Kill(true);
						}
						else
						{
							enemyIAmAttachedTo.KillByClient();
						}
						bodyPart.Explode(300f, 600f, attackOrigin, false, false, UnityEngine.Random.Range(0.5f, 1.8f), 0f);
						destroyedBrain = true;
					}
					else
					{
						bodyPart.Explode(300f, 600f, attackOrigin, true, true, UnityEngine.Random.Range(0.5f, 1.8f), 0.7f);
					}
				}
				else
				{
					ExplodeIntoChunks(300f, 600f, attackOrigin, false, false, UnityEngine.Random.Range(0.5f, 1.8f), 0f);
				}
			}
			else if (destroyedBrain && isAttachedToEnemy && !enemyIAmAttachedTo.IsDeadOrWillDie())
			{
				// A destroyed brain on a living enemy deals lethal damage. It is credited to the
				// main player when this player last held the weapon, and to the holding enemy
				// otherwise.
				enemyIAmAttachedTo.Damage(100000f, a, PrideTor.Vector3Zero, PrideTor.Vector3Zero, weaponBase.wasLastHeldByThisPlayer ? EntityManager.MainPlayer : enemyTargetHolding);
			}
			// When the weapon's hit force is used up, the parent weapon is told it hit something.
			if (weapon.HitForce <= 0f)
			{
				weaponBase.HitSomething(true);
			}
		}
		// standaloneDamageAmount is added at the first hit cell whenever hitBaseBlocks is set on
		// an enemy-attached element.
		if (isAttachedToEnemy && hasBlood && weapon.standaloneDamageAmount > 0f && hitBaseBlocks)
		{
			Vector3 cellWorldPoint = default(Vector3);
			int startIndex = hitStartBlockIndex;
			int cellX = (int)(startIndex / (float)heightTimesDepth);
			int cellY = (int)((startIndex - cellX * (float)heightTimesDepth) / depth);
			int cellZ = startIndex - cellX * heightTimesDepth - cellY * depth;
			cellWorldPoint.x = (cellX + 0.5f) * blockSize + xOffset;
			cellWorldPoint.y = (cellY + 0.5f) * blockSize + yOffset;
			cellWorldPoint.z = (cellZ + 0.5f) * blockSize + zOffset;
			cellWorldPoint = base.transform.localToWorldMatrix.MultiplyPoint3x4(cellWorldPoint);
			enemyIAmAttachedTo.Damage(weapon.standaloneDamageAmount, cellWorldPoint, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true);
		}
		// The arena sting fires only if the target was alive before the hit, an enemy holds the
		// weapon, a player last held it, and a real bullet made the hit.
		if (hasBlood && isAttachedToEnemy && !enemyIAmAttachedToIsDead && isHoldingEnemy && wasLastHeldByPlayer && didSendDamageRPC && GameManager.IsArena)
		{
			Arena.ArenaSting(enemyIAmAttachedTo.HealthPercentage);
		}
		// Only original elements send the sync, and only for non-superficial, player-caused hits
		// on an enemy-attached element where both network objects exist.
		if (!isClone && hasBlood && !isSuperficial && isAttachedToEnemy && isHoldingEnemy && wasLastHeldByPlayer && hasWeaponBase && NetworkManager.IsMultiplayer && weaponBase != null && weapon != null && tnObject != null && weaponBase.tnObject != null)
		{
			uint uid = weaponBase.tnObject.uid;
			byte indexOfVoxelWeapon = weaponBase.GetIndexOfVoxelWeapon(weapon);
			bool isKill = enemyIAmAttachedTo.IsDeadOrWillDie();
			// The 34-byte packet holds: bytes 0-3 the weapon's network uid; byte 4 the voxel
			// weapon's index on its parent; byte 5 the kill flag; bytes 6-29 four local vectors of
			// 6 bytes each; bytes 30-33 the hitForce read at the start, before block damage. The
			// receiver reads the same offsets.
			byte[] packet = new byte[34];
			byte[] bytes = BitConverter.GetBytes(uid);
			packet[0] = bytes[0];
			packet[1] = bytes[1];
			packet[2] = bytes[2];
			packet[3] = bytes[3];
			packet[4] = indexOfVoxelWeapon;
			// The flag is also set for regenerating elements, and on the receiver it allows brain
			// and base blocks to be removed.
			packet[5] = ((isKill || canRegenerate) ? ((byte)1) : ((byte)0));
			JALVIRIOCompression.CompressVector3To6Bytes(NetSendWeaponLocalData[0], ref packet, 6);
			JALVIRIOCompression.CompressVector3To6Bytes(NetSendWeaponLocalData[1], ref packet, 12);
			JALVIRIOCompression.CompressVector3To6Bytes(NetSendWeaponLocalData[2], ref packet, 18);
			JALVIRIOCompression.CompressVector3To6Bytes(NetSendWeaponLocalData[3], ref packet, 24);
			bytes = BitConverter.GetBytes(hitForce);
			packet[30] = bytes[0];
			packet[31] = bytes[1];
			packet[32] = bytes[2];
			packet[33] = bytes[3];
			NetworkManager.Instance.TNObjectSendMessage(canRegenerate, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncVoxelDamageVisual, packet);
		}
		return hasBlood;
	}

	/// <summary>
	/// Decodes the packet built at the end of WeaponHit and passes it to the voxel weapon's
	/// NetSyncedHit. Packets shorter than 34 bytes, or naming an unknown object or weapon, are
	/// dropped. The decoded vectors are written into NetSendWeaponLocalData, which is also the
	/// array passed on.
	/// </summary>
	[Beebyte.Obfuscator.Skip]
	[TNet.RFC(63)]
	public void SyncWeaponHitVisualRFC(byte[] data)
	{
		if (data.Length >= 34)
		{
			GameObject gameObjectFromTNetID = EntityManager.GetGameObjectFromTNetID(BitConverter.ToUInt32(data, 0));
			if (!gameObjectFromTNetID)
			{
				return;
			}
			WeaponBase weaponBase = gameObjectFromTNetID.GetComponent<WeaponBase>();
			if (!weaponBase)
			{
				return;
			}
			byte indexOfVoxelWeapon = data[4];
			VoxelWeapon voxelWeaponFromIndex = weaponBase.GetVoxelWeaponFromIndex(indexOfVoxelWeapon);
			if (voxelWeaponFromIndex)
			{
				bool doKill = data[5] == 1;
				NetSendWeaponLocalData[0] = JALVIRIOCompression.DecompressVector3From6Bytes(data, 6);
				NetSendWeaponLocalData[1] = JALVIRIOCompression.DecompressVector3From6Bytes(data, 12);
				NetSendWeaponLocalData[2] = JALVIRIOCompression.DecompressVector3From6Bytes(data, 18);
				NetSendWeaponLocalData[3] = JALVIRIOCompression.DecompressVector3From6Bytes(data, 24);
				float hitForce = BitConverter.ToSingle(data, 30);
				voxelWeaponFromIndex.NetSyncedHit(this, NetSendWeaponLocalData, doKill, hitForce);
			}
		}
	}

	/// <summary>
	/// Replays a peer's hit from local-space data. For line weapons, slots 0-2 hold the line end,
	/// start and direction; otherwise all four slots are triangle test points. Damage is never
	/// superficial, doKill decides whether brain and base blocks may go, and only bullet handling,
	/// the hit point and severed-element hits follow.
	/// </summary>
	public unsafe bool SyncWeaponHitVisual(VoxelWeapon weapon, bool doKill, Vector3[] localPositionData)
	{
		if (!hasRunInit)
		{
			Init();
		}
		if (!hasBlocksArray || numActiveBlocks <= 0)
		{
			return false;
		}
		WeaponBase weaponBase = weapon.parentWeapon;
		bool hasWeaponBase = weaponBase != null;
		bool hasBodyPart = bodyPart != null;
		Enemy enemy = (hasBodyPart && !bodyPart.severed) ? bodyPart.enemy : null;
		bool hasBlood = false;
		bool hitDownwards = true;
		bool hitBaseBlocks = false;
		int hitStartBlockIndex = 0;
		heightTimesDepthRecip = 1f / heightTimesDepth;
		depthRecip = 1f / depth;
		if (weapon.usePointLineTest)
		{
			float localRadius = weapon.damageRadius / base.transform.localScale.x;
			Vector3 lineEnd = localPositionData[0];
			Vector3 lineStart = localPositionData[1];
			Vector3 localDirection = localPositionData[2];
			int hitBlocksLength = 0;
			int* hitBlocks = BlocksNearLine(lineStart, lineEnd, localRadius, false, out hitBlocksLength);
			if (hitBlocksLength > 0)
			{
				float blockStrengthMod = 1f;
				if (enemy != null && hasWeaponBase && weaponBase.isHammer && enemy.hammerDamageMultiplier > 1f)
				{
					blockStrengthMod = 0.1f;
				}
				hitStartBlockIndex = *hitBlocks;
				Plane plane = new Plane(localDirection, lineStart);
				SortBlocksByDistance(ref hitBlocks, hitBlocksLength, localDirection, plane.distance);
				DoDamageToBlocks(ref hitBlocks, hitBlocksLength, weapon, false, doKill, blockStrengthMod, out var numBrainRemoved, out hitDownwards, out hitBaseBlocks);
				hasBlood = true;
			}
		}
		else
		{
			Vector3[] testPoints = localPositionData;
			float localRadiusSqr = Mathf.Pow((weapon.damageRadius + halfBlockSize) / base.transform.localScale.x, 2f);
			int hitBlocksLength = 0;
			int* hitBlocks = BlocksNearTrianglesAndSort(testPoints, localRadiusSqr, out hitBlocksLength);
			if (hitBlocksLength > 0)
			{
				float areaBlockStrengthMod = 1f;
				if (enemy != null && hasWeaponBase && weaponBase.isHammer && enemy.hammerDamageMultiplier > 1f)
				{
					areaBlockStrengthMod = 0.1f;
				}
				hitStartBlockIndex = *hitBlocks;
				DoDamageToBlocks(ref hitBlocks, hitBlocksLength, weapon, false, doKill, areaBlockStrengthMod, out var numBrainRemoved, out hitDownwards, out hitBaseBlocks);
				hasBlood = true;
			}
		}
		bool didSendDamageRPC = false;
		if (weapon.hasBullet && !weapon.bullet.IsVisualOnly())
		{
			if (!hasWeaponBase)
			{
				weaponBase = weapon.bullet.parentWeapon;
				if (weaponBase)
				{
					hasWeaponBase = true;
				}
			}
			if (hasBlood)
			{
				weapon.bullet.HitEnemy(enemy);
				// Here didSendDamageRPC only means the bullet hit the same enemy as last time; in
				// that case mostRecentHitPoint is not updated.
				if (enemy == weapon.bullet.lastEnemyHit)
				{
					didSendDamageRPC = true;
				}
				weapon.bullet.lastEnemyHit = enemy;
				weapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(weapon.bullet.soundType, false, SoundSurface.SurfaceType.Flesh, false));
				if (weapon.bullet.hitForce <= 0f)
				{
					weapon.bullet.DestroyNextFrame();
				}
			}
		}
		if (hasBlood && hasWeaponBase)
		{
			Vector3 cellWorldPoint = default(Vector3);
			int startIndex = hitStartBlockIndex;
			int cellX = (int)(startIndex / (float)heightTimesDepth);
			int cellY = (int)((startIndex - cellX * (float)heightTimesDepth) / depth);
			int cellZ = startIndex - cellX * heightTimesDepth - cellY * depth;
			cellWorldPoint.x = (cellX + 0.5f) * blockSize + xOffset;
			cellWorldPoint.y = (cellY + 0.5f) * blockSize + yOffset;
			cellWorldPoint.z = (cellZ + 0.5f) * blockSize + zOffset;
			cellWorldPoint = base.transform.localToWorldMatrix.MultiplyPoint3x4(cellWorldPoint);
			if (hasBodyPart)
			{
				if (!didSendDamageRPC)
				{
					mostRecentHitPoint = cellWorldPoint;
				}
			}
			else
			{
				weaponBase.HitASeveredElement(cellWorldPoint);
			}
		}
		return hasBlood;
	}

	/// <summary>
	/// Tests a bit in the mask from SetBaseBlocksMask: block 13 reads byte floor(13 / 8) = 1 with
	/// mask 1 &lt;&lt; 5 = 32.
	/// </summary>
	private unsafe bool IsBaseBlock(int blockIndex)
	{
		byte blockBit = (byte)(1 << blockIndex % 8);
		return (blockBit & baseBlockMask[Mathf.FloorToInt(blockIndex / 8f + Mathf.Epsilon)]) == blockBit;
	}

	/// <summary>
	/// Walks the blocks in the given order, spending weapon.HitForce. Each block costs its type
	/// strength minus its current effect's reduction, scaled by the multipliers below. Removable
	/// blocks are cleared while force lasts, and others may be bruised. It reports the number of
	/// brain blocks removed, whether any removed block carries the 0x80 flag, and whether any block
	/// that passed the removal checks has a positive damage amount.
	/// </summary>
	private unsafe void DoDamageToBlocks(ref int* hitBlocks, int numHitBlocks, VoxelWeapon weapon, bool superficialOnly, bool canDestroyBrainOrBase, float blockStrengthMod, out int numBrainRemoved, out bool hasBlood, out bool didDamage)
	{
		// SoftVoxels replaces the caller's modifier rather than multiplying it, so a hammer's 0.1
		// also becomes 0.03.
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.SoftVoxels))
		{
			blockStrengthMod = 0.03f;
		}
		bool forceSpent = false;
		int numBruised = 0;
		numBrainRemoved = 0;
		hasBlood = false;
		didDamage = false;
		bool canCutHair = weapon.CanCutHair;
		// Bones can break only if attacksCanDamageBone is set and either there is no body part, or
		// its enemy is dying or its bones are not protected while alive.
		bool canBreakBones = attacksCanDamageBone && (!bodyPart || bodyPart.enemy && (bodyPart.enemy.IsDeadOrWillDie() || !bodyPart.enemy.bonesCantBreakWhileAlive));
		// A raging main player makes non-superficial hits cost a fifth: strength 10 with modifier
		// 1 costs 2.
		float costMultiplier = ((!superficialOnly && EntityManager.MainPlayer.raging) ? 0.2f : 1f) * blockStrengthMod;
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			clientChangedBlocksThisFrame = true;
		}
		for (int i = 0; i < numHitBlocks; i++)
		{
			int blockIndex = hitBlocks[i];
			byte blockType = blocks[blockIndex];
			// The type flags used below are: 2 bone, 4 brain, 8 needs a weapon that can cut hair,
			// 0x40 can be bruised, 0x80 sets hasBlood when removed.
			byte typeInfo = blockTypeInfo[blockType - 1];
			bool isBone = (typeInfo & 2) == 2;
			bool isBrain = (typeInfo & 4) == 4;
			bool isEmpty = blockType == 0 || blockType == byte.MaxValue;
			bool needsHairCutter = (typeInfo & 8) == 8;
			byte blockEffect = blockEffects[blockIndex];
			byte typeIndex = blockTypeIndexMap[blockType - 1];
			// VoxelEffectSubtractStrengths, indexed by the current effect byte, lowers a block's
			// strength.
			float strength = blockTypeStrengths[typeIndex] - VoxelEffectSubtractStrengths[blockEffect];
			float damageAmount = blockTypeDamageAmounts[typeIndex];
			float cost = strength * costMultiplier;
			bool isDestructible;
			// A block is destructible only if it is not empty, its hair requirement is met, it is
			// not an indestructible bone, it is not a brain or base block unless
			// canDestroyBrainOrBase allows that, and, with indestructibleBaseBlocks, it is not a
			// base block.
			if (!isEmpty)
			{
				if (!needsHairCutter || (needsHairCutter && canCutHair))
				{
					if (!indestructibleBones || !isBone)
					{
						if (canDestroyBrainOrBase || (!isBrain && !IsBaseBlock(blockIndex)))
						{
							isDestructible = !indestructibleBaseBlocks || !IsBaseBlock(blockIndex);
						}
						else
						{
							isDestructible = false;
						}
					}
					else
					{
						isDestructible = false;
					}
				}
				else
				{
					isDestructible = false;
				}
			}
			else
			{
				isDestructible = false;
			}
			bool canRemove = isDestructible;
			// Superficial hits cannot remove bones, brains or base blocks, and every block costs
			// double, so strength 10 costs 20.
			if (superficialOnly)
			{
				if (canRemove)
				{
					canRemove = !isBone && !isBrain;
					if (canRemove)
					{
						byte blockBit = (byte)(1 << blockIndex % 8);
						if ((blockBit & baseBlockMask[Mathf.FloorToInt(blockIndex / 8f + Mathf.Epsilon)]) == blockBit)
						{
							canRemove = false;
						}
					}
				}
				cost *= 2f;
			}
			if (canRemove)
			{
				if (damageAmount > 0f)
				{
					didDamage = true;
				}
				if (IsDead)
				{
					cost *= weapon.HitForceDeadMod;
				}
				// The class, upgrade and zone multipliers of this player divide the cost, so a
				// multiplier of 2 halves it.
				if (weapon.hasParentWeapon && weapon.parentWeapon.wasLastHeldByThisPlayer)
				{
					PTTRPlayer localPlayer = CharacterManager.player;
					if (localPlayer)
					{
						cost /= localPlayer.playerClassObj.damageMultiplier;
						cost /= localPlayer.DamageUpgradeMultiplier;
						cost /= localPlayer.ZoneDamageBoostMultiplier;
					}
				}
				// When bones cannot break, bone and base blocks stay even if they passed the
				// earlier checks.
				if (!canBreakBones && canRemove)
				{
					canRemove = !isBone;
					if (canRemove)
					{
						byte blockBit = (byte)(1 << blockIndex % 8);
						if ((blockBit & baseBlockMask[Mathf.FloorToInt(blockIndex / 8f + Mathf.Epsilon)]) == blockBit)
						{
							canRemove = false;
						}
					}
				}
				if (canRemove)
				{
					// After the force first runs out, forceSpent stays set, so all later blocks can only
					// be bruised.
					if (!forceSpent && weapon.HitForce >= cost)
					{
						SetBlock(hitBlocks[i], 0);
						if (!hasSeparatedExtraObjects)
						{
							SeparateExtraObjects();
						}
						if (!hasBlood && (typeInfo & 0x80) == 128)
						{
							hasBlood = true;
						}
						if (isBrain)
						{
							numBrainRemoved++;
						}
					}
					else if ((typeInfo & 0x40) == 64)
					{
						if (blockEffect != 3 && blockEffect != 2)
						{
							if (blockEffect == 1)
							{
								SetBlockEffect(blockIndex, 3);
							}
							else if (blockEffect == 7)
							{
								SetBlockEffect(blockIndex, 7);
							}
							else if (blockEffect == 8)
							{
								SetBlockEffect(blockIndex, 8);
							}
							else
							{
								SetBlockEffect(blockIndex, 2);
							}
						}
						numBruised++;
					}
				}
			}
			// The cost is subtracted for every listed block, whether or not it was removed.
			weapon.HitForce -= cost;
			if (!(weapon.HitForce <= 0f))
			{
				continue;
			}
			// Force is clamped at zero and forceSpent latches. The loop ends early only at a check
			// where exactly six blocks have been bruised; otherwise later blocks are still visited
			// for bruising.
			weapon.HitForce = 0f;
			forceSpent = true;
			if (numBruised == 6)
			{
				break;
			}
		}
	}
}

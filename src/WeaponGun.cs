/*
 * Runs a held ranged weapon: it fires bullets, tracks ammo, hands off to melee when ammo is gone,
 * and mirrors shots to other multiplayer clients. StartAttacking is the local fire path. It spawns
 * bullets per barrel, spends ammo, and then sends either a TNet RFC (when playerGunId is 0) or a
 * compact byte packet, which remote copies replay through the ShootVisualOnly* RFC methods. PickUp
 * applies the local player's ammo upgrades once and syncs the result, and SyncAmmoCount receives
 * that count. Shot timing, accuracy drift, seeker numbering and per-frame voxel hit records are
 * instance state shared by these paths. OnEnable must run first, because it caches animation
 * states, waits and the barrel count.
 */
using System;
using System.Collections;
using UnityEngine;
using TNet;
using Beebyte.Obfuscator;

public class WeaponGun : Weapon
{
	/// <summary>
	/// Captures the ammo count at enable time as originalAmmo, so if the gun is re-enabled after
	/// firing, the baseline becomes the reduced count. The cached WaitForSeconds objects are reused
	/// by the animation coroutines.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		this.isGun = true;
		this.originalAmmo = this.ammo;
		if (this.gunAnimation != null)
		{
			// Picks the "Shoot" or "close" animation state depending on regularShootAnimName.
			this.animStateShoot = this.gunAnimation[this.regularShootAnimName ? "Shoot" : "close"];
		}
		if (this.hasLoadAnimation)
		{
			// Indexes gunAnimation without a null check, so hasLoadAnimation requires gunAnimation
			// to be assigned.
			this.animStateLoad = this.gunAnimation[this.loadAnim];
			this.loadAnimationWFS = new WaitForSeconds(this.loadDelay);
		}
		if (this.showAfterShootWithAmmo.Length != 0)
		{
			this.doShowAfterShootWithAmmo = true;
			this.afterShootShowWFS = new WaitForSeconds(this.delayInShowingAfterShoot);
		}
		// The primary shootPoint plus each extra barrel; a null shootPointExtra gives 1.
		this.numShootPoints = 1 + ((this.shootPointExtra != null) ? this.shootPointExtra.Length : 0);
	}

	public override void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody, bool rightHand = false)
	{
		base.PickUp(characterPickingUp, newParent, weaponAttack, removeRigidbody, rightHand);
		// Upgrades apply only when the local player picks up a gun still holding its original
		// count and not adjusted before. The tier adds a fixed bonus, then an ammo pack multiplies
		// the total.
		if (!this.hasAdjustedAmmo && this.ammo == this.originalAmmo && characterPickingUp.IsLocalPlayer() && characterPickingUp == CharacterManager.player)
		{
			int ammoUpgrade = CharacterManager.player.ammoUpgrade;
			// Example with ammo 1: tier 2 gives 4, and AmmoPackII makes that 12. Example with ammo
			// 2: tier 1 gives 4, and AmmoPackI makes that 8. Example with ammo 6: tier 3 gives 18,
			// and AmmoPackII makes that 54.
			if (this.ammo == 1)
			{
				if (ammoUpgrade == 1)
				{
					this.ammo = 2;
				}
				else if (ammoUpgrade == 2)
				{
					this.ammo = 4;
				}
				else if (ammoUpgrade == 3)
				{
					this.ammo = 6;
				}
			}
			else if (this.ammo < 3)
			{
				if (ammoUpgrade == 1)
				{
					this.ammo += 2;
				}
				else if (ammoUpgrade == 2)
				{
					this.ammo += 4;
				}
				else if (ammoUpgrade == 3)
				{
					this.ammo += 6;
				}
			}
			else if (ammoUpgrade == 1)
			{
				this.ammo += 3;
			}
			else if (ammoUpgrade == 2)
			{
				this.ammo += 7;
			}
			else if (ammoUpgrade == 3)
			{
				this.ammo += 12;
			}
			// AmmoPackII takes precedence; the two packs never stack.
			if (CharacterManager.player.HasItem(Beneath.Item.AmmoPackII))
			{
				this.ammo *= 3;
			}
			else if (CharacterManager.player.HasItem(Beneath.Item.AmmoPackI))
			{
				this.ammo *= 2;
			}
			// With tier 0 and no pack, ammo is unchanged, so hasAdjustedAmmo stays false and a
			// later pickup can still apply upgrades.
			if (this.ammo > this.originalAmmo)
			{
				this.hasAdjustedAmmo = true;
				if (NetworkManager.IsMultiplayer && this.tnObject)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncAmmoCount, new object[]
					{
						(short)this.ammo
					});
				}
			}
		}
		// A gun picked up empty switches to melee at once, with zero delay. hasSwitchedToMelee
		// prevents this from being scheduled twice.
		if (this.ammo <= 0 && !this.hasSwitchedToMelee)
		{
			this.hasSwitchedToMelee = true;
			base.StartCoroutine(this.SwitchToMelee(0f));
		}
		if (this.isMageStaff)
		{
			// For mage staffs, turns off emission on every listed particle system.
			int particleCount = this.disableParticlesOnPickup.Length;
			for (int i = 0; i < particleCount; i++)
			{
				ParticleSystem.EmissionModule emission = this.disableParticlesOnPickup[i].emission;
				emission.enabled = false;
			}
		}
	}

	/// <summary>
	/// Returns false only for a VoxelWeapon piece that was already recorded as hitting during the
	/// current frame. This lets a weapon made of several voxel pieces count one hit per piece per
	/// frame. A null voxelWeapon always returns true.
	/// </summary>
	public override bool HitEnemy(Enemy enemy, VoxelWeapon voxelWeapon)
	{
		if (this.useNonGunHitEnemyCheck)
		{
			return base.HitEnemy(enemy, voxelWeapon);
		}
		if (voxelWeapon != null)
		{
			if (Time.frameCount == this.lastHitFrame)
			{
				// Linear scan over the pieces recorded this frame.
				for (int i = 0; i < this.voxelWeaponsHitThisFrame; i++)
				{
					if (this.voxelWeaponHitsHandled[i] == voxelWeapon)
					{
						return false;
					}
				}
				// The record array has 60 slots, indexed by the running count.
				this.voxelWeaponHitsHandled[this.voxelWeaponsHitThisFrame] = voxelWeapon;
				this.voxelWeaponsHitThisFrame++;
			}
			else
			{
				// First hit in a new frame resets the list and records this piece in slot 0.
				this.voxelWeaponsHitThisFrame = 0;
				this.voxelWeaponHitsHandled[this.voxelWeaponsHitThisFrame] = voxelWeapon;
				this.voxelWeaponsHitThisFrame++;
				this.lastHitFrame = Time.frameCount;
			}
		}
		return true;
	}

	public override bool CanAttack()
	{
		// Fire is allowed only when strictly more than shotFrequency seconds of level time have
		// passed and ammo remains. Example: with shotFrequency 1 and a shot at 10.0, fire is
		// allowed after 11.0.
		return GameManager.LevelTime - this.shotTime > this.shotFrequency && this.ammo > 0;
	}

	/// <summary>
	/// Returns the world point under the screen centre that the shot should aim at, casting up to
	/// 1000 units against the bullet collision mask.
	/// </summary>
	private Vector3 FindCrosshairHitPoint(Vector3 shootOrigin)
	{
		Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
		RaycastHit raycastHit;
		if (Physics.Raycast(ray, out raycastHit, 1000f, LayerManager.BulletCollisionMask))
		{
			// Compares squared distances. If the hit is nearer the camera than the muzzle is,
			// aiming at it would turn the shot backwards, so a point 100 units down the view ray
			// is used instead.
			if (raycastHit.distance * raycastHit.distance < Vector3.SqrMagnitude(ray.origin - shootOrigin))
			{
				return ray.origin + ray.direction * 100f;
			}
			return raycastHit.point;
		}
		else
		{
			return ray.origin + ray.direction * 100f;
		}
	}

	/// <summary>
	/// Local fire path. It is gated only by the shot timer; ammo is checked inside, so an empty gun
	/// can still trigger the melee switch at the end.
	/// </summary>
	public override void StartAttacking()
	{
		if (GameManager.LevelTime - this.shotTime > this.shotFrequency)
		{
			// Seeker ID of the first bullet of this shot, read before seekerCount advances; the
			// seeker packet sends it so receivers number their seekers the same way.
			int firstSeekerId = this.seekerCount;
			if (this.ammo > 0)
			{
				if (this.startCombatOnShoot)
				{
					EntityManager.StartCombat();
				}
				// The tick-derived seed is also sent with plain shots, so ShootVisualOnly on other
				// clients reseeds with it and reproduces the same spread.
				int shotSeed = (int)DateTime.Now.Ticks;
				UnityEngine.Random.InitState(shotSeed);
				this.shotTime = GameManager.LevelTime;
				// Only the holder's own client spends ammo here; other clients learn the count
				// through RFC_SyncAmmoCount.
				if (!this.unlimitedAmmo && !CheatsManager.UnlimitedAmmo && this.heldByThisPlayer)
				{
					this.ammo--;
					if (NetworkManager.IsMultiplayer && this.tnObject)
					{
						NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncAmmoCount, new object[]
						{
							(short)this.ammo
						});
					}
				}
				if (!this.isMageStaff)
				{
					bool firedArcBomb = false;
					bool firedSeeker = false;
					this.seekerTargetsIndex = 0;
					for (int i = 0; i < this.numShootPoints; i++)
					{
						// Index 0 is the primary shootPoint; index i maps to shootPointExtra[i -
						// 1].
						Transform barrel = (i == 0) ? this.shootPoint : this.shootPointExtra[i - 1];
						Vector3 shotPosition;
						Quaternion shotRotation;
						if (this.heldByThisPlayer)
						{
							shotPosition = barrel.position;
							// Multi-barrel guns fire along each barrel's own rotation.
							// Single-barrel guns aim at the crosshair point, or along the player's
							// facing in top-down mode.
							if (this.numShootPoints > 1)
							{
								shotRotation = barrel.rotation;
							}
							else
							{
								if (CameraManager.TopDownMode)
								{
									if (EntityManager.MainPlayerTransform)
									{
										shotRotation = EntityManager.MainPlayerTransform.rotation;
									}
									else
									{
										shotRotation = barrel.rotation;
									}
								}
								else
								{
									shotRotation = Quaternion.LookRotation((this.FindCrosshairHitPoint(shotPosition) - shotPosition).normalized);
								}
								if (this.changeAccuracy && this.currentAccuracy > 0f)
								{
									// Accuracy recovers linearly with the time since the last
									// shot. Example: 0.5 current, 0.5 s elapsed and speed 0.6 give
									// 0.5 - 0.3 = 0.2. This recovery happens only on the
									// single-barrel path.
									this.currentAccuracy = Mathf.Clamp01(this.currentAccuracy - (Time.time - this.lastShotTime) * this.accuracyImproveSpeed);
								}
							}
						}
						else
						{
							shotPosition = barrel.position;
							shotRotation = barrel.rotation;
						}
						for (int j = 0; j < this.numBullets; j++)
						{
							GameObject bulletObject = UnityEngine.Object.Instantiate<GameObject>(this.bullet, shotPosition, shotRotation);
							Transform bulletTransform = bulletObject.transform;
							// currentAccuracy scales a random pitch and yaw offset; at 0 there is
							// none.
							if (this.currentAccuracy > 0f)
							{
								bulletTransform.Rotate(barrel.right, UnityEngine.Random.Range(-this.accuracyChangeMaxUpDown, this.accuracyChangeMaxUpDown) * this.currentAccuracy, Space.World);
								bulletTransform.Rotate(barrel.up, UnityEngine.Random.Range(-this.accuracyChangeMaxLeftRight, this.accuracyChangeMaxLeftRight) * this.currentAccuracy, Space.World);
							}
							// Vertical spread is applied only when horizontal spreadAngle is
							// non-zero.
							if (!Mathf.Approximately(this.spreadAngle, 0f))
							{
								bulletTransform.Rotate(barrel.right, UnityEngine.Random.Range(-this.spreadAngleVertical, this.spreadAngleVertical), Space.World);
								bulletTransform.Rotate(barrel.up, UnityEngine.Random.Range(-this.spreadAngle, this.spreadAngle), Space.World);
							}
							Bullet firedBullet = bulletObject.GetComponent<Bullet>();
							firedBullet.SetParentWeapon(this);
							if (firedBullet.seeker && this.characterHolding != null)
							{
								firedSeeker = true;
								if (this.characterHolding == CharacterManager.player)
								{
									// Player seekers cycle through seekerTargets round-robin
									// across bullets and barrels, so seekerTargets must be
									// non-empty here. A null slot sends the bullet straight ahead.
									IEnemyTarget playerSeekerTarget = this.seekerTargets[this.seekerTargetsIndex % this.seekerTargets.Length];
									if (playerSeekerTarget != null)
									{
										firedBullet.seekerTarget = playerSeekerTarget.GetTargetShootPointTransform();
									}
									else
									{
										firedBullet.SetVelocity(bulletTransform.forward * firedBullet.speed);
									}
									this.seekerTargetsIndex++;
								}
								else
								{
									// Seekers fired by a non-player holder home on that holder's
									// current target.
									IEnemyTarget holderTarget = this.characterHolding.GetTarget();
									if (holderTarget != null)
									{
										firedBullet.seekerTarget = holderTarget.GetTargetShootPointTransform();
									}
									else
									{
										firedBullet.SetVelocity(bulletTransform.forward * firedBullet.speed);
									}
								}
								// Every seeker gets a unique, increasing ID from seekerCount,
								// whether or not it has a target.
								firedBullet.seekerID = this.seekerCount;
								this.seekerCount += 1;
							}
							else if (firedBullet.arcBomb && this.characterHolding != null)
							{
								firedArcBomb = true;
								IEnemyTarget arcTarget = this.characterHolding.GetTarget();
								if (arcTarget != null)
								{
									// Arc bombs get a target position only if the holder has a
									// target; otherwise only SetParentWeapon has been applied.
									firedBullet.arcBombTarget = arcTarget.GetTargetPosition();
									firedBullet.SetArcValues();
								}
							}
							else
							{
								firedBullet.SetVelocity(bulletTransform.forward * firedBullet.speed);
								if (this.nextBulletDoImpactCall)
								{
									firedBullet.doImpactCall = true;
									firedBullet.bulletImpacted = this.bulletImpacted;
								}
							}
							// Cleared after every bullet, so only the first bullet of the shot can
							// carry the impact callback, and only if that bullet is a plain one.
							this.nextBulletDoImpactCall = false;
						}
						if (this.shootEffect)
						{
							UnityEngine.Object.Instantiate<GameObject>(this.shootEffect, shotPosition, barrel.rotation).transform.SetParent(base.transform, true);
						}
					}
					// Shots are broadcast when the holder is this client, or when syncShots is
					// set. Each shot sends one of three message kinds, chosen by the bullet type
					// fired.
					if (NetworkManager.IsMultiplayer && (this.syncShots || this.heldByThisPlayer))
					{
						if (firedArcBomb)
						{
							IEnemyTarget arcTarget = this.characterHolding.GetTarget();
							// Without a target, the arc position falls 5 units ahead of the gun.
							Vector3 pos = (arcTarget != null) ? arcTarget.GetTargetPosition() : (base.transform.position + base.transform.forward * 5f);
							if (this.playerGunId == 0)
							{
								NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncWeaponShootVisualOnlyArc, new object[]
								{
									this.heldByThisPlayer,
									pos
								});
							}
							else
							{
								NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.PosByteArray(this.playerGunId, pos, PTTRNet.MessageTypeCharacterShootArc), PTTRNet.MessageTypeCharacterShootArc);
							}
						}
						else if (firedSeeker)
						{
							if (this.characterHolding.IsLocalPlayer())
							{
								// Packet layout: byte 0 is the gun ID, and bytes 1-2 are the first
								// two bytes of firstSeekerId. Bytes 3-12 hold five 2-byte enemy
								// indices taken round-robin from seekerTargets, and byte 13 is the
								// message type with the level packet ID inserted.
								byte[] seekerPacket = new byte[14];
								seekerPacket[0] = this.playerGunId;
								Array.Copy(BitConverter.GetBytes(firstSeekerId), 0, seekerPacket, 1, 2);
								for (int k = 0; k < 5; k++)
								{
									IEnemyTarget packetTarget = this.seekerTargets[k % this.seekerTargets.Length];
									if (packetTarget != null && packetTarget.GetEnemy())
									{
										Array.Copy(BitConverter.GetBytes(packetTarget.GetEnemy().enemyIndex), 0, seekerPacket, 3 + k * 2, 2);
									}
									else
									{
										// short.MaxValue is written where a slot has no enemy.
										Array.Copy(BitConverter.GetBytes(short.MaxValue), 0, seekerPacket, 3 + k * 2, 2);
									}
								}
								seekerPacket[13] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeCharacterShootSeeker);
								// The packet is sent only for a non-zero gun ID.
								if (this.playerGunId != 0)
								{
									NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, seekerPacket, PTTRNet.MessageTypeCharacterShootSeeker);
								}
							}
							else
							{
								// Sends the target's player ID, which ShootVisualOnlySeeker
								// resolves to a local player model.
								IEnemyTarget holderTarget = this.characterHolding.GetTarget();
								if (holderTarget != null)
								{
									NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncWeaponShootVisualOnlySeeker, new object[]
									{
										this.heldByThisPlayer,
										holderTarget.GetPlayerID()
									});
								}
							}
						}
						else if (this.playerGunId == 0)
						{
							// Sends a point 100 units ahead of the muzzle plus the seed; receivers
							// aim from their own muzzle toward that point.
							NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncWeaponShootVisualOnly, new object[]
							{
								this.heldByThisPlayer,
								this.shootPoint.position + this.shootPoint.forward * 100f,
								shotSeed
							});
						}
						else
						{
							// Packet layout: byte 0 is the gun ID, and bytes 1-6 hold the far
							// point compressed into 6 bytes. Bytes 7-10 hold the seed and byte 11
							// holds the message type with the level packet ID.
							byte[] shotPacket = new byte[12];
							shotPacket[0] = this.playerGunId;
							JALVIRIOCompression.CompressVector3To6Bytes(this.shootPoint.position + this.shootPoint.forward * 100f, ref shotPacket, 1);
							Array.Copy(BitConverter.GetBytes(shotSeed), 0, shotPacket, 7, 4);
							shotPacket[11] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeCharacterShoot);
							NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, shotPacket, PTTRNet.MessageTypeCharacterShoot);
						}
					}
				}
				else
				{
					Vector3 staffPosition = this.shootPoint.position;
					Transform cameraTransform = Camera.main.transform;
					// The camera's forward direction, flattened to the horizontal plane.
					Vector3 heading = cameraTransform.forward;
					heading.y = 0f;
					heading.Normalize();
					bool aimAtPortal = false;
					if (PursuerPortal.Instance && (GameManager.IsSandbox || Beneath.LevelIsBloodTendril))
					{
						Vector3 toPortal = PursuerPortal.Instance.transform.position - cameraTransform.position;
						float portalDistance = toPortal.magnitude;
						// The staff targets the portal only when it is within 35 units of the
						// camera and less than 90 degrees off the flattened heading.
						if (portalDistance < 35f && Vector3.Angle(heading, toPortal / portalDistance) < 90f)
						{
							aimAtPortal = true;
						}
					}
					if (!aimAtPortal)
					{
						// The beam end lies 5 units ahead and 1-3 units up. It is snapped to the
						// nearest walkable point at the player's height, and then its original
						// height is restored.
						Vector3 beamEnd = staffPosition + heading * 5f + cameraTransform.up * UnityEngine.Random.Range(1f, 3f);
						float beamHeight = beamEnd.y;
						beamEnd.y = CharacterManager.player.transform.localPosition.y;
						beamEnd = ModuleLevelGenerator.GetNearestWalkablePoint(beamEnd);
						beamEnd.y = beamHeight;
						// dirN points from the beam end back toward the staff, so the beam starts
						// one unit beyond the staff on the side away from the target.
						Vector3 dirN = -(beamEnd - staffPosition).normalized;
						EntityManager.CreateGiantMagePortalBeam(staffPosition + dirN, beamEnd, true);
						EntityManager.CreateGiantMagePortalSkyFriendly(beamEnd, Quaternion.LookRotation(-dirN), true);
					}
					else if (this.held)
					{
						Vector3 portalPoint = PursuerPortal.Instance.transform.position + Vector3.up * 3f;
						Vector3 dirN = -(portalPoint - staffPosition).normalized;
						EntityManager.CreateGiantMagePortalBeam(staffPosition + dirN, portalPoint, true);
						PursuerPortal.Instance.DoBloodPortal();
						NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_SyncBloodPortal, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
					}
				}
				if (!string.IsNullOrEmpty(this.shootSound))
				{
					// Passes whether ammo remains and whether the gun fires faster than one shot
					// per 0.2 s.
					this.PlayHitSound(base.transform.position, false, 1f, this.shootPoint, false, this.ammo > 0, this.shotFrequency < 0.2f, false);
				}
				// The last round skips the after-shoot sound and the accuracy penalty.
				if (this.ammo > 0)
				{
					if (!string.IsNullOrEmpty(this.afterShootSound))
					{
						base.StartCoroutine(this.AfterShootSound());
					}
					if (this.changeAccuracy)
					{
						// Each shot worsens accuracy by accuracyReducePerShot, clamped to 1.
						// Example: 0.2 becomes 0.3.
						this.currentAccuracy = Mathf.Clamp01(this.currentAccuracy + this.accuracyReducePerShot);
					}
				}
				// lastShotTime uses Time.time for accuracy recovery, while shotTime uses level
				// time for the fire-rate gate.
				this.lastShotTime = Time.time;
				if (this.gunAnimator)
				{
					this.gunAnimator.SetTrigger("Shoot");
				}
				else if (this.gunAnimation)
				{
					this.PlayShootAnimation();
				}
				ObjectUtils.ActivateGameobjects(this.activateOnShoot);
				ObjectUtils.DeactivateGameobjects(this.deActivateOnShoot);
			}
			// Only the holder's client triggers the switch, after switchToMeleeDelay.
			if (this.heldByThisPlayer && this.ammo <= 0 && !this.hasSwitchedToMelee)
			{
				this.hasSwitchedToMelee = true;
				base.StartCoroutine(this.SwitchToMelee(this.switchToMeleeDelay));
			}
		}
	}

	/// <summary>
	/// A gun breaks only when its health reaches 0. It ignores every argument except breakDir, and
	/// it returns false once already broken.
	/// </summary>
	public override bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit = false, float chanceMod = 1f, bool ignoreReplaceChance = false, bool breakFromShot = false, bool breakFromHitEnviroment = false)
	{
		if (this.hasBroken)
		{
			return false;
		}
		if (this.GetHealth() <= 0f)
		{
			// Clears replaceWithOnBreakRef before BreakAndReplace runs. Mage staffs also lose
			// their gem component first.
			this.replaceWithOnBreakRef = null;
			if (this.isMageStaff)
			{
				UnityEngine.Object.Destroy(base.GetComponentInChildren<MageStaffGem>());
			}
			this.BreakAndReplace(breakDir, true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Breaks the empty gun after the delay, with a zero break direction. A negative delay skips
	/// the wait.
	/// </summary>
	private IEnumerator SwitchToMelee(float switchToMeleeDelay)
	{
		if (switchToMeleeDelay >= 0f)
		{
			yield return new WaitForSeconds(switchToMeleeDelay);
		}
		this.delayedDestroy = true;
		// createOnBreak is cleared so the break spawns nothing from it.
		this.createOnBreak = null;
		if (this.isMageStaff)
		{
			UnityEngine.Object.Destroy(base.GetComponentInChildren<MageStaffGem>());
		}
		this.BreakAndReplace(Vector3.zero, true);
		yield break;
	}

	private IEnumerator AfterShootSound()
	{
		// Counts down by frame delta time, then plays the reload sound.
		float t = this.afterShootSoundDelay;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		this.PlayReloadSound(base.transform.position, 1f);
		yield break;
	}

	/// <summary>
	/// Pushes the current ammo count, as a short, to the other clients.
	/// </summary>
	public void SyncAmmo()
	{
		NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncAmmoCount, new object[]
		{
			(short)this.ammo
		});
	}

	[RFC(79)]
	[SkipAttribute]
	public void SyncAmmoCount(short ammo)
	{
		this.hasAdjustedAmmo = true;
		this.ammo = ammo;
		if (this.ammo == 0)
		{
			this.createOnBreak = null;
		}
	}

	[RFC(72)]
	[SkipAttribute]
	public void ShootVisualOnly(bool firedByPlayer, Vector3 farTargetPoint, int spreadSeed)
	{
		if (NetworkManager.IsHost && this.startCombatOnShoot)
		{
			EntityManager.StartCombat();
		}
		if (!this.unlimitedAmmo && !CheatsManager.UnlimitedAmmo && this.heldByThisPlayer)
		{
			this.ammo--;
		}
		// Reseeding with the sender's seed makes the spread rolls below match the shot on the
		// firing client.
		UnityEngine.Random.InitState(spreadSeed);
		for (int i = 0; i < this.numBullets; i++)
		{
			GameObject bulletObject = UnityEngine.Object.Instantiate<GameObject>(this.bullet, this.shootPoint.position, Quaternion.LookRotation((farTargetPoint - this.shootPoint.position).normalized));
			Transform bulletTransform = bulletObject.transform;
			if (this.spreadAngle != 0f)
			{
				bulletTransform.Rotate(this.shootPoint.right, UnityEngine.Random.Range(-this.spreadAngleVertical, this.spreadAngleVertical), Space.World);
				bulletTransform.Rotate(this.shootPoint.up, UnityEngine.Random.Range(-this.spreadAngle, this.spreadAngle), Space.World);
			}
			Bullet firedBullet = bulletObject.GetComponent<Bullet>();
			// Bullets from a non-player shooter become visual only; player bullets keep a parent
			// weapon and velocity.
			if (!firedByPlayer)
			{
				firedBullet.MakeVisualOnly();
			}
			else
			{
				firedBullet.SetParentWeapon(this);
				firedBullet.SetVelocity(bulletTransform.forward * firedBullet.speed);
			}
		}
		if (this.shootEffect)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.shootEffect, this.shootPoint.position, this.shootPoint.rotation).transform.parent = base.transform;
		}
		if (!string.IsNullOrEmpty(this.shootSound))
		{
			this.PlayHitSound(base.transform.position, false, 1f, this.shootPoint, false, this.ammo > 0, this.shotFrequency < 0.2f, false);
		}
		if (this.ammo > 0 && !string.IsNullOrEmpty(this.afterShootSound))
		{
			base.StartCoroutine(this.AfterShootSound());
		}
		if (this.gunAnimator)
		{
			this.gunAnimator.SetTrigger("Shoot");
		}
		else if (this.gunAnimation)
		{
			this.PlayShootAnimation();
		}
		ObjectUtils.ActivateGameobjects(this.activateOnShoot);
		ObjectUtils.DeactivateGameobjects(this.deActivateOnShoot);
	}

	[RFC(73)]
	[SkipAttribute]
	public void ShootVisualOnlyArc(bool firedByPlayer, Vector3 arcTarget)
	{
		if (NetworkManager.IsHost && this.startCombatOnShoot)
		{
			EntityManager.StartCombat();
		}
		if (!this.unlimitedAmmo && !CheatsManager.UnlimitedAmmo && this.heldByThisPlayer)
		{
			this.ammo--;
		}
		for (int i = 0; i < this.numBullets; i++)
		{
			GameObject bulletObject = UnityEngine.Object.Instantiate<GameObject>(this.bullet, this.shootPoint.position, Quaternion.LookRotation(this.shootPoint.forward.normalized));
			if (this.spreadAngle != 0f)
			{
				Transform bulletTransform = bulletObject.transform;
				bulletTransform.Rotate(this.shootPoint.right, UnityEngine.Random.Range(-this.spreadAngleVertical, this.spreadAngleVertical), Space.World);
				bulletTransform.Rotate(this.shootPoint.up, UnityEngine.Random.Range(-this.spreadAngle, this.spreadAngle), Space.World);
			}
			Bullet firedBullet = bulletObject.GetComponent<Bullet>();
			if (firedBullet.arcBomb)
			{
				firedBullet.arcBombTarget = arcTarget;
				firedBullet.SetArcValues();
			}
			if (!firedByPlayer)
			{
				firedBullet.MakeVisualOnly();
			}
			else
			{
				firedBullet.SetParentWeapon(this);
			}
		}
		if (this.shootEffect)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.shootEffect, this.shootPoint.position, this.shootPoint.rotation).transform.parent = base.transform;
		}
		// Unlike the local path, the sound here is played unconditionally, with the ammo flag
		// fixed to true.
		this.PlayHitSound(base.transform.position, false, 1f, this.shootPoint, false, true, this.shotFrequency < 0.2f, false);
		if (this.ammo > 0 && !string.IsNullOrEmpty(this.afterShootSound))
		{
			base.StartCoroutine(this.AfterShootSound());
		}
		if (this.gunAnimator)
		{
			this.gunAnimator.SetTrigger("Shoot");
		}
		else if (this.gunAnimation)
		{
			this.PlayShootAnimation();
		}
		ObjectUtils.ActivateGameobjects(this.activateOnShoot);
		ObjectUtils.DeactivateGameobjects(this.deActivateOnShoot);
	}

	[RFC(74)]
	[SkipAttribute]
	public void ShootVisualOnlySeeker(bool firedByPlayer, ulong playerId)
	{
		if (NetworkManager.IsHost && this.startCombatOnShoot)
		{
			EntityManager.StartCombat();
		}
		if (!this.unlimitedAmmo && !CheatsManager.UnlimitedAmmo && this.heldByThisPlayer)
		{
			this.ammo--;
		}
		for (int i = 0; i < this.numBullets; i++)
		{
			GameObject bulletObject = UnityEngine.Object.Instantiate<GameObject>(this.bullet, this.shootPoint.position, Quaternion.LookRotation(this.shootPoint.forward.normalized));
			Transform bulletTransform = bulletObject.transform;
			if (this.spreadAngle != 0f)
			{
				bulletTransform.Rotate(this.shootPoint.right, UnityEngine.Random.Range(-this.spreadAngleVertical, this.spreadAngleVertical), Space.World);
				bulletTransform.Rotate(this.shootPoint.up, UnityEngine.Random.Range(-this.spreadAngle, this.spreadAngle), Space.World);
			}
			Bullet firedBullet = bulletObject.GetComponent<Bullet>();
			if (firedBullet.seeker)
			{
				if (playerId == NetworkManager.PlayerID)
				{
					firedBullet.seekerTarget = CharacterManager.player.GetTargetShootPointTransform();
				}
				else
				{
					NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.GetNetPlayer(playerId);
					if (netPlayer != null && netPlayer.netPlayerModel)
					{
						firedBullet.seekerTarget = NetworkManager.Instance.GetNetPlayer(playerId).netPlayerModel.GetTargetShootPointTransform();
					}
					else
					{
						firedBullet.SetVelocity(bulletTransform.forward * firedBullet.speed);
					}
				}
			}
			if (!firedByPlayer)
			{
				firedBullet.MakeVisualOnly();
			}
			else
			{
				firedBullet.SetParentWeapon(this);
			}
		}
		if (this.shootEffect)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.shootEffect, this.shootPoint.position, this.shootPoint.rotation).transform.parent = base.transform;
		}
		this.PlayHitSound(base.transform.position, false, 1f, this.shootPoint, false, true, this.shotFrequency < 0.2f, false);
		if (this.ammo > 0 && !string.IsNullOrEmpty(this.afterShootSound))
		{
			base.StartCoroutine(this.AfterShootSound());
		}
		if (this.gunAnimator)
		{
			this.gunAnimator.SetTrigger("Shoot");
		}
		else if (this.gunAnimation)
		{
			this.PlayShootAnimation();
		}
		ObjectUtils.ActivateGameobjects(this.activateOnShoot);
		ObjectUtils.DeactivateGameobjects(this.deActivateOnShoot);
	}

	[RFC(75)]
	[SkipAttribute]
	public void ShootVisualOnlySeekerPlayer(short[] enemyIds, short seekerCount, NetPlayerModel playerModel)
	{
		if (NetworkManager.IsHost && this.startCombatOnShoot)
		{
			EntityManager.StartCombat();
		}
		if (!this.unlimitedAmmo && !CheatsManager.UnlimitedAmmo && this.heldByThisPlayer)
		{
			this.ammo--;
		}
		this.seekerTargetsIndex = 0;
		for (int i = 0; i < this.numBullets; i++)
		{
			for (int j = 0; j < this.numShootPoints; j++)
			{
				Transform barrel = (j == 0) ? this.shootPoint : this.shootPointExtra[j - 1];
				Vector3 shotPosition = barrel.position;
				Quaternion shotRotation = barrel.rotation;
				GameObject bulletObject = UnityEngine.Object.Instantiate<GameObject>(this.bullet, shotPosition, shotRotation);
				Transform bulletTransform = bulletObject.transform;
				if (this.spreadAngle != 0f)
				{
					bulletTransform.Rotate(this.shootPoint.right, UnityEngine.Random.Range(-this.spreadAngleVertical, this.spreadAngleVertical), Space.World);
					bulletTransform.Rotate(this.shootPoint.up, UnityEngine.Random.Range(-this.spreadAngle, this.spreadAngle), Space.World);
				}
				Bullet firedBullet = bulletObject.GetComponent<Bullet>();
				if (firedBullet.seeker)
				{
					// Enemy IDs are used round-robin, so enemyIds must be non-empty.
					short targetEnemyId = enemyIds[this.seekerTargetsIndex % enemyIds.Length];
					this.seekerTargetsIndex++;
					Enemy targetEnemy;
					if (CharacterManager.GetEnemyByID(targetEnemyId, out targetEnemy))
					{
						firedBullet.seekerTarget = targetEnemy.GetTargetShootPointTransform();
						firedBullet.seekerID = seekerCount;
						if (playerModel)
						{
							playerModel.activeSeekers[seekerCount] = firedBullet;
						}
						// seekerCount advances for every seeker bullet, found or not, keeping IDs
						// aligned with the sender's numbering.
						seekerCount += 1;
					}
					else
					{
						firedBullet.SetVelocity(bulletTransform.forward * firedBullet.speed);
						seekerCount += 1;
					}
				}
				// Every bullet here is visual only, including seekers registered with the player
				// model.
				firedBullet.MakeVisualOnly();
			}
		}
		if (this.shootEffect)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.shootEffect, this.shootPoint.position, this.shootPoint.rotation).transform.parent = base.transform;
		}
		this.PlayHitSound(base.transform.position, false, 1f, this.shootPoint, false, true, this.shotFrequency < 0.2f, false);
		if (this.ammo > 0 && !string.IsNullOrEmpty(this.afterShootSound))
		{
			base.StartCoroutine(this.AfterShootSound());
		}
		if (this.gunAnimator)
		{
			this.gunAnimator.SetTrigger("Shoot");
		}
		else if (this.gunAnimation)
		{
			this.PlayShootAnimation();
		}
		ObjectUtils.ActivateGameobjects(this.activateOnShoot);
		ObjectUtils.DeactivateGameobjects(this.deActivateOnShoot);
	}

	/// <summary>
	/// Restarts the shoot state from time 0 at full weight. If a load animation exists, it is
	/// hidden now and swapped in after loadDelay.
	/// </summary>
	protected virtual void PlayShootAnimation()
	{
		this.animStateShoot.enabled = true;
		this.animStateShoot.weight = 1f;
		this.animStateShoot.normalizedTime = 0f;
		this.animStateShoot.speed = 1f;
		if (this.hasLoadAnimation)
		{
			this.animStateLoad.enabled = false;
			this.animStateLoad.weight = 0f;
			base.StartCoroutine(this.PlayLoadAnimation());
		}
		// Post-shot objects appear only while ammo remains.
		if (this.doShowAfterShootWithAmmo && this.ammo > 0)
		{
			base.StartCoroutine(this.ShowAfterShoot());
		}
	}

	/// <summary>
	/// After loadAnimationWFS, enables the load state and disables the shoot state.
	/// </summary>
	protected virtual IEnumerator PlayLoadAnimation()
	{
		yield return this.loadAnimationWFS;
		this.animStateLoad.enabled = true;
		this.animStateLoad.weight = 1f;
		this.animStateLoad.normalizedTime = 0f;
		this.animStateLoad.speed = 1f;
		this.animStateShoot.enabled = false;
		this.animStateShoot.weight = 0f;
		yield break;
	}

	protected virtual IEnumerator ShowAfterShoot()
	{
		yield return this.afterShootShowWFS;
		// Activates showAfterShootWithAmmo once afterShootShowWFS has elapsed.
		ObjectUtils.ActivateGameobjects(this.showAfterShootWithAmmo);
		yield break;
	}

	private const string AnimShoot = "Shoot";

	private const string AnimShoot2 = "close";

	[Header("Gun Stuff")]
	public Transform shootPoint;

	public Transform[] shootPointExtra;

	public GameObject shootEffect;

	public Animator gunAnimator;

	public Animation gunAnimation;

	private bool hasAdjustedAmmo;

	public bool unlimitedAmmo;

	/// <summary>
	/// Remaining rounds; PickUp may raise this, and it is synced as a short.
	/// </summary>
	public int ammo = 6;

	/// <summary>
	/// Baseline captured in OnEnable; PickUp upgrades only while ammo still equals it.
	/// </summary>
	private int originalAmmo = 6;

	private float shotTime;

	public float shotFrequency = 1f;

	public float spreadAngle;

	public float spreadAngleVertical;

	public GameObject bullet;

	public int numBullets = 1;

	public bool hasLoadAnimation;

	public string loadAnim = "Load";

	public float loadDelay = 0.5f;

	public bool changeAccuracy;

	/// <summary>
	/// Spread factor in the range 0 to 1; it rises per shot and decays with time since
	/// lastShotTime.
	/// </summary>
	private float currentAccuracy;

	public float accuracyReducePerShot = 0.1f;

	public float accuracyImproveSpeed = 0.6f;

	public float accuracyChangeMaxLeftRight = 5f;

	public float accuracyChangeMaxUpDown = 10f;

	private float lastShotTime;

	public string shootSound;

	public string afterShootSound;

	public float afterShootSoundDelay = 1f;

	public GameObject[] activateOnShoot;

	public GameObject[] deActivateOnShoot;

	public GameObject[] showAfterShootWithAmmo;

	protected bool doShowAfterShootWithAmmo;

	public float delayInShowingAfterShoot = 1f;

	public float switchToMeleeDelay;

	private bool hasSwitchedToMelee;

	public bool chargedShot;

	public bool startCombatOnShoot = true;

	public bool useNonGunHitEnemyCheck;

	public bool use3rdPersonOffset1;

	public bool use3rdPersonOffset2;

	/// <summary>
	/// Frame in which voxelWeaponHitsHandled was last reset; -1 means no hit has been recorded yet.
	/// </summary>
	protected int lastHitFrame = -1;

	protected VoxelWeapon[] voxelWeaponHitsHandled = new VoxelWeapon[60];

	protected AnimationState animStateShoot;

	protected AnimationState animStateLoad;

	protected WaitForSeconds loadAnimationWFS;

	protected WaitForSeconds afterShootShowWFS;

	protected int voxelWeaponsHitThisFrame;

	public ParticleSystem[] disableParticlesOnPickup;

	[NonSerialized]
	public Enemy[] seekerTargets;

	[NonSerialized]
	public int seekerTargetsIndex;

	protected int numShootPoints;

	public bool regularShootAnimName = true;

	public bool isMageStaff;

	public bool syncShots;

	/// <summary>
	/// Zero selects TNet RFCs for shot sync; any other value selects compact byte packets.
	/// </summary>
	public byte playerGunId;

	/// <summary>
	/// Next seeker ID; it is stamped on each seeker bullet this gun fires.
	/// </summary>
	private short seekerCount;

	[NonSerialized]
	public bool nextBulletDoImpactCall;

	/// <summary>
	/// Called from the first bullet's impact when nextBulletDoImpactCall was set for that shot.
	/// </summary>
	public WeaponGun.BulletImpacted bulletImpacted;

	public delegate void BulletImpacted(Vector3 position);
}

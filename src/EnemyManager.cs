/*
 * Runs the per-frame simulation of every enemy and rations enemy voice lines. Update works in
 * order: it drains a static destroy queue, ticks reaction animations, and walks
 * CharacterManager.enemies for movement and AI. It then ticks the fire, poison and entangle lists.
 * LateUpdate repeats the destroy drain, applies deaths and knockdowns, and on a multiplayer host
 * packs enemy positions into groups of 65 per move packet. Single-player or host machines run the
 * simulation; clients only run their client hooks. The static lists are shared state that EndLevel
 * and NewLevel empty, and in-range CanVocalise calls read the scene Instance, so one must have
 * passed Awake.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Pathfinding;
using Unity.Collections;
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
	/// <summary>
	/// Publishes this component as the static Instance that the CanVocalise methods read.
	/// Animator.StringToHash turns the two locomotion state names into the integer IDs kept in the
	/// static hash fields.
	/// </summary>
	private void Awake()
	{
		EnemyManager.Instance = this;
		EnemyManager.LocomotionHash = Animator.StringToHash("Locomotion");
		EnemyManager.LocomotionBoxerHash = Animator.StringToHash("Locomotion Boxer");
		if (!EnemyManager.SetupGlobals)
		{
			EnemyManager.SetupGlobals = true;
		}
	}

	/// <summary>
	/// After this, an in-range CanVocalise call dereferences a null Instance and throws, until
	/// another EnemyManager runs Awake.
	/// </summary>
	private void OnDestroy()
	{
		EnemyManager.Instance = null;
	}

	/// <summary>
	/// Empties the shared per-level lists; EnemiesToDestroy and the outside-range timestamps are
	/// left as they are.
	/// </summary>
	public static void EndLevel()
	{
		EnemyManager.DeadEnemies.Clear();
		EnemyManager.EnemiesRequiringReactionAnimationUpdate.Clear();
		EnemyManager.EnemyVocalisationsHurt.Clear();
		EnemyManager.EnemyVocalisationsDie.Clear();
		EnemyManager.EnemyVocalisationsDetect.Clear();
		EnemyManager.EnemyVocalisationsAttack.Clear();
	}

	/// <summary>
	/// Clears exactly the same lists as EndLevel, so calling either at a level boundary leaves the
	/// same state.
	/// </summary>
	public static void NewLevel()
	{
		EnemyManager.DeadEnemies.Clear();
		EnemyManager.EnemiesRequiringReactionAnimationUpdate.Clear();
		EnemyManager.EnemyVocalisationsHurt.Clear();
		EnemyManager.EnemyVocalisationsDie.Clear();
		EnemyManager.EnemyVocalisationsDetect.Clear();
		EnemyManager.EnemyVocalisationsAttack.Clear();
	}

	/// <summary>
	/// Two regimes. Beyond the configured squared range from the camera, one global timestamp
	/// throttles hurt vocals to one per MinHurtVocalRateOutsidePlayerRange seconds. Inside it, the
	/// inspector-set vocalsLimitHurt applies, and an inactive limit allows every call. Because
	/// LastHurtVocalOutsideRange starts at -10, the first distant call at Time.time 0 passes
	/// whenever the minimum rate is under 10 seconds.
	/// </summary>
	public static bool CanVocaliseHurt(Vector3 position, float priority)
	{
		if (PrideTor.DistanceSqr(position, EnemyManager.CameraPosition) > SoundSettings.RangeFromPlayerForVocalsLimitsToFunctionSqr)
		{
			if (Time.time - EnemyManager.LastHurtVocalOutsideRange > SoundSettings.MinHurtVocalRateOutsidePlayerRange)
			{
				EnemyManager.LastHurtVocalOutsideRange = Time.time;
				return true;
			}
			return false;
		}
		else
		{
			EnemyVocalsLimit enemyVocalsLimit = EnemyManager.Instance.vocalsLimitHurt;
			if (!enemyVocalsLimit.active)
			{
				return true;
			}
			return EnemyManager.CanVocalise(EnemyManager.EnemyVocalisationsHurt, position, priority, enemyVocalsLimit);
		}
	}

	/// <summary>
	/// Same scheme as CanVocaliseHurt with the die timestamp, rate and limit; each category keeps
	/// its own timestamp and list, so a die vocal never uses up hurt capacity.
	/// </summary>
	public static bool CanVocaliseDie(Vector3 position, float priority)
	{
		if (PrideTor.DistanceSqr(position, EnemyManager.CameraPosition) > SoundSettings.RangeFromPlayerForVocalsLimitsToFunctionSqr)
		{
			if (Time.time - EnemyManager.LastDieVocalOutsideRange > SoundSettings.MinDieVocalRateOutsidePlayerRange)
			{
				EnemyManager.LastDieVocalOutsideRange = Time.time;
				return true;
			}
			return false;
		}
		else
		{
			EnemyVocalsLimit enemyVocalsLimit = EnemyManager.Instance.vocalsLimitDie;
			if (!enemyVocalsLimit.active)
			{
				return true;
			}
			return EnemyManager.CanVocalise(EnemyManager.EnemyVocalisationsDie, position, priority, enemyVocalsLimit);
		}
	}

	/// <summary>
	/// Detect variant of the same two-regime check.
	/// </summary>
	public static bool CanVocaliseDetect(Vector3 position, float priority)
	{
		if (PrideTor.DistanceSqr(position, EnemyManager.CameraPosition) > SoundSettings.RangeFromPlayerForVocalsLimitsToFunctionSqr)
		{
			if (Time.time - EnemyManager.LastDetectVocalOutsideRange > SoundSettings.MinDetectVocalRateOutsidePlayerRange)
			{
				EnemyManager.LastDetectVocalOutsideRange = Time.time;
				return true;
			}
			return false;
		}
		else
		{
			EnemyVocalsLimit enemyVocalsLimit = EnemyManager.Instance.vocalsLimitDetect;
			if (!enemyVocalsLimit.active)
			{
				return true;
			}
			return EnemyManager.CanVocalise(EnemyManager.EnemyVocalisationsDetect, position, priority, enemyVocalsLimit);
		}
	}

	/// <summary>
	/// Attack variant of the same two-regime check.
	/// </summary>
	public static bool CanVocaliseAttack(Vector3 position, float priority)
	{
		if (PrideTor.DistanceSqr(position, EnemyManager.CameraPosition) > SoundSettings.RangeFromPlayerForVocalsLimitsToFunctionSqr)
		{
			if (Time.time - EnemyManager.LastAttackVocalOutsideRange > SoundSettings.MinAttackVocalRateOutsidePlayerRange)
			{
				EnemyManager.LastAttackVocalOutsideRange = Time.time;
				return true;
			}
			return false;
		}
		else
		{
			EnemyVocalsLimit enemyVocalsLimit = EnemyManager.Instance.vocalsLimitAttack;
			if (!enemyVocalsLimit.active)
			{
				return true;
			}
			return EnemyManager.CanVocalise(EnemyManager.EnemyVocalisationsAttack, position, priority, enemyVocalsLimit);
		}
	}

	/// <summary>
	/// Walks the category's list once. Entries older than vocalLifetime are removed in place, with
	/// index and count stepping back so the next entry is not skipped. Live entries within range
	/// are counted, and a weaker one is taken over. Example with maxVocalsInRange 2: two nearby
	/// entries of priority 5 and a caller of priority 3 reach the cap, so nothing is added and
	/// false returns. A caller of priority 7 overwrites the first one, stops with numInRange 0, and
	/// also appends an entry.
	/// </summary>
	private static bool CanVocalise(List<EnemyManager.EnemyVocalisation> enemyVocalisations, Vector3 position, float priority, EnemyVocalsLimit vocalsLimit)
	{
		bool result = false;
		float time = Time.time;
		// Squared distances are compared against range squared, e.g. range 10 gives 100.
		float rangeSqr = vocalsLimit.range * vocalsLimit.range;
		int numInRange = 0;
		int i = 0;
		int count = enemyVocalisations.Count;
		while (i < count)
		{
			EnemyManager.EnemyVocalisation enemyVocalisation = enemyVocalisations[i];
			if (enemyVocalisation.time < time - vocalsLimit.vocalLifetime)
			{
				enemyVocalisations.RemoveAt(i);
				i--;
				count--;
			}
			else
			{
				if (PrideTor.DistanceSqr(position, enemyVocalisation.position) < rangeSqr)
				{
					if (enemyVocalisation.priority < priority)
					{
						// EnemyVocalisation is a class, so these writes change the entry held in
						// the list itself, also restarting its lifetime from now.
						enemyVocalisation.priority = priority;
						enemyVocalisation.position = position;
						enemyVocalisation.time = time;
						result = true;
						break;
					}
					numInRange++;
					if (numInRange >= vocalsLimit.maxVocalsInRange)
					{
						break;
					}
				}
			}
			i++;
		}
		// Reached both after a full walk and after a takeover break. A takeover normally leaves
		// numInRange under the cap, so a new entry is usually added as well.
		if (numInRange < vocalsLimit.maxVocalsInRange)
		{
			enemyVocalisations.Add(new EnemyManager.EnemyVocalisation(time, position, priority));
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Receiver side of the destroy message built in Update and LateUpdate. It reads consecutive
	/// 4-byte network IDs and queues matching Enemy components, leaving destruction to the next
	/// drain. The i + 4 &lt;= length test drops the trailing message-type byte: with length 9 it
	/// reads offsets 0 and 4 and stops. Zero IDs, left by the host for enemies that were null, are
	/// skipped.
	/// </summary>
	[SkipRename]
	public static void DestroyEnemiesFromHost(byte[] bytes, int length)
	{
		for (int i = 0; i + 4 <= length; i += 4)
		{
			uint networkID = BitConverter.ToUInt32(bytes, i);
			if (networkID > 0U)
			{
				GameObject gameObjectFromTNetID = EntityManager.GetGameObjectFromTNetID(networkID);
				if (gameObjectFromTNetID)
				{
					Enemy enemy = gameObjectFromTNetID.GetComponent<Enemy>();
					if (enemy)
					{
						EnemyManager.EnemiesToDestroy.Add(enemy);
					}
				}
			}
		}
	}

	/// <summary>
	/// Caches the network role once per frame. isSinglePlayerOrHost selects the authoritative
	/// simulation path, while multiplayer clients only run DoUpdateMuliplayerClient and the
	/// entangle list.
	/// </summary>
	private void Update()
	{
		bool isMultiplayer = NetworkManager.IsMultiplayer;
		bool isHost = NetworkManager.IsHost;
		bool isSinglePlayerOrHost = !isMultiplayer || isHost;
		// Height below which an in-combat enemy's local position triggers MoveToResetPoint: -100
		// for UGC, -15 for sandbox, otherwise -10.
		float resetHeight = GameManager.IsUGC ? -100f : (GameManager.IsSandbox ? -15f : -10f);
		bool hasLevel = Level.Instance;
		float deltaTime = Time.deltaTime;
		RichAI.MostRecentTime = Time.time;
		// CameraPosition keeps its previous value when there is no main player or camera, so vocal
		// range checks then use that older point.
		if (EntityManager.MainPlayer && EntityManager.MainPlayer.mainCamera)
		{
			EnemyManager.CameraPosition = EntityManager.MainPlayer.mainCamera.transform.position;
		}
		int count = EnemyManager.EnemiesToDestroy.Count;
		if (count > 0)
		{
			if (isMultiplayer && isHost)
			{
				// Packet layout is one 4-byte ID slot per queued enemy, in queue order, plus a
				// final byte from InsertLevelPacketIDIntoUpperBit, so 3 enemies give 13 bytes.
				// Slots for null enemies stay zero, which the receiver skips.
				byte[] packet = new byte[4 * count + 1];
				for (int i = 0; i < count; i++)
				{
					Enemy enemy = EnemyManager.EnemiesToDestroy[i];
					if (enemy != null)
					{
						Array.Copy(BitConverter.GetBytes(enemy.GetNetworkID()), 0, packet, i * 4, 4);
					}
				}
				packet[packet.Length - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeDestroyEnemies);
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, packet, PTTRNet.MessageTypeDestroyEnemies);
			}
			// Every machine draining the queue destroys the objects, not just the host; Unity's
			// Destroy takes effect at the end of the frame.
			for (int j = 0; j < count; j++)
			{
				Enemy enemy2 = EnemyManager.EnemiesToDestroy[j];
				if (enemy2 != null)
				{
					UnityEngine.Object.Destroy(enemy2.gameObject);
				}
			}
			EnemyManager.EnemiesToDestroy.Clear();
		}
		// Entries that are null, dead or not yet started, or whose DoUpdateReactionAnimation
		// returns false, are dropped. Stepping k back keeps the element shifted into slot k from
		// being skipped.
		if (isSinglePlayerOrHost)
		{
			int count2 = EnemyManager.EnemiesRequiringReactionAnimationUpdate.Count;
			int k = 0;
			while (k < count2)
			{
				Enemy enemy3 = EnemyManager.EnemiesRequiringReactionAnimationUpdate[k];
				if (enemy3 != null && !enemy3.isDead && enemy3.hasRunStart)
				{
					if (!enemy3.DoUpdateReactionAnimation())
					{
						EnemyManager.EnemiesRequiringReactionAnimationUpdate.RemoveAt(k);
						k--;
						count2--;
					}
				}
				else
				{
					EnemyManager.EnemiesRequiringReactionAnimationUpdate.RemoveAt(k);
					k--;
					count2--;
				}
				k++;
			}
		}
		// During Beneath level generation all enemy ticking is skipped, including the flag reset
		// at the end, so a pending relation icon refresh waits for generation to finish.
		if (!GameManager.IsBeneath || !ModuleLevelGenerator.GeneratingLevel)
		{
			float frameNumber = Time.frameCount;
			// The navigation step is capped at twice the smoothed frame time; e.g. smoothDeltaTime
			// 0.016 with a 0.1 s hitch gives 0.032 instead of 0.1.
			float navDeltaTime = Mathf.Min(Time.smoothDeltaTime * 2f, Time.deltaTime) * 1f;
			int count3 = CharacterManager.enemies.Count;
			int numNavUpdates = 0;
			for (int l = 0; l < count3; l++)
			{
				Enemy enemy4 = CharacterManager.enemies[l];
				if (enemy4 != null && !enemy4.isDead && enemy4.hasRunStart)
				{
					if (enemy4.forceCheckLOD)
					{
						enemy4.ForceCheckLOD();
					}
					if (isSinglePlayerOrHost)
					{
						if (enemy4.navAgentActivated)
						{
							enemy4.rvoController.DoUpdate();
							// Nav-driven enemies take their center from the RVO controller's last
							// position raised by one unit; the others get it from their transform
							// in LateUpdate.
							enemy4.centerPoint = enemy4.rvoController.lastFramePosition;
							enemy4.centerPoint.y = enemy4.centerPoint.y + 1f;
						}
						// RequiresRelationIconUpdate is cleared only after this pass, so every
						// enemy with a non-negative faction refreshes its icon in the same frame.
						if (EnemyManager.RequiresRelationIconUpdate && enemy4.faction >= 0)
						{
							enemy4.UpdateRelationIcon(CharacterManager.FactionRelations[enemy4.faction]);
						}
						if (enemy4.inCombat)
						{
							if (hasLevel)
							{
								Vector3 localPosition = enemy4.transform.localPosition;
								// forcePositionReset moves the enemy even above resetHeight;
								// without a Level instance neither check runs.
								if (enemy4.forcePositionReset || localPosition.y < resetHeight)
								{
									enemy4.MoveToResetPoint();
								}
							}
							enemy4.DoUpdate(deltaTime);
						}
						else
						{
							enemy4.DoUpdatePreCombat(deltaTime);
						}
						// numNavUpdates is never incremented, so this test always passes while it stays 0.
						if (enemy4.navAgentActivated && numNavUpdates < 300)
						{
							Transform navMeshAgentTransform = enemy4.navMeshAgentTransform;
							Quaternion localRotation = navMeshAgentTransform.localRotation;
							Vector3 position = localRotation * Vector3.forward;
							enemy4.navMeshAgent.DoUpdate(navDeltaTime, navMeshAgentTransform.localPosition, localRotation, position, frameNumber);
							enemy4.navMeshAgent.DoUpdateEnd(navDeltaTime);
						}
					}
					else if (isMultiplayer)
					{
						enemy4.DoUpdateMuliplayerClient();
					}
					// If the update changed the enemy list's size, l steps back one so the slot is
					// visited again. With 5 enemies, if updating index 2 removes it, count3
					// becomes 4 and the enemy shifted into index 2 is updated next.
					int count4 = CharacterManager.enemies.Count;
					if (count3 != count4)
					{
						count3 = count4;
						l--;
					}
				}
			}
			int count5;
			int count6;
			int count7;
			if (isSinglePlayerOrHost)
			{
				// When FireUpdate leaves onFire false, the loop steps back and shrinks its count
				// as though the entry had left the list; null entries are removed here directly.
				// The poison loop below follows the same pattern.
				count5 = CharacterManager.enemiesOnFire.Count;
				int m = 0;
				while (m < count5)
				{
					Enemy enemy5 = CharacterManager.enemiesOnFire[m];
					if (enemy5 != null)
					{
						enemy5.FireUpdate();
						if (!enemy5.onFire)
						{
							m--;
							count5--;
						}
					}
					else
					{
						CharacterManager.enemiesOnFire.RemoveAt(m);
						m--;
						count5--;
					}
					m++;
				}
				count6 = CharacterManager.enemiesPoisoned.Count;
				int n = 0;
				while (n < count6)
				{
					Enemy enemy6 = CharacterManager.enemiesPoisoned[n];
					if (enemy6 != null)
					{
						enemy6.PoisonUpdate();
						if (!enemy6.poisoned)
						{
							n--;
							count6--;
						}
					}
					else
					{
						CharacterManager.enemiesPoisoned.RemoveAt(n);
						n--;
						count6--;
					}
					n++;
				}
			}
			// Entangle updates run on clients too, unlike fire and poison, which only
			// single-player or host machines tick.
			count7 = CharacterManager.enemiesStunned.Count;
			int stunnedIndex = 0;
			while (stunnedIndex < count7)
			{
				Enemy enemy7 = CharacterManager.enemiesStunned[stunnedIndex];
				if (enemy7 != null)
				{
					enemy7.EntangleUpdate();
					if (!enemy7.isEntangled)
					{
						stunnedIndex--;
						count7--;
					}
				}
				else
				{
					CharacterManager.enemiesStunned.RemoveAt(stunnedIndex);
					stunnedIndex--;
					count7--;
				}
				stunnedIndex++;
			}
			EnemyManager.RequiresRelationIconUpdate = false;
		}
	}

	/// <summary>
	/// Repeats Update's destroy drain, so enemies queued during the enemy updates leave within the
	/// same frame.
	/// </summary>
	private void LateUpdate()
	{
		bool isMultiplayer = NetworkManager.IsMultiplayer;
		bool isHost = NetworkManager.IsHost;
		int count = EnemyManager.EnemiesToDestroy.Count;
		if (count > 0)
		{
			if (isMultiplayer && isHost)
			{
				byte[] packet = new byte[4 * count + 1];
				for (int i = 0; i < count; i++)
				{
					Enemy enemy = EnemyManager.EnemiesToDestroy[i];
					if (enemy != null)
					{
						Array.Copy(BitConverter.GetBytes(enemy.GetNetworkID()), 0, packet, i * 4, 4);
					}
				}
				packet[packet.Length - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeDestroyEnemies);
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, packet, PTTRNet.MessageTypeDestroyEnemies);
			}
			for (int j = 0; j < EnemyManager.EnemiesToDestroy.Count; j++)
			{
				if (EnemyManager.EnemiesToDestroy[j] != null)
				{
					UnityEngine.Object.Destroy(EnemyManager.EnemiesToDestroy[j].gameObject);
				}
			}
			EnemyManager.EnemiesToDestroy.Clear();
		}
		if (!GameManager.IsBeneath || !ModuleLevelGenerator.GeneratingLevel)
		{
			int enemyCount = CharacterManager.enemies.Count;
			if (enemyCount > 0)
			{
				bool sendMovePacket = false;
				int numGroups = 1;
				// Move packets go out at most once per EnemyMovePacketFrequency seconds of real
				// time, each carrying one group of up to 65 enemies.
				if (isMultiplayer && isHost && CharacterManager.LastEnemyMovePacketTime < Time.realtimeSinceStartup - CharacterManager.EnemyMovePacketFrequency)
				{
					// numGroups is the alive total split into blocks of 65, rounded up: 130 alive
					// gives 2, 131 gives 3. When the current group reaches numGroups, it wraps to
					// 0 and EnemyUpdatePacketIndex advances to a new cycle.
					numGroups = Mathf.CeilToInt((CharacterManager.totalEnemiesAdded - CharacterManager.EnemiesKilled) / 65f);
					if (CharacterManager.EnemyUpdatePacketGroupCurrent >= numGroups)
					{
						CharacterManager.EnemyUpdatePacketGroupCurrent = 0;
						CharacterManager.EnemyUpdatePacketIndex++;
					}
					sendMovePacket = true;
					CharacterManager.BeginEnemyMovePacket();
				}
				int enemyUpdatePacketGroupCurrent = CharacterManager.EnemyUpdatePacketGroupCurrent;
				int groupStart = enemyUpdatePacketGroupCurrent * 65;
				int groupEnd = groupStart + 65;
				int liveIndex = 0;
				short firstEnemyIndex = 0;
				short lastEnemyIndex = 0;
				float time = Time.time;
				bool isSinglePlayerOrHost = !isMultiplayer || isHost;
				for (int i = 0; i < enemyCount; i++)
				{
					Enemy enemy2 = CharacterManager.enemies[i];
					if (enemy2 != null && enemy2.hasRunStart)
					{
						if (!enemy2.isDead)
						{
							if (isSinglePlayerOrHost)
							{
								// Death from health applies only after one prior late update. A
								// freshly spawned enemy at zero health first gets its counter
								// raised and is killed on the next LateUpdate.
								if (enemy2.numLateUpdates > 0 && enemy2.health <= 0f)
								{
									enemy2.Kill(enemy2.VeryRecentlyDamagedByPlayer(), enemy2.hitPoint, enemy2.hitForce);
								}
								else
								{
									enemy2.numLateUpdates++;
									// A pending knockdown uses the stored hit force and point and
									// is skipped if the enemy is already down; the flag is cleared
									// either way, so it acts once.
									if (enemy2.requiresKnockdown)
									{
										if (!enemy2.IsKnockedDown)
										{
											Vector3 hitForce = enemy2.hitForce;
											Vector3 raycastHit = enemy2.hitPoint;
											enemy2.Knockdown(hitForce, raycastHit, true);
										}
										enemy2.requiresKnockdown = false;
									}
									if (!enemy2.inCombat)
									{
										enemy2.DoLateUpdatePreCombat();
									}
									enemy2.DoLateUpdate();
									if (!enemy2.isEntangled)
									{
										// A knocked-down enemy that is not entangled has its root
										// moved to the hips bone position.
										if (enemy2.IsKnockedDown)
										{
											if (enemy2.hipsTransform)
											{
												enemy2.transform.position = enemy2.hipsTransform.position;
											}
										}
									}
									if (sendMovePacket)
									{
										// liveIndex counts only living host-simulated enemies. Those in
										// positions [group*65, group*65+65) go into this packet,
										// and the first and last enemyIndex mark the range sent.
										if (liveIndex >= groupStart && liveIndex < groupEnd)
										{
											if (liveIndex == groupStart)
											{
												firstEnemyIndex = enemy2.enemyIndex;
											}
											lastEnemyIndex = enemy2.enemyIndex;
											enemy2.DoLateUpdateMultiplayerHost(enemyUpdatePacketGroupCurrent);
										}
										liveIndex++;
									}
									if (!enemy2.navAgentActivated)
									{
										enemy2.centerPoint = enemy2.transform.position;
									}
									enemy2.UpdateLOD();
								}
							}
							else if (isMultiplayer)
							{
								enemy2.DoLateUpdateMultiplayerClient();
							}
							// An enemy that just died or was disabled is not passed to
							// SpatialPartitioning. If that changed the list size, i steps back as
							// in Update so the shifted entry is still processed.
							if (enemy2 == null || !enemy2.enabled || enemy2.isDead)
							{
								int count2 = CharacterManager.enemies.Count;
								if (enemyCount != count2)
								{
									enemyCount = count2;
									i--;
								}
							}
							else
							{
								SpatialPartitioning.UpdateEnemy(enemy2, time);
							}
						}
						else if (enemy2.hipsTransform)
						{
							enemy2.centerPoint = enemy2.hipsTransform.position;
							enemy2.UpdateLOD();
						}
					}
				}
				if (sendMovePacket)
				{
					// firstEnemyIndex and lastEnemyIndex stay 0 when no enemy fell in the group's
					// slice.
					CharacterManager.SendEnemyMovePacket((byte)numGroups, firstEnemyIndex, lastEnemyIndex);
				}
			}
			// Drops dead enemies whose object or hips are gone; the rest keep their LOD following
			// the hips.
			int count3 = EnemyManager.DeadEnemies.Count;
			int j = 0;
			while (j < count3)
			{
				Enemy enemy3 = EnemyManager.DeadEnemies[j];
				if (enemy3 == null || enemy3.hipsTransform == null)
				{
					EnemyManager.DeadEnemies.RemoveAt(j);
					j--;
					count3--;
				}
				else
				{
					enemy3.centerPoint = enemy3.hipsTransform.position;
					enemy3.UpdateLOD();
				}
				j++;
			}
		}
		if (NetworkManager.IsMultiplayer)
		{
			// A blank packet goes to the other peers every LateUpdate in multiplayer, on host and
			// client alike.
			NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others, null);
		}
	}

	/// <summary>
	/// Compares the weapon's network ID with each living enemy's pending weaponToAssign. Every
	/// enemy waiting on that ID picks the weapon up, and an empty list does nothing.
	/// </summary>
	public static void AssignNewWeaponToAppropriateEnemy(Weapon weapon)
	{
		uint networkID = weapon.GetNetworkID();
		int count = CharacterManager.enemies.Count;
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				Enemy enemy = CharacterManager.enemies[i];
				if (enemy != null && !enemy.isDead && enemy.hasWeaponToAssign && enemy.weaponToAssign == networkID)
				{
					enemy.ClientPickUpWeapon(weapon);
				}
			}
		}
	}

	public const string AnimationNameLocomotion = "Locomotion";

	public const string AnimationNameLocomotionBoxer = "Locomotion Boxer";

	/// <summary>
	/// Filled in Awake; stays 0 until an EnemyManager has woken.
	/// </summary>
	public static int LocomotionHash;

	public static int LocomotionBoxerHash;

	/// <summary>
	/// Per-category limits set on the scene instance; they apply only to vocals inside the camera
	/// range.
	/// </summary>
	public EnemyVocalsLimit vocalsLimitHurt;

	public EnemyVocalsLimit vocalsLimitDie;

	public EnemyVocalsLimit vocalsLimitDetect;

	public EnemyVocalsLimit vocalsLimitAttack;

	public const float BeneathRangeFromPlayerForMovement = 90f;

	public const float BeneathRangeFromPlayerForMovementSqr = 8100f;

	public const float EnemyUpdateSpeed = 1f;

	/// <summary>
	/// Starts true, so the first simulated frame refreshes every relation icon.
	/// </summary>
	public static bool RequiresRelationIconUpdate = true;

	public static bool EnemySlowTime = false;

	/// <summary>
	/// Drained in both Update and LateUpdate, then cleared.
	/// </summary>
	public static List<Enemy> EnemiesToDestroy = new List<Enemy>();

	public static List<Enemy> EnemiesRequiringReactionAnimationUpdate = new List<Enemy>();

	public static List<Enemy> DeadEnemies = new List<Enemy>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsHurt = new List<EnemyManager.EnemyVocalisation>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsDie = new List<EnemyManager.EnemyVocalisation>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsDetect = new List<EnemyManager.EnemyVocalisation>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsAttack = new List<EnemyManager.EnemyVocalisation>();

	/// <summary>
	/// Starting at -10 lets the first distant vocal of each category pass at startup.
	/// </summary>
	private static float LastDieVocalOutsideRange = -10f;

	private static float LastDetectVocalOutsideRange = -10f;

	private static float LastAttackVocalOutsideRange = -10f;

	private static float LastHurtVocalOutsideRange = -10f;

	/// <summary>
	/// Last known main camera position, refreshed at the start of Update.
	/// </summary>
	private static Vector3 CameraPosition;

	public const int MaxEnemies = 300;

	private static EnemyManager Instance;

	private static EnemyNavUpdate[] EnemyNavUpdateJobs = null;

	private static bool SetupGlobals = false;

	/// <summary>
	/// Decremented with Interlocked by EnemyNavUpdate jobs, which may run on worker threads, so any
	/// other change to it must also be atomic.
	/// </summary>
	public static int EnemyNavJobsRunning = 0;

	/// <summary>
	/// Record of one recent vocal; being a class, it is shared with the list and edited in place by
	/// CanVocalise.
	/// </summary>
	public class EnemyVocalisation
	{
		public EnemyVocalisation(float time, Vector3 position, float priority)
		{
			this.time = time;
			this.position = position;
			this.priority = priority;
		}

		public float time;

		public Vector3 position;

		public float priority;
	}
}

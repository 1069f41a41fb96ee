using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Pathfinding;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Drives every enemy each frame from one place: behaviour, navigation, fire, poison and
/// entanglement ticks, LOD and dead-body upkeep. The host or single player simulates; multiplayer
/// clients only apply what the host sends.
/// </summary>
public class EnemyManager : MonoBehaviour
{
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

	private void OnDestroy()
	{
		EnemyManager.Instance = null;
	}

	public static void EndLevel()
	{
		EnemyManager.DeadEnemies.Clear();
		EnemyManager.EnemiesRequiringReactionAnimationUpdate.Clear();
		EnemyManager.EnemyVocalisationsHurt.Clear();
		EnemyManager.EnemyVocalisationsDie.Clear();
		EnemyManager.EnemyVocalisationsDetect.Clear();
		EnemyManager.EnemyVocalisationsAttack.Clear();
	}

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
	/// Far from the camera, a single shared timestamp throttles all hurt lines to one per
	/// MinHurtVocalRateOutsidePlayerRange. Close by, the per-area limit applies unless its settings
	/// are inactive. The other three CanVocalise methods follow the same pattern.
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
	/// Caps how many voice lines of one kind can play near each other. Entries older than
	/// vocalLifetime are pruned as the list is walked. A nearby entry with lower priority is taken
	/// over in place, so a louder line replaces a quieter one without raising the count. Otherwise
	/// the line is allowed only while fewer than maxVocalsInRange live entries lie within range.
	/// Example: with maxVocalsInRange 2 and two equal-priority entries nearby, a third
	/// equal-priority call returns false.
	/// </summary>
	private static bool CanVocalise(List<EnemyManager.EnemyVocalisation> enemyVocalisations, Vector3 position, float priority, EnemyVocalsLimit vocalsLimit)
	{
		bool result = false;
		float time = Time.time;
		float num = vocalsLimit.range * vocalsLimit.range;
		int num2 = 0;
		int i = 0;
		int count = enemyVocalisations.Count;
		while (i < count)
		{
			EnemyManager.EnemyVocalisation enemyVocalisation = enemyVocalisations[i];
			if (enemyVocalisation.time < time - vocalsLimit.vocalLifetime)
			{
				enemyVocalisations.RemoveAt(i);
				// Step back after RemoveAt so the shifted element at i is not skipped, and shrink
				// the cached count to match.
				i--;
				count--;
			}
			else
			{
				if (PrideTor.DistanceSqr(position, enemyVocalisation.position) < num)
				{
					if (enemyVocalisation.priority < priority)
					{
						enemyVocalisation.priority = priority;
						enemyVocalisation.position = position;
						enemyVocalisation.time = time;
						result = true;
						// Stop at the first takeover, so one call replaces at most one entry.
						break;
					}
					num2++;
					if (num2 >= vocalsLimit.maxVocalsInRange)
					{
						// Once the cap is reached, later entries are neither pruned nor checked in
						// this call.
						break;
					}
				}
			}
			i++;
		}
		// Reached both after a full walk and after a takeover break. A takeover normally leaves
		// num2 under the cap, so a new entry is usually added as well.
		if (num2 < vocalsLimit.maxVocalsInRange)
		{
			enemyVocalisations.Add(new EnemyManager.EnemyVocalisation(time, position, priority));
			result = true;
		}
		return result;
	}

	[SkipRename]
	public static void DestroyEnemiesFromHost(byte[] bytes, int length)
	{
		for (int i = 0; i + 4 <= length; i += 4)
		{
			uint num = BitConverter.ToUInt32(bytes, i);
			if (num > 0U)
			{
				GameObject gameObjectFromTNetID = EntityManager.GetGameObjectFromTNetID(num);
				if (gameObjectFromTNetID)
				{
					Enemy component = gameObjectFromTNetID.GetComponent<Enemy>();
					if (component)
					{
						EnemyManager.EnemiesToDestroy.Add(component);
					}
				}
			}
		}
	}

	private void Update()
	{
		bool flag = NetworkManager.IsMultiplayer;
		bool isHost = NetworkManager.IsHost;
		bool flag2 = !flag || isHost;
		// Below this local height a fighting enemy is moved back to its reset point. UGC levels
		// allow -100, sandbox -15, and everything else -10.
		float num = GameManager.IsUGC ? -100f : (GameManager.IsSandbox ? -15f : -10f);
		bool flag3 = Level.Instance;
		float deltaTime = Time.deltaTime;
		RichAI.MostRecentTime = Time.time;
		if (EntityManager.MainPlayer && EntityManager.MainPlayer.mainCamera)
		{
			EnemyManager.CameraPosition = EntityManager.MainPlayer.mainCamera.transform.position;
		}
		int count = EnemyManager.EnemiesToDestroy.Count;
		if (count > 0)
		{
			if (flag && isHost)
			{
				// Payload is 4 bytes per enemy plus one trailing packet ID byte. Example: 3
				// enemies make 13 bytes. Null slots stay zero, and receivers skip zeros.
				byte[] array = new byte[4 * count + 1];
				for (int i = 0; i < count; i++)
				{
					Enemy enemy = EnemyManager.EnemiesToDestroy[i];
					if (enemy != null)
					{
						Array.Copy(BitConverter.GetBytes(enemy.GetNetworkID()), 0, array, i * 4, 4);
					}
				}
				array[array.Length - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(24);
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, array, 24);
			}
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
		if (flag2)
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
		if (!GameManager.IsBeneath || !ModuleLevelGenerator.GeneratingLevel)
		{
			float num2 = (float)Time.frameCount;
			// Nav step is capped at twice the smoothed delta and at the raw delta, so a single
			// long frame cannot launch agents.
			float num3 = Mathf.Min(Time.smoothDeltaTime * 2f, Time.deltaTime) * 1f;
			int count3 = CharacterManager.enemies.Count;
			int num4 = 0;
			for (int l = 0; l < count3; l++)
			{
				Enemy enemy4 = CharacterManager.enemies[l];
				if (enemy4 != null && !enemy4.isDead && enemy4.hasRunStart)
				{
					if (enemy4.forceCheckLOD)
					{
						enemy4.ForceCheckLOD();
					}
					if (flag2)
					{
						if (enemy4.navAgentActivated)
						{
							enemy4.rvoController.DoUpdate();
							enemy4.centerPoint = enemy4.rvoController.lastFramePosition;
							enemy4.centerPoint.y = enemy4.centerPoint.y + 1f;
						}
						if (EnemyManager.RequiresRelationIconUpdate && enemy4.faction >= 0)
						{
							enemy4.UpdateRelationIcon(CharacterManager.FactionRelations[enemy4.faction]);
						}
						if (enemy4.inCombat)
						{
							if (flag3)
							{
								Vector3 localPosition = enemy4.transform.localPosition;
								if (enemy4.forcePositionReset || localPosition.y < num)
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
						// num4 is never incremented, so this test always passes while it stays 0.
						if (enemy4.navAgentActivated && num4 < 300)
						{
							Transform navMeshAgentTransform = enemy4.navMeshAgentTransform;
							Quaternion localRotation = navMeshAgentTransform.localRotation;
							Vector3 position = localRotation * Vector3.forward;
							enemy4.navMeshAgent.DoUpdate(num3, navMeshAgentTransform.localPosition, localRotation, position, num2);
							enemy4.navMeshAgent.DoUpdateEnd(num3);
						}
					}
					else if (flag)
					{
						enemy4.DoUpdateMuliplayerClient();
					}
					// An update can add or remove enemies. When the count changes, the same index
					// is processed again and the bound is refreshed.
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
			if (flag2)
			{
				count5 = CharacterManager.enemiesOnFire.Count;
				int m = 0;
				while (m < count5)
				{
					Enemy enemy5 = CharacterManager.enemiesOnFire[m];
					if (enemy5 != null)
					{
						enemy5.FireUpdate();
						// FireUpdate is expected to remove the enemy from enemiesOnFire when it
						// stops burning, so the index steps back without calling RemoveAt here.
						// The poison and entangle loops rely on the same rule.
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
			count7 = CharacterManager.enemiesStunned.Count;
			int num5 = 0;
			while (num5 < count7)
			{
				Enemy enemy7 = CharacterManager.enemiesStunned[num5];
				if (enemy7 != null)
				{
					enemy7.EntangleUpdate();
					if (!enemy7.isEntangled)
					{
						num5--;
						count7--;
					}
				}
				else
				{
					CharacterManager.enemiesStunned.RemoveAt(num5);
					num5--;
					count7--;
				}
				num5++;
			}
			// Relation icons are refreshed for one full pass only. Setting the flag again requests
			// another pass.
			EnemyManager.RequiresRelationIconUpdate = false;
		}
	}

	private void LateUpdate()
	{
		bool flag = NetworkManager.IsMultiplayer;
		bool isHost = NetworkManager.IsHost;
		int count = EnemyManager.EnemiesToDestroy.Count;
		if (count > 0)
		{
			if (flag && isHost)
			{
				byte[] array = new byte[4 * count + 1];
				for (int i = 0; i < count; i++)
				{
					Enemy enemy = EnemyManager.EnemiesToDestroy[i];
					if (enemy != null)
					{
						Array.Copy(BitConverter.GetBytes(enemy.GetNetworkID()), 0, array, i * 4, 4);
					}
				}
				array[array.Length - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(24);
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, array, 24);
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
			int num = CharacterManager.enemies.Count;
			if (num > 0)
			{
				bool flag2 = false;
				int num2 = 1;
				if (flag && isHost && CharacterManager.LastEnemyMovePacketTime < Time.realtimeSinceStartup - CharacterManager.EnemyMovePacketFrequency)
				{
					// Live enemies are split into groups of 65, and each move-packet tick sends
					// one group. Example: 200 live enemies make 4 groups. Once the current group
					// reaches the group count, it wraps to 0 and the packet index advances.
					num2 = Mathf.CeilToInt((float)(CharacterManager.totalEnemiesAdded - CharacterManager.EnemiesKilled) / 65f);
					if (CharacterManager.EnemyUpdatePacketGroupCurrent >= num2)
					{
						CharacterManager.EnemyUpdatePacketGroupCurrent = 0;
						CharacterManager.EnemyUpdatePacketIndex++;
					}
					flag2 = true;
					CharacterManager.BeginEnemyMovePacket();
				}
				int enemyUpdatePacketGroupCurrent = CharacterManager.EnemyUpdatePacketGroupCurrent;
				int num3 = enemyUpdatePacketGroupCurrent * 65;
				int num4 = num3 + 65;
				int num5 = 0;
				short num6 = 0;
				short num7 = 0;
				float time = Time.time;
				bool flag3 = !flag || isHost;
				for (int i = 0; i < num; i++)
				{
					Enemy enemy2 = CharacterManager.enemies[i];
					if (enemy2 != null && enemy2.hasRunStart)
					{
						if (!enemy2.isDead)
						{
							if (flag3)
							{
								// Health can drop to zero during the frame. The kill is deferred
								// until at least one LateUpdate has already run for this enemy.
								if (enemy2.numLateUpdates > 0 && enemy2.health <= 0f)
								{
									enemy2.Kill(enemy2.VeryRecentlyDamagedByPlayer(), enemy2.hitPoint, enemy2.hitForce);
								}
								else
								{
									enemy2.numLateUpdates++;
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
										if (enemy2.IsKnockedDown)
										{
											if (enemy2.hipsTransform)
											{
												// A knocked-down, non-entangled body follows its
												// ragdoll hips, so the root position stays where the
												// body actually lies.
												enemy2.transform.position = enemy2.hipsTransform.position;
											}
										}
									}
									if (flag2)
									{
										// num5 counts only living host-simulated enemies. Those in
										// positions [group*65, group*65+65) go into this packet,
										// and the first and last enemyIndex mark the range sent.
										if (num5 >= num3 && num5 < num4)
										{
											if (num5 == num3)
											{
												num6 = enemy2.enemyIndex;
											}
											num7 = enemy2.enemyIndex;
											enemy2.DoLateUpdateMultiplayerHost(enemyUpdatePacketGroupCurrent);
										}
										num5++;
									}
									if (!enemy2.navAgentActivated)
									{
										enemy2.centerPoint = enemy2.transform.position;
									}
									enemy2.UpdateLOD();
								}
							}
							else if (flag)
							{
								enemy2.DoLateUpdateMultiplayerClient();
							}
							// Kill or a late update can remove this enemy from the list. The index
							// is revisited, the same way as in Update.
							if (enemy2 == null || !enemy2.enabled || enemy2.isDead)
							{
								int count2 = CharacterManager.enemies.Count;
								if (num != count2)
								{
									num = count2;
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
				if (flag2)
				{
					CharacterManager.SendEnemyMovePacket((byte)num2, num6, num7);
				}
			}
			// Dead bodies still need LOD updates from their hips. An entry is dropped once the
			// enemy or its hips no longer exist.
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
			// Sent every LateUpdate in multiplayer, even on frames with no enemy traffic.
			NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others, null);
		}
	}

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

	public static int LocomotionHash;

	public static int LocomotionBoxerHash;

	public EnemyVocalsLimit vocalsLimitHurt;

	public EnemyVocalsLimit vocalsLimitDie;

	public EnemyVocalsLimit vocalsLimitDetect;

	public EnemyVocalsLimit vocalsLimitAttack;

	public const float BeneathRangeFromPlayerForMovement = 90f;

	public const float BeneathRangeFromPlayerForMovementSqr = 8100f;

	public const float EnemyUpdateSpeed = 1f;

	public static bool RequiresRelationIconUpdate = true;

	public static bool EnemySlowTime = false;

	public static List<Enemy> EnemiesToDestroy = new List<Enemy>();

	public static List<Enemy> EnemiesRequiringReactionAnimationUpdate = new List<Enemy>();

	public static List<Enemy> DeadEnemies = new List<Enemy>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsHurt = new List<EnemyManager.EnemyVocalisation>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsDie = new List<EnemyManager.EnemyVocalisation>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsDetect = new List<EnemyManager.EnemyVocalisation>();

	public static List<EnemyManager.EnemyVocalisation> EnemyVocalisationsAttack = new List<EnemyManager.EnemyVocalisation>();

	/// <summary>
	/// Starting at -10 lets the first far-away line of each kind through at level start.
	/// </summary>
	private static float LastDieVocalOutsideRange = -10f;

	private static float LastDetectVocalOutsideRange = -10f;

	private static float LastAttackVocalOutsideRange = -10f;

	private static float LastHurtVocalOutsideRange = -10f;

	private static Vector3 CameraPosition;

	public const int MaxEnemies = 300;

	private static EnemyManager Instance;

	private static EnemyNavUpdate[] EnemyNavUpdateJobs = null;

	private static bool SetupGlobals = false;

	public static int EnemyNavJobsRunning = 0;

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

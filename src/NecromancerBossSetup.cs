/*
 * Runs the necromancer boss room: it spawns the boss and one minion per minion spawn point,
 * records each one as it is set up, and drives the entrance sequence. AllPlayersInEntrance starts
 * a slow gate-opening coroutine. That coroutine starts the fight once the gate is 80% open, or as
 * soon as CloseMainGate, started by AllPlayersThroughEntrance, has flagged that players went
 * through. During the fight Update kills minions that leave the room box. OpenMainGateAfter later
 * fades the screen out and declares the level won. The host mirrors the entrance events to the
 * other players with one-byte sync messages.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class NecromancerBossSetup : MonoBehaviour
{
	public Transform bossSpawn;
	public Transform[] minionSpawns;
	public BeneathEnemyInfo bossEnemyInfo;
	public BeneathEnemyInfo minionEnemyInfo;
	public EnemyTriggerZone enemyTriggerZone;
	public Transform mainGate;
	public ChallengeGate challengeGate;
	public Transform openMainGatePosition;
	public Transform closedMainGatePosition;
	public Collider mainGateClosedCollision;
	
	[NonSerialized]
	public Module module;
	
	private EnemyNecromancer bossEnemy;
	private EnemyMinion[] minions;
	/// <summary>
	/// Count of filled entries in minions, advanced by SetupEnemy. Update only scans this many
	/// entries.
	/// </summary>
	private int numMinionsSpawned;

	/// <summary>
	/// Inclusive range of enemy indices that SpawnEnemies handed to the boss and its minions.
	/// IsEnemyFromBossRoom reads it.
	/// </summary>
	private int enemyMinIndex, enemyMaxIndex;
	/// <summary>
	/// Next free slot in enemyTriggerZone.enemies, which SpawnEnemies sizes to the boss plus one
	/// slot per minion spawn.
	/// </summary>
	private int enemiesAddedToZone = 0;

	public Trap[] trapsToActivate;

	public BeneathWeaponInfo[] weaponsForSpawns;
	public BeneathWeaponInfo[] shieldsForSpawns;
	public BeneathEnemyInfo[] spawnableHumans;
	public BeneathEnemyInfo[] spawnableMonsters;

	public BossMoveRange bossMoveRange;
	public Transform exitPosition;
	
	private BossHealthHUD bossHealthHud;

	private JALVIRIOSoundSource gateLoopSound;
	private bool hasGateLoopSound;

	public BoxCollider roomExtents;
	/// <summary>
	/// Counts Update frames while Beneath.InBossFight is set. The minion bounds check waits until
	/// this passes 10.
	/// </summary>
	int inBossFightFrames;
	
	public GameObject corridorBlackVisual;

	public GameObject groundBlood, groundBodies;

	[NonSerialized]
	public BossRoomEntranceTrigger bossRoomEntranceTrigger;
	
	void Start()
	{
		mainGate.transform.localPosition = closedMainGatePosition.localPosition;
		bossHealthHud = BossHealthHUD.Instance;
	}

	void OnDestroy()
	{
		if (hasGateLoopSound)
		{
			if (gateLoopSound)
			{
				gateLoopSound.Stop();
				gateLoopSound = null;
			}

			hasGateLoopSound = false;
		}
	}
	
	/// <summary>
	/// Net count of CheckAirlock enter calls minus exit calls. It can go below zero.
	/// </summary>
	private int numNetInside = 0;
	private float lastAirlockCheckTime;
	private bool playersThroughEntrance;
	void Update()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (lastAirlockCheckTime < Time.time - 1 && bossRoomEntranceTrigger && bossRoomEntranceTrigger.enabled)
			{
				// When the count is not positive, the second clause reduces to hasTriggered. So a
				// check runs whenever anyone is counted inside or the trigger has fired, and
				// lastAirlockCheckTime only advances when a check actually runs.
				if (numNetInside > 0 || (numNetInside <= 0 && bossRoomEntranceTrigger.hasTriggered))
				{
					lastAirlockCheckTime = Time.time;
					bossRoomEntranceTrigger.CheckEntrance(true);
				}
			}
		}
		
		if (Beneath.InBossFight)
		{
			inBossFightFrames++;
			if (inBossFightFrames > 10)
			{
				for (int i = 0; i < numMinionsSpawned; i++)
				{
					EnemyMinion minion = minions[i];
					if (minion != null && !minion.IsDead())
					{
						// The box is centred on the collider's transform and sized by its local
						// scale, so the collider's own size and center are ignored.
						Bounds roomBounds = new Bounds(roomExtents.transform.position, roomExtents.transform.localScale);
						// Tests a point one unit above the minion's target position. A live minion
						// whose point falls outside the box is killed.
						if(!roomBounds.Contains(minion.GetTargetPosition() + Vector3.up))
						{
							minion.Kill();
						}
					}
				}
			}
		}
	}
	
	[ContextMenu("Spawn Enemies")]
	public void SpawnEnemies(LevelRNG levelRNG)
	{
		Enemy.Type type;
		EnemySettings settings;
		EnemyAppearance.EnumEnemyAppearance appearance;
		// One spawn-info object is shared by the boss and every minion spawn.
		Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo();
		additionalSpawnInfo.nonCombatAnimation = 32767;
		additionalSpawnInfo.faction = 1;
		// Both arrays must exist before SetupEnemy runs, because it fills them in call order.
		enemyTriggerZone.enemies = new Enemy[1 + minionSpawns.Length];
		minions = new EnemyMinion[minionSpawns.Length];

		// the boss
		BeneathEnemyInfo enemyInfo = bossEnemyInfo;
		type = enemyInfo.enemyType[levelRNG.Range(0, enemyInfo.enemyType.Length)];
		// An empty settings list gives null settings, and an empty appearance list gives None,
		// without drawing from levelRNG.
		settings = (enemyInfo.enemySettings.Length > 0) ? enemyInfo.enemySettings[levelRNG.Range(0, enemyInfo.enemySettings.Length)] : null;
		appearance = (enemyInfo.enemyAppearanceOptions.Length > 0) ? enemyInfo.enemyAppearanceOptions[levelRNG.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;
		enemyMinIndex = ModuleLevelGenerator.GetNextEnemyIndex();
		// This is a first estimate only; the loop overwrites it with each minion's actual index.
		// For example, if the boss gets 40 and three minions get 41, 42 and 43, the range ends up
		// as 40..43.
		enemyMaxIndex = enemyMinIndex + minionSpawns.Length;
		EntityManager.SpawnEnemy(bossSpawn, settings, appearance, additionalSpawnInfo, -1, -1, type, enemyMinIndex, -1, -1);

		for (int i = 0; i < minionSpawns.Length; i++)
		{
			enemyInfo = minionEnemyInfo;
			type = enemyInfo.enemyType[levelRNG.Range(0, enemyInfo.enemyType.Length)];
			settings = (enemyInfo.enemySettings.Length > 0) ? enemyInfo.enemySettings[levelRNG.Range(0, enemyInfo.enemySettings.Length)] : null;
			appearance = (enemyInfo.enemyAppearanceOptions.Length > 0) ? enemyInfo.enemyAppearanceOptions[levelRNG.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;
			enemyMaxIndex = ModuleLevelGenerator.GetNextEnemyIndex();
			EntityManager.SpawnEnemy(minionSpawns[i], settings, appearance, additionalSpawnInfo, -1, -1, type, enemyMaxIndex, -1, -1);
		}
	}
	
	public void PostEnemySpawnSetup()
	{
		mainGateClosedCollision.enabled = true;
	}

	public bool IsEnemyFromBossRoom(int enemyIndex)
	{
		// Both ends are inclusive, so the boss's index and the last minion's index both count.
		return enemyIndex >= enemyMinIndex && enemyIndex <= enemyMaxIndex;
	}

	public void SetupSettingsForEnemy(int enemyIndex)
	{
	}

	/// <summary>
	/// Registers each enemy in the module, takes the next trigger-zone slot, and links the boss to
	/// the HUD or appends a minion by type. SpawnEnemies must have sized both arrays first.
	/// </summary>
	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		if (module)
			module.enemies.Add(enemy);
		enemyTriggerZone.enemies[enemiesAddedToZone] = enemy;
		enemiesAddedToZone++;
		if(enemy.thisEnemyType == Enemy.Type.BossNecromancer)
		{
			bossEnemy = (EnemyNecromancer)enemy;
			BossHealthHUD.Instance.boss = bossEnemy;
			bossEnemy.necromancerBossSetup = this;
		}
		else if (enemy.thisEnemyType == Enemy.Type.Minion)
		{
			minions[numMinionsSpawned] = (EnemyMinion)enemy;
			numMinionsSpawned++;
		}
	}
	
	public void CheckAirlock(bool entered)
	{
		if (entered)
		{
			numNetInside++;
		}
		else
		{
			numNetInside--;
		}
	}
	
	/// <summary>
	/// Sets up the boss intro: it closes the challenge gate behind the players and starts opening
	/// the main gate. In single player, game time runs at 0.4 until OpenMainGate ends.
	/// </summary>
	public void AllPlayersInEntrance()
	{
		Debug.Log("AllPlayersInEntrance");
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_BeginBossFight1, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}

		if (NetworkManager.IsSinglePlayer)
		{
			TimeScaleManager.SetNormalTimeScale(0.4f);
		}
		enemyTriggerZone.enabled = true;
		Beneath.InBossFightIntro = true;
		challengeGate.Close();
		StartCoroutine(OpenMainGate());
		BeneathBossUI.ShowBossName(LocalisationManager.Translate("THE NECROMANCER"), 0);
	}
	
	/// <summary>
	/// Sends the host's close message to the others, then swings the main gate shut behind the
	/// players.
	/// </summary>
	public void AllPlayersThroughEntrance()
	{
		Debug.Log("AllPlayersThroughEntrance");

		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_CloseBossFight1Gate, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}

		StartCoroutine(CloseMainGate());
	}


	[ContextMenu("Start Fight")]
	public void StartFight()
	{
		Debug.Log("StartFight");
		bool skipShowVisual = true;
		for (int i = 0; i < trapsToActivate.Length; i++)
		{
			if (skipShowVisual)
			{
				// skipShowVisual is set true just above, so every trap is synced before it is
				// armed.
				trapsToActivate[i].Sync();
			}
			trapsToActivate[i].canActivate = true;
		}
		ModuleLevelGenerator.DestroyPursuer();
		Beneath.InBossFight = true;
		Beneath.IncrementSavedValue(Beneath.SavedValues.TimesFoughtBoss1);
		Beneath.InBossFightIntro = false;
		if (!NetworkManager.IsSinglePlayerOrHost)
			return;
		enemyTriggerZone.Trigger();
		for (int i = 0; i < minions.Length; i++)
		{
			minions[i].StartShielding(bossEnemy, true);
		}
		
		ModuleLevelGenerator.DestroyAllOriginalEnemies = true;
		ModuleLevelGenerator.DestroyAllSpawnedEnemies = true;
	}

	IEnumerator OpenMainGate()
	{
		Debug.Log("OpenMainGate");
		bool startedFight = false;
		// Only one gate loop sound runs at a time. It is stopped at the end of this coroutine or
		// in OnDestroy.
		if (!hasGateLoopSound)
		{
			gateLoopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("LargeGateLoop"), mainGate.position,
				null, 1f, 1, 200, 1, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false,
				false);
			hasGateLoopSound = true;
		}
		
		ModuleLevelGenerator.Instance.DestroyRUIStuff();
		
		// Culling is switched off and the room's PortalCullingRoom is shown before the gate starts
		// to move.
		PortalCullingManager.SkipCulling = true;
		var cullingRoom = module.GetComponentInChildren<PortalCullingRoom>();
		if (cullingRoom)
		{
			cullingRoom.Show();
		}
		else
		{
			Debug.LogError("Couldn't find PortalCullingRoom on ruins boss room");
		}
		corridorBlackVisual.SetActive(true);
		
		float t = 0;
		while (t < 1f)
		{
			// t rises by 0.08 per game second, so a full opening takes 12.5 game seconds. At the
			// 0.4 single-player time scale that is about 31 real seconds.
			t += Time.deltaTime * 0.08f;
			if (t > 1f)
				t = 1;
			// Once CloseMainGate has set the flag, the fight starts if it has not already, and the
			// loop exits without moving the gate further. The sound stop and time-scale reset
			// below still run.
			if (playersThroughEntrance)
			{
				if (!startedFight)
				{
					StartFight();
					startedFight = true;
				}
				break;
			}
			
			mainGate.localPosition = Vector3.Lerp(closedMainGatePosition.localPosition, openMainGatePosition.localPosition, PrideTor.SmoothStep(0, 1, t));
			// t passes 0.8 after 10 game seconds. At that point the fight starts and the
			// closed-gate collider is switched off.
			if (!startedFight && t > 0.8f)
			{
				StartFight();
				startedFight = true;
				mainGateClosedCollision.enabled = false;
			}
			yield return null;
		}
		if (hasGateLoopSound)
		{
			if (gateLoopSound)
			{
				gateLoopSound.Stop();
				gateLoopSound = null;
			}
			hasGateLoopSound = false;
		}
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("LargeGateStop"),
			mainGate.transform.position, null, false);

		// Undoes the 0.4 slow-down set by AllPlayersInEntrance.
		TimeScaleManager.SetNormalTimeScale(1f);
	}

	IEnumerator CloseMainGate()
	{
		Debug.Log("CLOSE MAIN GATE");
		// Only single player or the host sets the flag that OpenMainGate polls, so on clients the
		// opening coroutine keeps running.
		if(NetworkManager.IsSinglePlayerOrHost)
			playersThroughEntrance = true;
		mainGateClosedCollision.enabled = true;
		float t = 0;
		while (t < 1f)
		{
			t += Time.deltaTime;
			if (t > 1f)
				t = 1;
			// The lerp starts from the open position, not the gate's current position. A half-open
			// gate therefore jumps to fully open, then closes over about one game second.
			mainGate.localPosition = Vector3.Lerp(openMainGatePosition.localPosition, closedMainGatePosition.localPosition, PrideTor.SmoothStep(0, 1, t));
			yield return null;
		}
		mainGate.localPosition = closedMainGatePosition.localPosition;
	}

	public void OpenMainGateAfter()
	{
		StartCoroutine(OpenMainGateAfterRoutine());
	}

	IEnumerator OpenMainGateAfterRoutine()
	{
		Debug.Log("OpenMainGateAfterRoutine");
		// Waits 5 game seconds, starts a fade to black at speed 0.1, then waits 10 more seconds
		// before acting.
		float t = 5;
		while (t > 0)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		FadeScreen.CrossFadeTarget = 1;
		FadeScreen.CrossFadeSpeed = 0.1f;

		t = 10;
		while (t > 0)
		{
			t -= Time.deltaTime;
			if (t <= 0)
			{
				// If the level is not already won, the fade is forced to full speed. Single player
				// or the host then declares the level won, and in multiplayer it also sends the
				// win packet first.
				if (!GameManager.HasWon)
				{
					FadeScreen.CrossFadeSpeed = 1;

					if (NetworkManager.IsSinglePlayerOrHost)
					{
						if (NetworkManager.IsMultiplayer)
						{
							NetSceneManager.SendLevelWonPacket(false, false, false, false);
						}
						NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
					}
				}
				yield break;
			}
			yield return null;
		}
	}
}

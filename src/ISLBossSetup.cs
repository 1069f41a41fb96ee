/*
 * Runs a boss fight against a group of tentacle enemies. SpawnEnemies places one tentacle at each
 * melee and ranged spawn point, and SetupEnemy records each spawned tentacle so that GetBossHealth
 * can report their combined health as one boss bar. When all players are in the entrance,
 * AllPlayersInEntrance closes the outer gate and starts OpenMainGate, which calls StartFight after
 * 10 seconds; on the host this starts coroutines that spawn extra enemies and weapons. Once the
 * summed health reaches zero, EndFight stops those loops, plays the death effects and reports the
 * kill. The host also tracks networked players in the airlock through CheckAirlock and Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

public class ISLBossSetup : MonoBehaviour
{
	public static ISLBossSetup Instance;

	public Transform[] meleeSpawns = null;

	public Transform[] rangedSpawns = null;

	public BeneathEnemyInfo meleeTentacleInfo = null;

	public BeneathEnemyInfo rangedTentacleInfo = null;

	public EnemyTriggerZone enemyTriggerZone = null;

	public Animation innerGateAnimation = null;

	public Animation outerGateAnimation = null;

	public Collider innerGateClosedCollision = null;

	public Collider outerGateClosedCollision = null;

	public NavmeshCut navmeshCut = null;

	[NonSerialized]
	public Module module = null;

	private float bossHealth = 0f;

	private float bossHealthMax = 0f;

	private int numEnemiesSpawned = 0;

	/// <summary>
	/// Together with enemyMaxIndex, this holds the range of enemy indices handed out to the
	/// tentacles in SpawnEnemies; both stay -1 until then.
	/// </summary>
	private int enemyMinIndex = -1;

	private int enemyMaxIndex = -1;

	/// <summary>
	/// Next free slot in enemyTriggerZone.enemies, advanced by SetupEnemy.
	/// </summary>
	private int enemiesAddedToZone = 0;

	public BeneathWeaponInfo[] weaponsForSpawns = null;

	public BeneathWeaponInfo[] shieldsForSpawns = null;

	public BeneathEnemyInfo[] spawnableHumans = null;

	public BeneathEnemyInfo[] spawnableMonsters = null;

	public GameObject preCombatCollision = null;

	private Enemy[] tentacleEnemies = null;

	public Transform exitPosition = null;

	public Area enemySpawnArea = null;

	private BossHealthHUD bossHealthHud = null;

	private bool fightRunning = false;

	public Transform[] particlePoints = null;

	private int numParticlesCreated = 0;

	/// <summary>
	/// BloodSprays compares numParticlesCreated against this count; above it, sprays pass true as
	/// their last argument two times in three.
	/// </summary>
	private const int startStoppingCollisionOnParticlesAfter = 20;

	[NonSerialized]
	public BossRoomEntranceTrigger bossRoomEntranceTrigger = null;

	/// <summary>
	/// Net count of airlock enter and exit events from CheckAirlock; it is not clamped, so it can
	/// go below zero.
	/// </summary>
	private int numNetInside = 0;

	private float lastAirlockCheckTime = 0f;

	public BoxCollider fixRoomZoneBounds = null;

	public Transform outsideDoorPoint = null;

	private void Awake()
	{
		ISLBossSetup.Instance = this;
	}

	private void OnDestroy()
	{
		ISLBossSetup.Instance = null;
	}

	private void Start()
	{
		this.bossHealthHud = BossHealthHUD.Instance;
		// The HUD keeps this back-reference, which gives it a route to GetBossHealth.
		this.bossHealthHud.islBoss = this;
	}

	private void Update()
	{
		// Host only, and at most once per second. It re-checks the entrance while anyone is
		// counted inside, or once the trigger has fired even with the count at zero.
		if (NetworkManager.IsMultiplayerAndHost && this.lastAirlockCheckTime < Time.time - 1f && this.bossRoomEntranceTrigger && this.bossRoomEntranceTrigger.enabled && ((this.numNetInside > 0 || (this.numNetInside <= 0 && this.bossRoomEntranceTrigger.hasTriggered == true))))
		{
			this.lastAirlockCheckTime = Time.time;
			this.bossRoomEntranceTrigger.CheckEntrance(true);
		}
		// Until the fight starts, a local player found inside fixRoomZoneBounds is teleported to
		// outsideDoorPoint. AllPlayersInEntrance destroys that box, which ends this check.
		if (!Beneath.BossKilledThisLevel && !Beneath.InBossFight && !Beneath.InBossFightIntro && EntityManager.MainPlayer && this.fixRoomZoneBounds && this.outsideDoorPoint && this.fixRoomZoneBounds.bounds.Contains(EntityManager.MainPlayerTransformPosition))
		{
			EntityManager.MainPlayer.CorrectiveTeleport(this.outsideDoorPoint.position);
		}
	}

	public void CheckAirlock(bool entered)
	{
		if (entered)
		{
			this.numNetInside++;
		}
		else
		{
			this.numNetInside--;
		}
	}

	[ContextMenu("Spawn Enemies")]
	public void SpawnEnemies(LevelRNG levelRNG)
	{
		Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo();
		additionalSpawnInfo.nonCombatAnimation = short.MaxValue;
		additionalSpawnInfo.faction = 1;
		this.enemyTriggerZone.enemies = new Enemy[this.meleeSpawns.Length + this.rangedSpawns.Length];
		this.tentacleEnemies = new Enemy[this.meleeSpawns.Length + this.rangedSpawns.Length];
		// Peeks before taking any index, so the tentacles' indices run from this value up to the
		// last value GetNextEnemyIndex returns below. For example, a peek of 40 with three spawns
		// gives the range 40 to 42.
		this.enemyMinIndex = ModuleLevelGenerator.PeekNextEnemyIndex();
		for (int i = 0; i < this.meleeSpawns.Length; i++)
		{
			this.meleeSpawns[i].Rotate(0f, UnityEngine.Random.Range(0f, 360f), 0f);
			BeneathEnemyInfo enemyInfo = this.meleeTentacleInfo;
			Enemy.Type enemyType = enemyInfo.enemyType[levelRNG.Range(0, enemyInfo.enemyType.Length)];
			EnemySettings settings = (enemyInfo.enemySettings.Length > 0) ? enemyInfo.enemySettings[levelRNG.Range(0, enemyInfo.enemySettings.Length)] : null;
			EnemyAppearance.EnumEnemyAppearance appearance = (enemyInfo.enemyAppearanceOptions.Length > 0) ? enemyInfo.enemyAppearanceOptions[levelRNG.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;
			this.enemyMaxIndex = ModuleLevelGenerator.GetNextEnemyIndex();
			EntityManager.SpawnEnemy(this.meleeSpawns[i], settings, appearance, additionalSpawnInfo, -1, -1, enemyType, this.enemyMaxIndex, -1, -1);
		}
		for (int i = 0; i < this.rangedSpawns.Length; i++)
		{
			this.rangedSpawns[i].Rotate(0f, UnityEngine.Random.Range(0f, 360f), 0f);
			BeneathEnemyInfo enemyInfo = this.rangedTentacleInfo;
			Enemy.Type enemyType = enemyInfo.enemyType[levelRNG.Range(0, enemyInfo.enemyType.Length)];
			EnemySettings settings = (enemyInfo.enemySettings.Length > 0) ? enemyInfo.enemySettings[levelRNG.Range(0, enemyInfo.enemySettings.Length)] : null;
			EnemyAppearance.EnumEnemyAppearance appearance = (enemyInfo.enemyAppearanceOptions.Length > 0) ? enemyInfo.enemyAppearanceOptions[levelRNG.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;
			this.enemyMaxIndex = ModuleLevelGenerator.GetNextEnemyIndex();
			EntityManager.SpawnEnemy(this.rangedSpawns[i], settings, appearance, additionalSpawnInfo, -1, -1, enemyType, this.enemyMaxIndex, -1, -1);
		}
	}

	/// <summary>
	/// Blocks the inner gate and opens the outer one, so players can reach the entrance but not the
	/// arena.
	/// </summary>
	public void PostEnemySpawnSetup()
	{
		this.innerGateClosedCollision.enabled = true;
		this.outerGateClosedCollision.enabled = false;
	}

	public bool IsEnemyFromBossRoom(int enemyIndex)
	{
		// Only valid when the indices taken in SpawnEnemies were consecutive. Before SpawnEnemies
		// runs both bounds are -1, so only an index of -1 matches.
		return enemyIndex >= this.enemyMinIndex && enemyIndex <= this.enemyMaxIndex;
	}

	public float GetBossHealth()
	{
		// Reports a full bar (1) until a tentacle has been registered, which also avoids dividing
		// by a zero bossHealthMax.
		if (this.numEnemiesSpawned == 0)
		{
			return 1f;
		}
		float totalHealth = 0f;
		for (int i = 0; i < this.numEnemiesSpawned; i++)
		{
			if (this.tentacleEnemies[i] != null && !this.tentacleEnemies[i].IsDeadOrWillDie())
			{
				totalHealth += this.tentacleEnemies[i].health;
			}
		}
		// Reading health is what ends the fight. EndFight checks fightRunning, so later calls at
		// zero do nothing.
		if (totalHealth <= 0f)
		{
			this.EndFight();
		}
		// For example, two tentacles with original health 100 give a max of 200; if one is at 50
		// and the other is dead, this returns 0.25.
		return totalHealth / this.bossHealthMax;
	}

	public void EndFight()
	{
		// Runs once per fight. Clearing fightRunning also stops the spawn coroutines the next time
		// their loops check it.
		if (this.fightRunning)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_EndBossFight2, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
			}
			base.StartCoroutine(this.BloodSpraysRoutine());
			base.StartCoroutine(this.DeathShakeRoutine());
			Beneath.BossKilled(1);
			this.fightRunning = false;
		}
	}

	public void SetupSettingsForEnemy(int enemyIndex)
	{
	}

	/// <summary>
	/// Adds the enemy to the module (if set), the trigger zone and the tentacle list, and adds its
	/// original health to the boss maximum. This only works on the arrays SpawnEnemies allocated.
	/// </summary>
	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		if (this.module)
		{
			this.module.enemies.Add(enemy);
		}
		this.enemyTriggerZone.enemies[this.enemiesAddedToZone] = enemy;
		this.enemiesAddedToZone++;
		this.bossHealthMax += enemy.originalHealth;
		this.tentacleEnemies[this.numEnemiesSpawned] = enemy;
		this.numEnemiesSpawned++;
	}

	public void AllPlayersInEntrance()
	{
		// The host tells the other players to start the intro before running it locally.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_BeginBossFight2, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		Beneath.InBossFightIntro = true;
		if (this.fixRoomZoneBounds)
		{
			UnityEngine.Object.Destroy(this.fixRoomZoneBounds.gameObject);
		}
		// Slows game time to 0.4 during the intro. OpenMainGate counts unscaled time, so its
		// 10-second wait is not stretched, and it restores a time scale of 1 at the end.
		TimeScaleManager.SetNormalTimeScale(0.4f);
		this.enemyTriggerZone.enabled = true;
		this.outerGateClosedCollision.enabled = true;
		this.navmeshCut.enabled = true;
		this.outerGateAnimation.Play("Close");
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("IslandGateClose"), this.outerGateClosedCollision.transform.position, null, false, null, null, false, false, null);
		base.StartCoroutine(this.OpenMainGate());
		BeneathBossUI.ShowBossName(LocalisationManager.Translate("THE ABERRATION"), 1);
	}

	public void AllPlayersThroughEntrance()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_CloseBossFight2Gate, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		base.StartCoroutine(this.CloseMainGate());
	}

	[ContextMenu("Start Fight")]
	public void StartFight()
	{
		// Flags are set on every machine, but reinforcements, weapons and the trigger-zone start
		// run only on the host or in single player.
		this.fightRunning = true;
		Beneath.InBossFight = true;
		Beneath.InBossFightIntro = false;
		ModuleLevelGenerator.Instance.LowerAndDestroyISLStuff();
		this.preCombatCollision.SetActive(false);
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			ModuleLevelGenerator.DestroyPursuer();
			Beneath.IncrementSavedValue(Beneath.SavedValues.TimesFoughtBoss2, null);
			this.enemyTriggerZone.Trigger();
			base.StartCoroutine(this.SpawnEnemiesRoutine());
			base.StartCoroutine(this.SpawnWeaponsRoutine());
		}
	}

	private IEnumerator SpawnEnemiesRoutine()
	{
		float lastObserverSpawnTime = -100f;
		int numSpawned = 0;
		while (this.fightRunning)
		{
			// Waits use Time.deltaTime, so they follow the game's time scale.
			float t = UnityEngine.Random.Range(20f, 35f);
			while (t > 0f)
			{
				t -= Time.deltaTime;
				yield return null;
			}
			// No new wave is spawned while more than 8 enemies are alive. The loop ends instead of
			// waiting.
			if (!this.fightRunning || ModuleLevelGenerator.Instance.GetNumSpawnedEnemies() > 8)
			{
				break;
			}
			// The integer Random.Range excludes its upper bound, so each wave spawns 1 or 2
			// enemies.
			int count = UnityEngine.Random.Range(1, 3);
			for (int i = 0; i < count; i++)
			{
				Vector3 randomPosition = this.enemySpawnArea.GetRandomPosition();
				// The second argument is the type to skip: Observer once 30 seconds have passed since
				// the last observer spawn, otherwise None, which skips nothing.
				if (ModuleLevelGenerator.SpawnRandomEnemySelective(randomPosition, (Time.time > lastObserverSpawnTime + 30f) ? Enemy.Type.Observer : Enemy.Type.None) == Enemy.Type.Observer)
				{
					lastObserverSpawnTime = Time.time;
				}
				EntityManager.CreateRessurectSpawnEffect(randomPosition, Quaternion.identity, true);
				numSpawned++;
			}
			// Stops for good once more than 55 reinforcements have spawned across all waves.
			if (numSpawned > 55)
			{
				yield break;
			}
			yield return null;
		}
	}

	private IEnumerator SpawnWeaponsRoutine()
	{
		while (this.fightRunning)
		{
			float t = UnityEngine.Random.Range(8f, 20f);
			while (t > 0f)
			{
				t -= Time.deltaTime;
				yield return null;
			}
			if (!this.fightRunning)
			{
				break;
			}
			ModuleLevelGenerator.CreateRandomWeapon(this.enemySpawnArea.GetRandomPosition(), true);
			yield return null;
		}
		yield break;
	}

	private IEnumerator OpenMainGate()
	{
		// Sets both destroy flags on ModuleLevelGenerator at the start of the intro.
		ModuleLevelGenerator.DestroyAllOriginalEnemies = true;
		ModuleLevelGenerator.DestroyAllSpawnedEnemies = true;
		this.outerGateClosedCollision.enabled = true;
		float t = 0f;
		while (t < 10f)
		{
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		this.StartFight();
		this.innerGateAnimation.Play("Open");
		t = 0f;
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("IslandGateOpen"), this.innerGateClosedCollision.transform.position, null, false, null, null, false, false, null);
		while (t < 0.5f)
		{
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		// The inner gate's collider is removed only after the 0.5-second opening delay.
		this.innerGateClosedCollision.enabled = false;
		TimeScaleManager.SetNormalTimeScale(1f);
		yield break;
	}

	private IEnumerator CloseMainGate()
	{
		this.innerGateClosedCollision.enabled = true;
		this.innerGateAnimation.Play("Close");
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("IslandGateClose"), this.innerGateClosedCollision.transform.position, null, false, null, null, false, false, null);
		yield break;
	}

	public void DoEndStuff()
	{
		base.StartCoroutine(this.DoEndStuffRoutine());
	}

	private IEnumerator DoEndStuffRoutine()
	{
		// Waits 5 seconds, then fades the screen. After 10 more seconds, if the game has not
		// already been won, the host sends the level-won packet (in multiplayer) and completes the
		// level.
		float t = 5f;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		FadeScreen.CrossFadeTarget = 1f;
		FadeScreen.CrossFadeSpeed = 0.1f;
		t = 10f;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			if (t <= 0f && !GameManager.HasWon)
			{
				FadeScreen.CrossFadeSpeed = 1f;
				if (NetworkManager.IsSinglePlayerOrHost)
				{
					if (NetworkManager.IsMultiplayer)
					{
						NetSceneManager.SendLevelWonPacket(false, false, false, false);
					}
					NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
				}
				yield break;
			}
			yield return null;
		}
		yield break;
	}

	private IEnumerator DeathShakeRoutine()
	{
		// Five shakes over 6 seconds (2 seconds, then four of 1 second each), each weaker than the
		// last.
		float t = 2f;
		CameraEffects.Shake(0.03f, 0.05f, 2f);
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		t = 1f;
		CameraEffects.Shake(0.0255f, 0.0425f, 1f);
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		t = 1f;
		CameraEffects.Shake(0.0194999985f, 0.0325f, 1f);
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		t = 1f;
		CameraEffects.Shake(0.012f, 0.02f, 1f);
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		t = 1f;
		CameraEffects.Shake(0.006f, 0.01f, 1f);
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		yield break;
	}

	private IEnumerator BloodSpraysRoutine()
	{
		// Each burst takes 2.3 to 3 seconds off a 6-second budget. For example, gaps of 2.5 and
		// 2.5 leave 1, which allows a third burst, while gaps of 3 and 3 leave 0 and stop after
		// two.
		float remainingTime = 6f;
		while (remainingTime > 0f)
		{
			this.BloodSprays();
			float t = UnityEngine.Random.Range(2.3f, 3f);
			remainingTime -= t;
			while (t > 0f)
			{
				t -= Time.deltaTime;
				yield return null;
			}
		}
		yield break;
	}

	public void BloodSprays()
	{
		int pointCount = this.particlePoints.Length;
		for (int i = 0; i < pointCount; i++)
		{
			// Each particle point has a one-in-three chance to spray in a given burst.
			if (UnityEngine.Random.Range(0, 3) == 0)
			{
				EntityManager.BluntWoundEffect(null, this.particlePoints[i].position, Vector3.up, true, EntityManager.BloodType.Blue, false, (this.numParticlesCreated > startStoppingCollisionOnParticlesAfter && UnityEngine.Random.Range(0, 3) < 2));
				this.numParticlesCreated++;
			}
		}
	}
}

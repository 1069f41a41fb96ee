/*
 * Runs a portal sequence on the host or in single player. It plays an open sound, waits a second,
 * then spawns three enemies one second apart. It then waits until 4.8 s after opening before
 * stopping the loop sound and playing a close sound. Air portals pick crabs or floating heads at
 * even odds for each spawn. Ground portals spawn two interceptors and then a minion. Used spawn
 * points are flagged so no point is reused within one sequence.
 */
using System;
using System.Collections;
using UnityEngine;

public class GiantMagePortal : MonoBehaviour
{
	private const string SoundOpen = "GiantMagePortalOpen";

	private const string SoundClose = "GiantMagePortalClose";

	private const string SoundSpawn = "GiantMagePortalSpawn";

	public int faction = 1;

	public Transform[] crystalCrabSpawnPoints;

	public Transform[] floatingHeadSpawnPoints;

	public Transform[] interceptorSpawnPoints;

	public Transform[] minionSpawnPoints;

	public bool airPortal = true;

	private bool[] usedCrystalCrabSpawnPoints;

	private bool[] usedFloatingHeadSpawnPoints;

	private bool[] usedInterceptorSpawnPoints;

	private bool[] usedMinionSpawnPoints;

	public BeneathEnemyInfo crabInfo;

	public BeneathEnemyInfo floatingHeadInfo;

	public BeneathEnemyInfo interceptorInfo;

	public BeneathEnemyInfo minionInfo;

	public EnemyGiantMage giantMage;

	public bool friendly;

	private const float StartSpawnDelay = 1f;

	private const float DelayBetweenSpawns = 1f;

	private const float CloseDelay = 4.8f;

	private const int NumToSpawn = 3;

	public JALVIRIOSoundSource loopSound;

	public IEnumerator Start()
	{
		if(NetworkManager.IsMultiplayerAndNotHost)
		{
			// Clients stop here; the host does the spawning.
			yield break;
		}
		Vector3 lookDirection = ModuleLevelGenerator.GetNearestWalkablePoint(base.transform.position + base.transform.forward * 3f + base.transform.up * -2f);
		lookDirection.y = base.transform.position.y;
		lookDirection.Normalize();
		Quaternion.LookRotation(lookDirection);
		// One used flag per spawn point, rebuilt each time the sequence starts.
		this.usedCrystalCrabSpawnPoints = new bool[this.crystalCrabSpawnPoints.Length];
		this.usedFloatingHeadSpawnPoints = new bool[this.floatingHeadSpawnPoints.Length];
		this.usedInterceptorSpawnPoints = new bool[this.interceptorSpawnPoints.Length];
		this.usedMinionSpawnPoints = new bool[this.minionSpawnPoints.Length];
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("GiantMagePortalOpen"), base.transform.position, null, false, null, null, false, false, null);
		// Spawning finishes about 4 s after the open sound (a 1 s wait plus three 1 s waits), so
		// the portal idles roughly 0.8 s before closing.
		float closeTime = Time.time + CloseDelay;
		float t = 1f;
		while(t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		for(int i = 0; i < 3; i++)
		{
			t = 1f;
			while(t > 0f)
			{
				t -= Time.deltaTime;
				yield return null;
			}
			this.SpawnEnemy(i);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("GiantMagePortalSpawn"), base.transform.position, null, false, null, null, false, false, null);
		}
		while(Time.time < closeTime)
		{
			yield return null;
		}
		this.loopSound.Stop(true, false);
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("GiantMagePortalClose"), base.transform.position, null, false, null, null, false, false, null);
		yield break;
	}

	public void SpawnEnemy(int i)
	{
		BeneathEnemyInfo beneathEnemyInfo;
		Transform[] spawnPoints;
		bool[] usedSpawnPoints;
		if(this.airPortal)
		{
			if(UnityEngine.Random.value < 0.5f)
			{
				beneathEnemyInfo = this.crabInfo;
				spawnPoints = this.crystalCrabSpawnPoints;
				usedSpawnPoints = this.usedCrystalCrabSpawnPoints;
			}
			else
			{
				beneathEnemyInfo = this.floatingHeadInfo;
				spawnPoints = this.floatingHeadSpawnPoints;
				usedSpawnPoints = this.usedFloatingHeadSpawnPoints;
			}
		}
		else if(i < 2)
		{
			beneathEnemyInfo = this.interceptorInfo;
			spawnPoints = this.interceptorSpawnPoints;
			usedSpawnPoints = this.usedInterceptorSpawnPoints;
		}
		else
		{
			beneathEnemyInfo = this.minionInfo;
			spawnPoints = this.minionSpawnPoints;
			usedSpawnPoints = this.usedMinionSpawnPoints;
		}
		// GetRandom follows the level generator's random source inside Beneath. An empty settings
		// array gives null settings, and an empty appearance array gives appearance 0.
		Enemy.Type enemyType = beneathEnemyInfo.enemyType[this.GetRandom(0, beneathEnemyInfo.enemyType.Length)];
		EnemySettings settings = (beneathEnemyInfo.enemySettings.Length == 0) ? null : beneathEnemyInfo.enemySettings[this.GetRandom(0, beneathEnemyInfo.enemySettings.Length)];
		EnemyAppearance.EnumEnemyAppearance appearance = (beneathEnemyInfo.enemyAppearanceOptions.Length == 0) ? 0 : beneathEnemyInfo.enemyAppearanceOptions[this.GetRandom(0, beneathEnemyInfo.enemyAppearanceOptions.Length)];
		int spawnPointIndex = UnityEngine.Random.Range(0, spawnPoints.Length);
		// Draws until it finds an unused point, so the chosen set needs a free point left. An air
		// portal may draw all three spawns from one set.
		while(usedSpawnPoints[spawnPointIndex])
		{
			spawnPointIndex = UnityEngine.Random.Range(0, spawnPoints.Length);
		}
		Transform spawnPoint = spawnPoints[spawnPointIndex];
		usedSpawnPoints[spawnPointIndex] = true;
		Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo();
		additionalSpawnInfo.nonCombatAnimation = 32767;
		// A friendly portal uses a fixed faction value in place of the faction field.
		additionalSpawnInfo.faction = ((!this.friendly) ? ((short)this.faction) : (short)26);
		Enemy.PortalSpawn = true;
		// The spawn target is the mage's target when a mage is linked, otherwise the local player.
		if(this.giantMage)
		{
			Enemy.SpawnStartTarget = this.giantMage.Target;
		}
		else
		{
			Enemy.SpawnStartTarget = CharacterManager.player;
		}
		EntityManager.SpawnEnemy(spawnPoint, settings, appearance, additionalSpawnInfo, -1, -1, enemyType, -1, -1, -1);
	}

	public int GetRandom(int min, int max)
	{
		// Callers pass an array length as max; UnityEngine.Random.Range with ints excludes max, so
		// it yields a valid index.
		if(GameManager.IsBeneath)
		{
			return ModuleLevelGenerator.GetRandomRange(min, max);
		}
		return UnityEngine.Random.Range(min, max);
	}
}

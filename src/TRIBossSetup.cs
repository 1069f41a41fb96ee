/*
 * Runs the trickster boss room. Start plays a scripted intro: it locks player control, shows the
 * boss name after 1 second, starts the fight and boss combat 10.5 seconds later, and returns
 * control 1 second after that. Three power buttons end the fight. CreatePowerButton reveals them
 * in order, and the host mirrors each reveal to clients, which call ClientCreatePowerButton.
 * PowerButtonPressed steps through the turret states, and the third press kills the boss and runs
 * a visual turret barrage. End fades out and then either makes a client drop its weapons or, on
 * single player or the host, declares the level won.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class TRIBossSetup : MonoBehaviour
{
	public Transform bossSpawn;
	public BeneathEnemyInfo bossEnemyInfo;
	public EnemyTriggerZone enemyTriggerZone;
	
	[NonSerialized]
	public Module module;
	
	public EnemyTrickster bossEnemy;

	private int enemyMinIndex, enemyMaxIndex;
	private int enemiesAddedToZone = 0;

	public BeneathWeaponInfo[] weaponsForSpawns;
	public BeneathWeaponInfo[] shieldsForSpawns;
	public BeneathEnemyInfo[] spawnableHumans;
	public BeneathEnemyInfo[] spawnableMonsters;

	public Transform exitGate;
	public ArenaGate exitGateScript;
	public Transform openExitGatePosition;
	public Transform closedExitGatePosition;
	public Collider exitGateClosedCollision;

	/// <summary>
	/// Index of the next button to reveal, from 0 up to 3.
	/// </summary>
	private int currentPowerButton = 0;
	/// <summary>
	/// Number of presses handled so far. The press that finds it at 2 is the one that kills the
	/// boss.
	/// </summary>
	private int numButtonsPressed = 0;

	public GameObject[] powerButtons;
	public ParticleSystem[] powerPulses;

	public GameObject[] turretStates;

	public CeilingTurret[] turrets;

	public GameObject[] bullet1;
	public GameObject[] bullet2;
	public GameObject[] flare1;
	public GameObject[] flare2;

	public BossMoveRange bossMoveRange;
	public Transform exitPosition;
	public Area weaponSpawnArea;
	
	private BossHealthHUD bossHealthHud;

	private JALVIRIOSoundSource[] turretSounds;
	/// <summary>
	/// SpawnWeaponsRoutine loops while this is true; EndRoutine clears it.
	/// </summary>
	private bool fightHappening = true;

	IEnumerator Start()
	{
		bossHealthHud = BossHealthHUD.Instance;

		Beneath.InBossFightIntro = true;
		powerButtons[0].SetActive(false);
		powerButtons[1].SetActive(false);
		powerButtons[2].SetActive(false);

		// Falls back to a scene search when no boss is assigned. The HUD and the boss's back-link
		// both need it.
		if (!bossEnemy) bossEnemy = FindObjectOfType<EnemyTrickster>();
		BossHealthHUD.Instance.boss = bossEnemy;
		if (!bossEnemy.tricksterBossSetup) bossEnemy.tricksterBossSetup = this;
		
		PTTRPlayer.CanControl = false;

		float t = 0;
		while (t < 1f)
		{
			t += Time.deltaTime;
			// The intro flag is set again on every frame of the first second.
			Beneath.InBossFightIntro = true;
			yield return null;
		}

		BeneathBossUI.ShowBossName(LocalisationManager.Translate("THE TRICKSTER"), 2);

		t = 0;
		while (t < 10.5f)
		{
			t += Time.deltaTime;
			yield return null;
		}
		
		StartFight();
		bossEnemy.StartCombat(0.3f, true, 15);

		t = 0;
		while (t < 1f)
		{
			t += Time.deltaTime;
			yield return null;
		}

		PTTRPlayer.CanControl = true;
	}

	public void PowerButtonPressed(int buttonNum)
	{
		// Presses after the third are ignored. buttonNum is not read; only the press count chooses
		// the state.
		if (numButtonsPressed > 2) return;

		// Example: the first press shows turretStates[0] and hides states 1 and 2.
		turretStates[numButtonsPressed].SetActive(true);
		for(int i = 0; i < 3; i++)
		{
			if (i != numButtonsPressed)
			{
				turretStates[i].SetActive(false);
			}
		}
		for (int i = 0; i < turrets.Length; i++)
		{
			if(turrets[i])
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ConstructGlitchTurretCreate"), turrets[i].transform.position, null, 
					false);
		}
		
		if (numButtonsPressed == 2)
		{
			// killForReal is set on every peer, but only single player or the host calls Kill. The
			// barrage runs everywhere.
			bossEnemy.killForReal = true;
			if(NetworkManager.IsSinglePlayerOrHost)
				bossEnemy.Kill();
			StartCoroutine(TurretFire());
		}
		numButtonsPressed++;
	}

	public void CreatePowerButton()
	{
		if (currentPowerButton >= 3)
			return;
		powerButtons[currentPowerButton].SetActive(true);
		var emission = powerPulses[currentPowerButton].emission;
		emission.enabled = true;
		if (NetworkManager.IsMultiplayerAndHost)
		{
			// The host sends the button index as one byte, so clients reveal the same button
			// through ClientCreatePowerButton.
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray((byte)currentPowerButton, PTTRNet.MessageTypeTricksterCreateButton), PTTRNet.MessageTypeTricksterCreateButton);
		}
		currentPowerButton++;
	}
	
	public void ClientCreatePowerButton(byte index)
	{
		powerButtons[index].SetActive(true);
		var emission = powerPulses[index].emission;
		emission.enabled = true;
	}

	/// <summary>
	/// For 6 seconds the turrets aim at a point 3.5 units above the boss, which is held still.
	/// After that, each turret plays a looping sound and fires 30 visual-only volleys from both
	/// barrels. Each volley shows its flares for about 0.02 seconds, then hides them for about 0.04
	/// seconds, so the barrage lasts at least 1.8 seconds. Finally the loops stop and an end sound
	/// plays.
	/// </summary>
	public IEnumerator TurretFire()
	{
		float t = 0;
		while(t < 6f)
		{
			t += Time.deltaTime;
			bossEnemy.StopMoving();
			for(int i = 0; i < turrets.Length; i++)
			{
				turrets[i].aimTargetFinal.position = bossEnemy.transform.position + Vector3.up * 3.5f;
			}
			yield return null;
		}
		// bullet1 sets the turret count, so bullet2, flare1 and flare2 must be at least as long.
		int numTurrets = bullet1.Length;
		turretSounds = new JALVIRIOSoundSource[numTurrets];
		for (int i = 0; i < numTurrets; i++)
		{
			turretSounds[i] = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("CeilingTurretShoot"), bullet1[i].transform.position, null, 1f, 5f,
				200, 1, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true,
				false, false);
		}
		int numShots = 30;
		for(int j = 0; j < numShots; j++)
		{
			for(int i = 0; i < numTurrets; i++)
			{
				var shot1 = Instantiate(bullet1[i], bullet1[i].transform.position, bullet1[i].transform.rotation);
				var shot2 = Instantiate(bullet2[i], bullet2[i].transform.position, bullet2[i].transform.rotation);
				shot1.SetActive(true);
				shot2.SetActive(true);
				shot1.GetComponent<Bullet>().MakeVisualOnly();
				shot2.GetComponent<Bullet>().MakeVisualOnly();

				// Reset for every turret, but only the last value matters before the wait below.
				t = 0.02f;
				flare1[i].SetActive(true);
				flare2[i].SetActive(true);
				flare1[i].transform.Rotate(0,0, UnityEngine.Random.Range(0f, 360f), Space.Self);
				flare2[i].transform.Rotate(0,0, UnityEngine.Random.Range(0f, 360f), Space.Self);
			}
			while(t > 0)
			{
				t -= Time.deltaTime;
				if (bossEnemy && !bossEnemy.isDead)
				{
					
					bossEnemy.StopMoving();
				}    
				yield return null;
			}
			for (int i = 0; i < numTurrets; i++)
			{
				flare1[i].SetActive(false);
				flare2[i].SetActive(false);
			}
			t = 0.04f;
			while(t > 0)
			{
				t -= Time.deltaTime;
				if (bossEnemy && !bossEnemy.isDead)
				{

					bossEnemy.StopMoving();
				}       
				yield return null;
			}
		}
		for (int i = 0; i < numTurrets; i++)
		{
			if (turretSounds[i])
			{
				turretSounds[i].Stop();
			}
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("CeilingTurretShootEnd"), bullet1[i].transform.position, null, 
				false);
		}
	}

	[ContextMenu("Spawn Enemies")]
	public void SpawnEnemies(LevelRNG levelRNG)
	{
	}

	public bool IsEnemyFromBossRoom(int enemyIndex)
	{
		return enemyIndex >= enemyMinIndex && enemyIndex <= enemyMaxIndex;
	}

	public void SetupSettingsForEnemy(int enemyIndex)
	{
	}

	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		if (module)
			module.enemies.Add(enemy);
		Debug.Log("Boss room enemy: " + enemy);
		enemyTriggerZone.enemies[enemiesAddedToZone] = enemy;
		enemiesAddedToZone++;
		// The boss is recognised by type, then linked to the HUD and given a back-link to this
		// setup.
		if(enemy.thisEnemyType == Enemy.Type.BossTrickster)
		{
			bossEnemy = (EnemyTrickster)enemy;
			BossHealthHUD.Instance.boss = bossEnemy;
			bossEnemy.tricksterBossSetup = this;
		}
	}
	
	public void AllPlayersInEntrance()
	{
		// Game time runs at 0.4 until OpenMainGate restores it.
		TimeScaleManager.SetNormalTimeScale(0.4f);
		enemyTriggerZone.enabled = true;
		StartCoroutine(OpenMainGate());
		BeneathBossUI.ShowBossName(LocalisationManager.Translate("THE TRICKSTER"), 2);
	}
	
	public void AllPlayersThroughEntrance()
	{
	}

	[ContextMenu("Start Fight")]
	public void StartFight()
	{
		Beneath.InBossFight = true;
		Beneath.IncrementSavedValue(Beneath.SavedValues.TimesFoughtBoss3);
		Beneath.InBossFightIntro = false;
		
		ModuleLevelGenerator.DestroyPursuer();
		
		EntityManager.StartCombat();
	}

	IEnumerator OpenMainGate()
	{
		bool startedFight = false;
		float t = 0;
		// Only times the fight start; no gate is moved. At 0.08 per game second, t passes 0.8
		// after 10 seconds and reaches 1 after 12.5 seconds.
		while (t < 1f)
		{
			t += Time.deltaTime * 0.08f;
			if (t > 1f)
				t = 1;
			if (!startedFight && t > 0.8f)
			{
				StartFight();
				startedFight = true;
			}
			yield return null;
		}

		TimeScaleManager.SetNormalTimeScale(1f);
	}

	public void End()
	{
		StartCoroutine(EndRoutine());
	
	}

	/// <summary>
	/// Waits 3 seconds, then starts a fade to black at speed 0.075. A client drops all weapons at
	/// about 6, 7.5 and 7.8 seconds after that. Single player or the host waits 8 seconds instead.
	/// </summary>
	IEnumerator EndRoutine()
	{
		fightHappening = false;
		float t = 0;
		
		while (t < 3f)
		{
			t += Time.deltaTime;
			yield return null;
		}
		FadeScreen.CrossFadeTarget = 1;
		FadeScreen.CrossFadeSpeed = 0.075f;

		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			t = 0;
			while (t < 6f)
			{
				t += Time.deltaTime;
				yield return null;
			}
			EntityManager.MainPlayer.DropAllWeaponsAndShields();
			
			t = 0;
			while (t < 1.5f)
			{
				t += Time.deltaTime;
				yield return null;
			}
			EntityManager.MainPlayer.DropAllWeaponsAndShields();
			t = 0;
			while (t < 0.3f)
			{
				t += Time.deltaTime;
				yield return null;
			}
			EntityManager.MainPlayer.DropAllWeaponsAndShields();
		}
		else
		{
			t = 0;
			while (t < 8f)
			{
				t += Time.deltaTime;
				yield return null;
			}

			if (!GameManager.HasWon)
			{
				FadeScreen.CrossFadeSpeed = 1;

				// Runs only if the level is not already won. It sets the cleared-room count to 5
				// and drops weapons before declaring the win, sending the packet first in
				// multiplayer.
				Beneath.NumTricksterRoomsCleared = 5;
				EntityManager.MainPlayer.DropAllWeaponsAndShields();
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(false, false, false, false);
				}

				NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
			}
		}
	}
	
	
	
	IEnumerator SpawnWeaponsRoutine()
	{
		// Spawns a weapon in the area after each 10 to 25 second wait. The flag is only checked
		// after a spawn, so ending mid-wait still lets one more weapon spawn.
		while (fightHappening)
		{
			float t = UnityEngine.Random.Range(10f, 25f);
			while (t > 0)
			{
				t -= Time.deltaTime;
				yield return null;
			}
			ModuleLevelGenerator.CreateRandomWeapon(weaponSpawnArea.GetRandomPosition());
			yield return null;
		}
	}
	
}

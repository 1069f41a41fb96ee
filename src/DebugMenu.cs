/*
 * Debug panel whose public methods spawn enemies, weapons and items near the main player, change
 * player boosts and currencies, set cheat flags, and move Beneath runs to boss stages. Update
 * keeps the panel in step with shared state each frame: it shows the controls only while the game
 * is paused, copies cheat flags back into their toggles, and fills the FPS, music and Beneath info
 * texts. Dropdown values are used directly as indexes into enemies, allWeaponPaths and itemInfos,
 * or cast to Beneath.Item, so each dropdown's option order must match the thing it indexes.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenu : MonoBehaviour
{
	public Text textFPS;

	public Text textMusic;

	public Text textBeneathMusic;

	public Toggle toggleFPS;

	public Toggle toggleMusic;

	public Toggle toggleBeneathInfo;

	public Dropdown enemyDropdown;

	public Toggle enemyFriendlyToggle;

	public Dropdown weaponDropdown;

	public Dropdown itemDropdown;

	public CanvasGroup controlsCanvasGroup;

	public Toggle invincibility;

	public Toggle unlimitedPower;

	public Toggle noClip;

	public Toggle unbreakableWeapons;

	public Toggle unlimitedAmmo;

	public Toggle enemiesIgnoreYou;

	/// <summary>
	/// Kept in the same order as enemyDropdown's options, because SpawnEnemy indexes this array
	/// with the dropdown value.
	/// </summary>
	public BeneathEnemyInfo[] enemies;

	public static bool Showing;

	[SkipRename]
	public void SpawnEnemy()
	{
		// The spawn point is 2 units in front of the main player and 1 unit up.
		Vector3 spawnPosition = EntityManager.MainPlayerTransform.position + EntityManager.MainPlayerTransform.forward * 2f + Vector3.up;
		BeneathEnemyInfo beneathEnemyInfo = enemies[enemyDropdown.value];
		// Random.Range with int bounds excludes the upper bound, so the index stays inside the
		// array. An empty settings array gives null settings.
		EnemySettings settings = ((beneathEnemyInfo.enemySettings.Length == 0) ? null : beneathEnemyInfo.enemySettings[Random.Range(0, beneathEnemyInfo.enemySettings.Length)]);
		// An empty appearance list falls back to None.
		EnemyAppearance.EnumEnemyAppearance appearance = (beneathEnemyInfo.enemyAppearanceOptions.Length != 0) ? beneathEnemyInfo.enemyAppearanceOptions[Random.Range(0, beneathEnemyInfo.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;
		// Spawns with no delay and the resurrect effect, at a random yaw, using the first enemy
		// type of the chosen entry.
		EntityManager.SpawnEnemyDelayed(0f, resurrectEffect: true, spawnPosition, Quaternion.Euler(0f, Random.value * 360f, 0f), settings, appearance, new Enemy.AdditionalSpawnInfo(enemyFriendlyToggle.isOn ? ((short)26) : ((short)(-1))), -1, -1, beneathEnemyInfo.enemyType[0]);
	}

	[SkipRename]
	public void SpawnWeapon()
	{
		Vector3 spawnPosition = EntityManager.MainPlayerTransform.position + EntityManager.MainPlayerTransform.forward * 2f + Vector3.up;
		// The dropdown value indexes allWeaponPaths directly, and the weapon gets a random yaw.
		EntityManager.CreateWeapon(EntityManager.Instance.allWeaponPaths[weaponDropdown.value], spawnPosition, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), PrideTor.Vector3Zero, 0uL, 0u, 0u, 0);
	}

	[SkipRename]
	public void SpawnItem()
	{
		Debug.Log("Attempted to spawn: " + ((Beneath.Item)itemDropdown.value).ToString());
		Beneath.Item item = (Beneath.Item)itemDropdown.value;
		// CanSpawnItem can replace the requested item through its out parameter, so the requested
		// item and the spawned item are logged separately.
		if (Beneath.CanSpawnItem(item, 0, out item))
		{
			Debug.Log("Spawning: " + item.ToString());
			EntityManager.CreateVendingMachine(EntityManager.MainPlayerTransform.position + EntityManager.MainPlayerTransform.forward, Quaternion.identity, (int)(item + 5));
		}
	}

	[SkipRename]
	public void AddItem()
	{
		// Here the dropdown value indexes itemInfos, while SpawnItem casts the same value to
		// Beneath.Item, so both orders must agree.
		CharacterManager.player.AddItemFromInfo(EntityManager.Instance.itemInfos[itemDropdown.value]);
	}

	[SkipRename]
	public void SubtractHealth()
	{
		// Decrements are clamped at zero by Mathf.Max; the matching Add methods have no upper
		// limit.
		CharacterManager.player.SetHealthBoost(Mathf.Max(0, CharacterManager.player.healthBoost - 1));
	}

	[SkipRename]
	public void AddHealth()
	{
		CharacterManager.player.SetHealthBoost(CharacterManager.player.healthBoost + 1);
	}

	[SkipRename]
	public void SubtractStamina()
	{
		CharacterManager.player.SetStaminaBoost(Mathf.Max(0, CharacterManager.player.staminaBoost - 1));
	}

	[SkipRename]
	public void AddStamina()
	{
		CharacterManager.player.SetStaminaBoost(CharacterManager.player.staminaBoost + 1);
	}

	[SkipRename]
	public void SubtractSpeed()
	{
		CharacterManager.player.SetSpeedBoost(Mathf.Max(0, CharacterManager.player.speedBoost - 1));
	}

	[SkipRename]
	public void AddSpeed()
	{
		CharacterManager.player.SetSpeedBoost(CharacterManager.player.speedBoost + 1);
	}

	[SkipRename]
	public void AddGold()
	{
		Beneath.AddGold(1000);
	}

	[SkipRename]
	public void AddEnergy()
	{
		Beneath.AddEnergy(50);
	}

	[SkipRename]
	public void AddShards()
	{
		Beneath.AddShard(10);
	}

	[SkipRename]
	public void InvincibilityToggle(Toggle toggle)
	{
		CheatsManager.Invincibility = toggle.isOn;
	}

	[SkipRename]
	public void UnlimitedPowerToggle(Toggle toggle)
	{
		CheatsManager.UnlimitedPower = toggle.isOn;
	}

	[SkipRename]
	public void NoClipToggle(Toggle toggle)
	{
		DebugManager.FreeCam = toggle.isOn;
	}

	[SkipRename]
	public void UnbreakableWeapons(Toggle toggle)
	{
		CheatsManager.UnbreakableWeapons = toggle.isOn;
	}

	[SkipRename]
	public void UnlimitedAmmo(Toggle toggle)
	{
		CheatsManager.UnlimitedAmmo = toggle.isOn;
	}

	[SkipRename]
	public void EnemiesIgnoreYou(Toggle toggle)
	{
		CheatsManager.EnemiesIgnorePlayer = enemiesIgnoreYou.isOn;
	}

	[SkipRename]
	public void PursuerNow()
	{
		if (GameManager.IsBeneath)
		{
			Beneath.PursuerProgress = Beneath.GetPursuerArriveTime();
		}
	}

	[SkipRename]
	public void PursuerRemove()
	{
		if (GameManager.IsBeneath)
		{
			ModuleLevelGenerator.DestroyPursuer();
		}
	}

	[ContextMenu("BossNecromancer")]
	[SkipRename]
	public void BossNecromancer()
	{
		if (GameManager.IsBeneath)
		{
			// A level win is forced only if the level is not already won; the skip flag below is
			// set in either case.
			if (!GameManager.HasWon)
			{
				Beneath.InTransition = true;
				if (GameManager.Paused)
				{
					GameManager.UnPause();
				}
				// In multiplayer the win packet is sent before the local LevelWon call.
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(beneathBloodPortal: false);
				}
				NetSceneManager.Instance.LevelWon(beneathBloodPortal: false, beneathIslandPortal: false);
			}
			Beneath.SkipToBossNecromancer = true;
		}
	}

	/// <summary>
	/// Same sequence as BossNecromancer with a different skip flag; the four boss methods share
	/// this pattern and should be changed together.
	/// </summary>
	[SkipRename]
	public void BossAberration()
	{
		if (GameManager.IsBeneath)
		{
			if (!GameManager.HasWon)
			{
				Beneath.InTransition = true;
				if (GameManager.Paused)
				{
					GameManager.UnPause();
				}
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(beneathBloodPortal: false);
				}
				NetSceneManager.Instance.LevelWon(beneathBloodPortal: false, beneathIslandPortal: false);
			}
			Beneath.SkipToBossAberration = true;
		}
	}

	[SkipRename]
	public void BossTrickster()
	{
		if (GameManager.IsBeneath)
		{
			if (!GameManager.HasWon)
			{
				Beneath.InTransition = true;
				if (GameManager.Paused)
				{
					GameManager.UnPause();
				}
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(beneathBloodPortal: false);
				}
				NetSceneManager.Instance.LevelWon(beneathBloodPortal: false, beneathIslandPortal: false);
			}
			Beneath.SkipToBossTrickster = true;
		}
	}

	[SkipRename]
	public void BossTheEnd()
	{
		if (GameManager.IsBeneath)
		{
			if (!GameManager.HasWon)
			{
				Beneath.InTransition = true;
				if (GameManager.Paused)
				{
					GameManager.UnPause();
				}
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(beneathBloodPortal: false);
				}
				NetSceneManager.Instance.LevelWon(beneathBloodPortal: false, beneathIslandPortal: false);
			}
			Beneath.SkipToBossTheEnd = true;
		}
	}

	/// <summary>
	/// Beneath runs reload through Beneath.ReloadLevel; any other mode restarts through
	/// GameManager.
	/// </summary>
	[SkipRename]
	public void ReloadLevel()
	{
		if (GameManager.IsBeneath)
		{
			Beneath.ReloadLevel();
		}
		else
		{
			GameManager.RestartLevel();
		}
	}

	private void Start()
	{
		Object.Destroy(base.gameObject);
	}

	private void Update()
	{
		// The CanvasGroup's alpha serves as the visibility state, so alpha, interactivity and
		// raycast blocking are written only when the pause state and the alpha disagree.
		bool controlsVisible = controlsCanvasGroup.alpha > 0f;
		if (!GameManager.Paused && controlsVisible)
		{
			controlsCanvasGroup.alpha = 0f;
			controlsCanvasGroup.interactable = false;
			controlsCanvasGroup.blocksRaycasts = false;
		}
		else if (GameManager.Paused && !controlsVisible)
		{
			controlsCanvasGroup.alpha = 1f;
			controlsCanvasGroup.interactable = true;
			controlsCanvasGroup.blocksRaycasts = true;
		}
		// Cheat flags can change outside this menu. Each toggle is written only on a mismatch,
		// because setting isOn raises the toggle's onValueChanged event.
		if (invincibility.isOn != CheatsManager.Invincibility)
		{
			invincibility.isOn = CheatsManager.Invincibility;
		}
		if (unlimitedPower.isOn != CheatsManager.UnlimitedPower)
		{
			unlimitedPower.isOn = CheatsManager.UnlimitedPower;
		}
		if (noClip.isOn != DebugManager.FreeCam)
		{
			noClip.isOn = DebugManager.FreeCam;
		}
		if (unbreakableWeapons.isOn != CheatsManager.UnbreakableWeapons)
		{
			unbreakableWeapons.isOn = CheatsManager.UnbreakableWeapons;
		}
		if (unlimitedAmmo.isOn != CheatsManager.UnlimitedAmmo)
		{
			unlimitedAmmo.isOn = CheatsManager.UnlimitedAmmo;
		}
		if (enemiesIgnoreYou.isOn != CheatsManager.EnemiesIgnorePlayer)
		{
			enemiesIgnoreYou.isOn = CheatsManager.EnemiesIgnorePlayer;
		}
		// ShowFPS is written only when it changes, while the FPS text is rebuilt every frame the
		// toggle is on.
		if (toggleFPS.isOn)
		{
			if (!TimeScaleManager.ShowFPS)
			{
				TimeScaleManager.ShowFPS = true;
			}
			textFPS.text = TimeScaleManager.CurrentSmoothFPSString + " | " + TimeScaleManager.CurrentSmoothMSString + "ms";
			textFPS.enabled = true;
		}
		else
		{
			if (TimeScaleManager.ShowFPS)
			{
				TimeScaleManager.ShowFPS = false;
			}
			textFPS.enabled = false;
		}
		if (toggleMusic.isOn)
		{
			string musicText = PTTRMusicManager.CurrentParameters();
			// The surface-under-foot part is added only when a player exists.
			if (CharacterManager.player)
			{
				musicText = musicText + " : Player on Sound Surface: " + JALVIRIOSoundManager.SurfaceTypeUnderFoot(CharacterManager.player.GetFeetPosition());
			}
			musicText = musicText + " | " + JALVIRIOSoundManager.DebugSourcesInfo();
			textMusic.text = musicText;
			textMusic.enabled = true;
		}
		else
		{
			textMusic.enabled = false;
		}
		if (toggleBeneathInfo.isOn)
		{
			Color textColour = Color.white;
			// When no BeneathIntensity instance exists, only the reverb zone is shown in white.
			// Otherwise GetDebugText also supplies the text colour through its out parameter.
			string beneathText = ((!(BeneathIntensity.Instance != null)) ? ("REVERB ZONE INFO: " + SoundOcclusionListener.DebugReverbZone) : (BeneathIntensity.Instance.GetDebugText(out textColour) + " | REVERB ZONE INFO: " + SoundOcclusionListener.DebugReverbZone));
			textBeneathMusic.text = beneathText;
			textBeneathMusic.color = textColour;
			textBeneathMusic.enabled = true;
		}
		else
		{
			textBeneathMusic.enabled = false;
		}
	}
}

/*
 * Runs a captive-rescue room: the player enters, the airlocks seal, and the captive is freed once
 * every tracked enemy is dead. Setup sizes the airlock array from the module's exits, and
 * AddAirlock then fills it. AddEnemy records enemies with their areas, and ResolveEnemies narrows
 * them to one area. Begin closes the room and sets Beneath.InCaptiveRoom. Update, on single player
 * or host, waits for the kills, then CaptiveSaved records progress, reopens the airlocks and
 * removes the minion. Begin and CaptiveSaved each send a one-byte sync message to the other
 * players when this machine is the multiplayer host.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CaptiveRoom : MonoBehaviour
{
	public Module module;

	public GameObject minion;

	public GameObject teleportEffect;

	public GameObject cageClosed;

	public GameObject cageOpened;

	[System.NonSerialized]
	public bool isActive;

	[System.NonSerialized]
	public bool captiveSaved;

	private ChallengeRoomAirlock[] airlocks;

	/// <summary>
	/// Number of slots in airlocks filled so far by AddAirlock; all loops except the periodic check
	/// in Update stop here, not at the array length.
	/// </summary>
	private int numAirlocks;

	/// <summary>
	/// Last seen value of CharacterManager.EnemiesKilled, so Update only rescans enemies on frames
	/// where the global kill count changed.
	/// </summary>
	private int enemiesKilled;

	/// <summary>
	/// Net number of entries minus exits reported through CheckAirlocks; while above zero, the host
	/// rechecks the entrance triggers once a second.
	/// </summary>
	private int numNetInside;

	private float lastAirlockCheckTime;
	private System.Collections.Generic.List<Enemy> enemies = new System.Collections.Generic.List<Enemy>();

	private System.Collections.Generic.List<uint> enemyAreas = new System.Collections.Generic.List<uint>();

	private System.Collections.Generic.Dictionary<uint, int> enemyAreaCounts = new System.Collections.Generic.Dictionary<uint, int>();

	public void Setup(Module module)
	{
		this.module = module;
		// One slot per module exit, so at most that many airlocks may be added before AddAirlock
		// indexes past the end.
		airlocks = new ChallengeRoomAirlock[module.exits.Length];
	}

	public void CheckAirlocks(bool entered)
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

	public void AddAirlock(ChallengeRoomAirlock airlock)
	{
		airlocks[numAirlocks] = airlock;
		airlock.captiveRoom = this;
		numAirlocks++;
	}

	public void OpenAirlocks()
	{
		for (int i = 0; i < numAirlocks; i++)
		{
			airlocks[i].OpenBothGates(instant: false);
			airlocks[i].ForceOpen();
		}
	}

	public void SetAirlocksToInitialState()
	{
		for (int i = 0; i < numAirlocks; i++)
		{
			airlocks[i].SetToInitial();
		}
	}

	public void SnapOpenAirlocks()
	{
		for (int i = 0; i < numAirlocks; i++)
		{
			airlocks[i].OpenBothGates(instant: true);
		}
	}

	public void Begin()
	{
		// A room already running or already saved cannot restart, because CaptiveSaved sets
		// captiveSaved permanently.
		if (isActive || captiveSaved)
		{
			return;
		}
		isActive = true;
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_BeginCaptive, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		Beneath.InCaptiveRoom = true;
		for (int i = 0; i < numAirlocks; i++)
		{
			// Outer gates close and inner gates open, so the player is shut in with the enemies.
			airlocks[i].CloseOuterGate();
			airlocks[i].OpenInnerGate();
		}
	}

	public void Update()
	{
		if (isActive && NetworkManager.IsSinglePlayerOrHost)
		{
			if (CharacterManager.EnemiesKilled != enemiesKilled)
			{
				enemiesKilled = CharacterManager.EnemiesKilled;
				// Destroyed (null) enemies count as dead, as do enemies whose isDead is set; an
				// empty list counts as all dead on the first kill change.
				bool allDead = true;
				for (int i = 0; i < enemies.Count; i++)
				{
					if (enemies[i] != null && !enemies[i].isDead)
					{
						allDead = false;
						break;
					}
				}
				if (allDead)
				{
					isActive = false;
					captiveSaved = true;
					CaptiveSaved();
				}
			}
		}
		else if (numNetInside > 0 && NetworkManager.IsMultiplayerAndHost && lastAirlockCheckTime < Time.time - 1f)
		{
			lastAirlockCheckTime = Time.time;
			for (int j = 0; j < airlocks.Length; j++)
			{
				if (airlocks[j])
				{
					ChallengeRoomEntranceTrigger airlockTrigger = airlocks[j].airlockTrigger;
					if (airlockTrigger)
					{
						airlockTrigger.CheckEntrance(netCheck: true);
					}
				}
			}
		}
	}

	public void AddEnemy(Enemy enemy, uint enemyArea)
	{
		enemies.Add(enemy);
		enemyAreas.Add(enemyArea);
		if (enemyAreaCounts.ContainsKey(enemyArea))
		{
			enemyAreaCounts[enemyArea]++;
		}
		else
		{
			enemyAreaCounts[enemyArea] = 1;
		}
	}

	/// <summary>
	/// Keeps the enemies of the area holding the most enemies, plus any whose area is
	/// uint.MaxValue. Example: areas [5,5,7,MaxValue] give counts {5:2,7:1}, so 5 wins and index 2
	/// is removed. On a tie, the first area reached wins because the test is strictly greater.
	/// enemyAreas and enemyAreaCounts are left unchanged.
	/// </summary>
	public void ResolveEnemies()
	{
		int count = enemies.Count;
		uint biggestArea = 0u;
		int biggestAreaCount = 0;
		for (int i = 0; i < count; i++)
		{
			uint area = enemyAreas[i];
			if (area != uint.MaxValue)
			{
				int areaCount = enemyAreaCounts[area];
				if (areaCount > biggestAreaCount)
				{
					biggestAreaCount = areaCount;
					biggestArea = area;
				}
			}
		}
		bool[] toRemove = new bool[count];
		for (int j = 0; j < count; j++)
		{
			uint area = enemyAreas[j];
			if (area != biggestArea && area != uint.MaxValue)
			{
				toRemove[j] = true;
			}
		}
		// originalIndex tracks the position in the original list; k steps back after each RemoveAt
		// so the element shifted into slot k is tested against the next flag.
		int originalIndex = 0;
		for (int k = 0; k < count; k++)
		{
			if (toRemove[originalIndex])
			{
				enemies.RemoveAt(k);
				count--;
				k--;
			}
			originalIndex++;
		}
	}

	[ContextMenu("Captive Saved")]
	public void CaptiveSaved()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_EndCaptive, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		isActive = false;
		captiveSaved = true;
		Beneath.InCaptiveRoom = false;
		// The saved flag is read before SetSavedValue writes it, so the rescue text shows only on
		// the first rescue ever.
		if (!Beneath.progression.GetValue(Beneath.SavedValues.CaptiveSaved).GetBool())
		{
			BeneathAreaUI.ShowApostateRescuedText();
		}
		Beneath.SetSavedValue(Beneath.SavedValues.CaptiveSaved, 1);
		Beneath.SaveIfChanged(force: false);
		StatsManager.UnlockAchievement("Ally");
		OpenAirlocks();
		if (cageOpened)
		{
			cageOpened.SetActive(value: true);
		}
		if (cageClosed)
		{
			cageClosed.SetActive(value: false);
		}
		if (teleportEffect)
		{
			teleportEffect.SetActive(value: true);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("MinionCaptiveTeleport"), teleportEffect.transform.position);
		}
		StartCoroutine(RemoveMinionRoutine());
	}

	private IEnumerator RemoveMinionRoutine()
	{
		// Counts down 4.3 seconds of scaled frame time before hiding the minion.
		for (float t = 4.3f; t > 0f; t -= Time.deltaTime)
		{
			yield return null;
		}
		if (minion)
		{
			minion.SetActive(value: false);
		}
	}
}

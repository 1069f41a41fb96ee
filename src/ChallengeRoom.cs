/*
 * Runs one timed challenge room in the Beneath area. Setup sizes the airlock array and collects
 * spawn points. AddAirlock and AddEnemy register the room's gates and enemies, and ResolveEnemies
 * drops enemies that sit in a stray walkable area. Begin closes the outer gates, shows the
 * challenge text and starts the enemies; Update then advances the timer, checks the win or loss
 * rule for the room type and calls EndChallenge. Only the host or a single player decides the
 * outcome and sends begin, end and chest messages keyed by index, while clients only advance their
 * own timer and text.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class ChallengeRoom : MonoBehaviour
{
    public ChallengeRoom.Type roomType = ChallengeRoom.Type.KillAllQuick;
    /// <summary>
    /// Indexed by (int)Type, so the entries must stay in Survive, NoDamage, KillAllQuick order;
    /// Survive and KillAllQuick text gets the remaining whole seconds appended in Update.
    /// </summary>
    public static string[] ChallengeRoomInfos = new string[]
	{
		"No Sprinting. Survive for",
		"Take No Damage and Kill Everything",
		"Kill Everything in"
	};
	public Module module;
    /// <summary>
    /// Set by a successful EndChallenge when a chest exists; while true, Update only checks the
    /// player's distance to the chest, and OpenChest clears it.
    /// </summary>
    private bool waitingForChest;
    public BeneathChallengeChest chest;
	private float challengeTime = 60f;
	/// <summary>
	/// Cached 1 / challengeTime so progress is a multiply; Setup and Begin recompute it whenever
	/// challengeTime changes, e.g. 120 s gives about 0.0083.
	/// </summary>
	private float challengeTimeRecip = 0.016f;
	/// <summary>
	/// Sized to module.exits.Length in Setup and filled from the front by AddAirlock; numAirlocks
	/// counts filled slots, and most loops stop there.
	/// </summary>
	private ChallengeRoomAirlock[] airlocks;
	private int numAirlocks;
	private bool reachedEndZone;
    [NonSerialized] public bool isActive;
	private bool allEnemiesAreDead;
	private float roomTime;
	private DateTime roomStartTime;
	/// <summary>
	/// enemies and enemyAreas are parallel lists filled by AddEnemy; enemyAreaCounts holds how many
	/// enemies were added per area, with uint.MaxValue treated as no area.
	/// </summary>
	private List<Enemy> enemies = new List<Enemy>();
    private List<uint> enemyAreas = new List<uint>();
    private Dictionary<uint, int> enemyAreaCounts = new Dictionary<uint, int>();
	private List<Vector3> acceptableSpawnPoints = new List<Vector3>();
	/// <summary>
	/// Last seen global kill count, so Update rescans enemies only when
	/// CharacterManager.EnemiesKilled changes.
	/// </summary>
	private int enemiesKilled;
	private bool hasStarted;
    /// <summary>
    /// Room number sent as one byte in network messages; a negative value skips sending.
    /// </summary>
    [NonSerialized] public int index = -1;

    public bool Started { get { return hasStarted; } }

    /// <summary>
    /// Must run before AddAirlock, since it allocates the airlock array; Survive gets 120 s instead
    /// of the default 60 s, and spawn points are copied as world positions at this moment.
    /// </summary>
    public void Setup(GameObject gatePrefab, Module module, ChallengeRoom.Type roomType)
    {
        this.module = module;
        this.roomType = roomType;
        
        if (roomType == ChallengeRoom.Type.Survive)
        {
            this.challengeTime = 120f;
        }
        this.challengeTimeRecip = 1f / this.challengeTime;

        this.airlocks = new ChallengeRoomAirlock[module.exits.Length];
        
        if (module.challengeSpawnPoints != null)
        {
            for (int i = 0, n = module.challengeSpawnPoints.Length; i < n; i++)
                this.acceptableSpawnPoints.Add(module.challengeSpawnPoints[i].position);
        }
    }
    /// <summary>
    /// Counts networked entries minus exits; while positive and the room is idle, the host rechecks
    /// entrance triggers once a second in Update.
    /// </summary>
    public void CheckAirlocks(bool entered)
    {
        if (entered)
            numNetInside++;
        else
            numNetInside--;
    }
	public void Begin()
	{
		// The begin message goes out before the hasStarted guard, so a repeated call on the host
		// resends it while the rest runs only once. index is cast to byte, so only 0 to 255 map to
		// distinct rooms.
		if (NetworkManager.IsMultiplayerAndHost && index >= 0)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null,
                PTTRNet.TwoByteArray(Beneath.BeneathSyncID_BeginChallenge, (byte)this.index, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
        }

	    if (!this.hasStarted)
		{
		    this.isActive = true;
		    this.hasStarted = true;
		    this.roomTime = 0f;
		    this.roomStartTime = DateTime.Now;
		    BeneathAreaUI.ShowChallengeText(ChallengeRoomInfos[(int)this.roomType]);
		    Beneath.InChallenge = true;
		    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeStart"), CameraManager.MainCameraTransform().position, null, false, null, null, false, false, null);
		    // BonusTime shortens Survive and lengthens the other types by 30 s: Survive 120
		    // becomes 90, KillAllQuick 60 becomes 90.
		    if (CharacterManager.DoesAnyPlayerHaveItem(Beneath.Item.BonusTime))
			{
				if (this.roomType == ChallengeRoom.Type.Survive)
				{
					this.challengeTime -= 30f;
				    this.challengeTimeRecip = 1f / this.challengeTime;
				}
				else
				{
					this.challengeTime += 30f;
				    this.challengeTimeRecip = 1f / this.challengeTime;
				}
			}

		    // NoDamage has no time limit, so its progress is pinned at 1 and the host's Update
		    // never changes it.
		    if (this.roomType == ChallengeRoom.Type.NoDamage)
		        Beneath.ChallengeTimeProgress = 1f;
		    else
		        Beneath.ChallengeTimeProgress = 0f;

            if (this.roomType == Type.Survive)
			{
				CharacterManager.player.canRun = false;
			    // Fallback so the spawn roll in Update always has at least one point to pick from.
			    if (acceptableSpawnPoints.Count == 0) acceptableSpawnPoints.Add(transform.position);
			}

		    // Each registered airlock closes its outer gate and opens its inner one; OpenAirlocks
		    // later opens both.
		    for (int i = 0; i < this.numAirlocks; i++)
			{
				this.airlocks[i].CloseOuterGate();
				this.airlocks[i].OpenInnerGate();
			}
		    for (int i = 0, n = this.enemies.Count; i < n; i++)
		    {
		        if (this.enemies[i] != null)
		            this.enemies[i].StartCombat(0.3f, true, 15f);
		    }
		}
	}

	private void Update()
	{
        // WHEN CHEST is There
        if (this.waitingForChest)
        {
            // Opens the chest once the main player is within a distance of 8, less than 1 unit
            // below the chest and less than 2 units above it.
            if (PrideTor.Distance(EntityManager.MainPlayerTransformPosition, this.chest.transform.position) < 8f &&
                this.chest.transform.position.y - EntityManager.MainPlayerTransformPosition.y < 1f
                && EntityManager.MainPlayerTransformPosition.y - this.chest.transform.position.y < 2f)
            {
                OpenChest();
            }
        }
		else if (this.isActive && NetworkManager.IsSinglePlayerOrHost)
		{
			// WHEN CHALLENGE is BEING DONE (RUN BY HOST ONLY I.E Logic is ONLY run on Host)
		    this.roomTime += Time.deltaTime;
		    // Other types report elapsed time over the limit, e.g. 45 s of a 90 s room gives 0.5,
		    // clamped to 1 past the limit.
		    if (this.roomType != ChallengeRoom.Type.NoDamage)
		        Beneath.ChallengeTimeProgress = Mathf.Clamp01(this.roomTime * this.challengeTimeRecip);

		    // Scans only when the kill count moved, and once all enemies are dead the flag stays
		    // true for the rest of the room.
		    if (!this.allEnemiesAreDead && CharacterManager.EnemiesKilled != enemiesKilled)
		        allEnemiesAreDead = AreAllEnemiesDead();

		    // All players dead ends the room as a failure before any type-specific win check.
		    if (GameManager.AllDead == true)
		    {
		        EndChallenge(false);
		    }
		    else
		    {
		        if (IsChallengeRoomComplete(out bool success))
		            EndChallenge(success);
		        else
		        {
		            // Every 5 seconds, stray enemies are pulled back into the room's walkable
		            // area.
		            if (Time.time - this.lastEnemyCheckTime > 5f)
		                CheckEnemiesAreInCorrectArea();

		            if (this.roomType == ChallengeRoom.Type.Survive)
		            {
		                // MP challenge Type Survive
		                if (NetworkManager.IsMultiplayer)
		                {
		                    // In multiplayer the countdown uses wall-clock seconds since Begin
		                    // rather than summed frame time, matching IsChallengeRoomComplete.
		                    float challengeRunningTime = (float)((DateTime.Now - this.roomStartTime).TotalSeconds);
			                // CeilToInt shows 89.2 s left as 90.
			                BeneathAreaUI.ShowChallengeText(ChallengeRoomInfos[(int)this.roomType] + " " + Mathf.CeilToInt(this.challengeTime - challengeRunningTime));
		                }
		                else
		                {
			                BeneathAreaUI.ShowChallengeText(ChallengeRoomInfos[(int)this.roomType] + " " + Mathf.CeilToInt(this.challengeTime - this.roomTime));

		                }
		                
		                // timeUntilSpawnEnemy starts at 0, so the first enemy spawns on the first
		                // host frame of a Survive room, then every 5 to 9 seconds at a random
		                // spawn point.
		                this.timeUntilSpawnEnemy -= Time.deltaTime;
		                if (this.timeUntilSpawnEnemy <= 0f)
		                {
			                this.timeUntilSpawnEnemy = UnityEngine.Random.Range(ChallengeRoom.MinTimeBetweenSpawns, ChallengeRoom.MaxTimeBetweenSpawns);
			                // The int overload of Random.Range excludes the upper bound, so the
			                // index stays within the list.
			                Vector3 spawnPoint = this.acceptableSpawnPoints[UnityEngine.Random.Range(0, this.acceptableSpawnPoints.Count)];
			                ModuleLevelGenerator.SpawnRandomEnemy(spawnPoint);
			                EntityManager.CreateRessurectSpawnEffect(spawnPoint, Quaternion.identity, true);
		                }
		                else
		                {
		                    return;
		                }
		            }
		            else if (this.roomType == Type.KillAllQuick)
		            {
		                // MP challenge Type KillAllQuick
		                if (NetworkManager.IsMultiplayer)
		                {
		                    float challengeRunningTime = (float)((DateTime.Now - this.roomStartTime).TotalSeconds);
			                BeneathAreaUI.ShowChallengeText(ChallengeRoomInfos[(int)this.roomType] + " " + Mathf.CeilToInt(this.challengeTime - challengeRunningTime));
		                }
		                else
		                {
			                BeneathAreaUI.ShowChallengeText(ChallengeRoomInfos[(int)this.roomType] + " " + Mathf.CeilToInt(this.challengeTime - this.roomTime));
		                }
		                 
		                return;
		            }
		        }
		    }
		} else if (this.isActive) {
            // Player/client inside challenge room - logic not done here for client
			this.roomTime += Time.deltaTime;
			// Progress uses locally summed frame time, while the text uses wall-clock time since
			// Begin.
			if (roomType == Type.Survive || roomType == Type.KillAllQuick)
			{
				Beneath.ChallengeTimeProgress = Mathf.Clamp01(this.roomTime * this.challengeTimeRecip);
				float challengeRunningTime = (float)((DateTime.Now - this.roomStartTime).TotalSeconds);
				BeneathAreaUI.ShowChallengeText(ChallengeRoomInfos[(int)this.roomType] + " " + Mathf.CeilToInt(this.challengeTime - challengeRunningTime));
			}
		} else if ((numNetInside > 0 && NetworkManager.IsMultiplayerAndHost && this.lastAirlockCheckTime < Time.time - 1f)) { 
            // When one (or more!) clients first enter a challenge room, they may be within the border of beneath gate trigger. Therefore the room locks that door.
            // So we need to do some logic on the host, that when a client has entered a challenge room's airlock, we open door A and close door B.
            // After doing this once, it does the normal logic, of when a client is ready to enter the room.
            lastAirlockCheckTime = Time.time;
			// Runs at most once per second via lastAirlockCheckTime; walks the full array,
			// skipping unfilled slots and airlocks without a trigger.
			for (int i = 0; i < this.airlocks.Length; i++)
			{
				// Iterate through the airlocks and check them
				if (airlocks[i])
				{
					ChallengeRoomEntranceTrigger trigger = airlocks[i].airlockTrigger;
					if (trigger)
					{
						trigger.CheckEntrance(true);
					}
				}
			}
		}
	}

	public void CheckEnemiesAreInCorrectArea()
	{
		this.lastEnemyCheckTime = Time.time;
		uint area;
		// The reference area is the walkable area nearest the module's reset position, and stray
		// enemies are teleported to that nearest point.
		Vector3 nearestWalkablePoint = ModuleLevelGenerator.GetNearestWalkablePoint(this.module.resetPosition.position, out area);
		for (int i = this.enemies.Count, j = 0; j < i; j++)
		{
			Enemy enemy = this.enemies[j];
			// Null and dead enemies are left where they are.
			if (enemy != null && !enemy.IsDead())
			{
				uint enemyArea;
				ModuleLevelGenerator.GetNearestWalkablePoint(enemy.transform.position, out enemyArea);
				if (enemyArea != area)
				{
					Debug.LogWarning("********* Enemy found outside challenge room. Teleporting into room ********");
					enemy.Teleport(nearestWalkablePoint);
				}
			}
		}
	}

	/// <summary>
	/// Appends to the parallel lists and tallies the area; call before ResolveEnemies, which relies
	/// on the tallies.
	/// </summary>
	public void AddEnemy(Enemy enemy, uint enemyArea)
	{
		this.enemies.Add(enemy);
		this.enemyAreas.Add(enemyArea);
	    if (this.enemyAreaCounts.ContainsKey(enemyArea))
	        this.enemyAreaCounts[enemyArea]++;
	    else
	        this.enemyAreaCounts[enemyArea] = 1;
    }
	/// <summary>
	/// Finds the area holding the most enemies, ignoring uint.MaxValue, and drops enemies from
	/// other areas; kept enemies' local positions become extra spawn points. Example: areas 3, 3,
	/// 7, MaxValue give counts 3:2 and 7:1, so area 3 wins, the area-7 enemy is removed and the
	/// other three stay. On a tie the first area seen keeps the lead, since a count must be
	/// strictly greater to replace it.
	/// </summary>
	public void ResolveEnemies()
	{
		int enemyCount = this.enemies.Count;
	    uint mostCommonLocation = 0;
        int mostCommonLocationCount = 0;
        for (int i = 0; i < enemyCount; i++)
	    {
		    uint location = this.enemyAreas[i];
		    if (location != uint.MaxValue)
		    {
				int locationCount = this.enemyAreaCounts[location];
				if (locationCount > mostCommonLocationCount)
				{
					mostCommonLocationCount = locationCount;
					mostCommonLocation = location;
				}
			}
	    }
        bool[] outsideArea = new bool[enemyCount];
		for (int k = 0; k < enemyCount; k++)
		{
			uint enemyArea = this.enemyAreas[k];
			if (enemyArea != mostCommonLocation && enemyArea != uint.MaxValue)
			{
				outsideArea[k] = true;
			}
			else
			{
				this.acceptableSpawnPoints.Add(this.enemies[k].transform.localPosition);
			}
		}
        // originalIndex follows the original index while l is shifted back after each removal, so outsideArea is
        // read by the pre-removal position.
        int originalIndex = 0;
		for (int l = 0; l < enemyCount; l++)
		{
			if (outsideArea[originalIndex])
			{
				this.enemies.RemoveAt(l);
				enemyCount--;
				l--;
			}
			originalIndex++;
		}
	}
	
	
	/// <summary>
	/// On success with a chest the airlocks stay shut, and waitingForChest hands control to the
	/// chest check in Update; without a chest, or on failure, the airlocks open now, and failure
	/// also destroys the chest.
	/// </summary>
	public void EndChallenge(bool success)
	{
		if (NetworkManager.IsMultiplayerAndHost && index >= 0)
		{
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null,
                PTTRNet.TwoByteArray((success ? Beneath.BeneathSyncID_EndChallengeSuccess : Beneath.BeneathSyncID_EndChallengeFail),
                                    (byte)this.index, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}

	    if (success)
	        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeWon"),
				CameraManager.MainCameraTransform().position, null, false, null, null, false, false, null);
	    else
	        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeLost"),
				CameraManager.MainCameraTransform().position, null, false, null, null, false, false, null);
		
		if (success)
		{
			Debug.Log("CHALLENGE COMPLETE");
		
			if (chest)
			{
				this.chest.ChestReady();
				this.waitingForChest = true;
			}
			else
			{
				this.OpenAirlocks();
			}
		}
		else
		{
			this.DestroyChest();
			this.OpenAirlocks();
		}

		this.isActive = false;
		Beneath.InChallenge = false;
		// Progress is saved to EndChallengeTimeProgress before being reset to 0.
		Beneath.EndChallengeTimeProgress = Beneath.ChallengeTimeProgress;
		Beneath.ChallengeTimeProgress = 0f;
		Beneath.ChallengeCompleteTime = Time.time;
		BeneathAreaUI.ChallengeCompleteText(success);
		// Restores the running that Begin turns off for Survive rooms.
		CharacterManager.player.canRun = true;
	}

	/// <summary>
	/// Guarded by waitingForChest, so only the first call acts; unlike the host-only messages, this
	/// one is sent from any multiplayer peer.
	/// </summary>
	public void OpenChest()
	{
	    if (this.waitingForChest)
	    {
	        if (NetworkManager.IsMultiplayer && index >= 0)
	        {
	            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null,
	                PTTRNet.TwoByteArray(Beneath.BeneathSyncID_EndChallengeOpenChest, (byte) this.index,
	                                    PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
	        }

	        if (chest)
	            this.chest.OpenChest();

	        this.waitingForChest = false;
	        OpenAirlocks();
	    }
	}

	private void DestroyChest()
	{
		Debug.Log("CHALLENGE FAILED");
		if (this.chest)
		{
			this.chest.DestroyChest();
		}
	}

	/// <summary>
	/// Fills the next slot of the array sized in Setup and links the airlock back to this room; at
	/// most module.exits.Length airlocks fit.
	/// </summary>
	public void AddAirlock(ChallengeRoomAirlock airlock)
	{
		this.airlocks[this.numAirlocks] = airlock;
		airlock.challengeRoom = this;
		this.numAirlocks++;
	}

	public void OpenAirlocks()
	{
		for (int i = 0; i < this.numAirlocks; i++)
		{
			this.airlocks[i].OpenBothGates(false);
		    this.airlocks[i].ForceOpen();
		}
	}

	public void SetAirlocksToInitialState()
	{
		for (int i = 0; i < this.numAirlocks; i++)
		{
			this.airlocks[i].SetToInitial();
		}
	}

    public void ReachedEndZone()
    {
        this.reachedEndZone = true;
    }

	/// <summary>
	/// Returns whether the room has ended and, through success, whether it was won. Survive wins
	/// when time runs out; NoDamage loses on damage and wins when all enemies are dead;
	/// KillAllQuick loses at the limit and otherwise wins when all enemies are dead. Time is
	/// checked first, so a last kill on the frame the limit passes counts as a loss.
	/// </summary>
	private bool IsChallengeRoomComplete(out bool success)
	{
		success = false;
	    if (this.roomType == ChallengeRoom.Type.Survive)
	    {
		    float challengeRunningTime = this.roomTime;
		    if (NetworkManager.IsMultiplayer)
		    {
				challengeRunningTime = (float)((DateTime.Now - this.roomStartTime).TotalSeconds);
			}

	        if (challengeRunningTime >= this.challengeTime)
	        {
	            success = true;
	            return true;
	        }
	    } else if (this.roomType == Type.NoDamage)
	    {
			// Damage is tested before the kill check, so a hit on the frame of the last kill still
			// fails the room.
			if (this.HasAPlayerBeenHurt())
			{
	            success = false;
                return true;
            }

	        if (this.allEnemiesAreDead)
	        {
	            success = true;
                return true;;
            }
            
		} else if (roomType == Type.KillAllQuick)
		{
		    float challengeRunningTime = this.roomTime;
		    if (NetworkManager.IsMultiplayer)
		    {
				challengeRunningTime = (float)((DateTime.Now - this.roomStartTime).TotalSeconds);
			}
			
			if (challengeRunningTime >= this.challengeTime)
			{
				success = false;
				return true;
			}
			if (this.allEnemiesAreDead)
			{
			    success = true;
				return true;
			}
		}
		
		return false;
	}

	private bool HasAPlayerJumpedOrSprinted()
	{
	    return CharacterManager.LastFrameAPlayerJumped >= Time.frameCount - 2 || CharacterManager.LastFrameAPlayerSprinted >= Time.frameCount - 2;
	}

	/// <summary>
	/// Counts damage recorded in the current frame or either of the two before it.
	/// </summary>
	private bool HasAPlayerBeenHurt()
	{
	    return CharacterManager.LastFrameAPlayerWasDamaged >= Time.frameCount - 2;
	}

	private bool HasAPlayerJumped()
	{
	    return CharacterManager.LastFrameAPlayerJumped >= Time.frameCount - 2;
	}

	/// <summary>
	/// Records the current global kill count, then looks for any non-null, living enemy;
	/// IsPointWithinRoomBounds returns true for every point, so position never changes the result.
	/// </summary>
	private bool AreAllEnemiesDead()
	{
	    this.enemiesKilled = CharacterManager.EnemiesKilled;
	    bool result = true;
		for (int i = 0; i < this.enemies.Count; i++)
		{
			if (this.enemies[i] != null && (!this.enemies[i].isDead && this.IsPointWithinRoomBounds(this.enemies[i].GetTargetPosition())))
			{
				result = false;
				break;
			}
		}
		return result;
    }

	private bool IsPointWithinRoomBounds(Vector3 point)
	{
		return true;
	}
	
	/// <summary>
	/// Countdown to the next Survive spawn, reset to a random value between the two constants
	/// below.
	/// </summary>
	private float timeUntilSpawnEnemy;
	private const float MinTimeBetweenSpawns = 5f;
	private const float MaxTimeBetweenSpawns = 9f;
	/// <summary>
	/// Net count kept by CheckAirlocks.
	/// </summary>
	int numNetInside;
	float lastAirlockCheckTime;

	public enum Type
	{
		Survive,
		NoDamage,
		KillAllQuick
	}
    /// <summary>
    /// Time of the last stray-enemy sweep; Update sweeps again once 5 seconds have passed.
    /// </summary>
    private float lastEnemyCheckTime;
}

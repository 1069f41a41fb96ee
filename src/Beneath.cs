/*
 * Holds the static run state for the Beneath mode: current area and level, gold, energy and
 * shards, trickster rooms, pursuer and challenge timers, carried weapons and boosts, plus the
 * rules that move a run from level to level and area to area. PersistantProgression keeps one
 * slot's upgrade progress and typed saved values in arrays indexed by enum value. SaveToBytes
 * writes those arrays out in a name-tagged format that ReadSavedData parses back. SetupNewRun
 * resets a run, LoadNextLevel and LoadArea advance it and reset per-level state, and RunEnded
 * banks the economy on death. In multiplayer the host owns persistent data: SetSavedValue and
 * SaveIfChanged return early on clients, and the host pushes level data and energy and shard
 * totals through messages that BeneathSync decodes by their first byte.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

/// <summary>
/// Every member is static, so state lives for the whole process; it is reset field by field in
/// SetupNewRun, LoadNextLevel, LoadArea and SetBeneathLevelDataFromHost rather than by
/// construction.
/// </summary>
public class Beneath
{
	public const string BeneathStartAreaPref = "BeneathStartArea";
	public const int ShortcutRequirementCRY = 5;
	public const int ShortcutRequirementRUI = 8;
	public const int NumTricksterRooms = 4;
	public const float ExitOpenSpeed = 0.0033333334f;

	/// <summary>
	/// Sync message IDs. The first byte of each payload given to BeneathSync is compared against
	/// these values, so each must be unique and fit in a byte.
	/// </summary>
	public const byte BeneathSyncID_PursuerArrive = 1;
	public const byte BeneathSyncID_ExitOpen = 2;
	public const byte BeneathSyncID_ExitTimeSync = 3;
	public const byte BeneathSyncID_BoughtGuidingLight = 4;
	public const byte BeneathSyncID_BoughtPursuerSummon = 5;
	public const byte BeneathSyncID_BoughtWeapon = 6;
	public const byte BeneathSyncID_SpendEnergy = 7;
	public const byte BeneathSyncID_SpendShard = 8;
	public const byte BeneathSyncID_BeginChallenge = 9;
	public const byte BeneathSyncID_EndChallenge = 10;
	public const byte BeneathSyncID_EndChallengeSuccess = 11;
	public const byte BeneathSyncID_EndChallengeFail = 12;
	public const byte BeneathSyncID_BeginCaptive = 13;
	public const byte BeneathSyncID_EndCaptive = 14;
	public const byte BeneathSyncID_BeginBossFight1 = 15;
	public const byte BeneathSyncID_BeginBossFight2 = 16;
	public const byte BeneathSyncID_BeginBossFight3 = 17;
	public const byte BeneathSyncID_BeginBossFight4 = 18;
	public const byte BeneathSyncID_CloseBossFight1Gate = 19;
	public const byte BeneathSyncID_CloseBossFight2Gate = 20;
	public const byte BeneathSyncID_EndBossFight2 = 21;
	public const byte BeneathSyncID_FirAreaDoorTrigger = 22;
	public const byte BeneathSyncID_EndBossFight4 = 23;
	public const byte BeneathSyncID_EndBossFight3 = 24;
	public const byte BeneathSyncID_EndBossFight3Routine = 25;
	public const byte BeneathSyncID_IslandPortalEnemies = 26;
	public const byte BeneathSyncID_FirRoomEntered = 27;
	public const byte BeneathSyncID_SyncEnergy = 28;
	public const byte BeneathSyncID_SyncShards = 29;
	public const byte BeneathSyncID_SyncTrappedMageDeath = 30;
	public const byte BeneathSyncID_SyncBloodPortal = 31;
	public const byte BeneathSyncID_IronMaidenEnter = 32;
	public const byte BeneathSyncID_EndChallengeOpenChest = 33;

	public static bool SkipToBossNecromancer = false;
	public static bool SkipToBossAberration = false;
	public static bool SkipToBossTrickster = false;
	public static bool SkipToBossTheEnd = false;

	/// <summary>
	/// GoldColour and GoldColourHex describe the same colour (0.726714 × 255 ≈ 185 = 0xB9), so
	/// change both together.
	/// </summary>
	public static Color GoldColour = new Color(1.0f, 0.726714f, 0.0f, 1.0f);
	public static string GoldColourHex = "FFB900";
	public static string EnergyColourHex = "c600ff";
    public static string ShardColourHex = "00b4ff";

    /// <summary>
    /// Same pairing as the gold colour: 0.670805 × 255 ≈ 171 = 0xAB.
    /// </summary>
    public static Color ApostateColour = new Color(1.0f, 0.670805f, 0.0f, 1.0f);
	public static string ApostateColourHex = "FFAB00";

	/// <summary>
	/// Character choices for the next run. SetupNewRun randomises gender, skin colour and
	/// RandomAppearanceIndex (0..99) outside the hub, and replaces a NotAssigned class with
	/// Spectre.
	/// </summary>
	public static PTTRPlayer.PlayerClass CurrentClass = PTTRPlayer.PlayerClass.Spectre;
	public static PTTRPlayer.Gender CurrentGender = PTTRPlayer.Gender.Male;
	public static PTTRPlayer.SkinColour CurrentSkinColour = PTTRPlayer.SkinColour.White;
	public static byte RandomAppearanceIndex = 0;

	/// <summary>
	/// When CurrentMasterSeed is non-zero, SetupNewRun writes it to LastSeed and then clears it.
	/// CurrentAreasSeeds is a 6 × 3 table indexed [area][level] and read by CurrentLevelSeed. It
	/// has one row per AreaIndex value and three slots per row, even for areas that use fewer
	/// levels.
	/// </summary>
	public static int CurrentMasterSeed = 0;
	public static int[][] CurrentAreasSeeds = new int[][] { new int[3], new int[3], new int[3], new int[3], new int[3], new int[3] };

	public static bool Exiting = false;
	/// <summary>
	/// CurrentArea (0..5, see the AreaIndex_ constants) and CurrentLevel (the level within that
	/// area) together select the level, and GetCurrentLevelIndex flattens them. TransitionFrom
	/// holds the area being left while an inter-area transition level is loaded and is -1
	/// otherwise. InTransition marks that such a level is loaded.
	/// </summary>
	public static int CurrentLevel = 0;
	public static int CurrentArea = 0;
    public static int TransitionFrom = -1;
    public static bool InTransition = false;
	public static int NumPlayers = 1;
	/// <summary>
	/// LoadArea clears DoCRYToISL. The host sends it to clients together with the transition and
	/// level fields.
	/// </summary>
	public static bool DoCRYToISL = false;
    /// <summary>
    /// LoadNextLevel sets this to true only when the CRY or RUI portal was used.
    /// </summary>
    public static bool EnteredFromPortal = false;


    /// <summary>
    /// CurrentTricksterRoom is the room index (0..3, see the TricksterRoom_ constants) of the
    /// loaded TRI level, or -1 when none is loaded. Clearing is tracked in two places:
    /// LoadNextLevel updates TricksterRoomClearedMask and NumTricksterRoomsCleared, and
    /// SetBeneathLevelDataFromHost updates TricksterRoomsCleared[].
    /// </summary>
    public static int CurrentTricksterRoom = -1;
	public static int NumTricksterRoomsCleared = 0;
	public static int TricksterRoomClearedMask = 0;
	/// <summary>
	/// Four slots, one per trickster room, matching NumTricksterRooms.
	/// </summary>
	public static bool[] TricksterRoomsCleared = new bool[4];
	public static int NextTricksterRoom = -1;
	public static bool TricksterPursuerKilled = false;

	/// <summary>
	/// Per-level feature flags. LoadNextLevel, ReloadLevel, SetBeneathLevelDataFromHost and
	/// SetupNewRun all reset them to false before a level is built.
	/// </summary>
	public static bool LevelHasCaptured = false;
	public static bool LevelHasShardLord = false;
	public static bool LevelHasChallenge = false;
    public static bool LevelIsBloodTendril = false;
    public static bool LevelHasPursuer = false;

    /// <summary>
    /// Set by LoadNextLevel when a blood portal takes the run into TRI; cleared by SetupNewRun.
    /// </summary>
    public static bool HasBeenToTRIThisRun = false;

	public static Vector3 ShopPosition = default(Vector3);

	/// <summary>
	/// Dirty flag checked by SaveIfChanged. It is set by the SetSavedValue and IncrementSavedValue
	/// calls, by the upgrade spend methods and by AliveInRun when its value changes.
	/// </summary>
	public static bool HasUnsavedChanges = false;
	/// <summary>
	/// LoadNextLevel clears this for each new level. It is set by BuyGuidingLight and by the
	/// BoughtGuidingLight sync message.
	/// </summary>
	public static bool HasPurchasedGuidingLight = false;
    public static bool ForceGuidingLight = false;
	/// <summary>
	/// Makes RunEnded bank gold, energy and shards only once per run; SetupNewRun clears it.
	/// </summary>
	public static bool SavedRunEndInfo = false;

	/// <summary>
	/// Prefers the loaded progression. Before one is loaded, it reads the current slot's
	/// progression from SaveManager when the slot index is within the array and its entry is set.
	/// Otherwise it returns 0.
	/// </summary>
	public static int Rank
	{
		get
		{
			if (progression != null)
			{
				return progression.rank;
			}
			else if (SaveManager.BeneathSlotProgressions != null && SaveManager.BeneathSlotProgressions.Length > SaveManager.CurrentBeneathSlot &&
					 SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot] != null)
			{
				return SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].rank;
			}
			return 0;
		}
	}

    /// <summary>
    /// Returns true only when bosses 1, 2 and 3 have each been beaten at least once in the given
    /// progression, or in the static one when null is passed. TimesBeatenBoss4 plays no part.
    /// </summary>
    public static bool CanAccessFir(PersistantProgression useProgression = null)
    {
        if (useProgression == null)
        {
            useProgression = progression;
        }

        return useProgression.GetValue(SavedValues.TimesBeatenBoss3).GetInt() > 0 && 
               useProgression.GetValue(SavedValues.TimesBeatenBoss2).GetInt() > 0 && 
               useProgression.GetValue(SavedValues.TimesBeatenBoss1).GetInt() > 0;
    }

	/// <summary>
	/// Recomputes rank as the number of bosses 1–3 beaten at least once, giving a range of 0..3;
	/// beating only bosses 1 and 3 gives rank 2. The result goes into the rank field and into the
	/// Rank saved value. On a multiplayer client SetSavedValue returns early, so only the field
	/// changes.
	/// </summary>
	public static void SetRank(PersistantProgression useProgression = null)
	{
		if (useProgression == null)
		{
			useProgression = progression;
		}

		if (useProgression != null)
		{
			// Starting from 0 keeps repeated calls from stacking increments.
			useProgression.rank = 0;

			if (useProgression.GetValue(SavedValues.TimesBeatenBoss1).GetInt() > 0)
			{
				useProgression.rank++;
			}

			if (useProgression.GetValue(SavedValues.TimesBeatenBoss2).GetInt() > 0)
			{
				useProgression.rank++;
			}

			if (useProgression.GetValue(SavedValues.TimesBeatenBoss3).GetInt() > 0)
			{
				useProgression.rank++;
			}

			SetSavedValue(SavedValues.Rank, useProgression.rank, useProgression);
		}
	}

	/// <summary>
	/// Flattens (CurrentArea, CurrentLevel) into a run-wide index from 0 to 14. The area offsets 0,
	/// 3, 5, 8, 10 and 12 give CAV and RUI three levels each and CRY, ISL and TRI two each; for
	/// example, area 2 level 1 gives 6. Any area above 4 uses the +12 offset. The result indexes
	/// PursuerProgressArriveTimes, which has 15 entries.
	/// </summary>
	public static int GetCurrentLevelIndex()
	{
		if (CurrentArea == 0)
		{
			return CurrentLevel;
		}
		else if (CurrentArea == 1)
		{
			return CurrentLevel + 3;
		}
		else if (CurrentArea == 2)
		{
			return CurrentLevel + 5;
		}
        else if (CurrentArea == 3)
        {
            return CurrentLevel + 8;
        }
        else if (CurrentArea == 4)
        {
            return CurrentLevel + 10;
        }
        return CurrentLevel + 12;
    }

    /// <summary>
    /// Same mapping for an explicit area and level. ReadSavedData uses it to turn a saved area and
    /// level into the level a resumed run returns to. GetAreaAndLevelFromLevelIndex is its inverse.
    /// </summary>
    public static int GetLevelIndex(int area, int level)
	{
		if (area == 0)
		{
			return level;
		}
		else if (area == 1)
		{
			return level + 3;
		}
		else if (area == 2)
		{
			return level + 5;
		}
        else if (area == 3)
        {
            return level + 8;
        }
        else if (area == 4)
        {
            return level + 10;
        }
        return level + 12;
    }

    /// <summary>
    /// Same offsets as GetCurrentLevelIndex, but the level is supplied and the area comes from
    /// CurrentArea; for example, in ISL (area 3) level 1 gives 9.
    /// </summary>
    public static int GetAreaLevelIndex(int level)
	{
		if (CurrentArea == 0)
		{
			return level;
		}
		else if (CurrentArea == 1)
		{
			return level + 3;
		}
		else if (CurrentArea == 2)
		{
			return level + 5;
		}
        else if (CurrentArea == 3)
        {
            return level + 8;
        }
        else if (CurrentArea == 4)
        {
            return level + 10;
        }
        return level + 12;
    }

    /// <summary>
    /// Writes, starting at offset, the seven bytes that SetBeneathLevelDataFromHost reads in the
    /// same order, so the caller must provide room for offset + 7. Each byte cast keeps only the
    /// low eight bits, so a TransitionFrom of -1 is sent as 255.
    /// </summary>
    public static void GetBeneathLevelLoadData(byte[] data, int offset)
	{
		data[offset] = (byte)(InTransition ? 1 : 0);
        data[offset + 1] = (byte)(EnteredFromPortal ? 1 : 0);
        data[offset + 2] = (byte)(DoCRYToISL ? 1 : 0);
        data[offset + 3] = (byte)TransitionFrom;
        data[offset + 4] = (byte)CurrentArea;
		data[offset + 5] = (byte)CurrentLevel;
        // A negative NextTricksterRoom is sent as 255; the reader turns any value above 200 back
        // into -1.
        data[offset + 6] = (NextTricksterRoom < 0) ? (byte)255 : (byte)NextTricksterRoom;
    }

    /// <summary>
    /// Client side of the level handshake. It copies the host's transition, area, level and
    /// trickster-room values into the statics and resets the per-level flags and item counters. It
    /// returns true when the host is on CAV level 0, the start of a run, after applying inheritance
    /// and clearing the run-scoped kill and item lists.
    /// </summary>
    public static bool SetBeneathLevelDataFromHost(byte[] data, int offset)
	{
		bool newRun = false;
		InTransition = data[offset] == 1;
        EnteredFromPortal = data[offset + 1] == 1;
        DoCRYToISL = data[offset + 2] == 1;
        TransitionFrom = data[offset + 3];
        CurrentArea = data[offset + 4];
        CurrentLevel = data[offset + 5];
		// Values 0..200 are room indices; the 255 sent for -1, and any other value above 200,
		// means no room.
		NextTricksterRoom = data[offset + 6] <= 200 ? data[offset + 6] : -1;
		// Marks the room just left as cleared before CurrentTricksterRoom moves to the host's next
		// room. A value of -1 or an out-of-range index marks nothing.
		if (CurrentTricksterRoom >= 0 && CurrentTricksterRoom < NumTricksterRooms)
		{
			TricksterRoomsCleared[CurrentTricksterRoom] = true;
		}
		CurrentTricksterRoom = NextTricksterRoom;
		// CAV level 0 is treated as a fresh run. The starting gold and energy are a share of the
		// saved CurrentGold and CurrentEnergy, set by the highest Inheritance upgrade unlocked.
		// With Inheritance2, 1000 saved gold and 40 saved energy, the run starts at 250 gold and 6
		// energy. This mirrors LoadArea(0, 0).
		if (CurrentArea == 0 && CurrentLevel == 0)
		{
			if (IsUpgradeUnlocked(ProgressionUpgrades.Inheritance3))
			{
				Gold = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentGold).GetInt() * 0.5f);
				Energy = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentEnergy).GetInt() * 0.25f);
			}
			else if (IsUpgradeUnlocked(ProgressionUpgrades.Inheritance2))
			{
				Gold = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentGold).GetInt() * 0.25f);
				Energy = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentEnergy).GetInt() * 0.15f);
			}
			else if (IsUpgradeUnlocked(ProgressionUpgrades.Inheritance1))
			{
				Gold = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentGold).GetInt() * 0.1f);
				Energy = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentEnergy).GetInt() * 0.05f);
			}
			else
			{
				Gold = 0;
				Energy = 0;
			}
			// Shards start from the banked StoredShards. The Shards setter decides where the value
			// is stored, based on the client, hub and level state.
			EnergySpent = 0;
            Shards = progression.GetValue(SavedValues.StoredShards).GetInt();
			KillList.Clear();
			KillListExtra.Clear();
			for (int i = 0; i < MaxItemsInLevel; i++)
			{
				ItemTypesSpawnedInLevel[i] = -1;
			}
			for (int i = 0; i < MaxItemsInLevel; i++)
			{
				ItemPickupsInLevel[i] = null;
			}
			// Stores the new starting amounts so the next run's inheritance is computed from them;
			// SetSavedValue returns early on a multiplayer client.
			SetSavedValue(SavedValues.CurrentGold, Gold);
			SetSavedValue(SavedValues.CurrentEnergy, Energy);
			newRun = true;
		}
		// Per-level flags and item counters are reset on every host update, not only at run start,
		// so each level begins with empty item records.
		LevelHasChallenge = false;
		LevelHasShardLord = false;
		LevelHasCaptured = false;
		LevelHasPursuer = false;
        LevelIsBloodTendril = false;
        NumItemsSpawnedThisLevel = 0;
		NumItemsAddedThisLevel = 0;
		Debug.LogFormat("Level data from host. InTransition = {0}, EnteredFromPortal = {1}, DoCRYToISL = {2}, TransitionFrom = {3}, CurrentArea = {4}, CurrentLevel = {5}, NextTricksterRoom = {6}",
			InTransition, EnteredFromPortal, DoCRYToISL, TransitionFrom, CurrentArea, CurrentLevel, NextTricksterRoom);
        return newRun;
    }

    /// <summary>
    /// Inverse of GetLevelIndex: 9 gives area 3, level 1, and 13 gives area 5, level 1. An index
    /// outside 0..14 sets area 0 and level 0 and returns false, so callers should check the result
    /// before using the outputs.
    /// </summary>
    public static bool GetAreaAndLevelFromLevelIndex(int levelIndex, out int area, out int level)
	{
		bool ok = true;
		if (levelIndex < 0 || levelIndex > 14)
		{
			area = 0;
			level = 0;
			ok = false;
		}
		else if (levelIndex < 3)
		{
			area = 0;
			level = levelIndex;
		}
		else if (levelIndex < 5)
		{
			area = 1;
			level = levelIndex - 3;
		}
		else if (levelIndex < 8)
		{
			area = 2;
			level = levelIndex - 5;
		}
        else if (levelIndex < 10)
        {
            area = 3;
            level = levelIndex - 8;
        }
        else if (levelIndex < 12)
        {
            area = 4;
            level = levelIndex - 10;
        }
        else
        {
            area = 5;
            level = levelIndex - 12;
        }
        return ok;
    }

    /// <summary>
    /// Indexes the seed table by the current area and level; CurrentArea must be 0..5 and
    /// CurrentLevel 0..2, or the array access throws.
    /// </summary>
    public static int CurrentLevelSeed()
	{
		return CurrentAreasSeeds[CurrentArea][CurrentLevel];
	}
    /// <summary>
    /// The shard count depends on who is asking and where. A multiplayer client keeps its own
    /// ClientShards mirror, filled by SyncShards. The hub uses the banked StoredShards value, and a
    /// level uses the run's CurrentShards value. The setter routes writes the same way, so
    /// assigning Shards in the hub changes StoredShards.
    /// </summary>
    public static int Shards
    {
        get
        {
            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                return ClientShards;
            }
            else if (GameManager.IsBeneathHub)
            {
                return progression.GetValue(SavedValues.StoredShards).GetInt();
            }
            else
            {
                return progression.GetValue(SavedValues.CurrentShards).GetInt();
            }
        }
        set
        {
            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                ClientShards = value;
            }
            else if (GameManager.IsBeneathHub)
            {
                SetSavedValue(SavedValues.StoredShards, value);
            }
            else
            {
                SetSavedValue(SavedValues.CurrentShards, value);
            }
        }
    }

    /// <summary>
    /// The run economy held in memory. SaveItems, RunEnded and the new-run code copy Gold and
    /// Energy into saved values. EnergySpent counts the energy put into upgrades during this run
    /// and is reset at run start.
    /// </summary>
    public static int Gold = 0;
	public static int Energy = 0;
	public static int EnergySpent = 0;
	public static int ShardsAtRunStart = 0;
	public static int GoldAtLevelStart = 0;
	public static int EnergyAtLevelStart = 0;
	public static int ShardsAtLevelStart = 0;
	/// <summary>
	/// Client-only mirror of the host's shard total, read and written through the Shards property.
	/// </summary>
	public static int ClientShards = 0;

	/// <summary>
	/// ExitOpenProgress runs from 0 to 1 and also feeds GetExitOpenCost. LoadNextLevel sets it to 1
	/// on transition levels and to 0 otherwise. The ExitTimeSync message overwrites it from a
	/// single byte, but only while the pursuer is inactive.
	/// </summary>
	public static float ExitOpenProgress = 0.0f;
	public static bool ExitOpenedFromHost = false;
	/// <summary>
	/// PursuerProgress is compared against GetPursuerArriveTime. LoadNextLevel resets it to 0, and
	/// a pursuer-summon purchase jumps it straight to the arrive time.
	/// </summary>
	public static bool PursuerActive = false;
	public static float PursuerProgress = 0.0f;

	/// <summary>
	/// Pursuer arrival threshold for each flattened level index (see GetCurrentLevelIndex): 480 for
	/// the first ten levels and 420 for the last five. The array must keep 15 entries to cover
	/// indices 0..14.
	/// </summary>
	public static float[] PursuerProgressArriveTimes = new float[] {
		480.0f, // Level 0 
		480.0f, // Level 1
		480.0f, // Level 2
		480.0f, // Level 3
		480.0f, // Level 4
		480.0f, // Level 5
		480.0f, // Level 6
		480.0f, // Level 7
		480.0f, // Level 8
		480.0f, // Level 9
		420.0f, // Level 10
		420.0f, // Level 11
		420.0f, // Level 12
		420.0f, // Level 13
		420.0f, // Level 14
	};
	/// <summary>
	/// GetPursuerPauseTimeInChallenge adds the pause offset to the arrive time, giving 480 − 30 =
	/// 450 on early levels. PursuerProgressSpeedMax is the span over which PursuerSpeedProgress
	/// ramps from 0 to 1.
	/// </summary>
	public const float PursuerProgressSpeedInChallenge = 0.2f;
	public const float PursuerProgressPauseAtInChallenge = -30.0f;
	public const float PursuerProgressSpeedMax = 300.0f;
	public const int SacrificialChestCost_Gold = 300;
	public const float SacrificialChestCost_Health = 0.2f;
	/// <summary>
	/// Challenge state; LoadNextLevel clears InChallenge and sets all three timers to 0.
	/// </summary>
	public static bool InChallenge = false;
	public static float ChallengeTimeProgress = 0.0f;
	public static float EndChallengeTimeProgress = 0.0f;
	public static float ChallengeCompleteTime = 0.0f;

	/// <summary>
	/// Room and boss flags, all reset by LoadNextLevel. BossKilled sets BossKilledThisLevel and
	/// clears InBossFight and BossStopMusic.
	/// </summary>
	public static bool InCaptiveRoom = false;
	public static bool InBossFightIntro = false;
	public static bool InBossFight = false;
	public static bool BossStopMusic = false;
	public static bool BossKilledThisLevel = false;

	public static bool InShop = false;

	private static bool _AliveInRun = false;

	/// <summary>
	/// Marks the save dirty only when the value actually changes. SaveToBytes writes in-progress
	/// run data only while this is true. RunEnded stores the outcome of the run here, and
	/// SetupNewRun sets it to true last.
	/// </summary>
	public static bool AliveInRun
	{
		get
		{
			return _AliveInRun;
		}
		set
		{
			if (value != _AliveInRun)
			{
				HasUnsavedChanges = true;
			}
			_AliveInRun = value;
		}
	}

	/// <summary>
	/// Appends to KillList and KillListExtra together so the two lists stay aligned: the kill at
	/// index i has its extra byte at the same index. Both lists are cleared together at run start.
	/// </summary>
	public static void AddKill(Enemy enemy, byte extra = 0)
	{
		KillList.Add(enemy.thisEnemyType);
		KillListExtra.Add(extra);
	}

	/// <summary>
	/// Overload for kills without an Enemy instance, such as the boss kill that BossKilled records
	/// for index 1.
	/// </summary>
	public static void AddKill(Enemy.Type enemyType, byte extra = 0)
	{
		KillList.Add(enemyType);
		KillListExtra.Add(extra);
	}

	public static bool KilledByEnemy = false;
	public static Enemy.Type KilledBy = Enemy.Type.Normal;
	public static int KilledByMove = 0;
	public static List<Enemy.Type> KillList = new List<Enemy.Type>();
	public static List<byte> KillListExtra = new List<byte>(); // extra info used by some enemies

	/// <summary>
	/// NumItemsSpawnedThisLevel counts the entries of ItemTypesSpawnedInLevel that CanSpawnItem has
	/// filled this level. Every level or run reset sets the 32 slots back to -1 and the count to 0.
	/// </summary>
	private static int NumItemsSpawnedThisLevel = 0;
	public static int[] ItemTypesSpawnedInLevel = new int[MaxItemsInLevel];
	private const int MaxItemsInLevel = 32;

	/// <summary>
	/// NumItemsAddedThisLevel is the next free slot in ItemPickupsInLevel and is advanced by
	/// ItemAdded. Both counters are reset whenever the level changes.
	/// </summary>
	private static int NumItemsAddedThisLevel = 0;
	public static BeneathItemPickup[] ItemPickupsInLevel = new BeneathItemPickup[MaxItemsInLevel];

	/// <summary>
	/// Health carried between levels as a fraction from 0 to 1. SavedHealthAtLevelStart is the
	/// baseline that UpdateSavedHealthAndPowerIfLower compares against.
	/// </summary>
	public static float SavedHealth = 1.0f;
	public static float SavedHealthAtLevelStart = 1.0f;

	/// <summary>
	/// Set once InProgressSaveData has serialised the carried weapons; while it is set, later saves
	/// reuse those bytes instead of reading MainCarriedWeapon and the others again.
	/// ClearInProgressSaveData, called by SetupNewRun, clears it.
	/// </summary>
	public static bool HasDataInProgressData = false;

	/// <summary>
	/// Plain record of one weapon or shield carried between levels: resource path, durability, hit
	/// and block counts, ammo and enchantment. Serialize and Deserialize with version 3 share one
	/// byte layout.
	/// </summary>
	public class CarriedWeapon
	{
		public string weapon;
		public float health;
		public int hitCount;
		public int blockCount;
		public int ammo;
		public bool enchanted;

		/// <summary>
		/// Layout: a UInt16 length of the UTF-8 path, the path bytes, then health (float),
		/// hitCount, blockCount and ammo (Int32 each), then one enchanted byte, all in
		/// BitConverter's machine byte order. A 10-byte path gives 2 + 10 + 16 + 1 = 29 bytes. The
		/// path must stay under 65,536 UTF-8 bytes to fit the length field.
		/// </summary>
		public byte[] Serialize()
		{

            // weapon must not be null, since Encoding.UTF8.GetBytes throws on null.
            byte[] wbytes = PersistantProgression.StringToBytes(weapon, out int wLength);
            byte[] bytes = new byte[2 + wLength + 4 + 4 + 4 + 4 + 1];
            Array.Copy(BitConverter.GetBytes((UInt16)wLength), 0, bytes, 0, 2);
            Array.Copy(wbytes, 0, bytes, 2, wLength);

            int offset = 2 + wLength;
            Array.Copy(BitConverter.GetBytes(health), 0, bytes, offset, 4);
            offset += 4;
            Array.Copy(BitConverter.GetBytes(hitCount), 0, bytes, offset, 4);
            offset += 4;
            Array.Copy(BitConverter.GetBytes(blockCount), 0, bytes, offset, 4);
            offset += 4;
            Array.Copy(BitConverter.GetBytes(ammo), 0, bytes, offset, 4);
            offset += 4;
            bytes[offset] = enchanted ? (byte)1 : (byte)0;
            return bytes;
		}

		/// <summary>
		/// Reads the Serialize layout at offset and returns the number of bytes consumed, which the
		/// caller adds to its own offset. Only version 3 is understood. Any other version logs a
		/// message, leaves the fields unchanged and returns 0, so the caller's offset does not
		/// move.
		/// </summary>
		public int Deserialize(int version, byte[] bytes, int offset)
		{
			int retOffset = 0;
            if (version == 3)
            {
                // retOffset starts at 2 plus the string's byte length, so each following field is
                // read at offset + retOffset.
                weapon = PersistantProgression.BytesToStringUShortLength(bytes, offset, out retOffset);

                health = BitConverter.ToSingle(bytes, offset + retOffset);
                retOffset += 4;

                hitCount = BitConverter.ToInt32(bytes, offset + retOffset);
                retOffset += 4;

                blockCount = BitConverter.ToInt32(bytes, offset + retOffset);
                retOffset += 4;

                ammo = BitConverter.ToInt32(bytes, offset + retOffset);
                retOffset += 4;

                enchanted = bytes[offset + retOffset] == 1;
                retOffset++;
            }
            else
			{
				Debug.Log("Unrecognised version: CarriedWeapon.Deserialize : " + version);
			}
			return retOffset;
		}

		public override string ToString()
		{
			return weapon;
		}
	}

	/// <summary>
	/// Weapons the player carries into the next level. SaveHeldWeapons or LoadInProgressData fills
	/// them, and LoadSavedWeapons and LoadSavedWeapons2 turn them back into objects. Null means the
	/// slot is empty.
	/// </summary>
	public static CarriedWeapon MainCarriedWeapon;
	public static CarriedWeapon StoredCarriedWeapon;
	public static CarriedWeapon CarriedShield;

	/// <summary>
	/// Boosts and stats carried between levels. SavedItems is a 64-bit mask copied to and from the
	/// player's HeldItems0.
	/// </summary>
	public static int SavedHealthBoost = 0;
	public static int SavedStaminaBoost = 0;
	public static int SavedSpeedBoost = 0;
	public static float SavedAssimilationHealthBoost = 0.0f;
	public static float SavedPower = 0.0f;
	public static float SavedPowerAtLevelStart = 0.0f;
	public static ulong SavedItems = 0;

	/// <summary>
	/// Power-up kinds handled by BuyPowerUp; NumTypes is a count, not a purchasable type.
	/// </summary>
	[Beebyte.Obfuscator.SkipAttribute]
	public enum PowerUpType
	{
		health = 0,
		power,
		healthBoost,
		staminaBoost,
		speedBoost,

		NumTypes
	}

	[Beebyte.Obfuscator.SkipAttribute]
	public enum EnemyTypes
	{
		FloatingHead,
		Mutant,
		Zombie,
		SmallCrab,
		LargeCrab,
		Graboid,
		CrystalCrab,
		ZapDash,
		CrystalMan,
		GiantMage,
		SmallMage,
		Minion,
		Lunger,
		Statue,
		TricksterBoxer,
		TricksterBouncer,
		TricksterDJ,
		TricksterDancer,
		TricksterBikerBoss,
		TricksterKatanaBoss,
		TricksterPirate,
		TricksterBlackbeard,
		Charger,
		Blinker
	}

	/// <summary>
	/// Run items. Each member's numeric value matters: ItemEnumNames lists the same names in the
	/// same order, GetRandomItem draws a value in 0..NUMITEMS−1, and CanSpawnItem records items by
	/// their int value.
	/// </summary>
	[Beebyte.Obfuscator.SkipAttribute]
	public enum Item
	{
		ShockingTouchI,
		ShockingTouchII,
		FlamingTouchI,
		FlamingTouchII,
		PoisonTouchI,
		PoisonTouchII,
		BrickWallI,
		BrickWallII,
		Rejuvenate,
		SpringofRetaliationI,
		SpringofRetaliationII,
		HardHitter,
		CriticalStrikeI,
		CriticalStrikeII,
		Retribution,
		PowerHungry,
		BodyguardI,
		BodyguardII,
		HyperI,
		HyperII,
		WeaponConservationI,
		WeaponConservationII,
		Recruitment,
		AmmoPackI,
		AmmoPackII,
		WoodenBack,
		SteelBack,
		PlantBombI,
		PlantBombII,
		InTheZone,
		FlawlessTechniqueI,
		FlawlessTechniqueII,
		ThornySkin,
		Vampire,
		RecoveryI,
		RecoveryII,
		WealthI,
		WealthII,
		Carefree,
		BonusTime,
		Shopaholic,
		Coupon,
		MaskEnergy,
		PredatorsPaw,
		Concealment,
		Breadcrumbs,
		TheSight,
		Deflector,
		Assimilation,
		Bloodlust,
		NUMITEMS
	}

	/// <summary>
	/// Must keep the same order and count as the Item enum: 50 names, with NUMITEMS excluded.
	/// </summary>
	public readonly static string[] ItemEnumNames = new string[] {
		"ShockingTouchI",
		"ShockingTouchII",
		"FlamingTouchI",
		"FlamingTouchII",
		"PoisonTouchI",
		"PoisonTouchII",
		"BrickWallI",
		"BrickWallII",
		"Rejuvenate",
		"SpringofRetaliationI",
		"SpringofRetaliationII",
		"HardHitter",
		"CriticalStrikeI",
		"CriticalStrikeII",
		"Retribution",
		"PowerHungry",
		"BodyguardI",
		"BodyguardII",
		"HyperI",
		"HyperII",
		"WeaponConservationI",
		"WeaponConservationII",
		"Recruitment",
		"AmmoPackI",
		"AmmoPackII",
		"WoodenBack",
		"SteelBack",
		"PlantBombI",
		"PlantBombII",
		"InTheZone",
		"FlawlessTechniqueI",
		"FlawlessTechniqueII",
		"ThornySkin",
		"Vampire",
		"RecoveryI",
		"RecoveryII",
		"WealthI",
		"WealthII",
        "Carefree",
        "BonusTime",
        "Shopaholic",
		"Coupon",
		"MaskEnergy",
		"PredatorsPaw",
		"Concealment",
		"Breadcrumbs",
		"TheSight",
		"Deflector",
		"Assimilation",
		"Bloodlust"
	};

	/// <summary>
	/// Items that CanSpawnItem always rejects. That method loops to NumItemNotUsing (4), so the
	/// constant must match this array's length whenever entries are added or removed.
	/// </summary>
	public static Item[] ItemNotUsing = new Item[] {
		Item.HardHitter,
		Item.PredatorsPaw,
		Item.Concealment,
		Item.Bloodlust
	};

	/// <summary>
	/// Tuning values for item effects. Chances are probabilities from 0 to 1, and multipliers scale
	/// a base value; for example, WealthII triples gold drops in GetModifiedGoldDrop. Within this
	/// class only MaskEnergyTime and the two Wealth multipliers are read.
	/// </summary>
	public const float Item_RecruitmentChance = 0.05f;
	public const float Item_RejuvenateChance = 0.05f;
    public const float Item_CriticalStrikeIChance = 0.025f;
    public const float Item_CriticalStrikeIIChance = 0.05f;
    public const float Item_FlawlessTechniqueIChance = 0.1f;
    public const float Item_FlawlessTechniqueIIChance = 0.2f;
    public const float Item_RecoveryISpeed = 0.008f;
    public const float Item_RecoveryIISpeed = 0.008f;
    public const float Item_RecoveryIMax = 0.25f;
    public const float Item_RecoveryIIMax = 0.5f;
    public const float Item_MaskEnergyTime = 60.0f;
	public const float Item_HyperISpeed = 1.25f;
	public const float Item_HyperIISpeed = 1.5f;
	public const float Item_WoodenBackAngle = 110.0f;
	public const float Item_WoodenBackAmount = 0.67f;
	public const float Item_SteelBackAmount = 0.5f;
	public const float Item_DeflectorBlockMultiplier = 1.5f;
	public const float Item_ShockingTouchIChance = 0.05f;
	public const float Item_ShockingTouchIIChance = 0.05f;
	public const float Item_ShockingTouchIIRange = 8.0f;
	public const float Item_ShockingTouchIShockTime = 2.0f;
	public const float Item_ShockingTouchIIShockTime = 2.0f;
	public const float Item_FlamingTouchIChance = 0.05f;
	public const float Item_FlamingTouchIIChance = 0.05f;
	public const float Item_FlamingTouchIIRange = 8.0f;
	public const float Item_WealthIMultiplier = 1.5f;
	public const float Item_WealthIIMultiplier = 3.0f;
	public const float Item_PoisonTouchIChance = 0.05f;
	public const float Item_PoisonTouchIIChance = 0.05f;
	public const float Item_PoisonTouchIIRange = 8.0f;
	public const float Item_RetributionChance = 0.2f;
	public const float Item_ThornySkinAmount = 0.5f;
	public const float Item_SpringOfRetaliationIAmount = 0.5f;
	public const float Item_SpringOfRetaliationIIAmount = 1.0f;
	public const float Item_BodyguardIIRespawnTime = 90.0f;
	public const float Item_BodyguardIRespawnTime = 90.0f;
	public const float Item_TheSightLODLayer = 4.0f;
	public const float Item_CarefreeSpeedMultiplier = 1.5f;
	public const float Item_VampireAmount = 0.015f;
	public const float Item_AssimilationAmount = 0.0025f;
	public const float Item_InTheZoneChance = 0.05f;
	public const float Item_PlantBombIChance = 0.05f;
	public const float Item_PlantBombIIChance = 0.1f;

	public static bool InChallengeOrCaptive()
	{
		return (InChallenge || InCaptiveRoom);
	}

	/// <summary>
	/// Returns the current level's base threshold, plus 60 when any player holds MaskEnergy; for
	/// example, level index 11 with the item gives 420 + 60 = 480. It relies on
	/// GetCurrentLevelIndex staying within the table's 15 entries.
	/// </summary>
	public static float GetPursuerArriveTime()
	{
		float t = PursuerProgressArriveTimes[GetCurrentLevelIndex()];
		if (CharacterManager.DoesAnyPlayerHaveItem(Item.MaskEnergy))
		{
			t += Item_MaskEnergyTime;
		}
		return t;
	}

	/// <summary>
	/// Arrive time minus 30: 450 on an early level without MaskEnergy.
	/// </summary>
	public static float GetPursuerPauseTimeInChallenge()
	{
		return GetPursuerArriveTime() + PursuerProgressPauseAtInChallenge;
	}

	/// <summary>
	/// Returns, as a fraction from 0 to 1, how far PursuerProgress has gone past the arrive time,
	/// measured over a 300-unit span. With arrival at 480, a progress of 630 gives (630 − 480) /
	/// 300 = 0.5. Progress at or before arrival gives 0, and 780 or more gives 1.
	/// </summary>
	public static float PursuerSpeedProgress()
	{
		float stopped = GetPursuerArriveTime();
		return Mathf.Clamp01((PursuerProgress - stopped) / PursuerProgressSpeedMax);
	}

	/// <summary>
	/// SetBeneathLevelDataFromHost and LoadArea write these same fractions as literals, so keep the
	/// two in step.
	/// </summary>
	public const float Inheritance1Gold = 0.1f;
	public const float Inheritance2Gold = 0.25f;
	public const float Inheritance3Gold = 0.5f;
	public const float Inheritance1Energy = 0.05f;
	public const float Inheritance2Energy = 0.15f;
	public const float Inheritance3Energy = 0.25f;

	public const int NumItemNotUsing = 4;

	/// <summary>
	/// Dispatches a sync payload on its first byte, one of the BeneathSyncID_ constants; an empty
	/// payload is ignored. Branches that read data[1] or data[2] first check dataLength, while the
	/// others act on the ID alone. Most branches forward to ModuleLevelGenerator.Instance and do
	/// nothing when no generator exists.
	/// </summary>
	public static void BeneathSync(byte[] data, int dataLength)
	{
		if (dataLength < 1)
		{
			return;
		}
		// Creates the pursuer only if none is active, so a repeated message has no effect.
		if (data[0] == BeneathSyncID_PursuerArrive)
		{
			if (!PursuerActive)
			{
				ModuleLevelGenerator.CreatePursuer();
			}
		}
		else if (data[0] == BeneathSyncID_ExitOpen)
		{
			// Opens the exit fully. On a client the flag also records that the host opened it.
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				ExitOpenedFromHost = true;
			}
			ExitOpenProgress = 1.0f;
		}
		else if (data[0] == BeneathSyncID_ExitTimeSync && dataLength > 1 && !PursuerActive)
		{
			// Carries the exit progress as one byte decoded to 0..1. The message is ignored once
			// the pursuer is active.
			ExitOpenProgress = JALVIRIOCompression.ByteToFloat01(data[1]);
		}
		else if (data[0] == BeneathSyncID_BoughtGuidingLight)
		{
			HasPurchasedGuidingLight = true;
		}
		else if (data[0] == BeneathSyncID_BoughtPursuerSummon)
		{
			// Jumps pursuer progress to the arrival threshold, then plays the summon station's
			// trigger if one is in the scene.
			PursuerProgress = Beneath.GetPursuerArriveTime();
			BeneathPursuerSummonStation station = GameObject.FindObjectOfType<BeneathPursuerSummonStation>();
			if (station)
			{
				station.TriggerPursuerSummonStation();
			}
		}
		else if (data[0] == BeneathSyncID_BoughtWeapon)
		{
			// Only plays the purchase sound at the sender's model; gold is not synced by this
			// message.
			if (NetworkManager.Instance.CurrentPacketSender != null && NetworkManager.Instance.CurrentPacketSender.netPlayerModel)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuySound), NetworkManager.Instance.CurrentPacketSender.netPlayerModel.GetTargetPosition(), NetworkManager.Instance.CurrentPacketSender.netPlayerModel.transform);
			}
		}
		else if (data[0] == BeneathSyncID_SpendEnergy && dataLength > 1)
		{
			// data[1] is the ProgressionUpgrades value as a byte. An unknown upgrade stops
			// handling here.
			PersistantProgression.UpgradeItem item = GetUpgrade((ProgressionUpgrades)data[1]);
			if (item == null)
			{
				return;
			}
			// On the host, the normal spend path runs: it checks energy, broadcasts to the others
			// and pushes the new energy total. On a client, the host's spend is mirrored by taking
			// one energy and raising the upgrade's progress by one, without checking the balance
			// again.
			if (NetworkManager.IsHost)
			{
				SpendEnergyOnUpgrade(item, 1);
				ResetAllVisibleUpgradeButtons();
			}
			else
			{
				Energy--;
				EnergySpent++;
				BeneathScoreHUD.UpdateText();
				int val = item.progress.GetValue();
				progression.SetUpgradeProgress(item, val + 1);
				if (item.IsUnlocked() && CharacterManager.player != null)
				{
					CharacterManager.player.GetUpgradeStatus();
				}
				ResetAllVisibleUpgradeButtons();
			}
		}
		else if (data[0] == BeneathSyncID_SpendShard && dataLength > 1)
		{
			// Same host and client split as SpendEnergy. A client only mirrors the upgrade
			// progress here; its shard total arrives separately through SyncShards.
			PersistantProgression.UpgradeItem item = GetUpgrade((ProgressionUpgrades)data[1]);
			if (item == null)
			{
				return;
			}
			if (NetworkManager.IsHost)
			{
				SpendShardOnUpgrade(item, 1);
				ResetAllVisibleUpgradeButtons();
			}
			else
			{
				int val = item.progress.GetValue();
				progression.SetUpgradeProgress(item, val + 1);
				if (item.IsUnlocked() && CharacterManager.player != null)
				{
					CharacterManager.player.GetUpgradeStatus();
				}
				ResetAllVisibleUpgradeButtons();
			}
		}
		else if (data[0] == BeneathSyncID_BeginChallenge && dataLength > 1)
		{
			// data[1] identifies the challenge. The success and failure messages share
			// EndChallenge and differ only in the flag passed.
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.BeginChallenge(data[1]);
			}
		}
		else if (data[0] == BeneathSyncID_EndChallengeSuccess && dataLength > 1)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndChallenge(data[1], true);
			}
		}
		else if (data[0] == BeneathSyncID_EndChallengeFail && dataLength > 1)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndChallenge(data[1], false);
			}
		}
		else if (data[0] == BeneathSyncID_EndChallengeOpenChest && dataLength > 1)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.OpenChallengeChest(data[1]);
			}
		}
		else if (data[0] == BeneathSyncID_BeginCaptive)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.BeginCaptive();
			}
		}
		else if (data[0] == BeneathSyncID_EndCaptive)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndCaptive();
			}
		}
		else if (data[0] == BeneathSyncID_BeginBossFight1)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.BeginBoss1();
			}
		}
		else if (data[0] == BeneathSyncID_BeginBossFight2)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.BeginBoss2();
			}
		}
		else if (data[0] == BeneathSyncID_BeginBossFight4)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.BeginBoss4();
			}
		}
		else if (data[0] == BeneathSyncID_CloseBossFight1Gate)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.CloseBossFight1();
			}
		}
		else if (data[0] == BeneathSyncID_CloseBossFight2Gate)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.CloseBossFight2();
			}
		}
		else if (data[0] == BeneathSyncID_EndBossFight2)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndBossFight2();
			}
		}
		else if (data[0] == BeneathSyncID_EndBossFight4)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndBossFight4();
			}
		}
		else if (data[0] == BeneathSyncID_FirAreaDoorTrigger)
		{
			BossDoorTrigger st = GameObject.FindObjectOfType<BossDoorTrigger>();
			if (st)
			{
				st.OtherPlayerStarted();
			}
		}
		else if (data[0] == BeneathSyncID_EndBossFight3)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndBossFight3();
			}
		}
		else if (data[0] == BeneathSyncID_EndBossFight3Routine)
		{
			if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.EndBossFight3Routine();
			}
		}
		else if (data[0] == BeneathSyncID_IslandPortalEnemies)
		{
			if (ModuleLevelGenerator.Instance)
			{
				// The whole payload, ID byte included, is passed to the generator to decode.
				ModuleLevelGenerator.Instance.SetEnemiesForIslandPortal(data);
			}
		}
		else if (data[0] == BeneathSyncID_FirRoomEntered && dataLength > 1)
		{
			// On the host, this records that another player entered the room. On a client, it runs
			// the room trigger with the full payload.
			if (NetworkManager.IsHost)
			{
				if (ModuleLevelGenerator.Instance)
				{
					ModuleLevelGenerator.Instance.AnotherPlayerEnteredFIRRoom(data[1]);
				}
			}
			else if (ModuleLevelGenerator.Instance)
			{
				ModuleLevelGenerator.Instance.FirRoomTriggered(data[1], data);
			}
		}
		else if (data[0] == BeneathSyncID_SyncEnergy && dataLength > 2)
		{
			// SyncEnergy reads the two bytes after the ID, hence the dataLength > 2 check. Energy
			// is applied only while a level generator exists, whereas SyncShards below is applied
			// anywhere, including the hub.
			if (ModuleLevelGenerator.Instance)
			{
				SyncEnergy(data);
			}
		}
		else if (data[0] == BeneathSyncID_SyncShards && dataLength > 2)
		{
			SyncShards(data);
		}
		else if (data[0] == BeneathSyncID_SyncTrappedMageDeath)
		{
			TrappedGiantMage mage = GameObject.FindObjectOfType<TrappedGiantMage>();
			if (mage)
			{
				mage.Kill();
			}
		}
		else if (data[0] == BeneathSyncID_SyncBloodPortal)
		{
			PursuerPortal.Instance.DoBloodPortal();
		}
		else if (data[0] == BeneathSyncID_IronMaidenEnter)
		{
			// Hides the sending player's model, plays its death sound and then sets
			// dontPlayDeathSound. It then spawns the death effect and an explosion sound at the
			// model's position.
			NetPlayerModel model = NetworkManager.Instance.CurrentPacketSender.netPlayerModel;
			if (model)
			{
				model.Hide();
				model.PlayDeathSound();
				model.dontPlayDeathSound = true;
				EntityManager.CreateIronMaidenDeathEffect(model.GetTargetPosition(), Quaternion.identity);
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("JerkExplode"), model.GetTargetPosition(), null, false);
			}
		}
	}

	/// <summary>
	/// Calls Reset on every PersistentUpgradeButton that is active in the hierarchy, so the
	/// displayed upgrade states follow a spend made here or by another player. Inactive buttons are
	/// skipped.
	/// </summary>
	private static void ResetAllVisibleUpgradeButtons()
	{
		PersistentUpgradeButton[] bs = GameObject.FindObjectsOfType<PersistentUpgradeButton>();
		for (int c = 0; c < bs.Length; c++)
		{
			if (bs[c].gameObject.activeInHierarchy)
			{
				bs[c].Reset();
			}
		}
	}

	/// <summary>
	/// Drops the cached weapon bytes so the next InProgressSaveData call serialises the current
	/// carried weapons again.
	/// </summary>
	public static void ClearInProgressSaveData()
	{
		HasDataInProgressData = false;
		mainCarriedWeaponBytes = null;
		storedCarriedWeaponBytes = null;
		carriedShieldBytes = null;
	}

	private static byte[] mainCarriedWeaponBytes;
	private static byte[] storedCarriedWeaponBytes;
	private static byte[] carriedShieldBytes;

	/// <summary>
	/// Builds the in-progress run block that SaveToBytes appends and LoadInProgressData reads.
	/// Layout: three Int32 lengths for the main weapon, stored weapon and shield (0 when absent),
	/// the non-null weapon blobs in that order, then the health, stamina and speed boosts (Int32),
	/// the assimilation boost, health and power (float), the 8-byte item mask and a transition
	/// byte. With no weapons the block is 12 + 24 + 8 + 1 = 45 bytes.
	/// </summary>
	public static byte[] InProgressSaveData()
	{
		// Weapon blobs are captured on the first call after a clear and reused after that, so a
		// later save in the same run keeps the weapons as they were at that first call.
		if (!HasDataInProgressData)
		{
			mainCarriedWeaponBytes = (MainCarriedWeapon != null) ? MainCarriedWeapon.Serialize() : null;
			storedCarriedWeaponBytes = (StoredCarriedWeapon != null) ? StoredCarriedWeapon.Serialize() : null;
			carriedShieldBytes = (CarriedShield != null) ? CarriedShield.Serialize() : null;
		}
		HasDataInProgressData = true;

		// A new array is zero-filled, so an absent weapon's length slot reads as 0, which
		// LoadInProgressData takes as "no weapon".
		byte[] bytes = new byte[
			12 +
			((mainCarriedWeaponBytes != null) ? mainCarriedWeaponBytes.Length : 0) +
            ((storedCarriedWeaponBytes != null) ? storedCarriedWeaponBytes.Length : 0) +
            ((carriedShieldBytes != null) ? carriedShieldBytes.Length : 0) +
            4 + 4 + 4 + 4 + 4 + 4 + 8 + 1];

		if (mainCarriedWeaponBytes != null)
		{
			Array.Copy(BitConverter.GetBytes(mainCarriedWeaponBytes.Length), 0, bytes, 0, 4);
		}
		if (storedCarriedWeaponBytes != null)
		{
			Array.Copy(BitConverter.GetBytes(storedCarriedWeaponBytes.Length), 0, bytes, 4, 4);
		}
		if (carriedShieldBytes != null)
		{
			Array.Copy(BitConverter.GetBytes(carriedShieldBytes.Length), 0, bytes, 8, 4);
		}

		int offset = 12;
		if (mainCarriedWeaponBytes != null)
		{
			Array.Copy(mainCarriedWeaponBytes, 0, bytes, offset, mainCarriedWeaponBytes.Length);
			offset += mainCarriedWeaponBytes.Length;
		}
        if (storedCarriedWeaponBytes != null)
        {
            Array.Copy(storedCarriedWeaponBytes, 0, bytes, offset, storedCarriedWeaponBytes.Length);
            offset += storedCarriedWeaponBytes.Length;
        }
        if (carriedShieldBytes != null)
		{
			Array.Copy(carriedShieldBytes, 0, bytes, offset, carriedShieldBytes.Length);
			offset += carriedShieldBytes.Length;
		}
		Array.Copy(BitConverter.GetBytes(SavedHealthBoost), 0, bytes, offset, 4);
		offset += 4;
		Array.Copy(BitConverter.GetBytes(SavedStaminaBoost), 0, bytes, offset, 4);
		offset += 4;
		Array.Copy(BitConverter.GetBytes(SavedSpeedBoost), 0, bytes, offset, 4);
		offset += 4;
		Array.Copy(BitConverter.GetBytes(SavedAssimilationHealthBoost), 0, bytes, offset, 4);
		offset += 4;
		Array.Copy(BitConverter.GetBytes(SavedHealth), 0, bytes, offset, 4);
		offset += 4;
		Array.Copy(BitConverter.GetBytes(SavedPower), 0, bytes, offset, 4);
		offset += 4;
		Array.Copy(BitConverter.GetBytes(SavedItems), 0, bytes, offset, 8);
		offset += 8;

		// 255 means not in transition; any other value is the area being left, which must fit in
		// 0..254.
		bytes[offset] = InTransition ? (byte)TransitionFrom : (byte)255;
		offset++;

		return bytes;
	}

	/// <summary>
	/// Reverses InProgressSaveData, starting at offset. A length above zero means a weapon blob is
	/// present; the blob is parsed as version 3, and the offset advances by what Deserialize
	/// consumed rather than by the stored length. The boosts, health, power and item mask follow.
	/// The final transition byte either sets InTransition and TransitionFrom or, when it is 255,
	/// clears InTransition.
	/// </summary>
	public static void LoadInProgressData(byte[] bytes, int offset)
	{
		int mainBytesLength = BitConverter.ToInt32(bytes, offset);
		offset += 4;
		int storedBytesLength = BitConverter.ToInt32(bytes, offset);
		offset += 4;
		int shieldBytesLength = BitConverter.ToInt32(bytes, offset);
		offset += 4;

		if (mainBytesLength > 0)
		{
			MainCarriedWeapon = new CarriedWeapon();
			offset += MainCarriedWeapon.Deserialize(3, bytes, offset);
		}
		else
		{
			MainCarriedWeapon = null;
		}
		if (storedBytesLength > 0)
		{
			StoredCarriedWeapon = new CarriedWeapon();
			offset += StoredCarriedWeapon.Deserialize(3, bytes, offset);
		}
		else
		{
			StoredCarriedWeapon = null;
		}
		if (shieldBytesLength > 0)
		{
			CarriedShield = new CarriedWeapon();
			offset += CarriedShield.Deserialize(3, bytes, offset);
		}
		else
		{
			CarriedShield = null;
		}

		SavedHealthBoost = BitConverter.ToInt32(bytes, offset);
		offset += 4;
		SavedStaminaBoost = BitConverter.ToInt32(bytes, offset);
		offset += 4;
		SavedSpeedBoost = BitConverter.ToInt32(bytes, offset);
		offset += 4;
		SavedAssimilationHealthBoost = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		SavedHealth = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		SavedPower = BitConverter.ToSingle(bytes, offset);
		offset += 4;
		SavedItems = BitConverter.ToUInt64(bytes, offset);
		offset += 8;

		byte transitionFrom = bytes[offset];
		if (transitionFrom != 255)
		{
			InTransition = true;
			TransitionFrom = transitionFrom;
		}
		else
		{
			InTransition = false;
		}
		offset++;
	}

	/// <summary>
	/// When the living main player's health or power has dropped below its level-start value,
	/// SavedHealth or SavedPower is lowered to match. A save made mid-level therefore keeps damage
	/// taken but never banks healing above where the level began. With a level-start health of 0.8
	/// and current health of 0.5, SavedHealth becomes 0.5; at 0.9 it is left alone.
	/// </summary>
	public static void UpdateSavedHealthAndPowerIfLower()
	{
		if (EntityManager.MainPlayer && !EntityManager.MainPlayer.IsDead())
		{
			if (EntityManager.MainPlayer.health < SavedHealthAtLevelStart)
			{
				float f = Mathf.Min(EntityManager.MainPlayer.health, SavedHealthAtLevelStart);
				if (f != SavedHealth)
				{
					SavedHealth = f;
				}
			}
			if (EntityManager.MainPlayer.power < SavedPowerAtLevelStart)
			{
				float f = Mathf.Min(EntityManager.MainPlayer.power, SavedPowerAtLevelStart);
				if (f != SavedPower)
				{
					SavedPower = f;
				}
			}
		}
	}

	/// <summary>
	/// True only in TRI with CurrentTricksterRoom set to one of the four room indices 0..3.
	/// </summary>
	public static bool InScenarioTricksterRoom()
	{
		return (CurrentArea == 4 && (CurrentTricksterRoom == 0 || CurrentTricksterRoom == 1 || CurrentTricksterRoom == 2 || CurrentTricksterRoom == 3));
	}

	/// <summary>
	/// Area numbering shared by CurrentArea, the seed table, AreaNames, AreaTags, AreaHeights and
	/// ExitOpenCosts; the order must match across all of them.
	/// </summary>
	public const int AreaIndex_CAV = 0;
	public const int AreaIndex_CRY = 1;
	public const int AreaIndex_RUI = 2;
	public const int AreaIndex_ISL = 3;
	public const int AreaIndex_TRI = 4;
	public const int AreaIndex_FIR = 5;

	public const int TricksterRoom_BikerBar = 0;
	public const int TricksterRoom_Disco = 1;
	public const int TricksterRoom_Prison = 2;
	public const int TricksterRoom_PirateCove = 3;

	/// <summary>
	/// Base shop prices before the CheaperShop discount; GetItemCost and the two methods after it
	/// apply that discount.
	/// </summary>
	public const int ItemCostGold = 500;
	public const int EnhcantWeaponGold = 500;
	public const int GuidingLightGold = 750;

	public static int GetItemCost()
	{
		ushort cost = ItemCostGold;
		if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop3))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.8f);
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop2))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.9f);
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop1))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.95f);
		}

		// Requires CharacterManager.player to be set, since it is used without a check.
		if (CharacterManager.player.HasItem(Item.Coupon))
		{
			cost = 0;
		}
		return cost;
	}

	/// <summary>
	/// Same discount and coupon rules as GetItemCost, applied to the 500-gold enchant price.
	/// </summary>
	public static int GetEnchantWeaponCost()
	{
		ushort cost = EnhcantWeaponGold;
		if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop3))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.8f);
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop2))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.9f);
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop1))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.95f);
		}

		if (CharacterManager.player.HasItem(Item.Coupon))
		{
			cost = 0;
		}
		return cost;
	}

	/// <summary>
	/// Same rules for the 750-gold Guiding Light; tier III gives 600.
	/// </summary>
	public static int GetGuidingLightCost()
	{
		ushort cost = GuidingLightGold;
		if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop3))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.8f);
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop2))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.9f);
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.CheaperShop1))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.95f);
		}

		if (CharacterManager.player.HasItem(Item.Coupon))
		{
			cost = 0;
		}
		return cost;
	}

	/// <summary>
	/// Returns null when no EntityManager exists. Otherwise it looks the item up in the dictionary,
	/// which throws KeyNotFoundException for an item missing from itemInfoMap.
	/// </summary>
	public static BeneathItemInfo GetItemInfo(Item item)
	{
		if (EntityManager.Instance)
		{
			return EntityManager.Instance.itemInfoMap[item];
		}
		return null;
	}

	/// <summary>
	/// Returns the translated name, or an empty string when no EntityManager exists.
	/// </summary>
	public static string GetItemName(Item item)
	{
		if (EntityManager.Instance)
		{
			return LocalisationManager.Translate(EntityManager.Instance.itemInfoMap[item].name);
		}
		return string.Empty;
	}

	/// <summary>
	/// Draws uniformly from 0..NUMITEMS−1, using the level's RNG when one is given and Unity's
	/// otherwise, and draws again until CanSpawnItem accepts. CanSpawnItem may substitute a
	/// different item, and that substitute is what this returns. After 30 attempts, only the
	/// excluded list is still checked.
	/// </summary>
	public static Item GetRandomItem(LevelRNG levelRNG = null)
	{
		int numItems = (int)Item.NUMITEMS;
		int attempts = 0;
		Item item;
		do
		{
			item = (Item)((levelRNG != null) ? levelRNG.Range(0, numItems) : UnityEngine.Random.Range(0, numItems));
			attempts++;
		}
		while (!CanSpawnItem(item, attempts, out item));
		return item;
	}

	/// <summary>
	/// Stores the pickup in the next free slot. The array has 32 slots, and the counter resets with
	/// each level change.
	/// </summary>
	public static void ItemAdded(BeneathItemPickup itemPickup)
	{
		ItemPickupsInLevel[NumItemsAddedThisLevel] = itemPickup;
		NumItemsAddedThisLevel++;
	}

	/// <summary>
	/// Once more than this many attempts have been made, CanSpawnItem accepts any item that is not
	/// on the excluded list.
	/// </summary>
	private const int MaxAttempts = 30;
	public const int NumUnlockableWeapons = 20;
	public const float MaxUnlockableWeaponChance = 0.75f;
	public const float UnlockableWeaponChance = 0.05f;
	public const float UnlockableWeaponChanceOverall = 0.0375f;

	/// <summary>
	/// Decides whether a drawn item may spawn and reports the item to offer through newItem. Items
	/// on ItemNotUsing are always refused. If the player already owns the item, it is replaced by
	/// its upgrade, or refused when it has none or the upgrade is owned too. A base item whose
	/// upgrade is already owned is refused. An item flagged as an upgrade type is swapped for its
	/// upgradeType when the player lacks that. An item already spawned this level is refused, and
	/// accepted ones are recorded.
	/// </summary>
	public static bool CanSpawnItem(Item item, int attempts, out Item newItem)
	{
		newItem = item;
		for (int i = 0; i < NumItemNotUsing; i++)
		{
			if (ItemNotUsing[i] == item)
			{
				return false;
			}
		}
		// Stops filtering so GetRandomItem can finish. An item accepted here is not recorded in
		// ItemTypesSpawnedInLevel.
		if (attempts > MaxAttempts)
		{
			return true;
		}

		PTTRPlayer player = CharacterManager.player;
		if (player)
		{
			BeneathItemInfo itemInfo = GetItemInfo(item);
			if (player.HasItem(item))
			{
				if (!itemInfo.hasUpgradeType || player.HasItem(itemInfo.upgradeType))
				{
					return false;
				}
				newItem = itemInfo.upgradeType;
			}
			else if (itemInfo.hasUpgradeType && !itemInfo.isUpgradeType)
			{
				if (player.HasItem(itemInfo.upgradeType))
				{
					return false;
				}
			}
			// newItem == item means the ownership checks above did not already swap the item.
			if (newItem == item && itemInfo.isUpgradeType)
			{
				if (!player.HasItem(itemInfo.upgradeType))
				{
					newItem = itemInfo.upgradeType;
				}
			}
			// The duplicate check uses newItem, so two draws that resolve to the same upgrade are
			// caught.
			for (int i = 0; i < NumItemsSpawnedThisLevel; i++)
			{
				if (ItemTypesSpawnedInLevel[i] == (int)newItem)
				{
					return false;
				}
			}
			ItemTypesSpawnedInLevel[NumItemsSpawnedThisLevel] = (int)newItem;
			NumItemsSpawnedThisLevel++;
			return true;
		}
		Debug.Log("**********//////////::::::::::::::::: NO PLAYER ");
		return true;
	}

	public static void SpawnedItemPickup()
	{
	}

	/// <summary>
	/// Indices 0..3 match the rank SetRank computes.
	/// </summary>
	public static string[] Ranks = { "ENSIGN", "CAPTAIN", "MAJOR", "COLONEL" };

	/// <summary>
	/// Ranks 0, 1 and 2 map to their own entries. Any other value, including a negative one,
	/// returns the last rank name.
	/// </summary>
	public static string GetRankName(int rank)
	{
		if (rank == 0)
		{
			return Ranks[0];
		}
		else if (rank == 1)
		{
			return Ranks[1];
		}
		else if (rank == 2)
		{
			return Ranks[2];
		}
		return Ranks[3];
	}

	/// <summary>
	/// Indexed by area (see the AreaIndex_ constants), so all three arrays need six entries.
	/// AreaNames entries are translation keys passed to LocalisationManager.
	/// </summary>
	public static string[] AreaNames = { "CAVES", "CRYSTAL CAVERNS", "RUINS", "ISLANDS", "THE CONSTRUCT", "FIRE AND BLOOD" };
	public static string[] AreaTags = { "CAV", "CRY", "RUI", "ISL", "TRI", "FIR" };
	public static float[] AreaHeights = { 15.0f, 20.0f, 15.0f, 20.0f, 20.0f, 20.0f };

	/// <summary>
	/// Appends a Roman numeral for the level: 0 gives " - I", 1 gives " - II" and any other value "
	/// - III".
	/// </summary>
	public static string LevelName(int area, int level)
	{
		string levelString = (level == 1) ? " - II" : ((level == 0) ? " - I" : " - III");
		return LocalisationManager.Translate(AreaNames[area]) + levelString;
	}

	public static string LevelName(int area)
	{
		return LocalisationManager.Translate(AreaNames[area]);
	}

	/// <summary>
	/// Gold needed to open the exit, indexed [area][level] before GetExitOpenCost scales it; for
	/// example, RUI level 2 costs 3200. The TRI row is all zeros.
	/// </summary>
	public static int[][] ExitOpenCosts = new int[][] {
		new int[] { 800, 1200, 1600 },
		new int[] { 1600, 2000, 2400 },
		new int[] { 2400, 2800, 3200 },
		new int[] { 3200, 3600, 4000 },
		new int[] { 0, 0, 0 },
		new int[] { 4000, 4400, 5000 },
	};

	/// <summary>
	/// Names written to, and matched against, save data. Each position must name the
	/// ProgressionUpgrades member with the same value. Because ReadSavedData matches by string,
	/// renaming an entry orphans any progress saved under the old name.
	/// </summary>
	private readonly static string[] ProgressionUpgradesNames = new string[] {
		"StaminaUpgrade1",
		"StaminaUpgrade2",
		"StaminaUpgrade3",
		"HealthUpgrade1",
		"HealthUpgrade2",
		"HealthUpgrade3",
		"AmmoUpgrade1",
		"AmmoUpgrade2",
		"AmmoUpgrade3",
		"DurabilityUpgrade1",
		"DurabilityUpgrade2",
		"DurabilityUpgrade3",
		"WeaponFistSpikes",
		"WeaponBattleAxe",
		"WeaponGladius",
		"WeaponFlamingGladius",
		"WeaponSpikedClub",
		"WeaponFlamingSpear",
		"WeaponBaseballBatNails",
		"WeaponMachete",
		"WeaponKatana",
		"WeaponBlackKatana",
		"WeaponCutlass",
		"WeaponDagger",
		"WeaponCombatKnife",
		"WeaponShovelAxe",
		"WeaponShotgun",
		"WeaponDoubleBarrelShotgun",
		"WeaponElectricBaton",
		"WeaponRangedTaser",
		"WeaponCrossbow",
		"WeaponTripleCrossbow",
		"WeaponHarpoonGun",
		"GoldenGloves",
		"StartingWeapon1",
		"StartingWeapon2",
		"StartingWeapon3",
		"StartingShield1",
		"StartingShield2",
		"SpeedUpgrade1",
		"SpeedUpgrade2",
		"SpeedUpgrade3",
		"Inheritance1",
		"Inheritance2",
		"Inheritance3",
		"Unused1",
		"Unused2",
		"Unused3",
		"Unused4",
		"SteelShields",
		"Compass1",
		"Unused5",
		"Unused6",
		"IncreasedDamage1",
		"IncreasedDamage2",
		"IncreasedDamage3",
		"CheaperShop1",
		"CheaperShop2",
		"CheaperShop3",
		"MoreItemStalls",
		"ExtraEnergy1",
		"ExtraEnergy2",
		"ExtraEnergy3",
		"ClassMauler",
		"ClassSorceror",
		"ClassWraith",
		"ClassGuardian",
		"ClassPaladin",
		"ClassNecromancer",
		"ExtraGold1",
		"ExtraGold2",
		"ExtraGold3",
		"FreeItem1",
		"FreeItem2"
	};

	/// <summary>
	/// Persistent upgrade IDs. Values are cast to a byte in sync messages and used as indices (type
	/// × 2) into savedItemsBytes, so existing members must keep their positions. NUMUPGRADES (74)
	/// sizes those arrays.
	/// </summary>
	[Beebyte.Obfuscator.SkipAttribute]
	public enum ProgressionUpgrades
	{
		StaminaUpgrade1 = 0,
		StaminaUpgrade2,
		StaminaUpgrade3,
		HealthUpgrade1,
		HealthUpgrade2,
		HealthUpgrade3,
		AmmoUpgrade1,
		AmmoUpgrade2,
		AmmoUpgrade3,
		DurabilityUpgrade1,
		DurabilityUpgrade2,
		DurabilityUpgrade3,
		WeaponFistSpikes,
		WeaponBattleAxe,
		WeaponGladius,
		WeaponFlamingGladius,
		WeaponSpikedClub,
		WeaponFlamingSpear,
		WeaponBaseballBatNails,
		WeaponMachete,
		WeaponKatana,
		WeaponBlackKatana,
		WeaponCutlass,
		WeaponDagger,
		WeaponCombatKnife,
		WeaponShovelAxe,
		WeaponShotgun,
		WeaponDoubleBarrelShotgun,
		WeaponElectricBaton,
		WeaponRangedTaser,
		WeaponCrossbow,
		WeaponTripleCrossbow,
		WeaponHarpoonGun,
		GoldenGloves,
		StartingWeapon1,
		StartingWeapon2,
		StartingWeapon3,
		StartingShield1,
		StartingShield2,
		SpeedUpgrade1,
		SpeedUpgrade2,
		SpeedUpgrade3,
		Inheritance1,
		Inheritance2,
		Inheritance3,
		Unused1,
		Unused2,
		Unused3,
		Unused4,
		SteelShields,
		Compass1,
		Unused5,
		Unused6,
		IncreasedDamage1,
		IncreasedDamage2,
		IncreasedDamage3,
		CheaperShop1,
		CheaperShop2,
		CheaperShop3,
		MoreItemStalls,
		ExtraEnergy1,
		ExtraEnergy2,
		ExtraEnergy3,
		ClassMauler,
		ClassSorceror,
		ClassWraith,
		ClassGuardian,
		ClassPaladin,
		ClassNecromancer,
		ExtraGold1,
		ExtraGold2,
		ExtraGold3,
		FreeItem1,
		FreeItem2,

		NUMUPGRADES
	}

	/// <summary>
	/// Names written to, and matched against, save data for SavedValues. The order must match the
	/// enum, and a renamed entry no longer matches values saved under the old name.
	/// </summary>
	public readonly static string[] SavedValuesNames = new string[] {
		"LastSeed",
		"CurrentSeed",
		"CurrentLevel",
		"CurrentArea",
		"CurrentClass",
		"CurrentGold",
		"CurrentEnergy",
		"CurrentShards",
		"AreaCAVCompletion",
		"AreaCRYCompletion",
		"AreaRUICompletion",
		"AreaISLCompletion",
		"AreaTRICompletion",
		"AreaFIRCompletion",
		"TimesBeatenBoss1",
		"TimesBeatenBoss2",
		"TimesBeatenBoss3",
		"TimesBeatenBoss4",
		"Rank",
		"DeathCaptured",
		"DeathGrowth",
		"AssholeKilled",
		"AssholeMassProgress",
		"TricksterAvailable",
		"CRYArtifact",
		"CaptiveSaved",
		"NumRuns",
		"CRYArtifactHasBeenSeen",
		"ChosenWatchIntro",
		"StoredShards",
        "TimesReachedCRY",
        "TimesReachedRUI",
        "TimesReachedISL",
        "TimesReachedTRI",
        "TimesReachedFIR",
        "RunBeatBossRUI",
        "RunBeatBossISL",
        "RunBeatBossTRI",
        "RunBeatBossFIR",
        "TimesFoughtBoss1",
        "TimesFoughtBoss2",
        "TimesFoughtBoss3",
        "TimesFoughtBoss4"
    };

	/// <summary>
	/// Named persistent values. Each value × 4 is its offset into savedValuesBytes, and
	/// NUMSAVEDVALUES (43) sizes the arrays.
	/// </summary>
	[Beebyte.Obfuscator.SkipAttribute]
    public enum SavedValues
	{
		LastSeed,
		CurrentSeed,
		CurrentLevel,
		CurrentArea,
		CurrentClass,
		CurrentGold,
		CurrentEnergy,
		CurrentShards,
		AreaCAVCompletion,
		AreaCRYCompletion,
		AreaRUICompletion,
		AreaISLCompletion,
		AreaTRICompletion,
		AreaFIRCompletion,
		TimesBeatenBoss1,
		TimesBeatenBoss2,
		TimesBeatenBoss3,
        TimesBeatenBoss4,
        Rank,
        DeathCaptured,
        DeathGrowth,
        AssholeKilled,
        AssholeMassProgress,
        TricksterAvailable,
        CRYArtifact,
        CaptiveSaved,
        NumRuns,
        CRYArtifactHasBeenSeen,
        ChosenWatchIntro,
        StoredShards,
        TimesReachedCRY,
        TimesReachedRUI,
        TimesReachedISL,
        TimesReachedTRI,
        TimesReachedFIR,
        RunBeatBossRUI,
        RunBeatBossISL,
        RunBeatBossTRI,
        RunBeatBossFIR,
        TimesFoughtBoss1,
        TimesFoughtBoss2,
        TimesFoughtBoss3,
        TimesFoughtBoss4,

        NUMSAVEDVALUES
    }

	/// <summary>
	/// ReadSavedData drops these values when reading a save of version 1, so they restart from
	/// their defaults.
	/// </summary>
	public static SavedValues[] SavedValuesToIgnoreFromVersion1 = new SavedValues[]
    {
        SavedValues.TimesBeatenBoss1,
        SavedValues.TimesBeatenBoss2,
        SavedValues.TimesBeatenBoss3,
        SavedValues.TimesBeatenBoss4,
        SavedValues.TimesReachedCRY,
        SavedValues.TimesReachedRUI,
        SavedValues.TimesReachedISL,
        SavedValues.TimesReachedTRI,
        SavedValues.TimesReachedFIR,
        SavedValues.TimesFoughtBoss1,
        SavedValues.TimesFoughtBoss2,
        SavedValues.TimesFoughtBoss3,
        SavedValues.TimesFoughtBoss4,
        SavedValues.NumRuns,
        SavedValues.Rank
    };

	/// <summary>
	/// The active slot's progression. Most static helpers here dereference it without a null check,
	/// so it must be loaded before they run.
	/// </summary>
	public static PersistantProgression progression = null;

	/// <summary>
	/// One save slot's permanent data: upgrade items with their progress toward a cost, and typed
	/// saved values. Load builds both tables from raw byte arrays indexed by enum value.
	/// SaveToBytes and ReadSavedData convert between those arrays and the name-tagged file format.
	/// </summary>
	public class PersistantProgression
	{
		/// <summary>
		/// An upgrade counts as unlocked once progress reaches cost. Both are SecureInt values read
		/// with GetValue.
		/// </summary>
		public class UpgradeItem
		{
			public string name;
			public string nameKey;
			public string description;
			public string descriptionForName;
			public ProgressionUpgrades type;
			public SecureInt cost = new SecureInt(0);
			public PersistantProgression.UpgradeItem dependency;
			public SecureInt progress = new SecureInt(0);
			/// <summary>
			/// Chooses which unlock counter AddItem and SetUpgradeProgress raise: true counts
			/// toward numShardUpgrades, false toward numEnergyUpgrades.
			/// </summary>
			public bool facilityShop;

			const string UpgradeNamePrefix = "UPGRADE_NAME ";
			const string UpgradeDescriptionPrefix = "UPGRADE_DESCRIPTION ";

			/// <summary>
			/// nameKey and descriptionForName are lookup keys. nameKey is the name with a prefix.
			/// descriptionForName is the first line of the description, prefixed, with every '%'
			/// removed, so "5% discount at the Shop" becomes "UPGRADE_DESCRIPTION 5 discount at the
			/// Shop". description must not be null.
			/// </summary>
			public UpgradeItem(string name, ProgressionUpgrades type, int cost, PersistantProgression.UpgradeItem dependency, string description, int progress, bool facilityShop)
			{
				this.name = name;
				this.nameKey = UpgradeNamePrefix + name;
				this.type = type;
				this.cost.SetValue(cost);
				this.dependency = dependency;
				this.description = description;
				int firstEnter = description.IndexOf('\n');
				if (firstEnter >= 0)
				{
					this.descriptionForName = UpgradeDescriptionPrefix + description.Substring(0, firstEnter).Replace("%", "");
				}
				else
				{
					this.descriptionForName = UpgradeDescriptionPrefix + description.Replace("%", "");
				}
				this.facilityShop = facilityShop;
				this.progress.SetValue(progress);
			}

			/// <summary>
			/// Progress at or above cost; a cost of 0 would count as unlocked immediately.
			/// </summary>
			public bool IsUnlocked()
			{
				return progress.GetValue() >= cost.GetValue();
			}

			/// <summary>
			/// Returns the prefixed key, not the plain name.
			/// </summary>
			public string Name
			{
				get
				{
					return nameKey;
				}
			}

			public string Description
			{
				get
				{
					return descriptionForName;
				}
			}
		}
 
		/// <summary>
		/// Load sets this when either byte array was supplied. Without it, AddItem and AddValue
		/// skip reading bytes and use defaults.
		/// </summary>
		public bool hasSavedData = false;

		/// <summary>
		/// numEnergyUpgrades and numShardUpgrades count unlocked items, split by facilityShop. They
		/// are recounted by Load and only rise on the step from locked to unlocked.
		/// </summary>
		public Dictionary<ProgressionUpgrades, UpgradeItem> items = new Dictionary<ProgressionUpgrades, UpgradeItem>();
		public int numEnergyUpgrades;
		public int numShardUpgrades;

		/// <summary>
		/// These are shared by all instances and reassigned on every Load, so they point at the
		/// items of whichever slot was loaded last.
		/// </summary>
		public static UpgradeItem staminaUpgrade1;
		public static UpgradeItem staminaUpgrade2;
		public static UpgradeItem staminaUpgrade3;
		public static UpgradeItem healthUpgrade1;
		public static UpgradeItem healthUpgrade2;
		public static UpgradeItem healthUpgrade3;
		public static UpgradeItem durabilityUpgrade1;
		public static UpgradeItem durabilityUpgrade2;
		public static UpgradeItem durabilityUpgrade3;
		public static UpgradeItem ammoUpgrade1;
		public static UpgradeItem ammoUpgrade2;
		public static UpgradeItem ammoUpgrade3;

		public byte[] savedItemsBytes; // 2 bytes per item in const ProgressionUpgrades enum
		public byte[] savedValuesBytes; // 4 bytes per item in const SavedValues enum
		/// <summary>
		/// Entry i says whether value i was present in the file. Only those entries are read; the
		/// others keep their defaults.
		/// </summary>
		public bool[] savedValuesWasLoaded;
		/// <summary>
		/// A typed saved value. Ints and bools share intValue, with bools stored as 0 or 1, while
		/// floats use floatValue; whichever is not used stays null. isBool is true when neither
		/// isInt nor isFloat is set.
		/// </summary>
		public class PersistantValue
		{
			public string name;
			public bool isInt;
			public bool isFloat;
			public bool isBool;
			public SecureInt intValue = null;
			public SecureFloat floatValue = null;
			public int defaultInt = 0;
			public float defaultFloat = 0;

			public PersistantValue(string name, bool isInt, bool isFloat, int defaultInt, float defaultFloat)
			{
				this.name = name;
				this.isInt = isInt;
				this.isFloat = isFloat;
				this.isBool = !isInt && !isFloat;
				if (isInt || isBool)
				{
					intValue = new SecureInt(0);
					intValue.SetValue(defaultInt);
				}
				if (isFloat)
				{
					floatValue = new SecureFloat(0);
					floatValue.SetValue(defaultFloat);
				}
				this.defaultInt = defaultInt;
				this.defaultFloat = defaultFloat;
			}

			public bool GetBool()
			{
				return intValue.GetValue() != 0;
			}

			public int GetInt()
			{
				return intValue.GetValue();
			}

			public float GetFloat()
			{
				return floatValue.GetValue();
			}

			/// <summary>
			/// SaveToBytes writes only values for which this returns true, so a value equal to its
			/// default is absent from the file and loads back as the default.
			/// </summary>
			public bool IsNotDefault()
			{
				if (isBool && intValue.GetValue() != defaultInt)
				{
					return true;
				}
				if (isInt && intValue.GetValue() != defaultInt)
				{
					return true;
				}
				if (isFloat && floatValue.GetValue() != defaultFloat)
				{
					return true;
				}
				return false;
			}
		}
		public Dictionary<SavedValues, PersistantValue> savedValues = new Dictionary<SavedValues, PersistantValue>();

		public int rank;

		/// <summary>
		/// Reads the slot's three arrays from SaveManager; slot must be a valid index into all of
		/// them.
		/// </summary>
		public void Load(int slot)
		{
			Load(SaveManager.BeneathSavedItemsBytes[slot],
				 SaveManager.BeneathSavedValuesBytes[slot],
				 SaveManager.BeneathSavedValuesWasLoaded[slot]);
		}

		/// <summary>
		/// Rebuilds the upgrade and value tables. Null arrays stand for a new slot: zero-filled
		/// arrays are created, hasSavedData stays false, and everything starts at defaults. Items
		/// are registered before values. The rank is then seeded from the saved value and
		/// recomputed by SetRank from the boss counts.
		/// </summary>
		public void Load(byte[] psavedItems, byte[] psavedValues, bool[] psavedValesWasLoaded)
		{
			// Counters restart at 0 because AddItem counts each unlocked item again.
			hasSavedData = false;
			numEnergyUpgrades = 0;
			numShardUpgrades = 0;

			savedItemsBytes = psavedItems;
			savedValuesBytes = psavedValues;
			savedValuesWasLoaded = psavedValesWasLoaded;

			if (savedItemsBytes == null)
			{
				savedItemsBytes = new byte[(int)ProgressionUpgrades.NUMUPGRADES * 2];
			}
			else
			{
				hasSavedData = true;
			}
			if (savedValuesBytes == null)
			{
				savedValuesBytes = new byte[(int)SavedValues.NUMSAVEDVALUES * 4];
				// When the value array is missing, the loaded-flags array is replaced too, so any
				// flags passed alongside a null value array are discarded.
				savedValuesWasLoaded = new bool[(int)SavedValues.NUMSAVEDVALUES];
			}
			else
			{
				hasSavedData = true;
			}

			// Each AddItem call registers one upgrade, reads its saved progress and links it to
			// the upgrade it depends on. The dependency must already be registered, so tiers are
			// added in order. Entries passed facilityShop true count as shard upgrades and the
			// rest as energy upgrades.
			healthUpgrade1 = AddItem("Health I", ProgressionUpgrades.HealthUpgrade1, 50, null, "Permanently increases Maximum Health for all classes");
			healthUpgrade2 = AddItem("Health II", ProgressionUpgrades.HealthUpgrade2, 100, healthUpgrade1, "Permanently increases Maximum Health for all classes");
			healthUpgrade3 = AddItem("Health III", ProgressionUpgrades.HealthUpgrade3, 150, healthUpgrade2, "Permanently increases Maximum Health for all classes");
			staminaUpgrade1 = AddItem("Stamina I", ProgressionUpgrades.StaminaUpgrade1, 50, null, "Permanently increases Stamina Regeneration for all classes");
			staminaUpgrade2 = AddItem("Stamina II", ProgressionUpgrades.StaminaUpgrade2, 100, staminaUpgrade1, "Permanently increases Stamina Regeneration for all classes");
			staminaUpgrade3 = AddItem("Stamina III", ProgressionUpgrades.StaminaUpgrade3, 150, staminaUpgrade2, "Permanently increases Stamina Regeneration for all classes");
			durabilityUpgrade1 = AddItem("Weapon Durability I", ProgressionUpgrades.DurabilityUpgrade1, 50, null, "Permanently increases Weapon Durability for all classes");
			durabilityUpgrade2 = AddItem("Weapon Durability II", ProgressionUpgrades.DurabilityUpgrade2, 100, durabilityUpgrade1, "Permanently increases Weapon Durability for all classes");
			durabilityUpgrade3 = AddItem("Weapon Durability III", ProgressionUpgrades.DurabilityUpgrade3, 150, durabilityUpgrade2, "Permanently increases Weapon Durability for all classes");
			ammoUpgrade1 = AddItem("Ammo I", ProgressionUpgrades.AmmoUpgrade1, 50, null, "Permanently increases the Ammo amount of all ranged weapons");
			ammoUpgrade2 = AddItem("Ammo II", ProgressionUpgrades.AmmoUpgrade2, 100, ammoUpgrade1, "Permanently increases the Ammo amount of all ranged weapons");
			ammoUpgrade3 = AddItem("Ammo III", ProgressionUpgrades.AmmoUpgrade3, 150, ammoUpgrade2, "Permanently increases the Ammo amount of all ranged weapons");
			var speedUpgrade1 = AddItem("Speed I", ProgressionUpgrades.SpeedUpgrade1, 50, null, "Permanently increases movement Speed for all classes");
			var speedUpgrade2 = AddItem("Speed II", ProgressionUpgrades.SpeedUpgrade2, 100, speedUpgrade1, "Permanently increases movement Speed for all classes");
			AddItem("Speed III", ProgressionUpgrades.SpeedUpgrade3, 150, speedUpgrade2, "Permanently increases movement Speed for all classes");
			AddItem("Fist Spikes", ProgressionUpgrades.WeaponFistSpikes, 50, null, "Unlock to have Fist Spikes be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Battle Axe", ProgressionUpgrades.WeaponBattleAxe, 75, null, "Unlock to have the Battle Axe be available to find\n(Does not change spawn rate of other unlocked weapons)");
			var gladius = AddItem("Gladius", ProgressionUpgrades.WeaponGladius, 100, null, "Unlock to have the Gladius be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Flaming Gladius", ProgressionUpgrades.WeaponFlamingGladius, 100, gladius, "Unlock to have the Flaming Gladius be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Spiked Club", ProgressionUpgrades.WeaponSpikedClub, 50, null, "Unlock to have the Spiked Club be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Flaming Spear", ProgressionUpgrades.WeaponFlamingSpear, 150, null, "Unlock to have the Flaming Spear be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Nailed Bat", ProgressionUpgrades.WeaponBaseballBatNails, 50, null, "Unlock to have the Nailed Bat be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Machete", ProgressionUpgrades.WeaponMachete, 75, null, "Unlock to have the Machete be available to find\n(Does not change spawn rate of other unlocked weapons)");
			var katana = AddItem("Katana", ProgressionUpgrades.WeaponKatana, 125, null, "Unlock to have the Katana be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Black Katana", ProgressionUpgrades.WeaponBlackKatana, 125, katana, "Unlock to have the Black Katana be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Cutlass", ProgressionUpgrades.WeaponCutlass, 75, null, "Unlock to have the Cutlass be available to find\n(Does not change spawn rate of other unlocked weapons)");
			var dagger = AddItem("Dagger", ProgressionUpgrades.WeaponDagger, 75, null, "Unlock to have the Dagger be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Combat Knife", ProgressionUpgrades.WeaponCombatKnife, 75, dagger, "Unlock to have the Combat Knife be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Shovel Axe", ProgressionUpgrades.WeaponShovelAxe, 100, null, "Unlock to have the Shovel Axe be available to find\n(Does not change spawn rate of other unlocked weapons)");
			var shotgun = AddItem("Shotgun", ProgressionUpgrades.WeaponShotgun, 150, null, "Unlock to have the Shotgun be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Double Barrel Shotgun", ProgressionUpgrades.WeaponDoubleBarrelShotgun, 150, shotgun, "Unlock to have the Double Barrel Shotgun be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Electric Baton", ProgressionUpgrades.WeaponElectricBaton, 100, null, "Unlock to have the Electric Baton be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Ranged Taser", ProgressionUpgrades.WeaponRangedTaser, 100, null, "Unlock to have the Ranged Taser be available to find\n(Does not change spawn rate of other unlocked weapons)");
			var crossbows = AddItem("Crossbow", ProgressionUpgrades.WeaponCrossbow, 75, null, "Unlock to have the Crossbow be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Triple Crossbow", ProgressionUpgrades.WeaponTripleCrossbow, 150, crossbows, "Unlock to have the Triple Crossbow Shotgun be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Harpoon Gun", ProgressionUpgrades.WeaponHarpoonGun, 125, null, "Unlock to have the Harpoon Gun be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Steel Shields", ProgressionUpgrades.SteelShields, 150, null, "Unlock to have steel shields be available to find\n(Does not change spawn rate of other unlocked weapons)");
			AddItem("Golden Gloves", ProgressionUpgrades.GoldenGloves, 150, null, "The Trickster will create a strong enemy somewhere Beneath that will drop a large amount of gold on death");
			var startingWeapon1 = AddItem("Starting Weapon I", ProgressionUpgrades.StartingWeapon1, 150, null, "You will be offered a weak weapon when you go Beneath");
			var startingWeapon2 = AddItem("Starting Weapon II", ProgressionUpgrades.StartingWeapon2, 150, startingWeapon1, "You will be offered a stronger weapon when you go Beneath");
			AddItem("Starting Weapon III", ProgressionUpgrades.StartingWeapon3, 150, startingWeapon2, "You will be offered a powerful weapon when you go Beneath");
			var startingShield1 = AddItem("Starting Shield I", ProgressionUpgrades.StartingShield1, 150, null, "You will be offered a weak shield when you go Beneath");
			AddItem("Starting Shield II", ProgressionUpgrades.StartingShield2, 150, startingShield1, "You will be offered a strong shield when you go Beneath");
			var inheritance1 = AddItem("Inheritance I", ProgressionUpgrades.Inheritance1, 30, null, "Retain 10% of Gold and 5% of Energy from previous run");
			var inheritance2 = AddItem("Inheritance II", ProgressionUpgrades.Inheritance2, 50, inheritance1, "Retain 25% of Gold and 15% of Energy from previous run");
			AddItem("Inheritance III", ProgressionUpgrades.Inheritance3, 70, inheritance2, "Retain 50% of Gold and 25% of Energy from previous run");
			// Entries from here onward pass facilityShop true.
			AddItem("Better Compass", ProgressionUpgrades.Compass1, 3, null, "The Compass will also show the direction of Challenges and Shard Lords", true);
			var increasedDamage1 = AddItem("Increased Damage I", ProgressionUpgrades.IncreasedDamage1, 10, null, "5% additional damage dealt over base amount by all classes", true);
			var increasedDamage2 = AddItem("Increased Damage II", ProgressionUpgrades.IncreasedDamage2, 10, increasedDamage1, "10% additional damage dealt over base amount by all classes", true);
			AddItem("Increased Damage III", ProgressionUpgrades.IncreasedDamage3, 10, increasedDamage2, "15% additional damage dealt over base amount by all classes", true);
			var cheaperShop1 = AddItem("Cheaper Shop I", ProgressionUpgrades.CheaperShop1, 3, null, "5% discount at the Shop", true);
			var cheaperShop2 = AddItem("Cheaper Shop II", ProgressionUpgrades.CheaperShop2, 8, cheaperShop1, "10% discount at the Shop", true);
			AddItem("Cheaper Shop III", ProgressionUpgrades.CheaperShop3, 15, cheaperShop2, "20% discount at the Shop", true);
			AddItem("More Item Stalls", ProgressionUpgrades.MoreItemStalls, 5, null, "More Item Stalls will be found in Beneath", true);
			var extraEnergy1 = AddItem("Extra Energy I", ProgressionUpgrades.ExtraEnergy1, 3, null, "Enemies and Challenge Chests will sometimes drop extra Energy", true);
			var extraEnergy2 = AddItem("Extra Energy II", ProgressionUpgrades.ExtraEnergy2, 10, extraEnergy1, "Enemies and Challenge Chests will often drop extra Energy", true);
			AddItem("Extra Energy III", ProgressionUpgrades.ExtraEnergy3, 15, extraEnergy2, "Enemies and Challenge Chests will always drop extra Energy", true);
			AddItem("Brawler to Mauler", ProgressionUpgrades.ClassMauler, 15, null, "Upgrades the Brawler class to the Mauler class", true);
			AddItem("Warlock to Sorceror", ProgressionUpgrades.ClassSorceror, 15, null, "Upgrades the Warlock class to the Sorceror class", true);
			AddItem("Spectre to Wraith", ProgressionUpgrades.ClassWraith, 15, null, "Upgrades the Spectre class to the Wraith class", true);
			AddItem("Vanguard to Guardian", ProgressionUpgrades.ClassGuardian, 15, null, "Upgrades the Vanguard class to the Guardian class", true);
			AddItem("Guardian to Paladin", ProgressionUpgrades.ClassPaladin, 15, null, "Upgrades the Guardian class to the Paladin class", true);
			AddItem("Corrupted to Necromancer", ProgressionUpgrades.ClassNecromancer, 15, null, "Upgrades the Corrupted class to the Necromancer class", true);
			var extraGold1 = AddItem("Extra Gold I", ProgressionUpgrades.ExtraGold1, 3, null, "Enemies and Challenge Chests will drop 15% extra Gold", true);
			var extraGold2 = AddItem("Extra Gold II", ProgressionUpgrades.ExtraGold2, 8, extraGold1, "Enemies and Challenge Chests will drop 25% extra Gold", true);
			AddItem("Extra Gold III", ProgressionUpgrades.ExtraGold3, 12, extraGold2, "Enemies and Challenge Chests will drop 50% extra Gold", true);
			var freeItem1 = AddItem("Free Item I", ProgressionUpgrades.FreeItem1, 1, null, "Allies will place an additional free Item at the Caves entrance", true);
			AddItem("Free Item II", ProgressionUpgrades.FreeItem2, 4, freeItem1, "Allies will place a third free Item at the Caves entrance", true);

			Debug.Log("numShardUpgrades: " + numShardUpgrades);

			// Each AddValue call registers a saved value with its type and default; an (isInt,
			// isFloat) pair of (false, false) makes a bool. Every SavedValues member must be
			// added, because ResetSavedValuesToDefaults and GetSavedValueInt use the lookup result
			// without a null check.
			AddValue("Last Seed", SavedValues.LastSeed, true, false, 0, 0);
			AddValue("Current Seed", SavedValues.CurrentSeed, true, false, 0, 0);
			AddValue("Current Level", SavedValues.CurrentLevel, true, false, 0, 0);
			AddValue("Current Area", SavedValues.CurrentArea, true, false, 0, 0);
			AddValue("Current Class", SavedValues.CurrentClass, true, false, 0, 0);
			AddValue("Current Gold", SavedValues.CurrentGold, true, false, 0, 0);
			AddValue("Current Energy", SavedValues.CurrentEnergy, true, false, 0, 0);
			AddValue("Current Shards", SavedValues.CurrentShards, true, false, 0, 0);
			AddValue("CAV Completion", SavedValues.AreaCAVCompletion, true, false, 0, 0);
			AddValue("CRY Completion", SavedValues.AreaCRYCompletion, true, false, 0, 0);
			AddValue("RUI Completion", SavedValues.AreaRUICompletion, true, false, 0, 0);
			AddValue("ISL Completion", SavedValues.AreaISLCompletion, true, false, 0, 0);
			AddValue("TRI Completion", SavedValues.AreaTRICompletion, true, false, 0, 0);
			AddValue("FIR Completion", SavedValues.AreaFIRCompletion, true, false, 0, 0);
			AddValue("Times Beaten Necromancer", SavedValues.TimesBeatenBoss1, true, false, 0, 0);
			AddValue("Times Beaten Aberration", SavedValues.TimesBeatenBoss2, true, false, 0, 0);
			AddValue("Times Beaten Trickster", SavedValues.TimesBeatenBoss3, true, false, 0, 0);
			AddValue("Times Beaten The End", SavedValues.TimesBeatenBoss4, true, false, 0, 0);
			AddValue("Rank", SavedValues.Rank, true, false, 0, 0);
			AddValue("Death Captured", SavedValues.DeathCaptured, false, false, 0, 0);
			AddValue("Death Growth", SavedValues.DeathGrowth, true, false, 0, 0);
			AddValue("Asshole Killed", SavedValues.AssholeKilled, false, false, 0, 0);
			AddValue("Asshole Mass Progress", SavedValues.AssholeMassProgress, true, false, 0, 0);
			AddValue("Trickster Available", SavedValues.TricksterAvailable, false, false, 0, 0);
			AddValue("CRY Artifact", SavedValues.CRYArtifact, false, false, 0, 0);
			AddValue("Captive Saved", SavedValues.CaptiveSaved, false, false, 0, 0);
			AddValue("Num Rums", SavedValues.NumRuns, true, false, 0, 0);
			AddValue("CRY Artifact is New", SavedValues.CRYArtifactHasBeenSeen, false, false, 0, 0);
			AddValue("Chosen to Watch Intro", SavedValues.ChosenWatchIntro, false, false, 0, 0);
			AddValue("Stored Shards", SavedValues.StoredShards, true, false, 0, 0);
            AddValue("Times Reached CRY", SavedValues.TimesReachedCRY, true, false, 0, 0);
            AddValue("Times Reached RUI", SavedValues.TimesReachedRUI, true, false, 0, 0);
            AddValue("Times Reached ISL", SavedValues.TimesReachedISL, true, false, 0, 0);
            AddValue("Times Reached TRI", SavedValues.TimesReachedTRI, true, false, 0, 0);
            AddValue("Times Reached FIR", SavedValues.TimesReachedFIR, true, false, 0, 0);
            // The RunBeatBoss values default to -1, meaning not beaten yet. BossKilled replaces -1
            // with the current NumRuns the first time that boss falls.
            AddValue("Beat RUI Boss on run", SavedValues.RunBeatBossRUI, true, false, -1, 0);
            AddValue("Beat ISL Boss on run", SavedValues.RunBeatBossISL, true, false, -1, 0);
            AddValue("Beat TRI Boss on run", SavedValues.RunBeatBossTRI, true, false, -1, 0);
            AddValue("Beat FIR Boss on run", SavedValues.RunBeatBossFIR, true, false, -1, 0);
            AddValue("Times Fought Necromancer", SavedValues.TimesFoughtBoss1, true, false, 0, 0);
            AddValue("Times Fought Aberration", SavedValues.TimesFoughtBoss2, true, false, 0, 0);
            AddValue("Times Fought Trickster", SavedValues.TimesFoughtBoss3, true, false, 0, 0);
            AddValue("Times Fought The End", SavedValues.TimesFoughtBoss4, true, false, 0, 0);

            // rank is seeded from the saved value, and SetRank then overwrites it from the boss
            // counts.
            rank = GetValue(SavedValues.Rank).intValue.GetValue();
			Beneath.SetRank(this);
		}

		/// <summary>
		/// When save data exists and the array is long enough, reads progress as an Int16 at type ×
		/// 2 in savedItemsBytes; otherwise progress is 0. Registering replaces any item already
		/// stored under the same type. An item that is already unlocked raises the energy or shard
		/// counter.
		/// </summary>
		public UpgradeItem AddItem(string name, ProgressionUpgrades type, int cost, PersistantProgression.UpgradeItem dependency, string description, bool facilityShop = false)
		{
			int progress = 0;
			if (hasSavedData)
			{
				int p = (int)type * 2;
				if (savedItemsBytes.Length > p + 1)
				{
					progress = BitConverter.ToInt16(savedItemsBytes, p);
				}
				else
				{
					Debug.Log("SaveData not long enough to read " + name);
				}
			}
			var item = new UpgradeItem(name, type, cost, dependency, description, progress, facilityShop);
			items[type] = item;
			if (progress >= cost)
			{
				if (!facilityShop)
				{
					numEnergyUpgrades++;
				}
				else
				{
					numShardUpgrades++;
				}
			}
			return item;
		}

		/// <summary>
		/// Reads 4 bytes at type × 4 only when save data exists, the array is long enough and the
		/// value was marked as loaded. Ints and bools read an Int32, floats a Single. Otherwise the
		/// default passed here is kept.
		/// </summary>
		public PersistantValue AddValue(string name, SavedValues type, bool isInt, bool isFloat, int defaultInt = 0, float defaultFloat = 0)
		{
			var value = new PersistantValue(name, isInt, isFloat, defaultInt, defaultFloat);
			if (hasSavedData)
			{
				int p = (int)type * 4;
				if (savedValuesBytes.Length > p + 3)
				{
					if (savedValuesWasLoaded[(int)type])
					{
						if (isInt || !isFloat)
						{
							value.intValue.SetValue(BitConverter.ToInt32(savedValuesBytes, p));
						}
						else
						{
							value.floatValue.SetValue(BitConverter.ToSingle(savedValuesBytes, p));
						}
					}
				}
				else
				{
					Debug.Log("SaveData not long enough to read " + name);
				}
			}
			savedValues[type] = value;
			return value;
		}

		public UpgradeItem GetItem(ProgressionUpgrades type)
		{
			if (!items.ContainsKey(type))
			{
				return null;
			}
			return items[type];
		}

		public PersistantValue GetValue(SavedValues type)
		{
			if (!savedValues.ContainsKey(type))
			{
				return null;
			}
			return savedValues[type];
		}

		/// <summary>
		/// Counts an unlock only on the step from below cost to at or above it, so repeated calls
		/// do not count twice, and lowering progress does not decrement the counters. The item must
		/// exist, since GetItem's null result is not checked.
		/// </summary>
		public void SetUpgradeProgress(ProgressionUpgrades type, int progress)
		{
			var item = GetItem(type);
			if (progress >= item.cost.GetValue() && item.progress.GetValue() < item.cost.GetValue())
			{
				if (!item.facilityShop)
				{
					numEnergyUpgrades++;
				}
				else
				{
					numShardUpgrades++;
				}
			}
			item.progress.SetValue(progress);
		}

		/// <summary>
		/// Same rule as the type overload, for an item reference the caller already holds.
		/// </summary>
		public void SetUpgradeProgress(UpgradeItem upgradeItem, int progress)
		{
			if (progress >= upgradeItem.cost.GetValue() && upgradeItem.progress.GetValue() < upgradeItem.cost.GetValue())
			{
				if (!upgradeItem.facilityShop)
				{
					numEnergyUpgrades++;
				}
				else
				{
					numShardUpgrades++;
				}
			}
			upgradeItem.progress.SetValue(progress);
		}

		/// <summary>
		/// Restores every saved value, but not upgrade progress, to its default and saves at once
		/// through SaveIfChanged, which returns early on a multiplayer client.
		/// </summary>
		public void ResetSavedValuesToDefaults()
		{
			for (int c = 0; c < (int)SavedValues.NUMSAVEDVALUES; c++)
			{
				var value = GetValue((SavedValues)c);
				if (value.isBool || value.isInt)
				{
					value.intValue.SetValue(value.defaultInt);
				}
				if (value.isFloat)
				{
					value.floatValue.SetValue(value.defaultFloat);
				}
			}
			Beneath.HasUnsavedChanges = true;
			Beneath.SaveIfChanged();
		}

		/// <summary>
		/// Produces one line per value: the name, a type letter (b, i or f) in brackets, then the
		/// value, for example "Rank(i) 2".
		/// </summary>
		public string PrintSaveData()
		{
			StringBuilder sb = new StringBuilder();
			for (int c = 0; c < (int)SavedValues.NUMSAVEDVALUES; c++)
			{
				var value = GetValue((SavedValues)c);
				if (value != null)
				{
					sb.Append(value.name);
					sb.Append('(');
					sb.Append((value.isBool) ? 'b' : ((value.isInt) ? 'i' : 'f'));
					sb.Append(") ");
					if (value.isBool)
					{
						sb.Append(value.GetBool());
					}
					else if (value.isInt)
					{
						sb.Append(value.GetInt());
					}
					else if (value.isFloat)
					{
						sb.Append(value.GetFloat());
					}
					sb.Append('\n');
				}
			}
			return sb.ToString();
		}

		public PersistantProgression()
		{
		}

		public static byte[] StringToBytes(string stringToConvert, out int length)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(stringToConvert);
			length = bytes.Length;
			return bytes;
		}

		/// <summary>
		/// Byte-length overload for names written to the file. The length is cast to a byte, so a
		/// name must stay within 255 UTF-8 bytes.
		/// </summary>
		private static byte[] StringToBytes(string stringToConvert, out byte length)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(stringToConvert);
			length = (byte)bytes.Length;
			return bytes;
		}

		/// <summary>
		/// Reads a string with a one-byte length prefix and reports 1 + length as the bytes
		/// consumed; a 4-byte name at start takes 5 bytes.
		/// </summary>
		public static string BytesToStringByteLength(byte[] bytes, int start, out int incrementIndex)
		{
			byte len = bytes[start];
			byte[] stringBytes = new byte[len];
			Array.Copy(bytes, start + 1, stringBytes, 0, len);
			incrementIndex = 1 + len;
			return System.Text.Encoding.UTF8.GetString(stringBytes);
		}

		/// <summary>
		/// Same as above with a UInt16 length prefix, so it consumes 2 + length bytes.
		/// CarriedWeapon.Deserialize uses this form.
		/// </summary>
		public static string BytesToStringUShortLength(byte[] bytes, int start, out int incrementIndex)
		{
			UInt16 len = BitConverter.ToUInt16(bytes, start);
			byte[] stringBytes = new byte[len];
			Array.Copy(bytes, start + 2, stringBytes, 0, len);
			incrementIndex = 2 + len;
			return System.Text.Encoding.UTF8.GetString(stringBytes);
		}

        /// <summary>
        /// File layout: a 6-byte header of three UInt16 lengths (items, values, in-progress), then
        /// the items section, the values section and, optionally, the in-progress block. The items
        /// section is a count byte followed by, per item, a length-prefixed name and an Int16
        /// progress. The values section is a count byte followed by, per value, a length-prefixed
        /// name and 4 bytes. Only items with progress above 0 and values that differ from their
        /// defaults are written. The method returns true in every case.
        /// </summary>
        public bool SaveToBytes(out byte[] bytes, bool skipInProgressData = false)
		{
			List<byte> buffer = new List<byte>();

			// Placeholders for the three section lengths, filled in once each section is complete.
			buffer.Add(0);
			buffer.Add(0);
			buffer.Add(0);
			buffer.Add(0);
			buffer.Add(0);
			buffer.Add(0);

			const int maxItems = (int)ProgressionUpgrades.NUMUPGRADES;
			buffer.Add(0);
			int numItems = 0;
			for (int c = 0; c < maxItems; c++)
			{
				UpgradeItem item = GetItem((ProgressionUpgrades)c);
				if (item != null && item.progress.GetValue() > 0)
				{
					byte len;
					byte[] nameBytes = StringToBytes(ProgressionUpgradesNames[c], out len);
					buffer.Add(len);
					buffer.AddRange(nameBytes);
					buffer.AddRange(BitConverter.GetBytes((Int16)item.progress.GetValue()));
					numItems++;
				}
			}
			// The items length covers the count byte and all entries: buffer.Count − 6. The count
			// is a single byte, which is enough for the 74 upgrades, and each progress must fit an
			// Int16.
			buffer[6] = (byte)numItems;
			byte[] itemBytesLength = BitConverter.GetBytes((UInt16)(buffer.Count - 6));
			buffer[0] = itemBytesLength[0];
			buffer[1] = itemBytesLength[1];

			const int maxValues = (int)SavedValues.NUMSAVEDVALUES;
			int valuesIndex = buffer.Count;
			buffer.Add(0);
			int numValues = 0;
			for (int c = 0; c < maxValues; c++)
			{
				var value = GetValue((SavedValues)c);
				if (value != null && value.IsNotDefault())
				{
					byte len;
					byte[] nameBytes = StringToBytes(SavedValuesNames[c], out len);
					buffer.Add(len);
					buffer.AddRange(nameBytes);
					if (value.isInt || value.isBool)
					{
						buffer.AddRange(BitConverter.GetBytes(value.intValue.GetValue()));
					}
					else if (value.isFloat)
					{
						buffer.AddRange(BitConverter.GetBytes(value.floatValue.GetValue()));
					}
					numValues++;
				}
			}
			buffer[valuesIndex] = (byte)numValues;
			// Likewise, the values length runs from the values count byte to the current end of
			// the buffer.
			byte[] valuesBytesLength = BitConverter.GetBytes((UInt16)(buffer.Count - valuesIndex));
			buffer[2] = valuesBytesLength[0];
			buffer[3] = valuesBytesLength[1];

			// The in-progress block is added only in single player, inside a level, while the run
			// is alive and the caller has not asked to skip it. Otherwise its length stays 0, and
			// ReadSavedData reports no in-progress data.
			if (NetworkManager.IsSinglePlayer && !GameManager.IsBeneathHub && AliveInRun && !skipInProgressData)
			{
				int index = buffer.Count;
				byte[] inProgressBytes = Beneath.InProgressSaveData();
				buffer.AddRange(inProgressBytes);
				UInt16 totalLength = (UInt16)(buffer.Count - index);
				byte[] totalLengthBytes = BitConverter.GetBytes(totalLength);
				buffer[4] = totalLengthBytes[0];
				buffer[5] = totalLengthBytes[1];
			}

			bytes = buffer.ToArray();
			return true;
		}

		/// <summary>
		/// Parses SaveToBytes output at offset into fixed arrays indexed by enum value, matching
		/// entries by name; an entry whose name is unknown is skipped. For version 3 or later with
		/// a non-zero in-progress length, it also returns the in-progress block and the flattened
		/// level index of the saved CurrentArea and CurrentLevel so a run can resume. Otherwise
		/// inProgressBytes is null and inProgressLevel is -1.
		/// </summary>
		public static void ReadSavedData(byte version, byte[] bytes, int offset, out byte[] savedItemsBytes, out byte[] savedValuesBytes, out bool[] savedValuesLoaded,
			out byte[] inProgressBytes, out int inProgressLevel)
		{
			const int loadedItemsLength = (int)ProgressionUpgrades.NUMUPGRADES;
			const int loadedValuesLength = (int)SavedValues.NUMSAVEDVALUES;

			if (bytes.Length < offset + 4)
			{
				Debug.LogError("Save file load error StoreSavedData0: " + offset + " : " + bytes.Length);
			}
			int itemsLength = BitConverter.ToUInt16(bytes, offset);
			offset += 2;
			int valuesLength = BitConverter.ToUInt16(bytes, offset);
			offset += 2;
            int inProgressLength = BitConverter.ToUInt16(bytes, offset);
			offset += 2;
			if (bytes.Length < offset + itemsLength + valuesLength)
			{
				Debug.LogError("Save file load error StoreSavedData1: " + offset + " : " + bytes.Length + " : " + itemsLength + " : " + valuesLength);
			}

			// Freshly zeroed arrays: anything not found in the file keeps progress 0 or stays
			// marked as not loaded.
			savedItemsBytes = new byte[loadedItemsLength * 2];
			savedValuesBytes = new byte[loadedValuesLength * 4];
			savedValuesLoaded = new bool[loadedValuesLength];

            bool hasInProgressData = version >= 3 && inProgressLength > 0;
            inProgressBytes = hasInProgressData ? new byte[inProgressLength] : null;
			inProgressLevel = -1;

            byte numItems = bytes[offset];
			offset++;
			for (int c = 0; c < numItems; c++)
			{
				int incrementIndex;
				string upgradeName = BytesToStringByteLength(bytes, offset, out incrementIndex);
				offset += incrementIndex;

				// Fast path: an entry at the same position as in the current name table is copied
				// directly. Otherwise the table is searched by name, which keeps files readable
				// after entries move.
				if (ProgressionUpgradesNames[c] == upgradeName)
				{
					Array.Copy(bytes, offset, savedItemsBytes, c * 2, 2);
				}
				else
				{
					for (int d = 0; d < loadedItemsLength; d++)
					{
						if (ProgressionUpgradesNames[d] == upgradeName)
						{
							Array.Copy(bytes, offset, savedItemsBytes, d * 2, 2);
							break;
						}
					}
				}
				// The two progress bytes are skipped even when the name matched nothing.
				offset += 2;
			}

			// A buffer that ends right after the items section leaves all values unloaded and
			// inProgressLevel at -1.
			if (bytes.Length <= offset)
			{
				return;
			}

			int savedAreaIndex = -1;
            int savedLevelIndex = -1;
            byte numValues = bytes[offset];
			offset++;
			for (int c = 0; c < numValues; c++)
			{
				int incrementIndex;
				string valueName = BytesToStringByteLength(bytes, offset, out incrementIndex);
				offset += incrementIndex;

				// While scanning, the first CurrentArea and CurrentLevel entries are captured,
				// even for a version 1 save that drops them, to locate the resumed level.
				if (hasInProgressData && savedAreaIndex < 0 && valueName == SavedValuesNames[(int)SavedValues.CurrentArea])
				{
					savedAreaIndex = BitConverter.ToInt32(bytes, offset);
				}
                if (hasInProgressData && savedLevelIndex < 0 && valueName == SavedValuesNames[(int)SavedValues.CurrentLevel])
                {
                    savedLevelIndex = BitConverter.ToInt32(bytes, offset);
                }

                if (SavedValuesNames[c] == valueName)
				{
					bool useThis = true;
					// A save of version 1 loads all of its values except those listed in
					// SavedValuesToIgnoreFromVersion1.
					if (version < 2)
					{
						for (int i = 0; i < SavedValuesToIgnoreFromVersion1.Length; i++)
						{
							if (c == (int)SavedValuesToIgnoreFromVersion1[i])
							{
								useThis = false;
								Debug.Log("Ignoring value " + (SavedValues)c + " from version 1 save");
								break;
							}
						}
					}
					if (useThis)
					{
						Array.Copy(bytes, offset, savedValuesBytes, c * 4, 4);
						savedValuesLoaded[c] = true;
					}
				}
				else
				{
					for (int d = 0; d < loadedValuesLength; d++)
					{
						if (SavedValuesNames[d] == valueName)
						{
							bool useThis = true;
							if (version < 2)
							{
								for (int i = 0; i < SavedValuesToIgnoreFromVersion1.Length; i++)
								{
									if (d == (int)SavedValuesToIgnoreFromVersion1[i])
									{
										useThis = false;
										Debug.Log("Ignoring value " + (SavedValues)d + " from version 1 save");
										break;
									}
								}
							}
							if (useThis)
							{
								Array.Copy(bytes, offset, savedValuesBytes, d * 4, 4);
								savedValuesLoaded[d] = true;
							}
							break;
						}
					}
				}

				// The 4 value bytes are always skipped, whether or not the name matched.
				offset += 4;
			}

			// A missing area or level defaults to 0, so such a resume starts at CAV level 0, index
			// 0.
			if (savedAreaIndex < 0)
			{
				savedAreaIndex = 0;
			}
            if (savedLevelIndex < 0)
            {
                savedLevelIndex = 0;
            }

            if (hasInProgressData)
            {
				// For example, saved area 2 and level 1 give inProgressLevel 6. The in-progress
				// block is copied from where the values section ends.
				inProgressLevel = GetLevelIndex(savedAreaIndex, savedLevelIndex);
                if (inProgressLength > 0)
				{
					Array.Copy(bytes, offset, inProgressBytes, 0, inProgressLength);
				}
            }
        }
	}

	/// <summary>
	/// Wipes a slot: discards its in-progress run and level, reloads its progression with no data
	/// so all upgrades and values return to defaults, and saves that slot at once.
	/// </summary>
	public static void ClearProgression(int slotIndex)
	{
		SaveManager.BeneathInProgressSaveBytes[slotIndex] = null;
		SaveManager.BeneathInProgressLevel[slotIndex] = -1;
		SaveManager.BeneathSlotProgressions[slotIndex].Load(null, null, null);
		HasUnsavedChanges = true;
		SaveManager.SaveGame(slotIndex);
	}

	/// <summary>
	/// The host tells the others the run ended, with payload 1 (SetupNewRun sends 0).
	/// SavedRunEndInfo makes the economy bank only once per run. On death, gold and energy stay in
	/// CurrentGold and CurrentEnergy as the base for the next run's inheritance, and the run's
	/// shards move into StoredShards with CurrentShards set to 0. A death also clears the player's
	/// boosts and held items, restores health and power to full, and saves.
	/// </summary>
	public static void RunEnded(bool alive)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(1, PTTRNet.MessageTypeBeneathNewRun), PTTRNet.MessageTypeBeneathNewRun);
		}

		if (!SavedRunEndInfo)
		{
			SavedRunEndInfo = true;
			AliveInRun = alive;
			if (!alive)
			{
				SetSavedValue(SavedValues.CurrentGold, Gold);
				// Shards is read before CurrentShards is zeroed, so inside a level it still
				// returns the run's total.
				SetSavedValue(SavedValues.StoredShards, Shards);
				SetSavedValue(SavedValues.CurrentShards, 0);
				SetSavedValue(SavedValues.CurrentEnergy, Energy);
			}
		}
		if (!alive)
		{
			if (CharacterManager.player)
			{
				CharacterManager.player.healthBoost = 0;
				CharacterManager.player.staminaBoost = 0;
				CharacterManager.player.speedBoost = 0;

				CharacterManager.player.assimilationHealthBoost = 0.0f;


				CharacterManager.player.health = 1.0f;
				CharacterManager.player.power = 1.0f;

				CharacterManager.player.HeldItems0 = 0;

				SavedHealthBoost = 0;
				SavedStaminaBoost = 0;
				SavedSpeedBoost = 0;
			}
			SaveManager.SaveGame(-1);
		}
	}

	/// <summary>
	/// Tests one bit of the mask that LoadNextLevel sets; room 2 checks the bit worth 4.
	/// </summary>
	public static bool HasFinishedTricksterLevel(int tricksterLevel)
	{
		return (TricksterRoomClearedMask & (1 << tricksterLevel)) == (1 << tricksterLevel);
	}

	public static float GetCurrentAreaHeight()
	{
		return AreaHeights[CurrentArea];
	}

	/// <summary>
	/// Resets every run-scoped static to its starting state before a run's first level loads, or
	/// restores a saved run when resumingRun is true. Order matters: the old seed is stored before
	/// CurrentMasterSeed is cleared, the cached in-progress bytes are dropped before any save, and
	/// the single player or host generates seeds before CurrentSeed is written. AliveInRun is set
	/// last, which marks the save dirty if it was false.
	/// </summary>
	public static void SetupNewRun(bool resumingRun = false)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(0, PTTRNet.MessageTypeBeneathNewRun), PTTRNet.MessageTypeBeneathNewRun);
		}

		if (!resumingRun)
		{
			Debug.Log("SetupNewRun");
		}
		else
		{
			Debug.Log("SetupNewRun: Resuming saved run");
		}

		if (CurrentMasterSeed != 0)
		{
			SetSavedValue(SavedValues.LastSeed, CurrentMasterSeed);
		}

		if (!HasInitialisedGlobals)
		{
			Init();
		}

		if (!GameManager.IsBeneathHub)
		{
			// Random.Range with int bounds excludes the upper bound, giving gender 0..1, skin
			// colour 0..2 and appearance 0..99.
			CurrentGender = (PTTRPlayer.Gender)(UnityEngine.Random.Range(0, 2));
			CurrentSkinColour = (PTTRPlayer.SkinColour)(UnityEngine.Random.Range(0, 3));
			RandomAppearanceIndex = (byte)UnityEngine.Random.Range(0, 100);
		}

		ClearInProgressSaveData();
		CreditsScene.JustWon = false;
		TricksterPursuerKilled = false;
		SavedRunEndInfo = false;
		CurrentMasterSeed = 0;
		MainCarriedWeapon = null;
		StoredCarriedWeapon = null;
		CarriedShield = null;
		SavedHealthBoost = 0;
		SavedStaminaBoost = 0;
		SavedSpeedBoost = 0;
		SavedHealth = 1.0f;
		SavedHealthAtLevelStart = 1.0f;
		SavedPower = 0.0f;
		SavedPowerAtLevelStart = 0.0f;
		SavedItems = 0;
		CurrentArea = 0;
		CurrentLevel = 0;
		TransitionFrom = -1;
		InTransition = false;
		DoCRYToISL = false;
        EnteredFromPortal = false;
        LevelHasCaptured = false;
		LevelHasShardLord = false;
		LevelHasChallenge = false;
        LevelIsBloodTendril = false;
        LevelHasPursuer = false;
        HasBeenToTRIThisRun = false;
        HasPurchasedGuidingLight = false;
        ForceGuidingLight = false;

        KillList.Clear();
		KillListExtra.Clear();
		for (int i = 0; i < MaxItemsInLevel; i++)
		{
			ItemTypesSpawnedInLevel[i] = -1;
		}
		for (int i = 0; i < MaxItemsInLevel; i++)
		{
			ItemPickupsInLevel[i] = null;
		}
		NumItemsSpawnedThisLevel = 0;
		NumItemsAddedThisLevel = 0;

		CurrentTricksterRoom = -1;
		NextTricksterRoom = -1;
		NumTricksterRoomsCleared = 0;
		TricksterRoomClearedMask = 0;
		for (int i = 0; i < 4; i++)
		{
			TricksterRoomsCleared[i] = false;
		}

		if (CurrentClass == PTTRPlayer.PlayerClass.NotAssigned)
		{
			CurrentClass = PTTRPlayer.PlayerClass.Spectre;
		}

		// Run shards start from the banked StoredShards, or 0 when no progression is loaded. A
		// resumed run leaves CurrentShards as saved.
		int startingShards = (progression != null) ? progression.GetValue(SavedValues.StoredShards).GetInt() : 0;
		if (!resumingRun)
		{
			SetSavedValue(SavedValues.CurrentShards, startingShards);
		}
		ShardsAtRunStart = startingShards;

		if (NetworkManager.IsSinglePlayerOrHost)
		{
			ModuleLevelGenerator.GenerateNewSeeds();
			SetSavedValue(SavedValues.CurrentSeed, CurrentMasterSeed);
		}
		else if (NetworkManager.IsMultiplayerAndNotHost && CharacterManager.player)
		{
			// A client does not generate seeds. It resets the local player's boosts and items and
			// restores full health and power.
			CharacterManager.player.healthBoost = 0;
			CharacterManager.player.staminaBoost = 0;
			CharacterManager.player.speedBoost = 0;
			CharacterManager.player.assimilationHealthBoost = 0.0f;
			CharacterManager.player.health = 1.0f;
			CharacterManager.player.power = 1.0f;
			CharacterManager.player.HeldItems0 = 0;
		}

		if (resumingRun)
		{
			// Resuming reads the current slot's in-progress block from offset 0. Gold, energy,
			// shards and class come from the saved values stored with that run.
			LoadInProgressData(SaveManager.BeneathInProgressSaveBytes[SaveManager.CurrentBeneathSlot], 0);
			Gold = GetSavedValueInt(SavedValues.CurrentGold);
			Energy = GetSavedValueInt(SavedValues.CurrentEnergy);
			Shards = GetSavedValueInt(SavedValues.CurrentShards);
			CurrentClass = (PTTRPlayer.PlayerClass)GetSavedValueInt(SavedValues.CurrentClass);
			ModuleLevelGenerator.ResumingRun = true;
		}
		else
		{
			ModuleLevelGenerator.ResumingRun = false;
		}

		AliveInRun = true;
	}

	/// <summary>
	/// Reads intValue directly, so it also works for bools (0 or 1) but throws for a float value,
	/// whose intValue is null.
	/// </summary>
	public static int GetSavedValueInt(SavedValues savedValue, PersistantProgression fromProgression = null)
	{
		if (fromProgression == null)
		{
			fromProgression = progression;
		}
		return fromProgression.GetValue(savedValue).intValue.GetValue();
	}

	public static bool GetSavedValueBool(SavedValues savedValue, PersistantProgression fromProgression = null)
	{
		if (fromProgression == null)
		{
			fromProgression = progression;
		}
		return fromProgression.GetValue(savedValue).GetBool();
	}

	/// <summary>
	/// Every SetSavedValue overload returns early on a multiplayer client. Otherwise it writes the
	/// value and marks the save dirty without saving.
	/// </summary>
	public static void SetSavedValue(SavedValues savedValue, bool boolValue, PersistantProgression toProgression = null)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (toProgression == null)
		{
			toProgression = progression;
		}
		toProgression.GetValue(savedValue).intValue.SetValue(boolValue ? 1 : 0);
		HasUnsavedChanges = true;
	}

	/// <summary>
	/// Writing Rank also updates the progression's rank field, keeping the two equal.
	/// </summary>
	public static void SetSavedValue(SavedValues savedValue, int intValue, PersistantProgression toProgression = null)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (toProgression == null)
		{
			toProgression = progression;
		}
		toProgression.GetValue(savedValue).intValue.SetValue(intValue);
		if (savedValue == SavedValues.Rank)
		{
			toProgression.rank = intValue;
		}
		HasUnsavedChanges = true;
	}

	public static void SetSavedValue(SavedValues savedValue, float floatValue, PersistantProgression toProgression = null)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (toProgression == null)
		{
			toProgression = progression;
		}
		toProgression.GetValue(savedValue).floatValue.SetValue(floatValue);
		HasUnsavedChanges = true;
	}

	/// <summary>
	/// Adds one to an int or float value. A bool value is left unchanged, though the save is still
	/// marked dirty.
	/// </summary>
	public static void IncrementSavedValue(SavedValues savedValue, PersistantProgression toProgression = null)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (toProgression == null)
		{
			toProgression = progression;
		}
		var value = toProgression.GetValue(savedValue);
		if (value.isInt)
		{
			value.intValue.SetValue(value.intValue.GetValue() + 1);
		}
		else if (value.isFloat)
		{
			value.floatValue.SetValue(value.floatValue.GetValue() + 1);
		}
		HasUnsavedChanges = true;
	}

	/// <summary>
	/// Clears the dirty flag before calling SaveManager.SaveGame(-1), so a change made during the
	/// save waits for the next call. force saves even when nothing is dirty; clients never save
	/// here.
	/// </summary>
	public static void SaveIfChanged(bool force = false)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (HasUnsavedChanges || force)
		{
			HasUnsavedChanges = false;
			SaveManager.SaveGame(-1);
		}
	}

	/// <summary>
	/// Boss levels are RUI level 2, ISL level 1 and FIR level 1.
	/// </summary>
	public static bool CurrentLevelHasBossRoom()
	{
		return (CurrentLevel == 2 && CurrentArea == 2) || (CurrentLevel == 1 && CurrentArea == 3) || (CurrentLevel == 1 && CurrentArea == 5);
	}

	public static bool IsLevelWithUpgradeShop()
	{
		return true;
	}

    /// <summary>
    /// Rebuilds the same area and level with fresh seeds. The per-level flags and item counters are
    /// reset, while CurrentArea and CurrentLevel are kept.
    /// </summary>
    public static void ReloadLevel()
    {
        LevelHasChallenge = false;
        LevelHasShardLord = false;
        LevelHasCaptured = false;
        LevelIsBloodTendril = false;
        LevelHasPursuer = false;

        NumItemsSpawnedThisLevel = 0;
        NumItemsAddedThisLevel = 0;

        ModuleLevelGenerator.GenerateNewSeeds();
        GameManager.LoadLevel("BeneathLevel");
    }

    /// <summary>
    /// Advances the run after a level's exit. It records the best level reached in the area's
    /// completion value, then either moves CurrentLevel on or marks a trickster room cleared, and
    /// resets per-level state. It then loads the next level in the same area or starts an
    /// inter-area transition through LoadArea. The portal flags choose alternative routes out of
    /// CAV, CRY and RUI.
    /// </summary>
    public static void LoadNextLevel(bool bloodPortal = false, bool islandPortal = false, bool cryPortal = false, bool ruiPortal = false)
	{
        // Completion stores the highest CurrentLevel left from, taken before the increment;
        // finishing CAV level 1 stores 1 if the saved value was lower.
        if (CurrentArea == 0)
        {
            if (progression.GetValue(SavedValues.AreaCAVCompletion).GetInt() < CurrentLevel)
            {
                SetSavedValue(SavedValues.AreaCAVCompletion, CurrentLevel);
            }
        }
        else if (CurrentArea == 1)
        {
            if (progression.GetValue(SavedValues.AreaCRYCompletion).GetInt() < CurrentLevel)
            {
                SetSavedValue(SavedValues.AreaCRYCompletion, CurrentLevel);
            }
        }
        else if (CurrentArea == 2)
        {
            if (progression.GetValue(SavedValues.AreaRUICompletion).GetInt() < CurrentLevel)
            {
                SetSavedValue(SavedValues.AreaRUICompletion, CurrentLevel);
            }
        }
        else if (CurrentArea == 3)
        {
            if (progression.GetValue(SavedValues.AreaISLCompletion).GetInt() < CurrentLevel)
            {
                SetSavedValue(SavedValues.AreaISLCompletion, CurrentLevel);
            }
        }
        else if (CurrentArea == 4)
        {
            if (progression.GetValue(SavedValues.AreaTRICompletion).GetInt() < CurrentLevel)
            {
                SetSavedValue(SavedValues.AreaTRICompletion, CurrentLevel);
            }
        }
        else if (CurrentArea == 5)
        {
            if (progression.GetValue(SavedValues.AreaFIRCompletion).GetInt() < CurrentLevel)
            {
                SetSavedValue(SavedValues.AreaFIRCompletion, CurrentLevel);
            }
        }

        // The level number advances unless this is a transition level, or the run is in TRI with
        // NumTricksterRoomsCleared at most NumTricksterRooms. In those cases a TRI room just
        // played instead sets its bit in the mask and raises the count.
        if (!InTransition && (CurrentArea != 4 || NumTricksterRoomsCleared > NumTricksterRooms))
		{
			CurrentLevel++;
		}
		else
		{
			if (CurrentArea == 4 && CurrentTricksterRoom >= 0)
			{
				TricksterRoomClearedMask |= (1 << CurrentTricksterRoom);
				NumTricksterRoomsCleared++;
			}
		}

		LevelHasChallenge = false;
		LevelHasShardLord = false;
		LevelHasCaptured = false;
        LevelHasPursuer = false;
        LevelIsBloodTendril = false;
        NumItemsSpawnedThisLevel = 0;
		NumItemsAddedThisLevel = 0;
		// A transition level starts with its exit open; every other level starts with it closed.
		ExitOpenProgress = InTransition ? 1.0f : 0.0f;
		PursuerActive = false;
		PursuerProgress = 0.0f;
		InChallenge = false;
		ChallengeTimeProgress = 0.0f;
		EndChallengeTimeProgress = 0.0f;
		ChallengeCompleteTime = 0.0f;
		InCaptiveRoom = false;
		InBossFightIntro = false;
		InBossFight = false;
		BossStopMusic = false;
		BossKilledThisLevel = false;
		InShop = false;
        HasPurchasedGuidingLight = false;
        ForceGuidingLight = false;
        EnemyGhost.SecondRatePursuerDistance = -1;
        // True only for the CRY and RUI portals.
        EnteredFromPortal = (cryPortal || ruiPortal);
        Enemy.EnemyRequestedIndex = -1;

        // Leaving FIR level 1 ends the run in the credits instead of loading another level.
        if (CurrentArea == 5 && CurrentLevel > 1)
        {
            CreditsScene.JustWon = true;
            GameManager.LoadLevel("CoveCreditsScene");
            return;
        }

		// An area ends after a fixed number of levels, or at once through a portal: CRY and ISL
		// after 2, TRI after 1, and CAV, RUI and FIR after 3. For example, leaving CAV level 2
		// makes CurrentLevel 3, which starts the transition to CRY.
		if (bloodPortal || islandPortal || cryPortal || ruiPortal ||
			(CurrentArea == 1 && CurrentLevel >= 2) ||
			(CurrentArea == 3 && CurrentLevel >= 2) ||
            (CurrentArea == 4 && CurrentLevel >= 1) ||
			(CurrentArea != 1 && CurrentArea != 3 && CurrentArea != 4 && CurrentLevel >= 3))
		{
            // TransitionFrom records the area being left, for the transition level that LoadArea
            // loads next.
            TransitionFrom = CurrentArea;
            InTransition = true;

			if (CurrentArea == 0)
			{
				if (cryPortal)
				{
                    LoadArea(1);
                }
				else if (ruiPortal)
                {
                    // The RUI portal from CAV is recorded as coming from CRY.
                    TransitionFrom = 1;
                    LoadArea(2);
				}
				else
				{
                    // Only the regular route into CRY raises TimesReachedCRY; the CRY portal does
                    // not.
                    IncrementSavedValue(SavedValues.TimesReachedCRY);
                    LoadArea(1); // CRY
				}
			}
			else if (CurrentArea == 1)
			{
                if (islandPortal)
                {
                    IncrementSavedValue(SavedValues.TimesReachedISL);
                    LoadArea(3); // ISLAND
                }
                else
                {
                    IncrementSavedValue(SavedValues.TimesReachedRUI);
                    LoadArea(2); // RUI
				}
			}
			else if (CurrentArea == 2)
			{
                if (bloodPortal)
                {
                    IncrementSavedValue(SavedValues.TimesReachedTRI);
                    HasBeenToTRIThisRun = true;
					LoadArea(4);    // TRICKSTER
				}
				else
				{
                    IncrementSavedValue(SavedValues.TimesReachedFIR);
                    LoadArea(5); // Fire and Blood
				}
			}
			else if (CurrentArea == 3)
			{
                IncrementSavedValue(SavedValues.TimesReachedFIR);
                LoadArea(5); // Fire and Blood
			}
			else if (CurrentArea == 4)
			{
				// TRI returns the run to CAV level 1. Because the sub-level is 1, the new-run
				// reset that LoadArea applies to CAV level 0 is skipped.
				LoadArea(0, 1);
			}
            else if (CurrentArea == 5)
            {
                LoadArea(CurrentArea + 1);
            }
            else
			{
                LoadArea(CurrentArea + 1);
			}

			return;
		}
		else
		{
			// Staying in the same area: the transition state is cleared and the next level loads.
			TransitionFrom = -1;
			InTransition = false;
			GameManager.LoadLevel("BeneathLevel");
		}
	}

	/// <summary>
	/// Moves to the given area and sub-level and loads the level scene. When the current area is
	/// FIR, it loads the credits whatever index is given. Entering CAV at sub-level 0 starts a
	/// fresh run economy with the same inheritance shares as SetBeneathLevelDataFromHost
	/// (Inheritance3 gives half the saved gold and a quarter of the saved energy) and clears the
	/// kill and item lists.
	/// </summary>
	public static void LoadArea(int index, int subLevel = 0)
	{
		DoCRYToISL = false;

		if (CurrentArea == 5)
		{
			Debug.Log("You a Winner! HAHAHA! You a Winner! HAHAHA!");
			CreditsScene.JustWon = true;
			GameManager.LoadLevel("CoveCreditsScene");
		}
		else
		{
			if (index == 0 && subLevel == 0)
			{
				if (IsUpgradeUnlocked(ProgressionUpgrades.Inheritance3))
				{
					Gold = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentGold).GetInt() * 0.5f);
					Energy = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentEnergy).GetInt() * 0.25f);
				}
				else if (IsUpgradeUnlocked(ProgressionUpgrades.Inheritance2))
				{
					Gold = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentGold).GetInt() * 0.25f);
					Energy = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentEnergy).GetInt() * 0.15f);
				}
				else if (IsUpgradeUnlocked(ProgressionUpgrades.Inheritance1))
				{
					Gold = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentGold).GetInt() * 0.1f);
					Energy = Mathf.RoundToInt(progression.GetValue(SavedValues.CurrentEnergy).GetInt() * 0.05f);
				}
				else
				{
					Gold = 0;
					Energy = 0;
				}
				EnergySpent = 0;
                Shards = progression.GetValue(SavedValues.StoredShards).GetInt();
				KillList.Clear();
				KillListExtra.Clear();
				for (int i = 0; i < MaxItemsInLevel; i++)
				{
					ItemTypesSpawnedInLevel[i] = -1;
				}
				for (int i = 0; i < MaxItemsInLevel; i++)
				{
					ItemPickupsInLevel[i] = null;
				}
				SetSavedValue(SavedValues.CurrentGold, Gold);
				SetSavedValue(SavedValues.CurrentEnergy, Energy);
			}
			// Area and level are set after the reset, just before the scene load.
			CurrentLevel = subLevel;
			CurrentArea = index;
			GameManager.LoadLevel("BeneathLevel");
		}
	}

    /// <summary>
    /// Real time of the last gold sound. AddGold plays the sound at most once per 0.05 s, so two
    /// pickups 0.02 s apart produce a single sound.
    /// </summary>
    private static float LastGoldSound = 0.0f;
    private const string GoldPickupSound = "PickupGold";
    private static SoundLibrary.Sound GoldPickupSoundOb = null;

    private const string EnergyPickupSound = "PickupEnergy";
    private static SoundLibrary.Sound EnergyPickupSoundOb = null;

    private const string ShardPickupSound = "PickupShard";

    private const string WeaponBuySound = "WeaponBuy";
	private const string WeaponBuyFailSound = "WeaponBuyFail";


	private const string PowerUpBuySound = "PowerUpBuy";
	private const string PowerUpBuyFailSound = "PowerUpBuyFail";

	public const string ItemBuySound = "ItemBuy";
	private const string ItemBuyFailSound = "ItemBuyFail";

	private const string EnchantBuySound = "EnchantBuy";
	private const string EnchantBuyFailSound = "EnchantBuyFail";

	private const string GuidingLightBuySound = "GuidingLightBuy";
	private const string GuidingLightBuyFailSound = "GuidingLightBuyFail";

	public const string PursuerBuySound = "PursuerBuy";

	public const string ItemPickupSound = "ItemPickup";
	/// <summary>
	/// Caches the gold and energy pickup sounds once per process. SetupNewRun calls it when needed,
	/// and AddGold, AddEnergy and SyncEnergy play the cached objects, which stay null until it has
	/// run.
	/// </summary>
	public static void Init()
	{
		if (!HasInitialisedGlobals)
		{
			HasInitialisedGlobals = true;

			GoldPickupSoundOb = SoundLibrary.GetSound(GoldPickupSound);
			EnergyPickupSoundOb = SoundLibrary.GetSound(EnergyPickupSound);
		}
	}

	private static bool HasInitialisedGlobals = false;

	/// <summary>
	/// Gold is added locally and no network message is sent here. The HUD is refreshed on every
	/// call.
	/// </summary>
	public static void AddGold(int amount)
	{
		float rst = Time.realtimeSinceStartup;
		if (LastGoldSound < rst - 0.05f)
		{
			LastGoldSound = rst;
			JALVIRIOSoundManager.PlayOneShotSimple(GoldPickupSoundOb, EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
		}
		Gold += amount;
		BeneathScoreHUD.UpdateText();
	}

	/// <summary>
	/// Only the single player or host adds energy; a call on a client does nothing. The host then
	/// sends the new total to the others as [SyncEnergy, low byte, high byte, packet byte], so the
	/// total travels as a UInt16 in the range 0..65535.
	/// </summary>
	public static void AddEnergy(int amount)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(EnergyPickupSoundOb, EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
			Energy += amount;
			BeneathScoreHUD.UpdateText();
			if (NetworkManager.IsMultiplayerAndHost)
			{
				byte[] bytes = PTTRNet.GetCachedByteArray(4);
				byte[] energyBytes = BitConverter.GetBytes((UInt16)Energy);
				bytes[0] = BeneathSyncID_SyncEnergy;
				bytes[1] = energyBytes[0];
				bytes[2] = energyBytes[1];
				bytes[3] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathSync);
			}
		}
    }

    /// <summary>
    /// Receiving side of that message. It reads the UInt16 at data[1..2], plays the pickup sound
    /// only on an increase, and sets Energy to the host's total.
    /// </summary>
    public static void SyncEnergy(byte[] data)
    {
        UInt16 e = BitConverter.ToUInt16(data, 1);
        if (e != Energy)
        {
            if (e > Energy)
            {
                JALVIRIOSoundManager.PlayOneShotSimple(EnergyPickupSoundOb, EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
            }
            Energy = e;
            BeneathScoreHUD.UpdateText();
        }
    }

    /// <summary>
    /// Host-side shard gain. It goes through the Shards setter and also writes CurrentShards, then
    /// broadcasts the new total in the same 4-byte form as energy.
    /// </summary>
    public static void AddShard(int amount)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(ShardPickupSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
            Shards += amount;
            SetSavedValue(SavedValues.CurrentShards, Shards);
            BeneathScoreHUD.UpdateText();
            BeneathScoreHUD.ShardGained();
            if (NetworkManager.IsMultiplayerAndHost)
            {
                byte[] bytes = PTTRNet.GetCachedByteArray(4);
                byte[] shardBytes = BitConverter.GetBytes((UInt16)Shards);
                bytes[0] = BeneathSyncID_SyncShards;
                bytes[1] = shardBytes[0];
                bytes[2] = shardBytes[1];
                bytes[3] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathSync);
            }
        }
    }

    /// <summary>
    /// Resends the host's current shard total to the others without changing it.
    /// </summary>
    public static void DoShardSync()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            byte[] bytes = PTTRNet.GetCachedByteArray(4);
            byte[] shardBytes = BitConverter.GetBytes((UInt16)Shards);
            bytes[0] = BeneathSyncID_SyncShards;
            bytes[1] = shardBytes[0];
            bytes[2] = shardBytes[1];
            bytes[3] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathSync);
        }
    }

    /// <summary>
    /// Sets the local total to the host's value; on a client the Shards setter writes ClientShards.
    /// The sound and the shard-gained HUD effect play only on a gain inside a level, not in the
    /// hub.
    /// </summary>
    public static void SyncShards(byte[] data)
    {
        UInt16 e = BitConverter.ToUInt16(data, 1);
        if (e != Shards)
        {
            if (!GameManager.IsBeneathHub && GameManager.IsBeneath && e > Shards)
            {
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(ShardPickupSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
                BeneathScoreHUD.ShardGained();
            }
            Shards = e;
            BeneathScoreHUD.UpdateText();
        }
    }

    /// <summary>
    /// The weapon's modified cost applies unless the player holds a Coupon: a priced weapon then
    /// becomes free and the coupon is consumed, while a free weapon leaves it. On success, gold is
    /// deducted and the others are told only so they play the purchase sound.
    /// </summary>
    public static bool BuyWeapon(WeaponBase weapon)
	{
		ushort cost = weapon.ModifiedCost();
		if (cost > 0 && CharacterManager.player.HasItem(Beneath.Item.Coupon))
		{
			Debug.Log("Used coupon");
			cost = 0;
			CharacterManager.player.RemoveItem(Beneath.Item.Coupon);
		}
		if (Gold < cost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuyFailSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
			return false;
		}

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuySound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(BeneathSyncID_BoughtWeapon, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		Gold -= cost;
		BeneathScoreHUD.UpdateText();
		return true;
	}

	/// <summary>
	/// gold overrides the price when it is 0 or more. A Coupon is consumed when the price is above
	/// 0 or when the default price was used; because GetItemCost already returns 0 while a coupon
	/// is held, the default path still spends it. BuyItem(x, 0) with a coupon keeps the coupon.
	/// </summary>
	public static bool BuyItem(Item itemType, int gold = -1)
	{
		int cost = (gold >= 0) ? gold : GetItemCost();
		if ((cost > 0 || gold < 0) && CharacterManager.player.HasItem(Beneath.Item.Coupon))
		{
			Debug.Log("Used coupon");
			cost = 0;
			CharacterManager.player.RemoveItem(Beneath.Item.Coupon);
		}
		if (Gold < cost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(ItemBuyFailSound), EntityManager.MainPlayerTransform.position, EntityManager.MainPlayerTransform);
			return false;
		}
		Gold -= cost;
		BeneathScoreHUD.UpdateText();
		return true;
	}

	/// <summary>
	/// With a Coupon and a price above 0, the coupon is consumed and the power-up is free.
	/// Otherwise gold is checked and charged only in Beneath or the endless arena; elsewhere the
	/// power-up is granted with no charge.
	/// </summary>
	public static bool BuyPowerUp(int gold, PowerUpType type)
	{
		if (gold > 0 && CharacterManager.player.HasItem(Beneath.Item.Coupon))
		{
			Debug.Log("Used coupon on Power Up");
			gold = 0;
			CharacterManager.player.RemoveItem(Beneath.Item.Coupon);
		}
		else if (GameManager.IsBeneath || GameManager.IsEndlessArena)
		{
			if (Gold < gold)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(PowerUpBuyFailSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
				return false;
			}
		}

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(PowerUpBuySound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
		if (type == PowerUpType.health)
		{
			CharacterManager.player.PickupHealth();
		}
		else if (type == PowerUpType.power)
		{
			CharacterManager.player.PickupPower();
		}
		else if (type == PowerUpType.healthBoost)
		{
			CharacterManager.player.PickupHealthBoost();
		}
		else if (type == PowerUpType.staminaBoost)
		{
			CharacterManager.player.PickupStaminaBoost();
		}
		else if (type == PowerUpType.speedBoost)
		{
			CharacterManager.player.PickupSpeedBoost();
		}

		if (GameManager.IsBeneath || GameManager.IsEndlessArena)
		{
			Gold -= gold;
			BeneathScoreHUD.UpdateText();
		}
		return true;
	}

	/// <summary>
	/// The coupon is consumed whenever one is held, whatever the cost.
	/// </summary>
	public static bool BuyEnchantWeapon()
	{
		int cost = GetEnchantWeaponCost();
		if (CharacterManager.player.HasItem(Beneath.Item.Coupon))
		{
			Debug.Log("Used coupon on Enchant Weapon");
			cost = 0;
			CharacterManager.player.RemoveItem(Beneath.Item.Coupon);
		}
		if (Gold < cost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(EnchantBuyFailSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
			return false;
		}

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(EnchantBuySound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);

		Gold -= cost;
		BeneathScoreHUD.UpdateText();

		if (CharacterManager.player)
		{
			CharacterManager.player.EnchantHeldWeapons();
		}
		return true;
	}

	/// <summary>
	/// Sets the flag locally and sends BoughtGuidingLight to the others, whose BeneathSync sets the
	/// same flag.
	/// </summary>
	public static bool BuyGuidingLight()
	{
		int cost = GetGuidingLightCost();
		if (CharacterManager.player.HasItem(Beneath.Item.Coupon))
		{
			Debug.Log("Used coupon on Guiding Light");
			cost = 0;
			CharacterManager.player.RemoveItem(Beneath.Item.Coupon);
		}
		if (Gold < cost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(GuidingLightBuyFailSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
			return false;
		}

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(GuidingLightBuySound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);

		Gold -= cost;
		BeneathScoreHUD.UpdateText();

		HasPurchasedGuidingLight = true;

		NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(BeneathSyncID_BoughtGuidingLight, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		return true;
	}

	/// <summary>
	/// Passes the base price for the current area and level, a quarter of it rounded up, and
	/// ExitOpenProgress to PrideTor.Lerp, then rounds the result up. For CAV level 0 the two prices
	/// passed are 800 and 200.
	/// </summary>
	public static int GetExitOpenCost()
	{
		int cost = ExitOpenCosts[CurrentArea][CurrentLevel];
		return Mathf.CeilToInt(PrideTor.Lerp(cost, Mathf.CeilToInt(cost * 0.25f), ExitOpenProgress));
	}

	/// <summary>
	/// Opens the exit fully after charging. A client also sends ExitOpen to the host, whose
	/// BeneathSync sets its own progress to 1.
	/// </summary>
	public static bool BuyExitOpen()
	{
		int cost = GetExitOpenCost();
		if (Gold < cost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuyFailSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
			return false;
		}
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuySound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);

		Gold -= cost;
		BeneathScoreHUD.UpdateText();
		ExitOpenProgress = 1.0f;
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.OneByteArray(BeneathSyncID_ExitOpen, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		return true;
	}

	/// <summary>
	/// Charges gold with the shop's buy and fail sounds; no coupon applies here.
	/// </summary>
	public static bool SpendGold(int cost)
	{
		if (Gold < cost)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuyFailSound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
			return false;
		}
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(WeaponBuySound), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
		Gold -= cost;
		BeneathScoreHUD.UpdateText();
		return true;
	}

	public static bool CanSpendGold(int cost)
	{
		return Gold >= cost;
	}

	/// <summary>
	/// In single player this is the local flag. In multiplayer the local player must be in the
	/// shop, and so must every other connected player whose model exists; players without a model
	/// do not block.
	/// </summary>
	public static bool AllInShop()
	{
		if (NetworkManager.IsSinglePlayer)
		{
			return InShop;
		}
		if (!InShop)
		{
			return false;
		}
		for (int pc = 0; pc < NetworkManager.Instance.numPlayers; pc++)
		{
			NetworkManager.NetPlayer np = NetworkManager.Instance.connectedPlayers[pc];
			if (!np.self && np.netPlayerModel != null && !np.netPlayerModel.IsInShop())
			{
				return false;
			}
		}
		return true;
	}


	/// <summary>
	/// Only the single player or host spawns the bodyguard, and in multiplayer it records itself as
	/// the spawner. A client sends the position and rotation to the host instead.
	/// </summary>
	public static void SpawnBodyguard1(Vector3 position, Quaternion rotation)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (NetworkManager.IsMultiplayer)
			{
				EntityManager.LastBodyguardSpawner = NetworkManager.SelfPlayer;
			}
			DoSpawnBodyguard1(position, rotation);
		}
		else
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.PosRotByteArray(position, rotation, PTTRNet.MessageTypeSpawnBodyguard), PTTRNet.MessageTypeSpawnBodyguard);
		}
	}

	/// <summary>
	/// Host handler for a client's request. The sender becomes LastBodyguardSpawner, and the
	/// payload holds two 6-byte compressed vectors: the position at offset 0 and the Euler angles
	/// at offset 6.
	/// </summary>
	public static void NetSpawnBodyguard1(byte[] data, int dataLength)
	{
		EntityManager.LastBodyguardSpawner = NetworkManager.Instance.CurrentPacketSender;
		DoSpawnBodyguard1(JALVIRIOCompression.DecompressVector3From6Bytes(data, 0), Quaternion.Euler(JALVIRIOCompression.DecompressVector3From6Bytes(data, 6)));
	}

	/// <summary>
	/// Spawns a friendly BeneathHuman with the player's bodyguardISettings and a random available
	/// weapon, or weapon ID -1 when none is returned. Nothing spawns without a local player.
	/// </summary>
	public static void DoSpawnBodyguard1(Vector3 position, Quaternion rotation)
	{
		PTTRPlayer player = CharacterManager.player;
		if (player)
		{
			var info = new Enemy.AdditionalSpawnInfo(CharacterManager.SpecialFriendlyFaction, -1, 0);
			var w = ModuleLevelGenerator.GetRandomWeaponFromAvailable(false, false);
			EntityManager.SpawnEnemy(position, rotation, player.bodyguardISettings, EnemyAppearance.EnumEnemyAppearance.None, info, (w != null) ? w.weaponInfo.weaponTypeID : (short)-1, -1, Enemy.Type.BeneathHuman);
			EntityManager.CreateRessurectSpawnEffect(position, Quaternion.identity);
		}
	}

	/// <summary>
	/// Same host and client split as SpawnBodyguard1, using the second bodyguard message type.
	/// </summary>
	public static void SpawnBodyguard2(Vector3 position, Quaternion rotation)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (NetworkManager.IsMultiplayer)
			{
				EntityManager.LastBodyguardSpawner = NetworkManager.SelfPlayer;
			}
			DoSpawnBodyguard2(position, rotation);
		}
		else
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.PosRotByteArray(position, rotation, PTTRNet.MessageTypeSpawnBodyguard2), PTTRNet.MessageTypeSpawnBodyguard2);
		}
	}

	/// <summary>
	/// Decodes the same two 6-byte vectors as NetSpawnBodyguard1.
	/// </summary>
	public static void NetSpawnBodyguard2(byte[] data, int dataLength)
	{
		EntityManager.LastBodyguardSpawner = NetworkManager.Instance.CurrentPacketSender;
		DoSpawnBodyguard2(JALVIRIOCompression.DecompressVector3From6Bytes(data, 0), Quaternion.Euler(JALVIRIOCompression.DecompressVector3From6Bytes(data, 6)));
	}

	/// <summary>
	/// Spawns a friendly CrystalCrab with bodyguardIISettings and no weapon.
	/// </summary>
	public static void DoSpawnBodyguard2(Vector3 position, Quaternion rotation)
	{
		PTTRPlayer player = CharacterManager.player;
		if (player)
		{
			var info = new Enemy.AdditionalSpawnInfo(CharacterManager.SpecialFriendlyFaction, -1, 0);
			EntityManager.SpawnEnemy(position, rotation, player.bodyguardIISettings, EnemyAppearance.EnumEnemyAppearance.None, info, -1, -1, Enemy.Type.CrystalCrab);
			EntityManager.CreateRessurectSpawnEffect(position, Quaternion.identity);
		}
	}

	public static PersistantProgression.UpgradeItem GetUpgrade(ProgressionUpgrades type)
	{
		return progression.GetItem(type);
	}

	public static PersistantProgression.UpgradeItem GetUpgrade(ProgressionUpgrades type, PersistantProgression fromProgression)
	{
		return fromProgression.GetItem(type);
	}

	public static int GetUpgradeProgress(ProgressionUpgrades type)
	{
		return progression.GetItem(type).progress.GetValue();
	}

	public static bool IsUpgradeUnlocked(ProgressionUpgrades type)
	{
		return progression.GetItem(type).IsUnlocked();
	}

	public static bool IsUpgradeUnlocked(ProgressionUpgrades type, PersistantProgression fromProgression)
	{
		return fromProgression.GetItem(type).IsUnlocked();
	}

	/// <summary>
	/// Maps a class to the upgrade that improves it: Brawler to Mauler, Vanguard to Guardian,
	/// Corrupted to Necromancer, Guardian to Paladin, Spectre to Wraith and Warlock to Sorceror.
	/// Any other class returns false.
	/// </summary>
	public static bool IsClassUpgraded(PTTRPlayer.PlayerClass pClass)
	{
		if (pClass == PTTRPlayer.PlayerClass.Brawler)
		{
			return IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassMauler);
		}
		else if (pClass == PTTRPlayer.PlayerClass.Vanguard)
		{
			return IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassGuardian);
		}
		else if (pClass == PTTRPlayer.PlayerClass.Corrupted)
		{
			return IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassNecromancer);
		}
		else if (pClass == PTTRPlayer.PlayerClass.Guardian)
		{
			return IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassPaladin);
		}
		else if (pClass == PTTRPlayer.PlayerClass.Spectre)
		{
			return IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassWraith);
		}
		else if (pClass == PTTRPlayer.PlayerClass.Warlock)
		{
			return IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassSorceror);
		}

		return false;
	}

	/// <summary>
	/// In the endless arena outside Beneath, gold is doubled and nothing else applies. Otherwise
	/// the highest ExtraGold tier scales the drop, then WealthII (×3) or WealthI (×1.5) if any
	/// player holds it. For example, 20 gold with ExtraGold3 and WealthII becomes 30, then 90.
	/// </summary>
	public static int GetModifiedGoldDrop(int gold)
	{
		if (!GameManager.IsBeneath && GameManager.IsEndlessArena)
		{
			gold = Mathf.RoundToInt(gold * 2.0f);
		}
		else
		{
			if (IsUpgradeUnlocked(ProgressionUpgrades.ExtraGold3))
			{
				gold = Mathf.RoundToInt(gold * 1.5f);
			}
			else if (IsUpgradeUnlocked(ProgressionUpgrades.ExtraGold2))
			{
				gold = Mathf.RoundToInt(gold * 1.25f);
			}
			else if (IsUpgradeUnlocked(ProgressionUpgrades.ExtraGold1))
			{
				gold = Mathf.RoundToInt(gold * 1.15f);
			}

			if (CharacterManager.DoesAnyPlayerHaveItem(Item.WealthII))
			{
				gold = Mathf.RoundToInt(gold * Beneath.Item_WealthIIMultiplier);
			}
			else if (CharacterManager.DoesAnyPlayerHaveItem(Item.WealthI))
			{
				gold = Mathf.RoundToInt(gold * Beneath.Item_WealthIMultiplier);
			}
		}
		return gold;
	}

	/// <summary>
	/// First computes a bonus amount: 1 becomes 2, 2–3 gain 2, 4–9 gain 3, and 10 or more gain 5,
	/// so 5 becomes 8. ExtraEnergy3 always returns the bonus amount, ExtraEnergy2 does so with a
	/// 65% chance and ExtraEnergy1 with 35%. Without these upgrades the input is returned
	/// unchanged. Zero or negative input falls into the "below 4" branch.
	/// </summary>
	public static int GetModifiedEnergyDrop(int energy)
	{
		int e = energy;
		if (energy == 1)
		{
			e = 2;
		}
		else if (energy < 4)
		{
			e += 2;
		}
		else if (energy < 10)
		{
			e += 3;
		}
		else
		{
			e += 5;
		}
		if (IsUpgradeUnlocked(ProgressionUpgrades.ExtraEnergy3))
		{
			return e;
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.ExtraEnergy2))
		{
			return (UnityEngine.Random.value < 0.65f) ? e : energy;
		}
		else if (IsUpgradeUnlocked(ProgressionUpgrades.ExtraEnergy1))
		{
			return (UnityEngine.Random.value < 0.35f) ? e : energy;
		}
		return energy;
	}

	/// <summary>
	/// Puts up to amount energy into an upgrade that is still locked, trimming amount so progress
	/// never passes cost; with cost 50, progress 49 and amount 5, only one energy is spent. A
	/// client sends the request to the host and returns true without changing anything locally.
	/// Otherwise the spend is broadcast, energy is deducted and recorded, progress and unlock
	/// counters are updated, and the player is refreshed on unlock. In multiplayer, the host then
	/// sends its energy total to the others.
	/// </summary>
	public static bool SpendEnergyOnUpgrade(PersistantProgression.UpgradeItem upgradeItem, int amount = 1)
	{
		if (Energy >= amount && !upgradeItem.IsUnlocked())
		{
			int cost = upgradeItem.cost.GetValue();
			int curProgress = upgradeItem.progress.GetValue();

			if (curProgress + amount > cost)
			{
				amount = cost - curProgress;
			}

			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.TwoByteArray(BeneathSyncID_SpendEnergy, (byte)upgradeItem.type, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
			}
			else
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(BeneathSyncID_SpendEnergy, (byte)upgradeItem.type, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
				Energy -= amount;
				EnergySpent += amount;

				// In single player the saved CurrentEnergy is reduced as well, never below 0, so
				// spent energy does not count toward the next run's inheritance.
				if (NetworkManager.IsSinglePlayer)
				{
					int ce = GetSavedValueInt(SavedValues.CurrentEnergy);
					if (ce > 0)
					{
						SetSavedValue(SavedValues.CurrentEnergy, Mathf.Max(0, ce - amount));
					}
				}

				BeneathScoreHUD.UpdateText();
				progression.SetUpgradeProgress(upgradeItem, curProgress + amount);
				if (upgradeItem.IsUnlocked() && CharacterManager.player != null)
				{
					CharacterManager.player.GetUpgradeStatus();
				}

				if (NetworkManager.IsMultiplayerAndHost)
				{
					byte[] bytes = PTTRNet.GetCachedByteArray(4);
					byte[] energyBytes = BitConverter.GetBytes((UInt16)Energy);
					bytes[0] = BeneathSyncID_SyncEnergy;
					bytes[1] = energyBytes[0];
					bytes[2] = energyBytes[1];
					bytes[3] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathSync);
				}
			}

			HasUnsavedChanges = true;

			return true;
		}
		return false;
	}

	/// <summary>
	/// Same flow as SpendEnergyOnUpgrade, using shards. The host writes the new total to
	/// CurrentShards and sends it to the others as a SyncShards message.
	/// </summary>
	public static bool SpendShardOnUpgrade(PersistantProgression.UpgradeItem upgradeItem, int amount = 1)
	{
		if (Shards >= amount && !upgradeItem.IsUnlocked())
		{
			int cost = upgradeItem.cost.GetValue();
			int curProgress = upgradeItem.progress.GetValue();

			if (curProgress + amount > cost)
			{
				amount = cost - curProgress;
			}

			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.TwoByteArray(BeneathSyncID_SpendShard, (byte)upgradeItem.type, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
			}
			else
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(BeneathSyncID_SpendShard, (byte)upgradeItem.type, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
				Shards -= amount;

				SetSavedValue(SavedValues.CurrentShards, Shards);

				BeneathScoreHUD.UpdateText();
				progression.SetUpgradeProgress(upgradeItem, curProgress + amount);
				if (upgradeItem.IsUnlocked() && CharacterManager.player != null)
				{
					CharacterManager.player.GetUpgradeStatus();
				}

				if (NetworkManager.IsMultiplayerAndHost)
				{
					byte[] bytes = PTTRNet.GetCachedByteArray(4);
					byte[] shardBytes = BitConverter.GetBytes((UInt16)Shards);
					bytes[0] = BeneathSyncID_SyncShards;
					bytes[1] = shardBytes[0];
					bytes[2] = shardBytes[1];
					bytes[3] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathSync);
				}
			}

			HasUnsavedChanges = true;

			return true;
		}
		return false;
	}

	/// <summary>
	/// Records a boss kill by index 0..3. The beaten counter rises, the run number is stored the
	/// first time that boss falls (the value is -1 until then), and an achievement unlocks; index 1
	/// also adds a TentacleMelee kill. The rank is then recomputed and the boss flags cleared. For
	/// indices 0–2, the level's remaining enemies are killed and the end zone shown; index 3 skips
	/// that step.
	/// </summary>
	public static void BossKilled(int bossIndex)
	{
		if (bossIndex == 0)
		{
			IncrementSavedValue(SavedValues.TimesBeatenBoss1);
            if (GetSavedValueInt(SavedValues.RunBeatBossRUI) < 0)
            {
                SetSavedValue(SavedValues.RunBeatBossRUI, GetSavedValueInt(SavedValues.NumRuns));
            }
            StatsManager.UnlockAchievement("Resurrect This");
		}
		else if (bossIndex == 1)
		{
            AddKill(Enemy.Type.TentacleMelee, 0);
			IncrementSavedValue(SavedValues.TimesBeatenBoss2);
            if (GetSavedValueInt(SavedValues.RunBeatBossISL) < 0)
            {
                SetSavedValue(SavedValues.RunBeatBossISL, GetSavedValueInt(SavedValues.NumRuns));
            }
            StatsManager.UnlockAchievement("Murder Island");
		}
        else if (bossIndex == 2)
        {
            IncrementSavedValue(SavedValues.TimesBeatenBoss3);
            if (GetSavedValueInt(SavedValues.RunBeatBossTRI) < 0)
            {
                SetSavedValue(SavedValues.RunBeatBossTRI, GetSavedValueInt(SavedValues.NumRuns));
            }
            StatsManager.UnlockAchievement("Post-Traumatic Mess");
        }
        else if (bossIndex == 3)
        {
            IncrementSavedValue(SavedValues.TimesBeatenBoss4);
            if (GetSavedValueInt(SavedValues.RunBeatBossFIR) < 0)
            {
                SetSavedValue(SavedValues.RunBeatBossFIR, GetSavedValueInt(SavedValues.NumRuns));
            }
            StatsManager.UnlockAchievement("Hero");
        }

        SetRank();

		BossKilledThisLevel = true;
		InBossFight = false;
		BossStopMusic = false;

		if (bossIndex != 3)
		{
			ModuleLevelGenerator.KillAllAndShowEndZone();
		}
		BeneathBossUI.Hide();
	}

	/// <summary>
	/// Releases the references to this level's item pickups; the counters are left unchanged.
	/// </summary>
	public static void ClearStaticData()
	{
		for (int c = ItemPickupsInLevel.Length; c --> 0;)
		{
			ItemPickupsInLevel[c] = null;
		}
	}

	/// <summary>
	/// Snapshot of the local player at level end: weapons, boosts, health and power, then gold,
	/// energy and held items.
	/// </summary>
	public static void SaveClientCurrentLevelState()
	{
		SaveHeldWeapons(CharacterManager.player);
		SavePlayerBoosts(CharacterManager.player);
		SavePlayerHealthAndPower(CharacterManager.player);
		SaveItems(CharacterManager.player);
	}

	/// <summary>
	/// Clears all three slots first, so a weapon the player no longer holds is not carried over.
	/// Weapons are stored by resource path. Guns keep at least 1 ammo, so an empty gun returns with
	/// one shot; melee weapons and shields store 0.
	/// </summary>
	public static void SaveHeldWeapons(PTTRPlayer pttrPlayer)
	{
		MainCarriedWeapon = null;
		StoredCarriedWeapon = null;
		CarriedShield = null;
		if (pttrPlayer)
		{
			if (pttrPlayer.HasWeapon())
			{
				MainCarriedWeapon = new CarriedWeapon();
				Weapon weapon = pttrPlayer.CurrentWeapon();
				MainCarriedWeapon.weapon = EntityManager.Instance.GetWeaponResourcePath(weapon.weaponTypeID);
				MainCarriedWeapon.health = weapon.GetHealth();
				MainCarriedWeapon.hitCount = weapon.hitCount;
				MainCarriedWeapon.blockCount = weapon.blockCount;
				if (weapon.IsGun())
				{
					MainCarriedWeapon.ammo = Mathf.Max(1, ((WeaponGun)weapon).ammo);
				}
				else
				{
					MainCarriedWeapon.ammo = 0;
				}
				MainCarriedWeapon.enchanted = weapon.enchantedWeapon;
			}

			if (pttrPlayer.CurrentShield() != null)
			{
				CarriedShield = new CarriedWeapon();
				Weapon weapon = pttrPlayer.CurrentShield();
				CarriedShield.weapon = EntityManager.Instance.GetWeaponResourcePath(weapon.weaponTypeID);
				CarriedShield.health = weapon.GetHealth();
				CarriedShield.hitCount = weapon.hitCount;
				CarriedShield.blockCount = weapon.blockCount;
				CarriedShield.enchanted = weapon.enchantedWeapon;
			}

			if (pttrPlayer.HasStoredWeapon())
			{
				StoredCarriedWeapon = new CarriedWeapon();
				Weapon weapon = pttrPlayer.StoredWeapon();
                StoredCarriedWeapon.weapon = EntityManager.Instance.GetWeaponResourcePath(weapon.weaponTypeID);
				StoredCarriedWeapon.health = weapon.GetHealth();
				StoredCarriedWeapon.hitCount = weapon.hitCount;
				StoredCarriedWeapon.blockCount = weapon.blockCount;
				if (weapon.IsGun())
				{
					StoredCarriedWeapon.ammo = Mathf.Max(1, ((WeaponGun)weapon).ammo);
				}
				else
				{
					StoredCarriedWeapon.ammo = 0;
				}
				StoredCarriedWeapon.enchanted = weapon.enchantedWeapon;
			}
		}
	}

	/// <summary>
	/// Recreates the main weapon and the shield for the player from the saved records. The stored
	/// weapon is handled by LoadSavedWeapons2.
	/// </summary>
	public static void LoadSavedWeapons(PTTRPlayer pttrPlayer)
	{
		if (MainCarriedWeapon != null)
		{
			EntityManager.CreateWeapon(MainCarriedWeapon.weapon, Vector3.zero, Quaternion.identity, Vector3.zero, pttrPlayer.GetPlayerID(), 0, 0, 0, false, false, false,
				true, false, false, false, MainCarriedWeapon.health, MainCarriedWeapon.hitCount, MainCarriedWeapon.blockCount, MainCarriedWeapon.ammo, false, false, MainCarriedWeapon.enchanted);
		}
		if (CarriedShield != null)
		{
			EntityManager.CreateWeapon(CarriedShield.weapon, Vector3.zero, Quaternion.identity, Vector3.zero, pttrPlayer.GetPlayerID(), 0, 0, 0, false, false, false,
				true, false, false, false, CarriedShield.health, CarriedShield.hitCount, CarriedShield.blockCount, 0, false, false, CarriedShield.enchanted);
		}
	}

    /// <summary>
    /// Recreates the stored weapon. On the single player or host, the player's stored slot is
    /// swapped first through SwapStoreWeapon.
    /// </summary>
    public static void LoadSavedWeapons2(PTTRPlayer pttrPlayer)
    {
        if (StoredCarriedWeapon != null )
		{
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				pttrPlayer.weaponAttack.SwapStoreWeapon();
				EntityManager.CreateWeapon(StoredCarriedWeapon.weapon, Vector3.zero, Quaternion.identity, Vector3.zero, pttrPlayer.GetPlayerID(), 0, 0, 0, false, false, false,
					true, false, false, false, StoredCarriedWeapon.health, StoredCarriedWeapon.hitCount, StoredCarriedWeapon.blockCount, StoredCarriedWeapon.ammo, true, false, StoredCarriedWeapon.enchanted);
			}
			else
			{
				EntityManager.CreateWeapon(StoredCarriedWeapon.weapon, Vector3.zero, Quaternion.identity, Vector3.zero, pttrPlayer.GetPlayerID(), 0, 0, 0, false, false, false,
					true, false, false, false, StoredCarriedWeapon.health, StoredCarriedWeapon.hitCount, StoredCarriedWeapon.blockCount, StoredCarriedWeapon.ammo, true, false, StoredCarriedWeapon.enchanted);
			}
		}
	}

	/// <summary>
	/// Without a player, health defaults to full (1) and power to 0.
	/// </summary>
	public static void SavePlayerHealthAndPower(PTTRPlayer pttrPlayer)
	{
		if (pttrPlayer)
		{
			SavedHealth = pttrPlayer.health;
			SavedPower = pttrPlayer.power;
		}
		else
		{
			SavedHealth = 1.0f;
			SavedPower = 0.0f;
		}
	}

	/// <summary>
	/// In multiplayer, a saved health of 0 or less comes back as half health, and any value above 1
	/// is clamped to 1. The values applied also become the level-start baseline for
	/// UpdateSavedHealthAndPowerIfLower.
	/// </summary>
	public static void LoadSavedPlayerHealthAndPower(PTTRPlayer pttrPlayer)
	{
		if (NetworkManager.IsMultiplayer && SavedHealth <= 0.0f)
		{
			SavedHealth = 0.5f;
		}
		if (SavedHealth > 1.0f)
		{
			Debug.Log("Bad saved health value " + SavedHealth);
			SavedHealth = 1.0f;
		}
		SavedHealthAtLevelStart = SavedHealth;
		pttrPlayer.SetHealth(SavedHealth);
		pttrPlayer.SetSpecial(SavedPower);
		SavedPowerAtLevelStart = SavedPower;
	}

	/// <summary>
	/// Also writes gold and energy to the saved values; SetSavedValue returns early on a client.
	/// </summary>
	public static void SaveItems(PTTRPlayer pttrPlayer)
	{
		SetSavedValue(SavedValues.CurrentGold, Gold);
		SetSavedValue(SavedValues.CurrentEnergy, Energy);
		if (pttrPlayer)
		{
			SavedItems = pttrPlayer.HeldItems0;
		}
		else
		{
			SavedItems = 0;
		}
	}

	public static void PreLoadItems(PTTRPlayer pttrPlayer)
	{
		pttrPlayer.HeldItems0 = SavedItems;
	}

	/// <summary>
	/// Applies the saved item mask and refreshes the item icons. In multiplayer it sends the 8-byte
	/// mask plus a packet byte so the others see the same items.
	/// </summary>
	public static void LoadItems(PTTRPlayer pttrPlayer)
	{
		pttrPlayer.HeldItems0 = Beneath.SavedItems;
		BeneathItemsUI.Instance.UpdateIcons();
		if (NetworkManager.IsMultiplayer)
		{
			byte[] bytes = new byte[9];
			Array.Copy(BitConverter.GetBytes(pttrPlayer.HeldItems0), bytes, 8);
			bytes[8] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathItems);
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathItems);
		}
	}

	/// <summary>
	/// Without a player, all four boosts are stored as 0.
	/// </summary>
	public static void SavePlayerBoosts(PTTRPlayer pttrPlayer)
	{
		if (pttrPlayer)
		{
			SavedHealthBoost = pttrPlayer.healthBoost;
			SavedStaminaBoost = pttrPlayer.staminaBoost;
			SavedSpeedBoost = pttrPlayer.speedBoost;
			SavedAssimilationHealthBoost = pttrPlayer.assimilationHealthBoost;
		}
		else
		{
			SavedHealthBoost = 0;
			SavedStaminaBoost = 0;
			SavedSpeedBoost = 0;
			SavedAssimilationHealthBoost = 0.0f;
		}
	}

	/// <summary>
	/// Applies the four saved boosts to the player through its setters.
	/// </summary>
	public static void LoadSavedPlayerBoosts(PTTRPlayer pttrPlayer)
	{
		pttrPlayer.SetHealthBoost(SavedHealthBoost);
		pttrPlayer.SetStaminaBoost(SavedStaminaBoost);
		pttrPlayer.SetSpeedBoost(SavedSpeedBoost);
		pttrPlayer.SetAssimilationHealthBoost(SavedAssimilationHealthBoost);
	}
}

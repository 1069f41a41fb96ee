/*
 * Keeps the game's stats and achievements in static dictionaries and sends all platform work to
 * one instance, which Init creates as a SteamStatsManager the first time Instance is read. Init
 * fills the achievement table, runs the instance's Setup, registers stats through Stats.AddStats
 * and requests a stats download. When SteamManager.Initialized is true, it then unlocks
 * achievements already earned in saved Arena and Beneath progress. SetStat writes into GameStats
 * and raises statsRequireUpload; DoStoreStats later copies every stat to the instance and uploads
 * them, and OnStatsUpdate copies downloaded values back. Leaderboard requests are only queued
 * here, as LeaderboardJob objects that carry a completion callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// abstract class stat manager but... lil bit different for steam
public abstract class StatsManager
{
    #region Constructor

    /// <summary>
    /// Protected, so instances come only from subclasses; in this class Init is where one is
    /// created, as a SteamStatsManager.
    /// </summary>
    protected StatsManager()
    {
    }

    #endregion Constructor

    #region Constants

    /// <summary>
    /// A float like LastStatUploadTime, which DoStoreStats sets from Time.realtimeSinceStartup in
    /// seconds after each successful upload.
    /// </summary>
    protected const float TimeBetweenStatUploads = 20f;
    /// <summary>
    /// Read as seconds, these limits match the times in the speedrun descriptions below: 210 is
    /// 3:30 for Biker Bar and Saloon, 150 is 2:30 for Prison and 570 is 9:30 for Arena 1.
    /// </summary>
    public const float BikerBarSpeedrunTime = 210;
    public const float PrisonSpeedrunTime = 150;
    public const float SaloonSpeedrunTime = 210;
    public const float Arena1SpeedrunTime = 570;

    /// <summary>
    /// Titles are the keys of GameAchievements, so UnlockAchievement(string) must be passed one of
    /// these exact strings; any other text only logs an error.
    /// </summary>
    public const string AchTitle_SoleSurvivor = "Sole Survivor";
    public const string AchTitle_BarBrawler = "Bar Brawler";
    public const string AchTitle_BloodontheDanceFloor = "Blood on the Dance Floor";
    public const string AchTitle_JailBreak = "Jail Break";
    public const string AchTitle_SwabbedtheDeck = "Swabbed the Deck";
    public const string AchTitle_RagTime = "Rag Time";
    public const string AchTitle_ArenaChallenger = "Arena Challenger";
    public const string AchTitle_ArenaGladiator = "Arena Gladiator";
    public const string AchTitle_ArenaChampion = "Arena Champion";
    public const string AchTitle_BikerBarSpeedrun = "Biker Bar Speedrun";
    public const string AchTitle_PrisonSpeedrun = "Prison Speedrun";
    public const string AchTitle_SaloonSpeedrun = "Saloon Speedrun";
    public const string AchTitle_Arena1Speedrun = "Arena 1 Speedrun";

    public const string AchTitle_GoBeneath = "Go Beneath";
    public const string AchTitle_Inevitable = "Inevitable";
    public const string AchTitle_Ally = "Ally";
    public const string AchTitle_Hunter = "Hunter";
    public const string AchTitle_Upgrades = "Upgrades";
    public const string AchTitle_PoweredUp = "Powered Up";
    public const string AchTitle_Progress = "Progress";
    public const string AchTitle_Archaeologist = "Archaeologist";
    public const string AchTitle_ResurrectThis = "Resurrect This";
    public const string AchTitle_IntoAnotherDimension = "Into Another Dimension";
    public const string AchTitle_MurderIsland = "Murder Island";
    public const string AchTitle_GhostTrap = "Ghost Trap";
    public const string AchTitle_Exorcism = "Exorcism";
    public const string AchTitle_VirtualReality = "Virtual Reality";
    public const string AchTitle_PostTraumaticMess = "Post-Traumatic Mess";
    public const string AchTitle_AncientBattlefield = "Ancient Battlefield";
    public const string AchTitle_Hero = "Hero";

    /// <summary>
    /// Steam identifiers that SetupAchievements stores in each Achievement's steamID, each paired
    /// with the title that has the same suffix.
    /// </summary>
    public const string AchSteam_SoleSurvivor = "ACH_SoleSurvivor";
    public const string AchSteam_BarBrawler = "ACH_BarBrawler";
    public const string AchSteam_BloodontheDanceFloor = "ACH_BloodontheDanceFloor";
    public const string AchSteam_JailBreak = "ACH_JailBreak";
    public const string AchSteam_SwabbedtheDeck = "ACH_SwabbedtheDeck";
    public const string AchSteam_RagTime = "ACH_RagTime";
    public const string AchSteam_ArenaChallenger = "ACH_ArenaChallenger";
    public const string AchSteam_ArenaGladiator = "ACH_ArenaGladiator";
    public const string AchSteam_ArenaChampion = "ACH_ArenaChampion";
    public const string AchSteam_BikerBarSpeedrun = "ACH_BikerBarSpeedrun";
    public const string AchSteam_PrisonSpeedrun = "ACH_PrisonSpeedrun";
    public const string AchSteam_SaloonSpeedrun = "ACH_SaloonSpeedrun";
    public const string AchSteam_Arena1Speedrun = "ACH_Arena1Speedrun";

    public const string AchSteam_GoBeneath = "ACH_GoBeneath";
    public const string AchSteam_Inevitable = "ACH_Inevitable";
    public const string AchSteam_Ally = "ACH_Ally";
    public const string AchSteam_Hunter = "ACH_Hunter";
    public const string AchSteam_Upgrades = "ACH_Upgrades";
    public const string AchSteam_PoweredUp = "ACH_PoweredUp";
    public const string AchSteam_Progress = "ACH_Progress";
    public const string AchSteam_Archaeologist = "ACH_Archaeologist";
    public const string AchSteam_ResurrectThis = "ACH_ResurrectThis";
    public const string AchSteam_IntoAnotherDimension = "ACH_IntoAnotherDimension";
    public const string AchSteam_MurderIsland = "ACH_MurderIsland";
    public const string AchSteam_GhostTrap = "ACH_GhostTrap";
    public const string AchSteam_Exorcism = "ACH_Exorcism";
    public const string AchSteam_VirtualReality = "ACH_VirtualReality";
    public const string AchSteam_PostTraumaticMess = "ACH_PostTraumaticMess";
    public const string AchSteam_AncientBattlefield = "ACH_AncientBattlefield";
    public const string AchSteam_Hero = "ACH_Hero";


    /// <summary>
    /// Copied into Achievement.description by SetupAchievements; the speedrun texts state the same
    /// limits as the SpeedrunTime constants above.
    /// </summary>
    public const string AchDescription_SoleSurvivor = "Complete a Scenario level without modifiers";
    public const string AchDescription_BarBrawler = "Complete the Biker Bar in Challenge mode";
    public const string AchDescription_BloodontheDanceFloor = "Complete the Disco in Challenge mode";
    public const string AchDescription_JailBreak = "Complete the Prison in Challenge mode";
    public const string AchDescription_SwabbedtheDeck = "Complete the Pirate Cove in Challenge mode";
    public const string AchDescription_RagTime = "Complete the Western Saloon in Challenge mode";
    public const string AchDescription_ArenaChallenger = "Complete an Arena challenge";
    public const string AchDescription_ArenaGladiator = "Complete 3 Arena challenges";
    public const string AchDescription_ArenaChampion = "Complete 5 Arena challenges";
    public const string AchDescription_BikerBarSpeedrun = "Complete the Biker Bar in Challenge mode in under 3:30";
    public const string AchDescription_PrisonSpeedrun = "Complete the Prison in Challenge mode in under 2:30";
    public const string AchDescription_SaloonSpeedrun = "Complete the Saloon in Challenge mode in under 3:30";
    public const string AchDescription_Arena1Speedrun = "Complete Arena Challenge 1 in under 9:30";

    public const string AchDescription_GoBeneath = "Enter Beneath for the first time";
    public const string AchDescription_Inevitable = "Die for the first time in Beneath";
    public const string AchDescription_Ally = "Rescue the Apostate";
    public const string AchDescription_Hunter = "Defeat a Shard Lord";
    public const string AchDescription_Upgrades = "Unlock a permanent upgrade in Beneath";
    public const string AchDescription_PoweredUp = "Upgrade one of the Beneath classes";
    public const string AchDescription_Progress = "Reach Crystal Caverns I";
    public const string AchDescription_Archaeologist = "Reach Ruins I";
    public const string AchDescription_ResurrectThis = "Defeat the Necromancer";
    public const string AchDescription_IntoAnotherDimension = "Reach Islands I";
    public const string AchDescription_MurderIsland = "Defeat the Aberration";
    public const string AchDescription_GhostTrap = "Capture the Pursuer";
    public const string AchDescription_Exorcism = "Destroy the Jerk";
    public const string AchDescription_VirtualReality = "Reach The Construct";
    public const string AchDescription_PostTraumaticMess = "Defeat the Trickster";
    public const string AchDescription_AncientBattlefield = "Reach Fire & Blood I";
    public const string AchDescription_Hero = "Defeat The End";

    #endregion Constants

    #region Classes

    /// <summary>
    /// One named stat that holds both an int slot and a float slot; type decides which slot
    /// DoStoreStats uploads and OnStatsUpdate overwrites, and the other slot is left alone.
    /// </summary>
    public class Stat
    {
        public enum Type
        {
            Int,
            Float
        }

        public string name;
        public Type type;

        /// <summary>
        /// Both slots exist on every stat, and GetStatInt and GetStatFloat read them whatever the
        /// type, so reading the other slot returns a zero or a stale value.
        /// </summary>
        public float floatValue;
        public int intValue;

        public Stat(string name, Type type, int intValue, float floatValue)
        {
            this.name = name;
            this.type = type;
            this.intValue = intValue;
            this.floatValue = floatValue;
        }
    }

    /// <summary>
    /// An achievement record keyed by its title; achieved is the local unlocked flag that
    /// UnlockAchievement(string) checks before asking the platform to unlock it.
    /// </summary>
    public class Achievement
    {
        public enum Level
        {
            Bronze,
            Silver,
            Gold
        };

        public string name;
        public string description;
        public int points;
        public Level level;

        /// <summary>
        /// False for entries built by SetupAchievements; SetAchievementToAchievedByXboxID sets it
        /// true and ClearAchievementStatus sets it back to false.
        /// </summary>
        public bool achieved;

        /// <summary>
        /// SetupAchievements gives xboxID and ps4ID the same value, which is the achievement's
        /// position from 1 to 30.
        /// </summary>
        public int xboxID;
        public int ps4ID;
		
        /// <summary>
        /// Holds one of the AchSteam_ constants when the entry is built by SetupAchievements.
        /// </summary>
        public string steamID;

        public Achievement(string name, string description, int points, Level level, int xboxID, int ps4ID, string steamID)
        {
            this.name = name;
            this.description = description;
            this.points = points;
            this.level = level;
            this.xboxID = xboxID;
            this.ps4ID = ps4ID;
            this.steamID = steamID;
        }

        /// <summary>
        /// Sets only name and achieved; description and steamID stay null, points and both IDs stay
        /// 0 and level stays Bronze, the enum's default.
        /// </summary>
        public Achievement(string name, bool achieved)
        {
            this.name = name;
            this.achieved = achieved;
        }

        /// <summary>
        /// Returns the title, so the object logs and displays by name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// One queued leaderboard request. The static method that builds it sets exactly one of the
    /// four mode flags and fills only the data fields that mode needs.
    /// </summary>
    public class LeaderboardJob
    {
        // calls back to calling code when the scores have been retreived
        public delegate void CompleteCallback(LeaderboardJob job, bool success);

        // allows calling code to reference this job
        public int jobNumber;

        // the leaderboard to work with
        public string leaderboardName;

        // the type of job this is
        public bool uploadScore;
        public bool downloadScores;
        public bool downloadScoresFriends;
        public bool downloadScoresAroundPlayer;

        // the data that the job either has or requires
        public int score;
        /// <summary>
        /// Range bounds for downloadScores; for downloadScoresAroundPlayer the same two fields
        /// carry the counts before and after the player instead.
        /// </summary>
        public int findMin;
        public int findMax;
        public LeaderboardEntry[] leaderboardEntries;

        // when the job has finished the scores are stored back in this job object (the one originally passed to the DownloadLeaderboardScores method)
        // this function is called once the scores are ready to be handled (its passed that job object as well as the leaderboardEntries)
        public CompleteCallback callback;

        // stores data internally
        public int internalJobData;
    }

    /// <summary>
    /// One row of leaderboard results, as stored in LeaderboardJob.leaderboardEntries.
    /// </summary>
    public struct LeaderboardEntry
    {
        public ulong userID;
        public string username;
        public int globalRank;
        public int score;
        public bool loading;
    }

    /// <summary>
    /// Tracks one activity by id with four independent status flags, all false when it is
    /// constructed.
    /// </summary>
    public class Activity
    {
        public Activity(string activityId)
        {
            this.activityId = activityId;
        }

        public string activityId;

        public bool started;
        public bool abandoned;
        public bool completed;
        public bool available;
    }

    #endregion Classes

    #region Variables

    /// <summary>
    /// Singleton backing field, read only through Instance, which calls Init while it is null.
    /// </summary>
    protected static StatsManager _Instance = null;

    /// <summary>
    /// Keyed by stat name and filled through AddStat; 100 is only the initial capacity, not a
    /// limit.
    /// </summary>
    public static Dictionary<string, Stat> GameStats = new Dictionary<string, Stat>(100);
    /// <summary>
    /// Keyed by achievement title; SetupAchievements adds 30 entries, within the initial capacity
    /// of 50.
    /// </summary>
    public static Dictionary<string, Achievement> GameAchievements = new Dictionary<string, Achievement>(50);

    /// <summary>
    /// First-in, first-out queue of pending leaderboard requests, filled by the four public
    /// leaderboard methods in call order.
    /// </summary>
    public static Queue<LeaderboardJob> LeaderboardJobs = new Queue<LeaderboardJob>(10);

    /// <summary>
    /// Count of jobs created so far, used as the next job number; it is only ever incremented, so
    /// numbers stay unique while the int does not overflow.
    /// </summary>
    private static int NumLeaderboardJobs = 0;

    /// <summary>
    /// Per-level counters that NewLevel sets back to zero.
    /// </summary>
    public static int CurrentLevelPower1s = 0;
    public static int CurrentLevelPower2s = 0;
    public static int CurrentLevelPower3s = 0;
    public static int CurrentLevelWeaponsUsed = 0;
    public static int CurrentLevelWeaponsBroken = 0;

    /// <summary>
    /// Flags shared with subclasses; in this class storeStats is set by StoreStats and
    /// DoStoreStats, and statsRequireUpload is set by SetStat and DoStoreStats.
    /// </summary>
    protected static bool requestedStats = false;
    protected static bool statsValid = false;
    protected static bool storeStats = false;
    protected static bool statsRequireUpload = false;
    protected static bool IsProcessingLeaderboadJob = false;
    protected static LeaderboardJob CurrentLeaderboardJob = null;
    /// <summary>
    /// Time.realtimeSinceStartup at the last successful upload; it stays 0 until an upload
    /// succeeds.
    /// </summary>
    protected static float LastStatUploadTime = 0f;

    /// <summary>
    /// Null until assigned; GetActivity iterates it, so it must hold a list before GetActivity is
    /// called.
    /// </summary>
    public static List<Activity> Activities = null;
    protected static bool HasSetupActivities = false;


    #endregion Variables

    #region Properties

    /// <summary>
    /// The first read runs Init, and later reads return the same object.
    /// </summary>
    public static StatsManager Instance
    {
        get
        {
            if (_Instance == null)
                Init();
            return _Instance;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// _Instance is assigned before anything reads Instance, so the Instance calls below find it
    /// set and don't enter Init again.
    /// </summary>
    protected static void Init()
    {
        Debug.Log("StatsManager.Init");
        _Instance = new SteamStatsManager();
        // Uses Dictionary.Add, so a second run against an already filled GameAchievements throws
        // on the first duplicate title.
        SetupAchievements();

        // Runs on the new SteamStatsManager after achievements exist but before any stat is
        // registered or downloaded.
        Instance.Setup();

        Stats.AddStats();

        // The download is requested only after Stats.AddStats has registered the stats, so
        // OnStatsUpdate has entries to fill.
        UpdateStats();

        // Saved progress is replayed only when SteamManager reports itself initialized; otherwise
        // Init attempts no unlock.
        if (SteamManager.Initialized)
        {
            CheckAchievementUnlocks();
        }
    }

    /// <summary>
    /// Zeroes the five per-level counters and touches neither GameStats nor the upload flags.
    /// </summary>
    public static void NewLevel()
    {
        // reset player stats for the new level
        CurrentLevelPower1s = 0;
        CurrentLevelPower2s = 0;
        CurrentLevelPower3s = 0;
        CurrentLevelWeaponsUsed = 0;
        CurrentLevelWeaponsBroken = 0;
    }

    /// <summary>
    /// Registers a stat with both slots at zero and returns it. The indexer replaces any existing
    /// entry of the same name, so adding a stat again resets it to 0 under a new Stat object.
    /// </summary>
    public static Stat AddStat(string statName, Stat.Type type)
    {
        Stat newStat = new Stat(statName, type, 0, 0f);
        GameStats[statName] = newStat;
        return newStat;
    }

    /// <summary>
    /// Asks the instance to download stats; the result of DownloadStats is not passed on, and
    /// values reach GameStats only when OnStatsUpdate runs.
    /// </summary>
    public static void UpdateStats()
    {
        Instance.DownloadStats();
    }

    /// <summary>
    /// In this class storeStats goes false again only when DoStoreStats runs and its upload
    /// succeeds.
    /// </summary>
    public static void StoreStats(bool immediate = false)
    {
        // this function actually sends the stats to steam.
        // set immediate to true to immediately forcably send the stats
        // if not immediate, the stats are only flagged to be stored later

        if (immediate)
        {
            DoStoreStats();
        }
        else
        {
            storeStats = true;
        }
    }

    /// <summary>
    /// Each call forwards to InstanceUpdate; reading Instance also creates the manager on first
    /// use.
    /// </summary>
    public static void Update()
    {
        // make a call to Steam to get any cached data that has arrived
        Instance.InstanceUpdate();
    }

    /// <summary>
    /// Pushes every stat to the instance, then uploads once. Nothing is sent while
    /// UAlyticsRec.Cheating(false) returns true.
    /// </summary>
    protected static void DoStoreStats()
    {
        // send the stats to steam

        if (UAlyticsRec.Cheating(false))
            return;

        // first set the actual stats
        foreach (KeyValuePair<string, Stat> stats in GameStats)
        {
            Stat stat = stats.Value;
            // Only the slot that matches the type is sent, so an int written into a Float stat's
            // intValue is never uploaded.
            if (stat.type == Stat.Type.Int)
            {
                // set int
                Instance.DoSetStat(stat.name, stat.intValue);
            }
            else if (stat.type == Stat.Type.Float)
            {
                // set float
                Instance.DoSetStat(stat.name, stat.floatValue);
            }
        }

        // send them to the server
        bool success = Instance.UploadStats();

        if (success)
        {
            statsRequireUpload = false;
            // Stamped only on success, so it holds the time of the last upload that went through.
            LastStatUploadTime = Time.realtimeSinceStartup;
        }

        // Example: if UploadStats returns false, statsRequireUpload stays true, LastStatUploadTime
        // keeps its old value and storeStats becomes true, so the store stays pending. If it
        // returns true, both flags end false.
        storeStats = !success;
    }

    public static void OnStatsUpdate()
    {
        // this function is called when the class has updated its stats from SteamAPI
        // go and retrieve all of the actual values from the InstanceStats
        // and put them into the stats dictionary

        foreach (KeyValuePair<string, Stat> stat in GameStats)
        {
            // Downloaded values replace the local ones without merging, so a SetStat change that
            // has not been uploaded is overwritten when this runs.
            if (stat.Value.type == Stat.Type.Int)
            {
                // get int
                stat.Value.intValue = Instance.DoGetStatInt(stat.Value.name);
            }
            else if (stat.Value.type == Stat.Type.Float)
            {
                stat.Value.floatValue = Instance.DoGetStatFloat(stat.Value.name);
            }
        }
    }

    /// <summary>
    /// The counter is incremented before use, so the first job in a session is number 1, and the
    /// returned number equals job.jobNumber, which the callback receives with the job.
    /// </summary>
    public static int UploadLeaderboardScore(string leaderboard, int score, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;

        LeaderboardJob job = new LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.uploadScore = true;
        job.leaderboardName = leaderboard;
        job.score = score;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);

        return NumLeaderboardJobs;
    }

    /// <summary>
    /// Queues a score range download; from and to go unchanged into findMin and findMax.
    /// </summary>
    public static int DownloadLeaderboardScores(string leaderboard, int from, int to, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;

        LeaderboardJob job = new LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.downloadScores = true;
        job.leaderboardName = leaderboard;
        job.findMin = from;
        job.findMax = to;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);

        return NumLeaderboardJobs;
    }

    /// <summary>
    /// A friends download needs no range, so findMin and findMax stay 0.
    /// </summary>
    public static int DownloadLeaderboardScoresFriends(string leaderboard, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;

        LeaderboardJob job = new LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.downloadScoresFriends = true;
        job.leaderboardName = leaderboard;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);

        return NumLeaderboardJobs;
    }

    /// <summary>
    /// Reuses findMin and findMax as counts: numBefore 5 and numAfter 5 give findMin 5 and findMax
    /// 5, not a rank range.
    /// </summary>
    public static int DownloadLeaderboardScoresAroundPlayer(string leaderboard, int numBefore, int numAfter, LeaderboardJob.CompleteCallback callback)
    {
        NumLeaderboardJobs++;

        LeaderboardJob job = new LeaderboardJob();
        job.jobNumber = NumLeaderboardJobs;
        job.downloadScoresAroundPlayer = true;
        job.leaderboardName = leaderboard;
        job.findMin = numBefore;
        job.findMax = numAfter;
        job.callback = callback;
        LeaderboardJobs.Enqueue(job);

        return NumLeaderboardJobs;
    }

    #endregion Methods

    #region Helper Methods

    /// <summary>
    /// Ignored when UAlyticsRec.Cheating(false) is true or when the name is not in GameStats.
    /// Otherwise only intValue changes, whatever the stat's type, and the upload flag is raised.
    /// </summary>
    public static void SetStat(string statName, int statInt)
    {
        if (UAlyticsRec.Cheating(false))
            return;

        if (GameStats.ContainsKey(statName))
        {
            GameStats[statName].intValue = statInt;
            statsRequireUpload = true;
        }
    }

    /// <summary>
    /// Float counterpart, with the same two guards; it writes only floatValue.
    /// </summary>
    public static void SetStat(string statName, float statFloat)
    {
        if (UAlyticsRec.Cheating(false))
            return;

        if (GameStats.ContainsKey(statName))
        {
            GameStats[statName].floatValue = statFloat;
            statsRequireUpload = true;
        }
    }

    /// <summary>
    /// An unknown name returns -1, which can't be told apart from a stored -1.
    /// </summary>
    public static int GetStatInt(string statName)
    {
        return GameStats.ContainsKey(statName) ? GameStats[statName].intValue : -1;
    }

    /// <summary>
    /// Returns -1f for an unknown name, with the same ambiguity as GetStatInt.
    /// </summary>
    public static float GetStatFloat(string statName)
    {
        return GameStats.ContainsKey(statName) ? GameStats[statName].floatValue : -1f;
    }

    /// <summary>
    /// Looks the title up in GameAchievements and passes the record to the instance only if its
    /// local achieved flag is false; whether the flag then becomes true depends on the instance's
    /// UnlockAchievement.
    /// </summary>
    public static void UnlockAchievement(string name)
    {
        Debug.Log("UnlockAchievement: " + name);
        Achievement achievement;
        if (GameAchievements.TryGetValue(name, out achievement))
        {
            if (!achievement.achieved)
            {
                Debug.Log("Do Achievement Unlock: " + name + " : " + Instance?.ToString());
                Instance.UnlockAchievement(achievement);
            }
            else
            {
                Debug.Log("Achievement already unlocked");
            }
        }
        else
        {
            Debug.LogError("Couldn't find achievement " + name);
        }
    }

    /// <summary>
    /// Keys the entry by its title; Dictionary.Add throws if that title is already present.
    /// </summary>
    public static void AddAchievement(string name, string description, int point, Achievement.Level level, int xboxID, int ps4ID, string steamID)
    {
        GameAchievements.Add(name, new Achievement(name, description, point, level, xboxID, ps4ID, steamID));
    }

    /// <summary>
    /// Registers all 30 achievements, with xboxID and ps4ID running from 1 to 30 in this order;
    /// SetAchievementToAchievedByXboxID relies on these IDs being distinct.
    /// </summary>
    public static void SetupAchievements()
    {
        AddAchievement(AchTitle_SoleSurvivor, AchDescription_SoleSurvivor, 15, Achievement.Level.Bronze, 1, 1, StatsManager.AchSteam_SoleSurvivor);
        AddAchievement(AchTitle_BarBrawler, AchDescription_BarBrawler, 15, Achievement.Level.Bronze, 2, 2, StatsManager.AchSteam_BarBrawler);
        AddAchievement(AchTitle_BloodontheDanceFloor, AchDescription_BloodontheDanceFloor, 15, Achievement.Level.Bronze, 3, 3, StatsManager.AchSteam_BloodontheDanceFloor);
        AddAchievement(AchTitle_JailBreak, AchDescription_JailBreak, 15, Achievement.Level.Bronze, 4, 4, StatsManager.AchSteam_JailBreak);
        AddAchievement(AchTitle_SwabbedtheDeck, AchDescription_SwabbedtheDeck, 15, Achievement.Level.Bronze, 5, 5, StatsManager.AchSteam_SwabbedtheDeck);
        AddAchievement(AchTitle_RagTime, AchDescription_RagTime, 15, Achievement.Level.Bronze, 6, 6, StatsManager.AchSteam_RagTime);
        AddAchievement(AchTitle_ArenaChallenger, AchDescription_ArenaChallenger, 20, Achievement.Level.Bronze, 7, 7, StatsManager.AchSteam_ArenaChallenger);
        AddAchievement(AchTitle_ArenaGladiator, AchDescription_ArenaGladiator, 30, Achievement.Level.Silver, 8, 8, StatsManager.AchSteam_ArenaGladiator);
        AddAchievement(AchTitle_ArenaChampion, AchDescription_ArenaChampion, 80, Achievement.Level.Gold, 9, 9, StatsManager.AchSteam_ArenaChampion);
        AddAchievement(AchTitle_BikerBarSpeedrun, AchDescription_BikerBarSpeedrun, 30, Achievement.Level.Silver, 10, 10, StatsManager.AchSteam_BikerBarSpeedrun);
        AddAchievement(AchTitle_PrisonSpeedrun, AchDescription_PrisonSpeedrun, 30, Achievement.Level.Silver, 11, 11, StatsManager.AchSteam_PrisonSpeedrun);
        AddAchievement(AchTitle_SaloonSpeedrun, AchDescription_SaloonSpeedrun, 30, Achievement.Level.Silver, 12, 12, StatsManager.AchSteam_SaloonSpeedrun);
        AddAchievement(AchTitle_Arena1Speedrun, AchDescription_Arena1Speedrun, 30, Achievement.Level.Silver, 13, 13, StatsManager.AchSteam_Arena1Speedrun);
        AddAchievement(AchTitle_GoBeneath, AchDescription_GoBeneath, 15, Achievement.Level.Bronze, 14, 14, StatsManager.AchSteam_GoBeneath);
        AddAchievement(AchTitle_Inevitable, AchDescription_Inevitable, 15, Achievement.Level.Bronze, 15, 15, StatsManager.AchSteam_Inevitable);
        AddAchievement(AchTitle_Ally, AchDescription_Ally, 30, Achievement.Level.Silver, 16, 16, StatsManager.AchSteam_Ally);
        AddAchievement(AchTitle_Hunter, AchDescription_Hunter, 30, Achievement.Level.Silver, 17, 17, StatsManager.AchSteam_Hunter);
        AddAchievement(AchTitle_Upgrades, AchDescription_Upgrades, 20, Achievement.Level.Silver, 18, 18, StatsManager.AchSteam_Upgrades);
        AddAchievement(AchTitle_PoweredUp, AchDescription_PoweredUp, 30, Achievement.Level.Silver, 19, 19, StatsManager.AchSteam_PoweredUp);
        AddAchievement(AchTitle_Progress, AchDescription_Progress, 20, Achievement.Level.Bronze, 20, 20, StatsManager.AchSteam_Progress);
        AddAchievement(AchTitle_Archaeologist, AchDescription_Archaeologist, 20, Achievement.Level.Bronze, 21, 21, StatsManager.AchSteam_Archaeologist);
        AddAchievement(AchTitle_ResurrectThis, AchDescription_ResurrectThis, 80, Achievement.Level.Gold, 22, 22, StatsManager.AchSteam_ResurrectThis);
        AddAchievement(AchTitle_IntoAnotherDimension, AchDescription_IntoAnotherDimension, 20, Achievement.Level.Bronze, 23, 23, StatsManager.AchSteam_IntoAnotherDimension);
        AddAchievement(AchTitle_MurderIsland, AchDescription_MurderIsland, 80, Achievement.Level.Gold, 24, 24, StatsManager.AchSteam_MurderIsland);
        AddAchievement(AchTitle_GhostTrap, AchDescription_GhostTrap, 40, Achievement.Level.Silver, 25, 25, StatsManager.AchSteam_GhostTrap);
        AddAchievement(AchTitle_Exorcism, AchDescription_Exorcism, 40, Achievement.Level.Silver, 26, 26, StatsManager.AchSteam_Exorcism);
        AddAchievement(AchTitle_VirtualReality, AchDescription_VirtualReality, 20, Achievement.Level.Bronze, 27, 27, StatsManager.AchSteam_VirtualReality);
        AddAchievement(AchTitle_PostTraumaticMess, AchDescription_PostTraumaticMess, 80, Achievement.Level.Gold, 28, 28, StatsManager.AchSteam_PostTraumaticMess);
        AddAchievement(AchTitle_AncientBattlefield, AchDescription_AncientBattlefield, 20, Achievement.Level.Silver, 29, 29, StatsManager.AchSteam_AncientBattlefield);
        AddAchievement(AchTitle_Hero, AchDescription_Hero, 100, Achievement.Level.Gold, 30, 30, StatsManager.AchSteam_Hero);
    }

    /// <summary>
    /// Resets only the local achieved flags and sends nothing to the platform.
    /// </summary>
    public static void ClearAchievementStatus()
    {
        if (GameAchievements != null)
        {
            foreach (KeyValuePair<string, Achievement> pair in GameAchievements)
            {
                pair.Value.achieved = false;
            }
        }
    }

    /// <summary>
    /// Compares the decimal text of each xboxID and stops at the first hit: "8" marks Arena
    /// Gladiator, while "08" or an unknown id changes nothing.
    /// </summary>
    public static void SetAchievementToAchievedByXboxID(string xboxId)
    {
        if (GameAchievements != null)
        {
            foreach (KeyValuePair<string, Achievement> pair in GameAchievements)
            {
                if (pair.Value.xboxID.ToString() == xboxId)
                {
                    pair.Value.achieved = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Replays saved progress into unlocks, Arena challenges first and then each Beneath save slot.
    /// Every check runs for every slot, so an achievement earned in several slots is requested
    /// again each time, and UnlockAchievement skips it once its achieved flag is set.
    /// </summary>
    public static void CheckAchievementUnlocks()
    {
        Arena.CheckArenaChallengeAchievements();

        // Fixed at three slots, so SaveManager.BeneathSlotProgressions must have at least three
        // entries; a null slot is skipped.
        for (int i = 0; i < 3; ++i)
        {
            Beneath.PersistantProgression progress = SaveManager.BeneathSlotProgressions[i];
            if (progress != null)
            {
                // NumRuns of 1 unlocks Go Beneath only; 2 or more also unlocks Inevitable, because
                // the second test is nested inside the first.
                if (Beneath.GetSavedValueInt(Beneath.SavedValues.NumRuns, progress) > 0)
                {
                    // Go Beneath
                    UnlockAchievement(AchTitle_GoBeneath);

                    // Inevitable
                    if (Beneath.GetSavedValueInt(Beneath.SavedValues.NumRuns, progress) > 1)
                    {
                        UnlockAchievement(AchTitle_Inevitable);
                    }
                }

                // Ghost Trap, Exorcism and Ally each follow a single saved bool in this slot.
                if (Beneath.GetSavedValueBool(Beneath.SavedValues.DeathCaptured, progress) == true)
                {
                    // Ghost Trap
                    UnlockAchievement(AchTitle_GhostTrap);
                }

                if (Beneath.GetSavedValueBool(Beneath.SavedValues.AssholeKilled, progress) == true)
                {
                    // Exorcism
                    UnlockAchievement(AchTitle_Exorcism);
                }

                if (Beneath.GetSavedValueBool(Beneath.SavedValues.CaptiveSaved, progress) == true)
                {
                    // Ally
                    UnlockAchievement(AchTitle_Ally);
                }

                // Each area count above zero unlocks that area's achievement: CRY gives Progress,
                // RUI Archaeologist, ISL Into Another Dimension and TRI Virtual Reality.
                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesReachedCRY, progress) > 0)
                {
                    // Progress
                    UnlockAchievement(AchTitle_Progress);
                }

                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesReachedRUI, progress) > 0)
                {
                    // Archaeologist
                    UnlockAchievement(AchTitle_Archaeologist);
                }

                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesReachedISL, progress) > 0)
                {
                    // Into Another Dimension
                    UnlockAchievement(AchTitle_IntoAnotherDimension);
                }

                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesReachedTRI, progress) > 0)
                {
                    // Virtual Reality
                    UnlockAchievement(AchTitle_VirtualReality);
                }

                // All four counts must be positive in the same slot; reaching that area without
                // the first three bosses beaten does not unlock Ancient Battlefield.
                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesReachedFIR, progress) > 0 && 
                    Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss1, progress) > 0 &&
                    Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss2, progress) > 0 &&
                    Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss3, progress) > 0)
                {
                    // Ancient Battlefield
                    UnlockAchievement(AchTitle_AncientBattlefield);
                }

                // Boss counts 1 to 4 map to Resurrect This, Murder Island, Post-Traumatic Mess and
                // Hero, each checked on its own.
                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss1, progress) > 0)
                {
                    // Resurrect This
                    UnlockAchievement(AchTitle_ResurrectThis);
                }

                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss2, progress) > 0)
                {
                    // Murder Island
                    UnlockAchievement(AchTitle_MurderIsland);
                }

                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss3, progress) > 0)
                {
                    // Post-Traumatic Mess
                    UnlockAchievement(AchTitle_PostTraumaticMess);
                }

                if (Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss4, progress) > 0)
                {
                    // Hero
                    UnlockAchievement(AchTitle_Hero);
                }

                // Current shards, stored shards or bought shard upgrades above zero, any one of
                // them, unlock Hunter.
                if (Beneath.GetSavedValueInt(Beneath.SavedValues.CurrentShards, progress) > 0 ||
                    Beneath.GetSavedValueInt(Beneath.SavedValues.StoredShards, progress) > 0 ||
                    progress.numShardUpgrades > 0)
                {
                    // Hunter
                    UnlockAchievement(AchTitle_Hunter);
                }

                if (progress.numEnergyUpgrades > 0)
                {
                    // Upgrades
                    UnlockAchievement(AchTitle_Upgrades);
                }

                // Any one of the five class upgrades unlocks Powered Up; the || chain stops at the
                // first true check.
                if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassMauler, progress) ||
                    Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassNecromancer, progress) ||
                    Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassSorceror, progress) ||
                    Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassWraith, progress) ||
                    Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassGuardian, progress))
                {
                    // Powered Up
                    UnlockAchievement(AchTitle_PoweredUp);
                }
            }
        }
    }

    private static bool HasLoggedStats;

    private static float TimeUntilNextDebugLog = 1f;

    #endregion Helper Methods

    #region Abstract Methods

    /// <summary>
    /// Platform contract for the subclass. The static methods above call Setup, DownloadStats,
    /// UploadStats, both DoSetStat overloads, DoGetStatInt, DoGetStatFloat, UnlockAchievement and
    /// InstanceUpdate, and DoStoreStats treats the bool from UploadStats as upload success.
    /// </summary>
    public abstract void Start();
    protected abstract void Setup();
    protected abstract bool DownloadStats();
    protected abstract bool UploadStats();
    protected abstract void DoSetStat(string statName, int statInt);
    protected abstract void DoSetStat(string statName, float statFloat);
    protected abstract int DoGetStatInt(string statName);
    protected abstract float DoGetStatFloat(string statName);
    protected abstract void ProcessLeaderboardJobs();
    protected abstract void FindLeaderboard(string leaderboardName);
    protected abstract bool UploadLeaderboardScore(int score);
    protected abstract bool DownloadLeaderboardScores(int from, int to);
    protected abstract bool DownloadLeaderboardScoresAroundPlayer(int numBefore, int numAfter);
    protected abstract bool DownloadLeaderboardScoresFriends();
    public abstract void UnlockAchievement(Achievement achievement);
    protected abstract void InstanceUpdate();

    #endregion Abstract Methods

    #region Speed Run Stuff----------------------------------------
    public static void SetupActivities()
    {
    }

    /// <summary>
    /// Linear search by exact id: it returns true with the first match, or false with activity left
    /// null.
    /// </summary>
    public static bool GetActivity(string activityId, out Activity activity)
    {
        activity = null;
        for (int i = 0; i < Activities.Count; ++i)
        {
            if (Activities[i].activityId == activityId)
            {
                activity = Activities[i];
                return true;
            }
        }
        return false;
    }

    public static void ClearAllActivities()
    {
    }

    public static void SetActivitiesToCorrectState()
    {
    }

    private static void ResumeActivityWithParams(string activityId, string[] inProgressActivities, string[] completedActivities)
    {
    }

    public static void ActivityAvailabilityFullUpdate()
    {
    }

    public static void ActivityEnteredConstruct()
    {
    }

    public static void ActivityPursuerPortalOpened()
    {
    }

    public static void ActivityGiantMageDeath()
    {
    }

    public static void ActivityBloodyMassGrow()
    {
    }

    public static void ActivityJerkKilled()
    {
    }

    public static void ActivityPursuerCaptured()
    {
    }

    public static void ActivityArtifactPickedUp()
    {
    }

    public static void ActivityCheckBossFightStarted()
    {
    }

    public static void ActivityResetForNewRun()
    {
    }

    public static void ActivityCheckNewBeneathLevel()
    {
    }

    public static void CheckCompleteActivityLevel(string activityId, int area, int level, bool checkStart = true)
    {
    }

    public static void StartActivity(string activityId)
    {
    }

    public static void AbandonActivity(string activityId)
    {
    }

    public static bool CompleteActivity(string activityId)
    {
        return false;
    }

    public static void ActivityDebugLog()
    {
    }
    #endregion Speed Run Stuff-------------------------------------
}

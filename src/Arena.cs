/*
 * Runs a staged arena challenge in which each fight places traps on a 30-column floor grid and
 * sets up enemies, loose weapons, weather and crowd size. Start calls StartChallenge, which resets
 * the fight index and then calls BeginNextFight (advance the index and build the fight in
 * SetupFight) and StartWave (the Entrances coroutine fades in, closes the gates and starts
 * combat). On single player or host, Update ends the wave when all players or all enemies are
 * dead, and EndWave records stats and runs EndWaveRoutine, which either shows the final results or
 * clears the arena for BeginNextWave. In multiplayer the host broadcasts the challenge index,
 * fight index, timers and wave flags through SendArenaInfo, and clients mirror them in
 * SyncArenaChallengeInfo and report back when they have cleared a wave. The static fields and
 * Instance share this state with other classes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Pathfinding;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Rewired;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Cysharp.Threading.Tasks;

public class Arena : MonoBehaviour
{
	/// <summary>
	/// One animator list per CharacterFaction, five in all. AddCrowdMember fills them, SetupFight
	/// recreates them and DeleteCrowd destroys their objects. The crowd animation loops read all
	/// five lists without null checks, so they expect SetupFight to have created them.
	/// </summary>
	private List<Animator>[] crowdMembers = new List<Animator>[5];
	public GameObject crowdPrefab;

	public ArenaChallenge[] arenaChallenges;
	/// <summary>
	/// Static index into challenges, read in Awake before Start runs. SendArenaInfo sends it as a
	/// byte, with 255 standing for a negative value.
	/// </summary>
	public static int CurrentChallengeIndex;
	public Challenge currentChallenge;

	/// <summary>
	/// Backing store for CurrentFightIndex. The property and Awake create it on first use, so the
	/// first read returns 0.
	/// </summary>
	private static SecureInt SCurrentFightIndex;
	private static bool SCurrentFightIndexInit = false;
	/// <summary>
	/// Zero-based index into currentChallenge.fights. On single player or host, StartChallenge sets
	/// it to -1 so that the increment in BeginNextFight lands on 0. Enemy spawn IDs also encode it
	/// as CurrentFightIndex * 100 + enemy index.
	/// </summary>
	public static int CurrentFightIndex
	{
		get
		{
			if(!SCurrentFightIndexInit)
			{
				SCurrentFightIndexInit = true;
				SCurrentFightIndex = new SecureInt(0);
			}
			return SCurrentFightIndex.GetValue();
		}
		set
		{
			if(!SCurrentFightIndexInit)
			{
				SCurrentFightIndexInit = true;
				SCurrentFightIndex = new SecureInt(0);
			}
			SCurrentFightIndex.SetValue(value);
		}
	}
	public static int[] NumFightsInChallenge = new int[] { 10, 8, 7, 8, 9 };
	/// <summary>
	/// Update adds to both timers only while CombatStarted is true and the wave is not complete.
	/// BeginNextFight resets WaveTime for every fight, and Start resets TotalTime once. Clients
	/// overwrite both with the host's values.
	/// </summary>
	public static float WaveTime = 0f;
	public static float TotalTime = 0f;
	/// <summary>
	/// Set true at the end of Entrances, or by ForceStartWave on a client. Set false by Start and
	/// EndWave.
	/// </summary>
	public static bool CombatStarted = false;

	public ArenaChallenge testArenaChallenge;
	public ArenaChallenge[] challenges;
	public ArenaChallenge[] challengesSwitch;
    public string[] trapNames;
	public GameObject[] trapPrefabs;
    /// <summary>
    /// Lets the editor run testArenaChallenge from the component's context menu.
    /// </summary>
    [ContextMenu("Start Test Challenge")]
	private void StartTestChallenge( )
	{
		StartChallenge( testArenaChallenge.challenge );
	}

	/// <summary>
	/// One trap on the floor grid cell (positionX, positionZ). On single player or host, SetupFight
	/// copies activeTime to the Trap's timeToBeActive, inactiveTime to timeToActivate and
	/// startTimeOffset to nextStateProgress, and multiplies the prefab's own spinSpeed by
	/// spinSpeed.
	/// </summary>
	[Serializable]
	public class ChallengeTrap
	{
		public enum Type
		{
			GroundSpikes,
			SpikePillar,
			Blades,
            FirePit,
            DirectionFlameThrower
		}

		public Type type;
		public bool timer = true;
        public bool playSounds = true;

		public float inactiveTime = 10f;
		public float activeTime = 10f;
		public float spinSpeed = 1f;
		public int positionX;
		public int positionZ;
		public float rotation;
		public bool pressurePlate;
        public bool navmeshCut; // Should the trap have a navmesh cut that will block enemies from walking through it
        public float startTimeOffset;
	}

	/// <summary>
	/// When enemyType is Enemy.Type.None, SetupFight spawns the enemy at a computed start point
	/// using bodyType cast to Enemy.Type, and position only sets which way it faces. Otherwise
	/// position and rotation are used directly. type chooses the crowd type and, through
	/// SetupSettingsForEnemy, a default appearance.
	/// </summary>
	[Serializable]
	public class ChallengeEnemy
	{
		public enum Type
		{
			Random,
			Biker,
			BikerBoss,
			Boxer,
			Disco,
			DiscoBouncer,
			DiscoBoss,
			Prisoner,
			PrisonGuard,
            PrisonRiotGuard,
			MusclePrisoner,
			BigPrisoner,
			Pirate,
			PirateCaptain,
			DarkPirate,

			Blackbeard,

			Chef,
			Pimp,
			Cook,

			NUMTYPES
		}

        public Enemy.Type enemyType;
		public Type type;
		public Enemy.BodyType bodyType;
		public EnemyAppearance.EnumEnemyAppearance eAppearance;
		public Vector3 position;
		public Quaternion rotation;
		public EnemySettings enemySettings;
        public Enemy.EnemyInstanceSettings enemyInstanceSettings;
		public WeaponInfo weaponInfo;
		public WeaponInfo shieldInfo;
		public int faction;
		public bool noWalkout;
		public bool dontAttackPlayerFirst = true;
	}

		[Serializable]
	public class ChallengeWeapon
	{
		public WeaponInfo weaponInfo;
		public Vector3 position;
		public Quaternion rotation;
	}

	/// <summary>
	/// Challenge environmentMode 0 means day and any other value means rainy night. A fight's
	/// environmentMode changes the weather only when it is 0 or 1, so the default -1 keeps the
	/// current setting.
	/// </summary>
	[Serializable]
	public class Challenge
	{
		public int environmentMode = 0;
		[Serializable]
		public class Fight
		{
			/// <summary>
			/// Crowd size per section is floor(Lerp(unpopularCrowd, popularCrowd, popularity)). For
			/// example, 1 gives 12 and 0.5 gives floor(6.5) = 6.
			/// </summary>
			public float popularity = 1f;
			public int environmentMode = -1;
			/// <summary>
			/// SetupFight copies this into Level.Instance when the fight is built.
			/// </summary>
			public float pickRandomPersonFirstChance = 0.1f;
			public Vector3 playerStartPosition = new Vector3();
			public Quaternion playerStartRotation = Quaternion.identity;

			public List<ChallengeTrap> traps = new List<ChallengeTrap>();
			public List<ChallengeEnemy> enemies = new List<ChallengeEnemy>();
			public List<ChallengeWeapon> weapons = new List<ChallengeWeapon>();

			/// <summary>
			/// tileIndex encodes x * 30 + z, so 95 gives x = 3 and z = 5. Returns the earliest
			/// added trap on that cell, or null if there is none.
			/// </summary>
			public ChallengeTrap GetTrap( int tileIndex )
			{
				int x = tileIndex / 30;
				int z = tileIndex - x * 30;
				int count = traps.Count;
				for( int i = 0; i < count; i++ )
				{
					if( traps[i].positionX == x && traps[i].positionZ == z )
					{
						return traps[i];
					}
				}

				return null;
			}

			/// <summary>
			/// Removes only the earliest added trap on the cell, and does nothing if the cell is
			/// empty.
			/// </summary>
			public void RemoveTrap( int tileIndex )
			{
				int x = tileIndex / 30;
				int z = tileIndex - x * 30;
				int count = traps.Count;
				for( int i = 0; i < count; i++ )
				{
					if( traps[i].positionX == x && traps[i].positionZ == z )
					{
						traps.RemoveAt( i );
						return;
					}
				}
			}

			/// <summary>
			/// Adds a trap with per-type timing defaults, timer set to true and rotation 0. It does
			/// not check for an existing trap on the cell, and GetTrap and RemoveTrap act on the
			/// earliest added one.
			/// </summary>
			public void AddTrap( int tileIndex, ChallengeTrap.Type type )
			{
				int x = tileIndex / 30;
				int z = tileIndex - x * 30;

				ChallengeTrap newTrap = new ChallengeTrap();
				newTrap.positionX = x;
				newTrap.positionZ = z;
				newTrap.type = type;

				if( type == ChallengeTrap.Type.Blades )
				{
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 11.5f;
				}
                else if(type == ChallengeTrap.Type.DirectionFlameThrower)
                {
                    newTrap.inactiveTime = 5f;
                    newTrap.activeTime = 12.0f;
                }
				else if( type == ChallengeTrap.Type.GroundSpikes )
				{
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 2f;
				}
				else if( type == ChallengeTrap.Type.SpikePillar )
				{
					newTrap.inactiveTime = 5f;
					newTrap.activeTime = 10f;
				}
                else if(type == ChallengeTrap.Type.FirePit)
                {
                    newTrap.inactiveTime = 5f;
                    newTrap.activeTime = 5f;
                }

				traps.Add( newTrap );
			}
		}
		public List<Fight> fights = new List<Fight>();
	}

	/// <summary>
	/// Indexes crowdMembers; NUMTYPES gives the list count of five.
	/// </summary>
	public enum CharacterFaction
	{
		Biker,
		Disco,
		Prisoner,
		PrisonGuard,
		Pirate,

		NUMTYPES
	}

	/// <summary>
	/// Any type outside these groups falls back to Biker, including Random, Chef, Pimp, Cook and
	/// NUMTYPES.
	/// </summary>
	public static CharacterFaction GetFactionOfType( ChallengeEnemy.Type type )
	{
		CharacterFaction retVal = CharacterFaction.Biker;
		if( type == ChallengeEnemy.Type.Biker || type == ChallengeEnemy.Type.BikerBoss || type == ChallengeEnemy.Type.Boxer )
		{
			retVal = CharacterFaction.Biker;
		}
		else if( type == ChallengeEnemy.Type.Disco || type == ChallengeEnemy.Type.DiscoBoss || type == ChallengeEnemy.Type.DiscoBouncer )
		{
			retVal = CharacterFaction.Disco;
		}
		else if( type == ChallengeEnemy.Type.Prisoner || type == ChallengeEnemy.Type.MusclePrisoner || type == ChallengeEnemy.Type.BigPrisoner )
		{
			retVal = CharacterFaction.Prisoner;
		}
		else if( type == ChallengeEnemy.Type.PrisonGuard || type == ChallengeEnemy.Type.PrisonRiotGuard )
		{
			retVal = CharacterFaction.PrisonGuard;
		}
		else if( type == ChallengeEnemy.Type.Pirate || type == ChallengeEnemy.Type.PirateCaptain || type == ChallengeEnemy.Type.DarkPirate || type == ChallengeEnemy.Type.Blackbeard )
		{
			retVal = CharacterFaction.Pirate;
		}

		return retVal;
	}

	/// <summary>
	/// Animator state hashes. NumCrowdSitAnimations, NumCrowdClapAnimations and
	/// NumCrowdCheerAnimations are used as the exclusive upper bound for picking an index, so each
	/// must equal the length of its array.
	/// </summary>
	private static int[] CrowdSitAnimations = new int[]{
		Animator.StringToHash("SitA"), Animator.StringToHash("SitB"), Animator.StringToHash("SitC"), Animator.StringToHash("SitD")
	};

	private static int[] CrowdClapAnimations = new int[]{
		Animator.StringToHash("ClapA")
	};

	private static int[] CrowdCheerAnimations = new int[]{
		Animator.StringToHash("CheerA"), Animator.StringToHash("CheerB")
	};

    private const string SoundNameCrowdBigReaction = "CrowdBigReaction";
    private const string SoundNameCrowdSmallReaction = "CrowdSmallReaction";
    private const string SoundNameCrowdGlobalBigReaction = "CrowdGlobalBigReaction";
    private const int NumCrowdSitAnimations = 4;
    private const int NumCrowdClapAnimations = 1;
    private const int NumCrowdCheerAnimations = 2;

	/// <summary>
	/// Bounds of the per-section crowd size that fight popularity interpolates between.
	/// </summary>
	public const int unpopularCrowd = 1;
    public const int popularCrowd = 12;

	public ArenaGate[] arenaGates;

	public JALVIRIOSoundSource musicSource;
	public JALVIRIOSoundSource[] bigCrowdSounds;
	public JALVIRIOSoundSource[] smallCrowdSounds;
    public JALVIRIOSoundSource[] bigCrowdGlobalSounds;
	/// <summary>
	/// Real-time stamps of the last small and big reaction, used with MinSmallCheerTime and
	/// MinBigCheerTime to limit how often each plays.
	/// </summary>
	private float smallCheerTime = 0f;
	private float bigCheerTime = 0f;
	private const float MinSmallCheerTime = 5f;
	private const float MinBigCheerTime = 7f;

	/// <summary>
	/// The senator loops index senators[0..2], so that array needs at least three entries.
	/// </summary>
	private const int NumSenators = 3;
	public Animator[] senators;

	/// <summary>
	/// True from EndWave until BeginNextFight. It stops Update from ending the same wave twice and
	/// stops the timers, and the host sends it to clients as waveFinished.
	/// </summary>
	bool waveComplete = false;

	/// <summary>
	/// Sized in SetupFight to the fight's enemy count. SetupEnemy fills a slot as each spawned
	/// enemy is set up, and AreAllEnemiesDead and Entrances read it.
	/// </summary>
	Enemy[] enemies;

	/// <summary>
	/// Makes the switch to Combat2 music happen at most once per wave.
	/// </summary>
	bool hasSetCombat2State = false;
	public GameObject statsObject;

	public FinalMenuLeaderboardUI leaderboardUI;

	public ArenaCrowdMaterials arenaCrowdMaterials;

	/// <summary>
	/// Client copies of the host's indices. Starting at 255 makes the first host message always
	/// differ, so it always starts the challenge. clientEndingWave is true from EndWave until
	/// EndWaveRoutine finishes, and clientSkipEndWave cuts that routine's waits short once the host
	/// has moved on.
	/// </summary>
	byte clientChallengeIndex = byte.MaxValue;
	byte clientCurrentFightIndex = byte.MaxValue;
    bool clientEndingWave = false;
	bool clientSkipEndWave = false;
	/// <summary>
	/// Read once in Awake. Update runs host logic only if this instance did not start as a client,
	/// whatever the network state reads later.
	/// </summary>
	bool wasMultiplayerAndNotHost = false;
	/// <summary>
	/// Host count of players that have cleared the wave: one for its own EndWaveRoutine plus one
	/// per waveFinished message from a client. Update resets it right after calling EndWave, and
	/// the host's own increment still counts because EndWaveRoutine yields before doing anything.
	/// Entrances waits for it to reach numPlayers.
	/// </summary>
	int numPlayersUnloadedWave = 0;

	TNet.TNObject tnObject;
	public static Arena Instance;

	/// <summary>
	/// Picks the challenge from the static index before Start runs and registers Instance for the
	/// static cheer helpers. The leaderboard stays non-interactive until LeaderboardsRoutine
	/// enables it.
	/// </summary>
	void Awake() 
	{
		this.currentChallenge = this.challenges[Arena.CurrentChallengeIndex].challenge;
        if(!SCurrentFightIndexInit)
		{
			SCurrentFightIndexInit = true;
			SCurrentFightIndex = new SecureInt(0);
        }
		this.tnObject = base.GetComponent<TNet.TNObject>();
		Arena.Instance = this;
		wasMultiplayerAndNotHost = NetworkManager.IsMultiplayerAndNotHost;

		if( leaderboardUI && leaderboardUI.GetComponent<CanvasGroup>() )
		{
			leaderboardUI.GetComponent<CanvasGroup>().interactable = false;
			leaderboardUI.GetComponent<CanvasGroup>().blocksRaycasts = false;
		}
	}

	void OnDestroy()
	{
		// Clearing Instance makes SmallCheer and BigCheer fall back to EndlessArena.
		Arena.Instance = null;
	}

	/// <summary>
	/// Static, so the 0.2 s limit on stings applies across arena instances.
	/// </summary>
	private static float LastArenaSting = 0f;
	private const float ArenaStingFrequency = 0.2f;
	private const string SoundArenaSting = "ArenaSting";
    private static string[] ArenaStringParams = new string[] {"HealthRemain"}; 
    private static float[] ArenaStringParamValues = new float[1];

	/// <summary>
	/// Sends the reaction to whichever arena exists, and does nothing if neither exists.
	/// </summary>
	public static void SmallCheer( )
	{
		if( Arena.Instance )
		{
			Arena.Instance.SmallCrowdReaction( );
		}
		else if( EndlessArena.Instance )
		{
			EndlessArena.Instance.SmallCrowdReaction( );
		}
	}

	public static void BigCheer( )
	{
		if( Arena.Instance )
		{
			Arena.Instance.FullBigCrowdReacton( );
		}
		else if( EndlessArena.Instance )
		{
			EndlessArena.Instance.FullBigCrowdReaction( );
		}
	}

    /// <summary>
    /// Plays at most once per 0.2 s of game time and passes the enemy health percentage as the
    /// HealthRemain parameter. The shared value array is overwritten on every play.
    /// </summary>
    public static void ArenaSting( float enemyHeathPercent )
	{
        if(Time.time > Arena.LastArenaSting + ArenaStingFrequency)
        {
            Arena.LastArenaSting = Time.time;
            Arena.ArenaStringParamValues[0] = enemyHeathPercent;
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundArenaSting), CameraManager.GetCameraPosition(), null, true,Arena.ArenaStringParams,Arena.ArenaStringParamValues );
        }
	}

    /// <summary>
    /// Coroutine: sets the fade target to 1, the value EndWaveRoutine also sets before clearing the
    /// arena and which Entrances returns to 0 once the wave is ready. Gates snap open and combat is
    /// marked as not started. Only single player or host start the challenge; clients wait for the
    /// host's first SyncArenaChallengeInfo.
    /// </summary>
    private IEnumerator Start()
	{
		WaveTime = 0f;
		TotalTime = 0f;
		FadeScreen.CrossFadeTarget = 1f;
		for( int i = 0; i < arenaGates.Length; i++ )
		{
			arenaGates[i].SnapOpen();
		}
		CombatStarted = false;

        yield return null;

		FadeScreen.CrossFadeTarget = 1f;

		if( NetworkManager.IsSinglePlayerOrHost )
        {
            if(NetworkManager.IsMultiplayer)
            {
                // Gives clients 1.5 s before the host starts the challenge and sends the first
                // state.
                yield return new WaitForSeconds(1.5f);
            }

			// Awake normally sets currentChallenge; testArenaChallenge is the fallback.
			if(currentChallenge != null)
			{
            	StartChallenge(currentChallenge);
			}
			else
			{
				StartChallenge(testArenaChallenge.challenge);
			}
			// Sent after StartChallenge so clients receive fight index 0 rather than -1.
			SendArenaInfo(false);
        }
	}

	/// <summary>
	/// trapNames and trapPrefabs are parallel arrays. Returns the prefab for the first matching
	/// name, or null if no name matches.
	/// </summary>
	public GameObject GetTrapPrefab(string trapName)
	{
		for(int i = 0; i < trapNames.Length; i++)
		{
			if(trapName == trapNames[i])
			{
				return trapPrefabs[i];
			}
		}

		return null;
	}

	/// <summary>
	/// On single player or host, the index goes to -1 and BeginNextFight raises it to 0. On a
	/// client, SyncArenaChallengeInfo has already set the host's index and BeginNextFight leaves it
	/// unchanged, so the client builds the host's current fight. Needs an ArenaChallengeIcons
	/// object in the scene.
	/// </summary>
	public void StartChallenge( Challenge challenge )
	{
		DifficultyManager.SetMode(true);
		currentChallenge = challenge;

		if( currentChallenge.environmentMode == 0 )
		{
			this.GetComponent<ArenaEnvironment>().SetToDay();
		}
		else
		{
			this.GetComponent<ArenaEnvironment>().SetToRainyNight();
		}

		if( NetworkManager.IsSinglePlayerOrHost )
		{
			Arena.CurrentFightIndex = -1;
		}

		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
		icons.challenge = challenge;
		icons.Setup();

        BeginNextFight();
        icons.StartWaveAnimation( Arena.CurrentFightIndex );
		StartWave();
	}

	/// <summary>
	/// Returns true only on single player or host. The wave counts as cleared when every living
	/// enemy is in SpecialFriendlyFaction, or when all enemies are dead. For example, [dead, alive
	/// friendly] gives noneTouchable false and noneLeft true, so the result is true. A null array
	/// gives false, and an empty array gives true at once.
	/// </summary>
	bool AreAllEnemiesDead()
	{
		bool retVal = false;
		if( NetworkManager.IsSinglePlayerOrHost )
		{
			bool noneLeft = true;
			bool noneTouchable = true;
			if( enemies != null )
			{
				for( int i = 0, count = enemies.Length; i < count; i++ )
				{
					if( !enemies[i].isDead )
					{
						noneTouchable = false;
                        if(enemies[i].faction != CharacterManager.SpecialFriendlyFaction)
                        {
				    		noneLeft = false;
						    break;
                        }
					}
				}
			}
            else
            {
                noneTouchable = false;
				noneLeft = false;
            }

			retVal = noneLeft || noneTouchable;
		}

		return retVal;
	}

	/// <summary>
	/// The index arrives straight from the network byte and is used without a range check.
	/// </summary>
	Challenge GetChallenge(int challengeIndex)
	{
		return challenges[challengeIndex].challenge;
	}

	/// <summary>
	/// The host sends the full state to the others, mapping negative indices to 255. A client
	/// always sends the same fixed message with waveFinished true, and the host counts each one it
	/// receives as a player that has cleared the wave.
	/// </summary>
	void SendArenaInfo( bool sendWaveStarted = false )
	{
		if( NetworkManager.IsMultiplayerAndHost )
		{
			NetworkManager.Instance.TNObjectSendMessage( true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_ArenaSettings, Arena.CurrentChallengeIndex >= 0 ? (byte)Arena.CurrentChallengeIndex : (byte)255, Arena.CurrentFightIndex >= 0 ? (byte)Arena.CurrentFightIndex : (byte)255, Arena.WaveTime, Arena.TotalTime, this.waveComplete, sendWaveStarted );
		}
		else if( NetworkManager.IsMultiplayerAndNotHost )
		{
			NetworkManager.Instance.TNObjectSendMessage( true, NetworkManager.SendTarget.Host, false, null, this.tnObject, PTTRNet.RFC_ArenaSettings, (byte)0, (byte)0, 0f, 0f, true, false );
		}
	}

	/// <summary>
	/// On the host, this only counts cleared waves. On a client, waveStarted triggers the
	/// ForceStartWave fallback. Otherwise a new challenge index starts that challenge at the host's
	/// fight. The same challenge with a different, unfinished fight sets the skip flag and begins
	/// the next wave; for example, stored fight 2 with host fight 3 jumps to fight 3. After that,
	/// the timers are copied and a finish reported by the host ends the local wave.
	/// </summary>
	[TNet.RFC(PTTRNet.RFC_ArenaSettings)]
	void SyncArenaChallengeInfo(byte challengeIndex, byte waveIndex, float waveTime, float totalTime, bool waveFinished, bool waveStarted)
	{
		if(NetworkManager.IsMultiplayerAndHost)
		{
			if( waveFinished )
			{
				this.numPlayersUnloadedWave++;
			}
		}
		else
		{
			if(waveStarted)
			{
				StartCoroutine(ForceStartWave());
			}
            else
            {
				if(clientChallengeIndex != challengeIndex)
				{
					clientChallengeIndex = challengeIndex;
					clientCurrentFightIndex = waveIndex;
					musicSource.FMODSetParameter("wave", ((float)waveIndex + 1));
					Arena.CurrentFightIndex = clientCurrentFightIndex;
					StartChallenge(GetChallenge(challengeIndex));
				}
				else if(clientCurrentFightIndex != waveIndex && !waveFinished)
				{
					clientSkipEndWave = true;
					clientCurrentFightIndex = waveIndex;
					musicSource.FMODSetParameter("wave", ((float)waveIndex + 1));
					Arena.CurrentFightIndex = clientCurrentFightIndex;
					BeginNextWave();
				}

				WaveTime = waveTime;
				TotalTime = totalTime;

				if(!this.waveComplete && waveFinished)
				{
					EntityManager.StopCombat();
					GameManager.ArenaEnd = true;
					this.clientSkipEndWave = false;
					EndWave();
				}
            }
		}
	}

	/// <summary>
	/// Fallback for a client: if after 3 s it is still ending the wave, has no control and the
	/// screen has not faded in, it applies the same end state as the end of Entrances at once.
	/// </summary>
	private IEnumerator ForceStartWave()
	{
		yield return new WaitForSeconds(3f);
		if(this.clientEndingWave && !PTTRPlayer.CanControl && FadeScreen.CrossFadeTarget != 0f)
		{
            Debug.Log( "Force start wave" );
			StopCoroutine(Entrances());
			FadeScreen.CrossFadeTarget = 0f;
			EntityManager.MainPlayer.SetRotation(currentChallenge.fights[Arena.CurrentFightIndex].playerStartRotation);
			FindObjectOfType<ArenaChallengeIcons>().BlackBarsOut();
			PTTRPlayer.CanControl = true;
			CombatStarted = true;
			PTTRMusicManager.SetState(PTTRMusicManager.State.Combat1);
			for( int i = 0; i < arenaGates.Length; i++ )
			{
				arenaGates[i].Close();
			}
			EntityManager.MainPlayer.SetSpecial(0f);
			this.clientEndingWave = false;
			this.clientSkipEndWave = false;
		}
	}

    /// <summary>
    /// Only single player, or a host that did not start as a client, decides when a wave ends.
    /// Ending the wave broadcasts waveFinished to clients. Combat2 music starts once, when one
    /// enemy remains.
    /// </summary>
    void Update()
    {
        if(NetworkManager.IsSinglePlayerOrHost && !this.wasMultiplayerAndNotHost)
        {
            if(!this.waveComplete)
            {
                if( GameManager.AllDead || AreAllEnemiesDead() )
                {
                    EntityManager.StopCombat();
                    GameManager.ArenaEnd = true;
                    EndWave();
					this.numPlayersUnloadedWave = 0;
					SendArenaInfo(false);
                }
            }
            if( !this.waveComplete && CombatStarted )
            {
				Arena.WaveTime += Time.deltaTime;
				Arena.TotalTime += Time.deltaTime;
				if( !hasSetCombat2State && LevelProgression.EnemiesRemaining == 1 )
				{
					hasSetCombat2State = true;
					PTTRMusicManager.SetState( PTTRMusicManager.State.Combat2 );
				}
            }
        }
    }

	/// <summary>
	/// Limited by real time, so time scale does not affect it. With the last reaction at 10 s, a
	/// call at 14 s is skipped because 14 - 5 is not greater than 10, and a call at 15.1 s plays.
	/// Without FMOD, each source fades in with a random delay and start offset so they do not play
	/// in sync.
	/// </summary>
	[ContextMenu( "Small Crowd Reaction" )]
	public void SmallCrowdReaction()
	{
		float t = Time.realtimeSinceStartup;
		if( t - MinSmallCheerTime > smallCheerTime )
		{
			smallCheerTime = t;
			SoundLibrary.Sound realSound = SoundLibrary.GetSound(SoundNameCrowdSmallReaction);
			for( int i = 0, count = smallCrowdSounds.Length; i < count; i++ )
			{
				if(realSound.hasFmod)
				{
					smallCrowdSounds[i].Play(realSound, 1.0f);
				}
				else
				{
					smallCrowdSounds[i].FadeIn( realSound, UnityEngine.Random.Range( 0f, 0.3f ), 0f, 1f, false, UnityEngine.Random.Range( 0.2f, 0.5f ) );
					smallCrowdSounds[i].SetPlayTime( UnityEngine.Random.Range( 0f, 2f ) );
				}
			}

			// A 0.05 cheer share makes most of the crowd clap. The crowd then sits back down
			// between 3 s and 8 s later.
			CrowdGlobalReactionAnimation( UnityEngine.Random.Range(0.3f, 0.6f), 0.05f );
			StartCoroutine( CrowdSitRoutine( 3f, 8f ) );
		}
	}

	/// <summary>
	/// Not limited itself; FullBigCrowdReacton is its only caller here and applies the 7 s limit.
	/// </summary>
	private void BigCrowdReaction()
	{
		SoundLibrary.Sound realSound = SoundLibrary.GetSound(SoundNameCrowdBigReaction);
		for(int i = 0, count = bigCrowdSounds.Length; i < count; i++)
		{
			if(realSound.hasFmod)
			{
				bigCrowdSounds[i].Play(realSound, 1.0f);
			}
			else
			{
				bigCrowdSounds[i].FadeIn( realSound, UnityEngine.Random.Range(0f, 0.3f), 0f, 1f, false, UnityEngine.Random.Range(0.2f, 0.5f));
				bigCrowdSounds[i].SetPlayTime(UnityEngine.Random.Range(0f, 2f));
			}
		}
	}

    private void BigCrowdGlobalReaction()
	{
		SoundLibrary.Sound realSound = SoundLibrary.GetSound(SoundNameCrowdGlobalBigReaction);
		for(int i = 0, count = bigCrowdGlobalSounds.Length; i < count; i++)
		{
			if(realSound.hasFmod)
			{
				bigCrowdGlobalSounds[i].Play(realSound, 1.0f);
			}
			else
			{
				bigCrowdGlobalSounds[i].FadeIn( realSound, UnityEngine.Random.Range( 0f, 0.3f ), 0f, 0.8f, false, UnityEngine.Random.Range( 0.3f, 0.5f ) );
				bigCrowdGlobalSounds[i].SetPlayTime( UnityEngine.Random.Range( 0f, 2f ) );
			}
		}
	}
    
	/// <summary>
	/// Limited to once per 7 s of real time. Plays local and global crowd sounds, makes about 90%
	/// of the crowd cheer, lets senators clap, and sits the crowd back down over 5 to 8.5 s.
	/// </summary>
	[ContextMenu( "Full Big Crowd Reaction" )]
	public void FullBigCrowdReacton()
	{
		float t = Time.realtimeSinceStartup;
		if( t - MinBigCheerTime > bigCheerTime )
		{
			bigCheerTime = t;
			BigCrowdReaction();
			BigCrowdGlobalReaction();
			CrowdGlobalReactionAnimation( UnityEngine.Random.Range(0.25f, 0.4f), 0.9f );
			StartCoroutine( CrowdSitRoutine( 5f, 8.5f ) );
		}
	}

	/// <summary>
	/// Destroys every crowd object and replaces the array with five empty (null) slots. The crowd
	/// animation methods need these lists, which SetupFight recreates right after calling this.
	/// </summary>
	private void DeleteCrowd()
	{
		for( int i = 0, count = (int)CharacterFaction.NUMTYPES; i < count; i++ )
		{
			if( crowdMembers[i] != null )
			{
				for( int j = 0, count2 = crowdMembers[i].Count; j < count2; j++ )
				{
					if( crowdMembers[i][j] )
					{
						Destroy( crowdMembers[i][j].gameObject );
					}
				}
			}
		}
		crowdMembers = new List<Animator>[5];
	}

	/// <summary>
	/// Each member cheers with probability bigReactionAmount and claps otherwise, starting at a
	/// random normalised time so the crowd moves out of step. For example, 0.05 makes about one in
	/// twenty cheer. Senators clap only when bigReactionAmount is at least 0.9, each with a 40%
	/// chance.
	/// </summary>
	public void CrowdGlobalReactionAnimation( float crossFadeTime, float bigReactionAmount )
	{
		for( int i = 0, count = (int)CharacterFaction.NUMTYPES; i < count; i++ )
		{
			List<Animator> members = crowdMembers[i];
			for( int j = 0, count2 = members.Count; j < count2; j++ )
			{
				if( UnityEngine.Random.value <= bigReactionAmount )
				{
					members[j].CrossFade( CrowdCheerAnimations[UnityEngine.Random.Range( 0, NumCrowdCheerAnimations )], crossFadeTime, 0, UnityEngine.Random.value );
				}
				else
				{
					members[j].CrossFade( CrowdClapAnimations[UnityEngine.Random.Range( 0, NumCrowdClapAnimations )], crossFadeTime, 0, UnityEngine.Random.value );
				}
			}
		}

		for( int i = 0; i < NumSenators; i++ )
		{
			if( bigReactionAmount >= 0.9f && UnityEngine.Random.value < 0.4f )
			{
				senators[i].CrossFade( CrowdClapAnimations[UnityEngine.Random.Range( 0, NumCrowdClapAnimations )], crossFadeTime, 0, UnityEngine.Random.value );
			}
		}
	}

	/// <summary>
	/// Records the current members and gives each one a random sit time in [min, max]. After min
	/// seconds the senators sit; after that, each member sits once its time has passed and is
	/// marked -1 so it fires only once. Time uses deltaTime, so time scale stretches the routine.
	/// Overlapping calls run on their own.
	/// </summary>
	private IEnumerator CrowdSitRoutine( float min, float max)
	{
		List<Animator> animators = new List<Animator>();
		List<float> times = new List<float>();
		int numMembers = 0;
		for( int i = 0, count = (int)CharacterFaction.NUMTYPES; i < count; i++ )
		{
			List<Animator> members = crowdMembers[i];
			for( int j = 0, count2 = members.Count; j < count2; j++ )
			{
				animators.Add( members[j] );
				times.Add( UnityEngine.Random.Range( min, max ) );
				numMembers++;
			}
		}

		float t = 0f;
		while( t < min )
		{
			t += Time.deltaTime;
			yield return null;
		}

		for( int i = 0; i < NumSenators; i++ )
		{
			if( animators[i] == null )
			{
				break;
			}
			senators[i].CrossFade( CrowdSitAnimations[UnityEngine.Random.Range( 0, NumCrowdSitAnimations )], UnityEngine.Random.Range( 0.4f, 1.4f ), 0, UnityEngine.Random.value );
		}

		while( t < max )
		{
			t += Time.deltaTime;
			for( int i = 0; i < numMembers; i++ )
			{
				if( times[i] >= 0f && times[i] <= t )
				{
					times[i] = -1f;
					if( animators[i] == null )
					{
						break;
					}
					animators[i].CrossFade( CrowdSitAnimations[UnityEngine.Random.Range( 0, NumCrowdSitAnimations )], UnityEngine.Random.Range( 0.4f, 1.4f ), 0, UnityEngine.Random.value );
				}
			}

			yield return null;
		}
	}

    /// <summary>
    /// Three outcomes. If everyone died, progress is recorded as the current index; dying on the
    /// fourth fight (index 3) records 3. On the last fight, best time and full progress are
    /// recorded, achievements are checked, the leaderboard is shown and everything is killed. On
    /// any other fight, progress is the current index. Stats are recorded only in single player and
    /// use one-based challenge numbers.
    /// </summary>
    [ContextMenu("End Wave")]
	public void EndWave()
	{
		this.clientEndingWave = true;

		JALVIRIOSoundManager.StartWaveCompleteSnapshot();
		this.waveComplete = true;
		Arena.CombatStarted = false;
		hasSetCombat2State = false;
		bool died = false;
		// True once the index reaches the last fight. For example, with 8 fights, index 7 finishes
		// the challenge.
		bool finishedChallenge = Arena.CurrentFightIndex >= currentChallenge.fights.Count - 1;

		if(EntityManager.MainPlayer)
		{
			EntityManager.MainPlayer.StopAllPowerSounds();
		}
		else
		{
			JALVIRIOSoundManager.StopPowerChaosSnapshot();
			JALVIRIOSoundManager.StopPowerSpeedSnapshot();
			JALVIRIOSoundManager.StopPowerBerserkSnapshot();
			JALVIRIOSoundManager.StopPowerSmiteSnapshot();
			JALVIRIOSoundManager.StopPowerShockwaveSnapshot();
			
		}

		FullBigCrowdReacton();
		TimeScaleManager.DesiredTimeScale = 1f;
		if( GameManager.AllDead )
		{
			if(Arena.CurrentFightIndex >= 0)
			{
				if (NetworkManager.IsSinglePlayer)
				{
					Debug.Log("Died in the Arena on wave " + (Arena.CurrentFightIndex+1) + ". Attempting progress stat set to wave " + Arena.CurrentFightIndex);
					Stats.SetProgressStatForChallengeIfImproved( Arena.CurrentChallengeIndex + 1, Arena.CurrentFightIndex );
				}
			}
			else
			{
				Debug.Log("Died in the Arena on wave " + (Arena.CurrentFightIndex+1));
			}
			died = true;

			PTTRMusicManager.SetState( PTTRMusicManager.State.Death );
			JALVIRIOSoundManager.StartGameOverSnapshot();
		}
		else if( finishedChallenge )
		{
		    if( NetworkManager.IsSinglePlayer )
            {
                Stats.SetTimeStatForChallengeIfImproved( Arena.CurrentChallengeIndex + 1, Arena.TotalTime );
				Stats.SetProgressStatForChallengeIfImproved( Arena.CurrentChallengeIndex + 1, currentChallenge.fights.Count );

                // The first challenge earns the speedrun achievement when combat time is at most
                // 570 seconds (9.5 minutes).
                if( Arena.CurrentChallengeIndex == 0 && GameManager.LevelTimeInCombat <= 9.5f * 60f )
                {
                    StatsManager.UnlockAchievement( "Arena 1 Speedrun" );
                }

                CheckArenaChallengeAchievements();

                leaderboardUI.SetDisplayType( FinalMenuLeaderboardUI.DisplayType.Player );
                if(!GameManager.IsEndlessArena)
                {
                    leaderboardUI.ShowLeaderboardForArenaChallenge(Arena.CurrentChallengeIndex + 1);
                }
                else
                {
                    leaderboardUI.ShowLeaderboardForEndlessArena();
                }
                CharacterManager.KillEverything();
            }
			PTTRMusicManager.SetState( PTTRMusicManager.State.Success );
		}
		else if(Arena.CurrentFightIndex >= 0)
        {
			if( NetworkManager.IsSinglePlayer )
			{
				Stats.SetProgressStatForChallengeIfImproved( Arena.CurrentChallengeIndex + 1, Arena.CurrentFightIndex );
			}
			
			if(PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Success)
			{
				PTTRMusicManager.SetState( PTTRMusicManager.State.Transition );
			}
		}
		else if(PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Success)
		{
			PTTRMusicManager.SetState( PTTRMusicManager.State.Transition );
		}
		
		// Black bars come in only when another fight follows.
		if( !died && !finishedChallenge )
		{
			FindObjectOfType<ArenaChallengeIcons>().BlackBarsIn();
		}
		StartCoroutine(EndWaveRoutine(died));
	}

	/// <summary>
	/// Counts completed challenges among numbers 1 to 5 and unlocks achievements at 1, 3 and 5
	/// completions. For example, 3 completed unlocks both Arena Challenger and Arena Gladiator.
	/// </summary>
	public static void CheckArenaChallengeAchievements()
	{
		int numFinishedChallenges = 0;
		if( Stats.HasCompletedArenaChallenge( 1 ) )
		{
			numFinishedChallenges++;
		}
		if( Stats.HasCompletedArenaChallenge( 2 ) )
		{
			numFinishedChallenges++;
		}
		if( Stats.HasCompletedArenaChallenge( 3 ) )
		{
			numFinishedChallenges++;
		}
		if( Stats.HasCompletedArenaChallenge( 4 ) )
		{
			numFinishedChallenges++;
		}
		if( Stats.HasCompletedArenaChallenge( 5 ) )
		{
			numFinishedChallenges++;
		}

		if( numFinishedChallenges >= 1 )
		{
			StatsManager.UnlockAchievement( "Arena Challenger" );
		}
		if( numFinishedChallenges >= 3 )
		{
			StatsManager.UnlockAchievement( "Arena Gladiator" );
		}
		if( numFinishedChallenges >= 5 )
		{
			StatsManager.UnlockAchievement( "Arena Champion" );
		}
	}

	/// <summary>
	/// Runs only when Steam is initialised in single player. After 1 s it makes the leaderboard
	/// interactive. While the component is enabled it cycles display types 2, 0, 1, 2 and so on:
	/// fade in over 1 s with alpha t squared, hold for 5 s, then fade out. When SetDisplayType
	/// returns true, the board is reloaded.
	/// </summary>
	private IEnumerator LeaderboardsRoutine()
	{
		if( SteamManager.Initialized && NetworkManager.IsSinglePlayer )
		{
			float t = 0f;
			while( t < 1f )
			{
				t += Time.deltaTime;

				yield return null;
			}

			leaderboardUI.GetComponent<CanvasGroup>().interactable = true;
			leaderboardUI.GetComponent<CanvasGroup>().blocksRaycasts = true;

			int displayType = 2;
			while( enabled )
			{
				if( leaderboardUI.SetDisplayType( (FinalMenuLeaderboardUI.DisplayType)displayType ) )
				{
					if(!GameManager.IsEndlessArena)
					{
						leaderboardUI.ShowLeaderboardForArenaChallenge(Arena.CurrentChallengeIndex + 1);
					}
					else
					{
						leaderboardUI.ShowLeaderboardForEndlessArena();
					}
				}

				t = 0f;
				while( t < 1f )
				{
					t = Mathf.Min( 1f, t + Time.deltaTime );
					leaderboardUI.GetComponent<CanvasGroup>().alpha = t * t;

					yield return null;
				}

				t = 0f;
				while( t < 5f )
				{
					t += Time.deltaTime;
					yield return null;
				}

				t = 1f;
				while( t > 0f )
				{
					t = Mathf.Max( 0f, t - Time.deltaTime );
					leaderboardUI.GetComponent<CanvasGroup>().alpha = t * t;
					yield return null;
				}

				if( ++displayType > 2 )
				{
					displayType = 0;
				}
			}
		}
	}

	/// <summary>
	/// Removes player control, pauses (2 s on host, 1 s on client), then plays the cleared or
	/// failed sound. A death or the end of the challenge shows the final stats and leaderboards,
	/// with the camera routine only on success. Otherwise it waits, fades out, waits again, then
	/// clears the arena. Every wait stops early once clientSkipEndWave is set.
	/// </summary>
	private IEnumerator EndWaveRoutine(bool died)
	{
		yield return null;
		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
		PTTRPlayer.CanControl = false;
		float t = NetworkManager.IsSinglePlayerOrHost ? 2f : 1f;
		while( t > 0f && !clientSkipEndWave )
		{
			t -= Time.deltaTime;
			yield return null;
		}
		if(!died)
		{
			JALVIRIOSoundManager.PlayOneShot2D("ArenaWaveCleared", CameraManager.GetCameraPosition(), JALVIRIOSoundManager.SoundType.Effect);
        }
		else
        {
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ArenaWaveFailed"), CameraManager.GetCameraPosition());
        }

		LevelMusic.SetMusicType( LevelMusic.MusicType.PreCombat );

		icons.skipEndWaveRoutine = clientSkipEndWave;
		icons.EndWaveAnimation( Arena.CurrentFightIndex + 1 );

		bool finishedChallenge = Arena.CurrentFightIndex >= currentChallenge.fights.Count - 1;
		if( GameManager.AllDead | finishedChallenge )
		{
			statsObject.GetComponent<ArenaStatsUI>().Show( true, finishedChallenge );
			if(LevelProgression.Instance && !died)
			{
				CameraManager.RemovePhysicsFromCamera();
				LevelProgression.Instance.StartEndCameraRoutine();
			}
			StartCoroutine( LeaderboardsRoutine() );
		}
		else
		{
			t = NetworkManager.IsSinglePlayerOrHost ? 3f : 2f;
			while( t > 0f && !clientSkipEndWave )
			{
				t -= Time.deltaTime;
				yield return null;
			}

			FadeScreen.CrossFadeTarget = 1f;
			t = NetworkManager.IsSinglePlayerOrHost ? 3f : 2f;
			while( t > 0f && !clientSkipEndWave )
			{
				t -= Time.deltaTime;
				yield return null;
			}

			// A local array, separate from the enemies field. Enemies are queued on
			// EnemyManager.EnemiesToDestroy rather than destroyed here.
			Enemy[] enemies = FindObjectsOfType<Enemy>();
			for( int i = 0, count = enemies.Length; i < count; i++ )
			{
				enemies[i].ClearArenaStuff();
				EnemyManager.EnemiesToDestroy.Add( enemies[i] );
			}
			yield return null;

			VoxelElement[] voxelElements = FindObjectsOfType<VoxelElement>();
			for( int i = 0, count = voxelElements.Length; i < count; i++ )
			{
				if( voxelElements[i] != null )
				{
					UnityEngine.Object.Destroy( voxelElements[i].gameObject );
				}
			}

			Trap[] traps = FindObjectsOfType<Trap>();
			for( int i = 0, count = traps.Length; i < count; i++ )
			{
				if( traps[i] != null )
				{
					UnityEngine.Object.Destroy( traps[i].gameObject );
				}
			}

			// Runs before the weapon sweep below, which spares only weapons under the player or
			// the camera.
			if( EntityManager.MainPlayer.CurrentWeapon() )
			{
				EntityManager.MainPlayer.DropWeapon( false );
			}
			if( EntityManager.MainPlayer.CurrentShield() )
			{
				EntityManager.MainPlayer.DropShield( false );
			}

			Weapon[] weapons = FindObjectsOfType<Weapon>();
			for( int i = 0; i < weapons.Length; i++ )
			{
				if( weapons[i] != null && !weapons[i].GetComponentInParent<PTTRPlayer>() && !weapons[i].GetComponentInParent<PTTRCamera>() )
				{
					// Weapons go back through Addressables.ReleaseInstance instead of Destroy.
					Addressables.ReleaseInstance( weapons[i].gameObject );
				}
			}

			WeaponChild[] wepChildren = FindObjectsOfType<WeaponChild>();
			for( int i = 0; i < wepChildren.Length; i++ )
			{
				if( wepChildren[i] != null )
				{
					UnityEngine.Object.Destroy( wepChildren[i].gameObject );
				}
			}

			Rigidbody[] bodies = FindObjectsOfType<Rigidbody>();
			for( int i = 0, count = bodies.Length; i < count; i++ )
			{
				if( bodies[i] )
				{
					// Only rigidbodies at the root or one level below it are removed, and a
					// parented one takes its whole root with it. A body two levels deep is left
					// alone.
					if( bodies[i].transform.parent == null || bodies[i].transform.parent.parent == null )
					{
						if( !bodies[i].transform.GetComponentInParent<PTTRPlayer>() && !bodies[i].transform.GetComponentInParent<PTTRCamera>() )
						{
							if( bodies[i].transform.parent == null )
							{
								UnityEngine.Object.Destroy( bodies[i].gameObject );
							}
							else
							{
								UnityEngine.Object.Destroy( bodies[i].transform.root.gameObject );
							}
						}
					}
				}
			}

			statsObject.GetComponent<ArenaStatsUI>().Show( false, false );
		}

		// The host counts its own cleared wave, and a client reports its own to the host.
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			numPlayersUnloadedWave++;
		}

		if( NetworkManager.IsMultiplayerAndNotHost )
		{
			SendArenaInfo( false );
		}
		clientSkipEndWave = false;
        clientEndingWave = false;
	}

	/// <summary>
	/// In single player or host, BeginNextWaveRoutine does not yield, so StartCoroutine runs the
	/// whole next fight setup before the gravestone, TWB and resource cleanup below. On a client,
	/// the routine first waits for clientEndingWave to clear.
	/// </summary>
	public void BeginNextWave()
	{
		StartCoroutine(BeginNextWaveRoutine());
		JALVIRIOSoundManager.StopWaveCompleteSnapshot();

		if(NetworkManager.IsMultiplayer)
		{
			PlayerGravestone[] gravestones = FindObjectsOfType<PlayerGravestone>();
			for(int i = 0; i < gravestones.Length; i++)
			{
				if(gravestones[i])
				{
					Destroy(gravestones[i].gameObject);
				}
			}
		}

		GameObject[] twb = GameObject.FindGameObjectsWithTag( "TWB" );
		for( int i = 0, count = twb.Length; i < count; i++ )
		{
			if( twb[i] != null )
			{
				UnityEngine.Object.Destroy( twb[i] );
			}
		}

		PTTRResourceManager.UnloadAllResourcesIgnorePlayerMaterials();
	}

    /// <summary>
    /// A client waits for its EndWaveRoutine to finish before building the next fight. State is
    /// sent both before and after the fight is set up.
    /// </summary>
    public IEnumerator BeginNextWaveRoutine()
	{
		while( NetworkManager.IsMultiplayerAndNotHost && clientEndingWave )
		{
			yield return null;
		}
		SendArenaInfo(false);
		statsObject.GetComponent<ArenaStatsUI>().Hide();
		BeginNextFight();
		ArenaChallengeIcons icons = FindObjectOfType<ArenaChallengeIcons>();
		icons.skipEndWaveRoutine = false;
		icons.StartWaveAnimation( Arena.CurrentFightIndex );
		CharacterManager.ResetPlayerRelations();
		EnemyManager.RequiresRelationIconUpdate = true;
        StartWave();
		SendArenaInfo(false);
	}

    /// <summary>
    /// Opens the gates instantly and resets level progression. Only single player or host advance
    /// the index. It then clears the wave flags and WaveTime and builds the fight at the index. The
    /// music "wave" parameter is one-based, so index 0 sends 1.
    /// </summary>
    [ContextMenu("Begin Next Fight")]
	public void BeginNextFight()
	{
		for( int i = 0; i < arenaGates.Length; i++ )
		{
			arenaGates[i].SnapOpen();
		}
		LevelProgression.Instance.Reset();
		if( NetworkManager.IsSinglePlayerOrHost )
		{
			Arena.CurrentFightIndex += 1;
		}
		waveComplete = false;
		hasSetCombat2State = false;
		GameManager.ArenaEnd = false;

		Arena.WaveTime = 0f;
		SendArenaInfo(false);
		SetupFight( currentChallenge.fights[Arena.CurrentFightIndex] );

        musicSource.FMODSetParameter("wave", ((float)Arena.CurrentFightIndex + 1));
	}

    /// <summary>
    /// Heals before the entrance. A dead player comes back at 0.5, and a living one gains 0.5
    /// capped at 1, so 0.8 becomes 1.0 and 0.3 becomes 0.8.
    /// </summary>
    [ContextMenu("Start Wave")]
	public void StartWave()
	{
        Debug.Log( "Start Wave" );
		if(EntityManager.MainPlayer.IsDead())
		{
			EntityManager.MainPlayer.SetHealth(0.5f, false );
		}
		else
		{
			EntityManager.MainPlayer.SetHealth( Mathf.Clamp01( EntityManager.MainPlayer.health + 0.5f ), false );
		}

		PTTRMusicManager.SetMusicAction( 0f );
		StartCoroutine( Entrances() );

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ArenaNewWave"), CameraManager.GetCameraPosition());
	}

	/// <summary>
	/// Destroys the old crowd, applies the fight's weather and places the player. The floor is
	/// built in order: SetupFloorMesh, one tile per trap, then CreateFloorMesh. Enemies, then loose
	/// weapons, are spawned only on single player or host. Finally a crowd is built per section
	/// from the fight's distinct enemy types.
	/// </summary>
	public void SetupFight( Challenge.Fight fight )
	{
		DeleteCrowd();
		if( fight.environmentMode == 0 )
		{
			this.GetComponent<ArenaEnvironment>().SetToDay();
		}
		else if( fight.environmentMode == 1 )
		{
			this.GetComponent<ArenaEnvironment>().SetToRainyNight();
		}

		int numTraps = fight.traps.Count;
		int numEnemies = fight.enemies.Count;
		int numWeapons = fight.weapons.Count;
		Level.Instance.enemiesPickRandomTargetsFirstChange = fight.pickRandomPersonFirstChance;

		if( EntityManager.MainPlayerTransform )
		{
			// Writes y = 1 into the stored fight data itself, because Fight is a class.
			fight.playerStartPosition.y = 1f;
			if( !NetworkManager.IsMultiplayer )
			{
				EntityManager.MainPlayer.CorrectiveTeleport( fight.playerStartPosition );
			}
			else
			{
				// Offsets each player along the player's right axis by (StartPositionIndex - 1).
				// Index 0 lands one unit left of the start, 1 on it and 2 one unit right.
				EntityManager.MainPlayer.CorrectiveTeleport( fight.playerStartPosition - EntityManager.MainPlayerTransform.right + EntityManager.MainPlayerTransform.right * PlayerStartPositions.StartPositionIndex );
			}
			EntityManager.MainPlayer.SetRotation( fight.playerStartRotation );
		}

		FloorGrid floorGrid = UnityEngine.Object.FindObjectOfType< FloorGrid >();
		floorGrid.SetupFloorMesh();
		for( int i = 0; i < numTraps; i++ )
		{
			Arena.ChallengeTrap trap = fight.traps[i];
			GameObject createdTile;
			// If tile creation fails, createdTile may be null, so that trap is skipped.
			if( floorGrid.CreateTile( trap.positionX, trap.positionZ, trap.rotation, trap.type, out createdTile ) == false )
			{
				Debug.LogError( "Could not create tile: " + trap.positionX + ", " + trap.positionZ + ", " + trap.type );
				continue;
			}

            if (NetworkManager.IsSinglePlayerOrHost)
            {
                Trap trapComp = createdTile.GetComponent<Trap>();
                trapComp.timedActivation = trap.timer;
                trapComp.touchActivation = trap.pressurePlate;
                trapComp.timeToBeActive = trap.activeTime;
                trapComp.timeToActivate = trap.inactiveTime;
                trapComp.nextStateProgress = trap.startTimeOffset;
                trapComp.spinSpeed *= trap.spinSpeed;
                trapComp.playSounds = trap.playSounds;
                trapComp.navmeshCut = trap.navmeshCut;
				// Trap settings are applied only on single player or host, and Sync is then called
				// on the Trap.
				trapComp.Sync();
            }

        }
		floorGrid.CreateFloorMesh();

		List<Arena.ChallengeEnemy.Type> types = new List<Arena.ChallengeEnemy.Type>( 10 );
		LevelProgression.Instance.Reset();
		LevelProgression.Instance.SetNumEnemies( numEnemies, 0 );
		this.enemies = new Enemy[numEnemies];
		// Used only for enemies whose enemyType is None.
		Vector3[] starts = ArenaSetup.FindStartPositionsForEnemies( fight.enemies );
		for( int i = 0; i < numEnemies; i++ )
		{
			Arena.ChallengeEnemy enemy = fight.enemies[i];
			short weaponID = -1;
			short shieldID = -1;
			if(enemy.weaponInfo != null)
            {
                weaponID = enemy.weaponInfo.weaponTypeID;
            }
            if(enemy.shieldInfo != null)
            {
                shieldID = enemy.shieldInfo.shieldTypeID;
            }
            
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                if (enemy.enemyType != Enemy.Type.None)
                {
                    // The spawn ID is CurrentFightIndex * 100 + i, so fight 2 enemy 5 gets 205.
                    // SetupSettingsForEnemy and SetupEnemy subtract the fight part again.
                    EntityManager.SpawnEnemy(enemy.position, enemy.rotation, enemy.enemySettings, enemy.eAppearance, null, weaponID, shieldID, enemy.enemyType, CurrentFightIndex * 100 + i, UnityEngine.Random.Range(1, 20000));
                }
                else
                {
                    // LookRotation(-position.normalized) faces the enemy toward the world origin;
                    // a position of (10, 0, 0) looks along -X.
                    EntityManager.SpawnEnemy(starts[i], Quaternion.LookRotation(-enemy.position.normalized), enemy.enemySettings, enemy.eAppearance, null, weaponID, shieldID, (Enemy.Type)enemy.bodyType, CurrentFightIndex * 100 + i, UnityEngine.Random.Range(1, 20000));
                }
            }

			if(!types.Contains( enemy.type ))
			{
				types.Add( enemy.type );
			}
		}

		if( NetworkManager.IsSinglePlayerOrHost )
		{
			for( int i = 0; i < numWeapons; i++ )
			{
				Arena.ChallengeWeapon weapon = fight.weapons[i];
				EntityManager.CreateWeapon( weapon.weaponInfo.assetRef, weapon.position, weapon.rotation, PrideTor.Vector3Zero, 0UL, 0U, 0U, 0, false, false, false, true, false, false, false, false, false, 0, 0 );
            }
        }

		int numFactions = (int)CharacterFaction.NUMTYPES;
		for( int i = 0; i < numFactions; i++ )
		{
			crowdMembers[i] = new List<Animator>();
		}
		int numAllowedCrowdTypes = types.Count;
		CrowdSection[] crowdSections = UnityEngine.Object.FindObjectsOfType< CrowdSection >();
		for( int i = 0, count = crowdSections.Length; i < count; i++ )
		{
			// With no enemy types, each section gets a Random crowd with a primary share of 0.
			// Otherwise each section picks one of the fight's types at random, at a 75% primary
			// share.
			if( numAllowedCrowdTypes == 0 )
			{
				crowdSections[i].CreateCrowd( Mathf.FloorToInt( Mathf.Lerp( unpopularCrowd, popularCrowd, fight.popularity ) ), Arena.ChallengeEnemy.Type.Random, 0f, this, null, arenaCrowdMaterials, crowdPrefab );
			}
			else
			{
				crowdSections[i].CreateCrowd( Mathf.FloorToInt( Mathf.Lerp( unpopularCrowd, popularCrowd, fight.popularity ) ), types[UnityEngine.Random.Range( 0, numAllowedCrowdTypes )], primaryTypePercentage: 0.75f, arena: this, endlessArena: null, arenaCrowdMaterials: arenaCrowdMaterials, crowdPrefab: crowdPrefab );
			}
		}
	}

	/// <summary>
	/// Decodes the spawn ID back to an enemy index; 205 during fight 2 gives 5. Out-of-range IDs
	/// are ignored. It fills the static Enemy.instanceSettings from the EnemySettings asset if one
	/// is assigned, and from the inline settings otherwise. It then overrides faction, appearance
	/// and first target, and turns off proximity and vision sensing. A default appearance is
	/// replaced by the one for the enemy's type.
	/// </summary>
	public void SetupSettingsForEnemy(int enemyIndex)
	{
		Challenge.Fight fight = currentChallenge.fights[Arena.CurrentFightIndex];
        enemyIndex -= Arena.CurrentFightIndex * 100;
		if(enemyIndex >= 0 && enemyIndex < fight.enemies.Count)
		{
			ChallengeEnemy challengeEnemy = fight.enemies[enemyIndex];
			Enemy.readFromInstanceSettings = true;
            Enemy.instanceSettings = new Enemy.EnemyInstanceSettings();
            Enemy.EnemyInstanceSettings es = (challengeEnemy.enemySettings != null) ? challengeEnemy.enemySettings.enemyInstanceSettings : challengeEnemy.enemyInstanceSettings;
			EnemySettings.Copy(ref es, ref Enemy.instanceSettings);
			Enemy.instanceSettings.faction = challengeEnemy.faction;
			Enemy.instanceSettings.eAppearance = challengeEnemy.eAppearance;
			Enemy.instanceSettings.attackPlayerFirst = !challengeEnemy.dontAttackPlayerFirst;
			Enemy.instanceSettings.useProximitySphere = false;
			Enemy.instanceSettings.useVisionCone = false;
			if(challengeEnemy.eAppearance == default(EnemyAppearance.EnumEnemyAppearance) && challengeEnemy.type != ChallengeEnemy.Type.NUMTYPES)
			{
				Enemy.instanceSettings.eAppearance = EntityManager.Instance.GetAppearanceForEnemyType(challengeEnemy.type);
			}
		}
	}

	/// <summary>
	/// Only on single player or host. It creates a "DummyObject" at the authored position as the
	/// enemy's start target and turns off avoidance and nav gravity until Entrances turns them back
	/// on after the gates close. It also fills the matching slot of the enemies array through
	/// Arena.Instance.
	/// </summary>
	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            Challenge.Fight fight = currentChallenge.fights[Arena.CurrentFightIndex];
            enemyIndex -= Arena.CurrentFightIndex * 100;
            if (enemyIndex >= 0 && enemyIndex < fight.enemies.Count)
            {
                ChallengeEnemy challengeEnemy = fight.enemies[enemyIndex];
                GameObject dummy = new GameObject("DummyObject");
                dummy.transform.position = challengeEnemy.position;
                dummy.transform.rotation = challengeEnemy.rotation;
                enemy.startTarget = dummy.transform;
                enemy.DoAvoidance = false;
                enemy.ApplyGravityToNavAgent = false;
                Arena.Instance.enemies[enemyIndex] = enemy;
            }
        }
	}

    /// <summary>
    /// A client first waits up to 6 s while still ending the previous wave. Then: remove control,
    /// face the start rotation, teleport enemies without a path to their start target (host), wait,
    /// wait up to 10 s for enemy appearances to load, fade in, wait, close the gates, wait 1.3 s
    /// and start combat. The player's special is set to ceil(power * 0.5), so power 5 gives 3.
    /// </summary>
    private IEnumerator Entrances()
    {
        DateTime startT = DateTime.Now;
        while( NetworkManager.IsMultiplayerAndNotHost && clientEndingWave && ( DateTime.Now - startT ).TotalSeconds < 6d )
        {
            yield return null;
        }

        PTTRPlayer.CanControl = false;
        yield return null;
        EntityManager.MainPlayer.SetRotation(currentChallenge.fights[Arena.CurrentFightIndex].playerStartRotation);
        yield return null;

        EnemyManager.RequiresRelationIconUpdate = true;

        int numEnemies = enemies.Length;
		if( NetworkManager.IsSinglePlayerOrHost )
		{
			for( int i = 0; i < numEnemies; i++ )
			{
				if( !enemies[i].HasPath() )
				{
					enemies[i].Teleport( enemies[i].startTarget.position );
					enemies[i].transform.rotation = enemies[i].startTarget.rotation;
				}
			}
		}

		if( NetworkManager.IsSinglePlayerOrHost )
		{
			yield return new WaitForSeconds( 2f );
		}
		else
		{
			yield return new WaitForSeconds( 1f );
		}

		float timeout = 10f;
		while( PTTRResourceManager.NumLoadingEnemyAppearances > 0 )
		{
			timeout -= Time.deltaTime;
			if( timeout <= 0f )
			{
				break;
			}

			yield return null;
		}

		FadeScreen.CrossFadeTarget = 0f;
		if( NetworkManager.IsSinglePlayerOrHost )
		{
			yield return new WaitForSeconds( 5f );
		}
		else
		{
			yield return new WaitForSeconds( 4.5f );
		}
		for( int i = 0; i < arenaGates.Length; i++ )
		{
			arenaGates[i].Close();
		}
		yield return new WaitForSeconds(1.3f );
		if( NetworkManager.IsSinglePlayerOrHost )
		{
			for( int i = 0; i < numEnemies; i++ )
			{
				enemies[i].DoAvoidance = true;
				enemies[i].ApplyGravityToNavAgent = true;
			}
		}
		FindObjectOfType<ArenaChallengeIcons>().BlackBarsOut();
		PTTRPlayer.CanControl = true;
		Arena.CombatStarted = true;
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			EntityManager.StartCombat();
		}
		PTTRMusicManager.SetState( PTTRMusicManager.State.Combat1 );
		EntityManager.MainPlayer.SetSpecial( Mathf.Ceil( EntityManager.MainPlayer.power * 0.5f ) );

		// The host waits up to 20 s of real time for every player to clear the wave, then sends
		// waveStarted, which starts the ForceStartWave fallback on clients.
		if( NetworkManager.IsMultiplayerAndHost )
		{
			float maxWaitTime = Time.realtimeSinceStartup + 20f;
			while( maxWaitTime > Time.realtimeSinceStartup && numPlayersUnloadedWave < NetworkManager.Instance.numPlayers )
			{
				yield return new WaitForSeconds( 0.5f );
			}
			SendArenaInfo( true );
		}
    }

	/// <summary>
	/// Needs the faction's list to exist; SetupFight creates all five before building crowds. Each
	/// member starts in a random sit pose at a random normalised time.
	/// </summary>
	public void AddCrowdMember(Animator animator, CharacterFaction type)
	{
		crowdMembers[(int)type].Add( animator );
		animator.CrossFade( CrowdSitAnimations[UnityEngine.Random.Range( 0, NumCrowdSitAnimations )], 0.2f, 0, UnityEngine.Random.value );
	}
}

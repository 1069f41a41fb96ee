/*
 * Runs an endless survival arena round. A countdown opens combat. After that, each frame raises a
 * difficulty value with elapsed round time, spawns enemies inside an elliptical area from weighted
 * random batches, drops free weapons, restocks vending cases and shop weapons once used, and every
 * minute sweeps debris away behind a moving cleanup visual. The on-screen combat clock runs at a
 * speed that decays without kills and rises with each kill reported through EnemyKilled. Once
 * everyone is dead, a single-player round records the time and cycles leaderboard views, while
 * registered crowd members and senators react to cheer calls through shared animation hashes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start and LateUpdate walk the placeholder transform arrays and the case arrays built from them
/// in parallel, so each case array keeps the length of its placeholder array for the whole round.
/// </summary>
public class EndlessArena : MonoBehaviour
{
	/// <summary>
	/// A group of enemy kinds that spawns repeatedly while active; each pair of tuning values is
	/// blended by difficulty, and lifetime, nextSpawnTime and age are runtime state rewritten by
	/// AddBatch and Update.
	/// </summary>
	[Serializable]
	public class EnemyBatch
	{
		public BeneathEnemyInfo[] enemies;

		/// <summary>
		/// The lower spawn-interval bound is LerpUnclamped(frequencyMin, frequencyMax, difficulty)
		/// and the upper bound uses the "2" pair; e.g. frequencyMin 4 and frequencyMax 2 at
		/// difficulty 0.5 give a lower bound of 3 seconds.
		/// </summary>
		public float frequencyMin;

		public float frequencyMax;

		public float frequencyMin2;

		public float frequencyMax2;

		/// <summary>
		/// Selection weight at difficulty 0, with chance2 the weight at difficulty 1; LerpUnclamped
		/// keeps extrapolating past difficulty 1, so a weight can go negative if chance2 is below
		/// chance.
		/// </summary>
		public float chance;

		public float chance2;

		public float lifetime;

		public float nextSpawnTime;

		public float age;

		/// <summary>
		/// When set, Awake zeroes both weights so the batch adds nothing to the AddRandomBatch
		/// total.
		/// </summary>
		public bool onlyOnLowConsoles;

		public bool allowOnLowConsoles = true;
	}

	/// <summary>
	/// Hashes are computed once for all instances; callers pick with Random.Range(0, 4), which must
	/// stay equal to this array's length.
	/// </summary>
	private static int[] CrowdSitAnimations = new int[4]
	{
		Animator.StringToHash("SitA"),
		Animator.StringToHash("SitB"),
		Animator.StringToHash("SitC"),
		Animator.StringToHash("SitD")
	};

	private static int[] CrowdClapAnimations = new int[1] { Animator.StringToHash("ClapA") };

	private static int[] CrowdCheerAnimations = new int[2]
	{
		Animator.StringToHash("CheerA"),
		Animator.StringToHash("CheerB")
	};

	/// <summary>
	/// Indices into batches for the batches currently spawning; AddBatch keeps each index at most
	/// once.
	/// </summary>
	private List<int> activeBatches = new List<int>();

	/// <summary>
	/// Measured in arena age seconds; set to -1 when the countdown ends so the first combat frame
	/// adds a batch at once.
	/// </summary>
	private float nextBatchTime = 5f;

	/// <summary>
	/// Seconds left before combat; the digits 3, 2 and 1 each animate over a 1.3 s window while it
	/// falls.
	/// </summary>
	private float countdown = 6f;

	private Color timerColour = Color.white;

	private Color countdown1Colour = Color.white;

	private Color countdown2Colour = Color.white;

	private Color countdown3Colour = Color.white;

	/// <summary>
	/// Shop weapons by spawn slot, filled through SetWeaponToBuy; LateUpdate refills a slot once
	/// its weapon has been held.
	/// </summary>
	private Weapon[] weaponsToBuy = new Weapon[8];

	/// <summary>
	/// Live count per enemy type, raised in Spawn and lowered in EnemyKilled, used for the per-type
	/// caps.
	/// </summary>
	private Dictionary<Enemy.Type, int> enemyTypeCounts = new Dictionary<Enemy.Type, int>();

	/// <summary>
	/// Maps each index passed to SpawnEnemy to its type, so EnemyKilled lowers the right count.
	/// </summary>
	private Dictionary<int, Enemy.Type> spawnedEnemyTypes = new Dictionary<int, Enemy.Type>();

	/// <summary>
	/// Half-extents on X and Z of the ellipse GetRandomPosition samples; OnDrawGizmos draws the
	/// same shape.
	/// </summary>
	public float spawnRadiusX = 10f;

	public float spawnRadiusZ = 20f;

	/// <summary>
	/// Kept in 0..1; drops while no kills happen and rises by 0.2 per kill.
	/// </summary>
	private float timerSpeed = 1f;

	/// <summary>
	/// In age seconds; each cleanup advances it by 60, so sweeps start at 60, 120, 180 and so on.
	/// </summary>
	private float nextCleanupTime = 60f;

	/// <summary>
	/// Both tables are indexed by the same speed step 0..5; step 0 shows an empty string and stops
	/// the combat clock.
	/// </summary>
	private static readonly string[] TimeSpeedTexts = new string[6] { "", "-", "- -", "- - -", "- - - -", "- - - - -" };

	private static readonly float[] TimeSpeedMultipliers = new float[6] { 0f, 0.2f, 0.4f, 0.6f, 0.8f, 1f };

	private static readonly Unity.Profiling.ProfilerMarker ProfilingMarkerbps = new Unity.Profiling.ProfilerMarker("bps");

	private static readonly Unity.Profiling.ProfilerMarker ProfilingMarkerves = new Unity.Profiling.ProfilerMarker("ves");

	private static readonly Unity.Profiling.ProfilerMarker ProfilingMarkerdajs = new Unity.Profiling.ProfilerMarker("dajs");

	private static readonly Unity.Profiling.ProfilerMarker ProfilingMarkercolliders = new Unity.Profiling.ProfilerMarker("colliders");

	private static readonly Unity.Profiling.ProfilerMarker ProfilingMarkerjoints = new Unity.Profiling.ProfilerMarker("joints");

	/// <summary>
	/// Filled by AddCrowdMember and shared by every crowd reaction and the sit routine.
	/// </summary>
	private List<Animator> crowdMembers = new List<Animator>();

	public Text testText;

	public EnemyBatch[] batches;

	public BeneathWeaponInfo[] weapons;

	public BeneathWeaponInfo[] purchaseWeapons;

	public Transform[] displayCases;

	public Transform[] displayCasesHealth;

	public Transform[] displayCasesPower;

	public Transform[] weaponSpawns;

	/// <summary>
	/// Recomputed on every AddRandomBatch call, because the weights change with difficulty.
	/// </summary>
	private float totalBatchChances;

	/// <summary>
	/// age / 600 with no clamp: 300 s gives 0.5 and 900 s gives 1.5, so the unclamped lerps
	/// extrapolate after ten minutes.
	/// </summary>
	private float difficulty;

	private const float difficultyRampTime = 600f;

	private const float difficultyRampTimeRecip = 1f / 600f;

	private const float WeaponFrequencyMin = 8f;

	private const float WeaponFrequencyMax = 12f;

	/// <summary>
	/// In age seconds; AddWeapon pushes it 8 to 12 seconds ahead.
	/// </summary>
	private float nextWeaponTime;

	/// <summary>
	/// Seconds of combat since the countdown ended, at full rate whatever timerSpeed is; spawning
	/// and difficulty run on this rather than on the displayed clock.
	/// </summary>
	[NonSerialized]
	public float age;

	public Image countdown1;

	public Image countdown2;

	public Image countdown3;

	public AnimationCurve countdownAlphaCurve;

	public AnimationCurve countdownTransformCurve;

	/// <summary>
	/// Live vending cases, kept parallel to their placeholder arrays and replaced in place when
	/// used.
	/// </summary>
	private BeneathDisplayCase[] healthCases;

	private BeneathDisplayCase[] powerCases;

	private BeneathDisplayCase[] powerUpCases;

	/// <summary>
	/// Grows with every spawn and serves as the enemy's index and as the key into
	/// spawnedEnemyTypes.
	/// </summary>
	private int nextEnemyIndex;

	/// <summary>
	/// Incremented in Spawn and decremented in EnemyKilled; Spawn stops adding enemies once it
	/// exceeds 60.
	/// </summary>
	private int numAliveEnemies;

	private const int MaxAliveEnemies = 60;

	private const int MaxWeapons = 20;

	private float rainTarget;

	/// <summary>
	/// Negative so the first Update picks a rain target straight away.
	/// </summary>
	private float nextRainChangeTime = -1f;

	private const float RainTimeMin = 25f;

	private const float RainTimeMax = 60f;

	/// <summary>
	/// Uses Time.time, not age, so the ten-second grace before the timer slows is real play time.
	/// </summary>
	private float lastKillTime;

	private const float ReduceTimerSpeedAfterTime = 10f;

	public Text timerText;

	public Text timerSpeedText;

	public Transform cleanupVisual;

	/// <summary>
	/// Snapshots filtered by CleanupRoutine and consumed by DestroyGarbageInZRange during a sweep.
	/// </summary>
	private List<Collider> colliders = new List<Collider>();

	private List<CharacterJoint> joints = new List<CharacterJoint>();

	/// <summary>
	/// Makes the end-of-round steps run only on the first frame after everyone is dead.
	/// </summary>
	private bool hasEnded;

	private const string SoundNameCrowdBigReaction = "CrowdBigReaction";

	private const string SoundNameCrowdSmallReaction = "CrowdSmallReaction";

	private const string SoundNameCrowdGlobalBigReaction = "CrowdGlobalBigReaction";

	private const int NumCrowdSitAnimations = 4;

	private const int NumCrowdClapAnimations = 1;

	private const int NumCrowdCheerAnimations = 2;

	public GameObject crowdPrefab;

	private const int NumSenators = 3;

	public Animator[] senators;

	public JALVIRIOSoundSource[] bigCrowdSounds;

	public JALVIRIOSoundSource[] smallCrowdSounds;

	public JALVIRIOSoundSource[] bigCrowdGlobalSounds;

	/// <summary>
	/// Real-time stamps of the last accepted reactions, used to throttle repeats.
	/// </summary>
	private float smallCheerTime;

	private float bigCheerTime;

	private const float MinSmallCheerTime = 5f;

	private const float MinBigCheerTime = 7f;

	public ArenaCrowdMaterials arenaCrowdMaterials;

	public FinalMenuLeaderboardUI leaderboardUI;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static EndlessArena Instance;

	/// <summary>
	/// Reused each frame by SetTimeText to build the clock string.
	/// </summary>
	private StringBuilder timeString = new StringBuilder();

	public EndlessArenaEnvironment arenaEnvironment;

	/// <summary>
	/// Equals 1/180; Update uses the same value inline to ramp the extra spawn delay to zero over
	/// 180 seconds of age.
	/// </summary>
	private const float ExtraFrquencyTimeRecip = 0.005555556f;

	private VoxelEnemy[] voxelEnemies;

	private Bodypart[] bps;

	private VoxelElement[] ves;

	private DontAddJoint[] dajs;

	private const float SecondsToHours = 0.00027777778f;

	private const float HoursToSeconds = 3600f;

	private const float SecondsToMinutes = 60f / 3600f;

	private const string TimeDelimiter = ":";

	private const string ZeroString = "0";

	/// <summary>
	/// Publishes the static instance, marks the game as this mode, resets gold, hides the cleanup
	/// visual and schedules the first free weapon 8 to 12 seconds into combat.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		GameManager.IsEndlessArena = true;
		Beneath.Gold = 0;
		cleanupVisual.gameObject.SetActive(value: false);
		nextWeaponTime = UnityEngine.Random.Range(WeaponFrequencyMin, WeaponFrequencyMax);
		// Removing these batches' weights here keeps them out of every later weighted draw.
		for (int i = 0; i < batches.Length; i++)
		{
			if (batches[i].onlyOnLowConsoles)
			{
				batches[i].chance = 0f;
				batches[i].chance2 = 0f;
			}
		}
	}

	/// <summary>
	/// Clears the static reference and gold so nothing carries over after the arena is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		Instance = null;
		Beneath.Gold = 0;
	}

	/// <summary>
	/// Replaces each placeholder transform with a vending machine at the same pose, then destroys
	/// the placeholder; later replacements read their pose from the created case instead.
	/// </summary>
	private void Start()
	{
		healthCases = new BeneathDisplayCase[displayCasesHealth.Length];
		powerCases = new BeneathDisplayCase[displayCasesPower.Length];
		powerUpCases = new BeneathDisplayCase[displayCases.Length];
		for (int i = 0; i < healthCases.Length; i++)
		{
			healthCases[i] = CreateHealthCase(displayCasesHealth[i].transform.position, displayCasesHealth[i].transform.rotation);
			UnityEngine.Object.Destroy(displayCasesHealth[i].gameObject);
		}
		for (int j = 0; j < powerCases.Length; j++)
		{
			powerCases[j] = CreatePowerCase(displayCasesPower[j].transform.position, displayCasesPower[j].transform.rotation);
			UnityEngine.Object.Destroy(displayCasesPower[j].gameObject);
		}
		for (int k = 0; k < powerUpCases.Length; k++)
		{
			powerUpCases[k] = CreatePowerUpCase(displayCases[k].transform.position, displayCases[k].transform.rotation);
			UnityEngine.Object.Destroy(displayCases[k].gameObject);
		}
		for (int l = 0; l < weaponSpawns.Length; l++)
		{
			CreateWeaponSpawn(l, weaponSpawns[l]);
		}
		// Digits start invisible and appear only inside their countdown windows in Update.
		countdown1Colour.a = 0f;
		countdown2Colour.a = 0f;
		countdown3Colour.a = 0f;
		countdown1.color = countdown1Colour;
		countdown2.color = countdown2Colour;
		countdown3.color = countdown3Colour;
		// Captures the authored timer colour so Update can fade in only its alpha.
		timerColour = timerText.color;
		nextRainChangeTime = -1f;
		arenaEnvironment.goalRainAmount = rainTarget;
		// The leaderboard ignores input until LeaderboardsRoutine turns it back on after a death.
		if (leaderboardUI && leaderboardUI.GetComponent<CanvasGroup>())
		{
			leaderboardUI.GetComponent<CanvasGroup>().interactable = false;
			leaderboardUI.GetComponent<CanvasGroup>().blocksRaycasts = false;
		}
		// Random.Range with ints excludes the upper bound, so each section gets 6 to 9 members.
		CrowdSection[] crowdSections = UnityEngine.Object.FindObjectsOfType<CrowdSection>();
		int crowdSectionCount = crowdSections.Length;
		for (int m = 0; m < crowdSectionCount; m++)
		{
			crowdSections[m].CreateCrowd(UnityEngine.Random.Range(6, 10), Arena.ChallengeEnemy.Type.Random, 0f, null, this, arenaCrowdMaterials, crowdPrefab);
		}
	}

	/// <summary>
	/// Registers a member and cross-fades it to a random sit animation at a random normalized start
	/// time, so members do not move in step.
	/// </summary>
	public void AddCrowdMember(Animator animator)
	{
		crowdMembers.Add(animator);
		animator.CrossFade(CrowdSitAnimations[UnityEngine.Random.Range(0, 4)], 0.2f, 0, UnityEngine.Random.value);
	}

	/// <summary>
	/// Runs three phases: the countdown, live combat while anyone is alive, and a one-off end step;
	/// rain changes keep running in every phase.
	/// </summary>
	private void Update()
	{
		if (countdown > 0f)
		{
			countdown -= Time.deltaTime;
			// The frame the countdown expires starts combat: digits hidden, age and combat time
			// zeroed, kill grace reset, and a batch forced by nextBatchTime = -1.
			if (countdown <= 0f)
			{
				countdown = 0f;
				countdown1.enabled = false;
				countdown2.enabled = false;
				countdown3.enabled = false;
				lastKillTime = Time.time;
				nextBatchTime = -1f;
				age = 0f;
				GameManager.LevelTimeInCombat = 0f;
				EntityManager.StartCombat();
			}
			// The timer fades in over the last 0.6 s: countdown 0.3 gives 1 - 0.5² = 0.75 alpha,
			// and anything at 0.6 or above gives 0.
			timerColour.a = 1f - Mathf.Pow(Mathf.Clamp01(countdown / 0.6f), 2f);
			timerText.color = timerColour;
			timerSpeedText.color = timerColour;
			// Windows overlap by 0.3 s; InverseLerp runs from 1 at the window top to 0 at its
			// bottom, and that value drives the alpha and scale curves.
			if (countdown > 2.7f && countdown <= 4f)
			{
				float digit3Fade = Mathf.InverseLerp(2.7f, 4f, countdown);
				countdown3Colour.a = countdownAlphaCurve.Evaluate(digit3Fade);
				countdown3.rectTransform.localScale = Vector3.one * countdownTransformCurve.Evaluate(digit3Fade);
				countdown3.color = countdown3Colour;
			}
			if (countdown > 1.7f && countdown <= 3f)
			{
				float digit2Fade = Mathf.InverseLerp(1.7f, 3f, countdown);
				countdown2Colour.a = countdownAlphaCurve.Evaluate(digit2Fade);
				countdown2.rectTransform.localScale = Vector3.one * countdownTransformCurve.Evaluate(digit2Fade);
				countdown2.color = countdown2Colour;
			}
			if (countdown > 0.7f && countdown <= 2f)
			{
				float digit1Fade = Mathf.InverseLerp(0.7f, 2f, countdown);
				countdown1Colour.a = countdownAlphaCurve.Evaluate(digit1Fade);
				countdown1.rectTransform.localScale = Vector3.one * countdownTransformCurve.Evaluate(digit1Fade);
				countdown1.color = countdown1Colour;
			}
		}
		else if (!GameManager.AllDead)
		{
			// After 10 s without a kill, speed falls 0.025 per second, so a full clock takes 40
			// more seconds to stop.
			if (lastKillTime < Time.time - 10f)
			{
				timerSpeed = Mathf.Clamp01(timerSpeed - Time.deltaTime * 0.025f);
			}
			float clampedSpeed = Mathf.Clamp01(timerSpeed);
			int speedStep = 0;
			if (clampedSpeed > 0f)
			{
				// Speed 1 gives floor(5)+1 = 6, clamped to 5; 0.5 gives 3; 0.01 gives 1; only
				// exactly 0 reaches step 0.
				speedStep = Mathf.FloorToInt(clampedSpeed * 5f) + 1;
			}
			if (speedStep > 5)
			{
				speedStep = 5;
			}
			else if (speedStep < 0)
			{
				speedStep = 0;
			}
			timerSpeedText.text = TimeSpeedTexts[speedStep];
			age += Time.deltaTime;
			// The displayed and recorded time advances at the step's multiplier, while age keeps
			// real frame time.
			GameManager.LevelTimeInCombat += Time.deltaTime * TimeSpeedMultipliers[speedStep];
			SetTimeText();
			difficulty = age * difficultyRampTimeRecip;
			for (int i = 0; i < activeBatches.Count; i++)
			{
				// Each active batch ages by frame time and either expires or spawns once its next
				// spawn time passes.
				EnemyBatch enemyBatch = batches[activeBatches[i]];
				enemyBatch.age += Time.deltaTime;
				if (enemyBatch.age >= enemyBatch.lifetime)
				{
					activeBatches.RemoveAt(i);
				}
				else if (age >= enemyBatch.nextSpawnTime)
				{
					Spawn(enemyBatch);
					// The next spawn comes after a random interval between the two lerped bounds
					// plus a start-up delay; at age 90 that delay is Lerp(5, 0, 0.5) = 2.5 s, and
					// it reaches zero at 180 s.
					enemyBatch.nextSpawnTime = age + UnityEngine.Random.Range(Mathf.LerpUnclamped(enemyBatch.frequencyMin, enemyBatch.frequencyMax, difficulty), Mathf.LerpUnclamped(enemyBatch.frequencyMin2, enemyBatch.frequencyMax2, difficulty)) + Mathf.Lerp(5f, 0f, Mathf.Clamp01(age * 0.005555556f));
				}
			}
			// AddWeapon reschedules itself, so this fires about every 8 to 12 seconds.
			if (age > nextWeaponTime)
			{
				AddWeapon();
			}
			if (age > nextCleanupTime)
			{
				nextCleanupTime += 60f;
				StartCoroutine(CleanupRoutine());
			}
			// The 10 to 30 s gap is scaled by Lerp(1, 0.2, difficulty), which clamps; at
			// difficulty 0.5 the factor is 0.6, so the gap is 6 to 18 s.
			if (activeBatches.Count == 0 || age > nextBatchTime)
			{
				AddRandomBatch();
				nextBatchTime = age + UnityEngine.Random.Range(10f, 30f) * Mathf.Lerp(1f, 0.2f, difficulty);
			}
		}
		else if (!hasEnded)
		{
			hasEnded = true;
			PTTRMusicManager.SetState(PTTRMusicManager.State.Death);
			JALVIRIOSoundManager.StartGameOverSnapshot();
			if (NetworkManager.IsSinglePlayer)
			{
				Stats.SetTimeStatForEndlessArenaIfImproved(GameManager.LevelTimeInCombat);
				leaderboardUI.SetDisplayType(FinalMenuLeaderboardUI.DisplayType.Player);
				leaderboardUI.ShowLeaderboardForEndlessArena();
				StartCoroutine(LeaderboardsRoutine());
			}
		}
		// The draw 1-(1-u)² leans toward high values before *1.4-0.2 and clamping: u 0.5 gives
		// 0.85, while u 0.05 gives about -0.06, which clamps to 0 for no rain.
		if (nextRainChangeTime < Time.time)
		{
			nextRainChangeTime = Time.time + UnityEngine.Random.Range(RainTimeMin, RainTimeMax);
			rainTarget = Mathf.Clamp01((1f - Mathf.Pow(1f - UnityEngine.Random.value, 2f)) * 1.4f - 0.2f);
			arenaEnvironment.goalRainAmount = rainTarget;
		}
	}

	/// <summary>
	/// Runs after Update so cases used this frame are swapped for fresh ones at the same pose
	/// before the next frame.
	/// </summary>
	private void LateUpdate()
	{
		for (int i = 0; i < healthCases.Length; i++)
		{
			if (healthCases[i].hasBeenUsed)
			{
				BeneathDisplayCase newHealthCase = CreateHealthCase(healthCases[i].transform.position, healthCases[i].transform.rotation);
				UnityEngine.Object.Destroy(healthCases[i].gameObject);
				healthCases[i] = newHealthCase;
			}
		}
		for (int j = 0; j < powerCases.Length; j++)
		{
			if (powerCases[j].hasBeenUsed)
			{
				BeneathDisplayCase newPowerCase = CreatePowerCase(powerCases[j].transform.position, powerCases[j].transform.rotation);
				UnityEngine.Object.Destroy(powerCases[j].gameObject);
				powerCases[j] = newPowerCase;
			}
		}
		for (int k = 0; k < powerUpCases.Length; k++)
		{
			if (powerUpCases[k].hasBeenUsed)
			{
				BeneathDisplayCase newPowerUpCase = CreatePowerUpCase(powerUpCases[k].transform.position, powerUpCases[k].transform.rotation);
				UnityEngine.Object.Destroy(powerUpCases[k].gameObject);
				powerUpCases[k] = newPowerUpCase;
			}
		}
		// Only slots registered through SetWeaponToBuy are checked; a slot is emptied and
		// respawned once its weapon has been held.
		for (int l = 0; l < weaponsToBuy.Length; l++)
		{
			if (weaponsToBuy[l] != null && weaponsToBuy[l].hasBeenHeld)
			{
				weaponsToBuy[l] = null;
				CreateWeaponSpawn(l, weaponSpawns[l]);
			}
		}
	}

	/// <summary>
	/// Waits one second, makes the leaderboard clickable, then keeps cycling display types 2, 0, 1,
	/// 2 and so on while this component stays enabled. Each view fades in over one second with
	/// alpha t², holds for five seconds and fades out over one second; it is only reloaded when
	/// SetDisplayType returns true.
	/// </summary>
	private IEnumerator LeaderboardsRoutine()
	{
		if (!SteamManager.Initialized || !NetworkManager.IsSinglePlayer)
		{
			yield break;
		}
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			yield return null;
		}
		leaderboardUI.GetComponent<CanvasGroup>().interactable = true;
		leaderboardUI.GetComponent<CanvasGroup>().blocksRaycasts = true;
		int displayType = 2;
		while (base.enabled)
		{
			if (leaderboardUI.SetDisplayType((FinalMenuLeaderboardUI.DisplayType)displayType))
			{
				leaderboardUI.ShowLeaderboardForEndlessArena();
			}
			t = 0f;
			while (t < 1f)
			{
				t = Mathf.Min(1f, t + Time.deltaTime);
				leaderboardUI.GetComponent<CanvasGroup>().alpha = t * t;
				yield return null;
			}
			t = 0f;
			while (t < 5f)
			{
				t += Time.deltaTime;
				yield return null;
			}
			t = 1f;
			while (t > 0f)
			{
				t = Mathf.Max(0f, t - Time.deltaTime);
				leaderboardUI.GetComponent<CanvasGroup>().alpha = t * t;
				yield return null;
			}
			displayType++;
			if (displayType > 2)
			{
				displayType = 0;
			}
		}
	}

	/// <summary>
	/// The health case uses the default vending machine type and the power case passes type 1.
	/// </summary>
	private BeneathDisplayCase CreateHealthCase(Vector3 position, Quaternion rotation)
	{
		return EntityManager.CreateVendingMachine(position, rotation).GetComponent<BeneathDisplayCase>();
	}

	private BeneathDisplayCase CreatePowerCase(Vector3 position, Quaternion rotation)
	{
		return EntityManager.CreateVendingMachine(position, rotation, 1).GetComponent<BeneathDisplayCase>();
	}

	/// <summary>
	/// Picks type 2 or type 4 with even odds each time a case is made or replaced.
	/// </summary>
	private BeneathDisplayCase CreatePowerUpCase(Vector3 position, Quaternion rotation)
	{
		int vendingMachineType = UnityEngine.Random.Range(0, 2);
		vendingMachineType = ((vendingMachineType != 0) ? 2 : 4);
		return EntityManager.CreateVendingMachine(position, rotation, vendingMachineType).GetComponent<BeneathDisplayCase>();
	}

	/// <summary>
	/// Picks a random purchasable weapon and places it at its shop offset from the spawn point,
	/// shifted 0.3 along the point's negative right axis and 0.7 up. The slot index plus one and
	/// the weapon's gold cost are passed to CreateWeapon.
	/// </summary>
	private void CreateWeaponSpawn(int index, Transform itemPoint)
	{
		BeneathWeaponInfo beneathWeaponInfo = purchaseWeapons[UnityEngine.Random.Range(0, purchaseWeapons.Length)];
		EntityManager.CreateWeapon(beneathWeaponInfo.weaponInfo.assetRef, itemPoint.TransformPoint(beneathWeaponInfo.shopOffsetPosition) - itemPoint.right * 0.3f + Vector3.up * 0.7f, itemPoint.rotation * beneathWeaponInfo.shopOffsetRotation, PrideTor.Vector3Zero, 0uL, (uint)(index + 1), 0u, (ushort)beneathWeaponInfo.goldCost, wasHeldByAPlayer: false, fixedJoint: true, kinematicBeforePickup: true, canBePickedUpByEnemies: false, unbreakable: false, staticWeaponProp: false, shop: true);
	}

	/// <summary>
	/// The index must be 0 to 7, the length of weaponsToBuy, or the array access throws.
	/// </summary>
	public void SetWeaponToBuy(int index, Weapon weapon)
	{
		weaponsToBuy[index] = weapon;
	}

	/// <summary>
	/// Weighted roulette over the difficulty-blended weights: with weights 1 and 3 and a roll of
	/// 2.5, the roll goes 2.5 → 1.5 → -1.5, so batch 1 is chosen.
	/// </summary>
	private void AddRandomBatch()
	{
		totalBatchChances = 0f;
		for (int i = 0; i < batches.Length; i++)
		{
			totalBatchChances += Mathf.LerpUnclamped(batches[i].chance, batches[i].chance2, difficulty);
		}
		float roll = UnityEngine.Random.Range(0f, totalBatchChances);
		for (int j = 0; j < batches.Length; j++)
		{
			roll -= Mathf.LerpUnclamped(batches[j].chance, batches[j].chance2, difficulty);
			if (roll <= 0f)
			{
				AddBatch(j);
				break;
			}
		}
	}

	/// <summary>
	/// Re-adding an active batch only resets its age, which extends its life and keeps its lifetime
	/// and schedule; a new batch lives 10 to 30 s and spawns on the next Update because its next
	/// spawn time is the current age.
	/// </summary>
	private void AddBatch(int index)
	{
		if (activeBatches.Contains(index))
		{
			batches[index].age = 0f;
			return;
		}
		activeBatches.Add(index);
		batches[index].age = 0f;
		batches[index].lifetime = UnityEngine.Random.Range(10f, 30f);
		batches[index].nextSpawnTime = age;
	}

	/// <summary>
	/// Skips the spawn when the global cap or the chosen type's live cap is hit: 10 for the listed
	/// melee types and FloatingHead, 5 for the others. Otherwise it rolls the enemy's weapon,
	/// settings and appearance, spawns it at a random point with random yaw, records its type and
	/// plays a spawn effect.
	/// </summary>
	private void Spawn(EnemyBatch batch)
	{
		if (numAliveEnemies > 60)
		{
			return;
		}
		BeneathEnemyInfo beneathEnemyInfo = batch.enemies[UnityEngine.Random.Range(0, batch.enemies.Length)];
		Enemy.Type type = beneathEnemyInfo.enemyType[UnityEngine.Random.Range(0, beneathEnemyInfo.enemyType.Length)];
		if (type == Enemy.Type.ZombieFast || type == default(Enemy.Type) || type == Enemy.Type.BeneathHuman || type == Enemy.Type.TentacleMelee || type == Enemy.Type.Zombie || type == Enemy.Type.BigGuy || type == Enemy.Type.Muscles)
		{
			if (enemyTypeCounts.ContainsKey(type) && enemyTypeCounts[type] >= 10)
			{
				return;
			}
		}
		else if (type == Enemy.Type.FloatingHead)
		{
			if (enemyTypeCounts.ContainsKey(type) && enemyTypeCounts[type] >= 10)
			{
				return;
			}
		}
		else if (enemyTypeCounts.ContainsKey(type) && enemyTypeCounts[type] >= 5)
		{
			return;
		}
		// Empty option arrays fall back to no weapon (id -1), null settings or appearance 0.
		WeaponInfo weaponInfo = ((beneathEnemyInfo.enemyWeaponI.Length != 0) ? beneathEnemyInfo.enemyWeaponI[UnityEngine.Random.Range(0, beneathEnemyInfo.enemyWeaponI.Length)] : null);
		EnemySettings enemySettings = ((beneathEnemyInfo.enemySettings.Length != 0) ? beneathEnemyInfo.enemySettings[UnityEngine.Random.Range(0, beneathEnemyInfo.enemySettings.Length)] : null);
		EnemyAppearance.EnumEnemyAppearance appearance = (beneathEnemyInfo.enemyAppearanceOptions.Length != 0) ? beneathEnemyInfo.enemyAppearanceOptions[UnityEngine.Random.Range(0, beneathEnemyInfo.enemyAppearanceOptions.Length)] : 0;
		Enemy.AdditionalSpawnInfo additional = new Enemy.AdditionalSpawnInfo
		{
			nonCombatAnimation = 32767,
			faction = 1
		};
		Vector3 randomPosition = GetRandomPosition();
		EntityManager.SpawnEnemy(randomPosition, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), enemySettings, appearance, additional, (weaponInfo == null) ? ((short)(-1)) : weaponInfo.weaponTypeID, -1, type, nextEnemyIndex);
		if (!enemyTypeCounts.ContainsKey(type))
		{
			enemyTypeCounts[type] = 1;
		}
		else
		{
			enemyTypeCounts[type]++;
		}
		spawnedEnemyTypes[nextEnemyIndex] = type;
		nextEnemyIndex++;
		numAliveEnemies++;
		EntityManager.CreateRessurectSpawnEffect(randomPosition, Quaternion.identity, true);
	}

	/// <summary>
	/// Combat is started only on the single-player or host side.
	/// </summary>
	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			enemy.StartCombat(0.3f, true, 15f);
		}
	}

	/// <summary>
	/// Lowers the type count only for enemies this class spawned, then lowers the alive count and
	/// speeds the clock by 0.2, so five kills restore a stopped clock. The new kill time also
	/// restarts the 10 s grace.
	/// </summary>
	public void EnemyKilled(int enemyIndex)
	{
		if (spawnedEnemyTypes.TryGetValue(enemyIndex, out var value))
		{
			enemyTypeCounts[value]--;
			spawnedEnemyTypes.Remove(enemyIndex);
		}
		numAliveEnemies--;
		timerSpeed = Mathf.Clamp01(timerSpeed + 0.2f);
		lastKillTime = Time.time;
	}

	/// <summary>
	/// Reschedules first, then counts scene weapons that are unheld and free; only when fewer than
	/// 20 exist does it add a random weapon one unit above a random spawn point, facing a random
	/// direction.
	/// </summary>
	private void AddWeapon()
	{
		nextWeaponTime = age + UnityEngine.Random.Range(WeaponFrequencyMin, WeaponFrequencyMax);
		int freeWeaponCount = 0;
		Weapon[] sceneWeapons = UnityEngine.Object.FindObjectsOfType<Weapon>();
		foreach (Weapon weapon in sceneWeapons)
		{
			if (weapon && !weapon.hasBeenHeld && weapon.gold == 0)
			{
				freeWeaponCount++;
			}
		}
		if (freeWeaponCount < 20)
		{
			EntityManager.CreateWeapon(weapons[UnityEngine.Random.Range(0, weapons.Length)].weaponInfo.assetRef, GetRandomPosition() + Vector3.up, Quaternion.LookRotation(UnityEngine.Random.onUnitSphere.normalized), PrideTor.Vector3Zero, 0uL, 0u, 0u, 0, false, false, false, true, false, false, false, false, false, 0, 0);
		}
	}

	private void SetupPurchases()
	{
	}

	/// <summary>
	/// Scales a point in the unit disc onto the ellipse at y 0; with the default radii, (0.5, -0.5)
	/// becomes (5, 0, -10).
	/// </summary>
	private Vector3 GetRandomPosition()
	{
		Vector2 unitCirclePoint = UnityEngine.Random.insideUnitCircle;
		return new Vector3(unitCirclePoint.x * spawnRadiusX, 0f, unitCirclePoint.y * spawnRadiusZ);
	}

	/// <summary>
	/// Inclusive at both ends; false whenever minZ &gt; maxZ.
	/// </summary>
	private bool IsInZRange(Vector3 position, float minZ, float maxZ)
	{
		if (position.z >= minZ)
		{
			return position.z <= maxZ;
		}
		return false;
	}

	/// <summary>
	/// Destroys debris whose z lies in the slab the cleanup visual crossed this frame, so each
	/// slice is handled as the sweep passes. It removes disabled voxel enemies, body parts and
	/// voxel elements that are ownerless, dead or severed, every DontAddJoint object, loose
	/// unparented hand and foot joints, and named prop colliders not under an enemy.
	/// </summary>
	private void DestroyGarbageInZRange(float minZ, float maxZ)
	{
		int enemyCount = voxelEnemies.Length;
		for (int i = 0; i < enemyCount; i++)
		{
			if (voxelEnemies[i] == null)
			{
				continue;
			}
			Enemy enemy = voxelEnemies[i].GetComponent<Enemy>();
			if (enemy != null && !enemy.enabled && IsInZRange(voxelEnemies[i].transform.position, minZ, maxZ))
			{
				UnityEngine.Object.Destroy(voxelEnemies[i].gameObject);
			}
		}
		int bodypartCount = bps.Length;
		for (int j = 0; j < bodypartCount; j++)
		{
			if (bps[j] == null)
			{
				continue;
			}
			if ((!(bps[j].enemy != null) || bps[j].enemy.IsDead()) && IsInZRange(bps[j].transform.position, minZ, maxZ))
			{
				UnityEngine.Object.Destroy(bps[j].gameObject);
			}
		}
		int elementCount = ves.Length;
		for (int k = 0; k < elementCount; k++)
		{
			if (ves[k] == null)
			{
				continue;
			}
			if ((!(ves[k].enemy != null) || ves[k].severed || ves[k].enemy.IsDead()) && IsInZRange(ves[k].transform.position, minZ, maxZ))
			{
				UnityEngine.Object.Destroy(ves[k].gameObject);
			}
		}
		int dajCount = dajs.Length;
		for (int l = 0; l < dajCount; l++)
		{
			if (dajs[l] != null && IsInZRange(dajs[l].transform.position, minZ, maxZ))
			{
				UnityEngine.Object.Destroy(dajs[l].gameObject);
			}
		}
		int jointCount = joints.Count;
		for (int m = 0; m < jointCount; m++)
		{
			// The snapshot filter is applied again here because parenting and connections can
			// change between the snapshot and this frame.
			if (joints[m] == null || joints[m].connectedBody != null || joints[m].transform.parent != null || (joints[m].name != "RightFoot" && joints[m].name != "LeftFoot" && joints[m].name != "LeftHand" && joints[m].name != "RightHand"))
			{
				continue;
			}
			if (IsInZRange(joints[m].transform.position, minZ, maxZ))
			{
				UnityEngine.Object.Destroy(joints[m].gameObject);
			}
		}
		int colliderCount = colliders.Count;
		for (int n = 0; n < colliderCount; n++)
		{
			if (colliders[n] == null || colliders[n].GetComponentInParent<Enemy>())
			{
				continue;
			}
			// A CrabCore counts as debris only once it has no parent.
			if (colliders[n].name == "CrabCore" && colliders[n].transform.parent == null)
			{
				if (IsInZRange(colliders[n].transform.position, minZ, maxZ))
				{
					UnityEngine.Object.Destroy(colliders[n].gameObject);
				}
			}
			else if ((colliders[n].name.Contains("CrabCrystals") || colliders[n].name.StartsWith("GiantMageStaff") || colliders[n].name.StartsWith("MinionStaff") || colliders[n].name.StartsWith("TowerShield_Broken") || colliders[n].name.StartsWith("ChefHat")) && IsInZRange(colliders[n].transform.position, minZ, maxZ))
			{
				UnityEngine.Object.Destroy(colliders[n].gameObject);
			}
		}
	}

	/// <summary>
	/// Takes all scene snapshots once before moving, so objects created during the sweep are left
	/// alone. The visual then rises from y -50 to 50 over one second at z -80, crosses to z 80 over
	/// five seconds (rate 0.2) while destroying debris behind it, and sinks for one second before
	/// being hidden.
	/// </summary>
	private IEnumerator CleanupRoutine()
	{
		voxelEnemies = UnityEngine.Object.FindObjectsOfType<VoxelEnemy>();
		bps = UnityEngine.Object.FindObjectsOfType<Bodypart>();
		ves = UnityEngine.Object.FindObjectsOfType<VoxelElement>();
		dajs = UnityEngine.Object.FindObjectsOfType<DontAddJoint>();
		colliders.Clear();
		colliders.AddRange(UnityEngine.Object.FindObjectsOfType<Collider>());
		joints.Clear();
		joints.AddRange(UnityEngine.Object.FindObjectsOfType<CharacterJoint>());
		// Stepping colliderIndex back after RemoveAt keeps the next item from being skipped.
		for (int colliderIndex = 0; colliderIndex < colliders.Count; colliderIndex++)
		{
			if (colliders[colliderIndex] == null)
			{
				colliders.RemoveAt(colliderIndex);
				colliderIndex--;
			}
			else if (colliders[colliderIndex].GetComponentInParent<Enemy>())
			{
				colliders.RemoveAt(colliderIndex);
				colliderIndex--;
			}
			else if (colliders[colliderIndex].name == "CrabCore" && colliders[colliderIndex].transform.parent != null)
			{
				colliders.RemoveAt(colliderIndex);
				colliderIndex--;
			}
			else if (!colliders[colliderIndex].name.Contains("CrabCrystals") && !colliders[colliderIndex].name.StartsWith("GiantMageStaff") && !colliders[colliderIndex].name.StartsWith("MinionStaff") && !colliders[colliderIndex].name.StartsWith("TowerShield_Broken") && !colliders[colliderIndex].name.StartsWith("ChefHat"))
			{
				colliders.RemoveAt(colliderIndex);
				colliderIndex--;
			}
		}
		// Keeps only unconnected, unparented joints named as hands or feet.
		for (int jointIndex = 0; jointIndex < joints.Count; jointIndex++)
		{
			if (joints[jointIndex] == null || joints[jointIndex].connectedBody != null)
			{
				joints.RemoveAt(jointIndex);
				jointIndex--;
			}
			else if (joints[jointIndex].transform.parent != null || (joints[jointIndex].name != "RightFoot" && joints[jointIndex].name != "LeftFoot" && joints[jointIndex].name != "LeftHand" && joints[jointIndex].name != "RightHand"))
			{
				joints.RemoveAt(jointIndex);
				jointIndex--;
			}
		}
		float t = 0f;
		Vector3 startPos = new Vector3(0f, -50f, -80f);
		Vector3 sweepStartPos = new Vector3(0f, 50f, -80f);
		Vector3 endPos = new Vector3(0f, 50f, 80f);
		Vector3 loweredEndPos = new Vector3(0f, -50f, 80f);
		cleanupVisual.transform.localPosition = startPos;
		cleanupVisual.gameObject.SetActive(value: true);
		while (t < 1f)
		{
			t += Time.deltaTime;
			if (t > 1f)
			{
				t = 1f;
			}
			cleanupVisual.transform.localPosition = Vector3.LerpUnclamped(startPos, sweepStartPos, t);
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.2f;
			if (t > 1f)
			{
				t = 1f;
			}
			// Reading z before and after the move gives the slab just crossed; the first frame
			// starts at -80, and z only rises, so the range is never reversed.
			float oldZ = cleanupVisual.transform.localPosition.z;
			cleanupVisual.transform.localPosition = Vector3.LerpUnclamped(sweepStartPos, endPos, t);
			float newZ = cleanupVisual.transform.localPosition.z;
			DestroyGarbageInZRange(oldZ, newZ);
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			if (t > 1f)
			{
				t = 1f;
			}
			cleanupVisual.transform.localPosition = Vector3.LerpUnclamped(endPos, loweredEndPos, t);
			yield return null;
		}
		cleanupVisual.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Splits the combat time into hours, minutes and seconds: 3725.4 s gives 1, 2, 5 and shows
	/// "1:02:05", and 75 s shows "01:15"; hours are shown only when non-zero and are not padded.
	/// </summary>
	private void SetTimeText()
	{
		int hours = Mathf.FloorToInt(GameManager.LevelTimeInCombat * SecondsToHours);
		int minutes = Mathf.FloorToInt((GameManager.LevelTimeInCombat - hours * HoursToSeconds) * (60f / 3600f));
		int seconds = Mathf.FloorToInt(GameManager.LevelTimeInCombat - hours * HoursToSeconds - minutes * 60f);
		timeString.Clear();
		if (hours > 0)
		{
			timeString.Append(hours);
			timeString.Append(":");
		}
		if (minutes < 10)
		{
			timeString.Append("0");
		}
		timeString.Append(minutes);
		timeString.Append(":");
		if (seconds < 10)
		{
			timeString.Append("0");
		}
		timeString.Append(seconds);
		timerText.text = timeString.ToString();
	}

	/// <summary>
	/// Draws the spawn ellipse as 40 line segments at y 0.1, with sine on X and cosine on Z
	/// matching the radii GetRandomPosition uses.
	/// </summary>
	private void OnDrawGizmos()
	{
		int segmentCount = 40;
		float segmentAngle = 1f / segmentCount * ((float)Math.PI * 2f);
		Gizmos.color = Color.yellow;
		for (int i = 0; i < segmentCount; i++)
		{
			float startX = Mathf.Sin(i * segmentAngle) * spawnRadiusX;
			float startZ = Mathf.Cos(i * segmentAngle) * spawnRadiusZ;
			float endX = Mathf.Sin((i + 1) * segmentAngle) * spawnRadiusX;
			float endZ = Mathf.Cos((i + 1) * segmentAngle) * spawnRadiusZ;
			Gizmos.DrawLine(new Vector3(startX, 0.1f, startZ), new Vector3(endX, 0.1f, endZ));
		}
	}

	/// <summary>
	/// Ignored within 5 real seconds of the last accepted call. Otherwise each source plays with
	/// random fade values and a random play time of 0 to 2, so they do not start in unison; about
	/// 5% of members cheer and the rest clap before the sit routine settles them over 3 to 8
	/// seconds.
	/// </summary>
	[ContextMenu("Small Crowd Reaction")]
	public void SmallCrowdReaction()
	{
		if (Time.realtimeSinceStartup - 5f <= smallCheerTime)
		{
			return;
		}
		smallCheerTime = Time.realtimeSinceStartup;
		SoundLibrary.Sound sound = SoundLibrary.GetSound("CrowdSmallReaction");
		int i = 0;
		for (int soundCount = smallCrowdSounds.Length; i < soundCount; i++)
		{
			if (sound.hasFmod)
			{
				bigCrowdSounds[i].Play();
				continue;
			}
			smallCrowdSounds[i].FadeIn(sound, UnityEngine.Random.Range(0f, 0.3f), 0f, 1f, false, UnityEngine.Random.Range(0.2f, 0.5f));
			smallCrowdSounds[i].SetPlayTime(UnityEngine.Random.Range(0f, 2f));
		}
		CrowdGlobalReactionAnimation(UnityEngine.Random.Range(0.3f, 0.6f), 0.05f);
		StartCoroutine(CrowdSitRoutine(3f, 8f));
	}

	/// <summary>
	/// Has no throttle of its own; FullBigCrowdReaction applies the 7 s limit.
	/// </summary>
	private void BigCrowdReaction()
	{
		SoundLibrary.Sound sound = SoundLibrary.GetSound("CrowdBigReaction");
		int i = 0;
		for (int soundCount = bigCrowdSounds.Length; i < soundCount; i++)
		{
			if (sound.hasFmod)
			{
				bigCrowdSounds[i].Play();
				continue;
			}
			bigCrowdSounds[i].FadeIn(sound, UnityEngine.Random.Range(0f, 0.3f), 0f, 1f, false, UnityEngine.Random.Range(0.2f, 0.5f));
			bigCrowdSounds[i].SetPlayTime(UnityEngine.Random.Range(0f, 2f));
		}
	}

	private void BigCrowdGlobalReaction()
	{
		SoundLibrary.Sound sound = SoundLibrary.GetSound("CrowdGlobalBigReaction");
		int i = 0;
		for (int soundCount = bigCrowdGlobalSounds.Length; i < soundCount; i++)
		{
			if (sound.hasFmod)
			{
				bigCrowdSounds[i].Play();
				continue;
			}
			bigCrowdGlobalSounds[i].FadeIn(sound, UnityEngine.Random.Range(0f, 0.3f), 0f, 0.8f, false, UnityEngine.Random.Range(0.3f, 0.5f));
			bigCrowdGlobalSounds[i].SetPlayTime(UnityEngine.Random.Range(0f, 2f));
		}
	}

	/// <summary>
	/// Throttled to once per 7 real seconds; plays both big sound sets, makes about 90% of members
	/// cheer, lets senators clap and settles everyone over 5 to 8.5 seconds.
	/// </summary>
	[ContextMenu("Full Big Crowd Reaction")]
	public void FullBigCrowdReaction()
	{
		if (Time.realtimeSinceStartup - MinBigCheerTime <= bigCheerTime)
		{
			return;
		}
		bigCheerTime = Time.realtimeSinceStartup;
		BigCrowdReaction();
		BigCrowdGlobalReaction();
		CrowdGlobalReactionAnimation(UnityEngine.Random.Range(0.25f, 0.4f), 0.9f);
		StartCoroutine(CrowdSitRoutine(5f, 8.5f));
	}

	/// <summary>
	/// Destroys every crowd member still alive and empties the list.
	/// </summary>
	private void DeleteCrowd()
	{
		if (crowdMembers != null)
		{
			int i = 0;
			for (int count = crowdMembers.Count; i < count; i++)
			{
				if (crowdMembers[i])
				{
					UnityEngine.Object.Destroy(crowdMembers[i].gameObject);
				}
			}
		}
		crowdMembers.Clear();
	}

	/// <summary>
	/// Each member cheers with probability bigReactionAmount and claps otherwise. Senators react
	/// only when the amount is at least 0.9, each with 40% odds, and indices 0 to 2 are read
	/// without a null check.
	/// </summary>
	public void CrowdGlobalReactionAnimation(float crossFadeTime, float bigReactionAmount)
	{
		int i = 0;
		for (int count = crowdMembers.Count; i < count; i++)
		{
			if (UnityEngine.Random.value <= bigReactionAmount)
			{
				crowdMembers[i].CrossFade(CrowdCheerAnimations[UnityEngine.Random.Range(0, 2)], crossFadeTime, 0, UnityEngine.Random.value);
			}
			else
			{
				crowdMembers[i].CrossFade(CrowdClapAnimations[UnityEngine.Random.Range(0, 1)], crossFadeTime, 0, UnityEngine.Random.value);
			}
		}
		for (int j = 0; j < 3; j++)
		{
			if (bigReactionAmount >= 0.9f && UnityEngine.Random.value < 0.4f)
			{
				senators[j].CrossFade(CrowdClapAnimations[UnityEngine.Random.Range(0, 1)], crossFadeTime, 0, UnityEngine.Random.value);
			}
		}
	}

	/// <summary>
	/// Snapshots the current members, each with its own random return time between min and max. At
	/// min the senators sit again; after that each member cross-fades back to sitting when its time
	/// passes, and -1 marks it as done. Members added later are not included.
	/// </summary>
	private IEnumerator CrowdSitRoutine(float min, float max)
	{
		List<Animator> animators = new List<Animator>();
		List<float> times = new List<float>();
		int numMembers = 0;
		for (int i = 0; i < crowdMembers.Count; i++)
		{
			animators.Add(crowdMembers[i]);
			times.Add(UnityEngine.Random.Range(min, max));
			numMembers++;
		}
		float t = 0f;
		while (t < min)
		{
			t += Time.deltaTime;
			yield return null;
		}
		for (int j = 0; j < 3; j++)
		{
			// Stops at the first missing senator, leaving any after it as they are.
			if (senators[j] == null)
			{
				break;
			}
			senators[j].CrossFade(CrowdSitAnimations[UnityEngine.Random.Range(0, 4)], UnityEngine.Random.Range(0.4f, 1.4f), 0, UnityEngine.Random.value);
		}
		while (t < max)
		{
			t += Time.deltaTime;
			for (int k = 0; k < numMembers; k++)
			{
				if (times[k] >= 0f && times[k] <= t)
				{
					times[k] = -1f;
					if (animators[k] == null)
					{
						break;
					}
					animators[k].CrossFade(CrowdSitAnimations[UnityEngine.Random.Range(0, 4)], UnityEngine.Random.Range(0.4f, 1.4f), 0, UnityEngine.Random.value);
				}
			}
			yield return null;
		}
	}
}

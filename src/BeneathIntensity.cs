/*
 * Drives adaptive music from enemy activity through a single registered instance. Start waits for
 * the sound system and level generation, then picks the level's music and stage table. Each
 * LateUpdate turns the enemy trigger's readings into raw and smoothed intensity and moves through
 * ordered music stages using thresholds and minimum times. It pushes state, intensity, proximity
 * and detection to PTTRMusicManager, with death, shop, boss and challenge situations overriding
 * the stage music. Other code can add one-frame intensity through AddIntensity.
 */
using System;
using System.Collections;
using UnityEngine;

public class BeneathIntensity : MonoBehaviour
{
	private void Awake()
	{
		// Registered in Awake so the static AddIntensity can reach this object; OnDestroy clears
		// it.
		BeneathIntensity.Instance = this;
	}

	/// <summary>
	/// Waits for FMOD before touching music parameters, then for level generation so the level
	/// index and area are final.
	/// </summary>
	private IEnumerator Start()
	{
		while (!JALVIRIOSoundManager.HasSetupFMOD())
		{
			yield return null;
		}
		// Starting values pushed while the level is still being built.
		PTTRMusicManager.SetPursuerDistance(1000f);
		PTTRMusicManager.SetVolumeFade(0f);
		while (ModuleLevelGenerator.GeneratingLevel)
		{
			yield return null;
		}
		int currentLevelIndex = Beneath.GetCurrentLevelIndex();
		// The stage table is chosen by level index; stages 2 and 3 then take timing and thresholds
		// from the detected and combat values in SoundSettings, so each table needs at least four
		// stages.
		this.levelMusicStage = this.levelMusicStages[Beneath.GetCurrentLevelIndex()];
		// Caps how high the stage index can climb in LateUpdate.
		this.intensityLevels = this.levelMusicStage.stages.Length;
		this.levelMusicStage.stages[2].minTimeInStageBeforeDecreasing = SoundSettings.MinTimeInDetectedBeforeDecreasing;
		this.levelMusicStage.stages[2].enterThreshold = SoundSettings.EnterThresholdForDetected;
		this.levelMusicStage.stages[2].exitThreshold = SoundSettings.ExitThresholdForDetected;
		this.levelMusicStage.stages[3].minTimeInStageBeforeDecreasing = SoundSettings.MinTimeInCombatBeforeDecreasing;
		this.levelMusicStage.stages[3].enterThreshold = SoundSettings.EnterThresholdForCombat;
		this.levelMusicStage.stages[3].exitThreshold = SoundSettings.ExitThresholdForCombat;
		if (!Beneath.InTransition)
		{
			// Area 4 picks a construct track from the room number; numbers outside 0 to 4 fall
			// back to Construct_1.
			if (Beneath.CurrentArea == 4)
			{
				if (Beneath.CurrentTricksterRoom == 0)
				{
					PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Construct_Biker_Bar);
				}
				else if (Beneath.CurrentTricksterRoom == 1)
				{
					PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Construct_Disco);
				}
				else if (Beneath.CurrentTricksterRoom == 2)
				{
					PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Construct_Prison);
				}
				else if (Beneath.CurrentTricksterRoom == 3)
				{
					PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Construct_Pirate_Cove);
				}
				else if (Beneath.CurrentTricksterRoom == 4)
				{
					PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Construct_2);
				}
				else
				{
					PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Construct_1);
				}
			}
			else
			{
				// Other areas map level index to the enum by an offset of 2, so index 3 selects
				// the member with value 5.
				PTTRMusicManager.SetLevel((PTTRMusicManager.Level)(2 + currentLevelIndex));
			}
			this.SetLevels(0);
		}
		else
		{
			// During a transition the music uses the area's first level and the Transition state;
			// LateUpdate skips all stage logic until the transition ends or everyone dies.
			PTTRMusicManager.SetLevel((PTTRMusicManager.Level)(2 + Beneath.GetAreaLevelIndex(0)));
			this.SetLevels(0);
			PTTRMusicManager.SetState(PTTRMusicManager.State.Transition);
		}
		PTTRMusicManager.SetPursuerDistance(1000f);
		this.intensityEnemyTrigger = EntityManager.MainPlayer.GetComponentInChildren<BeneathIntensityEnemyTrigger>();
		this.player = CharacterManager.player;
		// Set only after the trigger and player are cached, because LateUpdate reads both once
		// this is true.
		this.setup = true;
		yield break;
	}

	private void OnDestroy()
	{
		PTTRMusicManager.SetVolumeFade(0f);
		BeneathIntensity.Instance = null;
	}

	private void LateUpdate()
	{
		// The manager's intensity update runs every frame, even before setup and during
		// transitions.
		PTTRMusicManager.UpdateIntensity();
		if (!this.setup || (Beneath.InTransition && !GameManager.AllDead))
		{
			return;
		}
		// If everyone dies mid-transition, the death state is set once deathStateWait passes
		// DeathStateDelay.
		if (Beneath.InTransition && GameManager.AllDead)
		{
			if (PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Death)
			{
				this.deathStateWait += Time.deltaTime;
				if (this.deathStateWait > DeathStateDelay)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.Death);
				}
			}
			return;
		}
		// Enemy intensity is recalculated once accumulated unscaled, unpaused time exceeds
		// enemyIntensityUpdateFrequency.
		this.timeSinceEnemyIntensityUpdate += TimeScaleManager.UnscaledUnPausedDeltaTime;
		if (this.timeSinceEnemyIntensityUpdate > this.enemyIntensityUpdateFrequency)
		{
			this.intensityEnemyTrigger.UpdateEnemyIntensity();
		}
		// Raw intensity is the trigger's scaled intensity plus the AddIntensity amounts gathered
		// since the last pass, which are cleared just below.
		this.intensityImmediate = this.GetCurrentIntensity() + this.frameExtraIntensity;
		float combatIntensity = this.intensityEnemyTrigger.combatIntensity;
		int numEnemies = this.intensityEnemyTrigger.numEnemies;
		int numDetectedEnemies = this.intensityEnemyTrigger.numDetectedEnemies;
		float maxIntensityFromTier = this.intensityEnemyTrigger.maxIntensityFromTier;
		this.player.numEnemiesDetected = numDetectedEnemies;
		this.frameExtraIntensity = 0f;
		// Treats the frame as if no enemies were near, while the trigger itself keeps updating.
		if (this.zeroIntensity)
		{
			this.intensityImmediate = 0f;
			combatIntensity = 0f;
			numEnemies = 0;
			numDetectedEnemies = 0;
			maxIntensityFromTier = 0f;
		}
		Vector3 targetPosition = this.player.GetTargetPosition();
		// Records a new peak when raw intensity reaches both the current peak and the
		// SoundSettings minimum, with its time, player position and detected count.
		if (this.intensityImmediate >= this.highIntensity && this.intensityImmediate >= SoundSettings.MinIntensityBeforeCanHoldHighValue)
		{
			this.highIntensity = this.intensityImmediate;
			this.highIntensityTime = Time.time;
			this.highIntensityPosition = targetPosition;
			this.highIntensityEnemyCount = numDetectedEnemies;
		}
		if (this.highIntensity > 0f)
		{
			this.enemyRatioComparedToHighIntensity = 0f;
			if (this.highIntensityEnemyCount > 0)
			{
				this.enemyRatioComparedToHighIntensity = numDetectedEnemies / (float)this.highIntensityEnemyCount;
			}
		}
		// The peak is held while the ratio of detected enemies to the count at the peak stays
		// above both SoundSettings ratios, and either the peak is recent or the player is still
		// near where it happened; 2 of 4 enemies gives 0.5. Otherwise the peak is discarded.
		if (this.highIntensity > 0f && this.enemyRatioComparedToHighIntensity > SoundSettings.EnemyRatioBeforeWillDropCombatIntensity && this.enemyRatioComparedToHighIntensity > SoundSettings.EnemyRatioBeforeCanDropCombatIntensity && (this.highIntensityTime > Time.time - SoundSettings.TimeAtLowRatioBeforeCombatIntensityCanDrop || PrideTor.DistanceSqr(this.highIntensityPosition, targetPosition) < SoundSettings.DistanceFromIntenseCombatBeforeDropSqr))
		{
			this.highIntensityHeld = true;
			this.intensityImmediate = this.highIntensity;
		}
		else
		{
			this.highIntensityHeld = false;
			this.highIntensity = 0f;
			this.highIntensityTime = 0f;
		}
		float newSmoothIntensity;
		// Smoothing rises and falls at separate rates; with defaults 5 and 0.3, going from 0 to 1
		// takes 0.2 s while falling back takes about 3.3 s.
		if (this.intensityImmediate > this.intensitySmooth)
		{
			newSmoothIntensity = Mathf.MoveTowards(this.intensitySmooth, this.intensityImmediate, Time.deltaTime * this.smoothChangeIncreaseRate);
		}
		else if (this.intensityImmediate < this.intensitySmooth)
		{
			newSmoothIntensity = Mathf.MoveTowards(this.intensitySmooth, this.intensityImmediate, Time.deltaTime * this.smoothChangeDecreaseRate);
		}
		else
		{
			newSmoothIntensity = this.intensitySmooth;
		}
		newSmoothIntensity = Mathf.Max(0f, newSmoothIntensity);
		// Recent attacks or hits add a fixed 0.15 to the value tested against stage thresholds,
		// but not to the music intensity parameter.
		float combatBonus = (combatIntensity > 0f) ? 0.15f : 0f;
		BeneathMusicStages.MusicStage musicStage = this.levelMusicStage.stages[this.intensityLevel];
		if (musicStage.setProximity)
		{
			// Each undetected enemy adds 0.1 proximity, so ten or more give 1; each detected one
			// adds 0.15 detection.
			PTTRMusicManager.SetProximity(Mathf.Clamp01((numEnemies - numDetectedEnemies) * 0.1f));
		}
		if (musicStage.setDetection)
		{
			PTTRMusicManager.SetDetection(Mathf.Clamp01(numDetectedEnemies * 0.15f));
		}
		if (!Beneath.InChallenge && musicStage.setIntensity)
		{
			// Music intensity is where the smoothed value sits between the stage's min and max
			// combat intensity, capped by the trigger's tier limit of 0.5, 0.7 or 1.
			float stageIntensity = PrideTor.InverseLerpClamped(musicStage.minCombatIntensity, musicStage.maxCombatIntensity, newSmoothIntensity);
			if (stageIntensity > maxIntensityFromTier)
			{
				stageIntensity = maxIntensityFromTier;
			}
			if (stageIntensity > this.intensityParameterCurrent)
			{
				// Rising speed grows with the gap: 0.1 or less moves at
				// intensityIncreasePerSecondMin, 0.3 or more at the max, linearly between; falling
				// uses one fixed rate, and the stage curve shapes the value sent.
				this.intensityParameterCurrent = Mathf.MoveTowards(this.intensityParameterCurrent, stageIntensity, Time.deltaTime * PrideTor.Lerp(this.intensityIncreasePerSecondMin, this.intensityIncreasePerSecondMax, Mathf.InverseLerp(this.intensityIncreaseMinDistance, this.intensityIncreaseMaxDistance, stageIntensity - this.intensityParameterCurrent)));
			}
			else
			{
				this.intensityParameterCurrent = Mathf.MoveTowards(this.intensityParameterCurrent, stageIntensity, Time.deltaTime * this.intensityDecreasePerSecond);
			}
			PTTRMusicManager.SetIntensity(musicStage.intensityCurve.Evaluate(this.intensityParameterCurrent));
		}
		// Set when a stage that needs the volume fade at zero wants to drop; the end of this
		// method then lowers the fade instead of raising it.
		bool dropWaitingForFade = false;
		this.timeAtIntensityLevel += Time.deltaTime;
		// Special situations are checked in priority order and each marks inSpecialState; stage
		// changes happen only in the final branch, and none of this runs while a scene loads.
		if (!NetSceneManager.Instance.IsLoading())
		{
			if (GameManager.AllDead)
			{
				this.inSpecialState = true;
				if (PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Death)
				{
					this.deathStateWait += Time.deltaTime;
					if (this.deathStateWait > DeathStateDelay)
					{
						PTTRMusicManager.SetState(PTTRMusicManager.State.Death);
					}
				}
			}
			else if (Beneath.InShop)
			{
				this.inSpecialState = true;
				if (PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Shop)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.Shop);
				}
			}
			else if (Beneath.BossStopMusic)
			{
				this.inSpecialState = true;
				if (!this.bossFightStopMusic)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);
					this.bossFightStopMusic = true;
				}
			}
			else if (Beneath.InBossFight)
			{
				this.inSpecialState = true;
				if (!this.inBossFight)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.Combat2);
					this.inBossFight = true;
					this.bossFightTimer = 0f;
				}
				this.bossFightTimer += Time.deltaTime;
				// For the first 5 seconds intensity is pinned at 1, then follows 1 minus the
				// boss's health clamped to 0 to 1, so 0.25 health gives 0.75.
				if (this.bossFightTimer < 5f)
				{
					PTTRMusicManager.SetIntensity(1f);
				}
				else
				{
					PTTRMusicManager.SetIntensity(Mathf.Clamp01(1f - BossHealthHUD.Instance.currentBossHealth));
				}
			}
			else if (Beneath.BossKilledThisLevel)
			{
				this.inSpecialState = true;
				if (!this.postBossFightMusic)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.Success);
					this.postBossFightMusic = true;
				}
			}
			else if (Beneath.InBossFightIntro)
			{
				this.inSpecialState = true;
				// Reapplies the intro state if something else changed it during the intro.
				if (!this.inBossFightIntro || PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.BossIntro)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.BossIntro);
				}
				this.inBossFightIntro = true;
			}
			else if (Beneath.InChallenge)
			{
				this.inSpecialState = true;
				if (PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Challenge)
				{
					PTTRMusicManager.SetState(PTTRMusicManager.State.Challenge);
				}
				PTTRMusicManager.SetIntensity(Beneath.ChallengeTimeProgress);
			}
			else
			{
				// For 5 seconds after a challenge completes music is stopped and follows the end
				// progress; afterwards the current stage's state is restored once.
				if (Beneath.ChallengeCompleteTime > Time.time - 5f)
				{
					this.wasStoppedFromChallenge = true;
					if (PTTRMusicManager.GetCurrentState() != PTTRMusicManager.State.Stop)
					{
						PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);
					}
					PTTRMusicManager.SetIntensity(Beneath.EndChallengeTimeProgress);
				}
				else if (this.wasStoppedFromChallenge)
				{
					this.wasStoppedFromChallenge = false;
					PTTRMusicManager.SetState(this.levelMusicStage.stages[this.intensityLevel].musicState);
				}
				bool cascadingDrop = false;
				// Drops can cascade through several stages in one frame because the minimum time
				// is skipped after the first drop, while climbing resets timeAtIntensityLevel and
				// so normally rises one stage per frame.
				for (;;)
				{
					if (newSmoothIntensity + combatBonus < this.levelMusicStage.stages[this.intensityLevel].exitThreshold)
					{
						bool requiresVolumeFade0ToDecrease = this.levelMusicStage.stages[this.intensityLevel].requiresVolumeFade0ToDecrease;
						// Dropping needs the fade at zero where the stage requires it, and either
						// enough time in the stage or a drop already made this frame.
						if ((!requiresVolumeFade0ToDecrease || PTTRMusicManager.currentVolumeFade <= 0f) && (cascadingDrop || this.timeAtIntensityLevel > this.levelMusicStage.stages[this.intensityLevel].minTimeInStageBeforeDecreasing))
						{
							this.intensitySmooth = newSmoothIntensity;
							if (this.intensityLevel <= 0)
							{
								break;
							}
							this.SetLevels(this.intensityLevel - 1);
							cascadingDrop = true;
							continue;
						}
						if (requiresVolumeFade0ToDecrease)
						{
							dropWaitingForFade = true;
						}
						// While a drop is blocked, the smoothed value is held at the exit
						// threshold so it cannot sink further while waiting.
						this.intensitySmooth = this.levelMusicStage.stages[this.intensityLevel].exitThreshold;
						break;
					}
					// Climbing needs a higher stage whose enter threshold, combat intensity
					// threshold and detected enemy count are all reached; otherwise the new
					// smoothed value is kept.
					if (this.intensityLevel >= this.intensityLevels - 1 || !(newSmoothIntensity + combatBonus >= this.levelMusicStage.stages[this.intensityLevel + 1].enterThreshold) || !(combatIntensity >= this.levelMusicStage.stages[this.intensityLevel + 1].combatIntensityThreshold) || numDetectedEnemies < this.levelMusicStage.stages[this.intensityLevel + 1].detectedThreshold)
					{
						this.intensitySmooth = newSmoothIntensity;
						break;
					}
					if (!(this.timeAtIntensityLevel > this.levelMusicStage.stages[this.intensityLevel].minTimeInStageBeforeIncreasing))
					{
						// Too early to climb, so the smoothed value is pinned to this stage's
						// enter threshold rather than building up.
						this.intensitySmooth = this.levelMusicStage.stages[this.intensityLevel].enterThreshold;
						break;
					}
					this.intensitySmooth = newSmoothIntensity;
					this.SetLevels(this.intensityLevel + 1);
					this.timeAtIntensityLevel = 0f;
				}
				// After any special situation ends, the current stage is reapplied so its forced
				// parameters and music state replace the special ones.
				if (this.inSpecialState)
				{
					this.inSpecialState = false;
					this.SetLevels(this.intensityLevel);
				}
			}
		}
		// Stages needing the fade at zero raise it each frame unless a drop is waiting, which
		// lowers it until the drop can happen; other stages always lower it.
		if (this.levelMusicStage.stages[this.intensityLevel].requiresVolumeFade0ToDecrease)
		{
			if (!dropWaitingForFade)
			{
				PTTRMusicManager.IncreaseVolumeFade(Time.deltaTime);
				return;
			}
			PTTRMusicManager.DecreaseVolumeFade(Time.deltaTime);
			return;
		}
		else
		{
			PTTRMusicManager.DecreaseVolumeFade(Time.deltaTime);
		}
	}

	/// <summary>
	/// Applies the stage's forced parameters, where negative values leave the parameter alone, and
	/// its music state, except within 5 seconds after a challenge completes, when the stopped state
	/// is kept.
	/// </summary>
	private void SetLevels(int newLevel)
	{
		this.intensityLevel = newLevel;
		BeneathMusicStages.MusicStage musicStage = this.levelMusicStage.stages[newLevel];
		if (musicStage.forceProximity >= 0f)
		{
			PTTRMusicManager.SetProximity(musicStage.forceProximity);
		}
		if (musicStage.forceDetection >= 0f)
		{
			PTTRMusicManager.SetDetection(musicStage.forceDetection);
		}
		if (musicStage.forceIntensity >= 0f)
		{
			PTTRMusicManager.SetIntensity(musicStage.forceIntensity);
		}
		if (!(Beneath.ChallengeCompleteTime > Time.time - 5f))
		{
			PTTRMusicManager.SetState(this.levelMusicStage.stages[newLevel].musicState);
		}
	}

	/// <summary>
	/// Amounts add up until the next LateUpdate past setup, which uses them once and resets them.
	/// </summary>
	public static void AddIntensity(float amount)
	{
		BeneathIntensity.Instance.frameExtraIntensity += amount;
	}

	private float GetCurrentIntensity()
	{
		// With the default scale of 0.1, a trigger intensity of 5 gives 0.5.
		return this.intensityEnemyTrigger.intensity * this.intensityScale;
	}

	public string GetDebugText(out Color colour)
	{
		// Empty before setup; otherwise coloured by the stage's music state, with white for
		// unlisted states.
		colour = Color.white;
		if (!this.setup)
		{
			return "";
		}
		switch (this.levelMusicStage.stages[this.intensityLevel].musicState)
		{
		case PTTRMusicManager.State.Arrival:
			colour = Color.green;
			break;
		case PTTRMusicManager.State.Explore:
			colour = Color.cyan;
			break;
		case PTTRMusicManager.State.Detected:
			colour = Color.yellow;
			break;
		case PTTRMusicManager.State.Combat1:
			colour = Color.red;
			break;
		case PTTRMusicManager.State.Combat2:
			colour = Color.magenta;
			break;
		}
		return string.Format("Music Stage: {0}, Intensity: {1} (smoothed), {2} (raw), Enemies: {3} (Detected: {4} Cap: {11}), Raw Combat Intensity: {5} | Held: {6}, Held At: {7}, Held Time: {8}, Held Distance: {9}, Held Ratio: {10}", new object[]
		{
			this.levelMusicStage.stages[this.intensityLevel].name,
			this.intensitySmooth,
			this.intensityImmediate,
			this.intensityEnemyTrigger.numEnemies,
			this.intensityEnemyTrigger.numDetectedEnemies,
			this.intensityEnemyTrigger.combatIntensity,
			this.highIntensityHeld,
			this.highIntensity,
			this.highIntensityHeld ? (Time.time - this.highIntensityTime) : 0f,
			((this.highIntensityHeld && this.player) ? Vector3.Distance(this.player.GetTargetPosition(), this.highIntensityPosition) : 0f).ToString() + "/" + SoundSettings.DistanceFromIntenseCombatBeforeDrop.ToString(),
			(this.enemyRatioComparedToHighIntensity > 0f) ? (this.highIntensityEnemyCount / this.enemyRatioComparedToHighIntensity) : 0f,
			this.intensityEnemyTrigger.maxIntensityFromTier
		});
	}

	private void OnDrawGizmos()
	{
		if (this.highIntensityHeld)
		{
			// Shows the radius around the held peak position within which the peak can be kept.
			Gizmos.DrawWireSphere(this.highIntensityPosition, SoundSettings.DistanceFromIntenseCombatBeforeDrop);
		}
	}

	public float smoothChangeIncreaseRate = 5f;

	public float smoothChangeDecreaseRate = 0.3f;

	public float intensityIncreasePerSecondMin = 0.1f;

	public float intensityIncreasePerSecondMax = 0.3f;

	public float intensityDecreasePerSecond = 0.05f;

	private float intensityIncreaseMinDistance = 0.1f;

	private float intensityIncreaseMaxDistance = 0.3f;

	public float intensityImmediate;

	public float intensitySmooth;

	public float intensityParameterCurrent;

	public BeneathMusicStages[] levelMusicStages;

	private BeneathMusicStages levelMusicStage;

	private int intensityLevel;

	/// <summary>
	/// Default only; Start replaces it with the stage count.
	/// </summary>
	private int intensityLevels = 3;

	/// <summary>
	/// Seconds in the current stage; reset only when climbing.
	/// </summary>
	public float timeAtIntensityLevel;

	public float frameExtraIntensity;

	public float intensityScale = 0.1f;

	/// <summary>
	/// Seconds of unscaled, unpaused time between enemy intensity recalculations.
	/// </summary>
	public float enemyIntensityUpdateFrequency = 4f;

	public float timeSinceEnemyIntensityUpdate;

	public BeneathIntensityEnemyTrigger intensityEnemyTrigger;

	private float currentProximity;

	private float desiredProximity;

	private bool setup;

	private bool inSpecialState;

	private bool inBossFight;

	private bool bossFightStopMusic;

	private bool inBossFightIntro;

	private bool postBossFightMusic;

	private bool wasStoppedFromChallenge;

	private bool highIntensityHeld;

	private Vector3 highIntensityPosition;

	private float highIntensityTime;

	private int highIntensityEnemyCount;

	private float highIntensity;

	private float enemyRatioComparedToHighIntensity;

	/// <summary>
	/// Starts at 1 against DeathStateDelay of 1.5, so the first death switch comes after about 0.5
	/// s.
	/// </summary>
	private float deathStateWait = 1f;

	private const float DeathStateDelay = 1.5f;

	private const float ChallengeCompleteMusicTime = 5f;

	private float bossFightTimer;

	/// <summary>
	/// Set at runtime by other code and not saved with the object.
	/// </summary>
	[NonSerialized]
	public bool zeroIntensity;

	private PTTRPlayer player;

	public static BeneathIntensity Instance;
}

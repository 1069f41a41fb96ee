/*
 * Plays a one-shot impact sound when an enemy body part hits a non-physics voxel layer, but only
 * after Setup has enabled it and until its five-second window runs out (unless keep is set). Two
 * throttles apply: a global one shared by every instance through the static last time and last
 * size, and a per-instance one. The sound receives the character type, the clamped impact speed
 * and the part size as parameters.
 */
using UnityEngine;

public class EnemyBodypartSoundTrigger : MonoBehaviour
{
	private const float Lifetime = 5f;
	public const int MinSize = 6;
	private const float MinVelocity = 1f;

	private const float MinVelocitySqr = 1f;
	private const float MaxVelocity = 40f;

	public static SoundLibrary.Sound BodypartCollision;
	public static SoundLibrary.Sound BodypartCollisionPlayer;

	private float age;
	private float lastSoundTime;

	/// <summary>
	/// Static, so one impact anywhere holds back the impact sounds of every other body part until
	/// the global cooldown passes.
	/// </summary>
	private static float	LastSoundGlobally				= 0f;
	private static float	LastSoundSizeGlobally			= 0f;

	private static string[] ParameterNames = { "CharacterType", "Velocity", "Size" };
	private float size;
	/// <summary>
	/// One shared buffer, filled just before each PlayOneShotSimple call in the same order as
	/// ParameterNames.
	/// </summary>
	private static float[] ParameterValues = new float[3];

	private float	thisSoundType;

	private bool keep;

	private void Awake()
	{
		// Starts disabled, so OnCollisionEnter ignores hits until Setup is called.
		enabled = false;
	}

	public void Setup(Enemy.SoundType soundType, float size, bool keep = false)
	{
		enabled = true;
		thisSoundType = (int) soundType;
		this.size = size;
		this.keep = keep;
		age = 0f;
	}

	/// <summary>
	/// Restarts the five-second window without changing the type, size or keep flag.
	/// </summary>
	public void ResetLifetime()
	{
		age = 0f;
	}

	private void Update()
	{
		if (!keep)
		{
			age += Time.deltaTime;
			if (age >= 5f)
			{
				enabled = false;
			}
		}
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		if (!enabled)
		{
			return;
		}
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		bool	triggerSound = realtimeSinceStartup - LastSoundGlobally > SoundSettings.GlobalBodypartImpactMinRetriggerSoundFrequency;
		
		// Inside the global cooldown, a part still plays if its size exceeds the last part's size
		// by more than the configured margin, so a big part is not silenced by a small one.
		if (!triggerSound && (size - SoundSettings.GlobalBodypartImpactLimitOvercomeByGreaterSize) > LastSoundSizeGlobally)
		{
			triggerSound = true;
		}

		if (triggerSound && LayerManager.IsLayerNonPhysicsVoxel(collisionInfo.gameObject.layer) && realtimeSinceStartup - lastSoundTime > SoundSettings.BodypartImpactMinRetriggerSoundFrequency)
		{
			float sqrMagnitude = collisionInfo.relativeVelocity.sqrMagnitude;
			if (sqrMagnitude > MinVelocitySqr)
			{
				LastSoundGlobally = realtimeSinceStartup;
				LastSoundSizeGlobally = size;

				lastSoundTime = realtimeSinceStartup;
				
				// Speed is over 1 here; it is capped at 40, so a relative speed of 55 is sent as
				// 40.
				float velocity = Mathf.Sqrt(sqrMagnitude);
				if (velocity > MaxVelocity)
				{
					velocity = MaxVelocity;
				}

				ParameterValues[0] = thisSoundType;
				ParameterValues[1] = velocity;
				ParameterValues[2] = size;

				JALVIRIOSoundManager.PlayOneShotSimple(BodypartCollision, collisionInfo.GetContact(0).point, null, true, ParameterNames, ParameterValues);
			}
		}
	}
}

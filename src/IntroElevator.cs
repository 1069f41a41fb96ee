/*
 * Plays an opening elevator ride unless the saved progress says to skip it. Start raises the
 * elevator by startOffset and lifts its barrier. It also parents the local player to a spawn point
 * and hides remote player models. Update then runs three phases in order: slide the elevator into
 * its placed position, swing the barrier down, and release control, showing a rank object after
 * rankingShowTime. Player control stays off every frame until the last phase.
 */
using UnityEngine;

// Token: 0x0200034B RID: 843
public class IntroElevator : MonoBehaviour
{
	// Token: 0x060014B4 RID: 5300 RVA: 0x000B162C File Offset: 0x000AF82C
	private void Start()
	{
		// The intro is skipped once at least one run is recorded, unless the player chose to watch
		// it; forceIntro overrides this below.
		this.skipIntro = (Beneath.progression.GetValue(Beneath.SavedValues.NumRuns).GetInt() > 0 && !Beneath.progression.GetValue(Beneath.SavedValues.ChosenWatchIntro).GetBool());
		if (NetworkManager.IsMultiplayerAndHost)
		{
			// The host syncs shards whether or not the intro plays.
			Beneath.DoShardSync();
		}
		if (!this.skipIntro || this.forceIntro)
		{
			//play the intro elevator effect
			this.endPosition = this.elevatorTransform.localPosition;
			// The placed position becomes the end, and a world-space offset gives the start; the
			// default (100,0,0) starts 100 units along world x.
			this.elevatorTransform.Translate(this.startOffset, Space.World);
			this.startPosition = this.elevatorTransform.localPosition;
			
			this.barrierDownRotation = this.elevatorBarrierTransform.localRotation;
			// The placed rotation is the down pose, and by default the up pose is 90 degrees about
			// world y from it.
			this.elevatorBarrierTransform.Rotate(this.barrierUpRotationAmount, Space.World);
			this.barrierUpRotation = this.elevatorBarrierTransform.localRotation;

			// Moves time from 0 to 1 at speed units per second before slowdown: 5 over 100 units
			// gives 0.05 per second, 20 seconds at full speed.
			this.lerpTimeRecip = this.speed / this.startOffset.magnitude;
			this.elevatorTransform.localPosition = this.startPosition;
			if (EntityManager.MainPlayerTransform)
			{
				PTTRPlayer.CanControl = false;
				if (NetworkManager.IsMultiplayer)
				{
					// Needs one playerSpawns entry per player list index.
					EntityManager.MainPlayerTransform.SetParent(this.playerSpawns[NetworkManager.OurPlayerListIndex]);
				}
				else
				{
					EntityManager.MainPlayerTransform.SetParent(this.playerSpawn);
				}
				// Teleporting and then zeroing local position makes the player ride with the
				// elevator.
				EntityManager.MainPlayer.CorrectiveTeleport(EntityManager.MainPlayerTransform.parent.position);
				EntityManager.MainPlayerTransform.localPosition = Vector3.zero;
			}
			this.elevatorSound.Play();
			if (NetworkManager.IsMultiplayer)
			{
				// Remote models stay hidden during the ride and are shown again on arrival in
				// Update.
				for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
				{
					if (!NetworkManager.Instance.connectedPlayers[i].self && NetworkManager.Instance.connectedPlayers[i].netPlayerModel)
					{
						NetworkManager.Instance.connectedPlayers[i].netPlayerModel.Hide();
					}
				}
			}
		}
		else
		{
			// Setting both timers to 1 makes Update skip straight to releasing control.
			this.time = 1;
			this.barrierTime = 1;
			ObjectUtils.DeactivateGameobjects(this.introTexts);
		}
	}

	// Token: 0x060014B5 RID: 5301 RVA: 0x000B1830 File Offset: 0x000AFA30
	private void Update()
	{
		if (this.time < 1f)
		{
			// Speed scales with distance to the end over 10 units: 5 units away gives 0.5, half
			// speed, and the clamp below keeps at least 10 percent so the ride still finishes.
			float distanceFactor = Mathf.Clamp01(Vector3.Distance(this.elevatorTransform.position, this.endPosition) / 10f);
			this.elevatorSound.FMODSetParameter(IntroElevator.ElevatorParameterName, Mathf.Clamp01(distanceFactor));
			this.time += Time.deltaTime * this.lerpTimeRecip * Mathf.Clamp(distanceFactor, 0.1f, 1f);
			// The stop sound plays once, near the end of the ride.
			if (this.time > 0.99f && distanceFactor < 0.1f && !this.stoppedElevatorSound)
			{
				this.stoppedElevatorSound = true;
				JALVIRIOSoundManager.PlayOneShot(IntroElevator.SoundElevatorStop, this.elevatorSound.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			}
			// On arrival the timer is clamped, the ride sound gives way to the gate sound, the
			// camera shakes and remote models reappear.
			if (this.time > 1f)
			{
				this.time = 1f;
				this.elevatorSound.Stop(true, false);
				this.elevatorGateSound.Play();
				CameraEffects.Shake(0.015f, 0.015f, 0.3f);
				if (NetworkManager.IsMultiplayer)
				{
					for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
					{
						if (!NetworkManager.Instance.connectedPlayers[i].self && NetworkManager.Instance.connectedPlayers[i].netPlayerModel)
						{
							NetworkManager.Instance.connectedPlayers[i].netPlayerModel.Show();
						}
					}
				}
			}
			// Applied after clamping so the last frame lands exactly on the end, and the player is
			// re-zeroed to follow.
			this.elevatorTransform.localPosition = Vector3.Lerp(this.startPosition, this.endPosition, this.time);
			EntityManager.MainPlayerTransform.localPosition = Vector3.zero;
			PTTRPlayer.CanControl = false;
			return;
		}
		if (this.barrierTime < 1f)
		{
			// At 0.5 per second the barrier takes 2 seconds to close.
			this.barrierTime += Time.deltaTime * this.barrierLerpTimeRecip;
			if (this.barrierTime > 1f)
			{
				this.barrierTime = 1f;
				JALVIRIOSoundManager.PlayOneShot(IntroElevator.SoundElevatorGateStop, this.elevatorBarrierTransform.position, JALVIRIOSoundManager.SoundType.Effect);
				this.elevatorGateSound.Stop(true, false);
				CameraEffects.Shake(0.01f, 0.01f, 0.2f);
			}
			this.elevatorBarrierTransform.localRotation = Quaternion.Slerp(this.barrierUpRotation, this.barrierDownRotation, this.barrierTime);
			PTTRPlayer.CanControl = false;
			return;
		}
		// Runs once: unparents the player, faces them at -90 degrees yaw and restores control.
		if (!this.hasEnabledControl)
		{
			this.hasEnabledControl = true;
			EntityManager.MainPlayerTransform.parent = null;
			EntityManager.MainPlayer.SetRotation(Quaternion.Euler(0f, -90f, 0f));
			PTTRPlayer.CanControl = true;
		}
		// 5 seconds after control returns, the rank object indexed by Beneath.Rank is shown, and
		// disabling the component stops Update.
		if (this.rankingShowTime > 0f)
		{
			this.rankingShowTime -= Time.deltaTime;
			if (this.rankingShowTime <= 0f)
			{
				this.rankings[Beneath.Rank].SetActive(true);
				base.enabled = false;
			}
		}
	}

	// Token: 0x04001FF2 RID: 8178
	private const  string SoundElevatorGateStop = "FacilityElevatorDoorStop";

	// Token: 0x04001FF3 RID: 8179
	private const string SoundElevatorStop = "FacilityElevatorStop";

	// Token: 0x04001FF4 RID: 8180
	public Transform elevatorTransform;

	// Token: 0x04001FF5 RID: 8181
	public Transform elevatorBarrierTransform;

	// Token: 0x04001FF6 RID: 8182
	public Transform playerSpawn;

	// Token: 0x04001FF7 RID: 8183
	public Transform[] playerSpawns;

	// Token: 0x04001FF8 RID: 8184
	public bool forceIntro;

	// Token: 0x04001FF9 RID: 8185
	public bool skipIntro;

	// Token: 0x04001FFA RID: 8186
	public GameObject[] rankings;
    
	// Token: 0x04001FFB RID: 8187
	public GameObject[] introTexts;

	// Token: 0x04001FFC RID: 8188
	public Vector3 startOffset = new Vector3(100f, 0f, 0f);

	// Token: 0x04001FFD RID: 8189
	public Vector3 barrierUpRotationAmount = new Vector3(0f, 90f, 0f);

	// Token: 0x04001FFE RID: 8190
	public float speed = 5f;

	// Token: 0x04001FFF RID: 8191
	private float time;

	// Token: 0x04002000 RID: 8192
	private float barrierTime;

	// Token: 0x04002001 RID: 8193
	private Vector3 startPosition;

	// Token: 0x04002002 RID: 8194
	private Vector3 endPosition;

	// Token: 0x04002003 RID: 8195
	private float lerpTimeRecip = 1f;

	// Token: 0x04002004 RID: 8196
	private float barrierLerpTimeRecip = 0.5f;

	// Token: 0x04002005 RID: 8197
	private Quaternion barrierDownRotation;

	// Token: 0x04002006 RID: 8198
	private Quaternion barrierUpRotation;

	// Token: 0x04002007 RID: 8199
	private float rankingShowTime = 5f;

	// Token: 0x04002008 RID: 8200
	public JALVIRIOSoundSource elevatorSound;

	// Token: 0x04002009 RID: 8201
	public JALVIRIOSoundSource elevatorGateSound;

	// Token: 0x0400200A RID: 8202
	private const string ElevatorParameterName = "elevatorSpeed";

	// Token: 0x0400200D RID: 8205
	private bool hasEnabledControl;

	// Token: 0x0400200E RID: 8206
	private bool stoppedElevatorSound;
}

/*
 * Aims a ceiling turret at aimTargetFinal in each LateUpdate while active. The target is smoothed
 * in the turret's local space and the body yaws around world up toward it. The remaining height
 * and horizontal distance go to an AimIK target, which is solved only when it moves. With doSound
 * set, Start begins a looping motor sound whose TurretSpeed parameter follows how far
 * soundTransform1 turned that frame; OnDestroy stops it.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class CeilingTurret : MonoBehaviour
{
	public Transform rotationDirection;

	public Transform rotationTransform;

	public AimIK aimIK;

	public Transform aimTarget;

	public Transform aimTargetFinal;

	/// <summary>
	/// Smoothed aim point in rotationDirection's local space, held about 10 units out while a final
	/// target is set.
	/// </summary>
	public Vector3 relativeAimTargetCurrent;

	public float targetChangeSpeed = 50f;

	public float angularRotationSpeed = 50f;

	public float totalSpeedMod = 1f;

	private Vector3 previousPosition;

	private const string String_TurretSpeed = "TurretSpeed";

	public bool active;

	public bool doSound;

	public Transform soundTransform1;

	private float soundValue;

	private Vector3 previousSoundDir;

	private JALVIRIOSoundSource sound;

	public bool hasSetTarget;

	private void Start()
	{
		if (this.doSound)
		{
			this.previousSoundDir = this.soundTransform1.forward;
			// The loop starts with TurretSpeed at 0, from the one-element zero array.
			this.sound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("CeilingTurretMotor"), this.soundTransform1.position, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, true, new string[]
			{
				"TurretSpeed"
			}, new float[1], true, false, false, null);
		}
	}

	private void OnDestroy()
	{
		if (this.doSound && this.sound)
		{
			this.sound.Stop(true, true);
			this.sound = null;
		}
	}

	public void LateUpdate()
	{
		if (this.active)
		{
			if (this.aimTargetFinal)
			{
				Vector3 localTarget = this.rotationDirection.InverseTransformPoint(this.aimTargetFinal.position);
				float magnitude = localTarget.magnitude;
				// Normalising to length 10 makes the smoothing step independent of target
				// distance: with speeds 50 and 1 the point moves at most 50 units per second.
				localTarget = localTarget / magnitude * 10f;
				this.relativeAimTargetCurrent = Vector3.MoveTowards(this.relativeAimTargetCurrent, localTarget, this.targetChangeSpeed * this.totalSpeedMod * Time.deltaTime);
			}
			// Yaw of the smoothed point around local up, e.g. x = 10, z = 0 gives 90 degrees.
			float yawRadians = Mathf.Atan2(this.relativeAimTargetCurrent.x, this.relativeAimTargetCurrent.z);
			if (yawRadians != 0f)
			{
				float yawDegrees = Mathf.Rad2Deg * yawRadians;
				float angle;
				if (yawDegrees < 0f)
				{
					// Turns a share of the remaining yaw each frame, clamped so it never
					// overshoots: 30 degrees at dt 0.01 and speed 50 gives a 15-degree step, while
					// at dt 0.02 the product of 30 is capped at 30.
					angle = Mathf.Clamp(yawDegrees * Time.deltaTime * this.angularRotationSpeed * this.totalSpeedMod, yawDegrees, 0f);
				}
				else
				{
					angle = Mathf.Clamp(yawDegrees * Time.deltaTime * this.angularRotationSpeed * this.totalSpeedMod, 0f, yawDegrees);
				}
				this.rotationTransform.Rotate(0f, angle, 0f, Space.World);
			}
			float y = this.relativeAimTargetCurrent.y;
			// After the yaw, the aim becomes a point in the vertical plane: height y and
			// horizontal distance z.
			float z = Mathf.Sqrt(this.relativeAimTargetCurrent.x * this.relativeAimTargetCurrent.x + this.relativeAimTargetCurrent.z * this.relativeAimTargetCurrent.z);
			Vector3 aimPosition = new Vector3(0f, y, z);
			// The IK solver is updated by hand, and only when this point changes.
			if (aimPosition.y != this.previousPosition.y || aimPosition.z != this.previousPosition.z)
			{
				this.previousPosition = aimPosition;
				this.aimTarget.localPosition = aimPosition;
				this.aimIK.solver.Update();
			}
			if (this.doSound)
			{
				// The raw sound value is the number of degrees the sound transform turned since
				// last frame.
				float angleDelta = Vector3.Angle(this.soundTransform1.forward, this.previousSoundDir);
				this.previousSoundDir = this.soundTransform1.forward;
				this.soundValue = angleDelta;
				if (this.hasSetTarget)
				{
					// With a target set, the parameter is on or off: a turn of 0.15 degrees or
					// more in a frame gives 1, and less gives 0.
					this.soundValue = Mathf.Clamp01(this.soundValue * 2f);
					if (this.soundValue < 0.3f)
					{
						this.soundValue = 0f;
					}
					else
					{
						this.soundValue = 1f;
					}
				}
				else
				{
					// Without a target, the parameter is 0.1 for a turn of at most 0.1 degrees in
					// a frame, and 0.25 otherwise.
					this.soundValue = Mathf.Clamp(this.soundValue, 0.1f, 0.25f);
					if (this.soundValue > 0.1f)
					{
						this.soundValue = 0.25f;
					}
				}
				this.sound.FMODSetParameter("TurretSpeed", this.soundValue);
			}
		}
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
	}
}

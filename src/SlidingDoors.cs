/*
 * Opens and closes a sliding door according to who is near it: rigidbodies inside its trigger, the
 * local player measured by distance from the trigger centre, and remote players reported by
 * network messages. The first arrival sets Opening and the last departure sets Closing. When
 * openTimeMin is positive, closing instead waits until nobody has been near for that many seconds.
 * Update turns Opening and Closing into the clip and sounds once the opposite clip has finished.
 * Doors register by doorID in a static table so network handlers can reach them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlidingDoors : MonoBehaviour
{
	public enum State
	{
		Opening = 0,
		Closing = 1,
		Open = 2,
		Closed = 3
	}

	private List<Rigidbody> charactersInsideTrigger = new List<Rigidbody>();

	private Vector3 triggerCenter;

	/// <summary>
	/// Squared open radius; OnEnable replaces the default of 1 with the sphere trigger's radius
	/// squared when a sphere trigger exists.
	/// </summary>
	private float openDistanceSqr = 1f;

	private Rigidbody mainPlayerRigidbody;

	private bool playerInRange;

	/// <summary>
	/// Remote players near this door, each added or removed as the sender of the current network
	/// packet.
	/// </summary>
	private List<NetworkManager.NetPlayer> otherPlayersInRange = new List<NetworkManager.NetPlayer>();

	public float openTimeMin;

	private float lastOpenTime;

	public JALVIRIOSoundSource openSound;

	public JALVIRIOSoundSource closeSound;

	public Transform openSoundPoint;

	public Transform closeSoundPoint;

	public string openSoundName;

	public string closeSoundName;

	public float openSoundDuration = 3f;

	public float closeSoundDuration = 3f;

	public bool secondarySound;

	public JALVIRIOSoundSource openSound2;

	public JALVIRIOSoundSource closeSound2;

	public Transform openSound2Point;

	public Transform closeSound2Point;

	public string openSound2Name;

	public string closeSound2Name;

	public bool locked;

	public SecurityPanel securityPanel;

	public byte doorID;

	private const string Animation_DoorOpen = "DoorOpen";

	private const string Animation_DoorClose = "DoorClose";

	public State state = State.Closed;

	private Animation thisAnimation;

	private AnimationState animationOpenState;

	private AnimationState animationCloseState;

	/// <summary>
	/// Keyed by doorID, so if two enabled doors share an ID, only the one enabled later is
	/// reachable from the network.
	/// </summary>
	public static Dictionary<byte, SlidingDoors> SceneSlidingDoors = new Dictionary<byte, SlidingDoors>(32);

	private void OnEnable()
	{
		SceneSlidingDoors[doorID] = this;
		thisAnimation = GetComponentInChildren<Animation>();
		thisAnimation.playAutomatically = false;
		thisAnimation.Stop();
		// ClampForever holds each clip on its last frame with normalizedTime at or past 1, which
		// Update uses to tell that a clip has finished.
		animationOpenState = thisAnimation["DoorOpen"];
		animationOpenState.wrapMode = WrapMode.ClampForever;
		animationCloseState = thisAnimation["DoorClose"];
		animationCloseState.wrapMode = WrapMode.ClampForever;
		// Poses the door at the end of the clip that matches its starting state, so it does not
		// visibly animate when enabled.
		if (state == State.Closed)
		{
			thisAnimation["DoorClose"].enabled = true;
			thisAnimation["DoorClose"].weight = 1f;
			thisAnimation["DoorClose"].normalizedTime = 1f;
		}
		else if (state == State.Open)
		{
			thisAnimation["DoorOpen"].enabled = true;
			thisAnimation["DoorOpen"].weight = 1f;
			thisAnimation["DoorOpen"].normalizedTime = 1f;
		}
		SphereCollider sphereCollider = GetComponent<SphereCollider>();
		if (sphereCollider)
		{
			openDistanceSqr = sphereCollider.radius * sphereCollider.radius;
			triggerCenter = base.transform.TransformPoint(sphereCollider.center);
		}
		else
		{
			triggerCenter = base.transform.position;
		}
	}

	private void Start()
	{
		if (EntityManager.MainPlayer)
		{
			mainPlayerRigidbody = EntityManager.MainPlayer.GetComponent<Rigidbody>();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// The local player is skipped because Update tracks it by distance; when
		// GameManager.IsBeneathHub is set, only colliders under a FacilityDoorOpener count.
		if (other.attachedRigidbody && !charactersInsideTrigger.Contains(other.attachedRigidbody) && (!GameManager.IsBeneathHub || other.GetComponentInParent<FacilityDoorOpener>()) && other.attachedRigidbody != mainPlayerRigidbody)
		{
			AddRigidbodyInRange(other.attachedRigidbody);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.attachedRigidbody)
		{
			RemoveRigidbodyInRange(other.attachedRigidbody);
		}
	}

	private void Update()
	{
		// Drops destroyed or deactivated bodies that never raised a trigger exit; if that empties
		// the door and no timer is set, the door closes.
		if (charactersInsideTrigger.RemoveAll((Rigidbody rb) => rb == null || (rb != mainPlayerRigidbody && !rb.gameObject.activeInHierarchy)) > 0 && charactersInsideTrigger.Count == 0 && otherPlayersInRange.Count == 0 && openTimeMin <= 0f)
		{
			CloseDoor();
		}
		if (mainPlayerRigidbody != null)
		{
			float distanceSqr = Vector3.SqrMagnitude(mainPlayerRigidbody.position - triggerCenter);
			// Entering and leaving act only when playerInRange changes, so each crossing sends one
			// message: 1 for entering and 0 for leaving.
			if (distanceSqr < openDistanceSqr && !playerInRange)
			{
				playerInRange = true;
				AddRigidbodyInRange(mainPlayerRigidbody);
				if (NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(1, doorID, PTTRNet.MessageTypeSlidingDoorTrigger), PTTRNet.MessageTypeSlidingDoorTrigger);
				}
			}
			else if (distanceSqr > openDistanceSqr && playerInRange)
			{
				playerInRange = false;
				RemoveRigidbodyInRange(mainPlayerRigidbody);
				if (NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(0, doorID, PTTRNet.MessageTypeSlidingDoorTrigger), PTTRNet.MessageTypeSlidingDoorTrigger);
				}
			}
		}
		if (openTimeMin > 0f)
		{
			// With a timer, lastOpenTime is refreshed on every frame that someone is near, so the
			// door closes openTimeMin seconds after the last of them leaves.
			if (charactersInsideTrigger.Count == 0 && otherPlayersInRange.Count == 0)
			{
				if ((state == State.Open || state == State.Opening) && Time.time - lastOpenTime > openTimeMin)
				{
					CloseDoor();
				}
			}
			else
			{
				lastOpenTime = Time.time;
			}
		}
		// Opening waits for the close clip to reach its end before playing the open clip, and
		// closing waits the same way on the open clip.
		if (state == State.Opening && animationCloseState.normalizedTime >= 1f)
		{
			DoOpenDoor();
		}
		else if (state == State.Closing && animationOpenState.normalizedTime >= 1f)
		{
			DoCloseDoor();
		}
	}

	public float GetOpenAmount()
	{
		float openAmount = 0f;
		if (state == State.Open || state == State.Closing)
		{
			// Ignores the first 30% of the open clip; for example, normalizedTime 0.65 gives (0.65
			// − 0.3) / 0.7 = 0.5.
			openAmount = Mathf.Clamp01((animationOpenState.normalizedTime - 0.3f) / 0.7f);
		}
		else if (state == State.Closed || state == State.Opening)
		{
			// The door reads as fully shut once the close clip passes 70%; at 0.35 it reads as 0.5
			// open.
			openAmount = 1f - Mathf.InverseLerp(0f, 0.7f, animationCloseState.normalizedTime);
		}
		return openAmount;
	}

	public bool IsACharacterInRange()
	{
		return charactersInsideTrigger.Count > 0;
	}

	public static void AddPlayerToDoor(byte doorID)
	{
		if (SceneSlidingDoors.TryGetValue(doorID, out var value))
		{
			value.AddOtherPlayerInRange();
		}
	}

	public static void RemovePlayerFromDoor(byte doorID)
	{
		if (SceneSlidingDoors.TryGetValue(doorID, out var value))
		{
			value.RemoveOtherPlayerInRange();
		}
	}

	private void AddRigidbodyInRange(Rigidbody rbody)
	{
		if (!charactersInsideTrigger.Contains(rbody))
		{
			charactersInsideTrigger.Add(rbody);
		}
		// Only the first arrival can start opening; later arrivals just join the list.
		if (charactersInsideTrigger.Count == 1 && state != State.Opening && state != State.Open)
		{
			OpenDoor();
		}
	}

	private void RemoveRigidbodyInRange(Rigidbody rbody)
	{
		if (charactersInsideTrigger.Contains(rbody))
		{
			charactersInsideTrigger.Remove(rbody);
		}
		if (charactersInsideTrigger.Count == 0 && otherPlayersInRange.Count == 0 && openTimeMin <= 0f)
		{
			CloseDoor();
		}
	}

	public void AddOtherPlayerInRange()
	{
		if (!otherPlayersInRange.Contains(NetworkManager.Instance.CurrentPacketSender))
		{
			otherPlayersInRange.Add(NetworkManager.Instance.CurrentPacketSender);
			if (state != State.Opening && state != State.Open)
			{
				OpenDoor();
			}
		}
	}

	public void RemoveOtherPlayerInRange()
	{
		if (otherPlayersInRange.Contains(NetworkManager.Instance.CurrentPacketSender))
		{
			otherPlayersInRange.Remove(NetworkManager.Instance.CurrentPacketSender);
			if (charactersInsideTrigger.Count == 0 && otherPlayersInRange.Count == 0 && openTimeMin <= 0f)
			{
				CloseDoor();
			}
		}
	}

	/// <summary>
	/// A locked door keeps its state and only reports a denial to its security panel.
	/// </summary>
	public void OpenDoor()
	{
		if (!locked)
		{
			if (securityPanel)
			{
				securityPanel.Approved();
			}
			state = State.Opening;
		}
		else if (securityPanel)
		{
			securityPanel.Denied();
		}
	}

	public void CloseDoor()
	{
		if (state == State.Opening || state == State.Open)
		{
			state = State.Closing;
		}
	}

	private void DoOpenDoor()
	{
		thisAnimation.Play("DoorOpen");
		if (openSoundPoint)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(openSoundName), openSoundPoint.position, openSoundPoint, openSoundDuration);
			if (secondarySound && openSound2Point)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(openSound2Name), openSound2Point.position, openSound2Point, openSoundDuration);
			}
		}
		state = State.Open;
	}

	private void DoCloseDoor()
	{
		thisAnimation.Play("DoorClose");
		if (closeSoundPoint)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(closeSoundName), closeSoundPoint.position, closeSoundPoint, closeSoundDuration);
			if (secondarySound && closeSound2Point)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(closeSound2Name), closeSound2Point.position, closeSound2Point, closeSoundDuration);
			}
		}
		state = State.Closed;
	}
}

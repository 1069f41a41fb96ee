/*
 * Keeps a Rigidbody in step across a networked session: the peer that simulates it (the host while
 * no player owns it, or a player holding ownership) sends compressed position and orientation from
 * FixedUpdate at a rate that falls with distance, and other peers store received poses in a
 * four-slot ring that LateUpdate interpolates through. TakeOwnership claims the body and announces
 * it by RFC; when ownTime runs out the owner sends a last pose and an end packet carrying
 * velocities, so the next simulating peer carries on the motion. The component removes itself in
 * single player.
 */
using System;
using Beebyte.Obfuscator;
using TNet;
using UnityEngine;

[RequireComponent(typeof(TNObject))]
public class JALVIRIOSyncRigidbody : MonoBehaviour
{
	private const int NumUpdateLODs = 4;

	/// <summary>
	/// Squared distances of 15, 30 and 60 units; a body nearer than threshold k gets LOD k, and one
	/// beyond the last gets LOD 3.
	/// </summary>
	private static float[] SqrMagnitudeUpdateLODs = new float[3] { 225f, 900f, 3600f };

	private static float[] UpdatesPerSecond = new float[4] { 4f, 3f, 2f, 1f };

	/// <summary>
	/// Seconds between sends for each LOD, e.g. LOD 2 gives 1/2 = 0.5 s.
	/// </summary>
	private static float[] UpdatesPerSecondRecip = new float[4]
	{
		1f / UpdatesPerSecond[0],
		1f / UpdatesPerSecond[1],
		1f / UpdatesPerSecond[2],
		1f / UpdatesPerSecond[3]
	};

	/// <summary>
	/// Awake clamps this to 5 and turns LOD off at 1 or below; below 0.001 FixedUpdate does nothing
	/// at all.
	/// </summary>
	public float updatesPerSecond = 4f;

	public bool isActive = true;

	public bool isImportant;

	private const float TimeToOwn = 3f;

	/// <summary>
	/// Counts down in unscaled seconds every FixedUpdate once the start delay is over; while
	/// positive, DoSync ignores incoming poses, and when the local player owns the body, reaching
	/// zero releases ownership.
	/// </summary>
	private float ownTime;

	/// <summary>
	/// 0 means no player owns the body, which leaves the host simulating it.
	/// </summary>
	private ulong owningPlayerID;

	private bool doLOD = true;

	/// <summary>
	/// Holds seconds, not a rate: the reciprocal DoSync picks, added to a pose's arrival time to
	/// set when that pose should be reached.
	/// </summary>
	private float currentUpdateRate = 4f;

	/// <summary>
	/// Random delay of 0.5 to 4 s from Awake during which FixedUpdate returns early, so bodies
	/// spawned together do not start sending on the same step.
	/// </summary>
	private float skipForSeconds = 0f;

	private Quaternion netLastRotation = Quaternion.identity;

	private Quaternion netNextRotation = Quaternion.identity;

	[NonSerialized]
	public bool desiredKinematic;

	private TNet.TNObject tnObject;

	private Transform mTrans;
	private Rigidbody mRbVal;

	/// <summary>
	/// Seconds left until the next send; UpdateInterval refills it from the LOD table and
	/// TakeOwnership zeroes it so a new owner sends on its next step.
	/// </summary>
	private float mNext;

	/// <summary>
	/// Sleep state from the previous FixedUpdate, written at its end; used both to skip sends while
	/// asleep and to spot a wake-up for auto-claiming.
	/// </summary>
	private bool mWasSleeping;

	/// <summary>
	/// Updated only in the sending branch, after the asleep-twice early return, so it flags the
	/// first awake step for an immediate send.
	/// </summary>
	private bool sleepingLastFrame;

	/// <summary>
	/// The sender increments it after each packet, wrapping 255 to 0, and a receiver adopts each
	/// accepted id, so a peer that later owns the body continues from the last number it saw.
	/// </summary>
	private byte syncId = 0;

	/// <summary>
	/// LateUpdate leaves the transform alone until at least one pose has arrived.
	/// </summary>
	private int numSyncPacketsReceived = 0;

	private float nextUpdateTime;

	private Vector3 netLastPosition;

	private float netLastTime;

	private Vector3 netNextPosition;

	private float netNextTime;

	private Vector3 mLastPos;

	private Quaternion mLastRot;

	private const int NetRecordsCount = 4;

	/// <summary>
	/// Ring of the last four poses: netIndex marks the newest slot and netTimes holds the real time
	/// at which each pose should be reached.
	/// </summary>
	private int netIndex = 0;

	private Vector3[] netPositions;

	private Quaternion[] netRotations;

	private float[] netTimes;

	/// <summary>
	/// Falls back to GetComponent whenever the cached reference is null, so callers can use it
	/// before Awake has run.
	/// </summary>
	public Rigidbody mRb
	{
		get
		{
			if (mRbVal == null)
			{
				mRbVal = GetComponent<Rigidbody>();
			}
			return mRbVal;
		}
		set
		{
			mRbVal = value;
		}
	}

	private void Awake()
	{
		if (NetworkManager.IsSinglePlayer)
		{
			// Nothing below runs in single player, so the ring arrays stay unallocated.
			base.enabled = false;
			UnityEngine.Object.Destroy(this);
			return;
		}
		skipForSeconds = UnityEngine.Random.Range(0.5f, 4f);
		netPositions = new Vector3[4];
		netRotations = new Quaternion[4];
		netTimes = new float[4];
		mTrans = base.transform;
		mRbVal = GetComponent<Rigidbody>();
		mLastPos = mTrans.position;
		mLastRot = mTrans.rotation;
		if (updatesPerSecond > 5f)
		{
			updatesPerSecond = 5f;
		}
		if (updatesPerSecond <= 1f)
		{
			doLOD = false;
		}
		tnObject = GetComponent<TNet.TNObject>();
		UpdateInterval();
		sleepingLastFrame = mRbVal.IsSleeping();
	}

	/// <summary>
	/// Chooses a LOD from distance to other players and stores its send interval in mNext. The
	/// do-while walks the player list, skipping our own index, until a tested player is within 15
	/// units or the list ends; the distance then compared is that of the last player tested. E.g.
	/// 20 units (400) fails 225, passes 900, giving LOD 1 and 1/3 s. With LOD off or a single
	/// player it stays at LOD 0, 0.25 s.
	/// </summary>
	private void UpdateInterval()
	{
		int lodIndex = 0;
		int playerCount = (NetworkManager.IsSinglePlayer ? 1 : NetworkManager.Instance.numPlayers);
		if (doLOD && playerCount > 1)
		{
			float closestSqrDistance = float.MaxValue;
			Vector3 position = base.transform.position;
			int playerIndex = 0;
			do
			{
				if (NetworkManager.OurPlayerListIndex != playerIndex)
				{
					closestSqrDistance = Vector3.SqrMagnitude(position - NetworkManager.ConstantPlayerPositions[playerIndex]);
				}
				playerIndex++;
			}
			while (closestSqrDistance > SqrMagnitudeUpdateLODs[0] && playerIndex < playerCount);
			while (lodIndex < 3 && !(closestSqrDistance < SqrMagnitudeUpdateLODs[lodIndex]))
			{
				lodIndex++;
			}
		}
		mNext = UpdatesPerSecondRecip[lodIndex];
	}

	public void TakeTemporaryOwnership(bool force = false)
	{
		TakeOwnership(3f, force);
	}

	/// <summary>
	/// Claims the body only when nobody owns it or force is set: records the local ID, tells the
	/// others through the ownership RFC and zeroes mNext. If the local player already owns it only
	/// the duration is refreshed; if another player owns it nothing changes.
	/// </summary>
	public void TakeOwnership(float newOwnTime, bool force = false)
	{
		if (owningPlayerID == 0 || force)
		{
			ownTime = newOwnTime;
			owningPlayerID = NetworkManager.PlayerID;
			bool ownsHost = false;
			// ownsHost is fixed to false here, so the flags byte is always 1.
			byte ownershipFlags = (byte)(1 | (ownsHost ? 2 : 0));
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncRigidbodyOwnership, ownershipFlags);
			mNext = 0f;
		}
		else if (owningPlayerID == NetworkManager.PlayerID)
		{
			ownTime = newOwnTime;
		}
	}

	public void ChangeOwnTime(float newOwnTime)
	{
		if (owningPlayerID == NetworkManager.PlayerID)
		{
			ownTime = newOwnTime;
		}
	}

	private void FixedUpdate()
	{
		if (updatesPerSecond < 0.001f)
		{
			return;
		}
		if (skipForSeconds > 0f)
		{
			skipForSeconds -= Time.unscaledDeltaTime;
			return;
		}
		// Runs before the isActive check, so ownership time expires even on inactive bodies.
		ownTime -= Time.unscaledDeltaTime;
		if (!isActive)
		{
			return;
		}
		bool isSleeping = true;
		bool hasRigidbody = mRbVal != null;
		// Reading mRb refills mRbVal when the cached value is null, so mRbVal can be used after
		// this check.
		if (hasRigidbody || mRb != null)
		{
			hasRigidbody = true;
			isSleeping = mRbVal.IsSleeping();
			// A client claims an unowned body the step it wakes (asleep last step, awake now) if
			// the local player is alive, within 5 units (25 squared) and the closest player to it.
			if (owningPlayerID == 0 && NetworkManager.IsMultiplayerAndNotHost && !GameManager.IsDead && !isSleeping && mWasSleeping && PrideTor.DistanceSqr(mRbVal.position, EntityManager.MainPlayerTransform.position) < 25f && CharacterManager.GetClosestPlayer(mRbVal.position).IsLocalPlayer())
			{
				TakeTemporaryOwnership();
			}
		}
		// The local peer simulates and sends when it owns the body, or when it is host and no
		// player owns it.
		if (hasRigidbody && (owningPlayerID == NetworkManager.PlayerID || (owningPlayerID == 0 && NetworkManager.IsMultiplayerAndHost)))
		{
			// Ownership ran out: send a final pose, then the end packet with velocities, and hand
			// control back to the host.
			if (owningPlayerID == NetworkManager.PlayerID && ownTime <= 0f)
			{
				Vector3 pos = mTrans.position;
				Quaternion rot = mTrans.rotation;
				NetworkManager.Instance.TNObjectSendMessage(isImportant, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncRigidbody, BuildSyncPacket(pos, rot));
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncRigidbodyEndOwnership, BuildEndOwnPacket());
				owningPlayerID = 0uL;
			}
			else
			{
				mRbVal.isKinematic = desiredKinematic;
				if (isSleeping && mWasSleeping)
				{
					return;
				}
				// A fresh wake-up skips the interval timer so the first moving pose goes out at
				// once.
				bool justWokeUp = !isSleeping && sleepingLastFrame;
				sleepingLastFrame = isSleeping;
				mNext -= Time.unscaledDeltaTime;
				if (mNext > 0f && !justWokeUp)
				{
					return;
				}
				UpdateInterval();
				Vector3 position = mTrans.position;
				Quaternion rotation = mTrans.rotation;
				// Sends only after sleep, after any change of position, or when the rotation moved
				// more than about 28 degrees, since the dot of two unit quaternions is the cosine
				// of half the angle between them.
				if (mWasSleeping || position != mLastPos || Quaternion.Dot(rotation, mLastRot) < 0.97f)
				{
					if (float.IsNaN(position.x))
					{
						// A NaN position is rolled back to the last sent one and nothing is sent.
						mTrans.position = mLastPos;
					}
					else
					{
						mLastPos = position;
						mLastRot = rotation;
						if (tnObject.uid == 0)
						{
							// A network uid of 0 switches syncing off; from then on LateUpdate
							// keeps stamping the current pose into the ring.
							isActive = false;
						}
						else
						{
							NetworkManager.Instance.TNObjectSendMessage(isImportant, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncRigidbody, BuildSyncPacket(position, rotation));
							netNextPosition = base.transform.position;
							netNextRotation = base.transform.rotation;
							netNextTime = netLastTime;
							// Overwrites the current ring slot with the pose just sent instead of
							// advancing netIndex.
							netPositions[netIndex] = netNextPosition;
							netRotations[netIndex] = netNextRotation;
							netTimes[netIndex] = netNextTime;
						}
					}
				}
			}
		}
		else if (hasRigidbody)
		{
			// The next line may make the body kinematic, and Unity supports only speculative
			// continuous detection on kinematic bodies.
			if (mRbVal.collisionDetectionMode == CollisionDetectionMode.ContinuousDynamic)
			{
				mRbVal.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
			}
			// Clients always hold non-owned bodies kinematic; the host does so only while a player
			// owns the body.
			mRbVal.isKinematic = NetworkManager.IsMultiplayerAndNotHost || owningPlayerID != 0 || desiredKinematic;
		}
		mWasSleeping = isSleeping;
	}

	private void LateUpdate()
	{
		// Non-owning peers that have received poses drive the transform from the ring; the host
		// skips this while no player owns the body, since it simulates it.
		if (isActive && numSyncPacketsReceived > 0 && (owningPlayerID != 0 || !NetworkManager.IsMultiplayerAndHost) && owningPlayerID != NetworkManager.PlayerID)
		{
			// While the newest pose is still due in the future, play back from the ring; once it
			// is due, snap to it.
			if (netNextTime >= Time.realtimeSinceStartup)
			{
				int lowestIndexBeforeNow = 0;
				float lowestTimeBeforeNow = -1f;
				float realtimeSinceStartup = Time.realtimeSinceStartup;
				// Finds the latest record due at or before now; the slot after it in the ring
				// holds the next newer pose. E.g. times 10.0, 10.25, 10.5, 9.75 at now 10.3 select
				// slot 1, so nextIndex is 2.
				for (int i = 0; i < 4; i++)
				{
					float recordTime = netTimes[i];
					if (recordTime <= realtimeSinceStartup && recordTime > lowestTimeBeforeNow)
					{
						lowestIndexBeforeNow = i;
						lowestTimeBeforeNow = recordTime;
					}
				}
				int nextIndex = (lowestIndexBeforeNow + 1) % 4;
				// Covers a latest record over 2 s old, or none at all (time stays -1): snap to the
				// upcoming pose instead of blending from stale data.
				if (lowestTimeBeforeNow < realtimeSinceStartup - 2f)
				{
					if (netTimes[nextIndex] > realtimeSinceStartup)
					{
						base.transform.position = netPositions[nextIndex];
						base.transform.rotation = netRotations[nextIndex];
					}
				}
				else if (netTimes[nextIndex] > realtimeSinceStartup)
				{
					// InverseLerp clamps t to 0..1, so the unclamped blends never extrapolate
					// here; 10.25 to 10.5 at 10.3 gives t = 0.2.
					float t = Mathf.InverseLerp(netTimes[lowestIndexBeforeNow], netTimes[nextIndex], realtimeSinceStartup);
					Vector3 position = Vector3.LerpUnclamped(netPositions[lowestIndexBeforeNow], netPositions[nextIndex], t);
					Quaternion rotation = Quaternion.SlerpUnclamped(netRotations[lowestIndexBeforeNow], netRotations[nextIndex], t);
					base.transform.position = position;
					base.transform.rotation = rotation;
				}
				else
				{
					base.transform.position = netPositions[lowestIndexBeforeNow];
					base.transform.rotation = netRotations[lowestIndexBeforeNow];
				}
			}
			else
			{
				base.transform.position = netNextPosition;
				base.transform.rotation = netNextRotation;
			}
		}
		if (!isActive)
		{
			// Keeps the current slot at the live pose and time so playback resumes from here.
			netPositions[netIndex] = base.transform.position;
			netRotations[netIndex] = base.transform.rotation;
			netTimes[netIndex] = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Nine bytes: byte 0 is the kinematic flag, then four UInt16 values at offsets 1, 3, 5 and 7:
	/// velocity direction, velocity magnitude as a half float, angular direction and angular
	/// magnitude. All four stay 0 when the body sleeps or moves at 0.1 or less, and angular values
	/// are filled only when linear speed passes that test.
	/// </summary>
	private byte[] BuildEndOwnPacket()
	{
		ushort velocityDirection = 0;
		ushort velocityMagnitude = 0;
		ushort angularDirection = 0;
		ushort angularMagnitude = 0;
		byte[] packet = new byte[9];
		packet[0] = (byte)(desiredKinematic ? 1 : 0);
		if (!mRbVal.IsSleeping())
		{
			float magnitude = mRbVal.velocity.magnitude;
			if (Mathf.Abs(magnitude) > 0.1f)
			{
				velocityDirection = JALVIRIOCompression.CompressDirectionVectorToUInt16(mRbVal.velocity / magnitude);
				velocityMagnitude = Mathf.FloatToHalf(magnitude);
				float angularSpeed = mRbVal.angularVelocity.magnitude;
				if (Mathf.Abs(angularSpeed) > 0.1f)
				{
					angularDirection = JALVIRIOCompression.CompressDirectionVectorToUInt16(mRbVal.angularVelocity / angularSpeed);
					angularMagnitude = Mathf.FloatToHalf(angularSpeed);
				}
			}
		}
		Array.Copy(BitConverter.GetBytes(velocityDirection), 0, packet, 1, 2);
		Array.Copy(BitConverter.GetBytes(velocityMagnitude), 0, packet, 3, 2);
		Array.Copy(BitConverter.GetBytes(angularDirection), 0, packet, 5, 2);
		Array.Copy(BitConverter.GetBytes(angularMagnitude), 0, packet, 7, 2);
		return packet;
	}

	/// <summary>
	/// Thirteen bytes: the sync id, eight bytes of position and kinematic flag from
	/// CompressPosition, then forward and up directions as UInt16 at 9 and 11, which DoSync
	/// rebuilds into a rotation with LookRotation.
	/// </summary>
	private byte[] BuildSyncPacket(Vector3 pos, Quaternion rot)
	{
		Vector3 forward = rot * PrideTor.Vector3Forward;
		Vector3 up = rot * PrideTor.Vector3Up;
		ushort forwardCompressed = JALVIRIOCompression.CompressDirectionVectorToUInt16(forward);
		ushort upCompressed = JALVIRIOCompression.CompressDirectionVectorToUInt16(up);
		byte[] packet = new byte[13];
		packet[0] = syncId;
		syncId++;
		PTTRNet.CompressPosition(pos, ref packet, 1, desiredKinematic);
		Array.Copy(BitConverter.GetBytes(forwardCompressed), 0, packet, 9, 2);
		Array.Copy(BitConverter.GetBytes(upCompressed), 0, packet, 11, 2);
		return packet;
	}

	[RFC(50)]
	private void OnSync(byte[] data)
	{
		if (data == null || data.Length < 13)
		{
			return;
		}
		byte receivedSyncId = data[0];
		// Accepts a repeated or newer id and treats wrap-around as newer: with the current id at
		// 252, id 2 is accepted; with the current id at 3, id 253 is rejected, as is 90 against
		// 100.
		if (receivedSyncId == syncId || (receivedSyncId > syncId && (syncId >= 5 || receivedSyncId <= 250)) || (receivedSyncId < syncId && syncId > 250 && receivedSyncId < 5))
		{
			syncId = receivedSyncId;
			bool kinematic;
			Vector3 pos = PTTRNet.DecompressPosition(data, 1, out kinematic);
			ushort forwardCompressed = BitConverter.ToUInt16(data, 9);
			ushort upCompressed = BitConverter.ToUInt16(data, 11);
			DoSync(pos, forwardCompressed, upCompressed, kinematic);
		}
	}

	private void DoSync(Vector3 pos, ushort forwardCompressed, ushort upCompressed, bool kinematic)
	{
		// Ignores poses while the local player owns the body or still holds a claim.
		if (owningPlayerID == NetworkManager.PlayerID || !(ownTime <= 0f))
		{
			return;
		}
		Vector3 forward = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(forwardCompressed);
		Vector3 up = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(upCompressed);
		Quaternion receivedRotation = Quaternion.LookRotation(forward, up);
		// Distance to the local player sets how far ahead the pose is scheduled, e.g. 40 units
		// (1600) gives LOD 2, so it is due 0.5 s after arrival.
		if (doLOD)
		{
			float sqrDistance = Vector3.SqrMagnitude(pos - EntityManager.MainPlayerTransform.position);
			int lodIndex = 0;
			for (; lodIndex < 3 && !(sqrDistance < SqrMagnitudeUpdateLODs[lodIndex]); lodIndex++)
			{
			}
			currentUpdateRate = UpdatesPerSecondRecip[lodIndex];
		}
		numSyncPacketsReceived++;
		netNextPosition = pos;
		netNextRotation = receivedRotation;
		netNextTime = Time.realtimeSinceStartup + currentUpdateRate;
		// Advancing overwrites the oldest of the four slots.
		netIndex = (netIndex + 1) % 4;
		netPositions[netIndex] = pos;
		netRotations[netIndex] = receivedRotation;
		netTimes[netIndex] = netNextTime;
		// Only clients take the kinematic flag from the packet; the host keeps its own value.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			desiredKinematic = kinematic;
		}
	}

	[RFC(51)]
	private void SyncOwnership(byte ownsHost)
	{
		// The packet sender becomes the owner; a claim this peer still holds is cancelled so
		// DoSync accepts the new owner's poses.
		owningPlayerID = NetworkManager.Instance.CurrentPacketSender.playerID;
		if (ownTime > 0f && owningPlayerID != NetworkManager.PlayerID)
		{
			ownTime = 0f;
		}
		// Stamps the present pose as due now so playback starts from where the body is.
		netPositions[netIndex] = base.transform.position;
		netRotations[netIndex] = base.transform.rotation;
		netTimes[netIndex] = Time.realtimeSinceStartup;
	}

	[RFC(53)]
	private void SyncEndOwnership(byte[] data)
	{
		if (data == null || data.Length < 9)
		{
			return;
		}
		// Release: clients take the kinematic flag from the packet, the host keeps its own, and
		// both load the decoded velocities so local physics continues the motion.
		owningPlayerID = 0uL;
		if (mRb)
		{
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				mRbVal.isKinematic = data[0] == 1;
			}
			else
			{
				mRbVal.isKinematic = desiredKinematic;
			}
			mRbVal.velocity = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 1)) * Mathf.HalfToFloat(BitConverter.ToUInt16(data, 3));
			mRbVal.angularVelocity = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 5)) * Mathf.HalfToFloat(BitConverter.ToUInt16(data, 7));
		}
		netPositions[netIndex] = base.transform.position;
		netRotations[netIndex] = base.transform.rotation;
		netTimes[netIndex] = Time.realtimeSinceStartup;
	}

	[RFC(54)]
	private void SyncOwnershipKinematic(byte[] data)
	{
		if (data == null || data.Length < 1)
		{
			return;
		}
		if (mRb)
		{
			mRbVal.isKinematic = data[0] == 1;
		}
	}

	/// <summary>
	/// Same test FixedUpdate uses to decide whether this peer simulates and sends.
	/// </summary>
	public bool OwnedByLocalPlayer()
	{
		return (owningPlayerID == 0 && NetworkManager.IsMultiplayerAndHost) || owningPlayerID == NetworkManager.PlayerID;
	}

	private void OnDrawGizmos()
	{
		// Editor gizmos: nothing is drawn for an unowned body on the host; otherwise the colours
		// separate inactive bodies, bodies the local player owns, and received bodies whose pose
		// is still ahead or already reached.
		if (owningPlayerID == 0 && !NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (isActive)
		{
			if (owningPlayerID == NetworkManager.PlayerID)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(base.transform.position, CharacterManager.player.transform.position);
				Gizmos.DrawWireSphere(netNextPosition, 0.1f);
				Gizmos.color = Color.green;
				Gizmos.DrawWireSphere(netLastPosition, 0.1f);
				Gizmos.DrawLine(netLastPosition, netNextPosition);
			}
			else
			{
				Gizmos.color = Color.cyan;
				if (NetworkManager.Instance.GetNetPlayer(owningPlayerID) != null && NetworkManager.Instance.GetNetPlayer(owningPlayerID).netPlayerModel)
				{
					Gizmos.DrawLine(base.transform.position, NetworkManager.Instance.GetNetPlayer(owningPlayerID).netPlayerModel.GetTargetPosition());
				}
				Gizmos.DrawWireSphere(netNextPosition, 0.1f);
				Gizmos.color = Color.magenta;
				Gizmos.DrawWireSphere(netLastPosition, 0.1f);
				Gizmos.DrawLine(netLastPosition, netNextPosition);
			}
		}
		if (!isActive)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(base.transform.position, 0.2f);
		}
		else if (isActive && numSyncPacketsReceived > 0 && owningPlayerID != NetworkManager.PlayerID)
		{
			Gizmos.color = Color.blue;
			if (netNextTime < Time.realtimeSinceStartup)
			{
				Gizmos.DrawSphere(base.transform.position, 0.2f);
			}
			else
			{
				Gizmos.DrawWireSphere(base.transform.position, 0.2f);
			}
		}
		else
		{
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(base.transform.position, 0.2f);
		}
	}
}

/*
 * Moves a player into a machine and ends the level once they are inside, in single-player and
 * multiplayer forms. OnTriggerEnter takes a living player, locks input and records where the walk
 * starts, and Update then drives a 0-to-1 timer t through an entry phase and a closing phase.
 * Machines share two static fields that every Start resets: a count of players ready at machines
 * and a four-slot occupancy table indexed by netIndex. In multiplayer the closing phase stalls
 * until the ready count reaches the player count, and only the host declares the win.
 */
using UnityEngine;

public class TRIVRMachine : MonoBehaviour
{
	private void Start()
	{
		TRIVRMachine.NumReadyAtMachines = 0;
		for (int i = 0; i < TRIVRMachine.OccupiedMachines.Length; i++)
		{
			TRIVRMachine.OccupiedMachines[i] = false;
		}
	}

	private void Update()
	{
		if (this.playerIsInside)
		{
			if (NetworkManager.IsMultiplayer)
			{
				// Once closing has started, t is frozen until every player is counted as ready.
				if (!this.startedClosing || TRIVRMachine.NumReadyAtMachines >= NetworkManager.Instance.numPlayers)
				{
					this.t += Time.deltaTime * this.speed;
				}
				// The first time t reaches 1, this player is counted as ready and t restarts at
				// 0.4 per second. The second time, once everyone is ready, only the host reports
				// the win.
				if (this.t >= 1f)
				{
					if (!this.startedClosing)
					{
						this.startedClosing = true;
						this.speed = 0.4f;
						this.t = 0f;
						TRIVRMachine.NumReadyAtMachines++;
					}
					else if (TRIVRMachine.NumReadyAtMachines >= NetworkManager.Instance.numPlayers && NetworkManager.IsMultiplayerAndHost)
					{
						if (!GameManager.HasWon)
						{
							if (NetworkManager.IsMultiplayer)
							{
								NetSceneManager.SendLevelWonPacket(false, false, false, false);
							}
							NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
						}
					}
				}
				// The fade to black starts once, then the player slides from the entry point to
				// the target along a smoothed path lasting 2.5 seconds.
				if (this.startedClosing && TRIVRMachine.NumReadyAtMachines >= NetworkManager.Instance.numPlayers)
				{
					if (!this.netBeganEnter)
					{
						this.netBeganEnter = true;
						FadeScreen.CrossFadeTarget = 1f;
						FadeScreen.CrossFadeSpeed = 0.4f;
					}
					Vector3 correctedPosition = Vector3.Lerp(this.playerStart, this.playerEnd, PrideTor.SmoothStep(0f, 1f, this.t));
					CharacterManager.player.CorrectiveTeleport(correctedPosition);
				}
				else if (!this.startedClosing)
				{
					// In multiplayer the walk-in runs at 0.75 per second, about 1.3 seconds; the
					// first frame still uses the 0.2 default.
					this.speed = 0.75f;
				}
				// Turns at most 50 degrees per second toward the target's rotation flipped 180
				// degrees about Y.
				CharacterManager.player.SetRotation(Quaternion.RotateTowards(CharacterManager.player.transform.rotation, this.playerTarget.rotation * Quaternion.Euler(0f, 180f, 0f), Time.deltaTime * 50f));
				return;
			}
			// Single-player timing: 5 seconds at 0.2 to walk in, then 2.5 seconds at 0.4 while the
			// door closes before the win, with t pinned to 1 afterward.
			this.t += Time.deltaTime * this.speed;
			if (this.t >= 1f)
			{
				if (!this.startedClosing)
				{
					this.t = 0f;
					this.speed = 0.4f;
					this.animator.SetTrigger("Close");
					JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("VRMachineEnter"), this.playerEnd, null, false, null, null, false, false, null);
					this.startedClosing = true;
				}
				else
				{
					this.t = 1f;
					EntityManager.MainPlayer.DropAllWeaponsAndShields();
					if (!GameManager.HasWon)
					{
						if (NetworkManager.IsMultiplayer)
						{
							NetSceneManager.SendLevelWonPacket(false, false, false, false);
						}
						NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
					}
				}
			}
			// While walking in, the player follows the smoothed path; once closing starts, the
			// player is held at the target.
			if (!this.startedClosing)
			{
				CharacterManager.player.CorrectiveTeleport(Vector3.Lerp(this.playerStart, this.playerEnd, PrideTor.SmoothStep(0f, 1f, this.t)));
			}
			else
			{
				CharacterManager.player.CorrectiveTeleport(this.playerEnd);
			}
			CharacterManager.player.SetRotation(Quaternion.RotateTowards(CharacterManager.player.transform.rotation, this.playerTarget.rotation, Time.deltaTime * 50f));
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer pttrplayer = other.GetComponent<PTTRPlayer>();
		// netIndex must be between 0 and 3 to fit the four-slot table.
		if (!TRIVRMachine.OccupiedMachines[this.netIndex])
		{
			// Accepts only a living player and only one entry per machine, so later trigger hits
			// are ignored while someone is inside.
			if (pttrplayer && !this.playerIsInside && pttrplayer.health > 0f)
			{
				this.playerIsInside = true;
				this.playerStart = pttrplayer.transform.position;
				this.playerEnd = this.playerTarget.position;
				PTTRPlayer.CanControl = false;
				this.t = 0f;
				if (NetworkManager.IsMultiplayer)
				{
					EntityManager.MainPlayer.DropAllWeaponsAndShields();
					// Tells the other players which machine is taken with a one-byte message
					// carrying netIndex.
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray((byte)this.netIndex, PTTRNet.MessageTypeReadyAtTRIVR), PTTRNet.MessageTypeReadyAtTRIVR);
				}
			}
			return;
		}
	}

	public Animator animator;

	private Vector3 playerStart;

	public Transform playerTarget;

	private Vector3 playerEnd;

	private bool playerIsInside;

	private float t;

	private bool startedClosing;

	public int netIndex;

	private bool netBeganEnter;

	private float speed = 0.2f;

	public static int NumReadyAtMachines = 0;

	public static bool[] OccupiedMachines = new bool[4];
}

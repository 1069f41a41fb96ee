/*
 * Slides the solitary doors open once and then starts the fight, keeping the host and clients in
 * step. The static Instance and DoorsOpen let buttons reach the doors; OpenDoors is the entry
 * point for both local triggers and network messages, and OpenDoorsRoutine waits, plays the
 * sounds, slides the doors and starts combat.
 */
using System.Collections;
using System.Collections.Generic;
using TNet;
using UnityEngine;

public class SolitaryDoors : MonoBehaviour
{
	public static bool DoorsOpen;
	public static SolitaryDoors Instance;

	private Vector3 openPos = new Vector3(0, 0, -1.5f);

	public JALVIRIOSoundSource[] doorSounds = null;

	public Enemy[] enemies = null;

	private TNObject tnObject;

	private void OnEnable()
	{
		Instance = this;
		// Reset on every enable, so a newly enabled instance always starts with the doors closed.
		DoorsOpen = false;
		tnObject = GetComponent<TNObject>();
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Update()
	{
		// Only the host or a single player opens the doors automatically, once two or fewer
		// enemies remain.
		if (DoorsOpen == false && NetworkManager.IsSinglePlayerOrHost && LevelProgression.EnemiesRemaining <= 2)
		{
			OpenDoors(0);
		}
	}

	[RFC(112)]
	public void OpenDoors(byte action)
	{
		// Action 0 is a local request: a client forwards it to the host as action 1 and opens only
		// when the host sends action 2. The host or a single player opens on any action if the
		// doors are not open yet.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			if (action == 0 && DoorsOpen == false)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_SyncDoorOpen, new object[] { (byte)1 });
			}
			else if (action == 2)
			{
				DoorsOpen = true;
				StartCoroutine(OpenDoorsRoutine());
			}
		}
		else
		{
			if (DoorsOpen == false)
			{
				DoorsOpen = true;
				StartCoroutine(OpenDoorsRoutine());
			}
		}
	}

	IEnumerator OpenDoorsRoutine()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			// The host tells the other players to open with action 2 before its own wait and slide
			// begin.
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncDoorOpen, new object[] { (byte)2 });
		}

		float t = 0.75f;
		while (t > 0)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		for (int i = 0; i < doorSounds.Length; i++)
		{
			doorSounds[i].Play();
		}
		t = 0f;
		Vector3 startPos = transform.position;
		while (t < 1f)
		{
			// Position is set in world space as the start position plus openPos scaled by t, so at
			// 0.5 units per second the slide takes two seconds.
			transform.position = startPos + openPos * t;
			t += Time.deltaTime * 0.5f;
			yield return null;
		}

		// Just to make sure it's absolutely at the right finished position
		transform.position = startPos + openPos;

		// Combat is started only on the host or in single player, after the slide has finished.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			EntityManager.StartCombat();
			for (int i = 0; i < enemies.Length; i++)
			{
				enemies[i].StartCombat(0.3f, true);
			}
		}
	}
}

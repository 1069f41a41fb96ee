/*
 * Fires a cannon from a world button while ammo lasts, spending one shot per press and locking the
 * button down once ammo reaches zero. The player who presses spawns the real cannonball and sends
 * an RFC to the other players. Their ButtonPressOnOther repeats the sound, ammo count and effects
 * with a visual-only ball, which keeps every copy in step. In user-made levels, the ammo count
 * comes from the prop's first stored integer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TNet;

public class Cannon : WorldButtonAction
{
	public int ammo = 1;
	public GameObject cannonball;
	public Animation cannonballAnimation;
	public GameObject cannonballSmoke;
	public GameObject cannonballMuzzleFlare;
	public Transform shootPoint;
	public JALVIRIOSoundSource cannonSound;

	private bool pressed;
	private TNObject tnObject;
	private WorldButton worldButton;

	private void OnEnable ()
	{
		tnObject = GetComponent<TNObject>();

		// The saved value applies only while the level editor is spawning props; otherwise the
		// inspector's ammo value stays.
		if (GameManager.IsUGC &&
			LevelEditorPlay.Instance &&
			LevelEditorPlay.LastCreatedItemID >= 0 &&
			LevelEditorPlay.CreatingObjects)
		{
			UGCExtraObjectInfo extraInfo = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort) LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex);
			if (extraInfo != null &&
				extraInfo.intValues != null &&
				extraInfo.intValues.Length > 0)
			{
				ammo = extraInfo.intValues[0].value;
			}
		}
    }

	private void Start()
	{
		// Start relies on Init having set worldButton before it runs, and a cannon placed with
		// zero ammo starts locked down.
		if (ammo <= 0)
		{
			worldButton.canUnpress = false;
			worldButton.stayPressed = true;
		}
	}

	public override void Init (WorldButton worldButton)
	{
		base.Init(worldButton);
		this.worldButton = worldButton;
	}

	public override bool DoPressAction ()
	{
		// base pressed
		if (ammo > 0)
		{
			// multiplayer
			if (NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncButtonPress, new object[] {(byte) 1});
			}

			// sound
			if (cannonSound)
			{
				cannonSound.Play();
			}

			ammo--;

			// For example, ammo of 1 becomes 0 after this shot, so the button can no longer pop
			// back up.
			if (ammo <= 0 &&
				worldButton)
			{
				worldButton.canUnpress = false;
				worldButton.stayPressed = true;
			}
			
			if (cannonball &&
				shootPoint)
			{
				Instantiate(cannonball, shootPoint.position, shootPoint.rotation);
			}

			if (cannonballAnimation)
			{
				cannonballAnimation.Play();
			}

			if (cannonballSmoke)
			{
				cannonballSmoke.SetActive(true);

				StartCoroutine(MuzzleFlare());
			}
		}

		// Returns true whether or not a shot was fired.
		return true;
	}

	public override void DoUnpressAction()
	{
	}

	private IEnumerator MuzzleFlare()
	{
		cannonballMuzzleFlare.SetActive(true);

		// Keeps the flare visible for about 0.2 seconds of frame time, then hides it.
		for (float t = 0f; t < 0.2f; t += Time.deltaTime)
		{
			yield return null;
		}
		
		cannonballMuzzleFlare.SetActive(false);
	}

	// All other players
	[RFC(114)]
	public void ButtonPressOnOther(byte nothing)
	{
		if (cannonSound)
		{
			cannonSound.Play();
		}

		ammo--;
		
		if (ammo <= 0 &&
			worldButton)
		{
			worldButton.canUnpress = false;
			worldButton.stayPressed = true;
		}

		if (cannonball &&
			shootPoint)
		{
			GameObject ball = Instantiate(cannonball, shootPoint.position, shootPoint.rotation);
			ball.GetComponent<Bullet>().MakeVisualOnly();
		}

		if (cannonballAnimation)
		{
			cannonballAnimation.Play();
		}

		if (cannonballSmoke)
		{
			cannonballSmoke.SetActive(true);
		
			StartCoroutine(MuzzleFlare());
		}
	}
}

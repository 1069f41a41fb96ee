/*
 * Places and shows the crosshair. In top-down mode it sits ahead of the player along the player's
 * forward x and z, scaled by topDownDistance times overheadDistancePercent, and a flipped camera
 * negates both axes. A second aim crosshair, placed at the full topDownDistance, is shown only
 * while the current weapon is a gun. In other modes Awake destroys that aim image, and Update
 * touches it only in top-down mode. The main crosshair is shown while sniping, holding a WeaponGun
 * or when PermanentCrosshair is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairUI : MonoBehaviour
{
	public Image crosshairImg;

	public Image topDownAimCrosshairImg;

	public float topDownDistance = 350f;

	public static float overheadDistancePercent = 1f;

	private RectTransform thisTransform;

	private bool shown = true;

	private void Awake()
	{
		thisTransform = base.transform as RectTransform;
		if (CameraManager.TopDownMode)
		{
			thisTransform.sizeDelta = new Vector2(1.5f, 1.5f);
			thisTransform.localScale = new Vector3(3f, 3f, 3f);
			Color color = crosshairImg.color;
			color.a = 0.2f;
			crosshairImg.color = color;
			topDownAimCrosshairImg.GetComponent<RectTransform>().sizeDelta = new Vector2(3f, 3f);
			topDownAimCrosshairImg.GetComponent<RectTransform>().localScale = new Vector3(3f, 3f, 3f);
			topDownAimCrosshairImg.gameObject.SetActive(true);
			topDownAimCrosshairImg.enabled = true;
			Outline outline = topDownAimCrosshairImg.gameObject.AddComponent<Outline>();
			outline.effectColor = Color.black;
			outline.effectDistance = new Vector2(0.25f, 0.25f);
		}
		else
		{
			Object.Destroy(topDownAimCrosshairImg.gameObject);
		}
	}

	private void Update()
	{
		if (CameraManager.TopDownMode)
		{
			Transform mainPlayerTransform = EntityManager.MainPlayerTransform;
			if (mainPlayerTransform)
			{
				Vector3 playerForward = mainPlayerTransform.forward;
				if (CameraManager.TopDownFlippedCam)
				{
					// Example: forward (0, 0, 1), topDownDistance 350 and overheadDistancePercent
					// 0.5 put the crosshair at (0, 175) and the gun aim image at (0, 350). A
					// flipped camera gives (0, -175) and (0, -350).
					thisTransform.localPosition = new Vector3((0f - playerForward.x) * topDownDistance * overheadDistancePercent, (0f - playerForward.z) * topDownDistance * overheadDistancePercent);
				}
				else
				{
					thisTransform.localPosition = new Vector3(playerForward.x * topDownDistance * overheadDistancePercent, playerForward.z * topDownDistance * overheadDistancePercent);
				}
				if (EntityManager.MainPlayer && EntityManager.MainPlayer.CurrentWeapon() && EntityManager.MainPlayer.CurrentWeapon().IsGun())
				{
					if (CameraManager.TopDownFlippedCam)
					{
						topDownAimCrosshairImg.transform.localPosition = new Vector3((0f - playerForward.x) * topDownDistance, (0f - playerForward.z) * topDownDistance);
					}
					else
					{
						topDownAimCrosshairImg.transform.localPosition = new Vector3(playerForward.x * topDownDistance, playerForward.z * topDownDistance);
					}
					topDownAimCrosshairImg.enabled = true;
				}
				else
				{
					topDownAimCrosshairImg.enabled = false;
				}
			}
		}
		bool aimingGun = EntityManager.MainPlayer && (EntityManager.MainPlayer.sniping || (EntityManager.MainPlayer.HasWeapon() && EntityManager.MainPlayer.CurrentWeapon() is WeaponGun));
		bool permanentCrosshair = InputSystem.PermanentCrosshair;
		// shown starts true, so the first Update hides the crosshair unless aiming or permanent.
		// After that, the image is toggled only on a change.
		if (!shown && (aimingGun || permanentCrosshair))
		{
			crosshairImg.enabled = true;
			shown = true;
		}
		else if (shown && !aimingGun && !permanentCrosshair)
		{
			crosshairImg.enabled = false;
			shown = false;
		}
	}
}

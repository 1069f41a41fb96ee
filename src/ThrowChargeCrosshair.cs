/*
 * Drives the crosshair image from the main player's throw charge. The fill follows the charge, and
 * the alpha fades up to MaxAlpha while charging and back to zero when not. In top-down mode the
 * crosshair is also placed ahead of the player along its facing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrowChargeCrosshair : MonoBehaviour
{
	private const float MaxAlpha = 0.45f;
	private const float CrosshairFadeSpeed = 4.0f;

	/// <summary>
	/// The colour is kept and reused so that only its alpha changes between frames.
	/// </summary>
	private Color imageColour = new Color(1f, 1f, 1f, 0f);
	private Image crosshairImage;

	public float topDownDistance = 350f;

	private RectTransform thisTransform;

	private float fadeAmount;
	private float fillAmount;

	private void OnEnable()
	{
		thisTransform = transform as RectTransform;
		crosshairImage = GetComponent<Image>();
		imageColour.a = 0f;
		crosshairImage.color = imageColour;

		fillAmount = 0f;
		crosshairImage.fillAmount = fillAmount;
	}

	private void LateUpdate()
	{
		PTTRPlayer player = EntityManager.MainPlayer;
		if(player)
		{
			
			if(CameraManager.TopDownMode)
			{
				Vector3 dir = EntityManager.MainPlayerTransform.forward;
				if(CameraManager.TopDownFlippedCam)
				{
					// The player's forward x and z become screen x and y at topDownDistance; for
					// example, forward (0,0,1) gives (0, 350). A flipped camera negates both.
					thisTransform.localPosition = new Vector3(-dir.x * topDownDistance, -dir.z * topDownDistance, 0f);		
				}
				else
				{
					thisTransform.localPosition = new Vector3(dir.x * topDownDistance, dir.z * topDownDistance, 0f);			
				}
			}
			

			// fill crosshiar
			float fill = player.ThrowCharge();
			// The image is written only when the charge value changes.
			if(fillAmount != fill)
			{
				fillAmount = fill;
				crosshairImage.fillAmount = fillAmount;
			}

			// fade in/out
			if(fill > 0f && fadeAmount < 1f)
			{
				// At speed 4 a full fade takes 0.25 seconds.
				fadeAmount += Time.deltaTime * CrosshairFadeSpeed;
				if(fadeAmount > 1f)
				{
					fadeAmount = 1f;
				}

				imageColour.a = fadeAmount * MaxAlpha;
				crosshairImage.color = imageColour;
			}
			else if(fill <= 0f && fadeAmount > 0f)
			{
				fadeAmount -= Time.deltaTime * CrosshairFadeSpeed;
				if(fadeAmount < 0f)
				{
					fadeAmount = 0f;
				}

				imageColour.a = fadeAmount * MaxAlpha;
				crosshairImage.color = imageColour;
			}
		}
		else
		{
			Debug.LogError("ThrowChargeCrosshair.LateUpdate: No Player found");
		}
	}
}

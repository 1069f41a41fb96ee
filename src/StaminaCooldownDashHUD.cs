using UnityEngine;
using UnityEngine.UI;

public class StaminaCooldownDashHUD : MonoBehaviour
{
	public Image kickCooldownBar1;
	public Image kickCooldownBar2;
	public Image runMinLine;
	public Image kickIcon;
	public Image kickIcon2;
	public Color kickIconColourReady = new Color(1f, 1f, 1f, 0.95f);
	public Color kickIconColourNotReady = new Color(1.0f, 1.0f, 1.0f, 0.2f);
	public Color kickIconColour2NotReady = new Color(1.0f, 1.0f, 1.0f, 0.2f);
	private int lastNumKicks = -1;

	public JALVIRIOSoundSource kickFullAudio;
	private float lastKickAudioTime;

	private Vector3 kickIconScale = new Vector3(1f, 1f, 1f);
	private Vector3 kickIconScaleLarge = new Vector3(1.3f, 1.3f, 1.3f);
	private float iconScaleTime;
	private float iconScaleTime2;
	private float iconScaleSpeed = 8f;

	private float previousCooldown = 1f;
	private float fadeTime;
	private bool showing = true;
	private CanvasGroup canvasGroup;

	private const float BarWidthMax = 200.0f;

	private void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = fadeTime;
	}

	private void Start()
	{
		if(!GameManager.IsBeneath)
		{
			runMinLine.enabled = false;
		}
	}

	#if !PTTR_PAID_ONLY
	private void LateUpdate()
	{
		if((CharacterManager.player.playerClass != PTTRPlayer.PlayerClass.Spectre) && (CharacterManager.player.playerClass != PTTRPlayer.PlayerClass.Wraith))
		{
			if(showing)
			{
				showing = false;
				canvasGroup.alpha = 0f;
			}

			return;
		}
		else if(!showing)
		{
			showing = true;
			canvasGroup.alpha = 1f;
		}

		float currentCooldown = CharacterManager.player.kickCooldown;

		// second icon scale
		if(iconScaleTime2 < 2f)
		{
			iconScaleTime2 += Time.unscaledDeltaTime * iconScaleSpeed;
			if(iconScaleTime2 >= 2f)
			{
				iconScaleTime2 = 2f;
				kickIcon2.transform.localScale = kickIconScale;
			}
			else
			{
				float l = Mathf.PingPong(iconScaleTime2, 1.0f);
				kickIcon2.transform.localScale = Vector3.Lerp(kickIconScale, kickIconScaleLarge, l * l);
			}
		}

		if(iconScaleTime < 2f)
		{
			iconScaleTime += Time.unscaledDeltaTime * iconScaleSpeed;
			if(iconScaleTime >= 2f)
			{
				iconScaleTime = 2f;
				kickIcon.transform.localScale = kickIconScale;
			}
			else
			{
				float l = Mathf.PingPong(iconScaleTime, 1.0f);
				kickIcon.transform.localScale = Vector3.Lerp(kickIconScale, kickIconScaleLarge, l * l);
			}
		}

		if(previousCooldown != currentCooldown)
		{
			kickCooldownBar1.fillAmount = Mathf.Clamp01(currentCooldown * 2.0f) * 0.48f;
			kickCooldownBar2.fillAmount = Mathf.Clamp01((currentCooldown - 0.5f) * 2.0f) * 0.48f;

			kickIcon.color = (currentCooldown >= 0.5f && currentCooldown < 1f) ? kickIconColourReady : kickIconColourNotReady;
			kickIcon2.color = currentCooldown >= 1f ? kickIconColourReady : kickIconColour2NotReady;

			// first kick just became available
			if(previousCooldown < 0.5f && currentCooldown >= 0.5f)
			{
				// icon scale
				iconScaleTime = 0f;

				// sound
				// make sure we don't spam sounds with spectre
				if(lastNumKicks != CharacterManager.player.numKicks && (Time.unscaledTime - lastKickAudioTime) > 6f)
				{
					lastNumKicks = CharacterManager.player.numKicks;
					lastKickAudioTime = Time.unscaledTime;
					kickFullAudio.Play();
				}
			}

			previousCooldown = currentCooldown;
		}

		// fade in
		if(fadeTime < 1f)
		{
			fadeTime += Time.deltaTime * 3f;
			if(fadeTime > 1f)
			{
				fadeTime = 1f;
			}

			canvasGroup.alpha = fadeTime;
		}
	}
	#endif
}

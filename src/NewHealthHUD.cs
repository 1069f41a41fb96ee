/*
 * Draws the local player's health bar, with a delayed reveal strip that shows recently lost health
 * and a vertical squash on each change. LateUpdate reads health and resizes the filled part. It
 * then moves the reveal mask to the fill's new end, widens it by the amount lost, and shrinks it
 * at revealCatchupSpeed after revealCatchupWaitTime. SetBarSize scales every width by a multiplier
 * and makes the next LateUpdate clear the strip. Instance returns the last enabled HUD or finds
 * one.
 */
using UnityEngine;

public class NewHealthHUD : MonoBehaviour
{
	/// <summary>
	/// Width of the fill at full health for multiplier 1; the background, inner and reveal widths
	/// use twice this.
	/// </summary>
	private const float DefaultHealthBarWidth = 483f;

	private const float DefaultHealthBarWidthDouble = 966f;

	private const float innerLeftBuffer = 4f;

	private const float innerRightBuffer = 4f;

	public RectTransform background;

	public RectTransform innerParent;

	public RectTransform inner;

	public RectTransform revealMask;

	public RectTransform reveal;

	public float revealCatchupSpeed = 1f;

	public float revealCatchupWaitTime = 0.5f;

	[Header("Bar Hit Scale Animation")]
	public AnimationCurve hitAnimationCurve;

	public float hitAnimationSpeed = 4f;

	public float scaleModifier = 1f;

	private float timeUntilRevealCatchup;

	private bool catchingUp;

	/// <summary>
	/// Progress of the hit squash from 0 to 1, where 1 means idle.
	/// </summary>
	private float timeSinceHit = 1f;

	private Vector3 healthBarScale = new Vector3(1f, 1f, 1f);

	private float previousHealth = 1f;

	private Vector2 revealAnchoredPosition;

	private float currentMultiplier = 1f;

	/// <summary>
	/// Set by SetBarSize so the next LateUpdate redraws even when health has not changed.
	/// </summary>
	private bool sizeChanged;

	private static NewHealthHUD _Instance;

	public static NewHealthHUD Instance
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = Object.FindObjectOfType<NewHealthHUD>();
			}
			return _Instance;
		}
	}

	private void OnEnable()
	{
		_Instance = this;
		SetBarSize(1f);
		reveal.SetParent(revealMask, worldPositionStays: true);
		// Starts with the mask at zero width, so no lost health shows.
		revealMask.sizeDelta = new Vector2(0f, revealMask.sizeDelta.y);
	}

	private void OnDestroy()
	{
		_Instance = null;
	}

	public void SetBarSize(float multiplier)
	{
		sizeChanged = true;
		if (currentMultiplier != multiplier)
		{
			currentMultiplier = multiplier;
		}
		background.sizeDelta = new Vector2(DefaultHealthBarWidthDouble * multiplier, background.sizeDelta.y);
		innerParent.sizeDelta = new Vector2(DefaultHealthBarWidth * multiplier, innerParent.sizeDelta.y);
		inner.sizeDelta = new Vector2(DefaultHealthBarWidthDouble * multiplier, inner.sizeDelta.y);
		revealMask.sizeDelta = new Vector2(DefaultHealthBarWidth * multiplier, revealMask.sizeDelta.y);
		reveal.sizeDelta = new Vector2(DefaultHealthBarWidthDouble * multiplier, reveal.sizeDelta.y);
	}

	private void LateUpdate()
	{
		timeUntilRevealCatchup -= Time.deltaTime;
		if (timeSinceHit < 1f)
		{
			timeSinceHit += Time.deltaTime * hitAnimationSpeed;
			if (timeSinceHit > 1f)
			{
				timeSinceHit = 1f;
			}
			// Resets y before the curve value is applied further down.
			healthBarScale.y = 1f;
			innerParent.parent.localScale = healthBarScale;
		}
		// A missing or dead player reads as 0 health.
		float currentHealth = ((!(CharacterManager.player != null) || CharacterManager.player.IsDead()) ? 0f : CharacterManager.player.health);
		if (previousHealth != currentHealth || sizeChanged)
		{
			Vector2 barSize = innerParent.sizeDelta;
			barSize.x = Mathf.Clamp01(currentHealth) * DefaultHealthBarWidth * currentMultiplier;
			innerParent.sizeDelta = barSize;
			float oldHealth = previousHealth;
			float revealWidth = revealMask.sizeDelta.x;
			// The strip is moved out of the mask, the mask is moved to the fill's new end, and the
			// strip is set to the full-bar position and put back with its world position kept.
			// This way, moving the mask does not drag the strip.
			reveal.SetParent(revealMask.parent, worldPositionStays: true);
			revealMask.anchoredPosition = new Vector2(barSize.x, 0f);
			reveal.anchoredPosition = new Vector2(DefaultHealthBarWidth * currentMultiplier, 0f);
			reveal.SetParent(revealMask, worldPositionStays: true);
			// Widens the mask by the health lost, e.g. going from 1.0 to 0.7 at multiplier 1 adds
			// 0.3 * 483 = 144.9 to the current width; a heal subtracts instead.
			revealMask.sizeDelta = new Vector2((oldHealth - currentHealth) * DefaultHealthBarWidth * currentMultiplier + revealWidth, revealMask.sizeDelta.y);
			// A resize discards the reveal strip and stops any catch-up.
			if (sizeChanged)
			{
				Vector2 clearedMaskSize = revealMask.sizeDelta;
				clearedMaskSize.x = 0f;
				revealMask.sizeDelta = clearedMaskSize;
				timeUntilRevealCatchup = -1f;
				catchingUp = false;
			}
			else if (!catchingUp && timeUntilRevealCatchup < 0f)
			{
				catchingUp = true;
				timeUntilRevealCatchup = revealCatchupWaitTime;
			}
			previousHealth = currentHealth;
			timeSinceHit = 0f;
			sizeChanged = false;
		}
		if (timeSinceHit < 1f)
		{
			// Scales the curve's deviation from 1, e.g. a curve value of 1.2 with scaleModifier
			// 0.5 gives y = 1.1.
			healthBarScale.y = (hitAnimationCurve.Evaluate(timeSinceHit) - 1f) * scaleModifier + 1f;
			innerParent.parent.localScale = healthBarScale;
		}
		if (catchingUp && timeUntilRevealCatchup < 0f)
		{
			Vector2 maskSize = revealMask.sizeDelta;
			// revealCatchupSpeed is in width units per second; catch-up ends when the mask reaches
			// 0.
			maskSize.x = Mathf.Max(maskSize.x - Time.deltaTime * revealCatchupSpeed, 0f);
			catchingUp = maskSize.x > 0f;
			revealMask.sizeDelta = maskSize;
		}
	}
}

/*
 * Draws a three-level power bar of 20 bits per level, driven by the main player's power. OnEnable
 * caches transforms and builds 60 white and 60 highlight bit images, cloned from one template per
 * level. SetBits sizes each level's mask and colours its background from numBits. LateUpdate
 * watches power: on a change it may play a ready notification, updates numBits, restarts a scale
 * pulse on the current level, and lets a trailing catch-up value move toward the new power while
 * white bits mark the gap between them.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PowerHUD : MonoBehaviour
{
	/// <summary>
	/// Runs in the editor when inspector values change, so masks and background colours follow
	/// numBits without entering play mode.
	/// </summary>
	private void OnValidate()
	{
		this.SetBits();
	}

	private void OnEnable()
	{
		// Static reference for other code to reach this HUD; OnDestroy clears it.
		PowerHUD.Instance = this;
		// The Arena scene gets the HUD 40 units lower; this is applied only once, so re-enabling
		// does not move it again.
		if (!this.arenaOffsetApplied && SceneManager.GetActiveScene().name == "Arena")
		{
			this.arenaOffsetApplied = true;
			RectTransform rectTransform = this.GetComponent<RectTransform>();
			Vector2 anchoredPosition = rectTransform.anchoredPosition;
			anchoredPosition.y -= 40f;
			rectTransform.anchoredPosition = anchoredPosition;
		}
		this.notificationPower1Transform = this.notificationPower1.transform;
		this.notificationPower2Transform = this.notificationPower2.transform;
		this.notificationPower3Transform = this.notificationPower3.transform;
		this.notificationTextColour = this.notificationPower1.color;
		this.notificationPower1.enabled = false;
		this.notificationPower2.enabled = false;
		this.notificationPower3.enabled = false;
		this.level1Transform = this.level1Background.transform;
		this.level2Transform = this.level2Background.transform;
		this.level3Transform = this.level3Background.transform;
		// The bit arrays survive disable and enable, so a non-null array means the clones already
		// exist and only the caching above had to run again.
		if (this.whiteBits != null)
		{
			return;
		}
		// Slots 0-19, 20-39 and 40-59 hold levels 1, 2 and 3; the first slot of each level is the
		// template itself and the other 19 are clones.
		this.whiteBits = new Image[60];
		this.highlightBits = new Image[60];
		Vector3 localScale = this.whiteBitLevel1.transform.localScale;
		Transform parent = this.whiteBitLevel1.transform.parent;
		Vector3 localPosition = this.whiteBitLevel1.transform.localPosition;
		// This one rotation, read from the level 1 template, is given to the clones of all three
		// levels.
		Quaternion rotation = this.whiteBitLevel1.transform.rotation;
		this.whiteBits[0] = this.whiteBitLevel1.GetComponent<Image>();
		this.whiteBits[0].enabled = false;
		this.highlightBits[0] = this.highlightBitLevel1.GetComponent<Image>();
		this.highlightBits[0].enabled = false;
		for (int i = 1; i < 20; i++)
		{
			// Each clone sits xOffsetForBits right of the previous one, so with the default 63 the
			// level 1 clones land 63, 126, ... 1197 units from the template.
			localPosition.x += this.xOffsetForBits;
			this.whiteBits[i] = UnityEngine.Object.Instantiate<GameObject>(this.whiteBitLevel1, localPosition, rotation).GetComponent<Image>();
			this.whiteBits[i].transform.SetParent(parent);
			this.whiteBits[i].transform.localPosition = localPosition;
			this.whiteBits[i].transform.localScale = localScale;
			this.whiteBits[i].enabled = false;
			this.highlightBits[i] = UnityEngine.Object.Instantiate<GameObject>(this.highlightBitLevel1, localPosition, rotation).GetComponent<Image>();
			this.highlightBits[i].transform.SetParent(parent);
			this.highlightBits[i].transform.localPosition = localPosition;
			this.highlightBits[i].transform.localScale = localScale;
			this.highlightBits[i].enabled = false;
		}
		// Level 2 restarts from its own template's position, scale and parent, so each level is
		// laid out independently.
		localScale = this.whiteBitLevel2.transform.localScale;
		parent = this.whiteBitLevel2.transform.parent;
		localPosition = this.whiteBitLevel2.transform.localPosition;
		this.whiteBits[20] = this.whiteBitLevel2.GetComponent<Image>();
		this.whiteBits[20].enabled = false;
		this.highlightBits[20] = this.highlightBitLevel2.GetComponent<Image>();
		this.highlightBits[20].enabled = false;
		for (int j = 21; j < 40; j++)
		{
			localPosition.x += this.xOffsetForBits;
			this.whiteBits[j] = UnityEngine.Object.Instantiate<GameObject>(this.whiteBitLevel2, localPosition, rotation).GetComponent<Image>();
			this.whiteBits[j].transform.SetParent(parent);
			this.whiteBits[j].transform.localPosition = localPosition;
			this.whiteBits[j].transform.localScale = localScale;
			this.whiteBits[j].enabled = false;
			this.highlightBits[j] = UnityEngine.Object.Instantiate<GameObject>(this.highlightBitLevel2, localPosition, rotation).GetComponent<Image>();
			this.highlightBits[j].transform.SetParent(parent);
			this.highlightBits[j].transform.localPosition = localPosition;
			this.highlightBits[j].transform.localScale = localScale;
			this.highlightBits[j].enabled = false;
		}
		localScale = this.whiteBitLevel3.transform.localScale;
		parent = this.whiteBitLevel3.transform.parent;
		localPosition = this.whiteBitLevel3.transform.localPosition;
		this.whiteBits[40] = this.whiteBitLevel3.GetComponent<Image>();
		this.whiteBits[40].enabled = false;
		this.highlightBits[40] = this.highlightBitLevel3.GetComponent<Image>();
		this.highlightBits[40].enabled = false;
		for (int i = 41; i < 60; i++)
		{
			localPosition.x += this.xOffsetForBits;
			this.whiteBits[i] = UnityEngine.Object.Instantiate<GameObject>(this.whiteBitLevel3, localPosition, rotation).GetComponent<Image>();
			this.whiteBits[i].transform.SetParent(parent);
			this.whiteBits[i].transform.localPosition = localPosition;
			this.whiteBits[i].transform.localScale = localScale;
			this.whiteBits[i].enabled = false;
			this.highlightBits[i] = UnityEngine.Object.Instantiate<GameObject>(this.highlightBitLevel3, localPosition, rotation).GetComponent<Image>();
			this.highlightBits[i].transform.SetParent(parent);
			this.highlightBits[i].transform.localPosition = localPosition;
			this.highlightBits[i].transform.localScale = localScale;
			this.highlightBits[i].enabled = false;
		}
	}

	private void OnDestroy()
	{
		PowerHUD.Instance = null;
	}

	private void Start()
	{
		// Starts the bar empty whatever numBits held in the inspector.
		this.numBits = 0;
		this.SetBits();
	}

	[ContextMenu("SetBits")]
	private void SetBits()
	{
		// Each level's mask width is MaskStart plus MaskIncrement per bit counted from that
		// level's first bit, floored at zero: with numBits 25, level 1 gets -5 + 63*25 = 1570,
		// level 2 gets -5 + 63*5 = 310, and level 3 goes negative, becomes 0 and its bits image is
		// disabled.
		PowerHUD.MaskScale.x = Mathf.Max(0f, PowerHUD.MaskStart + PowerHUD.MaskIncrement * this.numBits);
		this.level1Mask.sizeDelta = PowerHUD.MaskScale;
		this.level1Bits.enabled = (PowerHUD.MaskScale.x > 0f);
		PowerHUD.MaskScale.x = Mathf.Max(0f, PowerHUD.MaskStart + PowerHUD.MaskIncrement * (this.numBits - 20));
		this.level2Mask.sizeDelta = PowerHUD.MaskScale;
		this.level2Bits.enabled = (PowerHUD.MaskScale.x > 0f);
		PowerHUD.MaskScale.x = Mathf.Max(0f, PowerHUD.MaskStart + PowerHUD.MaskIncrement * (this.numBits - 40));
		this.level3Mask.sizeDelta = PowerHUD.MaskScale;
		this.level3Bits.enabled = (PowerHUD.MaskScale.x > 0f);
		// A level's background turns active once numBits passes that level's start, so 21 bits
		// lights levels 1 and 2.
		this.level1Background.color = ((this.numBits > 0) ? this.level1BackgroundActiveColour : this.level1BackgroundEmptyColour);
		this.level2Background.color = ((this.numBits > 20) ? this.level2BackgroundActiveColour : this.level2BackgroundEmptyColour);
		this.level3Background.color = ((this.numBits > 40) ? this.level3BackgroundActiveColour : this.level3BackgroundEmptyColour);
		if (Application.isPlaying)
		{
			// Each play-mode call moves the bits images between the two localPositionFix entries:
			// signSwapFix flips between +1 and -1, so fixIndex goes 0, 1, 0, 1 and every other
			// call adds a 0.01 upward shift.
			this.level1Bits.transform.localPosition = this.localPositionFix[this.fixIndex];
			this.level2Bits.transform.localPosition = this.localPositionFix[this.fixIndex];
			this.level3Bits.transform.localPosition = this.localPositionFix[this.fixIndex];
			this.fixIndex += this.signSwapFix;
			this.signSwapFix *= -1;
			// Highlights at or above the new count are turned off; the null check covers calls
			// before OnEnable has built the array.
			if (this.highlightBits != null)
			{
				for (int i = this.numBits; i < 60; i++)
				{
					this.highlightBits[i].enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Lights indices firstBit up to but not including lastBit; both must stay within 0 to 60 and
	/// the array must already be built.
	/// </summary>
	public void HighlightBits(int firstBit, int lastBit)
	{
		for (int i = firstBit; i < lastBit; i++)
		{
			this.highlightBits[i].enabled = true;
		}
	}

	public void UnHighlightAllBits()
	{
		for (int i = 0; i < 60; i++)
		{
			this.highlightBits[i].enabled = false;
		}
	}

	private void LateUpdate()
	{
		this.catchupWait -= TimeScaleManager.UnscaledUnPausedDeltaTime;
		// This first pass advances and clamps the pulse and resets the y scale to 1, so on the
		// frame the pulse reaches 1 the curve pass at the end is skipped and the bar is left at
		// normal scale.
		if (this.timeSinceHit < 1f)
		{
			this.timeSinceHit += TimeScaleManager.UnscaledUnPausedDeltaTime * this.hitAnimationSpeed;
			if (this.timeSinceHit > 1f)
			{
				this.timeSinceHit = 1f;
			}
			this.powerBarScale.y = 1f;
			Transform transform;
			// The current level is chosen by numBits: 0-20 is level 1, 21-40 level 2, above 40
			// level 3.
			if (this.numBits <= 20)
			{
				transform = this.level1Transform;
			}
			else if (this.numBits <= 40)
			{
				transform = this.level2Transform;
			}
			else
			{
				transform = this.level3Transform;
			}
			// All three levels are reset first so a level that stops being current keeps no
			// stretched scale.
			this.level1Transform.localScale = PowerHUD.NormalScale;
			this.level2Transform.localScale = PowerHUD.NormalScale;
			this.level3Transform.localScale = PowerHUD.NormalScale;
			transform.localScale = this.powerBarScale;
		}
		float power = CharacterManager.player.power;
		if (this.previousPower != power)
		{
			PTTRPlayer.Class playerClassObj = CharacterManager.player.playerClassObj;
			// Only the first requirement crossed upward this frame, checked from powers[0] to
			// powers[2], gets a notification and sound; drops in power never trigger one.
			if (this.previousPower < playerClassObj.powers[0].powerRequirement && power >= playerClassObj.powers[0].powerRequirement)
			{
				base.StartCoroutine(this.PowerNotification(this.notificationPower1, this.notificationPower1Transform));
				JALVIRIOSoundManager.PlayOneShot2D("Power1Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
			}
			else if (this.previousPower < playerClassObj.powers[1].powerRequirement && power >= playerClassObj.powers[1].powerRequirement)
			{
				base.StartCoroutine(this.PowerNotification(this.notificationPower2, this.notificationPower2Transform));
				JALVIRIOSoundManager.PlayOneShot2D("Power2Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
			}
			else if (this.previousPower < playerClassObj.powers[2].powerRequirement && power >= playerClassObj.powers[2].powerRequirement)
			{
				base.StartCoroutine(this.PowerNotification(this.notificationPower3, this.notificationPower3Transform));
				JALVIRIOSoundManager.PlayOneShot2D("Power3Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
			}
			// The 0.4 second delay starts only when the catch-up value had settled on the old
			// power and no delay is running, so changes made while catching up do not postpone it
			// again.
			if (this.catchupWait <= 0f && this.powerCatchup == this.previousPower)
			{
				this.catchupWait = CatchupWaitTime;
			}
			// Whole bits only: power 7.9 gives 7.
			this.numBits = Mathf.FloorToInt(power);
			this.SetBits();
			this.previousPower = power;
			this.timeSinceHit = 0f;
		}
		if (this.powerCatchup != power)
		{
			float previousCatchup = this.powerCatchup;
			if (this.catchupWait <= 0f)
			{
				// After the delay, the catch-up value moves toward power at catchupSpeed bits per
				// second; when rising the upper clamp equals power so it cannot pass it, when
				// falling only the floor of 0 applies.
				this.powerCatchup = Mathf.Clamp(this.powerCatchup + Mathf.Sign(power - this.powerCatchup) * TimeScaleManager.UnscaledUnPausedDeltaTime * this.catchupSpeed, 0f, Mathf.Max(power, this.powerCatchup));
			}
			// floor(value - 0.5) gives the zero-based index of the last bit at the rounded count:
			// 5.4 gives 4, 5.6 gives 5, below 0.5 gives -1.
			int previousCatchupBit = Mathf.FloorToInt(previousCatchup - 0.5f);
			int catchupBit = Mathf.FloorToInt(this.powerCatchup - 0.5f);
			int powerBit = Mathf.FloorToInt(power - 0.5f);
			if (power == this.powerCatchup)
			{
				for (int i = 0; i < 60; i++)
				{
					this.whiteBits[i].enabled = false;
				}
			}
			else if (power > this.powerCatchup)
			{
				// Gaining power: bits above the catch-up bit through the power bit are lit, and
				// each goes dark as catch-up climbs past it; e.g. catch-up 3 and power 8 light
				// bits 3 to 7.
				if (previousCatchupBit >= 0 && previousCatchupBit != catchupBit)
				{
					for (int j = previousCatchupBit; j < catchupBit; j++)
					{
						this.whiteBits[j].enabled = false;
					}
				}
				for (int k = catchupBit + 1; k <= powerBit; k++)
				{
					this.whiteBits[k].enabled = true;
				}
			}
			else if (power < this.powerCatchup)
			{
				// Losing power: bits from the catch-up bit down to just above the power bit are
				// lit to show the loss, e.g. power 3 and catch-up 8 light bits 7 down to 3, each
				// going dark as catch-up falls below it.
				if (previousCatchupBit != catchupBit)
				{
					for (int l = previousCatchupBit; l > catchupBit; l--)
					{
						this.whiteBits[l].enabled = false;
					}
				}
				for (int m = catchupBit; m > powerBit; m--)
				{
					this.whiteBits[m].enabled = true;
				}
			}
		}
		if (this.timeSinceHit < 1f)
		{
			// The curve's deviation from 1 is scaled by scaleModifier: a curve value of 1.2 with
			// scaleModifier 0.5 gives y scale 1.1.
			this.powerBarScale.y = (this.hitAnimationCurve.Evaluate(this.timeSinceHit) - 1f) * this.scaleModifier + 1f;
			Transform currentLevelTransform;
			if (this.numBits <= 20)
			{
				currentLevelTransform = this.level1Transform;
			}
			else if (this.numBits <= 40)
			{
				currentLevelTransform = this.level2Transform;
			}
			else
			{
				currentLevelTransform = this.level3Transform;
			}
			this.level1Transform.localScale = PowerHUD.NormalScale;
			this.level2Transform.localScale = PowerHUD.NormalScale;
			this.level3Transform.localScale = PowerHUD.NormalScale;
			currentLevelTransform.localScale = this.powerBarScale;
		}
	}

	/// <summary>
	/// Shows one notification for two seconds after hiding all three. Scale grows linearly from 0.9
	/// to 1.2, and alpha is the square of a ping-pong between 0 and 1: 0.25 at 0.5 s, 1 at 1 s,
	/// 0.25 at 1.5 s, 0 at 2 s.
	/// </summary>
	private IEnumerator PowerNotification(Text powerText, Transform powerTransform)
	{
		this.notificationPower1.enabled = false;
		this.notificationPower2.enabled = false;
		this.notificationPower3.enabled = false;
		powerText.enabled = true;
		Vector3 startScale = PowerHUD.startNotificationScale;
		Vector3 endScale = PowerHUD.endNotificationScale;
		float notificationTime = 0f;
		while (notificationTime < 2f)
		{
			notificationTime += TimeScaleManager.UnscaledUnPausedDeltaTime;
			// Clamping makes the last frame land on full scale and zero alpha before the text is
			// hidden.
			if (notificationTime > 2f)
			{
				notificationTime = 2f;
			}
			float value = Mathf.PingPong(notificationTime, 1f);
			powerTransform.localScale = Vector3.Lerp(startScale, endScale, notificationTime * 0.5f);
			this.notificationTextColour.a = Mathf.Pow(value, 2f);
			powerText.color = this.notificationTextColour;
			yield return null;
		}
		powerText.enabled = false;
		yield break;
	}

	private static Vector3 startNotificationScale = new Vector3(0.9f, 0.9f, 0.9f);

	private static Vector3 endNotificationScale = new Vector3(1.2f, 1.2f, 1.2f);

	/// <summary>
	/// Shared by all instances; only x is rewritten, the 200 height stays.
	/// </summary>
	private static Vector2 MaskScale = new Vector2(0f, 200f);

	private static Vector3 NormalScale = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Spacing between neighbouring bit clones; the default equals MaskIncrement, so each bit adds
	/// one spacing of mask width.
	/// </summary>
	public float xOffsetForBits = 63f;

	public GameObject highlightBitLevel1;

	public GameObject highlightBitLevel2;

	public GameObject highlightBitLevel3;

	public GameObject whiteBitLevel1;

	public GameObject whiteBitLevel2;

	public GameObject whiteBitLevel3;

	public Image level1Background;

	public Image level2Background;

	public Image level3Background;

	private Transform level1Transform;

	private Transform level2Transform;

	private Transform level3Transform;

	public Image level1Bits;

	public Image level2Bits;

	public Image level3Bits;

	public Image level1BackgroundHighlight;

	public Image level2BackgroundHighlight;

	public Image level3BackgroundHighlight;

	public RectTransform level1Mask;

	public RectTransform level2Mask;

	public RectTransform level3Mask;

	public Color level1BackgroundEmptyColour;

	public Color level1BackgroundActiveColour;

	public Color level2BackgroundEmptyColour;

	public Color level2BackgroundActiveColour;

	public Color level3BackgroundEmptyColour;

	public Color level3BackgroundActiveColour;

	private Image[] whiteBits;

	private Image[] highlightBits;

	public int numBits;

	[Header("Bar Hit Scale Animation")]
	public AnimationCurve hitAnimationCurve;

	public float hitAnimationSpeed = 4f;

	/// <summary>
	/// Pulse progress from 0 to 1; starting at 1 means no pulse until the first power change.
	/// </summary>
	private float timeSinceHit = 1f;

	public float scaleModifier = 1f;

	private Vector3 powerBarScale = new Vector3(1f, 1f, 1f);

	private const float MaskStart = -5f;

	private const float MaskIncrement = 63f;

	private const float CatchupWaitTime = 0.4f;

	private float catchupWait;

	/// <summary>
	/// Trailing copy of power; the white bits mark the span between it and power.
	/// </summary>
	private float powerCatchup;

	private float catchupSpeed = 20f;

	/// <summary>
	/// Starts at 0, so a nonzero power on the first frame counts as a change.
	/// </summary>
	private float previousPower;

	public Text notificationPower1;

	public Text notificationPower2;

	public Text notificationPower3;

	private Transform notificationPower1Transform;

	private Transform notificationPower2Transform;

	private Transform notificationPower3Transform;

	/// <summary>
	/// Copied from the first notification's colour on enable; PowerNotification rewrites only its
	/// alpha.
	/// </summary>
	private Color notificationTextColour;

	public static PowerHUD Instance;

	private bool arenaOffsetApplied;

	private int fixIndex;

	private int signSwapFix = 1;

	private Vector3[] localPositionFix = new Vector3[]
	{
		new Vector3(0f, 0.01f, 0f),
		new Vector3(0f, 0f, 0f)
	};
}

/*
 * Drives the HUD for the player's power as a row of bars built from bit images, with icons for the
 * class's first three powers taken from the radial menu. Each LateUpdate reads the power. On a
 * change it floors the power into numBits and redraws through SetBits; when a power's requirement
 * is crossed it also shows a ready notification and plays a sound. When no bar is active, a change
 * also bounces the bar holding the newest bit. A trailing catchup value follows the real power
 * after a short wait, colouring the gained or lost bits in between. HighlightBits and
 * SetPowerActive feed the same SetBits pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewPowerHUD : MonoBehaviour
{
    public static NewPowerHUD Instance;

    public PowersRadialMenu powersRadialMenu;
    public Color activeBitsColour;
    public Color activeBitsCatchupColour;
    public Color offBitsColour;
    public Color onBitsColour;
    public Color onBitsCatchupColour;
    public Color unearnedIconBGColour;
    public Color inactiveIconBGColour;
    public Color activeIconBGColour;
    public Color unearnedIconColour;
    public Color inactiveIconColour;
    public Color activeIconColour;
    public PowerBar[] powerBars;
    /// <summary>
    /// Highlighted bits run from this position up to, but not including, lastHighlightBit, counted
    /// across all bars. The values -1 and 0 mean no highlight.
    /// </summary>
    [System.NonSerialized]
    public int firstHighlightBit = -1;
    public int lastHighlightBit;
    public int numBits;
    /// <summary>
    /// The bounce is driven by timeSinceHit advancing at hitAnimationSpeed per unscaled second.
    /// </summary>
    [Header("Bar Hit Scale Animation")]
    public AnimationCurve hitAnimationCurve;
    public float hitAnimationSpeed = 4f;
    public float scaleModifier = 1f;
    /// <summary>
    /// Bounce progress from 0 to 1, where 1 means idle.
    /// </summary>
    private float timeSinceHit = 1f;
    private Vector3 powerBarScale = new Vector3(1f, 1f, 1f);
    [System.Serializable]
    public class PowerBar
    {
        public Transform transform;
        public Transform bitParent;
        public Image[] bits;
        public Image inactive;
        public Image active;
        public Image backgroundOff;
        public Image backgroundOn;
        public Image iconOff;
        public Image iconOn;
        public bool isActive;
    }
    private const float CatchupWaitTime = 0.4f;
    private float catchupWait;
    /// <summary>
    /// The displayed power, trailing the real value. Bits between the two use the catchup colours.
    /// </summary>
    private float powerCatchup;
    private float previousPower;
    private float catchupSpeed = 20;
    public Text notificationPower1;
    public Text notificationPower2;
    public Text notificationPower3;
    private Transform notificationPower1Transform;
    private Transform notificationPower2Transform;
    private Transform notificationPower3Transform;
    [System.Serializable]
    public struct NoticationTexts
    {
        public Text notificationPower1;
        public Text notificationPower2;
        public Text notificationPower3;
        [System.NonSerialized]
        public Transform notificationPower1Transform;
        [System.NonSerialized]
        public Transform notificationPower2Transform;
        [System.NonSerialized]
        public Transform notificationPower3Transform;
    }
    /// <summary>
    /// OnEnable caches and hides these entries. The notifications that LateUpdate starts use the
    /// three standalone fields above.
    /// </summary>
    public NoticationTexts[] notificationTexts;
    private static Vector3 startNotificationScale = new Vector3(0.9f, 0.9f, 0.9f);
    private static Vector3 endNotificationScale = new Vector3(1.2f, 1.2f, 1.2f);
    private static Vector3 NormalScale = new Vector3(1f, 1f, 1f);
    private Color notificationTextColour;
    private PTTRPlayer.PlayerClass previousClass;
    private void OnEnable()
    {
        // The static Instance points at the most recently enabled HUD and is cleared when that
        // object is destroyed.
        Instance = this;
        for (int i = 0; i < notificationTexts.Length; i++)
        {
            notificationTexts[i].notificationPower1Transform = notificationTexts[i].notificationPower1.transform;
            notificationTexts[i].notificationPower2Transform = notificationTexts[i].notificationPower2.transform;
            notificationTexts[i].notificationPower3Transform = notificationTexts[i].notificationPower3.transform;
            notificationTexts[i].notificationPower1.enabled = false;
            notificationTexts[i].notificationPower2.enabled = false;
            notificationTexts[i].notificationPower3.enabled = false;
        }
        notificationPower1Transform = notificationPower1.transform;
        notificationPower2Transform = notificationPower2.transform;
        notificationPower3Transform = notificationPower3.transform;
        // Captures the authored text colour so the notification coroutine can reuse it and vary
        // only the alpha.
        notificationTextColour = notificationPower1.color;
        notificationPower1.enabled = false;
        notificationPower2.enabled = false;
        notificationPower3.enabled = false;
        for (int i = 0; i < powerBars.Length; i++)
        {
            // Bits are collected from bitParent's children in sibling order, and each child needs
            // an Image. Bar order, then this order, defines the global bit numbering.
            powerBars[i].bits = new Image[powerBars[i].bitParent.childCount];
            for (int c = 0; c < powerBars[i].bitParent.childCount; c++)
            {
                powerBars[i].bits[c] = powerBars[i].bitParent.GetChild(c).GetComponent<Image>();
            }
            powerBars[i].backgroundOff.color = unearnedIconBGColour;
            powerBars[i].iconOff.color = unearnedIconColour;
        }
    }
    private void OnDestroy()
    {
        Instance = null;
    }
    private void Start()
    {
        numBits = 0;
        SetBits();
        SetImages();
        previousClass = EntityManager.MainPlayer.playerClass;
    }
    /// <summary>
    /// Sets each bar's on or off look and each bit's visibility and colour from numBits, the
    /// highlight range and the active flags. It can also be run from the inspector's context menu.
    /// </summary>
    [ContextMenu("SetBits")]
    private void SetBits()
    {
        // When any bar is active, only active bars take the on look. Otherwise a bar turns on once
        // numBits fills it.
        bool fillActivePowersFist = false;
        int numPowerbars = powerBars.Length;
        for (int d = 0; d < numPowerbars; d++)
        {
            if (powerBars[d].isActive) { 
                fillActivePowersFist = true;
                break;
            }
        }
        int numBitsInPrevioousPowerBars = 0;
        int bitCount = 0;
        for (int d = 0; d < numPowerbars; d++)
        {
            int powerBitsCount = powerBars[d].bits.Length;
            // Example: with bars of 5, 5 and 5 bits and numBits 7, bar 0 is full (7 >= 5) and bar
            // 1 is not (7 < 10).
            bool powerBarFull = numBits >= (numBitsInPrevioousPowerBars + powerBitsCount);

            if ((!fillActivePowersFist && powerBarFull) || powerBars[d].isActive)
            {
                powerBars[d].backgroundOn.enabled = true;
                powerBars[d].backgroundOn.color = powerBars[d].isActive ? activeIconBGColour : inactiveIconBGColour;
                powerBars[d].backgroundOff.enabled = false;
                powerBars[d].iconOn.enabled = true;
                powerBars[d].iconOn.color = powerBars[d].isActive ? activeIconColour : inactiveIconColour;
                powerBars[d].iconOff.enabled = false;
                powerBars[d].active.enabled = true;
                powerBars[d].inactive.enabled = false;
            }
            else
            {
                powerBars[d].backgroundOn.enabled = false;
                powerBars[d].backgroundOff.enabled = true;
                powerBars[d].iconOn.enabled = false;
                powerBars[d].iconOff.enabled = true;
                powerBars[d].active.enabled = false;
                powerBars[d].inactive.enabled = true;
            }
            for (int b = 0; b < powerBitsCount; b++, bitCount++)
            {
                // Highlighted bits always show. A full bar that is lit hides its bits. Other bits
                // show on or off by global position, so in the example bits 5 and 6 are on and
                // bits 7 to 9 are off.
                if (bitCount >= firstHighlightBit && bitCount < lastHighlightBit)
                {
                    powerBars[d].bits[b].enabled = true;
                    powerBars[d].bits[b].color = activeBitsColour;
                }
                else if (powerBarFull && (!fillActivePowersFist || powerBars[d].isActive))
                {
                    powerBars[d].bits[b].enabled = false;
                }
                else
                {
                    powerBars[d].bits[b].enabled = true;
                    powerBars[d].bits[b].color = bitCount < numBits ? onBitsColour : offBitsColour;
                }
            }
            numBitsInPrevioousPowerBars += powerBitsCount;
        }
    }
    public void HighlightBits(int firstBit, int lastBit)
    {
        firstHighlightBit = firstBit;
        lastHighlightBit = lastBit;
        SetBits();
    }
    public void UnHighlightAllBits()
    {
        firstHighlightBit = -1;
        lastHighlightBit = 0;
        SetBits();
    }
    private void SetImages()
    {
        PTTRPlayer player = EntityManager.MainPlayer;
        // Needs at least three powers in the class and at least three bars.
        PowersRadialMenu.Icon powerIconImage = powersRadialMenu.GetIconForPower(player.playerClassObj.powers[0].powerType);
        powerBars[0].iconOff.sprite = powerIconImage.icon;
        powerBars[0].iconOn.sprite = powerIconImage.iconOn;
        powerIconImage = powersRadialMenu.GetIconForPower(player.playerClassObj.powers[1].powerType);
        powerBars[1].iconOff.sprite = powerIconImage.icon;
        powerBars[1].iconOn.sprite = powerIconImage.iconOn;
        powerIconImage = powersRadialMenu.GetIconForPower(player.playerClassObj.powers[2].powerType);
        powerBars[2].iconOff.sprite = powerIconImage.icon;
        powerBars[2].iconOn.sprite = powerIconImage.iconOn;
    }
    private void LateUpdate()
    {
        // Counts down every frame and may go negative; catchup moves only once it reaches 0.
        catchupWait -= TimeScaleManager.UnscaledUnPausedDeltaTime;
        if (timeSinceHit < 1f)
        {
            timeSinceHit += TimeScaleManager.UnscaledUnPausedDeltaTime * hitAnimationSpeed;
            if (timeSinceHit > 1f)
            {
                timeSinceHit = 1f;
            }
        }
        // A class change swaps the bar icons to the new class's powers.
        if (previousClass != EntityManager.MainPlayer.playerClass)
        {
            SetImages();
            previousClass = EntityManager.MainPlayer.playerClass;
        }
        float power = CharacterManager.player.power;
        if (previousPower != power)
        {
            PTTRPlayer.Class playerClass = CharacterManager.player.playerClassObj;
            // Only the first requirement crossed upward in a frame notifies, checked in power
            // order. A jump past both the first and second thresholds announces only the first.
            if (previousPower < playerClass.powers[0].powerRequirement && power >= playerClass.powers[0].powerRequirement)
            {
                StartCoroutine(PowerNotification(notificationPower1, notificationPower1Transform, playerClass.powers[0].NameTranslated));
                JALVIRIOSoundManager.PlayOneShot2D("Power1Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
            }
            else if (previousPower < playerClass.powers[1].powerRequirement && power >= playerClass.powers[1].powerRequirement)
            {
                StartCoroutine(PowerNotification(notificationPower2, notificationPower2Transform, playerClass.powers[1].NameTranslated));
                JALVIRIOSoundManager.PlayOneShot2D("Power2Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
            }
            else if (previousPower < playerClass.powers[2].powerRequirement && power >= playerClass.powers[2].powerRequirement)
            {
                StartCoroutine(PowerNotification(notificationPower3, notificationPower3Transform, playerClass.powers[2].NameTranslated));
                JALVIRIOSoundManager.PlayOneShot2D("Power3Ready", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Notification);
            }
            // The wait restarts only once the trailing value has caught up, so a change during a
            // catchup does not delay it further.
            if (catchupWait <= 0 && powerCatchup == previousPower)
            {
                catchupWait = CatchupWaitTime;
            }
            numBits = Mathf.FloorToInt(power);
            SetBits();
            previousPower = power;
            bool setActive = false;
            int numPowers = powerBars.Length;
            for (int c = 0; c < numPowers; c++)
            {
                if (powerBars[c].isActive)
                {
                    setActive = true;
                    break;
                }
            }
            // The bounce restarts only while no bar is active.
            if (!setActive)
            {
                timeSinceHit = 0;
            }
        }
        if (powerCatchup != power)
        {
            if (catchupWait <= 0)
            {
                // Moves powerCatchup towards power at catchupSpeed per unscaled second, keeping it
                // at 0 or above.
                powerCatchup = Mathf.Clamp(powerCatchup + (Mathf.Sign(power - powerCatchup) * TimeScaleManager.UnscaledUnPausedDeltaTime * catchupSpeed), 0, Mathf.Max(power, powerCatchup));
            }
            // Bits are compared against floor(value - 0.5). Example: with power 7 and catchup 4.2,
            // actualBit is 6 and catchupBit is 3, so bits 0 to 3 are on, 4 to 6 use the catchup
            // colour, and the rest are off. This pass only recolours and does not show bits that
            // SetBits hid.
            int catchupBit = Mathf.FloorToInt(powerCatchup - 0.5f);
            int actualBit = Mathf.FloorToInt(power - 0.5f);
            int barChildI = 0;
            int numBars = powerBars.Length;
            for (int i = 0; i < numBars; i++)
            {
                int numPowerChilds = powerBars[i].bits.Length;
                for (int c = 0; c < numPowerChilds; c++)
                {
                    if (barChildI >= firstHighlightBit && barChildI < lastHighlightBit)
                    {
                        powerBars[i].bits[c].color = barChildI > catchupBit ? activeBitsCatchupColour : activeBitsColour;
                    }
                    else if (catchupBit < actualBit)
                    {
                        powerBars[i].bits[c].color = barChildI > catchupBit ? (barChildI > actualBit ? offBitsColour : onBitsCatchupColour) : onBitsColour;
                    }
                    else if (catchupBit > actualBit)
                    {
                        // When power falls, bits above actualBit and below catchupBit keep the
                        // catchup colour until the trailing value drops past them.
                        powerBars[i].bits[c].color = barChildI < catchupBit ? (barChildI > actualBit ? onBitsCatchupColour : onBitsColour) : offBitsColour;
                    }
                    else
                    {
                        powerBars[i].bits[c].color = barChildI > catchupBit ? offBitsColour : onBitsColour;
                    }
                    barChildI++;
                }
            }
        }
        if (timeSinceHit < 1)
        {
            // The curve value is offset from 1 and scaled, so a scaleModifier of 0 keeps the scale
            // at 1. Only Y changes.
            powerBarScale.y = (hitAnimationCurve.Evaluate(timeSinceHit) - 1f) * scaleModifier + 1f;
            int numBars = powerBars.Length;
            // Starting at -1 gives each bar a numBits range. With three bars of 5 bits, numBits 0
            // to 4 bounce bar 0, 5 to 9 bar 1 and 10 to 14 bar 2. Other bars return to normal
            // scale.
            int bitCount = -1;
            for (int i = 0; i < numBars; i++)
            {
                int prevBitCount = bitCount;
                bitCount += powerBars[i].bits.Length;
                if (numBits > prevBitCount && numBits <= bitCount)
                {
                    powerBars[i].transform.localScale = powerBarScale;
                }
                else
                {
                    powerBars[i].transform.localScale = NormalScale;
                }
            }
        }
    }
    private IEnumerator PowerNotification(Text powerText, Transform powerTransform, string powerName)
    {
        // Hiding all three standalone texts first leaves only this notification visible. An
        // earlier run keeps going and disables its own text when it ends.
        notificationPower1.enabled = false;
        notificationPower2.enabled = false;
        notificationPower3.enabled = false;
        powerText.text = powerName.ToLower() + "\n" + LocalisationManager.Translate("ready");
        powerText.enabled = true;
        float time = 0;
        while (time < 2f)
        {
            time += TimeScaleManager.UnscaledUnPausedDeltaTime;
            if (time > 2f) time = 2f;
            // Over two seconds the alpha is the PingPong value squared: 0 at the start, 1 at one
            // second and 0 again at two. Meanwhile the scale grows linearly from 0.9 to 1.2.
            float timeVal = Mathf.PingPong(time, 1f);
            powerTransform.localScale = Vector3.Lerp(startNotificationScale, endNotificationScale, time * 0.5f);
            notificationTextColour.a = Mathf.Pow(timeVal, 2f);
            powerText.color = notificationTextColour;
            yield return null;
        }
        powerText.enabled = false;
    }
    /// <summary>
    /// The argument is a bar index. The catchup value snaps to the current power, so no catchup
    /// colours remain after the change.
    /// </summary>
    public void SetPowerActive(int power, bool active)
    {
        powerBars[power].isActive = active;
        SetBits();
        powerCatchup = CharacterManager.player.power;
    }
}

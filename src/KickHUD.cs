/*
 * Drives the kick HUD: a fill bar and icon for the kick cooldown, plus a cooldown circle for
 * stamina-power classes, all read each LateUpdate from CharacterManager.player. The whole canvas
 * group is hidden for Warlock, Sorcerer, Spectre and Wraith. The icon sprite is picked again
 * whenever the main player's class changes. The bar and icon colour refresh only when the kick
 * value or power readiness differs from the previous frame, while a short scale pulse and a sound
 * mark the moment a power becomes usable.
 */
using UnityEngine;
using UnityEngine.UI;

public class KickHUD : MonoBehaviour
{
    public Image kickCooldownBar;
    public Image runMinLine;
    public Image kickIcon;
    public Image cooldownCircle;
    public Color kickIconColourNotReady = new Color(1, 1, 1, 0.2f);
    public Color kickIconColourReady = new Color(1, 1, 1, 0.95f);

    public Sprite iconKick;
    public Sprite iconCorrupted;
    public Sprite iconVanguard;

    public JALVIRIOSoundSource kickFullAudio;
    /// <summary>
    /// Starts at -1 so the first readiness edge counts as a new kick count for the sound check, as
    /// long as numKicks is not -1.
    /// </summary>
    private int lastNumKicks = -1;
    /// <summary>
    /// Starts at 0, so the ready sound cannot play until six unscaled seconds after startup.
    /// </summary>
    private float lastKickAudioTime = 0;

    /// <summary>
    /// True while the class is one of the four stamina-power classes and the circle is enabled; it
    /// also changes how icon colour and pulse are decided.
    /// </summary>
    public bool cooldown = false;

    private Vector3 kickIconScale = new Vector3(1, 1, 1);
    private Vector3 kickIconScaleLarge = new Vector3(1.3f, 1.3f, 1.3f);
    /// <summary>
    /// Runs from 0 to 2 at iconScaleSpeed per unscaled second, so a pulse lasts 0.25 s; 2 means
    /// idle, and setting it to 0 starts a pulse.
    /// </summary>
    private float iconScaleTime = 0;
    private float iconScaleSpeed = 8;
    /// <summary>
    /// Starts at 1 so a kick value already full on the first frame does not trigger the pulse.
    /// </summary>
    private float previousCooldown = 1f;
    private bool showing = true;

    private bool previousCanDoPower = false;
    /// <summary>
    /// Fade-in progress from 0 to 1; it is never reset, so only the first enable fades in and later
    /// enables start fully visible.
    /// </summary>
    private float fadeTime;
    private float cooldownFadeTime;
    private CanvasGroup canvasGroup;

    const float HealthBarWidthMax = 420f;
    public static Color cooldownColourFaded = new Color(1, 1, 1, 0);
    public static Color cooldownColourShowing = new Color(1, 1, 1, 0.95f);

    PTTRPlayer.PlayerClass previousClass;

    void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = fadeTime;
        cooldownCircle.enabled = false;
    }

    void Start()
    {
        // The minimum-run marker only shows in Beneath levels.
        if (GameManager.IsBeneath == false)
        {
            runMinLine.enabled = false;
        }
        SetIcon();
        previousClass = EntityManager.MainPlayer.playerClass;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // These classes hide the whole HUD; returning early also skips the kick, pulse, sound and
        // fade logic below while hidden.
        if (CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Warlock ||
            CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Sorcerer||
            CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Spectre ||
            CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Wraith)
        {
            if (showing)
            {
                showing = false;
                canvasGroup.alpha = 0.0f;
            }
            return;
        }
        else
        {
            if (!showing)
            {
                showing = true;
                canvasGroup.alpha = 1.0f;
            }
            // Picks the sprite again when the main player's class differs from the one it was last
            // picked for.
            if (previousClass != EntityManager.MainPlayer.playerClass)
            {
                SetIcon();
                previousClass = EntityManager.MainPlayer.playerClass;
            }

            // Stamina-power classes show the circle, filled straight from staminaPowerCooldown,
            // which the code treats as 0 to 1 with 1 meaning ready.
            if (CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Vanguard ||
                CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Guardian ||
                CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Corrupted ||
                CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Necromancer)
            {
                if (cooldown == false)
                {
                    cooldown = true;
                    cooldownCircle.enabled = true;
                }

                float c = CharacterManager.player.staminaPowerCooldown;
                cooldownCircle.fillAmount = c;

                // Once full, the circle fades out at three units per second: cooldownFadeTime goes
                // from 1 to 0 in about 0.33 s, taking alpha from 0.95 to 0, and it stays hidden
                // until the value drops below 1 again.
                if (c >= 1.0 && cooldownFadeTime > 0)
                {
                    cooldownFadeTime -= Time.deltaTime*3f;
                    if (cooldownFadeTime < 0)
                    {
                        cooldownFadeTime = 0;
                    }

                    cooldownCircle.color = Color.Lerp(cooldownColourFaded, cooldownColourShowing, cooldownFadeTime);
                }
                else if (c < 1)
                {
                    // While recharging, the circle is fully shown and the fade is re-armed for the
                    // next time it fills.
                    cooldownCircle.color = cooldownColourShowing;
                    cooldownFadeTime = 1.0f;
                }
            }
            else if (cooldown)
            {
                cooldown = false;
                cooldownCircle.enabled = false;
            }
        }

        float v = CharacterManager.player.kickCooldown;

        // PingPong maps iconScaleTime 0..2 to 0..1..0 and squaring eases it; at 0.5 the scale is 1
        // + 0.3 × 0.25 = 1.075, peaking at 1.3 and snapped back to exactly 1 at 2.
        if (iconScaleTime < 2)
        {
            iconScaleTime += Time.unscaledDeltaTime * iconScaleSpeed;
            if (iconScaleTime >= 2)
            {
                iconScaleTime = 2;
                kickIcon.transform.localScale = kickIconScale;
            }
            else
            {
                float t = Mathf.PingPong(iconScaleTime, 1);
                kickIcon.transform.localScale = Vector3.Lerp(kickIconScale, kickIconScaleLarge, t * t);
            }
        }

        float minKickBeforeUse = 1f;
        var vc = CharacterManager.player.staminaPowerCooldown;
        var cls = CharacterManager.player.playerClass;
        if (cls == PTTRPlayer.PlayerClass.Warlock ||
            cls == PTTRPlayer.PlayerClass.Sorcerer)
        {
            minKickBeforeUse = 1f / 3f;
        }
        if (cls == PTTRPlayer.PlayerClass.Spectre ||
            cls == PTTRPlayer.PlayerClass.Wraith)
        {
            minKickBeforeUse = 1f / 2f;
        }
        // Readiness means the kick value is at least the class threshold, and for stamina-power
        // classes staminaPowerCooldown must also be 1 or more; a Vanguard with kick 1 and stamina
        // 0.6 is not ready.
        bool canDoPower = v >= minKickBeforeUse;
        if (canDoPower && (cls == PTTRPlayer.PlayerClass.Vanguard ||
                           cls == PTTRPlayer.PlayerClass.Guardian ||
                           cls == PTTRPlayer.PlayerClass.Corrupted ||
                           cls == PTTRPlayer.PlayerClass.Necromancer))
        {
            canDoPower = vc >= 1;
        }

        // Bar, colour and pulse are only updated when the kick value or power readiness changes,
        // to avoid redoing them every frame.
        if (previousCooldown != v || canDoPower != previousCanDoPower)
        {
            kickCooldownBar.fillAmount = v;

            // The icon is bright only when the kick is full and, for stamina-power classes, the
            // power has recharged too.
            kickIcon.color = v >= 1 && (cooldown == false || vc >= 1) ? kickIconColourReady : kickIconColourNotReady;
            // The pulse needs v to equal 1 exactly, coming from below (for example 0.97 then 1.0);
            // stamina-power classes pulse on the readiness edge instead.
            if (previousCooldown < 1 && v == 1 && cooldown == false)
            {
                iconScaleTime = 0;
            }
            previousCooldown = v;
        }

        // Runs once on the frame readiness turns from false to true.
        if (canDoPower && previousCanDoPower == false)
        {
            if (cooldown)
            {
                iconScaleTime = 0;
            }

            // The sound plays only if the kick count changed since it last played and more than
            // six unscaled seconds have passed, so repeated edges for the same kick or in quick
            // succession stay silent.
            if (lastNumKicks != CharacterManager.player.numKicks && Time.unscaledTime - lastKickAudioTime > 6)
            {
                lastNumKicks = CharacterManager.player.numKicks;
                lastKickAudioTime = Time.unscaledTime;
                kickFullAudio.Play();
            }
        }

        previousCanDoPower = canDoPower;
        // Fades the group in at three units per second of scaled time, about 0.33 s from 0 to 1.
        if (fadeTime < 1)
        {
            fadeTime += Time.deltaTime*3f;
            if (fadeTime > 1)
            {
                fadeTime = 1;
            }
            canvasGroup.alpha = fadeTime;
        }
    }

    /// <summary>
    /// Picks the icon by class: the plain kick for None, Brawler and Mauler, the Vanguard icon for
    /// Vanguard and Guardian, and the Corrupted icon for every other class.
    /// </summary>
    void SetIcon()
    {
        PTTRPlayer player = EntityManager.MainPlayer;
        if (player.playerClass == PTTRPlayer.PlayerClass.None ||
            player.playerClass == PTTRPlayer.PlayerClass.Brawler || player.playerClass == PTTRPlayer.PlayerClass.Mauler)
        {
            kickIcon.sprite = iconKick;
        }
        else if (CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Vanguard ||
                 CharacterManager.player.playerClass == PTTRPlayer.PlayerClass.Guardian)
        {
            kickIcon.sprite = iconVanguard;
        }
        else
        {
            kickIcon.sprite = iconCorrupted;
        }
    }
}

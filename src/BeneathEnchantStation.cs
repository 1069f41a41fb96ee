/*
 * Runs an enchanting station that a living player uses by standing in its trigger and facing it.
 * When the player faces it, Update shows a prompt chosen from the state of the player's held
 * weapons, and button 3 calls Beneath.BuyEnchantWeapon, but only when an enchant is possible.
 * Awake clones the gem material and Start takes the light levels from the scene value. The
 * station's light and gem glow ease up over one second while the player is inside and back down
 * after they leave. SetupText builds every prompt string at Start and again on each localization
 * event.
 */
using System;
using UnityEngine;

public class BeneathEnchantStation : MonoBehaviour
{
    private void Awake()
    {
        // The material is cloned so that the SetColor calls in Update change only this gem and not
        // the shared asset. The high colour is 1.5 times the authored emission, so (1, 0.5, 0)
        // becomes (1.5, 0.75, 0).
        this.gemMaterialInstance = new Material(this.gemRenderer.sharedMaterial);
        this.gemColorLow = this.gemMaterialInstance.GetColor("_EmissionColor");
        this.gemColorHigh = this.gemColorLow * 1.5f;
        this.gemRenderer.sharedMaterial = this.gemMaterialInstance;
    }

    private void OnDestroy()
    {
        // The cloned material belongs to this component, so it is destroyed here and the field is
        // cleared.
        if (this.gemMaterialInstance)
        {
            UnityEngine.Object.DestroyImmediate(this.gemMaterialInstance);
            this.gemMaterialInstance = null;
        }
    }

    private void OnEnable()
    {
        // The handler is removed before it is added, so enabling the component several times still
        // leaves a single subscription.
        I2.Loc.LocalizationManager.OnLocalizeEvent -= new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize);
        I2.Loc.LocalizationManager.OnLocalizeEvent += new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize);
    }

    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize);
    }

    public void OnLocalize()
    {
        this.SetupText();
    }

    private void Start()
    {
        // The range is 75% to 125% of the intensity authored in the scene, so an intensity of 2
        // gives a range of 1.5 to 2.5.
        this.lightIntensityLow = this.light.intensity * 0.75f;
        this.lightIntensityHigh = this.light.intensity * 1.25f;
        this.SetupText();
    }

    private void SetupText()
    {
        // For right-to-left languages, the coloured cost comes before the phrase. The cost is read
        // only here, so a cost change appears only after Start or the next localization event.
        if (LocalisationManager.IsCurrentLanguageRightToLeft())
        {
            this.interactionText = string.Concat(new string[]
            {
                "<color=#",
                Beneath.GoldColourHex,
                ">",
                Beneath.GetEnchantWeaponCost().ToString(),
                " ",
                LocalisationManager.Translate("Gold"),
                "</color> ",
                LocalisationManager.Translate("Enchant Weapon for")
            });
        }
        else
        {
            this.interactionText = string.Concat(new string[]
            {
                LocalisationManager.Translate("Enchant Weapon for"),
                " <color=#",
                Beneath.GoldColourHex,
                ">",
                Beneath.GetEnchantWeaponCost().ToString(),
                " ",
                LocalisationManager.Translate("Gold"),
                "</color>"
            });
        }
        this.interactionTextFree = LocalisationManager.Translate("Enchant Weapon with Coupon");
        this.interactionTextAlready = LocalisationManager.Translate("Weapons already Enchanted");
        this.interactionTextNoWeapons = LocalisationManager.Translate("No weapon to Enchant");
    }

    private void Update()
    {
        if (this.playerIsInside && CharacterManager.player)
        {
            // The direction runs from the player to the station. A dot product with the player's
            // forward above 0.2 means the player faces within about 78 degrees of the station.
            Vector3 normalized = (base.transform.position - CharacterManager.player.transform.position).normalized;
            if (Vector3.Dot(CharacterManager.player.transform.forward, normalized) > 0.2f)
            {
                bool hasWeapons = CharacterManager.player.HasHeldWeapons();
                bool weaponsEnchanted = CharacterManager.player.HeldWeaponsAreEnchanted();
                // The no-weapons case is checked before the already-enchanted case. Only the third
                // branch listens for button 3, so a press does nothing when there is nothing to
                // enchant.
                if (!hasWeapons)
                {
                    InteractUI.ShowInteract(this.interactionTextNoWeapons, true, null, true);
                }
                else if (weaponsEnchanted)
                {
                    InteractUI.ShowInteract(this.interactionTextAlready, true, null, true);
                }
                else
                {
                    // The coupon wording is chosen whenever the player holds a coupon. The
                    // purchase call is the same in both cases.
                    InteractUI.ShowInteract(CharacterManager.player.HasItem(Beneath.Item.Coupon) ? this.interactionTextFree : this.interactionText, false, null, true);
                    if (InputSystem.GetButtonDown(3))
                    {
                        Beneath.BuyEnchantWeapon();
                    }
                }
            }
        }
        // t runs from 0 to 1 and changes by deltaTime, so a full fade takes one second. It is
        // clamped at both ends. The return means only one branch runs each frame. At t = 0.5 the
        // gem colour is 1.25 times the low colour.
        if (this.t < 1f && this.playerIsInside)
        {
            this.t += Time.deltaTime;
            if (this.t > 1f)
            {
                this.t = 1f;
            }
            this.light.intensity = PrideTor.Lerp(this.lightIntensityLow, this.lightIntensityHigh, this.t);
            this.gemMaterialInstance.SetColor("_EmissionColor", Color.LerpUnclamped(this.gemColorLow, this.gemColorHigh, this.t));
            return;
        }
        if (this.t > 0f && !this.playerIsInside)
        {
            this.t -= Time.deltaTime;
            if (this.t < 0f)
            {
                this.t = 0f;
            }
            this.light.intensity = PrideTor.Lerp(this.lightIntensityLow, this.lightIntensityHigh, this.t);
            this.gemMaterialInstance.SetColor("_EmissionColor", Color.LerpUnclamped(this.gemColorLow, this.gemColorHigh, this.t));
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            // The animator is turned on the first time a player enters and is never turned off in
            // this class.
            this.playerIsInside = true;
            this.animator.enabled = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            this.playerIsInside = false;
        }
    }

    public Animator animator;

    public Light light;

    public Renderer gemRenderer;

    /// <summary>
    /// This flag is set and cleared only by the trigger callbacks below.
    /// </summary>
    private bool playerIsInside;

    /// <summary>
    /// This value tracks how far the glow has faded between the low and high levels.
    /// </summary>
    private float t;

    private float lightIntensityLow;

    private float lightIntensityHigh;

    private Material gemMaterialInstance;

    private Color gemColorLow;

    private Color gemColorHigh;

    private string interactionText;

    private string interactionTextFree;

    private string interactionTextAlready;

    private string interactionTextNoWeapons;

    private const string Shader_EmissionColor = "_EmissionColor";
}

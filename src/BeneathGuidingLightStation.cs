/*
 * Runs a guiding-light station that works like the enchant station. A living player who faces it
 * sees a prompt and buys with button 3. Each frame, Update reads the
 * Beneath.HasPurchasedGuidingLight flag. Once the flag is set, whether by a purchase here or
 * elsewhere, the station plays "activate", hides the gem and turns off its light, and hasActivated
 * keeps this from happening twice. In area 5 the station removes itself in Awake.
 */
using System;
using UnityEngine;

public class BeneathGuidingLightStation : MonoBehaviour
{
    private void Awake()
    {
        // The return skips the material clone. gemMaterialInstance stays null, and the null check
        // in OnDestroy covers that case.
        if (Beneath.CurrentArea == 5)
        {
            UnityEngine.Object.Destroy(base.gameObject);
            return;
        }
        // The material is cloned so the glow changes affect only this gem. The high colour is 1.5
        // times the authored emission.
        this.gemMaterialInstance = new Material(this.gemRenderer.sharedMaterial);
        this.gemColorLow = this.gemMaterialInstance.GetColor("_EmissionColor");
        this.gemColorHigh = this.gemColorLow * 1.5f;
        this.gemRenderer.sharedMaterial = this.gemMaterialInstance;
    }

    private void OnDestroy()
    {
        if (this.gemMaterialInstance)
        {
            UnityEngine.Object.DestroyImmediate(this.gemMaterialInstance);
            this.gemMaterialInstance = null;
        }
    }

    private void OnEnable()
    {
        // The handler is removed before it is added, so it is registered only once.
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

    private void SetupText()
    {
        // For right-to-left languages, the cost comes first. The cost is built into the text only
        // here, at Start and on localization.
        if (LocalisationManager.IsCurrentLanguageRightToLeft())
        {
            this.interactionText = string.Concat(new string[]
            {
                "<color=#",
                Beneath.GoldColourHex,
                ">",
                Beneath.GetGuidingLightCost().ToString(),
                " ",
                LocalisationManager.Translate("Gold"),
                "</color> ",
                LocalisationManager.Translate("Summon Guiding Light for")
            });
        }
        else
        {
            this.interactionText = string.Concat(new string[]
            {
                LocalisationManager.Translate("Summon Guiding Light for"),
                " <color=#",
                Beneath.GoldColourHex,
                ">",
                Beneath.GetGuidingLightCost().ToString(),
                " ",
                LocalisationManager.Translate("Gold"),
                "</color>"
            });
        }
        this.interactionTextFree = LocalisationManager.Translate("Summon Guiding Light with Coupon");
        this.interactionTextAlready = LocalisationManager.Translate("Guiding Light summoned");
    }

    private void Start()
    {
        // The light range is 75% to 125% of the authored intensity, so 4 gives 3 to 5.
        this.lightIntensityLow = this.light.intensity * 0.75f;
        this.lightIntensityHigh = this.light.intensity * 1.25f;
        this.SetupText();
    }

    private void Update()
    {
        // The flag is read once so the prompt and the automatic activation below use the same
        // value this frame.
        bool hasPurchasedGuidingLight = Beneath.HasPurchasedGuidingLight;
        if (this.playerIsInside && CharacterManager.player)
        {
            // The prompt appears only when the player faces within about 78 degrees of the
            // station, since the dot product must exceed 0.2.
            Vector3 normalized = (base.transform.position - CharacterManager.player.transform.position).normalized;
            if (Vector3.Dot(CharacterManager.player.transform.forward, normalized) > 0.2f)
            {
                if (hasPurchasedGuidingLight)
                {
                    InteractUI.ShowInteract(this.interactionTextAlready, true, null, true);
                }
                else
                {
                    InteractUI.ShowInteract(CharacterManager.player.HasItem(Beneath.Item.Coupon) ? this.interactionTextFree : this.interactionText, false, null, true);
                    // The && short-circuits, so BuyGuidingLight runs only on a press. Its true
                    // result is what triggers activation.
                    if (InputSystem.GetButtonDown(3) && Beneath.BuyGuidingLight())
                    {
                        this.animator.Play("activate");
                        this.gemRenderer.gameObject.SetActive(false);
                        this.light.enabled = false;
                        this.hasActivated = true;
                    }
                }
            }
        }
        // This covers the flag being set without a successful press here. hasActivated stops the
        // animation replaying on later frames.
        if (hasPurchasedGuidingLight && !this.hasActivated)
        {
            this.animator.Play("activate");
            this.gemRenderer.gameObject.SetActive(false);
            this.light.enabled = false;
            this.hasActivated = true;
        }
        // The fade works as in the enchant station: one second each way, clamped at 0 and 1, and
        // one branch per frame.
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
            this.playerIsInside = true;
            // This is a legacy Animation component. It is turned on at the first entry and never
            // turned off in this class.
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

    /// <summary>
    /// This is a legacy Animation, unlike the Animator on the enchant station, and Update plays its
    /// "activate" clip.
    /// </summary>
    public Animation animator;

    public Light light;

    public Renderer gemRenderer;

    private bool playerIsInside;

    private float t;

    private bool hasActivated;

    private float lightIntensityLow;

    private float lightIntensityHigh;

    private Material gemMaterialInstance;

    private Color gemColorLow;

    private Color gemColorHigh;

    private string interactionText;

    private string interactionTextFree;

    private string interactionTextAlready;

    private const string Shader_EmissionColor = "_EmissionColor";
}

/*
 * Drives the symbol carvings and glows on a boss door. Awake clones six of the renderer's material
 * slots and sets the starting glow of three symbols from saved boss-win counts. Update writes the
 * public carving and glow floats into those clones every frame, so any change to the fields
 * appears on the next frame. OnDestroy destroys the clones.
 */
using System;
using UnityEngine;

public class BeneathFIRBossDoor : MonoBehaviour
{
    private void Awake()
    {
        // sharedMaterials returns an array copy, so the clones take effect only when the array is
        // assigned back below. The indices used need at least nine slots. Slots 0, 2 and 4 keep
        // their shared materials.
        Material[] sharedMaterials = this.doorRenderer.sharedMaterials;
        this.bossRUIMaterial = new Material(sharedMaterials[3]);
        this.bossISLMaterial = new Material(sharedMaterials[5]);
        this.bossTRIMaterial = new Material(sharedMaterials[6]);
        this.bossFIRMaterial = new Material(sharedMaterials[7]);
        this.secretSymbolMaterial = new Material(sharedMaterials[1]);
        this.miscGlowMaterial = new Material(sharedMaterials[8]);
        sharedMaterials[3] = this.bossRUIMaterial;
        sharedMaterials[5] = this.bossISLMaterial;
        sharedMaterials[6] = this.bossTRIMaterial;
        sharedMaterials[7] = this.bossFIRMaterial;
        sharedMaterials[1] = this.secretSymbolMaterial;
        sharedMaterials[8] = this.miscGlowMaterial;
        this.doorRenderer.sharedMaterials = sharedMaterials;
        // Transparent black is the "off" end of every glow. The "on" colour is taken from the
        // emission of slot 8 and used for all six materials.
        this.colorBlack = new Color(0f, 0f, 0f, 0f);
        this.colorGlow = this.miscGlowMaterial.GetColor("_EmissionColor");
        // Each of these three glows starts at 1 if that boss has been beaten at least once, and 0
        // otherwise. The FIR, secret and misc glows keep their field values.
        this.ruiSymbolGlow = ((Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0) ? 1f : 0f);
        this.islSymbolGlow = ((Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss2).GetInt() > 0) ? 1f : 0f);
        this.triSymbolGlow = ((Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss3).GetInt() > 0) ? 1f : 0f);
    }

    private void OnDestroy()
    {
        // Each clone is checked on its own, so a partly completed Awake still cleans up whatever
        // was created.
        if (this.bossRUIMaterial)
        {
            UnityEngine.Object.DestroyImmediate(this.bossRUIMaterial);
        }
        if (this.bossISLMaterial)
        {
            UnityEngine.Object.DestroyImmediate(this.bossISLMaterial);
        }
        if (this.bossTRIMaterial)
        {
            UnityEngine.Object.DestroyImmediate(this.bossTRIMaterial);
        }
        if (this.bossFIRMaterial)
        {
            UnityEngine.Object.DestroyImmediate(this.bossFIRMaterial);
        }
        if (this.secretSymbolMaterial)
        {
            UnityEngine.Object.DestroyImmediate(this.secretSymbolMaterial);
        }
        if (this.miscGlowMaterial)
        {
            UnityEngine.Object.DestroyImmediate(this.miscGlowMaterial);
        }
    }

    private void Update()
    {
        // The carving value is passed through unchanged. The secret and misc materials get
        // emission only.
        this.bossRUIMaterial.SetFloat("_SymbolTexInfluence", this.ruiSymbolCarving);
        // Color.Lerp clamps t to the range 0 to 1. A glow of 0.5 gives half the glow colour, and
        // values above 1 give no extra brightness.
        this.bossRUIMaterial.SetColor("_EmissionColor", Color.Lerp(this.colorBlack, this.colorGlow, this.ruiSymbolGlow));
        this.bossISLMaterial.SetFloat("_SymbolTexInfluence", this.islSymbolCarving);
        this.bossISLMaterial.SetColor("_EmissionColor", Color.Lerp(this.colorBlack, this.colorGlow, this.islSymbolGlow));
        this.bossTRIMaterial.SetFloat("_SymbolTexInfluence", this.triSymbolCarving);
        this.bossTRIMaterial.SetColor("_EmissionColor", Color.Lerp(this.colorBlack, this.colorGlow, this.triSymbolGlow));
        this.bossFIRMaterial.SetFloat("_SymbolTexInfluence", this.firSymbolCarving);
        this.bossFIRMaterial.SetColor("_EmissionColor", Color.Lerp(this.colorBlack, this.colorGlow, this.firSymbolGlow));
        this.secretSymbolMaterial.SetColor("_EmissionColor", Color.Lerp(this.colorBlack, this.colorGlow, this.secretSymbolGlow));
        this.miscGlowMaterial.SetColor("_EmissionColor", Color.Lerp(this.colorBlack, this.colorGlow, this.miscGlow));
    }

    private const string ShaderCarving = "_SymbolTexInfluence";

    private const string ShaderEmission = "_EmissionColor";

    public Renderer doorRenderer;

    private Material bossRUIMaterial;

    private Material bossISLMaterial;

    private Material bossTRIMaterial;

    private Material bossFIRMaterial;

    private Material secretSymbolMaterial;

    private Material miscGlowMaterial;

    /// <summary>
    /// Update reads these public floats every frame.
    /// </summary>
    public float ruiSymbolCarving;

    public float islSymbolCarving;

    public float triSymbolCarving;

    public float firSymbolCarving;

    public float ruiSymbolGlow;

    public float islSymbolGlow;

    public float triSymbolGlow;

    public float firSymbolGlow;

    public float secretSymbolGlow;

    public float miscGlow;

    private Color colorBlack;

    private Color colorGlow;
}

/*
 * Animates a portal: fading particle materials, a spawn light and, on blood-tendril or sandbox
 * levels, tendrils and stones that turn bloody. Awake clones the particle and tendril materials
 * with alpha zeroed, so every fade works on per-instance copies. Start then fades the main portal
 * in after 3 s. The public methods are triggers that also appear in the context menu. StopStones
 * and DoTendrils fade the portal out, DoTendrils also chains the tendril and stone coroutines, and
 * DoBloodPortal swaps in blood colours once.
 */
using UnityEngine;

public class PursuerPortal : MonoBehaviour
{
    public Animator thisAnimator;
    public ParticleSystemRenderer effectParticleSystem;
    public Light spawnLight;

    private Material portalMaterial;
    private Color portalEffectColour;
    private Color portalEffectFresnelColour;
    /// <summary>
    /// The blood colours replace the cached ones in BloodPortalRoutine, and their alpha is the
    /// level that fade reaches.
    /// </summary>
    [ColorUsage(true, true)]
    public Color bloodPortalEffectColour;
    public Color bloodPortalEffectFresnelColour;
    public Color bloodPortalLightColour;
    /// <summary>
    /// Working colours: RGB is the current look, and the fades rewrite only the alpha each frame
    /// before pushing it to the material.
    /// </summary>
    private Color newCol;
    private Color newCol2;

    /// <summary>
    /// The second particle system has its own cloned material; its tint is faded only by
    /// BloodPortalRoutine.
    /// </summary>
    public ParticleSystemRenderer BeffectParticleSystem;
    private Material BportalMaterial;
    private Color BportalEffectColour;
    [ColorUsage(true, true)]
    public Color BbloodPortalEffectColour;
    private Color BnewCol;

    public Renderer tendrils;
    /// <summary>
    /// Allocated only on blood-tendril or sandbox levels, and TendrilSpawn and TendrilSpawn2 index
    /// it, so DoTendrils needs that branch of Awake to have run.
    /// </summary>
    private Material[] tendrilMats;
    private Color tendrilMatColour1;
    private Color tendrilMatColour2;
    public Transform[] stones;
    /// <summary>
    /// Tracks which stones have already switched material; StonesBloodCheck stops once
    /// numStonesChanged reaches numStones.
    /// </summary>
    private bool[] stonesChanged;
    private int numStonesChanged;
    private int numStones;
    public Material stoneBloodMaterial;

    public GameObject portalExit;

    public GameObject loopSound;
    public GameObject loopSoundClosed;

    /// <summary>
    /// Holds the portal that most recently ran Awake and is cleared in OnDestroy.
    /// </summary>
    public static PursuerPortal Instance;

    // ReSharper disable once InconsistentNaming
    private const string StringMainColor = "_MainColor";
    // ReSharper disable once InconsistentNaming
    private const string StringFresnelColor = "_FresnelColor";
    // ReSharper disable once InconsistentNaming
    private const string StringTintColor = "_TintColor";

    /// <summary>
    /// Makes DoBloodPortal run its routine only on the first call.
    /// </summary>
    private bool hasDonePortal;

    private const string SoundPursuerPortalOpen = "PursuerPortalOpen";

    private void Awake()
    {
        Instance = this;

        // Clones the material and zeroes its alpha while keeping RGB, so the portal starts
        // invisible and the fades scale toward the authored alpha.
        portalMaterial = new Material(effectParticleSystem.sharedMaterial);
        portalEffectColour = portalMaterial.GetColor(StringMainColor);
        newCol = new Color(portalEffectColour.r, portalEffectColour.g, portalEffectColour.b, 0f);
        portalEffectFresnelColour = portalMaterial.GetColor(StringFresnelColor);
        newCol2 = new Color(portalEffectFresnelColour.r, portalEffectFresnelColour.g, portalEffectFresnelColour.b, 0f);
        portalMaterial.SetColor(StringMainColor, newCol);
        portalMaterial.SetColor(StringFresnelColor, newCol2);
        effectParticleSystem.sharedMaterial = portalMaterial;

        BportalMaterial = new Material(BeffectParticleSystem.sharedMaterial);
        BportalEffectColour = BportalMaterial.GetColor(StringTintColor);
        BnewCol = new Color(BportalEffectColour.r, BportalEffectColour.g, BportalEffectColour.b, 0f);
        BportalMaterial.SetColor(StringTintColor, BnewCol);
        BeffectParticleSystem.sharedMaterial = BportalMaterial;

        BeffectParticleSystem.enabled = false;

        spawnLight.enabled = false;

        if (Beneath.LevelIsBloodTendril || GameManager.IsSandbox)
        {
            tendrils.enabled = true;

            tendrilMats = new Material[2];
            tendrilMats[0] = new Material(tendrils.sharedMaterials[0]);
            // tendrilMatColour2 is the authored colour and tendrilMatColour1 is the same with zero
            // alpha; TendrilSpawn lerps from the first to the second.
            tendrilMatColour2 = tendrilMats[0].color;
            tendrilMatColour1 = tendrilMatColour2;
            tendrilMatColour1.a = 0f;
            tendrilMats[0].color = tendrilMatColour1;
            tendrilMats[1] = new Material(tendrils.sharedMaterials[1]);
            // The second tendril material starts at _FadeAmount 1, and TendrilSpawn2 brings it
            // down to 0. tendrils needs at least two materials.
            tendrilMats[1].SetFloat("_FadeAmount", 1f);
            tendrils.sharedMaterials = tendrilMats;

            numStones = stones.Length;
            stonesChanged = new bool[numStones];
        }
        else
        {
            tendrils.enabled = false;
        }
    }

    /// <summary>
    /// Destroys the cloned main portal material and any tendril clones made in Awake.
    /// </summary>
    private void OnDestroy()
    {
        DestroyImmediate(portalMaterial);
        portalMaterial = null;

        if (tendrilMats != null)
        {
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var i = 0; i < tendrilMats.Length; i++)
            {
                if (tendrilMats[i])
                {
                    DestroyImmediate(tendrilMats[i]);
                    tendrilMats[i] = null;
                }
            }

            tendrilMats = null;
        }

        Instance = null;
    }

    /// <summary>
    /// Waits 3 s, then ramps t at 0.3 per second, which takes about 3.3 s. After 1 second t is 0.3,
    /// so both colours are at 30% of their authored alpha.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        var t = 0f;
        while (t < 3f)
        {
            t += Time.deltaTime;
            yield return null;
        }

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.3f;
            if (t > 1f)
            {
                t = 1f;
            }

            newCol.a = (t * portalEffectColour.a);
            portalMaterial.SetColor(StringMainColor, newCol);
            newCol2.a = (t * portalEffectFresnelColour.a);
            portalMaterial.SetColor(StringFresnelColor, newCol2);
            yield return null;
        }
    }

    /// <summary>
    /// Fades the main portal out at 1.3 per second, about 0.77 s, and then disables its renderer.
    /// If this runs while the Start fade-in is still going, both write the same colours each frame.
    /// </summary>
    private System.Collections.IEnumerator EndEffect()
    {
        var t = 1f;
        while (t > 0f)
        {
            t -= Time.deltaTime * 1.3f;
            if (t < 0f)
            {
                t = 0f;
            }

            newCol.a = (t * portalEffectColour.a);
            portalMaterial.SetColor(StringMainColor, newCol);
            newCol2.a = (t * portalEffectFresnelColour.a);
            portalMaterial.SetColor(StringFresnelColor, newCol2);
            yield return null;
        }

        effectParticleSystem.enabled = false;
    }

    [ContextMenu("SpawnPursuer")]
    public void SpawnPursuer()
    {
        // The flash starts at intensity 10 and SpawnPursuerRoutine lowers it linearly over 1 s, so
        // it is 5 at half a second.
        spawnLight.enabled = true;
        spawnLight.intensity = 10f;
        StartCoroutine(SpawnPursuerRoutine());
    }

    private System.Collections.IEnumerator SpawnPursuerRoutine()
    {
        var t = 1f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            if (t < 0f)
            {
                t = 0f;
            }

            spawnLight.intensity = (t * 10f);
            yield return null;
        }

        spawnLight.enabled = false;
    }

    /// <summary>
    /// Fires the StonesDrop trigger and fades the portal out.
    /// </summary>
    [ContextMenu("StoneStones")]
    public void StopStones()
    {
        thisAnimator.SetTrigger("StonesDrop");
        StartCoroutine(EndEffect());
    }

    [ContextMenu("Exit")]
    public void Exit()
    {
        thisAnimator.SetTrigger("Exit");
    }

    [ContextMenu("Do Tendrils")]
    public void DoTendrils()
    {
        StartCoroutine(EndEffect());
        StartCoroutine(TendrilSpawn());
    }

    [ContextMenu("Do Blood Portal")]
    public void DoBloodPortal()
    {
        if (!hasDonePortal)
        {
            hasDonePortal = true;
            StartCoroutine(BloodPortalRoutine());
        }
    }

    /// <summary>
    /// Fades the first tendril material in over 1 s. At the halfway point, it starts the stone
    /// check and the 4-second TendrilSpawn2 exactly once, guarded by startedStonesCheck.
    /// </summary>
    private System.Collections.IEnumerator TendrilSpawn()
    {
        bool startedStonesCheck = false;

        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 1f;
            if (t > 1f)
            {
                t = 1f;
            }

            if (!startedStonesCheck && t > 0.5f)
            {
                startedStonesCheck = true;
                StartCoroutine(StonesBloodCheck());
                StartCoroutine(TendrilSpawn2());
            }

            tendrilMats[0].color = Color.Lerp(tendrilMatColour1, tendrilMatColour2, t);

            yield return null;
        }
    }

    private System.Collections.IEnumerator TendrilSpawn2()
    {
        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.25f;
            if (t > 1f)
            {
                t = 1f;
            }

            tendrilMats[1].SetFloat("_FadeAmount", 1f - t);

            yield return null;
        }
    }

    /// <summary>
    /// Polls each frame. A stone switches to the blood material once its local y drops below 0.35,
    /// and each stone switches only once. The loop ends when every stone has switched, right away
    /// if there are none, and never while any stone stays at or above 0.35.
    /// </summary>
    private System.Collections.IEnumerator StonesBloodCheck()
    {
        while (numStonesChanged < numStones)
        {
            for (var i = 0; i < numStones; i++)
            {
                if (!stonesChanged[i] && stones[i].localPosition.y < 0.35f)
                {
                    stones[i].GetComponent<Renderer>().sharedMaterial = stoneBloodMaterial;
                    stonesChanged[i] = true;
                    numStonesChanged++;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Re-enables the main particle renderer, which EndEffect may have turned off, and swaps to the
    /// open loop sound. It shows the exit and fades the blood colours and light in together over
    /// about 3.3 s.
    /// </summary>
    private System.Collections.IEnumerator BloodPortalRoutine()
    {
        effectParticleSystem.enabled = true;
        if (loopSoundClosed)
        {
            loopSoundClosed.SetActive(false);
        }
        if (loopSound)
        {
            loopSound.SetActive(true);
        }

        // RGB now comes from the blood colours, and the loop below overwrites their alpha from 0
        // upward.
        newCol = bloodPortalEffectColour;
        newCol2 = bloodPortalEffectFresnelColour;
        BnewCol = BbloodPortalEffectColour;
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundPursuerPortalOpen), portalExit.transform.position);
        portalExit.SetActive(true);
        spawnLight.intensity = 0f;
        spawnLight.enabled = true;
        spawnLight.color = bloodPortalLightColour;

        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.3f;
            if (t > 1f)
            {
                t = 1f;
            }

            newCol.a = (t * bloodPortalEffectColour.a);
            portalMaterial.SetColor(StringMainColor, newCol);
            newCol2.a = (t * bloodPortalEffectFresnelColour.a);
            portalMaterial.SetColor(StringFresnelColor, newCol2);
            BnewCol.a = (t * BbloodPortalEffectColour.a);
            BportalMaterial.SetColor(StringTintColor, BnewCol);
            // The light reaches intensity 10, the same peak as SpawnPursuer's flash.
            spawnLight.intensity = (t * 10f);
            yield return null;
        }
    }
}

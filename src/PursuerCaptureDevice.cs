/*
 * Places a device on walkable ground, powers up its light and beam over several seconds, and then
 * registers itself with the pursuer's EnemyGhost. When captured, it teleports, shrinks the beam,
 * fades the light and shatters into loose rigidbodies. Awake clones the light material so that
 * fades touch only this instance. Start puts that clone into the renderers and runs ActivateBeam,
 * and DoCapture runs CaptureRoutine. Both coroutines share customMaterial, the cached colours, the
 * light and the four beamBases.
 */
using UnityEngine;

public class PursuerCaptureDevice : MonoBehaviour
{
    public GameObject teleportEffect;
    public GameObject beamEffect;
    public Transform[] beamBases;
    public Light light;
    public Renderer[] lightRenderers;
    public Renderer lightRenderer2;
    public Material lightMaterial;
    /// <summary>
    /// Per-instance copy of lightMaterial, made in Awake and destroyed in OnDestroy; every colour
    /// fade writes to this copy, never to the lightMaterial asset.
    /// </summary>
    private Material customMaterial;
    /// <summary>
    /// Full-strength colours read in Awake: albedoColour from the "_EmissionColor" property and
    /// emissionColour from "_Color". Fades lerp between black and these values.
    /// </summary>
    private Color albedoColour;
    private Color emissionColour;
    public JALVIRIOSoundSource loopSound;

    /// <summary>
    /// Black with zero alpha, used as the off state for both colour properties.
    /// </summary>
    private static Color ColourBlack = new Color(0f, 0f, 0f, 0f);

    // ReSharper disable once InconsistentNaming
    private const string String_EmissionColor = "_Color";
    // ReSharper disable once InconsistentNaming
    private const string String_Color = "_EmissionColor";

    private void Awake()
    {
        // Copy first, so that blacking out and fading the colours does not write into the
        // lightMaterial asset itself.
        customMaterial = new Material(lightMaterial);
        albedoColour = customMaterial.GetColor(String_Color);
        emissionColour = customMaterial.GetColor(String_EmissionColor);
        // The device starts dark; ActivateBeam brings the colours up after its 3-second delay.
        customMaterial.SetColor(String_Color, ColourBlack);
        customMaterial.SetColor(String_EmissionColor, ColourBlack);
    }

    private void OnDestroy()
    {
        // The material was made with new Material, so it is destroyed here explicitly along with
        // the component.
        DestroyImmediate(customMaterial);
        customMaterial = null;
    }

    private void Start()
    {
        // sharedMaterials returns a copy of the array, so the slot is replaced in that copy and
        // the array is assigned back. lightRenderer2 needs at least three material slots, and each
        // entry in lightRenderers needs at least two.
        var currentMaterials = lightRenderer2.sharedMaterials;
        currentMaterials[2] = customMaterial;
        lightRenderer2.sharedMaterials = currentMaterials;

        for (var i=0; i < lightRenderers.Length; i++)
        {
            currentMaterials = lightRenderers[i].sharedMaterials;
            currentMaterials[1] = customMaterial;
            lightRenderers[i].sharedMaterials = currentMaterials;
        }

        // The light starts off to match the black material; ActivateBeam ramps it to 1.
        light.intensity = 0f;
        beamEffect.SetActive(false);

        // ActivateBeam plays the loop sound and yields straight away, so the placement below still
        // finishes within this same frame.
        StartCoroutine(ActivateBeam());

        // Placement starts from a point 1.5 units ahead and drops it up to 5 units onto static
        // geometry. It then snaps to the nearest walkable point and drops again so the device
        // rests on the surface. If either ray misses, the previous point is kept.
        var chestPosition = this.transform.position + (this.transform.forward * 1.5f);
        if (Physics.Raycast(chestPosition, PrideTor.Vector3Down, out var raycastHitInfo, 5f, LayerManager.StaticDefaultAndNoParticlesMask))
        {
            chestPosition = raycastHitInfo.point;
        }

        chestPosition = ModuleLevelGenerator.GetNearestWalkablePoint(chestPosition);
        // This ray starts 0.5 above the walkable point and reaches 4.5, so it finds ground from
        // 0.5 above to 4 below that point.
        if (Physics.Raycast(chestPosition + PrideTor.Vector3Up * 0.5f, PrideTor.Vector3Down, out raycastHitInfo, 4.5f, LayerManager.StaticDefaultAndNoParticlesMask))
        {
            chestPosition = raycastHitInfo.point;
        }

        this.transform.position = chestPosition;
    }

    /// <summary>
    /// Power-up sequence: a 3-second wait, a 2-second glow fade-in, then the beam grows over 1
    /// second. Only after that is the device handed to the pursuer.
    /// </summary>
    private System.Collections.IEnumerator ActivateBeam()
    {
        if (loopSound != null)
        {
            loopSound.Play();
        }

        var t = 3f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        // t falls from 1 to 0 at half speed, so the fade takes 2 seconds. 1 - t is the fade
        // amount: after 1 second t is 0.5, and the colours and light intensity are at half.
        t = 1f;
        while (t > 0f)
        {
            t -= (Time.deltaTime * 0.5f);
            // The clamp makes the last frame land exactly on full colour and intensity 1.
            if(t < 0f)
            {
                t = 0f;
            }

            customMaterial.SetColor(String_Color, Color.Lerp(ColourBlack, albedoColour, 1f - t));
            customMaterial.SetColor(String_EmissionColor, Color.Lerp(ColourBlack, emissionColour, 1f - t));
            light.intensity = 1f - t;
            yield return null;
        }

        beamEffect.SetActive(true);

        // beamBases needs at least four entries. The authored scale of the first one becomes the
        // target for all four, which start from zero.
        var desiredLocalScale = beamBases[0].localScale;
        var startLocalScale = new Vector3(0f, 0f, 0f);
        beamBases[0].localScale = startLocalScale;
        beamBases[1].localScale = startLocalScale;
        beamBases[2].localScale = startLocalScale;
        beamBases[3].localScale = startLocalScale;

        t = 0f;
        while (t < 1f)
        {
            // Growth takes 1 second; LerpUnclamped is safe here because t is clamped to 1 just
            // below.
            t += Time.deltaTime * 1f;
            if (t > 1f)
            {
                t = 1f;
            }

            var scale = Vector3.LerpUnclamped(startLocalScale, desiredLocalScale, t);
            beamBases[0].localScale = scale;
            beamBases[1].localScale = scale;
            beamBases[2].localScale = scale;
            beamBases[3].localScale = scale;

            yield return null;
        }

        // If there is no generator or no pursuer, nothing is registered. The pursuer must carry an
        // EnemyGhost component for SetCaptureDevice to be reached.
        var moduleLevelGenerator = ModuleLevelGenerator.Instance;
        if (moduleLevelGenerator && moduleLevelGenerator.pursuer)
        {
            var pursuerGhost = moduleLevelGenerator.pursuer.GetComponent<EnemyGhost>();
            pursuerGhost.SetCaptureDevice(this);
        }
    }

    /// <summary>
    /// Shows the teleport effect and plays the teleport sound at once. The rest of the capture runs
    /// in CaptureRoutine.
    /// </summary>
    [ContextMenu("Do Capture")]
    public void DoCapture()
    {
        teleportEffect.SetActive(true);
        JALVIRIOSoundManager.PlayOneShot("PursuerCaptureDeviceTeleport", transform.position);
        StartCoroutine(CaptureRoutine());
    }

    /// <summary>
    /// Reverses ActivateBeam and then shatters the device: wait 3 s, shrink the beam over 1 s, wait
    /// 1 s, fade out over 2 s, release the pieces, and after 6 s more drop them to discrete
    /// collision.
    /// </summary>
    private System.Collections.IEnumerator CaptureRoutine()
    {
        var t = 3f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        // The shrink starts from whatever scale beamBases[0] has now, so an unfinished grow is
        // shrunk from its partial size.
        var startLocalScale = beamBases[0].localScale;
        var desiredLocalScale = new Vector3(0f, 0f, 0f);
        
        if (loopSound != null)
        {
            // The loop sound stops as the beam begins to shrink.
            loopSound.Stop(true, true);
        }

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime;
            if (t > 1f)
            {
                t = 1f;
            }

            var scale = Vector3.LerpUnclamped(startLocalScale, desiredLocalScale, t);
            beamBases[0].localScale = scale;
            beamBases[1].localScale = scale;
            beamBases[2].localScale = scale;
            beamBases[3].localScale = scale;

            yield return null;
        }

        beamEffect.SetActive(false);

        t = 1f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        // This fade uses t directly rather than 1 - t, so over 2 seconds the colours go from full
        // to black and intensity goes from 1 to 0.
        t = 1f;
        while (t > 0f)
        {
            t -= (Time.deltaTime * 0.5f);
            if (t < 0f)
            {
                t = 0f;
            }

            customMaterial.SetColor(String_Color, Color.Lerp(ColourBlack, albedoColour, t));
            customMaterial.SetColor(String_EmissionColor, Color.Lerp(ColourBlack, emissionColour, t));
            light.intensity = t;
            yield return null;
        }

        JALVIRIOSoundManager.PlayOneShot("PursuerCaptureDeviceBreak", transform.position);

        //Force shatter
        GetComponentInChildren<Animator>().enabled = false;
        // The animator is disabled first so it no longer poses the pieces. Each rigidbody is then
        // unparented keeping its world pose, made dynamic, and given continuous collision so fast
        // pieces do not pass through geometry.
        var rbodies = GetComponentsInChildren<Rigidbody>();
        for (var i = 0; i < rbodies.Length; i++)
        {
            rbodies[i].transform.SetParent(null, true);
            rbodies[i].isKinematic = false;
            rbodies[i].collisionDetectionMode = CollisionDetectionMode.Continuous;
        }

        // Forces are applied one frame after the pieces become dynamic.
        yield return null;
        // The burst centre is 0.3 above the device origin. Each piece gets a 5 unit/s velocity
        // change pointing away from it, so a piece straight above the centre flies straight up.
        var pos = transform.position;
        pos.y += 0.3f;
        for (var i = 0; i < rbodies.Length; i++)
        {
            rbodies[i].AddForce((rbodies[i].transform.position - pos).normalized * 5f, ForceMode.VelocityChange);
        }

        // After 6 seconds of flight the pieces go back to discrete collision, which costs less
        // once they have settled.
        t = 6f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        for (var i = 0; i < rbodies.Length; i++)
        {
            rbodies[i].collisionDetectionMode = CollisionDetectionMode.Discrete;
        }
    }
}

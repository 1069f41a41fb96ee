/*
 * Plays the win sequence of the credits scene. Start waits three frames, then shows one flying
 * figure per player, up to four. It also starts BeamColour, which fades three beam materials and
 * the skybox tint over about ten seconds before hiding the beams. Twenty seconds after the figures
 * appear, matching dead figures are activated and killed silently. Materials are cloned at run
 * time, and OnDestroy frees those copies.
 */
using System.Collections;
using UnityEngine;

public class CreditsScene : MonoBehaviour
{
    /// <summary>
    /// Read and cleared by Start, so the sequence plays once each time it is set; non-host clients
    /// force it on.
    /// </summary>
    public static bool JustWon;

    public GameObject flyingDude;

    public GameObject flyingDude2;

    public GameObject flyingDude3;

    public GameObject flyingDude4;

    public Enemy deadDude;

    public Enemy deadDude2;

    public Enemy deadDude3;

    public Enemy deadDude4;

    public GameObject planeUnderDude;

    public Renderer r1;

    public Renderer r2;

    public Renderer r2b;

    public Renderer r3;

    private Material m1;

    private Material m2;

    private Material m3;

    private Material sky;

    public Color c1A;

    /// <summary>
    /// HDR emission target for the first beam material; the other E colours work the same way.
    /// </summary>
    [ColorUsage(true, true)]
    public Color c1E;

    public Color c2A;

    [ColorUsage(true, true)]
    public Color c2E;

    public Color c3A;

    [ColorUsage(true, true)]
    public Color c3E;

    private const string String_EmissionColor = "_EmissionColor";

    private const string String_SkyTint = "_SkyTint";

    /// <summary>
    /// Frees the material copies BeamColour creates; each is null-checked because Start may stop
    /// before BeamColour ever runs.
    /// </summary>
    private void OnDestroy()
    {
        if (m1)
        {
            DestroyImmediate(m1);
            m1 = null;
        }
        if (m2)
        {
            DestroyImmediate(m2);
            m2 = null;
        }
        if (m3)
        {
            DestroyImmediate(m3);
            m3 = null;
        }
        if (sky)
        {
            DestroyImmediate(sky);
            sky = null;
        }
    }

    public IEnumerator Start()
    {
        yield return null;
        yield return null;
        yield return null;
        planeUnderDude.SetActive(value: false);
        // Single player counts as one; otherwise the network manager's player count decides, e.g.
        // 3 players enable figures 1 to 3.
        int numPlayers = (NetworkManager.IsSinglePlayer ? 1 : NetworkManager.Instance.numPlayers);
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            JustWon = true;
        }
        if (!JustWon)
        {
            yield break;
        }
        JustWon = false;
        flyingDude.SetActive(value: true);
        if (numPlayers > 1)
        {
            if (numPlayers > 1)
            {
                flyingDude2.SetActive(value: true);
            }
            if (numPlayers > 2)
            {
                flyingDude3.SetActive(value: true);
            }
            if (numPlayers > 3)
            {
                flyingDude4.SetActive(value: true);
            }
        }
        StartCoroutine(BeamColour());
        // Counts down with scaled frame time, so the wait stretches if time is slowed.
        float time = 20f;
        while (time > 0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }
        deadDude.gameObject.SetActive(value: true);
        if (numPlayers > 1)
        {
            if (numPlayers > 1)
            {
                deadDude2.gameObject.SetActive(value: true);
            }
            if (numPlayers > 2)
            {
                deadDude3.gameObject.SetActive(value: true);
            }
            if (numPlayers > 3)
            {
                deadDude4.gameObject.SetActive(value: true);
            }
        }
        // One frame passes after activation before the dead figures' voxel data is read and they
        // are killed.
        yield return null;
        VoxelElement[] ves = deadDude.GetVoxelElements();
        for (int i = 0; i < ves.Length; i++)
        {
            for (int j = 0; j < ves[i].blockTypeStrengths.Length; j++)
            {
                // Lowers every block strength of the first dead figure to 0.3 before it is killed.
                ves[i].blockTypeStrengths[j] = 0.3f;
            }
        }
        // Each figure is knocked down with zero vectors and killed with its death sound off.
        deadDude.canPlayDieSound = false;
        deadDude.Knockdown(PrideTor.Vector3Zero, PrideTor.Vector3Zero, false);
        deadDude.Kill();
        if (numPlayers > 1)
        {
            if (numPlayers > 1)
            {
                deadDude2.canPlayDieSound = false;
                deadDude2.Knockdown(PrideTor.Vector3Zero, PrideTor.Vector3Zero, false);
                deadDude2.Kill();
            }
            if (numPlayers > 2)
            {
                deadDude3.canPlayDieSound = false;
                deadDude3.Knockdown(PrideTor.Vector3Zero, PrideTor.Vector3Zero, false);
                deadDude3.Kill();
            }
            if (numPlayers > 3)
            {
                deadDude4.canPlayDieSound = false;
                deadDude4.Knockdown(PrideTor.Vector3Zero, PrideTor.Vector3Zero, false);
                deadDude4.Kill();
            }
        }
    }

    /// <summary>
    /// Copies the beam materials and skybox so the shared assets keep their colours; r2 and r2b
    /// share one copy.
    /// </summary>
    private IEnumerator BeamColour()
    {
        m1 = new Material(r1.sharedMaterial);
        r1.sharedMaterial = m1;
        m2 = new Material(r2.sharedMaterial);
        r2.sharedMaterial = m2;
        r2b.sharedMaterial = m2;
        m3 = new Material(r3.sharedMaterial);
        r3.sharedMaterial = m3;
        Color c1Original = m1.color;
        Color c2Original = m2.color;
        Color c3Original = m3.color;
        Color c1EOriginal = m1.GetColor("_EmissionColor");
        Color c2EOriginal = m2.GetColor("_EmissionColor");
        Color c3EOriginal = m3.GetColor("_EmissionColor");
        Color white = Color.white;
        sky = new Material(RenderSettings.skybox);
        RenderSettings.skybox = sky;
        Color skyCOriginal = sky.GetColor("_SkyTint");
        // Holds the original colours for four seconds before fading.
        float time = 4f;
        while (time > 0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }
        float t = 0f;
        while (t < 1f)
        {
            // t rises by 0.1 per second and is clamped to 1, so the fade takes about ten seconds;
            // at t = 0.5 each colour sits halfway to its target.
            t += Time.deltaTime * 0.1f;
            if (t > 1f)
            {
                t = 1f;
            }
            m1.color = Color.LerpUnclamped(c1Original, c1A, t);
            m2.color = Color.LerpUnclamped(c2Original, c2A, t);
            m3.color = Color.LerpUnclamped(c3Original, c3A, t);
            m1.SetColor("_EmissionColor", Color.LerpUnclamped(c1EOriginal, c1E, t));
            m2.SetColor("_EmissionColor", Color.LerpUnclamped(c2EOriginal, c2E, t));
            m3.SetColor("_EmissionColor", Color.LerpUnclamped(c3EOriginal, c3E, t));
            sky.SetColor("_SkyTint", Color.LerpUnclamped(skyCOriginal, white, t));
            yield return null;
        }
        // Once the fade completes, the beam renderers are hidden while the sky stays white.
        r1.enabled = false;
        r2.enabled = false;
        r2b.enabled = false;
        r3.enabled = false;
    }
}

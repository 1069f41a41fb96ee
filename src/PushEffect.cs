/*
 * Drives a short expanding push effect that removes itself after about one second at scaleSpeed 1.
 * OnEnable gives the renderer its own copies of its first two materials. Update advances t, grows
 * the object and fades both materials. It also enables the physics force after its delay and fires
 * player and enemy knockback once each after theirs. In multiplayer, only the single-player or
 * host side keeps and enables the physics force.
 */
using UnityEngine;

public class PushEffect : MonoBehaviour
{
    private const string Intensity = "_ImpactIntensity";
    private const string ColorStrength = "_ColorStrength";

    private Vector3 startScale = new Vector3(.3f, .3f, .3f);
    private Vector3 endScale = new Vector3(20f, 20f, 20f);
    private float scaleSpeed = 1.0f;

    private float t = 0.0f;

    private Material[] mats;
    private int intensityHash;
    private int colorStrengthHash;

    public RFX4_PhysicsForceCurves physicsForce;
    public float physicsForceDelay = .1f;

    public bool knockbackPlayers = false;
    public float knockbackPlayersDelay = .1f;
    public float playerKnockbackRange = 10.0f;
    public float playerKnockbackMax = 10.0f;
    private bool hasKnockedPlayersBack = false;

    public bool knockbackEnemies = false;
    public float knockbackEnemiesDelay = .1f;
    public float enemyKnockbackRange = 10.0f;
    public float enemyKnockbackMax = 10.0f;
    private bool hasKnockedEnemiesBack = false;

    void OnEnable()
    {
        Renderer renderer = GetComponentInChildren<Renderer>();
        // The first child renderer must have at least two materials. Using copies keeps the fades
        // from changing the material assets.
        mats = new Material[2];
        mats[0] = new Material(renderer.sharedMaterials[0]);
        mats[1] = new Material(renderer.sharedMaterials[1]);
        renderer.sharedMaterials = mats;

        intensityHash = Shader.PropertyToID(Intensity);
        colorStrengthHash = Shader.PropertyToID(ColorStrength);

        mats[0].SetFloat(intensityHash, 0f);

        // In a network game where this client is not the host, the physics force is not simulated here
        if (NetworkManager.IsMultiplayerAndNotHost && physicsForce)
        {
            Destroy(physicsForce.gameObject);
        }
    }

    private void OnDestroy()
    {
        if (mats[0])
        {
            DestroyImmediate(mats[0]);
        }
        if (mats[1])
        {
            DestroyImmediate(mats[1]);
        }
    }

    void Update()
    {
        t += Time.deltaTime * scaleSpeed;

        // Destroy takes effect at the end of the frame, so the early return stops the rest of
        // Update from running this frame, including the player access when player is null.
        if (t > 1 || CharacterManager.player == null)
        {
            Destroy(gameObject);
            return;
        }

        if ((NetworkManager.IsSinglePlayerOrHost && t > physicsForceDelay) && physicsForce && !physicsForce.enabled)
        {
            physicsForce.enabled = true;
        }

        if (knockbackPlayers && !hasKnockedPlayersBack && t > knockbackPlayersDelay)
        {
            hasKnockedPlayersBack = true;

            Vector3 dir = CharacterManager.player.transform.position - transform.position;

            float dist = dir.magnitude;
            dir /= dist;

            // The force falls off with the square of distance over range. At dist 5 with range 10
            // and max 10 it is 10 × (1 − 0.25) = 7.5, and at or beyond the range it is 0.
            CharacterManager.player.ApplyImpactForce(dir, playerKnockbackMax * (1 - Mathf.Pow(Mathf.Clamp01(dist / playerKnockbackRange), 2)));
        }
        if (knockbackEnemies && !hasKnockedEnemiesBack && t > knockbackEnemiesDelay)
        {
            hasKnockedEnemiesBack = true;

            EntityManager.GeneralExplosion(transform.position, enemyKnockbackRange, false, true, false, false, 0f, enemyKnockbackMax, 0f, null, false, 2.3f, false, false, 0f, 0f);
        }

        // The scale eases in with t², so at t = 0.5 it is 0.3 + 19.7 × 0.25 ≈ 5.2 per axis.
        // Intensity falls from 2.5 to 0 along (1 − t)², and colour strength falls from 0.1 to 0
        // along 1 − t³.
        transform.localScale = Vector3.Lerp(startScale, endScale, t * t);
        mats[0].SetFloat(intensityHash, Mathf.Pow(1 - t, 2) * 2.5f);
        mats[1].SetFloat(colorStrengthHash, 0.1f * (1 - Mathf.Pow(t, 3)));
    }
}

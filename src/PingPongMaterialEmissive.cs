/*
 * Animates one material slot's emission colour back and forth between colour1 and colour2. Start
 * clones the renderer's material at materialIndex, turns on emission and puts the clone back in
 * that slot. Update sets the clone's colour every frame, and OnDestroy frees it.
 */
using UnityEngine;

public class PingPongMaterialEmissive : MonoBehaviour, BeneathCull
{
    private const string Param_EMISSION = "_EMISSION";
    private static int EmissiveColourID;

    public Renderer targetRenderer;
    public int materialIndex;

    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color colour1;
    [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
    public Color colour2;

    public float lerpSpeed = 0.1f;

    private Material material;
    private Material originalMaterial;

    private float lerpT = 0.0f;
    private Color colour;

    void Start()
    {
        EmissiveColourID = Shader.PropertyToID("_EmissionColor");

        if (!material)
        {
            originalMaterial = targetRenderer.sharedMaterials[materialIndex];

            material = new Material(originalMaterial);
            material.EnableKeyword(Param_EMISSION);

            // sharedMaterials returns a copy of the array, so the slot is changed in that copy and
            // the whole array is assigned back.
            Material[] sharedMaterials = targetRenderer.sharedMaterials;
            sharedMaterials[materialIndex] = material;
            targetRenderer.sharedMaterials = sharedMaterials;
        }
    }

    void OnDestroy()
    {
        if (material)
        {
            DestroyImmediate(material);
            material = null;
        }
    }

    void Update()
    {
        // PingPong folds lerpT into a 0→1→0 cycle. With lerpSpeed 0.1, each sweep from one colour
        // to the other takes 10 seconds.
        lerpT += Time.deltaTime * lerpSpeed;
        colour = Color.LerpUnclamped(colour1, colour2, Mathf.PingPong(lerpT, 1f));
        material.SetColor(EmissiveColourID, colour);
    }
}

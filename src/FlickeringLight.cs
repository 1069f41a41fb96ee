/*
 * Drives a light's intensity and a material's emission colour from a curve sampled over a
 * repeating one-second cycle.
 */
using UnityEngine;

public class FlickeringLight : MonoBehaviour
{
    public AnimationCurve flickerCurve;

    private static int shaderEmissionColour = Shader.PropertyToID("_EmissionColor");
    private Light light;
    public Renderer flickerMaterialRenderer;
    private Material mat;
    [ColorUsage(showAlpha: false, hdr: true)]
    public Color flickerMatMin;
    [ColorUsage(showAlpha: false, hdr: true)]
    public Color flickerMatMax;

    private void OnEnable()
    {
        light = GetComponent<Light>();
        Material[] mats = flickerMaterialRenderer.sharedMaterials;
        // Slot 5 of the renderer's shared materials is replaced with a private copy, so the colour
        // changes don't reach other renderers that use the same material. The copy is destroyed in
        // OnDestroy.
        mat = new Material(mats[5]);
        mats[5] = mat;
        flickerMaterialRenderer.sharedMaterials = mats;
    }

    private void OnDestroy()
    {
        if (mat)
        {
            DestroyImmediate(mat);
        }
    }

    private void Update()
    {
        float r = flickerCurve.Evaluate(Time.time % 1f);
        light.intensity = r;
        mat.SetColor(shaderEmissionColour, Color.Lerp(flickerMatMin, flickerMatMax, r));
    }
}

/*
 * Camera image effect that draws fog through effectMaterial. OnEnable builds the material and a
 * 1024 by 1024 fog texture cleared to transparent black, then publishes the texture as the global
 * _FogTex. Disabling or destroying the component frees both, and enabling it again rebuilds them.
 * Each rendered frame passes world-space far-plane corner directions and the camera position to
 * the material, sets the visibility values as globals, then blits. SetColours fills the fog
 * texture, and SetToISLShader switches to another shader with three colours and drops the texture.
 */
using UnityEngine;

/// <summary>
/// Creates a volumetric fog effect affecting the whole scene.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class VolumetricFog : MonoBehaviour
{
    public float visibility = 120.0f;
    public float distancePower = 1.5f;

    // Fog texture size
    private const int FogTextureSize = 1024;

    public Shader effectShader;
    
    public Material effectMaterial;

    public Shader effectShaderISL;

    public Texture2D fogTexture;

    private Rect vp = new Rect(0, 0, 1, 1);
    private Vector3[] frustumCorners = new Vector3[4];

    private Camera cam;
    private Transform camtr;

    private void OnEnable()
    {
        // In play mode the component removes itself outside Beneath; in the editor it always runs.
        if (Application.isPlaying && !GameManager.IsBeneath)
        {
            Destroy(this);
            return;
        }
        
        cam = GetComponent<Camera>();
        camtr = cam.transform;
        CheckResources ();
    }

    void OnDisable ()
    {
        Cleanup();
    }

    void OnDestroy()
    {
        Cleanup();
    }

    void Cleanup()
    {
        if(effectMaterial)
        {
            DestroyImmediate(effectMaterial);
            effectMaterial = null;
        }
        if (fogTexture)
        {
            DestroyImmediate(fogTexture);
            fogTexture = null;
        }
    }

    public void SetToISLShader(Color32 closeColour, Color32 farLowColour, Color32 farHighColour)
    {
        if(effectMaterial)
        {
            effectMaterial.shader = effectShaderISL;
            effectMaterial.SetColor("_ColourClose", closeColour);
            effectMaterial.SetColor("_ColourFar", farLowColour);
            effectMaterial.SetColor("_ColourFarHigh", farHighColour);

            if(fogTexture != null)
            {
                DestroyImmediate(fogTexture);
                fogTexture = null;
            }
        }
    }

    public void CreateFogTexture()
    {
        fogTexture = new Texture2D(FogTextureSize, FogTextureSize, TextureFormat.ARGB32, false);
    }

    public void SetEndFlash(float flash)
    {
        effectMaterial.SetFloat("_TheEndFlash", flash);
    }

    /// <summary>
    /// Shared by all instances: 1024 × 1024 = 1,048,576 entries, reused by FillBlack.
    /// </summary>
    public static Color32[] ColoursArray = new Color32[FogTextureSize * FogTextureSize];

    public void FillBlack()
    {
        Color32 black = new Color32(0, 0, 0, 0);

        for (int i = 0; i < FogTextureSize; ++i)
        {
            for (int j = 0; j < FogTextureSize; ++j)
            {
                ColoursArray[i * FogTextureSize + j] = black;
            }
        }

        fogTexture.SetPixels32(ColoursArray);
    }

    public void SetColours(Color32[] colours)
    {
        fogTexture.SetPixels32(colours);
        // Uploads without rebuilding mipmaps and marks the texture no longer readable, which
        // releases its CPU copy. Further pixel writes then need a new texture from
        // CreateFogTexture.
        fogTexture.Apply(false, true);
    }

    protected Material CheckShaderAndCreateMaterial (Shader s, Material m2Create)
    {
        // A missing shader disables the effect and yields no material.
        if (!s)
        {
            Debug.Log("Missing shader in " + ToString ());
            enabled = false;
            return null;
        }

        // The existing material is reused only when its shader is this one and is supported.
        // Otherwise a new one is made, flagged DontSave so it is not written into the scene.
        if (s.isSupported && m2Create && m2Create.shader == s)
        {
            return m2Create;
        }

        m2Create = new Material(s);
        m2Create.hideFlags = HideFlags.DontSave;
        if (m2Create)
        {
            return m2Create;
        }
        else
        {
            return null;
        }
    }

    public void CheckResources()
    {
        // Adds depth to the camera's depth texture mode while keeping any flags already set.
        GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;

        effectMaterial = CheckShaderAndCreateMaterial(effectShader, effectMaterial);
        
        CreateFogTexture();
        FillBlack();

        Shader.SetGlobalTexture("_FogTex", fogTexture);
    }

    /// <summary>
    /// ImageEffectOpaque runs this after opaque geometry and before transparent objects.
    /// </summary>
    [ImageEffectOpaque]
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        var viewPos = camtr.position;
        cam.CalculateFrustumCorners(vp, cam.farClipPlane, cam.stereoActiveEye, frustumCorners);
        // Transform them so they are relative to the camera's world space position

        var bottomLeft = camtr.TransformVector(frustumCorners[0]);
        var topLeft = camtr.TransformVector(frustumCorners[1]);
        var topRight = camtr.TransformVector(frustumCorners[2]);
        var bottomRight = camtr.TransformVector(frustumCorners[3]);

        // Rows are reordered to bottom-left, bottom-right, top-left, top-right. This differs from
        // the bottom-left, top-left, top-right, bottom-right order that CalculateFrustumCorners
        // returns.
        var frustumCorners4x4 = Matrix4x4.identity;
        frustumCorners4x4.SetRow (0, bottomLeft);
        frustumCorners4x4.SetRow (1, bottomRight);
        frustumCorners4x4.SetRow (2, topLeft);
        frustumCorners4x4.SetRow (3, topRight);

        effectMaterial.SetMatrix("_FrustumCornersWS", frustumCorners4x4);
        effectMaterial.SetVector("_CameraWS", viewPos);

        Shader.SetGlobalFloat("_FogVisibility", visibility);
        Shader.SetGlobalFloat("_FogDistancePower", distancePower);

        Graphics.Blit(source, destination, effectMaterial, 0);
    }
}

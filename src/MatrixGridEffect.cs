/*
 * Runs a full-screen camera image effect. OnEnable registers the static Instance, caches the
 * camera, turns on the depth texture and creates the effect material from effectShader. Every
 * frame OnRenderImage converts the camera's far-plane corners into world-space vectors, packs them
 * into a matrix, and passes that matrix and the camera position to the material before blitting.
 * Update sends a time-based brightness value to PTTRMusicManager. Cleanup, run on disable and
 * destroy, resets that brightness to 0, destroys the material and clears Instance.
 */
using UnityEngine;

public class MatrixGridEffect : MonoBehaviour
{
    #region Variables

    public Shader effectShader;

    /// <summary>
    /// The viewport in normalized coordinates, covering the whole screen.
    /// </summary>
    Rect vp = new Rect(0f, 0f, 1f, 1f);
    Vector3[] frustumCorners = new Vector3[4];
    public Material effectMaterial;

    Camera cam;
    Transform camtr;

    /// <summary>
    /// The property IDs are looked up once, so the per-frame Set calls avoid looking up strings.
    /// </summary>
    static int Shader_FrustumCornersWS = Shader.PropertyToID("_FrustumCornersWS");
    static int Shader_CameraWS = Shader.PropertyToID("_CameraWS");
    static int Shader_FromWS = Shader.PropertyToID("_FromWS");

    public bool useCustomPosition;
    public Vector3 customPosition;

    /// <summary>
    /// Points to the most recently enabled effect. Cleanup on any instance sets it to null.
    /// </summary>
    public static MatrixGridEffect Instance;
    private float previousBrightnessSent;

    #endregion

    #region Monobehaviour Functions

    void OnEnable()
    {
        Instance = this;
        cam = GetComponent<Camera>();
        camtr = cam.transform;
        CheckResources();
        PTTRMusicManager.SetWireframeBrightness(0);
    }

    void OnDisable()
    {
        Cleanup();
    }

    void OnDestroy()
    {
        Cleanup();
    }

    void Cleanup()
    {
        PTTRMusicManager.SetWireframeBrightness(0);
        if (effectMaterial)
        {
            DestroyImmediate(effectMaterial);
            effectMaterial = null;
        }
        Instance = null;
    }

    private void Update()
    {
        // The sine is clamped to 0–1, so brightness rises to 1 at about 1.57 s and falls back to 0
        // at about 3.14 s. It then stays at 0 for about 3.14 s while the sine is negative, for
        // example at 4 s.
        float value = Mathf.Clamp01(Mathf.Sin(Time.timeSinceLevelLoad));
        // The value is only sent when it changes, so nothing is sent while it stays at 0.
        if (previousBrightnessSent != value)
        {
            previousBrightnessSent = value;
            PTTRMusicManager.SetWireframeBrightness(value);
        }
    }

    #endregion

    #region Static Functions

    /// <summary>
    /// Reuses m2Create when the shader is supported and already assigned to it. Otherwise it builds
    /// a new material with DontSave, which keeps it out of saved scenes. A missing shader disables
    /// this component and returns null.
    /// </summary>
    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (!s)
        {
            Debug.Log("Missing shader in " + ToString());
            enabled = false;
            return null;
        }

        if (s.isSupported && m2Create && m2Create.shader == s)
            return m2Create;

        m2Create = new Material(s);
        m2Create.hideFlags = HideFlags.DontSave;
        if (m2Create)
            return m2Create;

        return null;
    }

    public void CheckResources()
    {
        // Makes the camera render a depth texture for the effect's shader.
        GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
        effectMaterial = CheckShaderAndCreateMaterial(effectShader, effectMaterial);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Vector3 camPos = camtr.position;
        // Unity fills the corners in view space in the order bottom-left, top-left, top-right,
        // bottom-right. TransformVector rotates them into world space without adding the camera
        // position, so they are vectors from the camera.
        cam.CalculateFrustumCorners(vp, cam.farClipPlane, cam.stereoActiveEye, frustumCorners);

        var bottomLeft = camtr.TransformVector(frustumCorners[0]);
        var topLeft = camtr.TransformVector(frustumCorners[1]);
        var topRight = camtr.TransformVector(frustumCorners[2]);
        var bottomRight = camtr.TransformVector(frustumCorners[3]);

        //Matrix generation
        Matrix4x4 frustumCornersWS = Matrix4x4.identity;
        // The rows are reordered to bottom-left, bottom-right, top-left, top-right for the shader.
        frustumCornersWS.SetRow(0, bottomLeft);
        frustumCornersWS.SetRow(1, bottomRight);
        frustumCornersWS.SetRow(2, topLeft);
        frustumCornersWS.SetRow(3, topRight);


        effectMaterial.SetMatrix(Shader_FrustumCornersWS, frustumCornersWS);
        effectMaterial.SetVector(Shader_CameraWS, camPos);
        // _FromWS is the custom position when useCustomPosition is set, and the camera position
        // otherwise.
        effectMaterial.SetVector(Shader_FromWS, useCustomPosition ? customPosition : camPos);

        Graphics.Blit(source, destination, effectMaterial, 0);
    }


    #endregion
}

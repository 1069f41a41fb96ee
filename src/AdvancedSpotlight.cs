/*
 * Drives a spotlight component that also runs in edit mode. It registers with
 * AdvancedLightRenderer, keeps derived values (linear colour, inverse and squared range,
 * projection matrix) in step with its public settings, and renders depth into float render
 * textures for shadows. A baked map is drawn once through a temporary Camera with a replacement
 * shader over the static layers. A dynamic map is drawn through a command buffer from chosen
 * renderers and from the lists of an AdvancedLightDynamicRenderer, optionally on a repeating
 * coroutine. LateUpdate compares settings and transform against cached previous values and
 * recomputes only when one differs, while the static IsRendering flags are raised only for the
 * span of a shadow render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class AdvancedSpotlight : MonoBehaviour
{
    /// <summary>
    /// Global quality switches shared by every spotlight. RenderDynamicShadowMap reads them to
    /// decide whether to render at all, whether specific renderers are drawn, and whether moved
    /// specifics are checked before drawing.
    /// </summary>
    public static bool QualityAllowDynamicShadows        = true;
    public static bool QualityAllowDynamicSpecificShadows= true;
    public static bool QualityAllowDynamicRenderersShadows= false;
    public static bool QualityPerformChangeChecksOnSpecifics= true;
    /// <summary>
    /// Set true just before a shadow render call and back to false right after it, so they read
    /// true only while RenderShadowMap or RenderDynamicShadowMap is drawing.
    /// </summary>
    public static bool IsRenderingShadowMap      = false;
    public static bool IsRenderingDynamicShadowMap=false;
    public static bool IsRenderingBakedShadowMap =false;

    private const string ShaderParam_CustomLightPositionRange = "_CustomLightPositionRange";
    private const string ShaderParam_CustomLightShadowBias    = "_CustomLightShadowBias";
    private const string ShaderParam_AdvLightBakedShadowMap   = "_AdvLightBakedShadowMap";
    private const string ShadowMapLocation                    = "Resources/AdvancedLighting/ShadowMaps/";

    /// <summary>
    /// Shared near plane for the projection matrix and the baked shadow camera, so both passes map
    /// depth from the same starting distance.
    /// </summary>
    public const  float  ShadowNearClip     = 0.01f;

    /// <summary>
    /// Each member's value is the texture width and height in pixels. The render methods cast it to
    /// int, so Map512x512 gives a 512 by 512 texture.
    /// </summary>
    public enum ShadowTextureSize
    {
        Map16x16   = 16,
        Map32x32   = 32,
        Map64x64   = 64,
        Map128x128 = 128,
        Map256x256 = 256,
        Map512x512 = 512,
        Map1024x1024=1024,
        Map2048x2048=2048,
        Map4096x4096=4096,
    }

    /// <summary>
    /// Above zero, SetupProbeLight keeps a helper point Light whose bounceIntensity equals this
    /// value. At zero or below, that helper is removed or disabled.
    /// </summary>
    [RangeAttribute(0, 50f)]            public float          lightProbeContribution = 0;

    public Color m_Color = Color.white;
    public float m_Intensity = 1;
    public float m_Range = 10;
    public float m_Angle = 30;
    // dont assign this variable at runtime manually.. check at once per frame to see if different than previous and do manual assignment of the property
    public bool  renderLightObject = true;
    [RangeAttribute(-1f, 2f)]
    public float specularStrength = 1;
    /// <summary>
    /// Derived from m_Color, m_Intensity and m_Range in OnEnable and SetVariables. The defaults are
    /// the results for a range of 10: 0.1, 100, 0.01 and 20. They are not serialized, so they are
    /// recomputed on enable rather than loaded.
    /// </summary>
    [NonSerialized] public Color colorLinear;
    [NonSerialized] public float rangeInv    = 0.1f;
    [NonSerialized] public float rangeSqr    = 100;
    [NonSerialized] public float rangeSqrInv = 0.01f;
    [NonSerialized] public float rangeDouble = 20;

    public bool useBakedShadowMap         = true;
    public LayerMask staticRenderMask;
    public ShadowTextureSize bakedShadowMapSize = ShadowTextureSize.Map512x512;

    public ShadowTextureSize dynamicShadowMapSize = ShadowTextureSize.Map512x512;
    public RenderTexture     shadowRT;

    public bool useDynamicShadowMap = false;
    public LayerMask dynamicRenderMask;
    public RenderTexture  dynamicShadowRT;
    public float          dynamicShadowUpdateFrequency;
    public bool           autoRenderDynamicShadows = true;
    public bool           cycleDynamicFaceRendering;
    public bool           renderShadowsOnStartup   = true;

    public Renderer[]     drawSpecificRenderers;
    /// <summary>
    /// Holds seven floats per entry of drawSpecificRenderers: position x, y, z, then rotation x, y,
    /// z, w. They are compared against the live transform to detect movement.
    /// </summary>
    private Single[]      drawSpecificRenderersPosRot;

    public float          m_ShadowStrength = 1;
    public float          shadowBias       = 0.05f;

    /// <summary>
    /// View matrix of the baked shadow camera, captured right after its render.
    /// </summary>
    public Matrix4x4      worldToShadowMatrix;

    [NonSerialized] public AdvancedLightDynamicRenderer dynamicShadowRenderer;

    /// <summary>
    /// Last values applied by SetVariables. LateUpdate compares the public fields against these to
    /// detect edits.
    /// </summary>
    private Color          m_ColorPrev        = Color.white;
    private float          m_IntensityPrev    = 1;
    private float          m_RangePrev        = 10;
    private float          m_AnglePrev        = 0.5f;
    private float          m_ShadowStrengthPrev= 1;
    private float          specularStrengthPrev= 1;
    private bool           renderLightObjectPrev=true;
    /// <summary>
    /// A placeholder until OnEnable or SetVariables rebuilds it from m_Angle and m_Range with a
    /// square aspect.
    /// </summary>
    private Matrix4x4      projectionMatrix   = Matrix4x4.Perspective(90,1,ShadowNearClip,30);
    private bool           culled             = false;
    private Vector3        positionPrev;
    private Quaternion     rotationPrev;

    /// <summary>
    /// Negates view-space z. Applied in front of the inverse light transform so the GL modelview
    /// looks along the light's forward axis the way a Unity camera view looks down negative z.
    /// </summary>
    private static Matrix4x4 ViewCorrectionMatrix = Matrix4x4.TRS(default(Vector3),Quaternion.identity,new Vector3(1,1,-1));
    private static Vector3 Vec3One                = new Vector3(1,1,1);
    private static Quaternion QuaternionIdentity  = Quaternion.identity;

    private Vector3      vec3Cache;
    private Vector4      vec43Cache;

    /// <summary>
    /// While true, LateUpdate skips its change check entirely. Settings edited during that time are
    /// applied on the first frame after it is cleared.
    /// </summary>
    public bool Culled
    {
        get
        {
            return culled;
        }
        set
        {
            culled = value;
        }
    }

    /// <summary>
    /// Created only in OnEnable when useDynamicShadowMap is set. dynDepthMat draws dynamic casters
    /// and copyStaticDepthMat draws the enclosing sphere.
    /// </summary>
    private Material dynDepthMat;
    private Material copyStaticDepthMat;
    private Coroutine dynamicShadowCoroutine;

    // Initialise and register with the renderer for management
    public void OnEnable()
    {
        // Registration happens before the derived values below are computed.
        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.AddSpotlight(this);
        }

        // Resets the per-renderer transform cache so every specific renderer counts as moved on
        // the next dynamic render.
        ConfigureSpecificRenderers();

        // Same derivations as SetVariables. For example, m_Range 10 gives rangeInv 0.1, rangeSqr
        // 100, rangeSqrInv 0.01 and rangeDouble 20.
        colorLinear      = GetLinearColor();
        rangeInv         = 1 / m_Range;
        rangeSqr         = m_Range*m_Range;
        rangeSqrInv      = 1 / rangeSqr;
        rangeDouble      = m_Range  * 2;
        projectionMatrix = Matrix4x4.Perspective(m_Angle, 1, ShadowNearClip, m_Range);
        // Reused by every dynamic render and cleared at the start of each one.
        dynamicShadowsCBuffer = new UnityEngine.Rendering.CommandBuffer();

        if (useDynamicShadowMap)
        {
            dynDepthMat       = new Material(Shader.Find("Hidden/AdvancedSpotlightDepthCombine"));
            copyStaticDepthMat= new Material(Shader.Find("Hidden/AdvancedSpotlightCopyStaticDepth"));
            // destroying this in editor causes unity to stop responding
            copyStaticDepthMat.hideFlags = HideFlags.HideAndDontSave;
        }

        // The startup render needs useBakedShadowMap. The dynamic map is rendered after the baked
        // one because RenderDynamicShadowMap binds shadowRT as a global texture.
        if (renderShadowsOnStartup && useBakedShadowMap)
        {
            RenderShadowMap();
            if (useDynamicShadowMap)
            {
                RenderDynamicShadowMap();
            }
        }

        // Passing true lets a leftover helper light be destroyed here, while OnValidate passes
        // false and only disables it.
        SetupProbeLight(true);

        if (autoRenderDynamicShadows && useDynamicShadowMap)
        {
            // The handle is kept so OnDisable can stop the loop.
            dynamicShadowCoroutine = StartCoroutine(UpdateDynamicShadowMap());
        }
    }

    public void OnDisable()
    {
        // Unregisters, destroys both materials and both render textures, and nulls the texture
        // fields so the next enable or render allocates fresh ones. It then stops the coroutine.
        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.RemoveSpotlight(this);
        }

        if (dynDepthMat!=null)
        {
            DestroyImmediate(dynDepthMat);
        }
        if (copyStaticDepthMat!=null)
        {
            DestroyImmediate(copyStaticDepthMat);
        }

        if (shadowRT != null)
        {
            DestroyImmediate(shadowRT);
        }
        shadowRT = null;
        if (dynamicShadowRT!=null)
        {
            DestroyImmediate(dynamicShadowRT);
        }
        dynamicShadowRT = null;

        if (dynamicShadowCoroutine != null)
        {
            StopCoroutine(dynamicShadowCoroutine);
        }
        dynamicShadowCoroutine = null;
    }

    public void OnDestroy()
    {
        // Repeats the resource cleanup of OnDisable without unregistering. Because OnDisable nulls
        // the textures, the null checks skip anything already released there.
        if (dynDepthMat!=null)
        {
            DestroyImmediate(dynDepthMat);
        }
        if (copyStaticDepthMat!=null)
        {
            DestroyImmediate(copyStaticDepthMat);
        }

        if (shadowRT!=null)
        {
            DestroyImmediate(shadowRT);
        }
        shadowRT = null;
        if (dynamicShadowRT != null)
        {
            DestroyImmediate(dynamicShadowRT);
        }
        dynamicShadowRT = null;
    }


    // Just incase the application is quit without onDestroy being called, or if the project is re-run from the editor, so the new project doesnt complain about the prefab being removed
    private void OnValidate()
    {
        // Runs after inspector edits. It registers again, flags the shared renderer as modified,
        // and updates the helper light without destroying it.
        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.AddSpotlight(this);
        }

        UpdateLightSettings();
        
        SetupProbeLight(false);
    }

    public void ConfigureSpecificRenderers()
    {
        // A null or empty list drops the cache. Otherwise the array is reused when its length
        // already matches. For example, 3 renderers give 21 floats, with renderer 2 at offsets 14
        // to 20.
        if (  drawSpecificRenderers ==null || drawSpecificRenderers.Length == 0  )
        {
            drawSpecificRenderersPosRot = null;
            return;
        }
        int len = drawSpecificRenderers.Length;
        int cnt = 7 * len;
        if (  drawSpecificRenderersPosRot == null || drawSpecificRenderersPosRot.Length != cnt )
        {
            drawSpecificRenderersPosRot = new float[cnt];
        }

        for (int i = 0; i < len; i++)
        {
            int offset = i * 7;
            // Fixed seed values for every slot. RenderDynamicShadowMap compares them with the live
            // transform, and any mismatch stores the real values and triggers a render.
            drawSpecificRenderersPosRot[offset + 0] = -10000.012f;
            drawSpecificRenderersPosRot[offset + 1] = -10500.012f;
            drawSpecificRenderersPosRot[offset + 2] = -10600.012f;
            drawSpecificRenderersPosRot[offset + 3] = -10500.012f;
            drawSpecificRenderersPosRot[offset + 4] = -10400.012f;
            drawSpecificRenderersPosRot[offset + 5] = -10300.012f;
            drawSpecificRenderersPosRot[offset + 6] = -10200.012f;
        }
    }

    public void SetupProbeLight(bool canDestroy)
    {
        // The helper light is recognised by intensity 1 and colour alpha 0, which are the values
        // written below. The removal branch also requires ForceVertex render mode.
        Light[] ls = GetComponents<Light>();
        int lsLen = ls.Length;

        if (lightProbeContribution > 0)
        {
            Light probeLight = null;
            for (int i = 0; i < lsLen; i++)
            {
                if (ls[i].intensity==1 && ls[i].color.a == 0)
                {
                    probeLight = ls[i];
                    break;
                }
            }
            // Reuses the first matching light and adds one only when none matches, so repeated
            // calls keep a single helper.
            if (probeLight == null)
            {
                probeLight = gameObject.AddComponent<Light>();
            }
            Color c = new Color(m_Color.r,m_Color.g,m_Color.b,0);
            probeLight.enabled = true;
            probeLight.renderMode = LightRenderMode.ForceVertex;
            probeLight.color    = c;
            probeLight.intensity= 1;
            probeLight.bounceIntensity = lightProbeContribution;
            probeLight.range       = m_Range;
            // A culling mask of 0 lights no layer directly. Colour is m_Color with alpha forced to
            // 0, which is what the search above looks for.
            probeLight.cullingMask = 0;
            probeLight.type        = LightType.Point;
        }
        else
        {
            // Negative slider values are clamped to zero. Only the first matching helper light is
            // destroyed or disabled.
            lightProbeContribution = 0;
            for (int i = 0; i < lsLen; i++)
            {
                if (ls[i].intensity==1 && ls[i].color.a == 0 && ls[i].renderMode == LightRenderMode.ForceVertex)
                {
                    if (canDestroy)
                    {
                        DestroyImmediate(ls[i]);
                    }
                    else
                    {
                        ls[i].enabled = false;
                    }
                    break;
                }
            }
        }
    }

    public void UpdateLightSettings()
    {
        // Only raises the shared Modified flag; nothing is recalculated here.
        AdvancedLightRenderer.Modified = true;
    }

    private void LateUpdate()
    {
        if (!culled)
        {
            // Reading the transform happens only when not culled, so culled lights do no per-frame
            // work.
            Vector3 position = transform.position;

            Quaternion rotation = transform.rotation;

            // Exact component-wise comparison: any difference, even a tiny float change in
            // position or rotation, calls SetVariables, which then marks the shared renderer
            // modified.
            if (  m_IntensityPrev != m_Intensity
               || m_RangePrev     != m_Range
               || m_AnglePrev     != m_Angle
               || m_ShadowStrengthPrev != m_ShadowStrength
               || renderLightObjectPrev != renderLightObject
               || specularStrengthPrev  != specularStrength
               || positionPrev.x  != position.x
               || positionPrev.y  != position.y
               || positionPrev.z  != position.z
               || rotationPrev.x  != rotation.x
               || rotationPrev.y  != rotation.y
               || rotationPrev.z  != rotation.z
               || rotationPrev.w  != rotation.w
               || m_ColorPrev     != m_Color )
            {
                SetVariables();
            }
        }
    }

    IEnumerator UpdateDynamicShadowMap()
    {
        // With a non-zero frequency, a random 0 to 2 second delay before the first render means
        // lights enabled in the same frame start their cycles at different times.
        if (dynamicShadowUpdateFrequency != 0)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0, 2.0f));
        }

        // OnDisable stops this loop; the loop also ends by itself once the component is disabled.
        while (this.isActiveAndEnabled)
        {
            RenderDynamicShadowMap();
            // A frequency of 0 still yields, so the map then re-renders about once per frame.
            yield return new WaitForSeconds(dynamicShadowUpdateFrequency);
        }
    }

    private Color GetLinearColor()
    {
        // Intensity scales each channel before the gamma-to-linear conversion, and alpha is fixed
        // at 1. For example, red 0.5 at intensity 2 converts 1.0, which stays 1.0 in linear space.
        return new Color(Mathf.GammaToLinearSpace(m_Color.r * m_Intensity),
                         Mathf.GammaToLinearSpace(m_Color.g * m_Intensity),
                         Mathf.GammaToLinearSpace(m_Color.b * m_Intensity),1);
    }

    private void SetVariables()
    {
        // Copies the current settings into the previous-value fields, then rebuilds the projection
        // matrix and the range-derived values and raises Modified.
        Vector3 position = transform.position;

        Quaternion rotation = transform.rotation;

        m_IntensityPrev = m_Intensity;

        // A range change also rebuilds the frustum mesh of an enabled AdvancedLightDynamicRenderer
        // on this GameObject when renderer shadows are allowed.
        if (  m_RangePrev     != m_Range)
        {
            m_RangePrev     = m_Range;

            if (AdvancedLight.QualityAllowDynamicRenderersShadows)
            {
                AdvancedLightDynamicRenderer dynamicLightRenderer= GetComponent<AdvancedLightDynamicRenderer>();
                if (dynamicLightRenderer!=null && dynamicLightRenderer.enabled)
                {
                    dynamicLightRenderer.CreateFrustumMesh();
                }
            }
        }

        m_AnglePrev     = m_Angle;
        m_ShadowStrengthPrev = m_ShadowStrength;
        renderLightObjectPrev = renderLightObject;
        specularStrengthPrev  = specularStrength;
        positionPrev.Set(position.x,position.y,position.z);
        rotationPrev.Set(rotation.x,rotation.y,rotation.z,rotation.w);
        m_ColorPrev     = m_Color;

        projectionMatrix= Matrix4x4.Perspective(m_Angle, 1, ShadowNearClip, m_Range);
        colorLinear     = GetLinearColor();
        // With m_Range 0, float division makes rangeInv and rangeSqrInv positive infinity.
        rangeInv        = 1 / m_Range;
        rangeSqr        = m_Range*m_Range;
        rangeSqrInv     = 1 / rangeSqr;
        rangeDouble     = m_Range  * 2;
        AdvancedLightRenderer.Modified = true;
    }

    public void ReInitialise()
    {
        // Recomputes values, destroys both textures and nulls them. The render methods then
        // allocate fresh textures at the current sizes.
        SetVariables();

        if (shadowRT != null)
        {
            DestroyImmediate(shadowRT);
        }
        if (dynamicShadowRT!=null)
        {
            DestroyImmediate(dynamicShadowRT);
        }
        shadowRT = null;
        dynamicShadowRT = null;

        RenderBothShadowMaps();
    }

    [ContextMenu("Render Shadowmaps")]
    public void RenderBothShadowMaps()
    {
        // Each map is drawn only when enabled. The baked map goes first so the dynamic pass can
        // bind it.
        if (useBakedShadowMap)
        {
            RenderShadowMap();
        }
        if(useDynamicShadowMap)
        {
            RenderDynamicShadowMap();
        }
    }

    [ContextMenu("Render Baked Shadowmap")]
    public void RenderShadowMap()
    {
        // Renders the static layers through a temporary Camera with this replacement shader into
        // shadowRT, captures the camera's view matrix, then removes the camera.
        Shader shadowDepthCopy = Shader.Find("Hidden/AdvancedPointLightDepth");

        int size = (int)bakedShadowMapSize;

        // Reallocates only when missing or resized. Switching from Map512x512 to Map1024x1024
        // destroys the 512 texture and creates a 1024 one. Checking width is enough because the
        // textures are square.
        if (shadowRT == null || shadowRT.width != size)
        {
            if (shadowRT != null)
            {
                DestroyImmediate(shadowRT);
            }

            shadowRT = new RenderTexture(size, size, 0, RenderTextureFormat.RFloat);
            shadowRT.isPowerOfTwo   = true;
            shadowRT.filterMode     = FilterMode.Point;
            shadowRT.useMipMap      = false;
            shadowRT.autoGenerateMips= false;
            // HideAndDontSave objects are neither saved with the scene nor unloaded automatically,
            // so OnDisable, OnDestroy and ReInitialise destroy the texture explicitly.
            shadowRT.hideFlags      = HideFlags.HideAndDontSave;
            shadowRT.depth          = 16;
            shadowRT.wrapMode       = TextureWrapMode.Clamp;
            shadowRT.Create();
        }

        // A Camera already on this GameObject is reused and configured. Either way it is destroyed
        // after the render below.
        Camera shadowCam = GetComponent<Camera>();

        if (!shadowCam)
        {
            shadowCam = this.gameObject.AddComponent<Camera>();
        }

        shadowCam.farClipPlane     = m_Range;
        shadowCam.nearClipPlane    = ShadowNearClip;
        shadowCam.clearFlags       = CameraClearFlags.SolidColor;
        shadowCam.backgroundColor  = new Color(0, 0, 0, 0);
        shadowCam.SetReplacementShader(shadowDepthCopy, "");
        shadowCam.allowHDR            = true;
        shadowCam.renderingPath       = RenderingPath.VertexLit;
        shadowCam.useOcclusionCulling = false;
        // Disabled so it draws only on the explicit Render call, not every frame.
        shadowCam.enabled             = false;
        shadowCam.cullingMask         = staticRenderMask;
        shadowCam.targetTexture       = shadowRT;
        shadowCam.fieldOfView         = m_Angle;
        shadowCam.aspect              = 1;

        vec43Cache.x = transform.position.x;
        vec43Cache.y = transform.position.y;
        vec43Cache.z = transform.position.z;
        // The w component carries 1/range, for example 0.1 for range 10. These globals are set
        // before rendering so the replacement shader sees this light's values.
        vec43Cache.w = 1 / m_Range;
        Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
        Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);

        IsRenderingShadowMap       = true;
        IsRenderingBakedShadowMap  = true;
        shadowCam.Render();
        // Captured after rendering, while the camera still exists.
        worldToShadowMatrix        = shadowCam.worldToCameraMatrix;
        IsRenderingBakedShadowMap  = false;
        IsRenderingShadowMap       = false;

        if (shadowCam)
        {
            DestroyImmediate(shadowCam);
        }

        shadowCam = null;

        // required as shadows also define other shader variables such as whether the spotlight uses lightprobes etc..
        UpdateLightSettings();
    }

    private UnityEngine.Rendering.CommandBuffer dynamicShadowsCBuffer;

    [ContextMenu("Render Dynamic Shadowmap")]
    public void RenderDynamicShadowMap()
    {
        // if dynamic shadow maps are disabled
        if (!QualityAllowDynamicShadows
            // or specific shadows and renderer shadows are both disabled
            || (!QualityAllowDynamicSpecificShadows && !QualityAllowDynamicRenderersShadows)
            // or renderer shadows are disabled, and specifics are enabled but there are no specifics assigned
            || (!QualityAllowDynamicRenderersShadows  &&  drawSpecificRenderers != null && drawSpecificRenderers.Length == 0)
                )
        {
            // A null drawSpecificRenderers does not meet the last test, so such calls continue.
            // They draw only if the renderer pass below is needed.
            return;
        }
        int size = (int)dynamicShadowMapSize;

        // Same allocation rule as the baked map, using dynamicShadowMapSize.
        if (dynamicShadowRT == null || dynamicShadowRT.width != size)
        {
            if (dynamicShadowRT!=null)
            {
                DestroyImmediate(dynamicShadowRT);
            }

            dynamicShadowRT = new RenderTexture(size, size, 0, RenderTextureFormat.RFloat);
            dynamicShadowRT.isPowerOfTwo   = true;
            dynamicShadowRT.filterMode     = FilterMode.Point;
            dynamicShadowRT.useMipMap      = false;
            dynamicShadowRT.autoGenerateMips= false;
            dynamicShadowRT.hideFlags      = HideFlags.HideAndDontSave;
            dynamicShadowRT.wrapMode       = TextureWrapMode.Clamp;
            dynamicShadowRT.depth          = 16;
            dynamicShadowRT.Create();
        }

        vec43Cache.x = transform.position.x;
        vec43Cache.y = transform.position.y;
        vec43Cache.z = transform.position.z;
        // Range is padded by 0.45 before inverting, so range 10 gives 1/10.45, about 0.0957. This
        // differs from the baked pass's 1/range.
        vec43Cache.w = 1 / (m_Range + 0.45f);
        Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
        Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);
        // Binds the baked map globally for the materials used below, so RenderShadowMap must have
        // run first.
        Shader.SetGlobalTexture(ShaderParam_AdvLightBakedShadowMap, shadowRT);

        int specificsLength = drawSpecificRenderers == null ? 0 : drawSpecificRenderers.Length;

        IsRenderingShadowMap      = true;
        IsRenderingDynamicShadowMap=true;

        // The renderer pass needs the quality switch, an assigned and enabled
        // dynamicShadowRenderer, and its RequiresRender returning true.
        bool doRendererRenders    = QualityAllowDynamicRenderersShadows && dynamicShadowRenderer && dynamicShadowRenderer.enabled && dynamicShadowRenderer.RequiresRender();
        bool doSpecificRenders    = drawSpecificRenderers!=null && drawSpecificRenderers.Length > 0;
        bool doEitherRender       = doRendererRenders || doSpecificRenders;

        if (doEitherRender)
        {
            // Starts true when the renderer pass is needed. Otherwise, with change checks on, only
            // a moved or rotated specific renderer sets it, and with checks off it is always true.
            // Example: three specifics that have not moved since the last render leave it false,
            // nothing is drawn, and the existing map stays.
            bool doSpecificsRender    = doRendererRenders;
            if (QualityPerformChangeChecksOnSpecifics)
            {
                if (!doSpecificsRender)
                {
                    // Expects ConfigureSpecificRenderers to have sized the cache for the current
                    // list, seven floats per entry. The loop does not stop at the first change, so
                    // every moved renderer's slots update in one pass. Missing renderers are
                    // skipped without touching their slots.
                    for (int i = 0; i < specificsLength; i++)
                    {
                        Renderer r = drawSpecificRenderers[i];
                        if (r)
                        {
                            Transform t = r.transform;
                            Vector3 pos = t.position;
                            Quaternion rot = t.rotation;
                            int offset = i * 7;
                            if (drawSpecificRenderersPosRot[offset + 0] != pos.x
                              || drawSpecificRenderersPosRot[offset + 1] != pos.y
                              || drawSpecificRenderersPosRot[offset + 2] != pos.z
                              || drawSpecificRenderersPosRot[offset + 3] != rot.x
                              || drawSpecificRenderersPosRot[offset + 4] != rot.y
                              || drawSpecificRenderersPosRot[offset + 5] != rot.z
                              || drawSpecificRenderersPosRot[offset + 6] != rot.w)
                            {
                                doSpecificsRender = true;
                                drawSpecificRenderersPosRot[offset + 0] = pos.x;
                                drawSpecificRenderersPosRot[offset + 1] = pos.y;
                                drawSpecificRenderersPosRot[offset + 2] = pos.z;
                                drawSpecificRenderersPosRot[offset + 3] = rot.x;
                                drawSpecificRenderersPosRot[offset + 4] = rot.y;
                                drawSpecificRenderersPosRot[offset + 5] = rot.z;
                                drawSpecificRenderersPosRot[offset + 6] = rot.w;
                            }
                        }
                    }
                }
                else
                {
                    doSpecificsRender = true;
                }
            }
            else
            {
                doSpecificsRender = true;
            }

            if (doSpecificsRender)
            {
                if (dynamicShadowsCBuffer == null)
                {
                    dynamicShadowsCBuffer = new UnityEngine.Rendering.CommandBuffer();
                }

                Mesh sphereMesh = AdvancedLightRenderer.GlobalSphereMesh;

                // Saves the active render target and GL matrices, which are restored after the
                // buffer executes so later rendering is unaffected.
                RenderTexture shadowCache = RenderTexture.active;
                GL.PushMatrix();
                // GetGPUProjectionMatrix with renderIntoTexture true adapts the matrix to the
                // platform's clip space and render-texture orientation.
                GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(projectionMatrix, true));

                // All drawing happens inside this branch; renderer lists are added only when
                // renderer shadows are required.
                if (doSpecificsRender)
                {
                    // Cleared so draws queued by the previous render are not replayed.
                    dynamicShadowsCBuffer.Clear();

                    Graphics.SetRenderTarget(dynamicShadowRT);
                    // Clears depth only, leaving colour as it was; the sphere drawn next
                    // overwrites the region it covers.
                    GL.Clear(true, false, Color.black);
                    // Inverting the light's TRS with unit scale gives a world-to-light matrix that
                    // ignores any scale on the transform.
                    Matrix4x4 worldToViewMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vec3One).inverse;
                    GL.modelview = ViewCorrectionMatrix * worldToViewMatrix;

                    // draw a big sphere first, this stops us from requiring a clear between camera directions, just have to have the scale be big enough that all the face regions are completed
                    if (sphereMesh)
                    {
                        // Scale is 1.9 times the range on every axis, for example 19 for range 10,
                        // centred on the light with no rotation.
                        vec3Cache.x  = m_Range * 1.9f;
                        vec3Cache.y  = vec3Cache.x;
                        vec3Cache.z  = vec3Cache.x;

                        dynamicShadowsCBuffer.DrawMesh(sphereMesh, Matrix4x4.TRS(transform.position,QuaternionIdentity,vec3Cache), copyStaticDepthMat);
                    }

                    // specific renders go first
                    if (QualityAllowDynamicSpecificShadows)
                    {
                        for (int x = 0; x < specificsLength; x++)
                        {
                            if (  drawSpecificRenderers != null 
                                && drawSpecificRenderers[x]
                                )
                            {
                                // Renderers without a MeshFilter or without a shared mesh draw
                                // nothing here.
                                MeshFilter m = drawSpecificRenderers[x].GetComponent<MeshFilter>();
                                if (m)
                                {
                                    Mesh mesh = m.sharedMesh;
                                    if (mesh)
                                    {
                                        dynamicShadowsCBuffer.DrawMesh(mesh, drawSpecificRenderers[x].transform.localToWorldMatrix, dynDepthMat);
                                    }
                                }
                            }
                        }
                    }

                    // draw all elements, to go with the single clear at the top
                    {
                        // Only the first list in renderersInDirections is drawn.
                        List<MeshFilter> rends = doRendererRenders ? dynamicShadowRenderer.renderersInDirections[0] : null;
                        int              rend  = rends == null ? 0 : rends.Count;

                        for (int i = 0; i < rend; i++)
                        {
                            MeshFilter m = rends[i];
                            if (m == null)
                            {
                                // Destroyed filters are removed from the shared list in place.
                                // Decrementing i and rend re-examines the shifted element:
                                // removing index 2 of 5 visits the old index 3 at i 2 with a count
                                // of 4.
                                rends.RemoveAt(i);
                                i--;
                                rend--;
                            }
                            else
                            {
                                Mesh mesh = m.sharedMesh;
                                if (mesh)
                                {
                                    dynamicShadowsCBuffer.DrawMesh(mesh, m.transform.localToWorldMatrix, dynDepthMat);
                                }
                            }
                        }
                        // Everything queued runs at once, in order: sphere, then specific
                        // renderers, then renderer lists.
                        Graphics.ExecuteCommandBuffer(dynamicShadowsCBuffer);
                    }
                }

                RenderTexture.active = shadowCache;
                GL.PopMatrix();

                // Modified is raised only when drawing actually happened.
                UpdateLightSettings();
            }

            // If Renderers were rendered, update the rendered bound properties
            if (doRendererRenders)
            {
                // Runs whenever the renderer pass was needed, after any drawing.
                dynamicShadowRenderer.PostShadowRender();
            }
        }
        // Reached on every path after the early return, so the flags never stay raised.
        IsRenderingDynamicShadowMap = false;
        IsRenderingShadowMap        = false;
    }

    private Camera SetupDynamicShadowCamera()
    {
        // Configures a disabled Camera on this GameObject, adding one if absent, to draw
        // dynamicRenderMask layers into dynamicShadowRT with the depth-combine replacement shader.
        // It returns the camera without destroying it.
        Shader shadowDepthCopy = Shader.Find("Hidden/AdvancedSpotlightDepthCombine");

        Camera shadowCam = GetComponent<Camera>();

        if (!shadowCam)
        {
            shadowCam = this.gameObject.AddComponent<Camera>();
        }

        shadowCam.farClipPlane     = m_Range;
        shadowCam.nearClipPlane    = ShadowNearClip;
        // Clears with the skybox and a white background colour, unlike the baked camera's
        // transparent black solid clear.
        shadowCam.clearFlags       = CameraClearFlags.Skybox;
        shadowCam.backgroundColor  = new Color(1, 1, 1, 1);
        shadowCam.SetReplacementShader(shadowDepthCopy, "");
        shadowCam.allowHDR            = true;
        shadowCam.renderingPath       = RenderingPath.VertexLit;
        shadowCam.useOcclusionCulling = false;
        shadowCam.enabled             = false;
        shadowCam.cullingMask         = dynamicRenderMask | 16;
        shadowCam.targetTexture       = dynamicShadowRT;

        return shadowCam;
    }

}

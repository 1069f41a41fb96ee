/*
 * Editor command that configures every AdvancedLight in the scene. It first clears layer 4 from
 * every standard light's culling mask. For each AdvancedLight it then applies the optional update
 * frequency, shadow bias and probe settings, and assigns the dynamic render mask. SetFacesForLight
 * finds colliders on drawSpecificObjectLayerMask within the light's range, marks which of the six
 * cube faces point toward them, and hands their renderers to the light for dynamic shadows; when
 * it finds none, it drops the dynamic shadow texture. Finally, each light re-renders its static
 * shadow map if the light reports that it should.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetupLights : MonoBehaviour
{
    public bool bakedLighting = false;
    public bool lightProbes = false;
    public bool setDynamicUpdateFrequency;
    public bool setLightProbeContribution;
    public bool setShadowBias;
    public LayerMask dynamicLayerMask;
    public LayerMask drawSpecificObjectLayerMask;
    public float dynamicUpdateFrequency = 0.02f;
    public float lightProbeContribution = 1.0f;
    public float shadowBias = 0.054f;

    private static SetupLights _Instance;
    public static SetupLights Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<SetupLights>();
            }
            return _Instance;
        }
    }

    void OnDestroy()
    {
        _Instance = null;
    }
    void OnEnable()
    {
    }
    [ContextMenu("Do Setup")]
    void DoSetup()
    {
        // Setup up advanced lights.
        Light[] standardLights = FindObjectsOfType<Light>();
        int standardLightCount = standardLights.Length, i;
        for (i = 0; i < standardLightCount; ++i)
        {
            // Clears layer 4, so running this again leaves the mask as it is.
            standardLights[i].cullingMask &= ~(1 << 4);
        }



        AdvancedLight[] lights = FindObjectsOfType<AdvancedLight>();
        int lightCount = lights.Length, j;
        for (j = 0; j < lightCount; j++)
        {
            AdvancedLight advLight = lights[j];
            if (setDynamicUpdateFrequency)
                advLight.dynamicShadowUpdateFrequency = dynamicUpdateFrequency;
            if (setShadowBias)
                advLight.shadowBias = shadowBias;
            // Unlike the three optional settings, the render mask is always overwritten.
            advLight.dynamicRenderMask = dynamicLayerMask;
            if (setLightProbeContribution)
            {
                advLight.lightProbeContribution = lightProbeContribution;
                // SetupProbeLight is called only when the contribution has just been set.
                advLight.SetupProbeLight();
            }

            SetFacesForLight(advLight);

            if (advLight.ShouldRenderStaticMap())
                advLight.RenderShadowMap();
        }
    }
    /// <summary>
    /// Order matters: index i sets bit 1&lt;&lt;i in dynamicMapFaces, so right is bit 0 and back is
    /// bit 5.
    /// </summary>
    private static Vector3[] FaceDirections = new Vector3[6] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back, };
    private void SetFacesForLight(AdvancedLight advLight)
    {
        // The mask is reset first, so faces from an earlier run do not carry over.
        advLight.dynamicMapFaces = 0;

        Collider[] affectedColliders = Physics.OverlapSphere(advLight.transform.position, advLight.m_Range, drawSpecificObjectLayerMask);

        int affectedColliderCount = affectedColliders.Length;
        if (affectedColliderCount == 0)
        {
            // Dynamic shadows stay on only if the light has an AdvancedLightDynamicRenderer
            // component.
            advLight.useDynamicShadowMap = advLight.GetComponent<AdvancedLightDynamicRenderer>() != null;
            advLight.dynamicMapFaces = 0;
            if (advLight.dynamicShadowRT)
                DestroyImmediate(advLight.dynamicShadowRT);
            advLight.dynamicShadowRT = null;
            return;
        }

        List<Renderer> affectedRenderers = new List<Renderer>(24);

        for (int i = 0; i < 6; ++i)
        {
            for (int j = 0; j < affectedColliderCount; ++j)
            {
                // A collider counts for a face when its bounds centre lies on that face's side of
                // the light. For example, a centre at (2,1,0) relative to the light sets right and
                // up, while a centre exactly at the light sets nothing.
                if (Vector3.Dot((affectedColliders[j].bounds.center - advLight.transform.position).normalized, FaceDirections[i]) > 0)
                {
                    advLight.dynamicMapFaces = (AdvancedLight.ShadowCubemapFace)((int)advLight.dynamicMapFaces | (1 << i));

                    Renderer[] renderers = affectedColliders[j].GetComponentsInChildren<Renderer>();
                    int l = renderers.Length, k;
                    for (k = 0; k < l; ++k)
                    {
                        // A collider on the side of several faces is visited once per face, so
                        // Contains keeps each renderer in the list only once.
                        if (affectedRenderers.Contains(renderers[k]))
                            continue;
                        affectedRenderers.Add(renderers[k]);
                    }
                }
            }
        }

        // Colliders with no renderers in their hierarchy, or centred exactly on the light, lead to
        // the same teardown as finding no colliders.
        if (affectedRenderers.Count == 0)
        {
            advLight.useDynamicShadowMap = advLight.GetComponent<AdvancedLightDynamicRenderer>() != null;
            advLight.dynamicMapFaces = 0;
            if (advLight.dynamicShadowRT)
                DestroyImmediate(advLight.dynamicShadowRT);
            advLight.dynamicShadowRT = null;
            return;
        }

        // Once renderers are found, dynamic shadows are enabled whether or not the light has the
        // dynamic renderer component.
        advLight.useDynamicShadowMap = true;
        advLight.drawSpecificRenderers = affectedRenderers.ToArray();
        advLight.ConfigureSpecificRenderers();
    }
}

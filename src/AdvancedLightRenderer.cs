using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class AdvancedLightRenderer : MonoBehaviour
{
    private const string CommandBufferAfterLightingName = "Deferred Advanced Lights";
	private const string CommandBufferBeforeAlphaName = "Draw Advanced Light shapes";

    public Shader m_LightShader = null;
    private Material m_LightMaterial = null;

    public Shader m_SpotlightShader = null;
    private Material m_SpotlightMaterial = null;

    public Mesh m_SphereMesh = null;
    public static Mesh GlobalSphereMesh = null;

    public static bool NoShadows = false;
    public static int DownscaleShadows = 1;

	public static bool UnityLightsNonShadows = true;

    private class AdvancedLightCameraData
	{
		public bool dontCull;
		public AdvancedLightCamera advancedLightCamera;
        public CommandBuffer m_AfterLighting;
        
        public void Clear()
        {
			advancedLightCamera = null;
			m_AfterLighting = null;
        }
    }
    public static AdvancedLightRenderer Instance
    {
        get
        {
			if (_instance == null)
			{
				_instance = FindObjectOfType<AdvancedLightRenderer>();
			}
            return _instance;
        }
    }
	
    public static int NumLights
    {
        get
        {
            AdvancedLightRenderer inst = _instance;
            int numLights = 0;
            if (inst)
            {
                numLights = inst.m_Lights.Count;
            }
            return numLights;
        }
    }

    public static AdvancedLight GetLight(int index)
    {
        if (!_instance)
        {
            return null;
        }
        return _instance.m_Lights[index];
    }

    public static AdvancedSpotlight GetSpotLight(int index)
    {
        if (!_instance)
        {
            return null;
        }
        return _instance.m_Spotlights[index];
    }
    
    [UnityEngine.ContextMenu("Print Num AdvLights")]
    public void PrintNumAdvancedLights()
    {
        AdvancedLight[] lights = FindObjectsOfType<AdvancedLight>();
        UnityEngine.Debug.Log("Number of AdvancedLights in Scene: " + lights.Length);
    }

    private List<AdvancedLight> m_Lights = new List<AdvancedLight>();
   	private List<AdvancedSpotlight> m_Spotlights = new List<AdvancedSpotlight>();

	public int maxLightCount = 100;
	private Vector4 param = Vector4.zero;
	private Vector4 shadowParam = Vector4.zero;

    public static bool Modified = true;

    private static List<Camera> m_Cameras = new List<Camera>(4);
    private static List<AdvancedLightCameraData> m_CameraData = new List<AdvancedLightCameraData>(4);

    private static int ShaderParam_CustomLightShadowBias;
    private static int ShaderParamShadowTextureID;
    private const string ShaderParamShadowTexture = "_ShadowMapTextureCustom";
    private static int ShaderParamLightShadowDataID;
    private const string ShaderParamLightShadowData = "_LightShadowDataCustom";
    
    private static AdvancedLightRenderer _instance;

    private int propParams;
    private int propColor;

    private Vector3 vec3Cache;

    private bool cleanedup = false;

    void Awake()
    {
        GlobalSphereMesh = m_SphereMesh;
        AdvancedLight.QualityAllowDynamicShadows = false;
        _instance = this;
    }

    void OnEnable()
    {     
		GlobalSphereMesh = m_SphereMesh;
        propParams = Shader.PropertyToID("_CustomLightParams");
        propColor = Shader.PropertyToID("_CustomLightColor"); 
        ShaderParam_CustomLightShadowBias = Shader.PropertyToID("_CustomLightShadowBias");
        ShaderParamShadowTextureID = Shader.PropertyToID(ShaderParamShadowTexture);
        ShaderParamLightShadowDataID = Shader.PropertyToID(ShaderParamLightShadowData);

        if (GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Shadows) == 0)
        {
            DownscaleShadows = 1;
        } else
		{
			DownscaleShadows = 2;
		}

		GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);

		cleanedup = false;
    }

    public void OnDisable()
    {
        Cleanup();
    }

    public void OnDestroy()
    {
        Cleanup();
        _instance = null;
    }

    private void Cleanup()
    {
        if (!cleanedup)
        {
            cleanedup = true;

			GraphicsManager.UnregisterResolutionChangedCallback(ResolutionChanged);

            //tear down all the cameras
            int numCams = m_Cameras.Count;
            for (int i = 0; i < numCams; ++i)
            {
                AdvancedLightCameraData bufferData = m_CameraData[i];

                var camera = m_Cameras[i];
                if (camera)
                {
                    camera.RemoveCommandBuffer(CameraEvent.AfterLighting, bufferData.m_AfterLighting);
                }

                bufferData.Clear();
                m_Cameras[i] = null;
                m_CameraData[i] = null;
            }
		
            m_Cameras.Clear();
            m_CameraData.Clear();

            if (m_LightMaterial)
            {
                DestroyImmediate(m_LightMaterial);
            }

            if (m_SpotlightMaterial)
            {
                DestroyImmediate(m_SpotlightMaterial);
            }
        }
    }

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ResolutionChanged(int width, int height)
	{
		ReInitialiseShadows();
	}

	public void ReInitialiseShadows()
	{
		DeleteShadows();
		ReInitShadowsOnLODLights();
	}

	private IEnumerator ReInitialiseShadowsRoutine()
	{
		yield return null;
		int numLights = m_Lights.Count;
		for (int i=0; i<numLights; ++i)
		{
			AdvancedLight light = m_Lights[i];
			if (light && light.enabled)
			{
				light.ReInitialise();
			}
		}
	}

    public void DeleteShadows()
    {
        int numLights = m_Lights.Count;
        for (int l = 0; l < numLights; ++l)
        {
            AdvancedLight light = m_Lights[l];
            if (light)
            {
                light.DeleteShadowMaps();
                light.SetupLightForShadowType();
            }
        }
        AdvancedLightRenderer.Modified = true;
    }
	
    public void AddLight(AdvancedLight o)
    {
        if (!m_Lights.Contains(o))
        {
            m_Lights.Add(o);

            AdvancedLightRenderer.Modified = true;
        }
    }

    public void RemoveLight(AdvancedLight o)
    {
        if (m_Lights.Contains(o))
        {
            m_Lights.Remove(o);

            AdvancedLightRenderer.Modified = true;
        }
    }
	
	public void RemoveAllLights()
	{
		m_Lights.Clear();

		m_Spotlights.Clear();

		AdvancedLightRenderer.Modified = true;
	}

    public void RemoveNullLights()
    {
        int numLights = m_Lights.Count;
        for (int i=0; i<numLights; ++i)
        {
            if (m_Lights[i] == null)
            {
                m_Lights.RemoveAt(i);
                i--;
                numLights--;
            }
        }
        
        numLights = m_Spotlights.Count;
        for (int i=0; i<numLights; ++i)
        {
            if (m_Spotlights[i] == null)
            {
                m_Spotlights.RemoveAt(i);
                i--;
                numLights--;
            }
        }

        AdvancedLightRenderer.Modified = true;
    }

    public void ReInitShadowsOnLODLights()
    {
        int numLights = this.m_Lights.Count;
        for (int j = 0; j < numLights; ++j)
        {
            AdvancedLight light = this.m_Lights[j];
            if (light && light.useBakedShadowMapLODs && light.enabled)
            {
                int lodBand = AdvancedLightCamera.GetLightLODBandFromPosition(light.transform.position);
                if (lodBand < light.bakedShadowMapSizeLODs.Length)
                {
                    light.bakedShadowMapSize = light.bakedShadowMapSizeLODs[lodBand];
                    light.useShadowBias = light.shadowBias * light.shadowBiasLODMultipliers[lodBand];
					light.QueueRenderShadowMap(true);
                    light.shouldHaveLODShadow = true;
                }
            }
        }
    }

	public void SetLightVisibility(int lightIndex, int previousLOD, int currentLOD, bool isVisible)
	{
		if (m_Lights.Count > lightIndex)
		{
			AdvancedLight light = m_Lights[lightIndex];
			light.Culled = !isVisible;

			//lods
			if (light.useBakedShadowMapLODs && previousLOD != currentLOD)
			{
				if (light.bakedShadowMapSizeLODs.Length > currentLOD)
				{
					light.bakedShadowMapSize = light.bakedShadowMapSizeLODs[currentLOD];
					light.useShadowBias = light.shadowBias*light.shadowBiasLODMultipliers[currentLOD];

					light.QueueRenderShadowMap(true);
					light.shouldHaveLODShadow = true;
				}
				else
				{
					light.bakedShadowMapSize = light.bakedShadowMapSizeLODs[light.bakedShadowMapSizeLODs.Length-1];
					light.useShadowBias = light.shadowBias*light.shadowBiasLODMultipliers[light.bakedShadowMapSizeLODs.Length-1];
					light.DestroyShadowMaps();
					light.shouldHaveLODShadow = false;
				}
			}
		}
	}

    public void AddSpotlight(AdvancedSpotlight o)
    {
        if (!m_Spotlights.Contains(o))
        {
            m_Spotlights.Add(o);

            AdvancedLightRenderer.Modified = true;
        }
    }

    public void RemoveSpotlight(AdvancedSpotlight o)
    {
        if (m_Spotlights.Contains(o))
        {
            m_Spotlights.Remove(o);

            AdvancedLightRenderer.Modified = true;
        }
    }

    public void SetSpotlightVisibility(int lightIndex, bool isVisible)
    {
        if (m_Spotlights.Count > lightIndex)
        {
			m_Spotlights[lightIndex].Culled = !isVisible;
        }
    }
    
    public static void AddAdvancedLightCamera(Camera camera, AdvancedLightCamera advancedLightCamera = null)
    {
        if (!m_Cameras.Contains(camera))
        {
            AdvancedLightCameraData cameraData = new AdvancedLightCameraData();

			cameraData.dontCull = advancedLightCamera == null || advancedLightCamera.cullLights == false;

			cameraData.advancedLightCamera = advancedLightCamera;

            cameraData.m_AfterLighting = new CommandBuffer();
            cameraData.m_AfterLighting.name = CommandBufferAfterLightingName;

            camera.AddCommandBuffer(CameraEvent.AfterLighting, cameraData.m_AfterLighting);
            
            m_Cameras.Add(camera);
            m_CameraData.Add(cameraData);
            
            AdvancedLightRenderer.Modified = true;
        }
    }
    
    public static void RemoveAdvancedLightCamera(Camera camera)
    {
        int index = m_Cameras.IndexOf(camera);
        if (index >= 0)
        {
            AdvancedLightCameraData cameraData = m_CameraData[index];
            
            camera.RemoveCommandBuffer(CameraEvent.AfterLighting, cameraData.m_AfterLighting);

            m_Cameras.RemoveAt(index);
            m_CameraData.RemoveAt(index);

            AdvancedLightRenderer.Modified = true;
        }
    }
    
    private void LateUpdate()
    {
		if (Modified)
        {
            if (!m_LightMaterial)
            {
                if (m_LightShader)
                {
                    m_LightMaterial = new Material(m_LightShader);
                    m_LightMaterial.hideFlags = HideFlags.HideAndDontSave;
                }
                else
                {
                    Debug.Log("m_LightShader is null on " + this.name + " in scene " + GameManager.CurrentLevel);
                }
            }
			
            if (!m_SpotlightMaterial && m_SpotlightShader)
            {
                m_SpotlightMaterial = new Material(m_SpotlightShader);
                m_SpotlightMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
			
            int numCams = m_CameraData.Count;
            int numLights = m_Lights.Count;

            for (int k = 0; k < numCams; ++k)
            {
                if (m_Cameras[k] == null)
                {
                    m_Cameras.RemoveAt(k);
                    m_CameraData.RemoveAt(k);
                    k--;
                    numCams--;
                }
                else
                {
                    m_CameraData[k].m_AfterLighting.Clear();
                }
            }

            for (int l = 0; l < numLights; ++l)
            {
                AdvancedLight light = m_Lights[l];
                if (light == null)
                {
                    m_Lights.RemoveAt(l);
                    l--;
                    numLights--;
                }
                else if (light.Culled == false && light.isActiveAndEnabled)
                {
                    param.x = light.rangeInv;
                    param.y = light.m_Size;
                    param.z = light.rangeSqrInv;
                    param.w = 0;
					
                    Color color = light.colorLinear;
                    bool shadowsEnabled = light.StaticShadowMap != null;

                    if (!NoShadows & shadowsEnabled)
                    {
                        RenderTargetIdentifier shadowMap = (light.useDynamicShadowMap && AdvancedLight.QualityAllowDynamicShadows && (AdvancedLight.QualityAllowDynamicRenderersShadows || AdvancedLight.QualityAllowDynamicSpecificShadows)) ? new RenderTargetIdentifier(light.dynamicShadowRT) : new RenderTargetIdentifier(light.StaticShadowMap);
                        
                        shadowParam.x = 1f - light.m_ShadowStrength;

                        for (int m = 0; m < numCams; ++m)
                        {
                            AdvancedLightCameraData bufferData = m_CameraData[m];
                            if (bufferData.dontCull || bufferData.advancedLightCamera.IsLightVisible(l))
                            {
                                bufferData.m_AfterLighting.SetGlobalFloat(ShaderParam_CustomLightShadowBias, light.useShadowBias);
                                bufferData.m_AfterLighting.SetGlobalVector(propParams, param);
                                bufferData.m_AfterLighting.SetGlobalColor(propColor, color);
                                bufferData.m_AfterLighting.SetGlobalTexture(ShaderParamShadowTextureID, shadowMap);
                                bufferData.m_AfterLighting.SetGlobalVector(ShaderParamLightShadowDataID, shadowParam);
                                bufferData.m_AfterLighting.DrawMesh(m_SphereMesh, light.trs, m_LightMaterial, 0, 0);
                            }
                        }
						
                    }
                    else
                    {
                        for (int n = 0; n < numCams; ++n)
                        {
                            AdvancedLightCameraData bufferData = m_CameraData[n];
                            if (bufferData.dontCull || bufferData.advancedLightCamera.IsLightVisible(l))
                            {
                                bufferData.m_AfterLighting.SetGlobalVector(propParams, param);
                                bufferData.m_AfterLighting.SetGlobalColor(propColor, color);
                                bufferData.m_AfterLighting.DrawMesh(m_SphereMesh, light.trs, m_LightMaterial, 0, 1);
                            }
                        }
                    }
                }
            }

            Modified = false;
        }
    }

    [ContextMenu("Render All ShadowMaps")]
    public void RenderAllShadowMaps()
    {
        foreach (AdvancedLight light in m_Lights)
        {
            light.RenderShadowMap(false);
        }
    }
}

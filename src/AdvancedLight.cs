using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class AdvancedLight : MonoBehaviour {
	public enum ShadowTextureSize {
		Map16x16 = 16
		,Map32x32 = 32
		,Map64x64 = 64
		,Map128x128 = 128
		,Map256x256 = 256
		,Map512x512 = 512
		,Map1024x1024 = 1024
		,Map2048x2048 = 2048
		,Map4096x4096 = 4096
	}

	[System.FlagsAttribute]
	public enum ShadowCubemapFace {
		PositiveX = 1
		,NegativeX = 2
		,PositiveY = 4
		,NegativeY = 8
		,PositiveZ = 16
		,NegativeZ = 32
	}

	private static Quaternion[] FaceRotations = new Quaternion[] {
		Quaternion.LookRotation(Vector3.right, Vector3.up),
		Quaternion.LookRotation(Vector3.left, Vector3.up),
		Quaternion.LookRotation(Vector3.up, Vector3.back),
		Quaternion.LookRotation(Vector3.down, Vector3.forward),
		Quaternion.LookRotation(Vector3.forward, Vector3.up),
		Quaternion.LookRotation(Vector3.back, Vector3.up)
	};

	public static int[][] NeighbouringFaces = new int[][] {
		new int[] { 2, 3, 4, 5 },
		new int[] { 2, 3, 4, 5 },
		new int[] { 0, 1, 4, 5 },
		new int[] { 0, 1, 4, 5 },
		new int[] { 0, 1, 2, 3 },
		new int[] { 0, 1, 2, 3 }
	};

	public static bool IsRenderingShadowMap = false;
	public static bool IsRenderingDynamicShadowMap = false;
	public static bool IsRenderingBakedShadowMap = false;

	// Shadow quality
	public static bool QualityAllowDynamicShadows = true;
	public static bool QualityAllowDynamicSpecificShadows = true;
	public static bool QualityAllowDynamicRenderersShadows = false;
	public static bool QualityPerformChangeChecksOnSpecifics = true;

	public bool wontChange = true;
	public bool wontMove = true;
	public bool canReplaceWithUnityLight = true;

	public Color m_Color = Color.white;
	public float m_Intensity = 1.0f;
	public float m_Range = 10.0f;
	public float m_Size = 0.01f;

	public bool renderLightObject = true;

	[Range(-1, 2)]
	public float specularStrength = 1.0f;

	[System.NonSerialized]
	public float rangeInv = 0.1f;
	[System.NonSerialized]
	public float rangeSqr = 100f;
	[System.NonSerialized]
	public float rangeSqrInv = 0.01f;
	[System.NonSerialized]
	public float rangeDouble = 20f;
	[System.NonSerialized]
	public Matrix4x4 trs;

	bool isUnityLight = false;
	Light unityLight = null;

	[Range(0,50)]
	public float lightProbeContribution = 0f;
	[System.NonSerialized]
	public Color colorLinear;



	public bool useBakedShadowMap = true;
	public ShadowTextureSize bakedShadowMapSize = ShadowTextureSize.Map512x512;
	public AdvancedLight copyShadowMap;
	public bool useBakedShadowMapLODs;
	int lastBakedShadowMapSize = 512;
	public ShadowTextureSize[] bakedShadowMapSizeLODs;
	public float[] shadowBiasLODMultipliers = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
	public LayerMask staticRenderMask;
	[BitMask(typeof(AdvancedLight.ShadowCubemapFace))]
	public ShadowCubemapFace bakedMapFaces =
		AdvancedLight.ShadowCubemapFace.PositiveX
		| AdvancedLight.ShadowCubemapFace.NegativeX
		| AdvancedLight.ShadowCubemapFace.PositiveY
		| AdvancedLight.ShadowCubemapFace.NegativeY
		| AdvancedLight.ShadowCubemapFace.PositiveZ
		| AdvancedLight.ShadowCubemapFace.NegativeZ;

	public RenderTexture shadowRT;
	RenderTexture shadowRTReplace;



	public bool useDynamicShadowMap = true;
	public LayerMask dynamicRenderMask;
	public ShadowTextureSize dynamicShadowMapSize = ShadowTextureSize.Map512x512;
	[BitMask(typeof(AdvancedLight.ShadowCubemapFace))]
	public ShadowCubemapFace dynamicMapFaces =
		AdvancedLight.ShadowCubemapFace.PositiveX
		| AdvancedLight.ShadowCubemapFace.NegativeX
		| AdvancedLight.ShadowCubemapFace.PositiveY
		| AdvancedLight.ShadowCubemapFace.NegativeY
		| AdvancedLight.ShadowCubemapFace.PositiveZ
		| AdvancedLight.ShadowCubemapFace.NegativeZ;

	public RenderTexture dynamicShadowRT;

	public bool autoRenderDynamicShadows = true;
	public float dynamicShadowUpdateFrequency = 0;
	public bool cycleDynamicFaceRendering = false;
	public Renderer[] drawSpecificRenderers = null;
	public bool useCustomMeshesForSpecificRenderers = false;
	public Mesh[] drawSpecificRenderersCustomMeshes = null;
	float[] drawSpecificRenderersPosRot = null;

	public bool renderShadowsOnStartup = true;

	public float m_ShadowStrength = 1.0f;
	public float shadowBias = 0.05f;

	[System.NonSerialized]
	public float useShadowBias = 0.05f;

	Color m_ColorPrev = Color.white;
	float m_IntensityPrev = 1.0f;
	float m_RangePrev = 10f;
	float m_SizePrev = 0.5f;
	float m_ShadowStrengthPrev = 1.0f;
	float specularStrengthPrev = 1.0f;
	bool renderLightObjectPrev = true;

	private Matrix4x4 projectionMatrix = Matrix4x4.Perspective(90, 1, AdvancedLight.ShadowNearClip, 30);
	private const string ShaderParam_CustomLightPositionRange = "_CustomLightPositionRange";
	private const string ShaderParam_CustomLightShadowBias = "_CustomLightShadowBias";
	private const string ShaderParam_AdvLightBakedShadowMap = "_AdvLightBakedShadowMap";
	static Matrix4x4 ViewCorrectionMatrix = Matrix4x4.TRS(new Vector3(), Quaternion.identity, new Vector3(1,1,-1));
	static Vector3 Vec3One = new Vector3(1, 1, 1);
	static Quaternion QuaternionIdentity = Quaternion.identity;
	private bool forceCull = false;
	private bool culled = false;
	private bool forceStaticRenderNextFrame = false;
	private bool forceDynamicRenderNextFrame = false;
	public bool Culled {
		get {
			return culled || forceCull;
		}
		set {
			culled = value;
		}
	}
	[System.NonSerialized]
	public bool shouldHaveLODShadow = false;
	Vector3 positionPrev;
	Quaternion rotationPrev;

	public RenderTexture StaticShadowMap {
		get {
			if (copyShadowMap != null) return copyShadowMap.shadowRT;
			return shadowRT;
		}
	}
	public bool ShouldRenderStaticMap() {
		return copyShadowMap == null && useBakedShadowMap;
	}
	Vector3 vec3Cache;
	private Vector4 vec43Cache;
	public const float ShadowNearClip = 0.01f;

	public void OnEnable() {
		isUnityLight = (GameManager.IsUGC && CameraManager.TopDownMode);
		
		if (isUnityLight) {
			DoUnityLight();
			return;
		}

		useShadowBias = shadowBias;
		
		SetupLightForShadowType();

        if (AdvancedLightRenderer.Instance)
        {
            AdvancedLightRenderer.Instance.AddLight(this);
        }

		ConfigureSpecificRenderers();

		colorLinear = GetLinearColor();
		rangeInv = 1.0f / m_Range;
		rangeSqr = m_Range * m_Range;
		rangeSqrInv = 1.0f / rangeSqr;

		rangeDouble = m_Range * 2;
		projectionMatrix = Matrix4x4.Perspective(90, 1, AdvancedLight.ShadowNearClip, m_Range);
		
		dynamicShadowsCBuffer = new CommandBuffer();
		dynamicShadowsCBuffer.name = "ALightdynamicShadowsCBuffer";

		if (useDynamicShadowMap) {
			dynDepthMat = new Material(Shader.Find("Hidden/AdvancedPointLightDepthCombine"));
			copyStaticDepthMat = new Material(Shader.Find("Hidden/AdvancedPointLightCopyStaticDepth"));
			dynDepthMat.hideFlags = copyStaticDepthMat.hideFlags = HideFlags.HideAndDontSave;
		}
		
		vec3Cache.x = vec3Cache.y = vec3Cache.z = rangeDouble;
		trs.SetTRS(transform.position, transform.rotation, vec3Cache);

		if (hasStarted && autoRenderDynamicShadows && useDynamicShadowMap) {
			dynamicShadowCoroutine = StartCoroutine(UpdateDynamicShadowMap());
		}
	}

	bool hasStarted = false;
	Coroutine dynamicShadowCoroutine;

	public void SetupLightForShadowType() {
		if (!Application.isPlaying || (AdvancedLightRenderer.NoShadows || (!useBakedShadowMap && copyShadowMap == null))
              && AdvancedLightRenderer.UnityLightsNonShadows 
              && canReplaceWithUnityLight && Application.isPlaying) {
			if (lightProbeContribution <= 0) lightProbeContribution = 0.001f;
			Light l = SetupProbeLight(true);
			if (l) {
				l.cullingMask = -1;
				l.intensity = m_Intensity;
			}
            forceCull = true;
		}
		else {
            if (GameManager.IsUGC || LevelEditorPlay.Instance)
            {
                SetupProbeLight(true);
            }
            else
            {
                DestroyProbeLight();
            }
            forceCull = false;
        }
	}

	IEnumerator Start() {
		if (isUnityLight) {
			yield break;
		}

		SetVariables(true);

		yield return null;

		if (renderShadowsOnStartup) {
			if (useBakedShadowMapLODs) {
				int lodBand = AdvancedLightCamera.GetLightLODBandFromPosition(transform.position);
				if (lodBand < 4) {
					bakedShadowMapSize = bakedShadowMapSizeLODs[lodBand];
					useShadowBias = shadowBias * shadowBiasLODMultipliers[lodBand];
					RenderShadowMap();
					RenderDynamicShadowMap(63, true);
				}
				else {
					lodBand = 3;
					bakedShadowMapSize = bakedShadowMapSizeLODs[lodBand];
					useShadowBias = shadowBias * shadowBiasLODMultipliers[lodBand];
				}
			}
			else {
				RenderShadowMap();
				RenderDynamicShadowMap(63, true);
			}
		}

		hasStarted = true;
        if (autoRenderDynamicShadows && useDynamicShadowMap ) {
			dynamicShadowCoroutine = StartCoroutine(UpdateDynamicShadowMap());
		}
	}

	public void OnDisable() {
        Cleanup();
	}

	public void OnDestroy() {
		Cleanup();
	}

    void Cleanup() {
		if (isUnityLight) {
			if (unityLight) {
				unityLight.enabled = false;
			}
			return;
		}
		

		if (AdvancedLightRenderer.Instance) {
			AdvancedLightRenderer.Instance.RemoveLight(this);
		}
		if (dynDepthMat != null) {
			DestroyImmediate(dynDepthMat);
		}
		if (copyStaticDepthMat != null) {
			DestroyImmediate(copyStaticDepthMat);
		}
		if (shadowRT != null) {
			DestroyImmediate(shadowRT);
		}
		shadowRT = null;
		if (shadowRTReplace != null) {
			DestroyImmediate(shadowRTReplace);
		}
		shadowRT = null;
		if (dynamicShadowRT != null) {
			DestroyImmediate(dynamicShadowRT);
		}
		dynamicShadowRT = null;

		if (dynamicShadowCoroutine != null) {
			StopCoroutine(dynamicShadowCoroutine);
		}
		dynamicShadowCoroutine = null;
	}

	public void ConfigureSpecificRenderers() {
		if (drawSpecificRenderers == null || drawSpecificRenderers.Length == 0) {
			drawSpecificRenderersPosRot = null;
			return;
		}
		int numSpecifics = drawSpecificRenderers.Length;
		int totalNum = 7 * numSpecifics;
		if (drawSpecificRenderersPosRot == null || drawSpecificRenderersPosRot.Length != totalNum) {
			drawSpecificRenderersPosRot = new float[totalNum];
		}
		for (int i = 0; i < numSpecifics; i++) {
			int i7 = i * 7;
			drawSpecificRenderersPosRot[i7 + 0] = -10000.012345f;
			drawSpecificRenderersPosRot[i7 + 1] = -10500.012345f;
			drawSpecificRenderersPosRot[i7 + 2] = -10600.012345f;
			drawSpecificRenderersPosRot[i7 + 3] = -10500.012345f;
			drawSpecificRenderersPosRot[i7 + 4] = -10400.012345f;
			drawSpecificRenderersPosRot[i7 + 5] = -10300.012345f;
			drawSpecificRenderersPosRot[i7 + 6] = -10200.012345f;
		}
	}
    public void DestroyProbeLight() {
        Behaviour[] comps = GetComponents<Light>();
        ObjectUtils.DestroyComponents(comps);
    }
	public void DoUnityLight() {
		if (unityLight == null) {
			unityLight = GetComponent<Light>();
			if (!unityLight) {
				unityLight = gameObject.AddComponent<Light>();
			}
			else {
				unityLight.cullingMask = -1;
				unityLight.renderMode = LightRenderMode.Auto;
			}
		}
		unityLight.enabled = true;
		unityLight.intensity = m_Intensity;
		unityLight.range = m_Range;
		unityLight.color = m_Color;
	}

    [ContextMenu("SetupProbeLight")]
    public void SetupProbeLight() {
        SetupProbeLight(true);
    }

    public Light SetupProbeLight(bool canDestroy) {
		Light[] comp = GetComponents<Light>();
		int numLights = comp.Length;
		Light probeLight = null;

		bool noShadows = (AdvancedLightRenderer.NoShadows || (!useBakedShadowMap && copyShadowMap == null))
							&& AdvancedLightRenderer.UnityLightsNonShadows 
							&& canReplaceWithUnityLight;

		SetupLights setupLights = SetupLights.Instance;
		if ((setupLights == null || !setupLights.bakedLighting) || noShadows || !Application.isPlaying) {
			if (lightProbeContribution > 0f) {
				Light fl = numLights > 0 ? comp[0] : null;

				for (int i = 0; i < numLights; i++) {
					if (comp[i].intensity == 1.0f && comp[i].color.a == 0.0f) {
						probeLight = comp[i];
						break;
					}
				}
				if (probeLight == null) {
					if (fl != null) {
						probeLight = fl;
					}
					else {
						probeLight = gameObject.AddComponent<Light>();
					}
				}
				Color probeColor = new Color(m_Color.r, m_Color.g, m_Color.b, 0);

				probeLight.enabled = true;
				probeLight.color = probeColor;
				probeLight.intensity = 1;
				probeLight.bounceIntensity = lightProbeContribution;
				probeLight.range = m_Range;
				probeLight.type = LightType.Point;
				probeLight.cullingMask = 0;
				probeLight.renderMode = LightRenderMode.ForceVertex;
				probeLight.cullingMask = 0;
				probeLight.renderMode = LightRenderMode.ForceVertex;
			}
			else {
				lightProbeContribution = 0f;

				for (int i = 0; i < numLights; i++) {
					if (comp[i].intensity == 1.0f && comp[i].color.a == 0.0f && comp[i].renderMode == LightRenderMode.ForceVertex) {
						if (canDestroy) {
							DestroyImmediate(comp[i]);
						}
						else {
							comp[i].enabled = false;
						}
						break;
					}
				}
			}
		}
		else {
			if (Application.isPlaying) {
				DestroyProbeLight();
			}
		}

		return probeLight;
	}
	public void DestroyShadowMaps() {
		if (shadowRT != null) {
			DestroyImmediate(shadowRT);
		}
		shadowRT = null;
		if (shadowRTReplace != null) {
			DestroyImmediate(shadowRTReplace);
		}
		
		if (dynamicShadowRT != null) {
			DestroyImmediate(dynamicShadowRT);
		}
		dynamicShadowRT = null;
	}
	public void DeleteShadowMaps() {
		if (shadowRT != null) {
			DestroyImmediate(shadowRT);
		}
		shadowRT = null;
		if (shadowRTReplace != null) {
			DestroyImmediate(shadowRTReplace);
		}
		shadowRT = null;
		if (dynamicShadowRT != null) {
			DestroyImmediate(dynamicShadowRT);
		}
		dynamicShadowRT = null;

		forceDynamicRenderNextFrame = true;
	}
	public void UpdateLightSettings() {
        AdvancedLightRenderer.Modified = true;
    }
    void Update() {
		if (shadowRTReplace) {
			if (shadowRT) {
				DestroyImmediate(shadowRT);
			}
			shadowRT = shadowRTReplace;
			shadowRTReplace = null;
			UpdateLightSettings();
		}
	}
	void LateUpdate() {
		if (isUnityLight) {
			if (
				m_IntensityPrev != m_Intensity ||
				m_RangePrev != m_Range ||
				m_ColorPrev.r != m_Color.r || m_ColorPrev.g != m_Color.g || m_ColorPrev.b != m_Color.b || m_ColorPrev.a != m_Color.a
			) {
				DoUnityLight();
			}
			return;
		}
		
		if (!culled) {
			if (useBakedShadowMap && copyShadowMap == null) {
				if ((!useBakedShadowMapLODs && shadowRT == null) || forceStaticRenderNextFrame) {
					RenderShadowMap(shadowRT != null && queuedBakeRenderToReplacement);
				}
			}
			
			if (useBakedShadowMap && forceDynamicRenderNextFrame) {
				RenderDynamicShadowMap(63, true);
				forceDynamicRenderNextFrame = false;
			}

			if (!wontChange) {
				Vector3 pos = transform.position;
				Quaternion rot = transform.rotation;
				bool ch = false;

				if (
					m_IntensityPrev != m_Intensity ||
					m_RangePrev != m_Range ||
					m_SizePrev != m_Size ||
					m_ShadowStrengthPrev != m_ShadowStrength ||
					renderLightObjectPrev != renderLightObject ||
					m_ColorPrev.r != m_Color.r || m_ColorPrev.g != m_Color.g || m_ColorPrev.b != m_Color.b || m_ColorPrev.a != m_Color.a
				) {
					ch = true;
					SetVariables(false);
				}

				if (
					positionPrev.x != pos.x || positionPrev.y != pos.y || positionPrev.z != pos.z || 
					rotationPrev.x != rot.x || rotationPrev.y != rot.y || rotationPrev.z != rot.z || rotationPrev.w != rot.w
				) {
					ch = true;
					SetVariables(true);
				}

				if (ch) {
					RenderBothShadowMaps();
				}
			}
		}
	}

	IEnumerator UpdateDynamicShadowMap() {
		if (dynamicShadowUpdateFrequency != 0) {
			yield return new WaitForSeconds(Random.Range(0, 2f));
		}

        WaitForSeconds wfs = new WaitForSeconds(dynamicShadowUpdateFrequency);

        int drawFace = (cycleDynamicFaceRendering ? (int)ShadowCubemapFace.PositiveX : (int)dynamicMapFaces);

        while (isActiveAndEnabled) {
            if (useDynamicShadowMap) {
                if (drawFace != 0 || (dynamicShadowRenderer && dynamicShadowRenderer.RequiresRender()) ) {
                    RenderDynamicShadowMap(drawFace);
                }
            }
			yield return wfs;
			while (culled) {
				yield return null;
			}
            if (cycleDynamicFaceRendering) {
                int dmf = (int)dynamicMapFaces;
                if (dmf == 0) {
                    drawFace = 0;
                }
                else {
                    do {
                        drawFace <<= 1;
                        if (drawFace > 64) {
                            drawFace = 1;
                        }
                    } while ((dmf & drawFace) != drawFace);
                }
            }
			else {
				drawFace = (int)dynamicMapFaces;
			}
        }
	}

	Color GetLinearColor () {
		return new Color(
			Mathf.GammaToLinearSpace(m_Color.r * m_Intensity),
			Mathf.GammaToLinearSpace(m_Color.g * m_Intensity),
			Mathf.GammaToLinearSpace(m_Color.b * m_Intensity),
			1
		);
	}

	public void SetVariables(bool posRotChanged) {
		Vector3 pos = transform.position;
		Quaternion rot = transform.rotation;

		m_IntensityPrev = m_Intensity;
		if (m_RangePrev != m_Range) {
			m_RangePrev = m_Range;

			if (QualityAllowDynamicRenderersShadows) {
				AdvancedLightDynamicRenderer ald = GetComponent<AdvancedLightDynamicRenderer>();
				if (ald != null && ald.enabled) ald.CreateFrustumMesh();
			}
		}
		m_SizePrev = m_Size;
		m_ShadowStrengthPrev = m_ShadowStrength;
		renderLightObjectPrev = renderLightObject;
		positionPrev.Set(pos.x, pos.y, pos.z);
		rotationPrev.Set(rot.x, rot.y, rot.z, rot.w);
		m_ColorPrev = m_Color;

		colorLinear = GetLinearColor();
		rangeInv = 1.0f / m_Range;
		rangeSqr = m_Range * m_Range;
		rangeSqrInv = 1.0f / rangeSqr;

		rangeDouble = m_Range * 2f;
		projectionMatrix = Matrix4x4.Perspective(90, 1, AdvancedLight.ShadowNearClip, m_Range);
		if (posRotChanged) {
			vec3Cache.x = vec3Cache.y = vec3Cache.z = rangeDouble;
			trs.SetTRS(transform.position, transform.rotation, vec3Cache);
		}
        AdvancedLightRenderer.Modified = true;
	}

	public void ReInitialise() {
		SetVariables(true);
		RenderBothShadowMaps();
	}

	[ContextMenu("Render Shadowmaps")]
	public void RenderBothShadowMaps() {
		if (ShouldRenderStaticMap()) {
			RenderShadowMap();
		}
		if (useDynamicShadowMap) {
			RenderDynamicShadowMap(63, true);
		}
	}

	bool queuedBakeRenderToReplacement = false;
	public void QueueRenderShadowMap(bool toReplacement) {
		queuedBakeRenderToReplacement = toReplacement;
		forceStaticRenderNextFrame = true;
	}

	[ContextMenu("Render Baked Shadowmap")]
	public void RenderShadowMap(bool toReplacement = false) {
		forceStaticRenderNextFrame = false;
		if (AdvancedLightRenderer.NoShadows) {
			return;
		}

		if (!ShouldRenderStaticMap()) {
			return;
		}

		Shader shadowReplacementShader = Shader.Find("Hidden/AdvancedPointLightDepth");
		
		RenderTexture rt;
		if (!toReplacement) rt = shadowRT;
		else rt = shadowRTReplace;
		int smSize = (int)bakedShadowMapSize;
		if (AdvancedLightRenderer.DownscaleShadows > 1) {
			smSize /= AdvancedLightRenderer.DownscaleShadows;
		}
		lastBakedShadowMapSize = smSize;
		if (rt == null || rt.width != smSize) {
			if (rt != null) DestroyImmediate(rt);
			rt = new RenderTexture(smSize, smSize, 0, RenderTextureFormat.RHalf);
			rt.dimension = UnityEngine.Rendering.TextureDimension.Cube;
			rt.isPowerOfTwo = true;
			rt.filterMode = FilterMode.Point;
			rt.useMipMap = false;
			rt.autoGenerateMips = false;
			rt.hideFlags = HideFlags.HideAndDontSave;
			#if UNITY_5_4_0 || UNITY_5_4_OR_NEWER || UNITY_5_5 || UNITY_5_5_OR_NEWERARGBFloat
			rt.depth = 16;
			#endif
			rt.wrapMode = TextureWrapMode.Clamp;
			rt.Create();
		}

		Camera cam = GetComponent<Camera>();
		if (!cam) cam = gameObject.AddComponent<Camera>();
		cam.farClipPlane = m_Range;
		cam.nearClipPlane = AdvancedLight.ShadowNearClip;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = new Color(1f, 1f, 1f, 1f);
		cam.SetReplacementShader(shadowReplacementShader, "");
		cam.allowHDR = true;
		cam.renderingPath = RenderingPath.VertexLit;
		cam.useOcclusionCulling = false;
		cam.enabled = false;
		cam.cullingMask = staticRenderMask;

		Vector3 pos = transform.position;
		vec43Cache.x = pos.x;
		vec43Cache.y = pos.y;
		vec43Cache.z = pos.z;
		vec43Cache.w = 1f / m_Range;
		Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
		Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, useShadowBias);

		IsRenderingShadowMap = true;
		IsRenderingBakedShadowMap = true;
		if (bakedMapFaces != (AdvancedLight.ShadowCubemapFace.PositiveX
							| AdvancedLight.ShadowCubemapFace.NegativeX
							| AdvancedLight.ShadowCubemapFace.PositiveY
							| AdvancedLight.ShadowCubemapFace.NegativeY
							| AdvancedLight.ShadowCubemapFace.PositiveZ
							| AdvancedLight.ShadowCubemapFace.NegativeZ)) {
			cam.cullingMask = -1;
			cam.SetReplacementShader(Shader.Find("Hidden/AdvancedPointLightFakeFarClip"), "");
			#if UNITY_2018_1_OR_NEWER
			cam.RenderToCubemap(rt, ~(int)bakedMapFaces);
			#else
			cam.RenderToCubemap(rt, ~((int)bakedMapFaces - (1 << 6)));
			#endif
			cam.cullingMask = staticRenderMask;
			cam.SetReplacementShader(shadowReplacementShader, "");
		}
		cam.RenderToCubemap(rt, (int)bakedMapFaces);
		IsRenderingBakedShadowMap = false;
		IsRenderingShadowMap = false;

		if (!toReplacement) {
			shadowRT = rt;
		}
		else {
			shadowRTReplace = rt;
		}
		if (cam) {
			DestroyImmediate(cam);
		}
		cam = null;
        UpdateLightSettings();

		if (toReplacement) {
			RenderDynamicShadowMap(63, true);
		}
	}

	Camera SetupDynamicShadowCamera() {
		Shader depthCombine = Shader.Find("Hidden/AdvancedPointLightDepthCombine");
		
		Camera cam = GetComponent<Camera>();
		if (!cam) cam = gameObject.AddComponent<Camera>();
		cam.farClipPlane = m_Range;
		cam.nearClipPlane = AdvancedLight.ShadowNearClip;
		cam.clearFlags = CameraClearFlags.Skybox;
		cam.backgroundColor = new Color(1f, 1f, 1f, 1f);
		cam.SetReplacementShader(depthCombine, "");
		cam.allowHDR = true;
		cam.renderingPath = RenderingPath.VertexLit;
		cam.useOcclusionCulling = false;
		cam.enabled = false;
		cam.cullingMask = dynamicRenderMask | (1 << 4);
        return cam;
	}

	CommandBuffer dynamicShadowsCBuffer;

	[ContextMenu("Render Dynamic Shadowmap")]
    public void RenderDynamicShadowMap(int renderFaces, bool forceFullRender = false) {
        if (AdvancedLightRenderer.NoShadows || !useDynamicShadowMap || !QualityAllowDynamicShadows 
              || ((!QualityAllowDynamicSpecificShadows && !QualityAllowDynamicRenderersShadows) 
              || (!QualityAllowDynamicRenderersShadows && (drawSpecificRenderers != null && drawSpecificRenderers.Length == 0)))) {
            return;
        }

        int smSize = (int)dynamicShadowMapSize;
		if (AdvancedLightRenderer.DownscaleShadows > 1) {
			smSize /= AdvancedLightRenderer.DownscaleShadows;
		}
		if (useBakedShadowMap) {
			smSize = lastBakedShadowMapSize;
		}

		if (dynamicShadowRT == null || dynamicShadowRT.width != smSize) {
			if (dynamicShadowRT != null) DestroyImmediate(dynamicShadowRT);

	        dynamicShadowRT = new RenderTexture(smSize, smSize, 0, RenderTextureFormat.RHalf);
	        dynamicShadowRT.dimension = UnityEngine.Rendering.TextureDimension.Cube;
	        dynamicShadowRT.isPowerOfTwo = true;
	        dynamicShadowRT.filterMode = FilterMode.Point;
	        dynamicShadowRT.useMipMap = false;
	        dynamicShadowRT.autoGenerateMips = false;
	        dynamicShadowRT.hideFlags = HideFlags.HideAndDontSave;
	        dynamicShadowRT.wrapMode = TextureWrapMode.Clamp;
			 #if UNITY_5_4_0 || UNITY_5_4_OR_NEWER || UNITY_5_5 || UNITY_5_5_OR_NEWERARGBFloat
			dynamicShadowRT.depth = 16;
			#endif
	        dynamicShadowRT.Create();
        }

        Vector3 pos = transform.position;
		vec43Cache.x = pos.x;
		vec43Cache.y = pos.y;
		vec43Cache.z = pos.z;
		vec43Cache.w = 1f / (m_Range + 0.45f);
		Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange, vec43Cache);
		Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, useShadowBias);
		Shader.SetGlobalTexture(ShaderParam_AdvLightBakedShadowMap, StaticShadowMap);

		IsRenderingShadowMap = true;
		IsRenderingDynamicShadowMap = true;

		bool renderersInSphere = (QualityAllowDynamicRenderersShadows && dynamicShadowRenderer && dynamicShadowRenderer.RequiresRender());
        bool drawSpecific = (drawSpecificRenderers != null && drawSpecificRenderers.Length != 0);
        if (forceFullRender || renderersInSphere || drawSpecific) {

			int numSpecifics = drawSpecificRenderers == null ? 0 : drawSpecificRenderers.Length;
			bool drawFullRenderers = forceFullRender || renderersInSphere;

			if (!forceFullRender && QualityPerformChangeChecksOnSpecifics) {
				if (!drawFullRenderers) {
					for (int i = 0; i < numSpecifics; i++) {
						if (drawSpecificRenderers[i]) {
							Transform rendt = drawSpecificRenderers[i].transform;
							Vector3 rendPos = rendt.position;
							Quaternion rendRot = rendt.rotation;
							int i7 = i*7;
							if (
								drawSpecificRenderersPosRot[i7 + 0] != rendPos.x ||
								drawSpecificRenderersPosRot[i7 + 1] != rendPos.y ||
								drawSpecificRenderersPosRot[i7 + 2] != rendPos.z ||
								drawSpecificRenderersPosRot[i7 + 3] != rendRot.x ||
								drawSpecificRenderersPosRot[i7 + 4] != rendRot.y ||
								drawSpecificRenderersPosRot[i7 + 5] != rendRot.z ||
								drawSpecificRenderersPosRot[i7 + 6] != rendRot.w
							) {
								drawFullRenderers = true;
								drawSpecificRenderersPosRot[i7 + 0] = rendPos.x;
								drawSpecificRenderersPosRot[i7 + 1] = rendPos.y;
								drawSpecificRenderersPosRot[i7 + 2] = rendPos.z;
								drawSpecificRenderersPosRot[i7 + 3] = rendRot.x;
								drawSpecificRenderersPosRot[i7 + 4] = rendRot.y;
								drawSpecificRenderersPosRot[i7 + 5] = rendRot.z;
								drawSpecificRenderersPosRot[i7 + 6] = rendRot.w;
							}
						}
					}
				}
				else {
					drawFullRenderers = true;
				}
			}
			else {
				drawFullRenderers = true;
			}
            
			if (drawFullRenderers) {
				if (dynamicShadowsCBuffer == null) {
					dynamicShadowsCBuffer = new CommandBuffer();
				}
				Mesh mesh = AdvancedLightRenderer.GlobalSphereMesh;
				RenderTexture tempActive = RenderTexture.active;
				GL.Begin(GL.TRIANGLES);
				GL.PushMatrix();
				GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(projectionMatrix, true));
				for (int i = 0; i < 6; i++) {
					int faceBit = (1 << i);
					bool drawFace = (renderFaces & faceBit) == faceBit;
					if (drawFace || (renderersInSphere && dynamicShadowRenderer.overrideLightsDynamicFaceList && dynamicShadowRenderer.FaceRequiresRender(i))) {
						dynamicShadowsCBuffer.Clear();
						Graphics.SetRenderTarget(dynamicShadowRT, 0, (CubemapFace)i);
						GL.Clear(true, false, Color.black);

						Matrix4x4 inverted = Matrix4x4.TRS(pos, FaceRotations[i], Vec3One).inverse;
						GL.modelview = ViewCorrectionMatrix * inverted;

						if (mesh) {
							vec3Cache.x = m_Range * 1.9f;
							vec3Cache.y = vec3Cache.x;
							vec3Cache.z = vec3Cache.x;
							dynamicShadowsCBuffer.DrawMesh(mesh, Matrix4x4.TRS(pos, QuaternionIdentity, vec3Cache), copyStaticDepthMat);
						}

						if (forceFullRender || (QualityAllowDynamicSpecificShadows & drawFace)) {
							for (int j = 0; j < numSpecifics; j++) {
								if (drawSpecificRenderers[j]) {
									if (useCustomMeshesForSpecificRenderers) {
										dynamicShadowsCBuffer.DrawMesh(drawSpecificRenderersCustomMeshes[j], drawSpecificRenderers[j].transform.localToWorldMatrix, dynDepthMat);
									}
									else {
										MeshFilter mf = drawSpecificRenderers[j].GetComponent<MeshFilter>();
										if (mf) {
											Mesh sm = mf.sharedMesh;
											if (sm) {
												dynamicShadowsCBuffer.DrawMesh(sm, drawSpecificRenderers[j].transform.localToWorldMatrix, dynDepthMat);
											}
										}
									}
								}
							}
						}
						
						if (!forceFullRender) {
							if (renderersInSphere) {
								if (drawFace || dynamicShadowRenderer.overrideLightsDynamicFaceList) {
									System.Collections.Generic.List<MeshFilter> renderers = dynamicShadowRenderer.renderersInDirections[i];
									int numRenderers = renderers.Count;
									for (int j = 0; j < numRenderers; j++) {
										MeshFilter ren = renderers[j];
										if (ren == null) {
											renderers.RemoveAt(j);
											j--;
											numRenderers--;
											continue;
										}
										Mesh sm = ren.sharedMesh;
										if (sm) {
											dynamicShadowsCBuffer.DrawMesh(sm, ren.transform.localToWorldMatrix, dynDepthMat);
										}
									}
									if (dynamicShadowRenderer.drawRendersInNeighbouringFaces) {
										for (int n = 0; n < 4; n++) {
											renderers = dynamicShadowRenderer.renderersInDirections[NeighbouringFaces[i][n]];
											numRenderers = renderers.Count;
											for (int j = 0; j < numRenderers; j++) {
												MeshFilter ren = renderers[j];
												if (ren == null) {
													renderers.RemoveAt(j);
													j--;
													numRenderers--;
													continue;
												}
												Mesh sm = ren.sharedMesh;
												if (sm) {
													dynamicShadowsCBuffer.DrawMesh(sm, ren.transform.localToWorldMatrix, dynDepthMat);
												}
											}
										}
									}
								}
							}
						}

						Graphics.ExecuteCommandBuffer(dynamicShadowsCBuffer);
					}
				}
				RenderTexture.active = tempActive;
				GL.PopMatrix();
				GL.End();
				UpdateLightSettings();
			}
			if (renderersInSphere) {
				dynamicShadowRenderer.PostShadowRender();
			}
		}

		IsRenderingDynamicShadowMap = false;
		IsRenderingShadowMap = false;
	}
	public void OnDrawGizmosSelected() {
		Gizmos.color = m_Color;
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawWireSphere(transform.position, m_Size);
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawWireSphere(transform.position, m_Range);
	}
    
    [System.NonSerialized]
    public AdvancedLightDynamicRenderer dynamicShadowRenderer;

	Material dynDepthMat;
	Material copyStaticDepthMat;
}

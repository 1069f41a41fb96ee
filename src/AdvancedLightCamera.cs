/*
 * Hooks one camera into the light renderer. On enable it registers the camera with
 * AdvancedLightRenderer and, when culling is on, builds a CullingGroup with one bounding sphere
 * slot for each allowed light. Update copies light positions and ranges into those spheres
 * whenever the renderer is marked modified. The group's visibility and distance-band events go to
 * SetLightVisibility, and the renderer's LateUpdate calls IsLightVisible with its light index, so
 * sphere i and light i must be the same light.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class AdvancedLightCamera : MonoBehaviour
{
	private const int DefaultNumBoundingSpheres = 100;
	
	public bool cullLights = true;
	public bool canDrawLightShapes = false;
	
	private CullingGroup cullingGroup;
	private BoundingSphere[] boundingSpheres;
	private bool cleanedUp = false;
	private int numBoundingSpheres;
	
	public const int NumLODBands = 4;
	private static float[] LightLODBands = new float[]{ 10, 20, 35, 100, 120 };

	void OnEnable()
	{
		Init ();
	}

	/// <summary>
	/// Clears the teardown flag so a later disable cleans up again; the culling group is built only
	/// if a renderer instance exists at this moment.
	/// </summary>
	void Init()
	{
		cleanedUp = false;

		Level level = FindObjectOfType<Level>();
		if (level)
		{
			cullLights = level.cullLights;
		}

		AdvancedLightRenderer.AddAdvancedLightCamera(GetComponent<Camera>(), this);

		GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);

		if(cullLights && AdvancedLightRenderer.Instance != null)
		{
			cullingGroup = new CullingGroup();
			
			// to stop culling groups from causing mem alloc each frame
			if (Application.isPlaying && GameManager.IsUGC) AdvancedLightRenderer.Instance.maxLightCount = 786;

			// The array is sized once here and Update caps its count at this value, so lights past
			// it never get a sphere and IsLightVisible reports them visible.
			int numBounds = AdvancedLightRenderer.Instance.maxLightCount;
			boundingSpheres = new BoundingSphere[numBounds];

			for (int i = 0; i < numBounds; ++i)
			{
				boundingSpheres[i] = new BoundingSphere();
			}

			cullingGroup.SetBoundingSpheres(boundingSpheres);
			// Four band edges give distance bands 0 to 4, the same numbering that
			// GetLightLODBandFromPosition returns.
			cullingGroup.SetBoundingDistances(new float[]{LightLODBands[0], LightLODBands[1], LightLODBands[2], LightLODBands[3]});
			// Starts with one default sphere until Update has light data; numBoundingSpheres
			// mirrors the active count for IsLightVisible.
			cullingGroup.SetBoundingSphereCount(1);
			numBoundingSpheres = 1;
			cullingGroup.SetDistanceReferencePoint(transform);
			cullingGroup.targetCamera = GetComponent<Camera>();
			cullingGroup.onStateChanged = CullingGroupStateChanged;
		}
	}

	void OnDisable()
	{
		CleanedUp ();
	}

	void OnDestroy()
	{
		CleanedUp ();
	}

	void CleanedUp()
	{
		// Reached from both OnDisable and OnDestroy; the flag stops the camera removal and
		// callback unregistering from running twice.
		if (!cleanedUp)
		{
			cleanedUp = true;

			GraphicsManager.UnregisterResolutionChangedCallback(ResolutionChanged);

			AdvancedLightRenderer.RemoveAdvancedLightCamera(GetComponent<Camera>());
			if (cullingGroup != null)
			{
				cullingGroup.Dispose();
			}
		}
	}
	
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ResolutionChanged(int width, int height)
	{
	}
	
	void Update()
	{
		if (AdvancedLightRenderer.Instance != null && cullLights && AdvancedLightRenderer.Modified && cullingGroup != null)
		{
			int count = Mathf.Min(AdvancedLightRenderer.NumLights,AdvancedLightRenderer.Instance.maxLightCount);
			for (int i=0; i<count; ++i)
			{
				AdvancedLight light = AdvancedLightRenderer.GetLight(i);
				boundingSpheres[i].position = light.transform.position;
				boundingSpheres[i].radius = light.m_Range;
			}
			
			cullingGroup.SetBoundingSphereCount(count);
			numBoundingSpheres = count;
		}
	}

	public void CullingGroupStateChanged(CullingGroupEvent sphere)
	{
		AdvancedLightRenderer.Instance.SetLightVisibility(sphere.index, sphere.previousDistance, sphere.currentDistance, sphere.isVisible);
		AdvancedLightRenderer.Modified = true;
	}
	
	//the cameras need to know in advance which lights are going to be rendered
	public bool IsLightVisible(int lightIndex)
	{
		// Lights outside the culling data count as visible: with culling off, or with only one
		// sphere set, index 3 returns true without asking the group.
		if (cullLights == false || numBoundingSpheres <= lightIndex)
		{
			return true;
		}
		return cullingGroup.IsVisible(lightIndex);
	}

	public static int GetLightLODBandFromPosition(Vector3 position)
	{
		Camera camera = Camera.main;
		if (camera != null)
		{
			// Example: at 25 units the 10 and 20 edges fail and 35 passes, giving band 2; 100 or
			// more gives band 4.
			float distance = PrideTor.Distance(position, camera.transform.position);
			if (distance < LightLODBands[0]) return 0;
			if (distance < LightLODBands[1]) return 1;
			if (distance < LightLODBands[2]) return 2;
			if (distance < LightLODBands[3]) return 3;
			return 4;
		}
		return 0;
	}
}

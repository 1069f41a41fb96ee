/*
 * Holds one set of four-wave parameters in static fields so any code can sample the ocean height
 * without a reference to a scene object. Init copies the values of the first OceanWaterManager
 * found in the scene into those statics, and until it runs the built-in defaults are used. YOffset
 * sums four sine waves at a point and time from whatever the statics hold at that moment. Clearing
 * Instance on destroy lets the next Init search the scene again and reload its values.
 */
using UnityEngine;

public class OceanWaterManager : MonoBehaviour
{
    // Shader Props
    public static Vector4 GAmplitude = new Vector4(0.3f, 0.35f, 0.25f, 0.25f);
    public static Vector4 GFrequency = new Vector4(1.3f, 1.35f, 1.25f, 1.25f);
    public static Vector4 GSteepness = new Vector4(1f, 1f, 1f, 1f);
    public static Vector4 GSpeed = new Vector4(1.2f, 1.375f, 1.1f, 1.5f);
    public static Vector4 GDirectionAB = new Vector4(.3f, .85f, .85f, 2.5f);
    public static Vector4 GDirectionCD = new Vector4(.1f, .9f, .5f, .5f);

    public Vector4 _GAmplitude = new Vector4(0.3115f, 0.105f, 0.042f, 0.056f);
    public Vector4 _GFrequency = new Vector4(0.612f, 0.833f, 4.182f, 3.859f);
    public Vector4 _GSteepness = new Vector4(1f, 1f, 1f, 1f);
    public Vector4 _GSpeed = new Vector4(1.38f, 3.78f, 0.4f, 2.2f);
    public Vector4 _GDirectionAB = new Vector4(-0.05f, 0.95f, 0.14f, 0.86f);
    public Vector4 _GDirectionCD = new Vector4(-0.25f, 0.75f, 0.7f, 0.75f);

    public static OceanWaterManager Instance = null;

    private void Awake()
    {
        Init();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Does its work only while Instance is null, so repeated calls from every ocean's Awake cost
    /// at most one scene search until the manager is destroyed.
    /// </summary>
    public static void Init()
    {
        if (Instance == null)
        {
            Instance = GameObject.FindObjectOfType<OceanWaterManager>();

            GAmplitude = Instance._GAmplitude;
            GFrequency = Instance._GFrequency;
            GSteepness = Instance._GSteepness;
            GSpeed = Instance._GSpeed;
            GDirectionAB = Instance._GDirectionAB;
            GDirectionCD = Instance._GDirectionCD;
        }
    }

    /// <summary>
    /// Each wave's phase is its frequency times the dot product of its direction with (x, z), plus
    /// its speed times time. GDirectionAB holds waves one and two as (x, y) and (z, w), and
    /// GDirectionCD holds waves three and four. At x = z = 0 and time = 0 every sine is 0, so the
    /// height is 0. GSteepness plays no part here.
    /// </summary>
    public static float YOffset(float x, float z, float time)
    {
        // pre-compute some things
        float kAB = GFrequency.x * (GDirectionAB.x * x + GDirectionAB.y * z);
        float aAB = GFrequency.y * (GDirectionAB.z * x + GDirectionAB.w * z);
        float kCD = GFrequency.z * (GDirectionCD.x * x + GDirectionCD.y * z);
        float aCD = GFrequency.w * (GDirectionCD.z * x + GDirectionCD.w * z);
        float stAB = GSpeed.x * time;
        float stAB2 = GSpeed.y * time;
        float stCD = GSpeed.z * time;
        float stCD2 = GSpeed.w * time;
        float sinAB = Mathf.Sin(kAB + stAB);
        float sinAB2 = Mathf.Sin(aAB + stAB2);
        float sinCD = Mathf.Sin(kCD + stCD);
        float sinCD2 = Mathf.Sin(aCD + stCD2);
        return sinAB * GAmplitude.x + sinAB2 * GAmplitude.y + sinCD * GAmplitude.z + sinCD2 * GAmplitude.w;
    }
}

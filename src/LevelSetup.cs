/*
 * Holds per-level settings and exposes the current instance through a static field. In Awake it
 * copies the default surface type to a static field and applies the shadow distance to
 * QualitySettings. OnDestroy clears Instance only, so DefaultSurfaceType keeps its last value.
 */
using UnityEngine;

public class LevelSetup : MonoBehaviour
{
    public bool levelControlledFog;
    public float heightFog;
    public EntityManager.ImpactEffect defaultImpactEffect;
    public bool overrideEnemyMaterials = true;
    public bool cantJump;
    public bool useGlobalFog = true;
    public float shadowDistance = 50;
    public SoundSurface.SurfaceType defaultSurfaceType;
    public static SoundSurface.SurfaceType DefaultSurfaceType;
    public float BerserkBlendAmount = 1f;

    public static LevelSetup Instance;

    void Awake()
    {
        Instance = this;
        DefaultSurfaceType = defaultSurfaceType;
        QualitySettings.shadowDistance = shadowDistance;
    }

    void OnDestroy()
    {
        Instance = null;
    }
}

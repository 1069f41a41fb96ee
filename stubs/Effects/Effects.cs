// Stand-ins for visual-effect assets the game's scripts name: KriptoFX Realistic Effects scripts (RFX1_*, RFX4_*,
// EffectSettings, CollisionInfo), SSMS global fog (SSMS.SSMSGlobalFog), the volumetric-objects package (BoxVolume,
// SphereVolume) and Unity's deferred custom-light sample (CustomLight); plus placeholders for namespaces the game only
// imports (HighlightPlus, Kino, Valve.VR, AdvancedCullingSystem.StaticEvents). Plain components that hold the values
// set on them; they draw, move and push nothing.
using System;
using UnityEngine;

public partial class RFX4_TransformMotion : MonoBehaviour
{
    public float Distance;
}

public partial class RFX4_PhysicsForceCurves : MonoBehaviour
{
    public float ForceMultiplier;
    public float ForceRadius;
    public bool affectWeapons;
}

public partial class RFX4_ShaderColorGradient : MonoBehaviour { }

public partial class RFX1_AudioVolumeCurves : MonoBehaviour
{
    public AnimationCurve AudioCurve;
    public float GraphTimeMultiplier;
    public void Restart() { }
}

public partial class EffectSettings : MonoBehaviour
{
    public bool IsVisible;
    public GameObject Target;
}

public partial class CollisionInfo : EventArgs
{
    public RaycastHit Hit;
}

public partial class BoxVolume : MonoBehaviour
{
    public Color volumeColor;
}

public partial class SphereVolume : MonoBehaviour
{
    public Color volumeColor;
}

public partial class CustomLight : MonoBehaviour { }

namespace SSMS
{
    public partial class SSMSGlobalFog : MonoBehaviour
    {
        public bool heightFog;
        public float height;
    }
}

namespace HighlightPlus { internal static class HighlightPlusPlaceholder { } }
namespace Kino { internal static class KinoPlaceholder { } }
namespace Valve.VR { internal static class ValveVRPlaceholder { } }
namespace AdvancedCullingSystem.StaticEvents { internal static class StaticEventsPlaceholder { } }

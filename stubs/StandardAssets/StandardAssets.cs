// Stand-in for Unity's Standard Assets (UnityStandardAssets.Utility: FOVKick, CurveControlledBob, LerpControlledBob;
// UnityStandardAssets.CinematicEffects: AntiAliasing, SMAA, FXAA): plain classes that hold the values set on them.
// No head bob or field-of-view kick is applied (DoHeadBob gives the camera's resting position, Offset 0), and nothing is drawn.
using System;
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    [Serializable]
    public partial class FOVKick
    {
        public Camera Camera;
        public float originalFov;
        public void Setup(Camera camera)
        {
            Camera = camera;
            if (camera != null) originalFov = camera.fieldOfView;
        }
    }

    [Serializable]
    public partial class CurveControlledBob
    {
        public Camera Camera;
        public float BobBaseInterval;
        public Vector3 OriginalCameraPosition;
        public void Setup(Camera camera, float bobBaseInterval)
        {
            Camera = camera;
            BobBaseInterval = bobBaseInterval;
            if (camera != null) OriginalCameraPosition = camera.transform.localPosition;
        }
        public Vector3 DoHeadBob(float speed) => OriginalCameraPosition;
    }

    [Serializable]
    public partial class LerpControlledBob
    {
        public float Offset() => 0f;
        public IEnumerator DoBobCycle() { yield break; }
    }
}

namespace UnityStandardAssets.CinematicEffects
{
    public interface IAntiAliasing { }

    public partial class SMAA : IAntiAliasing
    {
        [Serializable]
        public struct TemporalSettings
        {
            public bool enabled;
        }

        public TemporalSettings temporal;
    }

    public partial class FXAA : IAntiAliasing { }

    public partial class AntiAliasing : MonoBehaviour
    {
        public enum Method { Smaa, Fxaa }

        public Method method;
        readonly SMAA smaa = new SMAA();
        readonly FXAA fxaa = new FXAA();
        public IAntiAliasing current => method == Method.Smaa ? smaa : fxaa;
    }
}

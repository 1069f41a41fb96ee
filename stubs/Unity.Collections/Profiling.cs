// Stand-in for the Unity engine (UnityEngine.Profiling, UnityEngine.AI): memory figures from the .NET runtime, navmesh components that hold their values; written from the game's calls.
using System;

namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false));
        public static long GetTotalUnusedReservedMemoryLong() => GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong();
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public partial class NavMeshObstacle : Behaviour
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public partial class OffMeshLink : Behaviour
    {
        public bool biDirectional { get; set; } = true;
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
    }

    // There is no navmesh: a destination is kept but the agent never moves.
    public partial class NavMeshAgent : Behaviour
    {
        public Vector3 destination { get; set; }
        public bool SetDestination(Vector3 target) { destination = target; return false; }
    }
}

// Stand-in for the A* Pathfinding Project's components (Seeker, RichAI, RVO, navmesh cuts, links):
// paths are straight lines; an agent moves toward its target at its set speed, either in its own
// Update (Time.deltaTime) or, once the game drives it, in DoUpdate/DoUpdateEnd.
using System;
using System.Collections.Generic;
using Pathfinding.RVO;
using UnityEngine;

namespace Pathfinding
{
    public partial class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;
        Path current;

        public Path StartPath(Vector3 start, Vector3 end) => StartPath(start, end, null);

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            ABPath p = ABPath.Construct(start, end);
            current = p;
            p.callback = path => { pathCallback?.Invoke(path); callback?.Invoke(path); };
            // Both callbacks run before StartPath returns, because the stub's AstarPath.StartPath
            // completes the path at once. In the A* Pathfinding Project, the path is queued and
            // the callbacks come later.
            AstarPath.StartPath(p);
            return p;
        }

        public Path GetCurrentPath() => current;
        public void ReleaseClaimedPath() { current = null; }
    }

    public partial class RichSpecial { public Transform first, second; }

    public partial class RichAI : MonoBehaviour
    {
        public static float MostRecentTime;

        public float maxSpeed = 1f, rotationSpeed = 360f, endReachedDistance = 0.01f;
        public bool useTargetPosition, useForcedVelocity, applyGravity = true, tempNoGravity;
        public bool raycastingForGroundPlacement = true, slowWhenNotFacingTarget = true;
        public Vector3 targetPosition, forcedVelocity, impactForceDirection;
        public float impactForceMagnitude;
        public TNet.TNObject tnObject;

        readonly List<Vector3> path = new List<Vector3>();
        int next;
        Vector3 velocity, stepPosition;
        Quaternion stepRotation;
        bool drivenByGame, stepPending;

        public bool hasPath => path.Count > 0;
        /// <summary>
        /// These are fixed values here, because paths finish at once and links are never traversed.
        /// The A* Pathfinding Project's RichAI reports its real state.
        /// </summary>
        public bool WaitingForPathCalc => false;
        public bool TraversingLink => false;
        public bool traversingSpecialPath => false;
        public RichSpecial currentLink => null;
        public Vector3 Velocity => velocity;

        public float remainingDistance
        {
            get
            {
                if (path.Count == 0) return 0f;
                Vector3 p = transform.localPosition;
                float d = 0f;
                for (int i = next; i < path.Count; p = path[i], i++) d += (path[i] - p).magnitude;
                return d;
            }
        }

        public void UpdatePath(Vector3 start)
        {
            if (!useTargetPosition) return;
            ABPath p = ABPath.Construct(start, targetPosition);
            AstarPath.StartPath(p);
            path.Clear();
            path.AddRange(p.vectorPath);
            next = 1;
        }

        public void ClearPath() { path.Clear(); next = 0; velocity = Vector3.zero; }
        public void CompleteLinkTraversal() { }

        public void DoUpdate(float deltaTime, Vector3 position, Quaternion rotation, Vector3 forward, float frameCount)
        {
            drivenByGame = true;
            if (!enabled) return;
            Step(deltaTime, position, rotation);
            stepPending = true;
        }

        public void DoUpdateEnd(float deltaTime)
        {
            if (!stepPending) return;
            stepPending = false;
            transform.localPosition = stepPosition;
            transform.localRotation = stepRotation;
        }

        void Update()
        {
            if (drivenByGame) return;
            Step(Time.deltaTime, transform.localPosition, transform.localRotation);
            transform.localPosition = stepPosition;
            transform.localRotation = stepRotation;
        }

        void Step(float dt, Vector3 position, Quaternion rotation)
        {
            velocity = Vector3.zero;
            if (useForcedVelocity) velocity = forcedVelocity;
            else
            {
                while (next < path.Count - 1 && (path[next] - position).magnitude <= endReachedDistance) next++;
                if (next < path.Count && dt > 0f)
                {
                    Vector3 to = path[next] - position;
                    float dist = to.magnitude;
                    if (dist > endReachedDistance) velocity = to / dist * Mathf.Min(maxSpeed, dist / dt);
                }
            }
            stepPosition = position + velocity * dt;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            stepRotation = flat.sqrMagnitude > 1e-8f ? Quaternion.RotateTowards(rotation, Quaternion.LookRotation(flat, Vector3.up), rotationSpeed * dt) : rotation;
            RVOController rvo = GetComponent<RVOController>();
            if (rvo != null) rvo.hostVelocity = velocity;
        }
    }

    public partial class TileHandlerHelper : MonoBehaviour
    {
        public float updateInterval;
        /// <summary>
        /// Empty here, so pending navmesh cuts are never applied. In the A* Pathfinding Project,
        /// this applies them at once.
        /// </summary>
        public void ForceUpdate() { }
    }

    public partial class NavmeshCut : MonoBehaviour { }

    public abstract partial class GraphModifier : MonoBehaviour
    {
        public enum EventType { PostScan, PreScan, LatePostScan, PreUpdate, PostUpdate, PostCacheLoad }
        public static void TriggerEvent(EventType type) { }
    }

    public partial class NodeLink2 : GraphModifier
    {
        public Transform end;
        public bool oneWay;
    }
}

namespace Pathfinding.RVO
{
    public partial class RVOController : MonoBehaviour
    {
        public float radius = 0.5f, maxSpeed = 10f, neighbourDist = 10f;
        public bool locked, doAvoidance = true, enableRotation = true;
        public TNet.TNObject tnObject;
        public Vector3 hostVelocity { get; internal set; }
        public Vector3 lastFramePosition { get; private set; }

        public void Teleport(Vector3 position)
        {
            transform.localPosition = position;
            lastFramePosition = position;
            hostVelocity = Vector3.zero;
        }

        public void DoUpdate() { lastFramePosition = transform.localPosition; }
        public static void ClearStatic() { }
    }

    public partial interface IAgent
    {
        Vector3 Position { get; }
        void Teleport(Vector3 position);
        float AgentTimeHorizon { get; set; }
        float ObstacleTimeHorizon { get; set; }
        float Height { get; set; }
        float Radius { get; set; }
        float MaxSpeed { get; set; }
        float NeighbourDist { get; set; }
        int MaxNeighbours { get; set; }
        bool Locked { get; set; }
        bool Disabled { get; set; }
        bool DebugDraw { get; set; }
        Vector3 DesiredVelocity { get; set; }
    }

    public partial class Simulator
    {
        readonly List<IAgent> agents = new List<IAgent>();

        sealed class Agent : IAgent
        {
            public Vector3 Position { get; set; }
            public void Teleport(Vector3 position) => Position = position;
            public float AgentTimeHorizon { get; set; } = 2f;
            public float ObstacleTimeHorizon { get; set; } = 2f;
            public float Height { get; set; } = 1f;
            public float Radius { get; set; } = 0.5f;
            public float MaxSpeed { get; set; } = 10f;
            public float NeighbourDist { get; set; } = 10f;
            public int MaxNeighbours { get; set; } = 10;
            public bool Locked { get; set; }
            public bool Disabled { get; set; }
            public bool DebugDraw { get; set; }
            public Vector3 DesiredVelocity { get; set; }
        }

        /// <summary>
        /// Agents are only stored here, and nothing moves them or computes their velocities. The A*
        /// Pathfinding Project's Simulator steps its agents every update.
        /// </summary>
        public IAgent AddAgent(Vector3 position) { IAgent a = new Agent { Position = position }; lock (agents) agents.Add(a); return a; }
        public void RemoveAgent(IAgent agent) { lock (agents) agents.Remove(agent); }
    }

    public partial class RVOSimulator : MonoBehaviour
    {
        Simulator simulator;
        public Simulator GetSimulator() => simulator ??= new Simulator();
    }

    // An obstacle builds its outline when enabled (CreateObstacles calls AddObstacle) and drops it when disabled.
    public abstract partial class RVOObstacle : MonoBehaviour
    {
        protected readonly List<Vector3[]> addedObstacles = new List<Vector3[]>();
        protected abstract bool StaticObstacle { get; }
        protected abstract bool ExecuteInEditor { get; }
        protected abstract bool LocalCoordinates { get; }
        protected abstract float Height { get; }
        protected abstract bool AreGizmosDirty();
        protected abstract void CreateObstacles();

        /// <summary>
        /// The height is ignored and the outline is only kept in the list. No obstacle reaches a
        /// simulator, unlike in the A* Pathfinding Project.
        /// </summary>
        protected void AddObstacle(Vector3[] vertices, float height) { addedObstacles.Add((Vector3[])vertices.Clone()); }

        void OnEnable() { addedObstacles.Clear(); CreateObstacles(); }
        void OnDisable() { addedObstacles.Clear(); }
    }
}

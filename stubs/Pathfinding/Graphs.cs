// Stand-in for the A* Pathfinding Project (AstarPath, graphs, nodes, paths): there is no navmesh data.
// Scans and graph updates complete and change nothing, a path is a straight line from start to end,
// and the nearest point on a graph is the query point itself.
using System;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.Serialization;
using UnityEngine;

public partial class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public static bool PerformingASyncScan => false;
    public static float AsyncScanProgress { get; private set; }

    public NavGraph[] graphs = { new RecastGraph() };
    public GraphDebugMode debugMode;
    public float debugFloor, debugRoof = 20000f;
    public PathHandler debugPathData => null;
    public bool isScanning { get; private set; }
    public AstarData astarData => data ??= new AstarData(this);
    AstarData data;

    void Awake() { active = this; }
    void OnDestroy() { if (active == this) active = null; }

    /// <summary>
    /// Only the progress value changes here, and no graph is scanned. The A* Pathfinding Project
    /// rebuilds every graph's nodes.
    /// </summary>
    public void Scan() { AsyncScanProgress = 1f; }
    public void ScanAsync() { AsyncScanProgress = 1f; }
    public void UpdateGraphs(GraphUpdateObject ob) { }
    public void FlushGraphUpdates() { }
    public void FlushWorkItems() { }
    public void FloodFill() { }
    public void BlockUntilPathQueueBlocked() { }
    public void ClearAllTiles() { }

    /// <summary>
    /// The path is computed on the calling thread before this returns, and pushToFront has no
    /// effect because there is no queue. The A* Pathfinding Project queues paths and computes them
    /// later.
    /// </summary>
    public static void StartPath(Path path, bool pushToFront = false) => path.Complete();
    public static void WaitForPath(Path path) { }
}

namespace Pathfinding
{
    public enum GraphDebugMode { Areas, G, H, F, Penalty, Connections, Tags }
    public delegate void OnPathDelegate(Path p);

    public partial struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;
        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static explicit operator Vector3(Int3 p) => new Vector3(p.x / (float)Precision, p.y / (float)Precision, p.z / (float)Precision);
        public static explicit operator Int3(Vector3 p) => new Int3((int)Math.Round(p.x * Precision), (int)Math.Round(p.y * Precision), (int)Math.Round(p.z * Precision));
        public static Int3 operator -(Int3 a, Int3 b) => new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Int3 operator +(Int3 a, Int3 b) => new Int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(Int3 a, Int3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Int3 a, Int3 b) => !(a == b);
        public override bool Equals(object o) => o is Int3 p && p == this;
        public override int GetHashCode() => x * 73856093 ^ y * 19349669 ^ z * 83492791;
    }

    public abstract partial class GraphNode
    {
        public Int3 position;
        public uint Area, Tag, Penalty, GraphIndex;
        public bool Walkable = true;
    }

    public partial class TriangleMeshNode : GraphNode
    {
        public int v0, v1 = 1, v2 = 2;
        public GraphNode[] connections;
        internal Int3[] vertices = new Int3[3];
        public int GetVertexIndex(int i) => i == 0 ? v0 : i == 1 ? v1 : v2;
        public int GetVertexArrayIndex(int i) => GetVertexIndex(i);
        public Int3 GetVertex(int i) => vertices[i == 0 ? 0 : i == 1 ? 1 : 2];
    }

    public partial struct NNInfo
    {
        public GraphNode node;
        public Vector3 clampedPosition;
    }

    public partial class NNConstraint
    {
        public bool constrainWalkability = true, walkable = true, constrainTags = true, constrainArea;
        public int tags = -1, area = -1;
        public static NNConstraint Default => new NNConstraint();
    }

    public abstract partial class NavGraph
    {
        internal readonly List<GraphNode> nodes = new List<GraphNode>();
        public uint graphIndex;

        public virtual void GetNodes(Func<GraphNode, bool> del)
        {
            foreach (GraphNode n in nodes.ToArray()) if (!del(n)) return;
        }

        public NNInfo GetNearest(Vector3 position, NNConstraint constraint = null) => GetNearestForce(position, constraint);

        // No mesh: the query point is on the graph, in a walkable node of area 1.
        public NNInfo GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            // A new node is built on every call, and the constraint is ignored. The A* Pathfinding
            // Project returns an existing node of the graph that meets the constraint.
            var p = (Int3)position;
            var node = new TriangleMeshNode { position = p, Area = 1, GraphIndex = graphIndex };
            node.vertices[0] = node.vertices[1] = node.vertices[2] = p;
            return new NNInfo { node = node, clampedPosition = position };
        }
    }

    public partial class RecastGraph : NavGraph
    {
        public Vector3 forcedBoundsCenter, forcedBoundsSize = new Vector3(100f, 40f, 100f);
        public float cellSize = 0.5f, cellHeight = 0.4f, characterRadius = 0.5f;
        public Bounds forcedBounds => new Bounds(forcedBoundsCenter, forcedBoundsSize);

        public partial class NavmeshTile
        {
            public TriangleMeshNode[] nodes = new TriangleMeshNode[0];
            public Int3[] verts = new Int3[0];
            public int[] tris = new int[0];
        }

        /// <summary>
        /// Always empty here, because a recast graph holds no tiles, unlike after a scan in the A*
        /// Pathfinding Project.
        /// </summary>
        public NavmeshTile[] GetTiles() => new NavmeshTile[0];
        public Color NodeColor(TriangleMeshNode node, PathHandler debugData) => AstarColor.GetAreaColor(node.Area);
        public void SnapForceBoundsToScene() { }
        public static void DisposeAndResetCache() { }
    }

    public partial class GraphUpdateObject
    {
        public Bounds bounds;
        public bool updatePhysics = true;
        public GraphUpdateObject() { }
        public GraphUpdateObject(Bounds b) { bounds = b; }
    }

    // Holds the graphs' settings in bytes and reads them back (there are no nodes to store).
    public partial class AstarData
    {
        readonly AstarPath owner;
        internal AstarData(AstarPath owner) { this.owner = owner; }

        /// <summary>
        /// Writes a plain binary record of a few settings per graph and ignores the settings
        /// argument. The A* Pathfinding Project writes a zip archive with the graphs' settings and
        /// nodes, so bytes from one cannot be read by the other.
        /// </summary>
        public byte[] SerializeGraphs(SerializeSettings settings)
        {
            var ms = new System.IO.MemoryStream();
            using (var w = new System.IO.BinaryWriter(ms))
            {
                w.Write(owner.graphs.Length);
                foreach (NavGraph g in owner.graphs)
                {
                    var r = g as RecastGraph ?? new RecastGraph();
                    foreach (float f in new[] { r.forcedBoundsCenter.x, r.forcedBoundsCenter.y, r.forcedBoundsCenter.z, r.forcedBoundsSize.x, r.forcedBoundsSize.y, r.forcedBoundsSize.z, r.cellSize, r.cellHeight, r.characterRadius }) w.Write(f);
                }
            }
            return ms.ToArray();
        }

        public void DeserializeGraphs(byte[] bytes)
        {
            using (var rd = new System.IO.BinaryReader(new System.IO.MemoryStream(bytes)))
            {
                var graphs = new NavGraph[rd.ReadInt32()];
                for (int i = 0; i < graphs.Length; i++)
                {
                    var g = new RecastGraph { graphIndex = (uint)i };
                    g.forcedBoundsCenter = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
                    g.forcedBoundsSize = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
                    g.cellSize = rd.ReadSingle(); g.cellHeight = rd.ReadSingle(); g.characterRadius = rd.ReadSingle();
                    graphs[i] = g;
                }
                owner.graphs = graphs;
            }
        }
    }

    public partial class PathHandler { public static void ClearGlobalData() { } }
    public static partial class PathPool { public static void EmptyPool() { } }

    public static partial class AstarColor
    {
        public static Color32 GetAreaColor(uint area) => area == 0 ? new Color32(0, 0, 0, 255) : new Color32((byte)(area * 97), (byte)(area * 53 + 80), (byte)(area * 151 + 40), 255);
    }

    public abstract partial class Path
    {
        public bool error;
        public List<Vector3> vectorPath = new List<Vector3>();
        public OnPathDelegate callback;
        public bool completed;
        readonly List<object> claimedBy = new List<object>();

        protected abstract void CalculateStep();
        internal void Complete()
        {
            if (completed) return;
            CalculateStep();
            completed = true;
            callback?.Invoke(this);
        }

        public void Claim(object o) { lock (claimedBy) claimedBy.Add(o); }
        public void Release(object o, bool silent = false) { lock (claimedBy) claimedBy.Remove(o); }
    }

    public partial class ABPath : Path
    {
        public Vector3 startPoint, endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) =>
            new ABPath { startPoint = start, endPoint = end, callback = callback };

        protected override void CalculateStep()
        {
            vectorPath.Clear();
            vectorPath.Add(startPoint);
            vectorPath.Add(endPoint);
        }
    }
}

namespace Pathfinding.Serialization
{
    public partial class SerializeSettings { public bool nodes = true; }
}

namespace Pathfinding.Util
{
    public static partial class ListPool<T>
    {
        static readonly Stack<List<T>> pool = new Stack<List<T>>();
        public static List<T> Claim() { lock (pool) return pool.Count > 0 ? pool.Pop() : new List<T>(); }
        public static List<T> Claim(int capacity) { List<T> l = Claim(); if (l.Capacity < capacity) l.Capacity = capacity; return l; }
        public static void Release(List<T> list) { list.Clear(); lock (pool) pool.Push(list); }
    }
}

// Stand-in for the parts of SelraFen's "Triangulation for Unity" that src/SelraFen calls but does not hold, written
// from those calls: the 2D hull algorithm (hands on to the served NetTopologySuite: convex hull, or concave hull by
// maximum edge length) and the example data ShapeGenerator (real). The Example* classes are plain stand-ins that only
// hold what is set on them (their only caller is the asset's demo script ExampleGenerator).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Nts = NetTopologySuite.Geometries;

namespace SelraFen.TriangulationForUnity.Source.Algorithms
{
    public partial class Vertex
    {
        public int Id;
        public double X, Y, Z;
        public Vertex(int id, Vector3 position) { Id = id; X = position.x; Y = position.y; Z = position.z; }
    }

    public partial class Hull2D
    {
        // The hull's corners in order as a closed ring: the last point repeats the first.
        public Vertex[] GenerateHull(Vertex[] vertices, float maxEdgeLength)
        {
            if (vertices == null || vertices.Length == 0) return new Vertex[0];
            var factory = new Nts.GeometryFactory();
            var points = factory.CreateMultiPointFromCoords(vertices.Select(v => new Nts.Coordinate(v.X, v.Y)).ToArray());
            Nts.Geometry hull = float.IsInfinity(maxEdgeLength) || maxEdgeLength >= float.MaxValue
                ? points.ConvexHull()
                : NetTopologySuite.Algorithm.Hull.ConcaveHull.ConcaveHullByLength(points, maxEdgeLength);
            var coords = hull is Nts.Polygon polygon ? polygon.ExteriorRing.Coordinates : hull.Coordinates;
            var result = new Vertex[coords.Length];
            for (int i = 0; i < coords.Length; i++)
            {
                var source = vertices.FirstOrDefault(v => v.X == coords[i].X && v.Y == coords[i].Y);
                result[i] = new Vertex(source?.Id ?? i, new Vector3((float)coords[i].X, (float)coords[i].Y, source == null ? 0f : (float)source.Z));
            }
            return result;
        }
    }
}

namespace SelraFen.TriangulationForUnity.Examples.Data
{
    public partial class ShapeGenerator
    {
        // count points on a circle of the given radius around the origin, in the XY plane, counter-clockwise.
        public List<Vector3> CreateCircle(float radius, int count)
        {
            var points = new List<Vector3>(count);
            for (int i = 0; i < count; i++)
            {
                float angle = 2f * Mathf.PI * i / count;
                points.Add(new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
            }
            return points;
        }
    }
}

namespace SelraFen.TriangulationForUnity.Examples
{
    public abstract partial class ExampleBase
    {
        public Camera Camera;
        public GameObject Points, Lines, Triangles;
        public string CurrentExample;
        protected ExampleBase(Camera camera, GameObject points, GameObject lines, GameObject triangles)
        {
            Camera = camera; Points = points; Lines = lines; Triangles = triangles;
        }
    }

    public partial class ExampleHull2D : ExampleBase
    {
        public ExampleHull2D(Camera camera, GameObject points, GameObject lines, GameObject triangles) : base(camera, points, lines, triangles) { }
        public void SetHullObject2D(string example) => CurrentExample = example;
        public void Update() { }
    }

    public partial class ExampleHull3D : ExampleBase
    {
        public ExampleHull3D(Camera camera, GameObject points, GameObject lines, GameObject triangles) : base(camera, points, lines, triangles) { }
        public void SetHullObject3D(string example) => CurrentExample = example;
    }

    public partial class ExampleTriangulation2D : ExampleBase
    {
        public ExampleTriangulation2D(Camera camera, GameObject points, GameObject lines, GameObject triangles) : base(camera, points, lines, triangles) { }
        public void SetTriangulatedObject2D(string example) => CurrentExample = example;
    }

    public partial class ExampleTriangulation3D : ExampleBase
    {
        public ExampleTriangulation3D(Camera camera, GameObject points, GameObject lines, GameObject triangles) : base(camera, points, lines, triangles) { }
        public void SetTriangulatedObject3D(string example) => CurrentExample = example;
    }

    public partial class ExampleVoronoi2D : ExampleBase
    {
        public ExampleVoronoi2D(Camera camera, GameObject points, GameObject lines, GameObject triangles) : base(camera, points, lines, triangles) { }
        public void SetVoronoiObject2D(string example) => CurrentExample = example;
    }

    public partial class ExampleVoronoi3D : ExampleBase
    {
        public ExampleVoronoi3D(Camera camera, GameObject points, GameObject lines, GameObject triangles) : base(camera, points, lines, triangles) { }
        public void SetVoronoiObject3D(string example) => CurrentExample = example;
    }
}

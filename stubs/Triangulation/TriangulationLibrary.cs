// Stand-in for TriangulationLibrary (the library shipped with SelraFen's "Triangulation for Unity"), written from the
// calls of src/SelraFen, the level editor and TrianglulateTest.
// Real work: GenericMesher.Triangulate (2D constrained Delaunay triangulation of a boundary with holes, used by the level
// editor's rooms and platforms; or plain Delaunay of the points when there is no boundary) hands on to the served
// NetTopologySuite. Points inside a boundary that are not on a contour are not inserted.
// Plain stand-ins (their only callers are the asset's example scripts): Triangulation.CreateDelaunay (3D),
// ConvexHull.Create3D and VoronoiMesh.Create2D/Create3D give empty results.
using System;
using System.Collections.Generic;
using System.Linq;
using TriangulationLibrary.Geometry;
using TriangulationLibrary.Geometry.Topology;
using UnityEngine;
using Nts = NetTopologySuite.Geometries;

namespace TriangulationLibrary
{
    public interface IVertex
    {
        int Id { get; set; }
        Vector3 Position { get; }
    }

    public interface ICell
    {
        IVertex[] Vertices { get; }
        ICell[] Adjacency { get; }
    }

    public interface ITriangulation
    {
        IEnumerable<ICell> Cells { get; }
    }

    public static partial class Triangulation
    {
        public static ITriangulation CreateDelaunay(IVertex[] vertices, int dimension) => new Result();

        sealed class Result : ITriangulation
        {
            public IEnumerable<ICell> Cells { get; } = new List<ICell>();
        }
    }

    public partial class ConvexHull
    {
        public IEnumerable<IVertex> Points { get; private set; } = new List<IVertex>();
        public IEnumerable<ICell> Faces { get; private set; } = new List<ICell>();
        public static ConvexHull Create3D(IVertex[] vertices) => new ConvexHull();
    }

    // A Delaunay cell of a Voronoi mesh: its vertices, neighbours (Id -1 or null where there is none) and centres.
    public partial class DelaunayCell : ICell
    {
        public int Id { get; set; } = -1;
        public IVertex[] Vertices { get; set; } = new IVertex[0];
        public DelaunayCell[] Adjacency { get; set; } = new DelaunayCell[0];
        public IVertex CircumCenter { get; set; }
        public IVertex Centroid { get; set; }
        ICell[] ICell.Adjacency => Adjacency;
    }

    public partial class VoronoiEdge
    {
        public DelaunayCell Source { get; set; }
        public DelaunayCell Target { get; set; }
    }

    public partial class VoronoiMesh
    {
        public IEnumerable<DelaunayCell> Vertices { get; private set; } = new List<DelaunayCell>();
        public IEnumerable<VoronoiEdge> Edges { get; private set; } = new List<VoronoiEdge>();
        public static VoronoiMesh Create2D(IVertex[] vertices) => new VoronoiMesh();
        public static VoronoiMesh Create3D(IVertex[] vertices) => new VoronoiMesh();
    }
}

namespace TriangulationLibrary.Geometry
{
    public partial class Vertex : IVertex
    {
        public int Id { get; set; }
        public Vector3 Position { get; set; }
        public Vertex() { }
        public Vertex(Vector3 position) { Position = position; }
        public Vertex(float x, float y) { Position = new Vector3(x, y, 0f); }
    }

    public partial class Contour
    {
        public readonly IVertex[] Points;
        public Contour(IVertex[] points) { Points = points ?? new IVertex[0]; }
    }

    public partial class Polygon
    {
        public readonly List<IVertex> Points = new List<IVertex>();
        public readonly List<(Contour contour, bool hole)> Contours = new List<(Contour, bool)>();
        public void Add(IVertex vertex) => Points.Add(vertex);
        public void Add(Contour contour, bool hole) => Contours.Add((contour, hole));
    }
}

namespace TriangulationLibrary.Geometry.Topology
{
    public partial class Triangle : ICell
    {
        public IVertex[] Vertices { get; set; } = new IVertex[0];
        public ICell[] Adjacency { get; set; } = new ICell[0];
        public int GetVertexID(int index) => Vertices[index].Id;
    }
}

namespace TriangulationLibrary.Mesh
{
    public interface ITriangulatedMesh
    {
        ICollection<IVertex> Vertices { get; }
        ICollection<Triangle> Triangles { get; }
        void Renumber();
    }

    public partial class ConstraintOptions
    {
        public bool Convex { get; set; }
    }

    public partial class QualityOptions { }

    public partial class GenericMesher
    {
        static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        public ITriangulatedMesh Triangulate(Polygon polygon, ConstraintOptions options, QualityOptions quality)
        {
            var result = new TriangulatedMesh();
            // Distinct input vertices by (x, y), first one wins; the mesh's vertices are these.
            var byXY = new Dictionary<(double, double), IVertex>();
            void Take(IVertex v) { if (v != null && byXY.TryAdd((v.Position.x, v.Position.y), v)) result.Vertices.Add(v); }
            polygon.Points.ForEach(Take);
            foreach (var (contour, _) in polygon.Contours) Array.ForEach(contour.Points, Take);

            var triangles = new List<Nts.Geometry>();
            try
            {
                var shells = polygon.Contours.Where(c => !c.hole).Select(c => c.contour).ToList();
                if (shells.Count == 0)
                {
                    var builder = new NetTopologySuite.Triangulate.DelaunayTriangulationBuilder();
                    builder.SetSites(result.Vertices.Select(v => new Nts.Coordinate(v.Position.x, v.Position.y)).ToArray());
                    triangles.Add(builder.GetTriangles(Factory));
                }
                else
                {
                    var holes = polygon.Contours.Where(c => c.hole).Select(c => Ring(c.contour)).ToArray();
                    foreach (var shell in shells)
                        triangles.Add(NetTopologySuite.Triangulate.Polygon.ConstrainedDelaunayTriangulator.Triangulate(Factory.CreatePolygon(Ring(shell), holes)));
                }
            }
            catch (Exception)
            {
                return result;
            }

            foreach (var part in triangles)
            for (int i = 0; i < part.NumGeometries; i++)
            {
                var c = part.GetGeometryN(i).Coordinates;
                if (c.Length < 3) continue;
                var a = Find(byXY, c[0]); var b = Find(byXY, c[1]); var d = Find(byXY, c[2]);
                // Counter-clockwise in the XY plane.
                double cross = (c[1].X - c[0].X) * (c[2].Y - c[0].Y) - (c[1].Y - c[0].Y) * (c[2].X - c[0].X);
                if (cross == 0.0) continue;
                result.Triangles.Add(new Triangle { Vertices = cross > 0 ? new[] { a, b, d } : new[] { a, d, b } });
            }
            foreach (var v in byXY.Values) if (!result.Vertices.Contains(v)) result.Vertices.Add(v);
            return result;
        }

        static Nts.LinearRing Ring(Contour contour)
        {
            var coords = contour.Points.Select(v => new Nts.Coordinate(v.Position.x, v.Position.y)).ToList();
            if (coords.Count > 0 && !coords[0].Equals2D(coords[coords.Count - 1])) coords.Add(coords[0].Copy());
            return Factory.CreateLinearRing(coords.ToArray());
        }

        static IVertex Find(Dictionary<(double, double), IVertex> byXY, Nts.Coordinate c)
        {
            if (!byXY.TryGetValue((c.X, c.Y), out var v)) byXY[(c.X, c.Y)] = v = new Vertex((float)c.X, (float)c.Y);
            return v;
        }

        sealed class TriangulatedMesh : ITriangulatedMesh
        {
            public ICollection<IVertex> Vertices { get; } = new List<IVertex>();
            public ICollection<Triangle> Triangles { get; } = new List<Triangle>();
            public void Renumber()
            {
                int id = 0;
                foreach (var v in Vertices) v.Id = id++;
            }
        }
    }
}

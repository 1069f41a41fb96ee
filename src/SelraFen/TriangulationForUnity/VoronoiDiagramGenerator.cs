using System.Collections.Generic;
using System.Linq;
using SelraFen.TriangulationForUnity.Source.Helpers;
using TriangulationLibrary;
using TriangulationLibrary.Geometry;
using TriangulationLibrary.Geometry.Topology;
using UnityEngine;
using Object = UnityEngine.Object;
using Triangle = TriangulationLibrary.Geometry.Topology.Triangle;
using Vertex = TriangulationLibrary.Geometry.Vertex;

namespace SelraFen.TriangulationForUnity
{
    /// <summary>
    /// Builds Voronoi edge diagrams from the circumcenters of a VoronoiMesh, capping open cells
    /// with long rays.
    /// </summary>
    public class VoronoiDiagramGenerator : GeometricalGenerator
    {
        #region Voronoi2D

        /// <summary>
        /// Generates a 2D voronoi diagram mesh edges from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Voronoi2D(IEnumerable<Vector3> points)
        {
            return Voronoi2D(points.ToArray());
        }

        /// <summary>
        /// Generates a 2D voronoi diagram mesh edges from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Voronoi2D(Vector3[] points)
        {
            return ToUnityMesh(Voronoi2DBase(points));
        }

        /// <summary>
        /// Generates a 2D voronoi diagram mesh edges from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public VoronoiDiagramMesh Voronoi2DToVoronoiDiagramMesh(Vector3[] points)
        {
            return Voronoi2DBase(points);
        }


        /// <summary>
        /// Generates a 2D voronoi diagram mesh edges from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        private VoronoiDiagramMesh Voronoi2DBase(Vector3[] points)
        {
            if (!ValidateInput2D(points)) return null;

            var vertices = VectorToVertex(points);
            var voronoiMesh = VoronoiMesh.Create2D(vertices);

            var edges = new List<ICell>();
            // Each edge between two neighbouring cells becomes a segment joining their
            // circumcenters; Triangle serves only as a two-vertex holder.
            foreach (var edge in voronoiMesh.Edges)
            {
                var cell = new Triangle();
                cell.Vertices = new IVertex[]
                {
                    edge.Source.CircumCenter,
                    edge.Target.CircumCenter
                };
                edges.Add(cell);
            }

            foreach (var vertex in voronoiMesh.Vertices)
            {
                for (int i = 0; i < vertex.Adjacency.Length; i++)
                {
                    // An Id of -1 means there is no neighbour across the edge opposite vertex i,
                    // so the Voronoi edge there is unbounded and gets a ray.
                    if (vertex.Adjacency[i].Id == -1)
                    {
                        var p0 = vertex.CircumCenter;

                        // The two vertices left after dropping vertex i form that outer edge.
                        var p = vertex.Vertices.Where((_, j) => (j != i)).ToArray();

                        // The product is +1 when the circumcenter and the centroid lie on the same
                        // side of the edge, otherwise -1. For a circumcenter outside its triangle
                        // this flips the ray so it still points away from the mesh.
                        var direction = 100 * IsLeft(p[0], p[1], p0) * IsLeft(p[0], p[1], vertex.Centroid);

                        // dir runs from the circumcenter to the edge midpoint, so the ray is 100
                        // times that distance long. A circumcenter at (0,0) and a midpoint at
                        // (1,0) on the same side give a target at (100,0).
                        var dir = new Vertex(0.5f * (p[0].Position.x + p[1].Position.x),
                                0.5f * (p[0].Position.y + p[1].Position.y)).Position -
                            p0.Position;

                        var target = new Vertex(
                            p0.Position + new Vertex(dir.x * direction, dir.y * direction).Position);
                        
                        var cell = new Triangle();
                        cell.Vertices = new IVertex[]
                        {
                            p0,
                            target
                        };
                        edges.Add(cell);
                    }
                }
            }
 

            var mesh = new VoronoiDiagramMesh();
            mesh.Edges = edges.ToArray();
            // Vertices holds the input sites, not the circumcenters used by Edges.
            mesh.Vertices = vertices;

            return mesh;
        }

        /// <summary>
        /// Converts a VoronoiDiagramMesh to Unity mesh.
        /// </summary>
        private Mesh ToUnityMesh(VoronoiDiagramMesh voronoiMesh)
        {
            var mesh = new Mesh();
            if (voronoiMesh == null)
            {
                return mesh;
            }

            // Every edge gets its own two vertices, so shared endpoints are duplicated: 5 edges
            // make 10 vertices with indices 0..9.
            var vertices = new Vector3[voronoiMesh.Edges.Length * 2];
            var indices = new int[voronoiMesh.Edges.Length * 2];

            for (int i = 0; i < voronoiMesh.Edges.Length; i++)
            {
                vertices[i * 2] = voronoiMesh.Edges[i].Vertices[0].Position;
                vertices[i * 2 + 1] = voronoiMesh.Edges[i].Vertices[1].Position;
                indices[i * 2] = i * 2;
                indices[i * 2 + 1] = i * 2 + 1;
            }

            mesh.vertices = vertices;
            mesh.SetIndices(indices, MeshTopology.Lines, 0);

            return mesh;
        }

        /// <summary>
        /// Returns 1 if c lies to the left of the line from a to b, otherwise -1.
        /// </summary>
        private int IsLeft(IVertex a, IVertex b, IVertex c)
        {
            // This is the z component of the cross product (b-a)×(c-a). Collinear points give -1.
            return ((b.Position.x - a.Position.x) * (c.Position.y - a.Position.y) - (b.Position.y - a.Position.y) * (c.Position.x - a.Position.x)) > 0 ? 1 : -1;
        }

        #endregion

        #region Voronoi3D

        public Mesh Voronoi3D(IEnumerable<Vector3> points)
        {
            return Voronoi3D(points.ToArray());
        }

        public Mesh Voronoi3D(Vector3[] points)
        {
            return ToUnityMesh(Voronoi3DBase(points));
        }

        /// <summary>
        /// Generates a 3D voronoi diagram mesh edges from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        private VoronoiDiagramMesh Voronoi3DBase(Vector3[] points)
        {
            if (!ValidateInput3D(points)) return null;

            var vertices = VectorToVertex(points);
            var voronoiMesh = VoronoiMesh.Create3D(vertices);

            var edges = new List<ICell>();
            foreach (var edge in voronoiMesh.Edges)
            {
                var cell = new Triangle();
                cell.Vertices = new IVertex[]
                {
                    edge.Source.CircumCenter,
                    edge.Target.CircumCenter
                };

                edges.Add(cell);
            }

            foreach (var vertex in voronoiMesh.Vertices)
            {
                for (int i = 0; i < vertex.Adjacency.Length; i++)
                {
                    // Here a missing neighbour is null, unlike the Id of -1 checked in the 2D
                    // case.
                    if (vertex.Adjacency[i] == null)
                    {
                        var p0 = vertex.CircumCenter;

                        // The three remaining vertices form the outer face opposite vertex i.
                        var p = vertex.Vertices.Where((_, j) => j != i).ToArray();
                        var centroid = new Vertex();

                        for (int j = 0; j < p.Length; j++)
                        {
                            centroid.Position += p[j].Position / p.Length;
                        }

                        // Each row holds one of the cell's vertices in homogeneous form, so cells
                        // must have exactly four vertices.
                        Matrix4x4 A = new Matrix4x4();
                        int idx = 0;
                        foreach (var vert in vertex.Vertices)
                        {
                            A.SetRow(idx,
                                new Vector4(vert.Position.x, vert.Position.y, vert.Position.z, 1)
                            );
                            idx++;
                        }

                        // Putting the circumcenter in place of vertex i makes the determinant's
                        // sign show which side of the face plane it lies on, relative to the order
                        // of the cell's vertices.
                        float originalDeterminant = A.determinant;
                        A.SetRow(i, new Vector4(p0.Position.x, p0.Position.y, p0.Position.z, 1));

                        // The ray runs towards the face when the circumcenter is on the same side as
                        // vertex i, and away from it when the circumcenter lies beyond the face.
                        if (originalDeterminant != 0)
                        {
                            int direction = Mathf.Sign(A.determinant) == Mathf.Sign(originalDeterminant) ? 100 : -100;


                            float dist = Vector3.Distance(p0.Position, centroid.Position);

                            // The endpoint lies 100 units from the face centroid, on the line through
                            // the circumcenter and pointing away from the cell: p0 at (0,0,0) and
                            // centroid at (0,0,2) on the same side give (0,0,102).
                            centroid.Position += (centroid.Position - p0.Position) / dist *
                                direction;
                            
                            var cell = new Triangle();
                            cell.Vertices = new IVertex[]
                            {
                                p0,
                                centroid
                            };

                            edges.Add(cell);
                        }
                    }
                }
            }

            var mesh = new VoronoiDiagramMesh();
            mesh.Edges = edges.ToArray();
            mesh.Vertices = vertices;

            return mesh;
        }


        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SelraFen.TriangulationForUnity.Source.Algorithms;
using TriangulationLibrary;
using TriangulationLibrary.Geometry;
using TriangulationLibrary.Geometry.Topology;
using TriangulationLibrary.Mesh;
using UnityEngine;
using Object = UnityEngine.Object;
using Vertex = TriangulationLibrary.Geometry.Vertex;

namespace SelraFen.TriangulationForUnity
{
    /// <summary>
    /// Builds 2D constrained and 3D Delaunay triangulations, either as Unity meshes or as library
    /// cells.
    /// </summary>
    public class TriangulationGenerator : GeometricalGenerator
    {
        #region Triangulate2D

        /// <summary>
        /// Generates a 2D triangulation mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate2D(IEnumerable<Vector3> points)
        {
            return Triangulate2D(points.ToArray(), null, null);
        }

        /// <summary>
        /// Generates a 2D triangulation mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate2D(Vector3[] points)
        {
            return Triangulate2D(points, null, null);
        }

        /// <summary>
        /// Generates a 2D triangulation mesh from an array of points and inside a polygon boundary. (The zero point of the input arrays must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate2D(IEnumerable<Vector3> points, IEnumerable<Vector3> boundary, List<List<Vector3>> holes)
        {
            // Null boundary or holes stay null through the null-conditional conversions, and null
            // means that constraint is not applied.
            var voronoiMesh = Triangulate2D(
                points?.ToArray(),
                boundary?.ToArray(),
                holes?.Select(h => h.ToArray()).ToArray()
            );

            return voronoiMesh;
        }

        /// <summary>
        /// Generates a 2D triangulation mesh from an array of points and inside a polygon boundary. (The zero point of the input arrays must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate2D(Vector3[] points, Vector3[] boundary, Vector3[][] holes)
        {
            return Triangulate2D(points, boundary, holes, false);
        }

        /// <summary>
        /// Generates a 2D triangulation mesh from an array of points and inside a polygon boundary. (The zero point of the input arrays must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate2D(Vector3[] points, Vector3[] boundary, Vector3[][] holes, bool doubleSided)
        {
            var triangleMesh = Triangulate2DBase(points, boundary, holes);
            return ToUnityMesh(triangleMesh, doubleSided);
        }

        /// <summary>
        /// Generates a 2D triangulation mesh from an array of points and inside a polygon boundary. (The zero point of the input arrays must originate from the transform's position of the calling object.)
        /// </summary>
        public TriangulationMesh Triangulate2DToTriangulationMesh(Vector3[] points, Vector3[] boundary, Vector3[][] holes)
        {
            var triangleMesh = Triangulate2DBase(points, boundary, holes);

            var mesh = new TriangulationMesh();
            if (triangleMesh == null) return mesh;
            mesh.Vertices = triangleMesh.Vertices.ToArray();
            ICell[] triangles = triangleMesh.Triangles.ToArray();
            mesh.TriangulatedCell = triangles;

            return mesh;
        }

        /// <summary>
        /// Generates a triangle mesh from an array of points and inside a polygon boundary. (The zero point of the input arrays must originate from the transform's position of the calling object.)
        /// </summary>
        public ITriangulatedMesh Triangulate2DBase(Vector3[] points, Vector3[] boundary, Vector3[][] holes)
        {
            // Null on invalid input; ToUnityMesh turns null into an empty mesh.
            if (!ValidateInput2D(points, boundary, holes)) return null;

            var mesher = new GenericMesher();
            var qOptions = new QualityOptions();
            var cOptions = new ConstraintOptions();
            // With no boundary the result covers the convex hull of the points. A boundary clears
            // this flag below, so the contour limits the mesh instead.
            cOptions.Convex = true;

            var polygon = new Polygon();

            if (points != null)
            {
                var _points = VectorToVertex(points);
                for (int i = 0; i < _points.Length; i++)
                {
                    polygon.Add(_points[i]);
                }
            }

            if (boundary != null)
            {
                var _boundary = VectorToVertex(boundary);
                // false adds this contour as the outer boundary; holes below pass true.
                polygon.Add(new Contour(_boundary), false);
                cOptions.Convex = false;
            }

            if (holes != null)
            {
                for (int i = 0; i < holes.Length; i++)
                {
                    var hole = VectorToVertex(holes[i]);
                    // Each hole is added as its own contour, flagged as a hole.
                    polygon.Add(new Contour(hole), true);
                }
            }

            return mesher.Triangulate(polygon, cOptions, qOptions);
        }

        #endregion

        #region Triangulate3D

        /// <summary>
        /// Generates a 3D triangulation mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate3D(IEnumerable<Vector3> points, bool boundaryOnly = false, bool doubleSided = false)
        {
            return Triangulate3D(points.ToArray(), boundaryOnly, doubleSided);
        }

        /// <summary>
        /// Generates a 3D triangulation mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Triangulate3D(Vector3[] points, bool boundaryOnly = false, bool doubleSided = false)
        {
            var mesh = new Mesh();

            var triangulation = Triangulate3DBase(points);

            if (triangulation == null) return mesh;

            // Positions are stored at each vertex's Id, so every Id must lie in
            // 0..points.Length-1. A point used by no cell stays at (0,0,0).
            var verts = new Vector3[points.Length];
            var tris = new List<int>();

            var cells = triangulation.Cells;


            foreach (var cell in cells)
            {
                for (int i = 0; i < cell.Vertices.Length; i++)
                {
                    var vertex = cell.Vertices[i];
                    verts[vertex.Id] = vertex.Position;
                }

                // Adjacency[i] is the neighbour across the face opposite vertex i, and each case
                // below writes that face from the other three vertices.
                for (int i = 0; i < cell.Adjacency.Length; i++)
                {
                    var adjacency = cell.Adjacency[i];
                    // With boundaryOnly, only faces without a neighbour are kept, which leaves the
                    // outer surface of the tetrahedra.
                    if (boundaryOnly && adjacency != null) continue;

                    switch (i)
                    {
                        case 0:
                            tris.Add(cell.Vertices[2].Id);
                            tris.Add(cell.Vertices[1].Id);
                            tris.Add(cell.Vertices[3].Id);
                            // continue skips the reversed copy and moves to the next face, which
                            // has the same effect as break here.
                            if (!doubleSided) continue;
                            // doubleSided adds each face again with reversed winding, so it
                            // renders from both sides.
                            tris.Add(cell.Vertices[3].Id);
                            tris.Add(cell.Vertices[1].Id);
                            tris.Add(cell.Vertices[2].Id);
                            break;
                        case 1:
                            tris.Add(cell.Vertices[0].Id);
                            tris.Add(cell.Vertices[2].Id);
                            tris.Add(cell.Vertices[3].Id);
                            if (!doubleSided) continue;
                            tris.Add(cell.Vertices[3].Id);
                            tris.Add(cell.Vertices[2].Id);
                            tris.Add(cell.Vertices[0].Id);
                            break;
                        case 2:
                            tris.Add(cell.Vertices[3].Id);
                            tris.Add(cell.Vertices[1].Id);
                            tris.Add(cell.Vertices[0].Id);
                            if (!doubleSided) continue;
                            tris.Add(cell.Vertices[0].Id);
                            tris.Add(cell.Vertices[1].Id);
                            tris.Add(cell.Vertices[3].Id);
                            break;
                        case 3:
                            tris.Add(cell.Vertices[1].Id);
                            tris.Add(cell.Vertices[2].Id);
                            tris.Add(cell.Vertices[0].Id);
                            if (doubleSided)
                            {
                                tris.Add(cell.Vertices[0].Id);
                                tris.Add(cell.Vertices[2].Id);
                                tris.Add(cell.Vertices[1].Id);
                            }

                            break;
                    }
                }
            }

            mesh.vertices = verts;
            mesh.triangles = tris.ToArray();

            return mesh;
        }

        public TriangulationMesh Triangulate3DToTriangulationMesh(Vector3[] points)
        {
            var tri = Triangulate3DBase(points);
            var mesh = new TriangulationMesh();
            if (tri == null) return mesh;

            // Indexed by Id as in Triangulate3D, so every Id must fall in 0..points.Length-1.
            var vertices = new IVertex[points.Length];
            var cells = tri.Cells;
            foreach (var cell in cells)
            {
                for (int i = 0; i < cell.Vertices.Length; i++)
                {
                    vertices[cell.Vertices[i].Id] = cell.Vertices[i];
                }
            }

            mesh.Vertices = vertices;
            mesh.TriangulatedCell = tri.Cells.ToArray();

            return mesh;
        }

        private ITriangulation Triangulate3DBase(Vector3[] points)
        {
            if (!ValidateInput3D(points)) return null;

            var vertices = VectorToVertex(points);
            var triangulation = TriangulationLibrary.Triangulation.CreateDelaunay(vertices, 3);
            return triangulation;
        }

        #endregion

        #region Support functions

        /// <summary>
        /// Null input gives an empty mesh.
        /// </summary>
        private Mesh ToUnityMesh(ITriangulatedMesh triangleMesh, bool doubleSided = false)
        {
            var mesh = new Mesh();
            if (triangleMesh == null)
            {
                return mesh;
            }

            // Ids must run 0..Count-1 after Renumber, because they index verticesArray below.
            triangleMesh.Renumber();
            var triangles = triangleMesh.Triangles;


            //Vertices
            var vertices = triangleMesh.Vertices;
            var verticesArray = new Vector3[vertices.Count];
            foreach (var vertex in vertices)
            {
                verticesArray[vertex.Id] = vertex.Position;
            }


            //Triangles
            var trianglesArray = new int[triangles.Count * (doubleSided ? 6 : 3)];
            // Six indices per triangle when double-sided, e.g. 10 triangles give 60 indices
            // instead of 30.
            int index = 0;
            foreach (var triangle in triangles)
            {
                // Indices are written as 2,1,0, the reverse of the library's vertex order, which
                // flips the winding Unity uses to pick the front face.
                trianglesArray[index] = triangle.GetVertexID(2);
                trianglesArray[index + 1] = triangle.GetVertexID(1);
                trianglesArray[index + 2] = triangle.GetVertexID(0);
                index += 3;
                if (doubleSided)
                {
                    // 2,0,1 is the opposite winding to 2,1,0, so this back copy faces the other
                    // way.
                    trianglesArray[index] = triangle.GetVertexID(2);
                    trianglesArray[index + 1] = triangle.GetVertexID(0);
                    trianglesArray[index + 2] = triangle.GetVertexID(1);
                    index += 3;
                }
            }

            mesh.vertices = verticesArray;
            mesh.triangles = trianglesArray;

            return mesh;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SelraFen.TriangulationForUnity.Source.Algorithms;
using TriangulationLibrary;
using TriangulationLibrary.Geometry;
using TriangulationLibrary.Geometry.Topology;
using UnityEngine;
using Object = UnityEngine.Object;
using Triangle = TriangulationLibrary.Geometry.Topology.Triangle;
using Vertex = SelraFen.TriangulationForUnity.Source.Algorithms.Vertex;

namespace SelraFen.TriangulationForUnity
{
    /// <summary>
    /// Builds 2D hull outlines and 3D convex hulls as Unity meshes; 2D hulls can also be computed
    /// off the main thread.
    /// </summary>
    public class HullGenerator : GeometricalGenerator
    {
        /// <summary>
        /// Static, so results from every instance land here and any instance's ActivateCallbacks
        /// delivers them. Access is guarded by locking the list itself.
        /// </summary>
        public static List<ThreadingResult> ThreadingResultQueue = new List<ThreadingResult>();
 

        /// <summary>
        /// Call from the main thread; each delivered callback runs there, where Unity Mesh objects
        /// can be created.
        /// </summary>
        public void ActivateCallbacks()
        {
            for (int i = 0; i < ThreadingResultQueue.Count; i++)
            {
                // WorkerCompleted takes the same lock when a worker appends a result.
                lock (ThreadingResultQueue)
                {
                    var result = ThreadingResultQueue[i];
                    // The callback runs while the lock is held, so a worker finishing at that
                    // moment waits until the callback returns.
                    result.Callback(result.Output);
                    ThreadingResultQueue.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Converts hull points into a line mesh.
        /// </summary>
        /// <param name="points"></param>
        public Mesh HullPointsToMesh(Vector3[] points)
        {
            var mesh = new Mesh();
            if (points.Length > 1)
            {
                // One pair of indices per edge: n points give n-1 edges, e.g. 5 points yield 8
                // indices.
                int[] edgeIndices = new int[(points.Length - 1) * 2];
                for (int i = 0; i < points.Length - 1; i++)
                {
                    edgeIndices[i * 2] = i;
                    // The modulo sends the last edge back to point 0, so the final point is never
                    // indexed and the ring closes as if it repeated the first. With 5 points the
                    // edges are 0-1, 1-2, 2-3 and 3-0.
                    edgeIndices[(i * 2) + 1] = (i + 1) % (points.Length - 1);
                }

                mesh.vertices = points;
                mesh.SetIndices(edgeIndices, MeshTopology.Lines, 0);
            }

            return mesh;
        }

        /// <summary>
        /// Asynchronously, generates a 2D convex hull mesh from a list of points. (The zero point of the input List&lt;Vector3&gt; must originate from the transform's position of the calling object.) Supports threading only.
        /// </summary>
        public void Hull2DThreading(Action<Vector3[]> callback, Vector3[] points, double maxEdgeLength = double.MaxValue)
        {
            // Vertices are built on the calling thread, so the worker never reads the caller's
            // array.
            var vertices = new Vertex[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                vertices[i] = new Vertex(i, points[i]);
            }

            //New thread for potential heavy computation
            Func<Vertex[], double, Action<Vector3[]>, ThreadingResult> method = WorkerDoWork;
            // Runs WorkerDoWork on a pool thread and passes the delegate itself as state, so
            // WorkerCompleted can call EndInvoke on it. The callback is queued rather than run
            // here.
            method.BeginInvoke(vertices, maxEdgeLength, callback, WorkerCompleted, method);
        }

        /// <summary>
        /// Generates a 2D convex hull mesh from a list of points. (The zero point of the input List&lt;Vector3&gt; must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Hull2D(List<Vector3> points, double maxEdgeLength = Double.MaxValue)
        {
            // Copies the list, so later changes to it don't affect the hull.
            var _points = points.ToArray();
            return BaseHull2D(_points, maxEdgeLength);
        }
  
        /// <summary>
        /// Generates a 2D convex hull mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh Hull2D(Vector3[] points, double maxEdgeLength = Double.MaxValue)
        {
            return BaseHull2D(points, maxEdgeLength);
        }

        /// <summary>
        /// Generates the 2D convex hull points from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public void Hull2D(Vector3[] points, ref Vector3[] hullPoints, double maxEdgeLength = Double.MaxValue)
        {
            var hull2D = new Hull2D();

            var _vertices = new Vertex[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                _vertices[i] = new Vertex(i, points[i]);
            }
      
            // After this cast the default double.MaxValue becomes float infinity.
            var _hullPoints = hull2D.GenerateHull(_vertices, (float)maxEdgeLength);

            hullPoints = new Vector3[_hullPoints.Length];

            for (int i = 0; i < _hullPoints.Length; i++)
            {
                hullPoints[i] = new Vector3((float)_hullPoints[i].X, (float)_hullPoints[i].Y, (float)_hullPoints[i].Z);
            }
        }

        /// <summary>
        /// Generates the 2D hull points on a worker thread and pairs them with the callback.
        /// </summary>
        private static ThreadingResult WorkerDoWork(Vertex[] vertices, double maxEdgeLength, Action<Vector3[]> callback)
        {
            // Runs on the worker thread, so it creates no Unity objects and returns plain Vector3
            // data.
            var hull2D = new Hull2D();
            var _hullPoints = hull2D.GenerateHull(vertices, (float)maxEdgeLength);

            var points = new Vector3[ _hullPoints.Length];

            for (int i = 0; i < _hullPoints.Length; i++)
            {
                points[i] = new Vector3((float) _hullPoints[i].X, (float) _hullPoints[i].Y, (float) _hullPoints[i].Z);
            }
   
            return new ThreadingResult(callback,points);
        }

        /// <summary>
        /// Adds the finished result to the queue so that its callback can be called from the main thread by ActivateCallbacks.
        /// </summary>
        private static void WorkerCompleted(IAsyncResult method)
        {
            // EndInvoke yields WorkerDoWork's result and rethrows any exception the worker raised.
            var result = ((Func<Vertex[], double, Action<Vector3[]>, ThreadingResult>)method.AsyncState).EndInvoke(method);

            lock (ThreadingResultQueue)
            {
                ThreadingResultQueue.Add(result);
            }
        }

        /// <summary>
        /// Generates a 2D convex hull mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        private Mesh BaseHull2D(Vector3[] points, double maxEdgeLength)
        {
            var vertices = new Vertex[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                vertices[i] = new Vertex(i, points[i]);
            }

            var hull2D = new Hull2D();
            var _hullPoints = hull2D.GenerateHull(vertices, (float) maxEdgeLength);

            points = new Vector3[_hullPoints.Length];

            for (int i = 0; i < _hullPoints.Length; i++)
            {
                points[i] = new Vector3((float) _hullPoints[i].X, (float) _hullPoints[i].Y, (float) _hullPoints[i].Z);
            }


            var mesh = new Mesh();
            // Same edge layout as HullPointsToMesh: the last hull point is skipped and the ring
            // closes on point 0.
            int[] edgeIndices = new int[(points.Length - 1) * 2];
            for (int i = 0; i < points.Length - 1; i++)
            {
                edgeIndices[i * 2] = i;
                edgeIndices[(i * 2) + 1] = (i + 1) % (points.Length - 1);
            }

            mesh.vertices = points;
            mesh.SetIndices(edgeIndices, MeshTopology.Lines, 0);

            return mesh;
        }

        /// <summary>
        /// Generates a 3D convex hull mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh ConvexHull3D(IEnumerable<Vector3> points)
        {
            return ConvexHull3D(points.ToArray());
        }

        /// <summary>
        /// Generates a 3D convex hull mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public Mesh ConvexHull3D(Vector3[] points)
        {
            var convexHull = ConvexHull3DBase(points);
            return ToUnityMesh(convexHull, 3);
        }

        /// <summary>
        /// Generates a 3D convex hull mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        public HullMesh ConvexHull3DToConvexHullMesh(Vector3[] points)
        {
            var convexHull = ConvexHull3DBase(points);
            return ToConvexHullMesh(convexHull);
        }

        /// <summary>
        /// Generates a 3D convex hull mesh from an array of points. (The zero point of the input array must originate from the transform's position of the calling object.)
        /// </summary>
        private TriangulationLibrary.ConvexHull ConvexHull3DBase(Vector3[] points)
        {
            // Null on invalid input; ToUnityMesh turns null into an empty mesh.
            if (!ValidateInput3D(points)) return null;

            var vertices = VectorToVertex(points);
            return TriangulationLibrary.ConvexHull.Create3D(vertices);
        }

        private Mesh ToUnityMesh(TriangulationLibrary.ConvexHull convexHull, int dimension)
        {
            var mesh = new Mesh();
            if (convexHull == null)
            {
                return mesh;
            }
            // Ids are rewritten to 0..n-1 in Points order so they can index the vertex array. Any
            // Id the points carried before is lost.
            int id = 0;
            foreach (var point in convexHull.Points)
            {
                point.Id = id;
                id++;
            }

            var vertices = new Vector3[convexHull.Points.Count()];
            // Assumes every face has exactly dimension vertices, e.g. 12 triangular faces need 36
            // indices.
            var indices = new int[convexHull.Faces.Count() * dimension];
            int index = 0;
            foreach (var cell in convexHull.Faces)
            {
                foreach (var vertex in cell.Vertices)
                {
                    // Vertices are filled only from faces, so a point that belongs to no face
                    // stays at (0,0,0).
                    vertices[vertex.Id] = vertex.Position;
                    indices[index] = vertex.Id;
                    index++;
                }
            }

            mesh.vertices = vertices;
            // Any dimension other than 2 or 3 leaves the mesh with vertices and no indices.
            if (dimension == 2)
            {
                mesh.SetIndices(indices, MeshTopology.Lines, 0);
            }
            else if (dimension == 3)
            {
                mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            }

            return mesh;
        }

        private HullMesh ToConvexHullMesh(TriangulationLibrary.ConvexHull convexHull)
        {
            // Uses the same renumbering as ToUnityMesh, so Vertices[p.Id] is p in the returned
            // HullMesh.
            int id = 0;
            foreach (var point in convexHull.Points)
            {
                point.Id = id;
                id++;
            }

            return new HullMesh
            {
                Cell = convexHull.Faces.ToArray(),
                Vertices = convexHull.Points.ToArray()
            };
        }
    }
}

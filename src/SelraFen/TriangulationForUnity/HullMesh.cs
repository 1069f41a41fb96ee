/*
 * Holds the faces and points of a 3D convex hull, as built by
 * HullGenerator.ConvexHull3DToConvexHullMesh.
 */
using SelraFen.TriangulationForUnity.Source.Algorithms;
using TriangulationLibrary;
using TriangulationLibrary.Geometry.Topology;

namespace SelraFen.TriangulationForUnity
{
    public class HullMesh
    {
        public ICell[] Cell { get; set; }

        /// <summary>
        /// Each point's Id equals its index here.
        /// </summary>
        public IVertex[] Vertices { get; set; }
    }
}

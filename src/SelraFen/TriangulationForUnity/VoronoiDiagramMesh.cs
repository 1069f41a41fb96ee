/*
 * Holds the Voronoi output: each edge is a two-vertex cell, alongside the input points.
 */
using SelraFen.TriangulationForUnity.Source.Algorithms;
using TriangulationLibrary;
using TriangulationLibrary.Geometry.Topology;

namespace SelraFen.TriangulationForUnity
{
    public class VoronoiDiagramMesh
    {
        public ICell[] Edges { get; set; }

        public IVertex[] Vertices { get; set; }
    }
}

/*
 * Carries the vertices and cells of a 2D or 3D triangulation from TriangulationGenerator's
 * ToTriangulationMesh methods.
 */
using SelraFen.TriangulationForUnity.Source.Algorithms;
using TriangulationLibrary;
using TriangulationLibrary.Geometry.Topology;

namespace SelraFen.TriangulationForUnity
{
    public class TriangulationMesh
    {
        public ICell[] TriangulatedCell { get; set; }

        public IVertex[] Vertices { get; set; }
    }
}

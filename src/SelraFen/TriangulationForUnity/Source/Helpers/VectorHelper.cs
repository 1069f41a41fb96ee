/*
 * Compares Unity vectors component by component with Mathf.Approximately, so tiny float
 * differences still count as equal.
 */
using UnityEngine;

namespace SelraFen.TriangulationForUnity.Source.Helpers
{
    public static class VectorHelper
    {
        public static bool Equal2D(Vector2 p1, Vector2 p2)
        {
            return Mathf.Approximately(p1.x, p2.x) && Mathf.Approximately(p1.y, p2.y);
        }
        /// <summary>
        /// Ignores z, so Vector3 points that differ only in depth count as equal.
        /// </summary>
        public static bool Equal2D(Vector3 p1, Vector3 p2)
        {
            return Mathf.Approximately(p1.x, p2.x) && Mathf.Approximately(p1.y, p2.y);
        }
        
        public static bool Equal3D(Vector3 p1, Vector3 p2)
        {
            return Mathf.Approximately(p1.x, p2.x) && Mathf.Approximately(p1.y, p2.y) && Mathf.Approximately(p1.z, p2.z);
        }
    }
}

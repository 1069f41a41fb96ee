/*
 * Holds one node's A* bookkeeping: f, h and g costs, an integer parent and an integer closed
 * marker.
 */
namespace JALVIRIO
{
    public struct LevelGenAstarPathNode
    {
        public int closed;
        public int parent;
        public float fCost;
        public float hCost;
        public float gCost;

        /// <summary>
        /// Overwrites all five fields in a single call.
        /// </summary>
        public void Set(float fCost, float hCost, float gCost, int parent, int closed)
        {
            this.fCost = fCost;
            this.hCost = hCost;
            this.gCost = gCost;
            this.parent = parent;
            this.closed = closed;
        }
    }
}

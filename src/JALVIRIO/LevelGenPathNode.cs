/*
 * Holds an integer grid position as X and Z coordinates, both assigned by the constructor.
 */
using UnityEngine;

namespace JALVIRIO
{
    public class LevelGenPathNode
    {
        public int positionX;
        public int positionZ;

        public LevelGenPathNode(int positionX, int positionZ)
        {
            this.positionX = positionX;
            this.positionZ = positionZ;
        }
    }
}

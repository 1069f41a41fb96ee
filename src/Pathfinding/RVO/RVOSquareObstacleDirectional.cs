/*
 * Builds a rectangular local-avoidance obstacle whose sides follow two configurable axes rather
 * than fixed world axes. CreateObstacles makes the dimensions non-negative, places four corners
 * around center and registers them with the height, but only on a host or in single player. Two
 * context-menu actions fill the fields from a NavMeshObstacle on the same object, for Z-up and
 * Y-up layouts.
 */
using UnityEngine;

namespace Pathfinding.RVO
{
	[AddComponentMenu("Pathfinding/Local Avoidance/Square Obstacle Directional")]
	public class RVOSquareObstacleDirectional : RVOObstacle
	{    
		public float height = 1;
		public Vector2 size = (Vector2)Vector3.one;
        public Vector3 center = Vector3.one;
        public Vector3 rightAxis = Vector3.right;
        public Vector3 forwardAxis = Vector3.forward;

        protected override bool StaticObstacle { get { return false; } }
		protected override bool ExecuteInEditor { get { return true; } }
        protected override bool LocalCoordinates { get { return true; } }
        protected override float Height { get { return height; } }

        protected override bool AreGizmosDirty()
		{
			return false;
		}

		protected override void CreateObstacles ()
		{
            // The obstacle must be convex
            size.x = Mathf.Abs(size.x);
            size.y = Mathf.Abs(size.y);
            height = Mathf.Abs(height);

            // Half extents along each axis. For example, size (2,4) with the default axes gives
            // corners (1,0,2), (1,0,-2), (-1,0,-2) and (-1,0,2), which are then offset by center.
            Vector3 right = rightAxis * size.x * 0.5f;
            Vector3 forward = forwardAxis * size.y * 0.5f;
            Vector3[] verts = new Vector3[]
            {
                 right + forward
                ,right - forward
                ,-right - forward
                ,-right + forward
            };
            for(int i = 0; i < verts.Length; ++i)
            {
                verts[i] += new Vector3(center.x, center.y, center.z);
            }

            // On other peers no obstacle is added.
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                AddObstacle(verts, height);
            }
		}

		[ContextMenu("Copy From NavMeshObstacle Z Up")]
		void CopyFromNavObstacleZUp () {
			UnityEngine.AI.NavMeshObstacle obs = GetComponent<UnityEngine.AI.NavMeshObstacle>();

			if ( obs )
			{
				center = obs.center;
				height = obs.size.z;
				// The NavMeshObstacle center is the middle of its box, so subtracting half the
				// height moves center down to the base along Z.
				center.z -= height * 0.5f;

				size.x = obs.size.x;
				size.y = obs.size.y;

				rightAxis.x = 1;
                rightAxis.y = 0;
                rightAxis.z = 0;

                forwardAxis.x = 0;
                forwardAxis.y = 1;
                forwardAxis.z = 0;
			}
		}

		[ContextMenu("Copy From NavMeshObstacle Y Up")]
		void CopyFromNavObstacleYUp () {
			UnityEngine.AI.NavMeshObstacle obs = GetComponent<UnityEngine.AI.NavMeshObstacle>();

			if ( obs )
			{
				center = obs.center;
				height = obs.size.y;
				center.y -= height * 0.5f;

				size.x = obs.size.x;
				// With Y up, the footprint spans X and Z, so the depth comes from the box's Z
				// size.
				size.y = obs.size.z;

				rightAxis.x = 1;
                rightAxis.y = 0;
                rightAxis.z = 0;

                forwardAxis.x = 0;
                forwardAxis.y = 0;
                forwardAxis.z = 1;
			}
		}
	}
}

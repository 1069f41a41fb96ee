/*
 * Applies Physics.IgnoreCollision either at once or deferred. Delayed requests queue in one list,
 * move to a second list on the next Update, and are applied on the Update after that.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class PhysicsManager : MonoBehaviour
{
	public struct CollisionIgnoreInfo
	{
		public Collider collider1;
		public Collider collider2;
		public bool ignore;
		
		public CollisionIgnoreInfo(Collider collider1, Collider collider2, bool ignore)
		{
			this.collider1 = collider1;
			this.collider2 = collider2;
			this.ignore = ignore;
		}
	}

	private static List<CollisionIgnoreInfo> collisionInfos = new List<CollisionIgnoreInfo>(16);
	private static List<CollisionIgnoreInfo> collisionInfosNext = new List<CollisionIgnoreInfo>(16);

	public static void IgnoreCollision(Collider c1, Collider c2, bool ignore = true)
	{
		Physics.IgnoreCollision(c1, c2, ignore);
	}

	public static void IgnoreCollisionDelayed(Collider c1, Collider c2, bool ignore = true)
	{
		CollisionIgnoreInfo info = new CollisionIgnoreInfo(c1, c2, ignore);
		collisionInfosNext.Add(info);
	}
	
	void Update()
	{
		int count = collisionInfos.Count;
		for(int i=0; i<count; ++i)
		{
			Collider c1 = collisionInfos[i].collider1;
			Collider c2 = collisionInfos[i].collider2;
			// Pairs with a destroyed, disabled or inactive collider are dropped, not retried.
			if(c1 != null && c1.enabled && c1.gameObject.activeInHierarchy && c2 != null && c2.enabled && c2.gameObject.activeInHierarchy)
			{
				Physics.IgnoreCollision(c1, c2, collisionInfos[i].ignore);
			}
		}
		collisionInfos.Clear();
		
		// Requests queued since the last Update wait one more Update before they are applied.
		collisionInfos.AddRange(collisionInfosNext);
		collisionInfosNext.Clear();
	}
}

/*
 * Ends an enemy's lunge on its first collision outside the animating voxel layer, then removes
 * itself. It also removes itself once the enemy is dead, not lunging, or knocked down.
 */
using System;
using UnityEngine;

public class EnemyAutoAttackMoveImpacter : MonoBehaviour
{
	private void LateUpdate()
	{
		if (this.enemy == null || this.enemy.isDead || !this.enemy.IsLunging || this.enemy.IsKnockedDown)
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		if (collisionInfo.collider.gameObject.layer != LayerManager.VoxelObjectAnimatingLayer)
		{
			this.enemy.StopLunging();
			UnityEngine.Object.Destroy(this);
		}
	}

	public Rigidbody thisRigidbody;

	public Enemy enemy;
}

/*
 * Carries one enemy's navigation inputs so its nav agent's DoUpdate can run as a job, possibly on
 * a worker thread. Prepare copies the snapshot in; RunJob performs the update, drops the enemy
 * reference and atomically lowers EnemyManager.EnemyNavJobsRunning.
 */
using System.Threading;
using UnityEngine;

public class EnemyNavUpdate : JALVIRIOJob
{
	public EnemyNavUpdate()
	{
		this.fromPool = false;
		this.enemy = null;
	}

	public void Prepare(Enemy enemy, float smoothDeltaTime, Vector3 localPosition, Quaternion localRotation, Vector3 trForward, float frameCount)
	{
		this.enemy = enemy;
		this.smoothDeltaTime = smoothDeltaTime;
		this.localPosition = localPosition;
		this.localRotation = localRotation;
		this.trForward = trForward;
		this.frameCount = frameCount;
	}

	/// <summary>
	/// Unlike the inline path in EnemyManager.Update, DoUpdateEnd is not called here. The counter
	/// is lowered even when the enemy or agent is null.
	/// </summary>
	public void RunJob(bool isWorkerThread)
	{
		if (this.enemy != null && this.enemy.navMeshAgent != null)
		{
			this.enemy.navMeshAgent.DoUpdate(this.smoothDeltaTime, this.localPosition, this.localRotation, this.trForward, this.frameCount);
		}
		this.ClearReferences();
		Interlocked.Decrement(ref EnemyManager.EnemyNavJobsRunning);
	}

	public void ClearReferences()
	{
		this.enemy = null;
	}

	public bool fromPool;

	public Enemy enemy;

	public float smoothDeltaTime;

	public Vector3 localPosition;

	public Quaternion localRotation;

	public Vector3 trForward;

	public float frameCount;
}

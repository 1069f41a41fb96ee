/*
 * Adds delayed stick-to behaviour on top of Trap. Once the base activation runs and
 * delaySpikeActivation seconds of frame time pass, the EnemyStickTo components are enabled. A
 * reset disables them after delaySpikeDeactivation seconds. SetDeactiveState also disables them at
 * once, and Trap calls it at startup and on every reset.
 */
using System.Collections;
using UnityEngine;

public class SpikePillarTrap : Trap
{
	public EnemyStickTo[] enemyStickTo;
	public GameObject[] voxelWeaponObjects;
	public float delaySpikeActivation = 3f;
	public float delaySpikeDeactivation = 3f;
	
	public override void DoActivateTrap(bool force)
	{
		base.DoActivateTrap(force);
		StartCoroutine(ActivateSpikes());
	}

	public override void DoResetTrap()
	{
		base.DoResetTrap();
		StartCoroutine(DeactivateSpikes());
	}

	protected override void SetDeactiveState()
	{
		base.SetDeactiveState();
		
		for (int i = 0, enemyStickToLength = enemyStickTo.Length; i < enemyStickToLength; i++)
		{
			enemyStickTo[i].Disable();
		}
	}
	
	IEnumerator ActivateSpikes()
	{
		float delay = delaySpikeActivation;
		// The delay is counted down in frame time. A delay of zero or less skips the loop, so the
		// components switch during the StartCoroutine call itself.
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		for (int i = 0, enemyStickToLength = enemyStickTo.Length; i < enemyStickToLength; i++)
		{
			enemyStickTo[i].Enable();
		}
	}
	IEnumerator DeactivateSpikes()
	{
		float delay = delaySpikeDeactivation;
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		for (int i = 0, enemyStickToLength = enemyStickTo.Length; i < enemyStickToLength; i++)
		{
			enemyStickTo[i].Disable();
		}
	}
}

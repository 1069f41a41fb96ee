/*
 * Shows the spinning blade weapon objects after a delay once the base Trap activates, and hides
 * them on reset. The weapons are also hidden at startup through SetDeactiveState. Clearing
 * slowSpin when the weapons appear makes Trap.LateUpdate accelerate the spin back toward full
 * speed.
 */
using System.Collections;
using UnityEngine;

public class SpinningBladesTrap : Trap
{
	public GameObject[] voxelWeaponObjects;
	public float delayWeaponActivation = 3f;
	/// <summary>
	/// With the default of zero, the wait loop is skipped and the weapons are hidden during the
	/// DoResetTrap call itself.
	/// </summary>
	public float delayWeaponDeactivation = 0f;

	public override void DoActivateTrap(bool force)
	{
		base.DoActivateTrap(force);
		StartCoroutine(ActivateWeapons());
	}

	public override void DoResetTrap()
	{
		base.DoResetTrap();
		StartCoroutine(DeactivateWeapons());
	}

	protected override void SetDeactiveState()
	{
		base.SetDeactiveState();
		for (int i = 0, voxelWeaponObjectsLength = voxelWeaponObjects.Length; i < voxelWeaponObjectsLength; i++)
		{
			voxelWeaponObjects[i].SetActive(false);
		}
	}
	
	IEnumerator ActivateWeapons()
	{
		float delay = delayWeaponActivation;
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		for (int i = 0, voxelWeaponObjectsLength = voxelWeaponObjects.Length; i < voxelWeaponObjectsLength; i++)
		{
			voxelWeaponObjects[i].SetActive(true);
		}
		slowSpin = false;
	}
	
	IEnumerator DeactivateWeapons()
	{
		float delay = delayWeaponDeactivation;
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		for (int i = 0, voxelWeaponObjectsLength = voxelWeaponObjects.Length; i < voxelWeaponObjectsLength; i++)
		{
			voxelWeaponObjects[i].SetActive(false);
		}
	}
}

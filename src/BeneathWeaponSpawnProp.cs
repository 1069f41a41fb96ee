/*
 * Spawns one weapon picked at random from the options, at one random position, with the given
 * chance, then removes this component. Outside Beneath and its hub this happens in Start; inside
 * them Start does not spawn, and the public InstantiateThePrefab does the work when called. Only
 * single player or the host spawns, and UGC levels remove the component unless worksInUGC is set.
 */
using System;
using UnityEngine;

public class BeneathWeaponSpawnProp : MonoBehaviour
{
	public WeaponInfo[] weaponOptionsInfo;

	public Transform[] positionOptions;

	public float chance = 1f;

	public bool fixedJoint;

	public bool kinematic = true;

	public bool worksInUGC;

	private void Start()
	{
		if (NetworkManager.IsMultiplayerAndNotHost || (!this.worksInUGC && GameManager.IsUGC))
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		if (!GameManager.IsBeneath && !GameManager.IsBeneathHub)
		{
			this.InstantiateThePrefab();
		}
	}

	public void InstantiateThePrefab()
	{
		float roll;
		// In Beneath, the roll and both picks come from the level generator's random source rather
		// than UnityEngine.Random.
		if (GameManager.IsBeneath)
		{
			roll = ModuleLevelGenerator.GetRandomValue();
		}
		else
		{
			roll = UnityEngine.Random.value;
		}
		// e.g. a chance of 0.25 spawns only when the roll is below 0.25.
		if (roll < this.chance)
		{
			int weaponIndex = 0;
			int positionIndex;
			if (GameManager.IsBeneath)
			{
				weaponIndex = ModuleLevelGenerator.GetRandomRange(0, this.weaponOptionsInfo.Length);
				positionIndex = ModuleLevelGenerator.GetRandomRange(0, this.positionOptions.Length);
			}
			else
			{
				weaponIndex = UnityEngine.Random.Range(0, this.weaponOptionsInfo.Length);
				positionIndex = UnityEngine.Random.Range(0, this.positionOptions.Length);
			}
			Transform spawnPoint = this.positionOptions[positionIndex];
			EntityManager.CreateWeapon(this.weaponOptionsInfo[weaponIndex].assetRef, spawnPoint.position, spawnPoint.rotation, PrideTor.Vector3Zero, 0UL, 0U, 0U, 0, false, this.fixedJoint, this.kinematic, true, false, false, false, this.freezePosAndRot, false, 0, 0);
			// The component is removed only after a spawn; a failed roll leaves it in place.
			UnityEngine.Object.Destroy(this);
		}
	}

	public bool freezePosAndRot;
}

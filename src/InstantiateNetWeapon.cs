/*
 * Spawns a weapon through EntityManager.CreateWeapon when enabled or on demand, then removes this
 * component so it runs only once. A WeaponInfo asset takes priority over the weaponPath string,
 * and with neither set nothing spawns. A weapon spawns free at this world pose, attaches to a
 * parent Enemy, or keeps this object's parent. In multiplayer, keeping the parent needs a TNObject
 * on that parent so its uid can be passed.
 */
using UnityEngine;

public class InstantiateNetWeapon : MonoBehaviour
{
	public string weaponPath;

	public Weapon weaponPrefab;

	public WeaponInfo weaponPrefabInfo;

	public bool keepParent;

	public bool fixedJoint;

	public bool kinematic;

	public bool freezePositionAndRotation;

	public bool doParentToBodypartExtra;

	public bool createImmediately = true;

	private void OnEnable()
	{
		if (createImmediately)
		{
			InstantiateThePrefab();
		}
	}

	public void InstantiateThePrefab()
	{
		// Passes the local pose and the Enemy's network ID. If no Enemy is above this object, no
		// weapon is created, though the component is still destroyed.
		if (doParentToBodypartExtra && weaponPrefabInfo)
		{
			Enemy parentEnemy = GetComponentInParent<Enemy>();
			if (parentEnemy)
			{
				EntityManager.CreateWeapon(weaponPrefabInfo.assetRef, base.transform.localPosition, base.transform.localRotation, PrideTor.Vector3Zero, 0uL, parentEnemy.GetNetworkID(), 0u, 0, false, fixedJoint, kinematic, true, false, false, false, freezePositionAndRotation, false, 65435, 0);
			}
		}
		else
		{
			// keepParent is cleared below when the multiplayer parent has no TNObject. This copy
			// keeps the original request, so that case creates nothing rather than a free weapon.
			bool requestedKeepParent = keepParent;
			uint parentID = 0u;
			if (keepParent && NetworkManager.IsMultiplayer)
			{
				TNet.TNObject parentTnObject = base.transform.parent.GetComponent<TNet.TNObject>();
				if (parentTnObject)
				{
					parentID = parentTnObject.uid;
				}
				else
				{
					keepParent = false;
				}
			}
			if (weaponPrefabInfo)
			{
				if (!keepParent)
				{
					// Reached either with no parent requested, which spawns at world pose, or in
					// multiplayer with an unusable parent, which skips spawning.
					if (!requestedKeepParent || !NetworkManager.IsMultiplayer)
					{
						EntityManager.CreateWeapon(weaponPrefabInfo.assetRef, base.transform.position, base.transform.rotation, PrideTor.Vector3Zero, 0uL, 0u, parentID, 0, false, fixedJoint, kinematic, true, false, false, false, freezePositionAndRotation);
					}
				}
				else if (NetworkManager.IsSinglePlayer)
				{
					// Cleared first so the check below only reparents an object created by this
					// call, never a stale one. The weapon then takes this object's parent and
					// local pose.
					NetObjectManager.LastInstantiatedObject = null;
					EntityManager.CreateWeapon(weaponPrefabInfo.assetRef, base.transform.localPosition, base.transform.localRotation, PrideTor.Vector3Zero, 0uL, 0u, parentID, 0, false, fixedJoint, kinematic, true, false, false, false, freezePositionAndRotation);
					if (NetObjectManager.LastInstantiatedObject)
					{
						NetObjectManager.LastInstantiatedObject.transform.SetParent(base.transform.parent);
						NetObjectManager.LastInstantiatedObject.transform.localPosition = base.transform.localPosition;
						NetObjectManager.LastInstantiatedObject.transform.localRotation = base.transform.localRotation;
					}
				}
				else
				{
					// Multiplayer with a parent TNObject: the local pose is passed together with
					// the parent uid.
					EntityManager.CreateWeapon(weaponPrefabInfo.assetRef, base.transform.localPosition, base.transform.localRotation, PrideTor.Vector3Zero, 0uL, 0u, parentID, 0, false, fixedJoint, kinematic, true, false, false, false, freezePositionAndRotation);
				}
			}
			else if (!string.IsNullOrEmpty(weaponPath))
			{
				if (!keepParent)
				{
					if (!requestedKeepParent || !NetworkManager.IsMultiplayer)
					{
						EntityManager.CreateWeapon(weaponPath, base.transform.position, base.transform.rotation, PrideTor.Vector3Zero, 0uL, 0u, parentID, 0, false, fixedJoint, kinematic, true, false, false, false, 0f, 0, 0, 0, false, freezePositionAndRotation);
					}
				}
				else if (NetworkManager.IsSinglePlayer)
				{
					NetObjectManager.LastInstantiatedObject = null;
					EntityManager.CreateWeapon(weaponPath, base.transform.localPosition, base.transform.localRotation, PrideTor.Vector3Zero, 0uL, 0u, parentID, 0, false, fixedJoint, kinematic, true, false, false, false, 0f, 0, 0, 0, false, freezePositionAndRotation);
					if (NetObjectManager.LastInstantiatedObject)
					{
						NetObjectManager.LastInstantiatedObject.transform.SetParent(base.transform.parent);
						NetObjectManager.LastInstantiatedObject.transform.localPosition = base.transform.localPosition;
						NetObjectManager.LastInstantiatedObject.transform.localRotation = base.transform.localRotation;
					}
				}
				else
				{
					EntityManager.CreateWeapon(weaponPath, base.transform.localPosition, base.transform.localRotation, PrideTor.Vector3Zero, 0uL, 0u, parentID, 0, false, fixedJoint, kinematic, true, false, false, false, 0f, 0, 0, 0, false, freezePositionAndRotation);
				}
			}
		}
		Object.Destroy(this);
	}
}

/*
 * Spawns the network object at objectPath at this transform's pose, then removes this component so
 * it spawns only once.
 */
using TNet;
using UnityEngine;

public class InstantiateNetObject : MonoBehaviour
{
	public string objectPath;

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
		NetObjectManager.Instantiate(objectPath, base.transform.position, base.transform.rotation);
		Object.Destroy(this);
	}
}

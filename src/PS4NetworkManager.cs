/*
 * The component destroys itself as soon as it wakes; CleanUp does nothing.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class PS4NetworkManager : NetworkManager
{
	protected override void Awake()
	{
		Object.Destroy(this);
	}

	protected override void CleanUp()
	{
	}
}

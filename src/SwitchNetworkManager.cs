using Unity.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SwitchNetworkManager : NetworkManager
{
	/// <summary>
	/// Destroyed in its own Awake so this platform variant never stays active.
	/// </summary>
	override protected void Awake()
	{
		// Make sure this component of the NetworkManager is not used.
		// Destory this whole component as to make sure it doesnt run a stray method.
		Destroy(this);
	}

	override protected void CleanUp()
	{

	}
}

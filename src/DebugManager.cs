/*
 * Static debug switches and helpers. Most helpers act on every active object of one type found
 * with Object.FindObjectsOfType, and one toggle creates or removes the PlayerDebug overlay.
 */
using UnityEngine;

public class DebugManager
{
	public static bool FreeCam;

	public static bool PlayerDebugData;

	public static void PopupError(string errorHeader, string errorText)
	{
	}

	/// <summary>
	/// Turning on adds a new object carrying PlayerDebug. Turning off destroys the object of the
	/// first PlayerDebug found, if there is one.
	/// </summary>
	public static void TogglePlayerDebug()
	{
		PlayerDebugData = !PlayerDebugData;
		if (PlayerDebugData)
		{
			new GameObject("Player Debug Data", typeof(PlayerDebug));
			return;
		}
		PlayerDebug playerDebug = Object.FindObjectOfType<PlayerDebug>();
		if (playerDebug)
		{
			Object.Destroy(playerDebug.gameObject);
		}
	}

	public static void KillAllEnemies()
	{
		Enemy[] enemies = Object.FindObjectsOfType<Enemy>();
		foreach (Enemy enemy in enemies)
		{
			enemy.Kill(playerBenefitDeath: false);
		}
	}

	public static void EntangleAllEnemies()
	{
		Enemy[] enemies = Object.FindObjectsOfType<Enemy>();
		foreach (Enemy enemy in enemies)
		{
			enemy.Entangle(10f);
		}
	}

	/// <summary>
	/// Objects whose Rigidbody is inactive are not returned by FindObjectsOfType, so they keep
	/// their setting.
	/// </summary>
	public static void SetAllRigidbodiesKinematic(bool kinematic)
	{
		Rigidbody[] rigidbodies = Object.FindObjectsOfType<Rigidbody>();
		foreach (Rigidbody rigidbody in rigidbodies)
		{
			rigidbody.isKinematic = kinematic;
		}
	}

	public static void EnableAllColliders()
	{
		Collider[] colliders = Object.FindObjectsOfType<Collider>();
		foreach (Collider collider in colliders)
		{
			collider.enabled = true;
		}
	}

	public static void DisbleAllColliders()
	{
		Collider[] colliders = Object.FindObjectsOfType<Collider>();
		foreach (Collider collider in colliders)
		{
			collider.enabled = false;
		}
	}
}

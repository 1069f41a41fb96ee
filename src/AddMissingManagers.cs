/*
 * Runs once on Awake: if no level has loaded yet or a new one is mid-load, it resets GameManager
 * values for the active scene and marks loading done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AddMissingManagers : MonoBehaviour
{
	public GameObject managersPrefab;

	public void Awake()
	{
		if (GameManager.HasNotFinishedLoadingNewLevel || !GameManager.HasLoadedAnyLevel)
		{
			GameManager.ResetValuesAfterLevelLoad(SceneManager.GetActiveScene().name);
			GameManager.HasNotFinishedLoadingNewLevel = false;
			GameManager.HasLoadedAnyLevel = true;
		}
		// Removes only this component; the GameObject stays.
		Object.Destroy(this);
	}
}

/*
 * At start, loads the named scene through Addressables with activation held back, waits for the
 * load, stops any BasicLoadSpin, and then activates the scene.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
	public string sceneName = "Splash";

	AsyncOperationHandle<SceneInstance> asyncLoad;

	bool playerPrefsInitialised = false;

	void Awake() {
	}

	IEnumerator Start()
	{
		//Load the splash scene asynchronously
		asyncLoad = Addressables.LoadSceneAsync(sceneName, LoadSceneMode.Single, false, 100);
		// Because activateOnLoad is false, IsDone means the scene is loaded but not yet active;
		// polling once per frame keeps the wait from blocking.
		while (!asyncLoad.IsDone)
			yield return null;

		var loadSpin = Object.FindObjectOfType<BasicLoadSpin>();
		if (loadSpin)
			loadSpin.Stop();

		Debug.Log(Time.realtimeSinceStartup + " Splash async load completed");

		// Yielding on activation makes the coroutine end only after the scene has become active.
		yield return asyncLoad.Result.ActivateAsync();
	}

	void OnPlayerPrefsInit() {
		Debug.Log("PlayerPrefs initialized");
		playerPrefsInitialised = true;
	}
}

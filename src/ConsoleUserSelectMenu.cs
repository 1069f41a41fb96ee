/*
 * Drives a console start screen that loads the FinalMenu scene through Addressables in the
 * background and waits for a gamepad press before activating it. The LoadAsyncScene coroutine and
 * Update share three flags. asyncLoadComplete lets Update begin reading input. Update sets tryLoad
 * when a start press is seen. The coroutine polls tryLoad, then sets doingLoad, which makes Update
 * return at once. Meanwhile Update shows or hides the press-to-start, language-select and select
 * prompts depending on whether the ConsoleLanguageSelect panel is open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class ConsoleUserSelectMenu : MonoBehaviour
{
	public ConsoleLanguageSelect consoleLanguageSelect;

	public GameObject pressToStartGameObject;

	public GameObject selectGameObject;

	public GameObject languageSelectGameObject;

	public CanvasGroup[] elementsToHideWhenSigningIn;

	private bool hidingElements;

	private AsyncOperationHandle<SceneInstance> asyncLoad;

	private bool tryLoad;

	/// <summary>
	/// Counts unscaled seconds since the language panel was last open. It resets to 0 on every
	/// frame the panel is showing.
	/// </summary>
	private float timeUnshowingLanguages;

	private bool doingLoad;

	private bool asyncLoadComplete;

	private void Awake()
	{
		GameManager.InMenu = true;
	}

	private void Start()
	{
		FadeScreen.SnapToValue(1f);
		FadeScreen.CrossFadeTarget = 0f;
		StartCoroutine(LoadAsyncScene("FinalMenu"));
		pressToStartGameObject.SetActive(false);
		languageSelectGameObject.SetActive(false);
		selectGameObject.SetActive(false);
	}

	private void Update()
	{
		if (doingLoad)
		{
			return;
		}
		if (!consoleLanguageSelect.showing)
		{
			timeUnshowingLanguages += Time.unscaledDeltaTime;
		}
		else
		{
			timeUnshowingLanguages = 0f;
		}
		if (asyncLoadComplete)
		{
			bool pressedBottomRow1 = InputSystem.GamepadButtonPressedBottomRow1();
			bool pressedBottomRow2 = InputSystem.GamepadButtonPressedBottomRow2();
			bool pressedTopRow1 = InputSystem.GamepadButtonPressedTopRow1();
			bool pressedStart = InputSystem.GamepadButtonPressedStart();
			// A start press counts only after the panel has been closed for more than 0.25 s, so
			// the press that picks a language and closes the panel does not also start the game.
			// If there is no such press, TopRow2 opens the language panel.
			if (timeUnshowingLanguages > 0.25f && (pressedBottomRow1 || pressedBottomRow2 || pressedTopRow1 || pressedStart))
			{
				tryLoad = true;
			}
			else if (InputSystem.GamepadButtonPressedTopRow2())
			{
				consoleLanguageSelect.Show();
				pressToStartGameObject.SetActive(false);
			}
		}
		// Once loading is done, the press-to-start and language prompts are shown only while the
		// language panel is hidden. The select prompt below is the reverse and does not wait for
		// the load.
		if (asyncLoadComplete)
		{
			if (consoleLanguageSelect.showing && pressToStartGameObject.activeSelf)
			{
				pressToStartGameObject.SetActive(false);
			}
			else if (!consoleLanguageSelect.showing && !pressToStartGameObject.activeSelf)
			{
				pressToStartGameObject.SetActive(true);
			}
			if (consoleLanguageSelect.showing && languageSelectGameObject.activeSelf)
			{
				languageSelectGameObject.SetActive(false);
			}
			else if (!consoleLanguageSelect.showing && !languageSelectGameObject.activeSelf)
			{
				languageSelectGameObject.SetActive(true);
			}
		}
		if (consoleLanguageSelect.showing && !selectGameObject.activeSelf)
		{
			selectGameObject.SetActive(true);
		}
		else if (!consoleLanguageSelect.showing && selectGameObject.activeSelf)
		{
			selectGameObject.SetActive(false);
		}
	}

	private IEnumerator LoadAsyncScene(string levelName)
	{
		yield return null;
		// With activateOnLoad false, the scene loads but stays inactive until ActivateAsync is
		// awaited below, so this screen stays up while loading.
		asyncLoad = Addressables.LoadSceneAsync(levelName, LoadSceneMode.Single, activateOnLoad: false);
		while (!asyncLoad.IsDone)
		{
			yield return null;
		}
		asyncLoadComplete = true;
		pressToStartGameObject.SetActive(true);
		Debug.Log("Async load completed " + levelName + " : " + tryLoad);
		// Polls every frame for the tryLoad flag set by Update. Setting doingLoad first stops
		// Update from reading input or toggling prompts during activation.
		while (true)
		{
			if (tryLoad)
			{
				doingLoad = true;
				FadeScreen.SnapToValue(1f);
				FadeScreen.CrossFadeTarget = 0f;
				Debug.Log("Async load activating " + levelName);
				yield return asyncLoad.Result.ActivateAsync();
				break;
			}
			yield return null;
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.AddressableAssets;

public class SplashLoad : MonoBehaviour
{
	public Image fadeImage;
	public Text earlyAccessVersionText;
	public Text buildInfoText;
	public CanvasGroup fmodLogo;
	public GameObject madeWithUnityLogo;
	public GameObject regularSplashStuff;

	public static string LevelLoadOverride = "";
	private float timePassed = 0f;

	private const float FadeSpeed = 1f;
	private const float MinTimeOnScreen = 0.1f;
	private const float StandardWaitTime = 6f;

	private AsyncOperationHandle<SceneInstance> asyncLoad;
	private bool loadStarted = false;
	private bool trySkip = false;

	#if !PTTR_PAID_ONLY
	private void Awake()
	{
		// delete the unity logo and show the rest of the splash
		if(madeWithUnityLogo)
		{
			Destroy(madeWithUnityLogo);
		}

		if(regularSplashStuff)
		{
			regularSplashStuff.SetActive(true);
		}

		GameManager.InMenu = true;
		Debug.Log(Time.realtimeSinceStartup + " Splash scene Awake");

		string[] args = System.Environment.GetCommandLineArgs();
		for(int i = 0; i < args.Length; i++)
		{
			if(args[i] == "loadlo" && i + 1 < args.Length)
			{
				LevelLoadOverride = args[i + 1];
				i++;
			}
		}

		PaintTheTownRed.ReadBuildInfo();

		int earlyAccessType = 0;
		if(earlyAccessVersionText)
		{
			earlyAccessVersionText.text = "";
		}

		if(earlyAccessType != 0)
		{
			buildInfoText.text = "1.0     r" + PaintTheTownRed.RuntimeBuildID;
		}
		else
		{
			buildInfoText.text = PaintTheTownRed.RuntimeVersion + "     r" + PaintTheTownRed.RuntimeBuildID;
		}
	}

	private IEnumerator Start()
	{
		Debug.Log(Time.realtimeSinceStartup + " Splash scene Start");
		
		LoadLevel();

		Color c = fadeImage.color;
		c.a = 1f;
		fadeImage.color = c;

		float t = 0f;
		while(t < 1f)
		{
			t += Time.deltaTime;
		}

		t = 0f;
		while(t < 1f)
		{
			t += Time.deltaTime;

			if(t > 1f)
			{
				t = 1f;
			}

			c.a = (1f - t) * (1f - t);
			fadeImage.color = c;

			yield return null;
		}

		// wait 5 seconds
		t = 5f;
		while(t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		// fade to black
		t = 0f;
		while(t < 1f)
		{
			t += Time.deltaTime * FadeSpeed;

			if(t > 1f)
			{
				t = 1f;
			}

			c.a = t * t;
			fadeImage.color = c;
			yield return null;
		}

		trySkip = true;
	}

	private void Update()
	{
		timePassed += Time.deltaTime;

		FinalMenu.FmodTimeRemaining -= Time.deltaTime;
		if(InputSystem.GetButtonDown(InputSystem.ActionUICancel))
		{
			trySkip = true;
		}
	}

	private void LoadLevel()
	{
		loadStarted = true;
		if(!string.IsNullOrEmpty(LevelLoadOverride))
		{
			StartCoroutine(LoadAsyncScene(LevelLoadOverride));
		}
		else
		{
			StartCoroutine(LoadAsyncScene("FinalMenu"));
		}
	}

	private IEnumerator LoadAsyncScene(string levelName)
	{
		yield return null;

		asyncLoad = Addressables.LoadSceneAsync(levelName, LoadSceneMode.Single, activateOnLoad: false, 100);

		while(!asyncLoad.IsDone)
		{
			yield return null;
		}

		Debug.Log("Async load completed " + levelName);

		while(true)
		{
			// check skip
			if(trySkip)
			{
				if(FinalMenuMainMenu.GoToBeneathMenuStraightAway || timePassed > MinTimeOnScreen)
				{
					FadeScreen.SnapToValue(1f);
					FadeScreen.CrossFadeTarget = 0f;
					Debug.Log("Async load activating " + levelName);
					yield return asyncLoad.Result.ActivateAsync();
					break;
				}
			}

			yield return null;
		}
		
		Debug.Log("Async load activated " + levelName);
	}
	#endif
}

/*
 * Shows a pause overlay and waits for a gamepad choice before sign-in or quitting. The Instance
 * getter builds the overlay from EntityManager's prefab on first use, and Awake records it. Show
 * stamps the real time and takes UI input away from Rewired players. Update waits one real-time
 * second before revealing the prompts and reading buttons. Destroying the object, as Hide does,
 * undoes the overlay's pause and gives UI input back.
 */
using Beebyte.Obfuscator;
using Rewired.Integration.UnityUI;
using UnityEngine;

public class ConsoleNoUser : MonoBehaviour
{
	private static ConsoleNoUser _Instance;

	public static ConsoleNoUser Instance
	{
		get
		{
			if (_Instance == null)
			{
				// Load and create
				GameObject menuObject = GameObject.Instantiate(EntityManager.Instance.consoleNoUserMenuObject);

				// Awake on the new object may already have set _Instance; this assignment stores
				// the same component either way.
				_Instance = menuObject.GetComponent<ConsoleNoUser>();
			}
			return _Instance;
		}
	}

	public GameObject buttonPrompt1;
	public GameObject buttonPrompt2;

	private float timePoppedUp;
    
    /// <summary>
    /// Static flag other code can read; set by Show and cleared in OnDestroy.
    /// </summary>
    public static bool IsShowing;

	private void Awake()
	{
		_Instance = this;
	}


	void OnEnable()
	{
		// Pauses only if nothing else has, and marks the pause as overlay-caused so OnDestroy
		// knows it may undo it.
		if (!GameManager.Paused)
		{
			GameManager.PausedFromOverlay = true;
			GameManager.Pause();
		}

		// Prompts stay hidden until Update's one-second delay has passed.
		if (buttonPrompt1.activeSelf)
		{
			buttonPrompt1.SetActive(false);
		}

		if (buttonPrompt2.activeSelf)
		{
			buttonPrompt2.SetActive(false);
		}
	}

	void OnDestroy()
	{
		_Instance = null;

		// A pause not marked as overlay-caused is left in place.
		if (GameManager.Paused && GameManager.PausedFromOverlay)
		{
			GameManager.UnPause(true);
		}
        
		IsShowing = false;
        
        // Reverses Show by letting every Rewired player drive the UI again.
        RewiredStandaloneInputModule rewiredStandaloneInputModule = FindObjectOfType<RewiredStandaloneInputModule>();
        if (rewiredStandaloneInputModule)
        {
            rewiredStandaloneInputModule.UseAllRewiredGamePlayers = true;
        }
	}


	// Update is called once per frame
	void Update ()
	{
		// realtimeSinceStartup keeps running while paused; if Show ran at 10.0, prompts appear and
		// buttons count once the clock passes 11.0.
		if (timePoppedUp < Time.realtimeSinceStartup - 1.0f)
		{
			if (!buttonPrompt1.activeSelf)
			{
				buttonPrompt1.SetActive(true);
			}

			if (!buttonPrompt2.activeSelf)
			{
				buttonPrompt2.SetActive(true);
			}

			bool buttonPress1 = InputSystem.GamepadButtonPressedBottomRow1();
			bool buttonPress2 = InputSystem.GamepadButtonPressedTopRow2();

			// When both buttons are pressed in the same frame, the first one wins.
			if (buttonPress1)
			{
                ButtonSignIn();
			}

			else if (buttonPress2)
			{
				ButtonReturnToMenu();
			}
		}
	}

	public void Show()
	{
		timePoppedUp = Time.realtimeSinceStartup;
        
        IsShowing = true;
        
        // With UseAllRewiredGamePlayers off and an empty player list, no Rewired player drives the
        // UI while the overlay shows.
        RewiredStandaloneInputModule rewiredStandaloneInputModule = FindObjectOfType<RewiredStandaloneInputModule>();
        if (rewiredStandaloneInputModule)
        {
            rewiredStandaloneInputModule.UseAllRewiredGamePlayers = false;
            rewiredStandaloneInputModule.RewiredPlayerIds = new int[0];
        }
	}

	/// <summary>
	/// Does nothing when no instance exists; destroying runs OnDestroy's cleanup.
	/// </summary>
	public static void Hide()
	{
		if (_Instance)
		{
			Destroy(_Instance.gameObject);
		}
	}

	[SkipRename]
	public void ButtonSignIn()
	{
	}

	[SkipRename]
	public void ButtonReturnToMenu()
	{
		GameManager.Quit();
	}

	[SkipRename]
	public void ButtonContinue()
	{
		Hide();
	}
}

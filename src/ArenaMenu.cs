using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ArenaMenu : MonoBehaviour
{
	private List<Toggle> challengeToggles = new List<Toggle>(); // references to all the toggles created for arena challenges (zero will be the first arena)
	public static bool StartInCoop;

	public GameObject challengeOptionPrefab;			// prefab that displays an arena
	public RectTransform challengeAreaContent;			// scrollable content that displays all the arena options
	public ToggleGroup challengeOptionsToggleGroup;		// toggle group for the options
	
	public GameObject backButton; // back button

	public GameObject deselectLevelButton; // for deselecting a leaderboard (random/any score)
	
	public GameObject[] singlePlayerObjects; // objects to activate when single player is selected
	public GameObject[] coopObjects; // objects to activate when coop is selected

	public Toggle toggleSingle; // toggle for single player
	public Toggle toggleCoop; // toggle for coop

	public Toggle toggleLeaderboardGlobal; // toggle for showing global leaderboards
	public Toggle toggleLeaderboardFriends; // toggle for showing friends-only leaderboards
	
	public Button playButton;

	private float topOffset = 7; // auto-size content
	private float buffer = 7; // auto-size content
	private float optionHeight = 185; // auto-size content
	private Vector3 Vector3One = new Vector3( 1, 1, 1); // tiny garbage
	private int selectedChallenge; // 0 and above denote an actual arena challenge, -1 = any score
	public LeaderboardMenu leaderboardMenu; // menu that displays the leaderboard

	private MultiplayerMenu multiplayerMenu;
	private BaseMenu baseMenu;
	private BaseMenu.MenuArea arenaMenuArea; // the area the arena menu is in within BaseMenu
	// initialize values on scene start
	private void Start()
	{
		baseMenu = FindObjectOfType<BaseMenu>();
		arenaMenuArea = baseMenu.GetMenuArea( "ArenaFirst"); // the area name
		baseMenu.AddActivateCallback( arenaMenuArea, ArenaMenuAreaActivated);
		multiplayerMenu = FindObjectOfType<MultiplayerMenu>(); // used for toggling visibility of coop-only elements of coop lobby menu
		int challengeNum = 3; // number of arena challenges (excluding any score option) - update to reflect the actual number of challenges
		// Height is challengeNum rows of optionHeight plus buffer, plus topOffset; with 3
		// challenges that is 3 * (185 + 7) + 7 = 583.
		challengeAreaContent.sizeDelta = new Vector2( 0, (challengeNum * (optionHeight + buffer)) + topOffset); // make the scroll area long enough for the correct number of challenges

		// show the leadboards if they're currently enabled
		if (toggleLeaderboardGlobal.isOn)
		{
			leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Global);
		}
		else if (toggleLeaderboardFriends.isOn)
		{
			leaderboardMenu.SetDisplayType(LeaderboardMenu.DisplayType.Friends);
		}
		
		// The leaderboard index is selectedChallenge + 1 because index 0 is the Any Score board,
		// so challenge 0 maps to leaderboard 1.
		leaderboardMenu.ShowLeaderboardForArenaChallenge(selectedChallenge + 1); // +1 because 0 for level selection = Any Score leaderboard (this cleans up leftover stuff from the last time this scene was opened, and has the LB manager get the leaderboard)

		// default to single player
		if (StartInCoop)
		{
			toggleCoop.isOn = true;
			toggleSingle.isOn = false;
		}
		else
		{
			toggleCoop.isOn = NetworkManager.IsMultiplayer;
			toggleSingle.isOn = !NetworkManager.IsMultiplayer;
		}
		
		// Passes 1 when StartInCoop or already multiplayer, matching the toggles set just above;
		// SetMultiplayer only acts when the passed mode agrees with the toggle that is on.
		SetMultiplayer((!StartInCoop && !NetworkManager.IsMultiplayer) ? 0 : 1); // start in coop if it was set while the menu was loaded
		
		for ( int iChallenge = 0; iChallenge < challengeNum; iChallenge++)
		{
			var challengeOption = Instantiate( challengeOptionPrefab);
		    var rectTransform = challengeOption.GetComponent<RectTransform>();
			rectTransform.SetParent( challengeAreaContent);
			rectTransform.localScale = Vector3One;
			// Each option sits one row lower than the last; challenge 2 gets y = -(2 * 192 + 7) =
			// -391, and x = 10 leaves a side margin.
			rectTransform.localPosition = new Vector3( 10, -((iChallenge * (optionHeight + buffer)) + topOffset), 0); // remember to update z position if you make the arenamenu 3d!
			// Width is the content width minus 20, giving 10 on each side to match the x offset of
			// 10.
			rectTransform.sizeDelta = new Vector2( challengeAreaContent.sizeDelta.x - 20, optionHeight); // stretch to full width of content area minus side margins

			var option = challengeOption.GetComponent<ChallengeOption>();
			option.challengeIndex = iChallenge;
			option.Setup();
			
			var toggle = challengeOption.GetComponentInChildren<Toggle>();
			challengeToggles.Add( toggle);

			Toggle.ToggleEvent toggleEvent = new Toggle.ToggleEvent();
			toggleEvent.AddListener(  ChallengeTogglePressed);
			// Replacing onValueChanged with a fresh event drops any listeners the prefab carried,
			// so only ChallengeTogglePressed runs.
			toggle.onValueChanged = toggleEvent;

			toggle.group = challengeOptionsToggleGroup;
		}
		
		if ( challengeToggles.Count > 0)
		{
			challengeToggles[ 0].isOn = true; // toggle first challenge on by default
			// Called directly so the first challenge's leaderboard is requested even if setting
			// isOn raised no change event.
			ChallengeTogglePressed( true);
		}
	}

	/// <summary>
	/// Runs each time BaseMenu shows the arena area, resyncing the solo/coop toggles with the
	/// network state and the StartInCoop flag.
	/// </summary>
	private void ArenaMenuAreaActivated()
	{
		// default to single player
		if (StartInCoop)
		{
			toggleCoop.isOn = true;
			toggleSingle.isOn = false;
		}
		else
		{
			toggleCoop.isOn = NetworkManager.IsMultiplayer;
			toggleSingle.isOn = !NetworkManager.IsMultiplayer;
		}
		
		SetMultiplayer((!StartInCoop && !NetworkManager.IsMultiplayer) ? 0 : 1); // start in coop if it was set while the menu was loaded
	}

	/// <summary>
	/// Excluded from renaming so the method can still be bound by name from UI events.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ChallengeTogglePressed( bool toggleOn) // select the pressed option and show its leaderboard
	{
		// Every toggle in the group fires this, including the one turning off, so the handler
		// looks up whichever toggle is on rather than trusting toggleOn.
		for ( int iChallenge = 0; iChallenge < challengeToggles.Count; iChallenge++)
		{
			if ( challengeToggles[ iChallenge].isOn) // this is the one that's toggled on
			{
				if( selectedChallenge == iChallenge)
				{
					// The same challenge is still selected, so the leaderboard is not requested
					// again.
					break;
				}

				selectedChallenge = iChallenge;
				
				// show the leaderboard for this arena challenge in the panel (+1 because first challenge = Any Score)
				leaderboardMenu.ShowLeaderboardForArenaChallenge( selectedChallenge + 1);
				
				return;
			}
		}
	}

	private void Update()
	{
		// True when a coop session exists but the coop toggle is off, which forces the toggle over
		// to coop without a button press.
		var goingCoop = !toggleCoop.isOn && NetworkManager.IsMultiplayer; // update MP regardless of state if changed somewhere else in the code (i.e. this is how it displays remote changes from being in a coop lobby already when you go back to the arena menu)
		if ( goingCoop || InputSystem.GetButtonDown(InputSystem.ActionUIToggleMultiplayer)) // toggle MP
		{
			// Holds the coop toggle's old state: if coop was on, the menu switches to single,
			// hence the name.
			bool wasSingleSelected = toggleCoop.isOn;
			toggleSingle.isOn = wasSingleSelected;
			toggleCoop.isOn = !wasSingleSelected;
			
			// Passes 0 when switching to single and 1 when switching to coop, matching the toggles
			// just set.
			SetMultiplayer( (wasSingleSelected) ? 0 : 1);
		}

		if (toggleCoop.isOn)
		{
			// only host can start the match in a coop lobby and there needs to be at least two players connected. Player count is in case someone left, to prevent host from being able to play solo
			playButton.gameObject.SetActive(NetworkManager.IsMultiplayerAndHost && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers > 1 && NetworkManager.AllPlayersConnected); // toggle play button depending on if you're MP or not (MP is what changes, look at the toggle functions to see that apart from the player count check above
		}
		else
		{
			playButton.gameObject.SetActive(true);
		}
	}

	// resets lobby states
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void SetMultiplayer( int multiplayer)
	{
		// Requires the matching toggle, so a mode value that disagrees with the toggles changes no
		// objects.
		if ( multiplayer == 0 && toggleSingle.isOn) // single player
		{
			ObjectUtils.DeactivateGameobjects( coopObjects);
			multiplayerMenu.SetVisibilityOfCoopElements( false);
			ObjectUtils.ActivateGameobjects( singlePlayerObjects);
			
			if( NetworkManager.Instance.IsConnected)
			{
				Debug.Log( "ArenaMenu.SetMultiplayer disconnecting existing game session");
				NetworkManager.Instance.Disconnect(); // exit just in case they're still connected to a coop lobby (this fixes bug where it didn't reset properly)
			}
		}
		else if ( (multiplayer == 1) && toggleCoop.isOn) // coop
		{
			ObjectUtils.DeactivateGameobjects( singlePlayerObjects);
			ObjectUtils.ActivateGameobjects( coopObjects);
			multiplayerMenu.SetVisibilityOfCoopElements( true);
		}

		// Cleared on every call, so StartInCoop only affects the first mode setup after it is set.
		StartInCoop = false;
	}
	
	// leaderboard display for friends/global
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void SetLeaderboardDisplayType(int blah)
	{
		// add 1 to selected chalenge because level 0 = Random/any score - doesn't affect other pages, they use 0 = start of list for their leaderboards
		
		if ( toggleLeaderboardGlobal.isOn)
		{
			if ( leaderboardMenu.SetDisplayType( LeaderboardMenu.DisplayType.Global))
			{
				// Refetched only when SetDisplayType returns true.
				leaderboardMenu.ShowLeaderboardForArenaChallenge( selectedChallenge + 1);
			}
		}
		else if ( toggleLeaderboardFriends.isOn && leaderboardMenu.SetDisplayType( LeaderboardMenu.DisplayType.Friends))
		{
			leaderboardMenu.ShowLeaderboardForArenaChallenge( selectedChallenge + 1);
		}
	}
		
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void Play()
	{
		// Both branches load the "Arena" level after the difficulty mode and fight index are
		// reset.
		DifficultyManager.SetMode( true);

		Arena.CurrentFightIndex = 0;

		if (NetworkManager.IsSinglePlayer)
		{
			// this just replaces Any Score with the first arena challenge for single player (just because it's easier this way - so many checks for it...
			if (selectedChallenge < 0)
			{
				// A negative value means Any Score; single player starts the first challenge
				// instead.
				selectedChallenge = 0;
			}
			Arena.CurrentChallengeIndex = selectedChallenge; // current challenge index, used to display the name of the arena when starting it initially (arenaMenuDisplayName)
			GameManager.LoadLevel( "Arena", false, selectedChallenge);
		}
		else
		{
			// Coop loads using the level info of the current server rather than the local
			// selection.
			GameManager.LoadLevel( "Arena", false, ServerListManager.thisServer.levelInfo);
		}
	}
}

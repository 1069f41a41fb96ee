using System.Collections.Generic;
using System.Text;
using AOT;
using Steamworks;
using UnityEngine;

/// <summary>
/// Owns the Steamworks session. Awake initializes it once per play session, Update pumps callbacks,
/// and OnDestroy stores stats and shuts Steam down. It also caches other players' persona names by
/// 64-bit Steam ID.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    protected static SteamManager s_instance;
    /// <summary>
    /// Unity's == reports a destroyed component as null, so this yields a real null rather than a
    /// dead reference.
    /// </summary>
    protected static SteamManager Instance { get { if (s_instance == null) { return null; } return s_instance; } }
 
    protected bool m_bInitialized = false;

    protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    public const int blahA = 337800;

    protected static bool s_EverInitialized = false;

    static bool SteamAllowed = true;

    public static bool Initialized { get { return Instance != null && Instance.m_bInitialized; } }

    protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) { Debug.LogWarning(pchDebugText); }

    /// <summary>
    /// Statics can survive entering play mode again in the editor. Resetting them here lets Awake
    /// initialize again without hitting the double-initialization exception.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void InitOnPlayMode()
    {
        s_EverInitialized = false;
        s_instance = null;
    }

    protected virtual void Awake()
    {
        // check for -nosteam comand line arg
        string[] args = System.Environment.GetCommandLineArgs();
        if (args != null)
        {
            // The match ignores case. Once SteamAllowed is false, nothing here sets it back to
            // true.
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == "-nosteam")
                {
                    SteamAllowed = false;
                }
            }
        }

        if (SteamAllowed)
        {
            // A second instance destroys its own GameObject, so only the first one owns the Steam
            // session.
            if (s_instance != null)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = this;

            // This flag is set only after a successful Init. A failed Init can therefore be
            // retried by a later instance, but a second successful one throws.
            if (s_EverInitialized)
            {
                throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
            }

            DontDestroyOnLoad(gameObject);

            // These checks only log; startup continues either way.
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try
            {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
                // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
                // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
                // remove steam_appid.txt from the game depot.
                if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
                {
                    Application.Quit();
                    return;
                }
            }
            catch (System.DllNotFoundException e)
            { // We catch this exception here, as it will be the first occurence of it.
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
                Application.Quit();
                return;
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code]steam_appid.txt[/code] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code]steam_appid.txt[/code] file.
            // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            m_bInitialized = SteamAPI.Init();
            if (!m_bInitialized)
            {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
                // m_bInitialized stays false, so OnEnable, Update and OnDestroy skip every Steam
                // call.
                return;
            }

            CSteamID steamID = SteamUser.GetSteamID();
            
            // A salted MD5 of the decimal Steam ID lets the account be tagged without sharing the
            // raw ID. It stays empty when Steam is disabled or Init fails.
            SteamIDHash = NetUtils.Md5Sum(steamID.m_SteamID.ToString() + "YOUR_STEAMID_HASH_SALT");
            
            NetworkManager.Instance.SetLocalPlayerName(SteamFriends.GetPersonaName());

            s_EverInitialized = true;
        }
    }

    protected virtual void OnEnable()
    {
        if (SteamAllowed)
        {
            if (s_instance == null)
            {
                s_instance = this;
            }

            if (!m_bInitialized)
            {
                return;
            }

            // The delegate is kept in a field so it stays alive while native code holds it. It is
            // registered only once.
            if (m_SteamAPIWarningMessageHook == null)
            {
                // Set up our callback to receive warning messages from Steam.
                // You must launch with "-debug_steamapi" in the launch args to receive warnings.
                m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
            }

            // Results of RequestUserInformation arrive through this callback. Without it, IDs
            // queued in CurrentNameSearches would never resolve.
            m_PersonaStateChanged = Callback<PersonaStateChange_t>.Create(OnPersonaStateChanged);
        }
        else
        {
            // With -nosteam, Update and OnDestroy make no Steam calls.
            m_bInitialized = false;
        }
    }

    protected virtual void OnDestroy()
    {
        if (s_instance == this)
        {
            Debug.Log("SteamManager CleanUp start");

            // This is cleared before the init check, so Initialized reports false even when Init
            // had failed.
            s_instance = null;

            if (!m_bInitialized)
            {
                return;
            }

            // Stats are stored before Shutdown, because Steam calls no longer work once the API is
            // shut down.
            StatsManager.StoreStats(true);
            GameManager.ClearRichPresence();

            Shutdown();

            Debug.Log("SteamManager CleanUp complete");
        }
    }

    protected virtual void Update()
    {
        if (!m_bInitialized)
        {
            return;
        }

        // Steam callbacks, including persona changes, are delivered only when this runs each
        // frame.
        SteamAPI.RunCallbacks();
    }
    
    /// <summary>
    /// 100 is only the starting capacity, not a limit.
    /// </summary>
    public static Dictionary<ulong, string> FoundUsernames = new Dictionary<ulong, string>(100);
    public static List<ulong> CurrentNameSearches = new List<ulong>(100);
    
    public static string SteamIDHash = "";
    
    private const string UnknownName = "[unknown]";

    /// <summary>
    /// Returns a cached name or one Steam already holds. Otherwise it queues one lookup per ID and
    /// returns null. While that lookup is pending, repeat calls return null without asking Steam
    /// again, so callers must retry later.
    /// </summary>
    public static string GetUsername(ulong idulong)
    {
        string friendName = null;

        if (!FoundUsernames.TryGetValue(idulong, out friendName) && !CurrentNameSearches.Contains(idulong))
        {
            CSteamID id = new CSteamID(idulong);
            string personaName = SteamFriends.GetFriendPersonaName(id);
            // An empty name and the placeholder both count as not yet loaded.
            if (string.IsNullOrEmpty(personaName) || personaName == UnknownName)
            {
                CurrentNameSearches.Add(idulong);
                // true asks for the name only, not the avatar.
                SteamFriends.RequestUserInformation(id, true);
            }
            else
            {
                FoundUsernames[idulong] = personaName;
                friendName = personaName;
            }
        }

        return friendName;
    }

    /// <summary>
    /// Same rules as the ulong overload.
    /// </summary>
    public static string GetUsername(CSteamID steamID)
    {
        string friendName = null;

        ulong idulong = steamID.m_SteamID;
        if (!FoundUsernames.TryGetValue(idulong, out friendName) && !CurrentNameSearches.Contains(idulong))
        {
            string personaName = SteamFriends.GetFriendPersonaName(steamID);
            if (string.IsNullOrEmpty(personaName) || personaName == UnknownName)
            {
                CurrentNameSearches.Add(idulong);
                SteamFriends.RequestUserInformation(steamID, true);
            }
            else
            {
                FoundUsernames[idulong] = personaName;
                friendName = personaName;
            }
        }

        return friendName;
    }
    
    static Callback<PersonaStateChange_t> m_PersonaStateChanged;

    void OnPersonaStateChanged(PersonaStateChange_t pCallback)
    {
        // Caches the name for every persona change, including users never searched for, and
        // overwrites any earlier entry.
        string name = SteamFriends.GetFriendPersonaName(new CSteamID(pCallback.m_ulSteamID));
        FoundUsernames[pCallback.m_ulSteamID] = name;
        
        if (CurrentNameSearches.Contains(pCallback.m_ulSteamID))
        {
            CurrentNameSearches.Remove(pCallback.m_ulSteamID);
        }
    }

    /// <summary>
    /// Returns an empty string when Steam is not initialized or no beta branch is active.
    /// </summary>
    public static string GetBranchName()
    {
        if (!Initialized)
        {
            return "";
        }

        // name is an out parameter, so these spaces are discarded. 30 caps the length of the
        // returned name.
        string name = "                             ";
        if (SteamApps.GetCurrentBetaName(out name, 30))
        {
            return name;
        }
        else
        {
            return "";
        }
    }

    static bool HasShutdown = false;

    /// <summary>
    /// SteamAPI.Shutdown runs at most once per process, whichever caller gets here first.
    /// </summary>
    public static void Shutdown()
    {
        if (!HasShutdown)
        {
            HasShutdown = true;
            SteamAPI.Shutdown();
        }
    }
}

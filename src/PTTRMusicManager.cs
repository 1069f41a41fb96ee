/*
 * Static wrapper around a single instance of the main music event and a set of FMOD Studio
 * parameters. Init must run first: it creates and, if music is on, starts the instance, loads its
 * sample data, caches every parameter ID and pushes the stored ambience level. Global parameters
 * are written through the Studio system and local ones through the music instance, and several
 * values are mirrored in static fields so CurrentParameters can report them. Intensity and volume
 * fade are ramped over time by per-frame calls rather than set in one step.
 */
using System;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;
using UnityEngine.Events;
using UnityEngine.UI;
using FMOD;
using System.Security.Policy;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

public static class PTTRMusicManager
{
    public const string MainMusicEventName = "event:/Music/Main_Music";
    private static FMOD.Studio.EventInstance fmodMusicEventInstance;

    /// <summary>
    /// SetLevel sends these values as floats to Game_Level, so Ruins_2 arrives as 8; renumbering
    /// changes what FMOD receives.
    /// </summary>
    [Serializable]
    public enum Level
    {
        Main_Menu = 0,
        Facility = 1,

        Caves_1 = 2,
        Caves_2 = 3,
        Caves_3 = 4,

        Crystal_Caverns_1 = 5,
        Crystal_Caverns_2 = 6,

        Ruins_1 = 7,
        Ruins_2 = 8,
        Ruins_3 = 9,
        
        Islands_1 = 10,
        Islands_2 = 11,

        Construct_1 = 12,
        Construct_2 = 13,

        Fire_and_Blood_1 = 14,
        Fire_and_Blood_2 = 15,

        Construct_Biker_Bar = 16,
        Construct_Disco = 17,
        Construct_Prison = 18,
        Construct_Pirate_Cove = 19,
        
        Null = 20,


    }
    public static string ParameterValue_Level = "Main";
    public const string ParameterName_Level = "Game_Level";
    private static FMOD.Studio.PARAMETER_ID ParameterID_Level;
    

    /// <summary>
    /// SetState sends the number as a float to Music State; CurrentParameters casts the read-back
    /// float through int to this enum for display.
    /// </summary>
    [Serializable]
    public enum State
    {
        Arrival = 0,
        Explore = 1,
        Detected = 2,
        Combat1 = 3,
        Combat2 = 4,
        Transition = 5,
        Death = 6,
        Success = 7,
        Shop = 8,
        Loading = 9,
        BossIntro = 10,
        Credits = 11,
        Stop = 12,
        LoadingScenario = 13,
        Challenge = 14,
    }
    public const string ParameterName_State = "Music State";
    public static string ParameterValue_State = "Arrival";
    /// <summary>
    /// The State enum, not ParameterValue_State, is what SetState sends.
    /// </summary>
    private static FMOD.Studio.PARAMETER_ID ParameterID_State;

    public const string ParameterName_Volume = "Music_Volume";
    private static FMOD.Studio.PARAMETER_ID ParameterID_Volume;
    public const string ParameterName_WireframeBrightness = "Wireframe_Brightness";
    private static FMOD.Studio.PARAMETER_ID ParameterID_WireframeBrightness;
    public const string ParameterName_Population = "Population";
    private static FMOD.Studio.PARAMETER_ID ParameterID_Population;


    public const string ParameterName_CombatProximity = "Proximity";
    public static float ParameterValue_CombatProximity = 0f;
    private static FMOD.Studio.PARAMETER_ID ParameterID_CombatProximity;

    public const string ParameterName_CombatDetection = "Detection";
    public static float ParameterValue_CombatDetection = 0f;
    private static FMOD.Studio.PARAMETER_ID ParameterID_CombatDetection;

    public const string ParameterName_CombatIntensity = "Intensity";
    public static float ParameterValue_CombatIntensity = 0f;
    private static FMOD.Studio.PARAMETER_ID ParameterID_CombatIntensity;

    public const string ParameterName_PursuerDistance = "PursuerDistance";
    private static FMOD.Studio.PARAMETER_ID ParameterID_PursuerDistance;

    public const string ParameterName_VolumeFade = "volumeFade";
    private static FMOD.Studio.PARAMETER_ID ParameterID_VolumeFade;

    public const string ParameterName_AmbienceLevel = "AmbienceLevel";
    private static FMOD.Studio.PARAMETER_ID ParameterID_AmbienceLevel;
    public const string ParameterName_Wind = "rain_intensity";
    private static FMOD.Studio.PARAMETER_ID ParameterID_Wind;
    public const string ParameterName_Rain = "wind_intensity";
    private static FMOD.Studio.PARAMETER_ID ParameterID_Rain;
    public const string ParameterName_BloodRain = "blood_rain_intensity";
    private static FMOD.Studio.PARAMETER_ID ParameterID_BloodRain;
    public const string ParameterName_Warning = "Warning";
    private static FMOD.Studio.PARAMETER_ID ParameterID_Warning;
    /// <summary>
    /// Given as "parameter:/" paths instead of bare names; both are looked up on the Studio system
    /// like the other global parameters.
    /// </summary>
    public const string ParameterName_NewMusic = "parameter:/Music/NewMusic";
    private static FMOD.Studio.PARAMETER_ID ParameterID_NewMusic;
    public const string ParameterName_MusicAction = "parameter:/Music/Action";
    private static FMOD.Studio.PARAMETER_ID ParameterID_MusicAction;


    /// <summary>
    /// Starts true so Init starts the music; StopMainMusic and PlayMainMusic flip it only on a real
    /// change, so repeated calls do nothing.
    /// </summary>
    private static bool PlayingMainMusic = true;
    public static float MusicVolume = 1f;
    private static State CurrentState = State.Arrival;

    public const int FirstBeneathLevelOffset = 2;

    /// <summary>
    /// Mirrors of the last values sent, used only by CurrentParameters.
    /// </summary>
    private static float tempDetection;
    private static float tempPursuerDistance;

    public static float currentAmbienceLevel = 0f;
    public static float currentVolumeFade;
    /// <summary>
    /// Per-second rates: a full fade from 0 to 1 takes 10 seconds, from 1 back to 0 takes 4
    /// seconds.
    /// </summary>
    private const float VolumeFadeIncreaseSpeed = 0.1f;
    private const float VolumeFadeDecreaseSpeed = 0.25f;
    

    public static void Init()
    {
        Debug.Log("Loading Main Music");
        FMOD.Studio.EventDescription desc = FMODUnity.RuntimeManager.GetEventDescription(MainMusicEventName);
        // A failed creation is only logged; the rest of Init still runs on the invalid handle.
        RESULT result = desc.createInstance(out fmodMusicEventInstance);
        if (result != RESULT.OK)
        {
            Debug.Log("Failed creating Main Music event");
        }
        if (PlayingMainMusic)
        {
            result = fmodMusicEventInstance.start();
        }
        if (result != RESULT.OK)
        {
            Debug.Log("Failed starting Main Music event");
        }

        FMOD.Studio.EventDescription musicDescription;
        fmodMusicEventInstance.getDescription(out musicDescription);
        // Loads the event's sample data ahead of use instead of when the instance first needs it.
        musicDescription.loadSampleData();

        FMOD.Studio.PARAMETER_DESCRIPTION paramDescription;

        // These IDs belong to global parameters, so their setters write through StudioSystem.
        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_Level, out paramDescription);
        ParameterID_Level = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_State, out paramDescription);
        ParameterID_State = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_Volume, out paramDescription);
        ParameterID_Volume = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_WireframeBrightness, out paramDescription);
        ParameterID_WireframeBrightness = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_Population, out paramDescription);
        ParameterID_Population = paramDescription.id;

        // These IDs come from the music event itself and are local to it, so their setters write
        // through fmodMusicEventInstance instead of StudioSystem.
        musicDescription.getParameterDescriptionByName(ParameterName_CombatProximity, out paramDescription);
        ParameterID_CombatProximity = paramDescription.id;

        musicDescription.getParameterDescriptionByName(ParameterName_CombatDetection, out paramDescription);
        ParameterID_CombatDetection = paramDescription.id;

        musicDescription.getParameterDescriptionByName(ParameterName_CombatIntensity, out paramDescription);
        ParameterID_CombatIntensity = paramDescription.id;

        musicDescription.getParameterDescriptionByName(ParameterName_PursuerDistance, out paramDescription);
        ParameterID_PursuerDistance = paramDescription.id;

        musicDescription.getParameterDescriptionByName(ParameterName_VolumeFade, out paramDescription);
        ParameterID_VolumeFade = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_AmbienceLevel, out paramDescription);
        ParameterID_AmbienceLevel = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_Wind, out paramDescription);
        ParameterID_Wind = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_Rain, out paramDescription);
        ParameterID_Rain = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_BloodRain, out paramDescription);
        ParameterID_BloodRain = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_Warning, out paramDescription);
        ParameterID_Warning = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_NewMusic, out paramDescription);
        ParameterID_NewMusic = paramDescription.id;

        FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName(ParameterName_MusicAction, out paramDescription);
        ParameterID_MusicAction = paramDescription.id;


        float ambienceLevel;
        // Pushes the cached level when FMOD's value differs or cannot be read, so a level set
        // before Init takes effect.
        result = FMODUnity.RuntimeManager.StudioSystem.getParameterByID(ParameterID_AmbienceLevel, out ambienceLevel);
        if (result != RESULT.OK || currentAmbienceLevel != ambienceLevel)
        {
            SetAmbienceLevel(currentAmbienceLevel);
        }
    }

    /// <summary>
    /// Stops without fade, then releases the instance.
    /// </summary>
    public static void Destroy()
    {
        Debug.Log("Destroying PTTRMusicManager");
        if (fmodMusicEventInstance.isValid())
        {
            fmodMusicEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        fmodMusicEventInstance.release();
    }

    /// <summary>
    /// Logs the sample loading state of the music event, or "fail" when it cannot be read.
    /// </summary>
    public static void PrintCurrentMusicDampleDataState()
    {
        FMOD.Studio.EventDescription desc;
        fmodMusicEventInstance.getDescription(out desc);
        FMOD.Studio.LOADING_STATE sampleLoadingState;
        RESULT result = desc.getSampleLoadingState(out sampleLoadingState);
        if (result == RESULT.OK)
        {
            Debug.Log(sampleLoadingState);
        }
        else
        {
            Debug.Log("fail");
        }
    }

	public static void StopMainMusic() {
		// The flag changes even when the instance is invalid, so a later Init will not start the
		// music.
		if (PlayingMainMusic) {
			PlayingMainMusic = false;
            if (fmodMusicEventInstance.isValid())
            {
                fmodMusicEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            }
		}
	}

	public static void PlayMainMusic() {
		if (!PlayingMainMusic) {
			PlayingMainMusic = true;
            if (fmodMusicEventInstance.isValid())
            {
                fmodMusicEventInstance.start();
            }
		}
	}

    /// <summary>
    /// CurrentState updates even when the Studio system is invalid and nothing is sent.
    /// </summary>
    public static void SetState(State newState) {
        CurrentState = newState;
        if (FMODUnity.RuntimeManager.StudioSystem.isValid())
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_State, (float)newState);
        }
    }
    public static State GetCurrentState() {
        return CurrentState;
    }

    /// <summary>
    /// The new volume also goes to the level's own music when a LevelMusic instance exists.
    /// </summary>
    public static void SetVolume(float newVolume) {
        MusicVolume = newVolume;
        // Set level music volume
        if (LevelMusic.Instance)
        {
            LevelMusic.Instance.SetCustomMusicVolumes(newVolume);
        }

        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_Volume, newVolume);
    }

    public static void SetWireframeBrightness(float newWireframeBrightness)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_WireframeBrightness, newWireframeBrightness);
    }
    public static void SetPopulation(float newPopulation)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_Population, newPopulation);
    }
    public static void SetLevel(Level newLevel)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_Level, (float)newLevel);
    }
    public static void SetProximity(float newProximity) {
        fmodMusicEventInstance.setParameterByID(ParameterID_CombatProximity, newProximity);
    }
    public static void SetDetection(float newDetection) {
        tempDetection = newDetection;
        fmodMusicEventInstance.setParameterByID(ParameterID_CombatDetection, newDetection);
    }
    /// <summary>
    /// Steps at most Time.deltaTime per call, about 1 unit per second at one call per frame; moving
    /// from 0.9 to 0.2 takes about 0.7 seconds.
    /// </summary>
    public static void UpdateIntensity() {
        if (currentIntensity != desiredIntensity) {
            currentIntensity = Mathf.MoveTowards(currentIntensity, desiredIntensity, Time.deltaTime);
            fmodMusicEventInstance.setParameterByID(ParameterID_CombatIntensity, currentIntensity);
        }
    }
    private static float currentIntensity = 0f;
    private static float desiredIntensity = 0f;
    /// <summary>
    /// Rises and small drops apply at once, larger drops ease down: from 0.8, a target of 0.7
    /// jumps, since 0.9 is not below 0.8, while 0.5 takes one step and leaves the rest to
    /// UpdateIntensity.
    /// </summary>
    public static void SetIntensity(float newIntensity) {
        desiredIntensity = newIntensity;
        if (newIntensity + 0.2f < currentIntensity) {
            currentIntensity = Mathf.MoveTowards(currentIntensity, desiredIntensity, Time.deltaTime);
        } else {
            currentIntensity = newIntensity;
        }
        fmodMusicEventInstance.setParameterByID(ParameterID_CombatIntensity, currentIntensity);
    }
    public static void SetPursuerDistance(float newPursuerDistance)
    {
        tempPursuerDistance = newPursuerDistance;
        fmodMusicEventInstance.setParameterByID(ParameterID_PursuerDistance, newPursuerDistance);
    }

    /// <summary>
    /// Clears wind, rain, blood rain and warning.
    /// </summary>
    public static void ResetAmbientSoundParameters()
    {
        SetWind(0f);
        SetRain(0f);
        SetBloodRain(0f);
        SetWarning(false);
    }

    public static void SetAmbienceLevel(float newAmbienceLevel)
    {
        currentAmbienceLevel = newAmbienceLevel;
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_AmbienceLevel, newAmbienceLevel);
    }
    public static void SetWind(float newWind)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_Wind, newWind);
    }
    public static void SetRain(float newRain)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_Rain, newRain);
    }
    public static float GetRain()
    {
        FMODUnity.RuntimeManager.StudioSystem.getParameterByID(ParameterID_Rain, out float value);
        return value;
    }
    public static void SetBloodRain(float newBloodRain)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_BloodRain, newBloodRain);
    }
    public static void SetWarning(bool warning)
    {
        var system = FMODUnity.RuntimeManager.StudioSystem;
        system.setParameterByID(ParameterID_Warning, warning ? 1f : 0f);
    }
    public static void SetNewMusic(bool newMusic)
    {
        var system = FMODUnity.RuntimeManager.StudioSystem;
        system.setParameterByID(ParameterID_NewMusic, newMusic ? 1f : 0f);
    }

    public static void SetMusicAction(float musicAction)
    {
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_MusicAction, musicAction);
    }

    /// <summary>
    /// Reads FMOD's current value and adds to it; no clamp is applied here.
    /// </summary>
    public static void IncrementMusicAction(float musicActionInc)
    {
        FMODUnity.RuntimeManager.StudioSystem.getParameterByID(ParameterID_MusicAction, out float value);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByID(ParameterID_MusicAction, value + musicActionInc);
    }

    /// <summary>
    /// Stores the value first so the ramp methods continue from it.
    /// </summary>
    public static void SetVolumeFade(float newVolumeFade)
    {
        currentVolumeFade = newVolumeFade;
        fmodMusicEventInstance.setParameterByID(ParameterID_VolumeFade, newVolumeFade);
    }

    /// <summary>
    /// Sends only while below 1: 0.95 with a deltaTime of 1 becomes 1.05, clamped to 1, and later
    /// calls send nothing.
    /// </summary>
    public static void IncreaseVolumeFade(float deltaTime)
    {
        if (currentVolumeFade < 1f)
        {
            currentVolumeFade += deltaTime * VolumeFadeIncreaseSpeed;
            if (currentVolumeFade > 1f)
            {
                currentVolumeFade = 1f;
            }
            SetVolumeFade(currentVolumeFade);
        }
    }

    /// <summary>
    /// Sends only while above 0: 0.1 with a deltaTime of 0.5 drops by 0.125 to -0.025, clamped to
    /// 0.
    /// </summary>
    public static void DecreaseVolumeFade(float deltaTime)
    {
        if (currentVolumeFade > 0f)
        {
            currentVolumeFade -= deltaTime * VolumeFadeDecreaseSpeed;
            if (currentVolumeFade < 0f)
            {
                currentVolumeFade = 0f;
            }
            SetVolumeFade(currentVolumeFade);
        }
    }

    /// <summary>
    /// State, level, volume and proximity are read back from FMOD; detection, pursuer distance,
    /// intensity and fade come from the static mirrors. The format indices are not in argument
    /// order, so {7} is the playback state and {10} the volume.
    /// </summary>
    public static string CurrentParameters() {
        FMODUnity.RuntimeManager.StudioSystem.getParameterByID(ParameterID_State, out float stateIndex);
        FMODUnity.RuntimeManager.StudioSystem.getParameterByID(ParameterID_Level, out float levelIndex);
        FMODUnity.RuntimeManager.StudioSystem.getParameterByID(ParameterID_Volume, out float volume);
        fmodMusicEventInstance.getParameterByID(ParameterID_CombatProximity, out float proximity);
        fmodMusicEventInstance.getPlaybackState(out PLAYBACK_STATE playbackState);
        
        string parameterDebug = string.Format(
            "Main_Music Playback State: {7} | Volume: {10}, State: {0}({1}), Level: {2}({3}), Proximity: {4}, Detection: {5}, " +
            "Intensity: {6}, PursuerDistance: {8}, volumeFade: {9}", (State)(int)stateIndex, stateIndex, (Level)(int)levelIndex,
            levelIndex, proximity, tempDetection, currentIntensity, playbackState, tempPursuerDistance, currentVolumeFade, volume);

        return parameterDebug;
    }
}

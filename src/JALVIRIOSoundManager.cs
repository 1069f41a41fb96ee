/*
 * Central audio hub built on FMOD Studio in Unity: one scene instance, kept in the static
 * Instance, fetches the mixer buses and snapshot instances, applies the volume settings and serves
 * static play calls. Sounds take one of two pooled routes: PlayOneShot hands out
 * JALVIRIOSoundSource components from a stack of child GameObjects, while PlayOneShotSimple draws
 * JALVIRIOSoundSourceOneShot objects from a fixed 5000-slot ring of free indices. Finished sources
 * are queued through CheckForDestroy and released in Update once their destroyTime passes. Update
 * also drives proximity loops, the post-load SFX fade-in, the music fade on pause and the
 * shockwave snapshot timeout. Setup order matters: Awake builds the pools, OnEnable fetches the
 * buses, and Start waits a frame before creating snapshots and re-applying volumes, because bus
 * volumes other than music are ignored until then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using FMOD.Studio.Unity;

//manages the sound system in JALVIRIO game. one shot sfx should be handled with this class. 

public class JALVIRIOSoundManager : MonoBehaviour {
    /// <summary>
    /// Names passed to SoundLibrary.GetSound in Awake to cache the footstep, pre-step and body-part
    /// collision sounds.
    /// </summary>
    private const string SoundFootstepName = "Footstep";
    private const string SoundFootprestepName = "Footprestep";
    private const string SoundBodypartCollision = "BodypartCollision";
    private const string SoundBodypartCollisionPlayer = "BodypartCollisionPlayer";
    
    public SoundLibrary soundLibrary;
    public SoundSettings soundSettings;

    /// <summary>
    /// Physics mask for the under-foot raycast in SurfaceTypeUnderFoot; copied from LayerManager in
    /// Awake.
    /// </summary>
    public static LayerMask SoundSurfaceLayerMask;

    /// <summary>
    /// Refreshed from SoundOcclusionListener.Instance in OnEnable and on each NewLevel, and set to
    /// null in OnDestroy.
    /// </summary>
    public static SoundOcclusionListener SoundOcclusionListener;

    /// <summary>
    /// Core and Studio system handles fetched in InitFMOD from the FMODUnity RuntimeManager; the
    /// music channel group is obtained there after locking the music bus.
    /// </summary>
    private FMOD.Studio.System fmodStudioSystem;
    private FMOD.System fmodLowLevelSystem;
    private FMOD.SoundGroup fmodMasterSoundGroup;
    private FMOD.ChannelGroup fmodMusicChannelGroup;

    /// <summary>
    /// Mixer buses looked up by path in InitFMOD. SettingsChanged and SetLoadVolumeSFX write their
    /// volumes, and StopAllFmodSounds and StopFmodMusic stop the events on them.
    /// </summary>
    private FMOD.Studio.Bus fmodBusMaster;
    private FMOD.Studio.Bus fmodBusMusic;
    private FMOD.Studio.Bus fmodBusSFX;
    private FMOD.Studio.Bus fmodBusSFXDuringDeath;
    private FMOD.Studio.Bus fmodBusVoice;
    private FMOD.Studio.Bus fmodBusNotifications;
    private FMOD.Studio.Bus fmodBusEnviroReverb;
    private FMOD.Studio.Bus fmodBusPursuerReverb;
    private FMOD.Studio.Bus fmodBusElevatorReverb;
    private FMOD.Studio.Bus fmodBusDeathBus;

    /// <summary>
    /// Becomes true once InitFMODParameters has created the snapshots. Until then SettingsChanged
    /// ignores every key except music volume, and OnDestroy skips releasing instances.
    /// </summary>
    private bool fmodHasSetup;

    /// <summary>
    /// Pitch snapshots started in InitFMODParameters and kept running; SetFMODMusicTimeScale moves
    /// their Intensity parameters through the two ids below.
    /// </summary>
    private FMOD.Studio.EventInstance fmodPitchDownEventInstance;
    private FMOD.Studio.EventInstance fmodPitchUpEventInstance;
    private FMOD.Studio.PARAMETER_ID fmodPitchDownParameterId;
    private FMOD.Studio.PARAMETER_ID fmodPitchUpParameterId;

    /// <summary>
    /// Snapshot instances created, but not started, in InitFMODParameters; the Start and Stop
    /// snapshot methods further down toggle them.
    /// </summary>
    public static FMOD.Studio.EventInstance fmodLoadingEventInstance;
    public static FMOD.Studio.EventInstance fmodGameOverEventInstance;
    public static FMOD.Studio.EventInstance fmodPauseEventInstance;
    public static FMOD.Studio.EventInstance fmodWaveCompleteEventInstance;
    public static FMOD.Studio.EventInstance fmodPowerChaosEventInstance;
    public static FMOD.Studio.EventInstance fmodPowerSpeedEventInstance;
    public static FMOD.Studio.EventInstance fmodPowerSmiteEventInstance;
    public static FMOD.Studio.EventInstance fmodPowerBerserkEventInstance;
    public static FMOD.Studio.EventInstance fmodPowerShockwaveEventInstance;

    /// <summary>
    /// Streaming music state. While hasStreamingMusicLoaded is true, StopAllFmodSounds and
    /// StopFmodMusic stop the channel, release the sound and clear the flag.
    /// </summary>
    private static FMOD.Sound streamingMusicSound;
    private static FMOD.Channel streamingMusicChannel;
    private static bool hasStreamingMusicLoaded;

    /// <summary>
    /// Set in Awake and OnEnable and cleared in OnDestroy. Several static methods, such as
    /// StopAllFmodSounds, SetLoadVolumeSFX and CheckForDestroy, dereference it without a check.
    /// </summary>
    private static JALVIRIOSoundManager Instance;

    public enum SoundType
    {
        Effect,
        Music,
        Notification
    }

    public enum SurfaceType
    {
        Default,
        MetalHard,
        MetalSoft,
        MetalGrate,
        Wood,
        Carpet,
        China,
        Glass,
        Shoe,
        Dirt,
        Rock,
        Flesh
    }

    public enum FootstepMoveState
    {
        Walk,
        Run,
        Crouch,
        JumpStart,
        JumpLand
    }

    /// <summary>
    /// Serializable pairing of two surface types with a set of clips and a volume.
    /// </summary>
    [System.Serializable]
    public class ImpactSoundArray
    {
        public SurfaceType surfaceType1 = SurfaceType.MetalHard;
        public SurfaceType surfaceType2 = SurfaceType.Shoe;
        public float volume = 1f;
        public AudioClip[] audioClip;

        public ImpactSoundArray(SurfaceType p_surfaceType1, SurfaceType p_surfaceType2, AudioClip[] p_audioClip, float p_volume)
        {
            surfaceType1 = p_surfaceType1;
            surfaceType2 = p_surfaceType2;
            audioClip = p_audioClip;
            volume = p_volume;
        }
    }

    /// <summary>
    /// Single-clip form of the pairing above.
    /// </summary>
    [System.Serializable]
    public class ImpactSound
    {
        public SurfaceType surfaceType1 = SurfaceType.MetalHard;
        public SurfaceType surfaceType2 = SurfaceType.Shoe;
        public float volume = 1f;
        public AudioClip audioClip;

        public ImpactSound(SurfaceType p_surfaceType1, SurfaceType p_surfaceType2, AudioClip p_audioClip, float p_volume)
        {
            surfaceType1 = p_surfaceType1;
            surfaceType2 = p_surfaceType2;
            audioClip = p_audioClip;
            volume = p_volume;
        }
    }

    /// <summary>
    /// Value-type pair of surface types.
    /// </summary>
    [System.Serializable]
    public struct SurfaceTypePair
    {
        public SurfaceType type1;
        public SurfaceType type2;

        public SurfaceTypePair(SurfaceType p_type1,	SurfaceType p_type2)
        {
            type1 = p_type1;
            type2 = p_type2;
        }
    }

    /// <summary>
    /// Read through the static DefaultSurfaceType property.
    /// </summary>
    public SurfaceType defaultSurfaceType = SurfaceType.Dirt;

    /// <summary>
    /// Filled in Awake from the library names above and played by the footstep methods.
    /// </summary>
    static SoundLibrary.Sound SoundFootstep = null;
    static SoundLibrary.Sound SoundFootprestep = null;

    /// <summary>
    /// Number of disabled JALVIRIOSoundSource children that SetupCachedAudioSources places in the
    /// pool; also used as the stack's initial capacity.
    /// </summary>
    const int StartingCachedAudioSources = 100;

    /// <summary>
    /// Pending-release queues scanned in each Update. Pooled sources are held by reference, and
    /// one-shot sources by their slot index in OneShotSourceBuffer.
    /// </summary>
    private List<JALVIRIOSoundSource> SourcesToDestroy = new List<JALVIRIOSoundSource>();
    private List<int> OneShotSourcesToDestroy = new List<int>();

    /// <summary>
    /// Every volume key the manager handles; Awake, Start and NewLevel push each one through
    /// SettingsChanged. SetLoadVolumeSFX reads index 1, so VolumeEffects must stay second.
    /// </summary>
    public static SettingsManager.SettingKeys[] SoundVolumeSettings = {
        SettingsManager.SettingKeys.VolumeMaster,
        SettingsManager.SettingKeys.VolumeEffects,
        SettingsManager.SettingKeys.VolumeMusic,
        SettingsManager.SettingKeys.VolumeNotifications,
        SettingsManager.SettingKeys.VolumeVoice,
        SettingsManager.SettingKeys.VolumeUI,
    };

    /// <summary>
    /// Post-load fade factor for the effects buses, raised from 0 to 1 by Update over
    /// LoadVolumeSFXFadeDuration seconds after LevelLoadTime.
    /// </summary>
    public static float LoadVolumeSFX = 0f;

    /// <summary>
    /// Pool of idle JALVIRIOSoundSource components. PlayOneShot pops from it and
    /// PushAudioSourceToCache pushes back; when the stack is empty, PlayOneShot creates a new child
    /// object.
    /// </summary>
    static Stack<JALVIRIOSoundSource> CachedAudioSources = new Stack<JALVIRIOSoundSource>(StartingCachedAudioSources);

    /// <summary>
    /// Fixed pool for PlayOneShotSimple. OneShotSourceBufferAvailabilities is a ring of free slot
    /// indices: the read cursor takes the next free slot, and the write cursor appends slots handed
    /// back by ReturnSoundSourceOneShot.
    /// </summary>
    const int OneShotSourceBufferSize = 5000;
    static JALVIRIOSoundSourceOneShot[] OneShotSourceBuffer = new JALVIRIOSoundSourceOneShot[OneShotSourceBufferSize];
    static int[] OneShotSourceBufferAvailabilities = new int[OneShotSourceBufferSize];
    static int OneShotSourceBufferReadIndex = 0;
    static int OneShotSourceBufferWriteIndex = 0;
    /// <summary>
    /// Ring position of the most recent return. Because -100 matches no index, the exhaustion check
    /// in GetSoundSourceOneShot cannot fire before the first return.
    /// </summary>
    static int PreviousOneShotSourceBufferWriteIndex = -100;
    /// <summary>
    /// Shared sentinel handed back when no slot can be given; callers must check the valid flag
    /// instead of using it.
    /// </summary>
    static JALVIRIOSoundSourceOneShot JALVIRIOSoundSourceOneShotInValid = new JALVIRIOSoundSourceOneShot();

    /// <summary>
    /// Time.time at the last NewLevel. With the 6 second duration, Update sets LoadVolumeSFX to
    /// elapsed × 1/6, so 3 s after load gives 0.5.
    /// </summary>
    static float LevelLoadTime = 0f;
    static float LoadVolumeSFXFadeDuration = 6f;
    static float LoadVolumeSFXFadeDurationRecip = 1f / LoadVolumeSFXFadeDuration;

    /// <summary>
    /// Run once from Awake. It builds every slot object, stores its own index in it, and fills the
    /// free ring with 0..4999 so that all slots start available.
    /// </summary>
    static void InitOneShotSourceBuffer()
    {
        for (int i = 0; i < OneShotSourceBufferSize; ++i)
        {
            OneShotSourceBuffer[i] = new JALVIRIOSoundSourceOneShot();
            OneShotSourceBuffer[i].index = i;
            OneShotSourceBufferAvailabilities[i] = i;
        }
    }

    /// <summary>
    /// Called from NewLevel; it resets each slot object and returns the three cursors to their
    /// startup values.
    /// </summary>
    static void ResetOneShotSourceBuffer()
    {
        for (int i = 0; i < OneShotSourceBufferSize; ++i)
        {
            OneShotSourceBuffer[i].ResetForNewLevel();
        }

        PreviousOneShotSourceBufferWriteIndex = -100;
        OneShotSourceBufferReadIndex = 0;
        OneShotSourceBufferWriteIndex = 0;
    }

    /// <summary>
    /// Compares squared distance to the FMOD listener position, which avoids a square root. The
    /// test is strictly less-than: with the listener at the origin, (3,4,0) and distance 5 give 25
    /// &lt; 25, which is out of range.
    /// </summary>
    public static bool IsWithinRangeOfListener(Vector3 position, float distance)
    {
        float deltaX = position.x - FMODUnity.StudioListener.SoundListenerPosition.x;
        float deltaY = position.y - FMODUnity.StudioListener.SoundListenerPosition.y;
        float deltaZ = position.z - FMODUnity.StudioListener.SoundListenerPosition.z;
        return (deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ) < (distance * distance);
    }

    /// <summary>
    /// Hands out the slot named at the read cursor, then advances the cursor, wrapping at 5000.
    /// </summary>
    public static JALVIRIOSoundSourceOneShot GetSoundSourceOneShot(out bool valid)
    {
        // Exhaustion is detected when the read cursor reaches the ring position written by the
        // latest return. In that case the sentinel is marked non-existent and valid comes back
        // false.
        if (OneShotSourceBufferReadIndex == PreviousOneShotSourceBufferWriteIndex)
        {
            Debug.LogError("Buffer wasn't large enough for number of sounds playing");
            JALVIRIOSoundSourceOneShot jalvirio = JALVIRIOSoundSourceOneShotInValid;
            JALVIRIOSoundSourceOneShotInValid.exists = false;
            valid = false;
            return jalvirio;
        }

        // Example: on a fresh buffer the read cursor is 0 and the ring holds 0 there, so slot 0 is
        // reset and returned and the cursor moves to 1.
        JALVIRIOSoundSourceOneShot result = OneShotSourceBuffer[OneShotSourceBufferAvailabilities[OneShotSourceBufferReadIndex]];
        result.ResetForUse();
        OneShotSourceBufferReadIndex = (OneShotSourceBufferReadIndex + 1) % OneShotSourceBufferSize;

        valid = true;
        return result;
    }

    /// <summary>
    /// Appends a freed slot index at the write cursor, records that position for the exhaustion
    /// check, and wraps the cursor at 5000. Example: returning slot 0 on a fresh buffer writes
    /// ring[0] = 0 and moves the write cursor to 1.
    /// </summary>
    public static void ReturnSoundSourceOneShot(int index)
    {
        PreviousOneShotSourceBufferWriteIndex = OneShotSourceBufferWriteIndex;
        OneShotSourceBufferAvailabilities[OneShotSourceBufferWriteIndex] = index;
        OneShotSourceBufferWriteIndex = (OneShotSourceBufferWriteIndex + 1) % OneShotSourceBufferSize;
    }

    #region proximity loops
    /// <summary>
    /// Registered proximity loops, checked every frame by UpdateProximityLoopSounds; initial
    /// capacity 100.
    /// </summary>
    static List<JALVIRIOSoundProximityLoop> ProximityLoopSounds = new List<JALVIRIOSoundProximityLoop>(100);

    /// <summary>
    /// Stores the trigger distance squared so the per-frame check needs no square root; a distance
    /// of 10 is stored as 100. With attached set, the loop's position follows the transform every
    /// frame.
    /// </summary>
    public static void AddProximityLoopSound(JALVIRIOConstantLoopingSound loopSound, bool attached = false)
    {
        var psl = new JALVIRIOSoundProximityLoop();
        var nt = loopSound.transform;
        psl.Setup(loopSound.soundName, nt, nt.position, loopSound.distance * loopSound.distance, true, attached);
        ProximityLoopSounds.Add(psl);
    }

    /// <summary>
    /// The listener position here comes from Camera.main, not from the FMOD listener. With no main
    /// camera, nothing is started, stopped or pruned this frame.
    /// </summary>
    static void UpdateProximityLoopSounds()
    {
        if (Camera.main)
        {
            Vector3 listenerPos = Camera.main.transform.position;
            int pslCount = ProximityLoopSounds.Count;

            for (int i = 0; i < pslCount; ++i)
            {
                JALVIRIOSoundProximityLoop psl = ProximityLoopSounds[i];

                // A destroyed transform compares equal to null under Unity's overloaded equality,
                // which sends the entry to the removal branch.
                if (psl.transform != null)
                {
                    if (psl.attached)
                    {
                        psl.UpdatePosition(psl.transform.position);
                    }

                    // A loop plays only while its object is active in the hierarchy and the
                    // listener is within the stored squared distance. Play and Stop fire only when
                    // that state changes, as tracked by psl.active.
                    bool shouldBePlaying = psl.gameObject.activeInHierarchy && PrideTor.DistanceSqr(listenerPos, psl.position) < psl.distanceSqr;

                    if (shouldBePlaying && !psl.active)
                    {
                        psl.Play();
                    }
                    else if (!shouldBePlaying && psl.active)
                    {
                        psl.Stop();
                    }
                }
                else //Remove from list
                {
                    // The loop is stopped before removal so that a destroyed owner leaves no loop
                    // playing. The index and count then step back so the entry shifted into slot i
                    // is not skipped.
                    if (psl.active)
                    {
                        psl.Stop();
                    }

                    ProximityLoopSounds.RemoveAt(i);
                    psl = null;
                    --i;
                    --pslCount;
                }
            }
        }
    }

    /// <summary>
    /// Calls Clear on each loop and empties the list; cleared loops never restart unless
    /// AddProximityLoopSound registers them again.
    /// </summary>
    private static void ClearProximityLoopSounds()
    {
        int pslCount = ProximityLoopSounds.Count;

        for (int i = 0; i < pslCount; ++i)
        {
            if (ProximityLoopSounds[i] != null)
            {
                ProximityLoopSounds[i].Clear();
                ProximityLoopSounds[i] = null;
            }
        }

        ProximityLoopSounds.Clear();
    }
    #endregion
    #region public functions

    //FMOD Public Functions
    public static bool HasSetupFMOD() { return Instance.fmodHasSetup; }

    /// <summary>
    /// Runs before OnEnable and Start. It initialises the sound library and settings, caches named
    /// sounds and builds the one-shot pool. It then registers SettingsChanged for each volume key
    /// with a default of 1 and applies the current value.
    /// </summary>
    void Awake()
    {
        Debug.Log(Time.realtimeSinceStartup.ToString() + " JALVIRIOSoundManager.Awake start");
        Instance = this;
        
        SoundSurfaceLayerMask = LayerManager.SoundSurfaceMask;

        if (soundLibrary)
        {
            SoundLibrary.InitRuntime(soundLibrary);
        }

        if (soundSettings)
        {
            soundSettings.Setup();
        }

        WeaponSoundData.InitGlobals();
        Beneath.Init();

        SoundFootstep = SoundLibrary.GetSound(SoundFootstepName);
        SoundFootprestep = SoundLibrary.GetSound(SoundFootprestepName);
        EnemyBodypartSoundTrigger.BodypartCollision = SoundLibrary.GetSound(SoundBodypartCollision);
        InitOneShotSourceBuffer();

        int length = SoundVolumeSettings.Length;
        for (int i = 0; i < length; ++i)
        {
            SettingsManager.SetDefaultSetting(SoundVolumeSettings[i], 1f);
            SettingsManager.RegisterHandler(SoundVolumeSettings[i], SettingsChanged);
            // At this point fmodHasSetup is still false, so only VolumeMusic takes effect; Start
            // re-applies the rest once the snapshots exist.
            SettingsChanged(SoundVolumeSettings[i], null, SettingsManager.GetFloat(SoundVolumeSettings[i]));
        }

        Debug.Log(Time.realtimeSinceStartup.ToString() + " JALVIRIOSoundManager.Awake end");
    }

    /// <summary>
    /// Fetches the buses and channel groups each time the component is enabled; InitFMOD has no
    /// guard of its own.
    /// </summary>
    void OnEnable()
    {					
		Instance = this;

        SoundOcclusionListener = SoundOcclusionListener.Instance;

		InitFMOD();
	}

    /// <summary>
    /// Only when setup completed, it stops immediately, releases and clears the pitch instances and
    /// the listed snapshot instances, then shuts down PTTRMusicManager.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("JALVIRIOSoundManager CleanUp start");

        if (fmodHasSetup)
        {
            if (fmodPitchDownEventInstance.isValid())
            {
                fmodPitchDownEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodPitchDownEventInstance.release();
                fmodPitchDownEventInstance.clearHandle();
            }

            if (fmodPitchUpEventInstance.isValid())
            {
                fmodPitchUpEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodPitchUpEventInstance.release();
                fmodPitchUpEventInstance.clearHandle();
            }

            // snapshot stuff

            if (fmodLoadingEventInstance.isValid())
            {
                fmodLoadingEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodLoadingEventInstance.release();
                fmodLoadingEventInstance.clearHandle();
            }

            if (fmodGameOverEventInstance.isValid())
            {
                fmodGameOverEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodGameOverEventInstance.release();
                fmodGameOverEventInstance.clearHandle();
            }

            if (fmodPauseEventInstance.isValid())
            {
                fmodPauseEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodPauseEventInstance.release();
                fmodPauseEventInstance.clearHandle();
            }

            if (fmodWaveCompleteEventInstance.isValid())
            {
                fmodWaveCompleteEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodWaveCompleteEventInstance.release();
                fmodWaveCompleteEventInstance.clearHandle();
            }

            if (fmodPowerChaosEventInstance.isValid())
            {
                fmodPowerChaosEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodPowerChaosEventInstance.release();
                fmodPowerChaosEventInstance.clearHandle();
            }

            if (fmodPowerSpeedEventInstance.isValid())
            {
                fmodPowerSpeedEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodPowerSpeedEventInstance.release();
                fmodPowerSpeedEventInstance.clearHandle();
            }

            // end of snapshot stuff

            PTTRMusicManager.Destroy();
        }

        SoundOcclusionListener = null;

        // Cleared last so that later static calls see no manager; PlayOneShot and NewLevel check
        // Instance before using it.
        Instance = null;

        Debug.Log("JALVIRIOSoundManager CleanUp complete");
    }

    /// <summary>
    /// Waits one frame so InitFMODParameters runs after every Awake and OnEnable. It then pushes
    /// all volume settings again, now that fmodHasSetup lets bus volumes through.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        Instance.InitFMODParameters();

        if (Instance) // set the volume using loaded settings
        {
            int length = SoundVolumeSettings.Length;
            for (int i = 0; i < length; ++i)
            {
                Instance.SettingsChanged(SoundVolumeSettings[i], null, SettingsManager.GetFloat((SoundVolumeSettings[i])));
            }
        }
    }

    #region Sound source 

    /// <summary>
    /// Per-level reset: restarts the SFX load fade from now, re-applies the volumes and rebuilds
    /// the source pool, destroying any playing sources. It also resets the one-shot ring and
    /// refreshes the occlusion listener.
    /// </summary>
    public static void NewLevel()
    {
        LevelLoadTime = Time.time;

        if (Instance) 
        {
            int length = SoundVolumeSettings.Length;
            for (int i = 0; i < length; ++i)
            {
                Instance.SettingsChanged(SoundVolumeSettings[i], null, SettingsManager.GetFloat((SoundVolumeSettings[i])));
            }
        }
        SetupCachedAudioSources();
        ResetOneShotSourceBuffer();

        SoundOcclusionListener = SoundOcclusionListener.Instance;
    }

    /// <summary>
    /// Releases queued one-shot sources that are still in use, then drops all proximity loops. It
    /// stops every event on the SFX, Voice and Notifications buses and stops and releases streaming
    /// music. Events on the music bus are left alone; StopFmodMusic handles those.
    /// </summary>
    public static void StopAllFmodSounds(bool allowFadeout = true, bool stopMusic = true)
    {
        int length = Instance.OneShotSourcesToDestroy.Count;
        for (int i = 0; i < length; ++i)
        {
            int index = Instance.OneShotSourcesToDestroy[i];
            // The bounds check skips any index outside the 5000-slot buffer.
            if (OneShotSourceBuffer.Length > index)
            {
                if (OneShotSourceBuffer[index] != null && OneShotSourceBuffer[index].inUse == true)
                {
                    OneShotSourceBuffer[index].Destroy();
                }
            }
        }
        Instance.OneShotSourcesToDestroy.Clear();

        // Now clear out loops
        ClearProximityLoopSounds();

        if (Instance.fmodBusSFX.isValid())
        {
            Instance.fmodBusSFX.stopAllEvents(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (Instance.fmodBusVoice.isValid())
        {
            Instance.fmodBusVoice.stopAllEvents(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (Instance.fmodBusNotifications.isValid())
        {
            Instance.fmodBusNotifications.stopAllEvents(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (hasStreamingMusicLoaded)
        {
            streamingMusicChannel.stop();
            streamingMusicSound.release();
            hasStreamingMusicLoaded = false;
        }
    }

    /// <summary>
    /// Stops every event on the music bus, with fade-out unless told otherwise, and tears down any
    /// streaming music.
    /// </summary>
    public static void StopFmodMusic(bool allowFadeout = true)
    {
        if (Instance.fmodBusMusic.isValid())
        {
            Instance.fmodBusMusic.stopAllEvents(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        if (hasStreamingMusicLoaded)
        {
            streamingMusicChannel.stop();
            streamingMusicSound.release();
            hasStreamingMusicLoaded = false;
        }
    }

    /// <summary>
    /// Looks up the Studio and Core systems, the master sound group and every bus by path.
    /// </summary>
    void InitFMOD()
    {
        fmodStudioSystem = FMODUnity.RuntimeManager.StudioSystem;

        fmodLowLevelSystem = FMODUnity.RuntimeManager.CoreSystem;

        FMOD.RESULT result = fmodLowLevelSystem.getMasterSoundGroup(out fmodMasterSoundGroup);
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to get FMOD Master Sound Group: " + result.ToString());
        }

        fmodBusMaster = FMODUnity.RuntimeManager.GetBus("bus:/Master");
        fmodBusMusic = FMODUnity.RuntimeManager.GetBus("bus:/Master/Music");
        fmodBusSFX = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX");
        fmodBusVoice = FMODUnity.RuntimeManager.GetBus("bus:/Master/Voice");
        fmodBusSFXDuringDeath = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX during Death");
        fmodBusNotifications = FMODUnity.RuntimeManager.GetBus("bus:/Master/Notifications");

        fmodBusEnviroReverb = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX/Enviro Reverb");
        fmodBusPursuerReverb = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX/Pursuer Reverb");
        fmodBusElevatorReverb = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX/Elevator_Reverb");
        fmodBusDeathBus = FMODUnity.RuntimeManager.GetBus("bus:/Master/SFX during Death/Death Buss");

        // lockChannelGroup makes FMOD create the bus's channel group, but that happens only when
        // queued commands are processed. A failed first getChannelGroup is therefore retried once
        // after flushCommands.
        result = fmodBusMusic.lockChannelGroup();
        result = fmodBusMusic.getChannelGroup(out fmodMusicChannelGroup);
        if (result != FMOD.RESULT.OK)
        {
            fmodStudioSystem.flushCommands();
            result = fmodBusMusic.getChannelGroup(out fmodMusicChannelGroup);
        }
        Debug.Log(result.ToString() + " : " + fmodMusicChannelGroup.ToString());
    }

    /// <summary>
    /// Runs once, guarded by fmodHasSetup. The pitch-down and pitch-up snapshots start immediately
    /// and keep running, with their Intensity parameter ids cached for SetFMODMusicTimeScale. The
    /// mixer and power snapshots are only created here and are started on demand.
    /// </summary>
    void InitFMODParameters()
    {
        if (!fmodHasSetup)
        {
            FMOD.Studio.EventDescription eventDescription;

            fmodPitchDownEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Power Snapshots/PowerPitchDown");

            fmodPitchDownEventInstance.getDescription(out eventDescription);
            FMOD.Studio.PARAMETER_DESCRIPTION parameter;
            FMOD.RESULT result = eventDescription.getParameterDescriptionByName("Intensity", out parameter);

            fmodPitchDownParameterId = parameter.id;
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to get FMOD Snapshot parameter (PitchDown): " + result.ToString());
            }
            result = fmodPitchDownEventInstance.start();
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to start FMOD Snapshot (PowerPitchDown): " + result.ToString());
            }

            fmodPitchUpEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/MasterPitchUp");

            fmodPitchUpEventInstance.getDescription(out eventDescription);

            result = eventDescription.getParameterDescriptionByName("Intensity", out parameter);
            fmodPitchUpParameterId = parameter.id;
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to get FMOD Snapshot parameter (PitchUp): " + result.ToString());
            }
            result = fmodPitchUpEventInstance.start();
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to start FMOD Snapshot (MasterPitchUp): " + result.ToString());
            }

            fmodLoadingEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Mixer Snapshots/Loading");
            fmodGameOverEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Mixer Snapshots/Game_Over");
            fmodPauseEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Mixer Snapshots/Pause");
            fmodWaveCompleteEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Mixer Snapshots/Wave_Complete");
            fmodPowerChaosEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Power Snapshots/PowerChaos");
            fmodPowerSpeedEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Power Snapshots/PowerSpeed");
            fmodPowerSmiteEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Power Snapshots/PowerSmite");
            fmodPowerBerserkEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Power Snapshots/PowerBerserk");
            fmodPowerShockwaveEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Power Snapshots/PowerShockwave");
            
            // fmodHasSetup is set last, after the music manager starts, so SettingsChanged and
            // OnDestroy touch buses and instances only once all of them exist.
            PTTRMusicManager.Init();
            fmodHasSetup = true;
        }
    }
    #endregion

    /// <summary>
    /// Per-frame work, in order: music mode, pause fade, shockwave timeout, release of expired
    /// sources, proximity loops, and the post-load SFX fade.
    /// </summary>
    void Update()
    {
        PTTRMusicManager.SetNewMusic(SoundSettings.UseNewMusic);
        // During a pause the music bus fades from 1 toward 0 over the first real-time second, so
        // 0.25 s after pausing the volume is 0.75. After one second nothing more is set.
        if (DoPause)
        {
            float deltaTime = (Time.unscaledTime - PauseTime);
            if (deltaTime <= 1f)
            {
                SetMusicVolume(1f - deltaTime);
            }
        }

        // Uses unscaled time, so the shockwave snapshot still ends on schedule while the game is
        // paused or slowed.
        if (PowerShockwaveStarted && StopShockwaveSnapshotTime < Time.unscaledTime)
        {
            StopPowerShockwaveSnapshot();
        }

        // Check if should destroy FMOD sources
        float time = Time.time;

        // ATTRIBUTED SOURCES //

        int count = SourcesToDestroy.Count;
        // Removing inside the loop steps i and count back so the next entry, shifted into slot i,
        // is still visited. Entries whose object was destroyed compare as null and are dropped
        // without a call.
        for (int i = 0; i < count; ++i)
        {
            JALVIRIOSoundSource src = SourcesToDestroy[i];
            if (src != null)
            {
                if (src.destroyTime < time)
                {
                    // The source's own CheckForDestroy decides what happens next; the manager only
                    // stops watching it.
                    src.CheckForDestroy();
                    SourcesToDestroy.RemoveAt(i);
                    --count;
                    --i;
                }
            }
            else
            {
                SourcesToDestroy.RemoveAt(i);
                --count;
                --i;
            }
        }

        // ONE SHOT SOURCES //

        count = OneShotSourcesToDestroy.Count;
        // Queued slots that are no longer in use are dropped. Slots still in use are destroyed
        // once their destroyTime has passed.
        for (int i = 0; i < count; ++i)
        {
            int sourceIndex = OneShotSourcesToDestroy[i];
            JALVIRIOSoundSourceOneShot src = OneShotSourceBuffer[sourceIndex];
            if (src.inUse)
            {
                if (src.destroyTime < time)
                {
                    src.Destroy();
                    
                    OneShotSourcesToDestroy.RemoveAt(i);
                    
                    --count;

                    --i;
                }
            }
            else
            {
                OneShotSourcesToDestroy.RemoveAt(i);
                
                --count;
                --i;
            }
        }

        //Update sound looping sounds
        UpdateProximityLoopSounds();

        // True for the first 6 seconds after NewLevel. After that LoadVolumeSFX is set to 1 once,
        // and the less-than check keeps bus volumes from being rewritten every frame.
        if (LevelLoadTime > Time.time - LoadVolumeSFXFadeDuration)
        {
            SetLoadVolumeSFX((Time.time - LevelLoadTime) * LoadVolumeSFXFadeDurationRecip);
        }
        else
        {
            if (LoadVolumeSFX < 1f)
            {
                SetLoadVolumeSFX(1f);
            }
        }
    }

    /// <summary>
    /// Queues a pooled source for Update to compare against its destroyTime; duplicates are not
    /// checked.
    /// </summary>
    public static void CheckForDestroy(JALVIRIOSoundSource source)
    {
        Instance.SourcesToDestroy.Add(source);
    }

    /// <summary>
    /// Queues a one-shot slot index for the same check.
    /// </summary>
    public static void CheckForDestroy(int sourceIndex)
    {
        Instance.OneShotSourcesToDestroy.Add(sourceIndex);
    }

    public static SurfaceType DefaultSurfaceType
    {
        get
        {
            return Instance.defaultSurfaceType;
        }
    }

    /// <summary>
    /// Convenience overloads. All of them go to the full SoundLibrary.Sound overload below with
    /// volume 1, min distance 1, max distance 200 and spatial blend 1 (3D), unless noted. The forms
    /// that take parameter arrays pass requireSoundSource and hasParams as true.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, string[] parameterNames, float[] parameterValues)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1f, 1f, 200f, 1f, true, SoundType.Effect, true, true, parameterNames, parameterValues);
    }

    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, Transform attachTo, string[] parameterNames, float[] parameterValues)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, attachTo, 1f, 1f, 200f, 1f, true, SoundType.Effect, true, true, parameterNames, parameterValues);
    }

    public static JALVIRIOSoundSource PlayOneShot(SoundLibrary.Sound sound, Vector3 position, string[] parameterNames, float[] parameterValues)
    {
        return PlayOneShot(sound, position, null, 1f, 1f, 200f, 1f, true, SoundType.Effect, true, true, parameterNames, parameterValues);
    }

    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1f, 1f, 200f, 1f, true, soundType);
    }

    /// <summary>
    /// The 2D variants pass spatial blend 0; this one plays at PrideTor.Vector3Zero.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot2D(string soundName, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), PrideTor.Vector3Zero, null, 1f, 1f, 200f, 0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot2D(string soundName, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1f, 1f, 200f, 0f, false, soundType);
    }

    /// <summary>
    /// The AudioClip form goes to the clip overload further down, which has its own pooling path.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(AudioClip clip, Vector3 position, SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(clip, position, null, 1f, 1f, 200f, 1f, true, soundType);
    }

    /// <summary>
    /// dataVolume is a fixed multiplier of 1, so volume is forwarded unchanged.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, Transform attachTo, float volume = 1f, float minDistance = 1f, float maxDistance = 200f, float spatialBlend = 1f, bool soundOcclusion = true, SoundType soundType = SoundType.Effect, bool requireSoundSource = false)
    {
        float dataVolume = 1f;
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, attachTo, volume * dataVolume, minDistance, maxDistance, spatialBlend, soundOcclusion, soundType, requireSoundSource);
    }

    /// <summary>
    /// Main entry for library sounds. It returns null when there is no manager or no sound, and
    /// replaces a position with any NaN coordinate by the origin.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(SoundLibrary.Sound sound, Vector3 position, Transform attachTo = null, float volume = 1f, float minDistance = 1f, float maxDistance = 200f, float spatialBlend = 1f, bool soundOcclusion = true, SoundType soundType = SoundType.Effect, bool requireSoundSource = false, bool hasParams = false, string[] parameterNames = null, float[] parameterValues = null, bool looping = false, bool calculateVelocity = false, bool useCustomVelocity = false, float[] customVelocity = null)
    {
        if (Instance == null || sound == null)
        {
            return null;
        }

        if (float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z))
        {
            position = new Vector3(0, 0, 0);
        }

        // soundOcclusion is always forced to true. That makes requireSoundSource true too, so
        // every call reaches the pooled JALVIRIOSoundSource path below rather than the direct FMOD
        // one-shot.
        soundOcclusion = true; //Global

        if (!requireSoundSource & soundOcclusion)
        {
            requireSoundSource = true;
        }

        if (sound.hasFmod && !requireSoundSource)
        {
            if (!attachTo)
            {
                FMODUnity.RuntimeManager.PlayOneShot(sound.fmodGuid, position);
            }
            else
            {
                FMODUnity.RuntimeManager.PlayOneShotAttached(sound.fmodGuid, attachTo.gameObject);
            }

            return null;
        }

        // Takes a source from the pool or creates a new child GameObject under the manager, so
        // SetupCachedAudioSources can later find and destroy it through GetComponentsInChildren.
        JALVIRIOSoundSource source = null;

        if (CachedAudioSources.Count > 0)
        {
            source = CachedAudioSources.Pop();
        }
        else
        {
            GameObject sourceObject = new GameObject();
            sourceObject.transform.parent = Instance.transform;
            source = sourceObject.AddComponent<JALVIRIOSoundSource>();
        }

        if (soundOcclusion)
        {
            source.usingSoundOcclusion = true;
            source.updateOcclusion = true;
        }
        else
        {
            source.usingSoundOcclusion = false;
            source.updateOcclusion = false;
        }

        source.transform.position = position;
        // Enabling is needed because both PushAudioSourceToCache and SetupCachedAudioSources store
        // pooled sources disabled.
        source.enabled = true;
        source.PlayOnce(volume, attachTo, sound, hasParams, parameterNames, parameterValues, looping, calculateVelocity, useCustomVelocity, customVelocity);

        return source;
    }

    /// <summary>
    /// Forced-duration form: draws a slot from the one-shot ring and plays without parameters. On
    /// exhaustion the shared sentinel is returned without playing, with its exists flag false.
    /// </summary>
    public static JALVIRIOSoundSourceOneShot PlayOneShotSimple(SoundLibrary.Sound sound, Vector3 position, Transform attachTo, float forcedDuration)
    {
        bool valid = false;
        JALVIRIOSoundSourceOneShot jalvirio = GetSoundSourceOneShot(out valid);
        if(valid == true)
        {
            jalvirio.Play(sound, position, attachTo, false, null, null, false, false, null, true, forcedDuration);
        }
        return jalvirio;
    }

    /// <summary>
    /// General form with FMOD parameters and optional velocity; it passes -1 where the overload
    /// above passes its forced duration.
    /// </summary>
    public static JALVIRIOSoundSourceOneShot PlayOneShotSimple(SoundLibrary.Sound sound, Vector3 position, Transform attachTo = null, bool hasParams = false, string[] parameterNames = null, float[] parameterValues = null, bool calculateVelocity = false, bool useCustomVelocity = false, float[] customVelocity = null)
    {
        bool valid = false;
        JALVIRIOSoundSourceOneShot jalvirio = GetSoundSourceOneShot(out valid);
        if (valid == true)
        {
            jalvirio.Play(sound, position, attachTo, hasParams, parameterNames, parameterValues, calculateVelocity, useCustomVelocity, customVelocity, true, -1f);
        }
        return jalvirio;
    }

    /// <summary>
    /// AudioClip route with the same NaN fix and pool pop. It sets no occlusion flags, assigns the
    /// source's type from soundType, and does not pass min/max distance or spatial blend on to
    /// PlayOnce.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(AudioClip clip, Vector3 position, Transform attachTo, float volume = 1f, float minDistance = 1f, float maxDistance = 200f, float spatialBlend = 1f, bool soundOcclusion = true, SoundType soundType = SoundType.Effect)
    {
        if (Instance == null)
        {
            return null;
        }

        if (float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z))
        {
            position = new Vector3(0, 0, 0);
        }

        JALVIRIOSoundSource source = null;

        if (CachedAudioSources.Count > 0)
        {
            source = CachedAudioSources.Pop();
        }
        else
        {
            GameObject sourceObject = new GameObject();
            sourceObject.transform.parent = Instance.transform;
            source = sourceObject.AddComponent<JALVIRIOSoundSource>();
        }

        source.enabled = true;
        source.type = soundType;
        source.PlayOnce(volume, attachTo, clip);

        return source;
    }

    /// <summary>
    /// Destroys every JALVIRIOSoundSource under the manager, including any still playing, and refills
    /// the pool with 100 disabled sources.
    /// </summary>
    public static void SetupCachedAudioSources()
    {
        // Unity runs Destroy at the end of the frame, so the old children still exist this frame
        // while the new pool is already filled.
        if (Instance)
        {
            JALVIRIOSoundSource[] oldChildren = Instance.gameObject.GetComponentsInChildren<JALVIRIOSoundSource>();
            int oldChildCount = oldChildren.Length;
            for (int i = 0; i < oldChildCount; ++i)
            {
                Destroy(oldChildren[i].gameObject);
            }

            CachedAudioSources.Clear();
            for (int i = 0; i < StartingCachedAudioSources; ++i)
            {
                GameObject sourceObject = new GameObject();
                sourceObject.transform.parent = Instance.transform;
                JALVIRIOSoundSource src = sourceObject.AddComponent<JALVIRIOSoundSource>();
                src.enabled = false;
                CachedAudioSources.Push(src);
            }
        }
    }

    /// <summary>
    /// Drops the references to the followed transform, occlusion listener and zone so a pooled
    /// source holds no scene objects, then disables it until reuse.
    /// </summary>
    public static void PushAudioSourceToCache(JALVIRIOSoundSource jalvirioSoundSource)
    {
        jalvirioSoundSource.followTransform = null;
        jalvirioSoundSource.hasFollowTransform = false;
        jalvirioSoundSource.soundOcclusionListener = null;
        jalvirioSoundSource.containingZone = null;

        jalvirioSoundSource.enabled = false;

        CachedAudioSources.Push(jalvirioSoundSource);
    }

    #endregion

    #region volume / mute model

    /// <summary>
    /// Handler registered with SettingsManager for each volume key. newValue must be a boxed float,
    /// because the unboxing cast throws for any other type. Music volume always goes to
    /// PTTRMusicManager; the other keys touch buses only after fmodHasSetup.
    /// </summary>
    [SkipRename]
    public void SettingsChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue)
    {
        if (settingName == SettingsManager.SettingKeys.VolumeMusic)
        {
            PTTRMusicManager.SetVolume((float)newValue);
        }
        else if (fmodHasSetup)
        {
            if (settingName == SettingsManager.SettingKeys.VolumeMaster)
            {
                // The master key scales the whole mix through the master bus.
                fmodBusMaster.setVolume((float)newValue);
            }
            else if (settingName == SettingsManager.SettingKeys.VolumeEffects)
            {
                // The effects value, scaled by the load fade, goes to the SFX, reverb and death
                // buses. It also recomputes the buses that combine it with another key: effects
                // 0.8, fade 0.5 and voice 0.5 give the voice bus 0.8 × 0.5 × 0.5 = 0.2.
                fmodBusSFX.setVolume((float)newValue * LoadVolumeSFX);
                fmodBusEnviroReverb.setVolume((float)newValue * LoadVolumeSFX);
                fmodBusPursuerReverb.setVolume((float)newValue * LoadVolumeSFX);
                fmodBusElevatorReverb.setVolume((float)newValue * LoadVolumeSFX);
                fmodBusDeathBus.setVolume((float)newValue * LoadVolumeSFX);
                // Here the notifications and SFX-during-death buses are not scaled by the load
                // fade.
                fmodBusNotifications.setVolume((float)newValue * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeNotifications));
                fmodBusVoice.setVolume((float)newValue * LoadVolumeSFX * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeVoice));
                fmodBusSFXDuringDeath.setVolume((float)newValue * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeUI));
            }
            else if (settingName == SettingsManager.SettingKeys.VolumeNotifications)
            {
                // The same products computed from the other key's side, with the effects value
                // read back from SettingsManager.
                fmodBusNotifications.setVolume((float)newValue * LoadVolumeSFX * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeEffects));
            }
            else if (settingName == SettingsManager.SettingKeys.VolumeVoice)
            {
                fmodBusVoice.setVolume((float)newValue * LoadVolumeSFX * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeEffects));
            }
            else if (settingName == SettingsManager.SettingKeys.VolumeUI)
            {
                fmodBusSFXDuringDeath.setVolume((float)newValue * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeEffects));
            }
        }
    }

    /// <summary>
    /// Stores the fade factor and writes effects × factor to each SFX-side bus, skipping invalid
    /// handles. With effects 0.8 and a factor of 0.5, the SFX and reverb buses get 0.4. Requires a
    /// live Instance.
    /// </summary>
    public static void SetLoadVolumeSFX(float value)
    {
        LoadVolumeSFX = value;
        // Index 1 of SoundVolumeSettings is VolumeEffects.
        float volume = SettingsManager.GetFloat(SoundVolumeSettings[1]) * LoadVolumeSFX;
        if (Instance.fmodBusSFX.isValid())
        {
            Instance.fmodBusSFX.setVolume(volume);
        }
        if (Instance.fmodBusEnviroReverb.isValid())
        {
            Instance.fmodBusEnviroReverb.setVolume(volume);
        }
        if (Instance.fmodBusPursuerReverb.isValid())
        {
            Instance.fmodBusPursuerReverb.setVolume(volume);
        }
        if (Instance.fmodBusElevatorReverb.isValid())
        {
            Instance.fmodBusElevatorReverb.setVolume(volume);
        }
        if (Instance.fmodBusDeathBus.isValid())
        {
            Instance.fmodBusDeathBus.setVolume(volume);
        }
        if (Instance.fmodBusNotifications.isValid())
        {
            Instance.fmodBusNotifications.setVolume(volume * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeNotifications));
        }
        if (Instance.fmodBusVoice.isValid())
        {
            Instance.fmodBusVoice.setVolume(volume * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeVoice));
        }
        if (Instance.fmodBusSFXDuringDeath.isValid())
        {
            // This bus is set from the factor and the UI volume only, without the effects setting.
            Instance.fmodBusSFXDuringDeath.setVolume(value * SettingsManager.GetFloat(SettingsManager.SettingKeys.VolumeUI));
        }
    }

    /// <summary>
    /// Maps the game time scale onto the pitch snapshots. Below 1 the pitch-down intensity rises,
    /// so 0.25 gives 75; above 1 the pitch-up intensity is driven from timeScale − 1. A scale of 0
    /// or less pauses the buses, any other value resumes them. Skipped before setup and while
    /// quitting.
    /// </summary>
    public static void SetFMODMusicTimeScale(float timeScale)
    {
        if (Instance && Instance.fmodHasSetup && GameManager.IsQuitting == false)
        {
            Instance.fmodPitchDownEventInstance.setParameterByID(Instance.fmodPitchDownParameterId, Mathf.Clamp01(1f - timeScale) * 100f, false);
            Instance.fmodPitchUpEventInstance.setParameterByID(Instance.fmodPitchUpParameterId, PrideTor.InverseLerpClamped(0f, 1f, timeScale - 1f) * 100f, false);
            if (timeScale <= 0f)
            {
                PauseAllNonUIEvents(true);
            }
            else
            {
                PauseAllNonUIEvents(false);
            }
        }
    }

    static bool Initialised = false;
    /// <summary>
    /// Pause state read by Update: DoPause and PauseTime drive the one-second music fade.
    /// </summary>
    static bool DoPause = false;
    static float PauseTime = -10f;
    static int DoMusicPauseNextFrame = 0;

    /// <summary>
    /// Buses are fetched by path on each call, and only when banks are loaded. Notifications, SFX
    /// and Voice pause or resume immediately. Music is only resumed here, with its volume restored
    /// to 1; on pause it is left to the fade in Update.
    /// </summary>
    public static void PauseAllNonUIEvents(bool paused)
    {
        DoPause = paused;

        if (paused)
        {
            PauseTime = Time.unscaledTime;
        }

        DoMusicPauseNextFrame = 0;

        if (FMODUnity.RuntimeManager.HasBanksLoaded)
        {
            FMOD.Studio.Bus musicBus;
            if (FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Master/Music", out musicBus) == FMOD.RESULT.OK)
            {
                if (paused == false)
                {
                    musicBus.setPaused(paused);
                    musicBus.setVolume(1f);
                }
            }

            FMOD.Studio.Bus notificationsBus;
            if (FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Master/Notifications", out notificationsBus) == FMOD.RESULT.OK)
            {
                notificationsBus.setPaused(paused);
            }

            FMOD.Studio.Bus sfxBus;
            if (FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Master/SFX", out sfxBus) == FMOD.RESULT.OK)
            {
                sfxBus.setPaused(paused);
            }

            FMOD.Studio.Bus voiceBus;
            if (FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Master/Voice", out voiceBus) == FMOD.RESULT.OK)
            {
                voiceBus.setPaused(paused);
            }
        }
    }

    /// <summary>
    /// Sets the music bus volume and pauses the bus when given exactly 0.
    /// </summary>
    static void SetMusicVolume(float vol)
    {
        if (FMODUnity.RuntimeManager.HasBanksLoaded)
        {
            FMOD.Studio.Bus musicBus;
            if (FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Master/Music", out musicBus) == FMOD.RESULT.OK)
            {
                musicBus.setVolume(vol);
                if (vol == 0f)
                {
                    musicBus.setPaused(true);
                }
            }
        }
    }

    /// <summary>
    /// Pauses the music bus immediately, without the fade.
    /// </summary>
    static void MusicPause()
    {
        DoMusicPauseNextFrame = 0;
        if (FMODUnity.RuntimeManager.HasBanksLoaded)
        {
            FMOD.Studio.Bus musicBus;
            if (FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Master/Music", out musicBus) == FMOD.RESULT.OK)
            {
                musicBus.setPaused(true);
            }
        }
    }

    /// <summary>
    /// Converts amplitude to decibels with 20·log10, floored at −80. For example 0.5 gives about
    /// −6.02 dB, and any value at or below 0.01 returns −80 instead of the −40 the formula gives at
    /// 0.01.
    /// </summary>
    public static float LinearToDb(float linearVolume)
    {
        float result;

        if (linearVolume <= 0.01f)
        {
            result = -80;
        }
        else
        {
            result = 20.0f * Mathf.Log10(linearVolume);
        }

        return result;
    }

    /// <summary>
    /// Inverse of LinearToDb, computing 10^(dB/20), so −6 gives about 0.501; −80 or below returns
    /// 0.
    /// </summary>
    public static float DbToLinear(float decibels)
    {
        float result;

        if (decibels <= -80)
        {
            result = 0;
        }
        else
        {
            result = Mathf.Pow(10, decibels / 20.0f);
        }

        return result;
    }

    /// <summary>
    /// Accepts either a braced GUID string, which is parsed directly, or an event path looked up in
    /// the loaded banks. On failure guid is Empty and the result is false; in the path branch only
    /// ERR_EVENT_NOTFOUND counts as failure.
    /// </summary>
    public static bool GetFmodEventGuid(string eventName, out System.Guid guid)
    {
        if (eventName.StartsWith("{"))
        {
            if (FMOD.Studio.Util.parseID(eventName, out guid) != FMOD.RESULT.OK)
            {
                Debug.LogError("Couldn't find Fmod event: " + eventName);
                guid = System.Guid.Empty;
                return false;
            }
        }
        else
        {
            if (FMODUnity.RuntimeManager.StudioSystem.lookupID(eventName, out guid) == FMOD.RESULT.ERR_EVENT_NOTFOUND)
            {
                Debug.LogError("Couldn't find Fmod event: " + eventName);
                guid = System.Guid.Empty;
                return false;
            }
        }

        return true;
    }


    //Streaming

    public static void FlushFMODCommands()
    {
        // Makes the Studio system run its queued commands now; does nothing without a manager or a
        // valid system.
        if (Instance && Instance.fmodStudioSystem.isValid())
        {
            Instance.fmodStudioSystem.flushCommands();
        }
    }

    /// <summary>
    /// Copies a clip's interleaved float samples into a user-created PCM float sound and plays it
    /// on the given channel group. Only the channel is returned; the sound handle stays local.
    /// </summary>
    public static void PlayAudioFromAudioClip(AudioClip audioclip, FMOD.ChannelGroup channelGroup, out FMOD.Channel channel, bool loop = false)
    {
        float[] audioClipBuffer = new float[audioclip.samples * audioclip.channels];

        audioclip.GetData(audioClipBuffer, 0);

        // Byte length is four bytes per float sample: a one-second 44.1 kHz stereo clip has 44100
        // samples, giving 44100 × 2 × 4 = 352800 bytes.
        uint audioLength = (uint)(audioclip.samples * audioclip.channels * 4);

        FMOD.CREATESOUNDEXINFO exinfo;

        exinfo = new FMOD.CREATESOUNDEXINFO();
        exinfo.length = audioLength;
        exinfo.format = FMOD.SOUND_FORMAT.PCMFLOAT;
        exinfo.defaultfrequency = audioclip.frequency;
        exinfo.numchannels = audioclip.channels;
        FMOD.System sys = FMODUnity.RuntimeManager.CoreSystem;
        FMOD.Sound fmodSound;
        sys.createSound("", FMOD.MODE.OPENUSER, ref exinfo, out fmodSound);

        System.IntPtr dataStart;
        System.IntPtr dataStart2;
        uint sizeWritten1;
        uint sizeWritten2;

        // lock may return the region in two pieces. Marshal.Copy counts floats, hence the byte
        // sizes divided by 4, and the second piece continues from where the first ended.
        fmodSound.@lock(0, audioLength, out dataStart, out dataStart2, out sizeWritten1, out sizeWritten2);
        System.Runtime.InteropServices.Marshal.Copy(audioClipBuffer, 0, dataStart, (int)sizeWritten1 / 4);
        if (sizeWritten2 > 0)
        {
            System.Runtime.InteropServices.Marshal.Copy(audioClipBuffer, (int)sizeWritten1 / 4, dataStart2, (int)sizeWritten2 / 4);
        }
        fmodSound.unlock(dataStart, dataStart2, sizeWritten1, sizeWritten2);

        fmodSound.setMode(loop ? FMOD.MODE.LOOP_NORMAL : FMOD.MODE.LOOP_OFF);

        sys.playSound(fmodSound, channelGroup, false, out channel);
    }

    /// <summary>
    /// Opens a file as an FMOD stream and plays it. On success the caller owns both the sound and
    /// the channel. On failure the handles are cleared or defaulted, the sound is released if it
    /// was created, and false is returned.
    /// </summary>
    public static bool FMODSteamAudioFile(string fileName, FMOD.ChannelGroup channelGroup, out FMOD.Sound sound, out FMOD.Channel channel, bool loop = false)
    {
        FMOD.RESULT result;
		FMOD.System sys = FMODUnity.RuntimeManager.CoreSystem;
        result = sys.createStream(fileName, FMOD.MODE.CREATESTREAM, out sound);
        if (result == FMOD.RESULT.OK)
        {
            result = sound.setMode(loop ? FMOD.MODE.LOOP_NORMAL : FMOD.MODE.LOOP_OFF);
            result = sys.playSound(sound, channelGroup, false, out channel);
            if (result != FMOD.RESULT.OK)
            {
                sound.release();
                sound.clearHandle();
                channel.clearHandle();
                Debug.LogFormat("FMODSteamAudioFile failed at playSound on file {0} with error {1}", fileName, result);
                return false;
            }
        }
        else
        {
            sound.clearHandle();
            Debug.LogFormat("FMODSteamAudioFile failed at createStream on file {0} with error {1}", fileName, result);
            channel = new FMOD.Channel();
            return false;
        }

        return true;
    }

    /// <summary>
    /// True only if the core system returns OK for the master channel group.
    /// </summary>
    public static bool GetMasterFMODChannelGroup(out FMOD.ChannelGroup channelGroup)
    {
        return (FMODUnity.RuntimeManager.CoreSystem.getMasterChannelGroup(out channelGroup) == FMOD.RESULT.OK);
    }

    /// <summary>
    /// Always reports true and returns the group cached by InitFMOD, whatever its state.
    /// </summary>
    public static bool GetMusicFMODChannelGroup(out FMOD.ChannelGroup channelGroup)
    {
        channelGroup = Instance.fmodMusicChannelGroup;
        return true;
    }

    #region FMOD Private Functions

    /// <summary>
    /// Public form that discards the hit point.
    /// </summary>
    public static SoundSurface.SurfaceType SurfaceTypeUnderFoot(Vector3 soundPos)
    {
        Vector3 hitPoint;
        return SurfaceTypeUnderFoot(soundPos, out hitPoint);
    }

    /// <summary>
    /// Starts the ray 0.3 above soundPos and casts 1.7 down, so it reaches 1.4 below the original
    /// point. On a hit, the collider's SoundSurface gives the type, and the hit point is returned.
    /// On a miss, the level default is kept and soundPos itself is returned.
    /// </summary>
    private static SoundSurface.SurfaceType SurfaceTypeUnderFoot(Vector3 soundPos, out Vector3 hitPoint)
    {
        SoundSurface.SurfaceType surfaceType = LevelSetup.DefaultSurfaceType;
        soundPos.y += 0.3f;
        RaycastHit hitInfo;
        if (Physics.Raycast(soundPos, Vector3Down, out hitInfo, 1.7f, SoundSurfaceLayerMask))
        {
            var surface = hitInfo.collider.GetComponent<SoundSurface>();
            if (surface)
            {
                surfaceType = surface.surfaceType;
            }
            hitPoint = hitInfo.point;
        }
        else
        {
            soundPos.y -= 0.3f;
            hitPoint = soundPos;
        }

        // In the pirate cove, any surface other than deck or wood becomes water when the point is
        // more than 0.6 below the ocean height there. For example, a hit at y 1.0 with the ocean
        // at 2.0 gives 1.6 < 2.0, so Water.
        if (GameManager.IsPirateCove && surfaceType != SoundSurface.SurfaceType.Deck && surfaceType != SoundSurface.SurfaceType.Wood)
        {
            if (hitPoint.y + 0.6f < OceanWaterManager.YOffset(hitPoint.x, hitPoint.z, Time.time))
            {
                surfaceType = SoundSurface.SurfaceType.Water;
            }
        }
        return surfaceType;
    }

    /// <summary>
    /// Shared scratch array reused by every footstep call. Its slot order matches
    /// FootstepParameters, and the enum values are sent as floats.
    /// </summary>
    static float[] FootstepParamValues = new float[4];
    static string[] FootstepParameters = new string[4] { "SurfaceType", "MoveState", "CharacterType", "SubCharacterType" };

    public static Vector3 LastListenerLocation = Vector3.zero;
    static Vector3 Vector3Down = new Vector3(0f, -1f, 0f);
    /// <summary>
    /// A single real-time throttle shared by all footstep callers; FootstepMinSoundFrequency sets
    /// the gap.
    /// </summary>
    public static float NextFootstepSound = 0f;
    /// <summary>
    /// Unless forced, plays at most one footstep per gap. The sound is placed at the ground point
    /// found by SurfaceTypeUnderFoot, with surface, move state and character types passed as FMOD
    /// parameters.
    /// </summary>
    public static void PlayFootStepAudio(Vector3 soundPos, JALVIRIOSoundManager.FootstepMoveState moveState, Enemy.SoundType characterType, Enemy.SubSoundType subCharacterType, bool force = false)
    {
        if (force || JALVIRIOSoundManager.NextFootstepSound < Time.realtimeSinceStartup)
        {
            JALVIRIOSoundManager.NextFootstepSound = Time.realtimeSinceStartup + SoundSettings.FootstepMinSoundFrequency;

            Vector3 hitPoint;
            SoundSurface.SurfaceType surfaceType = JALVIRIOSoundManager.SurfaceTypeUnderFoot(soundPos, out hitPoint);
            FootstepParamValues[0] = (int)surfaceType;
            FootstepParamValues[1] = (int)moveState;
            FootstepParamValues[2] = (int)characterType;
            FootstepParamValues[3] = (int)subCharacterType;
            PlayOneShotSimple(SoundFootstep, hitPoint, null, true, FootstepParameters, FootstepParamValues);
        }
    }

    /// <summary>
    /// Variant where the caller supplies the surface: no raycast and no force flag, played at
    /// soundPos under the same shared throttle.
    /// </summary>
    public static void PlayFootStepAudio(Vector3 soundPos, JALVIRIOSoundManager.FootstepMoveState moveState, Enemy.SoundType characterType, Enemy.SubSoundType subCharacterType, SoundSurface.SurfaceType surfaceType)
    {
        if (NextFootstepSound < Time.realtimeSinceStartup)
        {
            NextFootstepSound = Time.realtimeSinceStartup + SoundSettings.FootstepMinSoundFrequency;

            FootstepParamValues[0] = (int)surfaceType;
            FootstepParamValues[1] = (int)moveState;
            FootstepParamValues[2] = (int)characterType;
            FootstepParamValues[3] = (int)subCharacterType;
            PlayOneShotSimple(SoundFootstep, soundPos, null, true, FootstepParameters, FootstepParamValues);
        }
    }

    public static float NextPreFootstepSound = 0f;
    /// <summary>
    /// Pre-step counterpart with its own throttle timer; returns the one-shot source, or null when
    /// throttled.
    /// </summary>
    public static JALVIRIOSoundSourceOneShot PlayFootPreStepAudio(Vector3 soundPos, FootstepMoveState moveState, Enemy.SoundType characterType, Enemy.SubSoundType subCharacterType, bool force = false)
    {
        if (force || NextPreFootstepSound < Time.realtimeSinceStartup)
        {
            NextPreFootstepSound = Time.realtimeSinceStartup + SoundSettings.FootstepMinSoundFrequency;

            Vector3 hitPoint;
            SoundSurface.SurfaceType surfaceType = JALVIRIOSoundManager.SurfaceTypeUnderFoot(soundPos, out hitPoint);
            FootstepParamValues[0] = (int)surfaceType;
            FootstepParamValues[1] = (int)moveState;
            FootstepParamValues[2] = (int)characterType;
            FootstepParamValues[3] = (int)subCharacterType; 
            return PlayOneShotSimple(SoundFootprestep, hitPoint, null, true, FootstepParameters, FootstepParamValues);
        }
        return null;
    }

    #endregion

    #region FMOD Snapshot Public Functions

    /// <summary>
    /// The loading snapshot is guarded against both a double start and a double stop.
    /// </summary>
    static bool LoadingSnapshotPlaying = false;
    public static void StartLoadingSnapshot()
    {
        if (!LoadingSnapshotPlaying)
        {
            LoadingSnapshotPlaying = true;
            FMOD.RESULT result = fmodLoadingEventInstance.start();
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to start FMOD Snapshot (Loading): " + result.ToString());
            }
        }
    }

    public static void StopLoadingSnapshot()
    {
        if (LoadingSnapshotPlaying)
        {
            LoadingSnapshotPlaying = false;
            FMOD.RESULT result = fmodLoadingEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to stop FMOD Snapshot (Loading): " + result.ToString());
            }
        }
    }

    /// <summary>
    /// The game-over, pause and wave-complete snapshots start unconditionally and set their flag.
    /// Stop acts only while the flag is set and the instance is valid.
    /// </summary>
    static bool GameOverSnapshotPlaying = false;
    public static void StartGameOverSnapshot()
    {
        GameOverSnapshotPlaying = true;
        FMOD.RESULT result = fmodGameOverEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (Game_Over): " + result.ToString());
        }
    }

    public static void StopGameOverSnapshot()
    {
        if (GameOverSnapshotPlaying)
        {
            GameOverSnapshotPlaying = false;
            if (fmodGameOverEventInstance.isValid())
            {
                FMOD.RESULT result = fmodGameOverEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError("Failed to stop FMOD Snapshot (Game_Over): " + result.ToString());
                }
            }
        }
    }

    static bool PauseSnapshotPlaying = false;
    public static void StartPauseSnapshot()
    {
        PauseSnapshotPlaying = true;
        FMOD.RESULT result = fmodPauseEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (Pause): " + result.ToString());
        }
    }

    public static void StopPauseSnapshot()
    {
        if (PauseSnapshotPlaying)
        {
            PauseSnapshotPlaying = false;
            if (fmodPauseEventInstance.isValid())
            {
                FMOD.RESULT result = fmodPauseEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError("Failed to stop FMOD Snapshot (Pause): " + result.ToString());
                }
            }
        }
    }

    static bool WaveCompleteSnapshotPlaying = false;
    public static void StartWaveCompleteSnapshot()
    {
        WaveCompleteSnapshotPlaying = true;
        FMOD.RESULT result = fmodWaveCompleteEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (Wave_Complete): " + result.ToString());
        }
    }

    public static void StopWaveCompleteSnapshot()
    {
        if (WaveCompleteSnapshotPlaying)
        {
            WaveCompleteSnapshotPlaying = false;
            if (fmodWaveCompleteEventInstance.isValid())
            {
                FMOD.RESULT result = fmodWaveCompleteEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError("Failed to stop FMOD Snapshot (Wave_Complete): " + result.ToString());
                }
            }
        }
    }

    /// <summary>
    /// The power snapshots follow the same pattern, and stop clears the flag even when FMOD reports
    /// an error.
    /// </summary>
    static bool PowerChaosStarted = false;
    public static void StartPowerChaosSnapshot()
    {
        PowerChaosStarted = true;
        FMOD.RESULT result = fmodPowerChaosEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (PowerChaos): " + result.ToString());
        }
    }

    public static void StopPowerChaosSnapshot()
    {
        if (PowerChaosStarted)
        {
            FMOD.RESULT result = fmodPowerChaosEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to stop FMOD Snapshot (PowerChaos): " + result.ToString());
            }
            PowerChaosStarted = false;
        }
    }

    static bool PowerSpeedStarted = false;
    public static void StartPowerSpeedSnapshot()
    {
        PowerSpeedStarted = true;
        FMOD.RESULT result = fmodPowerSpeedEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (PowerSpeed): " + result.ToString());
        }
    }

    public static void StopPowerSpeedSnapshot()
    {
        if (PowerSpeedStarted)
        {
            FMOD.RESULT result = fmodPowerSpeedEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to stop FMOD Snapshot (PowerSpeed): " + result.ToString());
            }
            PowerSpeedStarted = false;
        }
    }

    static bool PowerSmiteStarted = false;
    public static void StartPowerSmiteSnapshot()
    {
        PowerSmiteStarted = true;
        FMOD.RESULT result = fmodPowerSmiteEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (PowerSmite): " + result.ToString());
        }
    }

    public static void StopPowerSmiteSnapshot()
    {
        if (PowerSmiteStarted)
        {
            FMOD.RESULT result = fmodPowerSmiteEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to stop FMOD Snapshot (PowerSmite): " + result.ToString());
            }
            PowerSmiteStarted = false;
        }
    }

    static bool PowerBerserkStarted = false;
    public static void StartPowerBerserkSnapshot()
    {
        PowerBerserkStarted = true;
        FMOD.RESULT result = fmodPowerBerserkEventInstance.start();
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogError("Failed to start FMOD Snapshot (PowerBerserk): " + result.ToString());
        }
    }

    public static void StopPowerBerserkSnapshot()
    {
        if (PowerBerserkStarted)
        {
            FMOD.RESULT result = fmodPowerBerserkEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to stop FMOD Snapshot (PowerBerserk): " + result.ToString());
            }
            PowerBerserkStarted = false;
        }
    }

    /// <summary>
    /// True from StartPowerShockwaveSnapshot until Update stops the snapshot.
    /// </summary>
    public static bool ShockwaveSnapshotActive { get { return PowerShockwaveStarted; } }

    static bool PowerShockwaveStarted = false;
    static float StopShockwaveSnapshotTime = 0f;
    /// <summary>
    /// Each call moves the stop time to 2 unscaled seconds from now but starts the snapshot only
    /// once. Calls at 10.0 and 11.5 keep it running until Update passes 13.5.
    /// </summary>
    public static void StartPowerShockwaveSnapshot()
    {
        StopShockwaveSnapshotTime = Time.unscaledTime + 2f;
        if (!PowerShockwaveStarted)
        {
            PowerShockwaveStarted = true;
            FMOD.RESULT result = fmodPowerShockwaveEventInstance.start();
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to start FMOD Snapshot (PowerShockwave): " + result.ToString());
            }
        }
    }

    public static void StopPowerShockwaveSnapshot()
    {
        if (PowerShockwaveStarted)
        {
            FMOD.RESULT result = fmodPowerShockwaveEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Failed to stop FMOD Snapshot (PowerShockwave): " + result.ToString());
            }
            PowerShockwaveStarted = false;
        }
    }

    #endregion

    /// <summary>
    /// Reports the sizes of both pending-release queues.
    /// </summary>
    public static string DebugSourcesInfo()
    {
        string debugOutput = "Num Watched Sources: " + Instance.SourcesToDestroy.Count + " & Num Watched Simple Sources: " + Instance.OneShotSourcesToDestroy.Count;
        return debugOutput;
    }

    #endregion
}

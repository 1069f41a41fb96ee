/*
 * Drives a level's background music in one of three modes chosen in Start. The modes are a main
 * FMOD event whose state is set on PTTRMusicManager, one named sound event played on every music
 * source, or Music entries that are streamed from a file or played as an event. Static fields
 * carry the current choice between frames, and static callers such as SetMusicType and
 * StopPlayingMusicAndDoAmbientChange reach the live component through Instance. SetMusicType only
 * raises a flag; Update then waits out the switch delay, calls StartPreCombatMusic or
 * StartCombatMusic, and then PlayMusicOnSources. A static ring keeps the latest custom clips
 * across instances.
 */
using System;
using System.Collections;

using FMODUnity;
using UnityEngine;

public class LevelMusic : MonoBehaviour
{
    private const float WaitTimeBetweenMusic = 1f;

    /// <summary>
    /// One track entry. In PlayMusicOnSources a non-empty clipFile is streamed and wins over
    /// eventName, and volume scales the output.
    /// </summary>
    [Serializable]
    public class Music
    {
        public string clipFile;

        // ReSharper disable once IdentifierTypo
        [EventRefLean]
        public string eventName;

        public bool useAltFor3DSources;

        public bool ignore3DSources;

        // ReSharper disable once IdentifierTypo
        [EventRefLean]
        public string eventNameAlt;

        /// <summary>
        /// Update replays a looping track itself when the first source stops, instead of picking a
        /// new one, and file streams are opened with this loop flag.
        /// </summary>
        public bool loop;

        [Range(0, 1f)]
        public float volume = 1;

        [Range(0, 1f)]
        public float altVolume = 1;
    }

    /// <summary>
    /// When set, music follows PTTRMusicManager states under fmodLevelLabel, and StopMusicOnSources
    /// sets the Stop state instead of stopping sources.
    /// </summary>
    public bool useFModMainMusicEvent = false;

    public PTTRMusicManager.Level fmodLevelLabel = PTTRMusicManager.Level.Null;

    /// <summary>
    /// When true, Update keeps asking for the Explore state while its timer runs, and precombat
    /// selects Explore rather than Arrival.
    /// </summary>
    public bool changeToExploreState = true;

    /// <summary>
    /// Makes Update return before any track handling and makes SetMusicType leave the selection
    /// flags untouched.
    /// </summary>
    public bool onlyUseMainMusicEvent = false;

    public bool doPrisonThing = false;
    /// <summary>
    /// Set in Start when singleSoundName is non-empty. In this mode every music source plays
    /// singleSoundFmodEvent, and game states, not track picks, change what is heard.
    /// </summary>
    private bool usingSingleSoundEvent = false;

    public string singleSoundName;
    public string singleSoundNameAlt;
    public bool useAltFor3DSources = false;

    private string singleSoundFmodEvent;
    private string singleSoundFmodEventAlt;

    /// <summary>
    /// Counts down in Update only while a switch is pending. Only DelaySwitchToCombat1 sets it
    /// again, so once it is at or below zero, later switches happen on the first eligible frame.
    /// </summary>
    private float timeToWaitBeforeCanSwitchMusicType = 1;

    /// <summary>
    /// In single-event mode a positive value silences music and delays Combat1 by this many
    /// seconds; zero or less switches at once.
    /// </summary>
    public float timeBeforeFirstCombatSong = 0f;

    public Music[] preCombatMusic;
    /// <summary>
    /// Set by SwitchToCombat2 or StopPlayingMusicAndDoAmbientChange. Once true, single-event combat
    /// goes straight to Combat2.
    /// </summary>
    private bool useCombat2State = false;

    public Music[] combatMusic;
    public Music[] ambientMusic;

    /// <summary>
    /// Indexed by layer - 1. Each layer plays on the specialSources entry at that index, if one
    /// exists.
    /// </summary>
    public Music[] levelMusicLayers = new Music[WinProgressTracker.WinsPerGame];
    public const int NumExtraLayers = 7;

    public float timeBeforeChangeToExploreState = 5f;
    /// <summary>
    /// While this is positive and the type is precombat, Update requests Explore every frame, not
    /// just once.
    /// </summary>
    private float timeUntilChangeToExploreState = 5f;

    public JALVIRIOSoundSource playWhenChangingToAmbient;
    public bool useCombat2AfterChangingToAmbient = false;
    public bool combat2OnlyOnFirstSource = true;

    public Transform moveMusicSourceWhenChangingToAmbient;

    public float timeBetweenPreCombatSongs = 10f;
    /// <summary>
    /// A negative value disables it. Zero or more starts SwitchToCombat2 with this delay when
    /// single-event combat begins.
    /// </summary>
    public float switchToCombat2AfterSeconds = -1f;

    public float timeBetweenCombatSongs = 1f;

    /// <summary>
    /// Only source 0 streams files, and its IsPlaying drives Update's restart check; events play on
    /// all of them.
    /// </summary>
    public JALVIRIOSoundSource[] musicSources;
    public JALVIRIOSoundSource[] specialSources;

    public float timeBeforeFirstAmbientSong = 30f;
    public bool playFirstAmbientMusicSong = true;
    public float timeBetweenAmbientSongs = 1f;

    /// <summary>
    /// The last random pick, which SelectRandomMusic avoids repeating. It is shared by the
    /// precombat and combat arrays, and -1 means none.
    /// </summary>
    public static int CurrentMusicIndex = -1;
    /// <summary>
    /// Set by SetMusicType. Update treats it as a request for a new track that skips the
    /// between-song gap.
    /// </summary>
    public static bool HasNewMusicType = false;

    public const int NumCustomMusicsToStore = 10;

    /// <summary>
    /// While true, Update skips all track handling; a type change clears it.
    /// </summary>
    public static bool OverrideMusicCheck = false;

    public static MusicType CurrentMusicType = MusicType.PreCombat;

    public enum MusicType
    {
        PreCombat,
        Combat
    }

    public static Music CurrentLevelMusic = null;

    /// <summary>
    /// Next ring slot to overwrite; it wraps to zero after NumCustomMusicsToStore.
    /// </summary>
    private static int CustomMusicStoreIndex = 0;

    private static AudioClip[] LoadedCustomMusic = new AudioClip[NumCustomMusicsToStore];

    private static string[] LoadedCustomMusicNames = new string[NumCustomMusicsToStore];

    /// <summary>
    /// Seconds the first source has been idle, compared with the between-song gap. Awake's 100 lets
    /// the first track start without that gap, and a negative value adds delay.
    /// </summary>
    protected float timeMusicHasNotBeenPlaying = 0;

    public static LevelMusic Instance = null;

    protected virtual void Awake()
    {
        // These statics persist across scenes, so each level resets them here before Start or any
        // static caller reads them.
        Instance = this;
        HasNewMusicType = false;
        CurrentMusicIndex = -1;
        CurrentMusicType = MusicType.PreCombat;
        OverrideMusicCheck = false;

        CurrentLevelMusic = null;

        loadingMusic = 0;
        timeMusicHasNotBeenPlaying = 100f;
    }

    public void OnDestroy()
    {
        this.preCombatMusic = null;
        this.combatMusic = null;
        this.ambientMusic = null;
        this.musicSources = null;
        this.specialSources = null;
        CurrentLevelMusic = null;

        // The custom clip ring is static, so it is given fresh arrays here rather than left null,
        // keeping StoreCustomClip usable after any LevelMusic is destroyed.
        LoadedCustomMusic = new AudioClip[NumCustomMusicsToStore];
        LoadedCustomMusicNames = new string[NumCustomMusicsToStore];

        // Static members such as SetMusicType read Instance directly, so they need a live
        // LevelMusic.
        Instance = null;
    }

    private IEnumerator Start()
    {
        // The library entries are resolved to event names here, before the loading waits below.
        this.usingSingleSoundEvent = !string.IsNullOrEmpty(this.singleSoundName);
        if (this.usingSingleSoundEvent)
        {
            PTTRMusicManager.StopMainMusic();
            SoundLibrary.Sound soundLib = SoundLibrary.GetSound(this.singleSoundName);
            this.singleSoundFmodEvent = soundLib.fmodEventName;
            if (!string.IsNullOrEmpty(this.singleSoundNameAlt))
            {
                SoundLibrary.Sound soundLibAlt = SoundLibrary.GetSound(this.singleSoundNameAlt);
                this.singleSoundFmodEventAlt = soundLibAlt.fmodEventName;
            }
        }

        // Waits frame by frame for FMOD setup, then for level loading to finish.
        while (!JALVIRIOSoundManager.HasSetupFMOD())
        {
            yield return null;
        }

        // && binds tighter than ||, so the last term is one alternative: being in Beneath before
        // the fade into the level has started.
        while (GameManager.LoadingNewLevel || !NetSceneManager.Instance.IsLoadedOrBeginningLevel() || NetSceneManager.BeginningLevel || GameManager.IsBeneath && !ModuleLevelGenerator.StartedFadingIntoLevel)
        {
            yield return null;
        }

        // Update does nothing until this is set, so no track is chosen while loading.
        this.started = true;

        // The credits scene sets no level label; it plays the Credits state only after a win, and
        // Stop otherwise.
        if (GameManager.CurrentLevel == "CoveCreditsScene"){

            if (CreditsScene.JustWon) { PTTRMusicManager.SetState(PTTRMusicManager.State.Credits);}
            else { PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);}
        }
        else
        {
            // With neither event mode, the FMOD level is cleared and its state stopped. Start then
            // ends before the volume fade call, and tracks come only from Update.
            if (!this.useFModMainMusicEvent)
            {
                PTTRMusicManager.SetLevel(PTTRMusicManager.Level.Null);
                if (!usingSingleSoundEvent)
                {
                    PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);
                    yield break;
                }
            }

            if (this.useFModMainMusicEvent)
            {
                PTTRMusicManager.SetLevel(this.fmodLevelLabel);
                // Arrival is not set while in Beneath with its boss intro active.
                if (!GameManager.IsBeneath || !Beneath.InBossFightIntro) {
                    PTTRMusicManager.SetState(PTTRMusicManager.State.Arrival);
                }
                this.timeUntilChangeToExploreState = this.timeBeforeChangeToExploreState;
            }
            else if (this.usingSingleSoundEvent)
            {
                if (!GameManager.IsBeneath || !Beneath.InBossFightIntro) {
                    PTTRMusicManager.SetState(PTTRMusicManager.State.Arrival);
                }
                this.timeUntilChangeToExploreState = this.timeBeforeChangeToExploreState;
                // Single-event mode starts the event on all sources straight away.
                this.PlayMusicOnSources();
            }
        }

        PTTRMusicManager.SetVolumeFade(0f);
    }

    /// <summary>
    /// Sets one volume on sources playing file-streamed music: every main source if the current
    /// track is a file, and each file layer's special source. Event tracks keep their volumes.
    /// </summary>
    public void SetCustomMusicVolumes(float volume){
        if (CurrentLevelMusic != null){
            if (!string.IsNullOrEmpty(CurrentLevelMusic.clipFile)){
                for (int i = 0; i < this.musicSources.Length; i++){
                    this.musicSources[i].FMODSetSourceVolume(volume);
                }
            }
        }

        for (int j = 0; j < WinProgressTracker.WinsPerGame; j++){
            if (this.levelMusicLayers[j] != null)
            {
                if (!string.IsNullOrEmpty(this.levelMusicLayers[j].clipFile))
                {
                    // Layers beyond the number of special sources are skipped.
                    if (this.specialSources.Length > j)
                    {
                        this.specialSources[j].FMODSetSourceVolume(volume);
                    }
                }
            }
        }
    }

    protected virtual void Update()
    {
        if (!this.started) { return; }

        if (this.changeToExploreState && this.timeUntilChangeToExploreState > 0)
        {
            this.timeUntilChangeToExploreState -= Time.deltaTime;
            if (CurrentMusicType == MusicType.PreCombat) {
                if (!GameManager.IsBeneath || !Beneath.InBossFightIntro) {
                    PTTRMusicManager.SetState(PTTRMusicManager.State.Explore);
                }
            }
        }

        // In a scenario not yet won, a showing exit sends music to the else branch below, which
        // stops it once.
        bool exitBlockingLevel = false;
        if (GameManager.IsScenario && !GameManager.HasWon && LevelProgression.Instance && LevelProgression.Instance.exitShowing)
        {
            exitBlockingLevel = true;
        }

        if (!GameManager.IsArena && !exitBlockingLevel)
        {
            if (this.onlyUseMainMusicEvent || OverrideMusicCheck) return;

            // Playback is reconsidered only when no load is pending and one of these holds: a type
            // change is pending, single-event mode has reached the Stop state, or source 0 has
            // stopped.
            if (loadingMusic == 0 && (HasNewMusicType || (usingSingleSoundEvent && PTTRMusicManager.GetCurrentState() == PTTRMusicManager.State.Stop || this.musicSources.Length > 0 && musicSources[0] != null && !musicSources[0].IsPlaying)))
            {
                // Handle looping separately
                if (!usingSingleSoundEvent && !HasNewMusicType && CurrentLevelMusic != null && CurrentLevelMusic.loop)
                {
                    // Replays the same Music right away, so a looping track gets no between-song
                    // gap.
                    this.PlayMusicOnSources();

                    // The loop path is skipped on a type change, so a new track is picked from the
                    // new type below.
                    if (HasNewMusicType)
                    {
                        HasNewMusicType = false;
                        return;
                    }
                }
                else
                {
                    // Idle time grows only here. For example, with timeBetweenPreCombatSongs 10 at
                    // 60 fps, about 600 idle frames pass before the next pick, and the switch
                    // timer must also be at or below zero.
                    this.timeMusicHasNotBeenPlaying += Time.deltaTime;

                    // The default of 1 second is replaced for both enum values.
                    var timeToWait = 1f;
                    if (CurrentMusicType == MusicType.PreCombat) timeToWait = this.timeBetweenPreCombatSongs;
                    else if (CurrentMusicType == MusicType.Combat) timeToWait = this.timeBetweenCombatSongs;
                    
                    if (HasNewMusicType || this.timeMusicHasNotBeenPlaying > timeToWait)
                    {
                        this.timeToWaitBeforeCanSwitchMusicType -= Time.deltaTime;
                        if (this.timeToWaitBeforeCanSwitchMusicType <= 0f)
                        {
                            // Both are cleared before the pick, so the next frame does not pick
                            // again.
                            HasNewMusicType = false;
                            this.timeMusicHasNotBeenPlaying = 0f;

                            switch (CurrentMusicType)
                            {
                                case MusicType.PreCombat:
                                    this.StartPreCombatMusic();
                                    break;
                                case MusicType.Combat:
                                    this.StartCombatMusic();
                                    break;
                            }

                            // In single-event mode the Start*Music calls only change states, so
                            // the sources are not restarted here.
                            if (!usingSingleSoundEvent) this.PlayMusicOnSources();
                        }
                    }
                }
            }
        }
        else if (!GameManager.IsArena)
        {
            // musicStopped makes the Stop state be sent once, not every frame.
            if (!this.musicStopped)
            {
                this.musicStopped = true;
                PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);
            }
        }
    }

    /// <summary>
    /// Layer 0 replaces CurrentLevelMusic, and higher layers replace levelMusicLayers[layer - 1].
    /// Playback restarts only for restartSelf, nothing current, a null clipFile, or a different
    /// file or event, so asking for the running track again leaves it playing. A null music does
    /// nothing.
    /// </summary>
    public void PlayMusic(Music music, bool restartSelf, int layer = 0)
    {
        if (layer == 0)
        {
            if (music != null && (restartSelf || CurrentLevelMusic == null || music.clipFile == null ||
                                  CurrentLevelMusic.clipFile != music.clipFile
                                  || CurrentLevelMusic.eventName != music.eventName))
            {
                CurrentLevelMusic = music;
                // Music is a reference type, so this clears the flag on the caller's shared entry.
                CurrentLevelMusic.useAltFor3DSources = false;

                this.PlayMusicOnSources();
            }
        }
        else
        {
            // Layers above the array length are ignored.
            if (this.levelMusicLayers.Length >= layer)
            {
                Music layerMusic = this.levelMusicLayers[layer - 1];
                if (music != null)
                {
                    if (restartSelf || layerMusic == null || music.clipFile == null ||
                        layerMusic.clipFile != music.clipFile
                        || layerMusic.eventName != music.eventName)
                    {
                        layerMusic = music;
                        layerMusic.useAltFor3DSources = false;
                        this.levelMusicLayers[layer - 1] = layerMusic;
                        this.PlayMusicOnSources(layer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Acts only on a real change. In main-event mode the FMOD state follows at once. Otherwise
    /// Update is flagged to pick from the new type, and CurrentMusicIndex is reset so the first
    /// pick is unconstrained.
    /// </summary>
    public static void SetMusicType(MusicType newType)
    {
        if (CurrentMusicType != newType)
        {
            CurrentMusicType = newType;

            if (newType == LevelMusic.MusicType.PreCombat) {
                if (Instance.useFModMainMusicEvent){
                    PTTRMusicManager.SetState(Instance.changeToExploreState ? PTTRMusicManager.State.Explore : PTTRMusicManager.State.Arrival);
                }
            } else {
                if (Instance.useFModMainMusicEvent) PTTRMusicManager.SetState(PTTRMusicManager.State.Combat1);
            }

            if (!Instance.onlyUseMainMusicEvent)
            {
                OverrideMusicCheck = false;

                CurrentMusicIndex = -1;
                HasNewMusicType = true;
            }
        }
    }

    /// <summary>
    /// Sets Combat without SetMusicType, so no new-type flag is raised and the next track waits for
    /// the idle gap. For example, with extraDelay 5 and timeBetweenCombatSongs 1, idle time starts
    /// at -5 and must pass 1, which is about 6 seconds of silence.
    /// </summary>
    public static void StopPlayingMusicAndDoAmbientChange(float extraDelay)
    {
        CurrentMusicType = MusicType.Combat;

        Instance.StopMusicOnSources();

        Instance.timeMusicHasNotBeenPlaying = -extraDelay;
        
        if (Instance.playWhenChangingToAmbient)
        {
            Instance.playWhenChangingToAmbient.Play();
        }

        if (Instance.useCombat2AfterChangingToAmbient)
        {
            Instance.useCombat2State = true;
        }

        if (Instance.moveMusicSourceWhenChangingToAmbient != null)
        {
            int length = Instance.musicSources.Length;
            for (int i = 0; i < length; i++)
            {
                // Every main source is moved, so 3D playback comes from the given transform's
                // position.
                Instance.musicSources[i].transform.position = Instance.moveMusicSourceWhenChangingToAmbient.position;
            }
        }
    }

    /// <summary>
    /// Single-event mode only changes the FMOD state. An empty precombat list leaves
    /// CurrentLevelMusic null, which PlayMusicOnSources turns into a stop.
    /// </summary>
    public virtual void StartPreCombatMusic()
    {
        if (this.usingSingleSoundEvent)
        {
            PTTRMusicManager.SetState(this.changeToExploreState ? PTTRMusicManager.State.Explore : PTTRMusicManager.State.Arrival);
            return;
        }

        if (this.preCombatMusic.Length == 0)
        {
            CurrentLevelMusic = null;
            return;
        }

        CurrentLevelMusic = this.SelectRandomMusic(this.preCombatMusic, 0);
    }

    /// <summary>
    /// In single-event mode, combat is a state change: Combat2 if it is enabled, otherwise Combat1
    /// either at once or after timeBeforeFirstCombatSong. State changes are skipped once everyone
    /// is dead or the game is won.
    /// </summary>
    public virtual void StartCombatMusic()
    {
        if (usingSingleSoundEvent)
        {
            if (this.useCombat2State)
            {
                if (this.combat2OnlyOnFirstSource)
                {
                    int length = this.musicSources.Length;
                    // Starts at 1, so source 0 keeps playing.
                    for (int i = 1; i < length; i++)
                    {
                        this.musicSources[i].Stop(true);
                    }
                }

                if (!GameManager.AllDead && !GameManager.HasWon)
                {
                    PTTRMusicManager.SetState(PTTRMusicManager.State.Combat2);
                }
                return;
            }

            if (this.timeBeforeFirstCombatSong <= 0f)
            {
                if (!GameManager.AllDead && !GameManager.HasWon)
                {
                    PTTRMusicManager.SetState(PTTRMusicManager.State.Combat1);
                }
            }
            else
            {
                if (doPrisonThing)
                {
                    // Plays the siren once at each special source's position before the delayed
                    // Combat1.
                    var sound = global::SoundLibrary.GetSound("PrisonSiren");
                    for (int i = 0; i < this.specialSources.Length; i++)
                    {
                        JALVIRIOSoundManager.PlayOneShotSimple(sound, this.specialSources[i].transform.position);
                    }
                }
                StartCoroutine(this.DelaySwitchToCombat1());
            }

            // SwitchToCombat2 sets useCombat2State immediately, so later calls go straight to
            // Combat2 and do not start another timer.
            if (!this.useCombat2State && this.switchToCombat2AfterSeconds >= 0f)
                StartCoroutine(this.SwitchToCombat2(this.switchToCombat2AfterSeconds));
        }
        else
        {
            CurrentLevelMusic = this.SelectRandomMusic(this.combatMusic, 0);
        }
    }

    private IEnumerator DelaySwitchToCombat1()
    {
        // Music stays silent during the timeBeforeFirstCombatSong delay. The delay is counted
        // locally, so Update's decrement of the shared field does not shorten it.
        PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);

        // This also holds off Update's next track switch for the same time.
        this.timeToWaitBeforeCanSwitchMusicType = this.timeBeforeFirstCombatSong;
        float remainingDelay = this.timeBeforeFirstCombatSong;
        while (remainingDelay > 0f)
        {
            remainingDelay -= Time.deltaTime;
            yield return null;
        }

        if (!GameManager.AllDead && !GameManager.HasWon)
        {
            PTTRMusicManager.SetState(PTTRMusicManager.State.Combat1);
        }
    }

    public IEnumerator SwitchToCombat2(float switchTime)
    {
        // Set before the wait, so StartCombatMusic calls during the wait already choose Combat2.
        this.useCombat2State = true;

        while (switchTime > 0f)
        {
            switchTime -= Time.deltaTime;
            yield return null;
        }
        if (!GameManager.AllDead && !GameManager.HasWon)
        {
            PTTRMusicManager.SetState(PTTRMusicManager.State.Combat2);
        }
    }

    /// <summary>
    /// Files stream on musicSources[0] alone for layer 0, at track volume times
    /// PTTRMusicManager.MusicVolume. Events play on all main sources at source volume times track
    /// volume. Layers use specialSources[layer - 1]. A Music with neither a file nor an event stops
    /// the target.
    /// </summary>
    protected virtual void PlayMusicOnSources(int layer = 0)
    {
        Music music = CurrentLevelMusic;

        if (layer > 0 && layer <= WinProgressTracker.WinsPerGame)
        {
            music = this.levelMusicLayers[layer - 1];
        }

        if (this.usingSingleSoundEvent)
        {
            // Single-event mode ignores the layer and the Music and plays on all main sources at
            // their own volumes.
            for (int i = 0, maxi = this.musicSources.Length; i < maxi; i++)
            {
                global::SoundLibrary.PrepareSourceForFModEvent(this.singleSoundFmodEvent,
                    this.musicSources[i]);
                if (this.musicSources[i].usingSoundOcclusion)
                {
                    this.musicSources[i].TrackSource();
                }
                this.musicSources[i].Play();
                this.musicSources[i].FMODSetSourceVolume(this.musicSources[i].volume);
            }
            return;
        }

        if (music != null)
        {
            if (!string.IsNullOrEmpty(music.clipFile))
            {
                this.StopMusicOnSources(layer);
                if (layer == 0)
                {
                    // Bounded by 1, so only source 0 streams the file.
                    for (int i = 0, maxi = 1; i < maxi; i++)
                    {
                        this.musicSources[i].FMODStreamFile(music.clipFile, true, music.loop);
                        this.musicSources[i].FMODSetSourceVolume(music.volume * PTTRMusicManager.MusicVolume);
                    }
                }
                else
                {
                    layer--;
                    if (this.specialSources.Length > layer)
                    {
                        this.specialSources[layer].FMODStreamFile(music.clipFile, true, music.loop);
                        this.specialSources[layer].FMODSetSourceVolume(music.volume * PTTRMusicManager.MusicVolume);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(music.eventName))
            {
                this.StopMusicOnSources(layer);
                if (layer == 0)
                {
                    for (int i = 0, maxi = this.musicSources.Length; i < maxi; i++)
                    {
                        global::SoundLibrary.PrepareSourceForFModEvent(music.eventName, this.musicSources[i]);
                        if (this.musicSources[i].usingSoundOcclusion)
                        {
                            this.musicSources[i].TrackSource();
                        }
                        this.musicSources[i].Play();
                        this.musicSources[i].FMODSetSourceVolume(this.musicSources[i].volume * music.volume);
                    }
                }
                else
                {
                    layer--;
                    if (this.specialSources.Length > layer)
                    {
                        global::SoundLibrary.PrepareSourceForFModEvent(music.eventName, this.specialSources[layer]);
                        if (this.specialSources[layer].usingSoundOcclusion)
                        {
                            this.specialSources[layer].TrackSource();
                        }
                        this.specialSources[layer].Play();
                        this.specialSources[layer].FMODSetSourceVolume(this.specialSources[layer].volume *
                                                                        music.volume);
                    }
                }
            }
            else
            {
                this.StopMusicOnSources(layer);
            }
        }
        else
        {
            // With no Music, layer 0 is stopped whatever layer was asked for.
            this.StopMusicOnSources();
        }
    }

    /// <summary>
    /// Stores clips in a ring of NumCustomMusicsToStore slots and destroys any clip it overwrites.
    /// A clip equal to the current slot's does nothing and does not advance the index. For example,
    /// at index 9 the clip fills slot 9 and the index wraps to 0.
    /// </summary>
    public void StoreCustomClip(AudioClip clip, string filename)
    {
        if (LoadedCustomMusic[CustomMusicStoreIndex] != clip)
        {
            if (LoadedCustomMusic[CustomMusicStoreIndex] != null)
            {
                DestroyImmediate(LoadedCustomMusic[CustomMusicStoreIndex]);
            }

            LoadedCustomMusic[CustomMusicStoreIndex] = clip;
            LoadedCustomMusicNames[CustomMusicStoreIndex] = filename;

            ++CustomMusicStoreIndex;
            if (CustomMusicStoreIndex >= NumCustomMusicsToStore)
            {
                CustomMusicStoreIndex = 0;
            }
        }
    }

    /// <summary>
    /// For layer 0 in either event mode, stopping means setting the Stop state and leaving the
    /// sources alone. The mode flags are read from Instance, not from this object.
    /// </summary>
    public virtual void StopMusicOnSources(int layer = 0)
    {
        if (layer == 0)
        {
            if (Instance.useFModMainMusicEvent || Instance.usingSingleSoundEvent)
            {
                PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);
                return;
            }
        }

        if (layer == 0)
        {
            for (int i = 0, maxi = this.musicSources.Length; i < maxi; i++)
            {
                this.musicSources[i].Stop(true);
            }
        }
        else
        {
            layer--;
            if (this.specialSources.Length > layer)
            {
                this.specialSources[layer].Stop(true);
            }
        }
    }

    /// <summary>
    /// Draws uniformly from clips[startIndex..Length-1], redrawing while the pick equals
    /// CurrentMusicIndex. For example, with 3 tracks and a last pick of 1, it draws until it gets 0
    /// or 2. Reseeding from the clock changes Unity's global random state for every other caller.
    /// </summary>
    protected virtual Music SelectRandomMusic(Music[] clips, int startIndex = 0)
    {
        int selectedIndex = 0;
        int max = clips.Length;
        if (max == 0) { return null; }
        // A single entry is returned without updating CurrentMusicIndex.
        if (max == 1) { return clips[0]; }

        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
        do
        {
            selectedIndex = UnityEngine.Random.Range(startIndex, max); // Only goes up to max - 1
        } while (selectedIndex == CurrentMusicIndex && ((max - startIndex) > 1));

        CurrentMusicIndex = selectedIndex;
        return clips[CurrentMusicIndex];
    }

    public const string ParameterName_State = "Music State";

    /// <summary>
    /// Update picks or replays music only while this is zero; Awake resets it.
    /// </summary>
    protected int loadingMusic = 0;

    protected bool musicStopped = false;
    private bool started;
}

/*
 * Wraps a Unity component around either an FMOD Studio event instance or a streamed FMOD sound, so
 * callers can start, fade, stop, pause and recycle it. Playback starts when
 * SoundLibrary.PrepareSourceForSound hands over an event description; FMODPlay then creates an
 * instance if none is valid, attaches 3D position, applies occlusion and parameters and starts it.
 * Occlusion finds the zone holding the source, compares it with the listener's zone through stored
 * zone connections, and maps the resulting extra distance onto the "Occlusion" parameter.
 * Destruction is guarded by counters: a scheduled destroy only acts if playCount has not changed
 * since it was scheduled, and a destroyed source goes back to JALVIRIOSoundManager's cache instead
 * of being removed.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;
using FMOD;
using FMOD.Studio;

public class JALVIRIOSoundSource : MonoBehaviour, SoundOcclusionSource {
	public JALVIRIOSoundManager.SoundType type;

	public float volume = 1f;

    public string soundName;
	/// <summary>
	/// Index into SoundLibrary.Sounds; -1 means no library entry, and the Play overloads then skip
	/// library preparation and reuse whatever event description is already set.
	/// </summary>
	[System.NonSerialized] protected int soundIndex = -1;

    public bool calculateVelocity = false;

	[System.NonSerialized]
	public int playCount = 0;
	[System.NonSerialized]
	public bool destroying = false;
	[System.NonSerialized]
	public float destroyTime = 0;
    protected int destroyCount = -1;
    /// <summary>
    /// Stop copies the current playCount here.
    /// </summary>
    public int stoppingSoundCount = -1;
    public float stopSoundT = 1f;

    protected const float SoundStopSpeed = 50f;

    /// <summary>
    /// Counts Play and PlayOnce calls; DelayFadeIn compares it before and after waiting so that any
    /// newer play cancels the delayed fade.
    /// </summary>
    protected int numPlays = 0;
	public enum PlayState
	{
		Playing,
		FadeIn,
		FadeOut
	}
	/// <summary>
	/// FadeIn and FadeOut record the requested fade here as a state, target volume and speed.
	/// </summary>
	protected PlayState playState;
	protected float targetVolume = 1f;

    protected float fadeSpeed = 0.3f;

    public bool stopSound = false;
	[NonSerialized]
	public bool hasFollowTransform;
	public Transform followTransform;

    public bool playOnAwake = false;
    public bool randomiseStartPlayPosition = false;

	[NonSerialized]
    public bool usingFmodAudio       = false;
    [NonSerialized]
    public bool hasFmodEventInstance = false;
    [NonSerialized]
	public bool hasCreatedSound      = false;

	[NonSerialized]
	public FMOD.Studio.EventInstance fmodEventInstance;
	protected FMOD.Studio.EventDescription fmodEventDescription;
    protected FMOD.Sound createdFmodSound;
    protected FMOD.Channel createdFmodChannel;
    /// <summary>
    /// Event length in milliseconds from FMOD, or -1 when unknown or released; used for the destroy
    /// delay and the random start offset.
    /// </summary>
    protected int currentEventLength = -1;

	//OCCLUSION
	public bool usingSoundOcclusion = true;
	public bool isStatic = true;
	[NonSerialized]
	public SoundOcclusionListener soundOcclusionListener;

    [NonSerialized]
    public SoundOcclusionZone containingZone;
    /// <summary>
    /// -1 is a value no real distance equals, so after ResetLPFValue the next SetAdditionalDistance
    /// always applies, even for distance 0.
    /// </summary>
    private float additionalDistance = -1f;
    protected FMOD.Studio.PARAMETER_ID parameterLPFId;

    public const string OcclusionParameter = "Occlusion";
    /// <summary>
    /// -1 means no occlusion value computed yet; otherwise in the range 0 to 1, and FMODPlay only
    /// re-sends it when it is 0 or more.
    /// </summary>
    public float currentLPFValue = -1f;

    /// <summary>
    /// updateOcclusion asks for registration with the listener; isUpdatingOcclusion records that
    /// the registration actually took place.
    /// </summary>
    public bool updateOcclusion = false;
    protected bool isUpdatingOcclusion = false;
    public bool IsUpdatingOcclusion { get { return isUpdatingOcclusion; } }

    /// <summary>
    /// Scales distance into the parameter range: distance 25 gives 0.5, and 50 or more clamps to 1.
    /// </summary>
    public const float ReverbDecayMaxDistanceInv = 1f / 50f;

    private void Awake()
    {
        // remove all the disabled sounds. Doesn't work for FMOD Audio Emitters
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource)
        {
            // Any Unity AudioSource on the object is removed, since playback goes through FMOD.
            Destroy(audioSource);
        }

        if (!string.IsNullOrEmpty(soundName))  // We don't want it falling back to sound index = 0 if not in the library
        {
            // The name is resolved once here; from then on only soundIndex is used.
            soundIndex = SoundLibrary.SoundIndexFromName(soundName);
            soundName = null;
        }
    }

    protected virtual void OnEnable()
    {
    }

    public bool Exists()
    {
        return true;
    }
    

    protected float startSoundAtTime = 0f;
    protected bool createdAtRuntime = false;
    /// <summary>
    /// Plays at once if level generation is not running, or if the source was placed in the scene
    /// and GameManager.IsBeneath is false; otherwise playback waits for the generator. For example,
    /// a placed source in a level beneath, while generation runs, is deferred.
    /// </summary>
    void Start()
    {
        if (playOnAwake)
        {
            // probably better to have an Awake() in a level with ModuleLevelGenerator
            if ((createdAtRuntime == false && GameManager.IsBeneath == false) || ModuleLevelGenerator.GeneratingLevel == false)
            {
                Play();
                if (usingFmodAudio)
                {
                    if (randomiseStartPlayPosition)
                    {
                        // Picks a random millisecond value below currentEventLength - 1 and passes
                        // it to FMODSetPlayTime.
                        FMODSetPlayTime(UnityEngine.Random.Range(0, currentEventLength - 1));
                    }
                }
            }
            else // delay until the ModuleLevelGenerator completes in underworld
            {
                if (usingSoundOcclusion)
                {
                    // Makes the later FMODPlay register this source with the listener through
                    // TrackSource.
                    updateOcclusion = true;
                }
                StartCoroutine(PlayAfterLevelGeneration());
            }
        }
    }

    /// <summary>
    /// The do-while always waits at least one frame, then keeps polling every frame until
    /// generation ends.
    /// </summary>
    IEnumerator PlayAfterLevelGeneration()
    {
        do
        {
            yield return null;
        }
        while (ModuleLevelGenerator.GeneratingLevel);

        Play();
        if (usingFmodAudio)
        {
            if (randomiseStartPlayPosition)
            {
                FMODSetPlayTime(UnityEngine.Random.Range(0, currentEventLength - 1));
            }
        }   
    }

    /// <summary>
    /// Clears occlusion state and unregisters from the listener so a disabled source is no longer
    /// updated, then stops any FMOD playback with fadeout.
    /// </summary>
    protected void OnDisable()
    {
        if (usingSoundOcclusion)
        {
            ResetLPFValue();

            if (isUpdatingOcclusion)
            {
                StopTrackingSource();
            }
        }

        if (usingFmodAudio)
        {
            FMODStop(true);
        }
    }

    /// <summary>
    /// No FMOD cleanup is done while GameManager.IsQuitting is true.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (!GameManager.IsQuitting)
        {
            CleanupFmodEventInstance(false);
            if (hasCreatedSound)
            {
                CleanupFmodCreatedSound();
            }
        }
    }

	/// <summary>
	/// Runs in LateUpdate so the position copied is the followed transform's final one for the
	/// frame; a destroyed transform compares false and ends following.
	/// </summary>
	void LateUpdate () {		
		//Update position
		if (hasFollowTransform)
		{
			if (followTransform)
			{
				transform.position = followTransform.position;
			}
			else{
				hasFollowTransform = false;
			}
		}			
	}

    public void SetPlayTime(float time)
    {
    }

    public void FMODSetPlayTime(int milliseconds)
    {
    }


    /// <summary>
    /// UnStop re-enables the component first, because CheckForDestroy may have disabled it;
    /// preparing the sound also releases any old event instance before FMODPlay creates the new
    /// one.
    /// </summary>
    public void Play()
    {
        UnStop();
        numPlays++;
        playState = PlayState.Playing;
        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(soundIndex, this);
        }
        FMODPlay();
    }

    public void Play(float volume)
    {
        UnStop();
        numPlays++;
        playState = PlayState.Playing;
        // The Sound is looked up once and passed on, rather than going through the index overload.
        SoundLibrary.Sound s = soundIndex >= 0 ? SoundLibrary.GetSound(soundIndex) : null;
        if (soundIndex >= 0)
        {
            SoundLibrary.PrepareSourceForSound(s, this);
        }
        FMODPlay();
        FMODSetSourceVolume(volume);
    }

    public void Play(SoundLibrary.Sound sound, float volume, bool loop = false)
    {
        UnStop();
        numPlays++;
        playState = PlayState.Playing;
        // An explicit sound takes priority; otherwise the source's own soundIndex is used if it
        // has one.
        if (sound != null)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }
        else
        {
            if (soundIndex >= 0)
            {
                SoundLibrary.PrepareSourceForSound(soundIndex, this);
            }
        }

        FMODPlay();
        FMODSetSourceVolume(volume);
    }

    public void Play(SoundLibrary.Sound sound, Transform parentTo, float volume, bool hasParams = false, string[] parameterNames = null, float[] parameterValues = null, bool loop = false, bool calculateVelocity = false, bool useCustomVelocity = false, float[] customVelocity = null)
    {
        UnStop();
        numPlays++;
        playState = PlayState.Playing;
        if (sound != null)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }
        else
        {
            if (soundIndex >= 0)
            {
                SoundLibrary.PrepareSourceForSound(soundIndex, this);
            }
        }
        // The parent is followed through LateUpdate rather than passed to FMODPlay, which gets
        // null and so attaches the event to this object's own transform.
        followTransform = parentTo;

        hasFollowTransform = parentTo != null;

        FMODPlay(null, hasParams, parameterNames, parameterValues, calculateVelocity, useCustomVelocity, customVelocity);
        FMODSetSourceVolume(volume);
    }

    /// <summary>
    /// With no delay, playback starts at startVolume and the state switches to FadeIn towards
    /// endVolume; a positive delay defers all of this to DelayFadeIn.
    /// </summary>
    public void FadeIn(SoundLibrary.Sound sound, float delay, float startVolume, float endVolume, bool loop, float fadeSpeed = 0.3f)
    {
        if (delay <= 0f)
        {
            Play(sound, startVolume, loop);
            if (startSoundAtTime > 0f)
            {
                SetPlayTime(startSoundAtTime);
            }
            playState = PlayState.FadeIn;
            targetVolume = endVolume;
            this.fadeSpeed = fadeSpeed;
        }
        else
        {
            StartCoroutine(DelayFadeIn(sound, delay, startVolume, endVolume, loop, fadeSpeed));
        }
    }

    public void FadeOut(float fadeSpeed = 0.3f)
    {
        playState = PlayState.FadeOut;
        targetVolume = 0f;
        this.fadeSpeed = fadeSpeed;
    }

    /// <summary>
    /// Counts the delay down by frame time, then calls FadeIn with the leftover delay, which is 0
    /// or less, so its immediate branch runs. With delay 0.5 at 60 frames per second that is about
    /// 30 frames.
    /// </summary>
    IEnumerator DelayFadeIn(SoundLibrary.Sound sound, float delay, float startVolume, float endVolume, bool loop, float fadeSpeed)
    {
        int expectedPlayCount = numPlays;
        while (delay > 0f)
        {
            delay -= Time.deltaTime;
            yield return null;
        }
        // Any Play, PlayOnce or FadeIn started during the wait raises numPlays and cancels this
        // one.
        if (expectedPlayCount == numPlays)
        {
            FadeIn(sound, delay, startVolume, endVolume, loop, fadeSpeed);
            startSoundAtTime = 0f;
        }
    }

    private void UnStop()
    {
        enabled = true;
        stopSound = false;
    }

    /// <summary>
    /// Records playCount in stoppingSoundCount, stops the FMOD audio with fadeout, and on request
    /// lets the manager decide on destroying.
    /// </summary>
    public void Stop(bool allowFadeout = true, bool attemptDestroy = false)
    {
        stoppingSoundCount = playCount;

        FMODStop(true);
        if (attemptDestroy)
        {
            JALVIRIOSoundManager.CheckForDestroy(this);
        }
    }

    public bool IsPlaying
    {
        get
        {
            return FMODIsPlaying();
        }
    }

    /// <summary>
    /// Setting createdAtRuntime changes FMODStop from stopping the instance to releasing it. A
    /// non-looping sound is then scheduled for destruction after its event length.
    /// </summary>
    public void PlayOnce(float volume, Transform parentTo, SoundLibrary.Sound sound = null, bool hasParams = false, string[] parameterNames = null, float[] parameterValues = null, bool looping = false, bool calculateVelocity = false, bool useCustomVelocity = false, float[] customVelocity = null)
    {
        createdAtRuntime = true;

        UnStop();
        numPlays++;
        playState = PlayState.Playing;

        if (sound != null)
        {
            SoundLibrary.PrepareSourceForSound(sound, this);
        }
        else
        {
            if (soundIndex >= 0)
            {
                SoundLibrary.PrepareSourceForSound(soundIndex, this);
            }
        }
        followTransform = parentTo;

        hasFollowTransform = parentTo != null;

        FMODPlay(null, hasParams, parameterNames, parameterValues, calculateVelocity, useCustomVelocity, customVelocity);
        FMODSetSourceVolume(volume);

        if (!looping)
        {
            DestroySoundWhenCompleteFMOD();
        }
    }

    public void PlayOnce(AudioClip clip = null)
    {
        UnStop();
        PlayOnce(1f, null, clip);
    }

	/// <summary>
	/// Stops current FMOD playback and resets play state and follow target.
	/// </summary>
	public void PlayOnce(float volume, Transform parentTo, AudioClip clip = null)
	{	
        if (usingFmodAudio)
        {
            FMODStop(true);
        }

        UnStop();
        numPlays++;
		playState = PlayState.Playing;
		
		followTransform = parentTo;
		
		hasFollowTransform = parentTo != null;
	}

    public void SetSourceVolume(float modifiedVolume)
    {
        FMODSetSourceVolume(modifiedVolume);
    }
    
	/// <summary>
	/// Raising playCount makes every destroy scheduled before this call obsolete. The return value
	/// tells CheckForDestroy whether FMOD audio was stopped, which decides whether the component
	/// gets disabled.
	/// </summary>
	public bool DestroySound()
	{
		playCount++;
		bool affectedFmodChannels = false;

        if (usingFmodAudio)
        {
            FMODStop(true);
            affectedFmodChannels = true;
        }

        destroying = false;

        JALVIRIOSoundManager.PushAudioSourceToCache(this);

        return affectedFmodChannels;
	}
	
	public void Reset()
	{
		destroying = false;

        JALVIRIOSoundManager.PushAudioSourceToCache(this);
	}
	
	/// <summary>
	/// Allows a fixed one second before the source may be reclaimed.
	/// </summary>
	public void DestroySoundWhenComplete()
	{
		destroyCount = playCount;
		destroyTime = Time.time + 1f;
		destroying = true;
		
		JALVIRIOSoundManager.CheckForDestroy(this);
	}

	/// <summary>
	/// Waits for the event length plus one second: a 2500 ms event gives Time.time + 3.5. An
	/// unknown length (-1 or 0) falls back to 8 seconds.
	/// </summary>
	public void DestroySoundWhenCompleteFMOD()
	{
		destroyCount = playCount;
        if (currentEventLength > 0)
        {
            destroyTime = Time.time + (currentEventLength * 0.001f) + 1f;
        }
        else
        {
            destroyTime = Time.time + 8f;
        }
        destroying = true;
		
		JALVIRIOSoundManager.CheckForDestroy(this);
	}

    /// <summary>
    /// Only acts if no DestroySound has run since destroyCount was recorded.
    /// </summary>
    public void CheckForDestroy()
    {
        // Setting enabled = false if sound has been destroyed
        if (destroyCount == playCount)
        {
            if (DestroySound() == true)
            {
                enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns occlusion state to its sentinels, so the next update re-sends the parameter and
    /// FindContainingZone has to run again before UpdateVolume.
    /// </summary>
    public void ResetLPFValue()
    {
        currentLPFValue = -1f;
        additionalDistance = -1f;
        containingZone = null;
    }

    public void NotStatic()
    {
        isStatic = false;
    }

    /// <summary>
    /// The guard keeps the source from being registered with the listener more than once.
    /// </summary>
    public void TrackSource()
    {
        if (isUpdatingOcclusion == false)
        {
            updateOcclusion = true;
            isUpdatingOcclusion = true;
            SoundOcclusionListener.AddOcclusionSound(this);
        }
    }

    public void StopTrackingSource()
    {
        updateOcclusion = false;
        isUpdatingOcclusion = false;
        SoundOcclusionListener.RemoveOcclusionSound(this);
    }

    /// <summary>
    /// Needs SoundOcclusionListener.Instance to exist; caches it for UpdateVolume.
    /// </summary>
    public void FindContainingZone()
    {
        soundOcclusionListener = SoundOcclusionListener.Instance;
        containingZone = soundOcclusionListener.GetContainingZone(transform.position);
    }

    /// <summary>
    /// Needs containingZone and soundOcclusionListener set by FindContainingZone. Moving sources
    /// look up their zone again once they leave its bounds. The same or a merged zone means no
    /// occlusion; otherwise the shortest path to the listener's zone is chosen among the stored
    /// connections.
    /// </summary>
    public unsafe void UpdateVolume(bool movingObject=false)
    {
        if (!isStatic)
        {
            Bounds test = containingZone.ZoneBounds;
            if (!test.Contains(transform.position))
            {
                FindContainingZone();
            }
        }

        SoundOcclusionZone listenerContainingZone = soundOcclusionListener.currentSoundOcclusionZone;
        if (containingZone.uniqueId == listenerContainingZone.uniqueId)
        {
            SetAdditionalDistance(0f);
            return;
        }

        if (listenerContainingZone.IsMergedWith(containingZone))
        {
            SetAdditionalDistance(0f);
            return;
        }

        Vector3 listenerPosition = soundOcclusionListener.currentPosition;
        Vector3 thisPosition     = transform.position;

        int listenerZoneUniqueId = listenerContainingZone.uniqueId;
        // Start value for the minimum search; if no connection leads to the listener's zone it
        // stays at 100000, and the parameter later clamps to 1.
        float distance = 100000;
        int numberOfConnectedZones = containingZone.numConnectedZones;
        // Pins the connection array so the pointer can index it; only the first numConnectedZones
        // entries are read.
        fixed (SoundOcclusionZoneConnectionNew* connectedZonesNewPtr = containingZone.connectedZonesNew)
        {
            for (int i = 0; i < numberOfConnectedZones; i++)
            {
                if (connectedZonesNewPtr[i].connectedZoneID == listenerZoneUniqueId)
                {
                    float thisDistance = connectedZonesNewPtr[i].distance;
                    // The stored distance is compared before falloff is added, and the total is
                    // compared again below.
                    if (thisDistance < distance)
                    {
                        if (movingObject == false)
                        {
                            // For a static source the falloff is measured from the listener to the
                            // connection's end portal, scaled by that portal's modifier and by the
                            // listener zone's multiplier.
                            thisDistance += SoundOcclusionListener.CalculateSoundFalloffForDistance(Vector3.Distance(listenerPosition, connectedZonesNewPtr[i].endPortalCenterPosition) * connectedZonesNewPtr[i].endPortalOcclusionModifier) * listenerContainingZone.occlusionMultiplier;
                        }
                        else
                        {
                            // A moving source measures from itself to the start portal instead; a
                            // stored distance of 0 uses the overload that takes source, listener
                            // and portal positions.
                            if (thisDistance == 0)
                            {
                                thisDistance += SoundOcclusionListener.CalculateSoundFalloffForDistance(thisPosition, listenerPosition, connectedZonesNewPtr[i].startPortalCenterPosition) * containingZone.occlusionMultiplier;
                            }
                            else
                            {
                                thisDistance += SoundOcclusionListener.CalculateSoundFalloffForDistance(Vector3.Distance(thisPosition, connectedZonesNewPtr[i].startPortalCenterPosition)) * containingZone.occlusionMultiplier;
                            }
                        }

                        if (thisDistance < distance)
                        {
                            distance = thisDistance;
                        }
                    }
                }
            }
        }

        // Zone mods aimed at the listener's zone scale the distance and then add fixed occlusion,
        // in that order.
        if (containingZone.hasZoneMods)
        {
            int numberOfMods = containingZone.numZoneMods;
            fixed (SoundOcclusionZoneConnectionModNew* zoneModsNewPtr = containingZone.connectedZoneModsNew)
            {
                for (int i = 0; i < numberOfMods; i++)
                {
                    if (zoneModsNewPtr[i].connectedZoneID == listenerContainingZone.uniqueId)
                    {
                        distance *= zoneModsNewPtr[i].occlusionMultiplier;
                        distance += zoneModsNewPtr[i].additionalOcclusion;
                    }
                }
            }
        }

        SetAdditionalDistance(distance);
    }

    /// <summary>
    /// Maps distance to a 0 to 1 parameter: 20 gives 0.4, 0 or less gives 0, 80 gives 1. FMOD is
    /// only called when the value changes, and parameterLPFId must already have been loaded by
    /// FMODPlay or LoadLPFParameter.
    /// </summary>
    public void SetAdditionalDistance(float distance)
    {
        if (additionalDistance != distance)
        {
            additionalDistance = distance;

            float value = 0f;
            if (additionalDistance > 0f)
            {
                value = Mathf.Clamp01(distance * ReverbDecayMaxDistanceInv);
            }

            if (currentLPFValue != value)
            {
                currentLPFValue = value;
                fmodEventInstance.setParameterByID(parameterLPFId, value);
            }
        }
    }

    /// <summary>
    /// Stops and releases the instance, then clears the handle so isValid fails and the next
    /// FMODPlay creates a new one. The flags are cleared even when there was no instance.
    /// </summary>
    public void CleanupFmodEventInstance(bool allowFadeout)
    {
        if (hasFmodEventInstance)
        {
            if (fmodEventInstance.isValid())
            {
                fmodEventInstance.stop((allowFadeout == true) ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodEventInstance.release();
            }
            fmodEventInstance.clearHandle();
        }

        hasFmodEventInstance = false;
        usingFmodAudio = false;
    }


    /// <summary>
    /// Stops the channel before releasing the sound it plays, then clears both handles and the
    /// flags.
    /// </summary>
    public void CleanupFmodCreatedSound()
    {
        if (hasCreatedSound)
        {
            createdFmodChannel.stop();
            createdFmodSound.release();
            createdFmodChannel.clearHandle();
            createdFmodSound.clearHandle();
        }
        hasCreatedSound = false;
        usingFmodAudio = false;
    }

    public void SetFmodEventDescription(EventDescription description)
    {
        fmodEventDescription = description;
    }

    /// <summary>
    /// A description must have been set with SetFmodEventDescription. For placed sources FMODStop
    /// only stops the instance, so a still-valid instance is started again; runtime-created sources
    /// are released there, and a new instance is built here.
    /// </summary>
    public virtual void FMODPlay(Transform parentTo = null, bool hasParams = false, string[] parameterNames = null, float[] parameterValues = null, bool calculateVelocity = false, bool useCustomVelocity = false, float[] customVelocity = null)
    {
        bool has3dAttributes;
        fmodEventDescription.is3D(out has3dAttributes);

        FMODStop(false);

        if (!fmodEventInstance.isValid())
        {
            fmodEventDescription.createInstance(out fmodEventInstance);
            hasFmodEventInstance = true;

            // Length comes back in milliseconds; if the query fails the length is treated as
            // unknown.
            if (fmodEventDescription.getLength(out currentEventLength) != FMOD.RESULT.OK)
            {
                currentEventLength = -1;
            }

            if (has3dAttributes)
            {
                if (parentTo != null)
                {
                    fmodEventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(parentTo));
                    RuntimeManager.AttachInstanceToGameObject(fmodEventInstance, parentTo.transform, parentTo.GetComponent<Rigidbody>());
                }
                else
                {
                    fmodEventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
                    // customVelocity must hold at least three values, read as x, y, z.
                    if (useCustomVelocity) {
                        FMOD.VECTOR velocity = new FMOD.VECTOR();
                        velocity.x = customVelocity[0];
                        velocity.y = customVelocity[1];
                        velocity.z = customVelocity[2];
                        RuntimeManager.AttachInstanceToGameObject(fmodEventInstance, transform, velocity);
                    } else if (calculateVelocity || this.calculateVelocity)
                    {
                        RuntimeManager.AttachInstanceToGameObjectCalculateVelocity(fmodEventInstance, transform);
                    }
                    else {
                        RuntimeManager.AttachInstanceToGameObject(fmodEventInstance, transform, gameObject.GetComponent<Rigidbody>());
                    }
                }
            }
        }

        // The parameter id is looked up again on every play, then the zone is found and the
        // occlusion is computed.
        if (usingSoundOcclusion && SoundOcclusionListener.HasInstance)
        {
            // update occlusion
            FMOD.Studio.PARAMETER_DESCRIPTION param;
            fmodEventDescription.getParameterDescriptionByName(OcclusionParameter, out param);
            parameterLPFId = param.id;
                FindContainingZone();
            UpdateVolume();

            if (updateOcclusion)
            {
                if (isUpdatingOcclusion == false)
                {
                    TrackSource();
                }
            }

            // SetAdditionalDistance skips the call when its value has not changed, so the value is
            // sent here again to cover a newly created instance.
            if (currentLPFValue >= 0f)
            {
                fmodEventInstance.setParameterByID(parameterLPFId, currentLPFValue);
            }
        }

        // parameterValues must be at least as long as parameterNames; values are paired by index.
        if (hasParams)
        {
            int l = parameterNames.Length;
            for (int i = 0; i < l; i++)
            {
                fmodEventInstance.setParameterByName(parameterNames[i], parameterValues[i]);
            }
        }

        usingFmodAudio = true;
        fmodEventInstance.start();
    }

    /// <summary>
    /// Stops current audio, then streams the file on the music channel group, or the master group
    /// if asked or if the music group cannot be found. Flags are set only if streaming succeeds.
    /// </summary>
    public void FMODStreamFile(string file, bool useMusicBank = false, bool loop = false)
    {
        FMODStop(false);
        
        bool success = false;
        ChannelGroup channelGroup;
        if (useMusicBank)
        {
            if (JALVIRIOSoundManager.GetMusicFMODChannelGroup(out channelGroup) == false)
            {
                UnityEngine.Debug.Log("Failed to get Music channel group. Attemping to use Master channel group instead.");
                success = JALVIRIOSoundManager.GetMasterFMODChannelGroup(out channelGroup);
            } 
            else
            {
                success = true;
            }
        } else
        {
            success = JALVIRIOSoundManager.GetMasterFMODChannelGroup(out channelGroup);
        }

        if (success)
        {
            if (JALVIRIOSoundManager.FMODSteamAudioFile(file, channelGroup, out createdFmodSound, out createdFmodChannel, loop))
            {
                hasCreatedSound = true;
                usingFmodAudio = true;
            }
        }
    }

    /// <summary>
    /// A placed source with no streamed sound keeps its instance and only stops it, so FMODPlay can
    /// start it again. A runtime-created or streamed source gets everything released and its length
    /// reset.
    /// </summary>
    public void FMODStop(bool allowFadeout)
    {
        if (!createdAtRuntime && !hasCreatedSound)
        {
            if (hasFmodEventInstance && fmodEventInstance.isValid())
            {
                fmodEventInstance.stop((allowFadeout == true) ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        } else{
            CleanupFmodEventInstance(allowFadeout); 
            CleanupFmodCreatedSound();
            currentEventLength = -1;
        }
    }

    /// <summary>
    /// The event instance is preferred over a streamed channel; false if neither exists or FMOD
    /// reports an error.
    /// </summary>
    public bool FMODPause()
    {
        bool success = false;
        if (hasFmodEventInstance && fmodEventInstance.isValid())
        {
            if (fmodEventInstance.setPaused(true) == FMOD.RESULT.OK) {
                success = true;
            }
        }
        else if (hasCreatedSound && createdFmodChannel.hasHandle())
        {
            if (createdFmodChannel.setPaused(true) == FMOD.RESULT.OK)
            {
                success = true;
            }
        }
        return success;
    }

    public bool FMODResume()
    {
        bool success = false;
        if (hasFmodEventInstance && fmodEventInstance.isValid())
        {
            if (fmodEventInstance.setPaused(false) == FMOD.RESULT.OK) {
                success = true;
            }
        }
        else if (hasCreatedSound && createdFmodChannel.hasHandle())
        {
            if (createdFmodChannel.setPaused(false) == FMOD.RESULT.OK)
            {
                success = true;
            }
        }
        return success;
    }

    public void FMODSetParameter(String name, float value)
    {
        if (fmodEventInstance.isValid())
        {
            fmodEventInstance.setParameterByName(name, value);
        }
    }

    public void FMODSetParameter(FMOD.Studio.PARAMETER_ID id, float value)
    {
        if (fmodEventInstance.isValid())
        {
            fmodEventInstance.setParameterByID(id, value);
        }
    }

    /// <summary>
    /// Any state other than STOPPED counts as playing, so an event that is starting or fading out
    /// returns true.
    /// </summary>
    public bool FMODIsPlaying()
    {
        if (hasFmodEventInstance && fmodEventInstance.isValid())
        {
            FMOD.Studio.PLAYBACK_STATE state;
            fmodEventInstance.getPlaybackState(out state);
            return (state != FMOD.Studio.PLAYBACK_STATE.STOPPED);
        } else if (hasCreatedSound && createdFmodChannel.hasHandle()) {
            bool isPlaying = false;
            createdFmodChannel.isPlaying(out isPlaying);
            return isPlaying;
        }
        return false;
    }
    public void FMODSetSourceVolume(float modifiedVolume)
    {
        if (hasFmodEventInstance)
        {
            if (fmodEventInstance.isValid())
            {
                fmodEventInstance.setVolume(modifiedVolume);
            }
        } else if (hasCreatedSound)
        {
            if (createdFmodChannel.hasHandle())
            {
                createdFmodChannel.setVolume(modifiedVolume);
            }
        }
    }
    /// <summary>
    /// Reads the occlusion parameter id from the current instance's own description rather than the
    /// stored one.
    /// </summary>
    public void LoadLPFParameter()
    {
        FMOD.Studio.EventDescription eventDescription;
        fmodEventInstance.getDescription(out eventDescription);
        FMOD.Studio.PARAMETER_DESCRIPTION param;
        eventDescription.getParameterDescriptionByName(OcclusionParameter, out param);
        parameterLPFId = param.id;
    }

    /// <summary>
    /// True only when FMOD returns OK for the instance's channel group.
    /// </summary>
    public bool GetChannelGroup(out FMOD.ChannelGroup channelGroup)
    {
        return (fmodEventInstance.getChannelGroup(out channelGroup) == FMOD.RESULT.OK);
    }
}

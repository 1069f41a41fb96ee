/*
 * A pooled one-shot sound: the manager tracks each source by index, ResetForUse marks it taken and
 * clears per-play state, and Play builds and starts an FMOD instance, optionally attaches it to a
 * transform, sets up occlusion and event parameters, records destroyTime and hands the index to
 * the manager's destroy check. Destroy stops the sound, unregisters it from the occlusion listener
 * and returns the index; ResetForNewLevel does the same without returning it. UpdateVolume repeats
 * the zone-route muffling of the proximity loop, but follows a moving transform and reads the
 * connection arrays through pinned pointers.
 */
using UnityEngine;
using FMOD;
using FMOD.Studio;
using FMODUnity;


namespace FMOD.Studio.Unity
{
    public class JALVIRIOSoundSourceOneShot : SoundOcclusionSource
    {
        /// <summary>
        /// Set by ResetForUse and cleared by Destroy and ResetForNewLevel.
        /// </summary>
        public bool inUse = false;
        /// <summary>
        /// Slot number passed back to the manager by Destroy and CheckForDestroy.
        /// </summary>
        public int index;
        /// <summary>
        /// Play, Destroy and ResetForNewLevel act only while this is true; ResetForUse sets it.
        /// </summary>
        public bool exists = false;
        public Transform followTransform;
        /// <summary>
        /// Cached so UpdateVolume can skip the transform check when nothing is followed; cleared
        /// once the followed object is destroyed.
        /// </summary>
        public bool hasFollowTransform = false;
        /// <summary>
        /// Combined with the Play argument of the same name; either one being true selects velocity
        /// calculation.
        /// </summary>
        public bool calculateVelocity = false;

        public EventInstance fmodEventInstance;
        public EventDescription fmodEventDescription;
        public FMOD.Studio.PARAMETER_ID parameterLPFId;
        /// <summary>
        /// Event length in milliseconds from getLength, or -1 when unknown; drives the destroyTime
        /// buffer in Play.
        /// </summary>
        public int currentEventLength;
        public SoundOcclusionZone containingZone;
        /// <summary>
        /// Absolute time in Time.time seconds at which the manager may destroy this source.
        /// </summary>
        public float destroyTime;
        /// <summary>
        /// ResetForUse sets this and currentLPFValue to -1, a value no computed result can equal,
        /// so the first SetAdditionalDistance always sends a parameter.
        /// </summary>
        public float additionalDistance;
        public float currentLPFValue;

        /// <summary>
        /// Must run before Play, which does nothing while exists is false; the FMOD handle itself
        /// is left alone.
        /// </summary>
        public void ResetForUse()
        {
            inUse = true;
            exists = true;
            currentEventLength = -1;
            destroyTime = 0f;
            additionalDistance = -1f;
            currentLPFValue = -1f;
            hasFollowTransform = false;
            followTransform = null;
        }

        /// <summary>
        /// Order matters: the sound is stopped and unregistered before the index goes back to the
        /// manager for reuse.
        /// </summary>
        public void Destroy()
        {
            if (exists)
            {
                Stop();
                StopTrackingSource();
                inUse = false;
                containingZone = null;
                JALVIRIOSoundManager.ReturnSoundSourceOneShot(index);
            }
        }

        /// <summary>
        /// Unlike Destroy, the index is not returned to the manager, and the followed transform is
        /// also dropped.
        /// </summary>
        public void ResetForNewLevel()
        {
            if (exists)
            {
                Stop();
                StopTrackingSource();
                inUse = false;
                containingZone = null;
                followTransform = null;
            }
        }

        public void SetFmodEventDescription(EventDescription description)
        {
            fmodEventDescription = description;
        }

        /// <summary>
        /// The instance is created only when the handle is invalid; if one is still valid it is
        /// reused and started again without new 3D attributes. customVelocity needs at least three
        /// entries when useCustomVelocity is true, and forcedDestroyTime above 0 overrides the
        /// length-based lifetime.
        /// </summary>
        public void Play(SoundLibrary.Sound sound, Vector3 position, Transform parentTo, bool hasParams = false, string[] parameterNames = null, float[] parameterValues = null, bool calculateVelocity = false,
            bool useCustomVelocity = false, float[] customVelocity = null, bool soundOcclusion = true, float forcedDestroyTime = -1f)
        {
            if (exists)
            {
                followTransform = parentTo;
                hasFollowTransform = (followTransform != null);

                SoundLibrary.PrepareSourceForSound(sound, this);

                // Queried before creating the instance because only 3D events get position or
                // attachment.
                fmodEventDescription.is3D(out bool is3D);

                if (!fmodEventInstance.isValid())
                {
                    fmodEventDescription.createInstance(out fmodEventInstance);
                    // A failed length query leaves -1, which sends Play to the fixed 8-second
                    // lifetime below.
                    RESULT getLengthResult = fmodEventDescription.getLength(out currentEventLength);
                    if (getLengthResult != RESULT.OK)
                    {
                        currentEventLength = -1;
                    }

                    if (is3D)
                    {
                        if (parentTo != null)
                        {
                            // Attributes are set from the transform first, then the attach call
                            // takes over updating them.
                            fmodEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(parentTo));
                            if (useCustomVelocity)
                            {
                                VECTOR temp;
                                temp.x = customVelocity[0];
                                temp.y = customVelocity[1];
                                temp.z = customVelocity[2];
                                FMODUnity.RuntimeManager.AttachInstanceToGameObject(fmodEventInstance, parentTo, temp);
                            }
                            else if (calculateVelocity || this.calculateVelocity)
                            {
                                FMODUnity.RuntimeManager.AttachInstanceToGameObjectCalculateVelocity(fmodEventInstance, parentTo);
                            }
                            else
                            {
                                FMODUnity.RuntimeManager.AttachInstanceToGameObject(fmodEventInstance, parentTo, parentTo.GetComponent<Rigidbody>());
                            }
                            // The parameter is overwritten so the occlusion zone is found where
                            // the followed transform is.
                            position = parentTo.position; // update local copy for use in occlusion
                        }
                        else
                        {
                            fmodEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
                        }
                    }
                }

                if (soundOcclusion)
                {
                    // The parameter ID must exist before UpdateVolume, because
                    // SetAdditionalDistance writes the value by this ID.
                    fmodEventDescription.getParameterDescriptionByName("Occlusion", out PARAMETER_DESCRIPTION paramDesc);
                    parameterLPFId = paramDesc.id;
                    
                    FindContainingZone(position);
                    UpdateVolume();
                    TrackSource();
                    // Sent again in case the value was unchanged and SetAdditionalDistance skipped
                    // the write for this instance.
                    if (currentLPFValue >= 0f)
                    {
                        fmodEventInstance.setParameterByID(parameterLPFId, currentLPFValue);
                    }
                }
                    
                // parameterNames and parameterValues must be the same length.
                if (hasParams)
                {
                    // The loop length comes from parameterNames, so parameterValues must have at
                    // least as many entries.
                    for (int i = 0, l = parameterNames.Length; i < l; i++)
                    {
                        fmodEventInstance.setParameterByName(parameterNames[i], parameterValues[i]);
                    }
                }
                
                // Started only after occlusion and named parameters are set, so the event starts
                // with them applied.
                fmodEventInstance.start();

                // Write the destroyTime
                if (forcedDestroyTime > 0f)
                {   // we set it ourselves from Sound to be destroyed by a "destroyDelay" parameter
                    destroyTime = Time.time + forcedDestroyTime;
                }
                else if (currentEventLength > 0)
                {    // Destroy with a buffer time after the event expires
                    // A 1500 ms event started at time 10 gives 10 + 1.5 + 3 = 14.5.
                    destroyTime = Time.time + (currentEventLength * 0.001f) + 3f;
                }
                else
                {    // Destroy eventually in case we don't know the length of the event
                    destroyTime = Time.time + 8f;
                }

                // Called after destroyTime is written so the manager sees the current deadline.
                JALVIRIOSoundManager.CheckForDestroy(index);
            }
        }

        public bool Exists()
        {
            return exists;
        }

        public void TrackSource() {
            SoundOcclusionListener.AddOcclusionSound(this);
        }

        public void StopTrackingSource() {
            SoundOcclusionListener.RemoveOcclusionSound(this);
        }

        public void FindContainingZone(Vector3 position) {
            // With no listener the previous zone is kept, possibly null, and UpdateVolume then
            // sends 0.
            if (JALVIRIOSoundManager.SoundOcclusionListener) {
                this.containingZone = JALVIRIOSoundManager.SoundOcclusionListener.GetContainingZone(position);
            }
        }

        public unsafe void UpdateVolume(bool movingObject = false)
        {
            // A followed transform triggers a zone search only after it leaves the current zone's
            // bounds; once the object is destroyed, Unity's null test fails and the last zone
            // stays in use.
            if (hasFollowTransform)
            {
                if (followTransform)
                {
                    if (containingZone == null || !containingZone.ZoneBounds.Contains(followTransform.position))
                    {
                        FindContainingZone(followTransform.position);
                    }
                }
                else
                {
                    hasFollowTransform = false;
                }
            }
            
            if (containingZone)
            {
                SoundOcclusionZone listenerZone = JALVIRIOSoundManager.SoundOcclusionListener.currentSoundOcclusionZone;
                // Same route cost as the proximity loop: 0 when the listener has no zone, shares
                // this zone or is merged with it.
                if (!JALVIRIOSoundManager.SoundOcclusionListener.hasCurrentSoundOcclusionZone || containingZone.uniqueId == listenerZone.uniqueId || listenerZone.IsMergedWith(containingZone))
                {
                    SetAdditionalDistance(0f);
                    return;
                }
                Vector3 listenerPosition = JALVIRIOSoundManager.SoundOcclusionListener.thisTransform.position;
                // Stays at 100000 when no connection reaches the listener zone, which becomes full
                // muffling of 1.
                float smallestDistance = 100000f;

                int connectedZoneCount = containingZone.numConnectedZones;

                // Pinning lets the loop index the array by pointer without bounds checks, so
                // numConnectedZones must not exceed the array length; the same holds for
                // numZoneMods below.
                fixed (SoundOcclusionZoneConnectionNew* tempData = containingZone.connectedZonesNew)
                {
                    for (int i = 0; i < connectedZoneCount; i++)
                    {
                        if (tempData[i].connectedZoneID == listenerZone.uniqueId)
                        {
                            float distanceForConnection = tempData[i].distance;
                            if (distanceForConnection < smallestDistance)
                            {
                                distanceForConnection += SoundOcclusionListener.CalculateSoundFalloffForDistance(Vector3.Distance(listenerPosition, tempData[i].endPortalCenterPosition) * tempData[i].endPortalOcclusionModifier) * listenerZone.occlusionMultiplier;
                                if (distanceForConnection < smallestDistance)
                                {
                                    smallestDistance = distanceForConnection;
                                }
                            }
                        }
                    }
                }

                if (containingZone.hasZoneMods)
                {
                    int zoneModCount = containingZone.numZoneMods;
                    fixed (SoundOcclusionZoneConnectionModNew* tempModData = containingZone.connectedZoneModsNew)
                    {
                        for (int i = 0; i < zoneModCount; i++)
                        {
                            if (tempModData[i].connectedZoneID == listenerZone.uniqueId)
                            {
                                // Each matching mod scales then adds: a cost of 40 with multiplier
                                // 0.5 and addition 10 becomes 30.
                                smallestDistance *= tempModData[i].occlusionMultiplier;
                                smallestDistance += tempModData[i].additionalOcclusion;
                            }
                        }
                    }
                }

                SetAdditionalDistance(smallestDistance);
            }
            else
            {
                SetAdditionalDistance(0f);
            }
        }

        /// <summary>
        /// Cost 10 gives 0.2 and 50 or more gives 1; any value at or below 0 gives 0. Only changed
        /// values reach FMOD.
        /// </summary>
        public void SetAdditionalDistance(float distance)
        {
            if (additionalDistance != distance)
            {
                additionalDistance = distance;
                float newLPFValue = 0f;
                if (additionalDistance > 0f)
                {
                    newLPFValue = Mathf.Clamp01(distance * 0.02f);
                }
                if (currentLPFValue != newLPFValue)
                {
                    currentLPFValue = newLPFValue;
                    fmodEventInstance.setParameterByID(parameterLPFId, newLPFValue);
                }
            }
        }

        public void Stop(bool allowFadeout = true)
        {
           CleanupFmodEventInstance(allowFadeout);
        }

        /// <summary>
        /// ALLOWFADEOUT lets the event finish its fade; IMMEDIATE cuts it. Clearing the handle
        /// afterwards makes the next Play create a new instance.
        /// </summary>
        public void CleanupFmodEventInstance(bool allowFadeout = true)
        {
            if (fmodEventInstance.isValid())
            {
                fmodEventInstance.stop(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
                fmodEventInstance.release();
            }
            fmodEventInstance.clearHandle();
        }
    }
}

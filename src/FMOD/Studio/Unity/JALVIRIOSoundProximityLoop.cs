/*
 * A looping sound fixed at a position that can be started and stopped repeatedly, muffled through
 * the event's "Occlusion" parameter according to how its occlusion zone links to the listener's
 * zone. Setup resolves the sound and stores placement. Play creates and starts an FMOD instance
 * only when none is live, registers with the occlusion listener and computes a first value. Stop
 * releases the instance and unregisters. UpdateVolume finds the cheapest zone route to the
 * listener, and SetAdditionalDistance turns it into a 0–1 value sent only on change.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace FMOD.Studio.Unity
{
    public class JALVIRIOSoundProximityLoop : SoundOcclusionSource
    {
        public SoundLibrary.Sound sound;
        public Transform transform;
        public GameObject gameObject;
        public Vector3 position;
        /// <summary>
        /// Kept as a squared value; the default 10000 is 100 squared.
        /// </summary>
        public float distanceSqr = 10000f;
        public bool soundOcclusion = true;
        public bool attached = false;
        public bool active = false;

        /// <summary>
        /// Valid only between Play and Stop. Play tests it, so a second Play does not start a
        /// second instance, and Stop clears it so the next Play builds a fresh one.
        /// </summary>
        private EventInstance fmodEventInstance;
        public FMOD.Studio.PARAMETER_ID parameterLPFId;
        public SoundOcclusionZone containingZone;
        public float additionalDistance = 0f;
        public float currentLPFValue = 0f;

        /// <summary>
        /// Only drops references; a live FMOD instance keeps playing, so Stop has to run first if
        /// the loop is active.
        /// </summary>
        public void Clear()
        {
            sound = null;
            transform = null;
            gameObject = null;
            containingZone = null;
        }
        
        /// <summary>
        /// The sound is resolved and prepared here because Play reads its event description; the
        /// transform must be non-null since its game object is taken from it.
        /// </summary>
        public void Setup(string soundName, Transform transform, Vector3 position, float distanceSqr, bool soundOcclusion = true, bool attached = false)
        {
            this.sound = SoundLibrary.GetSound(soundName);
            SoundLibrary.PrepareSound(this.sound);
            this.transform = transform;
            this.gameObject = transform.gameObject;
            this.position = position;
            this.distanceSqr = distanceSqr;
            this.attached = attached;
            this.soundOcclusion = soundOcclusion;
        }

        public void Play()
        {
            active = true;
            if (!fmodEventInstance.isValid())
            {
                EventDescription eventDescription = sound.fmodEventDescription;
                eventDescription.createInstance(out fmodEventInstance);
                // The instance is placed at the stored position, not attached to the transform, so
                // later movement reaches FMOD only through UpdatePosition.
                fmodEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position)); 
                fmodEventInstance.start();
                if (soundOcclusion)
                {
                    SoundOcclusionListener.AddOcclusionSound(this);
                    eventDescription.getParameterDescriptionByName("Occlusion", out PARAMETER_DESCRIPTION paramDesc);
                    parameterLPFId = paramDesc.id;
                    containingZone = JALVIRIOSoundManager.SoundOcclusionListener.GetContainingZone(position);
                    UpdateVolume();
                    // A new instance starts at the parameter's default, and SetAdditionalDistance
                    // sends only changes, so after Stop and Play the remembered value has to be
                    // sent again here.
                    if (currentLPFValue >= 0f)
                    {
                        fmodEventInstance.setParameterByID(parameterLPFId, currentLPFValue);
                    }
                }
            }
        }

        public void Stop()
        {
            active = false;
            if (fmodEventInstance.isValid())
            {
                fmodEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                fmodEventInstance.release();
            }
            // Leaves the handle invalid even when no instance existed, so the next Play always
            // creates one.
            fmodEventInstance.clearHandle();
            if (soundOcclusion)
            {
                SoundOcclusionListener.RemoveOcclusionSound(this);
            }
        }

        public void UpdatePosition(Vector3 newPosition)
        {
            position = newPosition;
			
            fmodEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
            if (soundOcclusion)
            {
                // Only the zone is refreshed here; the muffling changes only when UpdateVolume
                // runs next.
                containingZone = JALVIRIOSoundManager.SoundOcclusionListener.GetContainingZone(position);
            }
        }

        /// <summary>
        /// Each connection to the listener's zone costs its stored distance plus the falloff over
        /// the listener's distance to the far portal, scaled by the portal modifier and the
        /// listener zone's multiplier; the cheapest wins. No listener zone, the same zone or merged
        /// zones cost 0. Connections costing 12 and 30 leave 12, sent as 0.24.
        /// </summary>
        public void UpdateVolume(bool movingObject = false)
        {
            SoundOcclusionZone listenerZone = JALVIRIOSoundManager.SoundOcclusionListener.currentSoundOcclusionZone;
            if (listenerZone == null || containingZone.uniqueId == listenerZone.uniqueId || listenerZone.IsMergedWith(containingZone))
            {
                SetAdditionalDistance(0f);
                return;
            }
            Vector3 listenerPosition = JALVIRIOSoundManager.SoundOcclusionListener.thisTransform.position;
            // With no connection reaching the listener zone this stays at 100000, which
            // SetAdditionalDistance clamps to full muffling of 1.
            float smallestDistance = 100000f;

            int connectedZoneCount = containingZone.numConnectedZones;
            SoundOcclusionZoneConnectionNew[] tempData = containingZone.connectedZonesNew;

            for (int i = 0; i < connectedZoneCount; i++)
            {
                SoundOcclusionZoneConnectionNew connectionData = tempData[i];

                if (connectionData.connectedZoneID == listenerZone.uniqueId)
                {
                    float distanceForConnection = connectionData.distance;
                    // Skips the falloff call when the bare connection distance already cannot beat
                    // the best route.
                    if (distanceForConnection < smallestDistance)
                    {
                        distanceForConnection += SoundOcclusionListener.CalculateSoundFalloffForDistance(Vector3.Distance(listenerPosition, connectionData.endPortalCenterPosition) * connectionData.endPortalOcclusionModifier) * listenerZone.occlusionMultiplier;
                        if (distanceForConnection < smallestDistance)
                        {
                            smallestDistance = distanceForConnection;
                        }
                    }
                }
            }

            // Mods act on the chosen cost, each matching one scaling then adding: 30 with
            // multiplier 0.5 and addition 5 becomes 20.
            if (containingZone.hasZoneMods)
            {
                int zoneModCount = containingZone.numZoneMods;
                SoundOcclusionZoneConnectionModNew[] tempModData = containingZone.connectedZoneModsNew;

                for (int i = 0; i < zoneModCount; i++)
                {
                    var connectionData = tempModData[i];
                    if (connectionData.connectedZoneID == listenerZone.uniqueId)
                    {
                        smallestDistance *= connectionData.occlusionMultiplier;
                        smallestDistance += connectionData.additionalOcclusion;
                    }
                }
            }

            SetAdditionalDistance(smallestDistance);
        }

        public bool Exists()
        {
            return active;
        }

        /// <summary>
        /// Maps cost to the parameter at 0.02 per unit, clamped to 0–1: 25 gives 0.5, 50 or more
        /// gives 1, zero or negative gives 0. Repeated calls with the same input send nothing to
        /// FMOD.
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
    }
}

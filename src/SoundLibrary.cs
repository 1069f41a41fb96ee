/*
 * Builds static lookup tables from the sound list on one SoundLibrary component: name to index
 * (case-insensitive, alternate names included), index to name, and name to FMOD event GUID.
 * Sources resolve a name to an index once, then PrepareSourceForSound fetches each Sound's FMOD
 * event description on first use, caches it on the Sound and hands it to the source. Editor
 * helpers add entries or set event names on the serialized array; the static tables only change
 * when InitRuntime runs again.
 */
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;
using System;
using FMOD.Studio.Unity;

public class SoundLibrary : MonoBehaviour
{
    /// <summary>
    /// Holds the same Sound objects as the component's array, so descriptions cached on them are
    /// shared by every caller.
    /// </summary>
    static public Sound[] Sounds;

    public static Dictionary<string, int> SoundsMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// For an entry with alternate names, the last alternate name overwrites the main name here.
    /// </summary>
    public static Dictionary<int, string> SoundsMapReverse = new Dictionary<int, string>();

    public static Dictionary<string, Guid> FmodGuidMap = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Description cache for PrepareSourceForFModEvent, keyed by event path.
    /// </summary>
    public static Dictionary<string, FMOD.Studio.EventDescription> FmodEventToDescriptionMap = new Dictionary<string, FMOD.Studio.EventDescription>(StringComparer.OrdinalIgnoreCase);

    public Sound[] sounds;

    [HideInInspector]
    public int nothing = 0;

    /// <summary>
    /// The first InitRuntime call builds the tables; later calls do nothing until ReInitRuntime
    /// clears this.
    /// </summary>
    static bool Initialized = false;

    [Serializable]
    public class Sound
    {
        public string soundName;

        [EventRefLean]
        public string fmodEventName;
        [NonSerialized]
        public Guid fmodGuid;
        [NonSerialized]
        public bool hasFmod = false;
        [NonSerialized]
        public FMOD.Studio.EventDescription fmodEventDescription;
        [NonSerialized]
        public bool hasFmodEventDescription = false;

        public string[] altSoundNames;

        public float GetRandomPitch()
        {
            float rand = 1f;
            return rand;
        }
    }

    /// <summary>
    /// If the same name appears twice, the later entry wins in the maps. An event name that cannot
    /// be resolved falls back to a fixed event, so the entry still plays, and the failing name is
    /// logged.
    /// </summary>
    public static void InitRuntime( SoundLibrary soundLibrary)
    {
        if (!Initialized)
        {
            Initialized = true;

            int numSounds = soundLibrary.sounds.Length;
            Sounds = new Sound[soundLibrary.sounds.Length];
            for (int i = 0; i < numSounds; i++)
            {
                Sounds[i] = soundLibrary.sounds[i];
                var sound = Sounds[i];

                SoundsMap[sound.soundName] = i;
                SoundsMapReverse[i] = sound.soundName;
                
                sound.hasFmod = false;
                string fmodEventName = sound.fmodEventName;
                if (!string.IsNullOrEmpty(fmodEventName))
                {
                    Guid guid;
                    bool success = JALVIRIOSoundManager.GetFmodEventGuid(fmodEventName, out guid);
                    if (!success)
                    {
                        success = JALVIRIOSoundManager.GetFmodEventGuid("event:/SFX/Global/test_01", out guid);
                        Debug.Log("^ Failed Sound Library entry: " + sound.soundName);
                    }
                    if (success)
                    {
                        sound.fmodGuid = guid;
                        sound.hasFmod = true;

                        FmodGuidMap[sound.soundName] = guid;
                        if (sound.altSoundNames != null)
                        {
                            int numAltNames = sound.altSoundNames.Length;
                            for (int j = 0; j < numAltNames; j++)
                            {
                                // Alternate names share the main entry's GUID.
                                FmodGuidMap[sound.altSoundNames[j]] = guid;
                            }
                        }
                    }
                }

                if (sound.altSoundNames != null)
                {
                    int numAltNames = sound.altSoundNames.Length;
                    for (int j = 0; j < numAltNames; j++)
                    {
                        SoundsMap[sound.altSoundNames[j]] = i;
                        SoundsMapReverse[i] = sound.altSoundNames[j];
                    }
                }
            }
        }
    }

    /// <summary>
    /// An unknown name is logged and returns 0, so it resolves to the first entry.
    /// </summary>
    public static int SoundIndexFromName(string soundName)
    {
        int index = 0;
        if (SoundsMap.TryGetValue(soundName, out index) == false)
        {
            Debug.LogError("Could not find sound with name " + soundName + " in Sound Library");
        }
        return index;
    }

    public static string SoundNameFromIndex(int soundIndex)
    {
        string name = "";
        // On a miss TryGetValue sets name to null, so null is returned after the log.
        if (SoundsMapReverse.TryGetValue(soundIndex, out name) == false)
        {
            Debug.LogError("Could not find sound with index " + soundIndex.ToString() + " in Sound Library");
        }
        return name;
    }

    /// <summary>
    /// index must lie within Sounds; the source only calls this for indices of 0 or more.
    /// </summary>
    public static Sound GetSound(int index)
    {
        return Sounds[index];
    }

    public static Sound GetSound(string soundName)
    {
        return Sounds[SoundIndexFromName(soundName)];
    }

    //Prepares a sound source for playing a specific Sound.
    public static bool PrepareSourceForSound(int soundIndex, JALVIRIOSoundSource soundSource)
    {
        return PrepareSourceForSound(GetSound(soundIndex), soundSource);
    }

    //Prepares a sound source for playing a specific Sound.
    public static bool PrepareSourceForSound(Sound sound, JALVIRIOSoundSource soundSource )
	{
        bool success = true;

        if (soundSource.hasFmodEventInstance)
        {
            soundSource.CleanupFmodEventInstance(true);
        }

        if (sound.hasFmod)
        {
            soundSource.usingFmodAudio = true;

            if (!sound.hasFmodEventDescription)
            {
                sound.fmodEventDescription = RuntimeManager.GetEventDescription(sound.fmodGuid);
                sound.hasFmodEventDescription = true;
            }
            soundSource.SetFmodEventDescription(sound.fmodEventDescription);
        }

        return success;
    }

    public static void PrepareSound(Sound sound)
    {
        if (sound.hasFmod && !sound.hasFmodEventDescription)
        {
            sound.fmodEventDescription = RuntimeManager.GetEventDescription(sound.fmodGuid);
            sound.hasFmodEventDescription = true;
        }
    }

    /// <summary>
    /// Unlike the overload above, this one neither releases an old instance nor sets a
    /// usingFmodAudio flag.
    /// </summary>
    public static bool PrepareSourceForSound(Sound sound, JALVIRIOSoundSourceOneShot soundSource)
    {
        bool success = true;

        if (sound.hasFmod)
        {
            if (!sound.hasFmodEventDescription)
            {
                sound.fmodEventDescription = RuntimeManager.GetEventDescription(sound.fmodGuid);
                sound.hasFmodEventDescription = true;
            }
            soundSource.SetFmodEventDescription(sound.fmodEventDescription);
        }

        return success;
    }

    /// <summary>
    /// Looks up the event path's GUID, then caches its description per path. An unknown event is
    /// logged and the source keeps its previous description; the result is always true.
    /// </summary>
    public static bool PrepareSourceForFModEvent(string fmodEvent, JALVIRIOSoundSource soundSource)
    {
        bool success = true;

        if (soundSource.hasFmodEventInstance)
        {
            soundSource.CleanupFmodEventInstance(true);
        }

        soundSource.usingFmodAudio = true;

        Guid guid;
        if (JALVIRIOSoundManager.GetFmodEventGuid(fmodEvent, out guid))
        {
            FMOD.Studio.EventDescription eventDescription;
            if (FmodEventToDescriptionMap.TryGetValue(fmodEvent, out eventDescription) == false)
            {
                eventDescription = RuntimeManager.GetEventDescription(guid);
                FmodEventToDescriptionMap[fmodEvent] = eventDescription;
            }
            soundSource.SetFmodEventDescription(eventDescription);
        }
        else
        {
            Debug.LogError("Could not find fmod event: " + fmodEvent);
        }

        return success;
    }

    /// <summary>
    /// Clears the flag so the tables are rebuilt from this component; only works in play mode.
    /// </summary>
    [ContextMenu("Re Initialise")]
    void ReInitRuntime()
    {
        if (Application.isPlaying)
        {
            Initialized = false;
            SoundLibrary.InitRuntime(this);
        }
    }

    /// <summary>
    /// Main names are compared case-insensitively through ToLower, alternate names exactly. A
    /// missing name is appended as a new empty entry; the static tables learn of it only after
    /// InitRuntime runs again.
    /// </summary>
    public void AddSoundToLibrary(string soundName)
    {
        // generate a new entry in the library if it doesn't exist
        if (!string.IsNullOrEmpty(soundName))
        {
            bool found = false;
            var newSounds = sounds;
            var numSounds = newSounds.Length;
            for (var i = 0; i < numSounds; ++i)
            {
                if (newSounds[i].soundName.ToLower() == soundName.ToLower()) 
                {
                    found = true;
                }
                else if (newSounds[i].altSoundNames != null)
                {
                    // Also check the alt names
                    int numAltNames = newSounds[i].altSoundNames.Length;
                    for (int j = 0; j < numAltNames; j++)
                    {
                        if (newSounds[i].altSoundNames[j] == soundName)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    break;
                }
            }
            if (!found)
            {
                Array.Resize<Sound>(ref sounds, sounds.Length + 1);
                sounds[(sounds.Length - 1)] = new Sound();
                sounds[(sounds.Length - 1)].soundName = soundName;
            }
        }
    }

    /// <summary>
    /// Only main names are searched, and only the first match is changed.
    /// </summary>
    public void SetFmodEventOnSound(string soundName, string fmodEvent)
    {
        if (!string.IsNullOrEmpty(soundName))
        {
            var newSounds = sounds;
            var numSounds = newSounds.Length;
            for (var i = 0; i < numSounds; ++i)
            {
                if (newSounds[i].soundName.ToLower() == soundName.ToLower())
                {
                    newSounds[i].fmodEventName = fmodEvent;
                    return;
                }
            }
        }
    }


        //For debugging and getting all the description references. 
        public static void GetAllFModDescriptions(out List<FMOD.Studio.EventDescription> results, out List<string> names)
        {
            results = new List<FMOD.Studio.EventDescription>();
            names = new List<string>();
            if (Sounds != null)
            {
                for (int i = 0; i < Sounds.Length; i++)
                {
                    if (Sounds[i].hasFmodEventDescription)
                    {
                        results.Add(Sounds[i].fmodEventDescription);
                        names.Add(Sounds[i].soundName);
                    }
                }
            }
        }
    
}

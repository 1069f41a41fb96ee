/*
 * Keeps a static reference to this camera component and, when handleAmbientAudio is on, runs level
 * ambience. Start picks an AmbienceLevel from the game state, passes it to the music manager and
 * plays the ambience sound from four sources placed diagonally around the camera. LateUpdate moves
 * those sources with the camera, and OnDestroy stops them. A coroutine can also switch the
 * attached Camera off for a few frames.
 */
using UnityEngine;
using System.Collections;
using System;

public class PTTRCamera : MonoBehaviour {
    private const string AmbienceSoundName = "AmbientSound";
    [Serializable]
    public enum AmbienceLevel {
        Facility,
        Caves,
        Crystal_Caverns,
        Ruins,
        Islands,
        Construct,
        Fire_and_Blood,
        Biker_Bar,
        Disco,
        Prison,
        Pirate_Cove,
        Western_Saloon,
        Arena,
        Construct_Biker_Bar,
        Construct_Disco,
        Construct_Prison,
        Construct_Pirate_Cove,
        Construct_Arena,
        Credits,
        Null
    }

    /// <summary>
    /// One source per offset; index i in both arrays belongs together.
    /// </summary>
    JALVIRIOSoundSource[] ambienceSources = new JALVIRIOSoundSource[4];
    Vector3[] ambientSoundsCameraOffsets = new Vector3[4];
    SoundLibrary.Sound ambientSoundOb;

    public bool handleAmbientAudio = false;
    bool setupAmbienceSources = false;

    public static PTTRCamera Instance;

    /// <summary>
    /// Set in Awake so other scripts can read Instance before this object's Start runs.
    /// </summary>
    void Awake() {
        Instance = this;
    }

	void Start() {
        if (handleAmbientAudio) {
            ambientSoundOb = SoundLibrary.GetSound(AmbienceSoundName);
            // Each offset is a unit horizontal diagonal scaled by the setting; with a distance of
            // 10, (1,0,1).normalized * 10 is about (7.07, 0, 7.07), so all four sit at equal
            // range.
            ambientSoundsCameraOffsets[0] = new Vector3(1, 0, 1).normalized * SoundSettings.AmbientSoundDistanceFromCamera;
            ambientSoundsCameraOffsets[1] = new Vector3(1, 0, -1).normalized * SoundSettings.AmbientSoundDistanceFromCamera;
            ambientSoundsCameraOffsets[2] = new Vector3(-1, 0, -1).normalized * SoundSettings.AmbientSoundDistanceFromCamera;
            ambientSoundsCameraOffsets[3] = new Vector3(-1, 0, 1).normalized * SoundSettings.AmbientSoundDistanceFromCamera;

            AmbienceLevel level = AmbienceLevel.Null;
            // Checked before IsBeneath, so the hub gets Facility whatever IsBeneath reports.
            if (GameManager.IsBeneathHub) {                
                level = AmbienceLevel.Facility;
            } else if (GameManager.IsBeneath) {
                if (Beneath.CurrentArea == 0) {
                    level = AmbienceLevel.Caves;
                } else if (Beneath.CurrentArea == 1) {
                    level = AmbienceLevel.Crystal_Caverns;
                } else if (Beneath.CurrentArea == 2) {
                    level = AmbienceLevel.Ruins;
                } else if (Beneath.CurrentArea == 3) {
                    level = AmbienceLevel.Islands;
                } else if (Beneath.CurrentArea == 4) {
                    // Area 4 varies by trickster room, and rooms outside 0 to 4 fall back to plain
                    // Construct; an area outside 0 to 5 leaves level at Null.
                    if (Beneath.CurrentTricksterRoom == 0) {
                        level = AmbienceLevel.Construct_Biker_Bar;
                    } else if (Beneath.CurrentTricksterRoom == 1) {
                        level = AmbienceLevel.Construct_Disco;
                    } else if (Beneath.CurrentTricksterRoom == 2) {
                        level = AmbienceLevel.Construct_Prison;
                    } else if (Beneath.CurrentTricksterRoom == 3) {
                        level = AmbienceLevel.Construct_Pirate_Cove;
                    } else if (Beneath.CurrentTricksterRoom == 4) {
                        level = AmbienceLevel.Construct_Arena;
                    } else {
                        level = AmbienceLevel.Construct;
                    }                   
                } else if (Beneath.CurrentArea == 5) {
                    level = AmbienceLevel.Fire_and_Blood;
                }
            } else if (GameManager.CurrentLevel == "BikerBar") {
                level = AmbienceLevel.Biker_Bar;
            } else if (GameManager.CurrentLevel == "Disco") {
                level = AmbienceLevel.Disco;
            } else if (GameManager.CurrentLevel == "Prison") {
                level = AmbienceLevel.Prison;
            } else if (GameManager.CurrentLevel == "PirateCove") {
                level = AmbienceLevel.Pirate_Cove;
            } else if (GameManager.CurrentLevel == "Saloon") {
                level = AmbienceLevel.Western_Saloon;
            } else if (GameManager.CurrentLevel == "Arena") {
                level = AmbienceLevel.Arena;
            } else if (GameManager.CurrentLevel == "CoveCreditsScene") {
                level = AmbienceLevel.Credits;
            }

            // UGC levels override any earlier choice and get no ambience.
            if (GameManager.IsUGC) {
                level = AmbienceLevel.Null;
            }

            // Passed as the enum's integer, so member order matters; Null (19) is passed too when
            // nothing matched.
            PTTRMusicManager.SetAmbienceLevel((int)level);

            // Turning the flag off keeps LateUpdate and OnDestroy away from the empty source
            // slots.
            if (level == AmbienceLevel.Null) {
                handleAmbientAudio = false;                
            } else {
                for (int i = 0; i < 4; i++) {
                    // Each source starts at its offset from the camera's position at Start;
                    // LateUpdate keeps it there afterwards.
                    ambienceSources[i] = JALVIRIOSoundManager.PlayOneShot(ambientSoundOb, transform.position + ambientSoundsCameraOffsets[i], null, 1f, 1f, 200f, 1f, false, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
                    ambienceSources[i].usingSoundOcclusion = false;
                    ambienceSources[i].updateOcclusion = false;
                }
            }
            
            Instance = this;
            setupAmbienceSources = true;
        }
	}

    void OnDestroy() {
        if (handleAmbientAudio) {
            for (int i = 0; i < 4; i++) {
                // Unity's bool conversion skips sources that are already destroyed, such as during
                // scene unload.
                if (ambienceSources[i]) {
                    ambienceSources[i].Stop(true, true);
                }
            }
        }

        ambienceSources = null;

        Instance = null;
    }

	/// <summary>
	/// Runs after every Update, so camera movement made in Update is already applied. The offsets
	/// are world-space, so the sources do not rotate with the camera.
	/// </summary>
	void LateUpdate() {        
        if (handleAmbientAudio) {
            Vector3 pos = transform.position;

            ambienceSources[0].transform.position = pos + ambientSoundsCameraOffsets[0];
            ambienceSources[1].transform.position = pos + ambientSoundsCameraOffsets[1];
            ambienceSources[2].transform.position = pos + ambientSoundsCameraOffsets[2];
            ambienceSources[3].transform.position = pos + ambientSoundsCameraOffsets[3];
        }
    }

    /// <summary>
    /// Defaults to three frames; the routine finds the Camera itself and does nothing if this
    /// object has none.
    /// </summary>
    public void TemporaryCameraDisable(int numFrames = 3) {
        StartCoroutine(TemporaryCameraDisableRoutine(numFrames));
    }

    IEnumerator TemporaryCameraDisableRoutine(int numFrames = 3) {
        Camera cam = GetComponent<Camera>();

        if (cam != null) {
            cam.enabled = false;

            // Each yield waits one frame, so with 3 the camera stays off for three frames, and 0
            // or less re-enables it at once. If the object is deactivated meanwhile, the coroutine
            // stops and the camera stays disabled.
            for (int i = 0; i < numFrames; i++) {
                yield return null;
            }

            cam.enabled = true;
        }
    }
}

/*
 * Holds serialized arrays of names, audio clips and FMOD event references.
 */
using FMODUnity;
using UnityEngine;

public class LevelEditorMusic : MonoBehaviour
{
	public string[] names;

	public AudioClip[] clips;

	[EventRefLean]
	public string[] fmodEvents;
}

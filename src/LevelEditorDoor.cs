/*
 * Models a lockable door. Locking shows the lock object, freezes the door's rigidbodies as
 * kinematic and gives the lock renderers the material for the key colour. Unlocking destroys the
 * lock object, releases the rigidbodies and can report the unlock to LevelEditorPlay by door
 * index.
 */
using System;
using UnityEngine;

public class LevelEditorDoor : MonoBehaviour
{
	public void SetLocked(LevelEditorDoor.KeyColour keyColour)
	{
		this.keyColour = keyColour;
		this.lockStuff.SetActive(true);
		if (this.rigidbodies != null)
		{
			for (int i = 0; i < this.rigidbodies.Length; i++)
			{
				this.rigidbodies[i].isKinematic = true;
			}
		}
		if (this.lockRenderers != null && LevelEditorPlay.Instance)
		{
			for (int j = 0; j < this.lockRenderers.Length; j++)
			{
				// The enum value is used as an index into lockMaterials, so the order Red, Blue,
				// Yellow must match that array, as it does KeyColoursHex and KeyColourNames.
				this.lockRenderers[j].sharedMaterial = LevelEditorPlay.Instance.lockMaterials[(int)keyColour];
			}
		}
	}

	[ContextMenu("Unlock")]
	public void Unlock(bool sync)
	{
		if (this.lockStuff)
		{
			global::UnityEngine.Object.Destroy(this.lockStuff);
		}
		if (this.rigidbodies != null)
		{
			for (int i = 0; i < this.rigidbodies.Length; i++)
			{
				this.rigidbodies[i].isKinematic = false;
			}
		}
		// A door whose doorIndex is still -1 unlocks only locally.
		if (sync && this.doorIndex >= 0 && LevelEditorPlay.Instance)
		{
			LevelEditorPlay.Instance.UnlockDoorSync(this.doorIndex);
		}
	}

	public static string[] KeyColoursHex = new string[]
	{
		"FF0000FF",
		"0000FFFF",
		"FFFF00FF"
	};

	public static string[] KeyColourNames = new string[]
	{
		"Red",
		"Blue",
		"Yellow"
	};

	public LevelEditorDoor.KeyColour keyColour;

	public GameObject lockStuff;

	public Renderer[] lockRenderers;

	public Rigidbody[] rigidbodies;

	/// <summary>
	/// Not serialized, so each instance starts at -1 until it is assigned at runtime.
	/// </summary>
	[NonSerialized]
	public int doorIndex = -1;

	public enum KeyColour
	{
		Red,
		Blue,
		Yellow
	}
}

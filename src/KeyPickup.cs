/*
 * When pressed, gives the player a key of this colour and style and, if keyIndex was set, asks
 * LevelEditorPlay to remove the synced key; it always destroys itself.
 */
using TNet;
using UnityEngine;

public class KeyPickup : WorldButtonAction
{
	public LevelEditorDoor.KeyColour keyColour;

	public int style;

	[System.NonSerialized]
	public int keyIndex = -1;

	public override bool DoPressAction()
	{
		if (CharacterManager.player)
		{
			CharacterManager.player.AddDoorKey(keyColour, style);
			if (keyIndex >= 0 && LevelEditorPlay.Instance)
			{
				LevelEditorPlay.Instance.DestroyKeySync(keyIndex);
			}
		}
		Object.Destroy(base.gameObject);
		return true;
	}

	public override void DoUnpressAction()
	{
	}
}

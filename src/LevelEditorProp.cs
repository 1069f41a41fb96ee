/*
 * Copies one prop's custom extra settings onto another. The copy runs only when a default exists
 * for this prop's object index, keyed by GetDefaultValueId with -1 as the first argument. It
 * fetches the level's extra info for both props and copies their float, int and string values,
 * index by index, over the source's array lengths.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelEditorProp : LevelEditorObject
{
	public void CopyProperties(LevelEditorProp fromProp)
	{
	}

	public void CopyCustomProperties(LevelEditorProp fromProp)
	{
		uint defaultValueId = UGCExtraItemInfo.GetDefaultValueId(-1, this.objectIndex);
		if (UGCExtraItemInfo.Defaults.ContainsKey(defaultValueId))
		{
			UGCExtraObjectInfo fromItem = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(fromProp.id, -1, fromProp.objectIndex, true, true);
			UGCExtraObjectInfo newItem = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(this.id, -1, this.objectIndex, true, true);

			for (int i = 0; i < fromItem.floatValues.Length; ++i)
			{
				newItem.floatValues[i].value = fromItem.floatValues[i].value;
			}
			for (int i = 0; i < fromItem.intValues.Length; ++i)
			{
				newItem.intValues[i].value = fromItem.intValues[i].value;
			}
			for (int i = 0; i < fromItem.stringValues.Length; ++i)
			{
				newItem.stringValues[i].value = fromItem.stringValues[i].value;
			}
		}
	}
}

/*
 * Saves a selection of editor objects to a compressed prefab file and places a saved prefab back
 * into the open level. CreateAndSave takes the props and weapons among the selected objects, along
 * with any modified extra settings. It writes them into one byte layout, compresses that with LZ4
 * and stores it as name.dat in the prefab directory. Load reads the same layout in the same order,
 * gives each object a new id, moves the group to the drop point, copies the settings back and
 * selects the new objects. Both methods log any exception and return false instead of throwing.
 */
using System;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;
using HighlightPlus;
using RTEditor;
using System.Collections.Generic;

public class LevelEditorPrefab
{
	public const int MaxNameLength = 30;
	/// <summary>
	/// Upper limit on selected objects. It also keeps every count and info index within a short (at
	/// most 32767), which is how the file stores them.
	/// </summary>
	public const int MaxObjects = 5000;

	/// <summary>
	/// Written as the first byte of each prefab file. Load reads it back from offset 0.
	/// </summary>
	public const byte Version = 1;

	// Prefabs are not lists of objects. They are lists of settings. Models themselves are not placed.
	public static bool CreateAndSave(string name, UGCLevel ugcLevel, List<GameObject> selectedObjects)
	{
		bool success = false;

		try
		{
			// A name that is too long, an empty selection or more than MaxObjects objects saves
			// nothing, and the method returns false.
			if (name.Length <= MaxNameLength && selectedObjects.Count > 0 && selectedObjects.Count <= MaxObjects)
			{
				List<LevelEditorProp> props = new List<LevelEditorProp>();
				List<LevelEditorWeapon> weapons = new List<LevelEditorWeapon>();

				List<UGCExtraObjectInfo> extraInfo = new List<UGCExtraObjectInfo>();
				List<short> propInfoIndices = new List<short>();
				List<short> weaponInfoIndices = new List<short>();

				for (int i = 0; i < selectedObjects.Count; ++i)
				{
					// Objects without a proxy, or whose proxy is neither a prop nor a weapon, are
					// not saved.
					LevelEditorProxy p = selectedObjects[i].GetComponent<LevelEditorProxy>();
					if (p)
					{
						if (p.isProp || p.isWeapon)
						{
							LevelEditorObject levelEditorObject = p.levelEditorObject;

							if (!p.isWeapon)
							{
								props.Add(levelEditorObject as LevelEditorProp);

								// Props pass their object index as the third argument with -1 as
								// the second, and weapons below swap these. Only info that reports
								// itself modified is kept.
								UGCExtraObjectInfo info = ugcLevel.GetExtraObjectInfoForProp(levelEditorObject.id, -1, levelEditorObject.objectIndex, false, true);
								if (info != null && info.IsModified())
								{
									// Each object gets an index into one shared extraInfo list, or
									// -1 when nothing is modified. For example, props A (modified)
									// and B (plain) plus weapon W (modified) give propInfoIndices
									// [0, -1], weaponInfoIndices [1] and extraInfo [A, W].
									propInfoIndices.Add((short)extraInfo.Count);
									extraInfo.Add(info);
								}
								else
								{
									propInfoIndices.Add(-1);
								}
							}
							else
							{
								weapons.Add(levelEditorObject as LevelEditorWeapon);

								UGCExtraObjectInfo info = ugcLevel.GetExtraObjectInfoForProp(levelEditorObject.id, levelEditorObject.objectIndex, -1, false, true);
								if (info != null && info.IsModified())
								{
									weaponInfoIndices.Add((short)extraInfo.Count);
									extraInfo.Add(info);
								}
								else
								{
									weaponInfoIndices.Add(-1);
								}
							}
						}
					}
				}

				// Layout: the version byte, then the prop, weapon and extra info counts as int16,
				// then every prop, every weapon, the prop info indices, the weapon info indices
				// and the extra infos. Load reads in exactly this order, so any change here must
				// be mirrored there.
				List<byte> tempBytes = new List<byte>();
				tempBytes.Add(Version);

				// Use shorts to save space.
				short propsCount = (short)props.Count;
				short weaponsCount = (short)weapons.Count;
				short extraInfoCount = (short)extraInfo.Count;

				tempBytes.AddRange(BitConverter.GetBytes(propsCount));
				tempBytes.AddRange(BitConverter.GetBytes(weaponsCount));
				tempBytes.AddRange(BitConverter.GetBytes(extraInfoCount));

				for (int i = 0; i < propsCount; ++i)
				{
					tempBytes.AddRange(props[i].Serialize(true));
				}

				for (int i = 0; i < weaponsCount; ++i)
				{
					tempBytes.AddRange(weapons[i].Serialize(true));
				}

				for (int i = 0; i < propsCount; ++i)
				{
					tempBytes.AddRange(BitConverter.GetBytes(propInfoIndices[i]));
				}

				for (int i = 0; i < weaponsCount; ++i)
				{
					tempBytes.AddRange(BitConverter.GetBytes(weaponInfoIndices[i]));
				}

				for (int i = 0; i < extraInfoCount; ++i)
				{
					tempBytes.AddRange(extraInfo[i].Serialize());
				}

				byte[] rawData = tempBytes.ToArray();

				byte[] compressedData = new byte[0];
				// If compression fails, no file is written and the method returns false.
				if (LZ4.compressBuffer(rawData, ref compressedData, 9, true))
				{
					// File.WriteAllBytes overwrites an existing prefab of the same name.
					File.WriteAllBytes(Path.Combine(SaveManager.LocalLevelEditorPrefabsDirectory(), name+".dat"), compressedData);

					success = true;
				}
				else
				{
					success = false;
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		return success;
	}

	public static bool Load(UGCLevel ugcLevel, string file, Vector3 position)
	{
		if (string.IsNullOrEmpty(file))
		{
			return false;
		}

		// Uses the same path rule as CreateAndSave, so file is the prefab name without ".dat".
		string path = Path.Combine(SaveManager.LocalLevelEditorPrefabsDirectory(), file+".dat");
		if (!File.Exists(path))
		{
			return false;
		}

		try
		{
			byte[] compressedData = File.ReadAllBytes(path);

			byte[] rawData = new byte[0];
			if (LZ4.decompressBuffer(compressedData, ref rawData, true))
			{
				byte version = rawData[0];
				short propsCount = BitConverter.ToInt16(rawData, 1);
				short weaponsCount = BitConverter.ToInt16(rawData, 3);
				short extraInfoCount = BitConverter.ToInt16(rawData, 5);

				int objectsCount = propsCount + weaponsCount;

				LevelEditorProp[] props = new LevelEditorProp[propsCount];
				LevelEditorWeapon[] weapons = new LevelEditorWeapon[weaponsCount];

				short[] propInfoIndices = new short[propsCount];
				short[] weaponInfoIndices = new short[weaponsCount];

				UGCExtraObjectInfo[] extraInfo = new UGCExtraObjectInfo[extraInfoCount];

				// center sums every object position for the average, and minFloor tracks the
				// lowest y among them.
				Vector3 center = Vector3.zero;
				float minFloor = Mathf.Infinity;

				// Objects start after the 1-byte version and three 2-byte counts, at offset 7.
				// Each Deserialize returns the number of bytes it consumed, which advances pos.
				int pos = 1 + 2 + 2 + 2;

				for (int i = 0; i < propsCount; ++i)
				{
					props[i] = new LevelEditorProp();
					pos += props[i].Deserialize(true, rawData, pos);

					Vector3 p = props[i].position;

					center += p;
					if (minFloor > p.y)
					{
						minFloor = p.y;
					}
				}

				for (int i = 0; i < weaponsCount; ++i)
				{
					weapons[i] = new LevelEditorWeapon();
					pos += weapons[i].Deserialize(true, rawData, pos);

					Vector3 p = weapons[i].position;

					center += p;
					if (minFloor > p.y)
					{
						minFloor = p.y;
					}
				}

				for (int i = 0; i < propsCount; ++i)
				{
					propInfoIndices[i] = BitConverter.ToInt16(rawData, pos);
					pos += 2;
				}

				for (int i = 0; i < weaponsCount; ++i)
				{
					weaponInfoIndices[i] = BitConverter.ToInt16(rawData, pos);
					pos += 2;
				}

				for (int i = 0; i < extraInfoCount; ++i)
				{
					extraInfo[i] = new UGCExtraObjectInfo();
					pos += extraInfo[i].Deserialize(rawData, pos, out _);
				}

				// Example: props at (0,1,0) and (4,3,2) average to (2,2,1), and the floor snap
				// makes the center (2,1,1). Dropped at (10,0,10), they land at (8,0,9) and
				// (12,2,11), so the lowest object sits at the drop height.
				center /= objectsCount;

				// - floor snap
				center.y = minFloor;

				// - Avoid 0, 0 prefabs dropping
				bool hasPositon = position.y > -50000f;

				for (int i = 0; i < propsCount; ++i)
				{
					// Ids stored in the prefab are replaced with fresh ones from the level.
					props[i].id = ugcLevel.GetNewPropID(out _);

					if (hasPositon)
					{
						props[i].position = props[i].position - center + position;
					}

					// Only the value fields are copied from the saved info into the level's info
					// for the new id, index by index over the saved array lengths.
					if (propInfoIndices[i] >= 0)
					{
						UGCExtraObjectInfo savedProfabInfo = extraInfo[propInfoIndices[i]];
						UGCExtraObjectInfo myInfo = ugcLevel.GetExtraObjectInfoForProp(props[i].id, -1, props[i].objectIndex, true, true);

						if (myInfo != null)
						{
							for (int j = 0; j < savedProfabInfo.floatValues.Length; ++j)
							{
								myInfo.floatValues[j].value = savedProfabInfo.floatValues[j].value;
							}
							for (int j = 0; j < savedProfabInfo.intValues.Length; ++j)
							{
								myInfo.intValues[j].value = savedProfabInfo.intValues[j].value;
							}
							for (int j = 0; j < savedProfabInfo.stringValues.Length; ++j)
							{
								myInfo.stringValues[j].value = savedProfabInfo.stringValues[j].value;
							}
						}
						else
						{
							Debug.LogWarning("Prefab contains extra info for prop that shouldn't have it: " + props[i].objectIndex);
						}
					}

					ugcLevel.props.Add(props[i]);
				}
				for (int i = 0; i < weaponsCount; ++i)
				{
					weapons[i].id = ugcLevel.GetNewPropID(out _);

					if (hasPositon)
					{
						weapons[i].position = weapons[i].position - center + position;
					}

					if (weaponInfoIndices[i] >= 0)
					{
						UGCExtraObjectInfo savedProfabInfo = extraInfo[weaponInfoIndices[i]];
						UGCExtraObjectInfo myInfo = ugcLevel.GetExtraObjectInfoForProp(weapons[i].id, weapons[i].objectIndex, -1, true, true);

						if (myInfo != null)
						{
							for (int j = 0; j < savedProfabInfo.floatValues.Length; ++j)
							{
								myInfo.floatValues[j].value = savedProfabInfo.floatValues[j].value;
							}
							for (int j = 0; j < savedProfabInfo.intValues.Length; ++j)
							{
								myInfo.intValues[j].value = savedProfabInfo.intValues[j].value;
							}
							for (int j = 0; j < savedProfabInfo.stringValues.Length; ++j)
							{
								myInfo.stringValues[j].value = savedProfabInfo.stringValues[j].value;
							}
						}
						else
						{
							Debug.LogWarning("Prefab contains extra info for weapon that shouldn't have it: " + weapons[i].objectIndex);
						}
					}

					ugcLevel.weapons.Add(weapons[i]);
				}

				// The existing selection is cleared before RecordState and RecreateObjects, so
				// that only the pasted objects end up selected.
				if (LevelEditor.Instance.editorObjectSelection)
				{
					LevelEditor.Instance.editorObjectSelection.DeselectAllObjects();
				}

				LevelEditor.Instance.RecordState();
				LevelEditor.Instance.RecreateObjects(false);

				if (LevelEditor.Instance.editorObjectSelection)
				{
					// Selection counts back from the end of proxyWeapons and proxyProps. It relies
					// on the newly added objects being the last entries there after
					// RecreateObjects.
					for (int i = 0; i < weaponsCount; ++i)
					{
						// Important to avoid scale issues.
						List<GameObject> targets = LevelEditor.Instance.proxyWeapons[LevelEditor.Instance.proxyWeapons.Count - i - 1].GetAllChildrenIncludingSelf();
						LevelEditor.Instance.editorObjectSelection.SelectGameObjectCollection(targets);
					}

					for (int i = 0; i < propsCount; ++i)
					{
						// Important to avoid scale issues.
						List<GameObject> targets = LevelEditor.Instance.proxyProps[LevelEditor.Instance.proxyProps.Count - i - 1].GetAllChildrenIncludingSelf();
						LevelEditor.Instance.editorObjectSelection.SelectGameObjectCollection(targets);

						VisualiseRecastGraph.RequireUpdate = true;
					}

					// Wont fully work without it.
					ObjectSelectionChangedMessage.SendToInterestedListeners();
				}

				// Success. Any exception, or a failed decompression, falls through to return
				// false.
				return true;
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		return false;
	}
}

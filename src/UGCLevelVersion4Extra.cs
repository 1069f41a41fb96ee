/*
 * Holds the level extras added in later formats and converts them to and from one flat byte block:
 * prop property overrides, logic connections, a fixed bank of 100 custom materials, per-character
 * settings, character texture IDs, mixed head/body appearances and parent-child links.
 * SerializeToByteArray writes an 8-byte count header, then each section in a fixed order.
 * DeserializeFromByteArray walks the same order with a running cursor, using the format version to
 * decide the header length and which sections are present. Each item's Deserialize returns how
 * many bytes it consumed, and that is how the cursor advances. Loading also writes decoded values
 * back onto the level's characters and passes the material bank to the editor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using System.Text;

[Serializable]
public class UGCLevelVersion4Extra
{
    /// <summary>
    /// Only this many entries of customCharacterTextures are written and read, even though the
    /// array holds 16.
    /// </summary>
    public const int MaxWorkshopTexturePacks = 4;
    /// <summary>
    /// Twelve appearance slots are stored as six head/body pairs in the byte block, with room
    /// reserved for two more pairs.
    /// </summary>
    public const int MaxCustomAppearances = 12;

    public List<UGCExtraObjectInfo> propData = new List<UGCExtraObjectInfo>(10);
    public List<UGCLevel.LogicConnection> logicConnections = new List<UGCLevel.LogicConnection>(10);
    /// <summary>
    /// The bank always has 100 slots, and a saved material is addressed by its slot index, so slot
    /// positions must stay stable.
    /// </summary>
    public List<UGCLevel.CustomMaterial> customMaterials = new List<UGCLevel.CustomMaterial>(100);
    public List<UGCExtraCharacterInfo> extraCharacterInfo = new List<UGCExtraCharacterInfo>(10);
    public UGCCustomCharacterTextures[] customCharacterTextures = new UGCCustomCharacterTextures[16];
    public List<UGCLevel.ParentChildRelationship> parentChildRelationships = new List<UGCLevel.ParentChildRelationship>(10);

    public UGCLevelCustomAppearanceData[] customAppearanceData = new UGCLevelCustomAppearanceData[MaxCustomAppearances];


    public UGCLevelVersion4Extra()
    {
        // The list is freshly created just above, so this check always passes and fills all 100
        // slots with default materials.
        if(customMaterials.Count == 0)
        {
            for(int i = 0;i < 100; i++)
            {
                customMaterials.Add(new UGCLevel.CustomMaterial());
            }
        }
        for(int i=0; i < 16; i++)
        {
            customCharacterTextures[i] = new UGCCustomCharacterTextures();
        }

        for (int i = 0; i < MaxCustomAppearances; i++)
        {
            customAppearanceData[i] = new UGCLevelCustomAppearanceData();
            // Each slot's fallback starts as its own index, for example slot 3 falls back to
            // appearance 3 until Unpack overwrites it.
            customAppearanceData[i].fallbackAppearance = (ushort)i;
        }

    }

    /// <summary>
    /// Reports whether any of the 12 appearance slots has isEmpty cleared.
    /// </summary>
    public bool IsUsingCustomAppearances()
    {
        for (int i = 0; i < MaxCustomAppearances; i++)
        {
            if (!customAppearanceData[i].isEmpty)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps only props whose values differ from their registered defaults, so unchanged props cost
    /// no bytes in the save.
    /// </summary>
    public List<UGCExtraObjectInfo> GetModifiedPropData()
    {
        List<UGCExtraObjectInfo> result = new List<UGCExtraObjectInfo>();
        ushort count = (ushort)propData.Count;
        for(int i = 0; i < count; i++)
        {
            if (propData[i].IsModified())
            {
                result.Add(propData[i]);
            }
        }
        return result;
    }
    public List<UGCLevel.LogicConnection> GetNonNullLogicConnections()
    {
        List<UGCLevel.LogicConnection> result = new List<UGCLevel.LogicConnection>();
        int count = logicConnections.Count;
        for (int i = 0; i < count; i++)
        {
            if (logicConnections[i].IsModified())
            {
                result.Add(logicConnections[i]);
            }
        }
        return result;
    }
    public List<UGCLevel.CustomMaterial> GetModifiedCustomMaterials()
    {
        List<UGCLevel.CustomMaterial> result = new List<UGCLevel.CustomMaterial>();
        int count = customMaterials.Count;
        for (int i = 0; i < count; i++)
        {
            if (customMaterials[i].IsModified())
            {
                result.Add(customMaterials[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Builds fresh entries from the level's current characters rather than returning the
    /// extraCharacterInfo field, so the save reflects live character settings.
    /// </summary>
    public List<UGCExtraCharacterInfo> GetExtraCharacterInfo(UGCLevel ugcLevel)
    {
        int count = ugcLevel.characters.Count;
        List<UGCExtraCharacterInfo> result = new List<UGCExtraCharacterInfo>(count);

        for(int i = 0; i < count; i++)
        {
            result.Add(new UGCExtraCharacterInfo(ugcLevel.characters[i]));
        }

        return result;
    }


    public byte[] SerializeToByteArray(UGCLevel ugcLevel)
    {
        List<byte> result = new List<byte>();

        var modifiedPropData = GetModifiedPropData();
        var nonNullLogicConnections = GetNonNullLogicConnections();
        var modifiedCustomMaterials = GetModifiedCustomMaterials();
        var extraCharacterInfo = GetExtraCharacterInfo(ugcLevel);


        // Counts are narrowed to the header field widths, so for example 300 characters would be
        // stored as 44 in the single count byte.
        ushort propDataCount = (ushort)modifiedPropData.Count;
        ushort logicConnectionsCount = (ushort)nonNullLogicConnections.Count;
        byte customMaterialsCount = (byte)modifiedCustomMaterials.Count;
        byte extraCharacterInfoCount = (byte)extraCharacterInfo.Count;
        ushort parentChildrenLength = (ushort)parentChildRelationships.Count;

        // Header layout: prop count at bytes 0-1, logic connection count at 2-3, material count at
        // 4, character count at 5, parent-child count at 6-7.
        byte[] lengths = new byte[sizeof(ushort) + sizeof(ushort) + 1 + 1 + 2];
        Array.Copy(BitConverter.GetBytes(propDataCount), 0, lengths, 0, 2);
        Array.Copy(BitConverter.GetBytes(logicConnectionsCount), 0, lengths, 2, 2);
        lengths[4] = customMaterialsCount;
        lengths[5] = extraCharacterInfoCount;
        Array.Copy(BitConverter.GetBytes(parentChildrenLength), 0, lengths, 6, 2);

        result.AddRange(lengths);

        // From here on the variable holds the bank size rather than the modified count, so the
        // loop below visits every slot.
        customMaterialsCount = (byte)customMaterials.Count;

        for (int i=0; i< propDataCount; i++)
        {
            result.AddRange(modifiedPropData[i].Serialize());
        }
        for (int i=0; i< logicConnectionsCount; i++)
        {
            result.AddRange(nonNullLogicConnections[i].Serialize());
        }
        for(int i=0; i < customMaterialsCount; i++)
        {
            if(customMaterials[i].IsModified())
            {
                // Each saved material is preceded by its slot index byte, which the loader uses to
                // put it back in the same slot.
                result.Add((byte)i);
                result.AddRange(customMaterials[i].Serialize());
            }
        }
        // Each entry is 19 bytes, written in character order so the loader can match entry i to
        // character i.
        for(int i=0; i< extraCharacterInfoCount; i++)
        {
            result.AddRange(extraCharacterInfo[i].Serialize());
        }
        // Custom Character Textures
        for(int i=0;i<MaxWorkshopTexturePacks;i++)
        {
            // Each texture pack takes 16 bytes, the head ID then the body ID, 64 bytes for the
            // four packs.
            result.AddRange(BitConverter.GetBytes(customCharacterTextures[i].headSteamID));
            result.AddRange(BitConverter.GetBytes(customCharacterTextures[i].bodySteamID));
        }
        // Custom Appearances
        for (int i=0; i < 6; i++)
        {
            // Slots are written in pairs, an even head slot then the next odd body slot, each
            // packed into 8 bytes, 96 bytes in all.
            int head = (i * 2);
            int body = (i * 2) + 1;

            result.AddRange(BitConverter.GetBytes(customAppearanceData[head].Pack()));
            result.AddRange(BitConverter.GetBytes(customAppearanceData[body].Pack()));
        }
        for (int i=0; i < 2; i++)
        {
            // Reserve some space for future customAppearanceData in case we increase the number of slots from 12 -> 16
            result.AddRange(BitConverter.GetBytes((ulong)0));
            // These 32 zero bytes keep the layout fixed so the loader can skip them with a plain
            // cursor jump.
            result.AddRange(BitConverter.GetBytes((ulong)0));
        }

        // Parent relationship info for placed objects
        for(int i=0;i<parentChildrenLength;i++)
        {
            // Relationships come last, so formats before version 7 can end before this section.
            result.AddRange(parentChildRelationships[i].Serialize());
        }

        return result.ToArray();
    }

    /// <summary>
    /// The version picks which fields exist: versions below 5 hold only props, logic connections
    /// and materials; 5 adds character data, textures and appearances; 6 adds character scales; 7
    /// adds parent-child links.
    /// </summary>
    public void DeserializeFromByteArray(UGCLevel ugcLevel, byte version, byte[] byteArray)
    {
        ushort propDataLength = BitConverter.ToUInt16(byteArray, 0);
        ushort logicConnectionsLength = BitConverter.ToUInt16(byteArray, 2);
        byte customMaterialsLength = byteArray[4];
        // Older blobs have no character count byte, so the count is taken as zero instead of
        // reading a byte that belongs to the next section.
        byte extraCharacterInfoLength = version >= 5 ? byteArray[5] : (byte)0;
        ushort parentChildLength = version >= 7 ? BitConverter.ToUInt16(byteArray, 6) : (ushort)0;

        // The bank is rebuilt with 100 default slots so that slots not named in the data stay at
        // their defaults.
        customMaterials = new List<UGCLevel.CustomMaterial>(100);
        for (int i = 0; i < 100; i++)
        {
            customMaterials.Add(new UGCLevel.CustomMaterial());
        }

        // This value should be reserialized to reflect changes in length as new things are added
        int cursor = version >= 7 ? 8 : (version >= 5 ? 6 : 5);
        // The cursor starts right after the version-dependent header: 8 bytes from version 7, 6
        // from version 5, otherwise 5.
        for (int i = 0; i < propDataLength; i++)
        {
            propData.Add(new UGCExtraObjectInfo());
            bool error;
            // The returned length is trusted to move the cursor; the error flag reporting a
            // version mismatch is not acted on here.
            int addPropDataCursor = propData[i].Deserialize(byteArray, cursor, out error);

            cursor += addPropDataCursor;
        }
        for (int i = 0; i < logicConnectionsLength; i++)
        {
            logicConnections.Add(new UGCLevel.LogicConnection());
            int addConnectionsCursor = logicConnections[i].Deserialize(byteArray, cursor);
            cursor += addConnectionsCursor;
        }
        for (int i = 0; i < customMaterialsLength; i++)
        {
            // The slot index byte written by the saver chooses which bank entry this material
            // overwrites.
            byte index = byteArray[cursor];
            cursor++;
            int addMaterialCursor = customMaterials[index].Deserialize(byteArray, cursor);
            cursor += addMaterialCursor;
        }

        if(version >= 5)
        {
            // A mismatch between the level's character count and the stored count triggers a
            // repair attempt, but characters are only removed when there are more than 255.
            if(ugcLevel.characters.Count != extraCharacterInfoLength)
            {
                Debug.Log("Level has error in number of characters. Attempting to resolve.");
                LevelEditorUI.ErrorText("Level has error in number of characters. Attempted to resolve.");

                if(ugcLevel.characters.Count > 255)
                {
                    // 1. Scan more than 255 characters and conform to 255
                    for (int i = 255; i < ugcLevel.characters.Count; /* ugcLevel.characters.Count should have changed */ i--, i++)
                    {
                        // The decrement and increment cancel, so the index stays at 255 and each
                        // pass removes the element there until exactly 255 characters remain.
                        ugcLevel.characters.RemoveAt(i);
                    }

                    // 2. Scan through to ensure there are no duplicates
                    bool fixedDuplicate = true;
                    // After each removal the scan restarts from the first character, and it stops
                    // only when a full pass finds no two characters sharing an id.
                    while (fixedDuplicate)
                    {
                        fixedDuplicate = false;
                        for (int i = 0; i < ugcLevel.characters.Count; i++)
                        {
                            byte charID = ugcLevel.characters[i].id;
                            for (int j = 0; j < ugcLevel.characters.Count; j++)
                            {
                                if (i == j)
                                {
                                    continue;
                                }
                                else if (charID == ugcLevel.characters[j].id)
                                {
                                    // The later character in the pair is removed, and the outer
                                    // loop breaks so indices are not reused after the list
                                    // shrinks.
                                    ugcLevel.characters.RemoveAt(j);
                                    fixedDuplicate = true;
                                    break;
                                }
                            }
                            if (fixedDuplicate)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Entry i is applied to character i, so any character beyond the stored count receives
            // no values from the data.
            for(int i=0;i< extraCharacterInfoLength;i++)
            {
                extraCharacterInfo.Add(new UGCExtraCharacterInfo());
                int addExtraCharacterInfo = extraCharacterInfo[i].Deserialize(version, byteArray, cursor);
                cursor += addExtraCharacterInfo;

                if(ugcLevel.characters != null && ugcLevel.characters.Count > i)
                {
                    // A negative stored range means the cone is off and its magnitude is the
                    // range: -5 gives useVisionCone false with range 5, while 5 gives true with
                    // range 5.
                    if(extraCharacterInfo[i].visionConeRange >= 0)
                    {
                        ugcLevel.characters[i].useVisionCone = true;
                        ugcLevel.characters[i].visionConeRange = extraCharacterInfo[i].visionConeRange;
                    }
                    else
                    {
                        ugcLevel.characters[i].useVisionCone = false;
                        ugcLevel.characters[i].visionConeRange = -extraCharacterInfo[i].visionConeRange;
                    }

                    if(extraCharacterInfo[i].proximityTriggerRange >= 0)
                    {
                        ugcLevel.characters[i].useProximityTrigger = true;
                        ugcLevel.characters[i].proximityTriggerRange = extraCharacterInfo[i].proximityTriggerRange;
                    }
                    else
                    {
                        ugcLevel.characters[i].useProximityTrigger = false;
                        ugcLevel.characters[i].proximityTriggerRange = -extraCharacterInfo[i].proximityTriggerRange;
                    }

                    // Scale fields exist only from version 6, so older data leaves the characters'
                    // scales untouched.
                    if(version >= 6)
                    {
                        ugcLevel.characters[i].customScale = extraCharacterInfo[i].customScale;
                        ugcLevel.characters[i].minScale = extraCharacterInfo[i].minScale;
                        ugcLevel.characters[i].maxScale = extraCharacterInfo[i].maxScale;
                    }                    
                }
            }

            // Pads the list with default entries so it has at least one entry per character.
            for (int i = extraCharacterInfoLength; i < ugcLevel.characters.Count; i++)
            {
                extraCharacterInfo.Add(new UGCExtraCharacterInfo());
            }

            // Reads the 64 bytes of texture IDs in the same head-then-body order they were
            // written.
            for (int i=0;i< 4;i++)
            {
                customCharacterTextures[i].headSteamID = BitConverter.ToUInt64(byteArray, cursor);
                customCharacterTextures[i].bodySteamID = BitConverter.ToUInt64(byteArray, cursor + 8);
                cursor += 16;
            }

            for(int i=0;i < 6;i++)
            {
                int head = (i * 2);
                int body = (i * 2) + 1;

                ulong headPack = BitConverter.ToUInt64(byteArray, cursor);
                ulong bodyPack = BitConverter.ToUInt64(byteArray, cursor + 8);

                // Unpack splits each 8-byte value into head bits, body bits and the fallback
                // appearance.
                customAppearanceData[head].Unpack(headPack);
                customAppearanceData[body].Unpack(bodyPack);

                cursor += 16;
            }

            // Reserve some space for future logic which may be used on non-existent appearance slots, but must still read the data
            for(int i=0;i<2;i++)
            {
                // Skips the 32 reserved bytes so the cursor lands on the parent-child section.
                cursor += 16;
            }

            if (version >= 7)
            {
                // Parent relationship info for placed objects
                for (int i = 0; i < parentChildLength; i++)
                {
                    parentChildRelationships.Add(new UGCLevel.ParentChildRelationship());
                    int addParentChildCursor = parentChildRelationships[i].Deserialize(byteArray, cursor);
                    cursor += addParentChildCursor;
                }
                // Runs only after every relationship has been read, so the level processes the
                // complete set at once.
                ugcLevel.ProcessParentChildRelationships();
            }
        }

        // Hands the rebuilt 100-slot bank to the editor; this also happens for versions below 5.
        LevelEditor.SetCustomMaterialsForLevel(customMaterials);
    }

}

/// <summary>
/// Texture IDs for one texture pack, where zero is the initial value.
/// </summary>
public class UGCCustomCharacterTextures
{
    public ulong headSteamID = 0;
    public ulong bodySteamID = 0;
}

/*
 * Custom Appearances enable us to mix and match different heads and bodies
 */
public class UGCLevelCustomAppearanceData
{
    /// <summary>
    /// Starts true, and IsUsingCustomAppearances treats only slots with this cleared as in use.
    /// </summary>
    public bool isEmpty = true;

    public ulong heads;
    public ulong bodies;
    public ushort fallbackAppearance;

    /// <summary>
    /// Head bits occupy bits 0-19, body bits 20-39 and the fallback appearance bits 40-55 of the
    /// packed value.
    /// </summary>
    public ulong Pack()
    {
        return heads | (bodies << 20) | ((ulong)fallbackAppearance << (20 + 20));
    }

    public void Unpack(ulong data)
    {
        // The mask is twenty one-bits, so only 20 head or body choices survive a save and load.
        heads = (data & 0b00000000000011111111111111111111);
        bodies = ((data >> 20) & 0b00000000000011111111111111111111);
        // Shifting away the lower 40 bits leaves the fallback, which the cast keeps to 16 bits.
        fallbackAppearance = (ushort)(data >> (20 + 20));
    }

    public bool IsHeadSet(int pack, int headIndex)
    {
        // Addition binds tighter than the shift, and the shift tighter than the mask, so pack 1
        // with headIndex 2 tests bit 7, since each pack spans five bits.
        return (heads >> (pack * 5) + headIndex & 0x01) == 1;
    }
    public bool IsHeadSet(int head)
    {
        // Tests the single bit at the given overall head number.
        return (heads >> head & 0x01) == 1;
    }

    public bool IsBodySet(int pack, int bodyIndex)
    {
        return (bodies >> (pack * 5) + bodyIndex & 0x01) == 1;
    }
    public bool IsBodySet(int body)
    {
        return (bodies >> body & 0x01) == 1;
    }

    public void SetHead(int head, bool set)
    {
        if (set)
        {
            // The shift is done on a ulong so that bit positions above 31 can be set.
            heads |= (ulong)1 << head;
        }
        else
        {
            heads &= ~(ulong)(1 << head);
        }
    }
    public void SetBody(int body, bool set)
    {
        if (set)
        {
            bodies |= (ulong)1 << body;
        }
        else
        {
            bodies &= ~(ulong)(1 << body);
        }
    }
}


/// <summary>
/// Per-character settings in the save, 19 bytes each; signs of the two ranges also carry the on/off
/// flags.
/// </summary>
public class UGCExtraCharacterInfo
{
    /// <summary>
    /// The -1 default means a disabled feature with range 1, and it is what padded entries carry.
    /// </summary>
    public float visionConeRange = -1f;
    public float proximityTriggerRange = -1f;
    public byte customHeadTexture = 255;
    public byte customBodyTexture = 255;
    public byte customScale;

    public float minScale = 0.925f;
    public float maxScale = 1.03f;

    public UGCExtraCharacterInfo() { }
    public UGCExtraCharacterInfo(UGCLevel.Character characterInfo)
    {
        if (characterInfo != null)
        {
            // A disabled feature is stored as its negated range, so one float holds both the flag
            // and the range.
            visionConeRange = characterInfo.useVisionCone ? characterInfo.visionConeRange : -characterInfo.visionConeRange;
            proximityTriggerRange = characterInfo.useProximityTrigger ? characterInfo.proximityTriggerRange : -characterInfo.proximityTriggerRange;
            customHeadTexture = characterInfo.customHeadTexture;
            customBodyTexture = characterInfo.customBodyTexture;

            customScale = characterInfo.customScale;
            minScale = characterInfo.minScale;
            maxScale = characterInfo.maxScale;
        }
    }

    public byte[] Serialize()
    {
        // Layout: vision range at 0-3, proximity range at 4-7, head texture at 8, body texture at
        // 9, scale at 10, min scale at 11-14, max scale at 15-18.
        byte[] output = new byte[4 + 4 + 1 + 1 + 1 + 4 + 4];
        Array.Copy(BitConverter.GetBytes(visionConeRange), 0, output, 0, 4);
        Array.Copy(BitConverter.GetBytes(proximityTriggerRange), 0, output, 4, 4);
        output[8] = customHeadTexture;
        output[9] = customBodyTexture;
        output[10] = customScale;

        Array.Copy(BitConverter.GetBytes(minScale), 0, output, 11, 4);
        Array.Copy(BitConverter.GetBytes(maxScale), 0, output, 15, 4);

        return output;
    }
    /// <summary>
    /// Returns the byte count consumed so the caller can advance its cursor, which is 19 from
    /// version 6 and 10 before.
    /// </summary>
    public int Deserialize(byte version, byte[] bytes, int start)
    {
        visionConeRange = BitConverter.ToSingle(bytes, start);
        proximityTriggerRange = BitConverter.ToSingle(bytes, start + 4);
        customHeadTexture = bytes[start + 8];
        customBodyTexture = bytes[start + 9];
        if (version >= 6)
        {
            customScale = bytes[start + 10];
            minScale = BitConverter.ToSingle(bytes, start + 11);
            maxScale = BitConverter.ToSingle(bytes, start + 15);

            // Loaded scales are clamped, so a stored minimum of 0.2 becomes 0.5 and a stored
            // maximum of 6 becomes 4.
            if (minScale < 0.5f)
            {
                minScale = 0.5f;
            }
            if (maxScale > 4.0f)
            {
                maxScale = 4.0f;
            }

            return 19;
        }
        else
        {
            // Before version 6 entries stop after the two texture bytes, so the scale fields keep
            // their defaults.
            return 10;
        }
    }
}

/// <summary>
/// One prop's editable properties, stored as arrays of float, int and string values whose order and
/// count come from a registered default entry.
/// </summary>
[Serializable]
public class UGCExtraObjectInfo
{
    /// <summary>
    /// Layout version for this prop's value arrays, compared with the registered default's version
    /// on save and load.
    /// </summary>
    public byte version;

    // Used for matching to in-scene values
    public ushort index;

    [Serializable]
    public class FloatValue
    {
        public string name;

        public bool hasMin;
        public bool hasMax;

        public float minValue;
        public float maxValue;

        public bool slider;

        public float value;

        public FloatValue(string name, bool hasMin, bool hasMax, float minValue, float maxValue, bool slider, float value)
        {
            this.name = name;
            this.hasMin = hasMin;
            this.hasMax = hasMax;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.slider = slider;
            this.value = value;
        }
        /// <summary>
        /// Copies only the value, so name and limits are left unset on per-prop copies.
        /// </summary>
        public FloatValue(FloatValue defaultValue)
        {
            value = defaultValue.value;
        }
    }
    public FloatValue[] floatValues;

    [Serializable]
    public class IntValue
    {
        public string name;

        /// <summary>
        /// Number of bytes this value takes in the save: 1, 2 or 4.
        /// </summary>
        public byte byteLength;

        public bool hasMin;
        public bool hasMax;

        public int minValue;
        public int maxValue;

        public bool slider;

        public bool isBool;
        public bool boolValue { get { return value != 0; } }

        public bool isMusicList;
        public bool isMaterial;
        public int value;

        public IntValue(string name, bool hasMin, bool hasMax, int minValue, int maxValue, bool slider, bool isBool, bool isMusicList, bool isMaterial, int value)
        {
            this.name = name;
            this.hasMin = hasMin;
            this.hasMax = hasMax;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.slider = slider;

            this.isBool = isBool;
            this.isMusicList = isMusicList;
            this.isMaterial = isMaterial;

            this.value = value;

            // Bools and music lists take one byte.
            if (isBool || isMusicList)
            {
                byteLength = 1;
            }
            else if (isMaterial || minValue > short.MinValue && maxValue < short.MaxValue)
            {
                // Since && binds tighter than ||, materials, or ranges strictly inside the short
                // range, take two bytes; for example min 0 and max 100 gives 2, while a max of
                // 40000 gives 4.
                byteLength = 2;
            }
            else
            {
                byteLength = 4;
            }
        }
        /// <summary>
        /// Keeps byteLength as well as the value, since Serialize and Deserialize size each int by
        /// it.
        /// </summary>
        public IntValue(IntValue defaultValue)
        {
            value = defaultValue.value;
            byteLength = defaultValue.byteLength;
        }
    }
    public IntValue[] intValues;

    [Serializable]
    public class StringValue
    {
        public string name;

        public ushort maxLength;

        public string value;

        public StringValue(string name, ushort maxLength, string value)
        {
            this.name = name;
            this.maxLength = maxLength;
            this.value = value;
        }
        public StringValue(StringValue defaultValue)
        {
            value = defaultValue.value;
        }
    }
    public StringValue[] stringValues;

    /// <summary>
    /// Key into UGCExtraItemInfo.Defaults that gives this prop's default values and layout.
    /// </summary>
    private uint defaultValueId;
    public uint GetDefaultValueId()
    {
        return defaultValueId;
    }

    public virtual void Setup()
    {

    }
    public UGCExtraObjectInfo() { }
    public UGCExtraObjectInfo(uint defaultId, UGCExtraObjectInfo defaultInfo)
    {
        Setup(defaultId, defaultInfo);
    }

    public void RecreateFor(uint defaultId, UGCExtraObjectInfo defaultInfo)
    {
        Setup(defaultId, defaultInfo);
    }

    /// <summary>
    /// Rebuilds all three arrays as copies of the default entry, so lengths and int byte sizes
    /// always match that default.
    /// </summary>
    private void Setup(uint defaultId, UGCExtraObjectInfo defaultInfo)
    {
        defaultValueId = defaultId;
        version = defaultInfo.version;

        int floatLength = defaultInfo.floatValues.Length;
        int intLength = defaultInfo.intValues.Length;
        int stringLength = defaultInfo.stringValues.Length;

        floatValues = new FloatValue[floatLength];
        for (int i = 0; i < floatLength; i++)
        {
            floatValues[i] = new FloatValue(defaultInfo.floatValues[i]);
        }

        intValues = new IntValue[intLength];
        for (int i = 0; i < intLength; i++)
        {
            intValues[i] = new IntValue(defaultInfo.intValues[i]);
        }

        stringValues = new StringValue[stringLength];
        for (int i = 0; i < stringLength; i++)
        {
            stringValues[i] = new StringValue(defaultInfo.stringValues[i]);
        }
    }

    /// <summary>
    /// Compares each value with the registered default; a prop whose id is not registered reports
    /// unmodified and is therefore left out of the save.
    /// </summary>
    public bool IsModified()
    {
        UGCExtraObjectInfo defaultInfo;
        if (UGCExtraItemInfo.Defaults.TryGetValue(defaultValueId, out defaultInfo))
        {
            if (floatValues != null)
            {
                int floatLength = floatValues.Length;
                for (int i = 0; i < floatLength; i++)
                {
                    if (defaultInfo.floatValues[i].value != floatValues[i].value)
                    {
                        return true;
                    }
                }
            }
            if (intValues != null)
            {
                int intLength = intValues.Length;
                for (int i = 0; i < intLength; i++)
                {
                    if (defaultInfo.intValues[i].value != intValues[i].value)
                    {
                        return true;
                    }
                }
            }
            if (stringValues != null)
            {
                int stringLength = stringValues.Length;
                for (int i = 0; i < stringLength; i++)
                {
                    if (defaultInfo.stringValues[i].value != stringValues[i].value)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reports false and supplies the registered version when the prop's version differs from it;
    /// unregistered ids count as matching.
    /// </summary>
    public bool VerifyVersionIntegrity(out byte correctVersion)
    {
        if(UGCExtraItemInfo.Defaults.TryGetValue(defaultValueId, out var defInfo))
        {
            if(version != defInfo.version)
            {
                correctVersion = defInfo.version;
                return false;
            }
        }
        correctVersion = version;
        return true;
    }

    /// <summary>
    /// Layout: version byte, index at bytes 1-2, default id at 3-6, then 4-byte floats, ints at
    /// their byteLength, and strings as a 2-byte UTF-8 length followed by the bytes.
    /// </summary>
    public virtual byte[] Serialize()
    {
        int floatLength = floatValues == null ? 0 : floatValues.Length;
        int intLength = intValues == null ? 0 : intValues.Length;
        int stringLength = stringValues == null ? 0 : stringValues.Length;

        int floatByteLength = floatLength * 4;
        int intByteLength = 0;
        for (int i = 0; i < intLength; i++)
        {
            intByteLength += intValues[i].byteLength;
        }
        int stringByteLength = 0;
        for (int i = 0; i < stringLength; i++)
        {
            // The buffer is sized from UTF-8 byte counts rather than character counts, since
            // non-ASCII characters take several bytes.
            ushort value = (ushort)Encoding.UTF8.GetBytes(stringValues[i].value).Length;
            stringByteLength += 2 + value;
        }

        // byte + int16 + int32
        byte[] output = new byte[7 + floatByteLength + intByteLength + stringByteLength];

        // Passing the field as the out argument overwrites it with the registered version when
        // they differ, so the corrected version is what gets written.
        if (!VerifyVersionIntegrity(out version))
        {
            UnityEngine.Debug.LogError("Somehow we have a bad version number on prop properties " + defaultValueId.ToString() + " : " + index.ToString());
        }

        output[0] = version;
        Array.Copy(BitConverter.GetBytes(index), 0, output, 1, 2);
        Array.Copy(BitConverter.GetBytes(defaultValueId), 0, output, 3, 4);

        int cursor = 7;
        for (int i = 0; i < floatLength; i++)
        {
            Array.Copy(BitConverter.GetBytes(floatValues[i].value), 0, output, cursor, 4);
            cursor += 4;
        }

        for (int i = 0; i < intLength; i++)
        {
            if (intValues[i].byteLength == 1)
            {
                output[cursor] = (byte)intValues[i].value;
                cursor++;
            }
            else if (intValues[i].byteLength == 2)
            {
                // Two-byte values are cut to a short, matching the short read on load.
                Array.Copy(BitConverter.GetBytes((short)intValues[i].value), 0, output, cursor, 2);
                cursor += 2;
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(intValues[i].value), 0, output, cursor, 4);
                cursor += 4;
            }
        }

        for (int i = 0; i < stringLength; i++)
        {
            byte[] value = Encoding.UTF8.GetBytes(stringValues[i].value);
            ushort valueLength = (ushort)value.Length;
            Array.Copy(BitConverter.GetBytes(valueLength), 0, output, cursor, 2);
            Array.Copy(value, 0, output, cursor + 2, valueLength);
            cursor += (2 + valueLength);
        }

        return output;
    }
    /// <summary>
    /// Returns the number of bytes consumed from start, and sets error when the stored version
    /// differs from the registered default.
    /// </summary>
    public virtual int Deserialize(byte[] bytes, int start, out bool error)
    {
        int cursor = start;

        version = bytes[cursor];
        index = BitConverter.ToUInt16(bytes, cursor + 1);
        defaultValueId = BitConverter.ToUInt32(bytes, cursor + 3);
        cursor += 7;

        byte incomingVersion = version;
        // Setup fills every value with its default first, so values not read below keep their
        // defaults.
        Setup(defaultValueId, UGCExtraItemInfo.Defaults[defaultValueId]);

        int floatLength = floatValues == null ? 0 : floatValues.Length;
        int intLength = intValues == null ? 0 : intValues.Length;
        int stringLength = stringValues == null ? 0 : stringValues.Length;

        UGCExtraObjectInfo defaultInfo = UGCExtraItemInfo.Defaults[defaultValueId];
        if (incomingVersion != defaultInfo.version)
        {
            // The counts are passed by reference, so the resolver can change how many floats, ints
            // and strings are read from the data.
            UGCExtraItemInfo.ResolveVersionConflict(incomingVersion, defaultValueId, ref bytes, start, ref floatLength, ref intLength, ref stringLength);
            error = true;
        }
        else
            error = false;

        for (int i = 0; i < floatLength; i++)
        {
            float value = BitConverter.ToSingle(bytes, cursor);
            floatValues[i].value = value;
            cursor += 4;
        }

        // Each int is read at the width given by the default layout, so the layout must match the
        // one used when saving.
        for (int i = 0; i < intLength; i++)
        {
            if (intValues[i].byteLength == 1)
            {
                intValues[i].value = bytes[cursor];
                cursor++;
            }
            else if (intValues[i].byteLength == 2)
            {
                intValues[i].value = BitConverter.ToInt16(bytes, cursor);
                cursor += 2;
            }
            else
            {
                intValues[i].value = BitConverter.ToInt32(bytes, cursor);
                cursor += 4;
            }
        }

        for (int i = 0; i < stringLength; i++)
        {
            // Each string is a 2-byte length followed by that many UTF-8 bytes.
            int valueLength = BitConverter.ToUInt16(bytes, cursor);
            cursor += 2;
            byte[] valueBytes = new byte[valueLength];
            Array.Copy(bytes, cursor, valueBytes, 0, valueLength);

            stringValues[i].value = Encoding.UTF8.GetString(valueBytes);

            cursor += valueLength;
        }

        return cursor - start;
    }
}

/*
 * A weapon placed in the level editor, with four behaviour flags, helpers that copy settings from
 * another weapon, and a fixed-length byte record. Serialize writes a 2-byte id (left out when
 * noIndex is set), a 2-byte objectIndex, seven 4-byte floats for position and rotation, and one
 * flag byte: 33 bytes, or 31 without the id. Deserialize reads the same layout and returns the
 * byte count, so the caller can advance to the next record.
 */
using System;

[Serializable]
public class LevelEditorWeapon : LevelEditorObject
{
    public bool canBePickedUpByEnemies = true;
    public bool fixedInPlace = false;
    public bool unbreakable = false;
    public bool staticWeaponProp = false;

    public void CopyProperties(LevelEditorWeapon fromWeapon)
    {
        canBePickedUpByEnemies = fromWeapon.canBePickedUpByEnemies;
        fixedInPlace = fromWeapon.fixedInPlace;
        unbreakable = fromWeapon.unbreakable;
        staticWeaponProp = fromWeapon.staticWeaponProp;
    }

    public void CopyCustomProperties(LevelEditorWeapon fromWeapon)
    {
        // Runs only when defaults exist for this object index. It copies value by value, looping
        // over fromInfo's array lengths, so toInfo's arrays must be at least as long.
        uint defaultValueId = UGCExtraItemInfo.GetDefaultValueId(objectIndex);
        if (UGCExtraItemInfo.Defaults.ContainsKey(defaultValueId))
        {
            UGCExtraObjectInfo fromInfo = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(fromWeapon.id, fromWeapon.objectIndex);
            UGCExtraObjectInfo toInfo = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, objectIndex);
            for (int i = 0; i < fromInfo.floatValues.Length; i++)
            {
                toInfo.floatValues[i].value = fromInfo.floatValues[i].value;
            }
            for (int i = 0; i < fromInfo.intValues.Length; i++)
            {
                toInfo.intValues[i].value = fromInfo.intValues[i].value;
            }
            for (int i = 0; i < fromInfo.stringValues.Length; i++)
            {
                toInfo.stringValues[i].value = fromInfo.stringValues[i].value;
            }
        }
    }

    public override byte[] Serialize(bool noIndex)
    {
        byte[] bytes;
        int index;
        if (noIndex)
        {
            bytes = new byte[31];
            // The -2 shift moves every later field two bytes earlier, so without the id
            // objectIndex starts at 0 and the flag byte lands at 30, the last byte of 31.
            index = -2;
        }
        else
        {
            bytes = new byte[33];
            index = 0;
            // Takes only the first two bytes of id's encoding, matching the ToUInt16 read in
            // Deserialize.
            Array.Copy(BitConverter.GetBytes(id), 0, bytes, 0, 2);
        }

        Array.Copy(BitConverter.GetBytes(objectIndex), 0, bytes, 2 + index, 2);
        Array.Copy(BitConverter.GetBytes(positionX), 0, bytes, 4 + index, 4);
        Array.Copy(BitConverter.GetBytes(positionY), 0, bytes, 8 + index, 4);
        Array.Copy(BitConverter.GetBytes(positionZ), 0, bytes, 12 + index, 4);
        Array.Copy(BitConverter.GetBytes(rotationX), 0, bytes, 16 + index, 4);
        Array.Copy(BitConverter.GetBytes(rotationY), 0, bytes, 20 + index, 4);
        Array.Copy(BitConverter.GetBytes(rotationZ), 0, bytes, 24 + index, 4);
        Array.Copy(BitConverter.GetBytes(rotationW), 0, bytes, 28 + index, 4);
        // One bit per flag. For example, pickup allowed and unbreakable gives 1 | 4 = 5.
        byte flags = (byte)((canBePickedUpByEnemies ? 1 : 0) |
            (fixedInPlace ? 2 : 0) |
            (unbreakable ? 4 : 0) |
            (staticWeaponProp ? 8 : 0)
        );
        bytes[32 + index] = flags;
        return bytes;
    }

    public override int Deserialize(bool noIndex, byte[] bytes, int offset)
    {
        if (!noIndex)
        {
            id = BitConverter.ToUInt16(bytes, offset);
        }
        else
        {
            // Mirrors the -2 shift in Serialize, so offset + 2 points at objectIndex at the start
            // of the record.
            offset -= 2;
        }

        objectIndex = BitConverter.ToUInt16(bytes, offset + 2);
        positionX = BitConverter.ToSingle(bytes, offset + 4);
        positionY = BitConverter.ToSingle(bytes, offset + 8);
        positionZ = BitConverter.ToSingle(bytes, offset + 12);
        rotationX = BitConverter.ToSingle(bytes, offset + 16);
        rotationY = BitConverter.ToSingle(bytes, offset + 20);
        rotationZ = BitConverter.ToSingle(bytes, offset + 24);
        rotationW = BitConverter.ToSingle(bytes, offset + 28);
        // BitConverter uses the machine's byte order, so writer and reader must share it.
        byte flags = bytes[offset + 32];
        canBePickedUpByEnemies = (flags & 1) == 1;
        fixedInPlace = (flags & 2) == 2;
        unbreakable = (flags & 4) == 4;
        staticWeaponProp = (flags & 8) == 8;
        
        return noIndex ? 31 : 33;
    }
}

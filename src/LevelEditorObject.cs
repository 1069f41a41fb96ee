/*
 * Stores one placed level-editor object as plain fields (two ushort identifiers, a position and a
 * rotation) that Unity can serialize and that can also be packed into a fixed binary record. The
 * properties rebuild Vector3 and Quaternion values from the float fields and replace NaN
 * components, while the NonSerialized fields hold scene state that is never written. Serialize and
 * Deserialize share one layout with an optional two-byte id prefix, so both sides must pass the
 * same noIndex flag or every later field is read two bytes off.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelEditorObject
{
    public ushort objectIndex;

    public ushort id;

    public float positionX;

    public float positionY;

    public float positionZ;

    public float rotationX;

    public float rotationY;

    public float rotationZ;

    public float rotationW;
    
    [NonSerialized]
    public GameObject gameObject;

    [NonSerialized]
    public bool isParent;

    [NonSerialized]
    public bool isChild;

    [NonSerialized]
    public ushort parentID;

    /// <summary>
    /// The getter writes the replacement zeros back into the fields, so a NaN coordinate is
    /// repaired on its first read and stays 0 afterwards.
    /// </summary>
    public Vector3 position {
        get {
            if (float.IsNaN(positionX)) {
                positionX = 0f;
            }
            if (float.IsNaN(positionY)) {
                positionY = 0f;
            }
            if (float.IsNaN(positionZ)) {
                positionZ = 0f;
            }
            return new Vector3(positionX, positionY, positionZ);
        }
        set {
            if (float.IsNaN(value.x)) {
                value.x = 0f;
            }
            if (float.IsNaN(value.y)) {
                value.y = 0f;
            }
            if (float.IsNaN(value.z)) {
                value.z = 0f;
            }
            positionX = value.x;
            positionY = value.y;
            positionZ = value.z;
        }
    }

    /// <summary>
    /// NaN x, y and z become 0 and NaN w becomes 1, so an all-NaN rotation reads as the identity
    /// quaternion; the getter stores these repairs in the fields.
    /// </summary>
    public Quaternion rotation {
        get {
            if (float.IsNaN(rotationX)) {
                rotationX = 0f;
            }
            if (float.IsNaN(rotationY)) {
                rotationY = 0f;
            }
            if (float.IsNaN(rotationZ)) {
                rotationZ = 0f;
            }
            if (float.IsNaN(rotationW)) {
                rotationW = 1f;
            }
            return new Quaternion(rotationX, rotationY, rotationZ, rotationW);
        }
        set {
            if (float.IsNaN(value.x)) {
                value.x = 0f;
            }
            if (float.IsNaN(value.y)) {
                value.y = 0f;
            }
            if (float.IsNaN(value.z)) {
                value.z = 0f;
            }
            if (float.IsNaN(value.w)) {
                value.w = 1f;
            }
            rotationX = value.x;
            rotationY = value.y;
            rotationZ = value.z;
            rotationW = value.w;
        }
    }

    /// <summary>
    /// With the id, the record is id at bytes 0-1, objectIndex at 2-3, then seven floats at 4, 8,
    /// ... 28, for 32 bytes; with noIndex the id is dropped and every offset moves back 2, for 30
    /// bytes, in BitConverter's machine byte order.
    /// </summary>
    public virtual byte[] Serialize(bool noIndex) {
        byte[] data;
        int byteShift;
        if (noIndex) {
            data = new byte[30];
            byteShift = -2;
        } else {
            data = new byte[32];
            byteShift = 0;
            Array.Copy(BitConverter.GetBytes(id), 0, data, 0, 2);
        }
        Array.Copy(BitConverter.GetBytes(objectIndex), 0, data, 2 + byteShift, 2);
        Array.Copy(BitConverter.GetBytes(positionX), 0, data, 4 + byteShift, 4);
        Array.Copy(BitConverter.GetBytes(positionY), 0, data, 8 + byteShift, 4);
        Array.Copy(BitConverter.GetBytes(positionZ), 0, data, 12 + byteShift, 4);
        Array.Copy(BitConverter.GetBytes(rotationX), 0, data, 16 + byteShift, 4);
        Array.Copy(BitConverter.GetBytes(rotationY), 0, data, 20 + byteShift, 4);
        Array.Copy(BitConverter.GetBytes(rotationZ), 0, data, 24 + byteShift, 4);
        Array.Copy(BitConverter.GetBytes(rotationW), 0, data, 28 + byteShift, 4);
        return data;
    }

    /// <summary>
    /// Returns the bytes consumed so a caller can step through consecutive records; e.g. noIndex
    /// with offset 10 shifts offset to 8, reads objectIndex at 10 and rotationW at 36, and returns
    /// 30, so the next record starts at 40. With noIndex, id is left unchanged.
    /// </summary>
    public virtual int Deserialize(bool noIndex, byte[] bytes, int offset) {
        if (!noIndex) {
            id = BitConverter.ToUInt16(bytes, offset);
        } else {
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
        if (!noIndex) {
            return 32;
        }
        return 30;
    }
}

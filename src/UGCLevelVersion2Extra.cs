/*
 * Saves and loads a small set of level settings (a length, a build ID, the player texture and
 * three mode bytes) as a BinaryFormatter blob. Serializing writes the whole object. Deserializing
 * reads a fresh instance through a binder that accepts only this class, then copies its six fields
 * onto the current object.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

[Serializable]
public class UGCLevelVersion2Extra
{
    public ushort ugcLevelBytesLength;
    public ushort buildID;

    public byte playerTexture;

    public byte musicMode;
    public byte enemyTriggerMode;

    public byte levelEndMode;

    public byte[] SerializeToByteArray()
    {
        byte[] output = null;
        using (var stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, this);
            output = stream.ToArray();
            stream.Close();
        }
        return output;
    }
    public void DeserializeFromByteArray(byte version, byte[] byteArray)
    {
        try
        {
            using (var stream = new MemoryStream(byteArray))
            {
                // The binder rejects any other type name in the stream before an object of that
                // type is built, so a blob naming a different class throws here instead of
                // loading.
                UGCLevelVersion2Extra loaded = (UGCLevelVersion2Extra)new BinaryFormatter { Binder = new RestrictedBinder() }.Deserialize(stream);
                stream.Close();
                // Deserialize returns a new instance, so its fields are copied one by one to
                // update the object the caller already holds.
                this.ugcLevelBytesLength = loaded.ugcLevelBytesLength;
                this.buildID = loaded.buildID;
                this.playerTexture = loaded.playerTexture;
                this.musicMode = loaded.musicMode;
                this.enemyTriggerMode = loaded.enemyTriggerMode;
                this.levelEndMode = loaded.levelEndMode;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Failed to deserialize. " + ex.Message);
            throw;
        }
    }

    // Only the expected type may be read from level data
    private sealed class RestrictedBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(UGCLevelVersion2Extra).FullName)
            {
                return typeof(UGCLevelVersion2Extra);
            }
            throw new SerializationException("Unexpected type in level data: " + typeName);
        }
    }
}

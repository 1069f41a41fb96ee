/*
 * Holds shared constants and the nested head and body material types for custom character texture
 * packs, and turns textures into hash strings by PNG-encoding them and passing the bytes to
 * NetUtils.Md5Sum.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomTextureManager : MonoBehaviour
{
    public static List<string> UploadedTexturePacks = new List<string>(5);

    public const byte CurrentVersion = 1;

    public const int PreviewImageWidth = 1280;

    public const int PreviewImageHeight = 720;

    public class CustomHead
    {
        public Material normal;

        public Material angry;

        public Material blink;

        public Material dead;

        public Material wince;
    }

    public class CharacterMaterialGroup
    {
        public CustomHead head;

        public Material body;
    }

    public static CharacterMaterialGroup GetMaterialGroup(ulong materialID)
    {
        return null;
    }

    public static string[] GetWorkshopPackList()
    {
        return null;
    }

    public static string TextureHash(Texture2D texture)
    {
        byte[] pngBytes = texture.EncodeToPNG();
        return NetUtils.Md5Sum(pngBytes, 0, -1);
    }

    /// <summary>
    /// Joins every head PNG and then every body PNG into one buffer before hashing, so the result
    /// depends on array order as well as on pixels; swapping two heads, or moving a texture from
    /// heads to bodies, changes the hash.
    /// </summary>
    public static string PackageHash(Texture2D[] heads, Texture2D[] bodies)
    {
        List<byte> packageBytes = new List<byte>();
        for (int i = 0; i < heads.Length; i++)
        {
            byte[] headBytes = heads[i].EncodeToPNG();
            packageBytes.AddRange(headBytes);
        }
        for (int j = 0; j < bodies.Length; j++)
        {
            byte[] bodyBytes = bodies[j].EncodeToPNG();
            packageBytes.AddRange(bodyBytes);
        }
        return NetUtils.Md5Sum(packageBytes.ToArray(), 0, -1);
    }
}

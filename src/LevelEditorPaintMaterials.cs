/*
 * Holds the level editor's paint materials grouped by finish, plus combined arrays, icons and
 * index lists under the Auto-Filled header.
 */
using UnityEngine;

public class LevelEditorPaintMaterials : MonoBehaviour
{
    public Material[] matte;

    public Material[] glossy;

    public Material[] textured;

    public Material[] bumped;

    public Material[] translucent;

    [Header("Auto-Filled")]
    public Material[] all;
    
    public Material[] allAltForEditor;
    
    public Texture2D[] icons;

    public int[] indicesAll;

    public int[] indicesMatte;

    public int[] indicesGlossy;

    public int[] indicesTextured;

    public int[] indicesBumped;

    public int[] indicesTranslucent;
   
    /// <summary>
    /// Linear search by equality over all; a material that is not found also yields 0, the same
    /// result as a match at index 0.
    /// </summary>
    public int FindMaterialIndex(Material material) {
        int result = 0;
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i] == material)
            {
                result = i;
                break;
            }
        }
        return result;
    }
}

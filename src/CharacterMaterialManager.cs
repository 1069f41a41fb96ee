/*
 * Collects 1024-wide textures into one shared DXT5 Texture2DArray that is bound to a shared
 * material's _Textures property. AddTexture queues a texture and returns its slice index, and
 * BuildMaterials rebuilds the array from every queued texture. CleanUp destroys both assets and
 * resets the queue and indices. Callers add textures, assign CurrentMaterial1024, then build.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterMaterialManager {
    public static Texture2DArray CurrentTextureArray1024 = null;
    public static Material CurrentMaterial1024 = null;

    private static int CurrentTextureArray1024Index = 0;
    private static TextureFormat texFormat1024 = TextureFormat.DXT5;

    private static Dictionary<int, int> CurrentTexturesInUse1024 = new Dictionary<int, int>();
    private static List<Texture2D> texturesToAdd1024 = new List<Texture2D>();

    public static int AddTexture(Texture2D tex) {
        // Only the width is checked; any other width returns -1 and nothing is queued.
        if(tex.width != 1024) return -1;
        int outputIndex = -1;
        int texInstance = tex.GetInstanceID();
        // Deduplicates by instance ID: adding A, then B, then A again returns 0, 1, 0.
        if(CurrentTexturesInUse1024.TryGetValue(texInstance, out outputIndex)) {
            return outputIndex;
        }
        CurrentTexturesInUse1024[texInstance] = CurrentTextureArray1024Index;
        texturesToAdd1024.Add(tex);
        outputIndex = CurrentTextureArray1024Index;
        CurrentTextureArray1024Index++;
        return outputIndex;
    }

    public static void BuildMaterials() {
		if(CurrentTextureArray1024 != null)
		{
			Object.DestroyImmediate(CurrentTextureArray1024);
			CurrentTextureArray1024 = null;
		}
        int numTex = texturesToAdd1024.Count;
        // Rebuilds from the full queue each time, so slices keep the indices AddTexture returned;
        // no mipmaps are created.
        CurrentTextureArray1024 = new Texture2DArray(1024, 1024, numTex, texFormat1024, false);
        for(int i = 0; i < numTex; ++i) {
            // Copies mip 0 of each source into slice i; Graphics.CopyTexture needs the source to
            // match the array's 1024 size and DXT5 format.
            Graphics.CopyTexture(texturesToAdd1024[i], 0, 0, CurrentTextureArray1024, i, 0);
        }
        // CurrentMaterial1024 is used without a null check, so it must be set beforehand.
        CurrentMaterial1024.SetTexture("_Textures", CurrentTextureArray1024);
    }

    public static void CleanUp() {
        if(CurrentTextureArray1024 != null) {
            Object.DestroyImmediate(CurrentTextureArray1024);
            CurrentTextureArray1024 = null;
        }
        if(CurrentMaterial1024 != null) {
            Object.DestroyImmediate(CurrentMaterial1024);
            CurrentMaterial1024 = null;
        }
        texturesToAdd1024.Clear();
        CurrentTexturesInUse1024.Clear();
        // Resetting the counter makes indices start from 0 again after a cleanup.
        CurrentTextureArray1024Index = 0;
    }
}

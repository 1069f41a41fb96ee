// Stand-ins for small tool assets the game's scripts name: Mesh Baker (MB3_TextureBaker), a colour picker UI
// (ColorPicker), Easy Font (EasyFontUtilities) and TextureScale. Plain: the baker returns its list, the picker holds
// its colour, Easy Font builds an empty text mesh and an unlit material. TextureScale is real: it rescales a
// Texture2D's pixels in place (bilinear), since its callers save and show the result.
using System.Collections.Generic;
using UnityEngine;

public partial class MB3_TextureBaker : MonoBehaviour
{
    public List<GameObject> objectsToCombine = new List<GameObject>();
    public List<GameObject> GetObjectsToCombine() => objectsToCombine;
}

public partial class ColorPicker : MonoBehaviour
{
    public Color32 pickedColor;
    public CanvasGroup pickerGroup;
}

public static partial class EasyFontUtilities
{
    public static Vector3 CalcAnchorOffset(Mesh mesh, TextAnchor anchor) => Vector3.zero;

    public static Material CreateFontMaterial(bool zTest, bool doubleSided, bool depthWrite) => new Material(Shader.Find("Unlit/Color"));

    public static void UpdateMesh(ref Mesh mesh, string text, Color32 color)
    {
        if (mesh == null) mesh = new Mesh();
        mesh.Clear();
    }
}

public static partial class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight) => BilinearNonThreaded(texture, newWidth, newHeight);

    public static void BilinearNonThreaded(Texture2D texture, int newWidth, int newHeight)
    {
        if (texture == null || newWidth <= 0 || newHeight <= 0) return;
        int w = texture.width, h = texture.height;
        if (w == 0 || h == 0) { texture.Reinitialize(newWidth, newHeight); return; }
        Color[] source = texture.GetPixels();
        var target = new Color[newWidth * newHeight];
        float ratioX = newWidth > 1 ? (w - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (h - 1f) / (newHeight - 1f) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * ratioY;
            int y0 = Mathf.Min((int)fy, h - 1), y1 = Mathf.Min(y0 + 1, h - 1);
            float ty = fy - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * ratioX;
                int x0 = Mathf.Min((int)fx, w - 1), x1 = Mathf.Min(x0 + 1, w - 1);
                float tx = fx - x0;
                Color top = Color.LerpUnclamped(source[y0 * w + x0], source[y0 * w + x1], tx);
                Color bottom = Color.LerpUnclamped(source[y1 * w + x0], source[y1 * w + x1], tx);
                target[y * newWidth + x] = Color.LerpUnclamped(top, bottom, ty);
            }
        }
        texture.Reinitialize(newWidth, newHeight);
        texture.SetPixels(target);
        texture.Apply();
    }
}

namespace Excel
{
    // ExcelDataReader 2.x's namespace: the game's editor test script only imports it.
    internal static class ExcelPlaceholder { }
}

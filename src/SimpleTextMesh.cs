/*
 * Builds a text mesh through EasyFontUtilities and shows it with a generated material on this
 * object's MeshFilter and MeshRenderer, also in edit mode. FullUpdate rebuilds only when the text
 * or color changed or no mesh exists, then places and scales the vertices around the anchor. Start
 * calls it one frame after startup, and OnDisable destroys the mesh and material.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class SimpleTextMesh : MonoBehaviour
{
    [Multiline]
    public string text = "ABC";
    public Color32 color = new Color32(255, 255, 255, 255);
    public TextAnchor anchor;
    public float characterSize = 1;

    private string prevText;
    private Color32 prevColor = new Color32(0, 0, 0, 0);
    private Mesh mesh;

    private Material mat;

    private IEnumerator Start()
    {
        yield return null;
        FullUpdate();
    }

    void OnDisable()
    {
        // Destroyed Unity objects compare equal to null, so the next FullUpdate makes a new mesh
        // and material.
        DestroyImmediate(mesh);
        DestroyImmediate(mat);
    }

    public void FullUpdate()
    {
        if (UpdateMesh() && mesh != null)
        {
            UpdateMaterial();

            // The offset is applied first, then the scale with y negated: with characterSize 1, a
            // vertex at x 10 and offset x -5 lands at x 0.6.
            var scale = 0.12f * characterSize;

            var offset = EasyFontUtilities.CalcAnchorOffset(mesh, anchor);
            offset.y = -offset.y;

            var toOffsetCoodMatrix = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one);
            var changeSizeMatrix   = Matrix4x4.Scale(new Vector3(scale, -scale, scale));

            var vertices = mesh.vertices;
            var count    = vertices.Length;
            for (var i = 0; i < count; ++i)
                vertices[i] = (changeSizeMatrix*toOffsetCoodMatrix).MultiplyPoint(vertices[i]);

            mesh.vertices = vertices;
            mesh.RecalculateBounds();

            var meshFilter    = GetComponent<MeshFilter>();

            if (!meshFilter)
                meshFilter = gameObject.AddComponent<MeshFilter>();

            meshFilter.sharedMesh = mesh;
        }
    }

    void UpdateMaterial()
    {
        if (mat != null)
            return;
        
        mat = EasyFontUtilities.CreateFontMaterial(false, false, false);
        var meshRenderer = GetComponent<MeshRenderer>();

        if (!meshRenderer)
            meshRenderer = gameObject.AddComponent<MeshRenderer>();

        meshRenderer.sharedMaterial = mat;
    }

    bool UpdateMesh()
    {
        // A null mesh forces a rebuild even when the text and color match, which covers the first
        // call.
        if (text == prevText && color.Equals(prevColor) && mesh != null)
            return false;

        prevText  = text;
        prevColor = color;

        EasyFontUtilities.UpdateMesh(ref mesh, text, color);
        
        var meshFilter    = GetComponent<MeshFilter>();

        if (!meshFilter)
            meshFilter = gameObject.AddComponent<MeshFilter>();

        meshFilter.sharedMesh = mesh;

        return true;
    }
}

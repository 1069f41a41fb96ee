/*
 * Holds the pause menu backdrop's settings: its camera, sky, equator, ground and fog colours,
 * static scene objects and post-process volume. OnEnable fills in sceneObjects from a child named
 * "StaticScene" when none is assigned, and it fetches the volume from the camera. CopyMesh is a
 * static helper that builds a new Mesh. It copies vertices, three UV channels, normals, tangents,
 * colours and the triangles of each submesh, then recalculates bounds.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

// Has functions for setting the scene up.
public class PausedMenuScene : MonoBehaviour
{
    public Camera sceneCamera;
    public Color sceneSkyColour;
    public Color sceneEquatorColour;
    public Color sceneGroundColour;
    public Color fogColour;
    public GameObject sceneObjects;
    public PostProcessVolume postVolume;

    public Camera SceneCamera => sceneCamera;

    private void OnEnable ()
    {
        // The search runs only when nothing is assigned; if the child is missing, sceneObjects
        // stays null.
        if(!sceneObjects)
        {   
            // try and find the objects
            Transform objHolder = transform.Find("StaticScene");
            if(objHolder)
                sceneObjects = objHolder.gameObject;
        }

        // Replaces any assigned volume on every enable, and sceneCamera must be assigned or this
        // throws.
        postVolume = sceneCamera.GetComponent<PostProcessVolume>();
    }

    public static Mesh CopyMesh(Mesh original)
    {
        Mesh duplicateMesh = new Mesh();
        Vector3[] verts = new Vector3[original.vertices.Length];
        original.vertices.CopyTo(verts, 0);
        // Vertices are set first because Unity checks later attribute arrays against the vertex
        // count.
        duplicateMesh.vertices = verts;
        Vector2[] uv = new Vector2[original.uv.Length];
        original.uv.CopyTo(uv, 0);
        duplicateMesh.uv = uv;
        Vector2[] uv2 = new Vector2[original.uv2.Length];
        original.uv2.CopyTo(uv2, 0);
        duplicateMesh.uv2 = uv2;
        Vector2[] uv3 = new Vector2[original.uv3.Length];
        original.uv3.CopyTo(uv3, 0);
        duplicateMesh.uv3 = uv3;
        Vector3[] norms = new Vector3[original.normals.Length];                
        original.normals.CopyTo(norms, 0);
        duplicateMesh.normals = norms;
        Vector4[] tangs = new Vector4[original.tangents.Length];
        original.tangents.CopyTo(tangs, 0);
        duplicateMesh.tangents = tangs;
        Color[] colours = new Color[original.colors.Length];
        original.colors.CopyTo(colours, 0);
        duplicateMesh.colors = colours;

        // The submesh count is set before SetTriangles so that each submesh index exists.
        duplicateMesh.subMeshCount = original.subMeshCount;
        for (int i = 0; i < original.subMeshCount; i++)
        {
            int[] tris = original.GetTriangles(i);   
            int[] duplicateTris = new int[tris.Length]; 
            tris.CopyTo(duplicateTris, 0);
            duplicateMesh.SetTriangles(tris, i);
        }

        // Bounds are computed from the copied vertices.
        duplicateMesh.RecalculateBounds();
        return duplicateMesh;
    }
}

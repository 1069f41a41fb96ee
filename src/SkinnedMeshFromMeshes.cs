/*
 * Holds a list of MeshFilters along with a name and options for colour, uv2 and ignoring the
 * vertices of the first mesh. The Find MeshFilters context-menu command fills the list.
 */
using UnityEngine;


public class SkinnedMeshFromMeshes : MonoBehaviour
{
    public MeshFilter[] meshFilters;
    public Transform meshRoot;
    public string newMeshName = "CombinedSkinned";
    public bool colour;
    public bool uv2;
    public bool ignoreMesh0Verts;

    [ContextMenu("Find MeshFilters")]
    public void FindMeshFilters()
    {
        // By default this skips inactive children, and it includes a MeshFilter on this object
        // itself.
        meshFilters = GetComponentsInChildren<MeshFilter>();
    }


}

/*
 * Editor helper whose context-menu command turns a Unity OffMeshLink on the same object into a
 * Pathfinding NodeLink2. Awake logs an error whenever an instance is loaded.
 */
using UnityEngine;

public class NavLinkCopy : MonoBehaviour
{


    void Awake()
    {
        Debug.LogError("NAV LINK COPY");
    }

    [ContextMenu("Replace with NodeLink2")]
    void ReplaceWithNodeLink2()
    {
        UnityEngine.AI.OffMeshLink unityNavLink = GetComponent<UnityEngine.AI.OffMeshLink>();
        if (unityNavLink)
        {
            // The NodeLink2 goes on the link's start object, not this one. Its end is taken from
            // the link's end transform, and it is one-way exactly when the link is not
            // bidirectional.
            Pathfinding.NodeLink2 nodeLink = unityNavLink.startTransform.gameObject.AddComponent<Pathfinding.NodeLink2>();
            nodeLink.end = unityNavLink.endTransform;
            nodeLink.oneWay = !unityNavLink.biDirectional;

            // Destroy is deferred and meant for play mode. In edit mode DestroyImmediate is needed
            // for the components to actually be removed.
            if (Application.isPlaying)
            {
                Destroy(unityNavLink);
                Destroy(this);
            }
            else
            {
                DestroyImmediate(unityNavLink);
                DestroyImmediate(this);
            }
        }
    }
}

/*
 * A room is a trigger box that holds a list of ObjectVisibility objects and the portals leading
 * out of it. It registers with PortalCullingManager while enabled and adds itself to CurrentRooms
 * while the tracked collider is inside. During a frame, ShowRoom marks the room visible and tests
 * its portals against the incoming frustum, recursing into neighbours. UpdateVisibility then
 * pushes any change since last frame to the contained objects, one Show call each, and resets the
 * per-frame state.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class PortalCullingRoom : MonoBehaviour
{
    public List<PortalCullingPortal> portals = new List<PortalCullingPortal>();

    public List<ObjectVisibility> containedObjects = new List<ObjectVisibility>();

    /// <summary>
    /// Frustum objects the room has been shown through this frame, compared by reference; cleared
    /// in UpdateVisibility.
    /// </summary>
    private List<PortalCullingFrustum> frustumsThisFrame = new List<PortalCullingFrustum>();

    private int id;

    [System.NonSerialized]
    public Bounds roomBounds;

    /// <summary>
    /// Set by ShowRoom during the frame's flood and reset to false in UpdateVisibility, so a room
    /// that is not reached in a frame counts as hidden.
    /// </summary>
    [System.NonSerialized]
    public bool visible;

    private bool visibleLastFrame;
    
    [System.NonSerialized]
    public bool isPrimaryCurrentRoom;

    [System.NonSerialized]
    public bool isCurrentRoom;

    [System.NonSerialized]
    public BoxCollider boxCollider;

    private bool forceThisFrame;

    /// <summary>
    /// Whether this room is in CurrentRooms; guards against adding it twice or removing it when it
    /// was never added.
    /// </summary>
    private bool hasAddedSelf;

    /// <summary>
    /// Number of tracked colliders currently inside the room trigger: [0] the player's while alive,
    /// [1] the camera's while dead.
    /// </summary>
    private int[] trackedCollidersInside = new int[2];

    private void OnEnable()
    {
        boxCollider = GetComponent<BoxCollider>();
        boxCollider.isTrigger = true;
        UpdateBounds();

        id = PortalCullingManager.AddRoom(this);
    }

    private void OnDisable()
    {
        PortalCullingManager.RemoveRoom(this);
    }

    private void OnDestroy()
    {
        ClearReferences();
    }

    public void ClearReferences()
    {
        int length = portals.Count;
        for (int i = 0; i < length; i++)
        {
            if (portals[i])
            {
                portals[i].ClearReferences();
            }
        }

        portals.Clear();
        frustumsThisFrame.Clear();
        containedObjects.Clear();

        boxCollider = null;
    }

    public void UpdateBounds()
    {
        roomBounds = boxCollider.bounds;
    }

    public void AddObjects(ObjectVisibility[] objectVisibilities)
    {
        containedObjects.AddRange(objectVisibilities);
    }

    /// <summary>
    /// Adds one referencer per contained object, but only if the room was not visible last frame.
    /// </summary>
    public void Show()
    {
        if (visibleLastFrame)
        {
            return;
        }

        // Force show
        int length = containedObjects.Count;

        for (int i = 0; i < length; i++)
        {
            containedObjects[i].Show(true);
        }
    }

    /// <summary>
    /// Current rooms are always tested with the main camera frustum, whatever frustum came in.
    /// Showing through a frustum already in the list returns at once. Hiding does nothing here,
    /// since a room is hidden just by not being reached before UpdateVisibility.
    /// </summary>
    public void ShowRoom(bool show, PortalCullingRoom fromRoom, PortalCullingFrustum checkFrustum)
    {
        if (show)
        {
            if (isCurrentRoom)
            {
                checkFrustum = PortalCullingManager.mainCameraFrustum;
            }

            // Skip if already been shown from this frustum
            if (frustumsThisFrame.Contains(checkFrustum) == true)
            {
                return;
            }
            frustumsThisFrame.Add(checkFrustum);

            CheckPortalVisibility(fromRoom, checkFrustum);
            visible = show;
        }
    }

    public void CheckPortalVisibility(PortalCullingRoom fromRoom, PortalCullingFrustum frustum)
    {
        int length = portals.Count;
        for (int i = 0; i < length; i++)
        {
            if (portals[i].connectedRooms.Count == 0)
            {
                continue;
            }

            if (portals[i].connectedRooms.Count == 1 && portals[i].connectedRooms[0] == fromRoom)
            {
                continue;
            }

            // A camera inside the portal cube may not have the portal in view, so such portals
            // always pass; other portals pass when their cube touches the frustum.
            if (portals[i].portalBounds.Contains(PortalCullingManager.MainCameraPosition))
            {
                portals[i].ShowConnectedRooms(true, fromRoom, this, frustum);
            }
            else if (GeometryUtility.TestPlanesAABB(frustum.planes, portals[i].portalBounds))// Bounds inside frustum planes
            {
                portals[i].ShowConnectedRooms(true, fromRoom, this, frustum);
            }
            else
            {
                portals[i].ShowConnectedRooms(false, fromRoom, this, frustum);
            }
        }
    }

    // Show/Hide/Disable/Enable any objects in this room
    public void UpdateVisibility()
    {
        UpdateVisibility(forceThisFrame);
    }

    public void UpdateVisibility(bool forceUpdate)
    {
        // Each object gets exactly one Show call per change of the room's state, which keeps its
        // counter balanced. Example: an object listed in rooms A and B reaches 2 when both are
        // visible and stays shown at 1 after A hides.
        if (isCurrentRoom == false)
        {
            bool showHide = visibleLastFrame != visible;
            int length = containedObjects.Count;

            // Visible room
            if (visible)
            {
                for (int i = 0; i < length; i++)
                {
                    ObjectVisibility thisObj = containedObjects[i];

                    if (showHide)
                    {
                        thisObj.Show(true);
                    }
                }
            }
            else
            {
                // Invisible
                for (int i = 0; i < length; i++)
                {
                    ObjectVisibility thisObj = containedObjects[i];

                    if (showHide)
                    {
                        thisObj.Show(false);
                    }
                }
            }
        }
        else
        {
            // Always visible room (current rooms)
            if (visibleLastFrame != visible)
            {
                int length = containedObjects.Count;

                for (int i = 0; i < length; i++)
                {
                    containedObjects[i].Show(visible);
                }
            }
        }

        // Finish
        visibleLastFrame = visible;
        // Cleared so that next frame's flood must reach the room again for it to stay visible.
        visible = false;
        forceThisFrame = false;

        frustumsThisFrame.Clear();
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        if ((!GameManager.IsDead && otherCollider.GetComponent<PTTRPlayer>()) || (GameManager.IsDead && otherCollider.GetComponent<PTTRCamera>()))
        {
            int kind = GameManager.IsDead ? 1 : 0;
            // If the room is not yet in CurrentRooms, the count restarts at 1 and any leftover
            // count is discarded.
            trackedCollidersInside[kind] = hasAddedSelf ? trackedCollidersInside[kind] + 1 : 1;

            if (hasAddedSelf)
            {
                return;
            }

            PortalCullingManager.CurrentRooms.Add(this);
            hasAddedSelf = true;
        }
    }

    private void OnTriggerExit(Collider otherCollider)
    {
        if (!hasAddedSelf)
        {
            return;
        }

        if ((!GameManager.IsDead && otherCollider.GetComponent<PTTRPlayer>()) || (GameManager.IsDead && otherCollider.GetComponent<PTTRCamera>()))
        {
            int kind = GameManager.IsDead ? 1 : 0;
            // The room leaves CurrentRooms only when the last tracked collider of the current kind
            // exits. Example: two colliders entering give 2, and the first exit leaves 1.
            if (--trackedCollidersInside[kind] > 0)
            {
                return;
            }

            trackedCollidersInside[kind] = 0;
            PortalCullingManager.CurrentRooms.Remove(this);
            hasAddedSelf = false;
        }
    }
}

/*
 * Drives portal culling once per frame. Rooms register themselves in a static list and add
 * themselves to CurrentRooms while the tracked player or camera is inside their trigger.
 * LateUpdate first picks the current rooms, falling back to the most recent one when there are
 * none, and marks them. It then takes the main camera frustum and calls ShowRoom on each current
 * room, which floods visibility through portals into neighbouring rooms. Finally it has every
 * registered room apply and reset its visible flag, and unmarks the current rooms.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortalCullingManager : MonoBehaviour
{
    public static List<PortalCullingRoom> rooms = new List<PortalCullingRoom>();

    /// <summary>
    /// Rooms whose trigger holds the tracked collider, kept up to date by PortalCullingRoom's
    /// trigger callbacks; more than one entry means the camera is where room volumes overlap.
    /// </summary>
    public static List<PortalCullingRoom> CurrentRooms = new List<PortalCullingRoom>(4);

    public static PortalCullingFrustum mainCameraFrustum = new PortalCullingFrustum();

    public static Vector3 MainCameraPosition = new Vector3();

    /// <summary>
    /// Last room that was the only current room; used as the fallback when the camera is inside no
    /// room trigger.
    /// </summary>
    public PortalCullingRoom mostRecentRoom;

    private static int nextID = 1;

    public static bool SkipCulling = false;

    /// <summary>
    /// Returns -1 for a room that is already registered; otherwise ids run 1, 2, 3 in registration
    /// order and are not reused after RemoveRoom.
    /// </summary>
    public static int AddRoom(PortalCullingRoom room)
    {
        if (rooms.Contains(room))
        {
            return -1;
        }

        rooms.Add(room);
        nextID++;
        return nextID - 1;
    }

    public static void RemoveRoom(PortalCullingRoom room)
    {
        if (!rooms.Contains(room))
        {
            return;
        }

        rooms.Remove(room);
    }

    /// <summary>
    /// The lists are static and outlive this component, so they are emptied here and each room
    /// drops its portal links.
    /// </summary>
    private void OnDestroy()
    {
        int length = rooms.Count;
        for (int i = 0; i < length; i++)
        {
            if (rooms[i] != null)
            {
                rooms[i].ClearReferences();
            }

            rooms[i] = null;
        }
        rooms.Clear();

        length = CurrentRooms.Count;
        for (int i = 0; i < length; i++)
        {
            if (CurrentRooms[i] != null)
            {
                CurrentRooms[i].ClearReferences();
            }

            CurrentRooms[i] = null;
        }
        CurrentRooms.Clear();
    }

    private void LateUpdate()
    {
        if (SkipCulling)
        {
            return;
        }

        Camera lookCamera = Camera.main;

        if (!lookCamera)
        {
            return;
        }

        // Get the camera position
        MainCameraPosition = lookCamera.transform.position;

        // Find the current room(s) the camera is in
        int currentRoomsCount = CurrentRooms.Count;

        // Keep to the same room while no rooms are in the current rooms list (e.g stepped out of a doorway)
        bool usingTemporaryRoom = false;
        PortalCullingRoom temporaryRoom = null;

        // With no current room, the code looks at rooms connected through the last room's portals
        // and uses one whose box collider bounds contain the camera; failing that, it uses the
        // last room itself. The chosen room is added for this frame only and removed at the end.
        if (currentRoomsCount == 0)
        {
            if (mostRecentRoom != null)
            {
                usingTemporaryRoom = true;

                // Attempt to step into another room within one of the portals
                bool foundNewRoom = false;

                int portalsCount = mostRecentRoom.portals == null ? 0 : mostRecentRoom.portals.Count;
                for (int i = 0; i < portalsCount; i++)
                {
                    PortalCullingPortal portal = mostRecentRoom.portals[i];

                    // Skip if invalid
                    if (portal == null)
                    {
                        continue;
                    }

                    // Find other room
                    int connnectedRoomsCount = portal.connectedRooms.Count;
                    for (int j = 0; j < connnectedRoomsCount; j++)
                    {
                        if (mostRecentRoom == portal.connectedRooms[j])
                        {
                            continue;
                        }

                        if (portal.connectedRooms[j].boxCollider)
                        {
                            if (portal.connectedRooms[j].boxCollider.bounds.Contains(MainCameraPosition))
                            {
                                foundNewRoom = true;
                                temporaryRoom = portal.connectedRooms[j];
                                break;
                            }
                        }
                    }

                    if (foundNewRoom)
                    {
                        break;
                    }
                }

                // Default to the room the camera was previously in
                if (!foundNewRoom)
                {
                    temporaryRoom = mostRecentRoom;
                }

                CurrentRooms.Add(temporaryRoom);
                currentRoomsCount = 1;
            }
            else
            {
                return;
            }
        }
        else if (currentRoomsCount == 1)
        {
            mostRecentRoom = CurrentRooms[0];
        }

        // Set current rooms
        for (int i = 0; i < currentRoomsCount; i++)
        {
            CurrentRooms[i].isCurrentRoom = true;
        }

        // Get the camera frustum
        UU.Geometry.GetCameraFrustumPlanes(Camera.main, ref mainCameraFrustum.planes);

        // Current rooms will be shown from the main camera frustum only
        for (int i = 0; i < currentRoomsCount; i++)
        {
            // A current room already reached through another current room's portals has been
            // handled with the main frustum, because ShowRoom swaps that frustum in for current
            // rooms, so it is skipped.
            if (CurrentRooms[i].visible)
            {
                continue;
            }

            // isPrimaryCurrentRoom stops portals from flooding back into the room being expanded.
            CurrentRooms[i].isPrimaryCurrentRoom = true;
            CurrentRooms[i].ShowRoom(true, null, mainCameraFrustum);
            CurrentRooms[i].isPrimaryCurrentRoom = false;
        }

        // This must run while isCurrentRoom is still set, because rooms take a separate branch for
        // current rooms.
        UpdateRoomVisibilities();

        // Unset current rooms
        for (int i = 0; i < currentRoomsCount; i++)
        {
            CurrentRooms[i].isCurrentRoom = false;
        }

        if (usingTemporaryRoom)
        {
            usingTemporaryRoom = false;
            CurrentRooms.Remove(temporaryRoom);
        }
    }

    private void UpdateRoomVisibilities()
    {
        int length = rooms.Count;

        for (int i = 0; i < length; i++)
        {
            rooms[i].UpdateVisibility();
        }
    }
}

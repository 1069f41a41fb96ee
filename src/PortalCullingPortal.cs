/*
 * A portal joins rooms and limits what part of the view passes through it. UpdateBounds turns its
 * box collider, or the serialized radius, into a cube around the portal. Rooms test that cube
 * against their frustum; when it passes, ShowConnectedRooms builds a narrowed frustum from the
 * camera through the portal edges and hands it to each connected room's ShowRoom. The portal owns
 * that frustum object and reuses it on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortalCullingPortal : MonoBehaviour
{
    /// <summary>
    /// Half-width of the portal square; UpdateBounds overwrites it when a BoxCollider is present.
    /// </summary>
    public float radius = 1f;

    public bool dontDrawDebugFrustum;

    public List<PortalCullingRoom> connectedRooms = new List<PortalCullingRoom>();

    [System.NonSerialized]
    public Bounds portalBounds;

    [System.NonSerialized]
    public Collider portalCollision;

    [System.NonSerialized]
    public Transform thisTransform;

    private PortalCullingFrustum portalFrustum = new PortalCullingFrustum();

    private void OnEnable()
    {
        // Assigned before UpdateBounds, which reads its position.
        thisTransform = GetComponent<Transform>();
        portalCollision = GetComponent<BoxCollider>();
        UpdateBounds();
    }

    private void OnDestroy()
    {
        ClearReferences();
    }

    public void ClearReferences()
    {
        connectedRooms.Clear();
        portalFrustum = null;
        portalCollision = null;
        thisTransform = null;
        portalFrustum = null;
    }

    public void UpdateBounds()
    {
        portalCollision = GetComponent<BoxCollider>();

        // The collider is enabled before reading because Unity reports empty bounds for a disabled
        // collider, and it is left disabled afterward. Example: extents (1, 1.5, 0.1) give a
        // radius of about 1.81 and a cube about 3.61 wide.
        if (portalCollision)
        {
            portalCollision.enabled = true;
            portalCollision.isTrigger = true;

            portalBounds = portalCollision.bounds;

            radius = portalBounds.extents.magnitude;
            portalBounds = new Bounds(thisTransform.position, new Vector3(radius * 2, radius * 2, radius * 2));

            portalCollision.enabled = false;
        }
        else
        {
            portalBounds = new Bounds(thisTransform.position, new Vector3(radius * 2, radius * 2, radius * 2));
        }
    }

    public void ShowConnectedRooms(bool show, PortalCullingRoom fromRoom, PortalCullingRoom thisRoom, PortalCullingFrustum parentFrustum)
    {
        bool updatedFrustum = false;
        int length = connectedRooms.Count;
        for (int i = 0; i < length; i++)
        {
            // The flood does not revisit the room it came from or the current room being expanded;
            // together with each room's per-frame frustum list, this ends the recursion.
            if (connectedRooms[i].isPrimaryCurrentRoom || connectedRooms[i] == fromRoom)
            {
                continue;
            }

            // The frustum is built at most once per call and only when showing, since ShowRoom
            // ignores show false.
            if (show && updatedFrustum == false)
            {
                updatedFrustum = true;

                // With the camera inside the portal cube, narrowing to the portal edges would clip
                // the view, so the full camera frustum is copied instead.
                if (portalBounds.Contains(PortalCullingManager.MainCameraPosition))
                {
                    UU.Geometry.CopyFrustumPlanes(ref PortalCullingManager.mainCameraFrustum.planes, ref portalFrustum.planes);
                }
                else // Calculate a new frustum from this portal
                {
                    UpdatePortalFrustum(parentFrustum);
                }
            }

            connectedRooms[i].ShowRoom(show, thisRoom, portalFrustum);
        }
    }

    /// <summary>
    /// Planes 0 to 3 (left, right, bottom, top) are built from the camera position and the portal's
    /// edge points at radius along its right and up axes. If an edge point is on the positive side
    /// of the parent's matching plane, that side gets a new plane through the camera and the edge.
    /// Otherwise the parent's plane is kept, so the result stays within the parent on that side.
    /// Set3Points faces the plane by point order, so swapping two points flips it.
    /// </summary>
    private void UpdatePortalFrustum(PortalCullingFrustum parentFrustum)
    {
        Camera lookCamera = Camera.main;

        Vector3 cameraPosition = lookCamera.transform.position;

        Vector3 forward = thisTransform.forward;
        Vector3 right = thisTransform.right;
        Vector3 up = thisTransform.up;

        Vector3 portalCenterNear = thisTransform.position;

        Vector3 portalLeftNear = portalCenterNear + (right * -radius);
        Vector3 portalRightNear = portalCenterNear + (right * radius);
        Vector3 portalBottomNear = portalCenterNear + (up * -radius);
        Vector3 portalTopNear = portalCenterNear + (up * radius);

        // Left
        if (parentFrustum.planes[0].GetSide(portalLeftNear))
        {
            portalFrustum.planes[0].Set3Points(cameraPosition, portalLeftNear + (up * radius), portalLeftNear);
        }
        else
        {
            portalFrustum.planes[0].distance = parentFrustum.planes[0].distance;
            portalFrustum.planes[0].normal = parentFrustum.planes[0].normal;
        }

        // Right
        if (parentFrustum.planes[1].GetSide(portalRightNear))
        {
            portalFrustum.planes[1].Set3Points(cameraPosition, portalRightNear, portalRightNear + (up * radius));
        }
        else
        {
            portalFrustum.planes[1].distance = parentFrustum.planes[1].distance;
            portalFrustum.planes[1].normal = parentFrustum.planes[1].normal;
        }

        // Bottom
        if (parentFrustum.planes[2].GetSide(portalBottomNear))
        {
            portalFrustum.planes[2].Set3Points(cameraPosition, portalBottomNear, portalBottomNear + (right * radius));
        }
        else
        {
            portalFrustum.planes[2].distance = parentFrustum.planes[2].distance;
            portalFrustum.planes[2].normal = parentFrustum.planes[2].normal;
        }

        // Top
        if (parentFrustum.planes[3].GetSide(portalTopNear))
        {
            portalFrustum.planes[3].Set3Points(cameraPosition, portalTopNear + (right * radius), portalTopNear);
        }
        else
        {
            portalFrustum.planes[3].distance = parentFrustum.planes[3].distance;
            portalFrustum.planes[3].normal = parentFrustum.planes[3].normal;
        }

        // Near clip plane
        portalFrustum.planes[4].SetNormalAndPosition(forward, portalCenterNear);

        // Last plane is copied from the parent frustum
        portalFrustum.planes[5].distance = parentFrustum.planes[5].distance;
        portalFrustum.planes[5].normal = parentFrustum.planes[5].normal;
    }
}

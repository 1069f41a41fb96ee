/*
 * Holds six culling planes; the second constructor stores the given array itself.
 */
using UnityEngine;

public class PortalCullingFrustum
{
    public Plane[] planes;

    public PortalCullingFrustum()
    {
        planes = new Plane[6];
    }

    public PortalCullingFrustum(Plane[] planes)
    {
        this.planes = planes;
    }
}

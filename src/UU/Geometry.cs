/*
 * Plane geometry helpers for frustum work, built on Unity's Plane convention dot(normal, x) +
 * distance = 0. They test axis-aligned boxes against planes, copy plane arrays, and build a
 * six-plane camera frustum from the camera's transform and perspective settings. They also
 * intersect three planes, which Debugging uses to find frustum corners.
 */
using UnityEngine;

namespace UU
{
    public class Geometry
    {
        /// <summary>
        /// Projects the box's extents onto the plane normal to get radius r, then compares it with
        /// the centre's distance s from the plane. For example, a box centred at the origin with
        /// extents (1,1,1) and the plane y = 0.5 (normal (0,1,0), distance -0.5) gives r = 1 and s
        /// = 0.5, so the result is true.
        /// </summary>
        public static bool BoundPlaneIntersection(Bounds b, Plane p)
        {
            Vector3 center = b.center;
            Vector3 extents = b.extents;
            float r = extents.x * Mathf.Abs(p.normal.x)
                    + extents.y * Mathf.Abs(p.normal.y)
                    + extents.z * Mathf.Abs(p.normal.z);
            float s = Mathf.Abs(Vector3.Dot(p.normal, center) + p.distance);
            return s <= r;
        }

        /// <summary>
        /// Returns true as soon as any plane cuts the box, and false for an empty array. A box
        /// lying wholly on one side of every plane also returns false, whether it is inside or
        /// outside.
        /// </summary>
        public static bool BoundPlanesIntersection(Bounds b, Plane[] ps)
        {
            Vector3 center = b.center;
            Vector3 extents = b.extents;
            var len = ps.Length;
            for (int i = 0; i < len; i++)
            {
                Plane p = ps[i];
                float r = extents.x * Mathf.Abs(p.normal.x)
                        + extents.y * Mathf.Abs(p.normal.y)
                        + extents.z * Mathf.Abs(p.normal.z);
                float s = Mathf.Abs(Vector3.Dot(p.normal, center) + p.distance);
                if (s <= r)
                {
                    return true;
                }
            }
            return false;
        }

        public static void GetCameraFrustumPlanesB(Camera cam, ref Plane[] planes)
        {
        }

        /// <summary>
        /// Both arrays need at least six elements. Plane is a struct, so each element is updated in
        /// place and the two arrays stay independent.
        /// </summary>
        public static void CopyFrustumPlanes(ref Plane[] copyPlanes, ref Plane[] pastePlanes)
        {
            pastePlanes[0].distance = copyPlanes[0].distance;
            pastePlanes[0].normal = copyPlanes[0].normal;
            pastePlanes[1].distance = copyPlanes[1].distance;
            pastePlanes[1].normal = copyPlanes[1].normal;
            pastePlanes[2].distance = copyPlanes[2].distance;
            pastePlanes[2].normal = copyPlanes[2].normal;
            pastePlanes[3].distance = copyPlanes[3].distance;
            pastePlanes[3].normal = copyPlanes[3].normal;
            pastePlanes[4].distance = copyPlanes[4].distance;
            pastePlanes[4].normal = copyPlanes[4].normal;
            pastePlanes[5].distance = copyPlanes[5].distance;
            pastePlanes[5].normal = copyPlanes[5].normal;
        }

        public static void GetCameraFrustumPlanes(Camera cam, ref Plane[] planes)
        {
            // CAMERA SETTINGS
            Transform t = cam.transform;
            Vector3 camPos = t.position;
            Vector3 camUp = t.up;
            Vector3 camFwd = t.forward;
            Vector3 camRight = t.right;
            float nearZ = cam.nearClipPlane;
            float farZ = cam.farClipPlane;
            // This is the tangent of half the vertical field of view. With a 60° view and a near
            // clip of 0.3, nh is about 0.173, and with a 16:9 aspect nw is about 0.308.
            float n2rad = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nh = n2rad * nearZ;
            float nw = nh * cam.aspect;

            // The Center of the Near Clip Plane
            Vector3 np = camPos + camFwd * nearZ;
            Vector3 fp = camPos + camFwd * farZ;
            Vector3 npL = np + camRight * -nw;
            Vector3 npR = np + camRight * nw;
            // npU lies below the near-plane centre and npD lies above it, because of the opposite
            // signs on camUp.
            Vector3 npU = np + camUp * -nh;
            Vector3 npD = np + camUp * nh;
            
            var norm1 = Vector3.Cross(camUp, (npL - camPos).normalized);  // L
            var norm2 = -Vector3.Cross(camUp, (npR - camPos).normalized);
            var norm3 = Vector3.Cross(camRight, (npD - camPos).normalized);
            var norm4 = -Vector3.Cross(camRight, (npU - camPos).normalized);  
            planes[0].SetNormalAndPosition(norm1, npL);
            planes[1].SetNormalAndPosition(norm2, npR);
            // Index 2 receives the plane through npU and index 3 the plane through npD.
            // Debugging.DrawFrustumPlanes depends on this order.
            planes[2].SetNormalAndPosition(norm4, npU);
            planes[3].SetNormalAndPosition(norm3, npD);
            // Near and far normals both face into the slab between the clip planes.
            planes[4].SetNormalAndPosition(camFwd, np);
            planes[5].SetNormalAndPosition(-camFwd, fp);
        }

        public static Vector3 Plane3Intersect(Plane p1, Plane p2, Plane p3)
        { //get the intersection point of three planes
            // This is the standard three-plane intersection. The denominator is zero when the
            // normals are not independent, for example with two parallel planes, and the result is
            // then infinite or NaN.
            return (-p1.distance * Vector3.Cross(p2.normal, p3.normal) +
                    -p2.distance * Vector3.Cross(p3.normal, p1.normal) +
                    -p3.distance * Vector3.Cross(p1.normal, p2.normal)) /
                   (Vector3.Dot(p1.normal, Vector3.Cross(p2.normal, p3.normal)));
        }
    }
}

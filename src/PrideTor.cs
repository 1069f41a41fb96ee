using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;

public class PrideTor
{
    public const float Tau = 6.2831855f;
    /// <summary>
    /// 1/1024. ByteToKBit is 8/1024, ByteToMB is 1/1048576 and ByteToMBit is 8/1048576.
    /// </summary>
    public const float ByteToKB = 0.0009765625f;
    public const float ByteToKBit = 0.0078125f;
    public const float ByteToMB = 9.536743E-07f;
    public const float ByteToMBit = 7.6293945E-06f;
    public const int MBToByte = 1048576;
    public const float OneThird = 0.33333334f;
    public const float OneThirdRecip = 3f;

    /// <summary>
    /// Example: 5,242,880 bytes gives "5.00" with the default format.
    /// </summary>
    public static string ByteToMBString(long bytes, string format = "0.00")
    {
        float megaBytes = bytes * ByteToMB;

        return megaBytes.ToString(format);
    }

    public static float Difference(float a, float b)
    {
        return Mathf.Abs(a - b);
    }

    /// <summary>
    /// The y difference is ignored, so points stacked vertically have a distance of 0.
    /// </summary>
    public static float DistanceXZSqr(Vector3 positionA, Vector3 positionB)
    {
        Vector3 d = positionA - positionB;

        float distanceSqr = d.x * d.x + d.z * d.z;

        return distanceSqr;
    }

    public static float DistanceXZ(Vector3 positionA, Vector3 positionB)
    {
        return Mathf.Sqrt(DistanceXZSqr(positionA, positionB));
    }

    public static float DistanceXZSqr(float aX, float aZ, float bX, float bZ)
    {
        float dX = aX - bX;
        float dZ = aZ - bZ;

        float distanceSqr = dX * dX + dZ * dZ;

        return distanceSqr;
    }

    /// <summary>
    /// a needs at least three elements. Only indices 0 to 2 are read.
    /// </summary>
    public static float DistanceSqr(float[] a, float bX, float bY, float bZ)
    {
        float dX = a[0] - bX;
        float dY = a[1] - bY;
        float dZ = a[2] - bZ;

        float distanceSqr = dX * dX + dY * dY + dZ * dZ;

        return distanceSqr;
    }

    public static float DistanceSqr(float[] a, Vector3 b)
    {
        float dX = a[0] - b.x;
        float dY = a[1] - b.y;
        float dZ = a[2] - b.z;

        float distanceSqr = dX * dX + dY * dY + dZ * dZ;

        return distanceSqr;
    }

    public static float DistanceSqr(Vector3 a, float bX, float bY, float bZ)
    {
        float dX = a.x - bX;
        float dY = a.y - bY;
        float dZ = a.z - bZ;

        float distanceSqr = dX * dX + dY * dY + dZ * dZ;

        return distanceSqr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DistanceSqr(Vector3 a, Vector3 b)
    {
        float dX = a.x - b.x;
        float dY = a.y - b.y;
        float dZ = a.z - b.z;

        float distanceSqr = dX * dX + dY * dY + dZ * dZ;

        return distanceSqr;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DistanceSqr(float aX, float aY, float aZ, float bX, float bY, float bZ)
    {
        float dX = aX - bX;
        float dY = aY - bY;
        float dZ = aZ - bZ;

        float distanceSqr = dX * dX + dY * dY + dZ * dZ;

        return distanceSqr;
    }

    public static float Distance(Vector3 a, Vector3 b)
    {
        float dX = a.x - b.x;
        float dY = a.y - b.y;
        float dZ = a.z - b.z;

        float distanceSqr = Mathf.Sqrt(dX * dX + dY * dY + dZ * dZ);

        return distanceSqr;
    }

    /// <summary>
    /// This is exponentiation by squaring. For n &lt;= 0 the loop never runs and 1 is returned.
    /// Overflow wraps silently in an unchecked context. Example 3^5: result = 3 with n = 4, then x
    /// = 9 with n = 2, then x = 81 with n = 1, giving result 243.
    /// </summary>
    public static int PowInt(int x, int n)
    {
        int result = 1;
        while (n > 0)
        {
            if ((n & 1) == 0)
            {
                x *= x;
                n >>= 1;
            }
            else
            {
                result *= x;
                --n;
            }
        }

        return result;
    }

    public static float Vector2MagnitudeSqr(float aX, float aY)
    {
        return aX * aX + aY * aY;
    }

    public static float Vector2Magnitude(float aX, float aY)
    {
        return Mathf.Sqrt(aX * aX + aY * aY);
    }

    public static float Vector3MagnitudeSqr(Vector3 v)
    {
        return v.x * v.x + v.y * v.y + v.z * v.z;
    }

    public static float Vector3MagnitudeSqr(float aX, float aY, float aZ)
    {
        return aX * aX + aY * aY + aZ * aZ;
    }

    public static float Vector3Magnitude(float aX, float aY, float aZ)
    {
        return Mathf.Sqrt(aX * aX + aY * aY + aZ * aZ);
    }

    /// <summary>
    /// yWeight scales only the vertical part. A weight of 0 gives the XZ length, and 1 gives the
    /// full length.
    /// </summary>
    public static float Vector3MagnitudeWeightedY(float aX, float aY, float aZ, float yWeight)
    {
        float yVal = aY * yWeight;

        return Mathf.Sqrt(aX * aX + yVal * yVal + aZ * aZ);
    }

    public static float Vector3MagnitudeWeightedY(Vector3 v, float yWeight = 1f)
    {
        float yVal = v.y * yWeight;

        return Mathf.Sqrt(v.x * v.x + yVal * yVal + v.z * v.z);
    }

    /// <summary>
    /// u is the point's projection as a fraction along the segment. Outside [0, 1] the method
    /// returns false and leaves distance at 0. lineStart and lineEnd must differ, or the division
    /// is by zero.
    /// </summary>
    public static bool DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd, out float distance)
    {
        Vector3 pointOnLine = default;

        distance = 0f;

        float lineMag = Vector3.Distance(lineEnd, lineStart);

        float u = (((point.x - lineStart.x) * (lineEnd.x - lineStart.x)) +
                   ((point.y - lineStart.y) * (lineEnd.y - lineStart.y)) +
                   ((point.z - lineStart.z) * (lineEnd.z - lineStart.z))) / (lineMag * lineMag);

        if (u < 0.0f || u > 1.0f)
            return false;

        pointOnLine.x = lineStart.x + u * (lineEnd.x - lineStart.x);
        pointOnLine.y = lineStart.y + u * (lineEnd.y - lineStart.y);
        pointOnLine.z = lineStart.z + u * (lineEnd.z - lineStart.z);

        distance = Vector3.Distance(point, pointOnLine);

        return true;
    }

    /// <summary>
    /// The caller passes the squared segment length, so it is computed once and not for every
    /// point. The point parameters are reused to hold the offset from the nearest segment point.
    /// </summary>
    public static bool DistancePointLineSqr(
        float pointX,
        float pointY,
        float pointZ,
        Vector3 lineStart,
        Vector3 lineEnd,
        float lineStartEndSqrMag,
        out float distanceSqr)
    {
        distanceSqr = 0f;

        float u = (((pointX - lineStart.x) * (lineEnd.x - lineStart.x)) +
            ((pointY - lineStart.y) * (lineEnd.y - lineStart.y)) +
            ((pointZ - lineStart.z) * (lineEnd.z - lineStart.z))) / lineStartEndSqrMag;

        if (u < 0.0f || u > 1.0f)
            return false;

        pointX -= lineStart.x + u * (lineEnd.x - lineStart.x);
        pointY -= lineStart.y + u * (lineEnd.y - lineStart.y);
        pointZ -= lineStart.z + u * (lineEnd.z - lineStart.z);

        distanceSqr = pointX * pointX + pointY * pointY + pointZ * pointZ;

        return true;
    }

    /// <summary>
    /// Dividing by the squared length of the normal lets a normal that is not unit length be used.
    /// The normal must not be zero.
    /// </summary>
    public static Vector3 ClosestPointOnNonNormalisedPlane(Vector3 point, Plane plane)
    {
        float distance = (Vector3.Dot(plane.normal, point) + plane.distance) / Vector3.Dot(plane.normal, plane.normal);

        return point - distance * plane.normal;
    }

    public static Vector3 ClosestPointOnPlane(Vector3 point, Plane plane)
    {
        float distance = Vector3.Dot(plane.normal, point) + plane.distance;

        return point - distance * plane.normal;
    }

    /// <summary>
    /// A point strictly inside the sphere is returned unchanged. A point on or outside it is
    /// projected onto the surface.
    /// </summary>
    public static Vector3 ClosestPointOnSphere(Vector3 center, float radius, Vector3 point)
    {
        Vector3 dir = point - center;

        float magnitudeDir = dir.sqrMagnitude;

        if (radius * radius > magnitudeDir)
            return point;

        float magnitude = Mathf.Sqrt(magnitudeDir);
        dir /= magnitude;

        return center + dir * radius;
    }

    public static Vector2 ClosestPointOnOrInCircle(Vector2 center, float radius, Vector2 point)
    {
        Vector2 dir = point - center;

        float magnitudeDir = dir.sqrMagnitude;

        if (radius * radius > magnitudeDir)
            return point;

        float magnitude = Mathf.Sqrt(magnitudeDir);
        dir /= magnitude;

        return center + dir * radius;
    }

    /// <summary>
    /// point must not equal center, or the zero-length direction divides by zero and gives NaN.
    /// </summary>
    public static Vector2 ClosestPointOnCircle(Vector2 center, float radius, Vector2 point)
    {
        Vector2 dir = point - center;
        float magnitude = Mathf.Sqrt(dir.sqrMagnitude);
        dir /= magnitude;

        return center + dir * radius;
    }

    /// <summary>
    /// The rim point is returned whether or not the point is inside. isInside only reports which
    /// case applied.
    /// </summary>
    public static Vector2 ClosestPointOnCircle(Vector2 center, float radius, Vector2 point, out bool isInside)
    {
        Vector2 dir = point - center;
        float magnitudeDir = dir.sqrMagnitude;

        if (radius * radius > magnitudeDir)
            isInside = true;
        else
            isInside = false;

        float magnitude = Mathf.Sqrt(magnitudeDir);
        dir /= magnitude;

        return center + dir * radius;
    }

    /// <summary>
    /// start and end must differ. The clamp keeps the result on the segment, so beyond either end
    /// the nearer endpoint is returned.
    /// </summary>
    public static Vector3 ClosestPointOnLineSegment(Vector3 start, Vector3 end, Vector3 pnt)
    {
        Vector3 dir = end - start;

        float mag = dir.magnitude;
        dir /= mag;

        float lhs = Vector3.Dot(pnt - start, dir);
        lhs = Mathf.Clamp(lhs, 0f, mag);

        return start + dir * lhs;
    }

    /// <summary>
    /// Region tests run in a fixed order: vertex A, vertex B, edge AB, vertex C, edge AC, edge BC,
    /// then the face. Each later test only holds because the earlier ones have already failed, so
    /// the order must not change.
    /// </summary>
    public static Vector3 ClosestPointOnTriangle(
        Vector3 point,
        Vector3 triangleA,
        Vector3 triangleB,
        Vector3 triangleC)
    {
        Vector3 a = triangleA;
        Vector3 b = triangleB;
        Vector3 c = triangleC;

        float pX = point.x;
        float pY = point.y;
        float pZ = point.z;

        float abX = b.x - a.x;
        float abY = b.y - a.y;
        float abZ = b.z - a.z;

        float acX = c.x - a.x;
        float acY = c.y - a.y;
        float acZ = c.z - a.z;

        float apX = pX - a.x;
        float apY = pY - a.y;
        float apZ = pZ - a.z;

        float d1 = abX * apX + abY * apY + abZ * apZ;

        float d2 = acX * apX + acY * apY + acZ * apZ;

        // A lies at or behind both edges AB and AC from the point's view, so A itself is nearest.
        if (d1 <= 0f && d2 <= 0f)
            return triangleA;

        float aX = pX - b.x;
        float aY = pY - b.y;
        float aZ = pZ - b.z;

        float d3 = abX * aX + abY * aY + abZ * aZ;
        float d4 = acX * aX + acY * aY + acZ * aZ;

        // The point lies past B along AB, and no nearer to C than to B in AC's direction, so B is
        // nearest.
        if (d3 >= 0f && d4 <= d3)
            return triangleB;

        // vc is the barycentric weight for C. When it is not positive, the point projects outside
        // edge AB. Then v = d1 / (d1 - d3) is its fraction from A to B; for example, d1 = 1 and d3
        // = -3 give 0.25.
        float vc = d1 * d4 - d3 * d2;
        if (vc <= 0f && d1 >= 0f && d3 <= 0f)
        {
            float v = d1 / (d1 - d3);

            return new Vector3(
                a.x + v * abX,
                a.y + v * abY,
                a.z + v * abZ);
        }

        float bX = pX - c.x;
        float bY = pY - c.y;
        float bZ = pZ - c.z;

        float d5 = abX * bX + abY * bY + abZ * bZ;
        float d6 = acX * bX + acY * bY + acZ * bZ;

        if (d6 >= 0f && d5 <= d6)
            return triangleC;

        float vb = d5 * d2 - d1 * d6;
        if (vb <= 0f && d2 >= 0f && d6 <= 0f)
        {
            float w = d2 / (d2 - d6);

            return new Vector3(
                a.x + w * acX,
                a.y + w * acY,
                a.z + w * acZ);
        }

        // va is the weight for A. When it is not positive and both differences are non-negative,
        // the projection lands on edge BC. w is the fraction from B to C.
        float va = d3 * d6 - d5 * d4;
        if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
        {
            float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));

            return new Vector3(
                b.x + w * (c.x - b.x),
                b.y + w * (c.y - b.y),
                b.z + w * (c.z - b.z));
        }

        // This is reached only inside the face. The barycentric weights are vb and vc divided by
        // (va + vb + vc). A degenerate triangle makes that sum 0, and the reciprocal becomes
        // infinite.
        float denom = 1f / (va + vb + vc);
        float v1 = vb * denom;
        float w1 = vc * denom;

        return new Vector3(
            a.x + abX * v1 + acX * w1,
            a.y + abY * v1 + acY * w1,
            a.z + abZ * v1 + acZ * w1);
    }

    /// <summary>
    /// This uses the same Voronoi-region order as ClosestPointOnTriangle but returns only the
    /// squared distance, so no Vector3 is built. The two must be kept in step.
    /// </summary>
    public static float DistanceSqrFromTriangle(
        Vector3 tri0,
        Vector3 tri1,
        Vector3 tri2,
        float sourceX,
        float sourceY,
        float sourceZ)
    {
        float aX = tri0.x;
        float aY = tri0.y;
        float aZ = tri0.z;

        float bX = tri1.x;
        float bY = tri1.y;
        float bZ = tri1.z;

        float cX = tri2.x;
        float cY = tri2.y;
        float cZ = tri2.z;

        float abX = bX - aX;
        float abY = bY - aY;
        float abZ = bZ - aZ;

        float acX = cX - aX;
        float acY = cY - aY;
        float acZ = cZ - aZ;

        float apX = sourceX - aX;
        float apY = sourceY - aY;
        float apZ = sourceZ - aZ;

        float d1 = abX * apX + abY * apY + abZ * apZ;

        float d2 = acX * apX + acY * apY + acZ * apZ;

        if (d1 <= 0f && d2 <= 0f)
        {
            float closestX = aX - sourceX;
            float closestY = aY - sourceY;
            float closestZ = aZ - sourceZ;

            return closestX * closestX + closestY * closestY + closestZ * closestZ;
        }

        // check if P in vertex region outside B
        float bpX = sourceX - bX;
        float bpY = sourceY - bY;
        float bpZ = sourceZ - bZ;

        float d3 = abX * bpX + abY * bpY + abZ * bpZ;
        float d4 = acX * bpX + acY * bpY + acZ * bpZ;

        if (d3 >= 0f && d4 <= d3)
        {
            float closestX = bX - sourceX;
            float closestY = bY - sourceY;
            float closestZ = bZ - sourceZ;

            return closestX * closestX + closestY * closestY + closestZ * closestZ;
        }

        // check if P in edge region of AB 
        float vc = d1 * d4 - d3 * d2;

        if (vc <= 0f && d1 >= 0f && d3 <= 0f)
        {
            float v = d1 / (d1 - d3);

            float closestX = aX + v * abX - sourceX;
            float closestY = aY + v * abY - sourceY;
            float closestZ = aZ + v * abZ - sourceZ;

            return closestX * closestX + closestY * closestY + closestZ * closestZ;
        }

        // check if P in vertex region outside C
        float cpX = sourceX - cX;
        float cpY = sourceY - cY;
        float cpZ = sourceZ - cZ;

        float d5 = abX * cpX + abY * cpY + abZ * cpZ;
        float d6 = acX * cpX + acY * cpY + acZ * cpZ;

        if (d6 >= 0f && d5 <= d6)
        {
            float closestX = cX - sourceX;
            float closestY = cY - sourceY;
            float closestZ = cZ - sourceZ;

            return closestX * closestX + closestY * closestY + closestZ * closestZ;
        }

        // check if P in edge region of AC
        float vb = d5 * d2 - d1 * d6;

        if (vb <= 0f && d2 >= 0f && d6 <= 0f)
        {
            float w = d2 / (d2 - d6);

            float closestX = aX + w * acX - sourceX;
            float closestY = aY + w * acY - sourceY;
            float closestZ = aZ + w * acZ - sourceZ;

            return closestX * closestX + closestY * closestY + closestZ * closestZ;
        }

        // check if P in edge region of BC 
        float va = d3 * d6 - d5 * d4;

        if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
        {
            float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));

            float closestX = bX + w * (cX - bX) - sourceX;
            float closestY = bY + w * (cY - bY) - sourceY;
            float closestZ = bZ + w * (cZ - bZ) - sourceZ;

            return closestX * closestX + closestY * closestY + closestZ * closestZ;
        }

        // P inside face region
        float denom = 1f / (va + vb + vc);
        float v1 = vb * denom;
        float w1 = vc * denom;

        float fC0 = aX + abX * v1 + acX * w1 - sourceX;
        float fC1 = aY + abY * v1 + acY * w1 - sourceY;
        float fC2 = aZ + abZ * v1 + acZ * w1 - sourceZ;

        return fC0 * fC0 + fC1 * fC1 + fC2 * fC2;
    }

    /// <summary>
    /// boxRight, boxUp and boxForward must be unit length and perpendicular, with halfSize measured
    /// along them. A point inside the box gives 0. Example: halfSize.x = 1 and a projection of 3
    /// add an excess of 2, which is 4 to the sum.
    /// </summary>
    public static float SqrDistanceOfPointToBox(
        Vector3 point,
        Vector3 boxCenter,
        Vector3 boxRight,
        Vector3 boxUp,
        Vector3 boxForward,
        Vector3 halfSize)
    {
        // for each OBB axis do the projection check on that axis
        // get the distance between the point and box's center using dot product
        Vector3 d = point - boxCenter;

        float sqDistance = 0.0f;

        // x axis
        float dot = Vector3.Dot(d, boxRight);
        float excess = 0.0f;

        if (dot < -halfSize.x)
        {
            excess = dot + halfSize.x;
        }
        else if (dot > halfSize.x)
        {
            excess = dot - halfSize.x;
        }

        sqDistance += excess * excess;

        // y axis
        dot = Vector3.Dot(d, boxUp);
        excess = 0.0f;

        if (dot < -halfSize.y)
        {
            excess = dot + halfSize.y;
        }
        else if (dot > halfSize.y)
        {
            excess = dot - halfSize.y;
        }

        sqDistance += excess * excess;

        // z axis
        dot = Vector3.Dot(d, boxForward);
        excess = 0.0f;

        if (dot < -halfSize.z)
        {
            excess = dot + halfSize.z;
        }
        else if (dot > halfSize.z)
        {
            excess = dot - halfSize.z;
        }

        sqDistance += excess * excess;

        return sqDistance;
    }

    /// <summary>
    /// This is a separating-axis test on a segment against a box. It checks the three box axes,
    /// then the three cross products of the segment direction with those axes. The first axis that
    /// separates them returns false.
    /// </summary>
    public static bool AABBLineIntersection(
        Vector3 lineStart,
        Vector3 lineEnd,
        Vector3 aabbMin,
        Vector3 aabbMax)
    {
        Vector3 aabbCenter = (aabbMin + aabbMax) * 0.5f;

        Vector3 aabbExtents = aabbMax - aabbCenter;

        Vector3 lineMid = (lineStart + lineEnd) * 0.5f;

        // lineDir is half the segment, measured from its midpoint. Each projection below therefore
        // compares half-lengths with the box extents.
        Vector3 lineDir = lineEnd - lineMid;
        // From here on lineMid is relative to the box center, so the box is treated as centred on
        // the origin.
        lineMid -= aabbCenter;

        float absLineDirX = Mathf.Abs(lineDir.x);
        if (Mathf.Abs(lineMid.x) > (aabbExtents.x + absLineDirX))
            return false;

        float absLineDirY = Mathf.Abs(lineDir.y);
        if (Mathf.Abs(lineMid.y) > (aabbExtents.y + absLineDirY))
            return false;

        float absLineDirZ = Mathf.Abs(lineDir.z);
        if (Mathf.Abs(lineMid.z) > (aabbExtents.z + absLineDirZ))
            return false;

        // Epsilon is added after the face-axis tests. It gives a tiny margin to the cross-axis
        // tests when the segment runs almost parallel to an axis.
        absLineDirX += Mathf.Epsilon;
        absLineDirY += Mathf.Epsilon;
        absLineDirZ += Mathf.Epsilon;

        if (Mathf.Abs(lineMid.y * lineDir.z - lineMid.z * lineDir.y) > (aabbExtents.y * absLineDirZ + aabbExtents.z * absLineDirY))
            return false;

        if (Mathf.Abs(lineMid.z * lineDir.x - lineMid.x * lineDir.z) > (aabbExtents.x * absLineDirZ + aabbExtents.z * absLineDirX))
            return false;

        if (Mathf.Abs(lineMid.x * lineDir.y - lineMid.y * lineDir.x) > (aabbExtents.x * absLineDirY + aabbExtents.y * absLineDirX))
            return false;

        return true;
    }

    /// <summary>
    /// This is a slab-style ray test. On each axis the origin is classed as below the minimum,
    /// above the maximum, or between them. The entry plane is the candidate plane the ray reaches
    /// last.
    /// </summary>
    public static bool AABBRayIntersection(
        Vector3 rayOrigin,
        Vector3 rayDirection,
        float rayDistance,
        Vector3 aabbMin,
        Vector3 aabbMax,
        ref float distance,
        ref Vector3 intersectionPoint)
    {
        bool inside = true;

        // Quadrant codes: 1 means below aabbMin and the candidate is the min plane, 0 means above
        // aabbMax and the candidate is the max plane, 2 means between the two planes. Three arrays
        // are allocated on every call.
        byte[] quadrant = new byte[3];

        float[] candidatePlane = new float[3];

        float[] maxT = new float[3];

        for (int i = 0; i < 3; ++i)
        {
            if (rayOrigin[i] < aabbMin[i])
            {
                quadrant[i] = 1;

                candidatePlane[i] = aabbMin[i];

                inside = false;
            }
            else if (rayOrigin[i] > aabbMax[i])
            {
                quadrant[i] = 0;

                candidatePlane[i] = aabbMax[i];

                inside = false;
            }
            else
            {
                quadrant[i] = 2;
            }
        }

        // When the origin is inside the box, the method returns true with intersectionPoint set to
        // the origin, and distance is not written.
        if (inside)
        {
            intersectionPoint = rayOrigin;

            return true;
        }

        for (int i = 0; i < 3; ++i)
        {
            if (quadrant[i] != 2 && rayDirection[i] != 0f)
            {
                maxT[i] = (candidatePlane[i] - rayOrigin[i]) / rayDirection[i];
            }
            else
            {
                // An axis whose origin is between the planes, or whose direction is zero, gets -1.
                // It can then never win the largest-t choice below unless every axis is -1.
                maxT[i] = -1f;
            }
        }

        // The entry plane is the axis with the largest hit time, because the ray has to pass all
        // slab entries before it is inside.
        int whichPlane = 0;

        for (int i = 1; i < 3; i++)
        {
            if (maxT[whichPlane] < maxT[i])
            {
                whichPlane = i;
            }
        }

        // A negative largest time means the box lies behind the ray or the ray never enters it; one
        // past rayDistance means the box lies beyond the ray's end.
        if (maxT[whichPlane] < 0f || maxT[whichPlane] > rayDistance)
            return false;

        for (int i = 0; i < 3; ++i)
        {
            if (whichPlane != i)
            {
                intersectionPoint[i] = rayOrigin[i] + maxT[whichPlane] * rayDirection[i];

                // The hit on the chosen plane still has to fall within the box on the other two
                // axes.
                if (intersectionPoint[i] < aabbMin[i] || intersectionPoint[i] > aabbMax[i])
                {
                    return false;
                }
            }
            else
            {
                intersectionPoint[i] = candidatePlane[i];
            }
        }

        distance = maxT[whichPlane];

        return true;
    }

    public static float DistanceOfPointFromNonNormalisedPlane(Vector3 point, Plane plane)
    {
        return (Vector3.Dot(plane.normal, point) + plane.distance) / Vector3.Dot(plane.normal, plane.normal);
    }

    public static float DistanceOfPointFromPlane(Vector3 point, Plane plane)
    {
        return Vector3.Dot(plane.normal, point) + plane.distance;
    }

    public static float DistanceOfPointFromPlane(float pX, float pY, float pZ, float planeDistance, Vector3 planeN)
    {
        return planeN.x * pX + planeN.y * pY + planeN.z * pZ - planeDistance;
    }

    /// <summary>
    /// forwardN and upN are expected to be unit length. up is rebuilt perpendicular to forward, and
    /// the rows right, up, forward form a rotation matrix that is converted to a quaternion.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forwardN, Vector3 upN)
    {
        Vector3 crossVec = Vector3.Cross(upN, forwardN);
        upN = Vector3.Cross(forwardN, crossVec);

        float m00 = crossVec.x;
        float m01 = crossVec.y;
        float m02 = crossVec.z;

        float m10 = upN.x;
        float m11 = upN.y;
        float m12 = upN.z;

        float m20 = forwardN.x;
        float m21 = forwardN.y;
        float m22 = forwardN.z;

        float trace = (m00 + m11) + m22;

        Quaternion rotation;

        // The branch is picked by the trace, or otherwise the largest diagonal term. This keeps
        // the square root argument positive and the divisor away from zero.
        if (trace > 0f)
        {
            float traceRoot = Mathf.Sqrt(trace + 1f);

            rotation.w = traceRoot * 0.5f;

            traceRoot = 0.5f / traceRoot;

            rotation.x = (m12 - m21) * traceRoot;
            rotation.y = (m20 - m02) * traceRoot;
            rotation.z = (m01 - m10) * traceRoot;

            return rotation;
        }

        if ((m00 >= m11) && (m00 >= m22))
        {
            float rootX = Mathf.Sqrt(((1f + m00) - m11) - m22);

            float halfInvRootX = 0.5f / rootX;

            rotation.x = 0.5f * rootX;
            rotation.y = (m01 + m10) * halfInvRootX;
            rotation.z = (m02 + m20) * halfInvRootX;
            rotation.w = (m12 - m21) * halfInvRootX;

            return rotation;
        }

        if (m11 > m22)
        {
            float rootY = Mathf.Sqrt(((1f + m11) - m00) - m22);

            float halfInvRootY = 0.5f / rootY;

            rotation.x = (m10 + m01) * halfInvRootY;
            rotation.y = 0.5f * rootY;
            rotation.z = (m21 + m12) * halfInvRootY;
            rotation.w = (m20 - m02) * halfInvRootY;

            return rotation;
        }

        float rootZ = Mathf.Sqrt(((1f + m22) - m00) - m11);

        float halfInvRootZ = 0.5f / rootZ;

        rotation.x = (m20 + m02) * halfInvRootZ;
        rotation.y = (m21 + m12) * halfInvRootZ;
        rotation.z = 0.5f * rootZ;
        rotation.w = (m01 - m10) * halfInvRootZ;

        return rotation;
    }

    //assuming up is always 0 1 0 and right is always 1 0 0
    public static Quaternion LookRotationXZForwardYUp(Vector3 forwardN)
    {
        Vector3 crossVec = default;
        CrossProductUpWithV(ref crossVec, forwardN);

        float m00 = crossVec.x;
        float m01 = 0;
        float m02 = crossVec.z;

        float m10 = 0;
        float m11 = 1;
        float m12 = 0;

        float m20 = forwardN.x;
        float m21 = 0;
        float m22 = forwardN.z;

        float trace = (m00 + m11) + m22;

        Quaternion rotation = default;

        if (trace > 0f)
        {
            float traceRoot = Mathf.Sqrt(trace + 1f);

            rotation.w = traceRoot * 0.5f;

            traceRoot = 0.5f / traceRoot;

            rotation.x = (m12 - m21) * traceRoot;
            rotation.y = (m20 - m02) * traceRoot;
            rotation.z = (m01 - m10) * traceRoot;

            return rotation;
        }

        if ((m00 >= m11) && (m00 >= m22))
        {
            float rootX = Mathf.Sqrt(((1f + m00) - m11) - m22);

            float halfInvRootX = 0.5f / rootX;

            rotation.x = 0.5f * rootX;
            rotation.y = (m01 + m10) * halfInvRootX;
            rotation.z = (m02 + m20) * halfInvRootX;
            rotation.w = (m12 - m21) * halfInvRootX;

            return rotation;
        }

        if (m11 > m22)
        {
            float rootY = Mathf.Sqrt(((1f + m11) - m00) - m22);

            float halfInvRootY = 0.5f / rootY;

            rotation.x = (m10 + m01) * halfInvRootY;
            rotation.y = 0.5f * rootY;
            rotation.z = (m21 + m12) * halfInvRootY;
            rotation.w = (m20 - m02) * halfInvRootY;

            return rotation;
        }

        float rootZ = Mathf.Sqrt(((1f + m22) - m00) - m11);

        float halfInvRootZ = 0.5f / rootZ;

        rotation.x = (m20 + m02) * halfInvRootZ;
        rotation.y = (m21 + m12) * halfInvRootZ;
        rotation.z = 0.5f * rootZ;
        rotation.w = (m01 - m10) * halfInvRootZ;

        return rotation;
    }

    /// <summary>
    /// All three axes must be orthonormal. w comes from the trace, so a trace near -1, which is a
    /// rotation near 180 degrees, makes w near 0 and recip very large.
    /// </summary>
    public static void LookRotation(ref Quaternion result, Vector3 forwardON, Vector3 upON, Vector3 rightON)
    {
        result.w = Mathf.Sqrt(1.0f + rightON.x + upON.y + forwardON.z) * 0.5f;
        float recip = 1.0f / (4.0f * result.w);
        result.x = (upON.z - forwardON.y) * recip;
        result.y = (forwardON.x - rightON.z) * recip;
        result.z = (rightON.y - upON.x) * recip;
    }

    public static Quaternion MultiplyQuaternions(Quaternion q1, Quaternion q2)
    {
        return new Quaternion
        {
            w = (q1.w * q2.w) - (q1.x * q2.x) - (q1.y * q2.y) - (q1.z * q2.z),
            x = (q1.w * q2.x) + (q1.x * q2.w) + (q1.y * q2.z) - (q1.z * q2.y),
            y = (q1.w * q2.y) - (q1.x * q2.z) + (q1.y * q2.w) + (q1.z * q2.x),
            z = (q1.w * q2.z) + (q1.x * q2.y) - (q1.y * q2.x) + (q1.z * q2.w)
        };
    }

    public static void MultiplyQuaternions(ref Quaternion result, Quaternion q2)
    {
        float x = result.w;
        float y = result.x;
        float z = result.y;
        float w = result.z;
        result.w = (x * q2.w) - (y * q2.x) - (z * q2.y) - (w * q2.z);
        result.x = (x * q2.x) + (y * q2.w) + (z * q2.z) - (w * q2.y);
        result.y = (x * q2.y) - (y * q2.z) + (z * q2.w) + (w * q2.x);
        result.z = (x * q2.z) + (y * q2.y) - (z * q2.x) + (w * q2.w);
    }

    public static void MultiplyQuaternions(Quaternion q1, ref Quaternion result)
    {
        float x = result.w;
        float y = result.x;
        float z = result.y;
        float w = result.z;

        result.w = (q1.w * x) - (q1.x * y) - (q1.y * z) - (q1.z * w);
        result.x = (q1.w * y) + (q1.x * x) + (q1.y * w) - (q1.z * z);
        result.y = (q1.w * z) - (q1.x * w) + (q1.y * x) + (q1.z * y);
        result.z = (q1.w * w) + (q1.x * z) - (q1.y * y) + (q1.z * x);
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DotProduct(float aX, float aY, float aZ, float bX, float bY, float bZ)
    {
        return aX * bX + aY * bY + aZ * bZ;
    }

    public static float DotProduct(Vector3 a, Vector3 b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DotProductXY(float aX, float aY, float bX, float bY)
    {
        return aX * bX + aY * bY;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float DotProductXZ(Vector3 a, Vector3 b)
    {
        return a.x * b.x + a.z * b.z;
    }

    public static void CrossProduct(ref Vector3 result, Vector3 v0, Vector3 v1)
    {
        result.x = v0.y * v1.z - v0.z * v1.y;
        result.y = v0.z * v1.x - v0.x * v1.z;
        result.z = v0.x * v1.y - v0.y * v1.x;
    }

    public static void CrossProduct(ref Vector3 result, float v0x, float v0y, float v0z, Vector3 v1)
    {
        result.x = v0y * v1.z - v0z * v1.y;
        result.y = v0z * v1.x - v0x * v1.z;
        result.z = v0x * v1.y - v0y * v1.x;
    }

    public static void CrossProduct(ref Vector3 result, float v0x, float v0y, float v0z, float v1x, float v1y, float v1z)
    {
        result.x = v0y * v1z - v0z * v1y;
        result.y = v0z * v1x - v0x * v1z;
        result.z = v0x * v1y - v0y * v1x;
    }

    /// <summary>
    /// Up (0, 1, 0) crossed with v gives (v.z, 0, -v.x). Only x and z of v1 are read, and y of the
    /// result is always 0.
    /// </summary>
    public static void CrossProductUpWithV(ref Vector3 result, Vector3 v1)
    {
        result.x = v1.z;
        result.y = 0f;
        result.z = -v1.x;
    }

    /// <summary>
    /// Only x and y of v1 are read, and z of the result is always 0.
    /// </summary>
    public static void CrossProductForwardWithV(ref Vector3 result, Vector3 v1)
    {
        result.x = v1.y;
        result.y = -v1.x;
        result.z = 0f;
    }

    /// <summary>
    /// Only y and z of v1 are read, and x of the result is always 0.
    /// </summary>
    public static void CrossProductRightWithV(ref Vector3 result, Vector3 v1)
    {
        result.x = 0f;
        result.y = v1.z;
        result.z = -v1.y;
    }

    /// <summary>
    /// This compares exact floats with no tolerance, so results that differ only by rounding count
    /// as unequal.
    /// </summary>
    public static bool Vector3Equal(Vector3 v0, Vector3 v1)
    {
        return v0.x == v1.x && v0.y == v1.y && v0.z == v1.z;
    }

    public static bool Vector3IsZero(Vector3 v)
    {
        return v.x == 0f && v.y == 0f && v.z == 0f;
    }

    /// <summary>
    /// Each channel is clamped to 0..1, then scaled and truncated. For example, 0.5 gives 127,
    /// written as "7F". Alpha is not written.
    /// </summary>
    public static string ColorToRGBHex(Color c)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}",
            (byte)(Mathf.Clamp01(c.r) * 255),
            (byte)(Mathf.Clamp01(c.g) * 255),
            (byte)(Mathf.Clamp01(c.b) * 255));
    }

    /// <summary>
    /// This is the expanded rotation matrix of quat applied to vec. quat must be unit length, or
    /// the result is also scaled and skewed.
    /// </summary>
    public static Vector3 QuaternionVectorMultiplication(Quaternion quat, Vector3 vec)
    {
        float num1 = quat.x * 2f;
        float num2 = quat.y * 2f;
        float num3 = quat.z * 2f;
        float num4 = quat.x * num1;
        float num5 = quat.y * num2;
        float num6 = quat.z * num3;
        float num7 = quat.x * num2;
        float num8 = quat.x * num3;
        float num9 = quat.y * num3;
        float num10 = quat.w * num1;
        float num11 = quat.w * num2;
        float num12 = quat.w * num3;

        Vector3 result;
        result.x = (1f - (num5 + num6)) * vec.x + (num7 - num12) * vec.y + (num8 + num11) * vec.z;
        result.y = (num7 + num12) * vec.x + (1f - (num4 + num6)) * vec.y + (num9 - num10) * vec.z;
        result.z = (num8 - num11) * vec.x + (num9 + num10) * vec.y + (1f - (num4 + num5)) * vec.z;
        return result;
    }

    /// <summary>
    /// This computes only the y row of QuaternionVectorMultiplication. Here num11 plays the part of
    /// num12 there and num5 the part of num6, so the two must change together.
    /// </summary>
    public static float GetYValueFromQuaternionVectorMultiplication(Quaternion quat, Vector3 vec)
    {
        float num1 = quat.x * 2f;
        float num2 = quat.y * 2f;
        float num3 = quat.z * 2f;
        float num4 = quat.x * num1;
        float num5 = quat.z * num3;
        float num7 = quat.x * num2;
        float num9 = quat.y * num3;
        float num10 = quat.w * num1;
        float num11 = quat.w * num3;

        float result = (num7 + num11) * vec.x + (1f - (num4 + num5)) * vec.y + (num9 - num10) * vec.z;

        return result;
    }

    /// <summary>
    /// These are mutable static fields, not constants, so assigning one changes it for every
    /// caller.
    /// </summary>
    public static Vector3 Vector3Zero = new Vector3(0f, 0f, 0f);
    public static Vector3 Vector3One = new Vector3(1f, 1f, 1f);
    public static Vector3 Vector3Right = new Vector3(1f, 0f, 0f);
    public static Vector3 Vector3Left = new Vector3(-1f, 0f, 0f);
    public static Vector3 Vector3Up = new Vector3(0f, 1f, 0f);
    public static Vector3 Vector3Down = new Vector3(0f, -1f, 0f);
    public static Vector3 Vector3Forward = new Vector3(0f, 0f, 1f);
    public static Vector3 Vector3Back = new Vector3(0f, 0f, -1f);
    public static Quaternion QuaternionIdentity = Quaternion.identity;

    /// <summary>
    /// a equal to b divides by zero. The result is not clamped, so val outside a..b gives t outside
    /// 0..1.
    /// </summary>
    public static float InverseLerp(float a, float b, float val)
    {
        return (val - a) / (b - a);
    }

    public static float InverseLerpClamped(float a, float b, float val)
    {
        float t = (val - a) / (b - a);

        if (t > 1.0f)
            return 1.0f;
        if (t < 0f)
            return 0.0f;

        return t;
    }

    /// <summary>
    /// The switch from a to b happens at t = 0.5, and 0.5 itself returns b.
    /// </summary>
    public static float Step(float a, float b, float t)
    {
        if (t < 0.5f)
        {
            return a;
        }
        return b;
    }

    public static float Lerp(float a, float b, float t)
    {
        return a + t * (b - a);
    }

    public static float CosLerp(float a, float b, float t)
    {
        return a + (0.5f - Mathf.Cos(Mathf.PI * t) * 0.5f) * (b - a);
    }

    /// <summary>
    /// t is expected in 0..1, where the slope is 0 at both ends. For example, t = 0.5 gives the
    /// midpoint.
    /// </summary>
    public static float SmoothStep(float a, float b, float t)
    {
        return a + t * t * (3 - 2 * t) * (b - a);
    }

    public static float Acceleration(float a, float b, float t)
    {
        return a + t * t * (b - a);
    }

    public static Vector3 Acceleration(Vector3 a, Vector3 b, float t)
    {
        float t2 = t * t;

        return new Vector3(
            a.x + t2 * (b.x - a.x),
            a.y + t2 * (b.y - a.y),
            a.z + t2 * (b.z - a.z));
    }

    /// <summary>
    /// The mirror of Acceleration: progress is 1 - (1 - t)². For example, t = 0.5 gives 0.75 of the
    /// way.
    /// </summary>
    public static float Deceleration(float a, float b, float t)
    {
        float invT = 1f - t;

        return a + (1f - invT * invT) * (b - a);
    }

    /// <summary>
    /// At t = 0 the sine term is -1, so the result is 0. As t grows the decaying power pulls the
    /// result toward 1.
    /// </summary>
    public static float EaseOutBounce(float t, float amount = 0.3f)
    {
        return (Mathf.Pow(2f, -10f * t) * Mathf.Sin(((t - amount * 0.25f) * Tau) / amount)) + 1f;
    }

    /// <summary>
    /// This comes from d = ½at², giving t = sqrt(2d / a). For example, d = 8 and a = 4 give 2.
    /// acceleration must not be 0.
    /// </summary>
    public static float TimeToMoveDistance(float distance, float acceleration)
    {
        return Mathf.Sqrt(distance / (acceleration * 0.5f));
    }

    /// <summary>
    /// This is the positive root of d = v0·t + ½at². For example, v0 = 2, a = 2 and d = 8 give (-2
    /// + 6) / 2 = 2. acceleration must not be 0.
    /// </summary>
    public static float TimeToMoveDistance(float distance, float initialVelocity, float acceleration)
    {
        return (-initialVelocity + Mathf.Sqrt(initialVelocity * initialVelocity + 2f * acceleration * distance)) /
               acceleration;
    }

    public static float DistanceMovedOverTime(float time, float acceleration)
    {
        return acceleration * 0.5f * (time * time);
    }

    public static float DistanceMovedOverTime(float time, float initialVelocity, float acceleration)
    {
        return initialVelocity * time + acceleration * 0.5f * (time * time);
    }

    /// <summary>
    /// The angle is measured from +Z toward +X, in radians within -π..π.
    /// </summary>
    public static float GetXZPlaneAngle(Vector3 normalizedDirection)
    {
        return Mathf.Atan2(normalizedDirection.x, normalizedDirection.z);
    }

    public static float GetXZPlaneAngleSigned(Vector3 normalizedDirection)
    {
        float angle = GetXZPlaneAngle(normalizedDirection);

        if (angle > Mathf.PI)
        {
            angle = -(Tau - angle);
        }

        return angle;
    }
}

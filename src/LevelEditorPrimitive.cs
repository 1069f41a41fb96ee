/*
 * Builds a level-editor primitive from the prop's saved extra info and can move it along a
 * waypoint path. OnEnable reads the material, flags, scale and tiling, swapping in a convex mesh
 * collider or a UV-scaled mesh copy where needed. Once followPath and followPathRotations are
 * filled and SetupPathing has run, LateUpdate advances a 0-to-1 progress value and places the
 * object with GetPositionAtPoint. That method uses the per-waypoint relative times that
 * CalculatePathLength computes. ApplyState, reached through LogicTrigger.Set, starts or stops the
 * movement.
 */
using UnityEngine;

public class LevelEditorPrimitive : LogicTrigger
{
    public bool meshColliderIfNonUniform;

    public Transform child;

    /// <summary>
    /// Where on the path movement begins, as a fraction of its length; SetupPathing clamps it to 0
    /// to 1.
    /// </summary>
    public float pathStartPoint;

    [System.NonSerialized]
    public bool doFollowPath;

    [System.NonSerialized]
    public Vector3[] followPath;

    [System.NonSerialized]
    public Quaternion[] followPathRotations;

    [System.NonSerialized]
    public bool loopPath;

    [System.NonSerialized]
    public bool matchPathRotation;

    [System.NonSerialized]
    public bool hasPath;

    public float pathFollowSpeed = 1f;

    /// <summary>
    /// One over the path length, so LateUpdate can turn a speed in units per second into a progress
    /// step with a multiply.
    /// </summary>
    private float totalPathDistanceRecip = 1f;

    private int numWaypoints;

    private float pathProgress;

    private float totalPathDistance;

    /// <summary>
    /// For each waypoint, the fraction of total path length reached there; ascending from 0, with
    /// the last forced to 1.
    /// </summary>
    private float[] waypointRelativeTimes;

    private bool hasCollision = true;

    private bool hasCustomMesh;

    private Mesh customMesh;

    private void OnEnable()
    {
        // Runs only while play mode is creating objects, so the info read belongs to the item
        // being created now.
        if (GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0 && LevelEditorPlay.CreatingObjects)
        {
            UGCExtraObjectInfo extraObjectInfoForProp = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex, false, true);
            if (extraObjectInfoForProp != null)
            {
                // Int values are read in a fixed order, each only if every earlier one exists:
                // material id, match rotation, collision, starting on, loop.
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length != 0)
                {
                    MeshRenderer meshRenderer = child.gameObject.GetComponent<MeshRenderer>();
                    if (meshRenderer)
                    {
                        meshRenderer.sharedMaterial = LevelEditor.GetMaterial((ushort)extraObjectInfoForProp.intValues[0].value, true);
                    }
                    if (extraObjectInfoForProp.intValues.Length > 1)
                    {
                        matchPathRotation = extraObjectInfoForProp.intValues[1].boolValue;
                        if (extraObjectInfoForProp.intValues.Length > 2)
                        {
                            hasCollision = extraObjectInfoForProp.intValues[2].boolValue;
                            // With collision off, the first collider found on this object or its
                            // children is disabled; the mesh-collider step below also checks this
                            // flag.
                            if (!hasCollision)
                            {
                                Collider componentInChildren = GetComponentInChildren<Collider>();
                                if (componentInChildren)
                                {
                                    componentInChildren.enabled = false;
                                }
                            }
                            if (extraObjectInfoForProp.intValues.Length > 3)
                            {
                                // isOn is assigned directly, which skips Set, so ApplyState is
                                // called here to start path following.
                                isOn = extraObjectInfoForProp.intValues[3].boolValue;
                                if (isOn)
                                {
                                    ApplyState();
                                }
                            }
                            if (extraObjectInfoForProp.intValues.Length > 4)
                            {
                                loopPath = extraObjectInfoForProp.intValues[4].boolValue;
                            }
                        }
                    }
                }
                if (extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 2)
                {
                    float scaleX = extraObjectInfoForProp.floatValues[0].value;
                    float scaleY = extraObjectInfoForProp.floatValues[1].value;
                    float scaleZ = extraObjectInfoForProp.floatValues[2].value;
                    child.localScale = new Vector3(scaleX, scaleY, scaleZ);
                    // The child's collider is replaced by a convex mesh collider on its mesh only
                    // when the three scale values differ. Example: scale (2, 1, 1) swaps it, while
                    // (2, 2, 2) keeps the original.
                    if (meshColliderIfNonUniform && (scaleX != scaleY || scaleX != scaleZ || scaleY != scaleZ))
                    {
                        Collider primitiveCollider = child.gameObject.GetComponent<Collider>();
                        if (primitiveCollider)
                        {
                            Object.Destroy(primitiveCollider);
                        }
                        // Without collision the old collider is still removed, but nothing
                        // replaces it.
                        if (hasCollision)
                        {
                            MeshCollider meshCollider = child.gameObject.AddComponent<MeshCollider>();
                            meshCollider.sharedMesh = child.gameObject.GetComponent<MeshFilter>().sharedMesh;
                            meshCollider.convex = true;
                        }
                    }
                    if (extraObjectInfoForProp.floatValues.Length > 3)
                    {
                        pathFollowSpeed = extraObjectInfoForProp.floatValues[3].value;
                        if (extraObjectInfoForProp.floatValues.Length > 4)
                        {
                            pathStartPoint = extraObjectInfoForProp.floatValues[4].value;
                        }
                        // Tiling needs both values 5 and 6; a pair of exactly 1 and 1 leaves the
                        // shared mesh in place.
                        if (extraObjectInfoForProp.floatValues.Length > 6)
                        {
                            float tilingX = extraObjectInfoForProp.floatValues[5].value;
                            float tilingY = extraObjectInfoForProp.floatValues[6].value;
                            if (tilingX != 1f || tilingY != 1f)
                            {
                                // A new mesh is built so the shared mesh, which other renderers
                                // may use, keeps its original UVs. Example: tiling (2, 3) turns a
                                // UV of (0.5, 0.25) into (1, 0.75).
                                hasCustomMesh = true;
                                customMesh = new Mesh();
                                Mesh sharedMesh = child.gameObject.GetComponent<MeshFilter>().sharedMesh;
                                customMesh.vertices = sharedMesh.vertices;
                                int uvCount = sharedMesh.uv.Length;
                                Vector2[] tiledUVs = new Vector2[uvCount];
                                for (int i = 0; i < uvCount; i++)
                                {
                                    Vector2 uv = sharedMesh.uv[i];
                                    uv.x *= tilingX;
                                    uv.y *= tilingY;
                                    tiledUVs[i] = uv;
                                }
                                customMesh.uv = tiledUVs;
                                customMesh.normals = sharedMesh.normals;
                                customMesh.tangents = sharedMesh.tangents;
                                customMesh.triangles = sharedMesh.triangles;
                                customMesh.bounds = sharedMesh.bounds;
                                child.gameObject.GetComponent<MeshFilter>().sharedMesh = customMesh;
                            }
                        }
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        // A mesh made with new Mesh is not freed along with the GameObject, so the UV-scaled copy
        // is destroyed here and the shared original is left alone.
        if (hasCustomMesh && customMesh != null)
        {
            Object.DestroyImmediate(customMesh);
            customMesh = null;
        }
    }

    /// <summary>
    /// Needs followPath already filled, and GetPositionAtPoint also needs followPathRotations; this
    /// sets hasPath, the start progress and the relative waypoint times.
    /// </summary>
    public void SetupPathing()
    {
        numWaypoints = followPath.Length;
        hasPath = numWaypoints > 0;
        pathProgress = Mathf.Clamp01(pathStartPoint);
        // With no waypoints this throws on segmentLengths[0], so only call it with a path that has points.
        CalculatePathLength();
    }

    private void LateUpdate()
    {
        if (hasPath && doFollowPath)
        {
            // Progress grows by distance over total length. Example: speed 2 on a 7-unit path adds
            // 2/7 of the path per second, so the path takes 3.5 s.
            pathProgress += Time.deltaTime * pathFollowSpeed * totalPathDistanceRecip;
            // Looping wraps progress back into 0 to 1, so a negative speed runs backwards around
            // the loop; without looping it stops at either end.
            if (loopPath)
            {
                while (pathProgress > 1f)
                {
                    pathProgress -= 1f;
                }
                while (pathProgress < 0f)
                {
                    pathProgress += 1f;
                }
            }
            else
            {
                if (pathProgress > 1f)
                {
                    pathProgress = 1f;
                }
                else if (pathProgress < 0f)
                {
                    pathProgress = 0f;
                }
            }
            Quaternion rotation;
            Vector3 positionAtPoint = GetPositionAtPoint(pathProgress, out rotation);
            base.transform.position = positionAtPoint;
            // Without matchPathRotation only the position is driven, and the object keeps its own
            // rotation.
            if (matchPathRotation)
            {
                base.transform.rotation = rotation;
            }
        }
    }

    /// <summary>
    /// Following mirrors isOn; progress is kept, so switching it back on resumes from the same
    /// point.
    /// </summary>
    public override void ApplyState()
    {
        doFollowPath = isOn;
    }

    /// <summary>
    /// Maps a length fraction to a point and rotation by interpolating inside the first segment
    /// whose end time is at or above it. Example: times 0, 3/7 and 1 on points (0,0,0), (3,0,0) and
    /// (3,4,0). Then 0.6 falls in the second segment at t = (0.6 − 0.4286) / 0.5714 = 0.3, giving
    /// (3, 1.2, 0).
    /// </summary>
    public Vector3 GetPositionAtPoint(float pointAlongPath, out Quaternion rotation)
    {
        // Values at or past either end return that end's waypoint directly, which also covers a
        // one-point path.
        if (pointAlongPath <= 0f)
        {
            rotation = followPathRotations[0];
            return followPath[0];
        }
        if (pointAlongPath >= 1f)
        {
            rotation = followPathRotations[numWaypoints - 1];
            return followPath[numWaypoints - 1];
        }
        for (int i = 1; i < numWaypoints; i++)
        {
            if (pointAlongPath <= waypointRelativeTimes[i])
            {
                float segmentT = PrideTor.InverseLerp(waypointRelativeTimes[i - 1], waypointRelativeTimes[i], pointAlongPath);
                rotation = Quaternion.SlerpUnclamped(followPathRotations[i - 1], followPathRotations[i], segmentT);
                return Vector3.LerpUnclamped(followPath[i - 1], followPath[i], segmentT);
            }
        }
        // Reached only if no relative time is at or above the point; the first waypoint is
        // returned then.
        rotation = followPathRotations[0];
        return followPath[0];
    }

    /// <summary>
    /// Fills waypointRelativeTimes with cumulative length fractions. Example: points (0,0,0),
    /// (3,0,0) and (3,4,0) give segment lengths 0, 3 and 4, a total of 7, and times 0, 0.4286 and
    /// 1.
    /// </summary>
    private void CalculatePathLength()
    {
        float[] segmentLengths = new float[numWaypoints];
        waypointRelativeTimes = new float[numWaypoints];
        segmentLengths[0] = 0f;
        totalPathDistance = 0f;
        for (int i = 1; i < numWaypoints; i++)
        {
            float segmentLength = PrideTor.Distance(followPath[i], followPath[i - 1]);
            segmentLengths[i] = segmentLength;
            totalPathDistance += segmentLength;
        }
        // When all points coincide the length is 0; using 1 avoids dividing by zero, and every
        // time then stays 0 except the last.
        if (totalPathDistance == 0f)
        {
            totalPathDistance = 1f;
        }
        float runningTime = 0f;
        for (int j = 0; j < numWaypoints; j++)
        {
            float segmentFraction = segmentLengths[j] / totalPathDistance;
            waypointRelativeTimes[j] = runningTime + segmentFraction;
            runningTime += segmentFraction;
        }
        // Setting the last time to exactly 1 keeps float rounding from leaving a gap before the
        // end.
        waypointRelativeTimes[numWaypoints - 1] = 1f;
        totalPathDistanceRecip = 1f / totalPathDistance;
    }
}

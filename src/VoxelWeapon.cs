/*
 * Turns a moving weapon or bullet into a swept damage volume for voxel targets. Each physics or
 * bullet step records the pose in four-slot ring buffers, and the current and previous samples
 * feed the shapes that collision code reads through SwingPlanes, SlicePlanePoints,
 * TriangleTestPoints and GetSphereExtent. Hits are queued nearest first by HitVoxelElement or
 * HitVoxelElementSkipChecks and registered once with VoxelWeaponManager; HandleHitObjects then
 * applies them in that order and empties the queue. In multiplayer, NetSyncedHit queues remote
 * hits that the same HandleHitObjects call replays through SyncWeaponHitVisual.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoxelWeapon : MonoBehaviour {
    //
    // Defines the shape that the weapon uses to detect collisons. This shape
    // is centered on the origin, so should have the bottom at 0,0,0.
    //

    //Assumed defaults for prefabs if the VoxelWeapon is added via vox editor
    const float CollisionSizeMultiplierBase = 1f;
    const float CollisionSizeMultiplier = 2.5f;

    public float hitForce = 10f;

    /// <summary>
    /// When set, HitForce, CanCutHair and HitForceDeadMod read from it instead of this component's
    /// own fields, and HandleHitObjects skips damage on frames where it recorded a shield hit.
    /// </summary>
    public WeaponBase parentWeapon;
    /// <summary>
    /// Cached in OnEnable so later checks use a plain bool; assigning parentWeapon afterwards has
    /// no effect on it until the component is enabled again.
    /// </summary>
    [System.NonSerialized]
    public bool hasParentWeapon;

    public bool useNearPlaneTest;
    /// <summary>
    /// -1 marks the net-sync list as not yet created; NetSyncedHit or HandleHitObjects allocates it
    /// on first use and sets the count to 0.
    /// </summary>
    private int voxelElementsHitNetSyncedCount = -1;

    public bool usePointLineTest = true;

    //Dimenions for the point line test
    public float damageRadius = 0.2f;

    //Dimenions for the near plane test.
    //Damage depth is damageRadius
    public bool useSeparateWidthDepth = false;
    /// <summary>
    /// SwingPlanes offsets its side planes by half of damageWidth and damageHeight; damageHeight
    /// also sets the edge length used by the slice, triangle and sphere-extent points.
    /// </summary>
    public float damageWidth = 0.1f;
    public float damageHeight = 0.5f;
    public float colliderSizeMultiplier = 1.5f;

    public bool canCutHair = true;

    public bool lockToParent = true;

    private bool debugDrawCollision = true;

    /// <summary>
    /// When false, SetCollision ignores every call, so collisionActive keeps whatever value it
    /// already had.
    /// </summary>
    public bool collideOnlyIfHasHitForce = true;

    public bool alwaysDamages = false;

    /// <summary>
    /// Local pose captured in OnEnable; PhysicsUpdate snaps back to it on every step while
    /// lockToParent is set.
    /// </summary>
    private Vector3 parentOffsetPosition;
    private Quaternion parentOffsetRotation;

    public bool updateWithoutParentWeapon = false;
    public WeaponSoundData.WeaponType updateWithoutParentWeaponSoundType = WeaponSoundData.WeaponType.None;

    /// <summary>
    /// Tracks the length of the two hit lists and bounds the insertion scan; it is reset together
    /// with them in HandleHitObjects.
    /// </summary>
    int numVoxelElementHits;
    List<VoxelElementsHitNetSynced> voxelElementsHitNetSynced;
    /// <summary>
    /// Limits VoxelWeaponManager.RegisterVoxelWeaponHit to one call between HandleHitObjects calls,
    /// however many hits are queued.
    /// </summary>
    bool registeredHit;

    [System.NonSerialized]
    public bool collisionActive;

    Collider[] ignoreThese;
    bool hasIgnoreTheseColliders;

    public float standaloneDamageAmount;

    public Bullet bullet;
    [System.NonSerialized]
    public bool hasBullet;

    const int PreviousPosBufferLength = 4;

    [System.NonSerialized]
    public Rigidbody thisRigidbody;
    [System.NonSerialized]
    public bool isKinematic;
    /// <summary>
    /// When true, SetPreviousTransformData samples thisRigidbody.position instead of the
    /// transform's position.
    /// </summary>
    [System.NonSerialized]
    public bool hasRigidbody;

    Transform xform;

    /// <summary>
    /// previousPosIndex starts at 1 but is recomputed by every SetPreviousTransformData call, along
    /// with the read and write indices.
    /// </summary>
    private int previousPosIndex = 1;
    private Vector3[] previousPosition = new Vector3[4];
    private Vector3[] previousForward = new Vector3[4];
    private Vector3[] previousRight = new Vector3[4];
    private Vector3[] previousUp = new Vector3[4];

    /// <summary>
    /// Current values read the slot written by the latest SetPreviousTransformData call, Previous
    /// values the slot two slots behind it.
    /// </summary>
    public Vector3 CurrentPosition { get { return previousPosition[previousPosReadIndex]; } }
    public Vector3 CurrentUp { get { return previousUp[previousPosReadIndex]; } }
    public Vector3 PreviousPosition { get { return previousPosition[previousPosIndex]; } }
    public Vector3 PreviousForward { get { return previousForward[previousPosIndex]; } }
    public Vector3 PreviousRight { get { return previousRight[previousPosIndex]; } }
    public Vector3 PreviousUp { get { return previousUp[previousPosIndex]; } }

    /// <summary>
    /// Pooled record of one hit received over the network, kept until HandleHitObjects replays it.
    /// </summary>
    public class VoxelElementsHitNetSynced {
        public VoxelElement voxelElement;

        public Vector3[] localPositionData;
        public bool doKill;
        public float hitForce;

        public VoxelElementsHitNetSynced(VoxelElement voxelElement, Vector3[] localPositionData, bool doKill, float hitForce) {
            this.voxelElement = voxelElement;

            // Copies exactly four positions into an array it owns, so the caller may reuse
            // localPositionData afterwards; the source must hold at least four entries.
            this.localPositionData = new Vector3[4];
            this.localPositionData[0] = localPositionData[0];
            this.localPositionData[1] = localPositionData[1];
            this.localPositionData[2] = localPositionData[2];
            this.localPositionData[3] = localPositionData[3];

            this.doKill = doKill;

            this.hitForce = hitForce;
        }

        /// <summary>
        /// Refills a pooled record in place, reusing the array made by the constructor instead of
        /// allocating.
        /// </summary>
        public void Set(VoxelElement voxelElement, Vector3[] localPositionData, bool doKill, float hitForce) {
            this.voxelElement = voxelElement;

            this.localPositionData[0] = localPositionData[0];
            this.localPositionData[1] = localPositionData[1];
            this.localPositionData[2] = localPositionData[2];
            this.localPositionData[3] = localPositionData[3];

            this.doKill = doKill;

            this.hitForce = hitForce;
        }
    }

    void OnEnable () {
        VoxelWeaponManager.AddVoxelWeapon(this);

        // Every method that touches xform, including PhysicsUpdate and SetPreviousTransformData,
        // depends on OnEnable having run first.
        xform = transform;
        parentOffsetPosition = xform.localPosition;
        parentOffsetRotation = xform.localRotation;

        hasBullet = bullet != null;
        hasParentWeapon = parentWeapon != null;

        gameObject.layer = LayerManager.VoxelWeaponLayer;

        // Makes the next sample fill all four buffer slots, so the first swept shape after
        // enabling has zero length instead of stretching from stale or zero positions.
        resetPreviousPositions = true;

        SetupCollider();
    }

    void OnDisable () {
        VoxelWeaponManager.RemoveVoxelWeapon(this);
    }

    void OnDestroy () {
        if(hasSetupVoxelHitLists) {
            voxelElementsHit.Clear();
            voxelElementsHitDistances.Clear();
        }
    }

    [ContextMenu("Setup Collider")]
    void SetupCollider () {
        // Removes any Collider on this object, then reapplies the current collisionActive through
        // SetCollision.
        if(GetComponent<Collider>()) {
            Destroy(GetComponent<Collider>());
        }
        SetCollision(collisionActive);
    }

    public void PhysicsUpdate () {
        // Sampling happens after the pose is restored, so the buffer records where the locked
        // weapon sits relative to its parent.
        if(lockToParent) {
            xform.localPosition = parentOffsetPosition;
            xform.localRotation = parentOffsetRotation;
        }

        SetPreviousTransformData();
    }

    public void BulletUpdate () {
        SetPreviousTransformData();
    }

    /// <summary>
    /// Writes into slot previousPosWriteIndex, then advances: after writing slot 0, read becomes 0,
    /// write 1 and previous 2. Slot 2 holds the sample from two calls back, except on the call
    /// right after the reset fill, where it holds the one call back.
    /// </summary>
    public void SetPreviousTransformData () {
        //Fill in the buffer with these
        previousPosition[previousPosWriteIndex] = hasRigidbody ? thisRigidbody.position : xform.position;
        Quaternion rot = xform.rotation;
        // Only the rotated axes are stored, not the rotation; SwingPlanes and the gizmos rebuild
        // orientation from them.
        previousForward[previousPosWriteIndex] = rot * PrideTor.Vector3Forward;
        previousRight[previousPosWriteIndex] = rot * PrideTor.Vector3Right;
        previousUp[previousPosWriteIndex] = rot * PrideTor.Vector3Up;

        //Fill in the buffers for the first frame
        if(resetPreviousPositions) {
            resetPreviousPositions = false;
            for(int i = 0; i < 4; ++i) {
                previousPosition[i] = previousPosition[previousPosWriteIndex];
                previousForward[i] = previousForward[previousPosWriteIndex];
                previousRight[i] = previousRight[previousPosWriteIndex];
                previousUp[i] = previousUp[previousPosWriteIndex];
            }
        }

        previousPosReadIndex = previousPosWriteIndex;
        previousPosWriteIndex = (previousPosWriteIndex + 1) % 4;
        previousPosIndex = (previousPosWriteIndex + 1) % 4;
    }

    bool hasSetupVoxelHitLists;
    List<VoxelWeaponHittable> voxelElementsHit;
    List<float> voxelElementsHitDistances;

    /// <summary>
    /// Created lazily by whichever of the hit or handle methods runs first, with room for four
    /// entries.
    /// </summary>
    void SetupVoxelHitLists () {
        hasSetupVoxelHitLists = true;
        voxelElementsHit = new List<VoxelWeaponHittable>(4);
        voxelElementsHitDistances = new List<float>(4);
    }

    /// <summary>
    /// Called once per batch with the frame number; registeredHit is cleared first so the next
    /// queued hit registers again.
    /// </summary>
    public void HandleHitObjects (int frameCount) {
        registeredHit = false;

        if(!hasSetupVoxelHitLists) {
            SetupVoxelHitLists();
        }

        List<VoxelWeaponHittable> voxelElements = voxelElementsHit;
        int numVoxels = voxelElements.Count;

        if(numVoxels > 0) {
            //hit force greater than zero == we are doing damage
            if(HitForce > 0) {
                // No damage is applied on a frame when the parent weapon hit a shield, nor by a
                // bullet whose damage is zero or less.
                if(!hasParentWeapon || parentWeapon.hitShieldFrame != frameCount) {
                    if(!hasBullet || bullet.damage > 0) {
                        bool didHitWeapon = false;
                        for(int i = 0; i < numVoxels; i++) {
                            VoxelWeaponHittable voxelHittable = voxelElements[i];
                            if(voxelHittable.IsVoxelElement()) {
                                VoxelElement voxelElement = voxelHittable.GetVoxelElement();
                                if(voxelElement && voxelElement.isActiveAndEnabled) {
                                    // A chunk stick is removed from any active element in the
                                    // queue, even when its body part then blocks the damage.
                                    if(voxelElement.hasChunkStick) {
                                        voxelElement.RemoveChunkStick();
                                    }
                                    //don't damage this player element if it has a body part with damage multiplier of 0 (invincible)
                                    if(!voxelElement.bodyPart || voxelElement.bodyPart.damageMultiplier > 0.1001f) {
                                        // WeaponHit comes first so it runs for every element; with
                                        // didHitWeapon first, the short-circuit would skip the
                                        // rest after one success.
                                        didHitWeapon = voxelElement.WeaponHit(this) || didHitWeapon;
                                    }
                                }
                            } else {
                                didHitWeapon = voxelHittable.WeaponHit(this) || didHitWeapon;
                            }
                        }

                        // A weapon updating without a parent weapon plays one attack sound per
                        // batch, at CurrentPosition, when any hittable reported a hit.
                        if(didHitWeapon && updateWithoutParentWeapon && updateWithoutParentWeaponSoundType != WeaponSoundData.WeaponType.None) {
                            JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponAttack, CurrentPosition, null, true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(updateWithoutParentWeaponSoundType, WeaponSoundData.SwingType.Swing, 0f, false, false), false, false, null);
                        }
                    }
                }
            }

            // The queue is emptied whenever it had entries, whether or not damage was applied, so
            // queued hits do not carry into the next call.
            voxelElements.Clear();
            voxelElementsHitDistances.Clear();
            numVoxelElementHits = 0;
        }

        if(NetworkManager.IsMultiplayer) {
            if(voxelElementsHitNetSyncedCount < 0) {
                voxelElementsHitNetSyncedCount = 0;
                voxelElementsHitNetSynced = new List<VoxelElementsHitNetSynced>(4);
            }

            for(int i = 0; i < voxelElementsHitNetSyncedCount; ++i) {
                VoxelElementsHitNetSynced voxelElementHit = voxelElementsHitNetSynced[i];
                if(voxelElementHit.voxelElement) {
                    // HitForce is set to the recorded force around SyncWeaponHitVisual, then
                    // zeroed. The setter also calls SetCollision, so collisionActive ends false
                    // when collideOnlyIfHasHitForce is set. With neither bullet nor parent weapon
                    // the setter stores nothing, and the element reads this component's own
                    // hitForce.
                    HitForce = voxelElementHit.hitForce;
                    voxelElementHit.voxelElement.SyncWeaponHitVisual(this, voxelElementHit.doKill, voxelElementHit.localPositionData);
                    HitForce = 0f;
                }
            }

            voxelElementsHitNetSynced.Clear();
            voxelElementsHitNetSyncedCount = 0;
        }
    }

    /// <summary>
    /// Queues a remote hit for the next HandleHitObjects call, adding a record when the list has no
    /// slot at the current count and otherwise refilling the existing one, then registers with
    /// VoxelWeaponManager as a local hit does.
    /// </summary>
    public void NetSyncedHit (VoxelElement voxelElement, Vector3[] localPositionData, bool doKill, float hitForce) {
        if(voxelElementsHitNetSyncedCount < 0) {
            voxelElementsHitNetSyncedCount = 0;
            voxelElementsHitNetSynced = new List<VoxelElementsHitNetSynced>(4);
        }

        if(voxelElementsHitNetSyncedCount >= voxelElementsHitNetSynced.Count) {
            voxelElementsHitNetSynced.Add(new VoxelElementsHitNetSynced(voxelElement, localPositionData, doKill, hitForce));
            voxelElementsHitNetSyncedCount++;
        } else {
            if(voxelElementsHitNetSynced[voxelElementsHitNetSyncedCount] == null) {
                voxelElementsHitNetSynced[voxelElementsHitNetSyncedCount] = new VoxelElementsHitNetSynced(voxelElement, localPositionData, doKill, hitForce);
            } else {
                voxelElementsHitNetSynced[voxelElementsHitNetSyncedCount].Set(voxelElement, localPositionData, doKill, hitForce);
            }
        }

        if(!registeredHit) {
            VoxelWeaponManager.RegisterVoxelWeaponHit(this);
            registeredHit = true;
        }
    }

    /// <summary>
    /// Reads the bullet first, then the parent weapon, then this component. Setting any positive
    /// value turns collision on, and zero or less turns it off, through SetCollision.
    /// </summary>
    public float HitForce {
        get { return hasBullet ? bullet.hitForce : hasParentWeapon ? parentWeapon.currentHitForce : hitForce; }
        set {
            if(hasBullet) { bullet.hitForce = value; } else if(hasParentWeapon) { parentWeapon.currentHitForce = value; }
            SetCollision(value > 0);
        }
    }

    public void SetCollision (bool collisionActive) {
        if(!collideOnlyIfHasHitForce) {
            return;
        }
        this.collisionActive = collisionActive;
    }

    public bool CanCutHair { get { return hasParentWeapon ? parentWeapon.canCutHair : canCutHair; } }
    /// <summary>
    /// Without a parent weapon this is always 1.
    /// </summary>
    public float HitForceDeadMod { get { return hasParentWeapon ? parentWeapon.deadHitForceMod : 1f; } }

    /// <summary>
    /// Queues a hit unless it lands on the holder's own body or, in arena mode, on a character of
    /// the holder's faction. Weapons without a parent and elements without a body part skip both
    /// filters, and negative factions always pass.
    /// </summary>
    public void HitVoxelElement (VoxelElement voxelElement, float distanceSqr) {
        if(!hasSetupVoxelHitLists) {
            SetupVoxelHitLists();
        }

        //Don't hit the player
        bool skipTest = !hasParentWeapon || !voxelElement.bodyPart;
        if(skipTest || voxelElement.bodyPart.enemy != parentWeapon.characterHolding) {
            //arena enemy vs enemy damage
            if(!GameManager.IsArena | skipTest == true || voxelElement.bodyPart.enemy.faction < 0 || parentWeapon.characterHolding == null || parentWeapon.characterHolding.GetEnemy() == null || parentWeapon.characterHolding.GetFaction() != voxelElement.bodyPart.enemy.faction) {
                // Each hittable is queued once per batch, and the first distance reported for it
                // is the one kept.
                if(!voxelElementsHit.Contains(voxelElement)) {
                    bool added = false;
                    // Insertion keeps distances ascending: with [1, 4] queued, a hit at 2 goes in
                    // at index 1, giving [1, 2, 4]. The test is strict, so an equal distance goes
                    // after the existing entries.
                    for(int i = 0; i < numVoxelElementHits; i++) {
                        if(voxelElementsHitDistances[i] > distanceSqr) {
                            voxelElementsHit.Insert(i, voxelElement);
                            voxelElementsHitDistances.Insert(i, distanceSqr);
                            numVoxelElementHits++;
                            added = true;
                            break;
                        }
                    }

                    if(!added) {
                        voxelElementsHit.Add(voxelElement);
                        voxelElementsHitDistances.Add(distanceSqr);
                        numVoxelElementHits++;
                    }

                    if(!registeredHit) {
                        VoxelWeaponManager.RegisterVoxelWeaponHit(this);
                        registeredHit = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true for any hittable that is not a voxel element. A voxel element passes only if it
    /// clears the same holder and faction filters as HitVoxelElement and was not already checked by
    /// this weapon on this frame. It is stamped either way, so a second check in the same frame
    /// returns false.
    /// </summary>
    public bool HitVoxelElementChecks (VoxelWeaponHittable voxelHittable, int frameCount) {
        bool distinctCheck = true;
        if(voxelHittable.IsVoxelElement()) {
            VoxelElement voxelElement = voxelHittable.GetVoxelElement();
            bool skipTest = !hasParentWeapon || !voxelElement.bodyPart;
            distinctCheck = false;
            if(skipTest || voxelElement.bodyPart.enemy != parentWeapon.characterHolding) {
                //arena enemy vs enemy damage
                if(!GameManager.IsArena | skipTest == true || voxelElement.bodyPart.enemy.faction < 0 || parentWeapon.characterHolding == null || parentWeapon.characterHolding.GetEnemy() == null || parentWeapon.characterHolding.GetFaction() != voxelElement.bodyPart.enemy.faction) {
                    distinctCheck = voxelElement.lastHitCheckFrame != frameCount || voxelElement.lastHitCheckVoxelWeapon != this;
                }
            }
            voxelElement.lastHitCheckFrame = frameCount;
            voxelElement.lastHitCheckVoxelWeapon = this;
        }

        return distinctCheck;
    }

    /// <summary>
    /// Same distance-ordered insertion as HitVoxelElement, but with no filters and no duplicate
    /// test, so a hittable passed twice is queued twice.
    /// </summary>
    public void HitVoxelElementSkipChecks (VoxelWeaponHittable voxelHittable, float distanceSqr) {
        if(!hasSetupVoxelHitLists) {
            SetupVoxelHitLists();
        }
        bool added = false;
        for(int i = 0; i < numVoxelElementHits; i++) {
            if(voxelElementsHitDistances[i] > distanceSqr) {
                voxelElementsHit.Insert(i, voxelHittable);
                voxelElementsHitDistances.Insert(i, distanceSqr);
                numVoxelElementHits++;
                added = true;
                break;
            }
        }

        if(!added) {
            voxelElementsHit.Add(voxelHittable);
            voxelElementsHitDistances.Add(distanceSqr);
            numVoxelElementHits++;
        }

        if(!registeredHit) {
            VoxelWeaponManager.RegisterVoxelWeaponHit(this);
            registeredHit = true;
        }
    }

    int previousPosWriteIndex;
    int previousPosReadIndex;
    bool resetPreviousPositions;

    /// <summary>
    /// Fills six bounding planes for the swept volume; both arrays need at least six entries. Each
    /// normal averages the previous buffered axis with the live transform axis, then normalizes it.
    /// The front and back planes pass through the previous and live positions, and the side planes
    /// sit half of damageWidth and damageHeight from the previous position.
    /// </summary>
    public void SwingPlanes (ref Vector3[] planeNormals, ref Vector3[] planePoints) {
        Vector3 forwardSum = (PreviousForward + transform.forward).normalized;
        Vector3 upSum = (PreviousUp + transform.up).normalized;
        Vector3 rightSum = (PreviousRight + transform.right).normalized;

        planeNormals[0] = forwardSum;
        planeNormals[1] = -forwardSum;
        planeNormals[2] = rightSum;
        planeNormals[3] = -rightSum;
        planeNormals[4] = upSum;
        planeNormals[5] = -upSum;

        //initial front is old position, forward is current
        planePoints[0] = PreviousPosition;
        planePoints[1] = transform.position;

        planePoints[2] = PreviousPosition - rightSum * damageWidth * 0.5f;
        planePoints[3] = PreviousPosition + rightSum * damageWidth * 0.5f;
        planePoints[4] = PreviousPosition - upSum * damageHeight * 0.5f;
        planePoints[5] = PreviousPosition + upSum * damageHeight * 0.5f;
    }

    Vector3[] SSP = new Vector3[3];
    /// <summary>
    /// Returns the same cached array on every call, so each call overwrites the points an earlier
    /// caller received.
    /// </summary>
    public Vector3[] SlicePlanePoints () {
        SSP[0] = PreviousPosition;
        SSP[1] = transform.position;
        SSP[2] = SSP[1] + transform.up * damageHeight;
        return SSP;
    }

    Vector3[] TTP = new Vector3[4];
    /// <summary>
    /// Corners of the quad swept by an edge of length damageHeight: from the previous position
    /// along PreviousUp, and from the live position along transform.up; the array is shared between
    /// calls.
    /// </summary>
    public Vector3[] TriangleTestPoints () {
        Vector3 previousPos = PreviousPosition;
        TTP[0] = previousPos;
        TTP[1] = previousPos + PreviousUp * damageHeight;
        TTP[2] = transform.position;
        TTP[3] = TTP[2] + transform.up * damageHeight;
        return TTP;
    }

    int sphereExtentFrame = -1;
    [System.NonSerialized]
    public Vector3 sphereExtentCenter;
    [System.NonSerialized]
    public float sphereExtentRadius;

    /// <summary>
    /// Computes at most once per frame, keyed by Time.frameCount, so later calls in the same frame
    /// keep the first result even if the buffer has advanced.
    /// </summary>
    public void GetSphereExtent () {
        int frameCount = Time.frameCount;
        if(sphereExtentFrame < frameCount) {
            sphereExtentFrame = frameCount;

            Vector3 la = PreviousPosition;
            Vector3 lb = CurrentPosition;

            // Centered midway between the previous and current positions, with a radius of half
            // the PrideTor.Vector3Magnitude of that step plus twice damageRadius.
            if(usePointLineTest) {
                float dirX = lb.x - la.x;
                float dirY = lb.y - la.y;
                float dirZ = lb.z - la.z;
                float sqrDist = PrideTor.Vector3Magnitude(dirX, dirY, dirZ);

                sphereExtentCenter.x = la.x + dirX * 0.5f;
                sphereExtentCenter.y = la.y + dirY * 0.5f;
                sphereExtentCenter.z = la.z + dirZ * 0.5f;
                sphereExtentRadius = sqrDist * 0.5f + damageRadius * 2f;

                return;
            }

            // Averages the four quad corners. With la (0,0,0), lb (2,0,0), both ups (0,1,0) and
            // damageHeight 0.5, the center is (1, 0.25, 0) and the farthest corner is about 1.03
            // away.
            Vector3 boxTo = PreviousUp;
            boxTo.x *= damageHeight;
            boxTo.y *= damageHeight;
            boxTo.z *= damageHeight;
            float lac4x = la.x + boxTo.x;
            float lac4y = la.y + boxTo.y;
            float lac4z = la.z + boxTo.z;

            Vector3 boxFrom = transform.up;
            boxFrom.x *= damageHeight;
            boxFrom.y *= damageHeight;
            boxFrom.z *= damageHeight;
            float lac3x = lb.x + boxFrom.x;
            float lac3y = lb.y + boxFrom.y;
            float lac3z = lb.z + boxFrom.z;

            sphereExtentCenter.x = (lac3x + la.x + lb.x + lac4x) * 0.25f;
            sphereExtentCenter.y = (lac3y + la.y + lb.y + lac4y) * 0.25f;
            sphereExtentCenter.z = (lac3z + la.z + lb.z + lac4z) * 0.25f;

            float d1 = PrideTor.DistanceSqr(sphereExtentCenter, lac3x, lac3y, lac3z);
            float d2 = PrideTor.DistanceSqr(sphereExtentCenter, lac4x, lac4y, lac4z);
            float d3 = PrideTor.DistanceSqr(sphereExtentCenter, lb.x, lb.y, lb.z);
            float d4 = PrideTor.DistanceSqr(sphereExtentCenter, la.x, la.y, la.z);

            // The square root of the largest squared corner distance, padded by damageRadius,
            // bounds the whole quad.
            sphereExtentRadius = Mathf.Sqrt(Mathf.Max(d1, d2, d3, d4)) + damageRadius;
        }
    }

    void OnDrawGizmos () {
        if(usePointLineTest) {
            if(debugDrawCollision) {
                Gizmos.color = new Color(0f, 1f, 0f, 0.2f);
                Gizmos.DrawSphere(sphereExtentCenter, sphereExtentRadius);

                Gizmos.color = new Color(0f, 0.1f, 1f, 0.2f);
                Gizmos.DrawSphere(PreviousPosition, damageRadius);
            }

            Gizmos.color = new Color(1f, 0.1f, 0f, 0.2f);
            Gizmos.DrawSphere(transform.position, damageRadius);
            
        } else if(useNearPlaneTest) {
            if(debugDrawCollision) {
                if(Application.isPlaying) {
                    Gizmos.color = new Color(0f, 1f, 0f, 0.2f);
                    if(hasBullet) {
                        float r = damageRadius;
                        float d = r * 2;
                        Vector3 p0 = PreviousPosition;
                        Vector3 p1 = CurrentPosition + CurrentUp * damageHeight;
                        Vector3 dir = p1 - p0;
                        float mag = dir.magnitude;
                        dir = dir.normalized;
                        // Spheres are spaced one diameter apart from p0, plus one at p1: with
                        // radius 0.2 and a 1.0 path, spheres sit at 0 and 0.4, then at p1.
                        int numSpheres = Mathf.FloorToInt(mag / d);
                        for(int i = 0; i < numSpheres; ++i) {
                            Gizmos.DrawSphere(p0 + dir * i * d, r);
                        }
                        Gizmos.DrawSphere(p1, r);
                    } else {
                        Gizmos.DrawSphere(sphereExtentCenter, sphereExtentRadius);
                    }

                    // Before the first sample the buffers hold zero vectors, and LookRotation
                    // cannot build a rotation from a zero vector.
                    if((PreviousForward.x == 0 && PreviousForward.y == 0 && PreviousForward.z == 0) || (PreviousUp.x == 0 && PreviousUp.y == 0 && PreviousUp.z == 0)) {
                        return;
                    }

                    Gizmos.matrix = Matrix4x4.TRS(PreviousPosition, Quaternion.LookRotation(PreviousForward, PreviousUp), Vector3.one);
                    Gizmos.color = new Color(0f, 0.1f, 1f, 0.2f);
                    if(useSeparateWidthDepth) {
                        Gizmos.DrawCube(new Vector3(0, damageHeight * 0.5f, 0), new Vector3(damageWidth, damageHeight, damageRadius));
                    } else {
                        Gizmos.DrawCube(new Vector3(0, damageHeight * 0.5f, 0), new Vector3(damageRadius, damageHeight, damageRadius));
                    }
                    Gizmos.matrix = Matrix4x4.identity;
                }
            }

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(1f, 0.1f, 0f, 0.2f);
            Gizmos.DrawCube(new Vector3(0, damageHeight * 0.5f, 0), new Vector3(damageRadius, damageHeight, damageRadius));
            Gizmos.matrix = Matrix4x4.identity;
        } else {
            if(debugDrawCollision) {
                Vector3 PositionTemp = transform.position;
                Vector3 forwardTemp = transform.forward;
                Vector3 upTemp = transform.up;

                // The transform is moved to the previous position only while the previous-pose
                // gizmo is drawn, then put back before returning.
                transform.position = PreviousPosition;
                transform.rotation.SetLookRotation(PreviousForward, PreviousUp);

                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.color = new Color(0f, 0.1f, 1f, 0.2f);
                Gizmos.DrawCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));

                Gizmos.color = new Color(0f, 0.1f, 1f, 0.5f);
                Gizmos.DrawWireCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));

                Gizmos.color = new Color(0.5f, 0.75f, 1.5f, 0.5f);
                Gizmos.DrawLine(Vector3.zero, Vector3.forward * 0.3f);
                Gizmos.DrawLine(Vector3.up * -damageHeight * 0.5f, Vector3.up * damageHeight * 0.5f);
                Gizmos.DrawLine(Vector3.right * -damageWidth * 0.5f, Vector3.right * damageWidth * 0.5f);

                Gizmos.matrix = Matrix4x4.identity;

                transform.position = PositionTemp;
                transform.rotation.SetLookRotation(forwardTemp, upTemp);
                return;
            }

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(1f, 0.1f, 0f, 0.2f);
            Gizmos.DrawCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));

            Gizmos.color = new Color(1f, 0.1f, 0f, 0.5f);
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(damageWidth, damageHeight, 0.001f));

            Gizmos.color = new Color(1f, 0.75f, 0.5f, 0.5f);
            Gizmos.DrawLine(Vector3.zero, Vector3.forward * 0.3f);
            Gizmos.DrawLine(Vector3.up * -damageHeight * 0.5f, Vector3.up * damageHeight * 0.5f);
            Gizmos.DrawLine(Vector3.right * -damageWidth * 0.5f, Vector3.right * damageWidth * 0.5f);

            Gizmos.matrix = Matrix4x4.identity;
        }
    }
}

/*
 * Keeps an enemy's movement in step across a networked game. The simulating side packs changed
 * position, rotation, speed or ragdoll hip data into small byte packets, and the receiving side
 * unpacks them into a ring buffer of timestamped updates. Each late-update pass reads that buffer
 * a short delay in the past and interpolates between the two samples around that moment, nudging
 * the ragdoll toward the sent hip position when knocked out. The packers share last-sent caches
 * and per-field change indices, and compare those indices with the packet index every client has
 * acknowledged, so a field is repeated until all clients have it. Nav-agent movement is mirrored
 * onto the visible transform with optional ground snapping.
 */
using System;
using UnityEngine;

public partial class Enemy : MonoBehaviour, IEnemyTarget {
    /// <summary>
    /// Unpacks one plain movement packet into the next ring-buffer slot. Length is the whole packet
    /// size the packers write (length byte, two-byte enemy index, payload), while the offsets here
    /// start at the payload. So a 19-byte packet has its position at 0-7, three half Euler angles
    /// at 8-13 and its speed at 14-15. Fields a packet lacks keep their previous lastReceived
    /// values, and speed falls back to zero.
    /// </summary>
    public void ClientSyncEnemyMovement(byte[] data, int start, int length, float receivedTime) {
        // Does nothing until the buffer has been allocated and its first slot exists.
        if (netClientUpdates != null && netClientUpdates[0] != null) {
            // Records the slot about to be written as the newest one, which GetInterpolatedInfo
            // walks back from.
            netClientLastUpdateBufferIndex = netClientUpdateBufferIndex;
            NetClientUpdate netClientUpdate = netClientUpdates[netClientUpdateBufferIndex];
            float receivedSpeed = 0f;
            // 19 and 17 are the full-rotation lengths; 15 and 13 are the Y-angle lengths.
            if (length == 19 || length == 17) {
                bool hasFullRotation;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation);
                if (length == 19) {
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                    // Reads three half-float Euler angles at 8, 10 and 12 and the speed at 14,
                    // matching the position, rotation and speed layout.
                    lastReceivedRotation = Quaternion.Euler(Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 10)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 12)));
                    receivedSpeed = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 14));
                } else if (!hasFullRotation) {
                    // The flag returned by DecompressPosition decides how the bytes after the
                    // position are read: when false they are three Euler angles, otherwise a
                    // speed.
                    lastReceivedRotation = Quaternion.Euler(Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 10)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 12)));
                } else {
                    receivedSpeed = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8));
                }
            } else if (length == 15 || length == 13) {
                bool hasFullRotation;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation);
                if (length == 15) {
                    // 15 bytes carry the position, a half Y angle at 8 and the speed at 10.
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                    receivedSpeed = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 10));
                } else if (!hasFullRotation) {
                    // The packers produce two 13-byte layouts, position plus Y angle and position
                    // plus speed, and the flag from DecompressPosition chooses between them.
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                } else {
                    receivedSpeed = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8));
                }
            } else if (length == 11) {
                bool hasFullRotation;
                // An 11-byte packet carries position only, leaving rotation as last received.
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation);
            } else if (length == 9) {
                // Rotation-only packets start at offset 0: 9 bytes hold three half Euler angles, 5
                // bytes a single half Y angle.
                lastReceivedRotation = Quaternion.Euler(Mathf.HalfToFloat(BitConverter.ToUInt16(data, start)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 2)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 4)));
            } else if (length == 5) {
                lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start)), 0f);
            }
            // Velocity is rebuilt as the speed along the received facing, rotation times (0, 0,
            // speed). A speed of 2 while facing yaw 90 yields (2, 0, 0).
            netClientUpdate.Set(receivedTime, lastReceivedPosition, lastReceivedRotation, lastReceivedRotation * new Vector3(0f, 0f, receivedSpeed), false);
            netClientUpdate.hasBasicRagdollData = false;
            // Advances the write index around the ring; with a buffer length of 10, index 9 wraps
            // to 0.
            int nextIndex = (netClientUpdateBufferIndex + 1) % NetClientUpdatesBufferLength;
            netClientUpdateBufferIndex = nextIndex;
            numClientUpdatesReceived++;
            netClientLastUpdateHadRagdoll = false;
            // centerPoint is refreshed one unit above the received position before UpdateLOD runs.
            centerPoint = lastReceivedPosition;
            centerPoint.y += 1f;
            UpdateLOD();
        }
    }

    /// <summary>
    /// Unpacks a knocked-out packet into the next ring slot. The length alone says which parts are
    /// present: an 8-byte position first, then the hips as three 4-byte floats. So a 23-byte packet
    /// has its position at 0-7 and hips at 8-19, and a 15-byte one has hips at 0-11.
    /// </summary>
    public void ClientSyncEnemyMovementKOedFast(byte[] data, int start, int length, float receivedTime) {
        if (netClientUpdates != null && netClientUpdates[0] != null) {
            netClientLastUpdateBufferIndex = netClientUpdateBufferIndex;
            NetClientUpdate netClientUpdate = netClientUpdates[netClientUpdateBufferIndex];
            bool hasPosition = length == 25 || length == 23 || length == 13 || length == 11;
            bool hasRotation = false;
            bool hasHips = length == 25 || length == 23 || length == 17 || length == 15;
            netClientUpdates[netClientUpdateBufferIndex].hasBasicRagdollData = hasHips;
            // hipsOffset counts the bytes in front of the hip floats: 8 after a position, plus 2
            // when a Y angle precedes them.
            int hipsOffset = 0;
            if (hasPosition) {
                bool hasFullRotation;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation);
                hipsOffset = 8;
                if (hasRotation) {
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                }
            } else if (hasRotation) {
                lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start)), 0f);
            }
            if (hasRotation) {
                hipsOffset += 2;
            }
            if (hasHips) {
                netUpdateLastHipsX = BitConverter.ToSingle(data, start + hipsOffset);
                netUpdateLastHipsY = BitConverter.ToSingle(data, start + hipsOffset + 4);
                netUpdateLastHipsZ = BitConverter.ToSingle(data, start + hipsOffset + 8);
            }
            // Without hips in the packet, the hip values stored last in the netUpdateLastHips
            // fields are reused, so the sample still carries a ragdoll position.
            Vector3 ragdollPos = new Vector3(netUpdateLastHipsX, netUpdateLastHipsY, netUpdateLastHipsZ);
            // Velocity is zero for knocked-out samples, and the hip position travels with the
            // sample for the ragdoll correction in GetInterpolatedInfo.
            netClientUpdate.Set(receivedTime, lastReceivedPosition, lastReceivedRotation, PrideTor.Vector3Zero, true, ragdollPos);
            netClientUpdate.hasBasicRagdollData = true;
            int nextIndex = (netClientUpdateBufferIndex + 1) % NetClientUpdatesBufferLength;
            netClientUpdateBufferIndex = nextIndex;
            numClientUpdatesReceived++;
            netClientLastUpdateHadRagdoll = true;
            centerPoint = lastReceivedPosition;
            centerPoint.y += 1f;
            UpdateLOD();
        }
    }

    /// <summary>
    /// Finds the two buffered samples around time and blends them, returning true only when it
    /// interpolated. With fewer than two updates it returns false and leaves the outputs untouched.
    /// When no pair brackets time, it copies the newest sample into the outputs but still returns
    /// false, so the callers below ignore them.
    /// </summary>
    protected bool GetInterpolatedInfo(float time, ref Vector3 position, ref Quaternion rotation, ref Vector3 velocity) {
        bool result = false;
        if (numClientUpdatesReceived < 2) {
            return false;
        }
        int fromIndex = -1;
        int toIndex = -1;
        // Walks backward from the newest slot. Each sample at or after time overwrites toIndex, so
        // toIndex ends at the earliest such sample, and the first older sample after that becomes
        // fromIndex. Samples at 10.0, 10.1 and 10.2 with time 10.15 give to = 10.2 and from =
        // 10.1.
        int bufferIndex = netClientLastUpdateBufferIndex;
        for (int i = 0; i < NetClientUpdatesBufferLength; i++) {
            if (netClientUpdates[bufferIndex].time >= time) {
                toIndex = bufferIndex;
            } else if (toIndex >= 0 && netClientUpdates[bufferIndex].time <= time) {
                fromIndex = bufferIndex;
                break;
            }
            bufferIndex--;
            if (bufferIndex < 0) {
                bufferIndex += NetClientUpdatesBufferLength;
            }
        }
        if (fromIndex >= 0 && toIndex >= 0) {
            NetClientUpdate from = netClientUpdates[fromIndex];
            NetClientUpdate to = netClientUpdates[toIndex];
            float fromTime = from.time;
            float toTime = to.time;
            // Rejects pairs in which either sample is more than two seconds older than the
            // requested time.
            if (fromTime < time - 2f || toTime < time - 2f) {
                return false;
            }
            // fromTime is strictly below time and toTime is at or above it, so the divisor is
            // positive and t lies in (0, 1]. From 10.1, to 10.2 and time 10.15 give t = 0.5.
            float t = (time - fromTime) / (toTime - fromTime);
            position = Vector3.LerpUnclamped(from.position, to.position, t);
            rotation = Quaternion.Slerp(from.rotation, to.rotation, t);
            velocity = Vector3.LerpUnclamped(from.velocity, to.velocity, t);
            // Ragdoll correction runs only while knocked down, with both samples carrying ragdoll
            // data and at least one carrying hip data.
            if (hasRagdoll && IsKnockedDown && from.hasRagdollData && to.hasRagdollData && (from.hasBasicRagdollData || to.hasBasicRagdollData)) {
                // The first entry of ragdollRigidbodiesToSync names the body whose position is
                // compared with the sent hips.
                Rigidbody rigidbody = ragdoll.ragdollRigidbodies[ragdoll.ragdollRigidbodiesToSync[0]];
                if (rigidbody && hipsTransform != null) {
                    Vector3 fromRagdollPosition = from.ragdollPosition;
                    // The senders below add 1000 to the hip height, so that offset is removed
                    // before comparing.
                    fromRagdollPosition.y -= 1000f;
                    Vector3 toRagdollPosition = to.ragdollPosition;
                    toRagdollPosition.y -= 1000f;
                    Vector3 hipsError = Vector3.LerpUnclamped(fromRagdollPosition, toRagdollPosition, t) - rigidbody.position;
                    float hipsErrorSqr = hipsError.sqrMagnitude;
                    // Acts only when the squared error divided by the frame time exceeds 0.01, and
                    // either the body moves faster than 0.25 units per second or the error exceeds
                    // 0.1 units. An error of 0.05 (0.0025 squared) at 1/60 s gives 0.15 and passes
                    // the first test, but is still skipped for a resting body.
                    if (hipsErrorSqr / Time.unscaledDeltaTime > 0.010000001f && (rigidbody.velocity.sqrMagnitude > 0.0625f || hipsErrorSqr > 0.010000001f)) {
                        int bodyCount = ragdoll.ragdollRigidbodies.Length;
                        // Velocities and angular velocities are saved before the moves and written
                        // back after them, so each body keeps the motion it had before the nudge.
                        Vector3[] velocities = new Vector3[bodyCount];
                        Vector3[] angularVelocities = new Vector3[bodyCount];
                        Vector3[] targetPositions = new Vector3[bodyCount];
                        for (int j = 0; j < bodyCount; j++) {
                            if (ragdoll.ragdollRigidbodies[j] != null) {
                                velocities[j] = ragdoll.ragdollRigidbodies[j].velocity;
                                angularVelocities[j] = ragdoll.ragdollRigidbodies[j].angularVelocity;
                                // Every body shifts by a quarter of the hip error, closing the gap
                                // over several frames; an error of 0.4 units moves each body 0.1.
                                targetPositions[j] = ragdoll.ragdollRigidbodies[j].position + hipsError * 0.25f;
                            }
                        }
                        for (int k = 0; k < bodyCount; k++) {
                            // Bodies whose target came out NaN stay where they are.
                            if (ragdoll.ragdollRigidbodies[k] != null && !float.IsNaN(targetPositions[k].x)) {
                                ragdoll.ragdollRigidbodies[k].MovePosition(targetPositions[k]);
                            }
                        }
                        for (int l = 0; l < bodyCount; l++) {
                            if (ragdoll.ragdollRigidbodies[l] != null) {
                                ragdoll.ragdollRigidbodies[l].velocity = velocities[l];
                                ragdoll.ragdollRigidbodies[l].angularVelocity = angularVelocities[l];
                            }
                        }
                    }
                }
            }
            result = true;
        } else {
            // With no bracketing pair, the newest sample is copied out but result stays false.
            NetClientUpdate netClientUpdate = netClientUpdates[netClientLastUpdateBufferIndex];
            position = netClientUpdate.position;
            rotation = netClientUpdate.rotation;
            velocity = netClientUpdate.velocity;
        }
        return result;
    }

    /// <summary>
    /// Stores and returns the same value. It is true when lunging is enabled, the enemy is not
    /// stopped and its weapon allows it, and the enemy is angry or allowed a lunge. The target must
    /// also be set, between 3 and 3.5 units away (squared 9 to 12.25, both exclusive) and within 10
    /// degrees of straight ahead.
    /// </summary>
    protected bool CheckLungeConditions(float distanceToTargetSqr, out bool result) {
        result = canLunge && !stopped && (!hasWeapon || weapon.CanLunge()) && (allowLungeNextAttack || emotionalState == EmotionalState.Angry) && (distanceToTargetSqr > 9f && distanceToTargetSqr < 12.25f && target != null && !target.Equals(null)) && GetAngleToTarget() < 10f;
        return result;
    }

    /// <summary>
    /// Returns the angle in degrees, 0 to 180, between the enemy's forward and the direction to the
    /// target, with the target moved to the enemy's own height so height difference does not count.
    /// A target directly to the side gives 90.
    /// </summary>
    protected float GetAngleToTarget() {
        Vector3 targetPosition = target.GetTargetPosition();
        targetPosition.y = base.transform.localPosition.y;
        return Vector3.Angle(base.transform.forward, targetPosition - base.transform.localPosition);
    }

    /// <summary>
    /// Inspector context-menu action that picks the nearest Weapon in the scene by squared distance
    /// and stores it in sittingOnWeapon. If no weapons are found, the field is left unchanged.
    /// </summary>
    [ContextMenu("Find Sitting Weapon")]
    public void FindSittingWeapon() {
        Weapon[] weapons = FindObjectsOfType<Weapon>();
        float nearestDistanceSqr = float.PositiveInfinity;
        Weapon nearestWeapon = null;
        for (int i = 0; i < weapons.Length; i++) {
            float distanceSqr = PrideTor.DistanceSqr(base.transform.position, weapons[i].transform.position);
            if (distanceSqr < nearestDistanceSqr) {
                nearestDistanceSqr = distanceSqr;
                nearestWeapon = weapons[i];
            }
        }
        if (nearestWeapon != null) {
            sittingOnWeapon = nearestWeapon;
        }
    }

    /// <summary>
    /// Drops the enemy onto the ground below its nav agent. The ray starts 0.75 units above and
    /// reaches 2.5 units, so ground from 0.75 above to 1.75 below is found, and the enemy is placed
    /// 0.025 above the hit.
    /// </summary>
    [ContextMenu("Do Snap Down")]
    public void DoNavSnapDown() {
        if (navMeshAgentTransform) {
            Vector3 position = navMeshAgentTransform.localPosition;
            position.y += 0.75f;
            if (Physics.Raycast(position, Vector3Down, out var hitInfo, 2.5f, LayerManager.StaticDefaultAndNoParticlesMask)) {
                position.y = hitInfo.point.y + 0.025f;
                xform.localPosition = position;
                // previousPosition is updated so the late-update change checks do not move the
                // enemy again, and the RVO controller is teleported to the same point.
                previousPosition.x = position.x;
                previousPosition.y = position.y;
                previousPosition.z = position.z;
                if (rvoController) {
                    rvoController.Teleport(position);
                }
            }
        }
    }

    /// <summary>
    /// Before combat, either drives the non-combat animation and keeps the weapon posed, returning
    /// early, or mirrors the nav agent's position onto the transform.
    /// </summary>
    public virtual void DoLateUpdatePreCombat() {
        if (nonCombatAnimaton && nonCombatAnimaton.hasStarted) {
            forceBlinkFace = nonCombatAnimaton.forceBlinkFace;
            nonCombatAnimaton.UpdateAnimation(thisAnimator);
            if (nonCombatStaticWeapon && weapon) {
                // showStaticWeapon chooses between copying the static prop's pose and holding the
                // weapon at the hand's position and axes.
                if (nonCombatAnimaton.showStaticWeapon) {
                    weapon.transform.position = nonCombatStaticWeapon.transform.position;
                    weapon.transform.rotation = nonCombatStaticWeapon.transform.rotation;
                } else {
                    Transform handTransform = HandTransform;
                    weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
                }
            }
            return;
        }
        Vector3 localPosition = navMeshAgentTransform.localPosition;
        // Moves only on a horizontal change above 0.01 units; changes in height alone are ignored.
        if (Mathf.Abs(previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - localPosition.z) > 0.01f) {
            // Snaps to the ground only while the LOD is visible, using the same 0.75 lift, 2.5 ray
            // and 0.025 clearance as DoNavSnapDown but a mask of the default and environment-only
            // layers.
            if (snapToGround && lodIsVisible) {
                localPosition.y += 0.75f;
                if (Physics.Raycast(localPosition, Vector3Down, out var hitInfo, 2.5f, (1 << LayerManager.DefaultLayer) | (1 << LayerManager.EnvironmentOnlyLayer))) {
                    float y = hitInfo.point.y;
                    localPosition.y = y + 0.025f;
                }
            }
            xform.localPosition = localPosition;
            previousPosition.x = localPosition.x;
            previousPosition.y = localPosition.y;
            previousPosition.z = localPosition.z;
        }
    }

    /// <summary>
    /// Each frame, mirrors the nav agent onto the visible transform while the agent is active, and
    /// the reverse while on an off-mesh link.
    /// </summary>
    public virtual void DoLateUpdate() {
        // Clears hitForce every frame, so forces from earlier frames are not carried over.
        hitForce.x = 0f;
        hitForce.y = 0f;
        hitForce.z = 0f;
        // The flag keeps the enemy from being added to the reaction-animation list more than once.
        if (!setToUpdateReactionAnimations && RequiresReactionAnimationUpdate()) {
            setToUpdateReactionAnimations = true;
            EnemyManager.EnemiesRequiringReactionAnimationUpdate.Add(this);
        }
        if (navAgentActivated && !wasOnOffMeshLink) {
            Vector3 localPosition = navMeshAgentTransform.localPosition;
            float deltaX = previousPosition.x - localPosition.x;
            float deltaZ = previousPosition.z - localPosition.z;
            // Copies the position when X or Z has moved past MinDifForPositionUpdate in the
            // positive direction or past MinDifForPositionUpdateNeg in the negative one.
            if (deltaX > MinDifForPositionUpdate || deltaX < MinDifForPositionUpdateNeg || deltaZ > MinDifForPositionUpdate || deltaZ < MinDifForPositionUpdateNeg) {
                if (snapToGround && lodIsVisible) {
                    localPosition.y += 0.75f;
                    if (Physics.Raycast(localPosition, Vector3Down, out var hitInfo, 2.5f, (1 << LayerManager.DefaultLayer) | (1 << LayerManager.EnvironmentOnlyLayer))) {
                        float y = hitInfo.point.y;
                        localPosition.y = y + 0.025f;
                    }
                }
                xform.localPosition = localPosition;
                previousPosition.x = localPosition.x;
                previousPosition.y = localPosition.y;
                previousPosition.z = localPosition.z;
            }
            // Rotation is followed while moving, while a pickup is involved, or while there is no
            // target; a stopped enemy with a target keeps its own facing.
            if (!stopped || pickingUpWeapon || weaponToPickUp || !hasTarget) {
                bool facingPickup = !pickingUpWeapon && weaponToPickUp;
                // The enemy does not turn to face a pickup whose slot is already filled: a weapon
                // when the pickup is not a shield, or a shield when it is.
                if (facingPickup && ((weapon && !weaponToPickUp.isShield) || (hasShield && weaponToPickUp.isShield))) {
                    facingPickup = false;
                }
                if (facingPickup) {
                    facingPickup = RotateToFacePickup();
                }
                // The nav agent's rotation is copied only if any component changed and the enemy
                // is neither turning toward a pickup nor picking one up.
                if (!facingPickup && !pickingUpWeapon) {
                    Quaternion localRotation = navMeshAgentTransform.localRotation;
                    if (previousRotation.y != localRotation.y || previousRotation.z != localRotation.z || previousRotation.x != localRotation.x || previousRotation.w != localRotation.w) {
                        xform.localRotation = localRotation;
                        previousRotation.x = localRotation.x;
                        previousRotation.y = localRotation.y;
                        previousRotation.z = localRotation.z;
                        previousRotation.w = localRotation.w;
                    }
                }
            }
        } else if (navAgentActivated) {
            Teleport(xform.localPosition);
            navMeshAgentTransform.localRotation = xform.localRotation;
        }
    }

    /// <summary>
    /// Wraps the yaw into [0, 360) and stores it as a half float. For example, -90 becomes 270, and
    /// between 256 and 512 half precision holds values to steps of 0.25 degrees.
    /// </summary>
    private static ushort CompressYAngleToUInt16(float angle) {
        while (angle < 0f) {
            angle += 360f;
        }
        return Mathf.FloatToHalf(angle % 360f);
    }

    /// <summary>
    /// Inverse of CompressYAngleToUInt16, giving back degrees.
    /// </summary>
    private static float DecompressYAngleFromUInt16(ushort angle) {
        return Mathf.HalfToFloat(angle);
    }

    /// <summary>
    /// Host side. When the host simulates the enemy it sends its movement, and when the host
    /// controls a knocked-out ragdoll it sends hip data. Otherwise it plays back the packets from
    /// the client that controls the ragdoll.
    /// </summary>
    public void DoLateUpdateMultiplayerHost(int currentPacketGroup) {
        // When this enemy's packet group is not the current one, the last-sent caches are
        // overwritten, so the change checks in the packers compare against these values instead of
        // what was last sent.
        if (netClientUpdateGroup != currentPacketGroup) {
            netUpdateLastPositionZone = 65532;
            netUpdateLastPositionX = 65532;
            netUpdateLastPositionY = 65532;
            netUpdateLastPositionZ = 65532;
            netUpdateLastRotationY = 65532;
            netUpdateLastHipsX = 65532f;
            netUpdateLastHipsY = 65532f;
            netUpdateLastHipsZ = 65532f;
        }
        float yaw = base.transform.localEulerAngles.y;
        if (!IsKnockedDown) {
            // syncFullRotation selects the three-angle packer over the Y-angle one; a null packet
            // means nothing needs sending.
            if (!syncFullRotation) {
                byte[] packet = PackEnemyMoveData(base.transform.localPosition, CompressYAngleToUInt16(yaw), VelocityHost.magnitude);
                if (packet != null) {
                    CharacterManager.AddEnemyMoveData(packet);
                }
            } else {
                byte[] packet = PackEnemyMoveData(base.transform.localPosition, base.transform.localRotation, VelocityHost.magnitude);
                if (packet != null) {
                    CharacterManager.AddEnemyMoveData(packet);
                }
            }
            return;
        }
        if (thisPlayerIsRagdollController) {
            if (hipsTransform != null) {
                Vector3 sentHipsPosition = hipsTransform.position;
                // Hip height is sent 1000 units higher, and GetInterpolatedInfo subtracts it
                // again.
                sentHipsPosition.y += 1000f;
                byte[] packet = PackEnemyMoveKOedFastData(base.transform.localPosition, CompressYAngleToUInt16(yaw), sentHipsPosition);
                if (packet != null) {
                    CharacterManager.AddEnemyMoveData(packet);
                }
            }
            return;
        }
        Vector3 netPosition = base.transform.localPosition;
        Quaternion netRotation = base.transform.localRotation;
        Vector3 netVelocity = default(Vector3);
        float enemyMovePacketFrequency = CharacterManager.EnemyMovePacketFrequency;
        // Playback lags by one packet interval plus at least 0.05 s: an interval of 0.1 gives 0.15
        // s, and 0.2 gives 0.3 s.
        float playbackDelay = enemyMovePacketFrequency + Mathf.Max(0.05f, enemyMovePacketFrequency * 0.5f);
        // Transforms are touched only when a bracketing pair exists, so a stale or short buffer
        // leaves the enemy in place.
        if (GetInterpolatedInfo(Time.realtimeSinceStartup - playbackDelay, ref netPosition, ref netRotation, ref netVelocity)) {
            base.transform.localPosition = netPosition;
            if (!IsKnockedDown && !netIgnoreRotation) {
                base.transform.localRotation = netRotation;
            }
            netClientVelocity = netVelocity;
        }
    }

    /// <summary>
    /// Client side. Sends hip data for a knocked-out enemy whose ragdoll this player controls, and
    /// otherwise plays back the host's packets.
    /// </summary>
    public virtual void DoLateUpdateMultiplayerClient() {
        if (IsKnockedDown && thisPlayerIsRagdollController) {
            if (hipsTransform != null) {
                Vector3 sentHipsPosition = hipsTransform.position;
                sentHipsPosition.y += 1000f;
                float yaw = base.transform.localEulerAngles.y;
                byte[] packet = PackEnemyMoveKOedFastData(base.transform.localPosition, CompressYAngleToUInt16(yaw), sentHipsPosition);
                if (packet != null) {
                    CharacterManager.AddEnemyMoveData(packet);
                }
            }
            return;
        }
        Vector3 netPosition = base.transform.localPosition;
        Quaternion netRotation = base.transform.localRotation;
        Vector3 netVelocity = default(Vector3);
        float enemyMovePacketFrequency = CharacterManager.EnemyMovePacketFrequency;
        // Unlike the host, the extra delay is capped at 0.05 s: an interval of 0.2 gives 0.25 s,
        // and 0.06 gives 0.09 s.
        float playbackDelay = enemyMovePacketFrequency + Mathf.Min(0.05f, enemyMovePacketFrequency * 0.5f);
        if (GetInterpolatedInfo(Time.realtimeSinceStartup - playbackDelay, ref netPosition, ref netRotation, ref netVelocity)) {
            base.transform.localPosition = netPosition;
            if (!IsKnockedDown && !netIgnoreRotation) {
                base.transform.localRotation = netRotation;
            }
            netClientVelocity = netVelocity;
        }
    }

    /// <summary>
    /// Builds a delta packet with a Y angle and returns null when nothing needs sending. Byte 0
    /// holds the length and bytes 1-2 the enemy index. Then come the 8-byte compressed position,
    /// the 2-byte angle and the 2-byte half speed, each only if sent.
    /// </summary>
    protected byte[] PackEnemyMoveData(Vector3 position, ushort rotationY, float velocityMag) {
        bool sendPosition = false;
        bool sendRotation = false;
        // Any speed above 0.01 forces both position and speed into this packet and stamps both
        // with the current packet index.
        bool sendVelocity = velocityMag > 0.01f;
        if (sendVelocity) {
            sendPosition = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateIndexVelocityChanged = CharacterManager.EnemyUpdatePacketIndex;
        }
        // Each field keeps the packet index at which it last changed. While that index is above
        // the index every client in the current group has acknowledged, the field is resent even
        // if it has not changed since.
        if (netUpdateIndexVelocityChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendVelocity = true;
        }
        // The position is compressed into z, x, y and w, and any difference from the cached
        // netUpdateLastPosition values counts as a change.
        PTTRNet.CheckCompressPosition(position, sendVelocity, out var z, out var x, out var y, out var w);
        if (sendPosition || z != netUpdateLastPositionZone || x != netUpdateLastPositionX || y != netUpdateLastPositionY || w != netUpdateLastPositionZ) {
            sendPosition = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastPositionX = x;
            netUpdateLastPositionY = y;
            netUpdateLastPositionZ = w;
        }
        // Rotation is also resent at least once per second without a change.
        if (rotationY != netUpdateLastRotationY || netTimeLastSentRotation < Time.realtimeSinceStartup - 1f) {
            sendRotation = true;
            netUpdateIndexRotationChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastRotationY = rotationY;
            netTimeLastSentRotation = Time.realtimeSinceStartup;
        }
        if (netUpdateIndexPositionChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendPosition = true;
        }
        if (netUpdateIndexRotationChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendRotation = true;
        }
        if (sendPosition || sendRotation || sendVelocity) {
            // Lengths are 11 for position only, 13 for position with speed or with angle, 15 for
            // all three and 5 for the angle only. The two 13-byte layouts differ only in what
            // follows the position.
            int packetLength = 11;
            if (sendPosition && sendRotation && sendVelocity) {
                packetLength = 15;
            } else if (sendPosition && sendVelocity) {
                packetLength = 13;
            } else if (sendPosition && sendRotation) {
                packetLength = 13;
            } else if (sendRotation) {
                packetLength = 5;
            }
            byte[] packet = new byte[packetLength];
            packet[0] = (byte)packetLength;
            // Only the first two bytes of the enemy index's encoding are written.
            Array.Copy(BitConverter.GetBytes(enemyIndex), 0, packet, 1, 2);
            if (sendPosition) {
                Array.Copy(BitConverter.GetBytes(z), 0, packet, 3, 2);
                Array.Copy(BitConverter.GetBytes(x), 0, packet, 5, 2);
                Array.Copy(BitConverter.GetBytes(y), 0, packet, 7, 2);
                Array.Copy(BitConverter.GetBytes(w), 0, packet, 9, 2);
            }
            if (sendRotation) {
                if (sendPosition) {
                    Array.Copy(BitConverter.GetBytes(rotationY), 0, packet, 11, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(rotationY), 0, packet, 3, 2);
                }
            }
            // Speed goes right after the angle when one is sent (offset 13), otherwise right after
            // the position (offset 11).
            if (sendVelocity) {
                ushort halfVelocity = Mathf.FloatToHalf(velocityMag);
                if (sendRotation) {
                    Array.Copy(BitConverter.GetBytes(halfVelocity), 0, packet, 13, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(halfVelocity), 0, packet, 11, 2);
                }
            }
            return packet;
        }
        return null;
    }

    /// <summary>
    /// Uses the same delta scheme as the Y-angle packer but sends all three Euler angles as half
    /// floats. That gives lengths of 11, 13 (position and speed), 17 (position and angles), 9
    /// (angles only) and 19 (all three).
    /// </summary>
    protected byte[] PackEnemyMoveData(Vector3 position, Quaternion rotation, float velocityMag) {
        bool sendPosition = false;
        bool sendRotation = false;
        bool sendVelocity = velocityMag > 0.01f;
        if (sendVelocity) {
            sendPosition = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateIndexVelocityChanged = CharacterManager.EnemyUpdatePacketIndex;
        }
        if (netUpdateIndexVelocityChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendVelocity = true;
        }
        PTTRNet.CheckCompressPosition(position, sendVelocity, out var z, out var x, out var y, out var w);
        if (sendPosition || z != netUpdateLastPositionZone || x != netUpdateLastPositionX || y != netUpdateLastPositionY || w != netUpdateLastPositionZ) {
            sendPosition = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastPositionX = x;
            netUpdateLastPositionY = y;
            netUpdateLastPositionZ = w;
        }
        Vector3 eulerAngles = rotation.eulerAngles;
        ushort halfEulerX = Mathf.FloatToHalf(eulerAngles.x);
        ushort halfEulerY = Mathf.FloatToHalf(eulerAngles.y);
        ushort halfEulerZ = Mathf.FloatToHalf(eulerAngles.z);
        // A change in any half-precision angle, or a second without sending, resends the rotation.
        if (halfEulerX != netUpdateLastRotationX || halfEulerY != netUpdateLastRotationY || halfEulerZ != netUpdateLastRotationZ || netTimeLastSentRotation < Time.realtimeSinceStartup - 1f) {
            sendRotation = true;
            netUpdateIndexRotationChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastRotationX = halfEulerX;
            netUpdateLastRotationY = halfEulerY;
            netUpdateLastRotationZ = halfEulerZ;
            netTimeLastSentRotation = Time.realtimeSinceStartup;
        }
        if (netUpdateIndexPositionChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendPosition = true;
        }
        if (netUpdateIndexRotationChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendRotation = true;
        }
        if (sendPosition || sendRotation || sendVelocity) {
            int packetLength = 11;
            if (sendPosition && sendRotation && sendVelocity) {
                packetLength = 19;
            } else if (sendPosition && sendVelocity) {
                packetLength = 13;
            } else if (sendPosition && sendRotation) {
                packetLength = 17;
            } else if (sendRotation) {
                packetLength = 9;
            }
            byte[] packet = new byte[packetLength];
            packet[0] = (byte)packetLength;
            Array.Copy(BitConverter.GetBytes(enemyIndex), 0, packet, 1, 2);
            if (sendPosition) {
                Array.Copy(BitConverter.GetBytes(z), 0, packet, 3, 2);
                Array.Copy(BitConverter.GetBytes(x), 0, packet, 5, 2);
                Array.Copy(BitConverter.GetBytes(y), 0, packet, 7, 2);
                Array.Copy(BitConverter.GetBytes(w), 0, packet, 9, 2);
            }
            if (sendRotation) {
                if (sendPosition) {
                    Array.Copy(BitConverter.GetBytes(halfEulerX), 0, packet, 11, 2);
                    Array.Copy(BitConverter.GetBytes(halfEulerY), 0, packet, 13, 2);
                    Array.Copy(BitConverter.GetBytes(halfEulerZ), 0, packet, 15, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(halfEulerX), 0, packet, 3, 2);
                    Array.Copy(BitConverter.GetBytes(halfEulerY), 0, packet, 5, 2);
                    Array.Copy(BitConverter.GetBytes(halfEulerZ), 0, packet, 7, 2);
                }
            }
            if (sendVelocity) {
                ushort halfVelocity = Mathf.FloatToHalf(velocityMag);
                if (sendRotation) {
                    // Speed follows the three angles at offset 17, or the position at offset 11.
                    Array.Copy(BitConverter.GetBytes(halfVelocity), 0, packet, 17, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(halfVelocity), 0, packet, 11, 2);
                }
            }
            return packet;
        }
        return null;
    }

    /// <summary>
    /// Builds a knocked-out delta packet holding the compressed position and the hips as three full
    /// 4-byte floats. Each part is sent when it has changed or not yet been acknowledged by every
    /// client.
    /// </summary>
    protected byte[] PackEnemyMoveKOedFastData(Vector3 position, ushort rotationY, Vector3 hipsPosition) {
        bool sendPosition = false;
        bool sendRotation = false;
        bool sendHips = false;
        // false is passed where the plain packers pass their speed test.
        PTTRNet.CheckCompressPosition(position, false, out var z, out var x, out var y, out var w);
        if (z != netUpdateLastPositionZone || x != netUpdateLastPositionX || y != netUpdateLastPositionY || w != netUpdateLastPositionZ) {
            sendPosition = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastPositionX = x;
            netUpdateLastPositionY = y;
            netUpdateLastPositionZ = w;
        }
        float hipsX = hipsPosition.x;
        float hipsY = hipsPosition.y;
        float hipsZ = hipsPosition.z;
        // Hips count as changed when any coordinate is not approximately equal to its cached
        // value.
        if (!Mathf.Approximately(hipsX, netUpdateLastHipsX) || !Mathf.Approximately(hipsY, netUpdateLastHipsY) || !Mathf.Approximately(hipsZ, netUpdateLastHipsZ)) {
            sendHips = true;
            netUpdateIndexHipsChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastHipsX = hipsX;
            netUpdateLastHipsY = hipsY;
            netUpdateLastHipsZ = hipsZ;
        }
        if (netUpdateIndexPositionChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendPosition = true;
        }
        if (netUpdateIndexHipsChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            sendHips = true;
        }
        if (sendPosition || sendRotation || sendHips) {
            // The default of 15 is the header plus hips only; position with hips gives 23, and
            // position alone 11.
            int packetLength = 15;
            if (sendPosition && sendRotation && sendHips) {
                packetLength = 25;
            } else if (sendPosition && sendHips) {
                packetLength = 23;
            } else if (sendRotation && sendHips) {
                packetLength = 17;
            } else if (sendPosition && sendRotation) {
                packetLength = 13;
            } else if (sendPosition) {
                packetLength = 11;
            } else if (sendRotation) {
                packetLength = 5;
            }
            byte[] packet = new byte[packetLength];
            // Sets the high bit of the length byte; all lengths stay below 128, so the low seven
            // bits still hold the length.
            packet[0] = (byte)(packetLength | 0x80);
            Array.Copy(BitConverter.GetBytes(enemyIndex), 0, packet, 1, 2);
            if (sendPosition) {
                Array.Copy(BitConverter.GetBytes(z), 0, packet, 3, 2);
                Array.Copy(BitConverter.GetBytes(x), 0, packet, 5, 2);
                Array.Copy(BitConverter.GetBytes(y), 0, packet, 7, 2);
                Array.Copy(BitConverter.GetBytes(w), 0, packet, 9, 2);
            }
            if (sendRotation) {
                int rotationOffset = (sendPosition ? 11 : 3);
                Array.Copy(BitConverter.GetBytes(rotationY), 0, packet, rotationOffset, 2);
            }
            if (sendHips) {
                // Hips start after the header and whatever precedes them: offset 3, or 11 after a
                // position, plus 2 more after an angle.
                int hipsOffset = 3;
                if (sendPosition) {
                    hipsOffset += 8;
                }
                if (sendRotation) {
                    hipsOffset += 2;
                }
                Array.Copy(BitConverter.GetBytes(hipsX), 0, packet, hipsOffset, 4);
                Array.Copy(BitConverter.GetBytes(hipsY), 0, packet, hipsOffset + 4, 4);
                Array.Copy(BitConverter.GetBytes(hipsZ), 0, packet, hipsOffset + 8, 4);
            }
            return packet;
        }
        return null;
    }
}

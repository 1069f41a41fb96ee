using System;
using UnityEngine;

public partial class Enemy : MonoBehaviour, IEnemyTarget {
    /// <summary>
    /// Applies one movement packet from the host into the next ring-buffer slot. `start` points
    /// just past the 3-byte header (length byte plus a 2-byte enemy index). So the 8 bytes of
    /// compressed position sit at start..start+7, and any rotation or speed follows at start+8.
    /// </summary>
    public void ClientSyncEnemyMovement(byte[] data, int start, int length, float receivedTime) {
        // Does nothing until the update buffer has been allocated and its first slot filled.
        if (netClientUpdates != null && netClientUpdates[0] != null) {
            // Remembers the slot being written, so the interpolation search and its fallback start
            // from the newest update.
            netClientLastUpdateBufferIndex = netClientUpdateBufferIndex;
            NetClientUpdate netClientUpdate = netClientUpdates[netClientUpdateBufferIndex];
            float num = 0f;
            // Lengths 19 and 17 come from the full-rotation packer, which writes three half-float
            // Euler angles (6 bytes) after the position. Lengths 15 and 13 come from the yaw-only
            // packer, which writes one half-float yaw (2 bytes).
            if (length == 19 || length == 17) {
                bool hasFullRotation;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation);
                if (length == 19) {
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                    lastReceivedRotation = Quaternion.Euler(Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 10)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 12)));
                    num = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 14));
                } else if (!hasFullRotation) {
                    lastReceivedRotation = Quaternion.Euler(Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 10)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 12)));
                } else {
                    num = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8));
                }
            } else if (length == 15 || length == 13) {
                bool hasFullRotation2;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation2);
                if (length == 15) {
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                    num = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 10));
                } else if (!hasFullRotation2) {
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                } else {
                    num = Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 8));
                }
            } else if (length == 11) {
                bool hasFullRotation3;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation3);
            } else if (length == 9) {
                lastReceivedRotation = Quaternion.Euler(Mathf.HalfToFloat(BitConverter.ToUInt16(data, start)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 2)), Mathf.HalfToFloat(BitConverter.ToUInt16(data, start + 4)));
            } else if (length == 5) {
                lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start)), 0f);
            }
            // Speed is sent as a scalar, so velocity is rebuilt as that speed along the received
            // facing. For example, speed 2 facing +X gives (2, 0, 0). If the packet carried no
            // speed, the speed is 0.
            netClientUpdate.Set(receivedTime, lastReceivedPosition, lastReceivedRotation, lastReceivedRotation * new Vector3(0f, 0f, num), false);
            netClientUpdate.hasBasicRagdollData = false;
            // The slot index wraps, so the oldest update is overwritten once the buffer is full.
            int num2 = (netClientUpdateBufferIndex + 1) % NetClientUpdatesBufferLength;
            netClientUpdateBufferIndex = num2;
            numClientUpdatesReceived++;
            netClientLastUpdateHadRagdoll = false;
            centerPoint = lastReceivedPosition;
            // The centre point sits 1 unit above the synced root position. LOD decisions use that
            // point.
            centerPoint.y += 1f;
            UpdateLOD();
        }
    }

    /// <summary>
    /// Applies a knocked-down packet. The sender ORs 0x80 into the length byte, so these arrive
    /// apart from normal movement packets. Valid lengths are 11/13 (position), 15/17 (hips only)
    /// and 23/25 (position plus hips).
    /// </summary>
    public void ClientSyncEnemyMovementKOedFast(byte[] data, int start, int length, float receivedTime) {
        if (netClientUpdates != null && netClientUpdates[0] != null) {
            netClientLastUpdateBufferIndex = netClientUpdateBufferIndex;
            NetClientUpdate netClientUpdate = netClientUpdates[netClientUpdateBufferIndex];
            bool flag = length == 25 || length == 23 || length == 13 || length == 11;
            bool flag2 = false;
            // The hips are three raw 4-byte floats. They come after the position when one is
            // present, otherwise straight after the header.
            bool flag3 = length == 25 || length == 23 || length == 17 || length == 15;
            netClientUpdates[netClientUpdateBufferIndex].hasBasicRagdollData = flag3;
            int num = 0;
            if (flag) {
                bool hasFullRotation;
                lastReceivedPosition = PTTRNet.DecompressPosition(data, start, out hasFullRotation);
                num = 8;
                if (flag2) {
                    lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start + 8)), 0f);
                }
            } else if (flag2) {
                lastReceivedRotation = Quaternion.Euler(0f, DecompressYAngleFromUInt16(BitConverter.ToUInt16(data, start)), 0f);
            }
            if (flag2) {
                num += 2;
            }
            if (flag3) {
                netUpdateLastHipsX = BitConverter.ToSingle(data, start + num);
                netUpdateLastHipsY = BitConverter.ToSingle(data, start + num + 4);
                netUpdateLastHipsZ = BitConverter.ToSingle(data, start + num + 8);
            }
            // If this packet carries no hips, the last values received are reused. The
            // interpolation step still sees a continuous hips track.
            Vector3 ragdollPos = new Vector3(netUpdateLastHipsX, netUpdateLastHipsY, netUpdateLastHipsZ);
            netClientUpdate.Set(receivedTime, lastReceivedPosition, lastReceivedRotation, PrideTor.Vector3Zero, true, ragdollPos);
            netClientUpdate.hasBasicRagdollData = true;
            int num2 = (netClientUpdateBufferIndex + 1) % NetClientUpdatesBufferLength;
            netClientUpdateBufferIndex = num2;
            numClientUpdatesReceived++;
            netClientLastUpdateHadRagdoll = true;
            centerPoint = lastReceivedPosition;
            centerPoint.y += 1f;
            UpdateLOD();
        }
    }

    /// <summary>
    /// Finds the two buffered updates that bracket `time` and blends between them. Returns true
    /// only when such a pair exists and both are at most 2 seconds older than `time`. Otherwise the
    /// outputs hold the newest update, and the return value tells callers not to apply them.
    /// </summary>
    protected bool GetInterpolatedInfo(float time, ref Vector3 position, ref Quaternion rotation, ref Vector3 velocity) {
        bool result = false;
        // At least two updates are needed before any pair can exist.
        if (numClientUpdatesReceived < 2) {
            return false;
        }
        int num = -1;
        int num2 = -1;
        int num3 = netClientLastUpdateBufferIndex;
        // Walks backwards from the newest slot. It keeps the oldest update at or after `time`,
        // then stops at the first update before it. That gives the tightest bracket even when the
        // buffer has wrapped.
        for (int i = 0; i < NetClientUpdatesBufferLength; i++) {
            if (netClientUpdates[num3].time >= time) {
                num2 = num3;
            } else if (num2 >= 0 && netClientUpdates[num3].time <= time) {
                num = num3;
                break;
            }
            num3--;
            if (num3 < 0) {
                num3 += NetClientUpdatesBufferLength;
            }
        }
        if (num >= 0 && num2 >= 0) {
            NetClientUpdate from = netClientUpdates[num];
            NetClientUpdate to = netClientUpdates[num2];
            float num4 = from.time;
            float num5 = to.time;
            // A stale pair, such as after a long gap in packets, is rejected instead of being
            // blended across.
            if (num4 < time - 2f || num5 < time - 2f) {
                return false;
            }
            float t = (time - num4) / (num5 - num4);
            position = Vector3.LerpUnclamped(from.position, to.position, t);
            rotation = Quaternion.Slerp(from.rotation, to.rotation, t);
            velocity = Vector3.LerpUnclamped(from.velocity, to.velocity, t);
            // When knocked down and both updates have hips data, the local ragdoll is pulled
            // toward the interpolated hips position.
            if (hasRagdoll && IsKnockedDown && from.hasRagdollData && to.hasRagdollData && (from.hasBasicRagdollData || to.hasBasicRagdollData)) {
                Rigidbody rigidbody = ragdoll.ragdollRigidbodies[ragdoll.ragdollRigidbodiesToSync[0]];
                if ((bool)rigidbody && hipsTransform != null) {
                    Vector3 ragdollPosition = from.ragdollPosition;
                    // The sender adds 1000 to the hips height before packing. This subtracts it
                    // back out.
                    ragdollPosition.y -= 1000f;
                    Vector3 ragdollPosition2 = to.ragdollPosition;
                    ragdollPosition2.y -= 1000f;
                    Vector3 lhs = Vector3.LerpUnclamped(ragdollPosition, ragdollPosition2, t) - rigidbody.position;
                    float sqrMagnitude = lhs.sqrMagnitude;
                    // Corrects only when the hips error is large relative to the frame time, and
                    // the body is still moving (speed above 0.25, since 0.0625 = 0.25²) or the
                    // error exceeds 0.1 units (0.01 = 0.1²).
                    if (sqrMagnitude / Time.unscaledDeltaTime > 0.010000001f && (rigidbody.velocity.sqrMagnitude > 0.0625f || sqrMagnitude > 0.010000001f)) {
                        int num6 = ragdoll.ragdollRigidbodies.Length;
                        // Velocities are captured before the move and restored after it.
                        // MovePosition then shifts the ragdoll without changing its motion.
                        Vector3[] array = new Vector3[num6];
                        Vector3[] array2 = new Vector3[num6];
                        Vector3[] array3 = new Vector3[num6];
                        for (int j = 0; j < num6; j++) {
                            if (ragdoll.ragdollRigidbodies[j] != null) {
                                array[j] = ragdoll.ragdollRigidbodies[j].velocity;
                                array2[j] = ragdoll.ragdollRigidbodies[j].angularVelocity;
                                // Every body moves by a quarter of the hips error each frame, so
                                // the ragdoll converges over several frames instead of snapping.
                                // For example, an error of 0.4 moves each body 0.1.
                                array3[j] = ragdoll.ragdollRigidbodies[j].position + lhs * 0.25f;
                            }
                        }
                        for (int k = 0; k < num6; k++) {
                            // A NaN target, which can come from a bad hips value, is skipped so it
                            // does not reach the physics engine.
                            if (ragdoll.ragdollRigidbodies[k] != null && !float.IsNaN(array3[k].x)) {
                                ragdoll.ragdollRigidbodies[k].MovePosition(array3[k]);
                            }
                        }
                        for (int l = 0; l < num6; l++) {
                            if (ragdoll.ragdollRigidbodies[l] != null) {
                                ragdoll.ragdollRigidbodies[l].velocity = array[l];
                                ragdoll.ragdollRigidbodies[l].angularVelocity = array2[l];
                            }
                        }
                    }
                }
            }
            result = true;
        } else {
            NetClientUpdate netClientUpdate = netClientUpdates[netClientLastUpdateBufferIndex];
            position = netClientUpdate.position;
            rotation = netClientUpdate.rotation;
            velocity = netClientUpdate.velocity;
        }
        return result;
    }

    protected bool CheckLungeConditions(float distanceToTargetSqr, out bool result) {
        // A lunge needs the squared distance between 9 and 12.25, meaning a real distance between
        // 3 and 3.5 units. It also needs the target within 10 degrees of facing.
        // `!target.Equals(null)` also catches Unity objects that have been destroyed but are not
        // yet null.
        result = canLunge && !stopped && (!hasWeapon || weapon.CanLunge()) && (allowLungeNextAttack || emotionalState == EmotionalState.Angry) && (distanceToTargetSqr > 9f && distanceToTargetSqr < 12.25f && target != null && !target.Equals(null)) && GetAngleToTarget() < 10f;
        return result;
    }

    protected float GetAngleToTarget() {
        Vector3 targetPosition = target.GetTargetPosition();
        // The target's height is flattened to this enemy's, so only the horizontal angle is
        // measured.
        targetPosition.y = base.transform.localPosition.y;
        return Vector3.Angle(base.transform.forward, targetPosition - base.transform.localPosition);
    }

    [ContextMenu("Find Sitting Weapon")]
    public void FindSittingWeapon() {
        // Editor helper. It picks the nearest Weapon in the scene by squared distance, and leaves
        // the current value alone if none exist.
        Weapon[] array = FindObjectsOfType<Weapon>();
        float num = float.PositiveInfinity;
        Weapon weapon = null;
        for (int i = 0; i < array.Length; i++) {
            float num2 = PrideTor.DistanceSqr(base.transform.position, array[i].transform.position);
            if (num2 < num) {
                num = num2;
                weapon = array[i];
            }
        }
        if (weapon != null) {
            sittingOnWeapon = weapon;
        }
    }

    [ContextMenu("Do Snap Down")]
    public void DoNavSnapDown() {
        if ((bool)navMeshAgentTransform) {
            Vector3 position = navMeshAgentTransform.localPosition;
            // The ray starts above the agent, so ground slightly above its current height is still
            // found.
            position.y += StopMovingRangeMultiplier;
            if (Physics.Raycast(position, Vector3Down, out var hitInfo, MaxHealthBeforeAngryRecip, LayerManager.StaticDefaultAndNoParticlesMask)) {
                // Sits 0.025 above the hit point, which keeps the body from resting exactly on the
                // surface.
                position.y = hitInfo.point.y + 0.025f;
                xform.localPosition = position;
                // Updating the cached position stops the next late update from snapping again.
                previousPosition.x = position.x;
                previousPosition.y = position.y;
                previousPosition.z = position.z;
                if ((bool)rvoController) {
                    rvoController.Teleport(position);
                }
            }
        }
    }

    public virtual void DoLateUpdatePreCombat() {
        // While the non-combat animation runs, it owns the pose and the weapon placement. The
        // navigation agent is not followed.
        if ((bool)nonCombatAnimaton && nonCombatAnimaton.hasStarted) {
            forceBlinkFace = nonCombatAnimaton.forceBlinkFace;
            nonCombatAnimaton.UpdateAnimation(thisAnimator);
            if ((bool)nonCombatStaticWeapon && (bool)weapon) {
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
        // Follows the agent only after it moves more than 0.01 horizontally. Small changes skip
        // the raycast.
        if (Mathf.Abs(previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - localPosition.z) > 0.01f) {
            // The ground snap is skipped while off-screen or disabled. The agent's own height is
            // then used as it is.
            if (snapToGround && lodIsVisible) {
                localPosition.y += StopMovingRangeMultiplier;
                if (Physics.Raycast(localPosition, Vector3Down, out var hitInfo, MaxHealthBeforeAngryRecip, (1 << LayerManager.DefaultLayer) | (1 << LayerManager.EnvironmentOnlyLayer))) {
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

    public virtual void DoLateUpdate() {
        hitForce.x = 0f;
        hitForce.y = 0f;
        hitForce.z = 0f;
        // Registers with the manager only once, guarded by the flag.
        if (!setToUpdateReactionAnimations && RequiresReactionAnimationUpdate()) {
            setToUpdateReactionAnimations = true;
            EnemyManager.EnemiesRequiringReactionAnimationUpdate.Add(this);
        }
        if (navAgentActivated && !wasOnOffMeshLink) {
            Vector3 localPosition = navMeshAgentTransform.localPosition;
            float num = previousPosition.x - localPosition.x;
            float num2 = previousPosition.z - localPosition.z;
            // Checks both signs of the x/z difference against 0.01 and the negative threshold
            // constant. This avoids calling Abs.
            if (num > 0.01f || num < MinDifForPositionUpdateNeg || num2 > 0.01f || num2 < MinDifForPositionUpdateNeg) {
                if (snapToGround && lodIsVisible) {
                    localPosition.y += StopMovingRangeMultiplier;
                    if (Physics.Raycast(localPosition, Vector3Down, out var hitInfo, MaxHealthBeforeAngryRecip, (1 << LayerManager.DefaultLayer) | (1 << LayerManager.EnvironmentOnlyLayer))) {
                        float y = hitInfo.point.y;
                        localPosition.y = y + 0.025f;
                    }
                }
                xform.localPosition = localPosition;
                previousPosition.x = localPosition.x;
                previousPosition.y = localPosition.y;
                previousPosition.z = localPosition.z;
            }
            // Turning follows the agent only while moving, picking up, heading for a pickup, or
            // with no target. A stopped enemy holding a target keeps its facing.
            if (!stopped || pickingUpWeapon || (bool)weaponToPickUp || !hasTarget) {
                bool flag = !pickingUpWeapon && (bool)weaponToPickUp;
                // A pickup the enemy cannot take (a second weapon or a second shield) does not
                // turn it.
                if (flag && (((bool)weapon && !weaponToPickUp.isShield) || (hasShield && weaponToPickUp.isShield))) {
                    flag = false;
                }
                if (flag) {
                    flag = RotateToFacePickup();
                }
                if (!flag && !pickingUpWeapon) {
                    Quaternion localRotation = navMeshAgentTransform.localRotation;
                    // Compares components directly, so the transform is written only when the
                    // agent's rotation has actually changed.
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
    /// Wraps a yaw into [0, 360) and stores it as a half float. For example, -90 becomes 270. At
    /// 270 a half float has a step of 0.25 degrees, so the sync is that coarse.
    /// </summary>
    private static ushort CompressYAngleToUInt16(float angle) {
        while (angle < 0f) {
            angle += 360f;
        }
        return Mathf.FloatToHalf(angle % 360f);
    }

    private static float DecompressYAngleFromUInt16(ushort angle) {
        return Mathf.HalfToFloat(angle);
    }

    /// <summary>
    /// Host side of the sync. It either packs this enemy's state or, when another player controls
    /// the knocked-down ragdoll, applies that player's packets.
    /// </summary>
    public void DoLateUpdateMultiplayerHost(int currentPacketGroup) {
        // When the packet group changes, each "last sent" value is set to a sentinel. The next
        // packet then differs and carries everything again.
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
        float y = base.transform.localEulerAngles.y;
        if (!IsKnockedDown) {
            if (!syncFullRotation) {
                byte[] array = PackEnemyMoveData(base.transform.localPosition, CompressYAngleToUInt16(y), VelocityHost.magnitude);
                if (array != null) {
                    CharacterManager.AddEnemyMoveData(array);
                }
            } else {
                byte[] array2 = PackEnemyMoveData(base.transform.localPosition, base.transform.localRotation, VelocityHost.magnitude);
                if (array2 != null) {
                    CharacterManager.AddEnemyMoveData(array2);
                }
            }
            return;
        }
        if (thisPlayerIsRagdollController) {
            if (hipsTransform != null) {
                Vector3 position = hipsTransform.position;
                // Raises the hips height by 1000 for sending. The receiving side subtracts it.
                position.y += 1000f;
                byte[] array3 = PackEnemyMoveKOedFastData(base.transform.localPosition, CompressYAngleToUInt16(y), position);
                if (array3 != null) {
                    CharacterManager.AddEnemyMoveData(array3);
                }
            }
            return;
        }
        Vector3 position2 = base.transform.localPosition;
        Quaternion rotation = base.transform.localRotation;
        Vector3 zero = default(Vector3);
        float enemyMovePacketFrequency = CharacterManager.EnemyMovePacketFrequency;
        // Plays back behind real time by one packet interval plus at least 0.05. For example, an
        // interval of 0.2 gives 0.3, so two packets normally bracket the target time.
        float num = enemyMovePacketFrequency + Mathf.Max(0.05f, enemyMovePacketFrequency * 0.5f);
        if (GetInterpolatedInfo(Time.realtimeSinceStartup - num, ref position2, ref rotation, ref zero)) {
            base.transform.localPosition = position2;
            if (!IsKnockedDown && !netIgnoreRotation) {
                base.transform.localRotation = rotation;
            }
            netClientVelocity = zero;
        }
    }

    public virtual void DoLateUpdateMultiplayerClient() {
        if (IsKnockedDown && thisPlayerIsRagdollController) {
            if (hipsTransform != null) {
                Vector3 position = hipsTransform.position;
                position.y += 1000f;
                float y = base.transform.localEulerAngles.y;
                byte[] array = PackEnemyMoveKOedFastData(base.transform.localPosition, CompressYAngleToUInt16(y), position);
                if (array != null) {
                    CharacterManager.AddEnemyMoveData(array);
                }
            }
            return;
        }
        Vector3 position2 = base.transform.localPosition;
        Quaternion rotation = base.transform.localRotation;
        Vector3 zero = default(Vector3);
        float enemyMovePacketFrequency = CharacterManager.EnemyMovePacketFrequency;
        // The client adds at most 0.05 instead. For example, an interval of 0.2 gives 0.25.
        float num = enemyMovePacketFrequency + Mathf.Min(0.05f, enemyMovePacketFrequency * 0.5f);
        if (GetInterpolatedInfo(Time.realtimeSinceStartup - num, ref position2, ref rotation, ref zero)) {
            base.transform.localPosition = position2;
            if (!IsKnockedDown && !netIgnoreRotation) {
                base.transform.localRotation = rotation;
            }
            netClientVelocity = zero;
        }
    }

    /// <summary>
    /// Builds a yaw-only movement packet, or returns null when nothing needs sending. Layout: byte
    /// 0 is the length, bytes 1-2 are the enemy index, bytes 3-10 the position, then yaw, then
    /// speed as half floats.
    /// </summary>
    protected byte[] PackEnemyMoveData(Vector3 position, ushort rotationY, float velocityMag) {
        bool flag = false;
        bool flag2 = false;
        bool flag3 = velocityMag > 0.01f;
        // A moving enemy always sends its position and speed.
        if (flag3) {
            flag = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateIndexVelocityChanged = CharacterManager.EnemyUpdatePacketIndex;
        }
        // A field keeps being resent until every client has acknowledged the packet index in which
        // it changed. A single lost packet therefore cannot leave a client stale.
        if (netUpdateIndexVelocityChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag3 = true;
        }
        PTTRNet.CheckCompressPosition(position, flag3, out var z, out var x, out var y, out var w);
        if (flag || z != netUpdateLastPositionZone || x != netUpdateLastPositionX || y != netUpdateLastPositionY || w != netUpdateLastPositionZ) {
            flag = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastPositionX = x;
            netUpdateLastPositionY = y;
            netUpdateLastPositionZ = w;
        }
        // Rotation is resent at least once a second even when unchanged.
        if (rotationY != netUpdateLastRotationY || netTimeLastSentRotation < Time.realtimeSinceStartup - 1f) {
            flag2 = true;
            netUpdateIndexRotationChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastRotationY = rotationY;
            netTimeLastSentRotation = Time.realtimeSinceStartup;
        }
        if (netUpdateIndexPositionChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag = true;
        }
        if (netUpdateIndexRotationChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag2 = true;
        }
        // Position with speed alone is 13, the same as position with yaw. The receiver uses the
        // flag in the compressed position to tell them apart.
        if (flag || flag2 || flag3) {
            int num = 11;
            if (flag && flag2 && flag3) {
                num = 15;
            } else if (flag && flag3) {
                num = 13;
            } else if (flag && flag2) {
                num = 13;
            } else if (flag2) {
                num = 5;
            }
            byte[] array = new byte[num];
            array[0] = (byte)num;
            Array.Copy(BitConverter.GetBytes(enemyIndex), 0, array, 1, 2);
            if (flag) {
                Array.Copy(BitConverter.GetBytes(z), 0, array, 3, 2);
                Array.Copy(BitConverter.GetBytes(x), 0, array, 5, 2);
                Array.Copy(BitConverter.GetBytes(y), 0, array, 7, 2);
                Array.Copy(BitConverter.GetBytes(w), 0, array, 9, 2);
            }
            if (flag2) {
                if (flag) {
                    Array.Copy(BitConverter.GetBytes(rotationY), 0, array, 11, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(rotationY), 0, array, 3, 2);
                }
            }
            if (flag3) {
                ushort value = Mathf.FloatToHalf(velocityMag);
                if (flag2) {
                    Array.Copy(BitConverter.GetBytes(value), 0, array, 13, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(value), 0, array, 11, 2);
                }
            }
            return array;
        }
        return null;
    }

    /// <summary>
    /// Full-rotation version, which sends three half-float Euler angles. Both lengths are 4 bytes
    /// larger than in the yaw-only packer when rotation is included (19 and 17), and 9 for rotation
    /// alone.
    /// </summary>
    protected byte[] PackEnemyMoveData(Vector3 position, Quaternion rotation, float velocityMag) {
        bool flag = false;
        bool flag2 = false;
        bool flag3 = velocityMag > 0.01f;
        if (flag3) {
            flag = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateIndexVelocityChanged = CharacterManager.EnemyUpdatePacketIndex;
        }
        if (netUpdateIndexVelocityChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag3 = true;
        }
        PTTRNet.CheckCompressPosition(position, flag3, out var z, out var x, out var y, out var w);
        if (flag || z != netUpdateLastPositionZone || x != netUpdateLastPositionX || y != netUpdateLastPositionY || w != netUpdateLastPositionZ) {
            flag = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastPositionX = x;
            netUpdateLastPositionY = y;
            netUpdateLastPositionZ = w;
        }
        Vector3 eulerAngles = rotation.eulerAngles;
        ushort num = Mathf.FloatToHalf(eulerAngles.x);
        ushort num2 = Mathf.FloatToHalf(eulerAngles.y);
        ushort num3 = Mathf.FloatToHalf(eulerAngles.z);
        if (num != netUpdateLastRotationX || num2 != netUpdateLastRotationY || num3 != netUpdateLastRotationZ || netTimeLastSentRotation < Time.realtimeSinceStartup - 1f) {
            flag2 = true;
            netUpdateIndexRotationChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastRotationX = num;
            netUpdateLastRotationY = num2;
            netUpdateLastRotationZ = num3;
            netTimeLastSentRotation = Time.realtimeSinceStartup;
        }
        if (netUpdateIndexPositionChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag = true;
        }
        if (netUpdateIndexRotationChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag2 = true;
        }
        if (flag || flag2 || flag3) {
            int num4 = 11;
            if (flag && flag2 && flag3) {
                num4 = 19;
            } else if (flag && flag3) {
                num4 = 13;
            } else if (flag && flag2) {
                num4 = 17;
            } else if (flag2) {
                num4 = 9;
            }
            byte[] array = new byte[num4];
            array[0] = (byte)num4;
            Array.Copy(BitConverter.GetBytes(enemyIndex), 0, array, 1, 2);
            if (flag) {
                Array.Copy(BitConverter.GetBytes(z), 0, array, 3, 2);
                Array.Copy(BitConverter.GetBytes(x), 0, array, 5, 2);
                Array.Copy(BitConverter.GetBytes(y), 0, array, 7, 2);
                Array.Copy(BitConverter.GetBytes(w), 0, array, 9, 2);
            }
            if (flag2) {
                if (flag) {
                    Array.Copy(BitConverter.GetBytes(num), 0, array, 11, 2);
                    Array.Copy(BitConverter.GetBytes(num2), 0, array, 13, 2);
                    Array.Copy(BitConverter.GetBytes(num3), 0, array, 15, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(num), 0, array, 3, 2);
                    Array.Copy(BitConverter.GetBytes(num2), 0, array, 5, 2);
                    Array.Copy(BitConverter.GetBytes(num3), 0, array, 7, 2);
                }
            }
            if (flag3) {
                ushort value = Mathf.FloatToHalf(velocityMag);
                if (flag2) {
                    Array.Copy(BitConverter.GetBytes(value), 0, array, 17, 2);
                } else {
                    Array.Copy(BitConverter.GetBytes(value), 0, array, 11, 2);
                }
            }
            return array;
        }
        return null;
    }

    /// <summary>
    /// Builds a knocked-down packet carrying the position and the raw float hips position. Bit 0x80
    /// in the length byte marks the type.
    /// </summary>
    protected byte[] PackEnemyMoveKOedFastData(Vector3 position, ushort rotationY, Vector3 hipsPosition) {
        bool flag = false;
        bool flag2 = false;
        bool flag3 = false;
        PTTRNet.CheckCompressPosition(position, false, out var z, out var x, out var y, out var w);
        if (z != netUpdateLastPositionZone || x != netUpdateLastPositionX || y != netUpdateLastPositionY || w != netUpdateLastPositionZ) {
            flag = true;
            netUpdateIndexPositionChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastPositionX = x;
            netUpdateLastPositionY = y;
            netUpdateLastPositionZ = w;
        }
        float x2 = hipsPosition.x;
        float y2 = hipsPosition.y;
        float z2 = hipsPosition.z;
        // Mathf.Approximately allows for float rounding, so hips that are effectively still do not
        // trigger a resend.
        if (!Mathf.Approximately(x2, netUpdateLastHipsX) || !Mathf.Approximately(y2, netUpdateLastHipsY) || !Mathf.Approximately(z2, netUpdateLastHipsZ)) {
            flag3 = true;
            netUpdateIndexHipsChanged = CharacterManager.EnemyUpdatePacketIndex;
            netUpdateLastPositionZone = z;
            netUpdateLastHipsX = x2;
            netUpdateLastHipsY = y2;
            netUpdateLastHipsZ = z2;
        }
        if (netUpdateIndexPositionChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag = true;
        }
        if (netUpdateIndexHipsChanged > CharacterManager.EnemyUpdatePacketIndexClientsAllHave[(int)CharacterManager.EnemyUpdatePacketGroupCurrent]) {
            flag3 = true;
        }
        if (flag || flag2 || flag3) {
            int num = 15;
            if (flag && flag2 && flag3) {
                num = 25;
            } else if (flag && flag3) {
                num = 23;
            } else if (flag2 && flag3) {
                num = 17;
            } else if (flag && flag2) {
                num = 13;
            } else if (flag) {
                num = 11;
            } else if (flag2) {
                num = 5;
            }
            byte[] array = new byte[num];
            array[0] = (byte)(num | 0x80);
            Array.Copy(BitConverter.GetBytes(enemyIndex), 0, array, 1, 2);
            if (flag) {
                Array.Copy(BitConverter.GetBytes(z), 0, array, 3, 2);
                Array.Copy(BitConverter.GetBytes(x), 0, array, 5, 2);
                Array.Copy(BitConverter.GetBytes(y), 0, array, 7, 2);
                Array.Copy(BitConverter.GetBytes(w), 0, array, 9, 2);
            }
            if (flag2) {
                int num2 = (flag ? 11 : 3);
                Array.Copy(BitConverter.GetBytes(rotationY), 0, array, num2, 2);
            }
            if (flag3) {
                // The hips start after the header, plus 8 bytes of position and 2 of yaw when
                // those are present.
                int num3 = 3;
                if (flag) {
                    num3 += 8;
                }
                if (flag2) {
                    num3 += 2;
                }
                Array.Copy(BitConverter.GetBytes(x2), 0, array, num3, 4);
                Array.Copy(BitConverter.GetBytes(y2), 0, array, num3 + 4, 4);
                Array.Copy(BitConverter.GetBytes(z2), 0, array, num3 + 8, 4);
            }
            return array;
        }
        return null;
    }
}

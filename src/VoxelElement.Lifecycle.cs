/*
 * Sets up, updates, network-syncs and tears down a voxel element's block grid: a flat byte array
 * indexed as x * heightTimesDepth + (y * depth + z), where the values 0 and 255 are never counted
 * as active. Init derives the element's state from that grid: the active-block count, an optional
 * copy of the original blocks, the colliders, the layer, extra attached objects with their network
 * IDs, the UV table and the first mesh. Later block changes go through SetBlock or the bitmask
 * sync methods, which raise Recreate and blocksChangedThisFrame, and DoLateUpdate consumes those
 * flags to rebuild meshes or split chunks. Regeneration runs on the host: StartRegeneration queues
 * the element, UpdateRegen restores original blocks one at a time and broadcasts each one, and
 * clients apply them through ClientRegen or ClientRegenFull. OnDestroy frees the unmanaged block
 * and mask memory and detaches the element from the combined mesh and the spatial partitioning.
 */
using FMODUnity;
using Rewired;
using Rewired.Demos;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TNet;
using UnityEngine;

public unsafe partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
    /// <summary>
    /// Builds all derived state from width, height, depth and the blocks array. Later steps depend
    /// on earlier ones: the active count decides the collider type, SetBaseBlocksMask must run
    /// before IsBaseBlock is used, and ScanConnections and ClearMesh run before the first
    /// CreateMeshes. DoLateUpdate also calls this method on clients when hasRunInit is still false.
    /// </summary>
    public unsafe void Init()
    {
        DynamicOptimiser.IgnoreFrame = true;

        // Set first, so DoLateUpdate's hasRunInit checks pass once Init has started, even if later
        // steps re-enter.
        hasRunInit = true;

        // heightTimesDepth is the stride of one x slice. For example, height 4 and depth 3 give
        // 12, so block (x=2, y=1, z=0) sits at index 2 * 12 + 1 * 3 + 0 = 27.
        heightTimesDepth = height * depth;

        int blocksLength = width * heightTimesDepth;

        // Only when no blocks array exists yet, the beard and afro flags fill the grid from a
        // built-in string. Block i takes the value 1 when the character at 2 * i + 1 is '1', and 0
        // otherwise.
        if (!hasBlocksArray)
        {
            if (isBeard)
            {
                GetBlocksArray(this, width * heightTimesDepth);
                for (int blocksIndex = 0; blocksIndex < blocksArrayLength; blocksIndex++)
                {
                    blocks[blocksIndex] = "000000000000000000000000000000000100010100010000000000000000010000010000010100010100000100000100000000010000010000010100010100010101000101000100010000010100010100010100010101010101000101000000010000010100010100010100010101010101000101000000010000010100010100010101010101010101000101000000010000010100010100010101010101010101000101000000010000010100010100010100010101010101000101000000010000010100010100010100010101010101000101000000000000010000010000010100010100010101000101000100000000000000010000010000010100010100000100000100000000000000000000000000000000000100010100010000"[blocksIndex * 2 + 1] == '1' ? (byte)1 : (byte)0;
                }
            }
            else if (isAfro)
            {
                GetBlocksArray(this, width * heightTimesDepth);
                for (int blocksIndex = 0; blocksIndex < blocksArrayLength; blocksIndex++)
                {
                    blocks[blocksIndex] = "000000000000000000000000000000000000000000000000000000010100000000000000000001010101010000000000000101010101010000000000000101010101010101010000000101010101010101010100000001010101010101010100000000010101010101010000000000000000000000000000000000000000000000000000000000000000000000000000000001010100000000000000000001010100000101000000000101010101010100000000000101010101010100000000000101010101010101010100000101010101010101010101000101010101010101010101000101010101010101010101000001010101010101010100000000000000000000000000000101010100000000000000000101010100000000000000000101010100000101010000010101010101010101000000010101010101010101010100010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000001010101010101010000000100000000000000000000000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000100010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000100000000000000000000000100000000000000000000010100000000000000000000010100000000000000000000010100000000000000000100010100000000000000000101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000101010100000000000000000101010100000000000000000101010100000101010000010101010101010101000000010101010101010101010100010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101010101000101010101010101010100000001010101010101010000000000000000000000000000000001010100000000000000000001010100000101000000000101010101010100000000000101010101010100000000000101010101010101010100000101010101010101010101000101010101010101010101000101010101010101010101000001010101010101010100000000000000000000000000000000000000000000000000000000000000000000000000000000010100000000000000000001010101010000000000000101010101010000000000000101010101010101010000000101010101010101010100000001010101010101010100000000010101010101010000000000000000000000000000000000000000000000000000"[blocksIndex * 2 + 1] == '1' ? (byte)1 : (byte)0;
                }
            }
        }

        {
            // Recounts from scratch. Values 0 and 255 are both skipped, so a grid of 10 cells
            // holding 0, 255 and eight other values gives 8.
            numActiveBlocks = 0;
            for (int blocksIndex = 0; blocksIndex < blocksLength; blocksIndex++)
            {
                switch (blocks[blocksIndex])
                {
                    case 0:
                    case 255:
                        break;
                    default:
                        numActiveBlocks += 1;
                        break;
                }
            }
        }
        originalNumActiveBlocks = numActiveBlocks;

        // Empty outer voxels are registered once per outerVoxelCheckIndex, shared across elements,
        // and only for a non-negative index.
        if (outerVoxelCheckIndex >= 0 && !BlockEmptyOuterIndicesRegistered[outerVoxelCheckIndex])
        {
            RegisterEmptyOuterVoxels(outerVoxelCheckIndex, blocks, blocksLength);
        }

        // Regeneration needs a copy of the original blocks and a shuffled visiting order.
        // storeOriginalBlocks keeps only the copy, which ResetBlocks uses. Neither runs outside
        // play mode.
        if (canRegenerate && Application.isPlaying)
        {
            // parentRegen is later read by UpdateRegen and IsWaitingForParentRegen to hold this
            // element's regeneration while its parent is still regenerating.
            if (parentRegenOb)
            {
                parentRegen = parentRegenOb.GetComponent<VoxelElement>();
            }
            else
            {
                // Turn off checking
                parentRegenOb = null;
            }

            blocksOriginal = new byte[blocksArrayLength];
            unsafe
            {
                Marshal.Copy((IntPtr)blocks, blocksOriginal, 0, blocksArrayLength);
            }

            // The shuffle covers one x slice (height * depth entries), so UpdateRegen can walk the
            // cells of any slice in a random but complete order by adding x * heightTimesDepth.
            int shuffleLength = height * depth;
            regenShuffleArray = new int[shuffleLength];
            for (int shuffleIndex = 0; shuffleIndex < shuffleLength; shuffleIndex++)
            {
                regenShuffleArray[shuffleIndex] = shuffleIndex; // Going to be a segment row, so just shuffle x ypos, which is y*depth+z
            }

            JALVIRIORandom.ShuffleArray(regenShuffleArray);
        }
        else if (storeOriginalBlocks && Application.isPlaying)
        {
            blocksOriginal = new byte[blocksArrayLength];
            unsafe
            {
                Marshal.Copy((IntPtr)blocks, blocksOriginal, 0, blocksArrayLength);
            }
        }

        // For blockSize 1: halfBlock is (0.5, 0.5, 0.5), halfBlockSizeSqr is 0.75 and
        // halfBlockSize is about 0.866, the distance from a block's centre to its corner.
        halfBlock = new Vector3(blockSize * 0.5f, blockSize * 0.5f, blockSize * 0.5f);
        halfBlockSizeSqr = halfBlock.sqrMagnitude;
        halfBlockSize = Mathf.Sqrt(halfBlockSizeSqr);

        // Clones keep the original dimensions they were given, so only non-clones record their
        // current size here.
        if (!isClone)
        {
            originalWidth = width;
            originalHeight = height;
            originalDepth = depth;
        }

        // Each extra bone block index marks its block's type entry, at blockType - 1, with bit 2.
        // The array is then emptied so a later Init does not apply the marks again.
        if (extraBoneBlocks != null)
        {
            int numEBB = extraBoneBlocks.Length;
            if (numEBB > 0)
            {
                for (int ebbIndex = 0; ebbIndex < numEBB; ebbIndex++)
                {
                    blockTypeInfo[blocks[extraBoneBlocks[ebbIndex]] - 1] |= 2;
                }
                extraBoneBlocks = new int[0];
            }
        }
        if (onlyBones)
        {
            commonVoxelType = -1;
        }

        // Collider choice: onlyBones always uses the mesh collider. Combined-mesh elements, and
        // clones with more than MaxActiveBlocksForMeshCollider active blocks, always use a box.
        // Otherwise a box is used when at most 6 cells are inactive; for 4x4x4 = 64 cells that
        // means 58 or more active blocks.
        bool managedByBoxCollider;
        if (onlyBones)
        {
            managedByBoxCollider = false;
        }
        else if (controlledByCombinedMesh || (isClone && numActiveBlocks > MaxActiveBlocksForMeshCollider))
        {
            managedByBoxCollider = true;
        }
        else
        {
            managedByBoxCollider = numActiveBlocks >= blocksLength - 6;
        }

        // Keeps exactly one of the two collider kinds. The unwanted one is destroyed, the needed
        // one is added if missing, and the box is sized to the full grid shifted by the x, y and z
        // offsets.
        if (!managedByBoxCollider && thisBoxCollider)
        {
            Destroy(thisBoxCollider);
        }
        else if (managedByBoxCollider && !thisBoxCollider)
        {
            thisBoxCollider = gameObject.AddComponent<BoxCollider>();
        }
        if (managedByBoxCollider)
        {
            Vector3 boxSize = new Vector3(width * blockSize, height * blockSize, depth * blockSize);
            thisBoxCollider.center = boxSize * 0.5f + new Vector3(xOffset, yOffset, zOffset);
            thisBoxCollider.size = boxSize;
        }
        if (managedByBoxCollider && thisMeshCollider)
        {
            Destroy(thisMeshCollider);
        }
        else if (!managedByBoxCollider && !thisMeshCollider)
        {
            thisMeshCollider = gameObject.AddComponent<MeshCollider>();
        }
        // The mesh collider is always made convex here.
        if (!managedByBoxCollider)
        {
            thisMeshCollider.convex = true;
        }

        // Non-clones collide only while proximityCollisionEnabled is set. Clones always collide.
        if (managedByBoxCollider)
        {
            thisBoxCollider.enabled = isClone || proximityCollisionEnabled;
        }
        else
        {
            thisMeshCollider.enabled = isClone || proximityCollisionEnabled;
        }

        // hadBodyPart stays true once set, even if bodyPart is later cleared.
        if (!hadBodyPart)
        {
            hadBodyPart = bodyPart != null;
        }

        if (voxelCollisionOnly)
        {
            gameObject.layer = LayerManager.VoxelOnlyLayer;
        }
        else
        {
            gameObject.layer = bodyPart ? LayerManager.VoxelObjectAnimatingLayer : LayerManager.VoxelObjectLayer;
        }

        ragdoll = bodyPart && bodyPart.enemy ? bodyPart.enemy.GetComponent<Ragdoll>() : null;

        // for SP zone AABBs
        if (!isClone)
        {
            // Every axis is scaled by lossyScale.z. For width 4 and blockSize 0.25, hwidth is 0.5
            // before scaling. radius is the half-diagonal of the grid's box.
            float hwidth = width * blockSize * 0.5f; // Don't scale, do that when spawning
            float hheight = height * blockSize * 0.5f;
            float hdepth = depth * blockSize * 0.5f;
            float lossyScaleZ = transform.lossyScale.z;
            localSpaceCenter = new Vector3(hwidth * lossyScaleZ, hheight * lossyScaleZ, hdepth * lossyScaleZ) + new Vector3(xOffset, yOffset, zOffset) * lossyScaleZ;
            radius = Mathf.Sqrt((hwidth * hwidth) + (hheight * hheight) + (hdepth * hdepth)) * lossyScaleZ;
        }
        if (extraObjects != null)
        {
            // InEnemyCreator stays true for the whole extra-object loop and is reset afterwards.
            VoxelObject.InEnemyCreator = true;

            int numExtraObjects = extraObjects.Count;
            extraObjectInstances = new System.Collections.Generic.List<GameObject>(numExtraObjects);
            int usedStoredIDs = 0;
            int numStoredIDs = 0;
            // Stored scene IDs are used in order across every extra object and its child network
            // objects. With 2 stored IDs and an extra object whose own object and two children all
            // have uid 0, the first two take the stored IDs and the third is added as an
            // additional net object.
            ChildTNObjects enemyChildObjects = null;

            if (bodyPart && bodyPart.enemy)
            {
                thisSoundType = bodyPart.enemy.thisSoundType;

                enemyChildObjects = bodyPart.enemy.GetComponent<ChildTNObjects>();
                if (enemyChildObjects)
                {
                    numStoredIDs = enemyChildObjects.sceneStoredAdditionalNetObjectIDs.Length;
                }

                if (!isClone)
                {
                    // These helpers use the enemy's x scale, not the lossy z scale used for
                    // localSpaceCenter. isLargeForSPZones becomes true when any scaled half-extent
                    // exceeds 0.5.
                    cloneScale = bodyPart.enemy.transform.localScale.x;

                    hwidth = width * blockSize * 0.5f * cloneScale;
                    hheight = height * blockSize * 0.5f * cloneScale;
                    hdepth = depth * blockSize * 0.5f * cloneScale;

                    xSPZoneHelper = hwidth + (xOffset * cloneScale);
                    ySPZoneHelper = hheight + (yOffset * cloneScale);
                    zSPZoneHelper = hdepth + (zOffset * cloneScale);

                    isLargeForSPZones = hwidth > 0.5f || hheight > 0.5f || hdepth > 0.5f;
                }
            }

            for (int extraObjectIndex = 0; extraObjectIndex < numExtraObjects; extraObjectIndex++)
            {
                ExtraEnemyObject extraEnemyObject = extraObjects[extraObjectIndex].extraEnemyObject; // Can be replaced by randomisation below
                // randomExtraObjectNumbers chooses an option for each slot. An index at or past
                // the option count keeps the slot's default extraEnemyObject.
                if (extraObjects[extraObjectIndex].extraEnemyObjectOptions != null && extraObjects[extraObjectIndex].extraEnemyObjectOptions.Length > 0)
                {
                    int numOptions = extraObjects[extraObjectIndex].extraEnemyObjectOptions.Length;
                    int rIndex = randomExtraObjectNumbers[extraObjectIndex];
                    if (rIndex < numOptions)
                    {
                        extraEnemyObject = extraObjects[extraObjectIndex].extraEnemyObjectOptions[rIndex];
                    }
                }

                GameObject extraObjectInstance = Instantiate(extraEnemyObject.prefab);

                // The marker component only passes its transform to the enemy as the weapon
                // parent; the marker itself is then destroyed.
                SetThisAsExtraObjectWeaponParent extraObjectWeaponParent = extraObjectInstance.GetComponentInChildren<SetThisAsExtraObjectWeaponParent>();
                if (extraObjectWeaponParent)
                {
                    if (bodyPart.enemy)
                    {
                        bodyPart.enemy.extraObjectWeaponParent = extraObjectWeaponParent.transform;
                    }
                    Destroy(extraObjectWeaponParent);
                }

                TNObject extraObjectTNObject = extraObjectInstance.GetComponent<TNObject>();
                // Only objects whose uid is still 0 are given an ID here. Objects that already
                // have one keep it and do not use up a stored ID.
                if (extraObjectTNObject != null && extraObjectTNObject.uid == 0)
                {
                    // If uninitialised then either register with its stored ID, or as an additional
                    if (usedStoredIDs < numStoredIDs)
                    {
                        extraObjectTNObject.uid = enemyChildObjects.sceneStoredAdditionalNetObjectIDs[usedStoredIDs];
                        usedStoredIDs++;
                        extraObjectTNObject.Register();
                    }
                    else
                    {
                        NetObjectManager.AddAdditionalNetObject(extraObjectTNObject);
                    }
                }

                ChildTNObjects childEnemyObjects = extraObjectInstance.GetComponent<ChildTNObjects>();
                if (childEnemyObjects)
                {
                    for (int childEnemyObjectIndex = 0, numObjects = childEnemyObjects.numChildTNObjects; childEnemyObjectIndex < numObjects; childEnemyObjectIndex++)
                    {
                        TNObject childObject = childEnemyObjects.childTNObjects[childEnemyObjectIndex];
                        if (childObject != null && childObject.uid == 0)
                        {
                            // If uninitialised then either register with its stored ID, or as an additional
                            if (usedStoredIDs < numStoredIDs)
                            {
                                childObject.uid = enemyChildObjects.sceneStoredAdditionalNetObjectIDs[usedStoredIDs];
                                usedStoredIDs++;
                                childObject.Register();
                            }
                            else
                            {
                                NetObjectManager.AddAdditionalNetObject(childObject);
                            }
                        }
                    }
                }

                Transform instanceTransform = extraObjectInstance.transform;
                // Parented with world position kept, then its local pose is overwritten from the
                // extra object's settings.
                instanceTransform.SetParent(transform, true);
                instanceTransform.localPosition = extraEnemyObject.localPosition;
                instanceTransform.localRotation = Quaternion.Euler(extraEnemyObject.localRotation);

                if (extraEnemyObject.isVoxelObject)
                {

                    instanceTransform.localScale = extraEnemyObject.localScale;
                    // The attached voxel object is initialised right away, and its first
                    // connection is pointed at this element as its parent.
                    VoxelElement extraObjectElement = VoxelElementsMap[extraObjectInstance];
                    extraObjectElement.Init();
                    extraObjectElement.connections[0].other = transform;
                    extraObjectElement.connections[0].otherIsParent = true;

                    // baseBlocksOnOther adds base blocks to this element that point at one new
                    // connection slot to the attached object. With 3 connections, 5 base blocks
                    // and 2 new entries, indices 5 and 6 point at connection 3, and connections
                    // grows to 4.
                    int numBoC = extraEnemyObject.baseBlocksOnOther.Length;
                    if (numBoC > 0)
                    {
                        numConnections = connections.Length;
                        int baseBlocksLength = baseBlocks.Length;

                        Array.Resize(ref baseBlocks, baseBlocksLength + numBoC);
                        Array.Resize(ref baseBlocksConnections, baseBlocksLength + numBoC);

                        Array.Resize(ref connections, numConnections + 1);

                        for (int eebIndex = 0; eebIndex < numBoC; eebIndex++)
                        {
                            baseBlocks[baseBlocksLength + eebIndex] = extraEnemyObject.baseBlocksOnOther[eebIndex];
                            baseBlocksConnections[baseBlocksLength + eebIndex] = numConnections;
                        }

                        Connection newConnection = new Connection();
                        newConnection.other = extraObjectInstance.transform;
                        newConnection.removeOnExplodeChance = extraEnemyObject.removeOnExplodeChance;
                        newConnection.explodeThisWhenParentExplodesChance = extraEnemyObject.explodeThisWhenParentExplodesChance;
                        newConnection.dontRagdollSever = true;
                        connections[numConnections] = newConnection;
                        numConnections = connections.Length;
                    }

                    // The attached element's own rigidbody is destroyed and addOwnRigidbody is set
                    // instead; its collider is disabled and re-enabled.
                    extraObjectElement.addOwnRigidbody = true;
                    Destroy(extraObjectElement.thisRigidbody);
                    Collider ownCollider = extraObjectElement.GetComponent<Collider>();
                    if (ownCollider)
                    {
                        ownCollider.enabled = false;
                        ownCollider.enabled = true;
                    }

                    extraObjectInstances.Add(extraObjectInstance);
                }
                else
                {
                    if (extraEnemyObject.setLocalScale)
                    {
                        instanceTransform.localScale = extraEnemyObject.localScale;
                    }
                    // Plain extra objects have all child colliders turned off unless
                    // allowCollision is set. Their rigidbodies are always made kinematic, and in
                    // multiplayer their JALVIRIOSyncRigidbody is deactivated.
                    if (!extraEnemyObject.allowCollision)
                    {
                        Collider[] cs = extraObjectInstance.GetComponentsInChildren<Collider>();
                        for (int csIndex = 0, numCs = cs.Length; csIndex < numCs; csIndex++)
                        {
                            cs[csIndex].enabled = false;
                        }
                    }
                    Rigidbody[] rigidbodies = extraObjectInstance.GetComponentsInChildren<Rigidbody>();
                    {
                        int numRBs = rigidbodies.Length;
                        for (int rbIndex = 0; rbIndex < numRBs; rbIndex++)
                        {
                            rigidbodies[rbIndex].isKinematic = true;
                            if (NetworkManager.IsMultiplayer)
                            {
                                JALVIRIOSyncRigidbody sync = rigidbodies[rbIndex].GetComponent<JALVIRIOSyncRigidbody>();
                                if (sync)
                                {
                                    sync.isActive = false;
                                }
                            }
                        }
                    }
                    // When the material swap flag is on, replaces materials with the shared black
                    // material, except on objects whose name starts with GroinCensor.
                    if (SuperhotMaterials.DoSuperhot && !extraObjectInstance.name.StartsWith("GroinCensor"))
                    {
                        SuperhotMaterials.ReplaceMaterials(extraObjectInstance, EntityManager.Instance.superhotBlack);
                    }

                    extraObjectInstances.Add(extraObjectInstance);
                }
            }

            VoxelObject.InEnemyCreator = false;
        }

        // The base block mask must exist before the bone stripping below, which calls IsBaseBlock.
        SetBaseBlocksMask();

        // Clears every non-base block whose type info has bit 2 set, through SetBlock, so the
        // active count stays correct.
        if (onlyBones && Application.isPlaying)
        {
            hasSkin = false;
            for (int blocksIndex = 0; blocksIndex < blocksLength; blocksIndex++)
            {
                if ((blockTypeInfo[blocks[blocksIndex]] & 2) == 2 && !IsBaseBlock(blocksIndex))
                {
                    SetBlock(blocksIndex, 0);
                }
            }
        }

        // Any UV type not listed falls back to the basic cube map.
        switch (uvType)
        {
            case UVType.CubeMap:
                uvArray = BasicCubeMapUV;
                break;
            case UVType.HumanHead:
                uvArray = HumanHeadUV;
                break;
            case UVType.HumanBody:
                uvArray = HumanBodyUV;
                break;
            case UVType.HumanLeftArm:
                uvArray = HumanUpperLeftArmUV;
                break;
            case UVType.HumanRightArm:
                uvArray = HumanUpperRightArmUV;
                break;
            case UVType.HumanLowerLeftArm:
                uvArray = HumanLowerLeftArmUV;
                break;
            case UVType.HumanLowerRightArm:
                uvArray = HumanLowerRightArmUV;
                break;
            case UVType.HumanLeftLeg:
                uvArray = HumanUpperLeftLegUV;
                break;
            case UVType.HumanRightLeg:
                uvArray = HumanUpperRightLegUV;
                break;
            case UVType.HumanLowerLeftLeg:
                uvArray = HumanLowerLeftLegUV;
                break;
            case UVType.HumanLowerRightLeg:
                uvArray = HumanLowerRightLegUV;
                break;
            case UVType.HumanHips:
                uvArray = HumanHipsUV;
                break;
            default:
                uvArray = BasicCubeMapUV;
                break;
        }

        ScanConnections();

        ClearMesh();

        // Elements drawn by a combined mesh build no mesh of their own here.
        if (!controlledByCombinedMesh)
        {
            CreateMeshes(false, true, false, 0, 0);
        }

        Transform t = transform;
        if (!dontSpatialPartition)
        {
            // The last argument is passed as -10000f for this first registration.
            SpatialPartitioning.UpdateVoxelElement(this, t.position, t.rotation, -10000f);
        }
    }

    /// <summary>
    /// Disabling only removes the element from AllVoxelElements; memory is released in OnDestroy.
    /// </summary>
    private void OnDisable()
    {
        AllVoxelElements.Remove(this);
    }

    /// <summary>
    /// Marks the element destroyed, removes it from the combined mesh through ClearMesh(true), and
    /// then frees native memory. Blocks are freed directly only when the element owns the
    /// allocation; otherwise they go back to the shared buffer by blocksBufferIndex.
    /// </summary>
    private void OnDestroy()
    {
        destroyed = true;
        thisTransform = null;
        ClearMesh(true);
        StopAllCoroutines();
        if (baseBlockMaskArrayLength >= 0)
        {
            unsafe
            {
                Unmanaged.Free(baseBlockMask, baseBlockMaskArrayLength);
            }
            baseBlockMaskArrayLength = 0;
        }
        if (teleporterFadeMaterial != null)
        {
            DestroyImmediate(teleporterFadeMaterial);
            teleporterFadeMaterial = null;
        }
        if (dissolveMat != null)
        {
            DestroyImmediate(dissolveMat);
            dissolveMat = null;
        }
        if (hasBlocksArray)
        {
            unsafe
            {
                if (ownBlocksAllocation)
                {
                    Unmanaged.Free(blocks, blocksArrayLength);
                    Unmanaged.Free(blockEffects, blocksArrayLength);
                }
                else
                {
                    ReturnBlocksArray(blocksBufferIndex, blocksArrayLength);
                }
            }
            // Nulling the pointers and clearing hasBlocksArray stops later code from reaching
            // freed memory.
            blocks = null;
            blockEffects = null;
            hasBlocksArray = false;
        }
        if (thisMeshFilter)
        {
            Destroy(thisMeshFilter);
        }
        if (thisMeshCollider)
        {
            Destroy(thisMeshCollider);
        }
        if (thisMeshRenderer)
        {
            thisMeshRenderer.enabled = false;
        }
        if (thisBoxCollider)
        {
            Destroy(thisBoxCollider);
        }
        Joint j = GetComponent<Joint>();
        if (j)
        {
            Destroy(j);
        }
        if (thisRigidbody)
        {
            Destroy(thisRigidbody);
        }
        VoxelElementsMap.Remove(gameObject);
        if (hasChunkStick && chunkStick)
        {
            Destroy(chunkStick);
        }

        // Spatial zones are removed only if the element was registered in any.
        if (numSPZones > 0)
        {
            SpatialPartitioning.RemoveVoxelElement(numSPZones, spZones, this);
        }

        numActiveBlocks = 0;

        // Runs only if ClearMesh above did not already detach the element, since
        // RemoveFromCombinedMesh clears controlledByCombinedMesh.
        if (controlledByCombinedMesh && controllingCombinedMesh)
        {
            controllingCombinedMesh.UpdateMesh(combinedMeshIndex, false);
            controllingCombinedMesh.VoxelElementRemoved(combinedMeshIndex);
            clearedFromCombinedMesh = true;
            controlledByCombinedMesh = false;
        }
    }

    /// <summary>
    /// The isRegenerating guard keeps the element from being added to VoxelElementsToRegenerate
    /// twice. The first block is due one regenerateFrequency from now.
    /// </summary>
    private void StartRegeneration()
    {
        if (!isRegenerating)
        {
            isRegenerating = true;
            VoxelElementsToRegenerate.Add(this);
            nextRegenTime = Time.time + regenerateFrequency;
            regenLookupIndex = UnityEngine.Random.Range(0, heightTimesDepth);
        }
    }

    public bool IsWaitingForParentRegen()
    {
        return parentRegen && parentRegen.isRegenerating;
    }

    /// <summary>
    /// Returns false when the element can't regenerate or has finished, so the caller can drop it.
    /// While the parent is regenerating, the next regeneration time keeps being pushed forward, so
    /// the child resumes a full interval after the parent stops.
    /// </summary>
    public unsafe bool UpdateRegen()
    {
        if (!canRegenerate)
        {
            return false;
        }

        bool stillRegenerating = true;

        bool waitForParentRegen = parentRegen && parentRegen.isRegenerating;
        // skipRegenForFrame is set by every block write, so a frame with a change does no
        // regeneration.
        if (!waitForParentRegen && !skipRegenForFrame)
        {
            // Starts true when nothing is due yet, so the element keeps regenerating rather than
            // finishing early.
            bool regenerated = nextRegenTime >= Time.time;

            int safetyCount = 0;
            // Catches up on missed intervals, one block each. With frequency 0.5, nextRegenTime
            // 10.0 and time 11.2, blocks are restored at 10.0, 10.5 and 11.0, and nextRegenTime
            // ends at 11.5.
            while (nextRegenTime < Time.time)
            {
                bool regeneratedBlock = false;
                regenLookupIndex = UnityEngine.Random.Range(0, heightTimesDepth);
                // Scans slices from the highest x down, and within each slice visits the shuffled
                // order from a random start, wrapping with the modulo. The first originally active
                // cell that is now 0 or 255 is restored.
                for (int xPos = width - 1; xPos >= 0; xPos--)
                {
                    for (int hdiShuffled = 0; hdiShuffled < heightTimesDepth && !regeneratedBlock; hdiShuffled++)
                    {
                        int blockIndex = xPos * heightTimesDepth + regenShuffleArray[(regenLookupIndex + hdiShuffled) % heightTimesDepth];
                        byte currentBlock = blocksOriginal[blockIndex];
                        switch (currentBlock)
                        {
                            case 0:
                            case 255:
                                break;
                            default:
                                byte presentBlock = blocks[blockIndex];
                                if (presentBlock == 0 || presentBlock == 255)
                                {
                                    SetBlock(blockIndex, currentBlock);
                                    if (NetworkManager.IsMultiplayerAndHost)
                                    {
                                        NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_RegenSetBlock, blockIndex);
                                    }
                                    lastChangeWasRegen = true;
                                    regeneratedBlock = true; // Regenerate one at a time for effect
                                    // This break leaves only the switch. The !regeneratedBlock
                                    // loop condition ends the inner loop, and the check below ends
                                    // the slice loop.
                                    break;
                                }
                                break;
                        }
                    }
                    if (regeneratedBlock)
                    {
                        break;
                    }
                }
                if (regeneratedBlock)
                {
                    regenerated = true;
                    nextRegenTime += regenerateFrequency;
                }

                // If no block can be restored, nextRegenTime never advances. The counter then ends
                // the loop after VoronoiCacheSize + 1 passes, leaving regenerated false.
                safetyCount++;
                if (safetyCount > VoronoiCacheSize)
                {
                    break; // Shouldn't happen, but prevent it anyway if it does
                }
            }

            // Nothing left to restore: the element stops regenerating, and the host tells clients
            // to apply a full regeneration.
            if (!regenerated)
            {
                isRegenerating = false;
                stillRegenerating = false;
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_RegenFull);
                }
            }
        }
        else if (waitForParentRegen)
        {
            nextRegenTime = Time.time + regenerateFrequency;
        }

        skipRegenForFrame = false;

        return stillRegenerating;
    }

    [Beebyte.Obfuscator.Skip][TNet.RFC(61)]
    public unsafe void ClientRegen(int blockIndex)
    {
        byte currentBlock = blocksOriginal[blockIndex];
        switch (currentBlock)
        {
            case 0:
            case 255:
                break;
            default:
                byte presentBlock = blocks[blockIndex];
                if (presentBlock == 0 || presentBlock == 255)
                {
                    SetBlock(blockIndex, currentBlock);
                    lastChangeWasRegen = true;
                }
                break;
        }
    }

    [Beebyte.Obfuscator.Skip][TNet.RFC(62)]
    public unsafe void ClientRegenFull()
    {
        for (int blocksIndex = 0; blocksIndex < blocksArrayLength; blocksIndex++)
        {
            byte currentBlock = blocksOriginal[blocksIndex];
            switch (currentBlock)
            {
                case 0:
                case 255:
                    break;
                default:
                    byte presentBlock = blocks[blocksIndex];
                    if (presentBlock == 0 || presentBlock == 255)
                    {
                        SetBlock(blocksIndex, currentBlock);
                        lastChangeWasRegen = true;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Runs only when Recreate was raised. The single-player or host path rebuilds from block
    /// changes: a full mesh after regeneration, otherwise a chunk split. The next branch handles
    /// effect-only changes. Clients rebuild for either kind of change and first run Init if it
    /// hasn't run yet, returning early without clearing the flags.
    /// </summary>
    public void DoLateUpdate(bool isSinglePlayerOrHost)
    {
        if (recreate)
        {
            if ((isSinglePlayerOrHost || IsMPSeveredOrDeadElement()) && blocksChangedThisFrame && hasRunInit && Application.isPlaying)
            {
                // Any block change removes the chunk stick.
                if (hasChunkStick)
                {
                    hasChunkStick = false;
                    Destroy(chunkStick);
                }

                if (lastChangeWasRegen)
                {
                    CreateMeshes(false, true, false, 0, 0);
                    if (hidingRenderer)
                    {
                        thisMeshRenderer.enabled = true;
                        hidingRenderer = false;
                    }
                }
                else
                {
                    BuildChunkList();
                    SeparateChunks(false, false, false);
                    if (controlledByCombinedMesh)
                    {
                        controllingCombinedMesh.UpdateMesh(combinedMeshIndex, false);
                    }
                }
            }
            else if (isSinglePlayerOrHost && blockEffectsChangedThisFrame)
            {
                if (!controlledByCombinedMesh)
                {
                    // Effect-only rebuild: the first argument to CreateMeshes is true only for
                    // elements that can't regenerate.
                    CreateMeshes(!canRegenerate, true, false, 0, 0);
                }
                else
                {
                    controllingCombinedMesh.UpdateMesh(combinedMeshIndex, true);
                }
            }
            else if (NetworkManager.IsMultiplayerAndNotHost)
            {
                if (blocksChangedThisFrame || blockEffectsChangedThisFrame)
                {
                    if (hasChunkStick)
                    {
                        hasChunkStick = false;
                        Destroy(chunkStick);
                    }

                    if (lastChangeWasRegen)
                    {
                        CreateMeshes(false, true, false, 0, 0);
                        if (hidingRenderer)
                        {
                            thisMeshRenderer.enabled = true;
                            hidingRenderer = false;
                        }
                    }
                    else
                    {
                        if (!hasRunInit)
                        {
                            Init();
                            return;
                        }
                        BuildChunkList();
                        SeparateChunks(false, false, false);
                        if (!controlledByCombinedMesh)
                        {
                            CreateMeshes(!blocksChangedThisFrame && !canRegenerate, true, false, 0, 0);
                        }
                        else
                        {
                            controllingCombinedMesh.UpdateMesh(combinedMeshIndex, !blocksChangedThisFrame);
                        }
                    }
                }
            }

            if (isTentacle && observer != null)
            {
                observer.TentacleChanged(tentacleIndex, this);
            }

            recreate = false;
            blocksChangedThisFrame = false;

            // Any rebuild on single player or host starts regeneration for regenerating elements,
            // so damage is always followed by regrowth.
            if (isSinglePlayerOrHost && canRegenerate && !isRegenerating)
            {
                StartRegeneration();
            }
        }
    }

    /// <summary>
    /// Applies a full block snapshot from the host, then clears clientChangedBlocksThisFrame.
    /// </summary>
    public void ClientSyncBlocks(byte[] newBlocks, byte[] newBlockEffects)
    {
        SetBlocksBitmask(newBlocks);
        if (newBlockEffects != null)
        {
            SetBlockEffects(newBlockEffects);
        }
        clientChangedBlocksThisFrame = false;
    }

    /// <summary>
    /// The new network IDs are given to NetObjectManager before SeparateChunks(true, ...) runs, and
    /// the new-object list is cleared both before and after that call.
    /// </summary>
    public void ClientSyncNewChunks(byte[] newBlocks, byte[] newBlockEffects, uint[] newIDs)
    {
        SetBlocksBitmask(newBlocks);
        if (newBlockEffects != null)
        {
            SetBlockEffects(newBlockEffects);
        }
        NetObjectManager.ClearNewObjects();
        NetObjectManager.SetNewIDs(newIDs);

        SeparateChunks(true, false, false);

        NetObjectManager.ClearNewObjects();
        clientChangedBlocksThisFrame = false;
    }

    /// <summary>
    /// Bits are read lowest first, one per block. A clear bit removes the block through SetBlock. A
    /// set bit leaves the host's block as it is, so this method only ever removes blocks, never
    /// restores them.
    /// </summary>
    public unsafe void HostReceiveVoxelObjectChange(byte[] newBlocks, byte[] newBlockEffects)
    {
        // Host already has changes, so just set things that have been removed for clients

        int blocksLength = blocksArrayLength;
        int numBlocksReceived = newBlocks.Length;
        int blocksIndex = 0;
        for (int receivedBlocksIndex = 0; receivedBlocksIndex < numBlocksReceived; receivedBlocksIndex++)
        {
            byte bitmaskByte = newBlocks[receivedBlocksIndex];
            byte bitmask = 0x1;
            for (int bit = 0; bit < 8; bit++)
            {
                bool blockEmpty = (bitmaskByte & bitmask) == bitmask;
                bitmask <<= 1;

                if (!blockEmpty)
                {
                    if (blocks[blocksIndex] != 0)
                    {
                        SetBlock(blocksIndex, 0);
                    }
                }

                blocksIndex++;
                // Stops at the grid size, so padding bits in the last byte are ignored.
                if (blocksIndex >= blocksLength)
                {
                    break;
                }
            }
            if (blocksIndex >= blocksLength)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Shows this element's own renderer again and tells the combined mesh to drop it. Detaching
    /// happens at most once, tracked by clearedFromCombinedMesh.
    /// </summary>
    public void RemoveFromCombinedMesh()
    {
        if (!clearedFromCombinedMesh && controlledByCombinedMesh)
        {
            if (thisMeshRenderer)
            {
                thisMeshRenderer.enabled = true;
            }
            controllingCombinedMesh.UpdateMesh(combinedMeshIndex, false);
            controllingCombinedMesh.VoxelElementRemoved(combinedMeshIndex);
        }
        clearedFromCombinedMesh = true;
        controlledByCombinedMesh = false;
    }

    private void ClearMesh(bool removeFromCombinedMesh = false)
    {
        if (!clearedFromCombinedMesh && removeFromCombinedMesh)
        {
            RemoveFromCombinedMesh();
        }

        if (currentMesh != null)
        {
            if (thisMeshCollider)
            {
                thisMeshCollider.enabled = false;
            }
            if (thisMeshRenderer)
            {
                thisMeshRenderer.enabled = false;
            }
            // A non-negative commonVoxelType means the mesh is not destroyed here; the type is
            // reset to -1 instead. Otherwise the mesh is destroyed at once.
            if (commonVoxelType >= 0)
            {
                commonVoxelType = -1;
            }
            else
            {
                DestroyImmediate(currentMesh);
                currentMesh = null;
            }
        }
    }

    /// <summary>
    /// Bit i of the array, lowest bit first, is block i. A clear bit empties a non-zero block; a
    /// set bit on an empty block restores its original value. For a first byte of 0x05, blocks 0
    /// and 2 are kept or restored and blocks 1 and 3 to 7 are emptied. blocksOriginal must exist
    /// for the restore step.
    /// </summary>
    public unsafe bool SetBlocksBitmask(byte[] blocksBitmask) // Inverse - 1 populated, 0 empty
    {
        int blocksLength = blocksArrayLength;
        int numBlocksReceived = blocksBitmask.Length;
        int blocksIndex = 0;
        for (int receivedBlocksIndex = 0; receivedBlocksIndex < numBlocksReceived; receivedBlocksIndex++)
        {
            byte bitmaskByte = blocksBitmask[receivedBlocksIndex];
            byte bitmask = 0x1;
            for (int bit = 0; bit < 8; bit++)
            {
                bool blockEmpty = (bitmaskByte & bitmask) == bitmask;
                bitmask <<= 1;

                if (!blockEmpty && blocks[blocksIndex] != 0)
                {
                    blocks[blocksIndex] = 0;
                }
                else if (blockEmpty && blocks[blocksIndex] == 0)
                {
                    blocks[blocksIndex] = blocksOriginal[blocksIndex];
                }

                blocksIndex++;
                if (blocksIndex >= blocksLength)
                {
                    break;
                }
            }
            if (blocksIndex >= blocksLength)
            {
                break;
            }
        }

        // Recounted here by counting every non-zero byte.
        numActiveBlocks = 0;
        for (int blockIndex = 0; blockIndex < blocksLength; blockIndex++)
        {
            if (blocks[blockIndex] != 0)
            {
                numActiveBlocks++;
            }
        }

        // Raises the same flags as SetBlock, so DoLateUpdate rebuilds next frame and regeneration
        // skips this frame.
        modified = true;
        Recreate = true;
        blocksChangedThisFrame = true;
        lastChangeWasRegen = false;
        skipRegenForFrame = true;
        return true;
    }

    public void ResetBlocks(bool resetEffects = true)
    {
        // Does nothing unless an original copy was stored in Init. When it was, the blocks, the
        // active count and optionally all block effects return to their starting state.
        if (canRegenerate || storeOriginalBlocks)
        {
            int blocksLength = blocksOriginal.Length;
            unsafe
            {
                Marshal.Copy(blocksOriginal, 0, (IntPtr)blocks, blocksArrayLength);
                if (resetEffects)
                {
                    for (int blocksIndex = 0; blocksIndex < blocksLength; blocksIndex++)
                    {
                        blockEffects[blocksIndex] = 0;
                    }
                }
            }
            numActiveBlocks = originalNumActiveBlocks;
            modified = true;
            Recreate = true;
            blocksChangedThisFrame = true;
            lastChangeWasRegen = false;
            skipRegenForFrame = true;
        }
    }

    /// <summary>
    /// Single write path for one block. The count drops when a block that is neither 0 nor 255 is
    /// set to 0, and rises when a 0 or 255 block gets any non-zero value; other writes leave the
    /// count alone. Every call raises the rebuild flags and marks the change as not coming from
    /// regeneration.
    /// </summary>
    public unsafe void SetBlock(int index, byte blockType)
    {
        byte currentBlockType = blocks[index];
        if (blockType == 0 && currentBlockType != 0 && currentBlockType != 255)
        {
            numActiveBlocks--;
            modified = true;
        }
        else if (blockType != 0 && (currentBlockType == 0 || currentBlockType == 255))
        {
            numActiveBlocks++;
            modified = true;
        }

        blocks[index] = blockType;
        Recreate = true;
        blocksChangedThisFrame = true;
        lastChangeWasRegen = false;
        skipRegenForFrame = true;
    }
}

/*
 * Finds, sorts and stores the voxel blocks of an element, which are held as flat byte arrays with
 * one type byte and one effect byte per block, laid out x-major so that index = (x * height + y) *
 * depth + z. DestroyBlock clears one block after applying the bone and base-mask rules.
 * BlocksNearPoint, BlocksNearLine and the triangle queries scan the whole grid and return indices
 * in shared static unmanaged buffers, which the sort methods then order through QuicksortBlocks.
 * Block storage comes from one large static buffer tracked as a list of spaces: InitGlobals
 * allocates it, GetBlocksArray hands out pieces, ReturnBlocksArray queues them,
 * ConsolidateBlocksBufferSpaces recycles them and CleanupUnmanagedBuffers frees everything. Stick
 * and UnStick switch a kinematic stuck state that is counted on the owning enemy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using System.Runtime.CompilerServices;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
    #region Vars / Def

    /// <summary>
    /// Removes one block unless a rule protects it. The block type must be nonzero, because it is
    /// reduced by one to index blockTypeInfo and blockTypeIndexMap. Bit 2 of blockTypeInfo marks a
    /// bone block. Bones survive whenever indestructibleBones is set. With damageBone false, every
    /// bone survives, and so does any block whose bit is set in baseBlockMask.
    /// </summary>
    unsafe void DestroyBlock(int hitBlock, bool damageBone = true)
    {
        bool indestructible = this.indestructibleBones;
        int baseBlockCount = this.baseBlocks.Length;
        // On a multiplayer client this flag is raised before any rule is checked, so it is set
        // even when the block ends up kept.
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            this.clientChangedBlocksThisFrame = true;
        }
        int blockIndex = hitBlock;
        byte blockType = this.blocks[blockIndex];
        byte typeInfo = blockTypeInfo[blockType - 1];
        bool isBone = (typeInfo & 2) == 2;
        byte effect = this.blockEffects[blockIndex];
        byte typeIndex = this.blockTypeIndexMap[blockType - 1];
        float strength = this.blockTypeStrengths[typeIndex];
        float subtractStrength = VoxelElement.VoxelEffectSubtractStrengths[effect];
        float damageAmount = this.blockTypeDamageAmounts[typeIndex];
        bool destroy = !indestructible || !isBone;
        if (destroy)
        {
            if (!damageBone & destroy)
            {
                destroy = !isBone;
                if (destroy)
                {
                    // Each block has one bit in baseBlockMask: byte blockIndex / 8, bit blockIndex
                    // % 8. For example, block 19 maps to byte 2 and mask 8.
                    byte maskBit = (byte)(1 << blockIndex % 8);
                    if ((maskBit & this.baseBlockMask[Mathf.FloorToInt(blockIndex / 8f + Mathf.Epsilon)]) == maskBit)
                    {
                        destroy = false;
                    }
                }
            }
            if (destroy)
            {
                // Setting the type to 0 is the removal. The first removal also calls
                // SeparateExtraObjects, but only while hasSeparatedExtraObjects is false.
                SetBlock(hitBlock, 0);
                if (!this.hasSeparatedExtraObjects)
                {
                    this.SeparateExtraObjects();
                }
            }
        }
    }
    
    /// <summary>
    /// Collects every solid block whose centre lies strictly within maxDistance of point. The
    /// indices are returned in scan order in the static bnlReturnBlocks buffer, which
    /// BlocksNearLine also uses. The returned pointer and count stay valid only until the next call
    /// to either method, because a later call overwrites the buffer and growing it frees the old
    /// one.
    /// </summary>
    public unsafe int* BlocksNearPoint(Vector3 point, float maxDistance, bool ignoreBlood, out int returnArrayLength)
    {
        // The buffer is created lazily with room for 16 indices. It is created again after
        // CleanupUnmanagedBuffers has freed it and reset its length to 0.
        if (bnlReturnBlocks == null || bnlReturnBlocksLength == 0)
        {
            bnlReturnBlocksLength = 16;
            bnlReturnBlocks = (int*)Unmanaged.NewAndInit(bnlReturnBlocksLength, 4, 4);
        }
        int count = 0;
        float maxDistanceSqr = maxDistance * maxDistance;
        int blockIndex = 0;
        for (int i = 0; i < this.width; i++)
        {
            // Block centres sit half a block in from the grid corner. For example, with blockSize
            // 0.04 and xOffset 0, column 2 has its centre at x = 0.1.
            float dx = (float)(i + 0.5) * this.blockSize + this.xOffset - point.x;
            for (int j = 0; j < this.height; j++)
            {
                float dy = (float)(j + 0.5) * this.blockSize + this.yOffset - point.y;
                for (int k = 0; k < this.depth; k++, blockIndex++)
                {
                    byte blockType = this.blocks[blockIndex];
                    byte effect = this.blockEffects[blockIndex];
                    switch (blockType)
                    {
                        // Type 0 and type 255 are skipped. RegisterEmptyOuterVoxels collects 255
                        // blocks as empty outer voxels.
                        case byte.MaxValue:
                            continue;
                        case 0:
                            continue;
                    }

                    // With ignoreBlood set, blocks carrying any of the effect codes listed below
                    // are left out of the result.
                    if (ignoreBlood)
                    {
                        switch (effect)
                        {
                            case 1:
                                continue;
                            case 3:
                                continue;
                            case 5:
                                continue;
                            case 7:
                                continue;
                        }
                        switch (effect)
                        {
                            case 6:
                                continue;
                            case 8:
                                continue;
                        }
                        if (effect == 9 || effect == VoxelEffect_BloodBruiseOrange)
                        {
                            continue;
                        }
                    }

                    float dz = (float)(k + 0.5) * this.blockSize + this.zOffset - point.z;
                    if (dx * dx + dy * dy + dz * dz < maxDistanceSqr)
                    {
                        bnlReturnBlocks[count] = blockIndex;
                        count++;

                        // When the buffer fills, it grows by 16 entries. All existing indices are
                        // copied over before the old memory is freed. For example, at 16 hits a
                        // 32-entry buffer is made and 64 bytes are copied.
                        if (count == bnlReturnBlocksLength)
                        {
                            int newLength = bnlReturnBlocksLength + 16;
                            int* newArray = (int*)Unmanaged.NewAndInit(newLength, 4, 4);

                            Unmanaged.CopyMemory(newArray, bnlReturnBlocks, (uint)(bnlReturnBlocksLength * 4));
                            Unmanaged.Free(bnlReturnBlocks, bnlReturnBlocksLength * 4);
                            bnlReturnBlocks = null;
                            bnlReturnBlocks = newArray;
                            bnlReturnBlocksLength = newLength;
                        }
                    }
                }
            }
        }
        returnArrayLength = count;
        return bnlReturnBlocks;
    }

    /// <summary>
    /// Works like BlocksNearPoint, but measures the distance to the segment from lineStart to
    /// lineEnd and writes into the same shared bnlReturnBlocks buffer. The ignoreBlood filter here
    /// skips effect codes 1, 3, 5, 6, 7 and 8.
    /// </summary>
    public unsafe int* BlocksNearLine(Vector3 lineStart, Vector3 lineEnd, float maxDistance, bool ignoreBlood, out int returnArrayLength)
    {
        if (bnlReturnBlocks == null || bnlReturnBlocksLength == 0)
        {
            bnlReturnBlocksLength = 16;
            bnlReturnBlocks = (int*)Unmanaged.NewAndInit(bnlReturnBlocksLength, 4, 4);
        }

        int numBNL = 0;
        float dist2 = maxDistance * maxDistance;

        float lineX;
        float lineY;
        float lineZ;
        float lineLengthSqr;
        float cullDistanceSqr;
        float distanceSqr;

        lineX = lineEnd.x - lineStart.x;
        lineY = lineEnd.y - lineStart.y;
        lineZ = lineEnd.z - lineStart.z;
        lineLengthSqr = lineX * lineX + lineY * lineY + lineZ * lineZ;

        // The line vector is turned into the segment midpoint, which serves as the centre of a
        // cheap culling sphere.
        lineX = lineStart.x + lineX * 0.5f;
        lineY = lineStart.y + lineY * 0.5f;
        lineZ = lineStart.z + lineZ * 0.5f;

        // The culling sphere has squared radius lineLengthSqr + dist2. Blocks outside it are
        // rejected before the exact point-to-line test runs.
        cullDistanceSqr = lineLengthSqr + dist2;

        int blockIndex = 0;
        for (int i = 0; i < this.width; i++)
        {
            float numx = (float)(i + 0.5) * this.blockSize + this.xOffset;
            float numx2 = numx - lineX;
            for (int j = 0; j < this.height; j++)
            {
                float numy = (float)(j + 0.5) * this.blockSize + this.yOffset;
                float numy2 = numy - lineY;
                for (int k = 0; k < this.depth; k++, blockIndex++)
                {
                    byte blockType = this.blocks[blockIndex];
                    byte effect = this.blockEffects[blockIndex];
                    switch (blockType)
                    {
                        case byte.MaxValue:
                            continue;
                        case 0:
                            continue;
                    }
                    if (ignoreBlood)
                    {
                        switch (effect)
                        {
                            case 1:
                                continue;
                            case 3:
                                continue;
                            case 5:
                                continue;
                            case 7:
                                continue;
                        }
                        switch (effect)
                        {
                            case 6:
                                continue;
                            case 8:
                                continue;
                        }
                    }

                    float numz = (float)(k + 0.5) * this.blockSize + this.zOffset;
                    float numz2 = numz - lineZ;
                    // A block is accepted only when it passes the midpoint cull,
                    // PrideTor.DistancePointLineSqr returns true, and the squared distance it
                    // reports is below maxDistance squared.
                    if ((numx2 * numx2 + numy2 * numy2 + numz2 * numz2 < cullDistanceSqr && PrideTor.DistancePointLineSqr(numx, numy, numz, lineStart, lineEnd, lineLengthSqr, out distanceSqr) && distanceSqr < dist2))
                    {
                        bnlReturnBlocks[numBNL] = blockIndex;
                        numBNL++;

                        if (numBNL == bnlReturnBlocksLength)
                        {
                            int newLength = bnlReturnBlocksLength + 16;
                            int* newArray = (int*)Unmanaged.NewAndInit(newLength, 4, 4);

                            Unmanaged.CopyMemory(newArray, bnlReturnBlocks, (uint)(bnlReturnBlocksLength * 4));
                            Unmanaged.Free(bnlReturnBlocks, bnlReturnBlocksLength * 4);
                            bnlReturnBlocks = null;
                            bnlReturnBlocks = newArray;
                            bnlReturnBlocksLength = newLength;
                        }
                    }
                }
            }
        }
        returnArrayLength = numBNL;
        return bnlReturnBlocks;
    }

    /// <summary>
    /// Pins this body part in place and returns true on the first call only. Later calls return
    /// false until UnStick runs. This keeps numStuckBodyparts on the enemy at one count per stuck
    /// part.
    /// </summary>
    public bool Stick()
    {
        if (stuck == false)
        {
            // Have this bodypart damage go through combat
            if (!bodyPart.enemy.InCombat())
            {
                // The enemy is put into combat first, so that damage to this part counts as combat
                // damage.
                bodyPart.enemy.StartCombat(0f, true, VoxelElement.ClearAfterTime);
            }

            if (!bodyPart.enemy.IsKnockedDown)
            {
                bodyPart.enemy.Knockdown(new Vector3(), new Vector3(), false);
            }
           
            bodyPart.enemy.numStuckBodyparts++;
            stuck = true;
            if (thisRigidbody)
            {
                // The detection mode is switched to ContinuousSpeculative before the body turns
                // kinematic, because Unity supports only speculative continuous detection on
                // kinematic bodies.
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                thisRigidbody.isKinematic = true;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Undoes Stick only when the part is stuck, which keeps the enemy counter balanced. The body
    /// is made non-kinematic before ContinuousDynamic is set back, the reverse of the order used in
    /// Stick.
    /// </summary>
    public void UnStick()
    {
        if (stuck)
        {
            bodyPart.enemy.numStuckBodyparts--;
            stuck = false;
            if (thisRigidbody)
            {
                thisRigidbody.isKinematic = false;
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
        }
    }

    private int baseBlockMaskArrayLength = -1;
    /// <summary>
    /// One bit per block marks base blocks. DestroyBlock keeps these blocks when damageBone is
    /// false.
    /// </summary>
    private unsafe byte* baseBlockMask = null;

    private bool hadConnections = true;

    /// <summary>
    /// Tests each solid block against a quad split into triangles (0, 3, 2) and (0, 1, 3), using
    /// the block's grid corner rather than its centre. A block hits when its squared distance to
    /// either triangle is at most damageDistanceSqr. Hit indices are written in scan order into the
    /// static hitBlocksCache, sized MaxBlocksInElement in InitGlobals, and that same pointer is
    /// returned.
    /// </summary>
    public unsafe int* BlocksNearTriangles(Vector3[] quadTrianglePoints, float damageDistanceSqr, out int numHitBlocks)
    {
        int blockIndex = 0;
        numHitBlocks = 0;
        for (int i = 0; i < this.width; i++)
        {
            float xp = i * this.blockSize + this.xOffset;
            for (int j = 0; j < this.height; j++)
            {
                float yp = j * this.blockSize + this.yOffset;
                for (int k = 0; k < this.depth; k++, blockIndex++)
                {
                    byte blockType = this.blocks[blockIndex];
                    switch (blockType)
                    {
                        case byte.MaxValue:
                            continue;
                        case 0:
                            continue;
                    }
                    float zp = k * this.blockSize + this.zOffset;

                    if (PrideTor.DistanceSqrFromTriangle(quadTrianglePoints[0], quadTrianglePoints[3], quadTrianglePoints[2], xp, yp, zp) <= damageDistanceSqr || PrideTor.DistanceSqrFromTriangle(quadTrianglePoints[0], quadTrianglePoints[1], quadTrianglePoints[3], xp, yp, zp) <= damageDistanceSqr)
                    {
                        hitBlocksCache[numHitBlocks] = blockIndex;
                        numHitBlocks++;
                    }
                }
            }
        }
        return hitBlocksCache;
    }

    /// <summary>
    /// Runs the same quad test as BlocksNearTriangles. For each hit it also stores the squared
    /// distance from quad point 0 at the matching slot of sqrMagnitudes, and then sorts both arrays
    /// together so the returned hitBlocksCache runs nearest first.
    /// </summary>
    public unsafe int* BlocksNearTrianglesAndSort(Vector3[] quadTrianglePoints, float damageDistanceSqr, out int numHitBlocks)
    {
        Vector3 origin = quadTrianglePoints[0];
        float originX = origin.x;
        float originY = origin.y;
        float originZ = origin.z;
        int blockIndex = 0;
        numHitBlocks = 0;
        for (int i = 0; i < this.width; i++)
        {
            float xp = i * this.blockSize + this.xOffset;
            for (int j = 0; j < this.height; j++)
            {
                float yp = j * this.blockSize + this.yOffset;
                for (int k = 0; k < this.depth; k++, blockIndex++)
                {
                    byte blockType = this.blocks[blockIndex];
                    switch (blockType)
                    {
                        case byte.MaxValue:
                            continue;
                        case 0:
                            continue;
                    }
                    float zp = k * this.blockSize + this.zOffset;

                    if (PrideTor.DistanceSqrFromTriangle(quadTrianglePoints[0], quadTrianglePoints[3], quadTrianglePoints[2], xp, yp, zp) <= damageDistanceSqr || PrideTor.DistanceSqrFromTriangle(quadTrianglePoints[0], quadTrianglePoints[1], quadTrianglePoints[3], xp, yp, zp) <= damageDistanceSqr)
                    {
                        hitBlocksCache[numHitBlocks] = blockIndex;
                        float dx = originX - xp;
                        float dy = originY - yp;
                        float dz = originZ - zp;
                        sqrMagnitudes[numHitBlocks] = dx * dx + dy * dy + dz * dz;
                        numHitBlocks++;
                    }
                }
            }
        }
        if (numHitBlocks > 0)
        {
            // The count check matters because QuicksortBlocks with right = -1 would read
            // sqrMagnitudes[-1] when it takes the pivot.
            QuicksortBlocks(ref hitBlocksCache, ref sqrMagnitudes, 0, numHitBlocks - 1);
        }

        return hitBlocksCache;
    }

    /// <summary>
    /// Reorders blocksToSort in place so the nearest blocks to fromPoint come first. The distances
    /// are computed from grid corners scaled by blockSize, without the element offsets, and they
    /// overwrite sqrMagnitudes for the first hitBlocksLength slots.
    /// </summary>
    public unsafe void SortBlocksByDistance(ref int* blocksToSort, Vector3 fromPoint, int hitBlocksLength)
    {
        float fromX = fromPoint.x;
        float fromY = fromPoint.y;
        float fromZ = fromPoint.z;

        for (int i = 0; i < hitBlocksLength; i++)
        {
            int index = blocksToSort[i];
            // The flat index is split back into x, y and z, the reverse of the scan loops' x-major
            // order. For example, with heightTimesDepth 100 and depth 10, index 237 gives x 2, y 3
            // and z 7.
            int xp = (int)(index * heightTimesDepthRecip);
            int yp = (int)((index - (xp * heightTimesDepth)) * depthRecip);
            int zp = (index - (xp * heightTimesDepth) - (yp * depth));
            float xDiff = fromX - (xp * blockSize);
            float yDiff = fromY - (yp * blockSize);
            float zDiff = fromZ - (zp * blockSize);
            sqrMagnitudes[i] = (xDiff * xDiff) + (yDiff * yDiff) + (zDiff * zDiff);
        }

        if (hitBlocksLength > 0)
        {
            QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, 0, hitBlocksLength - 1);
        }
    }

    /// <summary>
    /// Orders blocks by signed distance to a plane, normal · position − comparePlaneDistance,
    /// computed from the block's grid corner. Blocks furthest on the negative side of the normal
    /// come first. The values stored in sqrMagnitudes here are signed and not squared.
    /// </summary>
    public unsafe void SortBlocksByDistance(ref int* blocksToSort, int arrayLength, Vector3 comparePlaneNormal, float comparePlaneDistance)
    {
        int lastBlock = arrayLength;
        for (int i = 0; i < lastBlock; i++)
        {
            int index = blocksToSort[i];
            int xp = (int)(index * heightTimesDepthRecip);
            int yp = (int)((index - (xp * heightTimesDepth)) * depthRecip);
            int zp = (index - (xp * heightTimesDepth) - (yp * depth));

            sqrMagnitudes[i] = ((comparePlaneNormal.x * (xp * blockSize)) + (comparePlaneNormal.y * (yp * blockSize)) + (comparePlaneNormal.z * (zp * blockSize)) - comparePlaneDistance);
        }

        if (lastBlock > 0)
        {
            QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, 0, lastBlock - 1);
        }
    }


    /// <summary>
    /// Sorts the range from left to right inclusive by ascending sqrMagnitudes, using a Hoare-style
    /// partition around the middle element. Every swap is applied to blocksToSort at the same time,
    /// so each index stays paired with its key. The order of equal keys is not kept. The caller
    /// must pass left ≤ right within both arrays.
    /// </summary>
    public static unsafe void QuicksortBlocks(ref int* blocksToSort, ref float[] sqrMagnitudes, int left, int right)
    {
        var i = left;
        var j = right;
        var pivotIndex = left + ((right - left) >> 1);
        var pivot = sqrMagnitudes[pivotIndex];
        // The scans stop at the pivot value itself, so i and j cannot run past the range. After
        // the loop, left..j holds keys no greater than the pivot and i..right holds keys no
        // smaller, and each side is sorted recursively.
        while (i <= j)
        {
            while (sqrMagnitudes[i] < pivot)
            {
                i++;
            }
            while (sqrMagnitudes[j] > pivot)
            {
                j--;
            }
            if (i <= j)
            {
                int tempIndex;
                tempIndex = blocksToSort[i]; blocksToSort[i] = blocksToSort[j]; blocksToSort[j] = tempIndex;
                float temp = sqrMagnitudes[i];
                sqrMagnitudes[i] = sqrMagnitudes[j];
                sqrMagnitudes[j] = temp;
                i++;
                j--;
            }
        }
        if (left < j)
            QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, left, j);
        if (i < right)
            QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, i, right);
    }

    #endregion

    #region Static methods

    #region Blocks Buffer management

    /// <summary>
    /// Gives the element a piece of the shared BlocksBuffer using first fit. Its blocks and
    /// blockEffects pointers point at the same offset in the two parallel buffers. If no free space
    /// is large enough, the element gets its own zeroed allocation with ownBlocksAllocation set,
    /// and blocksBufferIndex is left unchanged.
    /// </summary>
    public static unsafe void GetBlocksArray(VoxelElement ve, int length)
    {
        int count = BlocksBufferSpaces.Count;
        bool succeeded = false;
        for (int i = 0; i < count; i++)
        {
            if (BlocksBufferSpaces.available[i] && BlocksBufferSpaces.lengths[i] >= length)
            {
                ve.blocks = BlocksBuffer + BlocksBufferSpaces.starts[i];
                ve.blockEffects = BlockEffectsBuffer + BlocksBufferSpaces.starts[i];
                ve.blocksArrayLength = length;
                ve.blocksBufferIndex = BlocksBufferSpaces.starts[i];
                ve.ownBlocksAllocation = false;
                ve.hasBlocksArray = true;
                // The request is carved from the front of the space. For example, a space starting
                // at 1000 with length 500, asked for 200, gives the element 1000 to 1199 and
                // leaves a space starting at 1200 with length 300. An exact fit removes the space
                // entirely.
                if (BlocksBufferSpaces.lengths[i] > length)
                {
                    BlocksBufferSpaces.starts[i] += length;
                    BlocksBufferSpaces.lengths[i] -= length;
                }
                else
                {
                    BlocksBufferSpaces.RemoveAt(i);
                }
                BlocksBufferAllocated += length;
                succeeded = true;
                break;
            }
        }
        if (!succeeded)
        {
            Debug.LogWarning(ve.name + ". No available space in the BlocksBuffer for new VoxelElement assignment. Length: " + length);
            ve.blocksArrayLength = length;
            ve.blocks = (byte*)Unmanaged.New(length, 1, 4);
            ve.blockEffects = (byte*)Unmanaged.New(length, 1, 4);
            for (int i = 0; i < length; i++)
            {
                ve.blocks[i] = 0;
                ve.blockEffects[i] = 0;
            }
            ve.ownBlocksAllocation = true;
            ve.hasBlocksArray = true;
        }
    }

    /// <summary>
    /// Puts the range back as an unavailable space, so GetBlocksArray will not reuse it yet. The
    /// range is not cleared here. ConsolidateBlocksBufferSpaces later zeroes it and marks it
    /// available.
    /// </summary>
    public static void ReturnBlocksArray(int bufferIndex, int length)
    {
        BlocksBufferSpaces.Add(bufferIndex, length, false);
        BlocksBufferSpacesUpdated = true;
        BlocksBufferAllocated -= length;
    }

    /// <summary>
    /// Replaces every space record with one available space covering the whole buffer, and zeroes
    /// the contents only when the buffer exists. Any element still pointing into the buffer keeps a
    /// pointer into memory that can now be handed out again.
    /// </summary>
    public static unsafe void ResetBlocksBuffer()
    {
        BlocksBufferSpaces.starts.Clear();
        BlocksBufferSpaces.lengths.Clear();
        BlocksBufferSpaces.available.Clear();
        BlocksBufferSpaces.Count = 0;
        BlocksBufferSpaces.Add(0, BlocksBufferLength, true);
        if (HasBlocksBuffer)
        {
            for (int i = 0; i < BlocksBufferLength; i++)
            {
                BlocksBuffer[i] = 0;
                BlockEffectsBuffer[i] = 0;
            }
        }
    }

    /// <summary>
    /// Does at most one step per call and then returns. The step either merges one pair of
    /// available spaces, or zeroes and releases one returned space. BlocksBufferSpacesUpdated is
    /// cleared only when neither kind of step is left, so a caller has to keep calling while that
    /// flag is set to finish the work.
    /// </summary>
    public static unsafe void ConsolidateBlocksBufferSpaces()
    {
        if (!HasBlocksBuffer)
        {
            return;
        }

        int count = BlocksBufferSpaces.Count;
        for (int i = 0; i < count; i++)
        {
            if (BlocksBufferSpaces.available[i])
            {
                for (int j = 0; j < count; j++)
                {
                    if (i != j)
                    {
                        // Space j is merged into i when it starts after i and no later than i's
                        // end. For example, i at 0 with length 100 and j at 100 with length 50
                        // become one space of length 150.
                        if (BlocksBufferSpaces.available[j] && BlocksBufferSpaces.starts[i] < BlocksBufferSpaces.starts[j] && BlocksBufferSpaces.starts[j] <= BlocksBufferSpaces.starts[i] + BlocksBufferSpaces.lengths[i])
                        {
                            BlocksBufferSpaces.AddToLength(i, BlocksBufferSpaces.lengths[j], true);
                            BlocksBufferSpaces.RemoveAt(j);
                            // The method returns right after RemoveAt, so the loops never run with
                            // the count taken before the list shrank.
                            return;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < count; i++)
        {
            if (!BlocksBufferSpaces.available[i])
            {
                int start = BlocksBufferSpaces.starts[i];
                int end = start + BlocksBufferSpaces.lengths[i];
                for (int j = start; j < end; j++)
                {
                    BlocksBuffer[j] = 0;
                    BlockEffectsBuffer[j] = 0;
                }
                BlocksBufferSpaces.available[i] = true;
                return;
            }
        }

        BlocksBufferSpacesUpdated = false;
    }

    /// <summary>
    /// Records, for the given index slot, which block positions hold type 255. The positions are
    /// stored as ushort values, which hold indices only up to 65535. Each call allocates a new
    /// array for the slot.
    /// </summary>
    public static unsafe void RegisterEmptyOuterVoxels(int index, byte* blocks, int numBlocks)
    {
        BlockEmptyOuterIndicesRegistered[index] = true;
        List<ushort> tempPts = new List<ushort>();
        for (int i = 0; i < numBlocks; i++)
        {
            if (blocks[i] == 255)
            {
                tempPts.Add((ushort)i);
            }
        }

        BlockEmptyOuterIndices[index] = tempPts.ToArray();
    }

    #endregion

    #region Object Pooling

    // Clean up after VE
    public static void DestroyCachedVoxelElements()
    {
        // Empties the pool completely. Entries that Unity already reports as destroyed are
        // dequeued and skipped. For the rest, the whole GameObject is destroyed when there is one,
        // otherwise just the component.
        while (CacheVoxelElementObjects.Count > 0)
        {
            VoxelElement ve = CacheVoxelElementObjects.Dequeue();
            if (ve)
            {
                if (ve.gameObject)
                {
                    Destroy(ve.gameObject);
                }
                else
                {
                    Destroy(ve);
                }
            }
        }
    }

    /// <summary>
    /// Drops every pool reference and the element map without destroying the pooled objects. It
    /// also clears the block groups and connection groups, and destroys the shared meshes
    /// immediately, so no meshes are left behind when the next level loads.
    /// </summary>
    public static void ResetCacheForNewLevel()
    {
        CacheVoxelElementObjectsParent = null;
        CacheVoxelElementObjectsCount = 0;
        CacheVoxelElementObjectsAddedLastFrame = 0;
        CacheVoxelElementObjects.Clear();
        VoxelElementsMap.Clear();

        for (int i = 0; i < MaxBlockGroupsArrayLength; i++)
        {
            if (BlockGroups[i] != null)
            {
                BlockGroups[i].Clear();
            }
        }

        for (int i = 0; i < MaxCommonVoxelTypeMeshes; i++)
        {
            if (CommonVoxelTypeMeshes[i] != null)
            {
                DestroyImmediate(CommonVoxelTypeMeshes[i]);
            }
            CommonVoxelTypeMeshes[i] = null;
            CommonVoxelTypeMeshesCreated[i] = false;
        }

        for (int i = 0; i < ConnectionGroups.Length; i++)
        {
            ConnectionGroups[i] = null;
        }

    }

    #endregion

    #region Unmanaged Memory Management

    #region Globals

    /// <summary>
    /// Allocates every static scratch buffer used above, and must run before any element gets
    /// blocks or runs a query. The globals flag is set first, so CleanupUnmanagedBuffers will free
    /// these buffers later. Each BlocksBufferSpaces.Add here appends a space, so calling this twice
    /// without cleanup would leave two spaces covering the same range.
    /// </summary>
    public static unsafe void InitGlobals()
    {
        GlobalsInitialised = true;
        Debug.Log("VOXELEMENT GLOBALS INIT");
        
        if (Application.isPlaying)
        {
            VoxelElementMeshCombined.InitGlobals();
        }

        // Both arrays hold MaxBlocksInElement ints. The triangle queries write into hitBlocksCache
        // without checking bounds, so an element must not have more blocks than that.
        GroupsBlocksAreIn = (int*)Unmanaged.NewAndInit(MaxBlocksInElement, 4, 4);
        hitBlocksCache = (int*)Unmanaged.NewAndInit(MaxBlocksInElement, 4, 4);

        for (int i = 0; i < NumEffectTypes; i++)
        {
            CommonVoxelTypeMeshes[i] = null;
            CommonVoxelTypeMeshesCreated[i] = false;
        }

        #region BlocksBuffer

        BlocksBuffer = (byte*)Unmanaged.New(BlocksBufferLength, 1, 4);
        BlockEffectsBuffer = (byte*)Unmanaged.New(BlocksBufferLength, 1, 4);
        BlocksBufferSpaces.Add(0, BlocksBufferLength, true);
        for (int i = 0; i < BlocksBufferLength; i++)
        {
            BlocksBuffer[i] = 0;
            BlockEffectsBuffer[i] = 0;
        }
        HasBlocksBuffer = true;

        #endregion

        #region Globals

        // The persistent NativeArrays own the mesh scratch memory. The raw pointers taken from
        // them below stay valid only until CleanupUnmanagedBuffers disposes the arrays.
        NAGlobalUVList = new NativeArray<Vector2>(defaultCapacity, Allocator.Persistent);
        NAGlobalUV2List = new NativeArray<Vector2>(defaultCapacity, Allocator.Persistent);
        NAGlobalVertexList = new NativeArray<Vector3>(defaultCapacity, Allocator.Persistent);
        NAGlobalColourList = new NativeArray<Color32>(defaultCapacity, Allocator.Persistent);

        GlobalUVList = (Vector2*)NativeArrayUnsafeUtility.GetUnsafePtr(NAGlobalUVList);
        GlobalUV2List = (Vector2*)NativeArrayUnsafeUtility.GetUnsafePtr(NAGlobalUV2List);
        GlobalVertexList = (Vector3*)NativeArrayUnsafeUtility.GetUnsafePtr(NAGlobalVertexList);
        GlobalColourList = (Color32*)NativeArrayUnsafeUtility.GetUnsafePtr(NAGlobalColourList);


        NAGlobalTriangleList = new NativeArray<int>(defaultTriCapacity, Allocator.Persistent);
        GlobalTriangleList = (int*)NativeArrayUnsafeUtility.GetUnsafePtr(NAGlobalTriangleList);

        #endregion
    }

    /// <summary>
    /// Frees everything InitGlobals allocated and also the lazily grown bnlReturnBlocks buffer.
    /// Nothing happens when the globals were never initialised. Pointers are nulled and lengths
    /// reset to 0, so BlocksNearPoint and BlocksNearLine will allocate again on their next call.
    /// </summary>
    public static unsafe void CleanupUnmanagedBuffers()
    {
        Debug.Log("CleanupUnmanagedBuffers");

        if (GlobalsInitialised)
        {
            VoxelElementMeshCombined.CleanupGlobals();

            if (GroupsBlocksAreIn != null)
            {
                Unmanaged.Free(GroupsBlocksAreIn, MaxBlocksInElement * 4);
                GroupsBlocksAreIn = null;
            }

            if (bnlReturnBlocks != null)
            {
                // The buffer is freed at its current grown size, bnlReturnBlocksLength * 4 bytes,
                // and not at the initial 16 entries.
                Unmanaged.Free(bnlReturnBlocks, bnlReturnBlocksLength * 4);
                bnlReturnBlocksLength = 0;
                bnlReturnBlocks = null;
            }

            if (hitBlocksCache != null)
            {
                Unmanaged.Free(hitBlocksCache, MaxBlocksInElement * 4);
                hitBlocksCache = null;
            }

            if (HasBlocksBuffer)
            {
                HasBlocksBuffer = false;
                Unmanaged.Free(BlocksBuffer, BlocksBufferLength);
                Unmanaged.Free(BlockEffectsBuffer, BlocksBufferLength);
            }

            GlobalUVListLength = 0;
            GlobalUV2ListLength = 0;
            GlobalVertexListLength = 0;
            GlobalColourListLength = 0;
            GlobalUVList = null;
            GlobalUV2List = null;
            GlobalVertexList = null;
            GlobalColourList = null;
            NAGlobalUVList.Dispose();
            NAGlobalUV2List.Dispose();
            NAGlobalVertexList.Dispose();
            NAGlobalColourList.Dispose();

            GlobalTriangleListLength = 0;
            GlobalTriangleList = null;
            NAGlobalTriangleList.Dispose();

            GlobalsInitialised = false;

        }
    }

    #endregion

    #endregion

    #endregion

    #region Fields

    /// <summary>
    /// The minimum bounds start high and the maximum bounds start at -1, which means no block has
    /// been modified yet. The first real coordinate then replaces both the minimum and the maximum.
    /// </summary>
    protected int minXModifiedBlock = 1000000;
    protected int maxXModifiedBlock = -1;
    protected int minYModifiedBlock = 1000000;
    protected int maxYModifiedBlock = -1;
    protected int minZModifiedBlock = 1000000;
    protected int maxZModifiedBlock = -1;

    /// <summary>
    /// Both tables are indexed by block type minus one. In blockTypeInfo, bit 2 marks bones. In
    /// blockTypeIndexMap, each entry selects the slot used in the strength and damage tables.
    /// </summary>
    public byte[] blockTypeInfo = new byte[6];
    public byte[] blockTypeIndexMap = new byte[6];
    /// <summary>
    /// This is the edge length of one voxel. The block queries multiply grid coordinates by it to
    /// get positions, and width × height × depth blocks make up the flat arrays.
    /// </summary>
    public float blockSize = 0.04f;
    public int width = 10;
    public int height = 10;
    public int depth = 10;
    [NonSerialized] public float hwidth = 10f;
    [NonSerialized] public float hheight = 10f;
    [NonSerialized] public float hdepth = 10f;
    [NonSerialized] public int originalWidth = 10;
    [NonSerialized] public int originalHeight = 10;
    [NonSerialized] public int originalDepth = 10;
    public Color colourTint = new Color(1f, 1f, 1f, 1f);

    [NonSerialized] public bool worldSpaceCenterOffsetRequiresUpdate = true;

    private Color32 blockSkinColour = new Color32(0, 0, 0, 255);
    [NonSerialized] public bool hasAliveEnemy = true;
    private bool proximityCollisionEnabled = true;
    private int numBlocksWhenLastUpdatedMeshCollider = -1;
    private int checkedRecreateFrame = -1;
    private float halfBlockSizeSqr = 0.1f;
    private float halfBlockSize = 0.1f;
    public bool lockToParent = true;
    public float regenerateFrequency = 2f;
    public bool regenerateWidth = true;

    public float rigbodyMass = 1f;

    public int commonVoxelType = -1;
    public bool canDoExplosionBlood = true;

    [NonSerialized] public float cloneScale = 1f;

    public bool explodesInTree = true;
    public float explodeSizeMod = 1f;
    public int customMinCloneSize = -1;

    public bool attacksCanDamageBone = true;
    public bool canSeverWhileAlive = true;

    [NonSerialized] public int[] spZones = new int[7];
    [NonSerialized] public Vector3 previousSPUpdatePosition = new Vector3(-1000f, 200f, 100f);
    [NonSerialized] public int inPlayerRangeSetFrame = -1;
    [NonSerialized] public float addPhysicsTime = -100f;

    private int burnableBlockIndex = -1;
    protected int bloodWoundsFrame = -1;
    public int outerVoxelCheckIndex = -1;

    private Color randEffectColour = new Color(1f, 1f, 1f, 1f);
    private Color32 thisBlockColour = new Color32(255, 255, 255, 255);
    private ushort[] surroundingBlocks = new ushort[6];

    #endregion
}

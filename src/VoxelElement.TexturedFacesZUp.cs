/*
 * Appends one textured voxel face at a time to static mesh buffers that every VoxelElement shares,
 * and holds a few static helpers for looking up, logging, queuing and resetting elements. Each
 * face method writes four corner positions and four UVs whose U is offset by the integer face
 * code. It also writes six triangle indices, four colours whose alpha byte carries the bone index
 * and an opacity flag, and four UV2 values. It then advances vertIndex and indexIndex alongside
 * each buffer's own length. Texture coordinates start from the block's place in the clone bounds,
 * are scaled by the UVRecip steps, and are mapped into one uvArray rectangle per face, with some
 * faces mirrored or their axes swapped. GetSurroundingBlockTypes reads a block's six neighbours
 * from the flat blocks array, and RecreateVoxelElement feeds a primary or an alternate queue
 * depending on whether a recreation loop is running.
 */
using System;
using FMOD.Studio;
using UnityEngine;

public unsafe partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable {
    /// <summary>
    /// Adds the +Z face of one block, with all four corners at z + 1, and with its texture axes
    /// transposed. Texture U follows the block's y and texture V its x, both taken from the raw
    /// block position without the clone minimums, then mapped through uvArray[1]. vertexOffset is
    /// added to every triangle index, not to the stored positions.
    /// </summary>
    public void AddLowQualityMeshDataForFaceWithTexPOSZSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        // The four corners written below get the indices vertIndex to vertIndex+3; vertIndex is
        // advanced by 4 at the end, so consecutive faces number their corners consecutively.
        int vert0 = VoxelElement.vertIndex;
        int vert1 = VoxelElement.vertIndex + 1;
        int vert2 = VoxelElement.vertIndex + 2;
        int vert3 = VoxelElement.vertIndex + 3;
        float offsetU = 0f;
        float offsetV = 0f;
        float uMax = 0f;
        float vMax = 0f;
        offsetU = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        offsetV = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        float offsetW = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        uMax = offsetU + this.widthUVRecip;
        vMax = offsetV + this.heightUVRecip;
        float wSize = this.depthUVRecip;
        // The colour's alpha byte is replaced with boneIndex, plus 128 when alpha is above 0.9, so
        // the top bit flags an opaque face as long as boneIndex is below 128. Example: bone 5 with
        // alpha 1 stores 133, and with alpha 0.5 it stores 5. The byte cast wraps, so bone 130
        // with alpha 1 stores 2.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        // v3 is an instance field used as scratch; Vector3 is a struct, so each store into
        // GlobalVertexList copies its current value. The first corner is (x+1, y+1, z+1) in block
        // units, scaled by blockSize and shifted by the element's offsets.
        this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
        this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
        this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        // Each vertex store bumps GlobalVertexListLength by one, four per face, while vertIndex
        // only moves at the end of the method.
        VoxelElement.GlobalVertexListLength++;
        // The next three corners each change a single component and rely on the others carrying
        // over from the previous store, walking (x, y+1), (x, y), (x+1, y) at z+1. Reordering
        // these lines changes the quad's corners.
        this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;

        // Replaces the clone-space values above with transposed ones: U steps by heightUVRecip
        // from the block's y, and V steps by widthUVRecip from its x, with no clone minimum.
        // Example: x 3, y 1, widthUVRecip 0.25 and heightUVRecip 0.5 give U 0.5..1 and V 0.75..1.
        offsetU = blockPosition.y * this.heightUVRecip;
        offsetV = blockPosition.x * this.widthUVRecip;
        uMax = offsetU + this.heightUVRecip;
        vMax = offsetV + this.widthUVRecip;

        // uvArray[1] acts as a rectangle whose x,y is the origin and z,w the size, so a coordinate
        // t becomes origin + size * t. Example: (0.5, 0, 0.5, 0.25) maps U 0.5..1 to 0.75..1.
        offsetU = uvArray[1].x + uvArray[1].z * offsetU;
        offsetV = uvArray[1].y + uvArray[1].w * offsetV;
        uMax = uvArray[1].x + uvArray[1].z * uMax;
        vMax = uvArray[1].y + uvArray[1].w * vMax;

        // The integer face code is added to U, so U carries the face in its whole-number part and
        // the mapped coordinate in its fraction while that coordinate stays below 1. UVs follow
        // the corner order (uMax,vMax), (uMax,offsetV), (offsetU,offsetV), (offsetU,vMax),
        // matching each corner's y and x under the transposed axes.
        this.v2.x = faceNormal + uMax;
        this.v2.y = vMax;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        // Like v3, v2 is reused: each following store changes one component and keeps the other
        // from the previous UV.
        this.v2.y = offsetV;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = faceNormal + offsetU;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.y = vMax;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;



        // Two triangles fan from the first corner, (0,1,2) and (0,2,3), with each index shifted by
        // vertexOffset. The slots at the current length of every global array must already exist,
        // since nothing here grows them.
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = vert0 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 1] = vert1 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 2] = vert2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 3] = vert0 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 4] = vert2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 5] = vert3 + vertexOffset;
        VoxelElement.GlobalTriangleListLength += 6;
        // Every corner gets the same colour, including the packed alpha, and the same UV2, so the
        // four per-vertex buffers stay in step with GlobalVertexList.
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 1] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 2] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 3] = voxelColour;
        VoxelElement.GlobalColourListLength += 4;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 1] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 2] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 3] = voxelUV2;
        VoxelElement.GlobalUV2ListLength += 4;
        // vertIndex and indexIndex are kept apart from the buffer lengths; they move by the same 4
        // and 6 per face.
        VoxelElement.vertIndex += 4;
        VoxelElement.indexIndex += 6;
    }

    /// <summary>
    /// Adds the +Z face of one block, with texture U from x and V from y in clone space. Without
    /// separatePosZTex the coordinates go through uvArray[1]. With it, U is mirrored within the raw
    /// 0..1 clone range, no rectangle is applied, and the opaque-face flag in the alpha byte
    /// becomes +64 instead of +128.
    /// </summary>
    public void AddLowQualityMeshDataForFaceWithTexPOSZ(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int vert0 = VoxelElement.vertIndex;
        int vert1 = VoxelElement.vertIndex + 1;
        int vert2 = VoxelElement.vertIndex + 2;
        int vert3 = VoxelElement.vertIndex + 3;
        float offsetU = 0f;
        float offsetV = 0f;
        float uMax = 0f;
        float vMax = 0f;
        // Clone-space start and end of the block along x and y: the block position plus the clone
        // minimum, times the per-block step. Example: x 2, cloneXMin 1 and widthUVRecip 0.125 give
        // offsetU 0.375 and uMax 0.5.
        offsetU = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        offsetV = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        float offsetW = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        uMax = offsetU + this.widthUVRecip;
        vMax = offsetV + this.heightUVRecip;
        float wSize = this.depthUVRecip;
        // Packs boneIndex into the alpha byte, adding 128 above an alpha of 0.9; the
        // separatePosZTex branch below may overwrite this value.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        // Corners at z+1 in the order (x+1,y+1), (x,y+1), (x,y), (x+1,y), with every component
        // written explicitly.
        this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
        this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
        this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
        this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
        this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
        this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
        this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
        this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
        this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        if (!separatePosZTex)
        {
            offsetU = this.uvArray[1].x + this.uvArray[1].z * offsetU;
            offsetV = this.uvArray[1].y + this.uvArray[1].w * offsetV;
            uMax = this.uvArray[1].x + this.uvArray[1].z * uMax;
            vMax = this.uvArray[1].y + this.uvArray[1].w * vMax;
        }
        else
        {
            // Mirrors U across the whole clone as 1 - t. Example: offsetU 0.375 and uMax 0.5
            // become 0.625 and 0.5, so offsetU now holds the larger value and the texture runs
            // right to left.
            offsetU = 1f - offsetU;
            uMax = 1f - uMax;
            // Repacks the alpha with +64 for opaque faces. Example: bone 5 with alpha 1 stores 69.
            // The last branch is reached only when alpha is NaN, because NaN fails both
            // comparisons, and it then adds 128.
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else if (alpha > 0.9f)
            {
                voxelColour.a = (byte)(boneIndex + 64);
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
        }
        // UVs follow the corner order (uMax,vMax), (offsetU,vMax), (offsetU,offsetV),
        // (uMax,offsetV), so U tracks x and V tracks y.
        this.v2.x = faceNormal + uMax;
        this.v2.y = vMax;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = faceNormal + offsetU;
        this.v2.y = vMax;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = faceNormal + offsetU;
        this.v2.y = offsetV;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = faceNormal + uMax;
        this.v2.y = offsetV;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        // The same fan, colour, UV2 and counter updates as the transposed variant, so both methods
        // leave the shared buffers equally advanced.
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = vert0 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 1] = vert1 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 2] = vert2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 3] = vert0 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 4] = vert2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 5] = vert3 + vertexOffset;
        VoxelElement.GlobalTriangleListLength += 6;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 1] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 2] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 3] = voxelColour;
        VoxelElement.GlobalColourListLength += 4;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 1] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 2] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 3] = voxelUV2;
        VoxelElement.GlobalUV2ListLength += 4;
        VoxelElement.vertIndex += 4;
        VoxelElement.indexIndex += 6;
    }

    /// <summary>
    /// Adds one face of a block, chosen by comparing faceNormal with six BlockMath direction codes.
    /// Each branch writes its own corner order, takes the two axes in the face's plane, and maps
    /// them through that face's uvArray slot: back 0, down 1, forward 2, up 3, left 4, right 5.
    /// uvFixes.swapNegX and swapPosX switch the X faces to transposed, unmirrored axes. flipPosX
    /// removes the default mirror on +X, and separatePosZTex affects only the down face.
    /// </summary>
    public void AddLowQualityMeshDataForFaceWithTexZUp(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, bool flipPosX = false, int vertexOffset = 0)
    {
        // Corners written in any branch get the indices vertIndex to vertIndex+3 and are joined by
        // the shared fan after the branches.
        int vert0 = VoxelElement.vertIndex;
        int vert1 = VoxelElement.vertIndex + 1;
        int vert2 = VoxelElement.vertIndex + 2;
        int vert3 = VoxelElement.vertIndex + 3;
        float offsetU = 0f;
        float offsetV = 0f;
        float offsetW = 0f;
        float uMax = 0f;
        float vMax = 0f;
        float wMax = 0f;
        // Each axis has start and end values in clone space: x runs offsetU..uMax, y offsetV..vMax and z offsetW..wMax.
        // Every face uses the two axes that lie in its plane.
        offsetU = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        // Example for z: z 0, cloneZMin 3 and depthUVRecip 0.25 give offsetW 0.75 and wMax 1.
        offsetV = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        offsetW = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        uMax = offsetU + this.widthUVRecip;
        vMax = offsetV + this.heightUVRecip;
        wMax = offsetW + this.depthUVRecip;
        // -X face: all corners lie at x, in the order (y,z+1), (y+1,z+1), (y+1,z), (y,z).
        if (faceNormal == BlockMath.IVec3Left)
        {
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            // Default -X mapping: texture U comes from y, mirrored inside the rectangle as origin
            // + size * (1 - t), and texture V comes from z. Example: uvArray[4].x 0.5 and .z 0.25,
            // with offsetV 0 and vMax 1, give U 0.75 and 0.5, so the low y edge lands on the
            // rectangle's right side.
            if (!this.uvFixes.swapNegX)
            {
                offsetW = this.uvArray[4].y + this.uvArray[4].w * offsetW;
                offsetV = this.uvArray[4].x + this.uvArray[4].z + this.uvArray[4].z * -offsetV;
                wMax = this.uvArray[4].y + this.uvArray[4].w * wMax;
                vMax = this.uvArray[4].x + this.uvArray[4].z + this.uvArray[4].z * -vMax;
                // UVs per corner are (offsetV,wMax), (vMax,wMax), (vMax,offsetW),
                // (offsetV,offsetW), matching each corner's y and z.
                this.v2.x = faceNormal + offsetV;
                this.v2.y = wMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = faceNormal + vMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = offsetW;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = faceNormal + offsetV;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
            }
            else
            {
                // Swapped -X mapping: recomputes from the raw block position without clone
                // minimums, U from z in depthUVRecip steps and V from y in heightUVRecip steps,
                // with no mirroring. offsetV and vMax now hold the z values, and offsetW and wMax
                // hold the y values.
                offsetV = blockPosition.z * this.depthUVRecip;
                offsetW = blockPosition.y * this.heightUVRecip;
                vMax = offsetV + this.depthUVRecip;
                wMax = offsetW + this.heightUVRecip;
                offsetW = this.uvArray[4].y + this.uvArray[4].w * offsetW;
                offsetV = this.uvArray[4].x + this.uvArray[4].z * offsetV;
                wMax = this.uvArray[4].y + this.uvArray[4].w * wMax;
                vMax = this.uvArray[4].x + this.uvArray[4].z * vMax;
                // UVs per corner with transposed axes are (vMax,offsetW), (vMax,wMax),
                // (offsetV,wMax), (offsetV,offsetW). The first corner has z+1 and y, so it takes
                // the high U and the low V.
                this.v2.x = faceNormal + vMax;
                this.v2.y = offsetW;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = wMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = faceNormal + offsetV;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = offsetW;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
            }
        }
        else if (faceNormal == BlockMath.IVec3Right)
        {
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
            // +X face: all corners lie at x+1, in the order (y+1,z+1), (y,z+1), (y,z), (y+1,z).
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            if (!this.uvFixes.swapPosX)
            {
                // When flipPosX is true, the plain origin + size * t mapping is used. The default
                // false mirrors U from y as on the -X face, so the flag turns the mirror off
                // rather than on.
                if (flipPosX)
                {
                    offsetW = this.uvArray[5].y + this.uvArray[5].w * offsetW;
                    offsetV = this.uvArray[5].x + this.uvArray[5].z * offsetV;
                    wMax = this.uvArray[5].y + this.uvArray[5].w * wMax;
                    vMax = this.uvArray[5].x + this.uvArray[5].z * vMax;
                }
                else
                {
                    offsetW = this.uvArray[5].y + this.uvArray[5].w * offsetW;
                    offsetV = this.uvArray[5].x + this.uvArray[5].z + this.uvArray[5].z * -offsetV;
                    wMax = this.uvArray[5].y + this.uvArray[5].w * wMax;
                    vMax = this.uvArray[5].x + this.uvArray[5].z + this.uvArray[5].z * -vMax;
                }
                // UVs per corner are (vMax,wMax), (offsetV,wMax), (offsetV,offsetW),
                // (vMax,offsetW).
                this.v2.x = faceNormal + vMax;
                this.v2.y = wMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = faceNormal + offsetV;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = offsetW;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = faceNormal + vMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
            }
            else
            {
                // Swapped +X mapping: the same raw, transposed axes as the swapped -X branch, U
                // from z and V from y, but read through uvArray[5].
                offsetV = blockPosition.z * this.depthUVRecip;
                offsetW = blockPosition.y * this.heightUVRecip;
                vMax = offsetV + this.depthUVRecip;
                wMax = offsetW + this.heightUVRecip;
                offsetW = this.uvArray[5].y + this.uvArray[5].w * offsetW;
                offsetV = this.uvArray[5].x + this.uvArray[5].z * offsetV;
                wMax = this.uvArray[5].y + this.uvArray[5].w * wMax;
                vMax = this.uvArray[5].x + this.uvArray[5].z * vMax;
                // UVs per corner are (vMax,wMax), (vMax,offsetW), (offsetV,offsetW),
                // (offsetV,wMax). The second corner has z+1 and y, hence the high U and the low V.
                this.v2.x = faceNormal + vMax;
                this.v2.y = wMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = offsetW;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = faceNormal + offsetV;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = wMax;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
            }
        }
        else if (faceNormal == BlockMath.IVec3Down)
        {
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
            // -Y face: all corners lie at y, in the order (x+1,z+1), (x,z+1), (x,z), (x+1,z).
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            // Shares uvArray[1] and the separatePosZTex rule with the +Z methods above. It uses
            // either the rectangle mapping of U from x and V from z, or U mirrored in raw clone
            // space with the +64 opaque flag, leaving V from z unmapped in that case.
            if (!separatePosZTex)
            {
                offsetU = this.uvArray[1].x + this.uvArray[1].z * offsetU;
                offsetW = this.uvArray[1].y + this.uvArray[1].w * offsetW;
                uMax = this.uvArray[1].x + this.uvArray[1].z * uMax;
                wMax = this.uvArray[1].y + this.uvArray[1].w * wMax;
            }
            else
            {
                offsetU = 1f - offsetU;
                uMax = 1f - uMax;
                // Only a NaN alpha reaches the +128 branch, as both comparisons fail for it.
                if (alpha <= 0.9f)
                {
                    voxelColour.a = boneIndex;
                }
                else if (alpha > 0.9f)
                {
                    voxelColour.a = (byte)(boneIndex + 64);
                }
                else
                {
                    voxelColour.a = (byte)(boneIndex + 128);
                }
            }
            // UVs per corner are (uMax,wMax), (offsetU,wMax), (offsetU,offsetW), (uMax,offsetW).
            this.v2.x = faceNormal + uMax;
            this.v2.y = wMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + offsetU;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = offsetW;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + uMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
        }
        else if (faceNormal == BlockMath.IVec3Up)
        {
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
            // +Y face: all corners lie at y+1, in the order (x,z+1), (x+1,z+1), (x+1,z), (x,z).
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            // U comes from x and V from z through uvArray[3], unmirrored. UVs per corner are
            // (offsetU,wMax), (uMax,wMax), (uMax,offsetW), (offsetU,offsetW).
            offsetU = this.uvArray[3].x + this.uvArray[3].z * offsetU;
            offsetW = this.uvArray[3].y + this.uvArray[3].w * offsetW;
            uMax = this.uvArray[3].x + this.uvArray[3].z * uMax;
            wMax = this.uvArray[3].y + this.uvArray[3].w * wMax;
            this.v2.x = faceNormal + offsetU;
            this.v2.y = wMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + uMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = offsetW;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + offsetU;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
        }
        else if (faceNormal == BlockMath.IVec3Back)
        {
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
            // -Z face: all corners lie at z, in the order (x,y+1), (x+1,y+1), (x+1,y), (x,y).
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + blockPosition.z * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            // Both axes are mirrored inside uvArray[0] as origin + size * (1 - t), which turns the
            // texture by half a turn. Example: origin 0, size 0.5 and U 0.25..0.5 give 0.375 and
            // 0.25.
            offsetU = this.uvArray[0].x + this.uvArray[0].z + this.uvArray[0].z * -offsetU;
            offsetV = this.uvArray[0].y + this.uvArray[0].w + this.uvArray[0].w * -offsetV;
            uMax = this.uvArray[0].x + this.uvArray[0].z + this.uvArray[0].z * -uMax;
            vMax = this.uvArray[0].y + this.uvArray[0].w + this.uvArray[0].w * -vMax;
            // UVs per corner are (offsetU,vMax), (uMax,vMax), (uMax,offsetV), (offsetU,offsetV),
            // using the mirrored values.
            this.v2.x = faceNormal + offsetU;
            this.v2.y = vMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + uMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = offsetV;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + offsetU;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
        }
        else if (faceNormal == BlockMath.IVec3Forward)
        {
            if (alpha <= 0.9f)
            {
                voxelColour.a = boneIndex;
            }
            else
            {
                voxelColour.a = (byte)(boneIndex + 128);
            }
            // +Z face with the same corner order as the +Z methods above, but mapped through
            // uvArray[2] instead of uvArray[1].
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
            this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
            this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
            VoxelElement.GlobalVertexListLength++;
            offsetU = this.uvArray[2].x + this.uvArray[2].z * offsetU;
            offsetV = this.uvArray[2].y + this.uvArray[2].w * offsetV;
            uMax = this.uvArray[2].x + this.uvArray[2].z * uMax;
            vMax = this.uvArray[2].y + this.uvArray[2].w * vMax;
            // UVs per corner are (uMax,vMax), (offsetU,vMax), (offsetU,offsetV), (uMax,offsetV),
            // with U from x and V from y.
            this.v2.x = faceNormal + uMax;
            this.v2.y = vMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + offsetU;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = offsetV;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = faceNormal + uMax;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
        }
        // Each branch above writes four corners and four UVs, and this shared fan (0,1,2), (0,2,3)
        // joins them into two triangles.
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = vert0 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 1] = vert1 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 2] = vert2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 3] = vert0 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 4] = vert2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 5] = vert3 + vertexOffset;
        VoxelElement.GlobalTriangleListLength += 6;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 1] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 2] = voxelColour;
        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength + 3] = voxelColour;
        VoxelElement.GlobalColourListLength += 4;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 1] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 2] = voxelUV2;
        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength + 3] = voxelUV2;
        VoxelElement.GlobalUV2ListLength += 4;
        // The counters advance once per face here, after whichever branch ran.
        VoxelElement.vertIndex += 4;
        VoxelElement.indexIndex += 6;
    }

    /// <summary>
    /// Fills slots 0 to 5 of blockArray with the block types of the +x, -x, +y, -y, +z and -z
    /// neighbours of the block at the flat index given by index, writing 255 for a neighbour
    /// outside the grid. blocks is laid out with z contiguous, y stepping by depth and x by
    /// heightTimesDepth, and index must agree with x, y and z. Example: with depth 2,
    /// heightTimesDepth 6 and height 3, block (1,2,0) at index 10 gives slot 0 = blocks[16], slot 1
    /// = blocks[4], slot 2 = 255, slot 3 = blocks[8], slot 4 = blocks[11] and slot 5 = 255.
    /// </summary>
    private void GetSurroundingBlockTypes(int index, ref ushort[] blockArray, int x, int y, int z)
    {
        // Each edge check comes before its read, so an index past either end of the row is never
        // formed for a block on the border.
        if (x == this.width - 1)
        {
            blockArray[0] = 255;
        }
        else
        {
            blockArray[0] = this.blocks[index + this.heightTimesDepth];
        }
        if (x == 0)
        {
            blockArray[1] = 255;
        }
        else
        {
            blockArray[1] = this.blocks[index - this.heightTimesDepth];
        }
        if (y == this.height - 1)
        {
            blockArray[2] = 255;
        }
        else
        {
            blockArray[2] = this.blocks[index + this.depth];
        }
        if (y == 0)
        {
            blockArray[3] = 255;
        }
        else
        {
            blockArray[3] = this.blocks[index - this.depth];
        }
        if (z == this.depth - 1)
        {
            blockArray[4] = 255;
        }
        else
        {
            blockArray[4] = this.blocks[index + 1];
        }
        if (z == 0)
        {
            blockArray[5] = 255;
            // Returns here because the read below has no else around it.
            return;
        }
        blockArray[5] = this.blocks[index - 1];
    }

    /// <summary>
    /// Looks the GameObject up in the static VoxelElementsMap and returns true only when an element
    /// was registered for it.
    /// </summary>
    public static bool DoesGameObjectHaveVoxelElement(GameObject go)
    {
        return VoxelElement.VoxelElementsMap.ContainsKey(go);
    }

    public static bool GetVoxelElementFromGameObject(GameObject go, out VoxelElement ve)
    {
        ve = null;
        // ve starts as null, and a lookup miss returns false.
        return VoxelElement.VoxelElementsMap.TryGetValue(go, out ve);
    }

    /// <summary>
    /// Writes one log entry listing the name of every element in AllVoxelElements, one per line; an
    /// empty list logs the header alone.
    /// </summary>
    public static void LogAllVoxelElements()
    {
        string message = "All Voxel Elements:\n";
        for (int i = 0; i < VoxelElement.AllVoxelElements.Count; i++)
        {
            message = message + VoxelElement.AllVoxelElements[i].name + "\n";
        }
        Debug.Log(message);
    }

    /// <summary>
    /// Queues an element for recreation without duplicates. Outside a recreation loop it goes to
    /// VoxelElementsToRecreate. While the loop runs, the primary list is left alone and the element
    /// goes to VoxelElementsToRecreateAlt, with HasVoxelElementInAltRecreateList set to record that
    /// the alternate list has entries.
    /// </summary>
    public static void RecreateVoxelElement(VoxelElement vo)
    {
        // Outside the loop, only the primary list is checked; an element already there fails the
        // second test as well and is dropped.
        if (!VoxelElement.IsInRecreationLoop && !VoxelElement.VoxelElementsToRecreate.Contains(vo))
        {
            VoxelElement.VoxelElementsToRecreate.Add(vo);
            return;
        }
        if (VoxelElement.IsInRecreationLoop && !VoxelElement.VoxelElementsToRecreateAlt.Contains(vo))
        {
            VoxelElement.VoxelElementsToRecreateAlt.Add(vo);
            VoxelElement.HasVoxelElementInAltRecreateList = true;
        }
    }

    /// <summary>
    /// Resets the static queues, the element list, NewClones, the alternate-list flag and
    /// lastUsedPaletteColours before a new level. The global mesh buffers, their lengths,
    /// vertIndex, indexIndex and VoxelElementsMap are not touched here.
    /// </summary>
    public static void ClearStaticDataForNewLevel()
    {
        VoxelElement.lastUsedPaletteColours = null;
        VoxelElement.VoxelElementsToRecreate.Clear();
        VoxelElement.VoxelElementsToRecreateAlt.Clear();
        VoxelElement.VoxelElementsToRegenerate.Clear();
        VoxelElement.VoxelElementsToResetModified.Clear();
        VoxelElement.VoxelElementsDissolving.Clear();
        VoxelElement.AllVoxelElements.Clear();
        VoxelElement.NewClones.Clear();
        // The flag is cleared together with the alternate list, so it does not report entries that
        // were just removed.
        VoxelElement.HasVoxelElementInAltRecreateList = false;
    }
}

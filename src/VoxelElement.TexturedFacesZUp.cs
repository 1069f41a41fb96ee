using System;
using FMOD.Studio;
using UnityEngine;

public unsafe partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable {
    /// <summary>
    /// Appends one +Z quad like AddLowQualityMeshDataForFaceWithTexPOSZ, but it builds the texture
    /// coordinates from y and x. Across each face, y is mapped onto U and x onto V, so the texture
    /// is transposed, and separatePosZTex has no effect here.
    /// </summary>
    public void AddLowQualityMeshDataForFaceWithTexPOSZSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int num = VoxelElement.vertIndex;
        int num2 = VoxelElement.vertIndex + 1;
        int num3 = VoxelElement.vertIndex + 2;
        int num4 = VoxelElement.vertIndex + 3;
        float num5 = 0f;
        float num6 = 0f;
        float num7 = 0f;
        float num8 = 0f;
        // These UVs are based on the clone offset, but the values are overwritten at line 49
        // before anything reads them, so only the recomputed values reach the buffers.
        num5 = (blockPosition.x + (float)this.cloneXMin) * this.widthUVRecip;
        num6 = (blockPosition.y + (float)this.cloneYMin) * this.heightUVRecip;
        float num9 = (blockPosition.z + (float)this.cloneZMin) * this.depthUVRecip;
        num7 = num5 + this.widthUVRecip;
        num8 = num6 + this.heightUVRecip;
        float num10 = this.depthUVRecip;
        // The alpha byte carries the bone index in its low bits, and the top bit (128) marks an
        // opaque voxel. The sum wraps as a byte, so a boneIndex of 128 or more would clash with
        // the flag. For example, boneIndex 5 gives 5 when alpha is 0.9 or less and 133 above it.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        // The vertices share the single v3 field, and each step changes only the components that
        // differ from the previous corner. The write order is therefore (x+1,y+1), (x,y+1), (x,y),
        // (x+1,y), all at z+1, and reordering these lines changes the corners.
        this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
        this.v3.y = this.yOffset + (blockPosition.y + 1f) * this.blockSize;
        this.v3.z = this.zOffset + (blockPosition.z + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.x = this.xOffset + blockPosition.x * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.y = this.yOffset + blockPosition.y * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;
        this.v3.x = this.xOffset + (blockPosition.x + 1f) * this.blockSize;
        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = this.v3;
        VoxelElement.GlobalVertexListLength++;

        // The UVs here are local to the block grid, with no clone offset. V runs along y and U
        // along x. For example, with y=2 and heightUVRecip=0.25, the U span is 0.5 to 0.75.
        num5 = blockPosition.y * this.heightUVRecip;
        num6 = blockPosition.x * this.widthUVRecip;
        num7 = num5 + this.heightUVRecip;
        num8 = num6 + this.widthUVRecip;

        // This remaps the 0..1 value into the +Z atlas rectangle uvArray[1], where .x and .y are
        // the origin and .z and .w the size.
        num5 = uvArray[1].x + uvArray[1].z * num5;
        num6 = uvArray[1].y + uvArray[1].w * num6;
        num7 = uvArray[1].x + uvArray[1].z * num7;
        num8 = uvArray[1].y + uvArray[1].w * num8;

        // The integer face normal is added to U, so the whole part of U identifies the face and
        // the fraction is the texture coordinate. This only works while the atlas values stay
        // inside 0..1.
        this.v2.x = (float)faceNormal + num7;
        this.v2.y = num8;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.y = num6;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = (float)faceNormal + num5;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.y = num8;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;



        // Both triangles use corners 0-1-2 and 0-2-3, which gives the same winding as the vertex
        // order above. vertexOffset shifts the indices when this quad is part of a larger combined
        // mesh.
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = num + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 1] = num2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 2] = num3 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 3] = num + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 4] = num3 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 5] = num4 + vertexOffset;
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
        // vertIndex has to advance in step with GlobalVertexListLength. Otherwise the next quad's
        // indices point at the wrong vertices.
        VoxelElement.vertIndex += 4;
        VoxelElement.indexIndex += 6;
    }

    /// <summary>
    /// Appends one +Z face quad: four vertices, four UVs, four colours, four UV2s and six indices,
    /// all written into the shared static buffers at their current lengths. The caller must make
    /// sure every buffer has room for these entries, because no bounds are checked before writing.
    /// </summary>
    public void AddLowQualityMeshDataForFaceWithTexPOSZ(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int num = VoxelElement.vertIndex;
        int num2 = VoxelElement.vertIndex + 1;
        int num3 = VoxelElement.vertIndex + 2;
        int num4 = VoxelElement.vertIndex + 3;
        float num5 = 0f;
        float num6 = 0f;
        float num7 = 0f;
        float num8 = 0f;
        num5 = (blockPosition.x + (float)this.cloneXMin) * this.widthUVRecip;
        num6 = (blockPosition.y + (float)this.cloneYMin) * this.heightUVRecip;
        float num9 = (blockPosition.z + (float)this.cloneZMin) * this.depthUVRecip;
        num7 = num5 + this.widthUVRecip;
        num8 = num6 + this.heightUVRecip;
        float num10 = this.depthUVRecip;
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        // The corner order is (x+1,y+1), (x,y+1), (x,y), (x+1,y) on the z+1 plane, and this order
        // has to match the UV order written below.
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
        // When there is no separate +Z texture, the UVs are remapped into the shared atlas
        // rectangle uvArray[1]. Otherwise the raw 0..1 coordinates are kept, with U mirrored. For
        // example, a U of 0.25 becomes 0.75.
        if (!separatePosZTex)
        {
            num5 = this.uvArray[1].x + this.uvArray[1].z * num5;
            num6 = this.uvArray[1].y + this.uvArray[1].w * num6;
            num7 = this.uvArray[1].x + this.uvArray[1].z * num7;
            num8 = this.uvArray[1].y + this.uvArray[1].w * num8;
        }
        else
        {
            num5 = 1f - num5;
            num7 = 1f - num7;
            // The else branch can never run, because alpha is either 0.9 or less or above it. With
            // a separate texture the opaque flag is therefore 64, not 128. For example, boneIndex
            // 5 gives 69.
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
        // UV corners (u1,v1), (u0,v1), (u0,v0), (u1,v0) line up with the four vertices above in
        // the same order.
        this.v2.x = (float)faceNormal + num7;
        this.v2.y = num8;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = (float)faceNormal + num5;
        this.v2.y = num8;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = (float)faceNormal + num5;
        this.v2.y = num6;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        this.v2.x = (float)faceNormal + num7;
        this.v2.y = num6;
        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
        VoxelElement.GlobalUVListLength++;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = num + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 1] = num2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 2] = num3 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 3] = num + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 4] = num3 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 5] = num4 + vertexOffset;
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
    /// Appends one quad for any of the six axis faces and picks the corners and atlas rectangle
    /// from faceNormal. If faceNormal matches none of the BlockMath directions, no vertices or UVs
    /// are written, yet the indices, colours and UV2s are still appended, so the buffers fall out
    /// of step.
    /// </summary>
    public void AddLowQualityMeshDataForFaceWithTexZUp(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, bool flipPosX = false, int vertexOffset = 0)
    {
        int num = VoxelElement.vertIndex;
        int num2 = VoxelElement.vertIndex + 1;
        int num3 = VoxelElement.vertIndex + 2;
        int num4 = VoxelElement.vertIndex + 3;
        float num5 = 0f;
        float num6 = 0f;
        float num7 = 0f;
        float num8 = 0f;
        float num9 = 0f;
        float num10 = 0f;
        // Each axis has start and end values in clone space: x runs 5..8, y 6..9 and z 7..10.
        // Every face uses the two axes that lie in its plane.
        num5 = (blockPosition.x + (float)this.cloneXMin) * this.widthUVRecip;
        num6 = (blockPosition.y + (float)this.cloneYMin) * this.heightUVRecip;
        num7 = (blockPosition.z + (float)this.cloneZMin) * this.depthUVRecip;
        num8 = num5 + this.widthUVRecip;
        num9 = num6 + this.heightUVRecip;
        num10 = num7 + this.depthUVRecip;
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
            // This is the -X face from atlas slot 4. By default, y is mirrored into U and z mapped
            // to V. For example, a y of 0.25 gives U = x + z*0.75.
            if (!this.uvFixes.swapNegX)
            {
                num7 = this.uvArray[4].y + this.uvArray[4].w * num7;
                num6 = this.uvArray[4].x + this.uvArray[4].z + this.uvArray[4].z * -num6;
                num10 = this.uvArray[4].y + this.uvArray[4].w * num10;
                num9 = this.uvArray[4].x + this.uvArray[4].z + this.uvArray[4].z * -num9;
                this.v2.x = (float)faceNormal + num6;
                this.v2.y = num10;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = (float)faceNormal + num9;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = num7;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = (float)faceNormal + num6;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
            }
            else
            {
                // The swap path drops the clone offset and maps z to U and y to V without
                // mirroring. The UVs are written rotated relative to the default path.
                num6 = blockPosition.z * this.depthUVRecip;
                num7 = blockPosition.y * this.heightUVRecip;
                num9 = num6 + this.depthUVRecip;
                num10 = num7 + this.heightUVRecip;
                num7 = this.uvArray[4].y + this.uvArray[4].w * num7;
                num6 = this.uvArray[4].x + this.uvArray[4].z * num6;
                num10 = this.uvArray[4].y + this.uvArray[4].w * num10;
                num9 = this.uvArray[4].x + this.uvArray[4].z * num9;
                this.v2.x = (float)faceNormal + num9;
                this.v2.y = num7;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = num10;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = (float)faceNormal + num6;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = num7;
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
                // flipPosX keeps y unmirrored on the +X face. By default y is mirrored, as on -X,
                // so the two side faces line up.
                if (flipPosX)
                {
                    num7 = this.uvArray[5].y + this.uvArray[5].w * num7;
                    num6 = this.uvArray[5].x + this.uvArray[5].z * num6;
                    num10 = this.uvArray[5].y + this.uvArray[5].w * num10;
                    num9 = this.uvArray[5].x + this.uvArray[5].z * num9;
                }
                else
                {
                    num7 = this.uvArray[5].y + this.uvArray[5].w * num7;
                    num6 = this.uvArray[5].x + this.uvArray[5].z + this.uvArray[5].z * -num6;
                    num10 = this.uvArray[5].y + this.uvArray[5].w * num10;
                    num9 = this.uvArray[5].x + this.uvArray[5].z + this.uvArray[5].z * -num9;
                }
                this.v2.x = (float)faceNormal + num9;
                this.v2.y = num10;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = (float)faceNormal + num6;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = num7;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = (float)faceNormal + num9;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
            }
            else
            {
                // The swapped +X path uses block-local z and y, like the -X swap, and gets its
                // rectangle from atlas slot 5.
                num6 = blockPosition.z * this.depthUVRecip;
                num7 = blockPosition.y * this.heightUVRecip;
                num9 = num6 + this.depthUVRecip;
                num10 = num7 + this.heightUVRecip;
                num7 = this.uvArray[5].y + this.uvArray[5].w * num7;
                num6 = this.uvArray[5].x + this.uvArray[5].z * num6;
                num10 = this.uvArray[5].y + this.uvArray[5].w * num10;
                num9 = this.uvArray[5].x + this.uvArray[5].z * num9;
                this.v2.x = (float)faceNormal + num9;
                this.v2.y = num10;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = num7;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.x = (float)faceNormal + num6;
                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
                VoxelElement.GlobalUVListLength++;
                this.v2.y = num10;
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
            // The -Y face uses slot 1, the same rectangle as +Z, so it shares that texture. With a
            // separate +Z texture, it mirrors U and uses the 64 flag instead, as the +Z method
            // does.
            if (!separatePosZTex)
            {
                num5 = this.uvArray[1].x + this.uvArray[1].z * num5;
                num7 = this.uvArray[1].y + this.uvArray[1].w * num7;
                num8 = this.uvArray[1].x + this.uvArray[1].z * num8;
                num10 = this.uvArray[1].y + this.uvArray[1].w * num10;
            }
            else
            {
                num5 = 1f - num5;
                num8 = 1f - num8;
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
            this.v2.x = (float)faceNormal + num8;
            this.v2.y = num10;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num5;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = num7;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num8;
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
            // The +Y face maps x to U and z to V inside atlas slot 3.
            num5 = this.uvArray[3].x + this.uvArray[3].z * num5;
            num7 = this.uvArray[3].y + this.uvArray[3].w * num7;
            num8 = this.uvArray[3].x + this.uvArray[3].z * num8;
            num10 = this.uvArray[3].y + this.uvArray[3].w * num10;
            this.v2.x = (float)faceNormal + num5;
            this.v2.y = num10;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num8;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = num7;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num5;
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
            // The -Z face mirrors both axes within slot 0, so the back face reads the same way
            // when seen from behind.
            num5 = this.uvArray[0].x + this.uvArray[0].z + this.uvArray[0].z * -num5;
            num6 = this.uvArray[0].y + this.uvArray[0].w + this.uvArray[0].w * -num6;
            num8 = this.uvArray[0].x + this.uvArray[0].z + this.uvArray[0].z * -num8;
            num9 = this.uvArray[0].y + this.uvArray[0].w + this.uvArray[0].w * -num9;
            this.v2.x = (float)faceNormal + num5;
            this.v2.y = num9;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num8;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = num6;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num5;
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
            // The +Z face in this method always uses slot 2, whatever separatePosZTex says, unlike
            // the dedicated +Z methods.
            num5 = this.uvArray[2].x + this.uvArray[2].z * num5;
            num6 = this.uvArray[2].y + this.uvArray[2].w * num6;
            num8 = this.uvArray[2].x + this.uvArray[2].z * num8;
            num9 = this.uvArray[2].y + this.uvArray[2].w * num9;
            this.v2.x = (float)faceNormal + num8;
            this.v2.y = num9;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num5;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.y = num6;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
            this.v2.x = (float)faceNormal + num8;
            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = this.v2;
            VoxelElement.GlobalUVListLength++;
        }
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = num + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 1] = num2 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 2] = num3 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 3] = num + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 4] = num3 + vertexOffset;
        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength + 5] = num4 + vertexOffset;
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
    /// Fills six neighbours in the order +X, -X, +Y, -Y, +Z, -Z. A neighbour beyond the grid edge
    /// is reported as 255. The index is x*heightTimesDepth + y*depth + z, so z is contiguous.
    /// blockArray needs at least six entries.
    /// </summary>
    private void GetSurroundingBlockTypes(int index, ref ushort[] blockArray, int x, int y, int z)
    {
        // The edge check stops a row from wrapping into the next, so the index stays inside
        // blocks.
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
            return;
        }
        blockArray[5] = this.blocks[index - 1];
    }

    /// <summary>
    /// Looks up VoxelElementsMap only, so an object counts only after it has been registered there.
    /// </summary>
    public static bool DoesGameObjectHaveVoxelElement(GameObject go)
    {
        return VoxelElement.VoxelElementsMap.ContainsKey(go);
    }

    /// <summary>
    /// ve is null when there is no entry.
    /// </summary>
    public static bool GetVoxelElementFromGameObject(GameObject go, out VoxelElement ve)
    {
        ve = null;
        return VoxelElement.VoxelElementsMap.TryGetValue(go, out ve);
    }

    public static void LogAllVoxelElements()
    {
        string text = "All Voxel Elements:\n";
        for (int i = 0; i < VoxelElement.AllVoxelElements.Count; i++)
        {
            text = text + VoxelElement.AllVoxelElements[i].name + "\n";
        }
        Debug.Log(text);
    }

    /// <summary>
    /// While the recreation loop runs, new requests go to the Alt list so the list being iterated
    /// is not modified. A duplicate in the active list is ignored, and the Contains check is a
    /// linear scan.
    /// </summary>
    public static void RecreateVoxelElement(VoxelElement vo)
    {
        if (!VoxelElement.IsInRecreationLoop && !VoxelElement.VoxelElementsToRecreate.Contains(vo))
        {
            VoxelElement.VoxelElementsToRecreate.Add(vo);
            return;
        }
        // The flag tells the loop to process the Alt list afterwards.
        if (VoxelElement.IsInRecreationLoop && !VoxelElement.VoxelElementsToRecreateAlt.Contains(vo))
        {
            VoxelElement.VoxelElementsToRecreateAlt.Add(vo);
            VoxelElement.HasVoxelElementInAltRecreateList = true;
        }
    }

    /// <summary>
    /// Has to be called between levels. Otherwise objects from the old level stay in the registries
    /// and are rebuilt again. VoxelElementsMap is not cleared here.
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
        VoxelElement.HasVoxelElementInAltRecreateList = false;
    }
}

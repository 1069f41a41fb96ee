/*
 * Appends one textured quad per call to shared mesh buffers, for a voxel face on the +X, -Y, +Y or
 * -Z side, each side in a plain form and a SWAP form. Every method writes four corner positions,
 * four UVs, four copies of the colour and of the UV2 value, and six triangle indices. It then
 * advances vertIndex and indexIndex so the next call continues after them. Corners are built by
 * changing the scratch field v3 one axis at a time and UVs through the scratch field v2, and atlas
 * placement comes from one uvArray entry per side. SWAP forms transpose which block axes run along
 * texture U and V and leave out the clone minimum offsets.
 */
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
    /// <summary>
    /// Emits the quad on the plane x = blockPosition.x + 1, spanning y to y+1 and z to z+1,
    /// textured through uvArray[5] with block y along UV.x and block z along UV.y. No capacity is
    /// checked, so the caller must leave room for four more entries in the vertex, UV, colour and
    /// UV2 lists and six more in the triangle list.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexPOSXSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        // a to d are the mesh-local indices the four corners will have, read before vertIndex
        // advances at the end. The triangle list adds vertexOffset to them, so they address the
        // vertices appended below only when vertIndex plus vertexOffset equals
        // GlobalVertexListLength on entry.
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        float temp = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;

        u1 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        v1 = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.heightUVRecip;
        v2 = v1 + this.depthUVRecip;

        // The colour's alpha byte is given a new use: it carries boneIndex, with 128 added as a
        // flag when alpha is above 0.9. For boneIndex 5, alpha 1.0 gives 133, while alpha 0.9
        // gives 5 because the test is inclusive. The flag stays distinct from the index only while
        // boneIndex is below 128.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // right - bottom front - POSX
        this.v3.x = (this.xOffset + ((blockPosition.x + 1) * this.blockSize));
        this.v3.y = (this.yOffset + ((blockPosition.y + 1) * this.blockSize));
        this.v3.z = (this.zOffset + ((blockPosition.z + 1) * this.blockSize));
        // v3 is a shared scratch field changed one axis at a time, so each corner inherits two
        // coordinates from the one before, and the order of these assignments fixes the corners.
        // Storing it copies the Vector3 struct, so later edits don't touch stored corners. With
        // offsets 0, blockSize 1 and blockPosition (2,3,4), the corners are (3,4,5), (3,3,5),
        // (3,3,4) and (3,4,4), all on the plane x = 3.
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // right - bottom back
        this.v3.y = (this.yOffset + (blockPosition.y * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;


        // right - top back
        this.v3.z = (this.zOffset + (blockPosition.z * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // right - top front
        this.v3.y = (this.yOffset + ((blockPosition.y + 1) * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // The SWAP form recomputes the fractions from blockPosition alone, without the clone
        // minimums, and the axes trade roles: block z ends up in UV.y and block y in UV.x after
        // the atlas mapping below. Adding one reciprocal moves one voxel along, so each face cell
        // gets its own span.
        u1 = blockPosition.z * this.depthUVRecip;
        v1 = blockPosition.y * this.heightUVRecip;
        u2 = u1 + this.depthUVRecip;
        v2 = v1 + this.heightUVRecip;

        // Each uvArray entry maps a fraction into the atlas: .x plus .z times a value feeds UV.x,
        // and .y plus .w times a value feeds UV.y. For example, with uvArray[5] = (0.5, 0.25,
        // 0.25, 0.25) and v1 = 0.375, UV.x gets 0.5 + 0.25*0.375 = 0.59375 before faceNormal is
        // added.
        u1 = uvArray[5].y + (this.uvArray[5].w * u1);
        v1 = uvArray[5].x + (this.uvArray[5].z * v1);
        u2 = uvArray[5].y + (this.uvArray[5].w * u2);
        v2 = uvArray[5].x + (this.uvArray[5].z * v2);

        // ADD UVs:

        this.v2.x = faceNormal + v2;
        // faceNormal is added to the atlas u, so the stored UV.x is the integer face value plus
        // the atlas coordinate; with faceNormal 2 and v2 = 0.625 it is 2.625. The corners
        // (y+1,z+1), (y,z+1), (y,z), (y+1,z) pair with (v2,u2), (v1,u2), (v1,u1), (v2,u1).
        this.v2.y = u2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        // Between writes only the changed component of the scratch v2 is reassigned, and the other
        // carries over from the previous UV, the same way the corners reuse v3.
        this.v2.x = faceNormal + v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.x = faceNormal + v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        // Two triangles fanning from the first corner, (a,b,c) and (a,c,d), cover the quad, so
        // four vertices are enough because the diagonal a to c is shared.
        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength+1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength+2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength+3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength+4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength+5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        // Colour and UV2 are flat across the face: each of the four corners gets the same packed
        // colour and the same voxelUV2, which keeps these lists the same length as the vertex
        // list.
        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength+1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength+2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength+3] = voxelUV2;
        GlobalUV2ListLength += 4;

        // Adding 4 to vertIndex and 6 to indexIndex keeps the running counters in step with what
        // was appended, so the next face's a to d start right after these corners.
        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Emits the same +X quad as the SWAP form, on the plane x = blockPosition.x + 1. Here
    /// cloneYMin and cloneZMin are added to block y and z, and the texture runs with z along UV.x
    /// and y along UV.y through uvArray[5].
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexPOSX(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        float temp = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;

        // These fractions include the clone minimums and are kept for the atlas step, unlike in
        // the SWAP form. With cloneYMin 1, heightUVRecip 0.25 and block y 2, u1 = 0.75 and u2 =
        // 1.0.
        u1 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        v1 = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.heightUVRecip;
        v2 = v1 + this.depthUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // right - bottom front - POSX
        this.v3.x = (this.xOffset + ((blockPosition.x + 1) * this.blockSize));
        this.v3.y = (this.yOffset + ((blockPosition.y + 1) * this.blockSize));
        this.v3.z = (this.zOffset + ((blockPosition.z + 1) * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // right - bottom back
        this.v3.y = (this.yOffset + (blockPosition.y * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // right - top back
        this.v3.z = (this.zOffset + (blockPosition.z * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // right - top front
        this.v3.y = (this.yOffset + ((blockPosition.y + 1) * this.blockSize));
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // There is no recompute before the atlas mapping: u1 and u2 come from block y and v1 and
        // v2 from block z. .y and .w carry the y-based pair into UV.y, while .x and .z place the
        // z-based pair into UV.x.
        u1 = uvArray[5].y + (this.uvArray[5].w * u1);
        v1 = uvArray[5].x + (this.uvArray[5].z * v1);

        u2 = uvArray[5].y + (this.uvArray[5].w * u2);
        v2 = uvArray[5].x + (this.uvArray[5].z * v2);
        
        // ADD UVs:

        this.v2.x = faceNormal + v2;
        // Corners (y+1,z+1), (y,z+1), (y,z), (y+1,z) take (v2,u2), (v2,u1), (v1,u1), (v1,u2). The
        // z-based value leads because it sits in UV.x here, the reverse of the SWAP form, where
        // the y-based value leads.
        this.v2.y = u2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.x = faceNormal + v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = u2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        // This is the same two-triangle fan as the other methods, and the indices assume the four
        // corners above occupy vertIndex to vertIndex+3 once offset.
        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;


        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Emits the quad on the plane y = blockPosition.y, spanning x to x+1 and z to z+1, textured
    /// through uvArray[0]. The SWAP form puts block z along UV.x and block x along UV.y, using
    /// fractions without clone minimums.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexNEGYSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        u1 = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        float temp2 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        v1 = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.widthUVRecip;
        v2 = v1 + this.depthUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // Only y is fixed, at the low side of the cell, and x and z change one at a time so
        // consecutive corners share an edge: (x+1,z+1), (x,z+1), (x,z), (x+1,z). With blockSize
        // 0.5, offsets 0 and block (1,2,3), y is 1.0, x is 1.0 or 0.5, and z is 2.0 or 1.5.
        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        this.v3.y = yOffset + (blockPosition.y * this.blockSize);
        this.v3.z = zOffset + ((blockPosition.z + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.z = zOffset + ((blockPosition.z) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;


        //  ADD UV MAPPING:

        u1 = blockPosition.z * this.depthUVRecip;
        v1 = blockPosition.x * this.widthUVRecip;
        u2 = u1 + this.depthUVRecip;
        v2 = v1 + this.widthUVRecip;

        // The recomputed z fraction goes through .x and .z into UV.x, and the x fraction goes
        // through .y and .w into UV.y, the transpose of the plain -Y form. With uvArray[0] =
        // (0.125, 0.5, 0.25, 0.25), block z 1 and depthUVRecip 0.25, u1 = 0.125 + 0.25*0.25 =
        // 0.1875.
        u1 = uvArray[0].x + (this.uvArray[0].z * u1);
        v1 = uvArray[0].y +(this.uvArray[0].w * v1);

        u2 = uvArray[0].x + (this.uvArray[0].z * u2);
        v2 = uvArray[0].y +(this.uvArray[0].w * v2);

        // ADD UVs:

        this.v2.x = faceNormal + u2;
        // The corners (x+1,z+1), (x,z+1), (x,z), (x+1,z) get (u2,v2), (u2,v1), (u1,v1), (u1,v2),
        // because here UV.x follows z and UV.y follows x.
        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.x = faceNormal + u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;
        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;
        
        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Plain -Y form: the same corners as its SWAP version on the plane y = blockPosition.y. Block
    /// x plus cloneXMin runs along UV.x and block z plus cloneZMin along UV.y, through uvArray[0].
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexNEGY(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        // The x and z fractions are shifted by the clone minimums before mapping. With cloneXMin
        // 1, widthUVRecip 0.125 and block x 3, u1 = 0.5 and u2 = 0.625.
        u1 = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        float temp2 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        v1 = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.widthUVRecip;
        v2 = v1 + this.depthUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        this.v3.y = yOffset + (blockPosition.y * this.blockSize);
        this.v3.z = zOffset + ((blockPosition.z + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.z = zOffset + ((blockPosition.z) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;


        //  ADD UV MAPPING:

        u1 = uvArray[0].x + (this.uvArray[0].z *u1);
        v1 = uvArray[0].y +(this.uvArray[0].w * v1);

        u2 = uvArray[0].x + (this.uvArray[0].z *u2);
        v2 = uvArray[0].y + (this.uvArray[0].w * v2);
        
        // ADD UVs:

        this.v2.x = faceNormal + u2;
        // The corners (x+1,z+1), (x,z+1), (x,z), (x+1,z) take (u2,v2), (u1,v2), (u1,v1), (u2,v1),
        // so UV.x follows x directly; the SWAP form differs only in this pairing and in its
        // inputs.
        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        this.v2.x = faceNormal + u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;
        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        this.v2.x = faceNormal + u2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        // vertexOffset shifts only the indices written here, while the vertex, UV, colour and UV2
        // writes still go to the current list lengths.
        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Emits the quad on the plane y = blockPosition.y + 1, covering x to x+1 and z to z+1,
    /// textured through uvArray[2]. Block z runs along UV.x and block x along UV.y, from fractions
    /// without clone minimums.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexPOSYSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        u1 = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        float temp2 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        v1 = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.widthUVRecip;

        v2 = v1 + this.depthUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // top rim - bottom front
        this.v3.x = xOffset + (blockPosition.x * this.blockSize);
        // The corner walk for this face starts at (x,z+1) and goes on to (x+1,z+1), (x+1,z) and
        // (x,z), the -Y walk mirrored in x, with y held at blockPosition.y + 1.
        this.v3.y = yOffset + ((blockPosition.y + 1) * this.blockSize);
        this.v3.z = zOffset + ((blockPosition.z + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // top rim - bottom back
        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.z = zOffset + ((blockPosition.z) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // top rim - top back
        this.v3.x = xOffset + (blockPosition.x * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;


        //  ADD UV MAPPING:

        u1 = blockPosition.z * this.depthUVRecip;
        v1 = blockPosition.x * this.widthUVRecip;
        u2 = u1 + this.depthUVRecip;
        v2 = v1 + this.widthUVRecip;

        // The z fraction maps through uvArray[2].x and .z into UV.x, and the x fraction through .y
        // and .w into UV.y. With uvArray[2] = (0, 0.5, 0.5, 0.5), block x 1 and widthUVRecip 0.25,
        // v1 = 0.5 + 0.5*0.25 = 0.625 and v2 = 0.75.
        u1 = uvArray[2].x + (this.uvArray[2].z *u1);
        v1 = uvArray[2].y +(this.uvArray[2].w * v1);

        u2 = uvArray[2].x + (this.uvArray[2].z *u2);
        v2 = uvArray[2].y + (this.uvArray[2].w * v2);
        
        // ADD UVs:

        this.v2.x = faceNormal + u2;
        // The corners (x,z+1), (x+1,z+1), (x+1,z), (x,z) get (u2,v1), (u2,v2), (u1,v2), (u1,v1),
        // so each UV.x matches the corner's z edge and each UV.y its x edge.
        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        this.v2.x = faceNormal + u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;
        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Plain +Y form: the same top-face corners as its SWAP version, textured through uvArray[2],
    /// with block x plus cloneXMin along UV.x and block z plus cloneZMin along UV.y.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexPOSY(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        u1 = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        float temp2 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        v1 = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.widthUVRecip;
        v2 = v1 + this.depthUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // top rim - bottom front
        this.v3.x = xOffset + (blockPosition.x * this.blockSize);
        this.v3.y = yOffset + ((blockPosition.y + 1) * this.blockSize);
        this.v3.z = zOffset + ((blockPosition.z + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // top rim - bottom back
        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.z = zOffset + ((blockPosition.z) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        // top rim - top back
        this.v3.x = xOffset + (blockPosition.x * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;


        //  ADD UV MAPPING:

        u1 = uvArray[2].x + (this.uvArray[2].z *u1);
        // With no recompute step, the clone-shifted x fraction goes straight into UV.x via .x and
        // .z, and the z fraction into UV.y via .y and .w.
        v1 = uvArray[2].y +(this.uvArray[2].w * v1);

        u2 = uvArray[2].x + (this.uvArray[2].z *u2);
        v2 = uvArray[2].y + (this.uvArray[2].w * v2);
        
        // ADD UVs:

        this.v2.x = faceNormal + u1;
        // The corners (x,z+1), (x+1,z+1), (x+1,z), (x,z) get (u1,v2), (u2,v2), (u2,v1), (u1,v1),
        // so each UV.x matches the corner's x edge and each UV.y its z edge.
        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        this.v2.x = faceNormal + u2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;
        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;


        this.v2.x = faceNormal + u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Emits the quad on the plane z = blockPosition.z, covering x to x+1 and y to y+1, textured
    /// through uvArray[3]. Block y runs along UV.x and block x along UV.y, from fractions without
    /// clone minimums.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexNEGZSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        u1 = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        v1 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        float temp = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.widthUVRecip;
        v2 = v1 + this.heightUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // The corners run (x,y+1), (x+1,y+1), (x+1,y), (x,y), with z fixed at the low side of the
        // cell and one coordinate of v3 changing between stores. Offsets 1, blockSize 2 and block
        // (0,0,0) give (1,3,1), (3,3,1), (3,1,1) and (1,1,1).
        this.v3.x = xOffset + (blockPosition.x * this.blockSize);
        this.v3.y = yOffset + ((blockPosition.y + 1) * this.blockSize);
        this.v3.z = zOffset + (blockPosition.z * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.y = yOffset + ((blockPosition.y) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;


        //   SET UV MAPPING:

        u1 = blockPosition.y* this.heightUVRecip;
        // The y fraction, recomputed without cloneYMin, goes to UV.x and the x fraction to UV.y,
        // the transpose of the plain -Z form.
        v1 = blockPosition.x * this.widthUVRecip;
        u2 = u1 + this.heightUVRecip;
        v2 = v1 + this.widthUVRecip;

        // With uvArray[3] = (0.5, 0, 0.5, 0.5), block y 2 and heightUVRecip 0.25, u1 = 0.5 +
        // 0.5*0.5 = 0.75 and u2 = 0.5 + 0.5*0.75 = 0.875.
        u1 = uvArray[3].x + (this.uvArray[3].z * u1);
        v1 = uvArray[3].y +(this.uvArray[3].w * v1);

        u2 = uvArray[3].x + (this.uvArray[3].z *u2);
        v2 = uvArray[3].y + (this.uvArray[3].w * v2);

        // The corners (x,y+1), (x+1,y+1), (x+1,y), (x,y) get (u2,v1), (u2,v2), (u1,v2), (u1,v1),
        // so each UV.x follows the corner's y edge.
        this.v2.x = faceNormal + u2;
        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.x = faceNormal + u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        // The counters advance last, after every list write, so a, b, c and d above held the
        // values from before the call.
        vertIndex += 4;
        indexIndex += 6;
    }
    /// <summary>
    /// Plain -Z form: the same corners as its SWAP version on the plane z = blockPosition.z,
    /// textured through uvArray[3] with block x plus cloneXMin along UV.x and block y plus
    /// cloneYMin along UV.y.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceWithTexNEGZ(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
    {
        int a = vertIndex;
        int b = vertIndex + 1;
        int c = vertIndex + 2;
        int d = vertIndex + 3;

        float u1;
        float v1;
        float u2;
        float v2;

        u1 = 0;
        v1 = 0;
        u2 = 0;
        v2 = 0;

        // These fractions carry the clone shifts. With cloneYMin 0, heightUVRecip 0.5 and block y
        // 1, v1 = 0.5 and v2 = 1.0.
        u1 = (blockPosition.x + this.cloneXMin) * this.widthUVRecip;
        v1 = (blockPosition.y + this.cloneYMin) * this.heightUVRecip;
        float temp = (blockPosition.z + this.cloneZMin) * this.depthUVRecip;
        u2 = u1 + this.widthUVRecip;
        v2 = v1 + this.heightUVRecip;

        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        this.v3.x = xOffset + (blockPosition.x * this.blockSize);
        this.v3.y = yOffset + ((blockPosition.y + 1) * this.blockSize);
        this.v3.z = zOffset + (blockPosition.z * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x + 1) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.y = yOffset + ((blockPosition.y) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        this.v3.x = xOffset + ((blockPosition.x) * this.blockSize);
        GlobalVertexList[GlobalVertexListLength] = v3;
        ++GlobalVertexListLength;

        //   SET UV MAPPING:

        u1 = uvArray[3].x + (this.uvArray[3].z *u1);
        v1 = uvArray[3].y +(this.uvArray[3].w * v1);

        u2 = uvArray[3].x + (this.uvArray[3].z *u2);
        v2 = uvArray[3].y + (this.uvArray[3].w * v2);

        // The corners (x,y+1), (x+1,y+1), (x+1,y), (x,y) get (u1,v2), (u2,v2), (u2,v1), (u1,v1),
        // the same pattern as the plain +Y form with y in place of z.
        this.v2.x = faceNormal + u1;
        this.v2.y = v2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.x = faceNormal + u2;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.y = v1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        this.v2.x = faceNormal + u1;
        GlobalUVList[GlobalUVListLength] = this.v2;
        ++GlobalUVListLength;

        GlobalTriangleList[GlobalTriangleListLength] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 1] = b + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 2] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 3] = a + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 4] = c + vertexOffset;
        GlobalTriangleList[GlobalTriangleListLength + 5] = d + vertexOffset;
        GlobalTriangleListLength += 6;

        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;

        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;

        // By this point six indices and four of each per-vertex entry have been added, matching
        // these increments.
        vertIndex += 4;
        indexIndex += 6;
    }
}

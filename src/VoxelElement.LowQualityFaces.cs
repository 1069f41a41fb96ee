/*
 * Builds a low-detail voxel mesh one block face at a time by writing into shared buffers of
 * positions, UVs, UV2s, colours and triangle indices, each tracked by its own running length. The
 * two face methods append a whole quad: four corner positions, four copies of a direction-specific
 * UV, six triangle indices, four colours and four UV2s. The two effects-only methods write only
 * colour and UV2 for a face, either appending or overwriting four slots at vertexOffset, so its
 * look can change without new geometry. All four advance vertIndex by 4 and indexIndex by 6, and
 * the face methods build triangle indices from vertIndex rather than from GlobalVertexListLength,
 * so callers must keep these counters in step.
 */
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
    /// <summary>
    /// Sets the colour and UV2 of one face without adding positions, UVs or triangles. The alpha
    /// byte of the colour is replaced by the bone index plus a flag from alpha and allowAlpha. With
    /// replaceInList false the four values are appended; with it true they overwrite four existing
    /// slots starting at vertexOffset. The list lengths do not move in that case.
    /// </summary>
    public unsafe void AddLowQualityMeshDataEffectsOnly(Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool replaceInList, int vertexOffset, bool allowAlpha = false)
    {
        // Three encodings: boneIndex alone for alpha up to 0.9, boneIndex + 64 when allowAlpha is
        // set and alpha is above 0.9, and boneIndex + 128 otherwise. For boneIndex 5 this gives 5,
        // 69 or 133. The codes stay distinct only while boneIndex is below 64; the byte cast
        // wraps, so 200 + 128 becomes 72.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else if (allowAlpha && alpha > 0.9f)
        {
            voxelColour.a = (byte)(boneIndex + 64);
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        // Append mode writes at the current colour and UV2 lengths, which are advanced separately
        // and are expected to be equal for a face's four vertices to line up across the two
        // channels.
        if (!replaceInList)
        {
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
        }
        else
        {
            // Replace mode overwrites the four vertices of a face written earlier. vertexOffset
            // must be that face's first vertex slot, for example 12 for the fourth quad of an
            // unbroken run from slot 0.
            GlobalColourList[vertexOffset] = voxelColour;
            GlobalColourList[vertexOffset + 1] = voxelColour;
            GlobalColourList[vertexOffset + 2] = voxelColour;
            GlobalColourList[vertexOffset + 3] = voxelColour;
            GlobalUV2List[vertexOffset] = voxelUV2;
            GlobalUV2List[vertexOffset + 1] = voxelUV2;
            GlobalUV2List[vertexOffset + 2] = voxelUV2;
            GlobalUV2List[vertexOffset + 3] = voxelUV2;
        }
        // The counters advance even in replace mode and even though no vertices are written. This
        // keeps vertIndex and indexIndex moving as if a face had been emitted, so a walk that
        // calls these in place of the face methods stays aligned face by face.
        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Same as AddLowQualityMeshDataEffectsOnly with the alpha flag fixed at +128. This matches the
    /// alpha-above-0.9 case without allowAlpha, and skips the float comparisons.
    /// </summary>
    public unsafe void AddLowQualityMeshDataEffectsOnlyNoAlpha(Color32 voxelColour, byte boneIndex, Vector2 voxelUV2, bool replaceInList, int vertexOffset)
    {
        // boneIndex 10 gives an alpha byte of 138. A boneIndex of 128 or more wraps in the byte
        // cast and loses the flag.
        voxelColour.a = (byte)(boneIndex + 128);
        if (!replaceInList)
        {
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
        }
        else
        {
            GlobalColourList[vertexOffset] = voxelColour;
            GlobalColourList[vertexOffset + 1] = voxelColour;
            GlobalColourList[vertexOffset + 2] = voxelColour;
            GlobalColourList[vertexOffset + 3] = voxelColour;
            GlobalUV2List[vertexOffset] = voxelUV2;
            GlobalUV2List[vertexOffset + 1] = voxelUV2;
            GlobalUV2List[vertexOffset + 2] = voxelUV2;
            GlobalUV2List[vertexOffset + 3] = voxelUV2;
        }

        // Counters advance in both append and replace mode, as in the alpha variant.
        vertIndex += 4;
        indexIndex += 6;
    }
    
    /// <summary>
    /// Appends one full quad for the face of the block at blockPosition that faces faceNormal. Each
    /// corner is offset + (coordinate or coordinate + 1) * blockSize on each axis. Exactly one of
    /// the six direction branches writes the four positions and four UVs. The shared tail then
    /// writes six triangle indices, four colours with the encoded bone index, and four UV2s.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFace(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, int vertexOffset = 0)
    {
        // The indices are captured before anything is written, so the quad's triangles refer to
        // vertIndex through vertIndex + 3, shifted by vertexOffset. This matches the slots just
        // filled only if vertIndex plus vertexOffset equals GlobalVertexListLength at entry.
        int index1 = vertIndex;
        int index2 = vertIndex + 1;
        int index3 = vertIndex + 2;
        int index4 = vertIndex + 3;
        // v3 is a field reused as a scratch corner. Each branch sets all three components for the
        // first corner, then changes one axis per step, so consecutive corners share an edge and
        // the four walk around the quad. In every branch the cross product of (second − first) and
        // (third − first) points away from the block on the face's side.
        if (faceNormal == BlockMath.IVec3Left)
        {
            // Left face lies on the block's low x plane. With blockSize 1, zero offsets and a
            // block at (2,3,4), the corners are (2,3,5), (2,4,5), (2,4,4) and (2,3,4).
            v3.x = (xOffset + blockPosition.x * blockSize);
            v3.y = (yOffset + blockPosition.y * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            // All four corners get the same direction-specific Vec2 in the UV channel, so each
            // vertex carries its face direction rather than a texture coordinate that varies
            // across the quad.
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Left;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Left;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Left;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Left;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Right)
        {
            // Right face lies on the low x + 1 plane, that is the block's high x side. Corner
            // order is (x+1, y+1, z+1), (x+1, y, z+1), (x+1, y, z), then (x+1, y+1, z).
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Right;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Right;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Right;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Right;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Down)
        {
            // Down face lies on the block's low y plane and steps x then z then x back.
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            v3.y = (yOffset + blockPosition.y * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Down;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Down;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Down;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Down;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Up)
        {
            // Up face lies on the y + 1 plane. Corners go from (x, y+1, z+1) to (x+1, y+1, z+1),
            // then to (x+1, y+1, z), then to (x, y+1, z).
            v3.x = (xOffset + blockPosition.x * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Up;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Up;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Up;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Up;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Back)
        {
            // Back face lies on the block's low z plane and steps x then y then x back.
            v3.x = (xOffset + blockPosition.x * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Back;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Back;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Back;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Back;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Forward)
        {
            // Forward face lies on the z + 1 plane. Corners go from (x+1, y+1, z+1) to (x, y+1,
            // z+1), then to (x, y, z+1), then to (x+1, y, z+1).
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Forward;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Forward;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Forward;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Forward;
            GlobalUVListLength += 4;
        }

        // Unlike the effects-only method, there is no +64 case here. alpha up to 0.9 stores
        // boneIndex alone, and anything higher stores boneIndex + 128.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        // Two triangles share corners 1 and 3 to cover the quad: (1,2,3) and (1,3,4). With
        // vertIndex 8 and vertexOffset 0 they are 8,9,10 and 8,10,11.
        GlobalTriangleList[GlobalTriangleListLength] = (index1 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 1] = (index2 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 2] = (index3 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 3] = (index1 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 4] = (index3 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 5] = (index4 + vertexOffset);
        GlobalTriangleListLength += 6;
        // Colour and UV2 are appended at their own lengths, not at the vertex length. All five
        // buffers must start a face at the same count for vertex n to line up across channels.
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
        // vertIndex and indexIndex track the position for the next face's indices. They grow by
        // the same 4 and 6 as the vertex and triangle lengths.
        vertIndex += 4;
        indexIndex += 6;
    }

    /// <summary>
    /// Same geometry, UVs, triangles and UV2 as AddLowQualityMeshDataForFace, but the alpha byte is
    /// always boneIndex + 128 with no threshold test.
    /// </summary>
    public unsafe void AddLowQualityMeshDataForFaceNoAlpha(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, byte boneIndex, Vector2 voxelUV2, int vertexOffset = 0)
    {
        // As in the alpha variant, the indices come from vertIndex before the branches run, so
        // vertIndex plus vertexOffset must equal the current vertex length.
        int index1 = vertIndex;
        int index2 = vertIndex + 1;
        int index3 = vertIndex + 2;
        int index4 = vertIndex + 3;
        // The six branches and their corner orders match AddLowQualityMeshDataForFace exactly. A
        // change to one face's layout must be mirrored in both methods for the same face to look
        // alike in either path.
        if (faceNormal == BlockMath.IVec3Left)
        {
            v3.x = (xOffset + blockPosition.x * blockSize);
            v3.y = (yOffset + blockPosition.y * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Left;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Left;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Left;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Left;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Right)
        {
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Right;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Right;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Right;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Right;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Down)
        {
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            v3.y = (yOffset + blockPosition.y * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Down;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Down;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Down;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Down;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Up)
        {
            v3.x = (xOffset + blockPosition.x * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Up;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Up;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Up;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Up;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Back)
        {
            v3.x = (xOffset + blockPosition.x * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + blockPosition.z * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Back;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Back;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Back;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Back;
            GlobalUVListLength += 4;
        }
        else if (faceNormal == BlockMath.IVec3Forward)
        {
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            v3.y = (yOffset + (blockPosition.y + 1f) * blockSize);
            v3.z = (zOffset + (blockPosition.z + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + blockPosition.x * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.y = (yOffset + blockPosition.y * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            v3.x = (xOffset + (blockPosition.x + 1f) * blockSize);
            GlobalVertexList[GlobalVertexListLength] = v3;
            GlobalVertexListLength++;
            GlobalUVList[GlobalUVListLength] = BlockMath.NormalVec2Forward;
            GlobalUVList[GlobalUVListLength + 1] = BlockMath.NormalVec2Forward;
            GlobalUVList[GlobalUVListLength + 2] = BlockMath.NormalVec2Forward;
            GlobalUVList[GlobalUVListLength + 3] = BlockMath.NormalVec2Forward;
            GlobalUVListLength += 4;
        }
        
        // Fixed flag for fully opaque faces. boneIndex 3 stores 131, and values of 128 or more
        // wrap in the byte cast.
        voxelColour.a = (byte)(boneIndex + 128);
        // Indices (1,2,3) and (1,3,4) relative to the captured vertIndex plus vertexOffset,
        // identical to the alpha variant.
        GlobalTriangleList[GlobalTriangleListLength] = (index1 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 1] = (index2 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 2] = (index3 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 3] = (index1 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 4] = (index3 + vertexOffset);
        GlobalTriangleList[GlobalTriangleListLength + 5] = (index4 + vertexOffset);
        GlobalTriangleListLength += 6;
        GlobalColourList[GlobalColourListLength] = voxelColour;
        GlobalColourList[GlobalColourListLength + 1] = voxelColour;
        GlobalColourList[GlobalColourListLength + 2] = voxelColour;
        GlobalColourList[GlobalColourListLength + 3] = voxelColour;
        GlobalColourListLength += 4;
        // UV2 is appended after colour and is not overwritten later in this method. Only the
        // effects-only methods can replace it in place using the face's vertexOffset.
        GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
        GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
        GlobalUV2ListLength += 4;
        // Counters grow by 4 and 6 here as in every method of this class part, keeping them in
        // step with the buffer lengths.
        vertIndex += 4;
        indexIndex += 6;
    }
}

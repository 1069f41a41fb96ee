/*
 * Appends one textured quad for a single voxel face to shared mesh buffers: four corner positions,
 * four primary UVs, six triangle indices, four colours and four UV2 values. The general method
 * chooses the corner order and texture region from faceNormal. It turns the voxel's position into
 * a fraction of the volume, then maps that fraction through a per-face offset and scale taken from
 * uvArray. When the matching uvFixes flag is set, it swaps the two texture axes. The two NEGX
 * methods hard-code the left face's default and swapped layouts. All three write through shared
 * cursors (the Global*Length counters, vertIndex, indexIndex) and the scratch fields v3 and v2, so
 * successive calls append one after another.
 */
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
/// <summary>
/// Emits one quad for the face whose direction equals faceNormal, comparing it against the six
/// BlockMath direction constants. Texture regions come from uvArray by face: down 0, forward 1, up
/// 2, back 3, left 4, right 5. Each face has a default texture-axis layout and a swapped one,
/// chosen by the matching uvFixes flag. The forward face also has a separatePosZTex layout that
/// mirrors U and skips uvArray. vertexOffset is added only to the triangle indices, not to the
/// cursors.
/// </summary>
public unsafe void AddLowQualityMeshDataForFaceWithTex(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
{
    // The quad's four vertex indices are taken from vertIndex before anything is appended. The
    // triangle indices therefore point at the right vertices only while vertIndex stays in step
    // with the number of vertices already written, apart from vertexOffset.
    int v0 = vertIndex;
    int v1 = vertIndex + 1;
    int vert2 = vertIndex + 2;
    int vert3 = vertIndex + 3;

    // These names are reused with different meanings in different branches. For example, in the
    // left-face swap path uMaxF2 holds the mapped upper Z and vMaxF2 the mapped upper Y.
    float offsetU2 = 0f, offsetV2 = 0f, offsetW2 = 0f, uMaxF2 = 0f, vMaxF2 = 0f, wMaxF2 = 0f;
    
    // Converts the voxel's position plus the clone minimum into a fraction of the volume along
    // each axis. For example, with blockPosition.x 3, cloneXMin 1 and widthUVRecip 0.125, offsetU2
    // is (3 + 1) * 0.125 = 0.5.
    offsetU2 = (blockPosition.x + cloneXMin) * widthUVRecip;
    offsetV2 = (blockPosition.y + cloneYMin) * heightUVRecip;
    offsetW2 = (blockPosition.z + cloneZMin) * depthUVRecip;
    // Each upper bound is one voxel step past the lower one, so in the example above uMaxF2 is 0.5
    // + 0.125 = 0.625.
    uMaxF2 = offsetU2 + widthUVRecip;
    vMaxF2 = offsetV2 + heightUVRecip;
    wMaxF2 = offsetW2 + depthUVRecip;

    // If faceNormal matches none of the six directions, no positions or UVs are written. The
    // triangle, colour and UV2 entries and vertIndex still advance, and the colour keeps its
    // incoming alpha.
    if (faceNormal == BlockMath.IVec3Left) // left
    {
        // The alpha byte carries boneIndex, and adding 128 marks faces whose alpha is above 0.9.
        // For example, boneIndex 5 gives 5 at alpha 0.5 and 133 at alpha 1. The sum is computed as
        // an int and cast to byte, so a boneIndex of 128 or more wraps: 200 + 128 = 328 becomes
        // 72.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }
        
        // All four left-face corners lie on the voxel's minimum X plane. They run (z+1, y), (z+1,
        // y+1), (z, y+1), (z, y), so the fan triangles 0-1-2 and 0-2-3 cover the square. Each
        // corner must line up with the UV written at the same position below.
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset +  blockPosition.y * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        // v3 is a shared field reused as scratch. Each corner is stored into the list as a Vector3
        // value, so changing v3 afterwards does not alter earlier entries.
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;

        // The swapped layout puts Y on the texture's U axis and Z on V. It recomputes the
        // fractions from blockPosition alone, without the clone minimum added in the default path.
        // Here offsetV2 and uMaxF2 hold Z, while offsetW2 and vMaxF2 hold Y.
        if (uvFixes.swapNegX)
        {
            offsetV2 = blockPosition.z * depthUVRecip;
            offsetW2 = blockPosition.y * heightUVRecip;
            uMaxF2 = offsetV2 + depthUVRecip;
            vMaxF2 = offsetW2 + heightUVRecip;

            // Each uvArray entry maps a fraction into its texture region as offset + scale *
            // fraction, with x,y the offsets and z,w the scales. The Y fraction uses x and z; the
            // Z fraction uses y and w. For example, x 0.25 and z 0.5 map a fraction of 0.5 to 0.25
            // + 0.5 * 0.5 = 0.5.
            offsetV2 = uvArray[4].y + uvArray[4].w * offsetV2;
            offsetW2 = uvArray[4].x + uvArray[4].z * offsetW2;
            uMaxF2 = uvArray[4].y + uvArray[4].w * uMaxF2;
            vMaxF2 = uvArray[4].x + uvArray[4].z * vMaxF2;

            // The integer faceNormal is added to every U, so each face's U is shifted by a whole
            // number. While the mapped coordinate stays within [0,1), the whole-number part of U
            // identifies the face. The four UVs follow the corner order above, for example corner
            // 0 at (lower Y, upper Z).
            v2.x = faceNormal + offsetW2;
            v2.y = uMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + vMaxF2;
            v2.y = uMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + vMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
        else
        {
            // In the default left layout, Z maps to U through uvArray[4].x and .z, and Y maps to V
            // through .y and .w. Both fractions still include the clone minimum.
            offsetV2 = uvArray[4].y + uvArray[4].w * offsetV2;
            offsetW2 = uvArray[4].x + uvArray[4].z * offsetW2;
            vMaxF2 = uvArray[4].y + uvArray[4].w * vMaxF2;
            wMaxF2 = uvArray[4].x + uvArray[4].z * wMaxF2;

            // Corner 0 sits at (z+1, y), so it gets (upper Z, lower Y); the other three follow the
            // same corner-by-corner correspondence.
            v2.x = faceNormal + wMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + wMaxF2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
    }
    else if (faceNormal == BlockMath.IVec3Right) // right
    {
        // The alpha packing is repeated here for the right face, with the same 0.9 threshold and
        // the same byte wrap above boneIndex 127.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // Right-face corners lie on the X+1 plane and run (y+1, z+1), (y, z+1), (y, z), (y+1, z).
        // This is the reverse turn of the left face, so its quad faces the opposite way.
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;

        // Same axis swap as the left face, using texture region 5. U comes from Y and V from Z,
        // with corner 0 getting (upper Y, upper Z) to match its position.
        if (uvFixes.swapPosX)
        {
            offsetV2 = blockPosition.z * depthUVRecip;
            offsetW2 = blockPosition.y * heightUVRecip;
            uMaxF2 = offsetV2 + depthUVRecip;
            vMaxF2 = offsetW2 + heightUVRecip;

            offsetV2 = uvArray[5].y + uvArray[5].w * offsetV2;
            offsetW2 = uvArray[5].x + uvArray[5].z * offsetW2;
            uMaxF2 = uvArray[5].y + uvArray[5].w * uMaxF2;
            vMaxF2 = uvArray[5].x + uvArray[5].z * vMaxF2;

            v2.x = faceNormal + vMaxF2;
            v2.y = uMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = uMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + vMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
        else
        {
            // Default right layout: U from Z and V from Y. Corner 0 at (y+1, z+1) gets (upper Z,
            // upper Y).
            offsetV2 = uvArray[5].y + uvArray[5].w * offsetV2;
            offsetW2 = uvArray[5].x + uvArray[5].z * offsetW2;
            vMaxF2 = uvArray[5].y + uvArray[5].w * vMaxF2;
            wMaxF2 = uvArray[5].x + uvArray[5].z * wMaxF2;

            v2.x = faceNormal + wMaxF2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + wMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetW2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
    }
    else if (faceNormal == BlockMath.IVec3Down) // down
    {
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // Down-face corners lie on the voxel's minimum Y plane. The Y fraction in offsetV2 is
        // computed above but not read on this face or the up face.
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;

        // The down swap puts Z on U through uvArray[0].x and .z, and X on V through .y and .w.
        // Here offsetU2 and uMaxF2 hold Z, while offsetW2 and wMaxF2 hold X.
        if (uvFixes.swapNegY)
        {
            offsetU2 = blockPosition.z * depthUVRecip;
            offsetW2 = blockPosition.x * widthUVRecip;
            uMaxF2 = offsetU2 + depthUVRecip;
            wMaxF2 = offsetW2 + widthUVRecip;

            offsetU2 = uvArray[0].x + uvArray[0].z * offsetU2;
            offsetW2 = uvArray[0].y + uvArray[0].w * offsetW2;
            uMaxF2 = uvArray[0].x + uvArray[0].z * uMaxF2;
            wMaxF2 = uvArray[0].y + uvArray[0].w * wMaxF2;

            v2.x = faceNormal + uMaxF2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
        else
        {
            // Default down layout: X maps to U and Z maps to V in texture region 0. Corner 0 at
            // (x+1, z+1) gets (upper X, upper Z).
            offsetU2 = uvArray[0].x + uvArray[0].z * offsetU2;
            offsetW2 = uvArray[0].y + uvArray[0].w * offsetW2;
            uMaxF2 = uvArray[0].x + uvArray[0].z * uMaxF2;
            wMaxF2 = uvArray[0].y + uvArray[0].w * wMaxF2;

            v2.x = faceNormal + uMaxF2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
    }
    else if (faceNormal == BlockMath.IVec3Up) // up
    {
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        // Up-face corners lie on the Y+1 plane and run (x, z+1), (x+1, z+1), (x+1, z), (x, z).
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;

        // The up swap mirrors the down swap in texture region 2: Z goes to U and X to V. Corner 0
        // at (x, z+1) gets (upper Z, lower X).
        if (uvFixes.swapPosY)
        {
            offsetU2 = blockPosition.z * depthUVRecip;
            offsetW2 = blockPosition.x * widthUVRecip;
            uMaxF2 = offsetU2 + depthUVRecip;
            wMaxF2 = offsetW2 + widthUVRecip;

            offsetU2 = uvArray[2].x + uvArray[2].z * offsetU2;
            offsetW2 = uvArray[2].y + uvArray[2].w * offsetW2;
            uMaxF2 = uvArray[2].x + uvArray[2].z * uMaxF2;
            wMaxF2 = uvArray[2].y + uvArray[2].w * wMaxF2;

            v2.x = faceNormal + uMaxF2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;

        }
        else
        {
            // Default up layout: X maps to U and Z maps to V. Corner 0 gets (lower X, upper Z) to
            // match its (x, z+1) position.
            offsetU2 = uvArray[2].x + uvArray[2].z * offsetU2;
            offsetW2 = uvArray[2].y + uvArray[2].w * offsetW2;
            uMaxF2 = uvArray[2].x + uvArray[2].z * uMaxF2;
            wMaxF2 = uvArray[2].y + uvArray[2].w * wMaxF2;

            v2.x = faceNormal + offsetU2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = wMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetW2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
    }
    else if (faceNormal == BlockMath.IVec3Back)
    {
        // Back face, on the voxel's minimum Z plane, using texture region 3 and the same alpha
        // packing as the other faces.
        if (alpha <= 0.9f)
        {
            voxelColour.a = boneIndex;
        }
        else
        {
            voxelColour.a = (byte)(boneIndex + 128);
        }

        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + blockPosition.z * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;

        // The back swap puts Y on U through uvArray[3].x and .z, and X on V through .y and .w.
        // Here offsetU2 and uMaxF2 hold Y, while offsetV2 and vMaxF2 hold X.
        if (uvFixes.swapNegZ)
        {
            offsetU2 = blockPosition.y * heightUVRecip;
            offsetV2 = blockPosition.x * widthUVRecip;
            uMaxF2 = offsetU2 + heightUVRecip;
            vMaxF2 = offsetV2 + widthUVRecip;

            offsetU2 = uvArray[3].x + uvArray[3].z * offsetU2;
            offsetV2 = uvArray[3].y + uvArray[3].w * offsetV2;
            uMaxF2 = uvArray[3].x + uvArray[3].z * uMaxF2;
            vMaxF2 = uvArray[3].y + uvArray[3].w * vMaxF2;

            v2.x = faceNormal + uMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
        else
        {
            // Default back layout: X maps to U and Y maps to V. Corner 0 at (x, y+1) gets (lower
            // X, upper Y).
            offsetU2 = uvArray[3].x + uvArray[3].z * offsetU2;
            offsetV2 = uvArray[3].y + uvArray[3].w * offsetV2;
            uMaxF2 = uvArray[3].x + uvArray[3].z * uMaxF2;
            vMaxF2 = uvArray[3].y + uvArray[3].w * vMaxF2;

            v2.x = faceNormal + offsetU2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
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

        // Forward-face corners lie on the Z+1 plane and run (x+1, y+1), (x, y+1), (x, y), (x+1,
        // y).
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + (blockPosition.y + 1) * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + blockPosition.x * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;
        v3.x = xOffset + (blockPosition.x + 1) * blockSize;
        v3.y = yOffset + blockPosition.y * blockSize;
        v3.z = zOffset + (blockPosition.z + 1) * blockSize;
        GlobalVertexList[GlobalVertexListLength] = v3;
        GlobalVertexListLength++;

        // The forward swap puts Y on U and X on V in texture region 1. Corner 0 at (x+1, y+1) gets
        // (upper Y, upper X).
        if (uvFixes.swapPosZ)
        {
            offsetU2 = blockPosition.y * heightUVRecip;
            offsetV2 = blockPosition.x * widthUVRecip;
            uMaxF2 = offsetU2 + heightUVRecip;
            vMaxF2 = offsetV2 + widthUVRecip;

            offsetU2 = uvArray[1].x + uvArray[1].z * offsetU2;
            offsetV2 = uvArray[1].y + uvArray[1].w * offsetV2;
            uMaxF2 = uvArray[1].x + uvArray[1].z * uMaxF2;
            vMaxF2 = uvArray[1].y + uvArray[1].w * vMaxF2;

            v2.x = faceNormal + uMaxF2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + uMaxF2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = offsetV2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
            v2.x = faceNormal + offsetU2;
            v2.y = vMaxF2;
            GlobalUVList[GlobalUVListLength] = v2;
            GlobalUVListLength++;
        }
        else
        {
            // This flag only takes effect when swapPosZ is off; the swapped path above never reads
            // it.
            if (!separatePosZTex)
            {
                // Default forward layout: X maps to U and Y maps to V through uvArray[1].
                offsetU2 = uvArray[1].x + uvArray[1].z * offsetU2;
                offsetV2 = uvArray[1].y + uvArray[1].w * offsetV2;
                uMaxF2 = uvArray[1].x + uvArray[1].z * uMaxF2;
                vMaxF2 = uvArray[1].y + uvArray[1].w * vMaxF2;

                v2.x = faceNormal + uMaxF2;
                v2.y = vMaxF2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
                v2.x = faceNormal + offsetU2;
                v2.y = vMaxF2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
                v2.x = faceNormal + offsetU2;
                v2.y = offsetV2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
                v2.x = faceNormal + uMaxF2;
                v2.y = offsetV2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
            }
            else
            {
                // U is mirrored as 1 minus the raw fraction, and neither axis goes through
                // uvArray. For example, offsetU2 0.25 and uMaxF2 0.375 become 0.75 and 0.625, so
                // the upper bound is now the smaller value. V stays the unmapped Y fraction, clone
                // minimum included.
                offsetU2 = 1f - offsetU2;
                uMaxF2 = 1f - uMaxF2;
                // This overrides the alpha set at the start of the forward branch and flags opaque
                // faces with +64 instead of +128. The final branch is reached only when alpha is
                // NaN, because both comparisons are false for NaN.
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

                v2.x = faceNormal + uMaxF2;
                v2.y = vMaxF2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
                v2.x = faceNormal + offsetU2;
                v2.y = vMaxF2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
                v2.x = faceNormal + offsetU2;
                v2.y = offsetV2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
                v2.x = faceNormal + uMaxF2;
                v2.y = offsetV2;
                GlobalUVList[GlobalUVListLength] = v2;
                GlobalUVListLength++;
            }
        }
    }

    // Two triangles fan out from corner 0 (0-1-2 and 0-2-3), so their winding follows each face's
    // corner order. vertexOffset shifts the indices without moving the vertIndex cursor.
    GlobalTriangleList[GlobalTriangleListLength] = v0 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 1] = v1 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 2] = vert2 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 3] = v0 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 4] = vert2 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 5] = vert3 + vertexOffset;
    GlobalTriangleListLength += 6;

    // All four corners share one colour, with the alpha byte already packed with the bone index
    // and opacity flag.
    GlobalColourList[GlobalColourListLength] = voxelColour;
    GlobalColourList[GlobalColourListLength + 1] = voxelColour;
    GlobalColourList[GlobalColourListLength + 2] = voxelColour;
    GlobalColourList[GlobalColourListLength + 3] = voxelColour;
    GlobalColourListLength += 4;

    // The same UV2 value is written to all four corners, so it is constant across the face.
    GlobalUV2List[GlobalUV2ListLength] = voxelUV2;
    GlobalUV2List[GlobalUV2ListLength + 1] = voxelUV2;
    GlobalUV2List[GlobalUV2ListLength + 2] = voxelUV2;
    GlobalUV2List[GlobalUV2ListLength + 3] = voxelUV2;
    GlobalUV2ListLength += 4;

    // Advancing by 4 and 6 keeps vertIndex and indexIndex matched to what was appended. The next
    // call's indices start right after this quad.
    vertIndex += 4;
    indexIndex += 6;
}

/// <summary>
/// Emits the left face using the swapped layout unconditionally: Y on U and Z on V from texture
/// region 4. It does not read faceNormal's value to choose a face or check uvFixes; faceNormal is
/// only added to U. Its positions and UVs match the swapNegX branch of the general method. The
/// alpha packing, triangles, colours, UV2 and cursor updates are the same as in the general method.
/// </summary>
public unsafe void AddLowQualityMeshDataForFaceWithTexNEGXSWAP(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
{
    int v0 = vertIndex;
    int v1 = vertIndex + 1;
    int vert2 = vertIndex + 2;
    int vert3 = vertIndex + 3;

    float offsetU = 0f, offsetV = 0f, offsetW = 0f, uMaxF = 0f, vMaxF = 0f;
        
    offsetU = (blockPosition.x + cloneXMin) * widthUVRecip;
    offsetV = (blockPosition.y + cloneYMin) * heightUVRecip;
    offsetW = (blockPosition.z + cloneZMin) * depthUVRecip;

    uMaxF = offsetV + heightUVRecip;
    vMaxF = offsetW + depthUVRecip;

    // Same packing: the alpha byte holds boneIndex, plus 128 when alpha is above 0.9, wrapping for
    // a boneIndex of 128 or more.
    if (alpha <= 0.9f)
    {
        voxelColour.a = boneIndex;
    }
    else
    {
        voxelColour.a = (byte)(boneIndex + 128);
    }

    // v3 is updated one component at a time, so each corner relies on the values left by the one
    // before. The four writes give (x, y, z+1), (x, y+1, z+1), (x, y+1, z), (x, y, z). Reordering
    // these steps changes the corners.
    v3.x = xOffset + blockPosition.x * blockSize;
    v3.y = yOffset + blockPosition.y * blockSize;
    v3.z = zOffset + (blockPosition.z + 1) * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;
    v3.y = yOffset + (blockPosition.y + 1) * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;
    v3.z = zOffset + blockPosition.z * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;
    v3.y = yOffset + blockPosition.y * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;

    // flip these two swap - Z and Y
    offsetV = blockPosition.z * depthUVRecip;
    // As in the general swap path, these fractions use blockPosition without the clone minimum.
    offsetW = blockPosition.y * heightUVRecip;
    uMaxF = offsetV + depthUVRecip;
    vMaxF = offsetW + heightUVRecip;

    // The Z bounds map through uvArray[4].y and .w, and the Y bounds through .x and .z. After
    // this, offsetV and uMaxF hold Z, while offsetW and vMaxF hold Y.
    offsetV = uvArray[4].y + uvArray[4].w * offsetV;
    offsetW = uvArray[4].x + uvArray[4].z * offsetW;
    uMaxF = uvArray[4].y + uvArray[4].w * uMaxF;
    vMaxF = uvArray[4].x + uvArray[4].z * vMaxF;

    // v2 is also updated incrementally. The resulting pairs are (lower Y, upper Z), (upper Y,
    // upper Z), (upper Y, lower Z), (lower Y, lower Z), matching the corners above.
    v2.x = faceNormal + offsetW;
    v2.y = uMaxF;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;
    v2.x = faceNormal + vMaxF;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;
    v2.y = offsetV;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;
    v2.x = faceNormal + offsetW;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;

    // Same fan of two triangles from corner 0, offset by vertexOffset.
    GlobalTriangleList[GlobalTriangleListLength] = v0 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 1] = v1 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 2] = vert2 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 3] = v0 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 4] = vert2 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 5] = vert3 + vertexOffset;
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

    // Advances the shared cursors by one quad, exactly as the general method does.
    vertIndex += 4;
    indexIndex += 6;
}

/// <summary>
/// Emits the left face using the default layout unconditionally: Z on U and Y on V from texture
/// region 4, with the clone minimum included. It does not read faceNormal's value to choose a face
/// or check uvFixes; faceNormal is only added to U. Its positions and UVs match the non-swapped
/// left branch of the general method, and the remaining buffers and cursors are updated the same
/// way.
/// </summary>
public unsafe void AddLowQualityMeshDataForFaceWithTexNEGX(Vector3 blockPosition, int faceNormal, Vector4 faceTangent, Color32 voxelColour, float alpha, byte boneIndex, Vector2 voxelUV2, bool separatePosZTex, int vertexOffset = 0)
{
    int v0 = vertIndex;
    int v1 = vertIndex + 1;
    int vert2 = vertIndex + 2;
    int vert3 = vertIndex + 3;

    float offsetU = 0f, offsetV = 0f, offsetW = 0f, uMaxF = 0f, vMaxF = 0f;
    
    offsetU = (blockPosition.x + cloneXMin) * widthUVRecip;
    offsetV = (blockPosition.y + cloneYMin) * heightUVRecip;
    offsetW = (blockPosition.z + cloneZMin) * depthUVRecip;

    // The names here differ from the general method: uMaxF is the upper Y fraction and vMaxF the
    // upper Z fraction. For example, offsetV 0.5 with heightUVRecip 0.125 gives uMaxF 0.625.
    uMaxF = offsetV + heightUVRecip;
    vMaxF = offsetW + depthUVRecip;

    if (alpha <= 0.9f)
    {
        voxelColour.a = boneIndex;
    }
    else
    {
        voxelColour.a = (byte)(boneIndex + 128);
    }

    // Corners are built incrementally from v3, giving the same four left-face positions as the
    // swapped variant.
    v3.x = xOffset + blockPosition.x * blockSize;
    v3.y = yOffset + blockPosition.y * blockSize;
    v3.z = zOffset + (blockPosition.z + 1) * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;
    v3.y = yOffset + (blockPosition.y + 1) * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;
    v3.z = zOffset + blockPosition.z * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;
    v3.y = yOffset + blockPosition.y * blockSize;
    GlobalVertexList[GlobalVertexListLength] = v3;
    GlobalVertexListLength++;

    // Y bounds map through uvArray[4].y and .w, and Z bounds through .x and .z.
    offsetV = uvArray[4].y + uvArray[4].w * offsetV;
    offsetW = uvArray[4].x + uvArray[4].z * offsetW;
    uMaxF = uvArray[4].y + uvArray[4].w * uMaxF;
    vMaxF = uvArray[4].x + uvArray[4].z * vMaxF;

    // The pairs come out as (upper Z, lower Y), (upper Z, upper Y), (lower Z, upper Y), (lower Z,
    // lower Y). Only the changed component of v2 is rewritten between entries, so the order of
    // these assignments matters.
    v2.x = faceNormal + vMaxF;
    v2.y = offsetV;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;
    v2.y = uMaxF;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;

    v2.x = faceNormal + offsetW;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;
    v2.y = offsetV;
    GlobalUVList[GlobalUVListLength] = v2;
    GlobalUVListLength++;

    // Same two-triangle fan from corner 0, shifted by vertexOffset.
    GlobalTriangleList[GlobalTriangleListLength] = v0 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 1] = v1 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 2] = vert2 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 3] = v0 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 4] = vert2 + vertexOffset;
    GlobalTriangleList[GlobalTriangleListLength + 5] = vert3 + vertexOffset;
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

    // Advances vertIndex and indexIndex so the next appended quad's indices follow this one.
    vertIndex += 4;
    indexIndex += 6;
}
}

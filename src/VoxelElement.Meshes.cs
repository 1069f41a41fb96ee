/*
 * Builds the render mesh for a voxel grid and runs the dissolve and teleporter fades that remove
 * an element. CreateMeshes visits every block and emits a face only where the neighbour is empty
 * or a boundary "plane". It colours faces from palettes, per-block effects and skin settings, and
 * the face helpers append into shared global native lists whose lengths it resets first. AddMesh
 * copies the used parts of those lists into a Unity Mesh, shared per common voxel type while
 * unmodified, then sets up or refreshes a convex MeshCollider. The first clearing call to
 * CreateMeshes only runs Init, so a second call is needed for geometry. The two coroutines swap in
 * a per-element material copy, animate its cutoff or alpha, destroy that copy and usually the
 * GameObject.
 */
using System.Collections;
using Unity.Collections;
using UnityEngine;

public unsafe partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable {

    // we're going to add the data to the mesh data lists and count the number of verts, faces etc
    public int CreateMeshes(bool effectsOnly = false, bool clearLists = true, bool effectsSetInList = false, int vertexOffset = 0, byte boneIndex = 0) {

        // A disabled component builds nothing, and -1 tells the caller that no pass ran at all,
        // which is different from a pass that emitted zero vertices.
        if (!enabled) {
            return -1;
        }

        // An element driven by a combined mesh is forced off the common-type path, so AddMesh will
        // never share or fill a per-type cached mesh for it.
        if (controlledByCombinedMesh) {
            commonVoxelType = -1;
        }


        // Only a clearing call checks initialization. When Init has not run, it runs and the
        // method returns -1 with no geometry, so the caller must call again. A call with
        // clearLists false skips this check entirely.
        if (clearLists && !hasRunInit) {
            Init();
            return -1;
        }

        // An effects-only pass rewrites colours onto existing geometry. It becomes a full rebuild
        // when there is no mesh yet, or when a shared common-type mesh has changed, because
        // AddMesh will then make a fresh Mesh that also needs vertices and triangles.
        if (effectsOnly && clearLists) {
            if (currentMesh == null || (commonVoxelType >= 0 && (modified || effectsApplied || blocksChangedThisFrame || clientChangedBlocksThisFrame))) {
                effectsOnly = false;
            }
        }

        if (clearLists) {

            if (!effectsOnly) {
                // Positions, UVs and triangles are reset only on a full rebuild. An effects-only
                // pass keeps their lengths so AddMesh can skip re-uploading them and rewrite only
                // colours and UV channel 1.
                GlobalVertexListLength = 0;
                GlobalUVListLength = 0;
                GlobalTriangleListLength = 0;
            }

            // Colour and second-UV data are rebuilt on every clearing pass, effects-only or not,
            // so their lengths always restart at zero.
            GlobalUV2ListLength = 0;
            GlobalColourListLength = 0;

            if (!controlledByCombinedMesh) {
                hasCreatedOwnMesh = true;
            }
        }

        // Captured before the loop because burn selection below treats a first build specially,
        // and the end of the method clears an old mesh only if one existed.
        bool hadMesh = (currentMesh != null);

        Vector3 pos = Vector3.zero;

        // Neighbour slots are 0:+x, 1:-x, 2:+y, 3:-y, 4:+z, 5:-z. Each slot holds the neighbour's
        // block type, with 0 meaning empty and 255 meaning plane.
        ushort[] surroundMap = new ushort[6];
        // Blocks are stored x-major, so index = x*height*depth + y*depth + z. For example, with
        // height 3 and depth 2, heightTimesDepth is 6 and block (1,2,1) sits at 6+4+1 = 11.
        heightTimesDepth = height * depth;

        // vertIndex is what this method returns, and effects-only writes are offset by it, so it
        // must start at zero for each pass.
        vertIndex = 0;
        indexIndex = 0;

        // Clones skip this step and keep whatever reciprocals are already set on them.
        if (!isClone) {
            widthUVRecip = 1f / width;
            heightUVRecip = 1f / height;
            depthUVRecip = 1f / depth;
        }

        // Superhot colouring applies only to elements not on the common-type mesh path.
        bool superhot = (commonVoxelType < 0 && SuperhotMaterials.DoSuperhot);

        for (int x = 0; x < width; x++) {
            
            // Two edge tests are kept for each axis. The local flags mark the edge of this grid.
            // The clone flags mark where the coordinate, shifted by cloneXMin, reaches the full
            // extent given by originalWidth.
            bool xOnMin = (x == 0);
            bool xOnMax = (x == width - 1);
            bool xOnCloneMin = (x + cloneXMin == 0);
            bool xOnCloneMax = (x + cloneXMin == originalWidth - 1);
            for (int z = 0; z < depth; z++) {
                
                // Same pair of edge tests along z, using cloneZMin and originalDepth.
                bool zOnMin = (z == 0);
                bool zOnMax = (z == depth - 1);
                bool zOnCloneMin = (z + cloneZMin == 0);
                bool zOnCloneMax = (z + cloneZMin == originalDepth - 1);
                // pos.y is filled in only when a block actually emits faces, since pos is read
                // only by the face helpers.
                pos.x = x;
                pos.y = 0;
                pos.z = z;
                

                for (int y = 0; y < height; y++) {
                    
                    // Same pair of edge tests along y, using cloneYMin and originalHeight.
                    bool yOnMin = (y == 0);
                    bool yOnMax = (y == height - 1);
                    bool yOnCloneMin = (y + cloneYMin == 0);
                    bool yOnCloneMax = (y + cloneYMin == originalHeight - 1);

                    // Example: x=1, y=2, z=1 with height 3 and depth 2 gives 1*6 + 2*2 + 1 = 11.
                    int blockIndex = x * heightTimesDepth + y * depth + z;
                    byte blockType = blocks[blockIndex];

                    // 0: empty
                    // 255: planes

                    // sort out empty surround blocks

                    if (xOnCloneMax) {
                        // The clone-extent edge is checked first and counts as a plane (255). A
                        // local edge that is not on that extent counts as empty (0). Example:
                        // cloneXMin 2, width 3, originalWidth 5 gives a plane at x=2, because 2+2
                        // = 4, while x=0 gives empty, because 0+2 ≠ 0.
                        surroundMap[0] = 255;
                    } else if (xOnMax) {
                        surroundMap[0] = 0;
                    } else {
                        // One step in +x is a whole y-z slab, so the neighbour is heightTimesDepth
                        // entries further along.
                        surroundMap[0] = blocks[blockIndex + heightTimesDepth];
                    }

                    if (xOnCloneMin) {
                        surroundMap[1] = 255;
                    } else if (xOnMin) {
                        surroundMap[1] = 0;
                    } else {
                        // One step in -x is a whole slab back, so the neighbour is
                        // heightTimesDepth entries earlier.
                        surroundMap[1] = blocks[blockIndex - heightTimesDepth];
                    }

                    if (yOnCloneMax) {
                        surroundMap[2] = 255;
                    } else if (yOnMax) {
                        surroundMap[2] = 0;
                    } else {
                        // One step in +y skips one z row of length depth.
                        surroundMap[2] = blocks[blockIndex + depth];
                    }

                    if (yOnCloneMin) {
                        surroundMap[3] = 255;
                    } else if (yOnMin) {
                        surroundMap[3] = 0;
                    } else {
                        // One step in -y is one z row of length depth back.
                        surroundMap[3] = blocks[blockIndex - depth];
                    }

                    if (zOnCloneMax) {
                        surroundMap[4] = 255;
                    } else if (zOnMax) {
                        surroundMap[4] = 0;
                    } else {
                        // z is the innermost index, so the +z neighbour is the very next entry.
                        surroundMap[4] = blocks[blockIndex + 1];
                    }

                    if (zOnCloneMin) {
                        surroundMap[5] = 255;
                    } else if (zOnMin) {
                        surroundMap[5] = 0;
                    } else {
                        // The -z neighbour is the entry just before.
                        surroundMap[5] = blocks[blockIndex - 1];
                    }

                    // Only solid blocks emit faces. Both 0 (empty) and 255 (plane) are skipped,
                    // even though they still serve as neighbours.
                    if (blockType != 0 && blockType != 255) {

                        // A plane neighbour later decides whether a face gets the skin colour and
                        // a textured UV helper.
                        bool isPlaneOnRight = (surroundMap[0] == 255);
                        bool isPlaneOnLeft = (surroundMap[1] == 255);
                        bool isPlaneOnTop = (surroundMap[2] == 255);
                        bool isPlaneOnBottom = (surroundMap[3] == 255);
                        bool isPlaneOnBack = (surroundMap[4] == 255);
                        bool isPlaneOnFront = (surroundMap[5] == 255);

                        // A plane neighbour counts as empty, so a face is still drawn against it.
                        // A face between two solid blocks is never emitted.
                        bool isEmptyOnRight = isPlaneOnRight || surroundMap[0] == 0;
                        bool isEmptyOnLeft = isPlaneOnLeft || surroundMap[1] == 0;
                        bool isEmptyOnTop = isPlaneOnTop || surroundMap[2] == 0;
                        bool isEmptyOnBottom = isPlaneOnBottom || surroundMap[3] == 0;
                        bool isEmptyOnBack = isPlaneOnBack || surroundMap[4] == 0;
                        bool isEmptyOnFront = isPlaneOnFront || surroundMap[5] == 0;

                        // A fully enclosed block skips all colour work and burn selection. The
                        // bitwise | gives the same result as || here, because every flag is
                        // already computed.
                        if (
                            isEmptyOnRight | isEmptyOnLeft | isEmptyOnTop | isEmptyOnBottom | isEmptyOnFront | isEmptyOnBack
                        )
                        {

                            pos.y = y;
                            // Seeding from the coordinates gives a block the same random value on
                            // every rebuild, so colours don't flicker. Example: (1,2,3) seeds 4846
                            // + 1626 + 765 = 7237. This reseeds Unity's global Random state.
                            UnityEngine.Random.InitState(x * 4846 + y * 813 + z * 255);
                            float randomValue = UnityEngine.Random.value;
                            // randomValue and randomValueInv always add up to 1, so they act as lerp
                            // weights between the min and max colours.
                            float randomValueInv = 1f - randomValue;
                            // Block types start at 1 because 0 is empty, so every per-type table
                            // is read at blockType-1.
                            byte paletteIndex = blockTypeIndexMap[blockType - 1];

                            // Effects: colours and texture combination:
                            bool isDifferentEffectColour = blockEffects[blockIndex] != 0;
                            // An effect index of 0 means the block has no effect, so effect
                            // colours and spec values are read only for nonzero entries.
                            byte effIndex = 0;
                            float effectAlpha = 0f;
                            if (isDifferentEffectColour) {
                                effIndex = blockEffects[blockIndex];
                                Color effectColourMin = effectColoursMin[effIndex];
                                Color effectColourMax = effectColoursMax[effIndex];
                                // Each effect channel is lerped between its min and max. Example:
                                // min 0.2, max 0.6, randomValue 0.25 gives 0.2*0.75 + 0.6*0.25 =
                                // 0.3.
                                randEffectColour.r = effectColourMin.r * randomValueInv + effectColourMax.r * randomValue;
                                randEffectColour.g = effectColourMin.g * randomValueInv + effectColourMax.g * randomValue;
                                randEffectColour.b = effectColourMin.b * randomValueInv + effectColourMax.b * randomValue;
                                // The effect's lerped alpha is kept in effectAlpha for the skin
                                // mix. The later blend reads randEffectColour.a instead, which
                                // this method does not write.
                                effectAlpha = effectColourMin.a * randomValueInv + effectColourMax.a * randomValue;
                            }

                            // random colour for skin texture:
                            bool shouldApplySkinColour = (!superhot && hasSkin && !noSkinOnThis && (blockTypeInfo[blockType - 1] & 16) != 16 && (!noSkinBones || (blockTypeInfo[blockType - 1] & 2) != 2));
                            // Skin applies when not superhot, hasSkin is set and noSkinOnThis is
                            // clear. It also needs bit 16 of the type's info clear, and, when
                            // noSkinBones is set, bit 2 clear too. The textured flag is consulted
                            // again later to pick the face helper.
                            if (shouldApplySkinColour && !textured) {
                                if (effIndex == 0) {
                                    // With no effect, the skin colour is plain white.
                                    blockSkinColour.r = 255;
                                    blockSkinColour.g = 255;
                                    blockSkinColour.b = 255;
                                }
                                else {
                                    // effectAlphaInv runs from 0.9 to 1.0 as effectAlpha goes from
                                    // 0 to 1, and the rest is white. Example: effectAlpha 0.5
                                    // gives inv 0.95 and white 0.05, so an effect red of 0.4
                                    // becomes 0.05 + 0.38 = 0.43 before byte conversion.
                                    float effectAlphaInv = 0.9f + effectAlpha * 0.1f;
                                    float whiteAmount = 1f - effectAlphaInv;
                                    blockSkinColour.r = JALVIRIOCompression.Float01ToByteFast(whiteAmount + randEffectColour.r * effectAlphaInv);
                                    blockSkinColour.g = JALVIRIOCompression.Float01ToByteFast(whiteAmount + randEffectColour.g * effectAlphaInv);
                                    blockSkinColour.b = JALVIRIOCompression.Float01ToByteFast(whiteAmount + randEffectColour.b * effectAlphaInv);
                                }
                            }
                            else if (shouldApplySkinColour && textured) {
                                // Same white default as the untextured branch.
                                if (effIndex == 0) {
                                    blockSkinColour.r = 255;
                                    blockSkinColour.g = 255;
                                    blockSkinColour.b = 255;
                                }
                                else {
                                    // Same white-plus-effect mix as the untextured branch. The
                                    // result feeds the textured UV helpers below.
                                    float effectAlphaInv = 0.9f + effectAlpha * 0.1f;
                                    float whiteAmount = 1f - effectAlphaInv;
                                    blockSkinColour.r = JALVIRIOCompression.Float01ToByteFast(whiteAmount + randEffectColour.r * effectAlphaInv);
                                    blockSkinColour.g = JALVIRIOCompression.Float01ToByteFast(whiteAmount + randEffectColour.g * effectAlphaInv);
                                    blockSkinColour.b = JALVIRIOCompression.Float01ToByteFast(whiteAmount + randEffectColour.b * effectAlphaInv);
                                }
                            }

                            // determine block color:
                            bool nonRandomColours = (blockTypeInfo[blockType - 1] & 32) == 32;
                            // Superhot overrides everything. Without superhot, bit 32 of the
                            // type's info selects a per-block random colour lerped from min and
                            // max, and otherwise the fixed palette colour is used.
                            if (superhot) {
                                thisBlockColour = SuperhotMaterials.SuperhotVoxelColour;
                            } else if (!nonRandomColours) {
                                // separate function where we always grab lists at a specified index:
                                if (palette == lastUsedPalette) {
                                    // Cache hit: consecutive blocks of the same type and palette
                                    // reuse the last colour. These lastUsed fields live outside
                                    // this call, so the cache carries over between passes.
                                    if (blockType == lastUsedBlockType) {
                                        thisBlockColour = lastUsedBlockColour;
                                    }
                                    else {
                                        // Same palette but a new type: read the colour from the
                                        // cached palette array and refresh the type cache.
                                        thisBlockColour = lastUsedPaletteColours[blockType - 1];
                                        lastUsedBlockType = blockType;
                                        lastUsedBlockColour = thisBlockColour;
                                    }
                                }
                                else {
                                    // The palette changed, so the palette's colour array is
                                    // fetched again and every cache field is refreshed.
                                    lastUsedPaletteColours = VoxelElementManager.ColourPalettes[palette];
                                    thisBlockColour = lastUsedPaletteColours[blockType - 1];
                                    lastUsedPalette = palette;
                                    lastUsedBlockType = blockType;
                                    lastUsedBlockColour = thisBlockColour;
                                }
                            } else {
                                Color minColour = blockTypeMinColor[paletteIndex];
                                Color maxColour = blockTypeMaxColor[paletteIndex];
                                // Adding 0.5 before the byte cast rounds to the nearest value.
                                // Example: 0.5*255 = 127.5, plus 0.5, truncates to 128.
                                thisBlockColour.r = (byte)((minColour.r * randomValueInv + maxColour.r * randomValue) * 255.0f + 0.5f);
                                thisBlockColour.g = (byte)((minColour.g * randomValueInv + maxColour.g * randomValue) * 255.0f + 0.5f);
                                thisBlockColour.b = (byte)((minColour.b * randomValueInv + maxColour.b * randomValue) * 255.0f + 0.5f);
                                thisBlockColour.a = (byte)((minColour.a * randomValueInv + maxColour.a * randomValue) * 255.0f + 0.5f);
                            }
                            // combine colours:
                            // tint with colourTint so we can make mushrooms darker with paint while preserving variation:
                            if (!superhot && hasColourTint) {
                                // The tint multiplies each channel through float Color and
                                // converts back to bytes. A per-block random colour keeps its
                                // variation relative to neighbours.
                                thisBlockColour = (Color32)((Color)thisBlockColour * colourTint);
                            }
                            if (isDifferentEffectColour)
                            {
                                // Blend the block colour with the effect colour as current*(1-a) +
                                // effect*a, keeping the block's own alpha. Example: current r 200,
                                // effect r 0.2, a 0.5 gives (0.784*0.5 + 0.1)*255 + 0.5, which is
                                // about 126.
                                Color32 currentColour = thisBlockColour;
                                float effA = randEffectColour.a;
                                float effAInv = 1f - effA;
                                thisBlockColour.r = (byte)((currentColour.r * Inv255 * effAInv + randEffectColour.r * effA) * 255f + 0.5f);
                                thisBlockColour.g = (byte)((currentColour.g * Inv255 * effAInv + randEffectColour.g * effA) * 255f + 0.5f);
                                thisBlockColour.b = (byte)((currentColour.b * Inv255 * effAInv + randEffectColour.b * effA) * 255f + 0.5f);
                                thisBlockColour.a = currentColour.a;
                            }

                            // Specular/gloss comes from the effect table when an effect is set,
                            // and otherwise from the block type's palette entry.
                            Vector2 specGloss = isDifferentEffectColour ? effectSpecGloss[effIndex] : specSmoothness[paletteIndex];

                            // we'll add all the block faces here and if any of them are exposed we'll
                            // add the block data to the mesh
                            if (effectsOnly) {
                                // effectsOnly: this is used to apply effects to voxels actively being dissolved - effectsSetInList lets us write
                                // directly to the lists at certain offsets

                                if (isEmptyOnRight) {
                                    // Each exposed face writes colour data at
                                    // vertexOffset+vertIndex. Skin colour is used only for faces
                                    // against a plane, and block colour for all other exposed
                                    // faces.
                                    if (isPlaneOnRight && shouldApplySkinColour) {
                                        AddLowQualityMeshDataEffectsOnly(blockSkinColour, blockSkinColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    } else {
                                        AddLowQualityMeshDataEffectsOnly(thisBlockColour, thisBlockColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    }
                                }
                                if (isEmptyOnLeft) {
                                    if (isPlaneOnLeft && shouldApplySkinColour) {
                                        AddLowQualityMeshDataEffectsOnly(blockSkinColour, blockSkinColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    } else {
                                        AddLowQualityMeshDataEffectsOnly(thisBlockColour, thisBlockColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    }
                                }
                                if (isEmptyOnTop) {
                                    if (isPlaneOnTop && shouldApplySkinColour) {
                                        AddLowQualityMeshDataEffectsOnly(blockSkinColour, blockSkinColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    } else {
                                        AddLowQualityMeshDataEffectsOnly(thisBlockColour, thisBlockColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    }
                                }
                                if (isEmptyOnBottom) {
                                    if (isPlaneOnBottom && shouldApplySkinColour) {
                                        // The last flag is true only for a bottom plane face when
                                        // zUp, textured and secondTexture are all set. The back
                                        // face below uses the same rule with !zUp.
                                        AddLowQualityMeshDataEffectsOnly(blockSkinColour, blockSkinColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, zUp && textured && secondTexture);
                                    } else {
                                        AddLowQualityMeshDataEffectsOnly(thisBlockColour, thisBlockColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    }
                                }
                                if (isEmptyOnBack) {
                                    if (isPlaneOnBack && shouldApplySkinColour) {
                                        // Back-face counterpart of the bottom rule: the flag is
                                        // true only when zUp is false, with textured and
                                        // secondTexture both set.
                                        AddLowQualityMeshDataEffectsOnly(blockSkinColour, blockSkinColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, !zUp && textured && secondTexture);
                                    } else {
                                        AddLowQualityMeshDataEffectsOnly(thisBlockColour, thisBlockColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    }
                                }
                                if (isEmptyOnFront) {
                                    if (isPlaneOnFront && shouldApplySkinColour) {
                                        AddLowQualityMeshDataEffectsOnly(blockSkinColour, blockSkinColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    } else {
                                        AddLowQualityMeshDataEffectsOnly(thisBlockColour, thisBlockColour.a, boneIndex, specGloss, effectsSetInList, vertexOffset + vertIndex, false);
                                    }
                                }
                            } else {
                                // A full build picks a helper per face. Textured skin faces on
                                // planes use direction-specific UV helpers, chosen by zUp and the
                                // uvFixes swap flags. Untextured skin faces use the plain helper
                                // with skin colour, and every other exposed face uses block
                                // colour.
                                if (isEmptyOnRight) {
                                    if (isPlaneOnRight && shouldApplySkinColour && textured) {
                                        // Only the ±x faces test zUp here, while the y and z faces
                                        // test zUpTex.
                                        if (!zUp) {
                                            if (uvFixes.swapPosX) {
                                                AddLowQualityMeshDataForFaceWithTexPOSXSWAP(pos, BlockMath.IVec3Right, BlockMath.FaceTangentLeft, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                            else {
                                                AddLowQualityMeshDataForFaceWithTexPOSX(pos, BlockMath.IVec3Right, BlockMath.FaceTangentLeft, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                        } else {
                                            // The only zUp call passing !zUpTex; every other zUp
                                            // call passes false.
                                            AddLowQualityMeshDataForFaceWithTexZUp(pos, BlockMath.IVec3Right, BlockMath.FaceTangentLeft, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, !zUpTex, vertexOffset);
                                        }
                                    } else if (isPlaneOnRight && shouldApplySkinColour) {
                                        // A plane face on an untextured skin still gets the skin
                                        // colour, but through the plain helper with no special
                                        // UVs.
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Right, BlockMath.FaceTangentLeft, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, vertexOffset);
                                    } else {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Right, BlockMath.FaceTangentLeft, thisBlockColour, thisBlockColour.a, boneIndex, specGloss, vertexOffset);
                                    }
                                }
                                if (isEmptyOnLeft) {
                                    if (isPlaneOnLeft && shouldApplySkinColour && textured) {
                                        if (!zUp) {
                                            // The swap flag in uvFixes picks the alternate -x UV
                                            // helper.
                                            if (uvFixes.swapNegX) {
                                                AddLowQualityMeshDataForFaceWithTexNEGXSWAP(pos, BlockMath.IVec3Left, BlockMath.FaceTangentRight, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                            else {
                                                AddLowQualityMeshDataForFaceWithTexNEGX(pos, BlockMath.IVec3Left, BlockMath.FaceTangentRight, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                        }
                                        else {
                                            AddLowQualityMeshDataForFaceWithTexZUp(pos, BlockMath.IVec3Left, BlockMath.FaceTangentRight, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, false, vertexOffset);
                                        }
                                    } else if (isPlaneOnLeft && shouldApplySkinColour) {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Left, BlockMath.FaceTangentRight, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, vertexOffset);
                                    } else {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Left, BlockMath.FaceTangentRight, thisBlockColour, thisBlockColour.a, boneIndex, specGloss, vertexOffset);
                                    }
                                }
                                if (isEmptyOnTop) {
                                    if (isPlaneOnTop && shouldApplySkinColour && textured) {
                                        // Top faces choose between the ZUp helper and the +y
                                        // helpers by zUpTex, not zUp.
                                        if (!zUpTex) {
                                            if (uvFixes.swapPosY) {
                                                AddLowQualityMeshDataForFaceWithTexPOSYSWAP(pos, BlockMath.IVec3Up, BlockMath.FaceTangentDown, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                            else {
                                                AddLowQualityMeshDataForFaceWithTexPOSY(pos, BlockMath.IVec3Up, BlockMath.FaceTangentDown, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                        }
                                        else {
                                            AddLowQualityMeshDataForFaceWithTexZUp(pos, BlockMath.IVec3Up, BlockMath.FaceTangentDown, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, false, vertexOffset);
                                        }
                                    } else if (isPlaneOnTop && shouldApplySkinColour) {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Up, BlockMath.FaceTangentDown, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, vertexOffset);
                                    } else {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Up, BlockMath.FaceTangentDown, thisBlockColour, thisBlockColour.a, boneIndex, specGloss, vertexOffset);
                                    }
                                }
                                if (isEmptyOnBottom) {
                                    if (isPlaneOnBottom && shouldApplySkinColour && textured) {
                                        // Bottom faces follow the same zUpTex rule as the top.
                                        if (!zUpTex) {
                                            if (uvFixes.swapNegY) {
                                                AddLowQualityMeshDataForFaceWithTexNEGYSWAP(pos, BlockMath.IVec3Down, BlockMath.FaceTangentUp, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                            else {
                                                AddLowQualityMeshDataForFaceWithTexNEGY(pos, BlockMath.IVec3Down, BlockMath.FaceTangentUp, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                        }
                                        else {
                                            AddLowQualityMeshDataForFaceWithTexZUp(pos, BlockMath.IVec3Down, BlockMath.FaceTangentUp, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, false, vertexOffset);
                                        }
                                    } else if (isPlaneOnBottom && shouldApplySkinColour) {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Down, BlockMath.FaceTangentUp, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, vertexOffset);
                                    } else {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Down, BlockMath.FaceTangentUp, thisBlockColour, thisBlockColour.a, boneIndex, specGloss, vertexOffset);
                                    }
                                }
                                if (isEmptyOnBack) {
                                    if (isPlaneOnBack && shouldApplySkinColour && textured) {
                                        // Back (+z) faces follow the same zUpTex rule.
                                        if (!zUpTex) {
                                            if (uvFixes.swapPosZ) {
                                                AddLowQualityMeshDataForFaceWithTexPOSZSWAP(pos, BlockMath.IVec3Forward, BlockMath.FaceTangentBack, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                            else {
                                                AddLowQualityMeshDataForFaceWithTexPOSZ(pos, BlockMath.IVec3Forward, BlockMath.FaceTangentBack, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                        } else {
                                            AddLowQualityMeshDataForFaceWithTexZUp(pos, BlockMath.IVec3Forward, BlockMath.FaceTangentBack, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, false, vertexOffset);
                                        }
                                    } else if (isPlaneOnBack && shouldApplySkinColour) {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Forward, BlockMath.FaceTangentBack, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, vertexOffset);
                                    } else {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Forward, BlockMath.FaceTangentBack, thisBlockColour, thisBlockColour.a, boneIndex, specGloss, vertexOffset);
                                    }
                                }
                                if (isEmptyOnFront) {
                                    if (isPlaneOnFront && shouldApplySkinColour && textured) {
                                        // Front (-z) faces follow the same zUpTex rule.
                                        if (!zUpTex) {
                                            if (uvFixes.swapNegZ) {
                                                AddLowQualityMeshDataForFaceWithTexNEGZSWAP(pos, BlockMath.IVec3Back, BlockMath.FaceTangentForward, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                            else {
                                                AddLowQualityMeshDataForFaceWithTexNEGZ(pos, BlockMath.IVec3Back, BlockMath.FaceTangentForward, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, vertexOffset);
                                            }
                                        } else {
                                            AddLowQualityMeshDataForFaceWithTexZUp(pos, BlockMath.IVec3Back, BlockMath.FaceTangentForward, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, secondTexture, false, vertexOffset);
                                        }
                                    } else if (isPlaneOnFront && shouldApplySkinColour) {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Back, BlockMath.FaceTangentForward, blockSkinColour, blockSkinColour.a, boneIndex, specGloss, vertexOffset);
                                    } else {
                                        AddLowQualityMeshDataForFace(pos, BlockMath.IVec3Back, BlockMath.FaceTangentForward, thisBlockColour, thisBlockColour.a, boneIndex, specGloss, vertexOffset);
                                    }
                                }
                            }

                            // burnable blocks: we need to know which blocks we have burned on since this voxelelement was dissolved:
                            if (onFire || !hadMesh) {
                                if (effIndex != 4) {
                                    if (numBurnVoxelsPicked < MaxPickedBurnVoxels) {
                                        // While on fire, each later exposed block also has a 5%
                                        // chance to replace the choice and be queued in
                                        // burnNextIndices, up to MaxPickedBurnVoxels. When not on
                                        // fire, only the initial pick happens.
                                        if (burnableBlockIndex < 0 || (onFire && JALVIRIORandom.Random01Value() < 0.05f)) {
                                            burnableBlockIndex = blockIndex;
                                            if (onFire) {
                                                burnNextIndices[numBurnVoxelsPicked] = blockIndex;
                                                numBurnVoxelsPicked++;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        // Only a clearing call uploads. A call with clearLists false just appends to lists the
        // caller will upload itself. If nothing was emitted but a mesh existed, the old mesh is
        // cleared.
        if (clearLists) {
            if (vertIndex > 0) {
                AddMesh(effectsOnly);
            }
            else if (hadMesh) {
                ClearMesh(true);
            }
        }
        // AddMesh resets vertIndex to 0, so after an upload this returns 0. A nonzero count comes
        // back only when nothing was uploaded.
        return vertIndex;
    }
    
    /// <summary>
    /// Turns the filled global lists into currentMesh, choosing between a shared per-type mesh and
    /// a private one, then assigns the filter and handles the collider.
    /// </summary>
    private void AddMesh(bool effectsOnly = false) {

        // commonVoxelType can be set to -1 below, so the incoming value is kept for the index
        // checks.
        int commonVoxelTypeCache = commonVoxelType;
        // re marks reuse of an already filled shared mesh, in which case no data is uploaded.
        bool re = false;

        bool hadMesh = (currentMesh != null);

        bool wasNewMesh = false;
        if (!hadMesh) {
            // An unmodified common-type element shares one Mesh per type. The first element of a
            // type creates and registers that mesh and fills it below, and later elements just
            // point at it.
            if (commonVoxelTypeCache >= 0 && !modified && !effectsApplied) {
                if (!CommonVoxelTypeMeshesCreated[commonVoxelTypeCache] || CommonVoxelTypeMeshes[commonVoxelTypeCache] == null) {
                    currentMesh = new Mesh();
                    currentMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                    CommonVoxelTypeMeshes[commonVoxelTypeCache] = currentMesh;
                    CommonVoxelTypeMeshesCreated[commonVoxelTypeCache] = true;
                }
                else {
                    currentMesh = CommonVoxelTypeMeshes[commonVoxelTypeCache];
                    re = true;
                }
            }
            else {
                // A modified or effected element leaves the shared path for good and gets its own
                // Mesh.
                commonVoxelType = -1;
                currentMesh = new Mesh();
                currentMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            }
        }
        else {
            // A shared mesh must not be overwritten with this element's changes, so the element
            // detaches onto a new private Mesh. wasNewMesh makes the filter pick it up.
            if (commonVoxelTypeCache >= 0 && (modified || effectsApplied || blocksChangedThisFrame || clientChangedBlocksThisFrame)) {
                commonVoxelType = -1;
                currentMesh = new Mesh();
                wasNewMesh = true;
                currentMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            }
            else {
                if (!effectsOnly) {
                    // A full rebuild empties the mesh first, without keeping the vertex layout. An
                    // effects-only pass keeps its geometry and only overwrites colours and UV
                    // channel 1.
                    currentMesh.Clear(false);
                }
            }
        }

        if (!re) {
            if (!effectsOnly) {
                // Marks the mesh for frequent updates, since these meshes are rebuilt as blocks
                // change.
                currentMesh.MarkDynamic();
                // take the used part of the native arrays to set the mesh with:
                var vertexList = PartialArray(NAGlobalVertexList, 0, GlobalVertexListLength);
                var uvList = PartialArray(NAGlobalUVList, 0, GlobalUVListLength);
                currentMesh.SetVertices(vertexList);
                currentMesh.SetUVs(0, uvList);
                var triangleList = PartialArray(NAGlobalTriangleList, 0, GlobalTriangleListLength);
                // Triangles are copied into a managed array for the SetTriangles call on submesh
                // 0.
                currentMesh.SetTriangles(triangleList.ToArray(), 0);
            }

            // Colours and UV channel 1 are written on every non-shared upload, which is all an
            // effects-only pass changes.
            var vertexColoursList = PartialArray(NAGlobalColourList, 0, GlobalColourListLength);
            var uv2List = PartialArray(NAGlobalUV2List, 0, GlobalUV2ListLength);
            currentMesh.SetColors(vertexColoursList);
            currentMesh.SetUVs(1, uv2List);
        }

        // The filter is reassigned only when the Mesh object changed; refilled meshes are already
        // referenced.
        if (!hadMesh || wasNewMesh) {
            if (thisMeshFilter) {
                thisMeshFilter.sharedMesh = currentMesh;
            }
        }

        if (!effectsOnly && !hasSetupMeshCollider) {
            // Total cell count; nearly full elements skip the mesh collider.
            int numBlocksInThisVoxelElement = width * heightTimesDepth;
            // isClone is set to true on 'temp' indestructible clones used for entity and human heads
            bool skipCollisionMesh = (!onlyBones && (controlledByCombinedMesh || (isClone && numActiveBlocks > MaxActiveBlocksForMeshCollider) || numActiveBlocks >= numBlocksInThisVoxelElement - 6));
            if (!skipCollisionMesh) {
                if (inPlayerRange) {
                    UpdateCollisionMesh();
                }
                else {
                    // Out of player range, the collider build is deferred with a flag instead of
                    // being done now.
                    requiresCollisionMeshUpdate = true;
                }
            }
        } else if (!effectsOnly && hasSetupMeshCollider && inPlayerRange && Mathf.Abs(numBlocksWhenLastUpdatedMeshCollider - numActiveBlocks) > 4) {
            // Toggling convex off and on makes the existing collider rebuild from the updated
            // mesh. This runs only when the active block count has moved by more than 4 since the
            // last update.
            thisMeshCollider.convex = false;
            thisMeshCollider.convex = true;
            numBlocksWhenLastUpdatedMeshCollider = numActiveBlocks;
        }

        // Counters restart so the next CreateMeshes pass begins with empty list positions.
        vertIndex = 0;
        indexIndex = 0;
    }

    /// <summary>
    /// Returns a view over part of a native array; the data is shared rather than copied.
    /// </summary>
    public static NativeArray<T> PartialArray<T>(NativeArray<T> origArray, int start, int length) where T : struct {
        return origArray.GetSubArray(start, length);
    }

    /// <summary>
    /// Gives the element a convex MeshCollider built from currentMesh. Any box collider is removed,
    /// and an existing MeshCollider is reused before a new one is added.
    /// </summary>
    void UpdateCollisionMesh() {
        if (!thisMeshCollider) {
            if (thisBoxCollider) {
                Destroy(thisBoxCollider);
            }
            thisMeshCollider = gameObject.GetComponent< MeshCollider >();
            if (!thisMeshCollider) {
                thisMeshCollider = gameObject.AddComponent< MeshCollider >();
            }
        }

        // Clearing the pending flag here means a deferred update is not repeated.
        hasSetupMeshCollider = true;
        requiresCollisionMeshUpdate = false;
        // When fixRotationPreCollisionMesh is set, rotation is reset to identity before the
        // collider takes the mesh, but only on a live element with a transform.
        if (fixRotationPreCollisionMesh && !destroyed && thisTransform != null) {
            thisTransform.rotation = Quaternion.identity;
        }

        if (thisMeshCollider) {
            thisMeshCollider.sharedMesh = currentMesh;
            // The collider is always left convex.
            if (!thisMeshCollider.convex) {
                thisMeshCollider.convex = true;
            }
        }

        // Baseline for the more-than-4-blocks check in AddMesh.
        numBlocksWhenLastUpdatedMeshCollider = numActiveBlocks;
    }

    /// <summary>
    /// Dissolves this voxel element and destroys it
    /// </summary>
    public void DissolveAndDestroy() {
        // The whole dissolve runs as a coroutine on this component.
        StartCoroutine(DissolveAndDestroyRoutine());
    }

    IEnumerator DissolveAndDestroyRoutine() {
        // People values are located in combined meshes:
        if (controlledByCombinedMesh) {
            if (characterBase && controllingCombinedMesh) {
                controllingCombinedMesh.DissolveAndDestroy();
            }
            yield break;
        }
        // Without a renderer nothing happens, and the GameObject is not destroyed.
        if (thisMeshRenderer) {
            // The element is listed in VoxelElementsDissolving for the duration of both phases.
            VoxelElementsDissolving.Add(this);
            // working on the Material during gameplay creates a whole new material asset each time
            // - not good!! (because of the way voxelelement is set up currently, it works on the
            // material per VE)
            int cutoutID = Shader.PropertyToID(String_Cutoff);
            Material[] materials = new Material[2];
            materials[0] = thisMeshRenderer.sharedMaterial;
            // working on the Material during gameplay creates a whole new material asset each time - not good!! (because of the way voxelelement is set up currently, it works on the material per VE)
            dissolveMat = new Material(EntityManager.Instance.ressurectDissolveMaterial);
            materials[1] = dissolveMat;
            thisMeshRenderer.sharedMaterials = materials;

            float t = 0f;
            // Phase one: the original material plus a dissolve overlay, with cutoff going 1→0 over
            // about 1.33 s (1/0.75). The clamp ends exactly at t = 1.
            while (t < 1f) {
                t += Time.deltaTime * 0.75f;
                t = t > 1f ? 1f : t;
                dissolveMat.SetFloat(cutoutID, 1f - t);
                yield return null;
            }
            // Phase two keeps only the dissolve material and runs cutoff 0→1 over another 1.33 s,
            // about 2.67 s in all.
            thisMeshRenderer.sharedMaterials = new[] { dissolveMat };
            t = 0f;
            while (t < 1f) {
                t += Time.deltaTime * 0.75f;
                t = t > 1f ? 1f : t;
                dissolveMat.SetFloat(cutoutID, t);
                yield return null;
            }
            VoxelElementsDissolving.Remove(this);

            if (dissolveMat != null) {
                // The copied material is destroyed right away before the GameObject is destroyed.
                DestroyImmediate(dissolveMat);
                dissolveMat = null;
            }

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Plays the teleporter fade and destroys this voxel element
    /// </summary>
    [ContextMenu("TeleporterFadeAndDestroy")]
    public void TeleporterFadeAndDestroy() {
        // Guards against a second call starting another destroy.
        if (hasStartedTeleporterDestroy) {
            return;
        }
        hasStartedTeleporterDestroy = true;
        // Passes true so the fade routine will destroy the object when it ends.
        TeleporterFade(true);
    }

    public IEnumerator TeleporterFadeAndDestroyDelayed() {
        // Waits two frames before starting the destroy fade.
        yield return null;
        yield return null;
        TeleporterFadeAndDestroy();
    }

    /// <summary>
    /// Plays the teleporter fade
    /// </summary>
    public void TeleporterFade(bool forceDestroy = false) {
        // Only one fade routine runs at a time, so a second call is ignored; a destroy asked
        // meanwhile is done when the running fade ends.
        if (!runningTeleporterFade) {
            StartCoroutine(TeleporterFadeRoutine(1f, forceDestroy));
        }
    }

    IEnumerator TeleporterFadeRoutine(float speed, bool forceDestroy = false) {
        // Set before anything else, so a TeleporterFade call during any yield below is ignored.
        runningTeleporterFade = true;
        if (thisMeshRenderer) {
            // changes to the material should not be saved back to the material... 
            // we now account for the fact you might die (and get up) during the fade in / out

            bool startedDead = IsDead;

            // Kept so an element that started alive can get its material back at the end.
            Material originalMaterial = thisMeshRenderer.sharedMaterial;
            Material[] materials = new Material[2];
            materials[0] = thisMeshRenderer.sharedMaterial;

            // A per-element copy of the fade material, added as a second material slot over the
            // original.
            teleporterFadeMaterial = new Material(EntityManager.Instance.teleporterFadeMaterial);
            materials[1] = teleporterFadeMaterial;
            thisMeshRenderer.sharedMaterials = materials;

            // The overlay starts fully transparent.
            Color colour = teleporterFadeMaterial.color;
            colour.a = 0f;
            teleporterFadeMaterial.color = colour;

            float t = 0f;
            // Phase one eases the overlay alpha in as t², over 2 s at speed 1. Example: t = 0.5
            // gives alpha 0.25. An element that started alive stops early if it dies.
            while (t < 1f && (startedDead || !IsDead)) {
                t += Time.deltaTime * 0.5f * speed;
                t = t > 1f ? 1f : t;
                colour.a = t * t;
                // If the fade material was destroyed elsewhere, the routine aborts and clears the
                // running flag.
                if (teleporterFadeMaterial == null) {
                    runningTeleporterFade = false;
                    yield break;
                }
                teleporterFadeMaterial.color = colour;
                yield return null;
            }

            // Phases two and three run only if phase one was not cut short by a death.
            if (startedDead || !IsDead) {

                // A missing material or renderer aborts the routine here.
                if (teleporterFadeMaterial == null || thisMeshRenderer == null) {
                    runningTeleporterFade = false;
                    yield break;
                }
                // From here the fade material alone draws the element.
                thisMeshRenderer.sharedMaterial = teleporterFadeMaterial;

                int cutoutID = Shader.PropertyToID(String_Cutoff);

                t = 0f;
                // Phase two runs the cutoff 0→1 over 2.5 s at speed 1.
                while (t < 1f && (startedDead || !IsDead)) {
                    t += Time.deltaTime * 0.4f * speed;
                    t = t > 1f ? 1f : t;
                    if (teleporterFadeMaterial == null) {
                        runningTeleporterFade = false;
                        yield break;
                    }
                    teleporterFadeMaterial.SetFloat(cutoutID, t);
                    yield return null;
                }

                t = 0f;
                // Phase three only waits about a third of a second and changes nothing.
                while (t < 1f && (startedDead || !IsDead)) {
                    t += Time.deltaTime * 3.0f * speed;
                    yield return null;
                }
            }

            // The object is destroyed if destruction was forced or a teleporter destroy began
            // during the fade. Otherwise an element that started alive gets its original material
            // back, even if it died mid-fade, and one that started dead is destroyed.
            if (forceDestroy || hasStartedTeleporterDestroy) {
                Destroy(gameObject);
            }
            else if (!startedDead) {
                thisMeshRenderer.sharedMaterial = originalMaterial;
            }
            else {
                Destroy(gameObject);
            }

            if (teleporterFadeMaterial != null) {
                // The per-element fade material is destroyed in every outcome that reaches this
                // point.
                DestroyImmediate(teleporterFadeMaterial);
                teleporterFadeMaterial = null;
            }

        }
        // Also reached without a renderer, so the flag never stays set after a finished or skipped
        // fade.
        runningTeleporterFade = false;
    }

}

/*
 * Splits a voxel object's block grid into separately connected groups and turns them into clones,
 * keeps them in this object, or clears them, and it also bulk-sets block data, block-type info and
 * effects. Blocks live in an unmanaged byte array indexed as x * heightTimesDepth + y * depth + z,
 * and the values 0 and 255 both count as inactive. BuildChunkList labels the groups and maps each
 * connection to the group that holds its base blocks. SeparateChunks or ClearChunkBlockForRegen
 * then reads the shared BlockGroups, ConnectionGroups and NumSeparateGroups state and resets it
 * afterwards, so the two must run as a pair. The debug context-menu actions edit blocks directly
 * and then rescan connections and rebuild meshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;
using TNet;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
  /// <summary>
  /// Takes ownership of newBlocks: it copies blocksArrayLength bytes into blocks and then frees the
  /// buffer, so callers must not touch the pointer afterwards. It does not set modified; the
  /// callers in this class set it themselves.
  /// </summary>
  public unsafe void SetBlocks(byte* newBlocks)
  {
    Unmanaged.CopyMemory(blocks, newBlocks, (ulong)blocksArrayLength);
    Unmanaged.Free(newBlocks, blocksArrayLength);
    newBlocks = null;

    // For the selected outer-check set, the listed indices are forced to 255 so they stay inactive
    // whatever the copied data held.
    if (outerVoxelCheckIndex >= 0)
    {
      int length = BlockEmptyOuterIndices[outerVoxelCheckIndex].Length;
      for (int i = 0; i < length; i++)
      {
        blocks[BlockEmptyOuterIndices[outerVoxelCheckIndex][i]] = 255;
      }
    }

    //Work out numActiveBlocks
    numActiveBlocks = 0;
    // Recounts from scratch because the copied data replaces every block, so the old count no
    // longer applies.
    int max = blocksArrayLength;
    for (int i = 0; i < max; i++)
    {
      byte blockType = blocks[i];
      if (blockType == 0 || blockType == 255)
        continue;
      numActiveBlocks++;
    }

    // Regeneration only starts on the single-player or host side, and never while it is already
    // running.
    if (canRegenerate && !isRegenerating && NetworkManager.IsSinglePlayerOrHost)
    {
      StartRegeneration();
    }

    lastChangeWasRegen = false;
    skipRegenForFrame = true;
  }

  /// <summary>
  /// Marks the mesh for rebuilding so the new effect byte shows. The index is not range-checked.
  /// </summary>
  public unsafe void SetBlockEffect(int index, byte blockEffect)
  {
    blockEffects[index] = blockEffect;
    effectsApplied = true;
    modified = true;
    Recreate = true;
    blockEffectsChangedThisFrame = true;
  }

  public unsafe void SetBlockEffects(byte[] newBlockEffects)
  {
    // Copies exactly blocksArrayLength bytes, so newBlockEffects must be at least that long or
    // Marshal.Copy throws.
    System.Runtime.InteropServices.Marshal.Copy(newBlockEffects, 0, (IntPtr)blockEffects, blocksArrayLength);
    effectsApplied = true;
    modified = true;
    Recreate = true;
    blockEffectsChangedThisFrame = true;
  }

  public void SetBlockTypeInfo(VoxelAsset voxelAsset, float strengthMod = 1f)
  {
    // An asset with no block types falls to the else branch, which sets single default entries.
    int len = voxelAsset.blockTypes.Length;
    if (len > 0)
    {
      specSmoothness = new Vector2[len];
      blockTypeMinColor = new Color[len];
      blockTypeMaxColor = new Color[len];
      blockTypeStrengths = new float[len];
      blockTypeDamageAmounts = new float[len];

      for (int i = 0; i < len; i++)
      {
        var voxBlock = voxelAsset.blockTypes[i];
        for (int j = 0; j < voxBlock.colours.Length; j++)
        {
          // Packs the block type's flags into one byte, bit 0 for not visible through bit 7 for
          // blood. For example, a visible type with bone and hasBlood set gives bits 1 and 7,
          // which is 130.
          byte info = 0;
          if (!voxBlock.visible)
            info = (byte)(info | (1 << 0));
          if (voxBlock.bone)
            info = (byte)(info | (1 << 1));
          if (voxBlock.brain)
            info = (byte)(info | (1 << 2));
          if (voxBlock.hair)
            info = (byte)(info | (1 << 3));
          if (voxBlock.noSkin)
            info = (byte)(info | (1 << 4));
          if (voxBlock.changeColours)
            info = (byte)(info | (1 << 5));
          if (voxBlock.canBruise)
            info = (byte)(info | (1 << 6));
          if (voxBlock.hasBlood)
            info = (byte)(info | (1 << 7));

          // Every colour of the type writes to the slot that colourMap gives it, so a later type
          // sharing a colour slot overwrites an earlier one.
          blockTypeInfo[colourMap[voxBlock.colours[j]]] = info;
          blockTypeIndexMap[colourMap[voxBlock.colours[j]]] = (byte)i;
        }
        specSmoothness[i] = new Vector2(voxBlock.specular, voxBlock.smoothness);
        blockTypeMinColor[i] = voxBlock.minColour;
        blockTypeMaxColor[i] = voxBlock.maxColour;
        blockTypeStrengths[i] = voxBlock.strength * strengthMod;
        blockTypeDamageAmounts[i] = voxBlock.damage;
      }
    }
    else
    {
      // This branch leaves blockTypeStrengths, blockTypeDamageAmounts, blockTypeInfo and
      // blockTypeIndexMap as they were.
      specSmoothness = new Vector2[] { VoxelElementManager.DefaultSpecGloss };
      blockTypeMinColor = new Color[] { new Color(0, 0, 0, 1) };
      blockTypeMaxColor = new Color[] { new Color(1, 1, 1, 1) };
    }
  }

  /// <summary>
  /// Recomputes hasParent and numChildren from live connections, skipping null, removed or dangling
  /// ones.
  /// </summary>
  void ScanConnections()
  {
    hasParent = false;
    numChildren = 0;
    for (int i = 0; i < numConnections; i++)
    {
      if (connections[i] == null || connections[i].removed || connections[i].other == null)
        continue;
      if (connections[i].otherIsParent)
      {
        // A second parent is logged but still counted, so hasParent stays true.
        if (hasParent)
        {
          Debug.LogError("Multiple parents aren't allowed for voxel objects");
        }
        hasParent = true;
      }
      else
      {
        numChildren++;
      }
    }
  }

  [ContextMenu("Destroy Middle Width Blocks")]
  public unsafe void DestroyMiddleWidthBlocks()
  {
    if (!Application.isPlaying)
      return;

    for (int b = 0; b < height; b++)
    {
      for (int d = 0; d < depth; d++)
      {
        // Removes the slice at x = width / 2. For example, if heightTimesDepth were 15 and depth
        // 5, with width 4 the block at y = 1, z = 3 has index 2 * 15 + 5 + 3 = 38.
        int i = ((width / 2) * heightTimesDepth) + (b * depth) + d;
        if (blocks[i] == 0 || blocks[i] == 255)
          continue;

        // Only active blocks lower the count, which keeps numActiveBlocks equal to the number of
        // non-0, non-255 entries.
        numActiveBlocks--;
        blocks[i] = 0;
      }
    }

    ScanConnections();
    CreateMeshes(false, true);
  }

  [ContextMenu("Destroy Middle Height Blocks")]
  public unsafe void DestroyMiddleHeightBlocks()
  {
    if (!Application.isPlaying)
      return;

    for (int w = 0; w < width; w++)
    {
      for (int d = 0; d < depth; d++)
      {
        // Same pattern for the slice at y = height / 2.
        int i = (w * heightTimesDepth) + ((height / 2) * depth) + d;
        if (blocks[i] == 0 || blocks[i] == 255)
          continue;

        numActiveBlocks--;
        blocks[i] = 0;
      }
    }

    ScanConnections();
    CreateMeshes(false, true);
  }

  [ContextMenu("Destroy Middle Depth Blocks")]
  public unsafe void DestroyMiddleDepthBlocks()
  {
    if (!Application.isPlaying)
      return;

    for (int w = 0; w < width; w++)
    {
      for (int b = 0; b < height; b++)
      {
        // Same pattern for the slice at z = depth / 2.
        int i = (w * heightTimesDepth) + (b * depth) + (depth / 2);
        if (blocks[i] == 0 || blocks[i] == 255)
          continue;

        numActiveBlocks--;
        blocks[i] = 0;
      }
    }

    ScanConnections();
    CreateMeshes(false, true);
  }

  [ContextMenu("Destroy Random Blocks")]
  public unsafe void DestroyRandomBlocks()
  {
    if (!Application.isPlaying)
      return;

    // Seeding from the clock gives different picks on each run. At most four blocks go: inactive
    // picks and repeated picks of a block already zeroed are skipped.
    UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
    for (int n = 0; n < 4; n++)
    {
      int i = UnityEngine.Random.Range(0, blocksArrayLength);
      if (blocks[i] == 0 || blocks[i] == 255)
        continue;

      numActiveBlocks--;
      blocks[i] = 0;
    }

    ScanConnections();
    CreateMeshes(false, true);
  }

  [ContextMenu("Destroy Base Blocks")]
  public unsafe void DestroyBaseBlocks()
  {
    if (!Application.isPlaying)
      return;

    for (int n = 0; n < baseBlocks.Length; n++)
    {
      int i = baseBlocks[n];
      if (blocks[i] == 0 || blocks[i] == 255)
        continue;

      numActiveBlocks--;
      blocks[i] = 0;
    }

    ScanConnections();
    CreateMeshes(false, true);
  }

  /// <summary>
  /// Recurses depth-first through child connections, so the deepest elements are cleared before
  /// their ancestors. Parent links and transform-child links are not followed.
  /// </summary>
  public void ClearAllBlocksInChildren()
  {
    for (int i = 0; i < numConnections; i++)
    {
      Connection connection = connections[i];
      if (connection != null && !connection.removed && !connection.otherIsTransformChild && !connection.otherIsParent)
      {
        VoxelElement ve;
        if (GetVoxelElementFromGameObject(connection.other.gameObject, out ve))
        {
          ve.ClearAllBlocksInChildren();

          ClearAllBlocksAndHide(ve);
        }
      }
    }
  }

  public void ClearAllBlocksAndHide(VoxelElement ve)
  {
    // Skipping when the count is zero avoids ClearAllBlocks setting flags and starting
    // regeneration or severing for nothing.
    if (ve.numActiveBlocks > 0)
      ve.ClearAllBlocks();

    if (ve.thisMeshRenderer)
      ve.thisMeshRenderer.enabled = false;
    ve.hidingRenderer = true;

    // Only a networked, regenerating original tells the other peers, through the RFC that runs
    // SyncClearAllBlocksAndHide on their copies.
    if (NetworkManager.IsMultiplayer && ve.canRegenerate && !ve.isClone && ve.tnObject)
      NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, ve.tnObject, PTTRNet.RFC_RegenClearBlocksAndHide);//SyncClearAllBlocksAndHide;

  }

  [RFC(64), Beebyte.Obfuscator.SkipRenameAttribute]
  public void SyncClearAllBlocksAndHide()
  {
    VoxelElement ve = this;
    if (ve.numActiveBlocks > 0)
      ve.ClearAllBlocks();

    if (ve.thisMeshRenderer)
      ve.thisMeshRenderer.enabled = false;
    ve.hidingRenderer = true;
  }

  [ContextMenu("Clear All Blocks")]
  public unsafe void ClearAllBlocks()
  {
    // Trusts the counter: if numActiveBlocks is already zero, blocks still holding 255 are left
    // untouched.
    if (numActiveBlocks <= 0)
      return;

    int l = blocksArrayLength;
    for (int i = 0; i < l; i++)
    {
      // Zeroes 255 entries as well, not only active ones.
      blocks[i] = 0;
    }

    numActiveBlocks = 0;
    modified = true;
    // Sets Recreate only when it is not already pending.
    if (!recreate)
      Recreate = true;
    blocksChangedThisFrame = true;
    lastChangeWasRegen = false;
    skipRegenForFrame = true;

    // An object that can regenerate starts regrowing on the host side; otherwise, or on a client,
    // it severs.
    if (canRegenerate && !isRegenerating && NetworkManager.IsSinglePlayerOrHost)
    {
      StartRegeneration();
    }
    else
      Sever();
  }

  public void RemoveBaseBlocksAndConnections(float delay = 0f)
  {
    if (!Application.isPlaying)
      return;

    // Clients never start this; the host or single player runs it and sends it on to the others.
    if (NetworkManager.IsMultiplayerAndNotHost)
      return;

    if (delay > 0)
    {
      StartCoroutine(DoRemoveBaseBlocksAndConnectionsRoutine(delay));
    }
    else
    {
      // Clones and objects without a network object run the removal locally only.
      if (!isClone && tnObject)
      {
        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_RemoveBaseBlocksAndConnections, (byte)0);//DoRemoveBaseBlocksAndConnections(byte);
      }
      DoRemoveBaseBlocksAndConnections();
    }
  }

  /// <summary>
  /// The byte argument matches the one sent with the message and is not read. Emptying baseBlocks,
  /// the connection arrays and the mask means later BuildChunkList calls find no base blocks, so no
  /// group is bound to a connection.
  /// </summary>
  protected unsafe void DoRemoveBaseBlocksAndConnections(byte data = 0)
  {
    if (!Application.isPlaying || destroyed)
      return;

    baseBlocks = new int[0];
    baseBlocksConnections = new int[0];
    connections = new Connection[0];
    numConnections = 0;
    if (baseBlockMaskArrayLength >= 0)
      Unmanaged.ClearMemory(baseBlockMask, baseBlockMaskArrayLength);
  }

  protected IEnumerator DoRemoveBaseBlocksAndConnectionsRoutine(float delay = 0f)
  {
    // The isPlaying check happens before the wait; the destroyed check inside
    // DoRemoveBaseBlocksAndConnections covers an object destroyed during the delay.
    if (!Application.isPlaying)
      yield break;
    yield return new WaitForSeconds(delay);

    if (!isClone && tnObject)
    {
      NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_RemoveBaseBlocksAndConnections, (byte)0);//DoRemoveBaseBlocksAndConnections(byte);
    }
    DoRemoveBaseBlocksAndConnections();
  }

  [ContextMenu("Destroy Base Block 0")]
  public void DestroyBaseBlock0()
  {
    if (!Application.isPlaying)
      return;

    // Needs baseBlocks to have at least one entry.
    SetBlock(baseBlocks[0], 0);
  }

  [ContextMenu("Destroy Base Block 1")]
  public void DestroyBaseBlock1()
  {
    if (!Application.isPlaying)
      return;

    // Needs baseBlocks to have at least two entries.
    SetBlock(baseBlocks[1], 0);
  }

  [ContextMenu("Destroy Connection 0 Blocks")]
  public void DestroyConnection0()
  {
    if (!Application.isPlaying)
      return;

    // Destroys every base block whose connection index is 0, which cuts that connection's anchor.
    for (int i = 0; i < baseBlocksConnections.Length; i++)
    {
      if (baseBlocksConnections[i] == 0)
        SetBlock(baseBlocks[i], 0);
    }
  }

  [ContextMenu("Destroy Connection 1 Blocks")]
  public void DestroyConnection1()
  {
    if (!Application.isPlaying)
      return;

    for (int i = 0; i < baseBlocksConnections.Length; i++)
    {
      if (baseBlocksConnections[i] == 1)
        SetBlock(baseBlocks[i], 0);
    }
  }

  [ContextMenu("Rebind Animator")]
  public void RebindAnimator()
  {
    if (enemy)
      enemy.RebindAnimator();
  }

  [ContextMenu("Set NonZero Blocks To 1")]
  public unsafe void SetNonZeroBlocksTo1()
  {
    // Collapses every active block to type 1 and leaves 0 and 255 as they are. Meshes are not
    // rebuilt here.
    for (int i = 0; i < blocksArrayLength; i++)
    {
      if (blocks[i] != 0 && blocks[i] != 255)
        blocks[i] = 1;
    }
  }

  [ContextMenu("Set All Blocks To Hair")]
  public unsafe void SetAllBlocksToHair()
  {
    for (int i = 0; i < blocksArrayLength; i++)
    {
      // 0b_1000 is bit 3, the hair flag in SetBlockTypeInfo's packing, and it clears all other
      // flags for that slot.
      if (blocks[i] != 0 && blocks[i] != 255)
        blockTypeInfo[blocks[i] - 1] = 0b_1000;
    }
  }

  [ContextMenu("Set Default Mapping For Blocks")]
  public unsafe void SetDefaultMappingForBlocks()
  {
    for (int i = 0; i < blocksArrayLength; i++)
    {
      if (blocks[i] != 0 && blocks[i] != 255)
        blockTypeIndexMap[blocks[i] - 1] = 0;
    }
  }

  [ContextMenu("Separate Chunks")]
  public void SeparateChunks()
  {
    SeparateChunks(true, false, false);
  }

  /// <summary>
  /// noSync stays as passed only on a multiplayer host; single player and clients force it true.
  /// </summary>
  public unsafe void SeparateChunks(bool buildChunkList = true, bool noSync = false, bool immediateBuildChunks = false)
  {
    if (NetworkManager.IsSinglePlayer || NetworkManager.IsMultiplayerAndNotHost)
      noSync = true;

    if (buildChunkList) BuildChunkList();

    if (NumSeparateGroups > 0)
    {
      // Without regeneration, groups become clones or stay in this object; regenerating objects
      // instead keep the parent group and clear the rest.
      if (!canRegenerate)
      {
        bool removedConnection = false;
        bool hasParent = this.hasParent;
        bool destroySelf = !hasParent;
        bool breakOff = false;
        Transform thisTransform = transform;
        int connectionCount = numConnections;

        for (int i = 0; i < numConnections; i++)
        {
          // A null group means none of the connection's base blocks survived, so the connection is
          // removed. Losing the parent link this way makes this object break off.
          if (ConnectionGroups[i] == null)
          {
            connectionCount--;
            if (!connections[i].removed && connections[i].otherIsParent)
              breakOff = true;

            // The world position and rotation are saved and restored around RemoveConnection so
            // the object stays where it was.
            Vector3 savedPosition = thisTransform.position;
            Quaternion savedRotation = thisTransform.rotation;
            if (RemoveConnection(i))
              removedConnection = true;

            thisTransform.position = savedPosition;
            thisTransform.rotation = savedRotation;
          }
        }

        byte* newBlocks = null;
        int numClones = 0;

        for (int k = 0; k < NumSeparateGroups; k++)
        {
          bool cloneContainsParent = false;
          BlockChunk bc = BlockGroups[k];

          int numConnectionFromClone = 0;
          for (int i = 0; i < numConnections; i++)
          {
            if (ConnectionGroups[i] == bc)
            {
              if (connections[i].otherIsParent)
                cloneContainsParent = true;
              // ConnectionCache collects the indices of the connections anchored in this group,
              // which are passed to Clone.
              ConnectionCache[numConnectionFromClone] = i;
              numConnectionFromClone++;
            }
          }

          // Splits off a clone only when there are several groups, the group does not hold the
          // parent link, and it is not a character base that owns every connection.
          if (NumSeparateGroups > 1 && !cloneContainsParent && (!characterBase || numConnectionFromClone != numConnections))
          {
            // A group with no connections is cloned only if it passes the size limits;
            // customMinCloneSize below zero turns that limit off. Smaller groups are still counted
            // below and are dropped, not kept.
            if (numConnectionFromClone > 0 || ((customMinCloneSize < 0 || bc.numBlocks > customMinCloneSize) && bc.numBlocks >= (AllowSmallChunks ? MinChunkSizeSmall : MinChunkSize)))
            {
              VoxelElement ve = Clone(ConnectionCache, numConnectionFromClone, bc, true, ref removedConnection, immediateBuildChunks);
              NewClones.Add(ve);
              ve.CreateMeshes(false, true);
            }

            if (numConnectionFromClone > 0)
            {
              if (bodyPart && bodyPart.enemy)
                Sever();
            }

            numClones++;
          }
          else
          {
            if (!breakOff)
            {
              // destroySelf being true keeps this object alive, with only this group's blocks;
              // false leads to the Destroy call below.
              destroySelf = true;

              //Create new blocks array
              newBlocks = (byte*)Unmanaged.NewAndInit(blocksArrayLength, 1, 4);
              //Add the blocks from the group
              for (int i = 0; i < bc.numBlocks; i++)
              {
                // Copies only the group's blocks into a zeroed buffer, so the other groups vanish
                // from this object.
                newBlocks[bc.blocks[i]] = blocks[bc.blocks[i]];
              }
            }
            else
            {
              VoxelElement ve = Clone(ConnectionCache, numConnectionFromClone, bc, true, ref removedConnection, immediateBuildChunks);
              ve.CreateMeshes(false, true);
              NewClones.Add(ve);
              numClones++;

              // The attached blood effect moves to the clone that broke off, so it is not
              // destroyed with this object.
              if (attachedBloodWouldEffect)
              {
                attachedBloodWouldEffect.transform.SetParent(ve.transform, true);
                attachedBloodWouldEffect = null;
              }
            }
          }
        }
        // When every group was cloned or dropped, nothing is left for this object, so it is
        // destroyed.
        if (numClones == NumSeparateGroups)
          destroySelf = false;

        if (!destroySelf)
        {
          destroyed = true;
          enabled = false;
          if (attachedBloodWouldEffect)
            Destroy(attachedBloodWouldEffect.gameObject);
          // Destroy runs with an epsilon delay, while destroyed and enabled are set at once so
          // this object stops acting this frame.
          Destroy(gameObject, Mathf.Epsilon);
        }
        else if (newBlocks != null)
        {
          SetBlocks(newBlocks);
          newBlocks = null;
          modified = true;
          if (!controlledByCombinedMesh)
            CreateMeshes(false, true);
          else if (controllingCombinedMesh)
            controllingCombinedMesh.UpdateMesh(combinedMeshIndex, false);

          // A character base that had connections and now has none severs and gets its own
          // physics.
          if (connectionCount == 0 && characterBase && hadConnections)
          {
            Sever();
            AddPhysics(false);
          }
        }
        if (removedConnection && enemy)
          enemy.RebindAnimator();


        //Reset connection groups array        
        BlockGroupsArrayLength = 0;
        NumSeparateGroups = 0;
        // Clears the shared group state so the next BuildChunkList and separate pass starts clean.
        for (int i = 0; i < numConnections; i++)
        {
          ConnectionGroups[i] = null;
        }
      }
      else
      {
        ClearChunkBlockForRegen(noSync, immediateBuildChunks);
      }
    }
    else
    {
      // No groups means no active blocks were left.
      if (canRegenerate)
      {
        ClearChunkBlockForRegen(noSync, immediateBuildChunks);
      }
      else
      {
        noSync = false;
        if (numActiveBlocks > 0)
          ClearAllBlocks();

        if (!controlledByCombinedMesh)
          CreateMeshes(false, true);
        else
          controllingCombinedMesh.UpdateMesh(combinedMeshIndex, false);

        // With no blocks left, every live connection is dropped.
        for (int i = 0; i < numConnections; i++)
        {
          if (connections[i].removed)
            continue;
          RemoveConnection(i);
        }
      }
    }
  }

  /// <summary>
  /// Regenerating objects never clone. Any connected element whose anchor group is gone, or that
  /// hangs off a group not holding the parent, is cleared and hidden with its own children. Only
  /// the group holding the parent link is kept.
  /// </summary>
  public unsafe void ClearChunkBlockForRegen(bool noSync = false, bool immediateBuildChunks = false)
  {
    for (int i = 0; i < numConnections; i++)
    {
      if (ConnectionGroups[i] == null && !connections[i].otherIsParent && !connections[i].otherIsTransformChild)
      {
        VoxelElement ve;
        // The result of the lookup is not checked before ve is used.
        GetVoxelElementFromGameObject(connections[i].other.gameObject, out ve);
        ClearAllBlocksAndHide(ve);
        ve.ClearAllBlocksInChildren();
      }
    }

    byte* newBlocks = null;

    if (NumSeparateGroups > 0)
    {
      for (int k = 0; k < NumSeparateGroups; k++)
      {
        bool cloneContainsParent = false;
        BlockChunk bc = BlockGroups[k];
        int numConnectionFromClone = 0;
        for (int i = 0; i < numConnections; i++)
        {
          if (ConnectionGroups[i] == bc)
          {
            if (connections[i].otherIsParent)
              cloneContainsParent = true;
            ConnectionCache[numConnectionFromClone] = i;
            numConnectionFromClone++;
          }
        }

        for (int i = 0; i < numConnections; i++)
        {
          if (ConnectionGroups[i] == bc && !connections[i].otherIsParent && !connections[i].otherIsTransformChild && !cloneContainsParent)
          {
            VoxelElement ve;
            GetVoxelElementFromGameObject(connections[i].other.gameObject, out ve);
            ClearAllBlocksAndHide(ve);
            ve.ClearAllBlocksInChildren();
          }
        }

        // Only the group linked to the parent survives in this object's blocks.
        if (cloneContainsParent)
        {
          //Create new blocks array
          newBlocks = (byte*)Unmanaged.NewAndInit(blocksArrayLength, 1, 4);
          //Add the blocks from the group
          for (int i = 0; i < bc.numBlocks; i++)
          {
            newBlocks[bc.blocks[i]] = blocks[bc.blocks[i]];
          }
        }
      }
      if (newBlocks != null)
      {
        SetBlocks(newBlocks);
        newBlocks = null;
        modified = true;
        CreateMeshes(false, true);
      }
      else
      {
        // When no group holds the parent, this object is emptied, which starts regeneration when
        // allowed.
        ClearAllBlocks();
        modified = true;
        CreateMeshes(false, true);
      }

      //Reset connection groups array        
      BlockGroupsArrayLength = 0;
      NumSeparateGroups = 0;
      for (int i = 0; i < numConnections; i++)
      {
        ConnectionGroups[i] = null;
      }
    }
    else
    {
      noSync = false;

      // With no groups, every child element, but not the parent or transform children, is hidden.
      for (int i = 0; i < numConnections; i++)
      {
        if (connections[i].otherIsParent || connections[i].otherIsTransformChild)
          continue;
        VoxelElement ve;
        GetVoxelElementFromGameObject(connections[i].other.gameObject, out ve);
        ClearAllBlocksAndHide(ve);
      }
      CreateMeshes(false, true);
    }
  }


  bool PreCheckBuildChunkList()
  {
    return true;
  }

  public bool RequiresModifiedReset()
  {
    return false;
  }

  public void ResetModifiedBlockBounds()
  {
    // Sentinels: min starts above and max below any index, so the first modified block sets both
    // bounds.
    minXModifiedBlock = 1000000;
    maxXModifiedBlock = -1;
    minYModifiedBlock = 1000000;
    maxYModifiedBlock = -1;
    minZModifiedBlock = 1000000;
    maxZModifiedBlock = -1;
    awaitingModifiedReset = false;
  }

  /// <summary>
  /// Labels face-connected groups in one pass in x, y, z order. Each active block looks only at its
  /// lower x, y and z neighbours, which have already been visited. GroupsBlocksAreIn stores the
  /// group index plus 1, with 0 meaning no group yet.
  /// </summary>
  unsafe void BuildChunkList()
  {
    if (NetworkManager.IsMultiplayerAndHost)
      NetObjectManager.ClearNewObjects();

    int BlockGroupsCount = 0;
    int numSeparateGroups = 0;
    // Resyncs the count with the array, which DoRemoveBaseBlocksAndConnections may have replaced.
    numConnections = connections.Length;
    for (int i = 0; i < numConnections; i++)
    {
      ConnectionGroups[i] = null;
      ConnectionGroupsNotNull[i] = false;
    }

    int _width = width;
    int _height = height;
    int _depth = depth;
    Unmanaged.ClearMemory(GroupsBlocksAreIn, 220000);
    Array.Clear(BlockGroupsUtilised, 0, MaxBlockGroupsArrayLength);
    BlockGroupsArrayLength = 0;

    for (int x = 0; x < _width; ++x)
    {
      bool x0 = x > 0;
      for (int y = 0; y < _height; ++y)
      {
        bool y0 = y > 0;
        for (int z = 0; z < _depth; ++z)
        {
          bool z0 = z > 0;
          int blockIndex = x * heightTimesDepth + y * depth + z;
          if (blocks[blockIndex] != 0 && blocks[blockIndex] != 255)
          {
            bool isBaseBlock = false;
            // The base-block mask holds one bit per block: block 19, for example, tests bit 3
            // (mask 8) of byte 2.
            byte mask = (byte)(1 << (blockIndex % 8));
            int baseBlockIndex = -1;
            if ((mask & baseBlockMask[blockIndex / 8]) == mask)
            {
              isBaseBlock = true;
              baseBlockIndex = BaseBlockIndex(blockIndex);
            }

            // Only the first BlockGroupsCount flags are reset, because only those slots can be set
            // by the neighbour checks.
            for (int j = 0; j < BlockGroupsCount; j++)
            {
              touchingGroup[j] = false;
            }

            int lowX = blockIndex - heightTimesDepth;
            int lowY = blockIndex - depth;
            int lowZ = blockIndex - 1;

            int numTouchingGroups = 0;
            if (x0 && GroupsBlocksAreIn[lowX] > 0)
            {
              int grp = GroupsBlocksAreIn[lowX] - 1;
              touchingGroup[grp] = true;
              ++numTouchingGroups;
            }
            if (y0 && GroupsBlocksAreIn[lowY] > 0)
            {
              int grp = GroupsBlocksAreIn[lowY] - 1;
              touchingGroup[grp] = true;
              ++numTouchingGroups;
            }
            if (z0 && GroupsBlocksAreIn[lowZ] > 0)
            {
              int grp = GroupsBlocksAreIn[lowZ] - 1;
              touchingGroup[grp] = true;
              ++numTouchingGroups;
            }

            BlockChunk sbc = null;
            bool createNewGroup = true;
            int grpIndex = 0;
            if (numTouchingGroups > 0)
            {
              // The lowest-numbered touching group becomes the target, and every other touching
              // group is merged into it.
              for (int i = 0; i < BlockGroupsCount; i++)
              {
                if (touchingGroup[i])
                {
                  //If there is more than one touching group we need to merge them into one
                  if (createNewGroup)
                  {
                    createNewGroup = false;
                    sbc = BlockGroups[i];
                    grpIndex = i;
                  }
                  else //Merge block arrays into a group we're already creating or have already created
                  {
                    BlockChunk merger = BlockGroups[i];
                    sbc.BlocksAddRange(merger.blocks, merger.numBlocks, merger);
                    for (int j = 0; j < merger.numBlocks; j++)
                    {
                      // Merged blocks are relabelled to the surviving group so later neighbour
                      // lookups find it.
                      GroupsBlocksAreIn[merger.blocks[j]] = grpIndex + 1;
                    }
                    for (int j = 0; j < numConnections; j++)
                    {
                      // Connections anchored in the merged group move to the survivor.
                      if (ConnectionGroups[j] == merger)
                      {
                        ConnectionGroups[j] = sbc;
                        ConnectionGroupsNotNull[j] = true;
                      }
                    }
                    numSeparateGroups--;
                    // The merged slot is marked unused so the compaction below removes it.
                    BlockGroupsUtilised[i] = false;
                  }
                }
              }
            }

            if (createNewGroup)
            {
              sbc = BlockGroups[BlockGroupsArrayLength];
              if (sbc == null)
              {
                sbc = new BlockChunk();
                BlockGroups[BlockGroupsArrayLength] = sbc;
              }

              sbc.Init();

              BlockGroupsUtilised[BlockGroupsArrayLength] = true;
              grpIndex = BlockGroupsArrayLength;
              BlockGroupsArrayLength++;
              // Grows the group arrays by 256 one slot before they fill up, so
              // BlockGroups[BlockGroupsArrayLength] is always in range.
              if (BlockGroupsArrayLength >= MaxBlockGroupsArrayLength - 1)
              {
                MaxBlockGroupsArrayLength += 1 << 8;
                Array.Resize(ref BlockGroups, MaxBlockGroupsArrayLength);
                Array.Resize(ref touchingGroup, MaxBlockGroupsArrayLength);
                Array.Resize(ref BlockGroupsUtilised, MaxBlockGroupsArrayLength);
              }
              BlockGroupsCount++;
              numSeparateGroups++;
            }

            sbc.BlocksAdd(blockIndex, x, y, z);
            GroupsBlocksAreIn[blockIndex] = grpIndex + 1;
            if (isBaseBlock)
            {
              int con = baseBlocksConnections[baseBlockIndex];
              // A connection is bound to the group of the first of its base blocks that is
              // visited. Later base blocks do not rebind it, but merges carry it along.
              if (!ConnectionGroupsNotNull[con])
              {
                ConnectionGroups[con] = sbc;
                ConnectionGroupsNotNull[con] = true;
              }
            }
          }
        }
      }
    }
    //Clean up unused BlockGroups members by sliding them down the array
    if (numSeparateGroups > 0)
    {
      // Moves live groups to the front by swapping, so the first NumSeparateGroups entries of
      // BlockGroups are the real groups. The relabels in GroupsBlocksAreIn are not updated after
      // this.
      int slideDown = 0;
      int max = BlockGroupsCount;
      for (int i = 0; i < max; i++)
      {
        if (BlockGroupsUtilised[i])
        {
          if (slideDown != i)
          {
            BlockChunk t = BlockGroups[slideDown];
            BlockGroups[slideDown] = BlockGroups[i];
            BlockGroups[i] = t;
          }
          slideDown++;
        }
      }
    }
    NumSeparateGroups = numSeparateGroups;
  }
}

/*
 * Splits voxel elements apart when pieces are cut off and keeps the connection graph between
 * elements consistent afterwards. Clone copies one box of blocks into a pooled or new VoxelElement
 * and hands it the listed connections, reliant objects and base blocks. It then points
 * neighbouring elements at the clone, reattaches detached children and gives it physics. The
 * RemoveConnection overloads and ReplaceConnection update both sides of a link. Sever,
 * DoSeverOnChildren and DeleteReliantObjects spread the cut to body parts, neighbours and combined
 * meshes.
 */
using System;
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Builds a severed piece from the blocks of blockChunk inside its inclusive xMin..xMax,
	/// yMin..yMax, zMin..zMax box, so each clone dimension is max minus min plus one. Connections
	/// listed in connectionsInClone move to the clone. disconnectedChildren is only ever set to
	/// true here, never cleared, so callers can OR it across several clones.
	/// </summary>
	public unsafe VoxelElement Clone(int[] connectionsInClone, int numConnectionsInClone, BlockChunk blockChunk, bool noParent, ref bool disconnectedChildren, bool immediateBuildChunks = false)
	{
		Transform ownTransform = base.transform;
		Transform parent = ownTransform.parent;
		int childCount = ownTransform.childCount;
		Transform[] detachedChildren = null;
		Vector3[] detachedLocalPositions = null;
		Quaternion[] detachedLocalRotations = null;
		int xMin = blockChunk.xMin;
		int yMin = blockChunk.yMin;
		int zMin = blockChunk.zMin;
		int xMax = blockChunk.xMax;
		int yMax = blockChunk.yMax;
		int zMax = blockChunk.zMax;
		int cloneWidth = xMax - xMin + 1;
		int cloneHeight = yMax - yMin + 1;
		int cloneDepth = zMax - zMin + 1;
		int cloneHeightTimesDepth = cloneHeight * cloneDepth;
		int[] cloneBaseBlocks;
		int[] cloneBaseBlocksConnections;
		Connection[] cloneConnections;
		int detachedCount = 0;
		bool hasParentConnection = false;
		if (numConnectionsInClone > 0)
		{
			int baseBlockCount = baseBlocks.Length;
			int cloneBaseBlockCount = 0;
			cloneBaseBlocks = new int[numConnectionsInClone];
			cloneBaseBlocksConnections = new int[numConnectionsInClone];
			cloneConnections = new Connection[numConnectionsInClone];
			// The extra four slots leave room for reliant objects beyond the transform children
			// counted here.
			detachedChildren = new Transform[childCount + 4];
			detachedLocalPositions = new Vector3[childCount + 4];
			detachedLocalRotations = new Quaternion[childCount + 4];
			for (int i = 0; i < numConnectionsInClone; i++)
			{
				// Children and reliant objects are parked under this element's parent now and
				// re-parented to the clone once it exists further down.
				Connection connection = connections[connectionsInClone[i]];
				if (!connection.removed)
				{
					if (connection.otherIsParent)
					{
						hasParentConnection = true;
					}
					else if (!connection.otherIsParent && connection.otherIsTransformChild && connection.other)
					{
						Transform childTransform = connection.other.transform;
						detachedChildren[detachedCount] = childTransform;
						detachedLocalPositions[detachedCount] = childTransform.localPosition;
						detachedLocalRotations[detachedCount] = childTransform.localRotation;
						// Detached children keep their captured local position and rotation, which
						// are restored relative to the clone later.
						childTransform.parent = parent;
						detachedCount++;
					}
					int reliantCount = ((connection.connectionReliantGameObjects != null) ? connection.connectionReliantGameObjects.Length : 0);
					for (int j = 0; j < reliantCount; j++)
					{
						GameObject reliantObject = connection.connectionReliantGameObjects[j];
						if (reliantObject)
						{
							// A reliant object drawn through the combined mesh is pulled out of
							// it, and its own renderer is enabled so it stays visible once it
							// moves to the clone.
							if (controlledByCombinedMesh)
							{
								MeshFilter meshFilter = reliantObject.GetComponent<MeshFilter>();
								if (meshFilter)
								{
									controllingCombinedMesh.RemoveMeshFilter(meshFilter);
									MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
									if (meshRenderer)
									{
										meshRenderer.enabled = true;
									}
								}
							}
							Transform reliantTransform = reliantObject.transform;
							detachedChildren[detachedCount] = reliantTransform;
							detachedLocalPositions[detachedCount] = reliantTransform.localPosition;
							detachedLocalRotations[detachedCount] = reliantTransform.localRotation;
							reliantTransform.parent = parent;
							detachedCount++;
						}
					}
					// Each base block owned by this connection is recomputed in clone space and
					// tagged with the clone's connection slot i, not the source index.
					for (int k = 0; k < baseBlockCount; k++)
					{
						if (baseBlocksConnections[k] != connectionsInClone[i])
						{
							continue;
						}
						if (cloneBaseBlockCount >= cloneBaseBlocks.Length)
						{
							// The arrays grow by one slot at a time when a connection owns more
							// base blocks than there are connections.
							Array.Resize(ref cloneBaseBlocks, cloneBaseBlockCount + 1);
							Array.Resize(ref cloneBaseBlocksConnections, cloneBaseBlockCount + 1);
						}
						int baseBlockIndex = baseBlocks[k];
						// Indices are packed as x*heightTimesDepth + y*depth + z. With height 4
						// and depth 5, heightTimesDepth is 20, and index 47 decodes to x 2, y 1, z
						// 2.
						int baseX = (int)(baseBlockIndex / (float)heightTimesDepth);
						int baseY = (int)((baseBlockIndex - baseX * (float)heightTimesDepth) / depth);
						int baseZ = baseBlockIndex - baseX * heightTimesDepth - baseY * depth;
						// Base blocks outside the cut box are dropped, so the clone only anchors
						// on blocks it actually holds.
						if (baseX < xMin || baseX > xMax || baseY < yMin || baseY > yMax || baseZ < zMin || baseZ > zMax)
						{
							continue;
						}
						int localX = baseX - xMin;
						int localY = baseY - yMin;
						int localZ = baseZ - zMin;
						baseBlockIndex = localX * cloneHeightTimesDepth + localY * cloneDepth + localZ;
						cloneBaseBlocks[cloneBaseBlockCount] = baseBlockIndex;
						cloneBaseBlocksConnections[cloneBaseBlockCount] = i;
						cloneBaseBlockCount++;
					}
					cloneConnections[i] = connection;
				}
				else
				{
					// A connection already flagged removed is copied for the clone, so the clone's
					// slot is not shared with the source.
					cloneConnections[i] = connection.Copy();
					connection.removed = true;
				}
			}
		}
		else
		{
			cloneBaseBlocks = new int[0];
			cloneBaseBlocksConnections = new int[0];
			cloneConnections = new Connection[0];
		}
		VoxelElement voxelElement;
		// A pooled element is reused only while the pool holds more than were added last frame. A
		// pooled entry that Unity has since destroyed compares equal to null and is replaced by a
		// fresh instance.
		if (CacheVoxelElementObjectsCount > CacheVoxelElementObjectsAddedLastFrame && CacheVoxelElementObjects.Count > 0)
		{
			CacheVoxelElementObjectsCount--;
			voxelElement = CacheVoxelElementObjects.Dequeue();
			if (voxelElement == null)
			{
				voxelElement = UnityEngine.Object.Instantiate(EntityManager.Instance.voxelElementPrefabMeshCollider).GetComponent<VoxelElement>();
			}
		}
		else
		{
			voxelElement = UnityEngine.Object.Instantiate(EntityManager.Instance.voxelElementPrefabMeshCollider).GetComponent<VoxelElement>();
		}
		int cloneBlockCount = cloneWidth * cloneHeightTimesDepth;
		GetBlocksArray(voxelElement, cloneBlockCount);
		int activeBlocks = 0;
		// Only the blockChunk's own block list is copied, so blocks of this element outside that
		// list stay empty in the clone even if they lie inside the box.
		for (int l = 0; l < blockChunk.numBlocks; l++)
		{
			int blockIndex = blockChunk.blocks[l];
			int blockX = (int)(blockIndex / (float)heightTimesDepth);
			if (blockX < xMin || blockX > xMax)
			{
				continue;
			}
			int blockY = (int)((blockIndex - blockX * (float)heightTimesDepth) / depth);
			if (blockY < yMin || blockY > yMax)
			{
				continue;
			}
			int blockZ = blockIndex - blockX * heightTimesDepth - blockY * depth;
			if (blockZ < zMin || blockZ > zMax)
			{
				continue;
			}
			int cloneX = blockX - xMin;
			int cloneY = blockY - yMin;
			int cloneZ = blockZ - zMin;
			int cloneIndex = cloneX * cloneHeightTimesDepth + cloneY * cloneDepth + cloneZ;
			byte blockType = blocks[blockIndex];
			voxelElement.blocks[cloneIndex] = blockType;
			voxelElement.blockEffects[cloneIndex] = blockEffects[blockIndex];
			// Types 0 and 255 are copied but not counted as active. The active count drives the
			// size thresholds further down.
			switch (blockType)
			{
			default:
				activeBlocks++;
				break;
			case 0:
			case byte.MaxValue:
				break;
			}
		}
		// The clone inherits this element's UV reciprocals, not ones based on its own smaller
		// size, so UVs stay on the source's scale.
		if (!hasCreatedOwnMesh)
		{
			widthUVRecip = 1f / width;
			heightUVRecip = 1f / height;
			depthUVRecip = 1f / depth;
		}
		voxelElement.hasPresetBlockEffects = true;
		voxelElement.numActiveBlocks = activeBlocks;
		voxelElement.baseBlocks = cloneBaseBlocks;
		voxelElement.baseBlocksConnections = cloneBaseBlocksConnections;
		voxelElement.connections = cloneConnections;
		voxelElement.numConnections = cloneConnections.Length;
		voxelElement.width = cloneWidth;
		voxelElement.widthUVRecip = widthUVRecip;
		voxelElement.height = cloneHeight;
		voxelElement.heightUVRecip = heightUVRecip;
		voxelElement.heightTimesDepth = cloneHeight * cloneDepth;
		voxelElement.depth = cloneDepth;
		voxelElement.depthUVRecip = depthUVRecip;
		voxelElement.depthRecip = 1f / cloneDepth;
		voxelElement.widthRecip = 1f / cloneWidth;
		voxelElement.heightRecip = 1f / cloneHeight;
		voxelElement.originalWidth = originalWidth;
		voxelElement.originalHeight = originalHeight;
		voxelElement.originalDepth = originalDepth;
		voxelElement.palette = palette;
		voxelElement.blockSize = blockSize;
		voxelElement.hasSkin = hasSkin;
		voxelElement.textured = textured;
		voxelElement.secondTexture = secondTexture;
		voxelElement.uvFixes = uvFixes;
		voxelElement.uvType = uvType;
		// The offset moves by the cut's minimum corner in world units, so the clone's blocks
		// render where they were in the source. The cloneXMin totals build up across repeated
		// cuts.
		voxelElement.xOffset = xOffset + xMin * blockSize;
		voxelElement.yOffset = yOffset + yMin * blockSize;
		voxelElement.zOffset = zOffset + zMin * blockSize;
		voxelElement.cloneXMin = cloneXMin + xMin;
		voxelElement.cloneYMin = cloneYMin + yMin;
		voxelElement.cloneZMin = cloneZMin + zMin;
		voxelElement.zUp = zUp;
		voxelElement.zUpTex = zUpTex;
		voxelElement.hasColourTint = hasColourTint;
		voxelElement.colourTint = colourTint;
		voxelElement.blockTypeInfo = blockTypeInfo;
		voxelElement.blockTypeIndexMap = blockTypeIndexMap;
		voxelElement.colourMap = colourMap;
		voxelElement.specSmoothness = specSmoothness;
		voxelElement.blockTypeMinColor = blockTypeMinColor;
		voxelElement.blockTypeMaxColor = blockTypeMaxColor;
		voxelElement.onlyBones = onlyBones;
		voxelElement.noSkinBones = noSkinBones;
		voxelElement.isClone = true;
		voxelElement.clearTime = Time.time + ClearAfterTime;
		voxelElement.cloneScale = cloneScale;
		voxelElement.mostRecentHitPoint = mostRecentHitPoint;
		voxelElement.mostRecentHitForce = mostRecentHitForce;
		voxelElement.teleporterFadeOnSeparation = teleporterFadeOnSeparation;
		// Half extents in block units times blockSize. For example, 10 by 4 by 2 blocks at 0.1
		// give 0.5, 0.2 and 0.1. The radius is then sqrt(0.3), about 0.548, before scaling.
		float halfWidth = voxelElement.width * voxelElement.blockSize * 0.5f;
		float halfHeight = voxelElement.height * voxelElement.blockSize * 0.5f;
		float halfDepth = voxelElement.depth * voxelElement.blockSize * 0.5f;
		voxelElement.localSpaceCenter = new Vector3(halfWidth * cloneScale, halfHeight * cloneScale, halfDepth * cloneScale) + new Vector3(voxelElement.xOffset, voxelElement.yOffset, voxelElement.zOffset) * cloneScale;
		voxelElement.radius = Mathf.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight + halfDepth * halfDepth) * cloneScale;
		voxelElement.hwidth = halfWidth * cloneScale;
		voxelElement.hheight = halfHeight * cloneScale;
		voxelElement.hdepth = halfDepth * cloneScale;
		voxelElement.xSPZoneHelper = voxelElement.hwidth + voxelElement.xOffset * cloneScale;
		voxelElement.ySPZoneHelper = voxelElement.hheight + voxelElement.yOffset * cloneScale;
		voxelElement.zSPZoneHelper = voxelElement.hdepth + voxelElement.zOffset * cloneScale;
		// A piece counts as large when any scaled half extent exceeds 0.5.
		voxelElement.isLargeForSPZones = voxelElement.hwidth > 0.5f || voxelElement.hheight > 0.5f || voxelElement.hdepth > 0.5f;
		voxelElement.gameObject.SetActive(true);
		// Larger pieces keep the source's effects: explode chance above 50 active blocks,
		// body-part blood above 40, and explosion blood above 100.
		voxelElement.cloneExplodeChance = ((activeBlocks > 50) ? cloneExplodeChance : 0f);
		voxelElement.cloneBodyPartBlood = cloneBodyPartBlood && activeBlocks > 40;
		voxelElement.cloneBodyPartBloodType = cloneBodyPartBloodType;
		voxelElement.explodeSizeMod = explodeSizeMod;
		voxelElement.severed = true;
		voxelElement.hasAliveEnemy = false;
		voxelElement.enemyIndex = enemyIndex;
		voxelElement.thisSoundType = thisSoundType;
		// Mass scales with the share of blocks taken, clamped between 0.5 and the source mass. A
		// mass of 10 with 200 of 1000 blocks gives 2, and 20 of 1000 gives 0.2, which is raised to
		// 0.5.
		voxelElement.rigbodyMass = Mathf.Clamp(rigbodyMass * (blockChunk.numBlocks / (float)blocksArrayLength), 0.5f, rigbodyMass);
		voxelElement.thisRigidbody.mass = voxelElement.rigbodyMass;
		voxelElement.thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		voxelElement.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
		voxelElement.canDoExplosionBlood = canDoExplosionBlood && activeBlocks > 100;
		if (thisMeshRenderer)
		{
			// For enemies with custom materials, the clone gets the original material when a
			// mapping exists. Otherwise it shares the source's material.
			if (enemy && enemy.hasCustomMaterials)
			{
				if (enemy.GetOriginalMaterialFromCustom(thisMeshRenderer.sharedMaterial) != null)
				{
					voxelElement.thisMeshRenderer.sharedMaterial = enemy.GetOriginalMaterialFromCustom(thisMeshRenderer.sharedMaterial);
				}
				else
				{
					voxelElement.thisMeshRenderer.sharedMaterial = thisMeshRenderer.sharedMaterial;
				}
			}
			else
			{
				voxelElement.thisMeshRenderer.sharedMaterial = thisMeshRenderer.sharedMaterial;
			}
		}
		voxelElement.SetBaseBlocksMask();
		voxelElement.ragdoll = ragdoll;
		Transform cloneTransform = voxelElement.transform;
		// With a parent the clone copies the local pose. Without one it copies the world pose and
		// is left wherever the pooled or new object's transform was parented.
		if (!noParent)
		{
			cloneTransform.parent = parent;
			cloneTransform.localPosition = ownTransform.localPosition;
			cloneTransform.localRotation = ownTransform.localRotation;
		}
		else
		{
			cloneTransform.position = ownTransform.position;
			cloneTransform.rotation = ownTransform.rotation;
		}
		cloneTransform.localScale = new Vector3(cloneScale, cloneScale, cloneScale);
		// This is the same as cloneConnections.Length in both branches above.
		voxelElement.numConnections = numConnectionsInClone;
		if (numConnectionsInClone > 0)
		{
			voxelElement.hadConnections = true;
			for (int m = 0; m < numConnectionsInClone; m++)
			{
				Connection otherConnection = connections[connectionsInClone[m]];
				// Only sibling links, meaning neither parent nor transform child, are handed over.
				// Each neighbour is severed, and its link to this transform is redirected to the
				// clone.
				if (!otherConnection.removed && !otherConnection.otherIsParent && !otherConnection.otherIsTransformChild && otherConnection.other)
				{
					if (ragdoll && !otherConnection.dontRagdollSever)
					{
						ragdoll.SeverRagdollFromPoint(otherConnection.other, true);
					}
					VoxelElement otherElement = null;
					if (VoxelElementsMap.TryGetValue(otherConnection.other.gameObject, out otherElement))
					{
						otherElement.Sever();
						otherElement.ReplaceConnection(ownTransform, cloneTransform);
					}
				}
			}
			for (int n = 0; n < detachedCount; n++)
			{
				Transform child = detachedChildren[n];
				if (child != null)
				{
					bool reattachedByJoint = false;
					// A child jointed to this element's rigidbody is re-jointed to the clone's
					// rigidbody. It is re-parented only when that retargeting does not take, and
					// then its saved local pose is restored.
					if (thisRigidbody != null)
					{
						Joint childJoint = child.GetComponent<Joint>();
						if (childJoint != null && childJoint.connectedBody == thisRigidbody)
						{
							childJoint.connectedBody = voxelElement.thisRigidbody;
							if (voxelElement.thisRigidbody)
							{
								reattachedByJoint = true;
							}
						}
					}
					if (!reattachedByJoint)
					{
						child.SetParent(cloneTransform);
						child.localPosition = detachedLocalPositions[n];
						child.localRotation = detachedLocalRotations[n];
					}
				}
				disconnectedChildren = true;
			}
			// A clone with no parent link is free-floating, so its remaining sibling elements and
			// combined-mesh children are severed too.
			if (!hasParentConnection)
			{
				voxelElement.DoSeverOnChildren();
			}
		}
		else
		{
			voxelElement.hadConnections = false;
		}
		voxelElement.AddPhysics(false);
		voxelElement.IgnoreOthers(0.0001f);
		// Pieces under 100 active blocks may get a ChunkStick. The chance is 0.4 times
		// PrideTor.InverseLerp(150, 20, activeBlocks), and pieces of 100 or more never get one.
		if (activeBlocks < 100 && UnityEngine.Random.value < PrideTor.InverseLerp(150f, 20f, activeBlocks) * 0.4f)
		{
			voxelElement.chunkStick = voxelElement.gameObject.AddComponent<ChunkStick>();
			voxelElement.chunkStick.Setup(voxelElement.thisRigidbody, voxelElement);
			voxelElement.hasChunkStick = true;
		}
		if (teleporterFadeOnSeparation)
		{
			// The coroutine is started on this element's MonoBehaviour but runs the clone's fade.
			StartCoroutine(voxelElement.TeleporterFadeAndDestroyDelayed());
		}
		return voxelElement;
	}

	/// <summary>
	/// Redirects the first live connection pointing at oldVoxelObject to newVoxelObject. For a
	/// sibling link it stops there. For a parent link it rebinds the joint, re-parents this element
	/// and severs it.
	/// </summary>
	public void ReplaceConnection(Transform oldVoxelObject, Transform newVoxelObject)
	{
		Transform ownTransform = base.transform;
		for (int i = 0; i < numConnections; i++)
		{
			if (connections[i] == null || connections[i].removed)
			{
				continue;
			}
			if (connections[i].other == null)
			{
				// A live connection whose other end has been destroyed is logged and cleared from
				// the array so later scans skip it.
				Debug.LogError("null Connection. This shouldn't happen here: " + base.name + " : " + oldVoxelObject?.ToString() + " : " + newVoxelObject?.ToString() + " : " + enemy, this);
				connections[i] = null;
			}
			else if (connections[i].other == oldVoxelObject)
			{
				connections[i].other = newVoxelObject;
				if (!connections[i].otherIsParent)
				{
					break;
				}
				jointTarget = newVoxelObject.GetComponent<Rigidbody>();
				if (joint)
				{
					joint.connectedBody = jointTarget;
				}
				// With both a joint and a target rigidbody the joint holds this element, so it is
				// unparented. Otherwise it hangs under the new object's transform.
				if (joint && jointTarget)
				{
					ownTransform.SetParent(null);
				}
				else
				{
					ownTransform.SetParent(newVoxelObject);
				}
				Sever();
				return;
			}
		}
	}

	/// <summary>
	/// Drops the link to connectionObject from this side, acting only on the first live match.
	/// Losing the parent detaches this element into physics. Losing a sibling severs that sibling.
	/// A transform-child link is only marked removed.
	/// </summary>
	public void RemoveConnection(Transform connectionObject)
	{
		Transform ownTransform = base.transform;
		if (!ownTransform || !connectionObject)
		{
			return;
		}
		for (int i = 0; i < numConnections; i++)
		{
			Connection connection = connections[i];
			if (connection == null || connection.removed)
			{
				continue;
			}
			if (connection.other == null)
			{
				continue;
			}
			if (connection.other == connectionObject)
			{
				if (connection.otherIsParent)
				{
					Sever();
					if (joint)
					{
						UnityEngine.Object.Destroy(joint);
					}
					noJoint = true;
					// The world position is captured before unparenting and reapplied, including
					// through the rigidbody, so the detached part stays where it was.
					Vector3 position = ownTransform.position;
					if (ragdoll)
					{
						ragdoll.SeverRagdollFromPoint(base.transform, true);
					}
					else
					{
						AddPhysics(false);
					}
					ownTransform.SetParent(null, true);
					ownTransform.position = position;
					Rigidbody detachedRigidbody = ownTransform.GetComponent<Rigidbody>();
					if (detachedRigidbody)
					{
						detachedRigidbody.MovePosition(position);
					}
					hasParent = false;
				}
				else if (!connection.otherIsTransformChild)
				{
					// This indexer lookup assumes every sibling connection's object is registered
					// in VoxelElementsMap.
					VoxelElementsMap[connection.other.gameObject].Sever();
				}
				connection.removed = true;
				DeleteReliantObjects(connection);
				return;
			}
		}
	}

	/// <summary>
	/// Removes the link at connectionIndex and tells the other side. It returns true only when a
	/// live connection with a living other end was removed.
	/// </summary>
	public bool RemoveConnection(int connectionIndex)
	{
		Connection connection = connections[connectionIndex];
		if (connection != null && !connection.removed)
		{
			if (connection.other == null)
			{
				return false;
			}
			Transform ownTransform = base.transform;
			if (connection.otherIsParent)
			{
				Sever();
				if (joint)
				{
					UnityEngine.Object.Destroy(joint);
				}
				noJoint = true;
				ownTransform.SetParent(null, true);
				hasParent = false;
				// The former parent is told to drop its own link to this element, so both sides
				// agree.
				if (connection.other && GetVoxelElementFromGameObject(connection.other.gameObject, out var voxelElement))
				{
					voxelElement.RemoveConnection(ownTransform);
				}
			}
			else if (connection.otherIsTransformChild)
			{
				if (connection.other)
				{
					connection.other.transform.SetParent(null, true);
					if (thisRigidbody != null)
					{
						// The child's joint is removed only when this element has a rigidbody. It
						// is cleared and destroyed so the freed child no longer pulls on anything.
						Joint joint = connection.other.GetComponent<Joint>();
						if (joint != null)
						{
							joint.connectedBody = null;
							UnityEngine.Object.Destroy(joint);
						}
					}
					if (ragdoll)
					{
						// DontAddJoint is added before the ragdoll sever, keeping the child from
						// being re-jointed.
						connection.other.gameObject.AddComponent<DontAddJoint>();
						ragdoll.SeverRagdollFromPoint(connection.other.transform, true);
					}
					// With dontSeverIfThisIsLost set, this element stays attached after losing the
					// link.
					if (!connection.dontSeverIfThisIsLost)
					{
						Sever();
					}
				}
			}
			else
			{
				if (connection.other)
				{
					if (GetVoxelElementFromGameObject(connection.other.gameObject, out var otherElement))
					{
						otherElement.RemoveConnection(ownTransform);
					}
					if (!connection.dontSeverIfThisIsLost)
					{
						Sever();
					}
				}
			}
			connection.removed = true;
			DeleteReliantObjects(connection);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resets numConnections to the full array length before scanning. It severs every live sibling
	/// element, and for transform children in a combined mesh it pulls out their mesh filters and
	/// those of otherExtra, enabling their renderers.
	/// </summary>
	public void DoSeverOnChildren()
	{
		numConnections = connections.Length;
		for (int i = 0; i < numConnections; i++)
		{
			Connection connection = connections[i];
			if (connection == null || connection.removed || connection.otherIsParent || !connection.other)
			{
				continue;
			}
			if (!connection.otherIsTransformChild)
			{
				if (GetVoxelElementFromGameObject(connection.other.gameObject, out var voxelElement))
				{
					voxelElement.Sever();
				}
			}
			else if (controlledByCombinedMesh && controllingCombinedMesh)
			{
				MeshFilter meshFilter = connection.other.GetComponent<MeshFilter>();
				if (meshFilter)
				{
					controllingCombinedMesh.RemoveMeshFilter(meshFilter);
					MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
					if (meshRenderer)
					{
						meshRenderer.enabled = true;
					}
				}
				if (connection.otherExtra)
				{
					meshFilter = connection.otherExtra.GetComponent<MeshFilter>();
					if (meshFilter)
					{
						controllingCombinedMesh.RemoveMeshFilter(meshFilter);
						MeshRenderer extraMeshRenderer = meshFilter.GetComponent<MeshRenderer>();
						if (extraMeshRenderer)
						{
							extraMeshRenderer.enabled = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Body-part handling runs only while bodyPart.severed is false. clearTime is refreshed on
	/// every call.
	/// </summary>
	public void Sever()
	{
		if (bodyPart && !bodyPart.severed)
		{
			if (bodyPart.enemy)
			{
				bodyPart.enemy.ElementSevered(this);
				// On the original element with dieOnSever, the host or single player kills the
				// enemy, crediting the kill by recent player damage, while clients use
				// KillByClient.
				if (originalVoxelElement && bodyPart.dieOnSever)
				{
					if (NetworkManager.IsSinglePlayerOrHost)
					{
						bodyPart.enemy.Kill(bodyPart.enemy.VeryRecentlyDamagedByPlayer());
					}
					else
					{
						bodyPart.enemy.KillByClient();
					}
				}
			}
			bodyPart.Severing();
			DoSeverOnChildren();
			RemoveFromCombinedMesh();
		}
		clearTime = Time.time + ClearAfterTime;
	}

	/// <summary>
	/// Removes each reliant object's mesh filter from the combined mesh drawing it: the controlling
	/// one when this element is combined, otherwise the enemy's. The objects themselves are left in
	/// place.
	/// </summary>
	private void DeleteReliantObjects(Connection connection)
	{
		int reliantCount = ((connection.connectionReliantGameObjects != null) ? connection.connectionReliantGameObjects.Length : 0);
		for (int i = 0; i < reliantCount; i++)
		{
			GameObject reliantObject = connection.connectionReliantGameObjects[i];
			if (reliantObject == null)
			{
				continue;
			}
			if (controlledByCombinedMesh)
			{
				MeshFilter meshFilter = reliantObject.GetComponent<MeshFilter>();
				if (meshFilter)
				{
					controllingCombinedMesh.RemoveMeshFilter(meshFilter);
				}
			}
			else if (enemy && enemy.VoxelMeshCombined)
			{
				MeshFilter meshFilter = reliantObject.GetComponent<MeshFilter>();
				if (meshFilter)
				{
					enemy.VoxelMeshCombined.RemoveMeshFilter(meshFilter);
				}
			}
		}
	}
}

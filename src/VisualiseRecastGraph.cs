/*
 * Draws the first A* graph, read as a recast navmesh, as coloured surface and outline meshes after
 * a camera renders, and rescans it when asked. LateUpdate watches the static RequireUpdate flag,
 * fits the graph's forced bounds around the level's spawn, rooms and characters, clears all tiles
 * and starts an asynchronous scan. OnPostRender calls DrawNavMesh, which rebuilds per-tile meshes
 * through UpdateDebugMeshes and draws them at once, but only while the editor's draw flag is on
 * and no scan is running. Meshes are cached in gizmoMeshes by tile index together with a content
 * hash, so a tile is rebuilt only when it changes. Start must run before any drawing, since it
 * fetches the graph and fills the static materials.
 */
using System;
using UnityEngine;
using Pathfinding;
using System.Collections.Generic;
using Util = Pathfinding.Util;

public class VisualiseRecastGraph : MonoBehaviour
{
	/// <summary>
	/// Static copies of the inspector materials, set in Start, so with several instances the last
	/// one to start sets them for all.
	/// </summary>
	static Material navmeshMaterial;
	public Material navmeshMaterialI;
	static Material navmeshOutlineMaterial;
	public Material navmeshOutlineMaterialI;
	private RecastGraph graph;

	/// <summary>
	/// One entry per tile index; a slot for a null tile holds no meshes and a zero hash.
	/// </summary>
	List<GizmoTile> gizmoMeshes = new List<GizmoTile>();

	/// <summary>
	/// Consumed by LateUpdate, which clears it once a rescan has started, so each request triggers
	/// one scan.
	/// </summary>
	public static bool RequireUpdate = false;

	public void Start()
	{
		graph = AstarPath.active.graphs[0] as RecastGraph;
		navmeshMaterial = navmeshMaterialI;
		navmeshOutlineMaterial = navmeshOutlineMaterialI;
	}

	/// <summary>
	/// Destroys both meshes of every cached entry and empties the cache, so the next
	/// UpdateDebugMeshes rebuilds every tile.
	/// </summary>
	public void UnloadGizmoMeshes()
	{
		for (int i = 0; i < gizmoMeshes.Count; i++)
		{
			GameObject.DestroyImmediate(gizmoMeshes[i].surfaceMesh);
			GameObject.DestroyImmediate(gizmoMeshes[i].outlineMesh);
		}
		gizmoMeshes.Clear();
	}

	void UpdateDebugMeshes()
	{
		RecastGraph.NavmeshTile[] tiles = graph.GetTiles();

		// A changed tile count breaks the index match between tiles and cache, so all entries are
		// dropped; e.g. 4 cached entries and 6 tiles clears the cache and all 6 are rebuilt and
		// appended.
		if (tiles == null || tiles.Length != gizmoMeshes.Count)
		{
			UnloadGizmoMeshes();
		}

		if (tiles != null)
		{
			for (int i = 0; i < tiles.Length; i++)
			{
				bool updatedMesh = false;
				bool disableMesh = true;
				int hash = 0;

				if (tiles[i] != null)
				{
					disableMesh = false;

					// Check if the tile is already uploaded (and still valid)
					// If it is not valid we will have to upload the new tile data
					updatedMesh = i < gizmoMeshes.Count && gizmoMeshes[i].tile == tiles[i];

					// Calculate hash of the contents of the tile
					// to see if the tile needs to be updated
					var tileNodes = tiles[i].nodes;
					// Per node the hash is multiplied by 31, then XORed with the position hash,
					// connection count (-1 when null), penalty, tag and area; since * binds
					// tighter than ^, each field is scaled before the XOR, and overflow simply
					// wraps.
					for (int j = 0; j < tileNodes.Length; j++)
					{
						hash *= 31;

						TriangleMeshNode node = tileNodes[j];

						hash = hash ^ node.position.GetHashCode();
						hash = hash ^ 17 * (node.connections != null ? node.connections.Length : -1);
						hash = hash ^ 19 * (int)node.Penalty;
						hash = hash ^ 41 * (int)node.Tag;
						hash = hash ^ 57 * (int)node.Area;
					}
					// The debug mode, floor and roof are mixed in too, so changing them forces a
					// rebuild even when no node has changed.
					hash = hash ^ 67 * (int)AstarPath.active.debugMode;
					hash = hash ^ 73 * AstarPath.active.debugFloor.GetHashCode();
					hash = hash ^ 79 * AstarPath.active.debugRoof.GetHashCode();

					// A cached mesh is kept only if it belongs to the same tile object and the
					// hash matches; the index is in range here because updatedMesh is already
					// false whenever i is past the cache.
					updatedMesh = updatedMesh && hash == gizmoMeshes[i].hash;
				}

				if (!updatedMesh)
				{
					// For a null tile, an existing entry has its meshes destroyed and is replaced
					// by an empty placeholder rather than removed, keeping later indices in place.
					if (disableMesh)
					{
						if (i < gizmoMeshes.Count)
						{
							GameObject.DestroyImmediate(gizmoMeshes[i].surfaceMesh);
							GameObject.DestroyImmediate(gizmoMeshes[i].outlineMesh);

							gizmoMeshes[i] = new GizmoTile
							{
								tile = null,
								hash = 0,
								surfaceMesh = null,
								outlineMesh = null
							};
						}
					}
					else
					{
						// The new meshes are built first; the old ones in this slot are destroyed
						// only afterwards.
						GizmoTile gizmo = new GizmoTile
						{
							tile = tiles[i],
							hash = hash,
							surfaceMesh = CreateNavmeshSurfaceVisualization(tiles[i]),
							outlineMesh = CreateNavmeshOutlineVisualization(tiles[i])
						};

						if (i < gizmoMeshes.Count)
						{
							GameObject.DestroyImmediate(gizmoMeshes[i].surfaceMesh);
							GameObject.DestroyImmediate(gizmoMeshes[i].outlineMesh);
							gizmoMeshes[i] = gizmo;
						}
						else
						{
							gizmoMeshes.Add(gizmo);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A struct, so cache entries are always replaced whole, never changed in place.
	/// </summary>
	struct GizmoTile
	{
		public RecastGraph.NavmeshTile tile;
		public int hash;
		public Mesh surfaceMesh;
		public Mesh outlineMesh;
	}

	/// <summary>
	/// Builds one mesh vertex per tile vertex and colours each with NodeColor of the triangles that
	/// use it; a vertex shared by several triangles keeps the colour of the last node written.
	/// </summary>
	Mesh CreateNavmeshSurfaceVisualization(RecastGraph.NavmeshTile tile)
	{
		Mesh m = new Mesh();
		m.hideFlags = HideFlags.DontSave;

		var vertices = Util.ListPool<Vector3>.Claim(tile.verts.Length);
		var colors = Util.ListPool<Color32>.Claim(tile.verts.Length);

		for (int j = 0; j < tile.verts.Length; j++)
		{
			vertices.Add((Vector3)tile.verts[j]);
			// Default Color32 is transparent black, left on any vertex that no node references.
			colors.Add(new Color32());
		}

		PathHandler debugData = AstarPath.active.debugPathData;

		for (int j = 0; j < tile.nodes.Length; j++)
		{
			TriangleMeshNode node = tile.nodes[j];

			for (int v = 0; v < 3; v++)
			{
				Color col;
				col = graph.NodeColor(node, debugData);
				colors[node.GetVertexArrayIndex(v)] = col;
			}
		}

		m.SetVertices(vertices);
		m.SetTriangles(tile.tris, 0);
		m.SetColors(colors);
		// Passing true frees the CPU-side copy, so the mesh can no longer be read back after this.
		m.UploadMeshData(true);

		Util.ListPool<Vector3>.Release(vertices);
		Util.ListPool<Color32>.Release(colors);
		return m;
	}

	/// <summary>
	/// Builds a mesh for edges that no neighbouring triangle in the same graph shares. An edge
	/// v→v+1 counts as shared when the neighbour has the same two vertices in the opposite order,
	/// (w+1)→w.
	/// </summary>
	private static Mesh CreateNavmeshOutlineVisualization(RecastGraph.NavmeshTile tile)
	{
		bool[] connections = new bool[3];

		Mesh m = new Mesh();
		m.hideFlags = HideFlags.DontSave;

		List<Color32> cols = Pathfinding.Util.ListPool<Color32>.Claim();
		List<Int3> verts = Pathfinding.Util.ListPool<Int3>.Claim();

		for (int i = 0; i < tile.nodes.Length; i++)
		{
			connections[0] = connections[1] = connections[2] = false;

			TriangleMeshNode node = tile.nodes[i];
			//Store all edges which are shared with other nodes

			var nodeConns = node.connections;
			if (nodeConns != null)
			{
				for (int j = 0; j < nodeConns.Length; j++)
				{
					TriangleMeshNode other = nodeConns[j] as TriangleMeshNode;

					if (other != null && other.GraphIndex == node.GraphIndex)
					{
						for (int v = 0; v < 3; v++)
						{
							for (int w = 0; w < 3; w++)
							{
								if (node.GetVertexIndex(v) == other.GetVertexIndex((w + 1) % 3) && node.GetVertexIndex((v + 1) % 3) == other.GetVertexIndex(w))
								{
									connections[v] = true;
									// Setting v to 3 and breaking ends both loops after the first
									// matching edge with this neighbour.
									v = 3;
									break;
								}
							}
						}
					}
				}
			}

			// Each unshared edge adds its two endpoints to verts and two copies of the node's area
			// colour to cols.
			for (int j = 0; j < 3; j++)
			{

				if (!connections[j])
				{
					//Add all sides

					verts.Add(node.GetVertex(j));
					verts.Add(node.GetVertex((j + 1) % 3));
					Color32 col = AstarColor.GetAreaColor(node.Area);
					cols.Add(col);
					cols.Add(col);
				}
			}
		}

		// Each endpoint becomes two vertices at the same position, alpha 0 and alpha 255, so an
		// edge gives 4 vertices with the edge direction as their normal.
		var vertices = Util.ListPool<Vector3>.Claim(verts.Count * 2);
		var colors = Util.ListPool<Color32>.Claim(verts.Count * 2);
		var normals = Util.ListPool<Vector3>.Claim(verts.Count * 2);
		var tris = Util.ListPool<int>.Claim(verts.Count * 3);

		//Set outline vertices
		for (int i = 0; i < verts.Count; i++)
		{
			Vector3 p = (Vector3)verts[i];
			vertices.Add(p);
			vertices.Add(p);
			Color32 col = cols[i];
			colors.Add(new Color32(col.r, col.g, col.b, 0));
			colors.Add(new Color32(col.r, col.g, col.b, 255));
		}

		//Calculate normals
		for (int i = 0; i < verts.Count; i += 2)
		{
			Vector3 normal = (Vector3)(verts[i + 1] - verts[i]);
			normal.Normalize();
			normals.Add(normal);
			normals.Add(normal);
			normals.Add(normal);
			normals.Add(normal);
		}

		//Automatically calculates Triangles
		int x = 0, y = 0;
		// verts.Count*3 equals six indices per edge, so the loop runs once per edge; e.g. 2 edges
		// give verts.Count 4, iterations at y=0 and y=4, and 12 indices forming two triangles per
		// edge.
		while (x < verts.Count * 3)
		{
			tris.Add(y + 0); tris.Add(y + 1); tris.Add(y + 2);
			tris.Add(y + 1); tris.Add(y + 3); tris.Add(y + 2);
			x += 6;
			y += 4;
		}

		m.SetVertices(vertices);
		m.SetTriangles(tris, 0);
		m.SetColors(colors);
		m.SetNormals(normals);
		m.UploadMeshData(true);

		Util.ListPool<Color32>.Release(cols);
		Util.ListPool<Int3>.Release(verts);
		Util.ListPool<Vector3>.Release(vertices);
		Util.ListPool<Color32>.Release(colors);
		Util.ListPool<Vector3>.Release(normals);
		Util.ListPool<int>.Release(tris);

		return m;
	}

	void LateUpdate()
	{
		if (RequireUpdate && LevelEditorUI.DrawNavMesh && !AstarPath.active.isScanning && !AstarPath.PerformingASyncScan)
		{

			RecastGraph sample = (RecastGraph)AstarPath.active.graphs[0];

			if (LevelEditor.Instance && LevelEditor.Instance.ugcLevel != null)
			{
                // The bounds start as a unit box at the first player spawn, so at least one spawn
                // must exist.
                Bounds bounds = new Bounds(LevelEditor.Instance.ugcLevel.playerSpawns[0].position, Vector3.one);

                for (int i = 0; i < LevelEditor.Instance.ugcLevel.roomStates.Count; i++)
				{
					int cornerCount = LevelEditor.Instance.ugcLevel.roomStates[i].corners.Count;
					for (int j = 0; j < cornerCount; j++)
					{
						// Room corners are 2D, with y mapped to world z; both the floor point and
						// the top of the wall are enclosed.
						Vector3 p = new Vector3(LevelEditor.Instance.ugcLevel.roomStates[i].corners[j].x,
                                                LevelEditor.Instance.ugcLevel.roomStates[i].roomInfo.yPosition,
                                                LevelEditor.Instance.ugcLevel.roomStates[i].corners[j].y);

                        bounds.Encapsulate(p);
						bounds.Encapsulate(p + Vector3.up * LevelEditor.Instance.ugcLevel.roomStates[i].roomInfo.wallHeight);
					}
				}

                for(int i=0;i<LevelEditor.Instance.ugcLevel.characters.Count;i++)
                {
                    Vector3 p = LevelEditor.Instance.ugcLevel.characters[i].position;
                    // Each character adds one unit above and below its position.
                    bounds.Encapsulate(p + Vector3.up);
                    bounds.Encapsulate(p - Vector3.up);
                }

                // Doubles the size around the same centre, e.g. 10x4x6 becomes 20x8x12.
                bounds.size *= 2f;

				sample.forcedBoundsCenter = bounds.center;
				sample.forcedBoundsSize = bounds.size;
            }
			else
			{
			    sample.SnapForceBoundsToScene();
			}

			// Tiles are cleared before the async scan starts; DrawNavMesh skips drawing until the
			// scan finishes.
			AstarPath.active.ClearAllTiles();
			AstarPath.active.ScanAsync();
			RequireUpdate = false;
		}
	}

	/// <summary>
	/// Marks the node unwalkable when its first vertex lies inside a platform or inside stairs not
	/// open underneath; it returns true in every case.
	/// </summary>
	private bool SetupNode(GraphNode node)
	{
		node.Walkable = true;

		Vector3 nodePostion = (Vector3)((TriangleMeshNode)node).GetVertex(((TriangleMeshNode)node).v0);

        // Checking node.Walkable in the loop condition stops the search at the first hit.
        for (int i=0;i<LevelEditor.Instance.platforms.Count && node.Walkable;i++)
        {
            if(LevelEditor.Instance.platforms[i].ContainsWorldSpacePoint(nodePostion))
            {
                node.Walkable = false;
            }
        }

        for (int i = 0; i < LevelEditor.Instance.stairs.Count && node.Walkable; i++)
        {
            if (!LevelEditor.Instance.stairs[i].stairsInfo.openUnder && LevelEditor.Instance.stairs[i].ContainsWorldSpacePoint(nodePostion))
            {
                node.Walkable = false;
            }
        }

        return true;
	}

	void OnPostRender()
	{
		DrawNavMesh();
	}

	public void DrawNavMesh()
	{
		if (LevelEditorUI.DrawNavMesh && !AstarPath.active.isScanning && !AstarPath.PerformingASyncScan)
		{
			UpdateDebugMeshes();

			// The surface meshes are drawn once for each of material passes 0, 1 and 2, then the
			// outlines with a single pass.
			for(int pass = 0;pass <= 2; pass++)
			{
				navmeshMaterial.SetPass(pass);

				for (int i=0;i<gizmoMeshes.Count;i++)
                {
					Graphics.DrawMeshNow(gizmoMeshes[i].surfaceMesh, Matrix4x4.identity);
				}
			}

			navmeshOutlineMaterial.SetPass(0);

			for (int i = 0; i < gizmoMeshes.Count; i++)
			{
				Graphics.DrawMeshNow(gizmoMeshes[i].outlineMesh, Matrix4x4.identity);
			}
		}
    }
}

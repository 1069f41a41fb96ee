/*
 * Builds one flat floor mesh over a grid of 20 columns by 30 rows of tiles, with holes cut at trap
 * tiles that lie inside the oval. CreateFloorMesh hides the placeholder floor and lays quads from
 * left to right. It starts with a border strip from min.x to the first column, then for each
 * column adds the strip to the next column and one quad per tile, and ends with a border strip out
 * to max.x. The mesh belongs to this component and is destroyed by ClearMesh or OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArenaFloorMesh : MonoBehaviour
{
	/// <summary>
	/// The size along x and z of the gap stored for one grid cell by AddGapInfo.
	/// </summary>
	public class Gap
	{
		public float x;
		public float z;
		public Gap(float sizeX, float sizeZ)
		{
			x = sizeX;
			z = sizeZ;
		}
	}

	private Mesh floorMesh;
	/// <summary>
	/// The array is indexed as [column, row], so AddGapInfo throws IndexOutOfRangeException for a
	/// column outside 0 to 19 or a row outside 0 to 29.
	/// </summary>
	public Gap[,] gaps = new Gap[20, 30];
	public Vector3 min;
	public Vector3 max;
	public Renderer placeholderFloor;

	private void Start()
	{
	}

	private void OnDestroy()
	{
		if (floorMesh != null)
		{
			// A Mesh created with new is not freed along with the GameObject, so it is destroyed
			// explicitly here.
			Object.DestroyImmediate(floorMesh);
			floorMesh = null;
		}
	}

	public void AddGapInfo(int x, int z, float sizeX, float sizeZ)
	{
		gaps[x, z] = new Gap(sizeX, sizeZ);
	}

	public void CreateFloorMesh()
	{
		placeholderFloor.enabled = false;
		FloorGrid floorGrid = Object.FindObjectOfType<FloorGrid>();
		floorMesh = new Mesh();
		Vector3 tilePosition = FloorGrid.GetTilePosition(0, 0);
		Vector3 lastTilePosition = FloorGrid.GetTilePosition(19, 29);
		// Tiles are 1.9 units across, so each tile edge lies 0.95 from the tile centre.
		float halfTile = 1.8999999f * 0.5f;
		// Last z index. The final row stretches out to max.z - halfTile so its quad ends at the border.
		int lastRow = 29;
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		vertices.Add(min);
		vertices.Add(new Vector3(tilePosition.x - halfTile, 0f, min.z));
		vertices.Add(new Vector3(tilePosition.x - halfTile, 0f, max.z));
		vertices.Add(new Vector3(min.x, 0f, max.z));
		AddQuad(ref triangles, vertices.Count);
		for (int i = 0; i < 20; i++)
		{
			Vector3 columnTile = FloorGrid.GetTilePosition(i, 0);
			Vector3 nextColumnTile = FloorGrid.GetTilePosition(i + 1, 0);
			vertices.Add(new Vector3(columnTile.x + halfTile, 0f, min.z));
			// Fills the space between this column's right edge and the next column's left edge
			// over the full depth; with columns 2 units apart at x 0 and x 2, the strip runs from
			// 0.95 to 1.05.
			vertices.Add(new Vector3(nextColumnTile.x - halfTile, 0f, min.z));
			vertices.Add(new Vector3(nextColumnTile.x - halfTile, 0f, max.z));
			vertices.Add(new Vector3(columnTile.x + halfTile, 0f, max.z));
			AddQuad(ref triangles, vertices.Count);
			for (int j = 0; j < 30; j++)
			{
				Vector3 rowTile = FloorGrid.GetTilePosition(i, j);
				if (j == 0)
				{
					// The first row starts at min.z + halfTile, so after halfTile is subtracted its quad
					// meets the border at min.z.
					rowTile = new Vector3(rowTile.x, 0f, min.z + halfTile);
				}
				Vector3 nextRowTile;
				if (j == lastRow)
				{
					nextRowTile = new Vector3(rowTile.x, 0f, max.z - halfTile);
				}
				else
				{
					// Each tile quad runs from its own lower edge to the next row's lower edge, so
					// neighbouring rows share an edge and leave no seam.
					nextRowTile = FloorGrid.GetTilePosition(i, j + 1);
				}
				// A trap tile's quad starts at z + halfTile instead of z - halfTile, which cuts a 1.9-unit
				// hole. For a tile at z 10, the quad starts at 10.95 instead of 9.05.
				if (floorGrid.HasTrap(i, j) && FloorGrid.PositionInsideOval(rowTile.x, rowTile.z))
				{
					vertices.Add(new Vector3(rowTile.x - halfTile, 0f, rowTile.z + halfTile));
					vertices.Add(new Vector3(rowTile.x + halfTile, 0f, rowTile.z + halfTile));
					vertices.Add(new Vector3(rowTile.x + halfTile, 0f, nextRowTile.z - halfTile));
					vertices.Add(new Vector3(rowTile.x - halfTile, 0f, nextRowTile.z - halfTile));
				}
				else
				{
					vertices.Add(new Vector3(rowTile.x - halfTile, 0f, rowTile.z - halfTile));
					vertices.Add(new Vector3(rowTile.x + halfTile, 0f, rowTile.z - halfTile));
					vertices.Add(new Vector3(rowTile.x + halfTile, 0f, nextRowTile.z - halfTile));
					vertices.Add(new Vector3(rowTile.x - halfTile, 0f, nextRowTile.z - halfTile));
				}
				AddQuad(ref triangles, vertices.Count);
			}
		}
		vertices.Add(new Vector3(lastTilePosition.x + halfTile, 0f, min.z));
		vertices.Add(new Vector3(max.x, 0f, min.z));
		vertices.Add(max);
		vertices.Add(new Vector3(lastTilePosition.x + halfTile, 0f, max.z));
		AddQuad(ref triangles, vertices.Count);
		// Every vertex faces up and uses its world x and z as its UV, so the floor texture repeats
		// once per world unit whatever the size of a quad.
		Vector3 normalized = Vector3.up;
		int count = vertices.Count;
		Vector3[] normals = new Vector3[count];
		Vector2[] uvs = new Vector2[count];
		Vector2 result = default(Vector2);
		for (int k = 0; k < count; k++)
		{
			normals[k] = normalized;
			result.Set(vertices[k].x, vertices[k].z);
			uvs[k] = result;
		}
		floorMesh.SetVertices(vertices);
		floorMesh.normals = normals;
		floorMesh.uv = uvs;
		floorMesh.SetTriangles(triangles, 0);
		floorMesh.RecalculateBounds();
		GetComponent<MeshFilter>().sharedMesh = floorMesh;
	}

	/// <summary>
	/// Indexes the last four vertices added, so it must be called right after they are added. With
	/// the corners ordered lower left, lower right, upper right, upper left, both triangles wind
	/// clockwise when seen from above, which Unity draws as the top face.
	/// </summary>
	private void AddQuad(ref List<int> triangles, int count)
	{
		triangles.Add(count - 4);
		triangles.Add(count - 2);
		triangles.Add(count - 3);
		triangles.Add(count - 4);
		triangles.Add(count - 1);
		triangles.Add(count - 2);
	}

	public void ClearMesh()
	{
		if (floorMesh != null)
		{
			Object.DestroyImmediate(floorMesh);
			floorMesh = null;
		}
	}

	public void CreateFloorMeshNoFuckOff()
	{
		floorMesh = new Mesh();
		List<Gap> columnGaps = new List<Gap>(4);
		for (int i = 0; i < 20; i++)
		{
			for (int j = 0; j < 30; j++)
			{
				Gap gap = gaps[i, j];
				if (gap != null)
				{
					columnGaps.Add(gap);
				}
			}
			columnGaps.Clear();
		}
		GetComponent<MeshFilter>().sharedMesh = floorMesh;
	}
}

using System.Collections.Generic;
using UnityEngine;

public class ArenaFloorMesh : MonoBehaviour
{
	/// <summary>
	/// Hole size for one grid cell, in world units.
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
	/// 20 by 30 cells, matching the loop bounds in both mesh builders. AddGapInfo throws for
	/// indices outside this range.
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
			Object.DestroyImmediate(floorMesh);
			floorMesh = null;
		}
	}

	public void AddGapInfo(int x, int z, float sizeX, float sizeZ)
	{
		gaps[x, z] = new Gap(sizeX, sizeZ);
	}

	/// <summary>
	/// Builds a flat floor from a left border strip, then for each column a strip between tiles
	/// plus one quad per tile, then a right border strip. Trap tiles inside the oval get a
	/// shortened quad, which leaves a hole.
	/// </summary>
	public void CreateFloorMesh()
	{
		placeholderFloor.enabled = false;
		FloorGrid floorGrid = Object.FindObjectOfType<FloorGrid>();
		floorMesh = new Mesh();
		Vector3 tilePosition = FloorGrid.GetTilePosition(0, 0);
		Vector3 tilePosition2 = FloorGrid.GetTilePosition(19, 29);
		// Half of a 1.9-unit tile, i.e. 0.95.
		float num = 1.8999999f * 0.5f;
		// Last z index. The final row stretches out to max.z - num so its quad ends at the border.
		int num2 = 29;
		List<Vector3> list = new List<Vector3>();
		List<int> list2 = new List<int>();
		list.Add(min);
		list.Add(new Vector3(tilePosition.x - num, 0f, min.z));
		list.Add(new Vector3(tilePosition.x - num, 0f, max.z));
		list.Add(new Vector3(min.x, 0f, max.z));
		AddQuad(ref list2, list.Count);
		for (int i = 0; i < 20; i++)
		{
			Vector3 tilePosition3 = FloorGrid.GetTilePosition(i, 0);
			Vector3 tilePosition4 = FloorGrid.GetTilePosition(i + 1, 0);
			list.Add(new Vector3(tilePosition3.x + num, 0f, min.z));
			list.Add(new Vector3(tilePosition4.x - num, 0f, min.z));
			list.Add(new Vector3(tilePosition4.x - num, 0f, max.z));
			list.Add(new Vector3(tilePosition3.x + num, 0f, max.z));
			AddQuad(ref list2, list.Count);
			for (int j = 0; j < 30; j++)
			{
				Vector3 tilePosition5 = FloorGrid.GetTilePosition(i, j);
				if (j == 0)
				{
					// The first row starts at min.z + num, so after num is subtracted its quad
					// meets the border at min.z.
					tilePosition5 = new Vector3(tilePosition5.x, 0f, min.z + num);
				}
				Vector3 vector2;
				if (j == num2)
				{
					vector2 = new Vector3(tilePosition5.x, 0f, max.z - num);
				}
				else
				{
					vector2 = FloorGrid.GetTilePosition(i, j + 1);
				}
				// A trap tile's quad starts at z + num instead of z - num, which cuts a 1.9-unit
				// hole. For a tile at z 10, the quad starts at 10.95 instead of 9.05.
				if (floorGrid.HasTrap(i, j) && FloorGrid.PositionInsideOval(tilePosition5.x, tilePosition5.z))
				{
					list.Add(new Vector3(tilePosition5.x - num, 0f, tilePosition5.z + num));
					list.Add(new Vector3(tilePosition5.x + num, 0f, tilePosition5.z + num));
					list.Add(new Vector3(tilePosition5.x + num, 0f, vector2.z - num));
					list.Add(new Vector3(tilePosition5.x - num, 0f, vector2.z - num));
				}
				else
				{
					list.Add(new Vector3(tilePosition5.x - num, 0f, tilePosition5.z - num));
					list.Add(new Vector3(tilePosition5.x + num, 0f, tilePosition5.z - num));
					list.Add(new Vector3(tilePosition5.x + num, 0f, vector2.z - num));
					list.Add(new Vector3(tilePosition5.x - num, 0f, vector2.z - num));
				}
				AddQuad(ref list2, list.Count);
			}
		}
		list.Add(new Vector3(tilePosition2.x + num, 0f, min.z));
		list.Add(new Vector3(max.x, 0f, min.z));
		list.Add(max);
		list.Add(new Vector3(tilePosition2.x + num, 0f, max.z));
		AddQuad(ref list2, list.Count);
		// Every vertex faces straight up. UVs are the world X and Z coordinates, so the material
		// tiles in world space; for example, (3, 0, 7) gets UV (3, 7).
		Vector3 normalized = Vector3.up;
		int count = list.Count;
		Vector3[] array = new Vector3[count];
		Vector2[] array2 = new Vector2[count];
		Vector2 result = default(Vector2);
		for (int k = 0; k < count; k++)
		{
			array[k] = normalized;
			result.Set(list[k].x, list[k].z);
			array2[k] = result;
		}
		floorMesh.SetVertices(list);
		floorMesh.normals = array;
		floorMesh.uv = array2;
		floorMesh.SetTriangles(list2, 0);
		floorMesh.RecalculateBounds();
		GetComponent<MeshFilter>().sharedMesh = floorMesh;
	}

	/// <summary>
	/// count is the list size just after the quad's four vertices were added. This adds triangles
	/// (0,2,1) and (0,3,2) over those four vertices.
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
		List<Gap> list = new List<Gap>(4);
		for (int i = 0; i < 20; i++)
		{
			for (int j = 0; j < 30; j++)
			{
				Gap gap = gaps[i, j];
				if (gap != null)
				{
					list.Add(gap);
				}
			}
			list.Clear();
		}
		GetComponent<MeshFilter>().sharedMesh = floorMesh;
	}
}

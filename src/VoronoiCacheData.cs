using UnityEngine;

public partial class VoronoiCacheData
{
	public float[] VoronoiCache = new float[VoxelElement.VoronoiCacheLength];

	// The cell value of the Voronoi noise at every point of a size^3 block sampled every spacing units, x-major.
	public VoronoiCacheData(LibNoise.Unity.Generator.Voronoi voronoi, int size, float spacing)
	{
		for (int x = 0; x < size; x++)
		{
			for (int y = 0; y < size; y++)
			{
				for (int z = 0; z < size; z++)
				{
					VoronoiCache[(x * size + y) * size + z] = (float)voronoi.GetValue(x * spacing, y * spacing, z * spacing);
				}
			}
		}
	}
}

public partial class VoxelElement
{
	public static VoronoiCacheData VoronoiCacheData = new VoronoiCacheData(new LibNoise.Unity.Generator.Voronoi(), VoronoiCacheSize, VoronoiSize);
}

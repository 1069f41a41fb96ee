using System.Collections.Generic;

/// <summary>
/// Voronoi edges of a set of sites inside the rectangle (0,0)-(width,height). Each site's cell is the
/// rectangle clipped by the half-planes nearer to it than to each other site; every cell side made by
/// a bisector is an edge between the two sites (left, right), with its ends (start, end) clipped to
/// the rectangle.
/// </summary>
public class JALVIRIOVoronoi
{
	public class Point
	{
		public float x;
		public float y;

		public Point(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public class Edge
	{
		public Point start;
		public Point end;
		public Point left;
		public Point right;
	}

	/// <summary>
	/// Cell corner; side is the site whose bisector forms the cell side from this corner to the next
	/// (-1 for the rectangle's border).
	/// </summary>
	private struct Corner
	{
		public double x, y;
		public int side;
	}

	public List<Edge> GetEdges(List<Point> sites, float width, float height)
	{
		List<Edge> edges = new List<Edge>();
		int count = sites.Count;
		List<Corner> cell = new List<Corner>();
		List<Corner> clipped = new List<Corner>();
		int[] order = new int[count];
		double[] distances = new double[count];
		for (int i = 0; i < count; i++)
		{
			double sx = sites[i].x, sy = sites[i].y;
			cell.Clear();
			cell.Add(new Corner { x = 0, y = 0, side = -1 });
			cell.Add(new Corner { x = width, y = 0, side = -1 });
			cell.Add(new Corner { x = width, y = height, side = -1 });
			cell.Add(new Corner { x = 0, y = height, side = -1 });
			for (int j = 0; j < count; j++)
			{
				order[j] = j;
				distances[j] = Sq(sites[j].x - sx) + Sq(sites[j].y - sy);
			}
			System.Array.Sort(distances, order);
			for (int k = 0; k < count; k++)
			{
				int j = order[k];
				if (j == i)
				{
					continue;
				}
				// A site more than twice as far as the cell's farthest corner can no longer cut it.
				double reach = 0;
				for (int c = 0; c < cell.Count; c++)
				{
					reach = System.Math.Max(reach, Sq(cell[c].x - sx) + Sq(cell[c].y - sy));
				}
				if (distances[k] > 4 * reach)
				{
					break;
				}
				if (distances[k] == 0)
				{
					continue;
				}
				Clip(cell, clipped, sx, sy, sites[j].x, sites[j].y, j);
				List<Corner> swap = cell;
				cell = clipped;
				clipped = swap;
			}
			for (int c = 0; c < cell.Count; c++)
			{
				Corner a = cell[c];
				Corner b = cell[(c + 1) % cell.Count];
				// Each shared side is kept once, from the cell of the lower-numbered site.
				if (a.side > i && (a.x != b.x || a.y != b.y))
				{
					edges.Add(new Edge
					{
						start = new Point((float)a.x, (float)a.y),
						end = new Point((float)b.x, (float)b.y),
						left = sites[i],
						right = sites[a.side]
					});
				}
			}
		}
		return edges;
	}

	private static double Sq(double v)
	{
		return v * v;
	}

	/// <summary>
	/// Keeps the part of the polygon nearer to site (sx, sy) than to (ox, oy); the new side along the
	/// bisector is marked with other.
	/// </summary>
	private static void Clip(List<Corner> polygon, List<Corner> result, double sx, double sy, double ox, double oy, int other)
	{
		result.Clear();
		double nx = ox - sx, ny = oy - sy;
		double limit = (Sq(ox) + Sq(oy) - Sq(sx) - Sq(sy)) * 0.5;
		int n = polygon.Count;
		for (int c = 0; c < n; c++)
		{
			Corner a = polygon[c];
			Corner b = polygon[(c + 1) % n];
			double da = a.x * nx + a.y * ny - limit;
			double db = b.x * nx + b.y * ny - limit;
			if (da <= 0)
			{
				result.Add(a);
			}
			if ((da < 0 && db > 0) || (da > 0 && db < 0))
			{
				double t = da / (da - db);
				// Leaving the kept side, the corner starts the bisector side; entering it, the original side goes on.
				result.Add(new Corner { x = a.x + (b.x - a.x) * t, y = a.y + (b.y - a.y) * t, side = da < 0 ? other : a.side });
			}
			else if (da <= 0 && db > 0)
			{
				// a lies on the bisector and the side leaves the kept half: the cell now follows the bisector from a.
				Corner last = result[result.Count - 1];
				last.side = other;
				result[result.Count - 1] = last;
			}
		}
	}
}

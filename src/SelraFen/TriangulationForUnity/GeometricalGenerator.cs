/*
 * Shared base for geometry generators that checks Unity Vector3 input before triangulation and
 * converts it into the triangulation library's vertex type. The 2D check accepts either a point
 * set or a boundary of at least three points, plus optional holes of at least three points each.
 * The 3D check needs at least four points. Failed checks log a Unity warning and return false
 * rather than throwing, so subclasses should test the result before passing the same arrays to
 * VectorToVertex.
 */
using TriangulationLibrary;
using TriangulationLibrary.Geometry;
using UnityEngine;
using System.ComponentModel;

namespace SelraFen.TriangulationForUnity
{
public abstract class GeometricalGenerator
{
	/// <summary>
	/// Created once per generator instance and available to subclasses.
	/// </summary>
	protected BackgroundWorker bg = new BackgroundWorker ();

	protected bool ValidateInput2D(Vector3[] points)
	{
		// Point-only variant: with no boundary or holes, only the point count is checked.
		return this.ValidateInput2D(points, null, null);
	}

	protected bool ValidateInput2D(Vector3[] points, Vector3[] boundary, Vector3[][] holes)
	{
		bool res = true;
		// A null points array is tolerated when a boundary is supplied, because every later test
		// reads points only when boundary is null.
		if( points == null && boundary == null )
		{
			Debug.LogWarning("Input is null! Please provide an array of Vector3 points");
			res = false;
		}
		else
		{
			// Check the boundary if it's not empty
			if( boundary == null && points.Length < 3)
			{
				Debug.LogWarning("The input points should contain at least 3 Vector3 points! Please add more points to the input array");
				res = false;
			}
			else if( boundary != null && boundary.Length < 3)
			{
				Debug.LogWarning("The input points that represent the boundary should contain at least 3 points! Please add more points to the boundary array");
				res = false;
			}
			else
			{
				// Now check the holes
				if( holes != null && holes.Length > 0)
				{
					// Stops at the first null or short hole, so only one warning is logged however
					// many holes are bad.
					for (int i = 0; i < holes.Length; i++) 
					{
						if (holes[i] == null || holes[i].Length < 3) 
						{
							Debug.LogWarning("The boundary points of the should contain at least 3 Vector3 points! Please add more points to the holes array");
							res = false;
							break;
						}
					}
				}
			}
		}
		return res;
	}
	
	protected bool ValidateInput3D(Vector3[] points)
	{
		bool res = true;
		if( points == null)
		{
			Debug.LogWarning("Input is null! Please provide an array of Vector3 points");
			res = false;
		}
		else if( points.Length < 4)
		{
			Debug.LogWarning("The input points should contain at least 4 Vector3 points! Please add more points to the input array");
			res = false;
		}
		return res;
	}
	
	protected IVertex[] VectorToVertex(Vector3[] vectors)
	{
		// Requires a non-null array; the output has the same length and order as the input.
		IVertex[] vrtx = new IVertex[vectors.Length];
		for (int i = 0; i < vectors.Length; i++) 
		{
			vrtx[i] = new Vertex(vectors[i]);
		}
		
		return vrtx;
	}
}
}

using UnityEngine;

/// <summary>
/// Curve helpers; MainMenuCamera drifts the menu camera along a Bezier curve through random points.
/// </summary>
public static class JALVIRIOCurves
{
	public static class BezierCurve
	{
		/// <summary>
		/// numPoints evenly spaced samples (t from 0 to 1) of the Bezier curve whose control points are
		/// controlPoints, by de Casteljau's algorithm.
		/// </summary>
		public static Vector2[] Bezier2D(Vector2[] controlPoints, int numPoints)
		{
			Vector2[] result = new Vector2[numPoints];
			Vector2[] work = new Vector2[controlPoints.Length];
			for (int i = 0; i < numPoints; i++)
			{
				float t = numPoints > 1 ? i / (float)(numPoints - 1) : 0f;
				System.Array.Copy(controlPoints, work, work.Length);
				for (int n = work.Length - 1; n > 0; n--)
				{
					for (int j = 0; j < n; j++)
					{
						work[j] = Vector2.Lerp(work[j], work[j + 1], t);
					}
				}
				result[i] = work.Length > 0 ? work[0] : Vector2.zero;
			}
			return result;
		}
	}
}

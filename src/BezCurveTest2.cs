/*
 * Draws a closed curve through a ring of control points as scene gizmos. OnDrawGizmos samples
 * qualitySegments parameters from 0 to 1 and joins the positions that PositionAtT returns with
 * lines. PositionAtT splits the parameter into one span per point and blends cubic Bernstein
 * evaluations of overlapping four-point windows, using WrapValue so indices wrap around the ring.
 */
using UnityEngine;

public class BezCurveTest2 : MonoBehaviour
{
	public Vector3[] points;

	public int qualitySegments = 80;

	private Vector3 PositionAtT(float t)
	{
		Vector3 result = default(Vector3);
		int numPoints = points.Length;
		// With 5 points each span covers 0.2, so t = 0.25 gives segmentPosition 1.25, idx 1 and
		// segmentFraction 0.25, and the first branch blends the previous and centred windows at
		// weight 0.5.
		float segmentLength = 1f / numPoints;
		float segmentPosition = t / segmentLength;
		int idx = Mathf.FloorToInt(segmentPosition);
		float segmentFraction = segmentPosition - idx;
		Vector3 p0 = points[WrapValue(idx - 1, numPoints)];
		Vector3 p1 = points[WrapValue(idx, numPoints)];
		Vector3 p2 = points[WrapValue(idx + 1, numPoints)];
		Vector3 p3 = points[WrapValue(idx + 2, numPoints)];
		Vector3 centredWindowPoint = Mathf.Pow(1f - t, 3f) * p0 + 3f * Mathf.Pow(1f - t, 2f) * t * p1 + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2 + Mathf.Pow(t, 3f) * p3;
		if (segmentFraction < 0.5f)
		{
			p0 = points[WrapValue(idx - 2, numPoints)];
			p1 = points[WrapValue(idx - 1, numPoints)];
			p2 = points[WrapValue(idx, numPoints)];
			p3 = points[WrapValue(idx + 1, numPoints)];
			Vector3 previousWindowPoint = Mathf.Pow(1f - t, 3f) * p0 + 3f * Mathf.Pow(1f - t, 2f) * t * p1 + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2 + Mathf.Pow(t, 3f) * p3;
			result = Vector3.Lerp(previousWindowPoint, centredWindowPoint, segmentFraction * 2f);
		}
		else
		{
			p0 = points[WrapValue(idx, numPoints)];
			p1 = points[WrapValue(idx + 1, numPoints)];
			p2 = points[WrapValue(idx + 2, numPoints)];
			p3 = points[WrapValue(idx + 3, numPoints)];
			Vector3 nextWindowPoint = Mathf.Pow(1f - t, 3f) * p0 + 3f * Mathf.Pow(1f - t, 2f) * t * p1 + 3f * (1f - t) * Mathf.Pow(t, 2f) * p2 + Mathf.Pow(t, 3f) * p3;
			result = Vector3.Lerp(centredWindowPoint, nextWindowPoint, (segmentFraction - 0.5f) * 2f);
		}
		return result;
	}

	private void OnDrawGizmos()
	{
		int numPoints = points.Length;
		// With four or fewer points nothing is drawn, which also keeps WrapValue from ever getting
		// a zero max here.
		if (numPoints <= 4)
		{
			return;
		}
		for (int i = 0; i < numPoints; i++)
		{
			Gizmos.DrawSphere(points[i], 0.1f);
		}
		Vector3 previousCurvePoint = default(Vector3);
		for (int j = 0; j < qualitySegments; j++)
		{
			float t = j / (qualitySegments - 1f);
			Vector3 curvePoint = PositionAtT(t);
			if (j > 0)
			{
				Gizmos.DrawLine(previousCurvePoint, curvePoint);
			}
			previousCurvePoint = curvePoint;
		}
	}

	private int WrapValue(int value, int max)
	{
		value %= max;
		if (value < 0f)
		{
			value = max + value;
		}
		return value;
	}
}

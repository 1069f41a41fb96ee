using UnityEngine;

public class BezCurveTest2 : MonoBehaviour
{
	public Vector3[] points;

	public int qualitySegments = 80;

	/// <summary>
	/// Use t in 0..1 across the whole loop. Each of the points.Length points owns one segment, and
	/// indices wrap, so t=1 returns to the start.
	/// </summary>
	private Vector3 PositionAtT(float t)
	{
		Vector3 result = default(Vector3);
		int num = points.Length;
		float num2 = 1f / (float)num;
		float num3 = t / num2;
		int idx = Mathf.FloorToInt(num3);
		float num4 = num3 - (float)idx;
		Vector3 vector = points[WrapValue(idx - 1, num)];
		Vector3 vector2 = points[WrapValue(idx, num)];
		Vector3 vector3 = points[WrapValue(idx + 1, num)];
		Vector3 vector4 = points[WrapValue(idx + 2, num)];
		Vector3 vector5 = Mathf.Pow(1f - t, 3f) * vector + 3f * Mathf.Pow(1f - t, 2f) * t * vector2 + 3f * (1f - t) * Mathf.Pow(t, 2f) * vector3 + Mathf.Pow(t, 3f) * vector4;
		// In each half of a segment, the centred four-point window is blended toward the
		// neighbouring window. The weight runs from 0 to 1 across that half. Example: 5 points,
		// t=0.3 → idx 1, fraction 0.5 → weight 0.
		if (num4 < 0.5f)
		{
			vector = points[WrapValue(idx - 2, num)];
			vector2 = points[WrapValue(idx - 1, num)];
			vector3 = points[WrapValue(idx, num)];
			vector4 = points[WrapValue(idx + 1, num)];
			Vector3 a = Mathf.Pow(1f - t, 3f) * vector + 3f * Mathf.Pow(1f - t, 2f) * t * vector2 + 3f * (1f - t) * Mathf.Pow(t, 2f) * vector3 + Mathf.Pow(t, 3f) * vector4;
			result = Vector3.Lerp(a, vector5, num4 * 2f);
		}
		else
		{
			vector = points[WrapValue(idx, num)];
			vector2 = points[WrapValue(idx + 1, num)];
			vector3 = points[WrapValue(idx + 2, num)];
			vector4 = points[WrapValue(idx + 3, num)];
			Vector3 b = Mathf.Pow(1f - t, 3f) * vector + 3f * Mathf.Pow(1f - t, 2f) * t * vector2 + 3f * (1f - t) * Mathf.Pow(t, 2f) * vector3 + Mathf.Pow(t, 3f) * vector4;
			result = Vector3.Lerp(vector5, b, (num4 - 0.5f) * 2f);
		}
		return result;
	}

	private void OnDrawGizmos()
	{
		int num = points.Length;
		// At least 5 points are required before anything is drawn.
		if (num <= 4)
		{
			return;
		}
		for (int i = 0; i < num; i++)
		{
			Gizmos.DrawSphere(points[i], 0.1f);
		}
		Vector3 b = default(Vector3);
		for (int j = 0; j < qualitySegments; j++)
		{
			// The divisor qualitySegments-1 makes the last sample land exactly on t=1.
			float t = (float)j / ((float)qualitySegments - 1f);
			Vector3 vector = PositionAtT(t);
			if (j > 0)
			{
				Gizmos.DrawLine(b, vector);
			}
			b = vector;
		}
	}

	private int WrapValue(int value, int max)
	{
		// C# % keeps the sign of the dividend, so -1 % 5 is -1. The adjustment maps it to 4.
		value %= max;
		if (value < 0f)
		{
			value = max + value;
		}
		return value;
	}
}

/*
 * Draws a viewport overlay every LateUpdate that shows how speed scales with direction. It draws a
 * reference circle, a yellow outline scaled by SpeedModificationForAngle, and red and blue lines
 * along PlayerMoveVector at full and scaled length.
 */
using UnityEngine;

public class PlayerDebug : MonoBehaviour
{
	public static Vector3 PlayerForward = Vector3.forward;

	public static Vector3 PlayerMoveVector = Vector3.forward;

	private const float PIRecip = 1f / Mathf.PI;

	private void LateUpdate()
	{
		// The z value 0.1 is the distance from the camera that ViewportToWorldPoint uses.
		DrawRunSpeedCircle(new Vector3(0.5f, 0.5f, 0.1f), 0.1f);
	}

	private void DrawRunSpeedCircle(Vector3 viewportPosition, float radius)
	{
		Camera drawCamera = GLRendering.DrawCamera;
		float radiusX = radius;
		// Viewport units are fractions of screen width and height, so y is stretched by the aspect
		// ratio to keep the circle round. At 1920x1080, 0.1 becomes about 0.178, and both come to
		// 192 pixels.
		float radiusY = radiusX * (Screen.width / (float)Screen.height);
		int segments = 60;
		float step = 1f / segments * (Mathf.PI * 2f);
		for (int i = 0; i < segments; i++)
		{
			float angle = i * step;
			// The last of the 60 segments ends at angle 0, which closes the loop.
			float nextAngle = ((i != segments - 1f) ? ((i + 1) * step) : 0f);
			float speed = SpeedModificationForAngle(angle);
			float nextSpeed = SpeedModificationForAngle(nextAngle);
			GLRendering.DrawLine(drawCamera.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(angle) * radiusX, Mathf.Cos(angle) * radiusY, 0f)), drawCamera.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(nextAngle) * radiusX, Mathf.Cos(nextAngle) * radiusY, 0f)));
			GLRendering.DrawLine(drawCamera.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(angle) * radiusX * speed, Mathf.Cos(angle) * radiusY * speed, 0f)), drawCamera.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(nextAngle) * radiusX * nextSpeed, Mathf.Cos(nextAngle) * radiusY * nextSpeed, 0f)), Color.yellow);
		}
		// Atan2(x, y) measures the angle from +y, matching the Sin-for-x, Cos-for-y layout, and
		// returns a value from -π to π.
		float moveAngle = Mathf.Atan2(PlayerMoveVector.x, PlayerMoveVector.y);
		float moveSpeed = SpeedModificationForAngle(moveAngle);
		GLRendering.DrawLine(drawCamera.ViewportToWorldPoint(viewportPosition), drawCamera.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(moveAngle) * radiusX, Mathf.Cos(moveAngle) * radiusY, 0f)), Color.red);
		GLRendering.DrawLine(drawCamera.ViewportToWorldPoint(viewportPosition), drawCamera.ViewportToWorldPoint(viewportPosition + new Vector3(Mathf.Sin(moveAngle) * radiusX * moveSpeed, Mathf.Cos(moveAngle) * radiusY * moveSpeed, 0f)), Color.blue);
	}

	private float SpeedModificationForAngle(float angle)
	{
		if (angle > Mathf.PI)
		{
			angle = Mathf.PI * 2f - angle;
		}
		// Angles past π are mirrored and Abs covers negative angles, so the factor is symmetric: 1
		// at 0, about 0.81 at π/2, and 0.5 at π.
		return Mathf.LerpUnclamped(1f, 0.5f, Mathf.Pow(Mathf.Abs(angle) * PIRecip, 1.4f));
	}
}

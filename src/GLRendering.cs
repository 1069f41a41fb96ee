/*
 * Static front end that forwards line drawing and the draw camera to the first DrawLines component
 * found in the scene, looked up lazily and then cached.
 */
using UnityEngine;

public static class GLRendering {
	private static DrawLines ThisDrawLinesComponent;
	public static DrawLines DrawLinesComponent {
		get {
			// Unity's bool check also treats a destroyed component as missing, so a new lookup
			// runs; with no DrawLines in the scene this returns null.
			if (!ThisDrawLinesComponent) {
				ThisDrawLinesComponent = (DrawLines)GameObject.FindObjectOfType(typeof(DrawLines));
			}
			return ThisDrawLinesComponent;
		}
	}

	public static void DrawLine(Vector3 startPoint, Vector3 endPoint) {

		DrawLinesComponent.DrawLine(startPoint, endPoint);

	}

	public static void DrawLine(Vector3 startPoint, Vector3 endPoint, Color useColour) {
		DrawLinesComponent.DrawLine(startPoint, endPoint, useColour);
	}

    public static Camera DrawCamera {
		get {
			return DrawLinesComponent.DrawCamera;
		}
	}
}

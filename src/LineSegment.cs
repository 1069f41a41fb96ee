/*
 * Plain data holder for one coloured line; by default it is a white unit segment from the origin
 * along +Z.
 */
using UnityEngine;

public class LineSegment {
	public Vector3 startPoint = Vector3.zero;
	public Vector3 endPoint = Vector3.forward;
	public Color useColour = Color.white;

	public LineSegment() {

	}

	public LineSegment(Vector3 startPoint, Vector3 endPoint) {
		this.startPoint = startPoint;
		this.endPoint = endPoint;
	}

	public LineSegment(Vector3 startPoint, Vector3 endPoint, Color useColour) {
		this.startPoint = startPoint;
		this.endPoint = endPoint;
		this.useColour = useColour;
	}
}

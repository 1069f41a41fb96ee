/*
 * Queues world-space line segments during the frame and draws them all with GL lines after the
 * attached camera renders. DrawLine only adds to the list; OnPostRender draws the list and empties
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawLines : MonoBehaviour
{
	public Material lineMaterial;

	public Camera DrawCamera => GetComponent<Camera>();

	////////////////////////////////////////////////////////
	public void DrawLine(Vector3 startPoint, Vector3 endPoint)
	{
		lineSegments.Add(new LineSegment(startPoint, endPoint));
	}

	////////////////////////////////////////////////////////
	public void DrawLine(Vector3 startPoint, Vector3 endPoint, Color useColour)
	{
		lineSegments.Add(new LineSegment(startPoint, endPoint, useColour));
	}

	////////////////////////////////////////////////////////
	private void OnPostRender()
	{
		int totalSegments = lineSegments.Count;
		// Without a material, nothing is drawn and the list is not cleared, so segments keep
		// collecting until a material is set.
		if (lineMaterial && totalSegments > 0)
		{
			GL.PushMatrix();
			lineMaterial.SetPass(0);
			GL.Begin(GL.LINES);
			for (int i = 0; i < totalSegments; ++i)
			{
				GL.Color(lineSegments[i].useColour);
				GL.Vertex(lineSegments[i].startPoint);
				GL.Vertex(lineSegments[i].endPoint);
			}
			GL.End();
			GL.PopMatrix();

			lineSegments.Clear();
		}
	}

	private readonly List<LineSegment> lineSegments = new List<LineSegment>();
}

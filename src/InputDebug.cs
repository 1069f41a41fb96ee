/*
 * Records the mouse position every frame in a 1024-entry ring buffer, wrapping the write index
 * back to zero.
 */
using UnityEngine;

public class InputDebug : MonoBehaviour
{
	const int BufferLength = 1024;
	Vector2[] mouseInputs = new Vector2[BufferLength];
	int currentIndex = 0;

	void Update()
	{
		var mousePos = Input.mousePosition;
		mouseInputs[currentIndex] = new Vector2(mousePos.x, mousePos.y);
		currentIndex++;
		if (currentIndex >= BufferLength)
			currentIndex = 0;
	}

	private void OnGUI()
	{
	}
}

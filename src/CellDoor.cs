/*
 * Slides the door along its own right axis by moveAmount over about one second when Open is
 * called, then sets it exactly on the end point.
 */
using System.Collections;
using UnityEngine;

public class CellDoor : MonoBehaviour
{
	public float moveAmount = 1.2f;

	private const float MoveSpeed = 1f;

	private Vector3 originalPosition;

	private void Awake()
	{
		originalPosition = base.transform.position;
	}

	public void Open()
	{
		StartCoroutine(OpenDoorRoutine());
	}

	private IEnumerator OpenDoorRoutine()
	{
		Vector3 openPos = originalPosition + base.transform.right * moveAmount;
		for (float t = 0f; t < 1f; t += Time.deltaTime)
		{
			base.transform.position = Vector3.Lerp(originalPosition, openPos, t);
			yield return null;
		}
		// The loop stops before t reaches 1, so this final assignment lands the door on openPos.
		base.transform.position = openPos;
	}
}

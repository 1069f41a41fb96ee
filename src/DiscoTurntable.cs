/*
 * Spins the record about its local Z axis at 80 degrees per second, starting from a random angle.
 */
using UnityEngine;

public class DiscoTurntable : MonoBehaviour
{
	public Transform record;

	private void Start()
	{
		record.Rotate(0f, 0f, UnityEngine.Random.Range(0f, 180f), Space.Self);
	}

	private void Update()
	{
		record.Rotate(0f, 0f, 80f * Time.deltaTime, Space.Self);
	}
}

/*
 * While a living player is inside, add scales with their local z depth: at z 7.5 with maxD 15 and
 * maxAdd -25, add is -12.5. The beam occlusion reads it, and it keeps its last value after exit.
 */
using UnityEngine;

public class BeneathHubBoardRoomTrigger : MonoBehaviour
{
	public float maxD = 15f;

	public float maxAdd = -25f;
	
	private bool playerIsInside;

	public float add;

	public float minD;

	private void Update()
	{
		if (playerIsInside)
		{
			Vector3 point = base.transform.InverseTransformPoint(CharacterManager.player.GetTargetPosition());
			
			add = Mathf.Clamp01(point.z / maxD) * maxAdd;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player && player.health > 0f)
		{
			playerIsInside = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player && player.health > 0f)
		{
			playerIsInside = false;
		}
	}
}

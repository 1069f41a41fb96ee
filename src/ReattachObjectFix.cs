/*
 * Reparents attach under attachTo whenever this component is disabled or destroyed, or when Run is
 * called.
 */
using UnityEngine;

public class ReattachObjectFix : MonoBehaviour
{
	public Transform attach, attachTo;

	void OnDisable()
	{
		Run();
	}

	void OnDestroy()
	{
		Run();
	}

	public void Run()
	{
		attach.parent = attachTo;
	}
}

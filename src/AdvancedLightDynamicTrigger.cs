/*
 * Serves as one face's trigger volume: it sets up a convex trigger collider and a frozen
 * Rigidbody, holds its rotation fixed and forwards enter and exit events with its face index to
 * the parent renderer.
 */
using UnityEngine;

public class AdvancedLightDynamicTrigger : MonoBehaviour
{
	public int triggerIndex;
    public AdvancedLightDynamicRenderer parentRenderer;
	public bool forceRotation = false;
	public Quaternion forcedRotation;
	private MeshCollider meshCollider;

	void OnEnable()
	{
		// Added only once across re-enables; a trigger MeshCollider has to be convex.
		if (meshCollider == null) meshCollider = gameObject.AddComponent<MeshCollider>();
		meshCollider.convex = true;
		meshCollider.isTrigger = true;

		// A Rigidbody lets the trigger raise events, and freezing it stops physics from moving the
		// volume.
		Rigidbody rigidbody = GetComponent<Rigidbody>();
		if (rigidbody == null) rigidbody = gameObject.AddComponent<Rigidbody>();
		rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
		rigidbody.useGravity = false;
	}

	void LateUpdate()
	{
		// With forceRotation set, re-applies the fixed world rotation every frame so turning the
		// parent light does not turn this face.
		if (forceRotation) transform.rotation = forcedRotation;
	}

	void OnTriggerEnter(Collider other)
	{
		parentRenderer.ObjectEnteredFrustum(triggerIndex, other);
	}

	void OnTriggerExit(Collider other)
	{
		parentRenderer.ObjectExitedFrustum(triggerIndex, other);
	}

	public void AssignMesh(Mesh mesh)
	{
		// Requires OnEnable to have run first, because meshCollider is created there.
		meshCollider.sharedMesh = mesh;
		meshCollider.convex = true;
	}
}

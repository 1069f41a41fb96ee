/*
 * After animation each frame, moves this transform by translate expressed in translateRelative's
 * axes and moves otherTransformOpposite by the opposite amount.
 */
using UnityEngine;

public class LateUpdateTransform : MonoBehaviour {
	
	public Vector3 translate;
	public Transform translateRelative;
	public Transform otherTransformOpposite;

	private Vector3 previousLocalPosition;
	
	private Enemy enemy;
	
	private void OnEnable() {
		enemy = GetComponentInParent<Enemy>();
	}

	private void LateUpdate() {

		// Removes itself once the reference transform is gone or the parent enemy dies.
		if (translateRelative == null || (enemy && enemy.isDead)) {
			Destroy( this );
			return;
		}

		if (!enemy || !enemy.IsKnockedDown) {
			
			Vector3 localPos = transform.localPosition;
			// An unchanged local position means the last offset is still applied, so adding it
			// again would stack; nothing runs while the enemy is knocked down.
			if (localPos.x != previousLocalPosition.x || localPos.y != previousLocalPosition.y || localPos.z != previousLocalPosition.z) {
				Vector3 newTranslate = translateRelative.TransformVector( translate );
				transform.Translate( newTranslate, Space.World );
				
				if (otherTransformOpposite) {
					otherTransformOpposite.Translate( -newTranslate, Space.World );
				}
				
				previousLocalPosition = transform.localPosition;
			}
		}
	}

}

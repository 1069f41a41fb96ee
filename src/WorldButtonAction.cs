/*
 * Base action with do-nothing hooks; a press always succeeds unless a subclass overrides it.
 */
using UnityEngine;

public class WorldButtonAction : MonoBehaviour {

	public virtual void Init(WorldButton worldButton) {}

	public virtual bool DoPressAction() {
		return true;
	}

	public virtual void DoUnpressAction() {}

	public virtual void CheckText() {}
}

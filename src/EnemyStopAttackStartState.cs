/*
 * Declares no callbacks, so it adds no behaviour to the states it is attached to.
 */
using UnityEngine;

public class EnemyStopAttackStartState : StateMachineBehaviour {

}

using UnityEngine;

//When possible use the StateMachineBehaviour on the Animator instead of this component
public class EnemySubAnimationHandler : MonoBehaviour {

	public Enemy enemy;

	[Beebyte.Obfuscator.SkipRename]
	public void DoAttackDamage(float damage) {
		enemy.DoAttackDamage( damage );
	}

	[Beebyte.Obfuscator.SkipRename]
	public void DoWooshSound(float sound) {
		enemy.DoWooshSound( sound );
	}

	[Beebyte.Obfuscator.SkipRename]
	public void LeftFootSound(AnimationEvent evt) {
		enemy.LeftFootSound( evt );
	}

	[Beebyte.Obfuscator.SkipRename]
	public void RightFootSound(AnimationEvent evt) {
		enemy.RightFootSound( evt );
	}

}

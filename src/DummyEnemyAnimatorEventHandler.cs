using UnityEngine;
/// <summary>Class to fill in the missing functions referenced in animation events</summary>
public class DummyEnemyAnimatorEventHandler : MonoBehaviour
{
	/// <summary>
	/// SkipRename keeps the method name the animation events look up by string.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void DoAttackDamage(float damage)
	{
		
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void DoWooshSound(float sound)
	{
		
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void LeftFootSound(float sound)
	{
		
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void RightFootSound(float sound)
	{
		
	}
}

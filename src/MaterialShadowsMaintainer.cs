/*
 * Exposes shadow on/off material lists and a layer choice for a level maintenance step ranked at
 * order 1.
 */
using UnityEngine;

public class MaterialShadowsMaintainer : LevelMaintainer 
{
	public Material[] shadowsOn;
	public Material[] shadowsOff;
	public bool setShadowsOffLayerMask;
	public SingleUnityLayer shadowsOffLayerMask;

	public override int Order { get { return 1; } }

	public override void RunMaintenance()
	{
	}
}

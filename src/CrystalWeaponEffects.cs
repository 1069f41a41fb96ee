/*
 * Swaps one material across all listed renderers as the weapon changes state: glow when spawned
 * kinematic or on request, held on player pickup, broken on break.
 */
using UnityEngine;

public class CrystalWeaponEffects : WeaponEffect
{
    public Material nonHeldMaterial;
    public Material heldMaterial;
    public Material brokenMaterial;

    public Renderer[] renderers;

	public override void PostSpawn(Weapon weapon)
	{
		if(weapon.rigidbodyKinematicBeforePickup)
		{
            ApplyMaterial(nonHeldMaterial);
        }
	}

	public override void PlayerPickUp()
	{
        ApplyMaterial(heldMaterial);
    }
	
    public override void Break()
	{
        ApplyMaterial(brokenMaterial);
    }

    public void UseGlowMaterial()
    {
        ApplyMaterial(nonHeldMaterial);
    }

    void ApplyMaterial(Material mat)
    {
        for(int i = 0; i < renderers.Length; ++i)
        {
            Renderer r = renderers[i];
            // Unity's bool check skips null or destroyed renderers, so gaps in the array are
            // harmless.
            if(r)
                r.sharedMaterial = mat;
        }
    }
}

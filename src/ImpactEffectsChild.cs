using UnityEngine;

/// <summary>
/// A weapon piece that gets its own bounce sound once it breaks off: ConvertToImpactEffects puts
/// an ImpactEffects on it with the sound of the ImpactEffects it hung under (bounceSound if there
/// was none) and removes this component.
/// </summary>
public class ImpactEffectsChild : MonoBehaviour
{
	public WeaponSoundData.BounceSound bounceSound = WeaponSoundData.BounceSound.WoodSmall;

	private ImpactEffects parentImpactEffects;

	private void Awake()
	{
		parentImpactEffects = GetComponentInParent<ImpactEffects>();
	}

	public void ConvertToImpactEffects()
	{
		ImpactEffects impactEffects = GetComponent<ImpactEffects>();
		if (!impactEffects)
		{
			impactEffects = gameObject.AddComponent<ImpactEffects>();
		}
		if (parentImpactEffects && parentImpactEffects != impactEffects)
		{
			parentImpactEffects.Copy(impactEffects);
		}
		else
		{
			impactEffects.bounceSound = bounceSound;
		}
		impactEffects.enabled = true;
		Destroy(this);
	}
}

/*
 * Flickers a stage light at random: every 0.02 to 0.5 seconds a coin flip turns the light on or
 * off and swaps the parent renderer's materials to the matching on or off set. This repeats until
 * the component is disabled, and the LightsOut modifier removes the component.
 */
using System.Collections;
using UnityEngine;

public class DiscoStageLights : MonoBehaviour
{
	private UnityEngine.Light thisLight;

	public Material[] lightsOnMaterials;

	public Material[] lightsOffMaterials;

	private Renderer bulbRenderer;

	private void OnEnable()
	{
		bulbRenderer = base.transform.parent.GetComponent<Renderer>();
		thisLight = GetComponent<UnityEngine.Light>();
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false))
		{
			base.enabled = false;
			UnityEngine.Object.Destroy(this);
		}
	}

	private IEnumerator Start()
	{
		thisLight.shadows = LightShadows.None;
		while (base.enabled)
		{
			bool lightOn = UnityEngine.Random.Range(0, 2) == 1;
			thisLight.enabled = lightOn;
			bulbRenderer.sharedMaterials = (lightOn ? lightsOnMaterials : lightsOffMaterials);
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.02f, 0.5f));
		}
	}
}

/*
 * Waits one frame, then finds the first VRMachine whose beingUsed flag is set and hands this
 * object's three renderer groups to that machine's animated image.
 */
using System.Collections;
using UnityEngine;

public class BeneathHubProjector : MonoBehaviour
{
	public VRMachine[] vrMachines;

	private DisplayAnimatedImage animatedImage;

	public Renderer[] regularRenderers;

	public Renderer[] whiteNoiseRenderers;

	public Renderer[] beamRenderers;

	private IEnumerator Start()
	{
		yield return null;
		vrMachines = Object.FindObjectsOfType<VRMachine>();
		bool foundMachineInUse = false;
		for (int i = 0; i < vrMachines.Length; i++)
		{
			if (vrMachines[i].beingUsed)
			{
				animatedImage = vrMachines[i].animatedImage;
				foundMachineInUse = true;
				break;
			}
		}
		if (foundMachineInUse)
		{
			animatedImage.AddMaterialToAdditionalRenderers(regularRenderers);
			animatedImage.AddWhiteNoiseMaterialToAdditionalRenderers(whiteNoiseRenderers);
			// The beam material is read from the first beam renderer, so this check keeps an empty
			// array from failing on index zero.
			if (beamRenderers.Length != 0)
			{
				animatedImage.AddProjectionRenderers(beamRenderers, beamRenderers[0].sharedMaterial);
			}
		}
	}
}

/*
 * Randomises chosen material slots on sets of renderers once on enable, then removes itself so the
 * choice is not made again. Each RendererSetup picks one option set at random, and each of its
 * entries copies one material from that set into one slot of its renderers.
 */
using UnityEngine;

public class RandomMaterialComplex : MonoBehaviour
{
	[System.Serializable]
	public class RendererSetup
	{
		[System.Serializable]
		public class MaterialOptions
		{
			public Material[] materials;
		}
		[System.Serializable]
		public class RendererMaterialSetup
		{
			public Renderer[] renderers;
			public int materialIndex;
			public int materialOptionIndex;
		}

		public MaterialOptions[] materialOptions;
		public RendererMaterialSetup[] rendererMaterialSetups;
	}

	public RendererSetup[] rendererSetups;

	void OnEnable()
	{
		for (int numSetups = rendererSetups.Length, setupIndex = 0; setupIndex < numSetups; ++setupIndex)
		{
			RendererSetup rendererSetup = rendererSetups[setupIndex];
			// Grab a random set of mateials from the possible options
			RendererSetup.MaterialOptions materials = rendererSetup.materialOptions[Random.Range(0, rendererSetup.materialOptions.Length)];

			// One option set is chosen per setup and shared by all its entries, so related
			// renderers end up with matching materials.
			for (int rendererSetupsLength = rendererSetup.rendererMaterialSetups.Length, rendererSetupsIndex = 0; rendererSetupsIndex < rendererSetupsLength; ++rendererSetupsIndex)
			{
				RendererSetup.RendererMaterialSetup rendererMaterialSetups = rendererSetup.rendererMaterialSetups[rendererSetupsIndex];

				for (int numRenderer = rendererMaterialSetups.renderers.Length, rendererIndex = 0; rendererIndex < numRenderer; ++rendererIndex)
				{
					Material[] sharedMats = rendererMaterialSetups.renderers[rendererIndex].sharedMaterials;
					// materialOptionIndex picks from the chosen set and materialIndex is the
					// renderer's slot; with a chosen set of A and B, option index 1 and slot 2, B
					// goes into slot 2.
					sharedMats[rendererMaterialSetups.materialIndex] = materials.materials[rendererMaterialSetups.materialOptionIndex];
					// sharedMaterials returns a copy of the array, so the edited array has to be
					// assigned back for the change to apply.
					rendererMaterialSetups.renderers[rendererIndex].sharedMaterials = sharedMats;
				}
			}
		}

		// Destroy since we're done :D
		Destroy(this);
	}
}

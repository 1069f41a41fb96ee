/*
 * Replaces renderer materials with one material. This happens automatically a set number of frames
 * after Start when the static DoSuperhot flag is on, or on demand through DoReplace. The static
 * ReplaceMaterials helpers do the same for any GameObject's mesh renderers. Paths that search the
 * hierarchy keep materials named Transparent, Stencil1 or Mask1; the particularRenderers path
 * replaces every slot.
 */
using UnityEngine;


public class SuperhotMaterials : MonoBehaviour
{
    public Material replaceWithMaterial;
    public int delayFrames;
    public bool onlyParticularRenderers;
    public Renderer[] particularRenderers;

    public static bool DoSuperhot = false;
    public static Color32 SuperhotVoxelColour = new Color32(255, 0, 0, 0);

	public bool doAutomatically = true;

    /// <summary>
    /// DoSuperhot is read only after waiting delayFrames frames, so its value at that later frame
    /// decides, not its value at Start.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
		if (!doAutomatically)
			yield break;

        for (int i = 0; i < delayFrames; i++)
            yield return null;
        if (DoSuperhot)
            DoReplace();
    }

    public void DoReplace()
    {
		if (!onlyParticularRenderers)
		{
			// Covers this object and its active children, but only MeshRenderers; other renderer
			// types keep their materials.
			MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0, length = renderers.Length; i < length; i++)
			{
				// The sharedMaterials getter returns a copy of the array, so the edited array must
				// be assigned back to take effect.
				Material[] materials = renderers[i].sharedMaterials;
				for (int j = 0; j < materials.Length; j++)
				{
					if (materials[j].name != "Transparent" && materials[j].name != "Stencil1" && materials[j].name != "Mask1")
					{
						materials[j] = replaceWithMaterial;
					}
				}
				renderers[i].sharedMaterials = materials;
			}
		}
		else
		{
			for (int i = 0, length = particularRenderers.Length; i < length; i++)
			{
				Material[] materials = particularRenderers[i].sharedMaterials;
				for (int j = 0; j < materials.Length; j++)
				{
					materials[j] = replaceWithMaterial;
				}
				particularRenderers[i].sharedMaterials = materials;
			}
		}

    }

	public static void ReplaceMaterials(GameObject gameObject, Material material)
	{
		MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0, length = renderers.Length; i < length; i++)
		{
			Material[] materials = renderers[i].sharedMaterials;
			for (int j = 0; j < materials.Length; j++)
			{
				if (materials[j].name != "Transparent" && materials[j].name != "Stencil1" && materials[j].name != "Mask1")
				{
					materials[j] = material;
				}
			}
			renderers[i].sharedMaterials = materials;
		}
	}
	
	/// <summary>
	/// Renderers listed in ignoreRenderers are matched by reference and left unchanged, using a
	/// linear scan for each renderer.
	/// </summary>
	public static void ReplaceMaterials(GameObject gameObject, Renderer[] ignoreRenderers, Material material)
	{
		MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		int numIgnore = ignoreRenderers.Length;
		for (int i = 0, numRenderers = renderers.Length; i < numRenderers; i++)
		{
			bool ignore = false;
			for (int k = 0; k < numIgnore; k++)
			{
				if(ignoreRenderers[k] == renderers[i])
				{
					ignore = true;
					break;
				}
			}
			
			if(!ignore)
			{
				Material[] materials = renderers[i].sharedMaterials;
				for (int j = 0; j < materials.Length; j++)
				{
					if (materials[j].name != "Transparent" && materials[j].name != "Stencil1" && materials[j].name != "Mask1")
					{
						materials[j] = material;
					}
				}
				renderers[i].sharedMaterials = materials;
			}
		}
	}

}

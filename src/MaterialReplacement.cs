/*
 * Swaps materials that use the Standard shaders for one shared material built on Mobile/Diffuse.
 * Scene-wide replacement is available from the context menu, and single renderers can be done
 * through ReplaceMaterial.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialReplacement : MonoBehaviour
{
	public Shader[] replaceShaders;
	public Shader opaqueShader;
	public Shader transparentShader;
	public Shader transparentCutoutShader;

	private Material defaultMaterial;

	void OnEnable()
	{
		replaceShaders = new[] { Shader.Find("Standard (Specular setup)"), Shader.Find("Standard") };
		opaqueShader = Shader.Find("Mobile/Diffuse");
		defaultMaterial = new Material(opaqueShader);
	}

	[ContextMenu("Replace all Scene Materials")]
	void ReplaceAllMaterialsInScene()
	{
		Renderer[] allRenderers = FindObjectsOfType<Renderer>();
		for (int i = 0; i < allRenderers.Length; ++i)
		{
			ReplaceMaterial(allRenderers[i]);
		}
	}

	/// <summary>
	/// Caches each replaced source material so later renderers reuse the swap; materials with other
	/// shaders are not cached and are checked again each time. Because sharedMaterials returns an
	/// array copy, the edited array is written back only when something changed.
	/// </summary>
	Dictionary<Material, Material> replacements = new Dictionary<Material, Material>();
	public void ReplaceMaterial(Renderer renderer)
	{
		Material[] mats = renderer.sharedMaterials;
		int matsLength = mats.Length;
		bool anyChanges = false;
		for (int i = 0; i < matsLength; ++i)
		{
			Material mat = mats[i];
			if (mat == null)
			{
				continue;
			}
			Material replacement = mat;
			if(!replacements.TryGetValue(mat, out replacement))
			{
				replacement = mat;
				//see if we need to swap this material
				bool isReplaceShader = false;
				for(int shaderIndex = 0; shaderIndex < replaceShaders.Length; ++shaderIndex)
				{
					if(replaceShaders[shaderIndex] == mat.shader)
					{
						isReplaceShader = true;
						break;
					}
				}

				if(isReplaceShader)
				{
					replacement = defaultMaterial;
					replacements[mat] = replacement;
					anyChanges = true;
				}
			}
			else
			{
				anyChanges = true;
			}

			mats[i] = replacement;
		}
		if (anyChanges)
		{
			renderer.sharedMaterials = mats;
		}
	}
}

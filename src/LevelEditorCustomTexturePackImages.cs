/*
 * Shows a texture pack's five head previews, taken from its normal array, and five body previews.
 * Entries with no texture have their image disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorCustomTexturePackImages : MonoBehaviour
{
	public RawImage[] heads;
	public RawImage[] bodies;

	public void Clear()
	{
		for (int i = 0; i < 5; i++)
		{
			heads[i].texture = null;
			bodies[i].texture = null;
			heads[i].enabled = false;
			bodies[i].enabled = false;
		}
	}

	public void Set(UGCTexturePack texturePack)
	{
		for (int i = 0; i < 5; i++)
		{
			// Unity object truthiness treats a null or destroyed texture as missing. A disabled
			// image keeps its old texture but is not drawn.
			if (texturePack.normal[i])
			{
				heads[i].enabled = true;
				heads[i].texture = texturePack.normal[i];
			}
			else
			{
				heads[i].enabled = false;
			}
			if (texturePack.body[i])
			{
				bodies[i].enabled = true;
				bodies[i].texture = texturePack.body[i];
			}
			else
			{
				bodies[i].enabled = false;
			}
		}
	}
}

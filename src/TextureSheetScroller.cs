/*
 * Animates a renderer's texture through a private copy of its material. TextureScroller slides the
 * main texture offset continuously, while TextureSheetScroller steps through a grid of sheet
 * cells. Both disable themselves when there is no Renderer, and both destroy their material copy
 * in OnDestroy.
 */
using UnityEngine;


public class TextureScroller : MonoBehaviour
{
	private Material materialInstance;

	public Vector2 scrollAmount;

	void OnEnable()
	{
		Renderer r = GetComponent<Renderer>();

		if(r)
		{
			// The copy keeps offset changes from reaching other objects that share the original
			// material.
			materialInstance = new Material(r.sharedMaterial);
			r.sharedMaterial = materialInstance;
		}
		else
		{
			enabled = false;
		}
	}

	void OnDestroy()
	{
		if(materialInstance)
		{
			DestroyImmediate(materialInstance);
			materialInstance = null;
		}
	}

	void LateUpdate()
	{
		if(materialInstance)
		{
			materialInstance.mainTextureOffset += scrollAmount*Time.deltaTime;
		}
	}
}

public class TextureSheetScroller : MonoBehaviour
{
	public Vector2 gridSize;

	Material materialInstance;

	public float scrollSpeed = 1;

	public string textureName;

	float nextScroll;

	Vector2 currentPoint;
	Vector2 gridScale;

	int shaderPropName;

	void OnEnable()
	{
		nextScroll = scrollSpeed;
		// gridScale is one cell's fraction of the texture: a 4 by 2 grid gives 0.25 by 0.5.
		gridScale.x = 1f / gridSize.x;
		gridScale.y = 1f / gridSize.y;
		currentPoint.y = 1;

		shaderPropName = Shader.PropertyToID(textureName);

		Renderer r = GetComponent<Renderer>();

		if(r)
		{
			materialInstance = new Material(r.sharedMaterial);
			materialInstance.SetTextureScale(shaderPropName, gridScale);
			r.sharedMaterial = materialInstance;
		}
		else
		{
			enabled = false;
		}
	}

	void OnDestroy()
	{
		if(materialInstance)
		{
			DestroyImmediate(materialInstance);
			materialInstance = null;
		}
	}

	void LateUpdate()
	{
		if(materialInstance)
		{
			// nextScroll starts at scrollSpeed, so the first step comes after one second; after
			// that, steps come scrollSpeed times per second. With speed 4 on a 4 by 2 grid, x
			// rises 0.25 every quarter second and wraps to 0 after four steps. Each wrap drops y
			// by 0.5, and y returns to 1 when it reaches 0.
			nextScroll -= Time.deltaTime*scrollSpeed;

			if(nextScroll < 0)
			{
				nextScroll += 1;
				currentPoint.x += gridScale.x;

				if(currentPoint.x >= 1)
				{
					currentPoint.x = 0;
					currentPoint.y -= gridScale.y;

					if(currentPoint.y <= 0)
					{
						currentPoint.y = 1;
					}
				}
				materialInstance.SetTextureOffset(shaderPropName, currentPoint);
			}

		}
	}
}

/*
 * Registers a decoration parent's child renderers, lights and culls with an ObjectVisibility, and
 * thins its decorations with the level RNG. Features and props below full spawn chance are rolled
 * and removed, and each only-one-child group keeps one random child.
 */
using System;
using UnityEngine;
using FMODUnity;
using System.Reflection;

/// <summary>
/// Added to Module Decoration parent to track states of module stuff.
/// </summary>
public class ModuleDecorationParent : MonoBehaviour
{
	public BeneathDecorationFeature[] allFeatures;
	public BeneathProp[] allProps;
	public BeneathOnlyOneChild[] allOnlyOneChilds;
    public void AddRenderersToObjectVisibility()
    {
		ObjectVisibility visiblity = GetComponent<ObjectVisibility>();
		if (visiblity == null)
        {
			visiblity = gameObject.AddComponent<ObjectVisibility>();
		}
		visiblity.AddAllChildRenderers(false, true);
		visiblity.AddAllChildLights(true, true);
		visiblity.AddAllBeneathCulls();
	}

	public void DestroyPropsRandomly(LevelRNG levelRNG)
    {
		int length = allFeatures.Length;
		for (int i = 0; i < length; i++)
		{
			// Chance 0.3 with a roll of 0.7 removes it; a chance of 1 or more skips the roll, so
			// no draw is used.
			if (allFeatures[i] && allFeatures[i].spawnChance < 1 && levelRNG.Range(0, 1f) > allFeatures[i].spawnChance)
			{
				if (allFeatures[i])
				{
					GameObject go = allFeatures[i].gameObject;
					// Deactivated first because Destroy is deferred to the end of the frame, which
					// hides the object at once.
					go.SetActive(false);
					Destroy(go);
				}
			}
		}

		int arrayLength = allOnlyOneChilds.Length;
		for (int i = 0; i < arrayLength; i++)
		{
			if (allOnlyOneChilds[i] != null)
			{
				Transform trans = allOnlyOneChilds[i].transform;
				int childCount = trans.childCount;
				int keepIndex = levelRNG.Range(0, childCount);

				for (int x = 0; x < childCount; x++)
				{
					if (x != keepIndex)
					{
						// Destroy is deferred, so GetChild indices stay stable through this loop.
						Destroy(trans.GetChild(x).gameObject);
					}
				}
			}
		}

		int propArrayLength = allProps.Length;
		for (int i = 0; i < propArrayLength; i++)
		{
			if (allProps[i] != null)
			{
				if(allProps[i].spawnChance < 1 && levelRNG.Range(0, 1f) > allProps[i].spawnChance)
                {
					GameObject go = allProps[i].gameObject;
					go.SetActive(false);
					Destroy(go);
				}
			}
		}
	}
}

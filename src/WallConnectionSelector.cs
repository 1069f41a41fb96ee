/*
 * Selection marker for a wall connection shown as a single middle box, stretched to the given
 * width and to 0.6 of the given height around half height, and switched between selected and
 * unselected materials. SetBoxes places it and resets the highlight; Hide and Show toggle its
 * renderer and record the state.
 */
using UnityEngine;

public class WallConnectionSelector : MonoBehaviour
{
	public bool shown = true;
	public Renderer middleBox;

	public Material unselectedMaterialMiddle;
	public Material selectedMaterialMiddle;

	public UGCLevel.UGCVector2 position2D;

	public void Hide()
	{
		shown = false;
		middleBox.enabled = false;
	}

	public void Show()
	{
		shown = true;
		middleBox.enabled = true;
	}

	public void SetBoxes(UGCLevel.UGCVector2 position2DRelative, Vector3 position, float width, float height)
	{
		this.position2D = position2DRelative;
		this.transform.position = position;
		middleBox.transform.position = position + PrideTor.Vector3Up * height * 0.5f;
		middleBoxScale.x = width;
		middleBoxScale.y = height * 0.6f;
		this.middleBox.transform.localScale = middleBoxScale;
		Highlighted(false);
	}

	public void Highlighted(bool highlighted)
	{
		if (highlighted)
		{
			middleBox.sharedMaterial = selectedMaterialMiddle;
        }
		else
		{
			middleBox.sharedMaterial = unselectedMaterialMiddle;
		}
	}

	/// <summary>
	/// SetBoxes overwrites x and y; z stays 0.2.
	/// </summary>
	Vector3 middleBoxScale = new Vector3(0.2f, 0.5f, 0.2f);
}

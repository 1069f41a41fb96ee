/*
 * Selection marker for a wall corner: bottom, middle and top boxes along a vertical segment,
 * switched between selected and unselected materials. SetBoxes places them without any rotation
 * and resets the highlight; Hide and Show toggle all three renderers and record the state in
 * shown.
 */
using UnityEngine;

public class WallCornerSelector : MonoBehaviour
{
	public bool shown = true;
	public Renderer bottomBox;
	public Renderer middleBox;
	public Renderer topBox;

	public Material unselectedMaterialTopBottom;
	public Material unselectedMaterialMiddle;
	public Material selectedMaterialTopBottom;
	public Material selectedMaterialMiddle;

	public void Hide()
	{
		shown = false;
		bottomBox.enabled = false;
		middleBox.enabled = false;
		topBox.enabled = false;
	}

	public void Show()
	{
		shown = true;
		bottomBox.enabled = true;
		middleBox.enabled = true;
		topBox.enabled = true;
	}

	public void SetBoxes(Vector3 position, float height)
	{
		this.transform.position = position;
		this.bottomBox.transform.position = position;
		this.topBox.transform.position = position + PrideTor.Vector3Up * height;
		this.middleBox.transform.position = position + PrideTor.Vector3Up * height * 0.5f;
		// The middle box spans the full height here, unlike the 0.6 factor in the other wall
		// selectors; e.g. height 3 gives y scale 3 centred at 1.5.
		this.middleBoxScale.y = height;
		this.middleBox.transform.localScale = middleBoxScale;
		Highlighted(false);
	}

	public void Highlighted(bool highlighted)
	{
		if (highlighted)
		{
			bottomBox.sharedMaterial = topBox.sharedMaterial = selectedMaterialTopBottom;
			middleBox.sharedMaterial = selectedMaterialMiddle;
        }
		else
		{
			bottomBox.sharedMaterial = topBox.sharedMaterial = unselectedMaterialTopBottom;
			middleBox.sharedMaterial = unselectedMaterialMiddle;
		}
	}

	/// <summary>
	/// SetBoxes changes only y, so x and z stay 0.2.
	/// </summary>
	Vector3 middleBoxScale = new Vector3(0.2f, 0.5f, 0.2f);
}

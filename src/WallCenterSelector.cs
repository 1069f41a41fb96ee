/*
 * Selection marker for a point on a wall: bottom, middle and top boxes along a vertical segment,
 * turned along the wall and switched between selected and unselected materials. SetBoxes places
 * everything and resets the highlight, and isConnection widens the middle box and picks the
 * connection materials, so it should be set before SetBoxes.
 */
using UnityEngine;

public class WallCenterSelector : MonoBehaviour
{
	public bool shown = true;
	public Renderer bottomBox;
	public Renderer middleBox;
	public Renderer topBox;

	public Material unselectedMaterialTopBottom;
	public Material unselectedMaterialMiddle;
	public Material selectedMaterialTopBottom;
	public Material selectedMaterialMiddle;
	public Material unselectedMaterialMiddleConnection;
	public Material selectedMaterialMiddleConnection;

	public bool isConnection = false;

	public UGCLevel.UGCVector2 position2D;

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

	public void SetBoxes(UGCLevel.UGCVector2 position2DRelative, Vector3 position, float height, Vector3 rightDir)
	{
		this.position2D = position2DRelative;
		this.transform.position = position;
		// LookRotation needs a non-zero direction, so a zero vector falls back to +x.
		if(rightDir.x == 0 && rightDir.z == 0 && rightDir.y == 0)
        {
			rightDir.x = 1;
        }
		this.transform.rotation = Quaternion.LookRotation(rightDir);
		// A quarter turn about vertical after facing rightDir.
		this.transform.Rotate(0, 90, 0);
		this.bottomBox.transform.position = position;
		this.topBox.transform.position = position + PrideTor.Vector3Up * height;
		this.middleBox.transform.position = position + PrideTor.Vector3Up * height * 0.5f;
		// Height 3 puts the middle box centre at 1.5 with y scale 1.8; a connection's box is 1
		// wide instead of 0.2.
		middleBoxScale.x = (isConnection) ? 1.0f : 0.2f;
		middleBoxScale.y = height * 0.6f;
		this.middleBox.transform.localScale = middleBoxScale;
		Highlighted(false);
	}

	public void Highlighted(bool highlighted)
	{
		if (highlighted)
		{
			bottomBox.sharedMaterial = topBox.sharedMaterial = selectedMaterialTopBottom;
			middleBox.sharedMaterial = (isConnection) ? selectedMaterialMiddleConnection : selectedMaterialMiddle;
        }
		else
		{
			bottomBox.sharedMaterial = topBox.sharedMaterial = unselectedMaterialTopBottom;
			middleBox.sharedMaterial = (isConnection) ? unselectedMaterialMiddleConnection : unselectedMaterialMiddle;
		}
	}

	/// <summary>
	/// Default scale; SetBoxes overwrites x and y, and z stays 0.2.
	/// </summary>
	Vector3 middleBoxScale = new Vector3(0.2f, 0.5f, 0.2f);
}

/*
 * Base for menu elements with a height and a virtual Place; this version reports zero for both its
 * result and the width.
 */
using UnityEngine;

public class FinalMenuElement : MonoBehaviour
{
	public float height;

	public virtual float Place(float xPosition, float yPosition, float desiredWidth, out float width)
	{
		float result = 0f;
		width = 0f;
		return result;
	}
}

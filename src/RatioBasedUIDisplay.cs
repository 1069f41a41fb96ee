/*
 * Shows the image only on screens narrower than 16:9 when forBelow16By9 is set, otherwise only on
 * 16:9 or wider, rechecked every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatioBasedUIDisplay : MonoBehaviour
{
	private void LateUpdate()
	{
		bool below16By9 = Screen.width / (float)Screen.height < Ratio16By9;
		if (this.forBelow16By9 && !below16By9)
		{
			this.image.enabled = false;
			return;
		}
		if (!this.forBelow16By9 && below16By9)
		{
			this.image.enabled = false;
			return;
		}
		this.image.enabled = true;
	}

	public bool forBelow16By9;

	private const float Ratio16By9 = 1.7777778f;

	public Image image;
}

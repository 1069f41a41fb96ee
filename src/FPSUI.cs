/*
 * Shows the smoothed FPS string from TimeScaleManager while ShowFPS is on. The text component is
 * enabled or disabled only when that setting differs from its current state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FPSUI : MonoBehaviour
{
	private Text uiText;

	private Color goodColour = new Color(1f, 0.972549f, 0f, 1f);

	private Color notGoodColour = new Color(1f, 0.5f, 0f, 1f);

	private Color badColour = new Color(1f, 0f, 0f, 1f);

	private void OnEnable()
	{
		gameObject.SetActive(value: false);
	}

	private void Update()
	{
		bool enabled = uiText.enabled;
		if (!TimeScaleManager.ShowFPS && enabled)
		{
			uiText.enabled = false;
		}
		else if (TimeScaleManager.ShowFPS)
		{
			if (!enabled)
			{
				uiText.enabled = true;
			}
			uiText.text = TimeScaleManager.CurrentSmoothFPSString;
		}
	}
}

/*
 * Fills a Text with a version notice whose wording and visible height depend on whether the user
 * is authorized. After waitBeforeScrollSeconds it scrolls the text upward until its bottom is
 * visible, holds for resetAfterSeconds, then jumps back to the top and starts again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroficheReadout : MonoBehaviour
{
	public Text readoutText;
	public float screenHeight = 190;
	public float screenSpeed = 1;
	public float waitBeforeScrollSeconds = 3;
	public float resetAfterSeconds = 3;

	private float initialYOffset = -15;
	private float timeAtStart, timeAtEnd;

	private void Start()
	{
		if (GameManager.IsUserAuthorized())
		{
			readoutText.text = $"Early Access Version {PaintTheTownRed.EarlyAccessVersionNumber}\n-----\nExpect issues. Many improvements, new levels and content to come.\n\nPlease post any issues and suggestions on the Steam community forum.\n\n";
			readoutText.SetAllDirty();
			// The visible height differs between the two messages, which changes how far the text
			// scrolls.
			screenHeight = 200;
		}
		else
		{
			readoutText.text = $"Early Access Version {PaintTheTownRed.EarlyAccessVersionNumber}\n-----\nExpect issues. Many improvements, new levels and content to come.\n\nNo authorised Steam user detected. If you pirated this, please consider purchasing so we can continue to add more content and features.";
			readoutText.SetAllDirty();
			screenHeight = 230;
		}
	}

	private void Update()
	{
		// timeAtStart counts the pause before scrolling and is reset to 0 at each restart.
		if (timeAtStart > waitBeforeScrollSeconds)
		{
			// If preferredHeight is 300 and screenHeight 200, min = -15 + 100 = 85, so at speed 1
			// the scroll takes 100 s; text that fits gives min -15 and never scrolls.
			float min = initialYOffset + Mathf.Max(0, readoutText.preferredHeight - screenHeight);
			var pos = readoutText.rectTransform.anchoredPosition;

			if (pos.y < min)
			{
				timeAtEnd = 0;

				pos.y += Time.deltaTime * screenSpeed;

				// Clamping stops a large deltaTime step from carrying past the end position.
				if (pos.y > min)
					pos.y = min;
			}
			else
			{
				timeAtEnd += Time.deltaTime;

				if (timeAtEnd >= resetAfterSeconds)
				{
					timeAtStart = 0;
					timeAtEnd = 0;

					pos.y = initialYOffset;
				}
			}

			readoutText.rectTransform.anchoredPosition = pos;
		}
		else
		{
			timeAtStart += Time.deltaTime;
		}
	}
}

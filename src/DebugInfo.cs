/*
 * Shows a temporary debug message. ShowInfo stores the text and a duration in statics. LateUpdate
 * counts the duration down in unscaled time, keeps the text shown and updated until it runs out,
 * then hides it. With the default, a message stays for 5 s; a duration of 0 or less never shows
 * it. OnEnable clears any pending duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugInfo : MonoBehaviour
{
	private static float ShowTime = 0f;

	private static string InfoText = "";

	private Text text;

	private void OnEnable()
	{
		ShowTime = 0f;
		text = GetComponent<Text>();
		text.enabled = false;
	}

	private void LateUpdate()
	{
		if (ShowTime > 0f)
		{
			ShowTime -= Time.unscaledDeltaTime;
			if (ShowTime < 0f)
			{
				text.enabled = false;
			}
			else
			{
				if (!text.enabled)
				{
					text.enabled = true;
				}
				if (text.text != InfoText)
				{
					text.text = InfoText;
				}
			}
		}
	}

	public static void ShowInfo(string info, float showTime = 5f)
	{
		ShowTime = showTime;
		InfoText = info;
	}
}

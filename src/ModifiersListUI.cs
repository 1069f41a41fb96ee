/*
 * At level start, shows the active level modifiers as one translated, upper-case list in a label.
 * It fades in over 1 s, holds for 8 s and fades out over 2 s, then reappears once the game reports
 * death or win. The CanvasGroup is fetched in OnEnable, which Unity runs before the Start
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ModifiersListUI : MonoBehaviour
{
	private CanvasGroup canvasGroup;

	public Text modifierListLabel;

	private void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}

	private IEnumerator Start()
	{
		if (LevelModifiers.AreModifiersAllowedOnLevel())
		{
			int numActive = default(int);
			string[] activeNames = LevelModifiers.GetActiveNames(GameManager.IsUGC, out numActive);
			int i = numActive;
			if (i > 0)
			{
				modifierListLabel.text = LocalisationManager.Translate("MODIFIERS") + "\n\n";
				// Every name but the last ends with a newline, so the label has no trailing break;
				// e.g. two names give the header, a blank line, name1, name2.
				for (int j = 0; j < i - 1; j++)
				{
					Text label = modifierListLabel;
					label.text = label.text + LocalisationManager.Translate(activeNames[j].ToUpper()).ToUpper() + "\n";
				}
				modifierListLabel.text += LocalisationManager.Translate(activeNames[i - 1].ToUpper()).ToUpper();
				float t = 0f;
				while (t < 1f)
				{
					t += Time.deltaTime;
					canvasGroup.alpha = t;
					yield return null;
				}
				canvasGroup.alpha = 1f;
				t = 0f;
				while (t < 8f)
				{
					t += Time.deltaTime;
					yield return null;
				}
				t = 2f;
				while (t > 0f)
				{
					t -= Time.deltaTime;
					canvasGroup.alpha = t;
					yield return null;
				}
				canvasGroup.alpha = 0f;
				// Waits with the list hidden until the run ends in death or a win.
				while (!GameManager.DeadOrWon)
				{
					yield return null;
				}
				// Ignoring parent groups keeps the list visible even when an enclosing CanvasGroup
				// is faded.
				canvasGroup.ignoreParentGroups = true;
				canvasGroup.alpha = 1f;
			}
			else
			{
				// No active modifiers hides the panel; if modifiers are not allowed at all, alpha
				// is left untouched.
				canvasGroup.alpha = 0f;
			}
		}
	}
}

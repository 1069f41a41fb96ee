/*
 * Activates one of five stage objects in Awake, chosen by how many times CRY or RUI has been
 * reached; if neither flag is set or the count is zero, none is activated.
 */
using UnityEngine;

public class BeneathShortcutPortalProgress : MonoBehaviour
{
	public bool cry;

	public bool rui;

	public GameObject stage1;

	public GameObject stage2;

	public GameObject stage3;

	public GameObject stage4;

	public GameObject stage5;

	private void Awake()
	{
		if (this.cry)
		{
			// CRY maps counts 1 to 4 to stages 1 to 4, one each, and 5 or more to stage5.
			int timesReached = Beneath.progression.GetValue(Beneath.SavedValues.TimesReachedCRY).GetInt();
			if (timesReached >= 5)
			{
				this.stage5.SetActive(true);
				return;
			}
			if (timesReached == 1)
			{
				this.stage1.SetActive(true);
				return;
			}
			if (timesReached == 2)
			{
				this.stage2.SetActive(true);
				return;
			}
			if (timesReached == 3)
			{
				this.stage3.SetActive(true);
				return;
			}
			if (timesReached == 4)
			{
				this.stage4.SetActive(true);
				return;
			}
		}
		else if (this.rui)
		{
			// RUI maps ranges: 1 to stage1, 2 to stage2, 3 to 4 to stage3, 5 to 7 to stage4, and 8
			// or more to stage5.
			int timesReached = Beneath.progression.GetValue(Beneath.SavedValues.TimesReachedRUI).GetInt();
			if (timesReached >= 8)
			{
				this.stage5.SetActive(true);
				return;
			}
			if (timesReached == 1)
			{
				this.stage1.SetActive(true);
				return;
			}
			if (timesReached < 1)
			{
				return;
			}
			if (timesReached < 3)
			{
				this.stage2.SetActive(true);
				return;
			}
			if (timesReached < 5)
			{
				this.stage3.SetActive(true);
				return;
			}
			this.stage4.SetActive(true);
		}
	}
}

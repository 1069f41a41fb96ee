/*
 * Tracks whether a Player-tagged collider is inside the trigger. While one is, it shows a prompt
 * naming the current class and starts a run when button 3 is pressed. A client only asks the host
 * to start; the host or single player sets up the run and loads area 0 itself.
 */
using UnityEngine;

public class RunStartZone : MonoBehaviour
{
	public bool playerInZone;
	private float waitTestT;
	
	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag(PTTRTags.Player))
		{
			playerInZone = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// A single bool rather than a count, so the first Player-tagged exit clears it.
		if (playerInZone)
		{
			if (other.CompareTag(PTTRTags.Player))
			{
				playerInZone = false;
			}
		}
	}

	private void Update()
	{
		if (playerInZone)
		{
			// The prompt uses three orders: the class name first for right-to-left languages, a
			// fixed German phrase, and translated text followed by the class name otherwise.
			if (LocalisationManager.IsCurrentLanguageRightToLeft())
			{
				InteractUI.ShowInteract("' " + PTTRPlayer.classes[(int)Beneath.CurrentClass].name + "'" + LocalisationManager.Translate("go Beneath as"));
			}
			else if (LocalisationManager.CurrentLanguage.StartsWith("German"))
			{
				InteractUI.ShowInteract("als '" + PTTRPlayer.classes[(int)Beneath.CurrentClass].name + "' zu starten");
			}
			else
			{
				InteractUI.ShowInteract(LocalisationManager.Translate("go Beneath as") + " '" + PTTRPlayer.classes[(int)Beneath.CurrentClass].name + "'");
			}

			if (InputSystem.GetButtonDown(3))
			{
				StatsManager.UnlockAchievement("Go Beneath");

				if (NetworkManager.IsMultiplayerAndNotHost)
				{
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeBeneathRunStartRequest), PTTRNet.MessageTypeBeneathRunStartRequest);
				}
				else
				{
					Beneath.SetupNewRun(false);
					Beneath.LoadArea(0, 0);
				}
				
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gameplay analytics events (names and keys in PTTRAnalytics). No analytics service is present, so
/// an event is only written to the log; nothing is sent anywhere.
/// </summary>
public static class JALVIRIOAnalytics
{
	public static void LogUnityEvent(string eventName, Dictionary<string, object> eventData)
	{
		string message = "Analytics event: " + eventName;
		if (eventData != null)
		{
			foreach (KeyValuePair<string, object> pair in eventData)
			{
				message += " " + pair.Key + "=" + pair.Value;
			}
		}
		Debug.Log(message);
	}

	public static void LogGoogleEvent(string eventCategory, string eventAction, int value)
	{
		Debug.Log("Analytics event: " + eventCategory + " " + eventAction + " " + value);
	}
}

/*
 * Runs the multiplayer chat box: Y opens the input, Enter sends the trimmed text through NetChat
 * and NetworkManager, and Escape cancels. Update polls the NetChat.ChatUpdated flag to redraw the
 * last 15 messages. A focusTime timer fades the panel out between 10 and 14 seconds after the last
 * activity. The static WasTyping copies typing once per frame so other scripts can read it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatUI : MonoBehaviour
{
	private const float TimeToShow = 10f;

	private const float FadeTime = 4f;

	public bool typing;

	/// <summary>
	/// Written in LateUpdate, so Update code elsewhere sees the previous frame's typing state. That
	/// state is still true in the frame where Enter or Escape closes chat.
	/// </summary>
	public static bool WasTyping;

	public CanvasGroup canvasGroup;

	public CanvasGroup inputFieldCanvasGroup;

	public Text placeholder;

	public Text chatList;

	public InputField chatInput;

	private float focusTime;

	private void OnEnable()
	{
		if (!GameManager.InMenu && !NetworkManager.IsMultiplayer)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		chatList.text = "";
		chatInput.text = "";
		// On a later re-enable the panel starts fading at once. On the first enable, Start's
		// ChatUpdated resets the timer to 0.
		focusTime = 10f;
		if (!placeholder.enabled)
		{
			placeholder.enabled = true;
		}
	}

	private void OnDestroy()
	{
		WasTyping = false;
	}

	private void Start()
	{
		NetChat.ClearNotifications();
		ChatUpdated();
	}

	private void Update()
	{
		focusTime += Time.unscaledDeltaTime;
		if (LoadingScreen.IsShowing())
		{
			return;
		}
		if (!NetworkManager.IsMultiplayer)
		{
			typing = false;
			return;
		}
		else
		{
			if (!typing)
			{
				if (Input.GetKeyUp(KeyCode.Y))
				{
					typing = true;
				}
			}
			else if (Input.GetKeyDown(KeyCode.Escape))
			{
				chatInput.text = "";
				typing = false;
			}
			else if (typing && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
			{
				string message = chatInput.text.Trim();
				if (!string.IsNullOrEmpty(message))
				{
					NetChat.AddChatMessage(GameManager.GetUsername(), message);
					NetworkManager.SendChatMessage(message);
				}
				chatInput.text = "";
				typing = false;
			}
			if (typing)
			{
				focusTime = 0f;
				PTTRPlayer.UIPreventingMovement = true;
				if (EventSystem.current.currentSelectedGameObject != chatInput.gameObject)
				{
					EventSystem.current.SetSelectedGameObject(chatInput.gameObject);
				}
				if (placeholder.enabled)
				{
					placeholder.enabled = false;
				}
			}
			else
			{
				PTTRPlayer.UIPreventingMovement = false;
				if (EventSystem.current.currentSelectedGameObject == chatInput.gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
				if (!placeholder.enabled)
				{
					placeholder.enabled = true;
				}
			}
		}
		if (NetChat.ChatUpdated)
		{
			ChatUpdated();
			NetChat.ChatUpdated = false;
		}
		// While paused outside IsBeneath, the timer is held at 9, just under the 10 s fade start,
		// so chat stays fully visible.
		if (!GameManager.IsBeneath && GameManager.Paused && focusTime > 9f)
		{
			focusTime = 9f;
		}
		if (focusTime < 10f)
		{
			if (canvasGroup.alpha < 1f)
			{
				canvasGroup.alpha = 1f;
				inputFieldCanvasGroup.alpha = 1f;
			}
		}
		else if (focusTime < 14f)
		{
			// Example: focusTime 12 gives panel alpha 0.5 and input alpha 0.75. The input never
			// drops below 0.5.
			canvasGroup.alpha = 1f - (focusTime - 10f) / 4f;
			inputFieldCanvasGroup.alpha = 0.5f + canvasGroup.alpha * 0.5f;
		}
		else if (canvasGroup.alpha > 0f)
		{
			canvasGroup.alpha = 0f;
			inputFieldCanvasGroup.alpha = 0.5f;
		}
	}

	private void LateUpdate()
	{
		WasTyping = typing;
	}

	private void ChatUpdated()
	{
		focusTime = 0f;
		chatList.text = NetChat.ChatMessagesAsString(15);
	}
}

/*
 * Holds the chat log as a static list. The adders append a message or a coloured notification and
 * raise ChatUpdated, which ChatUI polls and clears. ChatMessagesAsString renders the newest
 * entries as rich text, and ClearNotifications drops notifications.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class NetChat
{
	public struct ChatMessage
	{
		public enum Type
		{
			Message,
			Notification
		}

		public string playerName;

		public string chatMessage;

		public Type type;

		public Color colour;

		public ChatMessage(string playerName, string chatMessage)
		{
			this.playerName = playerName;
			this.chatMessage = chatMessage;
			type = Type.Message;
			colour = Color.white;
		}

		public ChatMessage(string playerName, string chatMessage, Type type, Color colour)
		{
			this.playerName = playerName;
			this.chatMessage = chatMessage;
			this.type = type;
			this.colour = colour;
		}
	}

	public static bool ChatUpdated = false;

	private const string ChatMessageStringFormat = "<size=16><b>{0}:</b></size> {1}\n";

	private const string ChatNotificationStringFormat = "<size=16><color={0}><b>{1}</b></color></size>\n";

	private static StringBuilder stringBuilder = new StringBuilder();

	public static List<ChatMessage> Messages = new List<ChatMessage>();

	public static void AddChatMessage(string playerName, string chatMessage)
	{
		Messages.Add(new ChatMessage(playerName, chatMessage));
		ChatUpdated = true;
	}

	public static void AddChatNotification(string chatMessage, Color colour)
	{
		// The null player name, not the type field, is what marks a notification when rendering.
		Messages.Add(new ChatMessage(null, chatMessage, ChatMessage.Type.Notification, colour));
		ChatUpdated = true;
	}

	public static void ClearMessages()
	{
		// Does not raise ChatUpdated, so an open ChatUI keeps its old text until the next message
		// arrives.
		Messages.Clear();
	}

	public static string ChatMessagesAsString(int numRecentMessages = 10)
	{
		// The shared builder is emptied and trimmed before each call. Example: with 20 messages
		// and 15 requested, indices 5 to 19 are written; with 3 messages the start clamps to 0.
		stringBuilder.Length = 0;
		stringBuilder.Capacity = 0;
		int count = Messages.Count;
		int firstIndex = count - numRecentMessages;
		if (firstIndex < 0)
		{
			firstIndex = 0;
		}
		for (int i = firstIndex; i < count; i++)
		{
			if (Messages[i].playerName == null)
			{
				stringBuilder.Append(string.Format("<size=16><color={0}><b>{1}</b></color></size>\n", PrideTor.ColorToRGBHex(Messages[i].colour), Messages[i].chatMessage));
			}
			else
			{
				stringBuilder.Append(string.Format("<size=16><b>{0}:</b></size> {1}\n", Messages[i].playerName, Messages[i].chatMessage));
			}
		}
		return stringBuilder.ToString();
	}

	public static void ClearNotifications()
	{
		// Walks backwards so RemoveAt never shifts an entry that has not been visited yet.
		for (int messageIndex = Messages.Count - 1; messageIndex >= 0; messageIndex--)
		{
			if (Messages[messageIndex].type == ChatMessage.Type.Notification)
			{
				Messages.RemoveAt(messageIndex);
			}
		}
	}
}

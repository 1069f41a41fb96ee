/*
 * Shows health bars for up to three other players in a multiplayer session. Outside multiplayer,
 * Awake hides the panel and destroys this component. Each Update rebuilds the player slots when
 * the network player count changes. It then resizes each visible bar only when that player's
 * health differs from the cached value, using health * maxWidth.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerHealthBars : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public CanvasGroup player2CanvasGroup;

	public CanvasGroup player3CanvasGroup;

	public CanvasGroup player4CanvasGroup;

	public RectTransform player2Health;

	public RectTransform player3Health;

	public RectTransform player4Health;

	public float maxWidth = 500f;

	public Text player2Name;

	public Text player3Name;

	public Text player4Name;

	/// <summary>
	/// Starting at -1 means the first read differs from the cache, so each bar is sized on its
	/// first use.
	/// </summary>
	private float player2HealthAmount = -1f;

	private float player3HealthAmount = -1f;

	private float player4HealthAmount = -1f;

	private int numPlayers;

	/// <summary>
	/// Connected players other than self, packed from index 0; unused entries hold null.
	/// </summary>
	private NetworkManager.NetPlayer[] otherPlayers = new NetworkManager.NetPlayer[3];

	private void Awake()
	{
		if (!NetworkManager.IsMultiplayer)
		{
			canvasGroup.alpha = 0f;
			canvasGroup.gameObject.SetActive(false);
			Object.Destroy(this);
			return;
		}
		player2Name.text = "Player 2";
		player3Name.text = "Player 3";
		player4Name.text = "Player 4";
		canvasGroup.alpha = 1f;
	}

	private void Update()
	{
		// SetupBars overwrites numPlayers with the count of connected others plus one. If that
		// differs from the network count, this check fires again and SetupBars reruns every frame.
		if (NetworkManager.Instance.numPlayers != numPlayers)
		{
			numPlayers = NetworkManager.Instance.numPlayers;
			SetupBars();
		}
		if (numPlayers > 1 && otherPlayers[0] != null)
		{
			float player2NewHealth = otherPlayers[0].health;
			if (player2NewHealth != player2HealthAmount)
			{
				player2HealthAmount = player2NewHealth;
				Vector2 sizeDelta = player2Health.sizeDelta;
				// E.g. health 0.5 with maxWidth 500 gives a 250-wide bar; health is not clamped.
				sizeDelta.x = player2HealthAmount * maxWidth;
				player2Health.sizeDelta = sizeDelta;
			}
		}
		if (numPlayers > 2 && otherPlayers[1] != null)
		{
			float player3NewHealth = otherPlayers[1].health;
			if (player3NewHealth != player3HealthAmount)
			{
				player3HealthAmount = player3NewHealth;
				Vector2 sizeDelta2 = player3Health.sizeDelta;
				sizeDelta2.x = player3HealthAmount * maxWidth;
				player3Health.sizeDelta = sizeDelta2;
			}
		}
		// The fourth bar is updated only with three others present.
		if (numPlayers <= 3 || otherPlayers[2] == null)
		{
			return;
		}
		float player4NewHealth = otherPlayers[2].health;
		if (player4NewHealth != player4HealthAmount)
		{
			player4HealthAmount = player4NewHealth;
			Vector2 sizeDelta3 = player4Health.sizeDelta;
			sizeDelta3.x = player4HealthAmount * maxWidth;
			player4Health.sizeDelta = sizeDelta3;
		}
	}

	private void SetupBars()
	{
		int numOthers = 0;
		// Only the first numPlayers entries of connectedPlayers are checked. E.g. with 3 players
		// where entry 0 is self, entries 1 and 2 fill otherPlayers[0] and [1].
		for (int i = 0; i < numPlayers; i++)
		{
			NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
			if (netPlayer != null && netPlayer.state == NetworkManager.NetPlayer.State.Connected && !netPlayer.self)
			{
				otherPlayers[numOthers] = netPlayer;
				numOthers++;
			}
		}
		for (int j = numOthers; j < 3; j++)
		{
			otherPlayers[j] = null;
		}
		// From here on, numPlayers counts only connected players, which decides which bars are
		// shown.
		numPlayers = numOthers + 1;
		if (numPlayers > 1)
		{
			player2CanvasGroup.alpha = 1f;
			player2Name.text = otherPlayers[0].playerName;
		}
		else
		{
			player2CanvasGroup.alpha = 0f;
		}
		if (numPlayers > 2)
		{
			player3CanvasGroup.alpha = 1f;
			player3Name.text = otherPlayers[1].playerName;
		}
		else
		{
			player3CanvasGroup.alpha = 0f;
		}
		if (numPlayers > 3)
		{
			player4CanvasGroup.alpha = 1f;
			player4Name.text = otherPlayers[2].playerName;
		}
		else
		{
			player4CanvasGroup.alpha = 0f;
		}
	}
}

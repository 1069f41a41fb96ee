/*
 * Shows an enemies-remaining counter once fewer than 10 enemies are left. It is hidden in the
 * arena, while loading, beneath, in sandbox, before a UGC level starts, and once dead or won. Each
 * change in the count restarts timer t. When the count reaches 0, the counter fades out while the
 * level-complete text fades in.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EnemiesRemainingUI : MonoBehaviour
{
	private const float ShowTime = 6f;

	private const float FadeTime = 5f;

	private const float ShowTimeRecip = 1f / 6f;

	private const float FadeTimeRecip = 0.2f;

	private const int MinEnemiesRemaining = 10;

	public CanvasGroup canvasGroup;

	public Text counterText;

	public Text subText;

	public Text levelCompleteText;

	/// <summary>
	/// Starts at -2, which no real count matches, so the first eligible Update always handles the
	/// current count.
	/// </summary>
	private int enemiesRemainingPrevious = -2;

	private Color colour = new Color(1f, 1f, 1f, 1f);

	private bool levelComplete;

	private float t;

	private bool isArena;

	private void OnEnable()
	{
		canvasGroup.alpha = 0f;
		colour.a = 0f;
		levelCompleteText.color = colour;
	}

	private void Start()
	{
		if (SceneManager.GetActiveScene().name == "Arena")
		{
			isArena = true;
		}
		if (GameManager.IsBeneath || GameManager.IsBeneathHub)
		{
			// Only the component is destroyed, so the canvas keeps the zero alpha set in OnEnable.
			Object.Destroy(this);
		}
	}

	private void Update()
	{
		if (isArena || GameManager.HasNotFinishedLoadingNewLevel || GameManager.IsBeneath || GameManager.IsBeneathHub || GameManager.IsSandbox || (GameManager.IsUGC && !LevelEditorPlay.StartedPlaying))
		{
			canvasGroup.alpha = 0f;
			return;
		}
		if (GameManager.DeadOrWon)
		{
			canvasGroup.alpha = 0f;
			return;
		}
		if (enemiesRemainingPrevious != CharacterManager.EnemiesRemaining)
		{
			enemiesRemainingPrevious = CharacterManager.EnemiesRemaining;
			if (enemiesRemainingPrevious < 10 && enemiesRemainingPrevious >= 0)
			{
				levelComplete = enemiesRemainingPrevious == 0;
				counterText.text = enemiesRemainingPrevious.ToString();
				// With t set to 11, the counter holds at full alpha for 6 s while t falls to 5,
				// then fades over the last 5 s. At t = 2.5, fade is 0.5 and alpha is 0.25.
				t = 11f;
			}
			else
			{
				t = 0f;
			}
			if (enemiesRemainingPrevious < 0)
			{
				canvasGroup.alpha = 0f;
			}
		}
		if (t > 0f)
		{
			t -= Time.unscaledDeltaTime;
			if (t > 5f)
			{
				canvasGroup.alpha = 1f;
			}
			else if (t > 0f)
			{
				// fade falls from 1 to 0 over the fade and alpha is its square. When the level is
				// complete, the counter fades out while the complete text fades in.
				float fade = t * 0.2f;
				if (levelComplete)
				{
					colour.a = fade * fade;
					subText.color = colour;
					counterText.color = colour;
					fade = 1f - fade;
					colour.a = fade * fade;
					levelCompleteText.color = colour;
				}
				else
				{
					canvasGroup.alpha = fade * fade;
				}
			}
			else if (levelComplete)
			{
				colour.a = 0f;
				subText.color = colour;
				counterText.color = colour;
				colour.a = 1f;
				levelCompleteText.color = colour;
			}
			else
			{
				canvasGroup.alpha = 0f;
			}
		}
	}
}

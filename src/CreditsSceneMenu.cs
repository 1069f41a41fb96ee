/*
 * Runs the credits screen, returning to the menu when input 17 is pressed, but ignores presses
 * during the first second of unscaled time.
 */
using Beebyte.Obfuscator;
using UnityEngine;

public class CreditsSceneMenu : MonoBehaviour
{
	private float t;

	private void Awake()
	{
		GameManager.InMenu = true;
	}

	private void Update()
	{
		t += Time.unscaledDeltaTime;
		if (t > 1f && InputSystem.GetButtonDown(17))
		{
			ReturnToMenu();
		}
	}

	[SkipAttribute]
	public void ReturnToMenu()
	{
		GameManager.LoadMenu(true, false);
	}
}

/*
 * Shows the player's health, speed and stamina boost counts as three icon slots. Start caches
 * CharacterManager.player and draws once. Update then compares the cached counts with the player's
 * each frame and redraws only when one has changed. Slot 0 is health, 1 is speed and 2 is stamina
 * in all four arrays, so each array needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeneathPowerUpUI : MonoBehaviour
{
	public Image[] icons;
	public Text[] elementTexts;
	public Text[] mulTexts;
	public Shadow[] iconShadows;
	public Color iconOnColour = Color.white;
	public Color iconOffColour;
	
	private PTTRPlayer player;
	/// <summary>
	/// Counts last drawn, one per slot; Update redraws when any of them differs from the player's
	/// current value.
	/// </summary>
	private int[] currentNumbers = new int[3];
	
	private void Start()
	{
		this.player = CharacterManager.player;
		this.ArrangeElements();
	}
 
 	private void Update()
	{
		if (this.currentNumbers[0] != this.player.healthBoost
			|| this.currentNumbers[1] != this.player.speedBoost
			|| this.currentNumbers[2] != this.player.staminaBoost)
		{
			this.ArrangeElements();
		}
	}
	
	private void ArrangeElements()
	{		
		this.currentNumbers[0] = this.player.healthBoost;
		// A positive count lights the icon in the on colour and shows its shadow, the multiplier
		// text and the number; zero or less dims it. Example: healthBoost 2 shows the health icon
		// with the text 2.
		if (this.currentNumbers[0] > 0)
        {
        	this.icons[0].enabled = true;
        	this.icons[0].color = this.iconOnColour;
        	this.iconShadows[0].enabled = true;
        	this.mulTexts[0].enabled = true;
        	this.elementTexts[0].text = this.currentNumbers[0].ToString();
        	this.elementTexts[0].enabled = true;
        }
		else
        {
        	// With no boost, the icon stays visible in the off colour only when
        	// GameManager.IsBeneath is true; otherwise it is hidden.
        	this.icons[0].enabled = GameManager.IsBeneath;
        	this.icons[0].color = this.iconOffColour;
        	this.iconShadows[0].enabled = false;
        	this.mulTexts[0].enabled = false;
        	this.elementTexts[0].enabled = false;
        }
        
        this.currentNumbers[1] = this.player.speedBoost;
		if (this.currentNumbers[1] > 0)
        {
        	this.icons[1].enabled = true;
        	this.icons[1].color = this.iconOnColour;
        	this.iconShadows[1].enabled = true;
        	this.mulTexts[1].enabled = true;
        	this.elementTexts[1].text = this.currentNumbers[1].ToString();
        	this.elementTexts[1].enabled = true;
        }
		else
        {
        	this.icons[1].enabled = GameManager.IsBeneath;
        	this.icons[1].color = this.iconOffColour;
        	this.iconShadows[1].enabled = false;
        	this.mulTexts[1].enabled = false;
        	this.elementTexts[1].enabled = false;
        }
        
        this.currentNumbers[2] = this.player.staminaBoost;
		if (this.currentNumbers[2] > 0)
        {
        	this.icons[2].enabled = true;
        	this.icons[2].color = this.iconOnColour;
        	this.iconShadows[2].enabled = true;
        	this.mulTexts[2].enabled = true;
        	this.elementTexts[2].text = this.currentNumbers[2].ToString();
        	this.elementTexts[2].enabled = true;
        }
		else
        {
        	this.icons[2].enabled = GameManager.IsBeneath;
        	this.icons[2].color = this.iconOffColour;
        	this.iconShadows[2].enabled = false;
        	this.mulTexts[2].enabled = false;
        	this.elementTexts[2].enabled = false;
        }
	}
}

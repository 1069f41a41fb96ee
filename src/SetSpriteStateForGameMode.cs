/*
 * Switches a button's sprite state and an image's sprite or colour between the scenario look and
 * the arena look when BaseMenu.CurrentMenuGameMode changes. Update compares the mode with a cached
 * value and works only on a change; modes other than 0 and 1 update the cache but apply nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSpriteStateForGameMode : MonoBehaviour
{
    public Button button;
    public Image image;

    /// <summary>
    /// Starts at 0, so if the menu is already in mode 0 the first frame sees no change, and the
    /// scenario look is applied only after the mode changes away and back.
    /// </summary>
    private int gameMode;

    [Header("Scenarios")]
    public SpriteState scenarioSpriteState;

    [Header("Arena")]
    public SpriteState arenaSpriteState;

    public Sprite scenarioSprite;
    public Sprite arenaSprite;

    /// <summary>
    /// When set, the image keeps its sprite and only its colour changes.
    /// </summary>
    public bool colourOnly = false;
    public Color scenarioImageColour;
    public Color arenaImageColour;

    /// <summary>
    /// Both references are refilled from this object whenever the inspector validates, which
    /// overwrites manual assignments. Either one may be missing, because Update checks each before
    /// use.
    /// </summary>
    void OnValidate()
    {
        button = GetComponent<Button>();
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (gameMode != BaseMenu.CurrentMenuGameMode)
        {
            gameMode = BaseMenu.CurrentMenuGameMode;

            if (gameMode == 0)
            {
                if (button)
                {
                    button.spriteState = scenarioSpriteState;
                }

                if (image)
                {
                    if (!colourOnly)
                    {
                        image.sprite = scenarioSprite;
                    }
                    else
                    {
                        image.color = scenarioImageColour;
                    }
                }
            }
            else if (gameMode == 1)
            {
                if (button)
                {
                    button.spriteState = arenaSpriteState;
                }

                if (image)
                {
                    if (!colourOnly)
                    {
                        image.sprite = arenaSprite;
                    }
                    else
                    {
                        image.color = arenaImageColour;
                    }
                }
            }
        }
    }
}

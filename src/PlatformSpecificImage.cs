/*
 * Shows the input icon for the current controller type on this object's Image. Start runs as a
 * coroutine: each pass picks keyboard/mouse, PS4, Switch or, by default, Xbox, and writes the
 * sprite only when that choice differs from the cached platform. With doUpdate off it makes one
 * pass; with it on it repeats every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class PlatformSpecificImage : MonoBehaviour
{
    private const int Platform_PC = 0;
    private const int Platform_Xbox = 1;
    private const int Platform_PS4 = 2;
    private const int Platform_Switch = 3;
    /// <summary>
    /// -1 matches no platform constant, so the first pass always assigns a sprite.
    /// </summary>
    private int platform = -1;
    public Sprite keyboardMouse;
    public Sprite xboxOneIcon;
    public Sprite ps4Icon;
    public Sprite ps4SwappedIcon;
    public Sprite switchIcon;
    private Image image;
    public bool doUpdate = false;


	// Use this for initialization
	IEnumerator Start ()
    {
        image = GetComponent<Image>();

        do
        {
            // Keyboard/mouse is chosen only when its sprite is set; without that sprite, mouse
            // users fall through to the controller checks below.
            if (keyboardMouse != null && !InputSystem.ControllerFocused)
            {
                if (platform != Platform_PC)
                {
                    platform = Platform_PC;
                    image.sprite = keyboardMouse;
                }
            }
            else if (InputSystem.UsingPS4Controller)
            {
                if (platform != Platform_PS4)
                {
                    platform = Platform_PS4;
                    image.sprite = ps4Icon;
                }
            }
            else if (InputSystem.UsingSwitchController)
            {
                if (platform != Platform_Switch)
                {
                    platform = Platform_Switch;
                    image.sprite = switchIcon;
                }
            }
            else
            {
                if (platform != Platform_Xbox)
                {
                    platform = Platform_Xbox;
                    image.sprite = xboxOneIcon;
                }
            }
            // doUpdate is read after each frame's wait, so clearing it ends the loop, and setting
            // it after the loop has ended does not restart it.
            yield return null;
        } while (doUpdate);
    }
}

/*
 * After a one-second delay, polls Space and five buttons on each Rewired gamepad template every
 * frame, and loads the ConsoleUserSelect scene as soon as any of them is down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class LoadTest3 : MonoBehaviour
{
    float timer = 0;

    void Update()
    {
		timer += Time.deltaTime;
		if(timer > 1)
        {
            bool input = Input.GetKeyDown(KeyCode.Space);
            IList<IGamepadTemplate> gamepads = ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
            for(int i = 0; i < gamepads.Count; ++i)
            {
                // Gamepad buttons are read as held state, not as presses, so a button already held
                // when the second elapses loads the scene at once.
                input |= gamepads[i].actionBottomRow1.value;
                input |= gamepads[i].actionBottomRow2.value;
                input |= gamepads[i].actionTopRow1.value;
                input |= gamepads[i].center2.value;
                input |= gamepads[i].center1.value;
            }
            if(input)
            {
                SceneManager.LoadScene("ConsoleUserSelect");
            }
        }
    }
}

/*
 * Update clears the shared AllowBackButton flag at most once per frame, however often it is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamepadBackButton {

    public static bool AllowBackButton;
    public static int UpdateFrame;

    public static void Update()
    {
        if(UpdateFrame != Time.frameCount)
        {
            AllowBackButton = false;
            UpdateFrame = Time.frameCount;
        }
    }
}

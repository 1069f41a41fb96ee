/*
 * Shows or hides its CanvasGroup to match GamepadBackButton.AllowBackButton, and resets that flag
 * at each frame's end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GamepadBackButtonElement : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    private bool started;

    void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // Start runs only once, and OnDisable stops its coroutine, so re-enabling must restart the
        // loop here.
        if (started)
            StartCoroutine(Start());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Start()
    {
        started = true;
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

        while (enabled)
        {
            yield return wfeof;
            GamepadBackButton.Update();
        }
    }

    /// <summary>
    /// Alpha changes only when it is exactly 0 or 1, so other values are left untouched.
    /// </summary>
    void LateUpdate()
    {
        //if it's time to show (and we're hiding) or waiting to hide (and we're showing)
        if (GamepadBackButton.AllowBackButton && canvasGroup.alpha == 0f)
        {
            canvasGroup.alpha = 1;
        }
        else if (!GamepadBackButton.AllowBackButton && canvasGroup.alpha == 1f)
        {
            canvasGroup.alpha = 0;
        }
    }
}

/*
 * Scrollbar moved by stick input: StickMove adds amount times one step, clamps the result to 0..1,
 * and does nothing while the bar is inactive or not interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class JALVIRIOScrollbar : Scrollbar
{
    /// <summary>
    /// One step of the 0..1 range is 1/(steps-1), so 5 steps gives 0.25; with 0 or 1 steps it falls
    /// back to 0.1.
    /// </summary>
    private float stepSize
    {
        get
        {
            if (numberOfSteps <= 1)
            {
                return 0.1f;
            }

            return 1.0f / (numberOfSteps - 1);
        }
    }

    public void StickMove(float amount)
    {
        if (IsActive() && IsInteractable())
        {
            Set(value + stepSize * amount);
        }
    }

    private void Set(float input)
    {
        value = Mathf.Clamp01(input);
    }
}

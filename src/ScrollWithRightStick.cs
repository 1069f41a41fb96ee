/*
 * Scrolls this object's ScrollRect with two input axes, passing each axis value to the matching
 * scrollbar's StickMove every frame. For example, an axis value of 0.5 on a continuous bar moves
 * it by 0.1 × 0.5 = 0.05 per frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollWithRightStick : MonoBehaviour
{
    private ScrollRect scrollRect;

    void OnEnable()
    {
        // Cached on enable; a ScrollRect must be on the same object, because Update uses it each
        // frame.
        scrollRect = GetComponent<ScrollRect>();
    }

    void Update()
    {
        float showPlayMult = InputSystem.GetAxis(27);
        float showPlayDiv = InputSystem.GetAxis(26);

        // A 0.05 dead zone stops stick drift from scrolling; each scrollbar must be a
        // JALVIRIOScrollbar.
        if (scrollRect.horizontal && Mathf.Abs(showPlayMult) > 0.05f)
        {
            (scrollRect.horizontalScrollbar as JALVIRIOScrollbar).StickMove(showPlayMult);
        }

        if (scrollRect.vertical && Mathf.Abs(showPlayDiv) > 0.05f)
        {
            (scrollRect.verticalScrollbar as JALVIRIOScrollbar).StickMove(showPlayDiv);
        }
    }
}

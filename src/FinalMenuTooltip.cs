/*
 * Positions and shows a single tooltip for the static HoveredObject, which other code sets. Each
 * LateUpdate converts the mouse position into canvas units, using the span between the bottomLeft
 * and topRight markers. It places the box below and to the right of the cursor and sizes it to the
 * text. If the box would run past the right edge, it flips to the cursor's left. The tooltip hides
 * when nothing is hovered.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuTooltip : MonoBehaviour {
    public static FinalMenuNeedsTip HoveredObject;
    public Text text;
    public float maxWidth = 200.0f;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;

    public RectTransform bottomLeft;
    public RectTransform topRight;

    private Canvas canvas;
    
    private FinalMenuNeedsTip changedToRightAlignedOnObject = null;

    void OnEnable() {
        canvas = GameObject.FindObjectOfType<Canvas>();
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnDestroy() {
        // Clears the static hover so that no reference to a tooltip source outlives this
        // component.
        HoveredObject = null;
    }

    void LateUpdate() {
        Vector2 mousePos = Input.mousePosition;
        float cW = topRight.localPosition.x - bottomLeft.localPosition.x;
        // Scales screen pixels to the marker span. With a 1920-pixel-wide screen, a 1600-unit span
        // and the mouse at x 960, x becomes 800. The result is measured from zero, not from
        // bottomLeft.
        mousePos.x = (mousePos.x / Screen.width) * cW;
        mousePos.y = (mousePos.y / Screen.height) * (topRight.localPosition.y - bottomLeft.localPosition.y);
        
        if (HoveredObject) {
            // Forced sizes of zero or less mean unset: height then falls back to 30, and width to
            // this component's maxWidth.
            float height = HoveredObject.forceHeight > 0f ? HoveredObject.forceHeight : 30f;
            float maxWidth = HoveredObject.forceMaxWidth > 0f ? HoveredObject.forceMaxWidth : this.maxWidth;
            rectTransform.anchoredPosition = new Vector2(mousePos.x + 20f, mousePos.y - 20f);
            text.text = HoveredObject.tip;
            text.alignment = HoveredObject.alignment;

            float prefW = text.preferredWidth;
            if (prefW > maxWidth) {
                prefW = maxWidth;
            }

            rectTransform.sizeDelta = new Vector2(prefW, height);

            // The flip is decided once per hovered object. Moving to a different object first
            // restores the left pivot and the normal offset.
            if (HoveredObject != changedToRightAlignedOnObject) {
                if (changedToRightAlignedOnObject != null) {
                    changedToRightAlignedOnObject = null;
                    rectTransform.pivot = new Vector2(0f, rectTransform.pivot.y);
                    rectTransform.anchoredPosition = new Vector2(mousePos.x + 20f, mousePos.y - 20f);
                }

                // Example: a span of 1600, the mouse at 1500 and a text width of 200 give 1720,
                // which is past the edge. The pivot then moves to the right side, so the box's
                // right edge sits 40 units right of the cursor and the box extends leftward.
                if (mousePos.x + 20f + prefW > cW) {
                    changedToRightAlignedOnObject = HoveredObject;
                    rectTransform.pivot = new Vector2(1f, rectTransform.pivot.y);
                    rectTransform.anchoredPosition = new Vector2(mousePos.x + 40f, mousePos.y - 20f);
                }
            }

            // Hover ends when the source is inactive, when a controller has focus, or when cancel
            // is pressed with no popup blocking input.
            if (HoveredObject.gameObject == null || !HoveredObject.gameObject.activeInHierarchy || InputSystem.ControllerFocused || (InputSystem.GetButtonDown(InputSystem.ActionUICancel) && !InputSystem.IsPopupPreventingInput())) {
                HoveredObject = null;
            }
        } else {
            if (changedToRightAlignedOnObject != null) {
                changedToRightAlignedOnObject = null;
                rectTransform.pivot = new Vector2(0f, rectTransform.pivot.y);
            }
        }

        if (!HoveredObject && canvasGroup.alpha > 0f) {
            canvasGroup.alpha = 0f;
        } else if (HoveredObject && canvasGroup.alpha < 1f) {
            canvasGroup.alpha = 1f;
        }
    }
}

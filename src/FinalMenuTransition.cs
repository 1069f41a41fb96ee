/*
 * Animates a set of UI elements on and off. A shared clock, overallT, moves toward 1 while showing
 * and toward 0 while hiding, at one unit per unscaled second. Each element starts its own progress
 * t once the clock passes its delay, then advances at its own speed, easing both alpha and
 * position. TransitionOn and TransitionOff set the direction and restart the per-element updates.
 * OperationFinished reports when every element has reached its end.
 */
using UnityEngine;
using System;

public class FinalMenuTransition : MonoBehaviour
{
    [Serializable]
    public class Transition {
        public RectTransform transform;
        public CanvasGroup canvasGroup;
        public Vector2 anchoredPositionOff;
        public Vector2 anchoredPositionOn;
        public float enterDelay;
        public float exitDelay;
        public float enterSpeed = 1f;
        public float exitSpeed = 1f;
        public float alphaOff;
        public float alphaOn;

        [NonSerialized]
        public float t;
    }

    public Transition[] transitions;

    private bool show;
    private float overallT;
    private bool allFinished;

    public bool Showing {
        get { return show; }
    }

    public bool OperationFinished {
        get { return allFinished; }
    }

    void LateUpdate() {
        // Uses unscaled time, so transitions still play while the time scale is zero. This clock
        // keeps moving even after all elements have finished.
        overallT = Mathf.Clamp01(overallT + (Time.unscaledDeltaTime * (show ? 1f : -1f)));

        if (!allFinished) {
            // Once every element has reached its end, the loop is skipped until TransitionOn or
            // TransitionOff clears allFinished.
            allFinished = true;
            for (int i = 0, c = transitions.Length; i < c; i++) {
                Transition transition = transitions[i];
                bool any = false;

                if (show && transition.t < 1f) {
                    // Delays are measured on the clock, which stops at 1, so an enterDelay above 1
                    // is never reached.
                    if (overallT >= transition.enterDelay) {
                        transition.t += Time.unscaledDeltaTime * transition.enterSpeed;
                        if (transition.t > 1f) {
                            transition.t = 1f;
                        }
                    }
                    // An element still counts as moving while it waits out its delay, which keeps
                    // OperationFinished false.
                    any = true;
                } else if (!show && transition.t > 0f) {
                    // Exit starts once the clock falls below 1 minus exitDelay. With an exitDelay
                    // of 0.3 on a fully shown menu, the element waits 0.3 seconds before moving.
                    if (overallT < 1f - transition.exitDelay) {
                        transition.t -= Time.unscaledDeltaTime * transition.exitSpeed;
                        if (transition.t < 0f) {
                            transition.t = 0f;
                        }
                    }
                    any = true;
                }

                if (any) {
                    allFinished = false;
                    if (transition.canvasGroup) {
                        // Alpha eases in with t squared, while position eases out with 1 minus (1
                        // - t) squared. At t = 0.5, alpha is a quarter of the way along and
                        // position is three quarters of the way.
                        transition.canvasGroup.alpha = Mathf.Lerp(transition.alphaOff, transition.alphaOn, transition.t * transition.t);
                    }
                    if (transition.transform) {
                        transition.transform.anchoredPosition = Vector2.Lerp(transition.anchoredPositionOff, transition.anchoredPositionOn, 1f - Mathf.Pow(1f - transition.t, 2));
                    }
                }
            }
        }
    }

    [ContextMenu("Transition On"), Beebyte.Obfuscator.SkipRenameAttribute]
    public void TransitionOn() {
        show = true;
        allFinished = false;
    }

    [ContextMenu("Transition Off"), Beebyte.Obfuscator.SkipRenameAttribute]
    public void TransitionOff() {
        show = false;
        allFinished = false;
    }
}

/*
 * Base on/off logic node. Set calls ApplyState only when the value changes, Toggle flips it, and
 * subclasses override ApplyState.
 */
using UnityEngine;

public class LogicTrigger : MonoBehaviour
{
    public bool isOn;

    public virtual void Toggle()
    {
        Set(!isOn);
    }

    public virtual void Set(bool on)
    {
        if (isOn != on)
        {
            isOn = on;
            ApplyState();
        }
    }

    public virtual void ApplyState()
    {
        Debug.LogError("ApplyState not set");
    }
}

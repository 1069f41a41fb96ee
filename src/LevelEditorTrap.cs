/*
 * Connects a Trap to the logic system so it can be switched on and off. On the host in play mode,
 * OnEnable copies timing, activation mode and sound settings from the prop's extra info into the
 * Trap, and Start syncs it. Update mirrors the Trap's activated flag into isOn each frame.
 * ApplyState, run through Set, pushes a new state into the Trap on the host only.
 */
using UnityEngine;

public class LevelEditorTrap : LogicTrigger
{
    private Trap trapC;

    private void OnEnable()
    {
        trapC = GetComponent<Trap>();
        if (NetworkManager.IsSinglePlayerOrHost && GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            UGCExtraObjectInfo extraObjectInfoForProp = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex, false, true);
            if (extraObjectInfoForProp != null)
            {
                trapC = GetComponent<Trap>();
                if (extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 2)
                {
                    trapC.timeToBeActive = extraObjectInfoForProp.floatValues[0].value;
                    trapC.timeToActivate = extraObjectInfoForProp.floatValues[1].value;
                    trapC.nextStateProgress = extraObjectInfoForProp.floatValues[2].value;
                }
                // Int 0 picks timed activation, and touch activation is always its opposite; int 1
                // turns sounds on.
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 1)
                {
                    trapC.timedActivation = extraObjectInfoForProp.intValues[0].boolValue;
                    trapC.touchActivation = !trapC.timedActivation;
                    trapC.playSounds = extraObjectInfoForProp.intValues[1].boolValue;
                }
            }
            else
            {
                trapC = GetComponent<Trap>();
            }
        }
        // Without a Trap the component removes itself, since every other method works on trapC.
        if (trapC == null)
        {
            Object.Destroy(this);
        }
    }

    private void Start()
    {
        if (NetworkManager.IsSinglePlayerOrHost && trapC)
        {
            trapC.Sync();
        }
    }

    private void Update()
    {
        // Assigned directly, not through Set, so following the Trap's own changes never calls
        // ApplyState.
        isOn = trapC.activated;
    }

    public override void ApplyState()
    {
        if (trapC && NetworkManager.IsSinglePlayerOrHost)
        {
            // Turning on an inactive touch trap activates it at once; a timed trap instead gets
            // transitionTime 0 and nextStateProgress 1, leaving the change to Trap.
            if (isOn && !trapC.activated)
            {
                if (trapC.timedActivation)
                {
                    trapC.transitionTime = 0f;
                    trapC.nextStateProgress = 1f;
                }
                else
                {
                    trapC.ActivateTrap(false);
                    trapC.activated = true;
                }
            }
            else if (!isOn && trapC.activated)
            {
                // When turning off, the spin is stopped first if progress is below
                // slowSpinProgressTime.
                if (trapC.nextStateProgress < trapC.slowSpinProgressTime)
                {
                    trapC.StopSpin();
                }
                if (!trapC.timedActivation)
                {
                    trapC.nextStateProgress = 1f;
                }
                else
                {
                    trapC.transitionTime = 0f;
                    trapC.nextStateProgress = 1f;
                }
            }
        }
    }
}

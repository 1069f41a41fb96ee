/*
 * Binds a two-position scroller to GraphicsManager's dynamic-optimiser flag, with index 1 meaning
 * on and 0 meaning off. OnEnable syncs the scroller and registers ButtonPressed as its change
 * callback. Update re-syncs the scroller whenever the flag changes elsewhere. ButtonPressed writes
 * the choice back and then reads the flag again.
 */
using Beebyte.Obfuscator;
using UnityEngine;

public class GraphicsMenuButtonDynamicOptimsation : OptionsMenuToggleButton
{
    FinalMenuScrollerButton scroller;

    private void OnEnable()
    {
        scroller = GetComponent<FinalMenuScrollerButton>();
        scroller.Index = GraphicsManager.UseDynamicOptimiser?1:0;
        scroller.indexChangedCallback = ButtonPressed;
    }
    void Update()
    {
        if (scroller.Index != (GraphicsManager.UseDynamicOptimiser ? 1 : 0))
        {
            scroller.Index = GraphicsManager.UseDynamicOptimiser ? 1 : 0;
        }
    }
    [SkipRename]
    public override void ButtonPressed()
    {
        GraphicsManager.SetDynamicOptimisation(scroller.Index == 1);
        GraphicsManager.SetDynamicOptimisationFirstTime(false);
        scroller.Index = GraphicsManager.UseDynamicOptimiser ? 1 : 0;
        if (GraphicsManager.UseDynamicOptimiser)
        {
            // Switching the optimiser on resets its level to 0.
            DynamicOptimiser.OptimisationLevel = 0;
        }
    }
}

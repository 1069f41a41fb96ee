/*
 * Once at start, reads boss progress counters from saved progression and toggles whiteboard
 * renderers to match. For each of the first three bosses, the symbol shows once beaten and its
 * question mark shows until then; the boss's name shows once fought and its cross once beaten. The
 * fourth boss has only the end renderer, shown once fought.
 */
using UnityEngine;

public class BeneathHubWhiteboardSymbols : MonoBehaviour
{
    public Renderer symbol1;
    public Renderer symbol2;
    public Renderer symbol3;
    public Renderer symbol1Question;
    public Renderer symbol2Question;
    public Renderer symbol3Question;

    public Renderer necromancer;
    public Renderer aberration;
    public Renderer trickster;
    public Renderer theEnd;

    public Renderer necromancerCross;
    public Renderer aberrationCross;
    public Renderer tricksterCross;


    private void Start()
    {
        bool symbol1Beat = Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0;
        bool symbol2Beat = Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss2).GetInt() > 0;
        bool symbol3Beat = Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss3).GetInt() > 0;
        Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss4).GetInt();

        bool symbol1Fought = Beneath.progression.GetValue(Beneath.SavedValues.TimesFoughtBoss1).GetInt() > 0;
        bool symbol2Fought = Beneath.progression.GetValue(Beneath.SavedValues.TimesFoughtBoss2).GetInt() > 0;
        bool symbol3Fought = Beneath.progression.GetValue(Beneath.SavedValues.TimesFoughtBoss3).GetInt() > 0;
        bool symbol4Fought = Beneath.progression.GetValue(Beneath.SavedValues.TimesFoughtBoss4).GetInt() > 0;

        // Each symbol and its question mark are set as opposites, so exactly one of each pair is
        // drawn.
        symbol1.enabled = symbol1Beat;
        symbol1Question.enabled = !symbol1Beat;
        symbol2.enabled = symbol2Beat;
        symbol2Question.enabled = !symbol2Beat;
        symbol3.enabled = symbol3Beat;
        symbol3Question.enabled = !symbol3Beat;

        // Only a count above zero is tested, so a count of 3 behaves the same as 1.
        necromancer.enabled = symbol1Fought;
        necromancerCross.enabled = symbol1Beat;
        aberration.enabled = symbol2Fought;
        aberrationCross.enabled = symbol2Beat;
        trickster.enabled = symbol3Fought;
        tricksterCross.enabled = symbol3Beat;
        theEnd.enabled = symbol4Fought;
    }
}

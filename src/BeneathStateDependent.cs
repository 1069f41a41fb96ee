/*
 * Destroys its own game object at start unless every enabled condition holds against the current
 * rank and saved progression. Each bool is an independent filter, and flags left false are
 * ignored, so with none set the object stays. Checks run in order, and the first failing one
 * destroys the object and returns, so at most one Destroy call is made. Setting both flags of a
 * complementary pair, such as captiveSaved and captiveNotSaved, always removes the object.
 */
using UnityEngine;

public class BeneathStateDependent : MonoBehaviour
{
    /// <summary>
    /// Rank filters compare against Beneath.Rank: the OrHigher flags keep the object at that rank
    /// and above, while the only flags keep it at exactly one rank. Example: at rank 2,
    /// rank1OrHigher and onlyRank2 pass, but onlyRank1 fails.
    /// </summary>
    public bool rank1OrHigher;
    public bool rank2OrHigher;

    public bool onlyRank0;
    public bool onlyRank1;
    public bool onlyRank2;
    public bool onlyRank3;

    public bool hasDoneARun;

    public bool captiveSaved;
    public bool captiveNotSaved;
    public bool deathCaptured;
    public bool deathNotCaptured;
    public bool assholeKilled;
    public bool assholeNotKilled;

    public bool bloodyMass0;
    public bool bloodyMass1;
    public bool bloodyMass2;
    public bool bloodyMass2OrLower;
    public bool bloodyMass3OrHigher;

    public bool hasntDefeatedNecromancer;
    public bool defeatedNecromancer;

    public bool notIn3LevelBeta;
    public bool alwaysIn3LevelBeta;

    public void Start()
    {
        // Destroy takes effect at the end of the frame, so the return is what stops the later
        // checks from running in this call.
        if (rank1OrHigher && Beneath.Rank < 1)
        {
            GameObject.Destroy(gameObject);
            return;
        }
        if (rank2OrHigher && Beneath.Rank < 2)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        if (onlyRank0 && Beneath.Rank != 0)
        {
            GameObject.Destroy(gameObject);
            return;
        }
        if (onlyRank1 && Beneath.Rank != 1)
        {
            GameObject.Destroy(gameObject);
            return;
        }
        if (onlyRank2 && Beneath.Rank != 2)
        {
            GameObject.Destroy(gameObject);
            return;
        }
        if (onlyRank3 && Beneath.Rank != 3)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        // Requires at least one recorded run; a NumRuns value of zero removes the object.
        if (hasDoneARun)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.NumRuns).GetInt() == 0)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }

        // The saved and not-saved flags are complementary pairs over the same saved bool; the
        // captured and killed flags below follow the same pattern.
        if (captiveSaved)
        {
            if (!Beneath.progression.GetValue(Beneath.SavedValues.CaptiveSaved).GetBool())
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (captiveNotSaved)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.CaptiveSaved).GetBool())
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }

        if (deathCaptured)
        {
            if (!Beneath.progression.GetValue(Beneath.SavedValues.DeathCaptured).GetBool())
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (deathNotCaptured)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.DeathCaptured).GetBool())
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }

        if (assholeKilled)
        {
            if (!Beneath.progression.GetValue(Beneath.SavedValues.AssholeKilled).GetBool())
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (assholeNotKilled)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeKilled).GetBool())
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }

        // The mass filters all read one integer progress value. Three of them keep one exact stage
        // (0, 1 or 2), and two split the range between 2 and 3. Example: progress 2 passes
        // bloodyMass2 and bloodyMass2OrLower but fails bloodyMass3OrHigher.
        if (bloodyMass0)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() != 0)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (bloodyMass1)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() != 1)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (bloodyMass2)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() != 2)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (bloodyMass2OrLower)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() > 2)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (bloodyMass3OrHigher)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() < 3)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }

        // The necromancer filters use the boss-one beaten counter: a count of zero keeps
        // hasntDefeatedNecromancer, and any positive count keeps defeatedNecromancer.
        if (hasntDefeatedNecromancer)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
        if (defeatedNecromancer)
        {
            if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() == 0)
            {
                GameObject.Destroy(gameObject);
                return;
            }
        }
    }
}

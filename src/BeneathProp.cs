/*
 * Holds per-prop culling flags, an operational flag, and a spawn chance that defaults to 1.
 */
using UnityEngine;

public class BeneathProp : MonoBehaviour
{
    public bool dontPortalCull;

    public bool operational;

    public bool dontCull;

    public float spawnChance = 1f;
}

/*
 * Data-only component with no methods. It carries twenty named EnemyAppearance fields, plus arrays
 * of appearances, enemy settings and a further appearance list, all set from outside.
 */
using UnityEngine;


public class ExtraEntityManagerData : MonoBehaviour
{
    public EnemyAppearance AppearanceBiker;
    public EnemyAppearance AppearanceBikerBoss;
    public EnemyAppearance AppearanceBoxer;
    public EnemyAppearance AppearanceDisco;
    public EnemyAppearance AppearanceDiscoBouncer;
    public EnemyAppearance AppearanceDiscoBoss;
    public EnemyAppearance AppearancePrisoner;
    public EnemyAppearance AppearancePrisonGuard;
    public EnemyAppearance AppearancePrisonRiotGuard;
    public EnemyAppearance AppearanceMusclePrisoner;
    public EnemyAppearance AppearanceBigPrisoner;
    public EnemyAppearance AppearancePirate;
    public EnemyAppearance AppearancePirateCaptain;
    public EnemyAppearance AppearanceDarkPirate;
    public EnemyAppearance AppearanceBlackbeard;
    public EnemyAppearance AppearanceChef;
    public EnemyAppearance AppearanceCook;
    public EnemyAppearance AppearancePimp;
    public EnemyAppearance AppearanceSenator;
    public EnemyAppearance AppearanceArenaGuard;

    /// <summary>
    /// Unrelated to the twenty named fields above; nothing here links the arrays to those fields or
    /// to each other.
    /// </summary>
    public EnemyAppearance[] enemyAppearances;
    public EnemySettings[] enemySettings;
    public EnemyAppearance[] enemyAppearancesForEditor;
}

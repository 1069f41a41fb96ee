/*
 * Staggers enemy appearance in a level. Awake gathers enemies from three tier parents and marks
 * tier 2 and then tier 3 enemies as placed up to a start budget, deactivating the rest. Update
 * reveals one held-back enemy per frame while kills exceed the number added, preferring enemies
 * behind and far from the player. It removes the component once every tier is out. Under
 * LivingDead it waits for SetupLivingDead and spawns through LivingDeadModifier instead.
 */
using UnityEngine;

public class LevelEnemyRollout : MonoBehaviour
{
    public Transform tier1EnemiesParent;

    public Transform tier2EnemiesParent;

    public Transform tier3EnemiesParent;

    private Enemy[] tier1Enemies;

    private Enemy[] tier2Enemies;

    private Enemy[] tier3Enemies;

    private int startEnemiesXboxOne;

    private int startEnemiesXboxOneX;

    private int startEnemiesPS4;

    private int startEnemiesPS4Pro;

    /// <summary>
    /// Start budget used by Awake, spent on tier 2 first and then on tier 3.
    /// </summary>
    private int startEnemiesPC = 1000;

    private int startEnemiesSwitch;

    private int startEnemiesXboxSeries = 20;

    private int startEnemiesPS5 = 20;

    /// <summary>
    /// Compared with CharacterManager.EnemiesKilled: another enemy is added while kills exceed this
    /// count.
    /// </summary>
    private int numEnemiesAdded;

    private int numTier2Added;

    private int numTier3Added;

    private int numTier2Enemies;

    private int numTier3Enemies;

    private int totalEnemyCount;

    private bool calculatedEnemyCount;

    private bool livingDeadSetup;

    private bool doingLivingDeadRollout;

    /// <summary>
    /// Computes lazily; the first call also fills the tier arrays that Awake relies on.
    /// </summary>
    public int TotalEnemyCount
    {
        get
        {
            if (!calculatedEnemyCount)
            {
                totalEnemyCount = CalculateTotalNumEnemies();
            }
            return totalEnemyCount;
        }
    }

    private void Awake()
    {
        if (!calculatedEnemyCount)
        {
            totalEnemyCount = CalculateTotalNumEnemies();
        }
        int startEnemies = startEnemiesPC;
        LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead);
        // Example: 5 tier 2 and 3 tier 3 enemies give numTier2Added = 5, then a budget of 995 and
        // numTier3Added = 3, so all stay active and Update destroys this component at once.
        numTier2Enemies = tier2Enemies.Length;
        numTier3Enemies = tier3Enemies.Length;
        numTier2Added = Mathf.Min(startEnemies, numTier2Enemies);
        for (int i = 0; i < numTier2Added; i++)
        {
            // Nulled entries mark enemies already out, which FindOptimalEnemyIndex then skips.
            tier2Enemies[i] = null;
        }
        for (int j = numTier2Added; j < numTier2Enemies; j++)
        {
            tier2Enemies[j].gameObject.SetActive(false);
        }
        startEnemies -= numTier2Enemies;
        // Clamped at zero, so a tier 2 count above the budget leaves no tier 3 enemies active.
        numTier3Added = Mathf.Max(0, Mathf.Min(startEnemies, numTier3Enemies));
        for (int k = 0; k < numTier3Added; k++)
        {
            tier3Enemies[k] = null;
        }
        for (int l = numTier3Added; l < numTier3Enemies; l++)
        {
            tier3Enemies[l].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Under LivingDead nothing happens until SetupLivingDead has run.
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead) && !livingDeadSetup)
        {
            return;
        }
        if (numTier2Added < numTier2Enemies || numTier3Added < numTier3Enemies)
        {
            // At most one enemy is added per frame, even if several kills are pending.
            if (CharacterManager.EnemiesKilled - numEnemiesAdded > 0)
            {
                AddEnemy();
            }
        }
        else
        {
            Object.Destroy(this);
        }
    }

    /// <summary>
    /// Switches to a LivingDead rollout of num tier 2 spawns with no tier 3, counting from zero.
    /// </summary>
    public void SetupLivingDead(int num)
    {
        doingLivingDeadRollout = true;
        livingDeadSetup = true;
        numTier2Added = 0;
        numTier2Enemies = num;
        numTier3Enemies = 0;
    }

    private void AddEnemy()
    {
        if (numTier2Added < numTier2Enemies)
        {
            if (doingLivingDeadRollout)
            {
                // LivingDeadModifier spawns the enemy, and the tier 2 array is not touched in this
                // mode.
                Object.FindObjectOfType<LivingDeadModifier>().SpawnNextEnemy();
            }
            else
            {
                int index = FindOptimalEnemyIndex(tier2Enemies, numTier2Enemies);
                tier2Enemies[index].gameObject.SetActive(true);
                // Nulling the slot stops the same enemy from being picked again.
                tier2Enemies[index] = null;
            }
            numTier2Added++;
            numEnemiesAdded++;
        }
        else if (numTier3Added < numTier3Enemies)
        {
            int index = FindOptimalEnemyIndex(tier3Enemies, numTier3Enemies);
            tier3Enemies[index].gameObject.SetActive(true);
            tier3Enemies[index] = null;
            numTier3Added++;
            numEnemiesAdded++;
        }
    }

    /// <summary>
    /// Returns the highest-scoring remaining enemy, or index 0 if all are null. Being behind adds
    /// -dot × 10, and each metre beyond 3 adds 0.1; e.g. dot -0.5 at 23 m scores 5 + 2 = 7.
    /// </summary>
    private int FindOptimalEnemyIndex(Enemy[] enemies, int numEnemies)
    {
        Vector3 playerPosition = EntityManager.MainPlayerTransformPosition;
        Vector3 forward = EntityManager.MainPlayerTransform.forward;
        float bestScore = -1f;
        int result = 0;
        for (int i = 0; i < numEnemies; i++)
        {
            if (enemies[i] != null)
            {
                Vector3 toEnemy = enemies[i].GetTargetPosition() - playerPosition;
                float distance = toEnemy.magnitude;
                toEnemy /= distance;
                float dot = PrideTor.DotProductXZ(toEnemy, forward);
                float score = 0f;
                if (dot < 0f)
                {
                    score += -dot * 10f;
                }
                if (distance > 3f)
                {
                    score += (distance - 3f) * 0.1f;
                }
                if (score > bestScore)
                {
                    bestScore = score;
                    result = i;
                    // An enemy behind the player that scores above 40 ends the search early.
                    if (dot < 0f && score > 40f)
                    {
                        break;
                    }
                }
            }
        }
        return result;
    }

    private int CalculateTotalNumEnemies()
    {
        if (tier1EnemiesParent != null)
        {
            tier1Enemies = tier1EnemiesParent.GetComponentsInChildren<Enemy>();
        }
        else
        {
            tier1Enemies = new Enemy[0];
        }
        if (tier2EnemiesParent != null)
        {
            tier2Enemies = tier2EnemiesParent.GetComponentsInChildren<Enemy>();
        }
        else
        {
            tier2Enemies = new Enemy[0];
        }
        if (tier3EnemiesParent != null)
        {
            tier3Enemies = tier3EnemiesParent.GetComponentsInChildren<Enemy>();
        }
        else
        {
            tier3Enemies = new Enemy[0];
        }
        int count = 0;
        calculatedEnemyCount = true;
        int tier1Count = tier1Enemies.Length;
        int tier2Count = tier2Enemies.Length;
        int tier3Count = tier3Enemies.Length;
        for (int i = 0; i < tier1Count; i++)
        {
            // Only enemies flagged to count towards level progression are included, in all three
            // tiers.
            if (tier1Enemies[i].countsTowardsLevelProgression)
            {
                count++;
            }
        }
        for (int j = 0; j < tier2Count; j++)
        {
            if (tier2Enemies[j].countsTowardsLevelProgression)
            {
                count++;
            }
        }
        for (int k = 0; k < tier3Count; k++)
        {
            if (tier3Enemies[k].countsTowardsLevelProgression)
            {
                count++;
            }
        }
        return count;
    }
}

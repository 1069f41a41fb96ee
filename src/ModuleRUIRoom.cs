/*
 * Runs a room encounter in single player. Update waits until the player stands inside one of the
 * room's sphere or box bounds. It then collects up to Setup's count of enemies inside those
 * bounds, at most three, and gives them to every magic gate, which it activates. While active it
 * checks each frame for a live captured enemy. When none is left, or none was found, the component
 * destroys itself, and OnDestroy also removes the bounds objects. KillMagicEnemies kills any
 * captured enemy that is still alive.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModuleRUIRoom : MonoBehaviour
{
    public BeneathMagicGate[] magicGates;
    public SphereCollider[] boundsSphereColliders;
    public BoxCollider[] boundsBoxColliders;
    /// <summary>
    /// Allocated with MaxMagicEnemies slots on first activation and null before that, which is why
    /// KillMagicEnemies checks for null.
    /// </summary>
    Enemy[] magicEnemies;
    int numMagicEnemies;
    public const int MaxMagicEnemies = 3;
    bool active;
    /// <summary>
    /// Allows only one activation in this component's lifetime, even though active is later
    /// cleared.
    /// </summary>
    bool hasBeenActivated;

    List<Enemy> moduleEnemies = new List<Enemy>();

    /// <summary>
    /// Stays 3 unless Setup is called before the player enters.
    /// </summary>
    int numDesiredEnemies = MaxMagicEnemies;

    public void Setup(int numEnemies)
    {
        numDesiredEnemies = numEnemies;
    }

    /// <summary>
    /// Destroy(this) in Update also triggers this, so the bound GameObjects go away along with the
    /// component.
    /// </summary>
    void OnDestroy()
    {
        int sphereColliderNum = boundsSphereColliders.Length;
        int boxColliderNum = boundsBoxColliders.Length;
        for (int i = 0; i < sphereColliderNum; i++)
        {
            Destroy(boundsSphereColliders[i].gameObject);
        }
        for (int i = 0; i < boxColliderNum; i++)
        {
            Destroy(boundsBoxColliders[i].gameObject);
        }
    }

    public void Update()
    {
        if (!active)
        {
            // Activation is only checked in single player, so in other modes the room never
            // activates.
            if (NetworkManager.IsSinglePlayer)
            {
                if (!hasBeenActivated)
                {
                    if (PlayerIsInsideRoom())
                    {
                        active = true;
                        hasBeenActivated = true;
                        SetMagicEnemies();
                        if (numMagicEnemies > 0)
                        {
                            for (int j = 0; j < magicGates.Length; j++)
                            {
                                // Every gate gets all three slots. Slots beyond the number of
                                // enemies found stay null.
                                magicGates[j].enemy1 = magicEnemies[0];
                                magicGates[j].enemy2 = magicEnemies[1];
                                magicGates[j].enemy3 = magicEnemies[2];
                                magicGates[j].gameObject.SetActive(true);
                                magicGates[j].Setup();
                            }
                        }
                        else
                        {
                            Destroy(this);
                        }
                    }
                }
            }
        }
        else
        {
            // The encounter ends when every slot is null or dead. For example, if one of two
            // captured enemies is alive, the room stays active.
            bool enemyLeft = false;
            for (int i = 0; i < MaxMagicEnemies; i++)
            {
                if (magicEnemies[i] != null && !magicEnemies[i].isDead)
                {
                    enemyLeft = true;
                }
            }
            if (!enemyLeft)
            {
                active = false;
                Destroy(this);
                enabled = false;
            }
        }
    }

    /// <summary>
    /// The sphere test compares squared distance with squared radius, so no square root is needed.
    /// For example, radius 5 gives 25, and a player 4 units away gives 16, which counts as inside.
    /// Boxes use the collider's world-space bounds. The result is false with no player or when the
    /// game counts the player as dead.
    /// </summary>
    public bool PlayerIsInsideRoom()
    {
        if (CharacterManager.player && !GameManager.IsDead)
        {
            int sphereColliderNum = boundsSphereColliders.Length;
            int boxColliderNum = boundsBoxColliders.Length;
            Vector3 playerPos = CharacterManager.player.GetTargetPosition();
            for (int i = 0; i < sphereColliderNum; i++)
            {
                float range = boundsSphereColliders[i].radius;
                range *= range;
                Bounds sphereBounds = boundsSphereColliders[i].bounds;
                if (PrideTor.DistanceSqr(sphereBounds.center, playerPos) < range)
                {
                    return true;
                }
            }
            for (int i = 0; i < boxColliderNum; i++)
            {
                Bounds boxBounds = boundsBoxColliders[i].bounds;
                if (boxBounds.Contains(playerPos))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void KillMagicEnemies()
    {
        if (magicEnemies != null)
        {
            for (int i = 0; i < magicEnemies.Length; i++)
            {
                if (magicEnemies[i] != null && !magicEnemies[i].isDead)
                {
                    magicEnemies[i].Kill();
                }
            }
        }
    }

    /// <summary>
    /// Walks CharacterManager.enemies in list order and takes the first enemies found inside any
    /// bound, so list order decides which ones are chosen when more qualify.
    /// </summary>
    void SetMagicEnemies()
    {
        int sphereColliderNum = boundsSphereColliders.Length;
        int boxColliderNum = boundsBoxColliders.Length;
        magicEnemies = new Enemy[MaxMagicEnemies];
        List<Enemy> enemies = CharacterManager.enemies;
        for (int i = 0, j = enemies.Count; i < j; i++)
        {
            Enemy enemy = enemies[i];
            Vector3 enemyPosition = enemy.GetTargetPosition();
            for (int i2 = 0; i2 < sphereColliderNum; i2++)
            {
                // This uses the same squared-radius test as PlayerIsInsideRoom.
                float range = boundsSphereColliders[i2].radius;
                range *= range;
                Bounds sphereBounds = boundsSphereColliders[i2].bounds;
                if (PrideTor.DistanceSqr(sphereBounds.center, enemyPosition) < range)
                {
                    magicEnemies[numMagicEnemies] = enemy;
                    numMagicEnemies++;
                    // Collection also ends once the array is full, so numDesiredEnemies of 0 or
                    // above MaxMagicEnemies stops at MaxMagicEnemies.
                    if (numMagicEnemies == numDesiredEnemies || numMagicEnemies == MaxMagicEnemies)
                    {
                        return;
                    }
                }
            }
            for (int i2 = 0; i2 < boxColliderNum; i2++)
            {
                Bounds boxBounds = boundsBoxColliders[i2].bounds;
                if (boxBounds.Contains(enemyPosition))
                {
                    magicEnemies[numMagicEnemies] = enemy;
                    numMagicEnemies++;
                    // This uses the same stopping rule as the sphere pass.
                    if (numMagicEnemies == numDesiredEnemies || numMagicEnemies == MaxMagicEnemies)
                    {
                        return;
                    }
                }
            }
        }
    }
}

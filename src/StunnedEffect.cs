/*
 * Destroys its own GameObject once the linked enemy is gone, dead or no longer stunned.
 */
using UnityEngine;


public class StunnedEffect : MonoBehaviour
{
    public Enemy enemy;

    public void Update()
    {
        if (!enemy || enemy.isDead || !enemy.stunned)
        {
            Destroy(gameObject);
        }
    }
}

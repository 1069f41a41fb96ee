/*
 * After a random delay between minLifetime and maxLifetime, turns off the collision module of this
 * object's ParticleSystem. Then it destroys the object after thenDestroyAfter seconds, or removes
 * only this component if that value is zero or less.
 */
using UnityEngine;
using System.Collections;

public class StopParticleCollision : MonoBehaviour
{
    public float minLifetime = 1f;
    public float maxLifetime = 1f;
    public float thenDestroyAfter;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(Random.Range(minLifetime, maxLifetime));

        ParticleSystem particle = GetComponent<ParticleSystem>();

        if (particle)
        {
            // Particle modules are handles, so setting enabled on this local copy changes the
            // system itself.
            var module = particle.collision;
            module.enabled = false;
        }

        if(thenDestroyAfter > 0f)
        {
            yield return new WaitForSeconds(thenDestroyAfter);
            Destroy(this.gameObject);
        }
        else
        {
            Destroy(this);
        }
        
    }
}

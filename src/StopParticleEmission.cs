/*
 * After a random delay between minLifetime and maxLifetime, stops this object's ParticleSystem
 * from emitting, so particles already alive play out. If thenDestroyAfter is positive the object
 * is destroyed that many seconds later; otherwise the object and this component stay.
 */
using UnityEngine;
using System.Collections;

public class StopParticleEmission : MonoBehaviour
{
    public float minLifetime = 1f;
    public float maxLifetime = 1f;
    public float thenDestroyAfter = 5f;

    /// <summary>
    /// Start reads these values when it first runs, so Set only has an effect if called before
    /// then. Leaving out the third argument gives -1, which keeps the object.
    /// </summary>
    public void Set(float minLifetime, float maxLifetime, float thenDestroyAfter = -1f)
    {
        this.minLifetime = minLifetime;
        this.maxLifetime = maxLifetime;
        this.thenDestroyAfter = thenDestroyAfter;
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(Random.Range(minLifetime, maxLifetime));

        ParticleSystem particle = GetComponent<ParticleSystem>();

        if (particle)
        {
            var module = particle.emission;
            module.enabled = false;
        }

        if(thenDestroyAfter > 0f)
        {
            yield return new WaitForSeconds(thenDestroyAfter);

            Destroy(this.gameObject);
        }
    }
}

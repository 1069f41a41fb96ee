/*
 * At start hides the template testThing and spawns num copies within 1.5 units of it, each thrown
 * outward by an impulse explosion from the template's position, and gives about a chance fraction
 * of them a ChunkStick.
 */
using UnityEngine;

public class TestSplatter : MonoBehaviour
{
    public GameObject testThing;

    public int num = 30;
    public float forceMin = 5f;
    public float forceMax = 15f;
    public float chance = 0.2f;

    void Start()
    {
        // Copies of an inactive template start inactive, so each is switched on after placement;
        // the template needs a Rigidbody.
        testThing.SetActive(false);
        for (int i = 0; i < num; i++)
        {
            GameObject h = Instantiate(testThing, testThing.transform.position + (Random.insideUnitSphere * 1.5f), testThing.transform.rotation);
            h.SetActive(true);
            h.GetComponent<Rigidbody>().AddExplosionForce(Random.Range(forceMin, forceMax), testThing.transform.position, 5f, 0.1f, ForceMode.Impulse);

            if (Random.value < chance)
            {
                h.AddComponent<ChunkStick>();
            }
        }
    }
}

/*
 * Estimates how often each item is picked by weighted random selection when unlocked items join a
 * default pool. Start calls Test five times with 0, 1, 2, 4 and 5 unlocks. Each call scales the
 * default weights by the number of defaults over the total count, draws a million weighted picks
 * and logs each item's count and share.
 */
using UnityEngine;
using System.Collections.Generic;
public class TestSpawnRates : MonoBehaviour
{

    public Thing[] defaultThings = new Thing[] { new Thing("Default 1", 1f), new Thing("Default 2", 2f), new Thing("Default 3", 1), new Thing("Default 4", 3), new Thing("Default 5", 1) };

    public class Thing
    {
        public string name;
        public float chance;

        public Thing(string name, float chance)
        {
            this.name = name;
            this.chance = chance;
        }
    }

    public Thing[] unlockThings = new Thing[]{
        new Thing("Unlock 1", 1f),
        new Thing("Unlock 2", 2.5f),
        new Thing("Unlock 3", 2),
        new Thing("Unlock 4", 1.5f),
        new Thing("Unlock 5", 1),
    };

    /// <summary>
    /// Reuses one list, clearing and refilling it before each Test call; Test reads the list but
    /// never changes it.
    /// </summary>
    public void Start()
    {
        var unlockedThings = new List<Thing>();

        Test(defaultThings, unlockedThings);

        unlockedThings.Clear();
        unlockedThings.Add(unlockThings[0]);

        Test(defaultThings, unlockedThings);

        unlockedThings.Clear();
        unlockedThings.Add(unlockThings[0]);
        unlockedThings.Add(unlockThings[1]);

        Test(defaultThings, unlockedThings);

        unlockedThings.Clear();
        unlockedThings.Add(unlockThings[0]);
        unlockedThings.Add(unlockThings[1]);
        unlockedThings.Add(unlockThings[2]);
        unlockedThings.Add(unlockThings[3]);

        Test(defaultThings, unlockedThings);

        unlockedThings.Clear();
        unlockedThings.Add(unlockThings[0]);
        unlockedThings.Add(unlockThings[1]);
        unlockedThings.Add(unlockThings[2]);
        unlockedThings.Add(unlockThings[3]);
        unlockedThings.Add(unlockThings[4]);

        Test(defaultThings, unlockedThings);

        unlockedThings.Clear();
    }

    public void Test(Thing[] defaultThings, List<Thing> unlockedThings)
    {
        var things = new List<Thing>();
        // Defaults are copied so the scaling below never alters defaultThings between calls.
        // Unlocked items go in by reference and keep their weights.
        things.AddRange(System.Array.ConvertAll(defaultThings, t => new Thing(t.name, t.chance)));
        things.AddRange(unlockedThings);

        int a;
        for (a = 0; a < defaultThings.Length; a++)
        {
            // Rescales copies of the default Thing objects by defaults over total count. Second
            // call: 5 defaults, 1 unlock, so Default 1 goes from 1 to 5/6 ≈ 0.83.
            things[a].chance *= defaultThings.Length / (float)things.Count;
        }

        var dict = new Dictionary<string, int>();

        int numThings = things.Count;
        float totalWeight = 0;

        for (a = 0; a < numThings; a++)
        {
            totalWeight += things[a].chance;
            // Names key the tally, so they must be distinct, because Dictionary.Add throws on a
            // repeated key.
            dict.Add(things[a].name, 0);
        }

        int iterations = 1000000;
        for (int b = 0; b < iterations; b++)
        {

            // The draw walks the weights, subtracting each until the remainder reaches zero or
            // below. With weights 1 and 2 (total 3), a draw of 2.5 leaves 1.5 after the first and
            // -0.5 after the second, picking index 1.
            float rnd = Random.Range(0, (float)totalWeight);
            int c = 0;
            for (; c < numThings; c++)
            {
                rnd -= things[c].chance;
                if (rnd <= 0)
                {
                    break;
                }
            }

            dict[things[c].name]++;
        }


        string results = "";
        for (a = 0; a < numThings; a++)
        {
            // The share is the count over a million times 100, so 250000 picks prints 25.00%.
            results += things[a].name + ": " + dict[things[a].name] + "(" + (dict[things[a].name] / (float)iterations * 100f).ToString("0.00") + "%)\n";
        }



        Debug.Log(results);
    }
}

/*
 * Seeded System.Random wrapper that keeps its seed for reading back; SetSeed must run before any
 * draw, because random stays null until then.
 */
using System;

public class LevelRNG
{
    public Random random;
    int seed;

    public int GetSeed()
    {
        return seed;
    }

    public void SetSeed(int seed)
    {
        this.seed = seed;
        random = new Random(seed);
    }

    public int Range(int min, int max)
    {
        // The upper bound is exclusive.
        return random.Next(min, max);
    }

    public float Range(float min, float max)
    {
        return (float)(random.NextDouble() * (max - min) + min);
    }

    public float Value
    {
        get
        {
            return (float)random.NextDouble();
        }
    }
}

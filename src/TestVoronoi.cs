/*
 * Samples a LibNoise Voronoi generator on a 10 by 10 by 10 grid at spacing 0.3, gives each
 * distinct sample value a random translucent colour, and draws the grid as unit gizmo cubes in
 * those colours.
 */
using UnityEngine;
using System.Collections.Generic;
using LibNoise.Unity.Generator;

public class TestVoronoi : MonoBehaviour
{

    Color[] c = new Color[1000];
    /// <summary>
    /// Colours are keyed by exact value, so samples returning the same value, such as points in one
    /// Voronoi cell, share a colour.
    /// </summary>
    Dictionary<double, Color> ColourCache = new Dictionary<double, Color>();

    void Start()
    {
        var myVoro = new Voronoi();
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                for (int z = 0; z < 10; z++)
                {
                    var cellValue = myVoro.GetValue(new Vector3(x * 0.3f, y * 0.3f, z * 0.3f));
                    // The flattened index x * 100 + y * 10 + z covers 0 to 999, matching the
                    // 1000-entry array.
                    c[(x * 100) + (y * 10) + z] = ColorForRandomValue(cellValue);
                }
            }
        }
    }

    Color ColorForRandomValue(double rVal)
    {
        Color colour;
        if (!ColourCache.TryGetValue(rVal, out colour))
        {
            colour = new Color(Random.value, Random.value, Random.value, 0.1f);
            ColourCache[rVal] = colour;
        }
        return colour;
    }

    void OnDrawGizmos()
    {
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                for (int z = 0; z < 10; z++)
                {
                    // Until Start has run, entries are fully transparent default colours.
                    Gizmos.color = c[(x * 100) + (y * 10) + z];
                    Gizmos.DrawCube(new Vector3(x, y, z), Vector3.one);
                }
            }
        }
    }
}

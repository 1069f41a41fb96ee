// Stand-in for LibNoise.Unity's Voronoi generator (LibNoise.Unity.Generator.Voronoi): a small working replacement.
// Space is split into unit cells (times the frequency), each with one seeded, jittered site; a point's value is the
// seeded random value (-1..1, times the displacement) of its nearest site, so all points of one Voronoi cell share it.
using UnityEngine;

namespace LibNoise.Unity.Generator
{
    public partial class Voronoi
    {
        const double Frequency = 1.0, Displacement = 1.0;
        const int Seed = 0;

        public double GetValue(Vector3 coordinate) => GetValue(coordinate.x, coordinate.y, coordinate.z);

        public double GetValue(double x, double y, double z)
        {
            x *= Frequency; y *= Frequency; z *= Frequency;
            int cx = (int)System.Math.Floor(x), cy = (int)System.Math.Floor(y), cz = (int)System.Math.Floor(z);
            double best = double.MaxValue;
            int bx = cx, by = cy, bz = cz;
            for (int k = cz - 1; k <= cz + 1; k++)
            for (int j = cy - 1; j <= cy + 1; j++)
            for (int i = cx - 1; i <= cx + 1; i++)
            {
                double dx = i + Unit(i, j, k, 1) - x, dy = j + Unit(i, j, k, 2) - y, dz = k + Unit(i, j, k, 3) - z;
                double d = dx * dx + dy * dy + dz * dz;
                if (d < best) { best = d; bx = i; by = j; bz = k; }
            }
            return Displacement * (Unit(bx, by, bz, 0) * 2.0 - 1.0);
        }

        // A seeded hash of the cell and channel, mapped to [0, 1).
        static double Unit(int x, int y, int z, int channel)
        {
            unchecked
            {
                uint h = (uint)(x * 1619 + y * 31337 + z * 6971 + Seed * 1013 + channel * 2654435761u);
                h ^= h >> 16; h *= 0x7feb352d; h ^= h >> 15; h *= 0x846ca68b; h ^= h >> 16;
                return (h & 0x7fffffff) / 2147483648.0;
            }
        }
    }
}

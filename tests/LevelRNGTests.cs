/*
 * Checks that two LevelRNG instances given the same seed draw equal Range values, and that GetSeed
 * returns the seed that was set.
 */
using Xunit;

public class LevelRNGTests
{
    [Fact]
    public void SameSeedGivesSameSequenceAndRangeMaxIsExclusive()
    {
        var a = new LevelRNG();
        var b = new LevelRNG();
        a.SetSeed(1234);
        b.SetSeed(1234);
        for (int i = 0; i < 100; i++)
        {
            int v = a.Range(0, 3);
            Assert.Equal(v, b.Range(0, 3));
            // Range(0, 3) must stay within 0 to 2, because its maximum is exclusive.
            Assert.InRange(v, 0, 2);
        }
        Assert.Equal(1234, a.GetSeed());
    }
}

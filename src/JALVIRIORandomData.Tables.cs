// The data part of JALVIRIORandomData: its tables are made by code from a fixed seed,
// so every run has the same values.
public static partial class JALVIRIORandomData
{
    const int TableSeed = 20200101;
    const int TableSize = 4096;

    static JALVIRIORandomData()
    {
        var random = new System.Random(TableSeed);
        SeedOffsets = new uint[TableSize];
        Random01ValuesArray = new float[TableSize];
        for (int i = 0; i < TableSize; i++)
        {
            SeedOffsets[i] = (uint)random.Next() ^ ((uint)random.Next() << 1);
            Random01ValuesArray[i] = (float)random.NextDouble();
        }
    }
}

public static partial class JALVIRIORandomData
{
    public static uint NumSeedOffsets;
    public static int Num01Values;
    public static uint[] SeedOffsets;
    public static float[] Random01ValuesArray;
    /// <summary>
    /// Call only after both arrays are assigned, since a null array throws here; later
    /// reassignments leave these cached counts stale.
    /// </summary>
    public static void Init()
    {
        JALVIRIORandomData.NumSeedOffsets = (uint)JALVIRIORandomData.SeedOffsets.Length;
        JALVIRIORandomData.Num01Values = JALVIRIORandomData.Random01ValuesArray.Length;
    }
}

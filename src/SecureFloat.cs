/// <summary>
/// A float kept masked in memory, as SecureInt does for ints.
/// </summary>
public class SecureFloat
{
	private readonly SecureInt bits = new SecureInt(0);

	public SecureFloat(float value)
	{
		SetValue(value);
	}

	public float GetValue()
	{
		return System.BitConverter.Int32BitsToSingle(bits.GetValue());
	}

	public void SetValue(float value)
	{
		bits.SetValue(System.BitConverter.SingleToInt32Bits(value));
	}
}

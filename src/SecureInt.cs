/// <summary>
/// An int kept masked in memory beside a plain copy; when the two disagree the value was tampered
/// with, and UAlyticsRec records a cheat.
/// </summary>
public class SecureInt
{
	private static readonly System.Random KeySource = new System.Random();

	private int key;
	private int masked;
	private int check;

	public SecureInt(int value)
	{
		SetValue(value);
	}

	public int GetValue()
	{
		int value = masked ^ key;
		if (value != check)
		{
			UAlyticsRec.CheatDetected();
		}
		return value;
	}

	public void SetValue(int value)
	{
		lock (KeySource)
		{
			key = KeySource.Next(int.MinValue, int.MaxValue);
		}
		masked = value ^ key;
		check = value;
	}
}

/// <summary>
/// A pooled blood object that EntityManager resets and plays again when it reuses it.
/// </summary>
public interface BloodPoolObject
{
	void ResetAndPlay();
}

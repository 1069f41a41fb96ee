using UnityEngine;

/// <summary>
/// For comparing interface calls against direct calls (TestPerf2).
/// </summary>
public interface TestInterface
{
	Vector3 DoAThing();
}

using UnityEngine;

/// <summary>
/// This class allows you to destroy a gameObject in the demo or vice versa.
/// </summary>
	[Beebyte.Obfuscator.Skip]
	public class DemoOnlyObject : MonoBehaviour
	{
#pragma warning disable 0162
	    public bool onlyNotDemo = false;

		/// <summary>
		/// Runs in Awake so the object is gone before any Start or Update on it.
		/// </summary>
		private void Awake()
		{
			// With onlyNotDemo false the object is always destroyed; only ticking onlyNotDemo
			// keeps it.
			if (!onlyNotDemo)
			{
				Destroy(gameObject);
			}
		}
	}

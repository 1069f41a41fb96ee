using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuToggleButton : MonoBehaviour
{
	/// <summary>
	/// Hook for subclasses that toggle one setting and update tickImage.
	/// </summary>
	[SkipRename]
	public virtual void ButtonPressed()
	{
	}

	public Image tickImage;
}

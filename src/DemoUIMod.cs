/*
 * Holds references to a menu button, text components, Localize components and a string constant.
 * It declares no methods.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DemoUIMod : MonoBehaviour
{
	public FinalMenuStandardButton finalMenuStandardButton;

	public Text text;

	public TextMeshProUGUI textTMPro;

	public Localize[] lozalizeComponents;

	private const string DemoString = "NOTINDEMO";
}

/*
 * Keeps a reference to an AdvancedLight. If none is assigned, Awake fills it from the children,
 * and the context menu can refresh it.
 */
using UnityEngine;

public class LevelEditorProxyLight : MonoBehaviour
{
	public AdvancedLight aLight;

	public bool hasExtraSettings;

	private void Awake()
	{
		if (aLight == null)
		{
			aLight = GetComponentInChildren<AdvancedLight>();
		}
	}

	[ContextMenu("Set Light")]
	public void SetLight()
	{
		aLight = GetComponentInChildren<AdvancedLight>();
	}
}

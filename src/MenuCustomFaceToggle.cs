/*
 * Removes the random-face toggle when EntityManager.hasRandomFace is false; otherwise keeps it
 * matched to EntityManager.allowRandomFace, which ToggleRandomFace writes back.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class MenuCustomFaceToggle : MonoBehaviour
{
	private void Awake()
	{
		if (!EntityManager.hasRandomFace)
		{
			UnityEngine.Object.Destroy(this.toggle.gameObject);
			return;
		}
		this.toggle.isOn = EntityManager.allowRandomFace;
	}

	private void Start()
	{
		// Start copies the flag again, picking up changes made after Awake.
		if (EntityManager.hasRandomFace)
		{
			Debug.Log("Start " + EntityManager.allowRandomFace.ToString() + " : " + toggle.isOn.ToString());
			this.toggle.isOn = EntityManager.allowRandomFace;
		}
	}

	[SkipAttribute]
	public void ToggleRandomFace()
	{
		EntityManager.allowRandomFace = this.toggle.isOn;
	}

	public Toggle toggle;
}

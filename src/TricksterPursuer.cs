/*
 * Publishes this object's local position to the global shader vector _PursuerPos, with a fade
 * value in w. The fade rises at 0.2 per second to 1 while alive and falls after death, and the
 * component disables itself once it reaches 0.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using System;
using Object = UnityEngine.Object;

public class TricksterPursuer : MonoBehaviour
{
	private const string _PursuerPos = "_PursuerPos";

	private float t;

	private Enemy enemy;

	private void OnEnable()
	{
		enemy = GetComponent<Enemy>();
	}

	private void LateUpdate()
	{
		Vector3 localPosition = transform.localPosition;

		if (enemy && enemy.IsDead())
		{
			if (t > 0f)
			{
				t -= Time.deltaTime * 0.2f;
				if (t <= 0f)
				{
					t = 0f;
				}
			}
			Shader.SetGlobalVector(_PursuerPos, new Vector4(localPosition.x, localPosition.y, localPosition.z, t));
			if (t <= 0f)
			{
				enabled = false;
			}
		}
		else
		{
			if (t < 1f)
			{
				t += Time.deltaTime * 0.2f;
				if (t > 1f)
				{
					t = 1f;
				}
			}
			Shader.SetGlobalVector(_PursuerPos, new Vector4(localPosition.x, localPosition.y, localPosition.z, t));
		}
	}
}

/*
 * Stores an enemy in slot 1, 2 or 3 of an ISLPortal, chosen by index 0 to 2, and always marks the
 * portal as set up.
 */
using TMPro;
using UnityEngine;

public class ISLSpecialEnemy : MonoBehaviour
{
	private Enemy enemy = null;

	private ISLPortal islPortal = null;

	public void Setup(Enemy enemy, ISLPortal portal, int index)
	{
		this.islPortal = portal;
		this.enemy = enemy;
		if (index == 0)
		{
			this.islPortal.enemy1 = enemy;
		}
		else if (index == 1)
		{
			this.islPortal.enemy2 = enemy;
		}
		else if (index == 2)
		{
			this.islPortal.enemy3 = enemy;
		}
		this.islPortal.hasSetup = true;
	}
}

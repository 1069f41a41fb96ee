/*
 * Keeps one lazily created, process-wide set of CustomLight objects, and Add removes before
 * adding, so registering a light twice leaves a single entry.
 */
using System.Collections.Generic;

public class CustomLightSystem
{
	private static CustomLightSystem m_Instance;

	internal HashSet<CustomLight> m_Lights = new HashSet<CustomLight>();

	public static CustomLightSystem instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new CustomLightSystem();
			}
			return m_Instance;
		}
	}

	public void Add(CustomLight o)
	{
		Remove(o);
		m_Lights.Add(o);
	}

	public void Remove(CustomLight o)
	{
		m_Lights.Remove(o);
	}
}

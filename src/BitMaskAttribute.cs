using System;
using UnityEngine;

/// <summary>
/// Shows an enum field as a bit mask of the given enum type in the inspector.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
	public Type propType;

	public BitMaskAttribute(Type aType)
	{
		propType = aType;
	}
}

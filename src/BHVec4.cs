/*
 * Pairs a priority with a portal index and an occlusion amount; comparisons use only priority, so
 * sorting orders entries from lowest to highest priority.
 */
using System;
using UnityEngine;

public struct BHVec4 : IComparable<BHVec4>
{
	public BHVec4(float priority, int vec4, float occlusionAmount)
	{
		this.priority = priority;
		this.portal = vec4;
		this.occlusionAmount = occlusionAmount;
	}

    /// <summary>
    /// Clears priority and portal only; occlusionAmount keeps its value.
    /// </summary>
    public void Reset()
    {
        this.priority = 0.0f;
        this.portal = 0;
    }

	public int CompareTo(BHVec4 other)
	{
		return this.priority.CompareTo(other.priority);
	}

	public override string ToString()
	{
		return "BHVec3:" + this.priority + " (" + this.portal + ")";
	}

	public float priority;

	public int portal;

	public float occlusionAmount;
}

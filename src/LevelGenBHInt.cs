/*
 * A record of a float priority, an int value and an optional ushort meta. CompareTo orders records
 * by priority only, so equal priorities compare equal whatever their values.
 */
using System;

public struct LevelGenBHInt : IComparable<LevelGenBHInt>
{
	public float priority;

	public int val;

	public ushort meta;

	public LevelGenBHInt(float priority, int val, ushort meta = 0)
	{
		this.priority = priority;
		this.val = val;
		this.meta = meta;
	}

	public void Reset()
	{
		priority = 0f;
		val = 0;
		meta = 0;
	}

	public int CompareTo(LevelGenBHInt other)
	{
		return priority.CompareTo(other.priority);
	}

	public override string ToString()
	{
		return "LevelGenBHInt:" + priority + " (" + val + ")";
	}
}

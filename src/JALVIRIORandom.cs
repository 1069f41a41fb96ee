using System;
using System.Text;
using UnityEngine;

public static class JALVIRIORandom
{
	/// <summary>
	/// Xorshift state, overwritten by every RandomNextUInt32 call; a seed of 0 stays 0 forever.
	/// </summary>
	private static uint seed;
	private static int values01Index;

	/// <summary>
	/// Equals 2^-32, so scaling a uint gives a value from 0 up to about 1.
	/// </summary>
	private const float Random01ValueDivisor = 1f / 4294967296f;

	public static void Init(int newSeed)
	{
		JALVIRIORandomData.Init();
		seed = (uint)newSeed;
		// Starts the table read at a position derived from the seed, so each seed begins at its
		// own place in the table.
		values01Index = (int)(seed % JALVIRIORandomData.Num01Values);
	}

	public static uint RandomNextUInt32()
	{
		uint val1 = seed;
		// Xorshift with shifts 13, 17 and 5; the result is also stored as the next state.
		uint val2 = val1 ^ (val1 << 13);
		uint val3 = val2 ^ (val2 >> 17);
		return seed = val3 ^ (val3 << 5);
	}

	#region Random 0-1 values.

	public static float Random01Value()
	{
		return Random01ValueDivisor * RandomNextUInt32();
	}

	// Sequential floats from an array.
	public static float Random01ValueFast()
	{
		// Wraps to the start, so the table repeats cyclically.
		if (values01Index >= JALVIRIORandomData.Num01Values)
		{
			values01Index = 0;
		}

		float result = JALVIRIORandomData.Random01ValuesArray[values01Index];
		++values01Index;

		return result;
	}

	/// <summary>
	/// Emits float-literal text from UnityEngine.Random, not from this seed.
	/// </summary>
	public static string Generate01ValueArrayString(int rows, int cols)
	{
		var sb = new StringBuilder();
		for (int r = 0; r < rows; ++r)
		{
			for (int c = 0; c < cols; ++c)
			{
				sb.Append(UnityEngine.Random.value);
				sb.Append("f, ");
			}

			sb.Append("\n");
		}

		var res = sb.ToString();
		sb = null;

		return res;
	}

	#endregion

	public static void ShuffleArray(int[] array)
	{
		// Fisher-Yates shuffle using its own System.Random, so it ignores the seed.
		var rand = new System.Random();
		for (var i = array.Length - 1; i > 0; i--)
		{
			var n = rand.Next(0, i + 1); // Random index between 0 and i.
			var temp = array[i];
			array[i] = array[n];
			array[n] = temp;
		}
	}
}

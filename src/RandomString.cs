/*
 * On Start, logs 1024 characters drawn from saltValues, each picked by reading four bytes from a
 * cryptographic generator as an unsigned integer and taking it modulo the alphabet length.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

public class RandomString : MonoBehaviour
{
	private string saltValues = "!#%&()*+,-.0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[]^_`abcdefghijklmnopqrstuvwxyz{|}~";

	private void Start()
	{
		string result = "";
		int length = saltValues.Length;
		using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
		{
			byte[] buffer = new byte[4];
			for (int i = 0; i < 1024; i++)
			{
				rng.GetBytes(buffer);
				uint value = BitConverter.ToUInt32(buffer, 0);
				result += saltValues[(int)(value % (uint)length)];
			}
		}
		Debug.Log(result);
	}
}

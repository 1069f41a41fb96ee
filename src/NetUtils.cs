using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public class NetUtils {
	/*
	 * Used wherever a string could potentially contain a space or quotation mark or something else that shouldn't be there
	 * e.g. Account names, Device IDs, API keys, object names, which are all used when making most kinds of requests
	 * List copied from node-gs2 library
	 */
	public static string URLEncode(string str, params char[] dontAllow) {
		string[] percents = new string[] { "%25", "%20", "%21", "%2A", "%27", "%28", "%29", "%3B", "%3A", "%40", "%26", "%3D", "%2B", "%24", "%2C", "%2F", "%3F", "%23", "%5B", "%5D" };
		char[] chars = new char[] { '%', ' ', '!', '*', '\'', '(', ')', ';', ':', '@', '&', '=', '+', '$', ',', '/', '?', '#', '[', ']' };
		bool escapedCheck = false;

		for (int i = 0; i < str.Length; i++) {
			escapedCheck = false;
			for (int j = 0; j < dontAllow.Length; j++) {
				if (str[i] == dontAllow[j]) {
					str = str.Remove(i, 1);
					// Rechecks the character that shifted into this position.
					i--;
					escapedCheck = true;
					break;
				}
			}

			if (!escapedCheck) {
				for (int k = 0; k < chars.Length; k++) {
					if (str[i] == chars[k]) {
						str = str.Remove(i, 1);
						str = str.Insert(i, percents[k]);
						// Together with the loop's increment, this skips the whole three-character
						// escape, so its '%' is not encoded again.
						i += 2;
						break;
					}
				}
			}
		}

		return str;
	}

	/// <summary>
	/// Hashes the UTF-8 bytes and returns 32 lowercase hex characters, two per hash byte.
	/// </summary>
	public static string Md5Sum(string strToEncrypt) {
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		// hash bytes
		System.Security.Cryptography.MD5CryptoServiceProvider md5 =
			new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the hash bytes to a string (base 16)
		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++) {
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}

	public static string Md5Sum(byte[] bytes, int offset = 0, int count = -1) {
		// When count is omitted it becomes bytes.Length, so a nonzero offset also needs an
		// explicit count.
		if (count < 0) {
			count = bytes.Length;
		}

		// hash bytes
		System.Security.Cryptography.MD5CryptoServiceProvider md5 =
			new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes, offset, count);

		// Convert the hash bytes to a string (base 16)
		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++) {
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}
}

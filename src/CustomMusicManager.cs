/*
 * UGCMusicPack holds one music pack's metadata and reads its track list from a text manifest,
 * while CustomMusicManager holds pack constants and hashes a list of track strings. LoadFromFile
 * needs directory and manifestFile set first; it fills version, numFiles and files from the
 * manifest's lines. Unload frees the preview texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class UGCMusicPack
{
	public const string ManifestFilename = "_manifest.dat";
    
	public const int MaxSongsPerPack = 14;

	public string name;
	public string md5Hash;

	public byte version;

	public string directory;
    
	public string manifestFile;

	public string[] files;
	public int numFiles;

	public Texture2D previewImage;

	public ulong steamId;

	private const float ThumbScale = 0.015625f; // 1/64

	public void LoadFromFile()
	{
		if (!Directory.Exists(directory))
		{
			Debug.LogError("Could not find music folder to load: " + directory + " - " + name);
			return;
		}
        
		if (String.IsNullOrEmpty(manifestFile))
		{
			Debug.LogError("Could not find manifest file for music pack: " + name);
			return;
		}
        
		string[] manifest = File.ReadAllLines(manifestFile);

		int manifestLength = manifest.Length;
		// At least four lines are required, even for a count of 0.
		if (manifestLength <= 3)
		{
			Debug.LogError("Too few lines in manifest file for music pack: " + name);
			return;
		}

		bool manifestCorrupted = false;
        
		if (!Byte.TryParse(manifest[1], out version))
		{
			Debug.LogError("Failed to parse music pack version: " + manifest[1]);
			manifestCorrupted = true;
		}
        
		if (!Int32.TryParse(manifest[2], out numFiles))
		{
			Debug.LogError("Failed to parse music pack num files: " + manifest[2]);
			manifestCorrupted = true;
		}
		else
		{
			// A count outside 0 to 14 is reset to 0 and the pack is marked corrupted.
			if (numFiles < 0 || numFiles > MaxSongsPerPack)
			{
				Debug.LogError("Incorrect number of files described in Manifest: " + numFiles);
				// Not critical - we'll just stop loading the pack
				numFiles = 0;
				manifestCorrupted = true;
			}
			else if (manifestLength < 3 + numFiles)
			{
				Debug.LogError("Not enough lines in manifest for number of files described: " + numFiles);
				numFiles = 0;
				manifestCorrupted = true;
			}
		}
		
		// When corrupted, files is not assigned and keeps whatever it held before; TryParse leaves
		// version or numFiles at 0 when it fails.
		if (!manifestCorrupted)
		{
			files = new string[numFiles];
			for (int i = 3; i < numFiles + 3; ++i)
			{
				files[i-3] = Path.Combine(directory, manifest[i]);
			}
		}
	}

	public void Unload()
	{
		if (previewImage != null)
		{
			// DestroyImmediate frees the texture at once rather than at the end of the frame.
			Object.DestroyImmediate(previewImage);
			previewImage = null;
		}
	}

	public byte[] SerializeToByteArray()
	{
		return null;
	}
	
	public bool DeserialiseFromByteArray(byte[] compressedBytes)
	{
		return false;
	}

	private AudioClip LoadClip(int index)
	{
		return null;
	}
}

public class CustomMusicManager : MonoBehaviour
{
	public const byte CurrentVersion = 1;

	public static List<string> UploadedMusicPacks = new List<string>(5);
    

	public const int PreviewImageWidth = 1280;
	public const int PreviewImageHeight = 720;


	public static string[] GetWorkshopPackList()
	{
		return null;
	}
	
	public static string PackageHash(string[] music)
	{
		// UTF-8 bytes of each string are appended in order, so reordering the list changes the
		// hash.
		List<byte> data = new List<byte>();
		
		for (int i = 0; i < music.Length; ++i)
		{
			data.AddRange(Encoding.UTF8.GetBytes(music[i]));
		}
        
		return NetUtils.Md5Sum(data.ToArray(), 0, -1);
	}
}

/*
 * Fetches a '|'-separated list of atlas file names from a server, downloads each one not already
 * on disk into the local atlas directory, prunes that directory, and serves the saved images to
 * levels as cached textures. Start sends the list request and Update polls it as a small state
 * machine: isGettingList, then isDownloading, then a final pass once both flags are false.
 * DownloadAtlas and Update pass control back and forth through currentAtlasIndex, with one request
 * in flight at a time held in downloadWWW. Pruning runs once per component lifetime, guarded by
 * finishedDownloading. GetAtlasesForLevel fills loadedAtlasTextures, and SceneLoaded empties it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/*
	This script downloads GIF atlases as needed, and stores them locally.
	It will automatically delete old atlases, keeping at most 10 per level.
	If it needs to remove atlases, it removes the lowest indexed atlases.
	Loaded atlas textures are unloaded when the player switches levels.
*/
public class AnimatedGIFAtlases : MonoBehaviour
{
	/// <summary>
	/// Set in OnEnable and cleared in OnDestroy; if several instances are enabled, the last one
	/// enabled wins.
	/// </summary>
	public static AnimatedGIFAtlases Instance = null;

	/// <summary>
	/// Level names recognised when pruning; a file whose level piece doesn't match one of these
	/// exactly is deleted. The array position is the index LevelIndex returns.
	/// </summary>
	private static string[] AvailableLevels = new string[] { "BikerBar", "Disco", "Prison", "PirateCove", "Sandbox" };

	private const string AtlasListURL = "http://atlas-server.example/gifs/atlasImageList.txt";

	/// <summary>
	/// The one in-flight request, shared by the list fetch and every atlas download; a new one is
	/// created only after the previous one is disposed.
	/// </summary>
	private WWW downloadWWW;
	/// <summary>
	/// Prefix joined to each atlas name to build its download URL, taken from the first '|' field
	/// of the list.
	/// </summary>
	private string atlasServerDirectory = "";
	private List<string> atlasList = new List<string>();
	private Texture2D[] atlasTextures = new Texture2D[0];
	private bool isGettingList;
	private bool isDownloading;
	private bool finishedDownloading;
	/// <summary>
	/// Position in atlasList of the atlas being downloaded or the next one to check.
	/// </summary>
	private int currentAtlasIndex;
	/// <summary>
	/// Per-level cache filled by GetAtlasesForLevel and emptied by UnloadTextureAtlasResources.
	/// </summary>
	private Dictionary<string, Texture2D[]> loadedAtlasTextures = new Dictionary<string, Texture2D[]>(5);
	/// <summary>
	/// Becomes true after the pruning pass, whether downloads succeeded, failed or there was
	/// nothing to fetch.
	/// </summary>
	public bool HasDownloaded
	{
		get { return finishedDownloading; }
	}

	void OnEnable()
	{
		Instance = this;
		SceneManager.sceneLoaded += SceneLoaded;
	}

	void OnDestroy ()
	{
		SceneManager.sceneLoaded -= SceneLoaded;
		Instance = null;
	}

	/// <summary>
	/// Only starts the request; Update polls it each frame.
	/// </summary>
	void Start ()
	{
		isGettingList = true;
		downloadWWW = new WWW (AtlasListURL);
	}

	/// <summary>
	/// Runs for every scene load while this component is enabled, additive loads included.
	/// </summary>
	void SceneLoaded (Scene scene, LoadSceneMode sceneMode)
	{
		// If we're changing to any level other than the hub, remove all the loaded atlas resources.
		if (scene.name != "BeneathHub")
		{
			UnloadTextureAtlasResources();
		}
	}


	/// <summary>
	/// Handles at most one phase per frame; the list phase must end before any atlas download
	/// starts.
	/// </summary>
	void Update ()
	{
		if (isGettingList)
		{
			// Handle WWW errors by just not downloading. The game can function without them!
			if (downloadWWW == null || string.IsNullOrEmpty(downloadWWW.error) == false)
			{
				Debug.Log("Failed getting atlas list");
				downloadWWW.Dispose();
				downloadWWW = null;
				isGettingList = false;
			}
			else if (downloadWWW.isDone && !string.IsNullOrEmpty(downloadWWW.text))
			{
				// Field 0 is the server directory and the rest are file names, e.g.
				// "dir/|a.jpg|b.jpg" gives directory "dir/" and list [a.jpg, b.jpg]. With a single
				// field nothing is parsed and the flags are left unchanged.
				string[] names = downloadWWW.text.Split ('|');
				if (names.Length > 1)
				{
					atlasServerDirectory = names[0];
					for (int i = 1; i < names.Length; i++)
					{
						// Empty entries, such as one left by a trailing '|', and anything that
						// isn't a bare file name are skipped, so a combined path stays inside the
						// local directory.
						if (string.IsNullOrEmpty(names[i]) == false && IsPlainFileName(names[i]))
						{
							atlasList.Add(names[i]);
						}
					}

					downloadWWW.Dispose();
					downloadWWW = null;
					isGettingList = false;

					// If every entry was rejected nothing is requested, and the final check at the
					// end of this Update prunes on the same frame.
					if (atlasList.Count > 0)
					{
						currentAtlasIndex = 0;
						DownloadAtlas();
					}
				}
			}
		}
		else if (isDownloading)
		{
			// Handle WWW errors by just not downloading. The game can function without them!
			if (downloadWWW == null || string.IsNullOrEmpty(downloadWWW.error) == false)
			{
				Debug.Log("Failed downloading GIF Atlas: " + atlasList[currentAtlasIndex] + ". " + (downloadWWW != null ? downloadWWW.error : "null"));
				downloadWWW.Dispose();
				downloadWWW = null;
				isDownloading = false;
			}
			else if (downloadWWW.isDone)
			{
				try
				{
					// Write failures are swallowed; the sequence still advances to the next atlas.
					File.WriteAllBytes(Path.Combine(SaveManager.LocalAtlasGifDirectory(), atlasList[currentAtlasIndex]), downloadWWW.bytes);
				}
				catch (Exception)
				{
				}

				downloadWWW.Dispose();
				downloadWWW = null;

                isDownloading = false;
                // Advance past the atlas just saved; DownloadAtlas then skips any later ones
                // already on disk. With none left, isDownloading stays false and the check below
                // finishes the run.
                currentAtlasIndex++;
                if (currentAtlasIndex < atlasList.Count)
                {
                    DownloadAtlas();
                }
			}
		}

		// Reached once neither phase is active, after success, an error or an empty list.
		if (isDownloading == false && isGettingList == false && finishedDownloading == false)
		{
			DeleteOldFiles (Directory.GetFiles (SaveManager.LocalAtlasGifDirectory (), "*.jpg"));
			finishedDownloading = true;
		}
	}

	/// <summary>
	/// Accepts only a bare name with no separators, drive colon, invalid characters or dot entries;
	/// GetFileName returning the same string confirms there is no directory part. For example
	/// "a.jpg" passes and "../a.jpg" fails.
	/// </summary>
	private static bool IsPlainFileName (string name)
	{
		if (name == "." || name == "..")
			return false;
		if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new char[] { '/', '\\', ':' }) >= 0)
			return false;
		return Path.GetFileName(name) == name;
	}

	/// <summary>
	/// Advances currentAtlasIndex past atlases already saved locally and requests the first missing
	/// one. If none is missing it prunes and sets finishedDownloading itself, so the final check in
	/// Update does not prune again.
	/// </summary>
	void DownloadAtlas ()
	{
		// Look for first atlas that we don't have downloaded
		while (currentAtlasIndex < atlasList.Count)
		{
			if(!File.Exists(Path.Combine(SaveManager.LocalAtlasGifDirectory(), atlasList[currentAtlasIndex])))
				break;
			currentAtlasIndex++;
		}

		if (currentAtlasIndex < atlasList.Count)
		{
			// Plain concatenation, so the directory field must carry its own trailing separator.
			string url = atlasServerDirectory + atlasList [currentAtlasIndex];
			downloadWWW = new WWW (url);
			isDownloading = true;
		}
		else
		{
			isDownloading = false;
			if (finishedDownloading == false)
			{
				// Done downloading all atlases, make sure we can cache more
				DeleteOldFiles (Directory.GetFiles (SaveManager.LocalAtlasGifDirectory (), "*.jpg"));
			}

			finishedDownloading = true;
		}
	}

	// This returns all the atlases that exist for a given level, up to max. It has a cache, so it won't make you call it twice.
	public Texture2D[] GetAtlasesForLevel (int max, string level)
	{
		// The cache key is the level alone, so a later call with a different max returns the array
		// built by the first call.
		Texture2D[] atlases = null;
		if (loadedAtlasTextures.TryGetValue(level, out atlases) == false)
		{
			// Sized for max and then trimmed to the number actually loaded; files past the limit
			// are not read.
			atlases = new Texture2D[max];

			string[] files = Directory.GetFiles (SaveManager.LocalAtlasGifDirectory (), "*.jpg");
			int numFiles = files.Length;
			int numFound = 0;
			for (int i = 0; i < numFiles; i++)
			{
				string file = files [i];
				// The bare name is cut after the last '/'; a path with no '/' after its first
				// character is skipped.
				int fileStrIndex = file.LastIndexOf ('/');
				if (fileStrIndex > 0)
				{
					string fileName = file.Substring (fileStrIndex + 1, file.Length - fileStrIndex - 1);
					// It is of our level
					if (fileName.Contains(level))
					{
						Texture2D tex = new Texture2D (2, 2);
						// Files that LoadImage rejects use no slot and don't count toward max.
						if (tex.LoadImage(File.ReadAllBytes(files[i])))
						{
							tex.name = fileName.Replace(".jpg", "");
							atlases[numFound] = tex;
							numFound++;
							if (numFound == max)
								break;
						}
					}
				}
			}

			if (numFound < max)
			{
				Array.Resize(ref atlases, numFound);
			}
			// Stored even when empty, so a level with no files is not rescanned until the cache is
			// cleared.
			loadedAtlasTextures[level] = atlases;
		}
		return atlases;
	}

	/// <summary>
	/// Sorts the given files into levels, marks anything it can't parse for deletion, and trims
	/// each level to ten files, dropping the lowest atlas index first. All deletions happen only
	/// after every file has been classified.
	/// </summary>
	void DeleteOldFiles (string[] files)
	{
		int numFiles = files.Length;

		List<string>[] levels = new List<string>[AvailableLevels.Length];
		List<int>[] indexes = new List<int>[AvailableLevels.Length];
		List<string> filesToDelete = new List<string>();

		int numAvailable = AvailableLevels.Length;
		for (int i = 0; i < numAvailable; i++)
		{
			levels[i] = new List<string>(20);
			indexes[i] = new List<int>(20);
		}

		for (int i = 0; i < numFiles; i++)
		{
			string file = files [i];
			if (file.EndsWith (".jpg") == false)
			{
				filesToDelete.Add (file);
				continue;
			}

			// Parse the file name
			string[] pieces = file.Split ('-');
			// The expected name has at least five '-' pieces: the third is the level and the
			// fourth is the integer atlas index. For example "a-b-Disco-7-c.jpg" gives level Disco
			// and index 7. Fewer pieces means the file is deleted.
			if (pieces.Length < 5)
			{
				filesToDelete.Add (file);
				continue;
			}

			string levelName = pieces [2];
			string atlasIndex = pieces [3];

			int levelIndex = LevelIndex (levelName);

			int index = 0;
			// Unknown level names and indexes that aren't integers are both deleted.
			if (levelIndex < 0 || int.TryParse (atlasIndex, out index) == false)
			{
				filesToDelete.Add (file);
				continue;
			}

			levels[levelIndex].Add(file);
			indexes[levelIndex].Add(index);
		}

		for (int i = 0; i < numAvailable; i++)
		{
			// Each pass removes the single lowest index, and the strict comparison keeps the first
			// of equal ones. For example, twelve files indexed 0 to 11 lose 0 and then 1.
			while (levels[i].Count > 10)
			{
				// Find lowest index* (delete off front first, which are usually random)
				int lowestIndex = int.MaxValue;
				int lowestIndexIndex = 0;
				for (int j = 0; j < levels[i].Count; j++)
				{
					if (indexes[i][j] < lowestIndex)
					{
						lowestIndex = indexes[i][j];
						lowestIndexIndex = j;
					}
				}

				filesToDelete.Add (levels[i][lowestIndexIndex]);
				levels[i].RemoveAt (lowestIndexIndex);
				indexes[i].RemoveAt (lowestIndexIndex);
			}
		}

		// Exceptions from File.Delete are not caught here and reach Update.
		int filesToDeleteCount = filesToDelete.Count;
		for (int i = 0; i < filesToDeleteCount; i++)
		{
			File.Delete (filesToDelete[i]);
		}
	}

	/// <summary>
	/// Exact, case-sensitive comparison with AvailableLevels; -1 when there is no match.
	/// </summary>
	public int LevelIndex (string levelName)
	{
		int numAvailable = AvailableLevels.Length;
		for (int i = 0; i < numAvailable; i++)
		{
			if (levelName == AvailableLevels[i])
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Destroys every cached texture at once and empties the cache, so the next GetAtlasesForLevel
	/// call reloads from disk.
	/// </summary>
	void UnloadTextureAtlasResources ()
	{
		var enumerator = loadedAtlasTextures.GetEnumerator ();
		while (enumerator.MoveNext ())
		{
			Texture2D[] textures = enumerator.Current.Value;

			if (textures != null)
			{
				int numTextures = textures.Length;
				for (int i = 0; i < numTextures; i++)
				{
					if (textures [i] != null)
					{
						DestroyImmediate (textures [i]);
						// Arrays returned earlier are these same cached arrays, so anyone holding
						// one sees empty slots here.
						textures [i] = null;
					}
				}
			}
		}
		enumerator.Dispose ();

		loadedAtlasTextures.Clear ();
	}
}

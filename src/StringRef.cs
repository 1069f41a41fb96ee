/*
 * Maps integer ids to strings declared as public static StringRefPair fields, and lets an instance
 * resolve its referenceId through that map. Initialise collects the fields by reflection into
 * ReferenceLookup once. Modified forces a rebuild, and GetStringFromID builds the map on first
 * use. The String property looks the pair up on first access and keeps a copy in the instance.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StringRef
{
	public int referenceId = -1;
		
	public struct StringRefPair
	{
		public int    id;
		public string stringValue;

		public StringRefPair(int p_index, string p_stringValue)
		{
			id = p_index;
			stringValue = p_stringValue;
		}
	}

	public const  string EmptyString = "";
	
	public static StringRefPair Hello_my_name_is = new StringRefPair(456, "Hello my name is");
	
	public static StringRefPair WilliamWallace 	 = new StringRefPair(1, "William Wallace");
	public static StringRefPair Head 		   	 = new StringRefPair(2, "Head");
	public static StringRefPair LeftFoot 	   	 = new StringRefPair(3, "LeftFoot");
	
	public static bool HasInitialised = false;
	
	private bool hasRetrievedReference;
	
	public static Dictionary<int, StringRefPair> ReferenceLookup = new Dictionary<int, StringRefPair>(100);
	
	StringRefPair stringRefPair;

	/// <summary>
	/// An id of 0 yields the empty string, and an unknown id logs an error and returns null. These
	/// lookups do not call Initialise, so the map must already be built.
	/// </summary>
	public string String
	{
		get
		{
			if (referenceId != 0)
			{
				// After the first successful lookup the cached pair is reused, even if referenceId
				// later changes.
				if (!hasRetrievedReference)
				{
					if (!ReferenceLookup.TryGetValue(referenceId, out stringRefPair))
					{
						UnityEngine.Debug.LogError("Attempting to get StringRef, couldn't find StringRef in Lookup with ID: " + referenceId);
						return null;
					}

					hasRetrievedReference = true;
				}

				return stringRefPair.stringValue;
			}
			
			
			return EmptyString; // Will be empty if no reference
		}
		
		set
		{
			if (referenceId != 0)
			{
				if (!hasRetrievedReference)
				{
					if (!ReferenceLookup.TryGetValue(referenceId, out stringRefPair))
					{
						UnityEngine.Debug.LogError("Attempting to set StringRef, couldn't find StringRef in Lookup with ID: " + referenceId);
						return;
					}

					hasRetrievedReference = true;
				}

				// Only the instance's cached copy changes; the struct held in ReferenceLookup is
				// separate and keeps its old value.
				stringRefPair.stringValue = value;
			}
		}
	}

	public static void Initialise()
	{
		if (!HasInitialised)
		{
			HasInitialised = true;

			ReferenceLookup.Clear();
			
			var allFields = typeof(StringRef).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

			var count = allFields.Length;

			for (int i = 0; i < count; i++)
			{
				// Only fields of type StringRefPair are collected, and two fields with the same id
				// leave just one of them in the map.
				if (allFields[i].FieldType == typeof(StringRefPair))
				{
					var sRefPair = (StringRefPair)allFields[i].GetValue(null);
					ReferenceLookup[sRefPair.id] = sRefPair;
				}
			}
		}
	}

	public static void Modified()
	{
		HasInitialised = false;
		
		Initialise();
	}

	public static string GetStringFromID(int id)
	{
		if (!HasInitialised)
		{
			Initialise();
		}

		StringRefPair pair;
		if (ReferenceLookup.TryGetValue( id, out pair ))
		{
			return pair.stringValue;
		}

		// Unknown ids give null, unlike id 0 in the String property.
		return null;
	}
}

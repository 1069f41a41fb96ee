/*
 * Builds the level editor's selector window for weapons, shields, props, prefabs and doors, and
 * reads and writes the editor's compressed level files. Files on disk go through a versioned
 * binary layout with a version byte, the level name, two length-prefixed extra sections and the
 * main level data. Several methods share static state: lists of level files and their backups, a
 * pool of 100 custom materials, and the waypoint path segments that FindPathLines stores and
 * DrawPathLines draws. The save path and the load and hash paths hash the same byte range, so a
 * saved level and a reloaded one get the same hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using I2.Loc;
using Rewired;
using RTEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
public partial class LevelEditor : MonoBehaviour
{
	//-------------------------------------------------------------------------

	public void ShowWeaponsForCharacterOptions( bool showWeapons, bool showShields )
	{
		// The selector mode is set before the layout check, so it changes even when the window's
		// categories are left as they are.
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.Weapons;

		bool different = false;
		// Expected layout: one category per enabled flag, with the first named WEAPONS when
		// weapons are shown and SHIELDS otherwise. With both flags false the count is 0, so an
		// existing window with at least one category never matches.
		int numCategories = ( showWeapons ? 1 : 0 ) + ( showShields ? 1 : 0 );
		string cat1 = showWeapons ? "WEAPONS" : "SHIELDS";
		// The check looks only at the category count and the first category's name, so a window
		// built with the same first category but different subcategories still counts as a match.
		if ( LevelEditorUI.Instance.selectorWindow.panelCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories.Length == numCategories &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].name == cat1 )
		{
			// Despite its name, the flag is true when the window already shows the wanted layout,
			// and that skips the rebuild below.
			different = true;
		}

		if ( different == false )
		{
			// The selection goes back to the first entry before the categories are replaced.
			LevelEditorUI.Instance.selectorWindow.Select( 0 );

			if ( showWeapons && showShields == false )
			{
				// Weapons only: the ALL list uses indicesAllNoShields, and there is no SHIELDS
				// subcategory, so shields can't be picked from here.
				LevelEditorUI.Instance.SetupSelectorWindow( weapons.icons, new LevelEditorSelector.PanelCategory( "WEAPONS", false,
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "ALL", weapons.indicesAllNoShields ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "BIKER BAR", weapons.indicesBikerBar ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "DISCO", weapons.indicesDisco ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "PRISON", weapons.indicesPrison ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "PIRATE COVE", weapons.indicesPirateCove ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "SALOON", weapons.indicesSaloon ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "ARENA", weapons.indicesArena ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "BENEATH", weapons.indicesBeneath ),
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "OTHER", weapons.indicesOther ) ) );
				return;
			}

			// If both flags are false, none of the three branches matches and only the selection
			// reset above takes effect.
			if ( showWeapons == false && showShields )
			{
				// Shields only: one category with a single ALL subcategory built from
				// indicesShields.
				LevelEditorUI.Instance.SetupSelectorWindow( weapons.icons, new LevelEditorSelector.PanelCategory( "SHIELDS", false,
				                                                                                                 new LevelEditorSelector.PanelSubCategory( "ALL", weapons.indicesShields ) ) );
				return;
			}

			if ( showWeapons && showShields )
			{
				// Both: weapons become category 0 and shields category 1, so the layout check
				// above sees two categories with WEAPONS first.
				LevelEditorUI.Instance.SetupSelectorWindow( weapons.icons,
				                                            new LevelEditorSelector.PanelCategory( "WEAPONS", false,
				                                                                                   new LevelEditorSelector.PanelSubCategory( "ALL", weapons.indicesAllNoShields ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "BIKER BAR", weapons.indicesBikerBar ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "DISCO", weapons.indicesDisco ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "PRISON", weapons.indicesPrison ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "PIRATE COVE", weapons.indicesPirateCove ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "SALOON", weapons.indicesSaloon ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "ARENA", weapons.indicesArena ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "BENEATH", weapons.indicesBeneath ),
				                                                                                   new LevelEditorSelector.PanelSubCategory( "OTHER", weapons.indicesOther ) ),
				                                            new LevelEditorSelector.PanelCategory( "SHIELDS", false,
				                                                                                   new LevelEditorSelector.PanelSubCategory( "ALL", weapons.indicesShields ) ) );

				// Category 1 gets the weapon icon set explicitly, like the second category in
				// ShowPropsOptions.
				LevelEditorUI.Instance.selectorWindow.SetIconsForCagegory( 1, weapons.icons );
			}
		}
	}

	/// <summary>
	/// Returns true only when the window was rebuilt. When forceUpdate is false and the window
	/// already has three categories starting with PROPS then WEAPONS, nothing changes and the
	/// result is false. Passing true always rebuilds, for example after the prefab list has
	/// changed.
	/// </summary>
	public bool ShowPropsOptions( bool forceUpdate = false )
	{
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.Props;

		bool toReturn = false;
		bool different = false;

		if ( forceUpdate == false &&
			LevelEditorUI.Instance.selectorWindow.panelCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 3 &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].name == "PROPS" &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 1 ].name == "WEAPONS" )
		{
			different = true;
		}

		if ( different == false )
		{
			LevelEditorUI.Instance.selectorWindow.Select( 0 );

			// Three categories: props (index 0) and weapons (index 1) drawn from their own icon
			// sets, and prefabs (index 2). Here the weapon ALL list is indicesAll, which includes
			// shields, unlike the weapons-only view.
			LevelEditorUI.Instance.SetupSelectorWindow( props.icons,
			                                            new LevelEditorSelector.PanelCategory( "PROPS", false,
			                                                                                   new LevelEditorSelector.PanelSubCategory( "ALL", props.indicesAll ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "BIKER BAR", props.indicesBikerBar ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "DISCO", props.indicesDisco ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "PRISON", props.indicesPrison ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "PIRATE COVE", props.indicesPirateCove ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "SALOON", props.indicesSaloon ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "ARENA", props.indicesArena ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "BENEATH", props.indicesBeneath ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "MISC", props.indicesMisc ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "LIGHTS", props.indicesLights ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "OTHER", props.indicesOther ) ),
			                                            new LevelEditorSelector.PanelCategory( "WEAPONS", false,
			                                                                                   new LevelEditorSelector.PanelSubCategory( "ALL", weapons.indicesAll ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "BIKER BAR", weapons.indicesBikerBar ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "DISCO", weapons.indicesDisco ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "PRISON", weapons.indicesPrison ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "PIRATE COVE", weapons.indicesPirateCove ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "SALOON", weapons.indicesSaloon ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "ARENA", weapons.indicesArena ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "BENEATH", weapons.indicesBeneath ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "SHIELDS", weapons.indicesShields ),
			                                                                                   new LevelEditorSelector.PanelSubCategory( "OTHER", weapons.indicesOther ) ),
			                                            new LevelEditorSelector.PanelCategory( "PREFABS", true, new LevelEditorSelector.PanelSubCategory( "ALL", prefabsIndices ) ) );

			// SetupSelectorWindow was given the prop icons, so category 1 has to be pointed at the
			// weapon icons separately.
			LevelEditorUI.Instance.selectorWindow.SetIconsForCagegory( 1, weapons.icons );
			// Prefab entries are shown as text, using the names gathered by FindAllPrefabFiles.
			// Their indices in prefabsIndices line up with this array.
			LevelEditorUI.Instance.selectorWindow.SetTextsForCategory( 2, prefabFiles );

			toReturn = true;
		}

		return toReturn;
	}

	/// <summary>
	/// The rebuild is skipped only when the window holds exactly one DOORS category whose single
	/// subcategory is SINGLE. A window showing double doors fails the last check, so switching
	/// between the two door types always rebuilds.
	/// </summary>
	public void ShowSingleDoorOptions()
	{
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.SingleDoors;

		bool different = false;

		if ( LevelEditorUI.Instance.selectorWindow.panelCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 1 &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].name == "DOORS" &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].panelSubCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].panelSubCategories.Length == 1 &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].panelSubCategories[ 0 ].name == "SINGLE" )
		{
			different = true;
		}

		if ( different == false )
		{
			LevelEditorUI.Instance.selectorWindow.Select( 0 );

			LevelEditorUI.Instance.SetupSelectorWindow( doors.icons, new LevelEditorSelector.PanelCategory( "DOORS", false, new LevelEditorSelector.PanelSubCategory( "SINGLE", doors.indicesSingleDoors ) ) );
		}
	}

	/// <summary>
	/// Mirrors ShowSingleDoorOptions, but matches and builds a DOUBLE subcategory from the
	/// double-door indices.
	/// </summary>
	public void ShowDoubleDoorOptions()
	{
		LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.DoubleDoors;

		bool different = false;

		if ( LevelEditorUI.Instance.selectorWindow.panelCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 1 &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].name == "DOORS" &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].panelSubCategories != null &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].panelSubCategories.Length == 1 &&
			LevelEditorUI.Instance.selectorWindow.panelCategories[ 0 ].panelSubCategories[ 0 ].name == "DOUBLE" )
		{
			different = true;
		}

		if ( different == false )
		{
			LevelEditorUI.Instance.selectorWindow.Select( 0 );

			LevelEditorUI.Instance.SetupSelectorWindow( doors.icons, new LevelEditorSelector.PanelCategory( "DOORS", false, new LevelEditorSelector.PanelSubCategory( "DOUBLE", doors.indicesDoubleDoors ) ) );
		}
	}

	//-------------------------------------------------------------------------

	public static bool IsAnyCtrlOrCommandKeyPressed()
	{
		// Command keys are checked next to Control so the same shortcuts work on keyboards that
		// use Command as the main modifier.
		return ( Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ) || Input.GetKey( KeyCode.LeftCommand ) || Input.GetKey( KeyCode.RightCommand ) );
	}

	public static bool IsAnyShiftKeyPressed()
	{
		return ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) );
	}

	public static bool IsProxyForCurrentMode( LevelEditorProxy proxy )
	{
		return true;
	}

	public static void FindAllLevelFiles()
	{
		// All .lev files in the local created-levels directory. The final true argument is passed
		// straight to SaveManager, whose meaning is not shown here.
		CreatedLevelFiles = SaveManager.GetAllFilesOfType( SaveManager.LocalCreatedLevelsDirectory(), "*.lev", true );
		// Simple names are the file names with path and extension stripped. They stay
		// index-aligned with CreatedLevelFiles and are what IsUniqueLevelSaveName compares
		// against.
		CreatedLevelSimpleNames = SaveManager.StripExtensions( SaveManager.StripPaths( CreatedLevelFiles ) );
		int l = CreatedLevelFiles.Length;
		// Both backup arrays are rebuilt at the same length as CreatedLevelFiles, so index i in
		// each refers to the same level.
		CreatedLevelBackups = new string[ l ];
		CreatedLevelLastSuccessBackups = new string[ l ];
		for ( int i = 0; i < l; i++ )
		{
			// A backup path is the full level path with the backup extension appended, which
			// matches the copy made by BackupExistingUGCLevelFile.
			string backup = CreatedLevelFiles[ i ] + LevelBackupExtension;

			if ( File.Exists( backup ) )
			{
				CreatedLevelBackups[ i ] = backup;
			}
			else
			{
				// An empty string marks a level with no backup of this kind, so callers test for
				// empty rather than null.
				CreatedLevelBackups[ i ] = "";
			}

			backup = CreatedLevelFiles[ i ] + LevelLastSuccessBackupExtension;

			if ( File.Exists( backup ) )
			{
				CreatedLevelLastSuccessBackups[ i ] = backup;
			}
			else
			{
				CreatedLevelLastSuccessBackups[ i ] = "";
			}
		}
	}

	public void FindAllPrefabFiles()
	{
		// Prefabs are .dat files in the prefab directory, collected and then reduced to bare
		// names.
		prefabFiles = SaveManager.GetAllFilesOfType( SaveManager.LocalLevelEditorPrefabsDirectory(), "*.dat", false );
		prefabFiles = SaveManager.StripExtensions( SaveManager.StripPaths( prefabFiles ) );
		int l = prefabFiles.Length;
		// The indices are the identity sequence 0..n-1. With three prefab files this is {0, 1, 2},
		// which serves as the ALL subcategory for the PREFABS category.
		prefabsIndices = new int[ l ];
		for ( int i = 0; i < l; i++ )
		{
			prefabsIndices[ i ] = i;
		}
	}

	public static bool IsUniqueLevelSaveName(string levelSaveName)
	{
		bool toReturn = true;

		// The match is an exact, case-sensitive string comparison against the names from the last
		// FindAllLevelFiles call, so a file added since then is not seen.
		for (int i = 0; i < CreatedLevelSimpleNames.Length; i++)
		{
			if (CreatedLevelSimpleNames[ i ] == levelSaveName)
			{
				toReturn = false;
				break;
			}
		}

		return toReturn;
	}

	//-------------------------------------------------------------------------
	public static void SaveTemp()
	{
		// Writes the current editor level to a fixed temp file. PlayTemp reads that same path, so
		// this must run first for unsaved edits to be played.
		LevelEditor.SaveUGCLevelToFile( LevelEditor.Instance.ugcLevel, Path.Combine( SaveManager.LocalTempFilesDirectory(), LevelEditor.TempLevelFile ) );
	}

	public static void PlayTemp()
	{
		// These static fields outlive the scene change below and carry the file to play and the
		// level's display name into the play scene.
		LevelEditor.TestingLevel = true;
		LevelEditor.LevelFileToPlay = Path.Combine( SaveManager.LocalTempFilesDirectory(), LevelEditor.TempLevelFile );
		LevelEditor.AutoLoadFile = LevelEditor.LevelFileToPlay;
		LevelEditor.AutoSetLevelSimpleName = LevelEditor.CurrentLevelSimpleName;
		if ( string.IsNullOrEmpty( LevelEditor.AutoLoadFile ) )
		{
			LevelEditor.AutoLoadFile = LevelEditor.LevelFileToPlay;
			LevelEditor.AutoSetLevelSimpleName = null;
		}

		// The loading name comes from the in-memory level and the creator from the current user,
		// not from the temp file.
		LevelEditor.LoadingLevelName = LevelEditor.Instance.ugcLevel.levelName;
		LevelEditor.LoadingLevelCreator = GameManager.GetUsername();

		DifficultyManager.SetMode( false );
		GameManager.LoadLevel( "LevelEditorPlay" );
		// The main camera is disabled right after the load request, and only if one exists.
		if ( Camera.main )
		{
			Camera.main.enabled = false;
		}
	}

	public static bool BackupExistingUGCLevelFile( string file )
	{
		try
		{
			// A missing source file is not an error: nothing is copied and the method still
			// returns true.
			if ( File.Exists( file ) )
			{
				// The copy overwrites any earlier backup, so only one backup of this kind is kept
				// per level.
				File.Copy( file, file + LevelEditor.LevelBackupExtension, true );
			}
			return true;
		}
		catch ( Exception ex )
		{
			Debug.LogException( ex );
			// Any IO failure is logged and reported as false; the exception is not passed on.
			return false;
		}
	}

	public static bool BackupUGCLevelFileAsLastSuccess( string file )
	{
		try
		{
			if ( File.Exists( file ) )
			{
				// Same behaviour as BackupExistingUGCLevelFile, but writes to the last-success
				// extension that FindAllLevelFiles looks for.
				File.Copy( file, file + LevelEditor.LevelLastSuccessBackupExtension, true );
			}
			return true;
		}
		catch ( Exception ex )
		{
			Debug.LogException( ex );
			return false;
		}
	}

	public static bool SaveUGCLevelToFile( UGCLevel ugcLevel, string file )
	{
		bool success = false;
		try
		{
			// The name is stored as UTF-8 behind a single length byte, so its byte count has to
			// fit in one byte.
			byte[] levelNameBytes = Encoding.UTF8.GetBytes( ugcLevel.levelName );
			byte levelNameLength = (byte)levelNameBytes.Length;

			byte[] mainBA = ugcLevel.SerializeToByteArray();
			byte[] v2ExtraBA = ugcLevel.version2Extra.SerializeToByteArray();
			byte[] v4ExtraBA = ugcLevel.version4Extra.SerializeToByteArray( ugcLevel );

			// Layout: [version][name length][name][uint32 v2 length][v2 data][uint32 v4 length][v4
			// data][main data]. Example: a 3-byte name, 10-byte v2, 20-byte v4 and 100-byte main
			// data give 2+3+4+10+4+20+100 = 143 bytes.
			int size = 2
				+ levelNameLength // note that the byte position in the array needs to be converted to 2 + levelNameLength to get the true position in the file array
				+ 4 + v2ExtraBA.Length
				+ 4 + v4ExtraBA.Length
				+ mainBA.Length;

			byte[] finalBA = new byte[ size ];
			// Every save is written as version 8, whatever version the level was loaded from. The
			// loader accepts version 8 as its highest.
			finalBA[ 0 ] = 8;
			finalBA[ 1 ] = levelNameLength;

			Array.Copy( levelNameBytes, 0, finalBA, 2, levelNameLength );

			// With the example sizes, the v2 length goes at 5 and the v2 data at 9, the v4 length
			// at 19, the v4 data at 23 and the main data at 43. BitConverter writes the lengths in
			// machine byte order, and the loader reads them back with BitConverter.ToUInt32.
			Array.Copy( BitConverter.GetBytes( (uint)v2ExtraBA.Length ), 0, finalBA, 2 + levelNameLength, 4 );
			Array.Copy( v2ExtraBA, 0, finalBA, 2 + levelNameLength + 4, v2ExtraBA.Length );

			Array.Copy( BitConverter.GetBytes( (uint)v4ExtraBA.Length ), 0, finalBA, 2 + levelNameLength + 4 + v2ExtraBA.Length, 4 );
			Array.Copy( v4ExtraBA, 0, finalBA, 2 + levelNameLength + 4 + v2ExtraBA.Length + 4, v4ExtraBA.Length );

			Array.Copy( mainBA, 0, finalBA, 2 + levelNameLength + 4 + v2ExtraBA.Length + 4 + v4ExtraBA.Length, mainBA.Length );

			// The compressed output fills this array. If compression fails, nothing is written,
			// success stays false and md5Hash keeps its old value.
			byte[] ba = new byte[ 0 ];
			// compress the level
			if ( LZ4.compressBuffer( finalBA, ref ba, 9, true ) == true )
			{
				File.WriteAllBytes( file, ba );

				success = true;

				// do this calculation now, before it's been compressed, it's too expensive to do over the network
				// try not to include the level name in this check
				byte[] md5BA = new byte[ v2ExtraBA.Length + 4 + v4ExtraBA.Length + mainBA.Length ];
				// The hash covers everything from the v2 data to the end and leaves out the
				// version, name and v2 length field. In the example that is offset 9 for 134
				// bytes, the same range LoadUGCLevelFromFile and GetHashFromFile hash for version
				// 2 and later.
				Array.Copy( finalBA, 2 + levelNameLength + 4, md5BA, 0, md5BA.Length );
				ugcLevel.md5Hash = NetUtils.Md5Sum( md5BA );
			}
			// The sizes are logged whether or not compression succeeded. On failure the
			// post-compression size is that of the empty array.
			Debug.Log( "Pre compression size: " + finalBA.Length + " bytes. Post compression size: " + ba.Length + " bytes" );
		}
		catch ( Exception ex )
		{
			Debug.LogException( ex );
		}
		return success;
	}

	public static bool LoadUGCLevelFromFile( string file, ref UGCLevel ugcLevel )
	{
		bool success = false;
		try
		{
			// The undo stacks aren't serialised so we empty them here on a load here just in case there were
			// elements in the stack.
			ugcLevel.previousStates.Clear();
			// The undo state is reset before the file is read, so it is cleared even when the load
			// then fails.
			ugcLevel.nextStates.Clear();
			ugcLevel.undoCounter = 0;
			ugcLevel.undoStackSize = 0;

			// Any exception from here on, including the InvalidDataException from
			// CheckSectionLength, goes to the outer catch and gives a false result.
			byte[] ba = File.ReadAllBytes( file );
			// decompress the level
			byte[] decompressedBA = new byte[ 0 ];
			if ( LZ4.decompressBuffer( ba, ref decompressedBA, true ) == true )
			{
				// The first decompressed byte picks the parsing branch below. Versions 1 to 8 are
				// understood, and anything else loads nothing.
				byte version = decompressedBA[ 0 ];

				// file save version 1 only has the level name following the version number in the level file
				byte levelNameLength = decompressedBA[ 1 ];

				// The name is read the same way for every version: a one-byte length at index 1,
				// then that many bytes from index 2.
				byte[] levelNameBytes = new byte[ levelNameLength ];
				Array.Copy( decompressedBA, 2, levelNameBytes, 0, levelNameLength );

				string levelName = Encoding.UTF8.GetString( levelNameBytes );

				// used to determine the offset for the main data. We do this rather then calculate the length of the file as it is
				// different depending on the version
				byte[] mainBA = null;
				string md5Hash = null;
				UGCLevelVersion2Extra v2Extra = null;
				UGCLevelVersion4Extra v4Extra = null;
				// Version 1 has no extra sections. Default v2 and v4 objects are created, and the
				// hash covers only the main data, not the offset-6 range used by later versions.
				if ( version == 1 ) // this is the orginal file version, it was released with the editor the color picker overbright effect.
				{
					// the rest of the file is the level data
					long levelStart = decompressedBA.Length - levelNameLength - 2;
					// The main data is everything after the name. For a 50-byte file with a 3-byte
					// name that is 50 - 3 - 2 = 45 bytes starting at offset 5.
					mainBA = new byte[ levelStart ];
					Array.Copy( decompressedBA, 2 + levelNameLength, mainBA, 0, levelStart );

					v2Extra = new UGCLevelVersion2Extra();
					v4Extra = new UGCLevelVersion4Extra();
					ugcLevel.DeserializeFromByteArray( mainBA );
					md5Hash = NetUtils.Md5Sum( mainBA );
				}
				else if ( version == (byte)2 || version == (byte)3 )
				{
					// Versions 2 and 3 have only the v2 section. Its declared length is checked
					// against the buffer before the copy, so a corrupt length throws instead of
					// reading past the end.
					v2Extra = new UGCLevelVersion2Extra();
					uint v2ExtraLength = BitConverter.ToUInt32( decompressedBA, 2 + levelNameLength );
					CheckSectionLength( decompressedBA, 2 + levelNameLength + 4, v2ExtraLength );
					byte[] v2BA = new byte[ v2ExtraLength ];
					Array.Copy( decompressedBA, 2 + levelNameLength + 4, v2BA, 0, v2ExtraLength );
					// The version is passed along so the v2 section can parse whichever of
					// versions 2 and 3 wrote it.
					v2Extra.DeserializeFromByteArray( version, v2BA );

					// the rest of the file is the level data
					v4Extra = new UGCLevelVersion4Extra();
					// The main data is whatever follows the v2 section, so its length is the total
					// minus name, header bytes and v2 section.
					long levelStart = decompressedBA.Length - v2ExtraLength - 4 - levelNameLength - 2;
					mainBA = new byte[ levelStart ];
					Array.Copy( decompressedBA, 2 + levelNameLength + 4 + v2ExtraLength, mainBA, 0, levelStart );
					ugcLevel.DeserializeFromByteArray( mainBA );

					// try not to include the level name in this check
					md5Hash = NetUtils.Md5Sum( decompressedBA, 2 + levelNameLength + 4, decompressedBA.Length - 4 - levelNameLength - 2 );
				}
				else if ( version == (byte)4 || version == (byte)5 || version == (byte)6 || version == (byte)7 || version == (byte)8 )
				{
					// Versions 4 to 8 add the v4 section after the v2 section. Each length field
					// and section is bounds-checked before it is read.
					v2Extra = new UGCLevelVersion2Extra();
					uint v2ExtraLength = BitConverter.ToUInt32( decompressedBA, 2 + levelNameLength );
					CheckSectionLength( decompressedBA, 2 + levelNameLength + 4, v2ExtraLength );
					byte[] v2BA = new byte[ v2ExtraLength ];
					Array.Copy( decompressedBA, 2 + levelNameLength + 4, v2BA, 0, v2ExtraLength );
					v2Extra.DeserializeFromByteArray( version, v2BA );

					v4Extra = new UGCLevelVersion4Extra();
					CheckSectionLength( decompressedBA, 2 + levelNameLength + 4 + v2ExtraLength, 4 );
					uint v4ExtraLength = BitConverter.ToUInt32( decompressedBA, (int)( 2 + levelNameLength + 4 + v2ExtraLength ) );
					CheckSectionLength( decompressedBA, 2 + levelNameLength + 4 + v2ExtraLength + 4, v4ExtraLength );
					byte[] v4BA = new byte[ v4ExtraLength ];
					Array.Copy( decompressedBA, 2 + levelNameLength + 4 + v2ExtraLength + 4, v4BA, 0, v4ExtraLength );

					// the rest of the file is the level data
					long levelStart = decompressedBA.Length - v4ExtraLength - 4 - v2ExtraLength - 4 - levelNameLength - 2;
					mainBA = new byte[ levelStart ];
					Array.Copy( decompressedBA, 2 + levelNameLength + 4 + v2ExtraLength + 4 + v4ExtraLength, mainBA, 0, levelStart );
					// The main level data is deserialized before the v4 section, because the v4
					// parse receives the level object and its data lines up with it. The
					// per-character loop below, for example, indexes extraCharacterInfo by
					// character index.
					ugcLevel.DeserializeFromByteArray( mainBA );
					v4Extra.DeserializeFromByteArray( ugcLevel, version, v4BA );

					// try not to include the level name in this check
					md5Hash = NetUtils.Md5Sum( decompressedBA, 2 + levelNameLength + 4, decompressedBA.Length - 4 - levelNameLength - 2 );
				}
				else
				{
					// For an unknown version, mainBA stays null, so none of the level fields below
					// are assigned and the method returns false.
					Debug.LogError( "Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of Paint the Town Red.\nCurrent Editor Version: " + 8 + ", Level's Editor Version: " + version );
					success = false;
				}

				// The level's fields are assigned only when one of the version branches produced
				// main data. The name, hash and version come from the file, and the changed and
				// recreate flags are raised.
				if ( mainBA != null )
				{
					ugcLevel.levelName = levelName;
					ugcLevel.md5Hash = md5Hash;
					ugcLevel.version = version;
					ugcLevel.version2Extra = v2Extra;
					ugcLevel.version4Extra = v4Extra;
					ugcLevel.changed = true;
					ugcLevel.recreate = true;

					// Levels older than version 3 get their wall connections rebuilt and floor
					// backfaces turned on for every room.
					if ( version < 3 )
					{
						for ( int i = 0; i < ugcLevel.roomStates.Count; i++ )
						{
							ugcLevel.roomStates[ i ].FixWallConnections( ugcLevel );
							ugcLevel.roomStates[ i ].roomInfo.doBackfacesOnFloor = true; // otherwise this defaults to false when loading older levels
						}
					}

					if ( version == 4 && EntityManager.Instance )
					{
						// if there have been insertions into the appearances in the last version these need to be fixed up
						for ( int i = 0; i < ugcLevel.characters.Count; i++ )
						{
							// For version 4 files, a character whose appearance index is past the
							// current appearance list is reset to 0. Index 0 itself is never
							// touched.
							if ( ugcLevel.characters[ i ].appearance > 0 && ugcLevel.characters[ i ].appearance >= EntityManager.Instance.enemyAppearancesForEditorEnums.Length )
							{
								ugcLevel.characters[ i ].appearance = 0;
							}
						}
					}

					if ( version >= 5 )
					{
						for ( int i = 0; i < ugcLevel.characters.Count; i++ )
						{
							UGCLevel.Character c = ugcLevel.characters[ i ];
							// The sign of the stored range holds the enable flag and its magnitude
							// holds the range. A stored -20 gives useVisionCone false with range
							// 20, and 8 gives true with range 8.
							c.useVisionCone = v4Extra.extraCharacterInfo[ i ].visionConeRange >= 0;
							c.visionConeRange = Mathf.Abs( v4Extra.extraCharacterInfo[ i ].visionConeRange );

							c.useProximityTrigger = v4Extra.extraCharacterInfo[ i ].proximityTriggerRange >= 0;
							c.proximityTriggerRange = Mathf.Abs( v4Extra.extraCharacterInfo[ i ].proximityTriggerRange );

							c.customHeadTexture = v4Extra.extraCharacterInfo[ i ].customHeadTexture;
							c.customBodyTexture = v4Extra.extraCharacterInfo[ i ].customBodyTexture;

							// Scale fields exist only from version 6. Version 5 levels get
							// customScale 0 and the range 0.925 to 1.03, the same defaults used
							// for pre-version-5 characters below.
							if ( version >= 6 )
							{
								c.customScale = v4Extra.extraCharacterInfo[ i ].customScale;
								c.minScale = v4Extra.extraCharacterInfo[ i ].minScale;
								c.maxScale = v4Extra.extraCharacterInfo[ i ].maxScale;
							}
							else
							{
								c.customScale = 0;
								c.minScale = 0.925f;
								c.maxScale = 1.03f;
							}

							if ( version <= 7 )
							{
								// Files up to version 7 have no unbreakable-bones value, so it is
								// taken from the character's preset settings. Body types below 5
								// use the enemy type's settings, higher ones use the first setting
								// of beneathOptions[bodyType]. The play scene's data is preferred
								// when it exists.
								Enemy.EnemyInstanceSettings eis = ( c.bodyType < 5 ) ? ( LevelEditorPlay.Instance ? LevelEditorPlay.Instance.characters.enemyTypes[c.enemyType ].settings.enemyInstanceSettings : Instance.characters.enemyTypes[c.enemyType ].settings.enemyInstanceSettings ) : ( LevelEditorPlay.Instance ? LevelEditorPlay.Instance.characters.beneathOptions[c.bodyType ].enemySettings[ 0 ].enemyInstanceSettings : Instance.characters.beneathOptions[c.bodyType ].enemySettings[ 0 ].enemyInstanceSettings );
								c.UnbreakableBones = eis.bonesCantBreakWhileAlive;
							}
						}
					}
					else
					{
						// Before version 5 there is no v4 character data, so every character gets
						// fixed defaults: both triggers off, vision range 20, proximity range 5,
						// custom textures 255, and the default scale range.
						for ( int i = 0; i < ugcLevel.characters.Count; i++ )
						{
							ugcLevel.characters[ i ].useVisionCone = false;
							ugcLevel.characters[ i ].visionConeRange = 20f;

							ugcLevel.characters[ i ].useProximityTrigger = false;
							ugcLevel.characters[ i ].proximityTriggerRange = 5f;

							ugcLevel.characters[ i ].customHeadTexture = 255;
							ugcLevel.characters[ i ].customBodyTexture = 255;

							ugcLevel.characters[ i ].customScale = 0;
							ugcLevel.characters[ i ].minScale = 0.925f;
							ugcLevel.characters[ i ].maxScale = 1.03f;
						}
					}

					if ( Instance || LevelEditorPlay.Instance )
					{
						// Values of 100 or more are left alone. Smaller values past the end of the
						// music name list are reset to 0, so with 12 names a stored 15 becomes 0
						// while 120 is kept.
						if ( ugcLevel.combatMusic < 100 )
						{
							if ( ugcLevel.combatMusic >= ( Instance != null ? Instance.music.names.Length : LevelEditorPlay.Instance.music.names.Length ) )
							{
								ugcLevel.combatMusic = 0;
							}
						}

						if ( ugcLevel.preCombatMusic < 100 )
						{
							if ( ugcLevel.preCombatMusic >= ( Instance != null ? Instance.music.names.Length : LevelEditorPlay.Instance.music.names.Length ) )
							{
								ugcLevel.preCombatMusic = 0;
							}
						}

						if ( ugcLevel.colorGrading < 100 )
						{
							if ( ugcLevel.colorGrading >= ( Instance != null ? Instance.music.names.Length : LevelEditorPlay.Instance.music.names.Length ) )
							{
								ugcLevel.colorGrading = 0;
							}
						}
					}

					// Logic connections and parent-child links are cleaned only when the editor
					// instance exists, not in the play scene alone.
					if ( Instance )
					{
						ugcLevel.CleanUpLogicConnections();
						ugcLevel.CleanParentChildRelationships();
					}

					// Set only on a successful load, so the runtime editor clears its objects
					// before the reloaded level is recreated.
					RuntimeEditorApplication.RequiresObjectClear = true;

					success = true;
				}
			}
		}
		catch ( Exception ex )
		{
			Debug.LogException( ex );
		}

		return success;
	}

	private static void CheckSectionLength( byte[] data, long offset, long length )
	{
		// Rejects negative values and any span reaching past the array. For example, offset 40 and
		// length 20 on a 50-byte buffer throws, and the loader's catch turns that into a false
		// result.
		if ( offset < 0 || length < 0 || offset + length > data.Length )
		{
			throw new InvalidDataException( "Level file section length exceeds the file size." );
		}
	}

	/// <summary>
	/// Decompresses the whole file just to read the header. On any failure it returns an empty
	/// string and leaves version at 0, so 0 means unreadable. The version value is not validated.
	/// </summary>
	public static string GetLevelNameFromFile( string file, out byte version )
	{
		version = 0;

		string savedLevelName = "";

		try
		{
			byte[] ba = File.ReadAllBytes( file );
			// decompress the level
			byte[] decompressedBA = new byte[ 0 ];
			if ( LZ4.decompressBuffer( ba, ref decompressedBA, true ) == true )
			{
				version = decompressedBA[ 0 ];

				// file save version 1 only has the level name following the version number in the level file
				byte levelNameLength = decompressedBA[ 1 ];
				byte[] levelNameBytes = new byte[ levelNameLength ];
				Array.Copy( decompressedBA, 2, levelNameBytes, 0, levelNameLength );

				savedLevelName = Encoding.UTF8.GetString( levelNameBytes );
			}
		}
		catch ( Exception ex )
		{
			Debug.LogException( ex );
		}

		return savedLevelName;
	}

	/// <summary>
	/// Returns null and leaves savedLevelName null when the file can't be read or decompressed. A
	/// file that decompresses but has version 0 gets a name but a null hash.
	/// </summary>
	public static string GetHashFromFile( string file, out string savedLevelName )
	{
		string md5Hash = null;

		savedLevelName = null;

		try
		{
			byte[] ba = File.ReadAllBytes( file );
			// decompress the level
			byte[] decompressedBA = new byte[ 0 ];
			if ( LZ4.decompressBuffer( ba, ref decompressedBA, true ) == true )
			{
				byte version = decompressedBA[ 0 ];

				// file save version 1 only has the level name following the version number in the level file
				byte levelNameLength = decompressedBA[ 1 ];
				byte[] levelNameBytes = new byte[ levelNameLength ];
				Array.Copy( decompressedBA, 2, levelNameBytes, 0, levelNameLength );
				savedLevelName = Encoding.UTF8.GetString( levelNameBytes );

				// The version-1 hash covers only the main data, matching LoadUGCLevelFromFile.
				if ( version == 1 ) // this is the orginal file version, it was released with the editor the color picker overbright effect.
				{
					// the rest of the file is the level data
					byte[] mainBA = new byte[ decompressedBA.Length - levelNameLength - 2 ];
					Array.Copy( decompressedBA, 2 + levelNameLength, mainBA, 0, decompressedBA.Length - 2 - levelNameLength );

					md5Hash = NetUtils.Md5Sum( mainBA );
				}
				else if ( version >= 2 )
				{
					// try not to include the level name in this check
					byte[] md5BA = new byte[ decompressedBA.Length - 4 - levelNameLength - 2 ];
					// For version 2 and above, everything after the v2 length field is hashed.
					// This is the same range SaveUGCLevelToFile hashes, so a file's hash matches
					// that of the level that saved it.
					Array.Copy( decompressedBA, 2 + levelNameLength + 4, md5BA, 0, decompressedBA.Length - 4 - levelNameLength - 2 );

					md5Hash = NetUtils.Md5Sum( md5BA );
				}
			}
		}
		catch ( Exception ex )
		{
			Debug.LogException( ex );
		}

		return md5Hash;
	}

	[ContextMenu( "Log Relationships" )]
	void LogAllParentChildRelationships()
	{
		// Exposed in the Unity inspector's context menu to log the current level's parent-child
		// links.
		UGCLevel.LogAllParentChildRelationships( ugcLevel );
	}

	void SetupCustomMaterialsIndices()
	{
		for ( int i = 0; i < customPaintMaterialsIndices.Length; i++ )
		{
			// Entry i becomes i + 10000, so the first three entries are 10000, 10001 and 10002.
			customPaintMaterialsIndices[ i ] = i + 10000;
		}
	}

	public static void CreateCustomMaterials( Shader shader )
	{
		// Any existing materials are destroyed first, so calling this again doesn't leak the
		// previous set.
		ClearCustomMaterials();

		for ( int i = 0; i < 100; i++ )
		{
			CustomMaterials[ i ] = new Material( shader );

			// Every slot starts as mid grey (127) with specular 50 and glossiness 100/255, about
			// 0.39, until SetCustomMaterialsForLevel applies a level's values.
			CustomMaterials[ i ].color = new Color32( 127, 127, 127, 255 );
			CustomMaterials[ i ].SetColor( "_SpecColor", new Color32( 50, 50, 50, 255 ) );
			CustomMaterials[ i ].SetFloat( "_Glossiness", 100f / 255f );
		}
	}

	public static void SetCustomMaterialsForLevel(List<UGCLevel.CustomMaterial> customMats = null)
	{
		if ( customMats == null )
		{
			// With no list passed in, the editor's level is used, or else the play scene's. If
			// neither exists the materials are left unchanged.
			UGCLevel lvl = Instance != null ? Instance.ugcLevel : LevelEditorPlay.Instance != null ? LevelEditorPlay.Instance.ugcLevel : null;
			if ( lvl != null )
			{
				customMats = lvl.customMaterials;
			}
		}
		
		if ( customMats != null )
		{
			// Indices 0 to 99 are read unchecked, so the list must hold at least 100 entries and
			// CreateCustomMaterials must already have filled every slot. Glossiness is scaled from
			// 0–255 to 0–1, so 255 gives 1.0.
			for ( int i = 0; i < 100; i++ )
			{
				UGCLevel.CustomMaterial cm = customMats[ i ];

				CustomMaterials[ i ].color = new Color32( cm.r, cm.g, cm.b, 255 ); // setting colors with global illumination gives a weird pinkish color in the lightmap
				CustomMaterials[ i ].SetColor( "_SpecColor", new Color32( cm.spec, cm.spec, cm.spec, 255 ) );
				CustomMaterials[ i ].SetFloat( "_Glossiness", (float)( cm.gloss / 255f ) );
			}
		}
	}

	public static void ClearCustomMaterials()
	{
		if ( CustomMaterials != null )
		{
			// Each material is destroyed immediately and its slot set to null, so a second call
			// finds nothing left to destroy.
			for ( int i = 0; i < 100; i++ )
			{
				if ( CustomMaterials[ i ] != null )
				{
					DestroyImmediate( CustomMaterials[ i ] );
					CustomMaterials[ i ] = null;
				}
			}
		}
	}

	public static Vector3 GetPropDuplicationOffset()
	{
		// Each axis comes from its own saved editor setting, so the offset applied to duplicated
		// props can be tuned per axis.
		return new Vector3( SettingsManager.GetFloat( SettingsManager.SettingKeys.EditorPropDuplicationOffsetX ),
		                    SettingsManager.GetFloat( SettingsManager.SettingKeys.EditorPropDuplicationOffsetY ),
		                    SettingsManager.GetFloat( SettingsManager.SettingKeys.EditorPropDuplicationOffsetZ ) );
	}

	private void FindPathLines()
	{
		// The segment list is rebuilt from scratch, so it must be refilled after waypoints or
		// their links change for DrawPathLines to show the current paths.
		SavedPathPoints.Clear();

		int proxyPropsCount = proxyProps.Count;

		for ( int i = 0; i < proxyPropsCount; i++ )
		{
			LevelEditorProxy proxy = proxyProps[ i ].GetComponent<LevelEditorProxy>();
			if ( proxy && proxy.isWaypoint )
			{
				// see if this waypoint is linked to anything in the logic system
				UGCLevel.LogicConnection lc = ugcLevel.GetLogicConnectionForProp( proxy.id, false );
				// Only waypoints with a logic connection that lists at least one prop get a
				// segment, and only the first linked prop is used as the target.
				if ( lc != null && lc.props.Count > 0 )
				{
					// this is a linked waypoint, do we have another waypoint that this is connected to, if so grab it's position and store the line to be drawn
					Vector3[] pts = new Vector3[ 2 ];

					pts[ 0 ] = proxy.transform.position;

					for ( int j = 0; j < proxyPropsCount; j++ )
					{
						LevelEditorProxy compareProxy = proxyProps[ j ].GetComponent<LevelEditorProxy>();
						// The target is found by comparing proxy ids with the first linked prop
						// id; the search stops at the first match.
						if ( compareProxy.id == lc.props[ 0 ] )
						{
							pts[ 1 ] = compareProxy.transform.position;

							break;
						}
					}

					// Each stored entry is a two-point array, start then end, read as such by
					// DrawPathLines.
					SavedPathPoints.Add( pts );
				}
			}
		}
	}

	private void DrawPathLines()
	{
		Vector3 perpV = new Vector3();

		// The fractional part of real time moves the arrowhead along each segment once per second.
		// At 2.25 s it sits a quarter of the way from start to end.
		float ratioIntoSegment = Time.realtimeSinceStartup % 1f;

		int numSavedPathPoints = SavedPathPoints.Count;
		for ( int i = 0; i < numSavedPathPoints; i++ )
		{
			Vector3[] pts = SavedPathPoints[ i ];

			Vector3 start = pts[ 0 ];
			Vector3 difference = ( pts[ 1 ] - start );
			// The full length is taken before the offset is applied, and dividing by it turns the
			// difference into a unit direction.
			float mag = PrideTor.Vector3Magnitude( difference.x, difference.y, difference.z );

			// animate the line a little, to give a better indicator of the direction of the path
			start += difference * ratioIntoSegment;

			difference /= mag;

			// The perpendicular comes from crossing the direction with up. Halving its x and z
			// makes the arrowhead half a unit wide on each side.
			PrideTor.CrossProductUpWithV( ref perpV, difference );
			perpV.x *= 0.5f;
			perpV.z *= 0.5f;

			// The three lines form an arrowhead: its tip is at the moving point and its base sits
			// one unit back along the path, so it points from the waypoint toward its target.
			GLRendering.DrawLine( start, start - difference - perpV, WaypointPathColour );
			GLRendering.DrawLine( start, start - difference + perpV, WaypointPathColour );
			GLRendering.DrawLine( start - difference - perpV, start - difference + perpV, WaypointPathColour );
		}
	}
}

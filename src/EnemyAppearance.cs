/*
 * Describes an enemy's appearance overrides: head and body materials, sound subtype and forced
 * extra objects. It also maps EnumEnemyAppearance values to resource paths and display names. An
 * underscore in an enum name marks a subfolder under EnemyAppearances/, and GetEnemyAppearanceEnum
 * matches an asset name back to its enum value. InitEnemyAppearances fills the static path cache
 * that GetEnemyAppearancePath reads, so it must run first.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class EnemyAppearance : ScriptableObject
{
	/// <summary>
	/// Replaces overrideHeadMaterial with new groups built from each entry of copy. When bodyGroups
	/// is non-null, every head group gets a new array holding the voxel and non-voxel materials of
	/// all body groups.
	/// </summary>
	public void CopyHeadGroups(Enemy.HeadMaterialGroup[] copy, Enemy.BodyMaterialGroup[] bodyGroups)
	{
		this.overrideHeadMaterial = new Enemy.HeadMaterialGroup[copy.Length];
		for (int i = 0; i < copy.Length; i++)
		{
			this.overrideHeadMaterial[i] = new Enemy.HeadMaterialGroup(copy[i]);
			if (bodyGroups != null)
			{
				this.overrideHeadMaterial[i].randomBodyMaterials = new Enemy.BodyMaterialGroup[bodyGroups.Length];
				for (int j = 0; j < bodyGroups.Length; j++)
				{
					this.overrideHeadMaterial[i].randomBodyMaterials[j].voxelMaterial = bodyGroups[j].voxelMaterial;
					this.overrideHeadMaterial[i].randomBodyMaterials[j].nonVoxelMaterial = bodyGroups[j].nonVoxelMaterial;
				}
			}
		}
	}

	/// <summary>
	/// Builds a display name by dropping the prefix up to the first underscore, then putting a
	/// space before each later capital. Example: Specials_TricksterKatanaBoss becomes
	/// TricksterKatanaBoss, then Trickster Katana Boss.
	/// </summary>
	public static string EnemyApparanceEnumCleanName(EnemyAppearance.EnumEnemyAppearance appearance)
	{
		string cleanName = appearance.ToString();
		int underscoreIndex = cleanName.IndexOf('_');
		// A leading underscore (index 0) is kept, since only underscoreIndex > 0 strips.
		if (underscoreIndex > 0)
		{
			cleanName = cleanName.Substring(underscoreIndex + 1, cleanName.Length - (underscoreIndex + 1));
		}
		int length = cleanName.Length;
		int numSpacesInserted = 0;
		for (int i = 1; i < length; i++)
		{
			if (char.IsUpper(cleanName[i]))
			{
				cleanName = cleanName.Insert(i, " ");
				// The capital has moved to i+1, so skipping it stops the same letter matching
				// again, and length follows the longer string.
				i++;
				length++;
				numSpacesInserted++;
				// At most four spaces are inserted; any later capitals stay joined.
				if (numSpacesInserted > 3)
				{
					break;
				}
			}
		}
		return cleanName;
	}

	public static void InitEnemyAppearances()
	{
		if (EnemyAppearance.EnemyAppearancePaths == null)
		{
			int numAppearances = Enum.GetValues(typeof(EnemyAppearance.EnumEnemyAppearance)).Length;
			EnemyAppearance.EnemyAppearancePaths = new string[numAppearances];
			// Index 0 (None) is skipped and stays null, so its path lookup returns null. The cast
			// relies on the enum values running from 0 without gaps.
			for (int i = 1; i < numAppearances; i++)
			{
				EnemyAppearance.EnemyAppearancePaths[i] = EnemyAppearance.BuildEnemyAppearancePath((EnemyAppearance.EnumEnemyAppearance)i);
			}
		}
	}

	public static string GetEnemyAppearancePath(EnemyAppearance.EnumEnemyAppearance enemyAppearance)
	{
		// Throws NullReferenceException if InitEnemyAppearances has not run yet.
		return EnemyAppearance.EnemyAppearancePaths[(int)enemyAppearance];
	}

	/// <summary>
	/// Example: Specials_ShardLord gives EnemyAppearances/Specials/AppearanceShardLord, and Chef,
	/// with no underscore, gives EnemyAppearances/AppearanceChef.
	/// </summary>
	public static string BuildEnemyAppearancePath(EnemyAppearance.EnumEnemyAppearance enemyAppearance)
	{
		string[] nameParts = enemyAppearance.ToString().Split(new char[]
		{
			'_'
		});
		int numParts = nameParts.Length;
		string path = "EnemyAppearances/";
		for (int i = 0; i < numParts - 1; i++)
		{
			path = path + nameParts[i] + "/";
		}
		return path + "Appearance" + nameParts[numParts - 1];
	}

	/// <summary>
	/// Removes every "Appearance" from the asset name. It then returns the first enum value whose
	/// name equals the rest or ends with "_" plus it, or None if there is no match. Example:
	/// AppearanceShardLord becomes ShardLord, which matches Specials_ShardLord.
	/// </summary>
	public static EnemyAppearance.EnumEnemyAppearance GetEnemyAppearanceEnum(EnemyAppearance appearance)
	{
		string baseName = appearance.name.Replace("Appearance", "");
		string[] names = Enum.GetNames(typeof(EnemyAppearance.EnumEnemyAppearance));
		for (int i = 0; i < names.Length; i++)
		{
			if (names[i] == baseName || names[i].EndsWith("_" + baseName))
			{
				return (EnemyAppearance.EnumEnemyAppearance)i;
			}
		}
		return EnemyAppearance.EnumEnemyAppearance.None;
	}

	/// <summary>
	/// Returns null for every input; the parameters are never read.
	/// </summary>
	public static string BeneathAppearance(PTTRPlayer.Class playerClass, bool male, EnemyAppearance.BeneathSkinColour skinColour, int index = -1)
	{
		return null;
	}

	public EnemyAppearance()
	{
	}

	public Enemy.HeadMaterialGroup[] overrideHeadMaterial;

	public Material overrideBodyMaterial;

	public Material overrideBodyMaterialNonVoxel;

	public AssetReference overrideBodyMaterialRef;

	public AssetReference overrideBodyMaterialNonVoxelRef;

	public bool setSubSoundType;

	public Enemy.SubSoundType subSoundType;

	public Enemy.ExtraObject[] forcedExtraObjects;

	/// <summary>
	/// Not serialized, so a loaded asset starts with false here.
	/// </summary>
	[NonSerialized]
	public bool isCustom;

	private static string[] EnemyAppearancePaths;

	private const string EnemyAppearancePath = "EnemyAppearances/";

	[Serializable]
	public enum EnumEnemyAppearance
	{
		None,
		ArenaGuard,
		BeneathAcolyte,
		BeneathCasual,
		BeneathDoctor,
		BeneathGoldenGloves,
		BeneathHumanBrawler,
		BeneathSkeleton,
		BeneathSkeletonDark,
		BeneathZombieSoldier,
		BeneathZombieWorker,
		Biker,
		BikerBoss,
		BikerBossPrison,
		Blackbeard,
		Boxer,
		Chef,
		Cook,
		DarkPirate,
		Disco,
		DiscoBoss,
		DiscoBouncer,
		MusclePrisoner,
		Pimp,
		Pirate,
		PirateCaptain,
		Prisoner,
		PrisonerBig,
		PrisonGuard,
		SaloonAmigoMale,
		SaloonBartender,
		SaloonCashier,
		SaloonFemale,
		SaloonFemaleKitchen,
		SaloonMale,
		SaloonMaleKitchen,
		Senator,
		Arena_BlackbeardBouncer,
		BeneathBase_BeneathBaseBedPatient,
		BeneathBase_BeneathBaseCaptain,
		BeneathBase_BeneathBaseCasual,
		BeneathBase_BeneathBaseColonel,
		BeneathBase_BeneathBaseDoctor,
		BeneathBase_BeneathBaseGeneral,
		BeneathBase_BeneathBaseJerk,
		BeneathBase_BeneathBaseMajor,
		BeneathBase_BeneathBaseWorker,
		Specials_PrisonerBBallGang,
		Specials_PrisonerNaked,
		Specials_PrisonMuscles,
		Specials_PrisonRiotGuard,
		Specials_ShardLord,
		Specials_TheEndBoss,
		Specials_TricksterBlackbeard,
		Specials_TricksterBloody,
		Specials_TricksterBoss,
		Specials_TricksterDJ,
		Specials_TricksterKatanaBoss,
		Specials_TricksterPimp,
		Specials_TricksterPrisonerBig,
		PirateFemale,
		DarkPirateFemale,
		BikerFemale,
		BikerBartender,
		DiscoFemale,
		Player_BikerMale,
		Player_DiscoMale,
		Player_PrisonerMale,
		Player_PirateMale,
		Player_SaloonMale,
		Player_ArenaMale,
		CustomAppearance0,
		CustomAppearance1,
		CustomAppearance2,
		CustomAppearance3,
		CustomAppearance4,
		CustomAppearance5,
		CustomAppearance6,
		CustomAppearance7,
		CustomAppearance8,
		CustomAppearance9,
		CustomAppearance10,
		CustomAppearance11
	}

	public enum BeneathSkinColour
	{
		White,
		Black,
		Asian
	}
}

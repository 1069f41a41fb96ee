/*
 * Stores, as a ScriptableObject, per-category lists of module path strings together with lighting,
 * fog, ambient sound, asset references and enemy, weapon and pickup tables. The copy constructor
 * clones only the base path and the string arrays, turning null arrays into empty ones.
 * ReplaceIfNotEmpty layers another collection on top: it always takes that collection's scalar
 * settings, but takes each array only when it has entries. Both share array instances by reference
 * rather than cloning them, so element edits show through in every collection holding the same
 * array.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

// A collection of room modules
public class ModuleCollection : ScriptableObject
{
    /// <summary>
    /// Path-style prefix ending in a slash. The copy constructor copies it, and ReplaceIfNotEmpty
    /// always overwrites it, even with an empty or null value.
    /// </summary>
    public string baseString = "BeneathModules/CAV/";

    /// <summary>
    /// Each ...Str array lists module path strings for one category. In ReplaceIfNotEmpty, a null
    /// or empty incoming array leaves the current one in place.
    /// </summary>
    public string[] moduleRoomsStr = null;
    /// <summary>
    /// Like moduleChallengeRoomsSwitchStr, this array is copied by the copy constructor but is not
    /// in ReplaceIfNotEmpty's list, so it keeps its own value there.
    /// </summary>
    public string[] moduleRoomsSwitchStr = null;
    public string[] moduleStairRoomsStr = null;
    public string[] moduleVoidRoomsStr = null;
    public string[] moduleStartRoomsStr = null;
    public string[] moduleShopRoomsStr = null;
    public string[] moduleBossRoomsStr = null;
    public string[] moduleChallengeRoomsStr = null;
    public string[] moduleChallengeRoomsSwitchStr = null;
    public string[] moduleTrapRoomsStr = null;
    public string[] moduleCaptiveRoomsStr = null;

    public string[] modules1WayL1Str = null;
    public string[] modules1WayL2Str = null;
    public string[] modules1WayL3Str = null;
    public string[] modules1WayL4Str = null;
    public string[] modules1WayL5Str = null;
    public string[] modules1WayL6Str = null;
    public string[] modules2WayStr = null;
    public string[] modules3WayStr = null;
    public string[] modules3WayTurnType1Str = null;
    public string[] modules3WayTurnType2Str = null;
    public string[] modules3WayTurnType3Str = null;
    public string[] modules4WayStr = null;
    public string[] modules4WayType1Str = null;
    public string[] modules4WayType2Str = null;
    public string[] modules4WayType3Str = null;
    public string[] modulesSTurnXStr = null;
    public string[] modulesSTurnZStr = null;
    public string[] modulesEndCapsStr = null;

    /// <summary>
    /// Stair lists follow the same copy and replace rules as the room lists.
    /// </summary>
    public string[] modulesStartStairsStr = null;
    public string[] modulesEndStairsStr = null;

    /// <summary>
    /// Scenery lists also follow those rules and are the last arrays handled by both the copy
    /// constructor and ReplaceIfNotEmpty.
    /// </summary>
    public string[] modulesSceneryDistantStr = null;
    public string[] modulesSceneryCloseStr = null;
    public string[] modulesSceneryCloserStr = null;

    /// <summary>
    /// Colour, lighting, fog and sound settings from here down are not copied by the copy
    /// constructor; ReplaceIfNotEmpty always overwrites them.
    /// </summary>
    public Color skyColor = Color.white;
    public Color equatorColor = Color.white;
    public Color groundColor = Color.white;
    public Material skyboxMaterial = null;

    public Color fogColour = Color.black;
	public float fogDensity = 0.0125f;

	public float upLightIntensity = 0.1f;
	public Color upLightColour = Color.white;

	public float downLightIntensity = 0.15f;
	public bool downLightShadows = false;
	public Color downLightColour = Color.white;

    /// <summary>
    /// Overwritten by ReplaceIfNotEmpty even when the incoming value is null.
    /// </summary>
    public string ambientSound;

    /// <summary>
    /// Taken from the incoming collection unconditionally, like the other scalars.
    /// </summary>
    public bool useSwitchRooms = false;

    /// <summary>
    /// Asset references are overwritten unconditionally by ReplaceIfNotEmpty, so a null reference
    /// in the incoming collection clears the one here.
    /// </summary>
    public AssetReference exitDoorRef = null;

    public AssetReference challengeGateRef = null;
    public AssetReference challengeChestRef = null;

    /// <summary>
    /// Enemy arrays are replaced only by a non-empty incoming array and are not copied by the copy
    /// constructor.
    /// </summary>
    public BeneathEnemyInfo[] area1Enemies = null;
    public BeneathEnemyInfo[] area2Enemies = null;
    public BeneathEnemyInfo[] area3Enemies = null;

    /// <summary>
    /// ShardLords arrays are neither copied by the copy constructor nor replaced by
    /// ReplaceIfNotEmpty.
    /// </summary>
    public BeneathEnemyInfo[] area1ShardLords = null;
    public BeneathEnemyInfo[] area2ShardLords = null;
    public BeneathEnemyInfo[] area3ShardLords = null;

    /// <summary>
    /// Weapon and pickup arrays follow the non-empty replacement rule and are not copied by the
    /// copy constructor.
    /// </summary>
    public BeneathWeaponInfo[] area1Weapons = null;
    public GameObject[] area1Pickups = null;
    public GameObject[] area2Pickups = null;
    public GameObject[] area3Pickups = null;

    public BeneathWeaponInfo[] area1WeaponsExtra = null;
    public GameObject[] extraWeaponContainers = null;

    /// <summary>
    /// These two arrays follow the same non-empty replacement rule.
    /// </summary>
    public BeneathWeaponInfo[] zombieWeapons = null;
    public BeneathWeaponInfo[] acolyteWeapons = null;

    /// <summary>
    /// Leaves every field at its initialiser.
    /// </summary>
    public ModuleCollection()
    {
    }

    /// <summary>
    /// Copies only baseString and the string arrays. Each array is shared by reference, not cloned,
    /// so editing an element through either collection changes both; a null source array becomes a
    /// new empty array here.
    /// </summary>
    public ModuleCollection(ModuleCollection copy)
    {
        baseString = copy.baseString;

        moduleRoomsStr = copy.moduleRoomsStr != null ? copy.moduleRoomsStr : new string[0];
        moduleRoomsSwitchStr = copy.moduleRoomsSwitchStr != null ? copy.moduleRoomsSwitchStr : new string[0];
        moduleStairRoomsStr = copy.moduleStairRoomsStr != null ? copy.moduleStairRoomsStr : new string[0];
        moduleVoidRoomsStr = copy.moduleVoidRoomsStr != null ? copy.moduleVoidRoomsStr : new string[0];
        moduleStartRoomsStr = copy.moduleStartRoomsStr != null ? copy.moduleStartRoomsStr : new string[0];
        moduleShopRoomsStr = copy.moduleShopRoomsStr != null ? copy.moduleShopRoomsStr : new string[0];
        moduleBossRoomsStr = copy.moduleBossRoomsStr != null ? copy.moduleBossRoomsStr : new string[0];
        moduleChallengeRoomsStr = copy.moduleChallengeRoomsStr != null ? copy.moduleChallengeRoomsStr : new string[0];
        moduleChallengeRoomsSwitchStr = copy.moduleChallengeRoomsSwitchStr != null ? copy.moduleChallengeRoomsSwitchStr : new string[0];
        moduleTrapRoomsStr = copy.moduleTrapRoomsStr != null ? copy.moduleTrapRoomsStr : new string[0];
        moduleCaptiveRoomsStr = copy.moduleCaptiveRoomsStr != null ? copy.moduleCaptiveRoomsStr : new string[0];

        modules1WayL1Str = copy.modules1WayL1Str != null ? copy.modules1WayL1Str : new string[0];
        modules1WayL2Str = copy.modules1WayL2Str != null ? copy.modules1WayL2Str : new string[0];
        modules1WayL3Str = copy.modules1WayL3Str != null ? copy.modules1WayL3Str : new string[0];
        modules1WayL4Str = copy.modules1WayL4Str != null ? copy.modules1WayL4Str : new string[0];
        modules1WayL5Str = copy.modules1WayL5Str != null ? copy.modules1WayL5Str : new string[0];
        modules1WayL6Str = copy.modules1WayL6Str != null ? copy.modules1WayL6Str : new string[0];
        modules2WayStr = copy.modules2WayStr != null ? copy.modules2WayStr : new string[0];
        modules3WayStr = copy.modules3WayStr != null ? copy.modules3WayStr : new string[0];
        modules3WayTurnType1Str = copy.modules3WayTurnType1Str != null ? copy.modules3WayTurnType1Str : new string[0];
        modules3WayTurnType2Str = copy.modules3WayTurnType2Str != null ? copy.modules3WayTurnType2Str : new string[0];
        modules3WayTurnType3Str = copy.modules3WayTurnType3Str != null ? copy.modules3WayTurnType3Str : new string[0];
        modules4WayStr = copy.modules4WayStr != null ? copy.modules4WayStr : new string[0];
        modules4WayType1Str = copy.modules4WayType1Str != null ? copy.modules4WayType1Str : new string[0];
        modules4WayType2Str = copy.modules4WayType2Str != null ? copy.modules4WayType2Str : new string[0];
        modules4WayType3Str = copy.modules4WayType3Str != null ? copy.modules4WayType3Str : new string[0];
        modulesSTurnXStr = copy.modulesSTurnXStr != null ? copy.modulesSTurnXStr : new string[0];
        modulesSTurnZStr = copy.modulesSTurnZStr != null ? copy.modulesSTurnZStr : new string[0];
        modulesEndCapsStr = copy.modulesEndCapsStr != null ? copy.modulesEndCapsStr : new string[0];

        modulesStartStairsStr = copy.modulesStartStairsStr != null ? copy.modulesStartStairsStr : new string[0];
        modulesEndStairsStr = copy.modulesEndStairsStr != null ? copy.modulesEndStairsStr : new string[0];

        modulesSceneryDistantStr = copy.modulesSceneryDistantStr != null ? copy.modulesSceneryDistantStr : new string[0];
        modulesSceneryCloseStr = copy.modulesSceneryCloseStr != null ? copy.modulesSceneryCloseStr : new string[0];
        modulesSceneryCloserStr = copy.modulesSceneryCloserStr != null ? copy.modulesSceneryCloserStr : new string[0];
    }

    /// <summary>
    /// Every scalar, colour, material, sound and asset reference is taken as is, while each array
    /// is taken only when it has at least one entry. Example: if replaceWith.modules2WayStr is
    /// empty and this collection holds three paths, those three paths stay.
    /// </summary>
    public void ReplaceIfNotEmpty(ModuleCollection replaceWith)
    {
        skyColor = replaceWith.skyColor;
        equatorColor = replaceWith.equatorColor;
        groundColor = replaceWith.groundColor;
        skyboxMaterial = replaceWith.skyboxMaterial;

        fogColour = replaceWith.fogColour;
        fogDensity = replaceWith.fogDensity;

        upLightIntensity = replaceWith.upLightIntensity;
        upLightColour = replaceWith.upLightColour;
        downLightIntensity = replaceWith.downLightIntensity;
        downLightShadows = replaceWith.downLightShadows;
        downLightColour = replaceWith.downLightColour;

        ambientSound = replaceWith.ambientSound;

        useSwitchRooms = replaceWith.useSwitchRooms;

        exitDoorRef = replaceWith.exitDoorRef;

        challengeGateRef = replaceWith.challengeGateRef;
        challengeChestRef = replaceWith.challengeChestRef;

        // baseString is taken even when replaceWith holds null or an empty string.
        baseString = replaceWith.baseString;

        // From here on, each array goes through the overload matching its element type, all with
        // the same non-empty test.
        ReplaceIfNotEmpty(ref area1Enemies, ref replaceWith.area1Enemies);
        ReplaceIfNotEmpty(ref area2Enemies, ref replaceWith.area2Enemies);
        ReplaceIfNotEmpty(ref area3Enemies, ref replaceWith.area3Enemies);

        ReplaceIfNotEmpty(ref area1Weapons, ref replaceWith.area1Weapons);
        ReplaceIfNotEmpty(ref area1Pickups, ref replaceWith.area1Pickups);
        ReplaceIfNotEmpty(ref area2Pickups, ref replaceWith.area2Pickups);
        ReplaceIfNotEmpty(ref area3Pickups, ref replaceWith.area3Pickups);

        ReplaceIfNotEmpty(ref area1WeaponsExtra, ref replaceWith.area1WeaponsExtra);
        ReplaceIfNotEmpty(ref extraWeaponContainers, ref replaceWith.extraWeaponContainers);

        ReplaceIfNotEmpty(ref zombieWeapons, ref replaceWith.zombieWeapons);
        ReplaceIfNotEmpty(ref acolyteWeapons, ref replaceWith.acolyteWeapons);

        // moduleRoomsSwitchStr and moduleChallengeRoomsSwitchStr are not in this list, so they
        // keep their own values.
        ReplaceIfNotEmpty(ref moduleRoomsStr, ref replaceWith.moduleRoomsStr);
        ReplaceIfNotEmpty(ref moduleStairRoomsStr, ref replaceWith.moduleStairRoomsStr);
        ReplaceIfNotEmpty(ref moduleVoidRoomsStr, ref replaceWith.moduleVoidRoomsStr);
        ReplaceIfNotEmpty(ref moduleStartRoomsStr, ref replaceWith.moduleStartRoomsStr);
        ReplaceIfNotEmpty(ref moduleShopRoomsStr, ref replaceWith.moduleShopRoomsStr);
        ReplaceIfNotEmpty(ref moduleBossRoomsStr, ref replaceWith.moduleBossRoomsStr);
        ReplaceIfNotEmpty(ref moduleChallengeRoomsStr, ref replaceWith.moduleChallengeRoomsStr);
        ReplaceIfNotEmpty(ref moduleTrapRoomsStr, ref replaceWith.moduleTrapRoomsStr);
        ReplaceIfNotEmpty(ref moduleCaptiveRoomsStr, ref replaceWith.moduleCaptiveRoomsStr);

        ReplaceIfNotEmpty(ref modules1WayL1Str, ref replaceWith.modules1WayL1Str);
        ReplaceIfNotEmpty(ref modules1WayL2Str, ref replaceWith.modules1WayL2Str);
        ReplaceIfNotEmpty(ref modules1WayL3Str, ref replaceWith.modules1WayL3Str);
        ReplaceIfNotEmpty(ref modules1WayL4Str, ref replaceWith.modules1WayL4Str);
        ReplaceIfNotEmpty(ref modules1WayL5Str, ref replaceWith.modules1WayL5Str);
        ReplaceIfNotEmpty(ref modules1WayL6Str, ref replaceWith.modules1WayL6Str);
        ReplaceIfNotEmpty(ref modules2WayStr, ref replaceWith.modules2WayStr);
        ReplaceIfNotEmpty(ref modules3WayStr, ref replaceWith.modules3WayStr);
        ReplaceIfNotEmpty(ref modules3WayTurnType1Str, ref replaceWith.modules3WayTurnType1Str);
        ReplaceIfNotEmpty(ref modules3WayTurnType2Str, ref replaceWith.modules3WayTurnType2Str);
        ReplaceIfNotEmpty(ref modules3WayTurnType3Str, ref replaceWith.modules3WayTurnType3Str);
        ReplaceIfNotEmpty(ref modules4WayStr, ref replaceWith.modules4WayStr);
        ReplaceIfNotEmpty(ref modules4WayType1Str, ref replaceWith.modules4WayType1Str);
        ReplaceIfNotEmpty(ref modules4WayType2Str, ref replaceWith.modules4WayType2Str);
        ReplaceIfNotEmpty(ref modules4WayType3Str, ref replaceWith.modules4WayType3Str);
        ReplaceIfNotEmpty(ref modulesSTurnXStr, ref replaceWith.modulesSTurnXStr);
        ReplaceIfNotEmpty(ref modulesSTurnZStr, ref replaceWith.modulesSTurnZStr);
        ReplaceIfNotEmpty(ref modulesEndCapsStr, ref replaceWith.modulesEndCapsStr);

        ReplaceIfNotEmpty(ref modulesStartStairsStr, ref replaceWith.modulesStartStairsStr);
        ReplaceIfNotEmpty(ref modulesEndStairsStr, ref replaceWith.modulesEndStairsStr);

        ReplaceIfNotEmpty(ref modulesSceneryDistantStr, ref replaceWith.modulesSceneryDistantStr);
        ReplaceIfNotEmpty(ref modulesSceneryCloseStr, ref replaceWith.modulesSceneryCloseStr);
        ReplaceIfNotEmpty(ref modulesSceneryCloserStr, ref replaceWith.modulesSceneryCloserStr);
    }

    /// <summary>
    /// Assigns the array reference itself, so afterwards both collections hold the same array. A
    /// null or zero-length replacement leaves original untouched.
    /// </summary>
    public void ReplaceIfNotEmpty(ref string[] original, ref string[] replace)
    {
        if (replace != null && replace.Length > 0)
        {
            original = replace;
        }
    }

    /// <summary>
    /// Same rule as the string overload, for weapon info arrays.
    /// </summary>
    public void ReplaceIfNotEmpty(ref BeneathWeaponInfo[] original, ref BeneathWeaponInfo[] replace)
    {
        if (replace != null && replace.Length > 0)
        {
            original = replace;
        }
    }

    /// <summary>
    /// Same rule as the string overload, for enemy info arrays.
    /// </summary>
    public void ReplaceIfNotEmpty(ref BeneathEnemyInfo[] original, ref BeneathEnemyInfo[] replace)
    {
        if (replace != null && replace.Length > 0)
        {
            original = replace;
        }
    }

    /// <summary>
    /// Same rule as the string overload, for GameObject arrays such as pickups and weapon
    /// containers.
    /// </summary>
    public void ReplaceIfNotEmpty(ref GameObject[] original, ref GameObject[] replace)
    {
        if (replace != null && replace.Length > 0)
        {
            original = replace;
        }
    }

    public void ClearCorridorArrays()
    {
    }

    private bool GetCorridorHelper(Module[] moduleArray, ref int index, out Module module)
    {
        module = null;

        if (index < moduleArray.Length)
        {
            module = moduleArray[index];
        }
        index -= moduleArray.Length;

        return module != null;
    }

    public Module GetCorridor(int index)
    {
        return null;
    }

    public int GetNumCorridors()
    {
        return 0;
    }

    public void AssignObjects(Object[] objects)
    {
    }

    private void AddToArray(ref Module[] modulesArray, Module module)
    {
        System.Array.Resize(ref modulesArray, modulesArray.Length + 1);
        modulesArray[modulesArray.Length - 1] = module;
    }
}

/*
 * Drives a test scene for browsing level modules from the keyboard. Awake switches the game into
 * Beneath mode and seeds a LevelRNG from the current clock. Update steps through the area
 * collections (up/down, wrapping), the module index within them (left/right) and the module type
 * (right shift, wrapping), and right control rebuilds the current selection. Each key press ends
 * in CreateModule, and SetupLighting applies a collection's ambient, light, skybox and fog
 * settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeneathModuleTesting : MonoBehaviour
{
    public ModuleCollection[] areaModuleCollections;
    ModuleCollection useModuleCollection;
    public Light upLight;
    public Light downLight;
    public UnityEngine.UI.Text helpText;

    GameObject currentModule;
    int areaIndex;
    int moduleIndex;

    /// <summary>
    /// NUM_TYPES is a count sentinel. Reaching it makes the type cycle wrap back to ROOMS.
    /// </summary>
    enum ModuleTypes
    {
        ROOMS,
        STAIR_ROOMS,
        SHOP_ROOMS,
        START_ROOMS,
        BOSS_ROOMS,
        VOID_ROOMS,
        START_STAIRS,
        END_STAIRS,
        CORRIDORS,
        NUM_TYPES
    }
    ModuleTypes moduleType;

    LevelRNG levelRNG;

    void Awake()
    {
        GameManager.IsBeneath = true;
        levelRNG = new LevelRNG();
        // Ticks is a long, and the cast keeps only its low 32 bits. That still gives a different
        // seed on each run.
        int seed = (int)System.DateTime.Now.Ticks;
        levelRNG.SetSeed(seed);
    }

    void Start()
    {
        CreateModule();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // The area index wraps at both ends. With 3 collections, Up from index 2 goes to 0 and
            // Down from 0 goes to 2.
            areaIndex++;
            if (areaIndex >= areaModuleCollections.Length)
            {
                areaIndex = 0;
            }
            // The module index is reset because the newly selected area may hold a different
            // number of modules.
            moduleIndex = 0;
            CreateModule();
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            areaIndex--;
            if (areaIndex < 0)
            {
                areaIndex = areaModuleCollections.Length - 1;
            }
            moduleIndex = 0;
            CreateModule();
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            moduleIndex--;
            ConstrainModuleIndex();
            CreateModule();
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            moduleIndex++;
            ConstrainModuleIndex();
            CreateModule();
        }

        if (Input.GetKeyDown(KeyCode.RightControl))
        {
            CreateModule();
        }

        if (Input.GetKeyDown(KeyCode.RightShift))
        {
            // Incrementing the enum moves to the next type, and NUM_TYPES sends it back to ROOMS.
            moduleType++;
            if (moduleType == ModuleTypes.NUM_TYPES)
            {
                moduleType = ModuleTypes.ROOMS;
            }
            moduleIndex = 0;
            CreateModule();
        }
    }

    void ConstrainModuleIndex()
    {
    }

    void CreateModule()
    {
    }

    /// <summary>
    /// Reads everything from useModuleCollection, so that field must be set before this runs. The
    /// down light casts soft shadows only when the collection asks for shadows.
    /// </summary>
    private void SetupLighting()
    {
        RenderSettings.ambientSkyColor = useModuleCollection.skyColor;
        RenderSettings.ambientEquatorColor = useModuleCollection.equatorColor;
        RenderSettings.ambientGroundColor = useModuleCollection.groundColor;

        upLight.intensity = useModuleCollection.upLightIntensity;
        downLight.intensity = useModuleCollection.downLightIntensity;
        downLight.shadows = useModuleCollection.downLightShadows ? LightShadows.Soft : LightShadows.None;

        upLight.color = useModuleCollection.upLightColour;
        downLight.color = useModuleCollection.downLightColour;

        RenderSettings.skybox = useModuleCollection.skyboxMaterial;

        RenderSettings.fogColor = useModuleCollection.fogColour;
        RenderSettings.fogDensity = useModuleCollection.fogDensity;
    }
}

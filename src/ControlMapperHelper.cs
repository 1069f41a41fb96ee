/*
 * Keeps at most one Rewired ControlMapper open, created from a prefab through static methods.
 * ShowControlMapper destroys any existing instance before creating a new one. LateUpdate destroys
 * the instance once the mapper reports it is closed, and a resolution change does the same. The
 * static Instance gives the prefab to the static methods, so a helper must have run Awake or
 * OnEnable before ShowControlMapper is called.
 */
using UnityEngine;
using Rewired;
using Rewired.UI.ControlMapper; // ControlMapper
using Beebyte.Obfuscator; // SkipRename

public class ControlMapperHelper : MonoBehaviour
{
	private const string playerPrefsBaseKey = "PTTRInput";
	
	public GameObject controlMapperPrefab;
	private static ControlMapper controlMapperInstance;
	
	private static ControlMapperHelper Instance;
	
	private void Awake()
	{
		Instance = this;
		
		GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);
	}
	
	private void OnEnable()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		GraphicsManager.UnregisterResolutionChangedCallback(ResolutionChanged);
		
		Instance = null;
	}
	
	private void LateUpdate()
	{    
        if (controlMapperInstance && !controlMapperInstance.isOpen)
        {
            HideControlMapper();
        }
	}
	
	[SkipRename]
	private static void ResolutionChanged(int width, int height)
	{
		HideControlMapper();
	}
    
    public static bool IsControlMapperOpen()
    {
    	// True while an instance exists, including the frame after the mapper closes but before
    	// LateUpdate destroys it.
    	return controlMapperInstance != null;
    }
    
    // Creates control mapper
    public static void ShowControlMapper()
    {    	
        HideControlMapper();

        controlMapperInstance = GameObject.Instantiate(Instance.controlMapperPrefab).GetComponent<ControlMapper>();
    }
    
    // Returns true if control mapper was found to hide it
    public static bool HideControlMapper()
    {
		bool hidden = false;
    	if (controlMapperInstance)
        {
            GameObject.Destroy(controlMapperInstance.gameObject);
            controlMapperInstance = null;
            hidden = true;
        }
        
        return hidden;
    }
}
